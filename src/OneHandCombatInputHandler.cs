using UnityEngine;
using System.Collections.Generic;

public class OneHandCombatInputHandler : TouchCombatInputHander {

	protected class SwipeTarget {
		public TargetableObject obj;
		public float percent;
		public bool passedCenter;
		public bool used;
		public Vector2 lastVectorTo = Vector2.zero;
		public Vector2 lastMomentum = Vector2.zero;

		public SwipeTarget( TargetableObject target, float startPercent, Vector2 startVectorTo, Vector2 startMomentum ) {
			obj = target;
			percent = startPercent;
			lastVectorTo = startVectorTo;
			lastMomentum = startMomentum;
		}
	}

	// A projection is a world space bounding box to screen space bounding square area.
	public class Projection {
		public Rect rect = new Rect();
		public TargetableObject obj;
		public bool isVisible;
		public bool wasVisible;
		public bool cornerUpdateToggle;

		public Projection( TargetableObject projectedObj ) {
			obj = projectedObj;
		}
	}

	private Rect EmptyRect = new Rect(0f,0f,0f,0f);

	// Touch vs objects-in-world logic. -------
	public float boxBottomClip = 0.30f;
	/// <summary>
	/// The maximum percentage a single object's projection bounding box can take up the screen.
	/// Full screen bounding box objects do not get highlight icons and are ignored by input.
	/// Set to 1 to remove this restriction.
	/// </summary>
	public float maxValidTouchPercent = 0.80f;
	
	public float minTouchWidthPercent = 0.1f;
	public float minTouchHeightPercent = 0.1f;
	
	public float maxTouchWidthPercent = 0.35f;
	public float maxTouchHeightPercent = 1f;
	public int projectionIconMarginPx = 10;

	public Texture debugTex;
	
	// End world logic. -------



	// Input logic. ------
	public float touchSwipeAngleThreshold = 75f;
	public float lookSensitivity = 2f;					// Higher is more sensitive.
	public float touchMomentumSmoothFactor = 3f;
	public float doubleTapInterval = 0.4f;
	public float doubleTapWanderPercent = 0.01f;

	protected float mouseTouchLastUpdate;
	public float mouseTouchUpdateInterval = 0.02f;

	protected List<TargetableObject> touchStartedOn = new List<TargetableObject>();

	// touch data info
	protected bool touchExists;
	protected bool touchIsNew;
	protected bool touchActive;
	protected bool touchCanBeDouble;
	protected Vector2 touchCurPos;			// Current position
	protected Vector2 touchCurDelta;
	protected Vector2 touchStartPos;
	protected Vector2 touchLastPos;			// Last position
	protected Vector2 touchLastDelta;
	protected Vector2 touchDirMomentum;		// Direction from the last direction change
	
	protected Vector2 touchTapLastReleasePos;

	protected List<SwipeTarget> swipeTargets = new List<SwipeTarget>();
	protected int swipeIndex;
	protected float swipeScreenInches;
	protected bool swipeConsumed;
	public float slashSwipeThresholdInches = 0.2f;
	public float slashSwipeTargetPercent = 0.2f;

	protected bool touchExists2;
	protected bool touchIsNew2;
	protected bool touchActive2;
	protected bool touchCanBeDouble2;
	protected Vector2 touchCurPos2;
	protected Vector2 touchCurDelta2;
	protected Vector2 touchStartPos2;
	protected Vector2 touchLastPos2;
	protected Vector2 touchLastDelta2;
	protected Vector2 touchDirMomentum2;
	protected Vector2 touchTapLastReleasePos2;
	protected bool movingDuringTouch2;
	protected Vector2 moveDodgeDirection;

	protected Vector2 touchCurPosAvg;
	protected Vector2 touchCurDeltaAvg;
	protected Vector2 touchLastPosAvg;

	public float upSwipeThreshold = 1f;
	public float touchActiveLastTime;
	protected float touchTapLastTime;
	protected float touchTapLastTime2;
	public float touchTapTimeout = 0.2f;			// Seconds after press to release to count a tap
	public float touchTapSkidInchPercent = 0.01f;	// Inches a released touch can move before canceling the tap.
	protected float touchUpdateLastTime;
	protected float touchUpdateLastTime2;
	
	public float maxBlockTouchMomentum = 20;             // Quick swipe threshold in inches/time.
	public float maxBlockTouchMomentumWithSwipe = 10;
	public float blockedHitDischargeTimeout = 0.5f;		// Seconds to charge when touching blocked counter.

	public float doubleTapDistance = 1.5f;				// Max distance second finger can diverge from first and still start another touch.

	public float moveHoldTimeout = 0.08f;


	public GameObject groundObject;
	
	protected Vector3 smoothMovePos = new Vector3();
	protected Vector3 prevReverseMoveDir = new Vector3();
	protected bool movedLastUpdate;
	protected bool reversedLastUpdate;
	public bool lowerScreenDodgeArea = false;
	public int reverseDirectionTickThreshold = 3;

	// Navigation input settings. -------
	// rotation
	public float navStandingTurnSensitivity = 10000f;
	public float navStandingTurnMinSpeed = 30f;
	public float navStandingTurnMaxSpeed = 800f;
	public float navMovingTurnSensitivity = 5000f;
	public float navMovingTurnMinSpeed = 20f;
	public float navMovingTurnMaxSpeed = 600f;
	// movement and turn speed scale
	public float minTurnSpeedScale = 0.10f;				// Narrowest scale turn scale at edge. 1 is undampened (pc game has edge versions, not 1).
	public float minTurnSpeedZoneWidth = 0.25f;			// x percent of screen that can go down to mintickscale. 1 = 100% of screen x, 0.5 = vertical center. Valid for x, and inverted for y!
	public float turnSpeedCurveExponent = 2.5f;			// 2.0 = full circle, more or less is a corner.
	// navControlScheme edge turn rotations
	public float navEdgeTurnStartPercent = 0.9f;		// Percent of screen past 0.5 that entry turning
	public float navEdgeTurnMaxSize = 0.05f;     // Percent of screen past edge that derives edge rotation power.
	// walk settings
	public float navBottomWalkPercent = 0.15f;			// Percentage of screen up from 0 that triggers auto-walk mode (holding touch at bottom makes nav unfreeze).
	public float navTapWalkDistance = 1.75f;			// Distance to walk to on taps.

	// movement
	public float moveScaleMarginSides = 0.15f;              //Percentage of screen that creates movement node dead zone on sides
	public float moveScaleMarginBottom = 0.15f;             //Percentage of screen that creates movement node dead zone on bottom
	public float movePointClampDistance = 2f;           // Meter distance of the maximum move node from player.

	// dodging
	public float dodgeMarginBottom = 0.3f;				// Defualt lower screen dodging screen percentage.

	// Settings relevant to vs bs turning input curve esque.
	public float deadZoneMarginBottom = 0.2f;
	public float deadZoneReverseMargin = 0.075f; // up past this margin and "reversed direction" is completely allowed again
	public float deadZoneMarginWidth = 0.6f;			// 1 = x of screen (keep at 1), 0.5 = center (not valid)
	public float deadZoneMarginEase = 0.3f;				// How far into the middle portion (vertically) that goes from has far right/left you are into linear dampen
	public float moveScaleMarginScaleRate = 5f;			// Multiplicative factor for dampening at window from 0 to deadZoneMarginWidth.	
	public float moveInputSmoothFactor = 3f;

	public bool shootingGalleryRunCanCancelShoot = true;

	public float bottomMarginSize = 0.15f;

	public float bottomEdgeMarginSize = 0.2f;
	public float bottomEdgeMarginWidth = 0.5f;

	public float edgeWalkAngle = 5;

	public float deadzoneWidth = 0.01f;
	public float deadzoneTopWidth = 0.1f;
	public float endDeadzoneWidth = 0.1f;
	public float enterStrafeBackAngleThreshold = 15f;
	public float movementArea = 0.5f;	// percentage of screen where activly tracked.

	public float shootingGalleryStrafeThreshold = 0.2f;	// Players can force controller to strafe instead of face camera to whatever if they swipe to the bottom of the screen.

	// vpad design
	public bool useVpadClassic;
	private VPadControl vPad;
	private bool vpadStarted;
	private bool vpadTwoFingersDown;

	public float vpadRunThreshold = 0.9f;

	// Convenience accessors. --------------------------

		public float vpadSizeScreenPercent = 0.15f;			public float VpadSizeScreenPercent { get { return vpadSizeScreenPercent; } set { vpadSizeScreenPercent = value; if (vPad != null) vPad.Radius = Screen.height * vpadSizeScreenPercent; } }
		public float vpadDeadZoneScreenPercent = 0.01f;		public float VpadDeadZoneScreenPercent { get { return vpadDeadZoneScreenPercent; } set { vpadDeadZoneScreenPercent = value; if (vPad != null) vPad.DeadZone = Screen.height * vpadDeadZoneScreenPercent; } }

	public bool lastFrameTap { get; private set; }



	// World object-related. -------
	
	public Dictionary<int, Projection> projections = new Dictionary<int, Projection>();	// TargetableObject instanceID to Projection
	
	
	/// <summary>
	/// Skips targets without a collider, since their bounds are read every update. Also skips the
	/// player itself. Duplicate adds are ignored, so re-adding from Start and from the event is
	/// harmless.
	/// </summary>
	public void OnTargetAdded(TargetableObject target) {
		if (target.collider == null || target.gameObject == playerObject) {
			return;
		}
		
		int newId = target.GetInstanceID();
		if (!projections.ContainsKey(newId)) {
			projections[newId] = new Projection(target);
		}
	}
	
	public void OnTargetRemoved(TargetableObject target) {
		int newId = target.GetInstanceID();
		if (projections.ContainsKey(newId)) {
			projections.Remove(newId);
		}
	}
	
	/// <summary>
	/// Seeds projections from the existing target list before subscribing. Any target added later
	/// arrives through the event instead.
	/// </summary>
	public override void Start() {
		base.Start();
		projections.Clear();
		List<TargetableObject> targets = BSUtil.targets;
		foreach (TargetableObject target in targets) {
			OnTargetAdded(target);
		}
		
		BSUtil.TargetableObjectAdded += OnTargetAdded;
		BSUtil.TargetableObjectRemoved += OnTargetRemoved;
	}

	/// <summary>
	/// Caller must pass at least one point; an empty array throws. Returns the axis-aligned bounds
	/// of the points.
	/// </summary>
	protected virtual Rect GetMinMaxRectFromArray(Vector2[] points) {
		float minX = points[0].x;
		float maxX = minX;
		float minY = points[0].y;
		float maxY = minY;
		for (int i = 1; i < points.Length; ++i) {
			Vector2 p = points[i];
			// An else-if is enough, because min and max start equal and a single point cannot be
			// below the min and above the max at once.
			if (p.x < minX) {
				minX = p.x;
			}
			else if (p.x > maxX) {
				maxX = p.x;
			}
			if (p.y < minY) {
				minY = p.y;
			}
			else if (p.y > maxY) {
				maxY = p.y;
			}
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}
	
	/// <summary>
	/// Widens rects smaller than the minimum around their centre, clamped to the screen. It narrows
	/// rects larger than the maximum only when they lie fully inside the screen, so edge-touching
	/// rects keep their size. Limits scale with obj.TargetSizeScale.
	/// </summary>
	protected virtual Rect EnforceTouchSize(TargetableObject obj, Rect screenRect) {
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;

		// For example, on a 1920-wide screen with TargetSizeScale 1, the width stays between 192
		// px (0.1) and 672 px (0.35).
		float sensitivityWidth = screenWidth * obj.TargetSizeScale;
		float sensitivityHeight = screenHeight * obj.TargetSizeScale;

		float minWidth = sensitivityWidth * minTouchWidthPercent;
		float maxWidth = sensitivityWidth * maxTouchWidthPercent;
		float minHeight = sensitivityHeight * minTouchHeightPercent;
		float maxHeight = sensitivityHeight * maxTouchHeightPercent;
		
		if (screenRect.width < minWidth) {
			float expand = (minWidth - screenRect.width) * 0.5f;
			screenRect.x -= expand;
			screenRect.width = minWidth;
			// After centring, a rect pushed past the left edge is cut back, not shifted. So near
			// an edge it ends up narrower than minWidth.
			if (screenRect.x < 0) {
				screenRect.width += screenRect.x;
				screenRect.x = 0;
			}
			if (screenRect.x + screenRect.width > screenWidth) {
				screenRect.width = screenWidth - screenRect.x;
			}
		}
		else if (screenRect.width > maxWidth && screenRect.x > 0 && screenRect.x + screenRect.width < screenWidth) {
			screenRect.x += (screenRect.width - maxWidth) * 0.5f;
			screenRect.width = maxWidth;
		}
		if (screenRect.height < minHeight) {
			screenRect.y -= (minHeight - screenRect.height) * 0.5f;
			screenRect.height = minHeight;
			if (screenRect.y < 0) {
				screenRect.height += screenRect.y;
				screenRect.y = 0;
			}
			if (screenRect.y + screenRect.height > screenHeight) {
				screenRect.height = screenHeight - screenRect.y;
			}
		}
		else if (screenRect.height > maxHeight && screenRect.y > 0 && screenRect.y + screenRect.height < screenHeight) {
			screenRect.y += (screenRect.height - maxHeight) * 0.5f;
			screenRect.height = maxHeight;
		}
		return screenRect;
	}
	
	protected virtual void BuildScreenRectForObject(Projection proj) {
		proj.wasVisible = proj.isVisible;
		if (!proj.obj.IsValidTarget || !proj.obj.gameObject.active) {
			proj.isVisible = false;
			proj.rect = EmptyRect;
			return;
		}
		Camera theCam = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentCamera : null;
		
		Vector3 camForward = theCam.transform.forward;
		Vector3 camUp = theCam.transform.up;
		Vector3 camRight = theCam.transform.right;

		// Off screen center checks
		// Angle between camForward and direction to target bounds center. No need to check onscreen if it's behind the camera.
		Bounds bounds = proj.obj.collider.bounds;
		// Compares against the vertical field of view only. Something within it but outside the
		// horizontal view still passes here and is caught by the screen-margin check below.
		bool isOffScreen = (Vector3.Angle(bounds.center - theCam.transform.position, camForward) > theCam.fieldOfView);

		if (!isOffScreen) {	// Early out so we don't waste time if out of view (corner pixel check).
			// Screen space position of bounds center, clamped to screen-space, check its onscreen.
			Vector2 centerOnScreen = BSUtil.ClampToScreen((Vector2)theCam.SceneWorldToScreenPoint(bounds.center));
			// Centres within projectionIconMarginPx of any screen edge count as off screen. Such
			// targets get an off-screen indicator instead of a touch rect.
			if (centerOnScreen.x < projectionIconMarginPx || centerOnScreen.y < projectionIconMarginPx || centerOnScreen.x > Screen.width - projectionIconMarginPx || centerOnScreen.y > Screen.height - projectionIconMarginPx) {	
				// Object is offscreen, below zone that we check to see if highlight icon should show.
				isOffScreen = true;
			}
		}
		
			
		if (isOffScreen) {
			SetOffScreenEnemy(proj.obj);
			proj.isVisible = false;
			proj.rect = EmptyRect;
			return;
		}

		// Extents of the bounding box scaled by the targets touch sensitivity.
		bounds.extents *= proj.obj.TargetSizeScale;
		float extentsX = bounds.extents.x;
		float extentsY = bounds.extents.y;
		Vector3 center = bounds.center;

		// On the first visible call both corners are projected, so an alternating update never
		// starts from a stale or empty rect.
		if (!proj.wasVisible) {
			Vector2[] points = new Vector2[2];
			points[0] = BSUtil.ClampToScreen((Vector2)theCam.SceneWorldToScreenPoint(center + camUp * extentsY + camRight * extentsX));
			// The bottom corner is pulled up by boxBottomClip world units. This trims the lower
			// part of the box, so touches near a target's feet fall outside its rect.
			points[1] = BSUtil.ClampToScreen((Vector2)theCam.SceneWorldToScreenPoint(center - camUp * (extentsY - boxBottomClip) - camRight * extentsX));
			proj.rect = GetMinMaxRectFromArray(points);
		}
		else {
			// Once the object is visible, only one corner is reprojected per call, alternating
			// top-right and bottom-left. This halves projection work, but the rect lags one update
			// behind on the other corner.
			if (proj.cornerUpdateToggle) {
				Vector2 newCorner = BSUtil.ClampToScreen((Vector2)theCam.SceneWorldToScreenPoint(center + camUp * extentsY + camRight * extentsX));
				proj.rect.xMax = newCorner.x;
				proj.rect.yMax = newCorner.y;
			}
			else {
				Vector2 newCorner = BSUtil.ClampToScreen((Vector2)theCam.SceneWorldToScreenPoint(center - camUp * (extentsY - boxBottomClip) - camRight * extentsX));
				proj.rect.xMin = newCorner.x;
				proj.rect.yMin = newCorner.y;
			}
			proj.cornerUpdateToggle = !proj.cornerUpdateToggle;
		}

		// ---
		// Check screen space area for validity, ignore target if it's out of whack.
		// ---
		if (proj.rect.width > 0 && proj.rect.height > 0 && proj.rect.width * proj.rect.height < Screen.width * Screen.height * maxValidTouchPercent) {
			proj.rect = EnforceTouchSize(proj.obj, proj.rect);
			proj.isVisible = true;
		}
		else {
			// Set offscreen icon on the side it's closest to.
			SetOffScreenEnemy(proj.obj);
			proj.rect = EmptyRect;
			proj.isVisible = false;
		}
	}
	
	protected virtual void UpdateAllProjections() {
		OffscreenEnemyLeft = OffscreenEnemyRight = false;
		Camera theCam = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentCamera : null;
		if (theCam == null) {
			return;
		}
		
		foreach(Projection p in projections.Values) {
			BuildScreenRectForObject(p);
		}
	}

	// Input handling. -------

	public override void ResetInput( CombatInputHandler other = null ) {
		base.ResetInput( other );

		inputReset = true;

		touchExists = false;
		touchIsNew = false;
		touchActive = false;
		touchCurPos = Vector2.zero;
		touchCurDelta = Vector2.zero;

		touchExists2 = false;
		touchIsNew2 = false;
		touchActive2 = false;
		touchCurPos2 = Vector2.zero;
		touchCurDelta2 = Vector2.zero;

		touchCurPosAvg = Vector2.zero;
		touchCurDeltaAvg = Vector2.zero;
		touchLastPosAvg = touchCurPosAvg;
	}


	protected int touchId = -1;
	protected bool inputReset = true;


	/// <summary>
	/// Maps raw touches, or mouse buttons 0 and 1 on desktop, to primary and secondary touch state.
	/// Returns true when any touch began, moved or ended this call, and ProcessInput runs only
	/// then.
	/// </summary>
	protected virtual bool UpdateInput() {
		bool inputHappened = false;
		bool movementUpdated = false;

		int curTouchCount = Input.touchCount;

		bool hasTouch1;
		int touch1Index = -1;
		int touch2Index = -1;

		// find our primary touch if possible
		if ( touchId >= 0 ) {
			// current touch already assigned- try to track it down through the count
			for ( int i = 0; i < curTouchCount; i ++ ) {
				Touch testTouch = Input.GetTouch( i );
				if (testTouch.fingerId == touchId) {
					// Only Moved or Stationary count as still held. A tracked finger in Began,
					// Ended or Canceled sets inputReset, which drops all touches for this call.
					if (testTouch.phase == TouchPhase.Moved || testTouch.phase == TouchPhase.Stationary) {
						touch1Index = i;
						break;
					}
				}
			}

			if (touch1Index < 0) {
				// touch disappeared on us! reset our touch!
				inputReset = true;
			}

		} else {
			// no primary touch yet
			if (curTouchCount > 0) {
				touch1Index = 0; //make our first touch our primary
			}
		}

		// find our secondary touch if possible
		if (!inputReset && curTouchCount > 1 ) {
			// secondary touch must be different index than primary. If primary is still invalid here,
			// this wall pick valid secondary touch out of the touch list blindly! 
			touch2Index = touch1Index == 0 ? 1 : 0;
		}


		// track touch 1
		Vector2 touch1Pos = Vector2.zero;
		if ( !inputReset ) {
			hasTouch1 = touch1Index >= 0;
			if ( curTouchCount > 0 ) {
				hasTouch1 = true;
				// track our touch index
				Touch touch1 = Input.GetTouch( touch1Index );
				touch1Pos = touch1.position;
				touchId = touch1.fingerId;
			} else if ( Input.GetMouseButton( 0 ) ) {
				hasTouch1 = true;
				touch1Pos = Input.mousePosition;
			}
		} else {
			hasTouch1 = false;
		}

		// track touch 2
		bool hasTouch2 = false;
		Vector2 touch2Pos = Vector2.zero;
		if ( !inputReset ) {
			if ( curTouchCount > 1 ) {
				hasTouch2 = true;
				touch2Pos = Input.GetTouch(touch2Index).position;
			} else if ( Input.GetMouseButton( 1 ) ) {
				hasTouch2 = true;
				touch2Pos = Input.mousePosition;
			}
		}


		// update touch 1 state
		if ( hasTouch1 ) {
			if ( !touchExists ) {
				// A press that starts on UI never becomes a touch. While it stays down, each later
				// call retries this check.
				if (!UIManager.instance.DidAnyPointerHitUI()) {
					// Make sure start touching not set down on UI element.
					inputHappened = true;
					// Set before touchTapLastTime is overwritten, so it measures time since the
					// previous press began.
					touchCanBeDouble = (Time.realtimeSinceStartup - touchTapLastTime < doubleTapInterval);
					mouseTouchLastUpdate = Time.realtimeSinceStartup;
					touchTapLastTime = Time.realtimeSinceStartup;
					touchUpdateLastTime = touchTapLastTime;
					
					touchExists = true;
					touchIsNew = true;
					touchCurPos = touch1Pos;
					touchStartPos = touchCurPos;
					touchLastPos = touchCurPos;
					touchCurDelta = Vector2.zero;
					touchLastDelta = Vector2.zero;
					touchDirMomentum = Vector2.zero;
					touchActive = false;

					touchCurPosAvg = touchCurPos;
					touchCurDeltaAvg = Vector2.zero;
					touchLastPosAvg = touchCurPos;
				}
			} else {
				// update touch if on device or PC sample rate check passes
				if ( curTouchCount > 0 || Time.realtimeSinceStartup - mouseTouchLastUpdate > mouseTouchUpdateInterval ) {
					movementUpdated = true;
					inputHappened = true;
					mouseTouchLastUpdate = Time.realtimeSinceStartup;
					touchUpdateLastTime = mouseTouchLastUpdate;
					
					touchIsNew = false;
					touchLastPos = touchCurPos;
					touchCurPos = touch1Pos;
					touchLastDelta = touchCurDelta;
					touchCurDelta = touchCurPos - touchLastPos;

					touchCurPosAvg = touchCurPos;
					touchLastPosAvg = touchLastPos;
					touchCurDeltaAvg = touchCurDelta;

					// swipe smoothing
					// this is here to support smooth lines like circlar motions without destroying touch spotting
					// this is probably going to be pretty sensitive to framerate!
					if ( touchCurDelta != Vector2.zero ) {					
						float newAngle = Vector2.Angle(touchCurDelta, touchDirMomentum);
						// A turn sharper than touchSwipeAngleThreshold degrees starts a new swipe.
						// It gets a fresh swipeIndex and cleared targets, so one stroke that
						// changes direction can hit twice.
						if (touchDirMomentum == Vector2.zero || newAngle > touchSwipeAngleThreshold) {
							if (debugLog) Debug.Log("NEW ACTIVE SWIPE: " + touchDirMomentum + " -> " + touchCurDelta + " = " + newAngle);
							touchActive = true;
							touchDirMomentum = touchCurDelta;
							// Max with 0 keeps the index from going negative if the increment
							// overflows.
							swipeIndex = Mathf.Max( swipeIndex + 1, 0 );
							swipeTargets.Clear();
							swipeScreenInches = 0f;
							swipeConsumed = false;
						} else {
							// Exponential smoothing. With factor 3 the new momentum is (3*old +
							// delta)/4, so gentle curves stay a single swipe.
							touchDirMomentum = ( touchDirMomentum * touchMomentumSmoothFactor + touchCurDelta ) / ( touchMomentumSmoothFactor + 1 );
						}
					}
				}
				
				if ( Time.realtimeSinceStartup - touchTapLastTime > touchTapTimeout ) {
					touchCanBeDouble = false;
				}
			}
		} else if ( touchExists ) {
			inputHappened = true;
			touchExists = false;
			touchIsNew = false;
			touchActive = false;
			touchCurPos = Vector2.zero;
			touchCurDelta = Vector2.zero;

			touchCurPosAvg = Vector2.zero;
			touchCurDeltaAvg = Vector2.zero;
			touchLastPosAvg = touchCurPosAvg;
		}

		// update touch 2 state
		if ( touchExists && hasTouch2 ) {
			if ( !touchExists2 ) {
				if (!UIManager.instance.DidAnyPointerHitUI()) {
					// Make sure start touching not set down on UI element.
					inputHappened = true;
					touchExists2 = true;
					touchCanBeDouble2 = (Time.realtimeSinceStartup - touchTapLastTime2 < doubleTapInterval);
					touchTapLastTime2 = Time.realtimeSinceStartup;
					touchUpdateLastTime2 = touchTapLastTime2;

					touchIsNew2 = true;
					touchCurPos2 = touch2Pos;
					touchStartPos2 = touchCurPos2;
					touchLastPos2 = touchCurPos2;
					touchCurDelta2 = Vector2.zero;
					touchLastDelta2 = Vector2.zero;
					touchDirMomentum2 = Vector2.zero;
					touchActive2 = false;

					touchCurPosAvg = ( touchCurPos + touchCurPos2 ) * 0.5f;
					touchCurDeltaAvg = Vector2.zero;
					touchLastPosAvg = touchCurPosAvg;

					// Records whether the player was already running. A dodge then goes along the
					// current move direction instead of toward the touch.
					movingDuringTouch2 = ctrl.isMoving;
					moveDodgeDirection = ( ctrl.movePos - ctrl.transform.position ).To2D();
				}
			} else {
				// update touch if on device or PC sample rate check passed for touch 1
				if ( curTouchCount > 1 || movementUpdated ) {
					inputHappened = true;

					touchIsNew2 = false;
					touchUpdateLastTime2 = Time.realtimeSinceStartup;
					touchLastPos2 = touchCurPos2;
					touchCurPos2 = touch2Pos;
					touchLastDelta2 = touchCurDelta2;
					touchCurDelta2 = touchCurPos2 - touchLastPos2;

					touchCurPosAvg = ( touchCurPos + touchCurPos2 ) * 0.5f;
					touchLastPosAvg = ( touchLastPos + touchLastPos2 ) * 0.5f;
					// With two fingers, the look and rotate delta is the midpoint's motion, not
					// either finger's.
					touchCurDeltaAvg = touchCurPosAvg - touchLastPosAvg;

					// swipe smoothing
					// this is here to support smooth lines like circlar motions without destroying touch spotting
					// this is probably going to be pretty sensitive to framerate!
					if ( touchCurDelta2 != Vector2.zero ) {					
						float newAngle = Vector2.Angle( touchCurDelta2, touchDirMomentum2 );
						if ( touchDirMomentum2 == Vector2.zero || newAngle > touchSwipeAngleThreshold ) {
							touchActive2 = true;
							touchDirMomentum2 = touchCurDelta2;
						} else {
							touchDirMomentum2 = ( touchDirMomentum2 * touchMomentumSmoothFactor + touchCurDelta2 ) / ( touchMomentumSmoothFactor + 1 );
						}
					}
				}

				if ( Time.realtimeSinceStartup - touchTapLastTime2 > touchTapTimeout ) {
					touchCanBeDouble2 = false;
				}
			}
		} else if ( touchExists2 ) {
			inputHappened = true;
			touchExists2 = false;
			touchIsNew2 = false;
			touchActive2 = false;
			touchCurPos2 = Vector2.zero;
			touchCurDelta2 = Vector2.zero;

			// When only the second finger lifts, the average snaps to the primary. This keeps
			// touchCurDeltaAvg from jumping on the next update.
			touchCurPosAvg = touchExists ? touchCurPos : Vector2.zero;
			touchCurDeltaAvg = Vector2.zero;
			touchLastPosAvg = touchCurPosAvg;
		}
		lastFrameTap = false;

		// touchId is cleared only after this call, so the next call picks index 0 again as the new
		// primary.
		if( inputReset ) {
			touchId = -1;
		}

		inputReset = false;

		return inputHappened;
	}




	protected virtual bool RectOverlapsRect( Rect lhs, Rect rhs ) {
		// Edges that merely touch count as overlapping.
		return !( lhs.x > rhs.x + rhs.width || lhs.y > rhs.y + rhs.height ||
				lhs.x + lhs.width < rhs.x || lhs.y + lhs.height < rhs.y );
	}

	/// <summary>
	/// Uses the box spanned by this update's two positions, so a fast swipe that jumps over a small
	/// rect between samples can still hit it.
	/// </summary>
	protected virtual bool TouchOverlapsRect( Rect test ) {
		Vector2[] touchPoints = new Vector2[2] { touchCurPos, touchLastPos };
		Rect rect = GetMinMaxRectFromArray( touchPoints );
		return RectOverlapsRect( rect, test );
	}

	protected virtual bool Touch2OverlapsRect( Rect test ) {
		Vector2[] touchPoints = new Vector2[2] { touchCurPos2, touchLastPos2 };
		Rect rect = GetMinMaxRectFromArray( touchPoints );
		return RectOverlapsRect( rect, test );
	}

	/// <summary>
	/// Gathers hit progress for each object during one swipe. Percent adds up the travel relative
	/// to the rect diagonal. Momentum adds up so the attack direction reflects the whole stroke.
	/// </summary>
	protected virtual void OnSwipeTouchedObject( TargetableObject obj, float travelPercent, Vector2 toCenter ) {
		bool foundTarget = false;
		SwipeTarget existing = null;
		
		for ( int i = 0, count = swipeTargets.Count; i < count; i ++ ) {
			if ( swipeTargets[i].obj == obj ) {
				existing = swipeTargets[i];
				foundTarget = true;
				break;
			}
		}
		
		if ( !foundTarget ) {
			swipeTargets.Add( new SwipeTarget( obj, travelPercent, toCenter, touchDirMomentum ) );
		} else {
			existing.percent += travelPercent;

			existing.lastMomentum += touchDirMomentum;
			
			Vector2 lastTo = existing.lastVectorTo;
			// A sign change on either axis of the vector to the rect centre means the touch
			// crossed that centre line.
			if ( ( lastTo.x <= 0 && toCenter.x >= 0 ) || ( lastTo.x >= 0 && toCenter.x <= 0 ) || ( lastTo.y <= 0 && toCenter.y >= 0 ) || ( lastTo.y >= 0 && toCenter.y <= 0 ) ) {
				// crossed the threshold
				existing.passedCenter = true;
			}
			existing.lastVectorTo = toCenter;
		}
	}


	/// <summary>
	/// Blocking needs a second finger, and it is kept only while one finger moves slowly. A fast
	/// swipe on both fingers drops the block.
	/// </summary>
	protected virtual void DoBlockInput() {
		PlayerController pc = ctrl;
		if ( sendBlockInput && touchExists2 ) {
			if ( touchIsNew || touchIsNew2 || ctrl.wantsToBlock ) {
				if ( !swipeConsumed &&
				   ( ( swipeConsumed && ( touchDirMomentum.sqrMagnitude < maxBlockTouchMomentumWithSwipe * maxBlockTouchMomentumWithSwipe || touchDirMomentum2.sqrMagnitude < maxBlockTouchMomentumWithSwipe * maxBlockTouchMomentumWithSwipe ) ) ||
					   touchDirMomentum.sqrMagnitude < maxBlockTouchMomentum * maxBlockTouchMomentum || touchDirMomentum2.sqrMagnitude < maxBlockTouchMomentum * maxBlockTouchMomentum )
					) {
				pc.wantsToBlock = true;
			} else {
				pc.wantsToBlock = false;
			}
			} else {
				pc.wantsToBlock = false;
			}
		} else {
			pc.wantsToBlock = false;
		}
	}




	/// <summary>
	/// Both movement and dodging cast the touch onto the player's ground plane. Dodge selects which
	/// enable flags apply, and whether it ends in DiveTo or a smoothed RunTo.
	/// </summary>
	protected virtual void DoTouchMoveInput(bool Dodge) { 

		if (!Dodge && !sendMoveInput) {
			// Don't update anything if movement is disabled.
			return;
		}
		if (Dodge && !sendDodgeInput) {
			// Don't update anything if dodging is disabled.
			return;
		}
		
		if ( !Dodge && ctrl.movingToRange) {
			// Don't do this move processing if moving to range
			return;
		}
		if (Dodge &&  ctrl.isDiving) {
			return;
		}

		Camera theCam = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentCamera : null;
		if ( theCam == null ) {
			return;
		}

		// Moving and dodging share a lot of the same idea. Run to a point, dodge to a point. It's just a matter of speed and animation. 

		if ( Dodge && movingDuringTouch2 ) {
			// quick dodge in move dir!
			ctrl.DiveTo(ctrl.transform.position + moveDodgeDirection.To3D(0f), false);
			return;
		}

		if ( !Dodge && useVpadClassic ) {
			Vector2 vpadInput = vPad.CurrentInputVector;

			if ( debugLog ) {
				Debug.Log( "VPAD: " + vpadInput );
			}

			// The vpad input vector goes straight to movement, with no screen-to-ground
			// projection. Turn speed is fixed at 5 here.
			HandleMovementVector( theCam, vpadInput, movePointClampDistance );
			ctrl.turnSpeedScale = 5f;
			return;
		}


		// After release, touchCurPos is zeroed, so the last known position is used instead.
		Vector2 trackPos = touchExists ? touchCurPos : touchLastPos;

		bool didHit = false;
		Vector3 hitPos;
		
		Ray touchRay = theCam.ScreenPointToRay( trackPos );

		Vector3 playerPos = ctrl.transform.position;
		bool planeHit = BSUtil.VectorToPlaneTest( touchRay.origin, touchRay.origin + touchRay.direction * 500, playerPos, ctrl.transform.up, out hitPos);
		
		// if this test fails, the collider must be at some angle with the ground, as out ray intersects it twice! Shoot again and body check it again
		// for a horizontal pos that's probably a wall! not sure, but honestly doubl tapping INTO a wall should be no input anyway
		if ( planeHit ) {
			didHit = true;
		} else {
			// Fallback: drop a ray straight down from 50 units along the touch ray, so touches
			// above the horizon still land on the plane.
			Vector3 planePoint = touchRay.origin + touchRay.direction * 50; // THIS MIGHT BE TOO CLOSE TO THE CHARACTER! made it 50 to compensate!
			planeHit = BSUtil.VectorToPlaneTest( planePoint, planePoint - theCam.transform.up * 500, playerPos, ctrl.transform.up, out hitPos );	
			if ( planeHit ) {
				didHit = true;
			}
		}
		
		if ( didHit ) {
			float centerX = Screen.width * 0.5f;
			float normalX = ( trackPos.x - centerX ) / ( centerX );
			float nxAbs = Mathf.Abs( normalX );
			float normalY = trackPos.y / Screen.height;

			Vector3 playerToHit = hitPos - ctrl.transform.position;
			// Move points closer than movePointClampDistance are pushed out along the
			// camera-to-hit line to about that distance. This stops the player from circling a
			// point under its own feet.
			if ( playerToHit.sqrMagnitude < movePointClampDistance * movePointClampDistance ) {
				Vector2 camPos2d = theCam.transform.position.To2D();
				Vector2 camToHit2d = hitPos.To2D() - camPos2d;
				Vector2 camTarget = camPos2d + camToHit2d * 50f;	// 50f hard coded above, but OK since no values get land based off the clamp distance!
				Vector2 playerPos2d = ctrl.transform.position.To2D();
				Vector2 closestToPlayer;
				if ( BSUtil.VectorToCircleTest( camTarget, camPos2d, playerPos2d, movePointClampDistance, out closestToPlayer ) ) {
					Vector2 clampPos;
					BSUtil.LineToLineTest( camPos2d, camTarget, closestToPlayer, playerPos2d, out clampPos );
					float hypoTan = ( movePointClampDistance / ( clampPos - playerPos2d ).magnitude );
					float rads = Mathf.Atan( hypoTan );
					float bustDist = Mathf.Sin( rads ) * movePointClampDistance;

					Vector2 projVec = clampPos + camToHit2d.normalized * bustDist;
					
					hitPos = projVec.To3D(hitPos.y);
				}
			}

			bool isCombat = ctrl.Mode == PlayerControllerMode.Combat;
			// Compares enum values as ints across two enum types, so this holds only while
			// PlayerControllerMode and NavControllerMode share the same integer for Navigation.
			if ((int)ctrl.Mode == (int)NavControllerMode.Navigation && nxAbs > navEdgeTurnStartPercent) {
				ctrl.navWalk = true;
				Vector2 toSide = theCam.transform.right.To2D() * movePointClampDistance;
				if ( normalX < 0f ) {
					toSide = -toSide;
				}
				Vector2 shiftedOwnPos = ctrl.transform.position.To2D() + toSide;
				// For example, with start 0.9 and size 0.05, a touch at nx 0.925 blends halfway
				// toward a point to the player's side, and 0.95 or beyond moves fully there.
				float lerpT = Mathf.Min( ( nxAbs - navEdgeTurnStartPercent ) / navEdgeTurnMaxSize, 1f );
				hitPos = Vector2.Lerp( hitPos.To2D(), shiftedOwnPos, lerpT ).To3D( hitPos.y );
			} else if (isCombat) {
				ctrl.navWalk = false;

				float sizeMagnitude = 0f;

				if ( normalY < moveScaleMarginBottom ) {
					// Gives 1 at the bottom edge and 0 at moveScaleMarginBottom up, so a margin
					// touch moves a scaled distance in the screen direction.
					sizeMagnitude = 1f - ( (float)trackPos.y / ( Screen.height * moveScaleMarginBottom ) );
				}

				// left pad
				if ( ( (float)trackPos.x / Screen.width ) < moveScaleMarginSides  ) {
					sizeMagnitude = Mathf.Max( 1f -  ( (float)trackPos.x / ( Screen.width * moveScaleMarginSides ) ), sizeMagnitude );
				} else if ( ( ( (float)Screen.width - trackPos.x) / Screen.width ) < moveScaleMarginSides ) {
					sizeMagnitude = Mathf.Max( 1f - ( (float)( (float)Screen.width - trackPos.x) / ( Screen.width * moveScaleMarginSides ) ), sizeMagnitude );
				}

				if ( sizeMagnitude > 0.00001f ) {
					Vector3 movePosOffset = Vector3.zero;
					movePosOffset += theCam.transform.right * normalX;
					
					float centerY = Screen.height * 0.5f;
					// Gives +1 at the bottom, 0 at the centre and -1 at the top. Subtracting
					// forward times this puts bottom touches behind the player.
					float normalYInverse = ( centerY - (float)trackPos.y ) / centerY;	// Higher on screen is higher value (added due to bottom screen clamping)
					movePosOffset -= theCam.transform.forward * normalYInverse;
					movePosOffset.y = 0f;
					movePosOffset.Normalize();
					movePosOffset *= sizeMagnitude * movePointClampDistance;
					hitPos = ctrl.transform.position + movePosOffset;
				}
			}

			if ( (int)ctrl.Mode == (int)NavControllerMode.Navigation && SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists ) {
				// turn speed factors in
				// square is very sensitive
				// actually code could all be improved, but this works
				float minTurnSpeedZoneSize = 1f - minTurnSpeedZoneWidth;
				float speedScaleSize = 1f - minTurnSpeedScale;

				ctrl.turnSpeedScale = minTurnSpeedScale + speedScaleSize * Mathf.Pow(
					Mathf.Max(
						Mathf.Max(
							( nxAbs - minTurnSpeedZoneWidth ) / ( minTurnSpeedZoneSize ),	// normal x in terms of turn speed zone
							( minTurnSpeedScale - normalY - speedScaleSize ) / minTurnSpeedScale	// "normal y" in terms of turn speed zone, derrived from minTSzone.
							),
						0f),
					turnSpeedCurveExponent);
				
				Vector3 collisionClampedHitPos = SyberioExplicitSingletonComponent<CombatCollision>.Instance.ClampActorMoveVector(
					ctrl, ctrl.transform.position, hitPos, false, true, true);

				Vector3 delta = collisionClampedHitPos - ctrl.transform.position;

				if ( delta.sqrMagnitude < movePointClampDistance * movePointClampDistance ) {
					// Compares a distance in metres with a dimensionless scale. For example, with
					// clamp 2 and delta 1, this gives max(scale, 1.5).
					ctrl.turnSpeedScale = Mathf.Max( ctrl.turnSpeedScale, movePointClampDistance - delta.magnitude / movePointClampDistance );
				}

			} else {
				ctrl.turnSpeedScale = 1f;
			}

			if ( !Dodge ) {
				if ( movedLastUpdate ) {
					// smooth it out a little
					smoothMovePos = ( hitPos  + smoothMovePos * moveInputSmoothFactor ) / ( moveInputSmoothFactor + 1 );
				} else {
					smoothMovePos = hitPos;
				}

				// move to our slowly sliding move position
				// frame rate variable sliding makes our motion less choppy
				// but a constant speed would be sweet too
				ctrl.RunTo( smoothMovePos, false, false );
				movedLastUpdate = true;
			} else if (!lowerScreenDodgeArea || normalY <= dodgeMarginBottom) {
				BSUtil.ClampMoveVector(ctrl.transform.position, hitPos, ctrl, out hitPos, false);
				ctrl.DiveTo(hitPos, false);
			}
		}
	}




	private int BottomMovementFrameCount = 0;

	/// <summary>
	/// Turns touch state into controller actions: look, vpad, swipe attacks, block, hold, tap, move
	/// and dodge. It runs only on updates where UpdateInput reported a change.
	/// </summary>
	protected virtual void ProcessInput() {
		if ( ctrl == null ) {
			return;
		}

		// Floors the DPI at 72, so unknown or zero DPI does not inflate or divide inch conversions
		// by zero.
		float screenDPI = Mathf.Max( PlatformQualitySettings.ScreenDPI, 72 );

		ctrl.autoRunning = false; // Must re-enable by RunTo every frame to maintain.

		// Look vector. Normalized based on how many deltas it would take to move halfway down the screen.
		ctrl.lookVector = touchCurDeltaAvg * lookSensitivity / Time.deltaTime;
		ctrl.lookVector.x /= Screen.width;
		ctrl.lookVector.y /= Screen.height;

		// Touches.
		if ( touchExists2 ) {
			ctrl.inputTouchCount = 2;
			ctrl.inputTouch1Pos = touchCurPos;
			ctrl.inputTouch2Pos = touchCurPos2;
			ctrl.hasMovementTouch = true;
			ctrl.movementTouchPos = touchCurPos;
		} else if ( touchExists ) {
			ctrl.inputTouchCount = 1;
			ctrl.inputTouch1Pos = touchCurPos;
			ctrl.hasMovementTouch = true;
			ctrl.movementTouchPos = touchCurPos;
		} else {
			ctrl.inputTouchCount = 0;
			ctrl.hasMovementTouch = false;
		}

		if ( useVpadClassic ) {
			if ( touchExists ) {
				if ( !touchExists2 ) {
					// When two fingers lift at slightly different times, the pad restarts from the
					// remaining one, and the input is forced to up for this update.
					if ( vpadTwoFingersDown && vpadStarted ) {
						// if touches lift at roughly the same time but different velocity, the "root" position (actually the input touch starting position) can keep an extra motion! 
						vPad.CurrentInputVector = Vector2.up;
						vPad.StartTouch( touchCurPos, false );
					} else if ( touchIsNew ) {
						vPad.StartTouch( touchCurPos, true );
					}

					vpadStarted = true;
					vpadTwoFingersDown = false;

					Vector2 root = vPad.RootPos;
					Vector2 offset = vPad.TouchOffset;
					Vector2 newCur = root + offset;
					Vector2 hitDelta = touchCurPos - newCur;
					float deltaOffsetDot = Vector2.Dot( hitDelta, offset );

					// sanity check- make sure direction vector is roughly right, if not just flat out rotate the offset vector!
					if ( deltaOffsetDot < 0 && hitDelta.sqrMagnitude > 0 ) {
						Vector2 tan = new Vector2( offset.y, -offset.x );
						float cross = Vector2.Dot( hitDelta, tan );
						float circumference = Mathf.PI * vPad.Radius * 2f;
						float angle = hitDelta.magnitude / circumference * 360;
						if ( cross > 0 ) {
							angle *= -1f;
						}

						offset = offset.Rotate( angle );
						vPad.UpdateTouch( root + offset );
						vPad.StartTouch( touchCurPos, false );
					} else {
						vPad.UpdateTouch( touchCurPos );
					}

					Vector2 finalVec = vPad.CurrentInputVector;
					float mag = finalVec.sqrMagnitude;
					// Any non-zero vector is forced to full length, so the pad acts as a
					// direction, not an analog magnitude.
					if ( mag > 0f && mag < 0.99999f ) {
						finalVec = finalVec.normalized;
						vPad.CurrentInputVector = finalVec;
					}
				} else {
					vpadTwoFingersDown = true;
				}
			} else {
				vpadStarted = false;
				vpadTwoFingersDown = false;
			}
		}

		// active swipes
		if ( !touchActive ) {
			if ( touchIsNew ) {
				swipeConsumed = false;
				reversedLastUpdate = false;
				movedLastUpdate = false;
        		touchStartedOn.Clear();

				// Records every visible target under the press. A later hold may only fire on one
				// of these.
				foreach( Projection point in projections.Values ) {
					if ( !point.isVisible ) {
						continue;
					}
                    
					if ( point.rect.Contains( touchCurPos ) ) {
						touchStartedOn.Add( point.obj );
                    }
				}
			}
		} else {
			touchActiveLastTime = Time.realtimeSinceStartup;

			float touchDist = touchCurDelta.magnitude;
			swipeScreenInches += touchDist / screenDPI;

			// check rectangles
			foreach( Projection point in projections.Values ) {
				if ( !point.isVisible ) {
					continue;
				}

				Rect rect = point.rect;
				TargetableObject obj = point.obj;

				// find rects within the "blade" and "cut" through them
				bool overlapsAnything = rect.Contains( touchCurPos ) || rect.Contains( touchLastPos ) || TouchOverlapsRect( rect );

				if ( !overlapsAnything && touchExists2 ) {
					overlapsAnything = rect.Contains( touchCurPos2 ) || rect.Contains( touchLastPos2 ) || Touch2OverlapsRect( rect );
				}

				if ( overlapsAnything ) {
					float travelPercent = touchDist / new Vector2( rect.width, rect.height ).magnitude;
					Vector2 toRect = ( new Vector2( rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f ) - touchCurPos );

					OnSwipeTouchedObject( obj, travelPercent, toRect );
				}
			}

			foreach( SwipeTarget t in swipeTargets ) {
				// A slash needs both enough crossing of the target (percent) and enough total
				// swipe length in inches. A tiny flick over a small rect therefore does not count.
				if ( t.percent > slashSwipeTargetPercent && swipeScreenInches > slashSwipeThresholdInches ) {
					if ( debugLog ) Debug.Log( "SLASH " + t.lastMomentum + " *" + Time.realtimeSinceStartup );

					if ( sendSlashInput && !touchExists2) {
						ctrl.AttackTarget( t.obj, t.lastMomentum, "swipe", swipeIndex );
						swipeConsumed = true;
					}

					// A two-finger swipe attacks only when both fingers move in roughly the same
					// direction (positive dot product).
					if ( sendHaymakerInput && touchExists2 && Vector2.Dot( touchDirMomentum, touchDirMomentum2 ) > 0 ) {
						ctrl.AttackTarget( t.obj, t.lastMomentum, "doubleswipe", swipeIndex );
						swipeConsumed = true;
					}

					t.used = true;
				}
			}
		}

		// touched this update
		if ( touchIsNew ) {
			holdTarget = null;
			DoBlockInput();
		} else if ( touchExists ) {
			DoBlockInput();

			// hold
			if ( Time.realtimeSinceStartup - touchTapLastTime > touchTapTimeout ) {
				TargetableObject bestHoldTarget = null;
				float bestHoldTargetDistance = 0f;

				if ( holdTarget == null ) {
					foreach( Projection point in projections.Values ) {
						if ( !point.isVisible ) {
							continue;
						}

						if ( point.rect.Contains( touchLastPos ) ) {
							float newDist = Vector3.SqrMagnitude( transform.position - point.obj.transform.position );
							if ( bestHoldTarget == null || newDist < bestHoldTargetDistance ) {
								bestHoldTarget = point.obj;
								bestHoldTargetDistance = newDist;
							}
						}
					}

					// Check valid target, touch is finished (not doing another touch), not in muliplay, and touchstart was on valid enemy.
					if ( bestHoldTarget != null && !touchExists2 && sendShootInput && touchStartedOn.Contains( bestHoldTarget ) ) {
						// The hold is cancelled if the finger wandered more than
						// doubleTapWanderPercent of the screen diagonal from where it started.
						if ( ( touchLastPos - touchStartPos ).magnitude / new Vector2( Screen.width, Screen.height ).magnitude <= doubleTapWanderPercent ) {
							touchStartedOn.Clear();
							holdTarget = bestHoldTarget;
							ctrl.AttackTarget( holdTarget, Vector2.zero, "hold" );
						}
					}


				} else {
					// hold charging does not care about onscreen
					ctrl.AttackTarget( holdTarget, Vector2.zero, "hold" );
				}
			}


			// Nav vs Dungeon- one press only vs dungeon behavior.
			if ((int)ctrl.Mode != (int)NavControllerMode.Navigation || (!touchExists2 && Time.realtimeSinceStartup - touchTapLastTime > moveHoldTimeout && Time.realtimeSinceStartup - touchUpdateLastTime2 > moveHoldTimeout)) {
				ctrl.navWalk = false;
				DoTouchMoveInput( false );	// do touch movement (hold)

				// Moving to bottom screen toggles navwalk.
				if (touchCurPos.y / Screen.height < navBottomWalkPercent && !useVpadClassic) {
					ctrl.navWalk = true;
				}
			} else if ( (int)ctrl.Mode == (int)NavControllerMode.Navigation && touchExists2 ) {
				// rotate
				float deltaAvgAbs = Mathf.Abs( touchCurDeltaAvg.x );
				if ( deltaAvgAbs > 0.00001f && !useVpadClassic ) {

					float sens = 0f, min = 0f, max = 0f;
					if ( ctrl.isMoving ) {
						sens = navMovingTurnSensitivity;
						min = navMovingTurnMinSpeed;
						max = navMovingTurnMaxSpeed;
					} else {
						sens = navStandingTurnSensitivity;
						min = navStandingTurnMinSpeed;
						max = navStandingTurnMaxSpeed;
					}

					// Speed is capped per second. For example, standing at 60 fps, the turn falls
					// between 0.5 and about 13.3 degrees per update.
					float rotateDegrees 
						= Mathf.Clamp(deltaAvgAbs / Screen.width * sens * Time.deltaTime, min * Time.deltaTime, max * Time.deltaTime);
					if ( touchCurDeltaAvg.x < 0 ) {
						rotateDegrees = -rotateDegrees;
					}
					ctrl.Rotate( rotateDegrees );
				}

				// throw forward
				if ( ctrl.isMoving ) {
					ctrl.autoRunning = true;
					ctrl.RunTo( ctrl.transform.position + ctrl.transform.forward * movePointClampDistance, true, false );
				}
			}


			if ( !touchExists2 ) {
				// do dodge
				if ( Time.realtimeSinceStartup - touchTapLastTime2 < touchTapTimeout && ( touchLastPos2 - touchStartPos2 ).magnitude / screenDPI <= touchTapSkidInchPercent &&
					( touchLastPos - touchLastPos2 ).magnitude / screenDPI <= doubleTapDistance ) {
					DoTouchMoveInput( true );
				}
			}

			// Returning here skips the held-combo release check below while a finger is down.
			return;
		} else if ( !touchActive ) {
			ctrl.wantsToBlock = false;
			holdTarget = null;

			// a quick second tap near the first one makes a dodge instead of an attack
			bool doubleCast = Time.realtimeSinceStartup - touchTapLastTime2 < touchTapTimeout && ( touchLastPos2 - touchStartPos2 ).magnitude / screenDPI <= touchTapSkidInchPercent &&
				( touchLastPos - touchLastPos2 ).magnitude / screenDPI <= doubleTapDistance;

			// A tap is a release within touchTapTimeout of the press that moved no more than
			// touchTapSkidInchPercent inches.
			if ( Time.realtimeSinceStartup - touchTapLastTime < touchTapTimeout && ( touchLastPos - touchStartPos ).magnitude / screenDPI <= touchTapSkidInchPercent ) {
				lastFrameTap = true;

				TargetableObject bestTapTarget = null;
				float bestTapTargetDistance = 0f;
				bool tapHitRect = false;
				float closestRectSqrMagFromTap = 0;

				// try to click targetables
				foreach( Projection point in projections.Values ) {
					if ( !point.isVisible ) {
						continue;
					}

					Rect rect = point.rect;
					TargetableObject target = point.obj;

					if ( point.rect.Contains( touchLastPos ) || ( doubleCast && point.rect.Contains( touchLastPos2 ) ) ) {
						if ( target.gameObject == playerObject ) {
							if ( debugLog ) {
								Debug.Log( "TAPPED WILLIAM" );
							}
							continue;
						}

						float newDist = Vector3.SqrMagnitude( transform.position - target.transform.position );
						// The first rect actually hit replaces any near-miss pick made earlier.
						// After that the nearest target in world distance wins.
						if ( bestTapTarget == null || newDist < bestTapTargetDistance || !tapHitRect ) {
							bestTapTarget = target;
							bestTapTargetDistance = newDist;
						}
						tapHitRect = true;
					} else if ( !tapHitRect ) {
						if ( target.gameObject == playerObject ) {
							continue;
						}

						float newDist = ( touchLastPos - rect.ClosestPointToRect( touchLastPos ) ).sqrMagnitude;
						if ( newDist < closestRectSqrMagFromTap || bestTapTarget == null ) {
							bestTapTarget = target;
							closestRectSqrMagFromTap = newDist;
						}
					}
				}

				if ( ( bestTapTarget != null) && !doubleCast && sendShootInput && !ctrl.wantsToDive ) {
					ctrl.AttackTarget( bestTapTarget, Vector2.zero, "tap" );
				}
			}

			if ( !ctrl.movingToRange && !ctrl.Interacting ) {
				ctrl.StopMoving();
			}
			movedLastUpdate = false;

			// do dodge
			if ( doubleCast ) {
				DoTouchMoveInput( true );
			}

			// Set vars for next frame
			touchTapLastReleasePos = touchLastPos;
			if ( doubleCast ) {
				touchTapLastReleasePos2 = touchLastPos2;
			}
		} else {
			holdTarget = null;
		}

		// If no hold target (not hold attacking), but pc did charge something,
		// Send a release to properly hold charge things initialized by center taps (such as reticle charges).
		if (holdTarget == null && ctrl.currentCombo != null && ctrl.currentCombo.isHeld) {
			ctrl.AttackTarget(ctrl.curTarget, Vector2.zero, "release");
		}
	}
	

	public override void OnUpdate() {
		base.OnUpdate();

		// The vpad is built lazily on first update, after its size and dead zone have been copied
		// from game settings.
		if (useVpadClassic && vPad == null) {
			VpadSizeScreenPercent = BsGame.Instance.GameplaySettings.InputSettings.VPadSizeScreenPercent;
			VpadDeadZoneScreenPercent = BsGame.Instance.GameplaySettings.InputSettings.VPadDeadZoneScreenPercent;
			analogFudgeAngleThreshold = BsGame.Instance.GameplaySettings.InputSettings.VPadFudgeAngleThreshold;
			analogFudgeExponent = BsGame.Instance.GameplaySettings.InputSettings.VPadFudgeExponent;
			vPad = new VPadControl( (Screen.height * vpadSizeScreenPercent), (Screen.height * vpadDeadZoneScreenPercent) );
		}
		if (playerObject == null) {	// Player component can be set to null by a destroy call in the override call for ResetInput (OnDestroy in the CombatInputHanlder).
			ctrl = PlayerController.InstanceExists ? PlayerController.Instance : null;
			if (null != ctrl) {
				playerObject = ctrl.gameObject;
			}
		}

		// Projections are rebuilt before input, so touches are tested against this update's rects.
		UpdateAllProjections();
		bool ih = UpdateInput();
		if ( ih ) {
			ProcessInput();
		}

		if (ctrl == null) {
			return;
		}

		// ---
		// Autotargeting and target switching.
		// ---
		if ( !ctrl.hasTarget && !ctrl.isDiving ) {
			float bestTargetDist = float.MaxValue;
			TargetableObject bestTarget = null;
			Vector3 forward = transform.forward;
			foreach( Projection point in projections.Values ) {
				TargetableObject target = point.obj;

				if ( target.gameObject == playerObject || !target.gameObject.active || !target.IsValidTarget ) {
					continue;
				}

				Vector3 checkLine = target.transform.position - transform.position;
				float testDist = checkLine.sqrMagnitude;

				// slightly prefer things in front of us
				float forwardDot = Vector3.Dot( checkLine, forward );
				if ( forwardDot > 0f ) {
					// Scales by the cosine of the angle to the target, so targets straight ahead
					// count at half their squared distance.
					testDist *= 0.5f + ( 1f-forwardDot / checkLine.magnitude ) * 0.5f;
				}

				// Auto-targeting considers every projection in range, whether on screen or not.
				if ( testDist < bestTargetDist && testDist < autoTargetDist * autoTargetDist ) {
					bestTargetDist = testDist;
					bestTarget = target;
				}
			}

			// check if we're within the auto targeting range to reset PCX's attack. Don't find new target when comboing.
			if ( bestTarget != null && !ctrl.wantsToChangeTarget && !ctrl.isAttacking ) {
				ctrl.SetTarget( bestTarget );
				ctrl.wantsToAttack = false;
			}
		} else if ( ctrl.hasTarget && ctrl.curTarget != null ) {
			//only untarget basically when hitting far away things
			Vector3 forward = transform.forward;
			Vector3 checkLine = ctrl.curTarget.transform.position - transform.position;
			float testDist = checkLine.sqrMagnitude;

			// slightly prefer things in front of us
			float forwardDot = Vector3.Dot( checkLine, forward );
			if ( forwardDot > 0f ) {
				testDist *= 0.5f + ( 1f-forwardDot / checkLine.magnitude ) * 0.5f;
			}

			if ( ( testDist > loseTargetDist * loseTargetDist ) &&
				!ctrl.movingToRange ) {
				// Repeats the outer movingToRange check, so this inner condition is always true
				// here.
				if ( !ctrl.movingToRange ) {
					// We've lost track of our target! Only clear it if: 
					// We're not ash with an armored current target (TEMP: .movingToRange dislikes this).
					ctrl.SetTarget( null );
				}
			}
		}	// End else

		if ( Input.GetKeyDown( KeyCode.Q ) ) {
			ctrl.AttackTarget( ctrl.curTarget, Vector2.zero, "qteMoveToTarget" );
		}

		// Debug draw.
		if ( debugDraw ) {
			Camera theCam = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentCamera : null;
			if (theCam) {
				Vector3 bottomLeftDeadcenter = new Vector3(Screen.width / 2 - Screen.width / 2 * deadzoneWidth, Screen.height * bottomMarginSize, 1);
				Vector3 topLeftDeadcenter = new Vector3(Screen.width / 2 - Screen.width / 2 * deadzoneTopWidth, Screen.height * movementArea, 1);
				Vector3 bottomRightDeadcenter = new Vector3(Screen.width / 2 + Screen.width / 2 * deadzoneWidth, Screen.height * bottomMarginSize, 1);
				Vector3 topRightDeadcenter = new Vector3(Screen.width / 2 + Screen.width / 2 * deadzoneTopWidth, Screen.height * movementArea, 1);
				Vector3 bottomLeft = new Vector3(Screen.width / 2 * endDeadzoneWidth, Screen.height * bottomEdgeMarginSize, 1);
				Vector3 bottomRight = new Vector3(Screen.width - Screen.width / 2 * endDeadzoneWidth, Screen.height * bottomEdgeMarginSize, 1);
				Vector3 bottomEdgeLeft = new Vector3(Screen.width / 2 * bottomEdgeMarginWidth, Screen.height * bottomMarginSize, 1);
				Vector3 bottomEdgeLeftToBottom = new Vector3(Screen.width / 2 * bottomEdgeMarginWidth, 0f, 1);
				Vector3 bottomEdgeRight = new Vector3(Screen.width - Screen.width / 2 * bottomEdgeMarginWidth, Screen.height * bottomMarginSize, 1);
				Vector3 bottomEdgeRightToBottom = new Vector3(Screen.width - Screen.width / 2 * bottomEdgeMarginWidth, 0f, 1);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomLeftDeadcenter), theCam.ScreenToWorldPoint(topLeftDeadcenter), Color.blue);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomRightDeadcenter), theCam.ScreenToWorldPoint(topRightDeadcenter), Color.blue);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomLeftDeadcenter), theCam.ScreenToWorldPoint(bottomLeft), Color.blue);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomRightDeadcenter), theCam.ScreenToWorldPoint(bottomRight), Color.blue);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomEdgeLeft), theCam.ScreenToWorldPoint(bottomEdgeLeftToBottom), Color.blue);
				Debug.DrawLine(theCam.ScreenToWorldPoint(bottomEdgeRight), theCam.ScreenToWorldPoint(bottomEdgeRightToBottom), Color.blue);
			}
		}
	}


	public bool GetIsTripleUpwardsSwipe()
	{
		return Input.GetMouseButton(2) || 
			(Input.touchCount >= 3 && touchActive && touchActive2 &&
			Vector2.Dot( touchDirMomentum, touchDirMomentum2 ) > 0f && touchDirMomentum.y > upSwipeThreshold && touchDirMomentum.sqrMagnitude > maxBlockTouchMomentumWithSwipe * maxBlockTouchMomentumWithSwipe);
	}

	public override VPadControl GetVpad()
	{
		return vPad;
	}
}
