/*
 * Drives one tile of a horde-mode screen that shows either a perk or a metric: DisplayPerk and
 * DisplayMetric store the item, clear the other, reset the selection overlay and call a private
 * refresh that hides the unused root and fills in the text. A perk is shown in one of three modes:
 * current level, next level for gold, or max level for spirit stones. ShardToggle flips between
 * the last two modes and refreshes. Taps on Button reach OnClick only while a perk is shown, and
 * Apply and CanApply pass the current rush mode to the perk.
 */
using UnityEngine;
using System;

public class HordeScreenInfoHolder : MonoBehaviour
{
	public SimpleSprite Icon;
	public SimpleSprite LargeIcon;
	public SpriteText Name;
	public SpriteText Description;
	public SpriteText Cost;
	
	// For non perk items
	public SpriteText MetricName;
	public SpriteText MetricValue;
	
	public UIButton3D Button;
    public UIButton3D ShardToggle;
    public SpriteRoot ShardImage;
    public SpriteRoot GoldImage;
	
	public delegate void PerkScreenClick(HordeScreenInfoHolder Perk);
	public PerkScreenClick OnClick;
	
	// Apparently widgets do not draw UVs with width < 1.0f
	public PackedSprite[] LevelRings;
	
	public PackedSprite LevelRingHolder;
	public PackedSprite SelectedOverlay;
    public Texture2D GoldSelectedRamp;
    public Texture2D StoneSelectedRamp;
    
    
    public Renderer[] SelectedOverlaySwirlies;
    public GameObject MetricRoot;
    public GameObject PerkRoot;
    public float NormalTextSize = 0.054f;
    public float FourLineTextSize = 0.040f;
    
    
    
    

	public HordeModePerkManager.HordeModePerk Perk { get; protected set; }	// null if showing metric
	public HordeModeMetrics.Metric Metric { get; private set; }				// null if showing perk
    /// <summary>
    /// True when the perk is priced as a rush to max level in spirit stones rather than the next
    /// level in gold. Only the shard toggle flips it, and DisplayPerk clears it.
    /// </summary>
    public bool ShowingRushCost { get; private set; }
    public bool ShowingCurrentLevel { get; private set; }

	// Use this for initialization
	public void Start ()
	{
		if(Button != null)
		{
			Button.AddInputDelegate(ButtonDelegate);
		}

		if( ShardToggle != null )
		{
			ShardToggle.AddInputDelegate(OnToggle);
			
		}
	}
	
	public void DisplayPerk(HordeModePerkManager.HordeModePerk Perk, bool ShowCurrentLevel)
	{
		this.Perk = Perk;
		Metric = null;

		ShowingCurrentLevel = ShowCurrentLevel;
	    ShowingRushCost = false;
        
        SetSelected(false, true);
		UpdateValuesForPerk();
	}
	
	public void DisplayMetric(HordeModeMetrics.Metric Metric, bool ShowCurrentLevel)
	{
		this.Metric = Metric;
		Perk = null;
		
		ShowingCurrentLevel = ShowCurrentLevel;
		
		SetSelected(false, true);
		UpdateValuesForMetric();
	}
	
	public void Apply()
	{
		// Only valid while a perk is shown, because Perk is dereferenced without a check. CanApply
		// reports false for metric tiles.
		Perk.Apply(ShowingRushCost);
	}
	
	public bool CanApply()
	{
		return Perk != null ? Perk.CanApply(ShowingRushCost) : false;
	}
	
	public void SetSelected(bool Selected, bool Immediate)
	{
		if(SelectedOverlay != null) 
		{
			// For some reason the operation of showing and hiding the overlay after it has been shown once also
			// hides the particle effects
			if( Selected || Immediate)
			{
				SelectedOverlay.gameObject.SetActiveRecursively(Selected);
				SelectedOverlay.renderer.enabled = true;
			}
			else
			{
				// A deferred deselect only turns the renderer off and leaves the object and its
				// children active.
				SelectedOverlay.renderer.enabled = false;
			}
			// Every child renderer whose material exposes _Alpha gets 0.66 when selected and 0.65
			// otherwise.
			Renderer[] renderers = SelectedOverlay.gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in renderers)
			{
				if(null != r.material && r.material.HasProperty("_Alpha"))
				{
					if(Selected)
					{
						r.material.SetFloat("_Alpha", 0.66f);
					}
					else
					{
						r.material.SetFloat("_Alpha", 0.65f);
					}
				}
			}
		}
	}
	
	private void UpdateValuesForPerk()
	{
		if (Perk == null)
		{
			return;
		}
		
		if (MetricRoot != null)
		{
			 MetricRoot.SetActiveRecursively(false);
		}
		
		string name;
		string description;
		string price;
		
		
		// Current-level mode takes precedence over rush mode. Each branch picks the text, price
		// and ring count, and the two priced branches also retint the swirl materials with the
		// ramp for their currency.
		int levelToShow = -1;
		if(ShowingCurrentLevel)
		{
			name = Perk.Name;
			description = Perk.Description;
			price = string.Empty;
			levelToShow = Perk.Level;
		}
		else if(ShowingRushCost)
		{
			name = Perk.MaxLevelName;
			description = Perk.MaxLevelDescription;
			price = BSUtil.FormatSpiritStoneValue(Perk.RushCost, true);
			levelToShow = Perk.MaxLevel;
		    if(SelectedOverlaySwirlies != null)
		    {
		    	if(null != StoneSelectedRamp)
		    	{
			        for (int i = 0; i < SelectedOverlaySwirlies.Length; i++)
			        {
			            var arch = SelectedOverlaySwirlies[i];
			            arch.material.SetTexture("_Ramp", StoneSelectedRamp);
			        }
		        }
		    }
		}
		else
		{
			name = Perk.NextLevelName;
			description = Perk.NextLevelDescription;
			price = BSUtil.FormatGoldValue(Perk.Cost, true);
			levelToShow = Perk.Level + 1;
		    if(SelectedOverlaySwirlies != null)
		    {
		    	if(null != GoldSelectedRamp)
		    	{
			        for (int i = 0; i < SelectedOverlaySwirlies.Length; i++)
			        {
			            var arch = SelectedOverlaySwirlies[i];
			            arch.material.SetTexture("_Ramp", GoldSelectedRamp);
			        }
		        }
		    }
		}
		
		// Single-level perks show no rings and use LargeIcon instead of Icon.
		bool hasMultipleLevels = Perk.MaxLevel > 1;
		
		// Reaching max level lights every ring, whatever their count. With MaxLevel 5 and three
		// rings, rush mode gives 5, which is remapped to 3. Next level from Level 2 gives 3, which
		// the Min below also caps.
		if (levelToShow == Perk.MaxLevel && LevelRings != null)
		{
			levelToShow = LevelRings.Length;
		}
		
		if(Name != null)
		{
			Name.Text = name.ToUpperInvariant();
		}
		
		if(Description != null)
		{
			Description.SetCharacterSize(NormalTextSize);
			Description.Text = description.ToUpperInvariant();
		    // The size is reset first, then reduced once the text wraps past three lines.
		    if(Description.NumLines > 3)
		    {
		    	Description.SetCharacterSize(FourLineTextSize);
		    }
		}
		
		if(Cost != null)
		{
			Cost.Text = price.ToUpperInvariant();
		}
		
		if (LevelRingHolder != null)
		{
			LevelRingHolder.gameObject.SetActiveRecursively(true);
		}
		
		if (LevelRings != null)
		{
			for (int i = 0; i < LevelRings.Length; i++)
			{
				if (hasMultipleLevels && i + 1 <= Mathf.Min(LevelRings.Length, levelToShow))
				{
					LevelRings[i].gameObject.SetActiveRecursively(true);
				}
				else
				{
					LevelRings[i].gameObject.SetActiveRecursively(false);
				}
			}
		}
		
		
		if (!hasMultipleLevels)
		{
			if(LargeIcon != null)
			{
				LargeIcon.gameObject.SetActiveRecursively(true);
				LargeIcon.renderer.material.mainTexture = Perk.Image;
				LargeIcon.SetUVs(new Rect(0, 0, 1, 1));
			}
			if(Icon != null)
			{
				Icon.gameObject.SetActiveRecursively(false);
			}
		}
		else
		{
			if(LargeIcon != null)
			{
				LargeIcon.gameObject.SetActiveRecursively(false);
			}
			if(Icon != null)
			{
				Icon.gameObject.SetActiveRecursively(true);
				Icon.renderer.material.mainTexture = Perk.Image;
				Icon.SetUVs(new Rect(0, 0, 1, 1));
			}
		}

		if(ShardToggle != null)
		{
			bool hasCustomLevels = Perk.MaxLevel > 1;
			
			if(hasCustomLevels)
			{
				// Each toggle shows the image of the currency not currently priced: gold while the
				// stone rush cost is up, shards otherwise.
				if(GoldImage != null)
					GoldImage.gameObject.SetActiveRecursively(ShowingRushCost);
				if(ShardImage != null)
					ShardImage.gameObject.SetActiveRecursively(!ShowingRushCost);
			}
			else
			{
				// A single-level perk has no rush choice, so its toggle is hidden.
				ShardToggle.gameObject.SetActiveRecursively(false);
			}
		}
		
	}
	
	private void UpdateValuesForMetric()
	{
		if( Metric == null ) return;
		
		if (PerkRoot != null)
		{
			 PerkRoot.SetActiveRecursively(false);
		}
		
		string name = SyberioLocalizationManager.SLocalizeString(Metric.Name);
		
		string value;
		if (ShowingCurrentLevel)
		{
			value = Metric.FormatValue(Metric.LastTotalValue);
		}
		else
		{
			value = Metric.FormatValue(Metric.BestValue);
		}

		if(MetricName != null)
		{
			MetricName.Text = name.ToUpperInvariant();
		}
		if(MetricValue != null)
		{
			MetricValue.Text = value.ToUpperInvariant();
		}
		if(SelectedOverlay != null)
		{
			// Highlights a new record, but only in current-level mode and only when the last total
			// beats the previous best.
			SelectedOverlay.gameObject.SetActiveRecursively(ShowingCurrentLevel && Metric.LastTotalValue > Metric.PrevBest);
		}
	}
	
	private void ButtonDelegate(ref POINTER_INFO ptr)
	{
		// Metric tiles ignore taps, so OnClick receives only perk tiles.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && Perk != null)
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		}
	}
	
	private void OnToggle(ref POINTER_INFO ptr)
	{

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && Perk != null)
        {
            // Flipping and then refreshing rewrites the name, price, rings and swirl ramp for the
            // other currency.
            ShowingRushCost = !ShowingRushCost;
  
            UpdateValuesForPerk();
        }
	}
}
