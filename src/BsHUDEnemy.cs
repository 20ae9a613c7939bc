/*
 * Shows a panel for the player's current target while the HUD is in a combat state. Start
 * subscribes to BsHUD state changes and hides the panel. OnStateChanged picks up the player's
 * target, shows the panel, listens for PlayerController.EnemyChanged and caches the scene's combat
 * controller; any other state hides the panel, stops listening and forgets the enemy. EnemyChanged
 * moves the HealthChanged subscription to the new enemy and refreshes the portrait, name, boss
 * bones and health bar. The panel hides itself as soon as the health fraction reaches zero.
 */
using UnityEngine;
using System.Collections;

//This class handles showing the current enemy HUD
//This is built under the assumption that there will be a single instance of this class, and just CONSTANTLY gets spammed
//with the current enemy (EnemyChanged, etc.)

public class BsHUDEnemy : MonoBehaviour
{
	/// <summary>
	/// These names tag tween groups so iTween.StopByName can cancel one group, such as the show
	/// animation, without touching the others.
	/// </summary>
	public const string ANIM_PORTRAIT_CHANGE = "BsHUDEnemy_AnimPortraitChange";
	public const string ANIM_SHOW = "BsHUDEnemy_AnimShow";
	public const string ANIM_HIDE = "BsHUDEnemy_AnimHide";
	
    //Local data objects
    ActorController currEnemy;
	
	//Prefab data
	public Transform enemyHealthParent;
	public PackedSprite portraitBackground;
	public Transform portraitClamps;
	public PackedSprite portraitForeground;
	public SliderTrailer enemyHealth;
	public PackedSprite portrait;
	public SpriteText enemyName;
	/// <summary>
	/// These sprites are shown only when the combat controller reports the current enemy as a boss.
	/// </summary>
	public PackedSprite[] bones;
	
	//Combat controller ref
	BsCombatController CombatController;
	
	//Is the enemy HUD showing?
	bool isVisible = false;
	public float targetResetTimer = 5f;
	
	/// <summary>
	/// The show tween arguments are reused on every show and all carry ANIM_SHOW, so OnHideFromShow
	/// can stop them together. They return the clamps and background to unit scale and zero
	/// rotation from the offsets OnShowFromHide sets, and ignore time scale so they still play
	/// while game time is slowed.
	/// </summary>
	readonly TweenArgsParent scaleToClamps = new TweenArgsParent() {name = ANIM_SHOW, scale = Vector3.one, islocal = true, ignoretimescale = true, time = 0.3f};
	readonly TweenArgsParent rotateToClamps = new TweenArgsParent() {name = ANIM_SHOW, rotation = Vector3.zero, islocal = true, ignoretimescale = true, time = 0.3f};
	readonly TweenArgsParent scaleToBackground = new TweenArgsParent() {name = ANIM_SHOW, scale = Vector3.one, islocal = true, ignoretimescale = true, time = 0.25f};
	readonly TweenArgsParent fadeToBackground = new TweenArgsParent() {name = ANIM_SHOW, alpha = 1f, ignoretimescale = true, time = 0.25f};
	readonly TweenArgsParent fadeToForeground = new TweenArgsParent() {name = ANIM_SHOW, alpha = 1f, ignoretimescale = true, time = 0.25f};
	/// <summary>
	/// No position is set here, because TransShowFromHide fills it in on each show using the health
	/// parent's current x and z.
	/// </summary>
	readonly TweenArgsParent moveToHealthPercent = new TweenArgsParent() {name = ANIM_SHOW, ignoretimescale = true, islocal = true, time = 0.15f};

    //Monobehavior callbacks
    void Start()
    {
        //Watch for state change
        BsHUD.Instance.StateChanged += OnStateChanged;

        // The bones start hidden, so they appear only after EnemyChanged finds a boss.
        HideBones(true);

        //Start hidden
        gameObject.SetActiveRecursively(false);
    }

    //Callback for HUD state changes, just shows/hides the enemy HUD appropriately
    public void OnStateChanged(BsHUD.HUDState newState)
    {
        //Only visible if we're in the right state
        switch (newState)
        {
            case BsHUD.HUDState.Combat:
			case BsHUD.HUDState.CombatSG:
                // When combat starts with no tracked enemy, the player's existing target is
                // adopted, so the panel can appear without an EnemyChanged event.
                if (currEnemy == null && PlayerController.InstanceExists && PlayerController.Instance.hasTarget && PlayerController.Instance.curTarget != null)
                {
                    currEnemy = PlayerController.Instance.curTarget.GetComponent<ActorController>();
                }

                // The positive-health check keeps a dead target from reopening the panel.
                if (currEnemy != null && currEnemy.CurHealth > 0f && !isVisible)
                {
                    OnShowFromHide();
                }

                //Watch for enemy change
                if (PlayerController.InstanceExists)
                {
                    // The handler is removed before being added, so two combat states in a row
                    // still leave it subscribed only once.
                    PlayerController.Instance.EnemyChanged -= EnemyChanged;
                    PlayerController.Instance.EnemyChanged += EnemyChanged;
                }
				
				// The combat controller is looked up again on every combat state. The as cast
				// leaves it null when the scene's controller is not a BsCombatController, and then
				// EnemyChanged leaves the bones as they are.
				CombatController = null;
				if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
				{
					CombatController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCombatController;
				}
                break;
            default:
                if (gameObject != null && isVisible)
                {
                    OnHideFromShow();
                }

                //Stop watching for enemy change
                if (PlayerController.InstanceExists)
                {
                    PlayerController.Instance.EnemyChanged -= EnemyChanged;
                }

                // Clearing the enemy makes the next combat state read the player's target again.
                currEnemy = null;
                break;
        }
    }

    /// <summary>
    /// The object is activated first because Unity cannot start a coroutine on an inactive
    /// GameObject. The method then sets the start pose that TransShowFromHide animates back: health
    /// bar raised to y 0.15, background at half size and transparent, clamps at scale 1.35 and
    /// rotated 170 degrees, foreground transparent.
    /// </summary>
    void OnShowFromHide()
    {
		gameObject.SetActiveRecursively(true);
        isVisible = true;
		
		//Kill other anim
		iTween.StopByName(ANIM_HIDE);
		
		// The hide coroutine is stopped so it cannot deactivate the object partway through the
		// show.
		StopCoroutine("TransHideFromShow");
		
		//Move down a bit, we'll slide it up later
		if (enemyHealthParent != null)
		{
			enemyHealthParent.localPosition = new Vector3(enemyHealthParent.localPosition.x, 0.15f, enemyHealthParent.localPosition.z);
		}
		
		//Offset by something slight so we don't see a flash of big icon
		portraitBackground.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		portraitBackground.SetColor(new Color(portraitBackground.color.r, portraitBackground.color.g, portraitBackground.color.b, 0f));
		
		//Clamps, scale and rotate, minorly
		portraitClamps.localScale = new Vector3(1.35f, 1.35f, 1.35f);
		portraitClamps.localEulerAngles = new Vector3(0, 0, 170f);
		
		portraitForeground.SetColor(new Color(portraitForeground.color.r, portraitForeground.color.g, portraitForeground.color.b, 0f));
		
		StartCoroutine("TransShowFromHide");
		
		//Fake responding to this event
		EnemyChanged();
    }
	
	/// <summary>
	/// All show tweens start together, and the health bar slides from y 0.15 to -0.1065 over 0.15
	/// s. After 0.1 real seconds the bar snaps to the enemy's health, and after another 0.15 s
	/// material restoration is queued for the whole panel.
	/// </summary>
	IEnumerator TransShowFromHide()
	{
		//Backgrounds are the same thing, but scaled and faded
		iTween.ScaleTo(portraitClamps.gameObject, scaleToClamps);
		iTween.RotateTo(portraitClamps.gameObject, rotateToClamps);
		iTween.ScaleTo(portraitBackground.gameObject, scaleToBackground);
		iTween.FadeTo(portraitBackground.gameObject, fadeToBackground);
		
		//Foregrounds is just faded
		iTween.FadeTo(portraitForeground.gameObject, fadeToForeground);
		
		moveToHealthPercent.position = new Vector3(enemyHealthParent.transform.localPosition.x, -.1065f, enemyHealthParent.transform.localPosition.z);
		iTween.MoveTo(enemyHealthParent.gameObject, moveToHealthPercent);
		
		//Wait for a tick then instanthealthchange
		yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds(0.1f));
		// If the enemy is already at zero health, this hides the panel, which also stops this
		// coroutine.
		InstantHealthChange();
		
		//iTween sucks, it doesn't restore all animations, so wait awhile, then restore all our colors and what not
		yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds(0.15f));
		
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(gameObject);
		}
	}

    /// <summary>
    /// This hide happens at once, with no animation. Stopping the show and portrait tweens and the
    /// show coroutine keeps them from acting on the deactivated object.
    /// </summary>
    void OnHideFromShow()
    {
		iTween.StopByName(ANIM_SHOW);
		iTween.StopByName(ANIM_PORTRAIT_CHANGE);
		
		StopCoroutine("TransShowFromHide");
		
        isVisible = false;
        gameObject.SetActiveRecursively(false);
    }
	
	/// <summary>
	/// This is the animated reverse of the show: the clamps grow back to 1.35, the health bar rises
	/// to y 0.15, and both portrait layers fade out. After that, materials are restored and the
	/// object is deactivated.
	/// </summary>
	IEnumerator TransHideFromShow()
	{
		//Shrink out
		iTween.ScaleTo(portraitClamps.gameObject, iTween.Hash(
			"name", ANIM_HIDE,
			"scale", new Vector3(1.35f, 1.35f, 1.35f),
			"ignoretimescale", true,
			"time", 0.15f));
		
		iTween.MoveTo(enemyHealthParent.gameObject, iTween.Hash(
			"name", ANIM_HIDE,
			"position", new Vector3(enemyHealthParent.transform.localPosition.x, 0.15f, enemyHealthParent.transform.localPosition.z),
			"ignoretimescale", true,
			"islocal", true,
			"time", 0.15f));
		
		iTween.FadeTo(portraitBackground.gameObject, iTween.Hash(
			"name", ANIM_HIDE,
			"alpha", 0f,
			"ignoretimescale", true,
			"time", 0.15f));
		
		iTween.FadeTo(portraitForeground.gameObject, iTween.Hash(
			"name", ANIM_HIDE,
			"alpha", 0f,
			"ignoretimescale", true,
			"time", 0.25f));
		
		// The wait is on the foreground, whose 0.25 s fade is the longest of these four tweens.
		yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(portraitForeground.gameObject));
		
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(portraitForeground.gameObject);
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(portraitBackground.gameObject);
		}
		
        gameObject.SetActiveRecursively(false);
	}
	
	//Scale and color the portrait in on a target switch
	IEnumerator TransTargetSwitch()
	{
		// Earlier portrait tweens are stopped first, so fast target switches do not stack. The
		// portrait then grows from zero and brightens from grey to white.
		iTween.StopByName(ANIM_PORTRAIT_CHANGE);
		
		//Shrink out
		portrait.transform.localScale = new Vector3(0, 0, 0);
		portrait.SetColor(new Color(.5f, .5f, .5f, 1f));
		
		iTween.ScaleTo(portrait.gameObject, iTween.Hash(
			"name", ANIM_PORTRAIT_CHANGE,
			"scale", Vector3.one,
			"time", 0.25f,
			"easetype", TweenArgs.EaseType.easeInOutQuad,
			"ignoretimescale", true));
		
		//Bring color in too
		iTween.ColorTo(portrait.gameObject, iTween.Hash(
			"name", ANIM_PORTRAIT_CHANGE,
			"color", Color.white,
			"time", 0.35f,
			"easetype", TweenArgs.EaseType.easeInOutQuad,
			"ignoretimescale", true));
		
		// The wait is on the portrait's tweens, of which the 0.35 s colour tween is the longer.
		yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(portrait.gameObject));
		
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(portrait.gameObject);
		}
	}
    
    //Watch for enemy switching
    public void EnemyChanged()
    {
        // The old enemy is unsubscribed before currEnemy is replaced, so its health changes no
        // longer move the bar.
        if (currEnemy != null)
        {
            currEnemy.HealthChanged -= OnHealthChanged;
        }        
        
        // A target with no ActorController component gives null and falls to the no-enemy branch.
        if (PlayerController.Instance.hasTarget && PlayerController.Instance.curTarget != null)
        {
            currEnemy = PlayerController.Instance.curTarget.GetComponent<ActorController>();
        }
        else
        {
            currEnemy = null;
        }

        if (currEnemy != null)
        {
			//Show if we have an enemy and we were hidden
			if (!isVisible)
			{
				OnShowFromHide();
			}
            // This subscription is paired with the removal at the top of the method, so each enemy
            // is subscribed once while it is current.
            currEnemy.HealthChanged += OnHealthChanged;
			
			if (CombatController != null && currEnemy != null)
			{
				if (CombatController.IsActorBoss(currEnemy))
				{
					HideBones(false);
				}
				else
				{
					HideBones(true);
				}
			}
			
			// Enemy classes not mapped in GetPortraitName yield an empty name. A name with no
			// matching animation hides the portrait and logs a warning.
			string profileImage = GetPortraitName(currEnemy);
			
			//Hacky workaround to hide something if it doesn't exist
			if (portrait.GetAnim(profileImage) != null)
			{
				portrait.Hide(false);
				portrait.PlayAnim(profileImage);
			}
			else
			{
				Debug.LogWarning("BsHUDEnemey: Could not locate the profile image: " + profileImage);
				portrait.Hide(true);
			}
			
			if (null != enemyName)
			{
				enemyName.Text = currEnemy.ActorName;
			}
			
			if (portrait.gameObject != null)
			{
				StartCoroutine(TransTargetSwitch());
			}
            
			// currentVal receives the raw current health, while SetValue below receives the
			// fraction of maximum.
			enemyHealth.currentVal = currEnemy.CurHealth;
        }
        else
        {
			// With no target, the boss bones are hidden if the first one is showing.
			currEnemy = null;
			
			if (!bones[0].IsHidden())
			{
				HideBones(true);
			}
        }
		
        // The bar snaps to the new enemy's health. Nothing happens when there is no enemy.
        InstantHealthChange();
    }
	
	/// <summary>
	/// Deactivation, whether from Start or OnHideFromShow, stops any running portrait-change
	/// tweens.
	/// </summary>
	void OnDisable()
	{
		if (portrait != null && portrait.gameObject != null)
		{
			iTween.StopByName(ANIM_PORTRAIT_CHANGE);
		}
	}

    /// <summary>
    /// Handlers are removed from the singletons, checking that each still exists, so their events
    /// no longer reach this destroyed object.
    /// </summary>
    void OnDestroy()
    {
        if (BsHUD.InstanceExists)
        {
            BsHUD.Instance.StateChanged -= OnStateChanged;
        }

        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.EnemyChanged -= EnemyChanged;
        }
    }

	void HideBones(bool hide)
	{
		foreach (PackedSprite sprite in bones)
		{
			sprite.Hide(hide);
		}
	}
	
	/// <summary>
	/// Health 25 of 100 sets the bar to 0.25. At zero or below, the panel hides at once. Passing
	/// true is the only difference from OnHealthChanged.
	/// </summary>
	void InstantHealthChange()
	{
		if (currEnemy != null)
		{
			enemyHealth.SetValue(currEnemy.CurHealth / currEnemy.MaxHealth, true);
			if (enemyHealth.Value <= 0)
			{
				OnHideFromShow();
			}
		}
	}
	
	/// <summary>
	/// This runs from the current enemy's HealthChanged event and passes false to SetValue. A
	/// fraction of zero or below hides the panel.
	/// </summary>
	void OnHealthChanged()
    {
        if (currEnemy != null)
        {
            enemyHealth.SetValue(currEnemy.CurHealth / currEnemy.MaxHealth, false);
            if (enemyHealth.Value <= 0)
            {
                OnHideFromShow();
            }
        }
    }
	
	/// <summary>
	/// Maps an EnemyController's class to a portrait animation name. Both Barman classes share one
	/// name. Null actors, non-EnemyController actors and unmapped classes return an empty string.
	/// </summary>
	public string GetPortraitName(ActorController actor)
	{
		string name = string.Empty;
		
		EnemyController enemy = actor as EnemyController;
		
		if (actor == null || enemy == null)
		{
			return name;
		}
		
		switch (enemy.EnemyClass)
		{
			case EnemyController.EnemyType.EliteBarman:
			case EnemyController.EnemyType.Barman:
			{
				name = "BossBarman";
				break;
			}
			
			case EnemyController.EnemyType.Bully:
			{
				name = "Reaper";
				break;
			}
			
			case EnemyController.EnemyType.EliteBully:
			{
				name = "BossEliteCorrupted";
				break;
			}
			
			case EnemyController.EnemyType.Corrupted:
			{
				name = "Corrupted";
				break;
			}
			
			case EnemyController.EnemyType.EliteCorrupted:
			{
				name = "EliteCorrupted";
				break;
			}
			
			case EnemyController.EnemyType.Sheriff:
			{
				name = "BossSheriff";
				break;
			}
		}
		
		return name;
	}
}
