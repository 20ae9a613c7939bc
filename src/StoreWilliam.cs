/*
 * Shows a non-combat copy of the player figure on a store screen, playing named animation and
 * effect moves and letting touch input spin, pan and zoom it. Start builds the state catalog and
 * every move, then hooks OnInput to touchArea. Each frame, Update advances the state catalog and
 * then eases spin, pan and zoom onto moveTransform, and LateUpdate blends a clamped head turn over
 * the animated pose. OnToggle resets all motion when shown and stops effects when hidden.
 * Persistent effects are tracked by name so Reset, OnToggle and StopAnimation can cancel them.
 */
using UnityEngine;

/// <summary>
/// Combat hooks are overridden as no-ops, so the figure takes no damage and attacks nothing while
/// reusing the shared move and state machinery.
/// </summary>
public class StoreWilliam : ActorController
{
	/// <summary>
	/// HandleControls caps spin at a quarter of this value, in degrees of y rotation per second:
	/// 360 gives a range of -90 to 90.
	/// </summary>
	public float maxSpinSpeed = 360;
	/// <summary>
	/// Pan speed is capped at a quarter of this value, and that speed is added to panY once per
	/// frame without time scaling.
	/// </summary>
	public float maxPanSpeed = 5;
	/// <summary>
	/// Upper bound of the uniform scale, whose lower bound is 1; it must exceed 1 because lerpT
	/// divides by maxZoomAmount - 1. panY is also clamped to the range -maxZoomAmount to 0.
	/// </summary>
	public float maxZoomAmount = 1.75f;
	/// <summary>
	/// Multiplies the pinch spread change, measured in inches of screen (pixels divided by dpi), to
	/// get the zoom step.
	/// </summary>
	public float zoomSensitivity = 0.5f;
	/// <summary>
	/// Spin eases toward this speed, not toward zero, in the sign of the current spin, so the
	/// figure keeps turning slowly after a drag.
	/// </summary>
	public float minSpinSpeed = 5;
	/// <summary>
	/// Assigned to the _SM texture slot of the figure's materials in SetLightAndMaterials.
	/// </summary>
	public Texture2D fakeLM;
	/// <summary>
	/// Not read here; the states or other callers may use it.
	/// </summary>
	public float SpecialIdleChance = 0.2f;

	/// <summary>
	/// Receives the spin rotation, zoom scale and pan height each frame; OnToggle resets its scale
	/// and rotation when the store is shown.
	/// </summary>
	public Transform moveTransform;

	/// <summary>
	/// Source of every particle and custom effect in the moves and of the persistent effects; Start
	/// moves it under another parent.
	/// </summary>
	public StoreEffectBank storeBank;

	//head look stuff

	public Vector3 maxHeadRotation = new Vector3(45, 5, 55);
	/// <summary>
	/// Per-axis head limits in degrees, compared after LateUpdate maps each local euler angle into
	/// the range -180 to 180.
	/// </summary>
	public Vector3 minHeadRotation = new Vector3(-45, -5, -5);
	/// <summary>
	/// Multiplied by RealtimeDelta to give the per-frame Slerp fraction toward the clamped head
	/// rotation.
	/// </summary>
	public float lookPseudoDampFactor = 4;
	/// <summary>
	/// Seconds after the last LookAt call during which the head-look weight keeps rising.
	/// </summary>
	public float headLookTimeout = 0.5f;
	/// <summary>
	/// Blend from the animated head pose (0) to the look rotation (1); it moves at 4 per second, so
	/// a full fade takes 0.25 s.
	/// </summary>
	private float headLookWeight = 1;
	public bool IsHeadLooking
	{
		// Uses a small threshold so the tail of a fade-out already counts as not looking.
		get { return headLookWeight > 0.05f; }
	}

	/// <summary>
	/// Maximum seconds between two TAP events for them to toggle the zoom.
	/// </summary>
	public float doubleTapInterval = 0.4f;

	public Light storeLight;

	/// <summary>
	/// OnInput is registered on this button in Start; OnToggle stretches its box collider to the
	/// width between the edge markers.
	/// </summary>
	public UIButton3D touchArea;

	/// <summary>
	/// Changed only in OnToggle, which returns early when the requested value already matches.
	/// </summary>
	public bool Visible { get; private set; }

	/// <summary>
	/// UpdateTextures picks the trail ramp by the BruteForce upgrade level, and the BruteForce
	/// moves use indices 1 to 3 when present.
	/// </summary>
	public Texture[] BladeRampTextures;

	/// <summary>
	/// Applied in UpdateTextures only when both blade upgrades are at the maximum count, with
	/// DefaultBladeMaterial otherwise.
	/// </summary>
	public Material UpgradedBladeMaterial;
	public Material DefaultBladeMaterial;


	public bool DoingSpecialIdle;

	public bool isPosing;
	/// <summary>
	/// Together with nextPose and wantsToPoseLoop, this is set by PlayAnimation and cleared by
	/// StopAnimation and Reset; nothing here plays the pose from them directly.
	/// </summary>
	public bool wantsToPose;

	/// <summary>
	/// Set true in Start and Reset and false when the store is hidden.
	/// </summary>
	public bool canPose;

	public bool wantsToPoseLoop;
	public string nextPose;

	public Transform neckBone;
	public Transform headBone;

	public PlayerController.MoveModifiers moveModifiers;

	/// <summary>
	/// SmoothDamp velocity state for spin; zeroed on PRESS and whenever the store is shown, so old
	/// motion does not carry over.
	/// </summary>
	private float spinVelocity;
	/// <summary>
	/// Current spin in degrees per second, raised by horizontal drags and eased back toward
	/// minSpinSpeed.
	/// </summary>
	private float spinSpeed;
	private float panVelocity;
	/// <summary>
	/// Current pan step per frame, raised by vertical drags and eased back toward zero.
	/// </summary>
	private float panSpeed;
	private float zoomVelocity;
	/// <summary>
	/// Scale that moveTransform eases toward, kept between 1 and maxZoomAmount; set by pinching and
	/// double taps.
	/// </summary>
	private float targetZoom;
	/// <summary>
	/// Vertical offset goal, applied in proportion to how far the zoom has gone; 0 means no shift.
	/// </summary>
	private float panY;

	/// <summary>
	/// True between PRESS and RELEASE; it shortens the SmoothDamp time from 1 s to 0.25 s.
	/// </summary>
	private bool isPressed = false;
	/// <summary>
	/// Tracks whether the last zoom action counted as zoomed in; a double tap flips it and pinching
	/// recomputes it.
	/// </summary>
	private bool isZoomed = false;

	/// <summary>
	/// Holds the name of at most one active custom effect, or null; the particle field below works
	/// the same way.
	/// </summary>
	private string persistentCustomEffect = null;
	private string persistentParticleEffect = null;

	/// <summary>
	/// Reference for pinch hit points, the head-look depth and several ground effects.
	/// </summary>
	public Transform PlayerRoot;

	public Transform ChargedBarrierAttachPoint;
	public Transform RegenerationAttachPoint;
	public Transform SecondWindAttachPoint;

	public Transform LeftEdge;
	public Transform RightEdge;
	public Transform CenterRoot;

	/// <summary>
	/// Time of the first tap of a possible pair, from the realtime clock.
	/// </summary>
	private float lastTapTime = 0.0f;

	/// <summary>
	/// World point the head turns toward; it keeps its last value after the look times out.
	/// </summary>
	private Vector3 headLookPos;

	/// <summary>
	/// Smoothed local head rotation, carried between frames so the head eases instead of snapping.
	/// </summary>
	private Quaternion currentLook;
	/// <summary>
	/// Compared with headLookTimeout in LateUpdate to decide whether the look weight rises or
	/// falls.
	/// </summary>
	private float lastLookTime;

    /// <summary>
    /// First collider under the figure, found in Start; the pinch code ray-casts against it to find
    /// which height was touched.
    /// </summary>
    private Collider WillCollider;

	public override ControllerType GetControllerType()
	{
		return ControllerType.Player;
	}

    /// <summary>
    /// Ignores all damage and reports zero taken.
    /// </summary>
    public override float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
	{
		return 0;
	}

	public override void AttackTarget(TargetableObject obj, Vector2 attackAngle, string attackStyle)
	{
	}

	/// <summary>
	/// Moves are rebuilt after the base equip so actions that hold Weapon.transform point at the
	/// new weapon.
	/// </summary>
	public override void OnEquip(EquipmentItem eItem)
	{
		base.OnEquip(eItem);
		SetupMoves();
		switch (eItem.ItemData.Class)
		{
			case BsEquipmentClasses.None:
				break;
			case BsEquipmentClasses.Gunblade:
				// Passing true also collects trails on inactive children; SetTrailTexture and
				// GetTrailTexture work on this array.
				WeaponTrails = Weapon.GetComponentsInChildren<MeleeWeaponTrail>(true);
				break;
			default:
				break;
		}
	}

	public override void Start()
	{
		// The base Start runs first so stateCatalog, actions and the other inherited members exist
		// before the store states and moves are added.
		base.Start();

		BSUtil.RemoveControlledObject(gameObject);

		// Only the idle and pose states are added here; the forced change below starts the figure
		// in idle.
		stateCatalog.AddState(new ASStoreWillIdle());
		stateCatalog.AddState(new ASPose());

		moveModifiers = new PlayerController.MoveModifiers();

		SetupMoves();
		// The current state is cleared just before the forced change to idle.
		stateCatalog.curState = null;
		stateCatalog.ForceStateChange("idle");

		// From here on touch events on touchArea arrive in OnInput.
		touchArea.AddInputDelegate(OnInput);

		canPose = true;

		wantsToPose = false;
		nextPose = null;

		// Seeds the smoothed look with the head's starting local rotation, so the first LateUpdate
		// slerps from the real pose.
		currentLook = headBone.localRotation;

		// Uses the EffectBank singleton's parent when that singleton exists, and the figure's own
		// parent otherwise.
		storeBank.transform.parent = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance.transform.parent : transform.parent;

		WillCollider = GetComponentInChildren<Collider>();
	}

	/// <summary>
	/// Effects are cancelled before the idle state is forced, and the pose request flags are
	/// cleared last, so no pose request survives a reset.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		CancelPersistentEffects();

		stateCatalog.ForceStateChange("idle");

		PlayAnim("idle");

		canPose = true;

		wantsToPose = false;
		nextPose = null;
	}

	/// <summary>
	/// The state catalog updates before the camera-like controls, so state changes this frame come
	/// before the transform moves.
	/// </summary>
	public override void Update()
	{
		stateCatalog.OnUpdate(this);
		HandleControls();
	}

	/// <summary>
	/// Called with the store's new visibility; persistent effects are cancelled even when the value
	/// is unchanged.
	/// </summary>
	public void OnToggle(bool newVisible)
	{
		CancelPersistentEffects();

		if (newVisible == Visible)
		{
			return;
		}

		Visible = newVisible;
		if (Visible)
		{
		    // Runs only when all three markers are set: it centres CenterRoot between the edges
		    // and matches the touch area width. Example: LeftEdge x -2 and RightEdge x 4 give
		    // width 6 and a centre x of 1.
		    if (CenterRoot != null && LeftEdge != null && RightEdge != null)
		    {
		        Vector3 gridPos = CenterRoot.transform.position;
                float width = RightEdge.position.x - LeftEdge.position.x;
		        gridPos.x = width * 0.5f + LeftEdge.position.x;
		        CenterRoot.transform.position = gridPos;

		        // Only a BoxCollider is resized; another collider type leaves the touch area size
		        // as it was.
		        var collider = touchArea.collider as BoxCollider;
		        if (collider != null)
		        {
                    // The collider's full size is copied and only x is replaced, keeping y and z.
                    var center = collider.size;
		            center.x = width;
		            collider.size = center;
		        }
		    }

			// Reset restores idle and clears poses before the motion fields are zeroed, so the
			// figure reappears at scale 1, unrotated and unpanned.
			Reset();

			targetZoom = 1;
			panY = 0;
			panSpeed = 0;
			spinSpeed = 0;

			panVelocity = 0;
			zoomVelocity = 0;
			spinVelocity = 0;

			moveTransform.localScale = new Vector3(targetZoom, targetZoom, targetZoom);
			moveTransform.localRotation = Quaternion.identity;
			isZoomed = false;
		}
		else
		{
			// canPose is cleared and the state catalog is stepped once right away, before effects
			// stop, so the states see the change even if Update does not run again.
			canPose = false;
			stateCatalog.OnUpdate(this);

			storeBank.StopAllEffects();
		}
	}

	/// <summary>
	/// Each frame it eases spin and pan, applies pinch or smoothed zoom, then writes scale and a
	/// zoom-weighted height to moveTransform. Time-based steps use SyberioGame.RealtimeDelta.
	/// </summary>
	private void HandleControls()
	{
		// Mathf.Sign returns 1 for zero, so a figure with no spin drifts toward +minSpinSpeed; a
		// negative spin eases toward -minSpinSpeed.
		float minSpin = Mathf.Sign(spinSpeed) * minSpinSpeed;
		// Smooth time is 0.25 s while pressed and 1 s otherwise, with the max speed at a quarter
		// of maxSpinSpeed.
		spinSpeed = Mathf.SmoothDamp(spinSpeed, minSpin, ref spinVelocity, isPressed ? 0.25f : 1, maxSpinSpeed * 0.25f, SyberioGame.RealtimeDelta);
		// The clamp repeats the quarter limit because OnInput can add speed directly, past what
		// SmoothDamp allows.
		spinSpeed = Mathf.Clamp(spinSpeed, maxSpinSpeed * -0.25f, maxSpinSpeed * 0.25f);

		if (Mathf.Abs(spinSpeed) > 0.00001f)
		{
			Vector3 rot = moveTransform.eulerAngles;
			// The y euler angle is advanced by degrees per second times the frame time; at 90
			// deg/s and 0.02 s that is 1.8 degrees.
			rot.y += spinSpeed * SyberioGame.RealtimeDelta;
			moveTransform.eulerAngles = rot;
		}

		// Unlike spin, pan eases all the way to zero, with the same pressed and released smooth
		// times.
		panSpeed = Mathf.SmoothDamp(panSpeed, 0, ref panVelocity, isPressed ? 0.25f : 1, maxPanSpeed * 0.25f, SyberioGame.RealtimeDelta);
		panSpeed = Mathf.Clamp(panSpeed, maxPanSpeed * -0.25f, maxPanSpeed * 0.25f);

		if (Mathf.Abs(panSpeed) > 0.00001f)
		{
			// panY accumulates the raw per-frame speed; the clamp near the end keeps it within
			// -maxZoomAmount to 0.
			panY += panSpeed;
		}

		// t starts as the current scale. lerpT maps it to 0..1: with maxZoomAmount 1.75, scale
		// 1.375 gives 0.5.
		float t = moveTransform.localScale.x;
		float lerpT = (t - 1) / (maxZoomAmount - 1);

		UIManager ui = UIManager.instance;
		// Pinch handling needs exactly two touches and enough pointer slots for the [0,0] and
		// [0,1] reads below.
		if (Input.touchCount == 2 && ui != null && ui.pointers.Length >= 2 * ui.uiCameras.Length)
		{
            // DPI is floored at 96, so unreported or low values do not inflate the pinch ratio.
            var dpi = Mathf.Max(PlatformQualitySettings.ScreenDPI, 96);

			POINTER_INFO ptr1 = ui.pointers[0, 0];
			POINTER_INFO ptr2 = ui.pointers[0, 1];
			Vector3 lastPos1 = ptr1.inputDelta;
			Vector3 lastPos2 = ptr2.inputDelta;
			Vector3 curPos1 = ptr1.devicePos;
			Vector3 curPos2 = ptr2.devicePos;

			// Each point is devicePos minus inputDelta, so the two distances compare the spread of
			// devicePos with the spread of these offset points.
			Vector3 delta1 = curPos1 - lastPos1;
			Vector3 delta2 = curPos2 - lastPos2;

			Vector3 centerPoint = (curPos1 + curPos2) * 0.5f;

			float prevDist = Vector3.Distance(curPos1, curPos2);
			float curDist = Vector3.Distance(delta1, delta2);
			// Example at 96 dpi: a devicePos spread of 296 and an offset-point spread of 200 give
			// distRatio 1, and with sensitivity 0.5 a zoomAmount of 0.5.
			float distRatio = (prevDist - curDist) / dpi;

			float zoomAmount = distRatio * zoomSensitivity;
			float lastPanY = panY;

			RaycastHit hit;
			// The ray-cast needs the collider, the game singleton and a UI camera, and it is
			// limited to 10 units. When it misses, lastPanY keeps the current panY.
			if (WillCollider != null && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.UICamera != null &&
				WillCollider.Raycast(BsGame.Instance.UICamera.ScreenPointToRay(centerPoint), out hit, 10.0f))
			{
				var localPoint = PlayerRoot.InverseTransformPoint(hit.point);
				// Converts the touched height into a pan goal: a hit 0.9 above PlayerRoot on a
				// collider 1.8 tall gives -0.5 × 1.75 = -0.875.
				lastPanY = (-localPoint.y / (WillCollider.bounds.extents.y * 2)) * maxZoomAmount;
			}

			// The zoom step is scaled by the zoom range: 0.5 × 0.75 adds 0.375, so targetZoom goes
			// from 1 to 1.375, always clamped to 1..maxZoomAmount.
			targetZoom = Mathf.Clamp(targetZoom + zoomAmount * (maxZoomAmount - 1), 1, maxZoomAmount);
			t = targetZoom;

			// Counts as zoomed once past halfway through the range: with maxZoomAmount 1.75 that
			// means a targetZoom above 1.375.
			isZoomed = (targetZoom - 1) > (maxZoomAmount - 1) * 0.5f;

			lerpT = (t - 1) / (maxZoomAmount - 1);

			if (zoomAmount > 0)
			{
				// Only when zooming in, panY moves toward the touched height, strongly near scale
				// 1 and not at all at full zoom, where 1 - lerpT is 0.
				panY = Mathf.Lerp(panY, lastPanY, 1 - lerpT);
			}

		}
		else if (Mathf.Abs(t - targetZoom) > 0.00001f)
		{
			// Without a pinch the scale eases toward targetZoom over about 0.15 s; this SmoothDamp
			// overload uses Time.deltaTime, unlike the spin and pan above.
			t = Mathf.SmoothDamp(t, targetZoom, ref zoomVelocity, 0.15f);
			lerpT = (t - 1) / (maxZoomAmount - 1);
		}

		moveTransform.localScale = new Vector3(t, t, t);
		// panY is clamped after both branches, so double taps and pinch hits cannot push the
		// offset outside -maxZoomAmount to 0.
		panY = Mathf.Clamp(panY, -(maxZoomAmount), 0);

		Vector3 pos = moveTransform.localPosition;
		// Height is weighted by zoom progress: with panY -1.75 and lerpT 0.5, moveTransform goes
		// to y -0.875; at scale 1 it sits at y 0.
		pos.y = Mathf.Lerp(0, panY, lerpT);

		moveTransform.localPosition = pos;
	}

    /// <summary>
    /// Touch handler registered on touchArea: a press stops motion, a drag adds spin or pan speed,
    /// a release ends the press, and a tap may toggle zoom.
    /// </summary>
    public void OnInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				isPressed = true;
				// Touching the figure stops its spin and pan at once, including the drift toward
				// minSpinSpeed.
				spinVelocity = panVelocity = 0;
				spinSpeed = panSpeed = 0;
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				// Ignores drags without a prior press and drags during multi-touch, so a pinch
				// does not also spin the figure.
				if (!isPressed || Input.touchCount != 1)
				{
					break;
				}

				// The larger axis wins: mostly horizontal movement spins and mostly vertical
				// movement pans.
				if (System.Math.Abs(ptr.inputDelta.y) < System.Math.Abs(ptr.inputDelta.x))
				{
					// Horizontal movement is negated, so the figure spins opposite to the x delta.
					float drag = -ptr.inputDelta.x;
					float sign = Mathf.Sign(drag);
					// The sign is kept apart because Pow of a negative base is NaN. Any nonzero
					// movement counts as at least 5 pixels; zero stays zero and adds nothing.
					if (Mathf.Abs(drag) > 0.00001f)
					{
						drag = Mathf.Max(5, Mathf.Abs(drag));
					}

			        var dpi = Mathf.Max(PlatformQualitySettings.ScreenDPI, 96);

					// Example: 10 px at 96 dpi on a 1024-wide screen gives 10^1.4 ≈ 25.1, then
					// 25.1 / 1024 × 360 ≈ 8.8, times a 0.016 s frame ≈ 0.14 deg/s added.
					spinSpeed += (Mathf.Pow(drag / dpi * 96, 1.4f) / Screen.width * sign * maxSpinSpeed * SyberioGame.RealtimeDelta);
				}
				else
				{
					float drag = ptr.inputDelta.y;
					float sign = Mathf.Sign(drag);
					if (Mathf.Abs(drag) > 0.00001f)
					{
						drag = Mathf.Max(5, Mathf.Abs(drag));
					}

					// Vertical drags use raw pixels without the dpi scaling and divide by screen
					// height, scaled by maxPanSpeed.
					panSpeed += (Mathf.Pow(drag, 1.4f) / Screen.height * sign * maxPanSpeed * SyberioGame.RealtimeDelta);
				}
				break;

			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				// Release on or off the button ends the press, so the SmoothDamp calls return to
				// the slower 1 s decay.
				isPressed = false;
				break;

			case POINTER_INFO.INPUT_EVENT.TAP:
				float interval = doubleTapInterval;
				// A second tap within doubleTapInterval of the first toggles zoom; otherwise this
				// tap becomes the first of a new pair.
				if ((Time.realtimeSinceStartup - lastTapTime) <= interval)
				{
					isZoomed = !isZoomed;

					if (isZoomed)
					{
						// Zooming in by double tap also sets panY to its lowest value, so at full
						// scale the figure is shifted down by maxZoomAmount.
						panY = -maxZoomAmount;
						targetZoom = maxZoomAmount;
					}
					else
					{
						targetZoom = 1;
					}

					// float.MinValue makes the next gap huge, so a third tap right after a double
					// tap starts a new pair instead of toggling again.
					lastTapTime = float.MinValue;
				}
				else
				{
					lastTapTime = Time.realtimeSinceStartup;
				}
				break;
		}
	}

	/// <summary>
	/// Stores a world-space look target and refreshes the look timer; LateUpdate turns the head
	/// only while the timer and idle state allow.
	/// </summary>
	public void LookAtWorldPos(Vector3 position)
	{
		headLookPos = position;
		lastLookTime = Time.realtimeSinceStartup;
	}

	public void LookAtScreenPos(Vector3 position)
	{
		// Without the game singleton or its UI camera, the call does nothing and the timer is not
		// refreshed.
		Camera cam = SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists ? BsGame.Instance.UICamera : null;

		if (cam != null)
		{
			// Uses the screen depth of PlayerRoot, so the screen point becomes a world point level
			// with the figure.
			position.z = cam.WorldToScreenPoint(PlayerRoot.position).z;
			headLookPos = cam.ScreenToWorldPoint(position);

			// The dot is 1 when the figure faces the camera. Values between -0.15 and 0.15 become
			// 0.15, so a side-on figure still gets the target pulled toward the camera.
			float dotResult = Vector3.Dot(PlayerRoot.forward.normalized, -cam.transform.forward.normalized);

			if (Mathf.Abs(dotResult) < 0.15f)
			{
				dotResult = 0.15f;
			}

			// Moves the target toward the camera by dotResult units, for example 1 unit when
			// facing the camera directly.
			headLookPos += -cam.transform.forward * dotResult;

			lastLookTime = Time.realtimeSinceStartup;
		}
	}
	/// <summary>
	/// Runs after the base LateUpdate. The animated head rotation is saved, the bone is aimed at
	/// headLookPos to read back a local rotation, that rotation is clamped and smoothed, and the
	/// result is blended over the saved pose.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();

		// The weight rises only within headLookTimeout of the last LookAt call and only in idle;
		// otherwise it falls, so other states keep their animated head.
		if (lastLookTime + headLookTimeout > Time.realtimeSinceStartup && curStateName == "idle")
		{
			headLookWeight = Mathf.Clamp01(headLookWeight + SyberioGame.RealtimeDelta * 4);
		}
		else if (headLookWeight > 0)
		{
			headLookWeight = Mathf.Clamp01(headLookWeight - SyberioGame.RealtimeDelta * 4);
		}

		Vector3 dir = headLookPos - headBone.transform.position;
		// The look direction gets two fixed -90 degree turns, about up and then forward, before it
		// is applied to the bone.
		Quaternion neckPos_L = Quaternion.LookRotation(dir) * Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.AngleAxis(-90, Vector3.forward);

		// This is the animated local rotation before the overwrite below; the last line blends
		// back from it.
		Quaternion diff = headBone.localRotation;
		// Setting the world rotation is only a way to read the matching local rotation; the bone's
		// rotation is replaced again at the end.
		headBone.rotation = neckPos_L;

		Quaternion final = headBone.localRotation;

		Vector3 euler = final.eulerAngles;
		// Euler angles come back in 0..360; values above 180 are shifted down, so 350 becomes -10
		// and can be compared with negative limits.
		float x = euler.x > 180 ? euler.x - 360 : euler.x;
		float y = euler.y > 180 ? euler.y - 360 : euler.y;
		float z = euler.z > 180 ? euler.z - 360 : euler.z;

		// Each axis is clamped on its own side: a z of 300 maps to -60, below the default -5
		// minimum, so it becomes -5.
		if (x < 0 && x < minHeadRotation.x)
		{
			x = minHeadRotation.x;
		}
		else if (x > 0 && x > maxHeadRotation.x)
		{
			x = maxHeadRotation.x;
		}

		if (y < 0 && y < minHeadRotation.y)
		{
			y = minHeadRotation.y;
		}
		else if(y > 0 && y > maxHeadRotation.y)
		{
			y = maxHeadRotation.y;
		}

		if (z < 0 && z < minHeadRotation.z)
		{
			z = minHeadRotation.z;
		}
		else if(z > 0 && z > maxHeadRotation.z)
		{
			z = maxHeadRotation.z;
		}

		euler.Set(x, y, z);
		final.eulerAngles = euler;

		// The clamped rotation is approached with a fraction of delta × factor each frame, about
		// 0.067 at 60 fps with factor 4, giving gradual easing.
		currentLook = Quaternion.Slerp(currentLook, final, SyberioGame.RealtimeDelta * lookPseudoDampFactor);
		// At weight 0 the animated pose is left as it was; at weight 1 the smoothed look fully
		// replaces it.
		headBone.localRotation = Quaternion.Lerp(diff, currentLook, headLookWeight);
	}

	/// <summary>
	/// Only records a pose request (name, loop flag, wanted) for the states to act on; nothing is
	/// played directly here.
	/// </summary>
	public void PlayAnimation(string MoveName, bool Loop = false)
	{
		wantsToPose = true;
		nextPose = MoveName;
		wantsToPoseLoop = Loop;
	}

	/// <summary>
	/// Persistent effects are cancelled only when the request was looping, before the flags are
	/// cleared.
	/// </summary>
	public void StopAnimation()
	{
		if (wantsToPoseLoop)
		{
			CancelPersistentEffects();
		}

		wantsToPoseLoop = false;
		wantsToPose = false;
	}

	/// <summary>
	/// Builds the full named move table from Start and OnEquip: trail textures and blade material
	/// first, then idle, ability, upgrade and item-purchase moves. Actions sharing a first
	/// AddAction argument are grouped at the same point in the move.
	/// </summary>
	public void SetupMoves()
	{
		UpdateTextures();

		int upgradeBladeMaster = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.BladeBladeMaster);

		//instead of using proper Finisher moves like the combat controller
		//for store will, these combat move actions will always play the combo anims
		float slashDelay;
		// BladeMaster levels 1, 2 and 3 give 0.15, 0.2 and 0.3; any other level, including 0,
		// gives 0.1. The value is used only by Blademaster2's first blade trail.
		switch (upgradeBladeMaster)
		{
			case 1:
				slashDelay = 0.15f;
				break;
			case 2:
				slashDelay = 0.2f;
				break;
			case 3:
				slashDelay = 0.3f;
				break;
			default:
				slashDelay = 0.1f;
				break;
		}

		// Effects spawned through storeBank take the figure's layer.
		if (storeBank != null)
		{
			storeBank.StoreEffectLayer = gameObject.layer;
		}


		// Three idle variants, each setting its own idle animation; these are the only moves that
		// call CMASetIdleAnim.
		CombatMove move = new CombatMove("idle", 0.04f);
		move.AddAction(0, new CMASetIdleAnim("Store_Idle-Default"));
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, true, 8, false, false, true));
		actions.AddMove(move);

		move = new CombatMove("idle2", 0.04f);
		move.AddAction(0, new CMASetIdleAnim("Store_Idle-GunInspect"));
		move.AddAction(0, new CMAAnim("Store_Idle-GunInspect", 1f, 0, 0, 0, true, true, 8, false, false, true));
		actions.AddMove(move);

		move = new CombatMove("idle3", 0.04f);
		move.AddAction(0, new CMASetIdleAnim("Store_Idle-GunWhipe"));
		move.AddAction(0, new CMAAnim("Store_Idle-GunWhipe", 1f, 0, 0, 0, true, true, 8, false, false, true));
		actions.AddMove(move);

		move = new CombatMove("purchaseToast", 0.04f);
		move.AddAction(0, new CMAAnim("StoreReward", 1f, 0, 0, 0, true, true, 8, false, false, true));
		actions.AddMove(move);

		//ability moves

		move = new CombatMove("techcastblade", 0.04f);
		move.AddAction(0, new CMAPlaySound("burningBladeCast", false));
		move.AddAction(0, new CMAParticles(storeBank, "flamingPulse", moveTransform, Vector3.zero, Quaternion.identity));
		move.AddAction(0, new CMAAnim("Generic_Technique_Cast", 1f, 0, 5, 0, true, true, 3, true, false, true));

		// The persistent custom effect attaches to the weapon, so it needs Weapon set when the
		// moves are built.
		move.AddAction(15, new CMAPersistentCustomEffect("flamingBlade", Weapon.transform, Vector3.zero, Quaternion.identity));

		actions.AddMove(move);

		move = new CombatMove("techcastbarrier", 0.04f);
		move.AddAction(0, new CMAPlaySound("chargedbarriercast", false));
		move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1f, 0, 24, 0, true, true, 3, true, false, true));

		move.AddAction(14, new CMAPersistentCustomEffect("chargedBarrier", ChargedBarrierAttachPoint, Vector3.zero, Quaternion.identity));

		actions.AddMove(move);

		move = new CombatMove("techchargedshockwave", 0.04f);
		move.AddAction(0, new CMAPlaySound("staticdischargecharge", false));
		move.AddAction(0, new CMAAnim("Static_Discharge", 1f, 0, 4, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMAResetInput());

		// Particle and bone attach points are found by child name each time the moves are built;
		// the same bone names recur in the moves below.
		move.AddAction(0, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), new Vector3(-0.01f, 0.0f, 0.0f), Quaternion.LookRotation(Vector3.forward), 16));

		move.AddAction(22, new CMAPlaySound("staticdischargehit", false));
		move.AddAction(22, new CMACustomEffect(storeBank, "staticGroundPound2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3(-0.02445045f, 0.009123633f, -0.05347781f), Quaternion.identity));
		move.AddAction(22, new CMACustomEffect(storeBank, "shockFlashLarge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3(-0.02445045f, 0.009123633f, -0.05347781f), Quaternion.identity));


		actions.AddMove(move);

		move = new CombatMove("techhandcannon", 0.04f);
		move.AddAction(0, new CMAPlaySound("killshotcharge", false));
		move.AddAction(0, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, true, false, 2, false, false, true));
		move.AddAction(0, new CMARepeatingParticles(storeBank, "flameCharge2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 14));


		move.AddAction(12, new CMAParticles(storeBank, "muzzleFlashCharged1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0, 180, -10)));
		move.AddAction(12, new CMACustomEffect(storeBank, "fireFlashLarge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));


		move.AddAction(12, new CMAAnim("Charged_Shot3", 1f, 0, 4, 0, true, true, 0, true, false, true));

		actions.AddMove(move);

		move = new CombatMove("techhollowpointrounds", 0.04f);
		move.AddAction(0, new CMAPlaySound("hollowpointcast", false));
		move.AddAction(0, new CMAAnim("Weapon_Charges", 1f, 0, 2, 0, true, true, 3, true, false, true));

		move.AddAction(6, new CMAParticles(storeBank, "hollowPointCast", BSUtil.FindChildTransform(gameObject, "Gunblade"), Vector3.zero, Quaternion.identity));

		// This and the other persistent effects are tracked through persistentCustomEffect and
		// persistentParticleEffect, so Reset, OnToggle and looping StopAnimation can end them.
		move.AddAction(15, new CMAPersistentParticleEffect("hollowPointActive", Weapon.transform));

		actions.AddMove(move);

		move = new CombatMove("techimpale", 0.04f);
		move.AddAction(0, new CMAPlaySound("rendasundercharge", false));
		move.AddAction(0, new CMAAnim("Rend_Assunder", 1f, 0, 5, 0, true, true, 3, false, false, true));
		move.AddAction(18, new CMARepeatingParticles(storeBank, "Rend", Weapon.transform, new Vector3(-0.65f, 0, 0), Quaternion.identity, 6));

		actions.AddMove(move);

		move = new CombatMove("techincendiaryrounds", 0.04f);
		move.AddAction(0, new CMAPlaySound("incendiaryroundscast", false));
		move.AddAction(0, new CMAAnim("Weapon_Charges", 1f, 0, 2, 0, true, true, 3, true, false, true));
		move.AddAction(15, new CMAPersistentCustomEffect("incendiaryRoundsActive", BSUtil.FindChildTransform(gameObject, "Gunblade"), Vector3.zero, Quaternion.identity));
		move.AddAction(15, new CMAParticles(storeBank, "flameChargeLevelPop2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));


		actions.AddMove(move);

		move = new CombatMove("techcastregen", 0.04f);
		move.AddAction(0, new CMAPlaySound("regenerationcast", false));
		move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1f, 0, 24, 0, true, true, 3, true, false, true));

		move.AddAction(15, new CMAPersistentParticleEffect("regeneration", RegenerationAttachPoint, Vector3.zero, Quaternion.AngleAxis(90, Vector3.back)));

		actions.AddMove(move);

		move = new CombatMove("techcastsecondwind", 0.04f);
		move.AddAction(0, new CMAPlaySound("regenerationcast", false));
		move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1f, 0, 24, 0, true, true, 3, true, false, true));

		move.AddAction(14, new CMACustomEffect(storeBank, "secondWind", SecondWindAttachPoint, Vector3.zero, Quaternion.identity));

		actions.AddMove(move);

		move = new CombatMove("techstaticrounds", 0.04f);
		move.AddAction(0, new CMAPlaySound("staticrevolvercast", false));
		move.AddAction(0, new CMAAnim("Weapon_Charges", 1f, 0, 2, 0, true, true, 3, true, false, true));

		move.AddAction(0, new CMARepeatingParticles(storeBank, "staticFistBlock", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 18));

		move.AddAction(15, new CMAPersistentCustomEffect("staticRounds", Weapon.transform, Vector3.zero, Quaternion.identity));
		move.AddAction(15, new CMAParticles(storeBank, "staticFistBlockHit", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));

		actions.AddMove(move);

		move = new CombatMove("techcastunrelenting", 0.04f);
		move.AddAction(0, new CMAPlaySound("unrelentingcast", false));
		move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1f, 0, 24, 0, true, true, 3, true, false, true));

		move.AddAction(14, new CMAPersistentCustomEffect("unrelentingAssaultActive", Weapon.transform, Vector3.zero, Quaternion.identity));

		actions.AddMove(move);

		// Three Blademaster tiers: tier 1 is one upslash, tier 2 chains two finisher animations
		// with smoke, and tier 3 chains three animations ending in a lunge.
		move = new CombatMove("Blademaster1", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Blademaster-UpSlash", 1.33f, 0, 0, 0, true, true, 3, true, false, true));
		move.AddAction(6, new CMAPlaySound("swingmeleehard", false));
		move.AddAction(6, new CMABladeTrail(9, .25f));
		actions.AddMove(move);

		move = new CombatMove("Blademaster2", 0.04f);
		move.AddAction(0, new CMAAnim("Combo_Finisher_3_L", 1f, 0, 0, 0, true, true, 3, true, false, true));
		move.AddAction(2, new CMABladeTrail(11, slashDelay));
		move.AddAction(2, new CMAPlaySound("swingmeleehard", false));
		move.AddAction(13, new CMAAnim("Combo_Finisher_6", 1f, 0, 7, 0, true, true, 3, true, false, true));
		move.AddAction(25, new CMAPlaySound("swingmeleehard", false));
		move.AddAction(25, new CMABladeTrail(18, .25f));
		move.AddAction(36, new CMAParticles(storeBank, "spinSmoke", PlayerRoot, new Vector3(0, 0, 0), Quaternion.identity));
		actions.AddMove(move);

		move = new CombatMove("Blademaster3", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Blademaster-UpSlash", 1.33f, 0, 0, 0, true, false, 3, false, false, true));
		move.AddAction(6, new CMABladeTrail(17, .25f));
		move.AddAction(6, new CMAPlaySound("swingmeleehard", false));
		move.AddAction(10, new CMAAnim("Combo_Finisher_3_L", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(12, new CMAPlaySound("swingmeleehard", false));
		move.AddAction(23, new CMAAnim("Rend_Assunder", 1f, 13, 3, 0, true, true, 3, true, false, true));
		move.AddAction(29, new CMABladeTrail(11, .25f));
		move.AddAction(34, new CMAPlaySound("stablunge", false));
		move.AddAction(34, new CMAParticles(storeBank, "jumpSmoke", PlayerRoot, new Vector3(0, 0, 0), Quaternion.identity));
		actions.AddMove(move);

		// The BruteForce tiers recolour the trail from BladeRampTextures[1..3] only when the array
		// is long enough; the same two swings and a finisher come sooner in each tier, with longer
		// trails.
		move = new CombatMove("BruteForce1", 0.04f);
		if (BladeRampTextures != null && BladeRampTextures.Length > 1)
		{
			move.AddAction(0, new CMAChangeTrailColour(BladeRampTextures[1]));
		}
		move.AddAction(0, new CMAAnim("R2", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(3, new CMABladeTrail(6, .15f));
		move.AddAction(3, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(15, new CMAAnim("R1", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(16, new CMABladeTrail(6, .15f));
		move.AddAction(16, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(26, new CMAAnim("Combo_Finisher_3", 1f, 0, 4, 0, true, true, 4, true, false, true));
		move.AddAction(27, new CMABladeTrail(6, .15f));
		move.AddAction(28, new CMAPlaySound("swingmeleehard", false));
		actions.AddMove(move);

		move = new CombatMove("BruteForce2", 0.04f);
		if (BladeRampTextures != null && BladeRampTextures.Length > 2)
		{
			move.AddAction(0, new CMAChangeTrailColour(BladeRampTextures[2]));
		}
		move.AddAction(0, new CMAAnim("R2", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(3, new CMABladeTrail(6, .2f));
		move.AddAction(3, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(13, new CMAAnim("R1", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(14, new CMABladeTrail(6, .2f));
		move.AddAction(14, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(22, new CMAAnim("Combo_Finisher_3", 1f, 0, 4, 0, true, true, 4, true, false, true));
		move.AddAction(23, new CMABladeTrail(6, .2f));
		move.AddAction(24, new CMAPlaySound("swingmeleehard", false));
		actions.AddMove(move);

		move = new CombatMove("BruteForce3", 0.04f);
		if (BladeRampTextures != null && BladeRampTextures.Length > 3)
		{
			move.AddAction(0, new CMAChangeTrailColour(BladeRampTextures[3]));
		}
		move.AddAction(0, new CMAAnim("R2", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(3, new CMABladeTrail(6, .3f));
		move.AddAction(3, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(11, new CMAAnim("R1", 1f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(12, new CMABladeTrail(6, .3f));
		move.AddAction(12, new CMAPlaySound("swingmeleesoft", false));
		move.AddAction(18, new CMAAnim("Combo_Finisher_3", 1f, 0, 4, 0, true, true, 4, true, false, true));
		move.AddAction(19, new CMABladeTrail(6, .3f));
		move.AddAction(21, new CMAPlaySound("swingmeleehard", false));
		actions.AddMove(move);

		// The ChargedShot tiers add charge stages: tier 1 has one pop before the shot, tier 2 two,
		// and tier 3 three, with a larger muzzle flash at each tier.
		move = new CombatMove("ChargedShot1", 0.04f);
		move.AddAction(0, new CMAAnim("Charged_Shot1", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(0, new CMAPlaySound("chargedshotloop1", true));
		move.AddAction(6, new CMARepeatingParticles(storeBank, "flameCharge0", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(16, new CMAParticles(storeBank, "flameChargeLevelPop1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMARepeatingParticles(storeBank, "flameCharge1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(16, new CMAPlaySound("chargedshotcharge2", false));
		move.AddAction(23, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, false, false, 0, false, true, true));
		move.AddAction(26, new CMAAnim("Charged_Shot3", 1f, 0, 4, 0, false, true, 0, true, false, true));
		move.AddAction(26, new CMAParticles(storeBank, "muzzleFlashCharged1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0, 180, -10)));
		move.AddAction(26, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(26, new CMAPlaySound("revolvershot", false));
		actions.AddMove(move);

		move = new CombatMove("ChargedShot2", 0.04f);
		move.AddAction(0, new CMAAnim("Charged_Shot1", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(0, new CMAPlaySound("chargedshotloop1", true));
		move.AddAction(6, new CMARepeatingParticles(storeBank, "flameCharge0", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(16, new CMAParticles(storeBank, "flameChargeLevelPop1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMARepeatingParticles(storeBank, "flameCharge1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 5));
		move.AddAction(16, new CMAPlaySound("chargedshotcharge2", false));
		move.AddAction(21, new CMAParticles(storeBank, "flameChargeLevelPop2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(21, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(21, new CMARepeatingParticles(storeBank, "flameCharge2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(21, new CMAPlaySound("chargedshotcharge2", false));
		move.AddAction(23, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, false, false, 0, false, true, true));
		move.AddAction(31, new CMAAnim("Charged_Shot3", 1f, 0, 4, 0, false, true, 0, true, false, true));
		move.AddAction(31, new CMAParticles(storeBank, "muzzleFlashCharged2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0, 180, -10)));
		move.AddAction(31, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(31, new CMAPlaySound("revolvershot", false));
		actions.AddMove(move);

		move = new CombatMove("ChargedShot3", 0.04f);
		move.AddAction(0, new CMAAnim("Charged_Shot1", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(0, new CMAPlaySound("chargedshotloop1", true));
		move.AddAction(6, new CMARepeatingParticles(storeBank, "flameCharge0", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(16, new CMAParticles(storeBank, "flameChargeLevelPop1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(16, new CMARepeatingParticles(storeBank, "flameCharge1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 5));
		move.AddAction(16, new CMAPlaySound("chargedshotcharge2", false));
		move.AddAction(21, new CMAParticles(storeBank, "flameChargeLevelPop2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(21, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(21, new CMARepeatingParticles(storeBank, "flameCharge2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 5));
		move.AddAction(21, new CMAPlaySound("chargedshotcharge2", false));
		move.AddAction(23, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, false, false, 0, false, true, true));
		move.AddAction(26, new CMAParticles(storeBank, "flameChargeLevelPop3", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(26, new CMACustomEffect(storeBank, "fireFlashLarge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(26, new CMARepeatingParticles(storeBank, "flameCharge3", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 10));
		move.AddAction(26, new CMAPlaySound("chargedshotcharge3", false));
		move.AddAction(36, new CMAAnim("Charged_Shot3", 1f, 0, 4, 0, false, true, 0, true, false, true));
		move.AddAction(36, new CMAParticles(storeBank, "muzzleFlashCharged3", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0, 180, -10)));
		move.AddAction(36, new CMACustomEffect(storeBank, "fireFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
		move.AddAction(36, new CMAPlaySound("revolvershot", false));

		actions.AddMove(move);

		// The StoppingPower tiers differ only in muzzle-flash effect; each ends with a bare
		// CombatMoveAction at 80, long after the shot at 33.
		move = new CombatMove("StoppingPower1", 0.04f);
		move.AddAction(0, new CMAAnim("Store_StoppingPower", 1f, 0, 2, 0, true, false, 4, true, false, true));
		move.AddAction(33, new CMAParticles(storeBank, "muzzleFlashCharged1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(33, new CMAPlaySound("revolvershot", false));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("StoppingPower2", 0.04f);
		move.AddAction(0, new CMAAnim("Store_StoppingPower", 1f, 0, 2, 0, true, false, 4, true, false, true));
		move.AddAction(33, new CMAParticles(storeBank, "muzzleFlashCharged2", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(33, new CMAPlaySound("revolvershot", false));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("StoppingPower3", 0.04f);
		move.AddAction(0, new CMAAnim("Store_StoppingPower", 1f, 0, 2, 0, true, false, 4, true, false, true));
		move.AddAction(33, new CMAParticles(storeBank, "muzzleFlashCharged3", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(33, new CMAPlaySound("revolvershot", false));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		// The three ChargedFist tiers are built from identical actions.
		move = new CombatMove("ChargedFist1", 0.04f);
		move.AddAction(0, new CMAAnim("Haymaker", 1f, 11, 5, 0, true, true, 5, true, false, true));
		move.AddAction(8, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 3));
		move.AddAction(11, new CMAPlaySound("haymaker", false));
		move.AddAction(11, new CMAParticles(storeBank, "staticFistHaymakerHit", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		move.AddAction(11, new CMACustomEffect(storeBank, "shockFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		actions.AddMove(move);

		move = new CombatMove("ChargedFist2", 0.04f);
		move.AddAction(0, new CMAAnim("Haymaker", 1f, 11, 5, 0, true, true, 5, true, false, true));
		move.AddAction(8, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 3));
		move.AddAction(11, new CMAPlaySound("haymaker", false));
		move.AddAction(11, new CMAParticles(storeBank, "staticFistHaymakerHit", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		move.AddAction(11, new CMACustomEffect(storeBank, "shockFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		actions.AddMove(move);

		move = new CombatMove("ChargedFist3", 0.04f);
		move.AddAction(0, new CMAAnim("Haymaker", 1f, 11, 5, 0, true, true, 5, true, false, true));
		move.AddAction(8, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 3));
		move.AddAction(11, new CMAPlaySound("haymaker", false));
		move.AddAction(11, new CMAParticles(storeBank, "staticFistHaymakerHit", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		move.AddAction(11, new CMACustomEffect(storeBank, "shockFlashSmall", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		actions.AddMove(move);

		// QuickDraw tiers fire two, three or four shots in shorter gaps and end with a reload at
		// rising speeds of 1.6, 1.7 and 1.8.
		move = new CombatMove("QuickDraw1", 0.04f);
		move.AddAction(0, new CMAAnim("T1_long", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(6, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(6, new CMAPlaySound("revolvershot", false));

		move.AddAction(11, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(13, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(13, new CMAPlaySound("revolvershot", false));

		move.AddAction(15, new CMAAnim("Reload", 1.6f, 30, 6, 0, true, true, 6, true, false, true));
		move.AddAction(15, new CMAPlaySound("gunreload", false));

		actions.AddMove(move);

		move = new CombatMove("QuickDraw2", 0.04f);
		move.AddAction(0, new CMAAnim("T1_long", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(6, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(6, new CMAPlaySound("revolvershot", false));

		move.AddAction(10, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(12, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(12, new CMAPlaySound("revolvershot", false));

		move.AddAction(16, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(18, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(18, new CMAPlaySound("revolvershot", false));

		move.AddAction(20, new CMAAnim("Reload", 1.7f, 30, 6, 0, true, true, 6, true, false, true));
		move.AddAction(20, new CMAPlaySound("gunreload", false));

		actions.AddMove(move);

		move = new CombatMove("QuickDraw3", 0.04f);
		move.AddAction(0, new CMAAnim("T1_long", 1f, 0, 0, 0, true, false, 4, true, false, true));
		move.AddAction(6, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(6, new CMAPlaySound("revolvershot", false));

		move.AddAction(9, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(11, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(11, new CMAPlaySound("revolvershot", false));

		move.AddAction(14, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(16, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(16, new CMAPlaySound("revolvershot", false));

		move.AddAction(19, new CMAAnim("T1_long", 1f, 4, 0, 0, true, false, 1, true, false, true));
		move.AddAction(21, new CMAParticles(storeBank, "muzzleFlash", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0), Quaternion.Euler(0, 180, -10)));
		move.AddAction(21, new CMAPlaySound("revolvershot", false));

		move.AddAction(23, new CMAAnim("Reload", 1.8f, 30, 6, 0, true, true, 6, true, false, true));
		move.AddAction(23, new CMAPlaySound("gunreload", false));

		actions.AddMove(move);

		// StaticBarrier tier 1 only blocks, and tiers 2 and 3 add a discharge with ground-pound
		// effects; tiers 2 and 3 match apart from action order at point 0.
		move = new CombatMove("StaticBarrier1", 0.04f);
		move.AddAction(0, new CMAAnim("Block", 1f, 0, 0, 0, true, false, 4, true, true, true));
		move.AddAction(0, new CMAPlaySound("ironfistblocked", true));
		move.AddAction(0, new CMARepeatingParticles(storeBank, "staticFistBlock", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 60));

		move.AddAction(25, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("StaticBarrier2", 0.04f);
		move.AddAction(0, new CMAAnim("Block", 1f, 0, 0, 0, true, false, 4, true, true, true));
		move.AddAction(0, new CMAPlaySound("ironfistblocked", true));
		move.AddAction(0, new CMARepeatingParticles(storeBank, "staticFistBlock", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 60));

		move.AddAction(25, new CMAAnim("Static_Discharge", 1f, 14, 2, 0, true, true, 4, true, false, true));
		move.AddAction(25, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 9));

		move.AddAction(30, new CMAPlaySound("staticdischargehit", false));
		move.AddAction(34, new CMACustomEffect(storeBank, "staticGroundPound1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3(-0.02445045f, 0.009123633f, -0.05347781f), Quaternion.identity));
		move.AddAction(34, new CMACustomEffect(storeBank, "shockFlashLarge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		move.AddAction(35, new CMAParticles(storeBank, "landSmoke", PlayerRoot, Vector3.zero, Quaternion.identity));
		actions.AddMove(move);

		move = new CombatMove("StaticBarrier3", 0.04f);
		move.AddAction(0, new CMAAnim("Block", 1f, 0, 0, 0, true, false, 4, true, true, true));
		move.AddAction(0, new CMARepeatingParticles(storeBank, "staticFistBlock", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 60));
		move.AddAction(0, new CMAPlaySound("ironfistblocked", true));

		move.AddAction(25, new CMAAnim("Static_Discharge", 1f, 14, 2, 0, true, true, 4, true, false, true));
		move.AddAction(25, new CMARepeatingParticles(storeBank, "staticFistCharge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 9));

		move.AddAction(30, new CMAPlaySound("staticdischargehit", false));
		move.AddAction(34, new CMACustomEffect(storeBank, "staticGroundPound1", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3(-0.02445045f, 0.009123633f, -0.05347781f), Quaternion.identity));
		move.AddAction(34, new CMACustomEffect(storeBank, "shockFlashLarge", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
		move.AddAction(35, new CMAParticles(storeBank, "landSmoke", PlayerRoot, Vector3.zero, Quaternion.identity));
		actions.AddMove(move);

		// Health repeats a hand particle effect, while Spirit attaches a persistent custom effect
		// to the same hand.
		move = new CombatMove("Health", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Health-Spirit", 1f, 0, 0, 0, true, false, 4, true, true, true));
		move.AddAction(0, new CMARepeatingParticles(storeBank, "Health", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), new Vector3(-0.008688692f, -8.349255e-08f, -0.0116676f), Quaternion.identity, 60));

		move.AddAction(25, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("Spirit", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Health-Spirit", 1f, 0, 0, 0, true, false, 4, true, true, true));
		move.AddAction(0, new CMAPersistentCustomEffect("Spirit", BSUtil.FindChildTransform(gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), new Vector3(-0.01232605f, -0.002871768f, -0.004f), Quaternion.identity));

		move.AddAction(25, new CombatMoveAction());
		actions.AddMove(move);

		//item buys
		move = new CombatMove("itemPotion", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemPotion", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemPotion", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemSpirit", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSpirit", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSpirit", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemMolasses", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemMolasses", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemMolasses", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemRabbitsFoot", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemRabbitsFoot", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemRabbitsFoot", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemSnakeOil", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSnakeOil", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSnakeOil", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemDice", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemDice", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemDice", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		// The elixir plays both the spirit and potion sounds and effects at once.
		move = new CombatMove("itemElixir", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSpirit", false));
		move.AddAction(0, new CMAPlaySound("itemPotion", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSpirit", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemPotion", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		//grade up item buys
		move = new CombatMove("itemPotionHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemPotion", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemPotionHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemSpiritHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSpirit", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSpiritHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemMolassesHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemMolasses", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemMolassesHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemRabbitsFootHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemRabbitsFoot", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemRabbitsFootHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		actions.AddMove(move);

		move = new CombatMove("itemSnakeOilHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSnakeOil", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSnakeOilHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemDiceHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemDice", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemDiceHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);

		move = new CombatMove("itemElixirHigh", 0.04f);
		move.AddAction(0, new CMAAnim("Store_Idle-Default", 1f, 0, 0, 0, true, false, 8, false, true, true));
		move.AddAction(0, new CMAPlaySound("itemSpirit", false));
		move.AddAction(0, new CMAPlaySound("itemPotion", false));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemSpiritHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(0, new CMACustomEffect(storeBank, "itemPotionHigh", PlayerRoot, Vector3.zero, Quaternion.identity, true));
		move.AddAction(80, new CombatMoveAction());
		actions.AddMove(move);
	}

	/// <summary>
	/// Applies tex to the _RampTex slot of every weapon trail material. A null tex falls back to
	/// each material's current ramp, and once tex has a value it is reused for the later trails.
	/// Errors are logged, not thrown.
	/// </summary>
	public void SetTrailTexture(Texture tex)
	{
		try
		{
			if (WeaponTrails != null && WeaponTrails.Length > 0)
			{
				foreach (MeleeWeaponTrail trail in WeaponTrails)
				{
					Material mat = trail.GetMaterial();

					if (mat != null)
					{
						tex = tex != null ? tex : mat.GetTexture("_RampTex");
						mat.SetTexture("_RampTex", tex);
					}
				}
			}
		}
		catch (System.Exception exception)
		{
			Debug.LogError("Couldn't set blade texture" + exception.Message);
		}
	}

	/// <summary>
	/// Returns the ramp of the first trail that has a material, or null when there are no trails or
	/// an error is logged.
	/// </summary>
	public Texture GetTrailTexture()
	{
		try
		{
			if (WeaponTrails != null && WeaponTrails.Length > 0)
			{
				foreach (MeleeWeaponTrail trail in WeaponTrails)
				{
					Material mat = trail.GetMaterial();

					if (mat != null)
					{
						return mat.GetTexture("_RampTex");
					}
				}
			}
		}
		catch (System.Exception exception)
		{
			Debug.LogError("Couldn't get blade texture" + exception.Message);
		}

		return null;
	}

	/// <summary>
	/// Called at the start of SetupMoves: selects the trail ramp by BruteForce level and the blade
	/// material by whether both blade upgrades are maxed.
	/// </summary>
	private void UpdateTextures()
	{
		Texture tex = null;

		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			int rampTexLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.BladeBruteForce);

			// The level indexes the array directly: level 2 picks element 2, and a level past the
			// end leaves tex null, so the current ramps stay.
			if (BladeRampTextures != null && BladeRampTextures.Length > rampTexLevel)
			{
				tex = BladeRampTextures[rampTexLevel];
			}
		}

		SetTrailTexture(tex);

		// The blade mesh is found by child name; without it or without UpgradedBladeMaterial the
		// blade material is not touched.
		Transform weaponMesh = BSUtil.FindChildTransform(gameObject, "William_Gunblade_Mesh");
		Renderer weaponRend = weaponMesh != null ? weaponMesh.renderer : null;

		if (weaponRend != null && UpgradedBladeMaterial != null)
		{
			BSPlayerStats playerStats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;

			// Both BruteForce and BladeMaster must equal the configured maximum count; any lower
			// level selects DefaultBladeMaterial.
			if (playerStats.GetUpgradeLevel(Upgrade.BladeBruteForce) == BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount &&
				playerStats.GetUpgradeLevel(Upgrade.BladeBladeMaster) == BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount)
			{
				weaponRend.material = UpgradedBladeMaterial;
			}
			else
			{
				weaponRend.material = DefaultBladeMaterial;
			}
		}
	}

	/// <summary>
	/// Keeps at most one persistent custom effect: the same name again does nothing, and a
	/// different name cancels the old one first.
	/// </summary>
	public void AttachCustomEffect(string EffectName, Transform attachPosition, Vector3 offset, Quaternion rotation)
	{
		if (persistentCustomEffect == EffectName)
		{
			return;
		}

		if (persistentCustomEffect != null)
		{
			CancelCustomEffect();
		}

		if (storeBank != null)
		{
			// The name is recorded only when storeBank exists, so without it nothing is tracked or
			// later cancelled.
			storeBank.EmitCustom(EffectName, attachPosition, offset, rotation);
			persistentCustomEffect = EffectName;
		}
	}

	/// <summary>
	/// Unlike the custom effect there is no same-name check, so a repeat call stops and restarts
	/// the particle effect.
	/// </summary>
	public void AttachParticleEffect(string EffectName, Transform attachPosition, Vector3 position, Quaternion rotation)
	{
		if (persistentParticleEffect != null)
		{
			CancelParticleEffect();
		}

		if (storeBank != null)
		{
			storeBank.StartEmitParticles(EffectName, attachPosition, position, rotation);
			persistentParticleEffect = EffectName;
		}
	}

	/// <summary>
	/// Ends both tracked effects; each one is cleared only when storeBank exists.
	/// </summary>
	public void CancelPersistentEffects()
	{
		CancelParticleEffect();
		CancelCustomEffect();
	}

	private void CancelParticleEffect()
	{
		if (persistentParticleEffect != null && storeBank != null)
		{
			storeBank.StopEmitParticles(persistentParticleEffect);
			persistentParticleEffect = null;
		}
	}

	private void CancelCustomEffect()
	{
		if (persistentCustomEffect != null && storeBank != null)
		{
			storeBank.CancelCustom(persistentCustomEffect);
			persistentCustomEffect = null;
		}
	}

	/// <summary>
	/// Scene light saved by SetLightAndMaterials so ResetLight can restore it; it stays null until
	/// that call gets a helper.
	/// </summary>
	private Light normalSceneLight;
	/// <summary>
	/// Disables the helper's current light, makes storeLight the helper's default and global light,
	/// then sets fakeLM on the figure's materials. Call ResetLight afterwards to undo the light
	/// swap.
	/// </summary>
	public void SetLightAndMaterials(ShaderSetupHelper helper)
	{
		if (helper != null)
		{
			normalSceneLight = helper.DefaultLight;
			if (normalSceneLight != null)
			{
				normalSceneLight.enabled = false;
			}

			helper.DefaultLight = storeLight;
			helper.SetGlobalLightData(storeLight);
		}

		PelvevelRender[] willMats = GetComponentsInChildren<PelvevelRender>();

		foreach (PelvevelRender thing in willMats)
		{
			if (thing.renderer)
			{
				// Renderer.materials returns per-renderer material instances, so _SM is set only
				// on materials that declare that property and shared assets are not changed.
				foreach (var mat in thing.renderer.materials)
				{
					if (mat != null && mat.HasProperty("_SM"))
					{
						mat.SetTexture("_SM", fakeLM);
					}
				}
			}
		}
	}

	/// <summary>
	/// Restores and re-enables the saved scene light; this does nothing unless SetLightAndMaterials
	/// saved a light first.
	/// </summary>
	public void ResetLight(ShaderSetupHelper helper)
	{
		if (helper != null && normalSceneLight != null)
		{
			helper.DefaultLight = normalSceneLight;
			normalSceneLight.enabled = true;
			helper.SetGlobalLightData(helper.DefaultLight);
		}
	}
}
