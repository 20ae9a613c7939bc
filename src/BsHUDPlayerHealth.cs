using System.Collections;
using UnityEngine;

/// <summary>
/// Player health bar class.
/// </summary>
public class BsHUDPlayerHealth : MonoBehaviour
{
	/// <summary>
	/// Upgrade width of each bar pop in units.
	/// </summary>
	public const float UpgradeWidth = 0.041666f;
	/// <summary>
	/// The iTween animate value ID for the health bar on top of the screen
	/// </summary>
	public static string ANIM_CHANGE = "BsHUDPlayerHealth_AnimChange";
	/// <summary>
	/// The i tween pulse.
	/// </summary>
	private const string ITWEEN_PULSE = "PlayerHealthPulse";
	/// <summary>
	/// Low health threshold.
	/// </summary>
	public const float LOW_HEALTH_THRESHOLD = 60;
	/// <summary>
	/// Minimum low health threshold.
	/// </summary>
	public const float MIN_LOW_HEALTH_THRESHOLD = 30;
	/// <summary>
	/// The heart beat up.
	/// </summary>
	public AudioSource HeartBeatUp;
	/// <summary>
	/// The heart beat down.
	/// </summary>
	public AudioSource HeartBeatDown;

	/// @sprites
	public PackedSprite leftGraphic;
	public PackedSprite rightGraphic;

	private bool pulseLowHealth = false;
	public int healthLevel = -1;
	/// @objects
	public SliderTrailer healthSlider;
	public SimpleSprite middleBars;
	public SimpleSprite spring;
	/// <summary>
	/// The low health pulse.
	/// </summary>
	public GameObject lowHealthPulse;
	/// <summary>
	/// The low health pulse background.
	/// </summary>
	public GameObject lowHealthPulseBG;
	/// <summary>
	/// The low health fade.
	/// </summary>
	public GameObject lowHealthFade;
	/// <summary>
	/// The low health fade2.
	/// </summary>
	public GameObject lowHealthFade2; 
	//Stats
	/// <summary>
	/// The fade anim vel.
	/// </summary>
	private float fadeAnimVel = 0f;
	private float currentFade = 0f;
	private float nextHealthPulseTime=0;
	private bool isAnimating = false;
	private bool OnlyLowHealth = false;

	public void Show(bool LowHealthOnly=false)
	{
		OnlyLowHealth = LowHealthOnly;
		if (!LowHealthOnly)
		{
			gameObject.SetActiveRecursively(true);
		}
		else
		{
			gameObject.active = true;
		}
		// Runs the enable logic directly because a GameObject that is already active gets no
		// OnEnable from Unity.
		OnEnable();
	}

	//--------------------------------
	// Event Handlers
	//--------------------------------
	private void OnEnable()
	{
		if (BSPlayerStats.InstanceExists)
		{
			// Unsubscribing first keeps repeated Show calls from adding the handler twice.
			BSPlayerStats.Instance.HealthChanged -= OnHealthChanged;
			BSPlayerStats.Instance.HealthChanged += OnHealthChanged;
		}
		pulseLowHealth = false;
		if (null!=lowHealthPulse)
		{
			lowHealthPulse.SetActiveRecursively(false);
		}
		// Forced so the bar is rebuilt even when healthLevel already matches the stored upgrade
		// level.
		UpdateHealthBarLength(true);
		OnHealthChanged(true);
		if (PlatformQualitySettings.AllowScreenFX)
		{
			setHealthFadeAlpha();
		}
	}

	private void OnDisable()
	{
		if (BSPlayerStats.InstanceExists)
		{
			BSPlayerStats.Instance.HealthChanged -= OnHealthChanged;
		}
	}

	public void UpdateHealthBarLength(bool force, int newLevel=-1, bool animate = false, bool inCutscene=false)
	{
		// FullPower asks for 99 upgrades, which the clamp below turns into the largest bar, 4.
		if (newLevel == -1 && BSPlayerStats.InstanceExists && BSPlayerStats.Instance.FullPower)
		{
			newLevel = 99;
		}
		else if (newLevel == -1 && BSPlayerStats.InstanceExists)
		{
			newLevel = BSPlayerStats.Instance.HealthUpgrades;
		}
		newLevel = Mathf.Clamp(newLevel, 0, 4);
		if (healthLevel != newLevel || force)
		{
			if (!animate)
			{
				if (!isAnimating)
				{
					SetHealthBarLength(newLevel);
				}
			}
			else
			{
				AnimateHealthBar(healthLevel, newLevel, inCutscene, force);
			}
		}
		// Stored even when the redraw was skipped mid-animation, so the next call compares against
		// the target level, not the drawn one.
		healthLevel = newLevel;
		OnHealthChanged(true);
	}

	/// <summary>
	/// Animates the health bar.
	/// </summary>
	/// <param name='startLevel'>
	/// Start level.
	/// </param>
	/// <param name='endLevel'>
	/// End level.
	/// </param>
	public void AnimateHealthBar(int startLevel, int endLevel, bool applyTimeScale, bool force=false)
	{
		// A forced call cuts off the running tween so the new one starts from the requested level
		// straight away.
		if (force && isAnimating)
		{
			isAnimating = false;
			iTween.StopByName(ANIM_CHANGE);
		}


		if (!isAnimating)
		{
			isAnimating = true;
			// One second per upgrade level, so going from 1 to 4 takes 3 seconds; a zero-level
			// change gets a zero-length tween.
			iTween.ValueTo(gameObject, iTween.Hash("name", ANIM_CHANGE, "from", (float)startLevel, "to", (float)endLevel, "time", Mathf.Abs(startLevel-endLevel), "ignoretimescale", !applyTimeScale, "onupdate", "OnAnimateHealthBarUpdate", "onupdatetarget", this.gameObject, "oncomplete", "OnAnimateHealthBarComplete"));
		}
	}

	public void OnAnimateHealthBarUpdate(float val)
	{
		SetHealthBarLength(val);
	}

	public void OnAnimateHealthBarComplete()
	{
		isAnimating = false;
	}

	/// <summary>
	/// Sets the health bar length.
	/// </summary>
	/// <param name='total'>
	/// Total pops.
	/// </param>
	public void SetHealthBarLength(float total)
	{
		// Accepts fractional pops so the tween can draw partial growth between levels.
		total = Mathf.Clamp(total, 0.0f, 4.0f);

		// set our total length
		float targetTotal = total + 8;


		// Eight base pops plus up to four upgrades: at level 2 the bar spans 10 × 0.041666 ≈
		// 0.4167 units.
		middleBars.SetSize(BsHUDPlayerHealth.UpgradeWidth * targetTotal, middleBars.height);
		middleBars.SetPixelDimensions(new Vector2(middleBars.renderer.sharedMaterial.mainTexture.width * targetTotal, middleBars.pixelDimensions.y));
		middleBars.UpdateUVs();

		healthSlider.sliderFront.SetSize((BsHUDPlayerHealth.UpgradeWidth * targetTotal), healthSlider.sliderFront.height);
		healthSlider.sliderRear.SetSize((BsHUDPlayerHealth.UpgradeWidth * targetTotal), healthSlider.sliderRear.height);

		// The spring fills what is left of the 12-pop frame, so level 2 leaves 2 pops of spring
		// and level 4 leaves none.
		targetTotal = 12 - targetTotal;

		// update the spring length
		if (targetTotal == 0)
		{
			spring.Hide(true);
		}
		else
		{
			spring.Hide(false);
			spring.SetSize(BsHUDPlayerHealth.UpgradeWidth * targetTotal, spring.height);
			// Offsets the UVs by -1.2 texture widths per pop so the spring art slides in from the
			// right edge and stretches.
			spring.SetLowerLeftPixel(new Vector2(spring.renderer.sharedMaterial.mainTexture.width * (targetTotal * -1.2f), spring.lowerLeftPixel.y));
			spring.SetPixelDimensions(new Vector2(spring.renderer.sharedMaterial.mainTexture.width * targetTotal, spring.pixelDimensions.y));
			spring.UpdateUVs();
		}
	}

	public void OnHealthChanged() { OnHealthChanged(false); }

	public void OnHealthChanged(bool Instant=false)
	{
		if (PlayerController.InstanceExists)
		{
			float value = PlayerController.Instance.CurHealth / PlayerController.Instance.MaxHealth;
			healthSlider.SetValue(value, Instant);

			// Compares raw health, not the fraction, so the warning starts at the same hit points
			// whatever MaxHealth is.
			pulseLowHealth = (PlayerController.Instance.CurHealth < LOW_HEALTH_THRESHOLD);
		}
	}

	// Update is called once per frame
	void Update()
	{
		// if the lowHealthPulse gameobject is not null
		if (null != lowHealthPulse)
		{
			// check to see if we need to be active or not
			if (pulseLowHealth && !OnlyLowHealth)
			{
				// make sure we are active if we are supposed to be
				if (!lowHealthPulse.active)
				{
					// Lerp clamps its t, so the beat runs at its fastest of 0.3 s at health 30 or
					// below and its slowest of 2 s at 60 or above; 45 gives 1.15 s.
					lowHealthPulse.SetActiveRecursively(true);
				}

				// okay figure out at what pace and color we are pumping our chests
				CheckPulse(Mathf.Lerp(.3f,2f, ((PlayerController.Instance.CurHealth-MIN_LOW_HEALTH_THRESHOLD)/MIN_LOW_HEALTH_THRESHOLD)));
			}
			else
			{
				// disable our model so we can see
				lowHealthPulse.SetActiveRecursively(false);
			}
		}

		if (null != lowHealthFade && PlatformQualitySettings.AllowScreenFX)
		{
			if (pulseLowHealth)
			{
				setHealthFadeAlpha();
			}
			else
			{
				// Both fade objects are hidden here, as setHealthFadeAlpha also does.
				lowHealthFade.active = false;
				if (null != lowHealthFade2)
				{
					lowHealthFade2.active = false;
				}
			}
		}
	}

	/// <summary>
	/// Sets the health fade alpha.
	/// </summary>
	private void setHealthFadeAlpha()
	{
		// here we go, setup our alpha properly, ease in and out really slowly.

		if (PlayerController.InstanceExists && PlayerController.Instance.CurHealth < LOW_HEALTH_THRESHOLD && PlatformQualitySettings.AllowScreenFX)
		{
			if (null != lowHealthFade)
			{
				lowHealthFade.active = true;
			}

			float goalAlpha = 0;
			if (PlayerController.Instance.isAlive)
			{
				// Health 45 gives 0.5, reversed to 0.5, curved to 0.75, so alpha ≈ 0.49; health 30
				// or below drops to 0.35 and 60 gives 0.9.
				float tempVal = Mathf.Clamp01((PlayerController.Instance.CurHealth - MIN_LOW_HEALTH_THRESHOLD)/ MIN_LOW_HEALTH_THRESHOLD);
				tempVal = 1 - tempVal; // reverse 'er
				tempVal = 1 - (tempVal * tempVal); // cairv the arc.
				goalAlpha = Mathf.Lerp(.9f, .35f, tempVal);
				if (null != lowHealthFade2)
				{
					lowHealthFade2.SetActiveRecursively(false);
				}
			}
			else
			{
				// On death the screen fades fully and the second fade layer is tweened in over one
				// real-time second.
				goalAlpha = 1f;
				if (null != lowHealthFade2)
				{
					lowHealthFade2.active = true;
					iTween.FadeTo(lowHealthFade2, iTween.Hash("alpha", goalAlpha, "time", 1.0f, "easetype", "linear", "ignoretimescale", true, "includechildren", true));
				}
			}

			// now set my current alpha
			if (null != lowHealthFade && null != lowHealthFade.renderer)
			{
				// Eases toward the goal with a 0.5 s smooth time instead of jumping, since this
				// runs every frame.
				currentFade = Mathf.SmoothDamp(currentFade, goalAlpha, ref fadeAnimVel, .5f);
				Color fadeColor = lowHealthFade.renderer.material.color;
				fadeColor.a = currentFade;
				lowHealthFade.renderer.material.color = fadeColor;
			}
		}
		else if (null != lowHealthFade)
		{
			// Resetting the velocity too keeps the next fade-in from starting with old momentum.
			currentFade = 0;
			fadeAnimVel = 0;
			lowHealthFade.active = false;
			if (null != lowHealthFade2)
			{
				lowHealthFade2.active = false;
			}
		}
	}

	/// <summary>
	/// Check the pulse.
	/// </summary>
	/// <param name='durationSeconds'>
	/// Duration seconds.
	/// </param>
	public void CheckPulse(float durationSeconds)
	{
		if (null != lowHealthPulse && Time.realtimeSinceStartup >= nextHealthPulseTime)
		{
			StartCoroutine(HealthPulse(durationSeconds));
			// The next beat starts only after this one ends, so coroutines never overlap on the
			// same material.
			nextHealthPulseTime = Time.realtimeSinceStartup + durationSeconds;
		}
	}
	
	/// <summary>
	/// Pulse this instance.
	/// </summary>
	/// <returns>
	/// The pulse.
	/// </returns>
	private IEnumerator HealthPulse(float durationSeconds)
	{
		if (null != lowHealthPulse && null != lowHealthPulse.renderer)
		{
			// The beat is split into sixths: up, down, pause half a sixth, up, down, then rest
			// until the end.
			float timeFactor = durationSeconds/6f;
			float oneOverTimeFactor = 1/timeFactor;
			float timeCounter = 0;
			Color tempColour = lowHealthPulse.renderer.material.color;
			tempColour.a = 0;
			lowHealthPulse.renderer.material.color = tempColour;
			bool beat = false;
			while(timeCounter < durationSeconds)
			{
				// Uses real time so the heartbeat keeps going while the game is slowed or paused.
				timeCounter += SyberioGame.RealtimeDelta;
				float alpha = 0;
				//pump up
				if (timeCounter < timeFactor)
				{
					// The beat flag makes each sound play once per half of the beat, not every
					// frame.
					if (!beat&&HeartBeatUp!=null)
					{
						HeartBeatUp.Play();
						beat = true;
					}
					alpha = timeCounter*oneOverTimeFactor;
				}
				else if (timeCounter < timeFactor*2)
				{
					alpha = (timeFactor*2-timeCounter)*oneOverTimeFactor;
				}
				//stay off
				else if (timeCounter < timeFactor*2.5f)
				{
					alpha = 0;
				}
				//pump down
				else if (timeCounter < timeFactor*3.5f)
				{
					if (beat&&HeartBeatDown!=null)
					{
						HeartBeatDown.Play();
						beat = false;
					}
					alpha = (timeCounter-timeFactor*2.5f)*oneOverTimeFactor;
				}
				else if (timeCounter < timeFactor*4.5f)
				{
					alpha = (timeFactor*4.5f-timeCounter)*oneOverTimeFactor;
				}
				//stay off
				else
				{
					alpha = 0;
				}
				
				Color col = lowHealthPulse.renderer.material.color;
				col.a = alpha;
				lowHealthPulse.renderer.material.color = col;
				if (null != lowHealthPulseBG && null != lowHealthPulseBG.renderer)
				{
					col = lowHealthPulseBG.renderer.material.color;
					col.a = alpha;
					lowHealthPulseBG.renderer.material.color = col;
				}
				yield return null;
			}
		}
	}
}
