/*
 * Runs the second techniques tutorial during combat as a state machine layered on the normal
 * combat controller. SetActive decides whether the tutorial is needed and picks the starting
 * state. Update then forces spirit below full, points at the spirit meter, and once spirit is full
 * points at the card button under slow motion. Next it explains the techniques screen, and finally
 * records completion once a technique is cast. Hints go through the shared BsPopupMessage instance
 * and are hidden whenever the expected screen is not current, and the state machine only advances
 * while that instance exists.
 */
using UnityEngine;

public class BsTechniqueTutorialCombatController : BsCombatController 
{
    public BsTrigger OnEndTrigger = null;
    private enum TechniqueTutState
	{
		Start,
		CombatHUDLowSpirit,
		CombatHUDFullSpirit,
		TechHUD,
		Done,
	};

	/// <summary>
	/// Done is the idle state: Update has no case for it, so a finished or skipped tutorial does
	/// nothing further.
	/// </summary>
	TechniqueTutState state = TechniqueTutState.Start;

    public override void SetActive( bool shouldBeActive, bool forceSet )
    {
        // Activating while already the current controller returns before the base call, so a
        // running tutorial is not reset.
        if( shouldBeActive && ParentController.CurrentController == this ) return;

        base.SetActive( shouldBeActive, forceSet );

        if( shouldBeActive )
        {
            // The tutorial runs only when the game and player stats exist, tutorials are enabled
            // and Techniques2 is not yet completed; otherwise the state goes straight to Done.
            bool bStartTut = SyberioGame.InstanceExists && BsGame.Instance.TutorialsEnabled && BSPlayerStats.InstanceExists;

            if( bStartTut )
                bStartTut = ! BsTutorialManager.TutorialCompleted( BsTutorialManager.TutorialType.Techniques2 );

            if( bStartTut )
            {
                BsTutorialManager.SetTutorialStarted( BsTutorialManager.TutorialType.Techniques2 );
                state = TechniqueTutState.Start;
            }
            else
                state = TechniqueTutState.Done;
        }
        else
        {
            // On deactivation any popup is hidden so no tutorial text lingers after combat.
            if( BsPopupMessage.InstanceExists )
                BsPopupMessage.Instance.HideMessage( false );

            state = TechniqueTutState.Done;
        }
    }

    protected override void Update()
    {
        base.Update();

        BsGUI default_gui = BsGUIManager.InstanceExists ? BsGUIManager.Instance.CurrentGUI : null;

        if( BsPopupMessage.InstanceExists )
        {
            BsPopupMessage popup = BsPopupMessage.Instance;

            const string SPIRIT_MESSAGE			= "#TUT_TECH2#";
            const string CARD_MESSAGE			= "#TUT_TECH3#";
            const string TECH_MESSAGE			= "#TUT_TECH4#";

            switch( state )
            {
                case TechniqueTutState.Start:
                    {
                        // ensure spirit goes low
						state = TechniqueTutState.CombatHUDLowSpirit;

						// Spirit is put just below MaxSpirit, for example 99.8 of 100, so the
						// full-spirit check in the next state cannot pass until spirit rises
						// again.
						if( BSPlayerStats.InstanceExists )
							BSPlayerStats.Instance.Spirit = BSPlayerStats.Instance.MaxSpirit - 0.2f;
                    }
                    break;

                case TechniqueTutState.CombatHUDLowSpirit:
                    {
                        // The message is shown only when it is not already on screen, so it is not
                        // re-shown every frame, and it also waits while input is blocked.
                        if( default_gui is BsCombatHUD && ( ! popup.Visible || popup.VisibleMessage != SPIRIT_MESSAGE ) && ! UIManager.instance.blockInput )
                        {
                            Vector2 corner = BsGame.Instance.UICamera.WorldToScreenPoint( BsHUD.Instance.playerHUD.playerSpirit.transform.position );

                            // Screen y grows upwards, so subtracting 0.75 times the DPI moves the
                            // popup three-quarters of an inch below the meter; when no DPI is
                            // reported, 72 is used, giving 54 pixels.
                            corner.y -= 0.75f * ( PlatformQualitySettings.ScreenDPI > 0.0f ? PlatformQualitySettings.ScreenDPI : 72.0f );

                            popup.ShowMessage( SPIRIT_MESSAGE, corner, BsPopupMessage.ArrowDirection.None, false );
                        }
                        else if( ! ( default_gui is BsCombatHUD ) )
                        {
                            popup.HideMessage( false );
                        }

                        // if the player has full spirit and a non-default tech, go to next state!
						if( BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Spirit >= BSPlayerStats.Instance.MaxSpirit )
						{
							if( PlayerController.Instance.CanCastTechnique() )
							{
								popup.HideMessage( false );
								state = TechniqueTutState.CombatHUDFullSpirit;

								// Slow motion is requested with 0.05 as the card step begins.
								if( BsSceneController.InstanceExists && BsSceneController.Instance.SlowMo != null )
									BsSceneController.Instance.SlowMo.Set( 0.05f );

							}
							else
							{
								// if the player doesn't have a usable tech, we can't continue!
								state = TechniqueTutState.Done;
								popup.HideMessage( false );
							}
						}
                    }
                    break;

                case TechniqueTutState.CombatHUDFullSpirit:
                    {
                        if( default_gui is BsCombatHUD && ( ! popup.Visible || popup.VisibleMessage != CARD_MESSAGE ) && ! UIManager.instance.blockInput )
                        {
                            Vector2 corner = BsGame.Instance.UICamera.WorldToScreenPoint( BsHUD.Instance.playerHUD.cardButton.background.transform.position );
                            popup.ShowMessage( CARD_MESSAGE, corner, BsPopupMessage.ArrowDirection.UpLeft, true );
                        }
                        else if( ! ( default_gui is BsCombatHUD ) )
                        {
                            popup.HideMessage( false );
                        }

                        // The 0.05 slow motion is reapplied on each frame of this step unless the
                        // game is paused.
                        if( BsSceneController.InstanceExists && BsSceneController.Instance.SlowMo != null && ! SyberioGame.Paused )
                            BsSceneController.Instance.SlowMo.Set( 0.05f );

                        // Reaching the Techniques state of the inventory moves on to the last
                        // step.
                        if( BsInventory.InstanceExists && BsInventory.Instance.CurrentState == BsInventory.State.Techniques )
                        {
                            popup.HideMessage( false );
                            state = TechniqueTutState.TechHUD;
                        }

                        // This check runs after the one above, so losing the ability to cast ends
                        // the tutorial even in a frame where the techniques page was just opened.
                        if( ! PlayerController.Instance.CanCastTechnique() )
                        {
                            state = TechniqueTutState.Done;
                            popup.HideMessage( false );
                        }
                    }
                    break;

                case TechniqueTutState.TechHUD:
                    {
                        // The techniques message is centred horizontally, DefaultHintY below the
                        // top of the screen.
                        if( BsInventory.InstanceExists && BsInventory.Instance.CurrentState == BsInventory.State.Techniques && ( ! popup.Visible || popup.VisibleMessage != TECH_MESSAGE ) && ! UIManager.instance.blockInput )
                        {
                            Vector2 corner = new Vector2( Screen.width / 2, Screen.height - popup.DefaultHintY );
                            popup.ShowMessage( TECH_MESSAGE, corner, BsPopupMessage.ArrowDirection.None, false );
                        }
                        else if( ! BsInventory.InstanceExists || BsInventory.Instance.CurrentState != BsInventory.State.Techniques )
                        {
                            popup.HideMessage( false );
                        }

                        // check to see whether the player cast their technique
                        if( PlayerController.InstanceExists && PlayerController.Instance.CurrentTechnique != null )
                        {
                            popup.HideMessage( false );
                            state = TechniqueTutState.Done;
                            
                            // Completion is recorded only when player stats exist, while the state
                            // becomes Done either way.
                            if( BSPlayerStats.InstanceExists )
                                BsTutorialManager.SetTutorialCompleted( BsTutorialManager.TutorialType.Techniques2 );
                        }
                    }
                    break;
            }
        }
    }
}
