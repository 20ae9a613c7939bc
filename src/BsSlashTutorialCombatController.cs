/*
 * Runs the combat tutorial on top of the normal combat controller, teaching shoot, slash, punch
 * and combo in that order against a spawned enemy. SetActive uses the tutorial manager's
 * completion records to decide which steps still need showing. The spawn override keeps the last
 * enemy so each step can refill its health and adjust its quick-time settings. Update shows a
 * fullscreen overlay for each step once the player's TutorialState attack counts reach its
 * threshold, switches which attack inputs are sent and records step completion. It then keeps a
 * matching text hint on the combat HUD for the step in progress, and within Update the Shown flags
 * only move from false to true.
 */
using UnityEngine;

public class BsSlashTutorialCombatController : BsCombatController
{
    #region Properties

	/// <summary>
	/// Overlay settings per step and control scheme, of which only PathToTexture is read. OneHand
	/// is the default, TwoHand is used when player stats select two-hand controls, and
	/// AttackOverlayPC is used for the keyboard scheme.
	/// </summary>
	public BsShowOverlayTriggerBehaviour.OverlaySettings SlashOverlayOneHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings SlashOverlayTwoHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings ShootOverlayOneHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings ShootOverlayTwoHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings ComboOverlayOneHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings ComboOverlayTwoHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings PunchOverlayOneHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings PunchOverlayTwoHand;

    public BsShowOverlayTriggerBehaviour.OverlaySettings AttackOverlayPC;

    /// <summary>
    /// Last enemy returned by SpawnEnemy; null until one spawns, and each step checks for null
    /// before touching it.
    /// </summary>
    private EnemyController TutorialEnemy;

    /// <summary>
    /// Each flag is true once its step's overlay has been shown, or when the step needs no showing.
    /// </summary>
    private bool ShownSlashOverlay;

    private bool ShownShootOverlay;

    private bool ShownComboOverlay;

    private bool ShownPunchOverlay;

    #endregion

    public override void SetActive(bool shouldBeActive, bool forceSet)
	{
        // A request to activate while already the current controller is ignored, so the flags are
        // not reset in the middle of the tutorial.
        if (shouldBeActive && ParentController.CurrentController == this)
        {
            return;
        }
        
        if (shouldBeActive)
		{
            // If shoot still needs teaching, the shoot step starts unseen; otherwise it counts as
            // shown.
            bool shouldShow = SyberioGame.InstanceExists && BsGame.Instance.TutorialsEnabled && BSPlayerStats.InstanceExists
			    && !BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Shoot);

            if (shouldShow)
            {
                // Mark tutorial as started
				BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Shoot);
				this.ShownShootOverlay = false;
            }
			else
			{
				this.ShownShootOverlay = true;
			}
			
			// The flags chain, so a step counts as shown if the one before it does or its own
			// tutorial is completed. E.g. a completed Shoot marks all four as shown, and Shoot
			// pending with Slash completed leaves only the shoot step.
			this.ShownSlashOverlay = this.ShownShootOverlay || BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Slash);
			this.ShownPunchOverlay = this.ShownSlashOverlay || BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Punch);
			this.ShownComboOverlay = this.ShownPunchOverlay || BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Combo);
		}

		base.SetActive(shouldBeActive, forceSet);
	}
	
	public override EnemyController SpawnEnemy(string prefabName, Vector3 spawnTransform, bool doSpawnMove, bool forceYZero)
	{
        // Remembers the spawned enemy and returns it unchanged.
        this.TutorialEnemy = base.SpawnEnemy(prefabName, spawnTransform, doSpawnMove, forceYZero);

		return this.TutorialEnemy;
	}
	
	protected override void Update()
	{
		base.Update();
		
		// Touch1h unless player stats select two-hand controls.
		BsCombatController.ControlType controlType = BsCombatController.ControlType.Touch1h;
		if(BSPlayerStats.InstanceExists && BSPlayerStats.Instance.TwoHandControls)
		{
			controlType = BsCombatController.ControlType.Touch2h;
		}
		
		PlayerController player = PlayerController.InstanceExists ? PlayerController.Instance : null;
        
		// Show shoot overlay
        if(this.ShownShootOverlay == false && this.elapsedTime > 0.75f)
        {
            // The shoot step runs once elapsedTime passes 0.75; the overlay needs its singleton,
            // but the rest of the step runs without it.
            if (BsTutorialFullscreenOverlay.InstanceExists)
            {
                BsShowOverlayTriggerBehaviour.OverlaySettings overlaySettings = this.ShootOverlayOneHand;

                if (controlType == BsCombatController.ControlType.Touch2h)
                {
                    overlaySettings = this.ShootOverlayTwoHand;
                }
                else if(controlType == BsCombatController.ControlType.Keyboard)
                {
                    overlaySettings = this.AttackOverlayPC;
                }

                BsTutorialFullscreenOverlay.Instance.ShowOverlay(overlaySettings.PathToTexture, (BsTrigger)null, (string)null, (string)null, null, null, true);
            }
			
			if (this.TutorialEnemy != null)
			{
                this.TutorialEnemy.CurHealth = this.TutorialEnemy.MaxHealth;
                // The enemy is refilled and, for non-keyboard controls, forced into its quick-time
                // sequence.
                this.TutorialEnemy.qteParameters.forceQTE = !(controlType == BsCombatController.ControlType.Keyboard);
			}
			
			this.ShownShootOverlay = true;

            // With keyboard controls the later steps are marked shown and never run; otherwise
            // slash and haymaker input are switched off, so only shooting remains.
            if (controlType == BsCombatController.ControlType.Keyboard)
            {
                // Disable rest of tutorial
                this.ShownComboOverlay = true;
                this.ShownPunchOverlay = true;
                this.ShownSlashOverlay = true;
            }
            else
            {
                PlayerController.Instance.inputHandler.sendSlashInput = false;
                PlayerController.Instance.inputHandler.sendHaymakerInput = false;
            }
            
        }
		else
		{
			// Show slash
			if(this.ShownSlashOverlay == false && BSPlayerStats.InstanceExists 
				&& (BSPlayerStats.Instance.TutorialState.ShotAttacksMade >= 5 
					|| (BSPlayerStats.Instance.TutorialState.ShotAttacksMade >= 2 && BSPlayerStats.Instance.TutorialState.ChargedAttacksMade >= 1) ) 
				&& player != null && !player.isAttacking)
			{
				// The slash step needs 5 shots, or 2 shots plus 1 charged attack, with the player
				// not mid-attack; e.g. 3 shots and no charged attack keeps waiting. Only one
				// branch of this chain can fire per frame.
				if (BsTutorialFullscreenOverlay.InstanceExists)
				{
				    BsShowOverlayTriggerBehaviour.OverlaySettings overlaySettings = this.SlashOverlayOneHand;

				    if (controlType == BsCombatController.ControlType.Touch2h)
				    {
					    overlaySettings = this.SlashOverlayTwoHand;
				    }

				    BsTutorialFullscreenOverlay.Instance.ShowOverlay(overlaySettings.PathToTexture, (BsTrigger)null, (string)null, (string)null, null, null, true);
				}

				if (this.TutorialEnemy != null)
				{
					this.TutorialEnemy.CurHealth = this.TutorialEnemy.MaxHealth;
				}
				
				this.ShownSlashOverlay = true;

				// Only slash input stays on, and Shoot is recorded complete as Slash is started.
				PlayerController.Instance.inputHandler.sendSlashInput = true;
				PlayerController.Instance.inputHandler.sendShootInput = false;
                PlayerController.Instance.inputHandler.sendHaymakerInput = false;
				
                BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Shoot);
                BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Slash);
			}
			else if(this.ShownPunchOverlay == false && BSPlayerStats.InstanceExists && BSPlayerStats.Instance.TutorialState.SlashAttacksMade >= 8
				&& player != null && !player.isAttacking)
			{
				// The punch step follows 8 slash attacks with the player not attacking; afterwards
				// only haymaker input is sent.
				if (BsTutorialFullscreenOverlay.InstanceExists)
				{
				    BsShowOverlayTriggerBehaviour.OverlaySettings overlaySettings = this.PunchOverlayOneHand;

				    if (controlType == BsCombatController.ControlType.Touch2h)
				    {
					    overlaySettings = this.PunchOverlayTwoHand;
				    }

				    BsTutorialFullscreenOverlay.Instance.ShowOverlay(overlaySettings.PathToTexture, (BsTrigger)null, (string)null, (string)null, null, null, true);
				}

				if (this.TutorialEnemy != null)
				{
					this.TutorialEnemy.CurHealth = this.TutorialEnemy.MaxHealth;
				}
				
				this.ShownPunchOverlay = true;

				PlayerController.Instance.inputHandler.sendSlashInput = false;
				PlayerController.Instance.inputHandler.sendShootInput = false;
				PlayerController.Instance.inputHandler.sendHaymakerInput = true;

                BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Slash);
                BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Punch);
			}
			// Show combo
			else if(this.ShownComboOverlay == false && BSPlayerStats.InstanceExists && BSPlayerStats.Instance.TutorialState.PunchAttacksMade >= 2
				&& player != null && !player.isAttacking)
			{
				// The combo step follows 2 punch attacks. It refills the enemy, stops forcing
				// quick-time, forces the enemy idle, re-enables all three inputs and records Punch
				// and Combo complete together.
				if (BsTutorialFullscreenOverlay.InstanceExists)
				{
				    BsShowOverlayTriggerBehaviour.OverlaySettings overlaySettings = this.ComboOverlayOneHand;

				    if (controlType == BsCombatController.ControlType.Touch2h)
				    {
					    overlaySettings = this.ComboOverlayTwoHand;
				    }

				    BsTutorialFullscreenOverlay.Instance.ShowOverlay(overlaySettings.PathToTexture, (BsTrigger)null, (string)null, (string)null, null, null, true);
				}
				
				this.ShownComboOverlay = true;

				if (this.TutorialEnemy != null)
				{
					this.TutorialEnemy.CurHealth = this.TutorialEnemy.MaxHealth;

					this.TutorialEnemy.qteParameters.forceQTE = false;
					this.TutorialEnemy.stateCatalog.ForceStateChange("idle");
				}
				
				PlayerController.Instance.inputHandler.sendSlashInput = true;
				PlayerController.Instance.inputHandler.sendShootInput = true;
				PlayerController.Instance.inputHandler.sendHaymakerInput = true;
				
				BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Punch);
                BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Combo);
                BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Combo);
			}
		}

		BsGUI currentGUI = BsGUIManager.InstanceExists ? BsGUIManager.Instance.CurrentGUI : null;
        
        // Each frame the popup shows the hint for the step in progress and hides hints from
        // earlier steps; while the combat HUD is not current, the popup is hidden.
        if(BsPopupMessage.InstanceExists)
        {
			BsPopupMessage msgPopup = BsPopupMessage.Instance;
			// Centred horizontally at DefaultHintY; Screen.width / 2 is integer division, e.g. a
			// width of 1335 gives 667.
			Vector2 position = new Vector2(Screen.width / 2, msgPopup.DefaultHintY);
			
			string hintGun = null;
			string hintBlade = null;
			string hintPunch = null;
			// Keys per control scheme; they are compared with VisibleMessage so a hint is only
			// reissued when something else is showing.
			switch(controlType)
			{
			case BsCombatController.ControlType.Touch1h:
				hintGun = "#TUT_HINT_GUN_1h#";
				hintBlade = "#TUT_HINT_BLADE_1h#";
				hintPunch = "#TUT_HINT_PUNCH_1h#";
				break;
			case BsCombatController.ControlType.Touch2h:
				hintGun = "#TUT_HINT_GUN_2h#";
				hintBlade = "#TUT_HINT_BLADE_2h#";
				hintPunch = "#TUT_HINT_PUNCH_2h#";
				break;
            case BsCombatController.ControlType.Keyboard:
                hintGun = "#TUT_HINT_GUN_PC#";
                hintBlade = "#TUT_HINT_BLADE_PC#";
                hintPunch = "#TUT_HINT_PUNCH_PC#";
                break;
			}

			// Show 'Tap to shoot' hint
			if(this.ShownShootOverlay == true && this.ShownSlashOverlay == false)
			{
				// Shoot shown but slash not: the gun hint is shown while the combat HUD is current
				// and UI input is not blocked.
				if(currentGUI is BsCombatHUD && (!msgPopup.Visible || msgPopup.VisibleMessage != hintGun) && !UIManager.instance.blockInput)
				{
					msgPopup.ShowMessage(hintGun, position, BsPopupMessage.ArrowDirection.None, false);
				}
				else if(!(currentGUI is BsCombatHUD))
				{
					msgPopup.HideMessage();
				}
			}
			else if(this.ShownShootOverlay == true && this.ShownShootOverlay == true && this.ShownPunchOverlay == false)
			{
				// Slash shown but punch not: a leftover gun hint is cleared before the blade hint
				// is shown.
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintGun)
			        msgPopup.HideMessage();
				if(currentGUI is BsCombatHUD && (!msgPopup.Visible || msgPopup.VisibleMessage != hintBlade) && !UIManager.instance.blockInput)
				{
					msgPopup.ShowMessage(hintBlade, position, BsPopupMessage.ArrowDirection.None, false);
				}
				else if(!(currentGUI is BsCombatHUD))
				{
					msgPopup.HideMessage();
				}
			}
			else if(this.ShownShootOverlay == true && this.ShownShootOverlay == true && this.ShownPunchOverlay == true && this.ShownComboOverlay == false)
			{
				// Punch shown but combo not: the gun and blade hints are cleared and the punch
				// hint is shown.
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintGun)
			        msgPopup.HideMessage();
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintBlade)
			        msgPopup.HideMessage();
				if(currentGUI is BsCombatHUD && (!msgPopup.Visible || msgPopup.VisibleMessage != hintPunch) && !UIManager.instance.blockInput)
				{
					msgPopup.ShowMessage(hintPunch, position, BsPopupMessage.ArrowDirection.None, false);
				}
				else if(!(currentGUI is BsCombatHUD))
				{
					msgPopup.HideMessage();
				}
			}
			else if(this.ShownComboOverlay == true && this.ShownPunchOverlay == true && this.ShownShootOverlay == true && this.ShownSlashOverlay == true)
			{
				// All steps shown: any of the three hints still visible is hidden, while other
				// messages are left in place.
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintGun)
			        msgPopup.HideMessage();
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintBlade)
			        msgPopup.HideMessage();
				if(msgPopup.Visible && msgPopup.VisibleMessage == hintPunch)
			        msgPopup.HideMessage();
			}
        }
	}
}
