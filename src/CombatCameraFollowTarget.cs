/*
 * Moves a follow camera around a player, with an optional free-look orbit and pull-in on
 * collision. Start stores the host and the CameraController and creates the dummy object used to
 * rotate offsets. UpdateAfterPlayerUpdate then runs once per frame in several steps. It takes base
 * follow and look points from CalculateBaseLookTargetPositions and applies the free-look rotation
 * held in spinRotOffset. It then blends the points toward the smoothed positions, shortens the
 * camera distance when a ray hits collision geometry, and passes the results to the camera. Reset,
 * EnterState and ResetSmoothing decide whether the next frame snaps or blends.
 */
using UnityEngine;
using System;

[Serializable]
public class CombatCameraFollowTarget : ICameraState
{
	public enum Interest
	{
		Player,
		Combat,
		AutoFrame
	}

	/// <summary>
	/// Smoothing weights are tuned per frame at this rate and divided by deltaTime * 60. At 30 fps
	/// a weight halves, so each frame covers more of the remaining distance.
	/// </summary>
	public const float ORIGINAL_TWEAK_FPS = 60;

	public int rayCount = 12;
	public bool avoidCollisions = true;
	public float avoidFactor = 1.0f;
	public float smoothExponent = 4f;
	public float rayDistance = 2f;

	public Vector3 defaultFollowOffset = Vector3.zero;
	public Vector3 combatFollowOffset = new Vector3(1f, 2.2f, -3.5f);
	public Vector3 hasTargetFollowOffset = Vector3.zero;
	public Vector3 defaultLookOffset = Vector3.zero;
	public Vector3 combatLookOffset = new Vector3(-1f, 0.8f, 10f);
	
	public float targetPosSmoothFactor = 20.0f;
	public float lookPosSmoothFactor = 20.0f;
	public float fovSmoothFactor = 0.2f;

	public float lookReturnSpeed = 250f;
	public float lookInputSensitivity = 3000;
	public float maxLookPitchDown = 55f;
	public float maxLookPitchUp = 80f;

	public Vector2 spinOffset = Vector2.zero;
	public bool allowFreeLook = true;

	protected PlayerController host;
	protected CameraController camera;

	protected bool isFreeLooking = false;
	protected bool hadTwoTouches = false;
	protected Vector2 touchAvgStartPos = Vector2.zero;

	protected float orbitDistance;
	public float windowPaddingPercent = 0.1f;
	public float focalPointHeightPercent = 0.7f;
	public bool hasFocalDistance = false;
	public float focalDistance;
	/// <summary>
	/// A value of -1 means no slow blend. From 0 it grows by deltaTime each frame until it reaches
	/// 1, so a blend lasts about one second. During the blend the weights ease from the slow values
	/// toward the normal ones.
	/// </summary>
	public float smoothChangeProgress = -1;
	public float slowSmoothTarget = 100;
	public float slowSmoothLook = 100;
	public bool following = true;
	public bool tracking = true;

	public float defaultFov = 45f;
	public float minFov = 20f;
	public float maxFov = 60f;

	/// <summary>
	/// Camera distance after the last collision hit and the time of that hit. They drive a hold
	/// phase followed by a recovery phase.
	/// </summary>
	float collideCamDist = 0f;
	float lastCollideTime = 0f;
	public float collideHoldTime = 0.25f;
	public float collideRecoverTime = 1f;

	public Vector3 smoothTargetPos;
	public Vector3 smoothLookPos;

	protected float smoothFov;

	protected bool resetSmoothing = true;

	public Interest CameraInterest { get; set; }
	public virtual bool HoldState { get { return false; } }

	public float shoulderFlipTimeout = 1f;
	public float touchTapSkidInchPercent = 0.05f;
	public float freeLookRecoverDelay = 0f;
	public float freeLookRecoverDelayController = 5f;

	protected GameObject dummySpinObject;
	protected float freeSpinAngle;
	protected bool wasFreeSpinning;
	protected Quaternion spinRotOffset = Quaternion.identity;

	protected float lastFreeLookTime;

	public virtual bool DoBaseUpdate { get { return true; } }

	public virtual void Start(CameraController camera, PlayerController host)
	{
		this.host = host;
		this.camera = camera;

		smoothFov = camera.camera.fieldOfView;

		CameraInterest = Interest.AutoFrame;

		dummySpinObject = new GameObject("FollowCameraDummySpin");
	}
	public virtual void Update() { }

	public void LateUpdate() { }

	public void Reset()
	{
		resetSmoothing = true;
	}

	public virtual void EnterState()
	{
		Reset();
		// Dating the last collision before both the hold and recovery windows keeps an old pull-in
		// distance out of the first frames.
		lastCollideTime = Time.time - collideHoldTime - collideRecoverTime;
	}
	public virtual void ExitState()
	{
		lastCollideTime = Time.time - collideHoldTime - collideRecoverTime;
	}

	public virtual void UpdateAfterPlayerUpdate()
	{
		var sceneController = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists ? SyberioExplicitSingletonComponent<BsSceneController>.Instance : null;

		if (host == null || sceneController == null || sceneController.CurrentCamera == null)
		{
			return;
		}

		bool isInShootingGallery = sceneController.CurrentController is BsShootingGalleryController;

		Vector3 focalPoint = camera.GetFocalPoint(host.gameObject, focalPointHeightPercent);

		GameObject targetObj = null;
		if (host.hasTarget && host.curTarget != null)
		{
			targetObj = host.curTarget.gameObject;
		}

		float targetFov = defaultFov;
		bool allowFlipChange = false;

		Vector3 followOffset;
		Vector3 lookOffset;
		// The shooting-gallery flag is passed as the collision argument, and it only affects the
		// follow point.
		CalculateBaseLookTargetPositions(allowFlipChange, isInShootingGallery, out followOffset, out lookOffset);
		
		// Used as a Lerp t, which Mathf clamps to 1. At 250 and 60 fps it is about 4, so the
		// offset returns in a single frame.
		float returnLookSpeed = lookReturnSpeed * Time.deltaTime;

		if (allowFreeLook)
		{
			// With fewer than two touches free look ends, and the next two-touch frame records a
			// new start midpoint.
			if (host.inputTouchCount < 2)
			{
				isFreeLooking = false;
				hadTwoTouches = true;
			}
			else if (!isFreeLooking)
			{
				Vector2 avgTouchPos = (host.inputTouch1Pos + host.inputTouch2Pos) * 0.5f;
				if (hadTwoTouches)
				{
					hadTwoTouches = false;
					touchAvgStartPos = avgTouchPos;
				}

				float screenDPI = Mathf.Max(PlatformQualitySettings.ScreenDPI, 72);

				// Free look starts once the two-finger midpoint has moved the given number of
				// inches, with DPI floored at 72. For example, 0.05 inch at 326 DPI is about 16
				// pixels.
				if (((avgTouchPos-touchAvgStartPos).magnitude / screenDPI) >= touchTapSkidInchPercent)
				{
					isFreeLooking = true;
				}
			}
		}
		else
		{
			isFreeLooking = false;
		}

		if (isFreeLooking)
		{
			// Vertical look input changes the pitch, with the sign flipped for inverted controls.
			// Yaw and roll of the offset are eased back to zero.
			Vector3 newRot = spinRotOffset.eulerAngles;

            var playerStats = SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists ? SyberioExplicitSingletonComponent<BSPlayerStats>.Instance : null;

            if (playerStats != null && playerStats.ControlsInverted)
            {
                newRot.x += host.lookVector.y * lookInputSensitivity;                
            }
            else
            {
                newRot.x += -host.lookVector.y * lookInputSensitivity;
            }
			newRot.y = Mathf.Lerp(newRot.y, 0, returnLookSpeed*1.0f);
			newRot.z = Mathf.Lerp(newRot.z, 0, returnLookSpeed*1.0f);
			spinRotOffset.eulerAngles = newRot;

			// Read back because eulerAngles reports x in the range 0 to 360. Values below 180 are
			// capped at maxLookPitchDown, and values above are measured as 360 - x. For example,
			// 270 with a limit of 80 becomes 280.
			newRot = spinRotOffset.eulerAngles;
			if (newRot.x < 180)
			{
				if (newRot.x > maxLookPitchDown)
				{
					newRot.x = maxLookPitchDown;
				}
			}
			else
			{
				if ((360 - newRot.x) > maxLookPitchUp)
				{
					newRot.x = 360 - maxLookPitchUp;
				}
			}
			spinRotOffset.eulerAngles = newRot;

			host.lookingAround = true;

			// Summed while looking. Once free look has ended and the delay has passed, a total
			// above 20 adds one tutorial count, and then the sum is cleared.
			host.accumulatedLookAroundAmount += Mathf.Abs(host.lookVector.magnitude * lookInputSensitivity * Time.deltaTime);

			lastFreeLookTime = Time.realtimeSinceStartup;
		}
		else
		{
			// A KeyboardCombatInputHandler gets the longer delay, which is 5 seconds by default.
			// Every other handler uses freeLookRecoverDelay, which is 0 by default.
			float recoverDelay = (host != null && host.inputHandler is KeyboardCombatInputHandler) ? freeLookRecoverDelayController : freeLookRecoverDelay;

			if ((Time.realtimeSinceStartup - lastFreeLookTime) >= recoverDelay)
			{
				spinRotOffset = Quaternion.Lerp(spinRotOffset, Quaternion.identity, returnLookSpeed*1.0f);

				if(host.accumulatedLookAroundAmount > 20f && BSPlayerStats.InstanceExists)
				{
					// We were looking around enough to count for a tutorial.
					BSPlayerStats.Instance.TutorialState.LookAroundCount++;
				}

				host.accumulatedLookAroundAmount = 0f;
			}
			else
			{
				// lastFreeLookTime is refreshed only during real free look. So free look stays on
				// for recoverDelay seconds after the last real free-look frame.
				isFreeLooking = true; // brute force help make the free spinning work
			}

			host.lookingAround = false;
		}

		// Records the distance to the first camera-collision hit. The ray starts at the camera
		// along its forward vector with world z removed, and it is limited to the far clip plane.
		RaycastHit hit;
		Vector3 focalDist = camera.transform.forward;
		focalDist.z = 0;
		Ray ray = new Ray(camera.transform.position, focalDist);
		if (Physics.Raycast(ray, out hit, camera.camera.farClipPlane, (int)SyberioExplicitSingletonComponent<CombatCollision>.Instance.cameraCollisionLayer))
		{
			hasFocalDistance = true;
			focalDistance = hit.distance;
		}
		else
		{
			hasFocalDistance = false;
		}

		Transform hostTrans = host.transform;

		// With the dummy at the origin, both points are turned into host-local offsets and rotated
		// by spinRotOffset. They stay relative vectors until they are turned back into world
		// positions below.
		Transform dummySpinTrans = dummySpinObject.transform;
		dummySpinTrans.position = Vector3.zero;
		dummySpinTrans.rotation = spinRotOffset;

		Vector3 newTargetPos = dummySpinTrans.TransformPoint(hostTrans.InverseTransformPoint(followOffset));
		Vector3 newLookPos = dummySpinTrans.TransformPoint(hostTrans.InverseTransformPoint(lookOffset));

		if (isInShootingGallery)
		{
			followOffset = hostTrans.TransformPoint(newTargetPos);
			lookOffset = hostTrans.TransformPoint(newLookPos);
		}
		else
		{
			// Horizontal vector from the current scene camera to the host. Its length is the
			// current orbit radius.
			Vector2 forward = hostTrans.position.To2D() - sceneController.CurrentCamera.transform.position.To2D();

			if (isFreeLooking)
			{
				float inputSpin = host.lookVector.x * lookInputSensitivity;

				freeSpinAngle += inputSpin;

				float yawRot = freeSpinAngle * Mathf.Deg2Rad;
				// The orbit direction is rebuilt from the summed yaw, keeping the same length. An
				// angle of 0 is Vector2.up and 90 is +x.
				forward = forward.magnitude * new Vector2(Mathf.Sin(yawRot), Mathf.Cos(yawRot));

				if (!wasFreeSpinning)
				{
					// The first free-look frame keeps the current radius. Later frames blend it
					// toward the offset length with the same weighted average used for positions.
					orbitDistance = forward.magnitude;
				}
				else if (Time.deltaTime > 0.0f)
				{
					float smoothPercent = smoothChangeProgress >= 0 ? 1.0f - smoothChangeProgress : 0.0f;
					float smoothTarget = newTargetPos.magnitude;

					float smoothFrameRateFactor = 1.0f / (Time.deltaTime * ORIGINAL_TWEAK_FPS);

					float smoothFactor = Mathf.SmoothStep(targetPosSmoothFactor, slowSmoothTarget, smoothPercent) * smoothFrameRateFactor;

					orbitDistance = ((smoothTarget) + orbitDistance * smoothFactor) / (smoothFactor + 1);
				}

				newTargetPos = -((forward.normalized * orbitDistance).To3D(-newTargetPos.y));
			}
			else
			{
				// Outside free look the yaw follows the current heading, so free look starts
				// without a jump. Vector2.Angle returns 0 to 180, so negative x is mirrored. For
				// example, (-1, 0) gives 270.
				freeSpinAngle = Vector2.Angle(Vector2.up, forward);
				if (forward.x < 0)
				{
					freeSpinAngle = 360 - freeSpinAngle;
				}

				newTargetPos = -((forward.normalized * newTargetPos.To2D().magnitude).To3D(-newTargetPos.y));
			}

			// The look offset is re-expressed in a frame built from the orbit direction. Its z
			// runs along forward, its x along the perpendicular (-fwd.y, fwd.x), and y keeps the
			// height.
			Vector2 normalizedFwd = forward.normalized;
			Vector2 normalizedRt = new Vector2(-normalizedFwd.y, normalizedFwd.x);

			Vector3 newNorm = (normalizedFwd * newLookPos.z).To3D(0);
			newNorm += (normalizedRt * newLookPos.x).To3D(0);
			newNorm.y = newLookPos.y;

			newLookPos = newNorm;

			followOffset = hostTrans.position + newTargetPos;
			lookOffset = hostTrans.position + newLookPos;
		}

		// Eases toward targetFov, which here is always defaultFov, clamped to the min and max. The
		// step is 0.2 of the gap per 60 fps frame, scaled by frame time.
		smoothFov = Mathf.Lerp(smoothFov, Mathf.Clamp(targetFov, minFov, maxFov), fovSmoothFactor * Time.deltaTime * ORIGINAL_TWEAK_FPS);
		camera.camera.fieldOfView = smoothFov;

		// A reset or a zero deltaTime snaps straight to the points. This also keeps the division
		// by deltaTime below from running at zero.
		if (resetSmoothing || Time.deltaTime == 0.0f)
		{
			resetSmoothing = false;

			smoothTargetPos = followOffset;
			smoothLookPos = lookOffset;
		}
		else
		{
			// On the first free-look frame the smoothed points start from the real camera, keeping
			// the old look distance along its forward. This stops the camera from jumping.
			if (isFreeLooking && !wasFreeSpinning && !isInShootingGallery)
			{
				smoothTargetPos = camera.transform.position;
				smoothLookPos = smoothTargetPos + camera.transform.forward.normalized * (smoothTargetPos - smoothLookPos).magnitude;
			}
			else
			{
				if (smoothChangeProgress >= 0.0f)
				{
					smoothChangeProgress = Mathf.Clamp01(smoothChangeProgress + Time.deltaTime);
					if (smoothChangeProgress >= 1.0f)
					{
						smoothChangeProgress = -1;
					}
				}

				float smoothPercent = smoothChangeProgress >= 0.0f ? 1.0f - smoothChangeProgress : 0.0f;

				float smoothFrameRateFactor = 1.0f / (Time.deltaTime * ORIGINAL_TWEAK_FPS);

				float smoothFactor = Mathf.SmoothStep(targetPosSmoothFactor, slowSmoothTarget, smoothPercent) * smoothFrameRateFactor;
				float smoothFactorLook = Mathf.SmoothStep(lookPosSmoothFactor, slowSmoothLook, smoothPercent) * smoothFrameRateFactor;

				if (following)
				{
					// Weighted average: with a weight of 20 at 60 fps, the point moves 1/21 of the
					// remaining gap each frame.
					smoothTargetPos = (followOffset + smoothTargetPos * smoothFactor) / (smoothFactor + 1);
				}

				if (tracking)
				{
					smoothLookPos = (lookOffset + smoothLookPos * smoothFactorLook) / (smoothFactorLook + 1);
				}
			}
		}

		Vector3 pos = smoothTargetPos;

		if (avoidCollisions)
		{
			// Distance is measured from the host at the camera's height to the camera. During the
			// hold time the stored distance is forced, and during recovery it is blended back to
			// the free distance.
			Vector3 camPos = hostTrans.position;
			camPos.y = pos.y;

			Vector3 fromStart = pos - camPos;
			float camDist = fromStart.magnitude;

			if (Time.time < lastCollideTime + collideHoldTime + collideRecoverTime)
			{
				if (Time.time < lastCollideTime + collideHoldTime)
				{
					camDist = collideCamDist;
				}
				else
				{
					camDist = Mathf.Lerp(collideCamDist, camDist, (Time.time - lastCollideTime - collideHoldTime) / collideRecoverTime);
				}
			}

			RaycastHit collideHit;
			if (SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists && Physics.Raycast(camPos, fromStart, out collideHit, fromStart.magnitude, (int)SyberioExplicitSingletonComponent<CombatCollision>.Instance.cameraCollisionLayer))
			{
				// A hit pulls the camera to 0.2 units short of the hit, or keeps any shorter
				// distance, and restarts the hold timer.
				camDist = Mathf.Min(collideHit.distance - 0.2f, camDist);

				pos = camPos + fromStart.normalized * camDist;

				collideCamDist = camDist;
				lastCollideTime = Time.time;
            }

            pos = camPos + fromStart.normalized * camDist;
			// The more the camera is pulled in, the more it rises toward 1.9 above the host. At
			// 75% of the distance the factor is 0.5, and at 50% or less it is 1.
			float lerpFactor = Mathf.Min(1, (1 - (camDist / fromStart.magnitude)) * 2);
			pos.y = Mathf.Lerp(pos.y, host.transform.position.y + 1.9f, lerpFactor);
		}

		if (following)
		{
			camera.SetTargetMovePosition(pos);

			// During free look outside the gallery the camera is snapped, so it follows the input
			// with no smoothing lag.
			if (isFreeLooking && !isInShootingGallery)
			{
				camera.SnapToPosition(pos);
			}
		}

		if (tracking)
		{
			camera.SetTargetLookPosition(smoothLookPos);

			if (isFreeLooking && !isInShootingGallery)
			{
				camera.SnapToLookAtDirection(smoothLookPos - smoothTargetPos);
			}
		}

		// The next frame compares against this value to spot the first frame of free look.
		wasFreeSpinning = isFreeLooking;
	}

	/// <summary>
	/// The combat camera state picks the combat offsets and every other state picks the default
	/// ones. Only the follow point may be collision-checked.
	/// </summary>
	protected virtual void CalculateBaseLookTargetPositions(bool allowFlipChange, bool doCollision, out Vector3 targetPos, out Vector3 lookPos)
	{
		bool combatCamera = camera.CurrentCameraState == CameraController.CameraStateLabel.CombatCamera;

		Vector3 idleFollowOffset = combatCamera ? combatFollowOffset : defaultFollowOffset;
		Vector3 idleLookOffset = combatCamera ? combatLookOffset : defaultLookOffset;

		targetPos = camera.GetClosestTargetPos(idleFollowOffset, true, doCollision, allowFlipChange);
		lookPos = camera.GetClosestTargetPos(idleLookOffset, true, false, allowFlipChange);
	}

	/// <summary>
	/// Seeds the smoothed points and FOV from the current camera. With slowSmooth the next frame
	/// does not snap, and a one-second blend starts from the slow weights.
	/// </summary>
	public void ResetSmoothing(bool slowSmooth = false)
	{
		var camTrans = camera.transform;

		smoothTargetPos = camTrans.position;
		smoothLookPos = camTrans.position + camTrans.forward;

		smoothFov = camera.camera.fov;

		if (slowSmooth)
		{
			resetSmoothing = false;
			smoothChangeProgress = 0.0f;
		}
	}

	public virtual void UpdateLookAt() { }

	/// <summary>
	/// Sets both values so the FOV easing carries on from this value instead of blending back.
	/// </summary>
	public void SnapFOV(float fov)
	{
		smoothFov = fov;
		camera.camera.fov = fov;
	}
}
