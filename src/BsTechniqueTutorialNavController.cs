/*
 * Guides the player from the navigation view through buying a first technique in the pause menu.
 * SetActive skips the tutorial and hands control on when tutorials are off, Techniques2 is
 * completed or any technique is already owned. Otherwise it suppresses saving, makes one card free
 * and subscribes OnPurchase to the menu's purchase event. Update opens the techniques page on
 * BurningBlade, locks navigation and shows a delayed hint until OnPurchase advances the state,
 * then points at the return button and ends once the pause menu is left. Deactivation undoes these
 * settings, and this class marks Techniques2 neither started nor completed.
 */
using UnityEngine;

public class BsTechniqueTutorialNavController : BsNavigationController
{
	public BsTrigger OnEndTrigger = null;

	/// <summary>
	/// Cached in SetActive only when a pause menu instance exists; otherwise the earlier value is
	/// kept.
	/// </summary>
	private BsPauseMenu pauseMenu;

	private enum TechTutState
	{
		Start,
		TechMenuBeforeBuy,
		TechMenuAfterBuy,
		Done,
	};
	private TechTutState state = TechTutState.Start;

	public override void SetActive( bool active, bool forceSet )
	{
		if( BsPauseMenu.InstanceExists ) pauseMenu = BsPauseMenu.Instance;

        if( active )
        {
            bool bStartTut = SyberioGame.InstanceExists && BsGame.Instance.TutorialsEnabled && BSPlayerStats.InstanceExists;

            if( bStartTut ) 
                bStartTut = ! BsTutorialManager.TutorialCompleted( BsTutorialManager.TutorialType.Techniques2 );

            // don't show tutorial if player already owns any techniques
            if( bStartTut && BSPlayerStats.InstanceExists )
            {
                BSPlayerStats stats = BSPlayerStats.Instance;

                // Walks every technique from ChargedShockwave up to, but not including, __NUM__; a
                // single owned consumable is enough to skip the tutorial.
                for( BsTechniques tech = BsTechniques.ChargedShockwave; tech < BsTechniques.__NUM__; tech++ )
                {
                    if( stats.getTechniqueConsumable( tech ) > 0 )
                    {
                        bStartTut = false;
                        break;
                    }
                }
            }

            if( bStartTut )
            {
                state = TechTutState.Start;

                // Saving stays suppressed until this controller is deactivated.
                BsGame.Instance.SuppressSave = true;

				if( pauseMenu != null )
				{
					pauseMenu.FreeSingleCard = true;
					// Unsubscribing later with a new delegate works because C# delegates compare
					// equal when they share target and method.
					pauseMenu.OnPurchaseTechnique += new BsPauseMenu.PurchaseTechniqueDelegate( OnPurchase );
				}
            }
			else
			{
				if( OnEndTrigger != null )
				{
                        // If the end trigger reports false, the default controller takes over; the
                        // return then skips base.SetActive, so on this path this controller is not
                        // activated.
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
            BsGame.Instance.SuppressSave = false;

            if( pauseMenu != null )
            {
                pauseMenu.FreeSingleCard = false;
                pauseMenu.OnPurchaseTechnique -= new BsPauseMenu.PurchaseTechniqueDelegate( OnPurchase );
                
                if( pauseMenu.btnBuyOneSmall.FreeOverlay != null )
                    pauseMenu.btnBuyOneSmall.FreeOverlay.SetActiveRecursively( false );

                // re-enable navigation
                if( pauseMenu != null && pauseMenu.NavButtons != null ) 
                {
                    pauseMenu.btnReturn.button.controlIsEnabled = true;

                    foreach( BsUIPauseButton nav_button in pauseMenu.NavButtons )
                        nav_button.button.controlIsEnabled = true;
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

			const string TECH_MESSAGE_BEFORE = "#TUT_TECH1#";
			const string TECH_MESSAGE_AFTER		= "#TUT_GENERIC_BACK#";

			switch( state )
			{
				case TechTutState.Start:
                    {
                        // Start lasts one frame: it resets the fade, opens the techniques page,
                        // disables the return button and moves on, or ends at once when no pause
                        // menu was cached.
                        if( BsGame.Instance.FadeScript != null ) BsGame.Instance.FadeScript.Reset();

                        if( pauseMenu != null )
                        {
                            BsPauseMenu.Instance.ShowPageAndItem( BsPauseMenu.PausePage.Techniques, BsStoreItemManager.TechItemsDictionary[BsTechniques.BurningBlade], null );
                            pauseMenu.btnReturn.button.controlIsEnabled = false;
                            state = TechTutState.TechMenuBeforeBuy;
                        }
                        else
                        {
                            state = TechTutState.Done;
                            EndTutorial();
                        }
                    }
					break;


				case TechTutState.TechMenuBeforeBuy:
					{
                        // QueuedShow stops another delayed show from being started while an
                        // earlier coroutine is still in its one-second wait.
                        if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Techniques && ! default_gui.IsTransitioning() && ( ! popup.Visible || popup.VisibleMessage != TECH_MESSAGE_BEFORE ) && ! UIManager.instance.blockInput && ! QueuedShow )
                        {
                            if( BsPauseMenu.InstanceExists )
								StartCoroutine(ShowOverlayAtElement( BsPauseMenu.Instance.TechniquesList.ScrollList.transform, TECH_MESSAGE_BEFORE, BsPopupMessage.ArrowDirection.DownLeft, true, 1.0f ));
                        }
                        else if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles )
						{
                            // Switching to the gold bundles page hides the hint; it is shown again
                            // once the techniques page is back.
                            popup.HideMessage( false );
						}

						// disallow navigation
						if( pauseMenu != null )
						{
							// Every nav button except the techniques one is disabled, and return
							// is disabled, reapplied on every frame of this step.
							pauseMenu.btnReturn.button.controlIsEnabled = false;

							if( pauseMenu.NavButtons != null ) 
							{
								foreach( var nav_button in pauseMenu.NavButtons )
								{
									if( nav_button != pauseMenu.btnTechniques )
										nav_button.button.controlIsEnabled = false;
									else
										nav_button.button.controlIsEnabled = true;
								}
							}
						}
						if( pauseMenu != null )
						pauseMenu.btnReturn.button.controlIsEnabled = false;
					}
					break;

				case TechTutState.TechMenuAfterBuy:
					// After the purchase the return button is enabled again, and leaving the pause
					// menu is what ends the tutorial below.
					if( pauseMenu != null )
						pauseMenu.btnReturn.button.controlIsEnabled = true;

					if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Techniques && ! default_gui.IsTransitioning() && ( ! popup.Visible || popup.VisibleMessage != TECH_MESSAGE_AFTER ) && ! UIManager.instance.blockInput )
					{
                        if( BsPauseMenu.InstanceExists )
							StartCoroutine(ShowOverlayAtElement( BsPauseMenu.Instance.btnReturn.transform, TECH_MESSAGE_AFTER, BsPopupMessage.ArrowDirection.UpRight, true ));
					}
					else if( default_gui is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles )
					{
                        popup.HideMessage( false );
					}

                    // Once the user leaves the pause menu, the tutorial is complete
                    if( ! ( BsGUIManager.Instance.CurrentGUI is BsPauseMenu ) )
					{
						state = TechTutState.Done;
                        popup.HideMessage( false );
                        EndTutorial();
					}
					break;
			}
		}
	}

	/// <summary>
	/// Purchases only count in TechMenuBeforeBuy; any later purchase leaves the state unchanged.
	/// </summary>
	private void OnPurchase( StoreItemInfoTech technique )
	{
		if( state == TechTutState.TechMenuBeforeBuy )
		{
			state = TechTutState.TechMenuAfterBuy;

			// reenable purchasing one item
			if( pauseMenu != null )
			{
				pauseMenu.FreeSingleCard = false;
				
				if( pauseMenu.btnBuyOneSmall.FreeOverlay != null ) 
					pauseMenu.btnBuyOneSmall.FreeOverlay.SetActiveRecursively( false );
			}

			// make the message dissappear
			if( BsPopupMessage.InstanceExists ) BsPopupMessage.Instance.HideMessage( false );
		}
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
    /// When the end trigger returns false or none is set, the parent's default controller is
    /// activated.
    /// </summary>
    private void EndTutorial()
    {
        if( OnEndTrigger != null )
        {
            if( ! OnEndTrigger.Trigger( false ) )
                ParentController.defaultController.SetActive( true, false );
        }
        else
            ParentController.defaultController.SetActive( true, false );
    }

    /// <summary>
    /// Written by the ShowOverlayAtElement coroutine and read by Update.
    /// </summary>
    private bool QueuedShow = false;
}
