/*
 * Shows a one-off hint popup pointing at the HUD's item button while the navigation HUD is on
 * screen. Control moves on once the player opens the inventory, or once a timeout that starts when
 * the hint first appears runs out. SetActive decides on activation whether the tutorial runs at
 * all and forces the pause button visible. Update drives the popup each frame and counts hideTime
 * down, and EndTutorial fires the end trigger or falls back to the parent's default controller.
 * Shown and hideTime are the only state carried between frames.
 */
using UnityEngine;

/**
 * The controller responsible for displaying the backpack tutorial.
 */
public class BsBackpackTutorialController : BsNavigationController {
	// Public
	public float       popupTimeout = 5f;   // Navigates to the next page after this timeout, if all else is done
	public BsTrigger   OnEndTrigger;        // The trigger fired when this controller ends

	// Private
 	float               hideTime         = 0f;
	bool                Shown            = false;
	
	public override void SetActive(bool active, bool forceSet) {
		base.SetActive(active, forceSet);
	    
		if (active) {
            bool tutorialEnabled = SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.TutorialsEnabled;
		    bool hasGUI = SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists;
			// If tutorials are off or no GUI manager exists, the tutorial ends on activation and
			// nothing is ever shown.
			if (tutorialEnabled && hasGUI) {
				// Enable the pause button to show
				if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists) {
					SyberioExplicitSingletonComponent<BsHUD>.Instance.ForcePauseVisible = true;
				}
			} else {
				EndTutorial();
			}
		} 
		else {
			// Deactivation undoes the forced pause button and force-hides any popup, so the hint
			// does not outlive the controller.
			if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists) {
				SyberioExplicitSingletonComponent<BsHUD>.Instance.ForcePauseVisible = false;
			}
            if( BsPopupMessage.InstanceExists ) 
            {
                BsPopupMessage.Instance.HideMessage(true);
            }
		}
	}
	
	// Update is called once per frame
	protected override void Update() {
		base.Update();
		
		BsGUI current = SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists ? SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI : null;
		
		if (Shown) {
			// Timers
			hideTime -= SyberioGame.DeltaTime;
		}

		string message = "#TUT_BACKPACK_ICON_HINT#";
        if( BsPopupMessage.InstanceExists )
        {
            BsPopupMessage popup = BsPopupMessage.Instance;
            if ( current is BsNavHUD && !current.IsTransitioning() ) {
	            // The popup is re-shown whenever it is hidden or showing another message; once it
	            // shows this hint, the end checks below run instead.
	            if( !popup.Visible || popup.VisibleMessage != message )
	            {
	                if( !UIManager.instance.blockInput ) 
	                {
	                    if( SyberioExplicitSingletonComponent<BsHUD>.InstanceExists && null != BsGame.Instance.UICamera ) {
	                        // Anchors the popup at the item button's screen position; if the HUD
	                        // or UI camera is missing nothing is shown, but the timer below still
	                        // starts.
	                        Vector2 position = BsGame.Instance.UICamera.WorldToScreenPoint(SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton.background.transform.position);
	                        popup.ShowMessage(message, position, BsPopupMessage.ArrowDirection.UpLeft, true);
	                    }
	                    
	                    // Only the first show starts the timer, so re-showing after a GUI switch
	                    // does not extend it.
	                    if( !Shown ) 
	                    {
	                        hideTime = popupTimeout;
	                        Shown = true;
	                    }
	                    return;
	                }
	            }
            }

            if( Shown ) 
            {
                // With popupTimeout 5, the hint closes about five seconds after first being shown,
                // or sooner if the inventory opens.
                if( (BsInventory.InstanceExists && BsInventory.Instance.IsOpen) || hideTime <= 0 ) {
                    popup.HideMessage();
                    EndTutorial();
                    return;
                }
            }
           
            // Leaving the navigation HUD hides the hint; it comes back when that HUD is current
            // again.
            if( !(current is BsNavHUD) ) 
            {
                popup.HideMessage();
            }
        }
	}
	
	void EndTutorial(){
		if(null != OnEndTrigger){
			OnEndTrigger.Trigger(false);
		}
		else{
			// Without an end trigger, control falls back to the parent's default controller.
			ParentController.defaultController.SetActive(true);
		}
		
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists) {
			SyberioExplicitSingletonComponent<BsHUD>.Instance.ForcePauseVisible = false;
		}
	}
}
