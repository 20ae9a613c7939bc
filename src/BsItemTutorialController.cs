/*
 * Runs a guided item tutorial as a navigation controller. It walks the player from the HUD pause
 * button into the pause menu's items page, through buying one item and using it, then back out.
 * SetActive(true) checks whether the tutorial should run, subscribes OnPurchase and OnUse to the
 * pause menu's purchase and use events, and resets the step. Update then polls the current GUI
 * each frame and, for each step, queues a pointer popup over the next button through the
 * ShowOverlayAtElement coroutine. The event handlers and Update advance the step, and EndTutorial
 * hands control to OnEndTrigger or the parent's default controller, while SetActive(false)
 * restores the save, input and button states the steps had changed.
 */
using UnityEngine;
using System.Collections;

public class BsItemTutorialController : BsNavigationController
{
    /// <summary>
    /// Fired by EndTutorial when set; when null, EndTutorial activates the parent controller's
    /// default controller instead.
    /// </summary>
    public BsTrigger OnEndTrigger;
	/// <summary>
	/// Steps in order: Update moves Start to BeforeStore to ItemMenuBeforePurchase, OnPurchase
	/// moves to ItemMenuAfterPurchase or Done, OnUse moves to ItemMenuAfterUse, and Update sets
	/// Done once the pause menu is left.
	/// </summary>
	private enum UpgradeTutState
	{
		Start = 0,
		BeforeStore = 1,
		ItemMenuBeforePurchase = 2,
		ItemMenuAfterPurchase = 3,
		ItemMenuAfterUse = 4,
		Done = 5,
	}
	
	/// <summary>
	/// Current step; reset to Start on each activation that passes the show check, and read by
	/// Update, OnPurchase and OnUse.
	/// </summary>
	private UpgradeTutState state;
    /// <summary>
    /// True while a ShowOverlayAtElement coroutine is waiting out its delay, so Update does not
    /// start another coroutine for the same hint on every frame of that wait.
    /// </summary>
    private bool QueuedShow = false;

    public override void SetActive(bool active, bool forceSet)
    {
        if (active)
        {
		    // The tutorial runs only when the game, player stats and GUI manager singletons exist,
		    // tutorials are enabled, god mode is off and the Items tutorial is not yet completed;
		    // otherwise it ends at once without reaching base.SetActive.
		    bool shouldShow =  SyberioGame.InstanceExists && BsGame.Instance.TutorialsEnabled && BSPlayerStats.InstanceExists && BsGUIManager.InstanceExists
			&& !BSPlayerStats.Instance.godMode && !BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Items);
		
            if (shouldShow)
            {
                // Set tutorial as started
                BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Items);

                state = UpgradeTutState.Start;

                // Saving stays suppressed for the whole tutorial and is restored in the inactive
                // branch.
                BsGame.Instance.SuppressSave = true;
                if (BsPauseMenu.InstanceExists)
                {
                    BsPauseMenu.Instance.OnPurchaseItem += OnPurchase;
                    BsPauseMenu.Instance.OnUseItem += OnUse;
                    // The pause menu offers one item for free so the purchase step costs nothing;
                    // OnPurchase turns the offer off after the buy.
                    BsPauseMenu.Instance.FreeSingleItem = true;
                }

                // Health at or above MaxHealth is lowered by 60; e.g. MaxHealth 100 gives Health
                // 40, while a player already at 99 is left as is.
                if(BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Health >= BSPlayerStats.Instance.MaxHealth)
                {
                    BSPlayerStats.Instance.Health = BSPlayerStats.Instance.MaxHealth - 60f;
                }
            }
            else
            {
                // The return skips base.SetActive, so this controller itself is not activated and
                // control passes on through the trigger or the default controller.
                EndTutorial();
                return;
            }
        }
        else
        {
            // Deactivation undoes what the steps changed: saving, the scroll list, the nav, return
            // and gold buttons, player input, forced pause visibility and any hint still shown.
            BsGame.Instance.SuppressSave = false;
            if(BsPauseMenu.InstanceExists)
            {
                BsPauseMenu pauseMenu = BsPauseMenu.Instance;
                pauseMenu.OnPurchaseItem -= OnPurchase;
                
                pauseMenu.ItemsList.ScrollList.controlIsEnabled = true;
                
                BsPauseMenu.Instance.FreeSingleItem = false;
                foreach(BsUIPauseButton navButton in pauseMenu.NavButtons)
                {
                    navButton.button.controlIsEnabled = true;
                }
                
                if(pauseMenu.btnGetGold3DButton != null)
                {
                    // The gold button was disabled while the tutorial ran, so it is enabled again here.
                    pauseMenu.btnGetGold3DButton.controlIsEnabled = true;
                }
            }

            if(PlayerController.InstanceExists)
            {
                PlayerController.Instance.InputEnabled = true;
            }
			
            if(BsHUD.InstanceExists)
            {
                BsHUD.Instance.ForcePauseVisible = false;
            }
            
            if(BsPauseMenu.InstanceExists)
            {
                BsPauseMenu.Instance.ItemsList.ScrollList.controlIsEnabled = true;
                BsPauseMenu.Instance.btnReturn.button.controlIsEnabled = true;
            }
			
            if(BsPopupMessage.InstanceExists)
            {
                BsPopupMessage.Instance.HideMessage();
            }
        }

        // Reached both on deactivation and on an activation that passed the show check.
        base.SetActive(active, forceSet);
    }
    
	/// <summary>
	/// Does nothing unless the popup singleton exists. A step shows its hint only when the expected
	/// screen is up and not transitioning, the popup is not already showing that hint, UI input is
	/// not blocked and no delayed show is queued.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		// Null when no GUI manager exists, so the type checks below fail instead of throwing.
		BsGUI currentGUI = BsGUIManager.InstanceExists ? BsGUIManager.Instance.CurrentGUI : null;
		// Hint keys; each one is also compared with VisibleMessage to tell whether that hint is
		// already on screen.
		string hintStringPauseMain = "#TUT_ITEM1#";
		string hintStringItemsListBefore = "#TUT_ITEM2#";
		string hintStringItemsListAfter = "#TUT_ITEM3#";
		string hintStringReturn = "#TUT_GENERIC_BACK#";
		
        if (BsPopupMessage.InstanceExists)
        {
            BsPopupMessage msgPopup = BsPopupMessage.Instance;
            switch(state)
            {
			    case UpgradeTutState.Start:
                    
                    // Start lasts one frame: it resets the fade, forces the HUD pause button
                    // visible, blocks player input and preselects the Items page so opening the
                    // pause menu lands there.
                    BsFadeInOut fade = BsGame.Instance.FadeScript;
                    if (fade != null)
                    {
                        fade.Reset();
                    }
                
                    if(BsHUD.InstanceExists)
				    {
					    BsHUD.Instance.ForcePauseVisible = true;
				    }

				    if(PlayerController.InstanceExists)
				    {
					    PlayerController.Instance.InputEnabled = false;
				    }

				    if(BsPauseMenu.InstanceExists)
				    {
					    BsPauseMenu pauseMenu = BsPauseMenu.Instance;
					    pauseMenu.CurrentPage = BsPauseMenu.PausePage.Items;
				    }

				    state = UpgradeTutState.BeforeStore;
				    break;
				
                case UpgradeTutState.BeforeStore:
				    // Overlay on Pause Button
                    if(currentGUI is BsNavHUD && currentGUI.IsTransitioning() == false)
                    {
					    // While the HUD is current, the pause button hint is requested each frame
					    // until it is the visible message; on the pause menu's gold bundles page
					    // the hint is hidden instead.
					    if(!msgPopup.Visible || msgPopup.VisibleMessage != hintStringPauseMain)
					    {
    						if(!UIManager.instance.blockInput && !QueuedShow)
    						{
				                if(BsHUD.InstanceExists)
				                {
					                StartCoroutine(ShowOverlayAtElement(BsHUD.Instance.pauseBtn.background.transform, 
                                            hintStringPauseMain,
                                            BsPopupMessage.ArrowDirection.UpLeft,
                                            true,
                                            0));
				                }
    						}
					    }
				    }
				    else if(currentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles)
				    {
					    msgPopup.HideMessage();
				    }
				
				    // Reaching the Items page moves on: the hint is hidden, the list is scrolled
				    // to its first entry, and player input and the forced pause button visibility
				    // are released.
				    if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Items)
				    {
					    state = UpgradeTutState.ItemMenuBeforePurchase;
					    msgPopup.HideMessage();
					
					    // Force scroll list to 0
					    BsPauseMenu.Instance.ItemsList.ScrollList.ScrollToItem(0, 0);
					
					    if(PlayerController.InstanceExists)
					    {
						    PlayerController.Instance.InputEnabled = true;
					    }
					    if(BsHUD.InstanceExists)
					    {
						    BsHUD.Instance.ForcePauseVisible = false;
					    }
				    }
				
				    break;
				
                case UpgradeTutState.ItemMenuBeforePurchase:
				    // Overlay on Buy One
				    if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu 
                            && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Items
                            && currentGUI.IsTransitioning() == false)
				    {
					    if(!msgPopup.Visible || msgPopup.VisibleMessage != hintStringItemsListBefore)
					    {
						    if(!UIManager.instance.blockInput && !QueuedShow)
						    {
                            if(BsPauseMenu.InstanceExists)
                            {
						        // The buy hint waits one second of real time before it appears,
						        // and QueuedShow holds off further requests during that wait.
						        StartCoroutine(ShowOverlayAtElement(BsPauseMenu.Instance.btnBuyOneSmall.transform, 
                                        hintStringItemsListBefore,
                                        BsPopupMessage.ArrowDirection.DownLeft,
                                        true,
                                        1.0f));
                            }
						    }
					    }
				    }
				    else if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles)
				    {
					    msgPopup.HideMessage();
				    }
				
                    // These controls are disabled again on every frame of this step, so only the
                    // Items nav button and the buy path stay usable until OnPurchase enables Use.
                    if(BsPauseMenu.InstanceExists)
                    {
					    BsPauseMenu pauseMenu2 = BsPauseMenu.Instance;
					    pauseMenu2.ItemsList.ScrollList.controlIsEnabled = false;
					    pauseMenu2.btnReturn.button.controlIsEnabled = false;
					    pauseMenu2.btnUse.controlIsEnabled = false;
					
					    if(pauseMenu2.NavButtons != null)
					    {
						    foreach(BsUIPauseButton navButton in pauseMenu2.NavButtons)
						    {
                                if(navButton != pauseMenu2.btnItems)
                                    navButton.button.controlIsEnabled = false;
                                else
                                    navButton.button.controlIsEnabled = true;
						    }
					    }
					
					
                        if(pauseMenu2.btnGetGold3DButton != null)
                        {
                            pauseMenu2.btnGetGold3DButton.controlIsEnabled = false;
                        }
				    }
				
				    break;
				
                case UpgradeTutState.ItemMenuAfterPurchase:
				    // Overlay on Use
				    if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu 
                            && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Items 
                            && currentGUI.IsTransitioning() == false)
				    {
					    // After the purchase the hint points at the Use button with no delay;
					    // OnUse moves the step on.
					    if(!msgPopup.Visible || msgPopup.VisibleMessage != hintStringItemsListAfter)
					    {
						    if(!UIManager.instance.blockInput && !QueuedShow)
						    {
                            if(BsPauseMenu.InstanceExists)
                            {
                                StartCoroutine(ShowOverlayAtElement(BsPauseMenu.Instance.btnUse.transform, 
                                        hintStringItemsListAfter,
                                        BsPopupMessage.ArrowDirection.DownRight,
                                        true,
                                        0.0f));
                            }
						    }
					    }
				    }
				    else if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles)
				    {
					    msgPopup.HideMessage();
				    }
				
				    break;
				
                case UpgradeTutState.ItemMenuAfterUse:
				    // After use, the list and return button are enabled again so the player can
				    // leave the page.
				    if(BsPauseMenu.InstanceExists)
				    {
					    BsPauseMenu.Instance.ItemsList.ScrollList.controlIsEnabled = true;
					    BsPauseMenu.Instance.btnReturn.button.controlIsEnabled = true;
				    }
				
				    // Overlay on Return
                    if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.Items
                            && currentGUI.IsTransitioning() == false)
                    {
					    if(!msgPopup.Visible || msgPopup.VisibleMessage != hintStringReturn)
					    {
						    if(!UIManager.instance.blockInput && !QueuedShow)
						    {
				            if(BsPauseMenu.InstanceExists)
				            {
								    StartCoroutine(ShowOverlayAtElement(BsPauseMenu.Instance.btnReturn.transform, 
                                            hintStringReturn,
                                            BsPopupMessage.ArrowDirection.UpRight,
                                            true,
                                            0));
				            }
						    }
					    }
				    }
				    else if(BsGUIManager.Instance.CurrentGUI is BsPauseMenu && BsPauseMenu.Instance.CurrentPage == BsPauseMenu.PausePage.GoldBundles)
				    {
					    msgPopup.HideMessage();
				    }
				
				    // Any current GUI other than the pause menu completes the tutorial; completion
				    // is recorded only when player stats exist, but the step still becomes Done
				    // and the tutorial ends either way.
				    if((BsGUIManager.Instance.CurrentGUI is BsPauseMenu) == false)
				    {
					    msgPopup.HideMessage();
					    if(BSPlayerStats.InstanceExists)
					    {
						    BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Items);
					    }
					    state = UpgradeTutState.Done;
					    EndTutorial();
				    }
				
				    break;
            }
        }
	}
	
	/// <summary>
	/// Subscribed to the pause menu's purchase event; it acts only while in ItemMenuBeforePurchase,
	/// so purchases in any other step are ignored.
	/// </summary>
	private void OnPurchase(StoreItemInfoInv tech)
	{
		if(state == UpgradeTutState.ItemMenuBeforePurchase)
		{
            if (BsPopupMessage.InstanceExists)
            {
                BsPopupMessage.Instance.HideMessage();
            }
			if(BsPauseMenu.InstanceExists)
			{
				BsPauseMenu pauseMenu = BsPauseMenu.Instance;
				// Ends the free-item offer, enables Use and hides the free marker on the buy
				// button.
				pauseMenu.FreeSingleItem = false;
				pauseMenu.btnUse.controlIsEnabled = true;
				if(pauseMenu.btnBuyOneSmall.FreeOverlay != null)
				{
					pauseMenu.btnBuyOneSmall.FreeOverlay.SetActiveRecursively(false);
				}
			}
			
			// When the pause menu has CloseOnUseItem set, the tutorial is completed right after
			// the purchase and the use and return steps are skipped; otherwise it waits for a use.
			if(BsPauseMenu.InstanceExists && BsPauseMenu.Instance.CloseOnUseItem)
			{
				if(BSPlayerStats.InstanceExists)
				{
					BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Items);
				}
				state = UpgradeTutState.Done;
				EndTutorial();
			}
			else
			{
				state = UpgradeTutState.ItemMenuAfterPurchase;
			}
		}
	}
	
	/// <summary>
	/// Subscribed to the pause menu's use event; only a use made after the purchase step advances
	/// to the return step and hides the Use hint.
	/// </summary>
	private void OnUse(StoreItemInfoInv item)
	{
		if(state == UpgradeTutState.ItemMenuAfterPurchase)
		{
			state = UpgradeTutState.ItemMenuAfterUse;
            if (BsPopupMessage.InstanceExists)
            {
                BsPopupMessage.Instance.HideMessage();
            }
		}
	}
	
	/// <summary>
	/// Shows Message with its arrow at Element's screen position, taken from the UI camera. A
	/// positive Delay first waits that many real-time seconds with QueuedShow set, and the position
	/// is read after the wait, so a moved element is still targeted.
	/// </summary>
	private IEnumerator ShowOverlayAtElement(Transform Element, string Message, BsPopupMessage.ArrowDirection Arrow, bool Bounce, float Delay = 0)
	{
		Camera uiCamera = BsGame.Instance.UICamera;
		
		if(BsPopupMessage.InstanceExists)
		{
			if(Delay > 0)
			{
				QueuedShow = true;
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(Delay));
			}
			
			QueuedShow = false;
			BsPopupMessage.Instance.ShowMessage(Message, uiCamera.WorldToScreenPoint(Element.position), Arrow, Bounce);
		}
	}
	
	private void EndTutorial()
	{
        // Both the failed show check in SetActive and both completion paths leave this controller
        // through here.
        if (OnEndTrigger != null)
        {
            OnEndTrigger.Trigger();
        } 
        else
        {
            ParentController.defaultController.SetActive(true);
        }
	}
}
