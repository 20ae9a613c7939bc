using UnityEngine;

public class BsHUDPlayerSpirit : MonoBehaviour
{
	/// <summary>
	/// The iTween animate value ID for the Spirit bar on top of the screen
	/// </summary>
	public const string ANIM_PULSE = "BsHUDPlayerSpirit_AnimPulse";
	public const string ANIM_DECREASE = "BsHUDPlayerSpirit_AnimDecrease";
	
	/// <summary>
	/// Spirit meter increment constant.
	/// </summary>
	private const float spiritMeterIncrements = .077f;
	private bool isAnimating = false;
	private int spiritLevel = -1;
	/// @objects
	public PackedSprite foreLeft;
	public PackedSprite foreRight;
	/// <summary>
	/// Right cap x positions for upgrade levels 0 to 3; their count sets the highest level.
	/// </summary>
	private float[] framePositions = new float[]{ .137f, .202f, .277f, (0.3125f+0.041666f)};

	public SliderTrailer spiritSlider;

	#region Event Handlers
	/// <summary>
	/// On enable.
	/// </summary>
	private void OnEnable()
	{
		if (BSPlayerStats.InstanceExists)
		{
			BSPlayerStats.Instance.SpiritChanged -= OnSpiritChanged;
			BSPlayerStats.Instance.SpiritChanged += OnSpiritChanged;
		}
		UpdateSpiritBarLength(true);
		OnSpiritChanged(true);
	}

	/// <summary>
	/// On disable.
	/// </summary>
	private void OnDisable()
	{
		if (BSPlayerStats.InstanceExists)
		{
			BSPlayerStats.Instance.SpiritChanged -= OnSpiritChanged;
		}
	}
	#endregion

	/// <summary>
	/// Update the spirit bar length.
	/// </summary>
	/// <param name='force'>
	/// Whether or not to force the update. If false we will need to have a different pop level.
	/// </param>
	/// <param name='newLevel'>
	/// The new upgrade level.
	/// </param>
	public void UpdateSpiritBarLength(bool force, int newLevel=-1, bool animate = false, bool inCutscene = false)
	{
		if (newLevel == -1 && BSPlayerStats.InstanceExists && BSPlayerStats.Instance.FullPower)
		{
			newLevel = 99;
		}
		else if (newLevel == -1 && BSPlayerStats.InstanceExists)
		{
			newLevel = BSPlayerStats.Instance.GetUpgradeLevel(Upgrade.VitalitySpirit);
		}
		// FullPower's 99 is clamped to the last entry, level 3.
		newLevel = Mathf.Clamp(newLevel, 0, framePositions.Length-1);
		if (spiritLevel != newLevel || force)
		{
			if (!animate)
			{
				if (!isAnimating)
				{
					SetSpiritBarLength(newLevel);
				}
			}
			else
			{
				AnimateSpiritBar(spiritLevel, newLevel, inCutscene, force);
			}
			// Unlike the health bar, spiritLevel changes only inside this branch.
			spiritLevel = newLevel;
		}
		OnSpiritChanged(true);
	}

	/// <summary>
	/// Animates the spirit bar.
	/// </summary>
	/// <param name='startLevel'>
	/// Start level.
	/// </param>
	/// <param name='endLevel'>
	/// End level.
	/// </param>
	public void AnimateSpiritBar(int startLevel, int endLevel, bool applyTimeScale, bool force=false)
	{
		if (force && isAnimating)
		{
			isAnimating = false;
			iTween.StopByName(ANIM_DECREASE);
		}


		if (!isAnimating)
		{
			isAnimating = true;
			iTween.ValueTo(gameObject, iTween.Hash("name", ANIM_DECREASE, "from", (float)startLevel, "to", (float)endLevel, "time", Mathf.Abs(startLevel-endLevel), "ignoretimescale", !applyTimeScale, "onupdate", "OnAnimateSpiritBarUpdate", "onupdatetarget", this.gameObject, "oncomplete", "OnAnimateSpiritBarComplete"));
		}
	}
	public void OnAnimateSpiritBarUpdate(float val)
	{
		SetSpiritBarLength(val);
	}
	private void OnAnimateSpiritBarComplete()
	{
		isAnimating = false;
		// Redraws at the final level in case the last tween update fell short of it.
		SetSpiritBarLength(spiritLevel);
	}

	/// <summary>
	/// Sets the spirit bar length.
	/// </summary>
	/// <param name='total'>
	/// Total pops.
	/// </param>
	public void SetSpiritBarLength(float total)
	{
		// Level 1.5 puts the cap halfway between 0.202 and 0.277, at about 0.2395.
		total = Mathf.Clamp(total, 0.0f, framePositions.Length-1);

		foreRight.gameObject.transform.localPosition = new Vector3(Mathf.Lerp(framePositions[(int)Mathf.Floor(total)], framePositions[(int)Mathf.Ceil(total)], (total % 1)), foreRight.gameObject.transform.localPosition.y, foreRight.gameObject.transform.localPosition.z);

		// have to empirically run this down. Default length = 0.231f, upgrade length = 0.077f
		spiritSlider.sliderFront.SetSize((0.231f+spiritMeterIncrements*total), spiritSlider.sliderFront.height);
		spiritSlider.sliderRear.SetSize((0.231f+spiritMeterIncrements*total), spiritSlider.sliderRear.height);

		// The clipping rectangle depends on the cap position, so it is refreshed after every move.
		foreRight.GetComponent<ClippingRectSetter>().UpdateClippingRect();
	}

	#region Player Event Handlers

	/// <summary>
	/// Event handler for the player's spirit change event.
	/// </summary>
	public void OnSpiritChanged(bool Instant)
	{
		if (PlayerController.InstanceExists)
		{
			float value = PlayerController.Instance.CurSpirit / PlayerController.Instance.MaxSpirit;
			// Always snaps the slider; the Instant flag is not used.
			spiritSlider.SetValue(value, true);
		}
	}

	/// <summary>
	/// Event handler for the player's spirit change event.
	/// </summary>
	public void OnSpiritChanged()
	{
		if (PlayerController.InstanceExists)
		{
			float value = PlayerController.Instance.CurSpirit / PlayerController.Instance.MaxSpirit;
			spiritSlider.SetValue(value, false);
		}
	}
	#endregion

	/// <summary>
	/// Pulse this instance.
	/// </summary>
	public void Pulse()
	{
		iTween.StopByName(ANIM_PULSE);

		// Indicate they have reached required spirit
		if (null != spiritSlider && null != spiritSlider.sliderFront)
		{
			// The bar is set to black and tweened back to white over half a second of real time.
			spiritSlider.sliderFront.SetColor(new Color(0, 0, 0, 1));
			iTween.ColorTo(spiritSlider.sliderFront.gameObject, iTween.Hash("name", ANIM_PULSE, "color", Color.white,
			                                                               "time", .5f,
			                                                               "ignoretimescale", true));
		}
	}
}
