/*
 * Walks the player through buying a first upgrade in the pause menu. SetActive runs the tutorial
 * only when tutorials are on, god mode is off and Upgrade is not completed. It then marks the
 * tutorial started, suppresses saving, fades to black, makes one upgrade free and subscribes
 * OnPurchase. Update opens the upgrades page on BladeBladeMaster, restricts navigation to the
 * upgrades button and shows a delayed hint until OnPurchase advances the state. It then points at
 * the return button and finishes once the pause menu is closed. EndTutorial records completion,
 * and deactivation undoes the setup.
 */
using UnityEngine;

public class BsUpgradeTutorialController : BsNavigationController
{
	public BsTrigger OnEndTrigger = null;

    private enum UpgradeTutState
	{
		Start,
		UpgradeMenuBeforePurchase,
		UpgradeMenuAfterPurchase,
		Done,
	};
	UpgradeTutState state = UpgradeTutState.Start;

    private BsHUD hud;

	public override void SetActive( bool active, bool forceSet )
	{
		if( active )
		{
            // God mode also skips the tutorial.
            bool bStartTut = SyberioGame.InstanceExists && BsGame.Instance.TutorialsEnabled && BSPlayerStats.InstanceExists && ! BSPlayerStats.Instance.godMode;

            // have we done the tutorial before?
            if( bStartTut )
                bStartTut = ! BsTutorialManager.TutorialCompleted( BsTutorialManager.TutorialType.Upgrade );

            if( bStartTut )
            {
                BsTutorialManager.SetTutorialStarted( BsTutorialManager.TutorialType.Upgrade );
                state = UpgradeTutState.Start;

                BsGame.Instance.SuppressSave = true;

				if( SyberioGame.InstanceExists )
				{
					BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
					if( fadeScript != null )
					{
						fadeScript.Reset();
						// The fade is reset first and then made instantly black.
						fadeScript.InstantBlack();
					}
				}

                if( BsPauseMenu.InstanceExists )
                {
                    BsPauseMenu.Instance.FreeSingleUpgrade = true;
                    BsPauseMenu.Instance.OnPurchaseUpgrade += new BsPauseMenu.PurchaseUpgradeDelegate( OnPurchase );
                }
            }
			else
			{
				// Skipping hands control to OnEndTrigger or, when it reports false or is missing,
				// to the default controller; returning here means base.SetActive is not called.
				if( OnEndTrigger != null )
				{
                    // end tutorial immediately
                    if( ! OnEndTrigger.Trigger( false ) )
                        ParentController.defaultController.SetActive( true, false );
				}
				else
                    ParentController.defaultController.SetActive( true, false );

                return;
			}
        }
        else
        {
            // Each step here reverses a setting made on activation, restoring saving, the paid
            // upgrade, the purchase event and navigation.
            BsGame.Instance.SuppressSave = false;

            if( BsPauseMenu.InstanceExists )
            {
                BsPauseMenu.Instance.FreeSingleUpgrade = false;
                BsPauseMenu.Instance.OnPurchaseUpgrade -= new BsPauseMenu.PurchaseUpgradeDelegate( OnPurchase );

                // re-enable navigation
				if( BsPauseMenu.InstanceExists )
				{
					BsPauseMenu pauseMenu = BsPauseMenu.Instance;

					foreach( var nav_button in pauseMenu.NavButtons )
						nav_button.button.controlIsEnabled = true;

					pauseMenu.btnReturn.button.controlIsEnabled = true;
                }
            }
        }

        base.SetActive( active, forceSet );	
	}

	protected override void Update()
	{
		base.Update();

        BsGUI default_gui = BsGUIManager.InstanceExists ? BsGUIManager.Instance.CurrentGUI : null;

		if( BsPopupMessage.InstanceExists )
		{
            BsPopupMessage popup = BsPopupMessage.Instance;

			const string UPG_MESSAGE_BEFORE		= "#TUT_UPGRADE1#";
			const string UPG_MESSAGE_AFTER		= "#TUT_GENERIC_BACK#";

			switch( state )
			{
				case UpgradeTutState.Start:
                    {
                        if( BsPauseMenu.InstanceExists )
                        {
                            BsPauseMenu pause = BsPauseMenu.Instance;
                            pause.ShowPageAndItem( BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.BladeBladeMaster], null );
						}

                        // The state advances even when no pause menu instance exists.
                        state = UpgradeTutState.UpgradeMenuBeforePurchase;
                    }
					break;


				case UpgradeTutState.UpgradeMenuBeforePurchase:
					{
                        // Shown after a one-second delay; QueuedShow stops another coroutine from
                        // starting during that wait.
                        if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Upgrades && ! default_gui.IsTransitioning() && ( ! popup.Visible || popup.VisibleMessage != UPG_MESSAGE_BEFORE ) && ! UIManager.instance.blockInput && ! QueuedShow )
                        {
                            if( BsPauseMenu.InstanceExists )
								StartCoroutine(ShowOverlayAtElement( BsPauseMenu.Instance.UpgradesList.ScrollList.transform, UPG_MESSAGE_BEFORE, BsPopupMessage.ArrowDirection.DownLeft, true, 1.0f ));
                        }
                        else if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles )
						{
                            popup.HideMessage( false );
						}

						// disallow navigation
						if( BsPauseMenu.InstanceExists )
						{
							BsPauseMenu pauseMenu = BsPauseMenu.Instance;
                            foreach( var nav_button in pauseMenu.NavButtons )
                                nav_button.button.controlIsEnabled = nav_button == pauseMenu.btnUpgrades;

                            pauseMenu.btnReturn.button.controlIsEnabled = false;
						}
					}
					break;

				case UpgradeTutState.UpgradeMenuAfterPurchase:

					if( BsPauseMenu.InstanceExists )
					{
						BsPauseMenu pauseMenu = BsPauseMenu.Instance;

						// FreeSingleUpgrade is cleared and the free overlay hidden on every frame
						// of this step, after OnPurchase has already cleared the flag once.
						pauseMenu.FreeSingleUpgrade = false;

						pauseMenu.btnReturn.button.controlIsEnabled = true;
						
						// remove selected overlay from free single upgrade button
						if( pauseMenu.btnUpgrade.FreeOverlay != null ) 
							pauseMenu.btnUpgrade.FreeOverlay.SetActiveRecursively( false );
					}

					// This show has no delay, so the coroutine clears QueuedShow straight away.
					if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Upgrades && ! default_gui.IsTransitioning() && ( ! popup.Visible || popup.VisibleMessage != UPG_MESSAGE_AFTER ) && ! UIManager.instance.blockInput && ! QueuedShow )
					{
						if( BsPauseMenu.InstanceExists )
							StartCoroutine(ShowOverlayAtElement( BsPauseMenu.Instance.btnReturn.transform, UPG_MESSAGE_AFTER, BsPopupMessage.ArrowDirection.UpRight, true ));
					}
					else if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles )
					{
                        popup.HideMessage( false );
					}

                    // Once the user leaves the pause menu, the tutorial is complete
                    if( ! ( BsGUIManager.Instance.CurrentGUI is BsPauseMenu ) )
					{
						state = UpgradeTutState.Done;
                        popup.HideMessage( false );
                        EndTutorial();
					}
					break;
			}
		}
	}

	/// <summary>
	/// Only a purchase made in UpgradeMenuBeforePurchase advances the tutorial; later calls do
	/// nothing.
	/// </summary>
	private void OnPurchase( StoreItemInfoUpgrade item )
	{
		if( state == UpgradeTutState.UpgradeMenuBeforePurchase )
		{
			state = UpgradeTutState.UpgradeMenuAfterPurchase;

			// reenable purchasing one item
            if( BsPauseMenu.InstanceExists ) 
                BsPauseMenu.Instance.FreeSingleUpgrade = false;

			// make the message dissappear
            if( BsPopupMessage.InstanceExists ) BsPopupMessage.Instance.HideMessage( false );
		}
	}

    /// <summary>
    /// The result of Trigger is not checked here, so the default controller is activated only when
    /// no end trigger is set; completion is recorded in both cases.
    /// </summary>
    private void EndTutorial()
    {
        if( OnEndTrigger != null )
        {
            OnEndTrigger.Trigger( false );
        }
        else
            ParentController.defaultController.SetActive( true, false );

        BsTutorialManager.SetTutorialCompleted( BsTutorialManager.TutorialType.Upgrade );
    }

    /// <summary>
    /// The camera is read before any wait. With Delay above zero, QueuedShow stays true during the
    /// real-time wait and is cleared just before the popup is placed at the element's screen
    /// position.
    /// </summary>
    private System.Collections.IEnumerator ShowOverlayAtElement( Transform Element, string Message, BsPopupMessage.ArrowDirection Arrow, bool Bounce, float Delay = 0.0f )
    {
        Camera uiCamera = BsGame.Instance.UICamera;

		if( BsPopupMessage.InstanceExists )
		{
			if( Delay > 0.0f )
			{
				QueuedShow = true;
				yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( Delay ) );
			}

            QueuedShow = false;
                
            BsPopupMessage.Instance.ShowMessage( Message, uiCamera.WorldToScreenPoint( Element.position ), Arrow, Bounce ) ;
        }
    }

    /// <summary>
    /// Written by the ShowOverlayAtElement coroutine and read by Update to avoid stacking delayed
    /// shows.
    /// </summary>
    bool QueuedShow = false;
}
