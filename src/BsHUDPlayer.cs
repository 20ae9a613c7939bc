/*
 * Shows and hides the player's HUD widgets (health, spirit, card and item buttons, shards, buff
 * icons) in response to HUD state changes from the BsHUD singleton, which Start subscribes to only
 * when inHUD is set. OnStateChanged sends each state to OnStateChangedShow or OnStateChangedHide.
 * For a cinematic that asks for the HUD, it instead starts a timed coroutine chain that shows the
 * bars, plays a health drain effect and hides them again. isVisibile and currentState, set along
 * those paths, are what Update reads each frame to reorder buff indicators against the player's
 * attached powerups and to drive the card and spirit bar glow. The coroutines are started and
 * stopped by string name, so those strings must match the method names.
 */
using UnityEngine;
using System.Collections;

public class BsHUDPlayer : MonoBehaviour
{
	/// <summary>
	/// Last state passed to OnStateChanged; Update drives buffs and glow only while it is Combat,
	/// CombatSG, Nav or PlayerOnly.
	/// </summary>
	public BsHUD.HUDState currentState;    
	/// <summary>
	/// Set true by OnStateChangedShow and false by OnStateChangedHide; while false, Update leaves
	/// buff indicators alone and turns all glow effects off.
	/// </summary>
	public bool isVisibile;
	
	public BsHUDPlayerCardBtn cardButton;
	public GameObject cardFullFxSparkle;
	public GameObject cardFullFxGlow;	
	public GameObject spiritBarFullFxGlow;
	public GameObject spiritBarScroll;
    public BsHUDPlayerItemButton itemButton;
    public BsHUDPlayerHealth playerHealth;
    public BsHUDPlayerSpirit playerSpirit;
	public GameObject playerHealthFx;
	public GameObject playerHealthFxFade;
	public GameObject playerHealthFxHighlight;
	public GameObject woodBackground;
	public UIButton3D lowHealthButton;
	public BsHUDShards shards;	
	public ParticleSystem upgradeHealthParticles;
	public ParticleSystem upgradeSpiritParticles;
    /// <summary>
    /// Buff indicator slots kept in the same order as PlayerController.Instance.attachedPowerups by
    /// index; Update swaps entries to hold that order.
    /// </summary>
    public BsBuffIndicator[] Powerups;
	/// <summary>
	/// The previous frame's displayEffect; the sparkle plays only on a frame where it goes from
	/// false to true.
	/// </summary>
	private bool cardButtonPreviousState = false;
	/// <summary>
	/// When false, Start hides everything but does not subscribe to BsHUD, so this instance changes
	/// only if OnStateChanged is called directly.
	/// </summary>
	public bool inHUD = true;
	
	/// <summary>
	/// Starts hidden; widgets appear only once a showing state arrives through OnStateChanged.
	/// </summary>
	public void Start()
	{
		OnStateChangedHide();
        if (inHUD)
        {
		    SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged += OnStateChanged;
        }
        if (null != playerHealthFx)
        {
            playerHealthFx.active = false;
        }
	}
	
	/// <summary>
	/// Stops the drain coroutines by the names they were started with, because disabling a
	/// component does not by itself stop its running coroutines.
	/// </summary>
	private void OnDisable()
	{
		StopCoroutine("DelayHealthDrain");
		StopCoroutine("HealthDrainFx");
		StopCoroutine("HealthDrainFade");
	}
	
    /// <summary>
    /// With OnlyLowHealthFade true, only the health widget is shown and the flag is passed on to
    /// it; the card, item, spirit, background, low health button and buffs keep their current
    /// state. HealthFadeOnly calls this right after a full hide, so those stay hidden.
    /// </summary>
    private void OnStateChangedShow(bool OnlyLowHealthFade = false)
    {
		BsGUIManager.Log("Show player hud");
		
		// Registers the spirit and streak handlers, so stat changes made while visible keep the
		// card button current.
		OnDisplayed();
		
        isVisibile = true;
		
		if(playerHealth != null)
		{
			playerHealth.Show(OnlyLowHealthFade);
		}
		
		if(OnlyLowHealthFade == false)
		{
	        if( cardButton != null )
			{
				cardButton.gameObject.SetActiveRecursively(true);
			}
	        if( itemButton != null )
			{
				itemButton.gameObject.SetActiveRecursively(true);
			}
	        if( playerSpirit != null )
			{
				playerSpirit.gameObject.SetActiveRecursively(true);
			}
	        if( woodBackground != null )
			{
				woodBackground.SetActiveRecursively(true);
			}
			
			// The drain effect objects are turned on only by the coroutines, so a plain show
			// starts with them off.
			if( playerHealthFx != null )
			{
				playerHealthFx.SetActiveRecursively(false);
			}
			
			if( playerHealthFxFade != null )
			{
				playerHealthFxFade.SetActiveRecursively(false);
			}
			
			if( playerHealthFxHighlight != null )
			{
				playerHealthFxHighlight.SetActiveRecursively(false);
			}
			
            // Lo-Low health button.
			if (null != lowHealthButton)
			{
				// Pairs with RemoveInputDelegate in OnStateChangedHide. It is removed first, so two
				// Show calls without a Hide between them still register it once.
				lowHealthButton.RemoveInputDelegate(OnLowHealthPressed);
				lowHealthButton.AddInputDelegate(OnLowHealthPressed);
			}
            
            // Activates only as many indicators as the player has attached powerups, capped at the
            // array length; for example, 2 powerups and 4 slots activate slots 0 and 1. Which
            // powerup each slot shows is settled by Update.
            if (Powerups != null && PlayerController.InstanceExists)
            {
                for (int i = 0; i < PlayerController.Instance.attachedPowerups.Count && i < Powerups.Length; ++i)
                {
                    if (Powerups[i] != null)
                    {
                        Powerups[i].gameObject.SetActiveRecursively(true);
                    }
                }
            }
		}

        // Brings the card button in line with current spirit and streak now, instead of waiting
        // for the next change event.
        OnSpiritChanged();
        OnStreakChanged();
		
		if(null != shards)
		{
			shards.Show();	
		}
		
		if(null != cardButton)
		{
			cardButton.UpdateTechniqueButton();
		}	
		

		if(SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(gameObject);
		}		
		
		// The glow and scroll are reset to off; Update turns them back on the next frame if its
		// card, mode, visibility and state conditions hold.
		if(cardFullFxGlow != null)
		{
			cardFullFxGlow.active = false;
		}	
		
		if(spiritBarFullFxGlow != null)
		{
			spiritBarFullFxGlow.active = false;
		}

        if (spiritBarScroll != null)
        {
            spiritBarScroll.SetActiveRecursively(false);
        }

    }
    /// <summary>
    /// Hides every widget OnStateChangedShow can enable, including the health widget, and detaches
    /// the low health handler so presses do nothing while hidden. The stat handlers added in
    /// OnDisplayed stay subscribed.
    /// </summary>
    private void OnStateChangedHide()
    {
		isVisibile = false;
        if( cardButton != null )
		{
			cardButton.gameObject.SetActiveRecursively(false);
		}
        if( playerHealth != null )
		{
			playerHealth.gameObject.SetActiveRecursively(false);
		}
        if( itemButton != null )
		{
			itemButton.gameObject.SetActiveRecursively(false);
		}
        if( playerSpirit != null )
		{
			playerSpirit.gameObject.SetActiveRecursively(false);
		}
        if( woodBackground != null )
		{
			woodBackground.gameObject.SetActiveRecursively(false);
		}
		if( playerHealthFx != null )
		{
			playerHealthFx.SetActiveRecursively(false);
		}
		
		if( playerHealthFxFade != null )
		{
			playerHealthFxFade.SetActiveRecursively(false);
		}
		
		if( playerHealthFxHighlight != null )
		{
			playerHealthFxHighlight.SetActiveRecursively(false);
		}
		
        // Lo-Low health button.
		if (null != lowHealthButton)
		{
			lowHealthButton.RemoveInputDelegate(OnLowHealthPressed);
		}
		
        // Hides every slot, not only those that Show activated.
        if (Powerups != null)
        {
            foreach (BsBuffIndicator buff in Powerups)
            {
                if (buff != null)
                {
                    buff.gameObject.SetActiveRecursively(false);
                }
            }
        }

        if (null != shards)
        {
            shards.Hide();
        }
    }
    /// <summary>
    /// Stores the state for Update first, then picks the visibility path.
    /// </summary>
    public void OnStateChanged(BsHUD.HUDState newState)
    {
        currentState = newState;
        switch (newState)
        {
            // Shows the HUD only when the current state controller is a BsCutsceneController with
            // showPlayerHUD set; any other case hides it.
            case BsHUD.HUDState.Cinematic:            
                // If we are ending a cutscene/timeline, and the HUD fade-in flag is set, initiate the HUD fade-in.
                if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists)
                {
                    BsCutsceneController controller = BsGame.Instance.CurrentStateController as BsCutsceneController;
                    if (null != controller && controller.showPlayerHUD == true)
                    {
                        // Started by name so OnDisable and StopCoroutines can stop it. During the
                        // 5.1 second wait the HUD keeps whatever visibility it had, while Update
                        // already treats the Cinematic state as non-showing.
                        StartCoroutine("DelayHealthDrain", 5.1f);                        
                    }
                    else
                    {
	                    OnStateChangedHide();    
                    }
                }
                else
                {
	                OnStateChangedHide();    
                }
            break;
            // Hides everything first, then shows only the health widget through the
            // OnlyLowHealthFade flag.
            case BsHUD.HUDState.HealthFadeOnly:            
                OnStateChangedHide();
                OnStateChangedShow(true);
            break;
            // These four are the same states Update checks before driving buffs and glow, so a new
            // showing state must be added in both places.
            case BsHUD.HUDState.Combat:
            case BsHUD.HUDState.CombatSG:
            case BsHUD.HUDState.Nav:
            case BsHUD.HUDState.PlayerOnly:
                OnStateChangedShow();
            break;
            default:
                OnStateChangedHide();
            break;
        }
    }
	
	/// <summary>
	/// Timeline for the cutscene health drain. After t seconds it shows the full HUD, waits 0.1 s,
	/// sets both bar lengths with 0 and starts the effect and fade coroutines, then hides again 5.7
	/// s later. With t = 5.1, the HUD is visible from about 5.1 s to 10.9 s after the state change.
	/// </summary>
	private IEnumerator DelayHealthDrain(float t)
	{
		yield return new WaitForSeconds(t);

		OnStateChangedShow();
		
		yield return new WaitForSeconds(.1f);

		playerSpirit.UpdateSpiritBarLength(true, 0, true, true);
		playerHealth.UpdateHealthBarLength(true, 0, true, true);
		
        // Both coroutines run alongside the remaining 5.7 s wait. The effect coroutine takes 1.2 +
        // 3 + 1 = 5.2 s. The fade starts its 3 s and 4 s fade-outs at about 1.2 + 2 = 3.2 s.
        StartCoroutine("HealthDrainFx");
		StartCoroutine("HealthDrainFade");
		
		yield return new WaitForSeconds(5.7f);
		OnStateChangedHide();
	}
	

	
	/// <summary>
	/// Fades the fade and highlight overlays in and out during the drain, and does nothing unless
	/// both are assigned. Alpha is set on sharedMaterial, so the change shows on every renderer
	/// using those materials.
	/// </summary>
	private IEnumerator HealthDrainFade()
	{	
		if(playerHealthFxFade != null && playerHealthFxHighlight != null)
		{
			playerHealthFxFade.SetActiveRecursively(true);
			playerHealthFxHighlight.SetActiveRecursively(true);
			
			Color alphaZero = playerHealthFxFade.renderer.sharedMaterial.color;
			alphaZero.a = 0.0f;
			playerHealthFxFade.renderer.sharedMaterial.color = alphaZero;
			
			alphaZero = playerHealthFxHighlight.renderer.sharedMaterial.color;
			alphaZero.a = 0.0f;
			playerHealthFxHighlight.renderer.sharedMaterial.color = alphaZero;		
			
			yield return new WaitForSeconds(1.2f);
			
			// The fade overlay fades in over 2 s and the highlight over 1 s. The wait below tracks
			// only the fade overlay, so the highlight is already fully opaque when the fade-outs
			// begin.
			iTween.FadeTo(playerHealthFxFade, iTween.Hash("alpha", 1.0f, "easetype", "linear","time", 2.0f, "ignoretimescale", false));
			iTween.FadeTo(playerHealthFxHighlight, iTween.Hash("alpha", 1.0f, "easetype", "linear", "time",1.0f, "ignoretimescale", false));				
			
			yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(playerHealthFxFade));
			
			// The fade-outs are not awaited; the coroutine ends at once and the tweens finish on
			// their own over 3 and 4 seconds.
			iTween.FadeTo(playerHealthFxFade, iTween.Hash("alpha", 0.0f, "easetype", "linear", "time", 3.0f, "ignoretimescale", false));
			iTween.FadeTo(playerHealthFxHighlight, iTween.Hash("alpha", 0.0f, "easetype", "linear", "time",4.0f, "ignoretimescale", false));
		}
	}
	
	/// <summary>
	/// Slides the particle group along the health bar to show it draining. It is placed at the
	/// health widget's position offset by (0.227, 0, -1), and every child particle system plays.
	/// After 1.2 s it moves 0.1245 units left over 3 s, then the systems stop and the object is
	/// deactivated 1 s later.
	/// </summary>
	private IEnumerator HealthDrainFx()
	{
        if (null != playerHealthFx)
        {
            playerHealthFx.SetActiveRecursively(true);
            
            ParticleSystem[] fx = playerHealthFx.GetComponentsInChildren<ParticleSystem>();
            Vector3 startPos = playerHealth.transform.position;
            startPos += new Vector3(0.227f, 0.0f, -1.0f);
            
            if (fx != null)
            {            
                playerHealthFx.transform.position = startPos;
                
                foreach (ParticleSystem effect in fx)
                {
                    effect.Play();
                }
                
                yield return new WaitForSeconds(1.2f);
                
                iTween.MoveTo(playerHealthFx, iTween.Hash("x", startPos.x - 0.1245f, "easetype", "linear", 
                    "time", 3.0f, "ignoretimescale", false, "oncomplete", "HealthDrainFxComplete"));
            
                yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(playerHealthFx));

                foreach (ParticleSystem effect in fx)
                {
                    effect.Stop();
                }
                
                // Stop halts emission only, so this wait lets particles already emitted finish
                // before the object is switched off.
                yield return new WaitForSeconds(1.0f);
                
                playerHealthFx.SetActiveRecursively(false);
            }
        }
	}
	
	/// <summary>
	/// Cancels the drain sequence without disabling the component; the HUD keeps whatever
	/// visibility it had at that moment.
	/// </summary>
	public void StopCoroutines()
	{
		StopCoroutine("HealthDrainFx");
		StopCoroutine("HealthDrainFade");
		StopCoroutine("DelayHealthDrain");
	}

    /// <summary>
    /// Subscribed to BSPlayerStats.SpiritChanged by OnDisplayed.
    /// </summary>
    public void OnSpiritChanged()
    {
        // Update the card button when spirit changes.
        if (PlayerController.InstanceExists && null != cardButton)
        {
            cardButton.UpdateTechniqueButton();
        }
    }
    
    /// <summary>
    /// Subscribed to BSPlayerStats.StreakChanged by OnDisplayed, which does so only once a
    /// PlayerController exists.
    /// </summary>
    public void OnStreakChanged()
    {
        if (null != cardButton)
        {
            cardButton.UpdateStreak(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StreakMeter);
        }
    }

    /// <summary>
    /// Input delegate for the low health button, added on show and removed on hide. A press acts
    /// only while the pause menu, store item manager and player exist and player input is enabled.
    /// It opens the pause menu's Items page on BigRemedy, or on SmallRemedy when BigRemedy is not
    /// unlocked; SmallRemedy's own unlock state is not checked.
    /// </summary>
    private void OnLowHealthPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS && BsPauseMenu.InstanceExists && 
            SyberioExplicitSingletonComponent<BsStoreItemManager>.InstanceExists && PlayerController.InstanceExists && PlayerController.Instance.InputEnabled)
        {
            // Show the LoHi Health item page.
            StoreItemInfoInv item = BsStoreItemManager.InventoryItemsDictionary[InventoryItem.InventoryItemType.BigRemedy];
            if (!item.Unlocked)
            {
                item = BsStoreItemManager.InventoryItemsDictionary[InventoryItem.InventoryItemType.SmallRemedy];
            }

            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("Show Item Store", "UI", "Show", "Low Health");
            }
            
            BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Items, item);
        }
    }

    /// <summary>
    /// Each handler is removed before it is added, so repeated shows leave one subscription each.
    /// Spirit is subscribed whenever stats exist, streak only once the player exists too.
    /// </summary>
    public void OnDisplayed()
    {
        if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
        {
            BSPlayerStats statistics = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;

            statistics.SpiritChanged -= OnSpiritChanged;
            statistics.SpiritChanged += OnSpiritChanged;
        }

        // Guard against enabling things before the player instance has been created at bootup (There's a bunch of refs in OnStreakChanged, for instance, that expect an existing instance).
        if (PlayerController.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StreakChanged -= OnStreakChanged;
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StreakChanged += OnStreakChanged;
        }
    }

	
	/// <summary>
	/// Runs every frame in two parts: rearranging buff indicators to follow the player's attached
	/// powerups, then switching the card glow, spirit glow and spirit scroll on or off.
	/// </summary>
	public void Update()
	{
        if (isVisibile && PlayerController.InstanceExists && Powerups != null && PlayerController.Instance.isAlive)
        {
            if (currentState == BsHUD.HUDState.Combat
                || currentState == BsHUD.HUDState.CombatSG
                || currentState == BsHUD.HUDState.Nav
                || currentState == BsHUD.HUDState.PlayerOnly)
            {
                PlayerController player = PlayerController.Instance;
                for (int i = 0; i < Powerups.Length; ++i)
                {
                    BsBuffIndicator buff = Powerups[i];
                    // Slots with no attached powerup at their index are not touched by this loop.
                    if (player.attachedPowerups.Count > i)
                    {
                        // Show/hide buffs as required.
                        BsPowerup powerup = player.attachedPowerups[i];

                        // Does this needs showing?
                        if (!buff.visible)
                        {
                            // Loop through the buffs until we find one that's visible and contains a matching powerup.
                            BsBuffIndicator otherBuff = null;
                            int newIndex = -1;

                            // Searches only later slots, so a visible indicator already showing
                            // this powerup further along is moved into slot i rather than shown
                            // twice. For example, with powerups [A], slot 0 hidden and slot 1
                            // showing A, the two indicators swap positions and array entries, and
                            // slot 0 then holds A.
                            for (int j = i + 1; j < Powerups.Length; ++j)
                            {
                                BsBuffIndicator tmpBuff = Powerups[j];
                                if (tmpBuff.visible && tmpBuff.powerup == powerup)
                                {
                                    otherBuff = tmpBuff;
                                    newIndex = j;
                                    break;
                                }
                            }

                            // Did we find a match or do we hvae to turn on the next new one?
                            if (null == otherBuff)
                            {
                                // Show a new one.
                                buff.ShowPowerup(powerup, powerup.InventoryType.ToString());
                            }
                            else
                            {
                                // Switch the two.
                                float x = buff.transform.position.x;
                                // Swaps x positions as well as array entries, so each slot index
                                // keeps its place on screen.
                                buff.SetX(otherBuff.transform.position.x);
                                otherBuff.SetX(x, true);

                                Powerups[i] = otherBuff;
                                Powerups[newIndex] = buff;
                            }
                        }
                        else if (buff.powerup != powerup)
                        {
                            // A visible indicator that shows a different powerup from the list at
                            // that index is hidden, so a later frame can fill the slot again
                            // through the branch above.
                            buff.HidePowerup();
                            Debug.LogWarning("Problem with arranging powerup icons on the HUD. This will probably happen if we scene switch with an active powerup. If that's the case, this message is safe to ignore.");
                        }
                    }
                }
            }
        }
    
       // Code for managing the card glow effect.
        bool displayEffect = (cardButton != null && PlayerController.InstanceExists &&
            cardButton.controlIsEnabled && cardButton.isCardButtonActive);

        // displayEffect needs the card button to exist, be enabled and be able to cast;
        // BsHUDPlayerCardBtn.Update keeps isCardButtonActive current. Effects also need Combat
        // mode, a visible HUD and one of the four showing states. In every other case all three
        // effects are turned off.
        if(displayEffect && PlayerController.Instance.Mode == PlayerControllerMode.Combat && isVisibile)
        {
            if(currentState == BsHUD.HUDState.Combat
                || currentState == BsHUD.HUDState.CombatSG
                || currentState == BsHUD.HUDState.Nav
                || currentState == BsHUD.HUDState.PlayerOnly)
            {
                // Both the ParticleSystem and the legacy ParticleEmitter are tried, so the sparkle
                // works with whichever one the object carries.
                if(!cardButtonPreviousState)
                {
                    ParticleSystem ps = cardFullFxSparkle.GetComponent<ParticleSystem>();
                    if(null != ps)
                    {
                        ps.Play();
                    }
                
                    ParticleEmitter pe = cardFullFxSparkle.GetComponent<ParticleEmitter>();
                    if(null != pe)
                    {
                        pe.Emit(1);
                    }
                }
    
                if (null != cardFullFxGlow)
                {
                    cardFullFxGlow.active = true;		
                }
        
                // Spirit Bar Full Effect.
                if (null != spiritBarFullFxGlow)
                {
                    spiritBarFullFxGlow.active = true;		

                    if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
                    {
                        Vector3 scale = spiritBarFullFxGlow.transform.localScale;
                        // Glow width grows by 0.2 per VitalitySpirit upgrade level; level 2 gives
                        // an x scale of 1.4.
                        scale.x = 1.0f + (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.VitalitySpirit) * 0.2f);
                        spiritBarFullFxGlow.transform.localScale = scale;
                    }
                }
                
                // The scrolling overlay also needs a full bar, with Spirit equal to MaxSpirit. Its
                // width grows by 0.33 per upgrade level, so level 2 gives 1.66.
                if (null != spiritBarScroll && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && 
                    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Spirit == SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.MaxSpirit)
                {
    				spiritBarScroll.SetActiveRecursively(true);

                    if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
                    {
                        Vector3 scale = spiritBarScroll.transform.localScale;
                        scale.x = 1.0f + (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.VitalitySpirit) * 0.33f);
                        spiritBarScroll.transform.localScale = scale;
                    }
                }
                else if (null != spiritBarScroll)
                {
    				spiritBarScroll.SetActiveRecursively(false);       
                }
            }
            else
            {
                if (null != cardFullFxGlow)
                {
                    cardFullFxGlow.active = false;		
                }

                if (null != spiritBarFullFxGlow)
                {
                    spiritBarFullFxGlow.active = false;		
                }
     
                if (null != spiritBarScroll)
                {
    				spiritBarScroll.SetActiveRecursively(false);
                }
            }
        }
        else
        {
            if (null != cardFullFxGlow)
            {
                cardFullFxGlow.active = false;		
            }

            if (null != spiritBarFullFxGlow)
            {
                spiritBarFullFxGlow.active = false;		
            }
 
            if (null != spiritBarScroll)
            {
    			spiritBarScroll.SetActiveRecursively(false);
            }
            
        }
        
        // Stored from displayEffect alone, which ignores mode, visibility and HUD state. A button
        // that stays active through a hide or mode change therefore does not fire the sparkle
        // again when the effects resume.
        cardButtonPreviousState = displayEffect;
    }
}
