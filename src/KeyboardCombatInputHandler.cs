/*
 * Reads keyboard, mouse and controller input for the player. Each OnUpdate finds the player
 * through the base class, sets the cursor lock, and clears the touch fields. It then runs look,
 * target selection, movement and combat in that order, so attacks use the targets chosen the same
 * frame. Combat input runs only in Combat mode.
 */
using UnityEngine;

public class KeyboardCombatInputHandler : CombatInputHandler
{
	public float controllerLookSensitivity = 1f;

	public float shootHoldTime;

	private bool interactInputBlock;

	private Vector2 lastMoveInput = Vector2.zero;

	public override void Start()
	{
	    base.Start();
        this.restrictAttackRange = false;
	}

	public override void ResetInput(CombatInputHandler other = null)
	{
	    base.ResetInput(other);
	    this.interactInputBlock = false;
	}

	public override void OnUpdate()
	{
	    base.OnUpdate();
        if (SyberioGame.Paused ||
            (SyberioExplicitSingletonComponent<BSGestureHandler>.InstanceExists && SyberioExplicitSingletonComponent<BSGestureHandler>.Instance.Showing))
        {
            Screen.lockCursor = false;
        }
        else
        {
            bool pauseCanUnlock = true;
            if(SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists) {
                BsGUI currentGui = SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI;
                // && binds tighter than ||, so the cursor stays unlocked in any other GUI, or
                // whenever a message dialog is visible.
                if((!(currentGui is BsNavHUD))
                        && (!(currentGui is BsCombatHUD))
                        && (!(currentGui is BsCutsceneHUD))
                        || (BsMessageDialog.InstanceExists && BsMessageDialog.Instance.IsVisible)) {
                    pauseCanUnlock = false;
                }
            }
            // Existence is checked on SyberioGame, but the flag is read from BsGame.Instance.
            if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && !BsGame.Instance.noCursorLock)
            {
                Screen.lockCursor = pauseCanUnlock;
            }
        }

	    ctrl.inputTouch1Pos = Vector2.zero;
		ctrl.inputTouch2Pos = Vector2.zero;
		ctrl.inputTouchCount = 0;
		
		DoLookUpdate();
		
		DoDirectionalTargetSelection();
		
		DoMoveUpdate();
		if (ctrl.Mode == PlayerControllerMode.Combat) {
			DoCombatUpdate();
		}
	}
	
	protected virtual void DoMoveUpdate() {
		Camera cam = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists ? SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera : null;
		if (cam == null) {
			return;
		}

		lastMoveInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
		
		// After OnStartInteract, movement is ignored until both axes return to near zero. Moving
		// resumes from the next frame.
		if (!interactInputBlock) {
			// A clamp of 2 sets each run target 2 units from the player.
			HandleMovementVector(cam, lastMoveInput, 2f);
		}
		else if (lastMoveInput.sqrMagnitude < 0.00001f) {
		    interactInputBlock = false;
		}
		
		ctrl.turnSpeedScale = 5f;
		
		// Dives toward the current move target, or 1 unit ahead when standing still.
		if (sendDodgeInput && Input.GetButtonDown("Dodge")) {
			if (ctrl.wantsToMove) {
				ctrl.DiveTo(ctrl.movePos, false);
			} else {
				ctrl.DiveTo(ctrl.transform.position+ctrl.transform.forward, false);
			}
		}
	}
	
	protected virtual void DoLookUpdate() {
		// With CameraSensitivity 0.5, both mouse and stick deltas are scaled by 1.5. Stick input
		// is also scaled by frame time and controllerLookSensitivity.
		Vector2 mouseCamera = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * (1.0f + SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CameraSensitivity);
		mouseCamera += new Vector2(Input.GetAxis("Camera X"), Input.GetAxis("Camera Y")) * Time.deltaTime * controllerLookSensitivity * (1.0f + SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CameraSensitivity);
		
		if(mouseCamera.sqrMagnitude > 0.00001f) {
			ctrl.mouseFreeLooking = true;
			ctrl.lookVector = mouseCamera;
		}
		else {
			ctrl.mouseFreeLooking = false;
			ctrl.lookVector = Vector2.zero;
		}
	}
	
	protected virtual void DoCombatUpdate() {
		if (sendSlashInput) {
			if (Input.GetButtonDown("Light")) {
				ctrl.AttackTarget(nearBestGuessTarget, lastMoveInput, "lightattack");
			}
			
			if (Input.GetButtonDown("Heavy")) {
				ctrl.AttackTarget(nearBestGuessTarget, lastMoveInput, "heavyattack");
			}
		}

		if (sendShootInput) {
			//the release stuff is only available when the revolverChargedShot upgrade is available
			bool revolverChargedShotUpgrade = 0 < SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverChargedShot);

			// A release fires "release" at the held target. It also fires "tap" if the button was
			// held less than tapTimeout (0.22 s by default). Without the upgrade, shootHoldTime
			// never grows, so every release is a tap.
			if (Input.GetButtonUp("Shoot")) {
				if (null != holdTarget && revolverChargedShotUpgrade) {
					ctrl.AttackTarget(holdTarget, Vector2.zero, "release");
					holdTarget = null;
				}
				
				if (shootHoldTime < tapTimeout) {
					ctrl.AttackTarget(bestGuessTarget, Vector2.zero, "tap");
				}
				
				shootHoldTime = 0f;
			} else if (Input.GetButton("Shoot") && revolverChargedShotUpgrade) {
				shootHoldTime += Time.deltaTime;
				
				if (null == holdTarget) {
					holdTarget = bestGuessTarget;
				}
				
				if(null != holdTarget) {
					ctrl.wantsToBlock = false;
					ctrl.AttackTarget(holdTarget, Vector2.zero, "hold");
				}
			}
		}
		
		if (Input.GetButton("Block")) {
			// Blocking is requested only while no attack button is held.
			if (sendBlockInput && !Input.GetButton("Light") && !Input.GetButton("Heavy") && !Input.GetButton("Punch")) {
				ctrl.wantsToBlock = true;
			}
		} else {
			if (ctrl.wantsToBlock) {
				ctrl.wantsToBlock = false;
			}
		}
		
		if (sendHaymakerInput && Input.GetButtonDown("Punch")) {
			ctrl.wantsToBlock = false;
			ctrl.AttackTarget(nearBestGuessTarget, Vector2.zero, "doubleswipe");
		}
	}

	public override void OnStartInteract()
	{
		// Set before the base call so the next DoMoveUpdate ignores movement.
		interactInputBlock = true;
		base.OnStartInteract();
	}
}
