using UnityEngine;


/// <summary>
/// Controls which camera state is active and where the camera is placed around the player.
/// </summary>
public class CameraController : CombatCamera
{
	/// <summary>
	/// Used to hold settings for the camera's simple collision checks.
	/// </summary>
	[System.Serializable]
	public class CollisionProperties
	{
		public float collisionRadius = .6f;
		public float collisionHeight = 1.5f;
		public int collisionPriority = 0;

		private CombatCollision.BSActorCollisionInfo collisionInfo;
		public CombatCollision.BSActorCollisionInfo CollisionInfo
		{
			get { return collisionInfo; }
			set { collisionInfo = value; }
		}
	}

	// Whether the camera components behaviour is enabled.
	public bool enableBehaviour = true;


	// A collection of possible states the camera can be in.
	[System.Serializable]
	public enum CameraStateLabel
	{
		NotSet,
		FollowTarget,
		CombatCamera,
		Interaction,
		SteadyAim,
		Gallery
	}


	// The follow type to use when the camera is in the follow target state.
	public CombatCameraFollowTarget combatCameraFollowTarget;

	// The properties used for the simple camera collisions check.
	public CollisionProperties collisionProperties;



	// Each state that we can put the camera into.
	public CombatCameraState combatCamera;
	public InteractCamera interactCamera;
	public SteadyAimCameraState steadyAimCamera;
	public ShootingGalleryCamera shootingGalleryCamera;



	public float flipSpeed = 1000.0f;		// How fast to adjust to over the side of the BattleSnake when transitioning from left/right of player.
	public float collisionReleaseTimeout = .25f;
	public float collisionReleaseDuration = 1.25f;

	// Whether the camera has been set up and registered with the player yet.
	private bool started = false;
	public bool Started { get { return started; } private set { started = value; } }

	private ICameraState currentCameraState = null;	// The camera's current state to switch out the behaviour of the camera.

	private PlayerController host = null;	// The player that owns this camera.

	private CameraStateLabel currentCameraStateLabel = CameraStateLabel.NotSet;

	private float flipRatio = 1.0f;		// How far along we are to switching the camera positioning from right to left.  0 is full left, 1 is full right.
	
	private bool usingFlipped = false;		// Which side of the BattleSnake that the camera is using to determine where to place itself.

	public float lastFlipTime;

	public bool IsFlippedNormal { get { return flipRatio < 0.5f; } }

	private Vector3 collisionRetractedPos;
	private float collisionNextReleaseTime = 0.0f;
	public float yAdjust = 0.0f;
	private float lastUpdateTime;

	public bool HasFocalDistance
	{
		get
		{
			switch (currentCameraStateLabel)
			{
				case CameraStateLabel.CombatCamera:
					return combatCamera.hasFocalDistance;
				case CameraStateLabel.FollowTarget:
					return combatCameraFollowTarget.hasFocalDistance;
				default:
					return false;
			}
		}
	}
	public float FocalDistance
	{
		get
		{
			switch (currentCameraStateLabel)
			{
				case CameraStateLabel.CombatCamera:
					return combatCamera.focalDistance;
				case CameraStateLabel.FollowTarget:
					return combatCameraFollowTarget.focalDistance;
				default:
					return 0.0f;
			}
		}
	}

	private float focalScaleReturn = 2.0f;
	private float focalScale = 1.0f;
	public float FocalScale
	{
		get { return focalScale; }
		// The setter only ever lowers the scale, clamped to 0.1..1; Update raises it back toward 1
		// at focalScaleReturn per second, so e.g. 0.4 returns to 1 after 0.3 seconds.
		set { focalScale = Mathf.Clamp(Mathf.Min(value, focalScale), 0.1f, 1.0f); }
	}

	private Vector3 lastForward = Vector3.forward;

	/// <summary>
	/// Gets and sets which camera the CameraController is in.
	/// </summary>
	public CameraStateLabel CurrentCameraState
	{
		get
		{
			return currentCameraStateLabel;
		}
		set
		{
			// Setting the same state again does nothing, so ExitState and EnterState run only on a
			// real change.
			if (currentCameraStateLabel == value)
			{
				return;
			}

			currentCameraStateLabel = value;

			// The old state is exited before the new one is chosen; on the first assignment there
			// is no old state to exit.
			if (currentCameraState != null)
			{
				currentCameraState.ExitState();
			}

			switch (currentCameraStateLabel)
			{
				case CameraStateLabel.CombatCamera:
					currentCameraState = combatCamera;
					break;

				case CameraStateLabel.FollowTarget:
					currentCameraState = combatCameraFollowTarget;
					break;

				case CameraStateLabel.Interaction:
					currentCameraState = interactCamera;
					break;

				case CameraStateLabel.SteadyAim:
					currentCameraState = steadyAimCamera;
					break;

				case CameraStateLabel.Gallery:
					currentCameraState = shootingGalleryCamera;
					break;

				default:
					Debug.LogError("Unsupported CameraStateLabel " + currentCameraStateLabel);
					break;
			}

			// For an unsupported label the previous state object stays in currentCameraState and
			// is entered again after having just been exited.
			currentCameraState.EnterState();
		}
	}
	

	public float turnBlurSpeedMin = 10.0f;
	public float turnBlurSpeedMax = 90.0f;


	// Use this for initialization
	public override void Start ()
	{
		// Start can be reached from Unity and from SnapToPlayer, so the Started flag keeps the
		// states from being started and the camera registered twice.
		if (Started)
			return;

		base.Start();

		host = PlayerController.Instance;

		// Every state is started before the first state change, because the change calls
		// EnterState on the chosen state.
		combatCameraFollowTarget.Start(this, host);
		combatCamera.Start(this, host);
		interactCamera.Start(this, host);
		steadyAimCamera.Start(this, host);
		shootingGalleryCamera.Start(this, host);

		CurrentCameraState = CameraStateLabel.FollowTarget;

		IFollowCameraHost cameraHost = host as IFollowCameraHost;
		if (cameraHost == null)
		{
			Debug.LogError("Host must implement the " + typeof(IFollowCameraHost) + " interface");
		}
		else
		{
			cameraHost.RegisterCamera(this);
		}

		// The start position uses flipping and collision, while the look target uses flipping only
		// so that it is not pulled in by walls.
		Vector3 playerPos = GetClosestTargetPos(combatCameraFollowTarget.defaultFollowOffset, true, true);
		Vector3 LookAtPos = GetClosestTargetPos(combatCameraFollowTarget.defaultLookOffset, true, false);

		SnapToPosition(playerPos);
		SnapToLookAtDirection(LookAtPos - playerPos);
		combatCameraFollowTarget.Reset();

		lastUpdateTime = Time.realtimeSinceStartup;
		Started = true;
	}

	// Update is called once per frame
	public void Update ()
	{
		if (!enableBehaviour)
			return;

		// A state with HoldState set keeps control; otherwise the player's mode picks between
		// combat and follow each frame.
		if (!currentCameraState.HoldState)
		{
			if (host.Mode == PlayerControllerMode.Combat)
			{
				CurrentCameraState = CameraStateLabel.CombatCamera;
			}
			else
			{
				CameraStateLabel prevState = CurrentCameraState;
				CurrentCameraState = CameraStateLabel.FollowTarget;
				
				// Leaving combat or the gallery resets follow smoothing so the follow camera does
				// not ease in from stale positions.
				if (prevState == CameraStateLabel.CombatCamera || prevState == CameraStateLabel.Gallery)
					combatCameraFollowTarget.ResetSmoothing();
			}
		}

		currentCameraState.Update();

		// Real time is used so the turn rate and focal scale recovery keep running when
		// Time.timeScale changes.
		float t = Time.realtimeSinceStartup;
		float tdelta = t - lastUpdateTime;

		// lastForward starts as Vector3.forward, so the first frame has no turn rate; a camera
		// really facing world forward is also skipped.
		if (lastForward != Vector3.forward)
		{
			float dAngle = Vector3.Angle(lastForward, camera.transform.forward);
			// Turn speed in degrees per second; at or above turnBlurSpeedMax the focal scale drops
			// to 0.1, at or below turnBlurSpeedMin it stays 1.
			float aps = dAngle / tdelta;
			FocalScale = SyberioUtils.LerpAB(aps, turnBlurSpeedMin, turnBlurSpeedMax, 1.0f, 0.1f);
		}
		lastForward = camera.transform.forward;

		if (SyberioPostFXManager.InstanceExists)
		{
			SyberioPostFXManager postManager = SyberioPostFXManager.Instance;
			if (postManager.DOFEnabled)
			{
				var cont = BsSceneController.Instance.CurrentController as BsShootingGalleryController;
				// This flag is true when the current scene controller is not a shooting gallery
				// controller, and in that case the focal distances are scaled by the focal scale.
				bool inGallery = cont == null;
				float currScale = FocalScale;
				bool blur = false;
				if (BsGUIManager.InstanceExists)
				{
					if(BsGUIManager.Instance.CurrentGUI is BsTutorialFullscreenOverlay)
					{
						SyberioDebug.LogWarning("In Tuts");
						blur = true;
					}
				}
				if(BsMessageDialog.InstanceExists && BsMessageDialog.Instance.IsVisible)
				{
					blur = true;
				}
				// A tutorial overlay or a visible message dialog forces the strongest scaling,
				// pulling focus close so the scene behind blurs.
				if (blur)
				{
					inGallery = true;
					currScale = 0.1f;
				}
				// Without a state focal distance, focus sits at a quarter of the far clip plane,
				// e.g. 250 for a far plane of 1000.
				float targetFocalDist = HasFocalDistance ? FocalDistance : camera.farClipPlane * 0.25f;
				if (inGallery)
				{
					targetFocalDist *= currScale;
				}
				// The bokeh distance trails the focus by 3 units and never goes below zero.
				float bokehFocalDist = Mathf.Max(targetFocalDist - 3.0f, 0.0f);
				if (currentCameraStateLabel == CameraStateLabel.CombatCamera)
				{
					if (HasFocalDistance)
						bokehFocalDist = Mathf.Min(bokehFocalDist, 6.0f);
				}
				else if (currentCameraStateLabel == CameraStateLabel.FollowTarget)
				{
					if (HasFocalDistance)
						targetFocalDist = camera.farClipPlane * 0.25f;
					// In follow state the bokeh distance trails focus by 1.5 units instead of 3.
					bokehFocalDist = Mathf.Max(targetFocalDist - 1.5f, 0.0f);
				}
				else if (currentCameraStateLabel == CameraStateLabel.Gallery)
				{
					// Gallery focus goes to the first spawn point, measured from this camera.
					if (cont != null && cont.spawnPointsOnActivate.Length > 0)
					{
						targetFocalDist = (cont.spawnPointsOnActivate[0].transform.position - transform.position).magnitude;
						bokehFocalDist = Mathf.Max(targetFocalDist - 3.0f, 0.0f);
					}
				}

				if (inGallery)
				{
					bokehFocalDist *= currScale;
				}

				// While scaled down, focus jumps at once (lerp 0); otherwise the blend rate grows
				// from 0.05 to 0.25 as the focus error goes from 1 to 10 units.
				float focalLerp = (inGallery && currScale < 0.99999f) ? 0.0f : SyberioUtils.LerpMinMax(Mathf.Abs(postManager.DOFFocus - targetFocalDist), 1.0f, 10.0f, 0.05f, 0.25f);
				postManager.DOFSetNewFocalData(targetFocalDist, bokehFocalDist, focalLerp);
			}
		}

		// Recovery is capped by the remaining gap, so focalScale never rises past 1.
		focalScale = focalScale + Mathf.Clamp(1.0f - focalScale, 0.0f, focalScaleReturn * tdelta);

		lastUpdateTime = t;
	}

	public override void LateUpdate()
	{
		if (!enableBehaviour)
			return;

		currentCameraState.LateUpdate();

		if (currentCameraState.DoBaseUpdate)
			base.LateUpdate();
	}

	public void UpdateAfterPlayerUpdate()
	{
		if (!enableBehaviour)
			return;

		currentCameraState.UpdateAfterPlayerUpdate();
	}

	/// <summary>
	/// Updates where the camera will be pointing, but does not
	/// automatically force the camera to point in that direction.
	/// </summary>
	public virtual void UpdateLookAt()
	{
		if (!enableBehaviour)
			return;

		currentCameraState.UpdateLookAt();
	}

	public float GetCollisionRadius()
	{
		return collisionProperties.collisionRadius;
	}

	public float GetCollisionHeight()
	{
		return collisionProperties.collisionHeight;
	}

	public int GetCollisionPriority()
	{
		return collisionProperties.collisionPriority;
	}

	public Transform GetTransform()
	{
		return transform;
	}

	public CombatCollision.BSActorCollisionInfo GetCollisionInfo()
	{
		return collisionProperties.CollisionInfo;
	}

	public bool IsCamera()
	{
		return true;
	}
	
	/// <summary>
	/// Given a world position, returns where the would be focal point (for use with depth of field, etc) would be.
	/// </summary>
	/// <param name="obj">The object under question.</param>
	/// <param name="focalPointHeightPercent">Where the along the objects height the focal point should be (between 0-1), 0 being the objects base's bottom, 1 being the objects collider's height.</param>
	/// <returns></returns>
	public Vector3 GetFocalPoint(GameObject obj, float focalPointHeightPercent)
	{
		// The object must have a collider; the point is measured up from the bottom of its bounds,
		// so 0.5 is the bounds centre.
		Vector3 pos = obj.collider.bounds.center;
		float height = obj.collider.bounds.size.y;
		pos.y -= height * 0.5f;
		pos.y += height * focalPointHeightPercent;

		return pos;
	}

	/// <summary>
	/// Returns the world position for the camera at the given offset from the player,
	/// blended between both sides of the player and optionally moved out of collisions.
	/// </summary>
	/// <param name="localPos">An offset in the player's local space.</param>
	public Vector3 GetClosestTargetPos(Vector3 localPos, bool doFlip = true, bool doCollision = true, bool allowFlipChange = true)
	{
		Vector3 normalPos = host.transform.TransformPoint(localPos);

		// Mirroring the local x offset gives the same placement on the other side of the player.
		localPos.x *= -1;
		Vector3 flippedPos = host.transform.TransformPoint(localPos);
		
		bool useNormalPos = !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CameraFlipped;

		Vector3 idealPos;

		if (doFlip)
		{
			// lastFlipTime is updated only on frames where the chosen side differs from last call.
			if (usingFlipped == useNormalPos)
				lastFlipTime = Time.time;
			usingFlipped = !useNormalPos;

			float targetRatio = flipRatio;
			// Side blending pauses while a collision lifts the camera (yAdjust at or above 0.01)
			// and the camera sits midway between both sides.
			if (yAdjust < 0.01f)
			{
				if (useNormalPos)
				{
					flipRatio -= (flipSpeed * Time.deltaTime);
					if (flipRatio < 0.0f)
						flipRatio = 0.0f;
				}
				else
				{
					flipRatio += (flipSpeed * Time.deltaTime);
					if (flipRatio > 1.0f)
						flipRatio = 1.0f;
				}
				// With yAdjust near 0.005 this gives a ratio halfway to 0.5; the ratio used this
				// call is the value from before this frame's step.
				targetRatio = Mathf.Lerp(targetRatio, 0.5f, yAdjust * 100.0f);
			}
			else
			{
				targetRatio = 0.5f;
			}

			// Ratio 0 gives the normal side, 1 the mirrored side, 0.5 directly behind.
			idealPos = (1.0f - targetRatio) * normalPos + targetRatio * flippedPos;

		}
		else
		{
			idealPos = normalPos;
		}

		if (doCollision)
		{
			return AvoidCollisions(ref normalPos, ref flippedPos, useNormalPos, ref idealPos);
		}

		return idealPos;
	}

	private Vector3 AvoidCollisions(ref Vector3 naturalPos, ref Vector3 flippedPos, bool useNaturalPos, ref Vector3 idealPos)
	{
		RaycastHit cameraHit, cameraHit2;
		Transform playerTrans = host.transform;

		Vector3 idealVec = idealPos - playerTrans.position;
		Vector3 actualPos = useNaturalPos ? naturalPos : flippedPos;
		Vector3 actualVec = actualPos - playerTrans.position;

		CombatCollision collisionObj = SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists ? SyberioExplicitSingletonComponent<CombatCollision>.Instance : null;
		float dist = idealVec.magnitude;
		// The blended path is checked first and the chosen side's path second, both with the
		// blended length; without a CombatCollision instance no collision is tested.
		if (collisionObj != null &&
			(Physics.Raycast(playerTrans.position, idealVec, out cameraHit, dist, (int) collisionObj.cameraCollisionLayer) ||
			Physics.Raycast(playerTrans.position, actualVec, out cameraHit, dist, (int) collisionObj.cameraCollisionLayer)))
		{
			Vector3 clippedVec = cameraHit.point - playerTrans.position;
			float clippedDist = clippedVec.magnitude;

			// The camera rises by half the lost distance, at most 1.25 units; e.g. a wall at 2 of
			// 5 units lifts it 1.5, clamped to 1.25.
			float yOffset = (dist - clippedDist) * 0.5f;
			yOffset = Mathf.Clamp(yOffset, 0.0f, 1.25f);
			idealVec.y += yOffset;
			if (Physics.Raycast(playerTrans.position, clippedVec, out cameraHit2, idealVec.magnitude, (int)collisionObj.cameraCollisionLayer))
			{
				clippedVec = cameraHit2.point - playerTrans.position;
			}

			float idealY = idealPos.y;
			// The camera is kept at 90% of the clear distance so it does not sit inside the
			// surface.
			idealPos = (playerTrans.position + clippedVec * 0.9f);
			idealPos.y = idealY + yOffset;

			// During the hold window the camera may move in closer but never back out past the
			// retracted position.
			if (Time.time < collisionNextReleaseTime)
			{
				Vector3 localIdeal = playerTrans.InverseTransformPoint(idealPos);
				if (localIdeal.magnitude > collisionRetractedPos.magnitude)
				{
					idealPos = playerTrans.TransformPoint(collisionRetractedPos);
				}
				else
				{
					collisionRetractedPos = localIdeal;
					yAdjust = yOffset;
				}
			}
			else
			{
				collisionRetractedPos = playerTrans.InverseTransformPoint(idealPos);
				yAdjust = yOffset;
			}

			// Each hit extends the hold, so the camera stays retracted until
			// collisionReleaseTimeout passes with no hit.
			collisionNextReleaseTime = Time.time + collisionReleaseTimeout;
		}
		else
		{
			if (Time.time < collisionNextReleaseTime)
			{
				idealPos = playerTrans.TransformPoint(collisionRetractedPos);
			}
			else
			{
				// After the hold, the camera moves back over collisionReleaseDuration seconds
				// while the lift fades; e.g. 0.625 s into 1.25 s puts it halfway.
				float t = (Time.time - collisionNextReleaseTime) / collisionReleaseDuration;
				if (t < 1.0f)
				{
					idealPos = Vector3.Lerp(playerTrans.TransformPoint(collisionRetractedPos), actualPos, t);
					yAdjust = (1.0f - t) * yAdjust;
				}
				else
				{
					idealPos = actualPos;
					yAdjust = 0.0f;
				}
			}
		}
		return idealPos;
	}

	/// <summary>
	/// Returns the world position for the camera at the given offset from the player,
	/// blended towards the side of the player that is closer to the other enemy.
	/// </summary>
	/// <param name="localPos">An offset in the player's local space.</param>
	public Vector3 GetCameraPosition(Vector3 localPos, Vector3 otherEnemy, bool doFlip = true)
	{
		Transform t = host.transform;
		Vector3 leftPos = t.TransformPoint(localPos);

		localPos.x *= -1;
		Vector3 rightPos = t.TransformPoint(localPos);
		
		// The side nearer the enemy is picked by squared distance, which avoids square roots.
		bool useLeftPos = (leftPos - otherEnemy).sqrMagnitude < (rightPos - otherEnemy).sqrMagnitude;

		Vector3 targetPos;
		if (doFlip)
		{
			float targetRatio = flipRatio;
			// Blending shares flipRatio and yAdjust with GetClosestTargetPos, so both methods move
			// the same side state.
			if (yAdjust < 0.01f)
			{
				if (useLeftPos)
				{
					flipRatio -= (flipSpeed * Time.deltaTime);
					if (flipRatio < 0.0f)
						flipRatio = 0.0f;
				}
				else
				{
					flipRatio += (flipSpeed * Time.deltaTime);
					if (flipRatio > 1.0f)
						flipRatio = 1.0f;
				}
				targetRatio = Mathf.Lerp(targetRatio, 0.5f, yAdjust * 100.0f);
			}
			else
			{
				targetRatio = 0.5f;
			}

			targetPos = (1.0f - targetRatio) * leftPos + targetRatio * rightPos;

		}
		else
		{
			targetPos = leftPos;
		}

		return targetPos;
	}

	public float GetBackDistance(float minValue, float maxValue, Vector3 objectPos, float windowPaddingPercent)
	{
		Vector3 localPlanePos = camera.transform.InverseTransformPoint(objectPos);

		// The padding fraction narrows the field of view before the tangent; e.g. 0.1 uses 90% of
		// it.
		float halfVFOV = 1.0f - windowPaddingPercent;
		float radiansVFOV = (Mathf.Deg2Rad * (camera.fieldOfView * halfVFOV));
		float xDist = Mathf.Abs(localPlanePos.x);

		// The object is kept in view by moving back until its horizontal offset fits the angle;
		// the distance is never below minValue and at most maxValue.
		float minZ = xDist / Mathf.Tan(radiansVFOV);
		float backAdjust = minZ - localPlanePos.z;
		minValue = Mathf.Max(minValue, backAdjust);

		// This is height over width, so the second angle is the first scaled by that ratio.
		float aspect = ((float)Screen.height / (float)Screen.width);
		float radiansHFOV = radiansVFOV * aspect;

		float yDist = Mathf.Abs(localPlanePos.y);
		float minZ2 = yDist / Mathf.Tan(radiansHFOV);
		float backAdjust2 = minZ2 - localPlanePos.z;
		minValue = Mathf.Max(minValue, backAdjust2);

		return Mathf.Min(minValue, maxValue);
	}

	public void SetInteractCameraState(Transform cameraPosition)
	{
		interactCamera.CameraPosition = cameraPosition;
		CurrentCameraState = CameraStateLabel.Interaction;
	}
	public void SetSteadyAimCameraState(Transform cameraPosition)
	{
		steadyAimCamera.CameraPosition = cameraPosition;
		CurrentCameraState = CameraStateLabel.SteadyAim;
	}

	//For explicitly setting the camera to the correct position of the player for non-gameplay states.
	public void SnapToPlayer(bool ForceSnap = false)
	{
		PlayerController pc = PlayerController.InstanceExists ? PlayerController.Instance : null;
		if (pc == null)
			return;

		// Snapping before the camera has started runs Start first so the host and the states
		// exist.
		if (!Started)
			Start();

		Vector3 playerPos = pc.transform.TransformPoint(combatCameraFollowTarget.defaultFollowOffset);
		Vector3 LookAtPos = pc.transform.TransformPoint(combatCameraFollowTarget.defaultLookOffset);
		Vector3 lookDir = LookAtPos - playerPos;

		if (ForceSnap)
		{
			SnapToPosition(playerPos);
			SnapToLookAtDirection(lookDir);
		}

		// The combat state snaps itself; other states get their smoothing targets set to the
		// snapped pose so they do not ease back.
		if (CurrentCameraState == CameraStateLabel.CombatCamera)
		{
			combatCamera.SnapToPosition();
		}
		else
		{
			combatCameraFollowTarget.smoothTargetPos = playerPos;
			combatCameraFollowTarget.smoothLookPos = LookAtPos;

			// With ForceSnap the snap has already happened above, so it is not repeated.
			if (!ForceSnap)
			{
				SnapToPosition(playerPos);
				SnapToLookAtDirection(lookDir);
			}
		}
	}
	
	public void SnapFOV(float fov)
	{
		camera.fov = fov;
		combatCameraFollowTarget.SnapFOV(fov);
	}

	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}
}
