using UnityEngine;

/// <summary>
/// Left thumb drives a floating joystick; right thumb looks, swipes and shoots; optional on-screen
/// buttons replace gesture blocking, dodging and shooting.
/// </summary>
public class TwoHandCombatInputHandler : TouchCombatInputHander
{
	private VPadControl vPad;
	protected bool wasBlocking;
	
	public Rect btnAreaBlock;
	public Rect btnAreaDodge;
	public Rect btnAreaPunch;
	public Rect btnAreaShoot;
	public Texture btnTexBlock;
	public Texture btnTexDodge;
	public Texture btnTexShoot;
	public Texture btnTexPunch;
	public Texture debugTex;
	
	// variables ********************
	public float moveSmoothing = 1;
	public float vpadSizeScreenPercent = 0.1f;
	public float vpadDeadZoneScreenPercent = 0.01f;
	public float lookSensitivity = 4;
	public float swipeSmoothing = 2;
	public float swipeAngleThreshold = 75;
	public float twoThumbBlockTimeout = 0.35f;
	public bool useBtnBlockPunch = true;
	public bool useBtnDodge = true;
	public bool useBtnShoot = true;
     
    /// <summary>
    /// Radius and dead zone are fractions of screen height; setting them resizes a live pad.
    /// </summary>
    public float VpadSizeScreenPercent
    {
        get { return vpadSizeScreenPercent; }
        set
        {
            vpadSizeScreenPercent = value;
            if (vPad != null)
            {
                vPad.Radius = Screen.height * vpadSizeScreenPercent;
            }
        }
    }
    
    public float VpadDeadZoneScreenPercent
    {
        get { return vpadDeadZoneScreenPercent; }
        set
        {
            vpadDeadZoneScreenPercent = value;
            if (vPad != null)
            {
                vPad.DeadZone = Screen.height * vpadDeadZoneScreenPercent;
            }
        }
    }
    
    // methods **********************
    public override void Start()
	{
		base.Start();
		
		// The left touch uses a 360 threshold so it never splits into swipes; only the right
		// thumb's swipes are split by angle.
		leftTouch = new InputTouch(moveSmoothing, 360);
		rightTouch = new InputTouch(swipeSmoothing, swipeAngleThreshold);
		restrictAttackRange = false;
		lookFingerCount = 1;
	}

	protected void FetchCombatButtonAreas () {
		if (!SyberioExplicitSingletonComponent<BsHUD>.InstanceExists || null == SyberioExplicitSingletonComponent<BsHUD>.Instance.controls) return;
		
		// Force an update if the buttons Rects are empty
		if (float.IsInfinity(SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.BlockRect.width) ||
			float.IsInfinity(SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.DodgeRect.width) ||
			float.IsInfinity(SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.PunchRect.width) ||
			float.IsInfinity(SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.ShootRect.width)) {
			SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.UpdateRects();
		}
		
		btnAreaBlock	= SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.BlockRect;
		btnAreaDodge	= SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.DodgeRect;
		btnAreaPunch	= SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.PunchRect;
		btnAreaShoot	= SyberioExplicitSingletonComponent<BsHUD>.Instance.controls.ShootRect;
	}

	public override void ResetInput(CombatInputHandler other = null)
	{
		base.ResetInput(other);
	}

	protected virtual void DoMoveInput()
	{
		// move/run - two finger slide

		Camera cam = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists ? SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera : null;
		if (cam == null) return;

		// Requires vPad; OnUpdate creates it before calling ProcessInput.
		HandleMovementVector(cam, vPad.CurrentInputVector, 2f);
		
		ctrl.turnSpeedScale = 5;
	}


	protected virtual void ProcessInput()
	{
		if (ctrl == null) return;
		
		float screenDPI = Mathf.Max(PlatformQualitySettings.ScreenDPI, 72);		// HACK TEST: hard min for iPad Mini, and safely avoids devide by zero in editor
		
		// Need button info if we're using new button methods
		if (useBtnBlockPunch || useBtnDodge || useBtnShoot) {
			FetchCombatButtonAreas();
		}
		
		ctrl.autoRunning = false;
		// Delta per second, then divided by screen size so look speed does not depend on
		// resolution.
		ctrl.lookVector = rightTouch.exists ? rightTouch.curDelta*lookSensitivity/Time.deltaTime : Vector2.zero;
		ctrl.lookVector.x /= Screen.width;
		ctrl.lookVector.y /= Screen.height;
		if (rightTouch.exists){
			ctrl.inputTouchCount = 2;
			ctrl.inputTouch1Pos = rightTouch.curPos;
			ctrl.inputTouch2Pos = rightTouch.curPos;
		}else if (leftTouch.exists){
			ctrl.inputTouchCount = 1;
			ctrl.inputTouch1Pos = leftTouch.curPos;
		}else{
			ctrl.inputTouchCount = 0;
		}
		ctrl.hasMovementTouch = leftTouch.exists;
		ctrl.movementTouchPos = leftTouch.curPos;

		// VPad Calcs
		if (leftTouch.exists){
			if (leftTouch.isNew){
				// create a new vpad
				vPad.StartTouch(leftTouch.curPos, true);
			}

			// update it
			Vector2 vPadCenter = vPad.RootPos;
			Vector2 vPadStickOffset = vPad.TouchOffset;
			Vector2 vPadStickPos = vPadCenter + vPadStickOffset;

			// if the touch has moved away from the vPad (dragging), 
			//  we perform a tangental slide...
			Vector2 vPadStickTouchOffset = leftTouch.curPos - vPadStickPos; 
			// Negative means the finger is behind the stick relative to its offset, i.e. pulling
			// back past the centre.
			float touchPull = Vector2.Dot(vPadStickTouchOffset, vPadStickOffset);		// 1 satisfying, 0 dead zone, < 0 yucky
			// Instead of snapping across, the stick is rotated round the pad by the arc length
			// moved: on a 100 px radius (628 px around) a 31.4 px offset turns it 18 degrees.
			if (touchPull < 0 && vPadStickTouchOffset.sqrMagnitude > 0) {
				// tangent vector
				Vector2 vPadStickTangent = new Vector2(vPadStickOffset.y, -vPadStickOffset.x);
				float tanTouchPull = Vector2.Dot(vPadStickTouchOffset, vPadStickTangent);		// 1 slide angle, -1 opposite of slide angle
					
				// distance traveled.. +ve clockwise for map controls
				float angle = Mathf.PI*vPad.Radius*2f;		// circumference
				float rotationAngle = vPadStickTouchOffset.magnitude / angle * 360;	// the amount traveled
				if (tanTouchPull > 0){
					rotationAngle *= -1;
				}
				
				// rotate the vpad
				vPadStickOffset = vPadStickOffset.Rotate(rotationAngle);
				vPad.UpdateTouch(vPadCenter + vPadStickOffset);
				
				// Re-anchors the pad under the finger while keeping the rotated offset, capped at
				// the radius.
				vPad.StartTouch(leftTouch.curPos, false);		// try to lock the touch
			}else{
				// just move it
				vPad.UpdateTouch(leftTouch.curPos);
			}
			
			// clamp it
			Vector2 inputVector = vPad.CurrentInputVector;
			float inputMagn = inputVector.sqrMagnitude;
			// Any input outside the dead zone is pushed to full length, so the stick acts as
			// direction only.
			if (inputMagn > 0 && inputMagn < 0.99999f){
				inputVector = inputVector.normalized;
				vPad.CurrentInputVector = inputVector;
			}
		}else{
			// no touch, center the stick
			vPad.CurrentInputVector = Vector2.zero;
		}
		
		DoMoveInput();

		// Auto target never changes when joystick is not moved
		DoDirectionalTargetSelection ();
		
		// block - two finger tap
		if (ctrl.Mode == PlayerControllerMode.Combat) {
			// If we're not using button methods, block is 2nd finger tap
			if (!useBtnBlockPunch) {
				
				// two thumb swipes count as block
				if (sendBlockInput && leftTouch.exists && rightTouch.exists){
					// Both thumbs pressed within the timeout of each other and neither moving
					// counts as a block.
					if (	Mathf.Abs(leftTouch.Age - rightTouch.Age) < twoThumbBlockTimeout
						&&	leftTouch.touchTravel/screenDPI < tapSkidInches 
						&&	rightTouch.touchTravel/screenDPI < tapSkidInches 
					){
						// a twothumb block is the same as block
						ctrl.wantsToBlock = true;
						wasBlocking = true;
					}
				}else if (ctrl.wantsToBlock){
					// two thumb block fingers were released, so not blocking
					ctrl.wantsToBlock = false;
				}
			
			// Otherwise block if block button held
			} else {
				
				if (sendBlockInput && leftTouch.exists && btnAreaBlock.Contains(leftTouch.startPos) && btnAreaBlock.Contains(leftTouch.curPos)) {
					// Block needs a press that starts on the button; wasBlocking keeps it for the
					// hold. A finger that slid onto the button does not block.
					if (leftTouch.isNew || wasBlocking) {
						wasBlocking = true;
						ctrl.wantsToBlock = true;
					} else {
						wasBlocking = false;
						ctrl.wantsToBlock = false;
					}
				} else {
					wasBlocking = false;
					ctrl.wantsToBlock = false;
				}
			}
		}
		
		// dash/dodge/teleport => left tap|swipe
		if (!useBtnDodge) {
			// Left-thumb release within the tap timeout dives in the last run direction if it
			// moved, else forward.
			if (sendDodgeInput && !ctrl.isDiving && !leftTouch.exists && leftTouch.isNew){
				wasBlocking = false;
				if (leftTouch.Age < tapTimeout){
					if (lastRunDirection.sqrMagnitude > 0.00001f && leftTouch.touchTravel/screenDPI > tapSkidInches){
						ctrl.DiveTo(ctrl.transform.position + lastRunDirection.To3D(),false);
						lastRunDirection = Vector2.zero;
					}else{
						ctrl.DiveTo(ctrl.transform.position + ctrl.transform.forward,false);
					}
				}
			}
		// Or are we using the right thumb button?
		} else if (sendDodgeInput && !ctrl.isDiving && !rightTouch.exists && rightTouch.isNew) {
			if (
				rightTouch.touchTravel/screenDPI < tapSkidInches && 
				rightTouch.Age < tapTimeout &&
				btnAreaDodge.Contains(rightTouch.startPos) &&
				btnAreaDodge.Contains(rightTouch.curPos)
			) {
				// While steering without blocking, dive to the move target; otherwise dive
				// forward.
				if (leftTouch.exists && !wasBlocking && ctrl.wantsToMove) {
					ctrl.DiveTo(ctrl.movePos,false);
				} else {
					ctrl.DiveTo(ctrl.transform.position + ctrl.transform.forward,false);
				}
				ctrl.wantsToBlock = false;
	
			}
		}
		
		// ATTACK
		bool revolverUnlocked = 0 < SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverChargedShot);	// UNLOCKED

		if (ctrl.Mode == PlayerControllerMode.Combat){
			// slash => right drag (swipes)
			if (rightTouch.exists){
				// Swipe attacks fire each frame once the current swipe travels the skid distance;
				// swipeId lets the receiver tell one swipe from the next.
				if (rightTouch.swipeTravel/screenDPI >= tapSkidInches)
				{
					// turning off swiping to kill enemy unless haymaker, which was able to kill enemies across the ground before. Now, they can be staggered but not killed.
					if (!useBtnBlockPunch && (ctrl.wantsToBlock || wasBlocking) ) {
						if (sendHaymakerInput){
							ctrl.AttackTarget(nearBestGuessTarget, rightTouch.momentum, "doubleswipe", rightTouch.swipeId);
						}
					}
					else if (sendSlashInput)
					{
						// Check if combat controller allows swiping to skill-kill enemies
						bool swipeKillAllowed = true;
						if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists )
						{
							BsCombatController bsCC = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCombatController;
							if (null != bsCC)
							{
								if ( !bsCC.SwipeAttackingAllowed ) swipeKillAllowed = false;
							}	
						}
						
						// Did the combat controller allow us to swipe to kill an enemy?
						if (swipeKillAllowed) ctrl.AttackTarget(nearBestGuessTarget, rightTouch.momentum, "swipe", rightTouch.swipeId);
					}
				}
					

				// revolver aiming (shoot) => right hold
				if (revolverUnlocked){
					if (!useBtnShoot){
						// NOT USING NEW BUTTON METHODS
						
						// check if time passes to start controlling a target
						// NOTE: for tap releasing
						if (!ctrl.wantsToBlock && null == holdTarget)
						{
							// A still right thumb held past the tap timeout locks a hold target
							// for charged shooting.
							if (rightTouch.touchTravel/screenDPI < tapSkidInches && rightTouch.Age > tapTimeout){
								holdTarget = bestGuessTarget;
							}
						}
						
						// continue to update this revolver attack
						// aim with shootPos
						if (null != holdTarget && sendShootInput && rightTouch.exists){
							ctrl.AttackTarget(holdTarget, Vector2.zero, "hold");
						}
					}else{
						// NEW BUTTON METHODS
						
						// check if time passes to start controlling a target
						// NOTE: for tap releasing
						bool shootButtonHeld = btnAreaShoot.Contains(rightTouch.startPos) && btnAreaShoot.Contains(rightTouch.curPos) && rightTouch.Age > tapTimeout;
						
						if (shootButtonHeld && null == holdTarget)
						{
							holdTarget = bestGuessTarget;
						}
						
						// continue to update this revolver attack
						// aim with shootPos
						if (null != holdTarget && sendShootInput) {
							if (shootButtonHeld) {
								// No longer blocking
								ctrl.wantsToBlock = false;
								ctrl.AttackTarget(holdTarget, Vector2.zero, "hold");
							} else {
								// Finger left the shoot area while held: fire the held shot.
								ctrl.AttackTarget(holdTarget, Vector2.zero, "release");
								holdTarget = null;
							}
						}
					}
				}
			}else{
				// release button and fire this target
				if (null != holdTarget){
					ctrl.AttackTarget(holdTarget, Vector2.zero, "release");
					holdTarget = null;
				}
				if (!useBtnBlockPunch) {
					wasBlocking = false;
				}

				// Only in the release frame, after a short, still press.
				if (rightTouch.isNew && rightTouch.Age < tapTimeout && rightTouch.touchTravel/screenDPI < tapSkidInches){
					
					if (!useBtnShoot){
						// NO BUTTONS: tap,release => shoot target (tap shoot)
						if (sendShootInput){
							ctrl.AttackTarget(bestGuessTarget, Vector2.zero, "tap");
						}
					}else{
						
						bool started	= btnAreaShoot.Contains(rightTouch.startPos);
						bool ended		= btnAreaShoot.Contains(rightTouch.curPos);
						if (started && ended) {
							// NORMAL BUTTON SHOOT
							if (sendShootInput){
								ctrl.AttackTarget(bestGuessTarget, Vector2.zero, "tap");
								ctrl.wantsToBlock = false;
							}
						} else if (btnAreaPunch.Contains(rightTouch.startPos) && btnAreaPunch.Contains(rightTouch.curPos)) {
							// HAYMAKER PUNCH
							if (sendHaymakerInput){
								this.ctrl.AttackTarget(this.nearBestGuessTarget, Vector2.right, "doubleswipe");
								this.ctrl.wantsToBlock = false;
							}
						}
					}
				}
			}
		}
	}
 
    public override void OnUpdate()
	{
		base.OnUpdate();
		// Created lazily because pad sizes depend on Screen.height.
		if (vPad == null){
			vPad = new VPadControl(Screen.height * vpadSizeScreenPercent, Screen.height * vpadDeadZoneScreenPercent);
		}
		ProcessInput();
	}
	
	public override VPadControl GetVpad()
	{
		return vPad;
	}
}
