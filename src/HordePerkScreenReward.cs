/*
 * Fills one reward panel from a HordeModeReward: localized gold, fragment and score lines, an icon
 * texture, and a description that shrinks when it wraps past two lines. DisplayNoReward instead
 * hides the icon and value lines and shows the death label. Taps on Button, registered in Start,
 * are passed to OnClick with this panel, so a listener can tell which panel was chosen.
 */
using UnityEngine;
using System;

public class HordePerkScreenReward : MonoBehaviour
{
	public SimpleSprite Icon;
	public SpriteText Description;

	public SpriteText Gold;
	public SpriteText Score;
	public SpriteText Fragments;

	public UIButton3D Button;
	
	public delegate void RewardScreenClick(HordePerkScreenReward Reward);
	public RewardScreenClick OnClick;

	public float NormalTextSize = 0.051f;
	public float SmallTextSize = 0.040f;

	public HordeModeRewardManager.HordeModeReward Reward { get; protected set; }
	
	// Use this for initialization
	public void Start ()
	{
		if(Button != null)
		{
			Button.AddInputDelegate(ButtonDelegate);
		}
	}
	
	public void DisplayReward(HordeModeRewardManager.HordeModeReward Reward)
	{
		this.Reward = Reward;
		
		// Resets to the normal size before measuring, so a size shrunk by an earlier, longer
		// description does not carry over.
		Description.SetCharacterSize(NormalTextSize);
		Description.Text = Reward.Description;
		
		if (Description.NumLines > 2)
		{
			Description.SetCharacterSize(SmallTextSize);
		}
		Gold.Text = String.Format(SyberioLocalizationManager.SLocalizeString("#REWARD_GOLD_LABEL#"), BSUtil.FormatGoldValue(Reward.GoldReward, true));
		
		// Exactly one fragment uses the singular label. Zero, two or a negative count use the
		// plural label, and three or more are shown as stones.
		if( Reward.FragmentReward == 1)
		{
			Fragments.Text = string.Format( SyberioLocalizationManager.SLocalizeString( "#REWARD_FRAGMENT_LABEL#" ), Reward.FragmentReward );
		}else if ( Reward.FragmentReward < 3 )
		{
			Fragments.Text = string.Format( SyberioLocalizationManager.SLocalizeString( "#REWARD_FRAGMENTS_LABEL#" ), Reward.FragmentReward );
		}else
		{
			// Integer division drops the remainder, so 7 fragments show as 2 stones.
			int stoneReward = Reward.FragmentReward / 3 ;
			Fragments.Text = string.Format(SyberioLocalizationManager.SLocalizeString("#REWARD_STONES_LABEL#"),  BSUtil.FormatSpiritStoneValue(stoneReward, true));
		}
		Score.Text = string.Format(SyberioLocalizationManager.SLocalizeString("#REWARD_SCORE_LABEL#"), Reward.ScoreReward);
		
		Icon.renderer.material.mainTexture = Reward.Image;
		Icon.SetUVs(new Rect(0, 0, 1, 1));
	}
	
	public void DisplayNoReward()
	{
		Icon.gameObject.SetActiveRecursively(false);
		Score.gameObject.SetActiveRecursively(false);
		Fragments.gameObject.SetActiveRecursively(false);
		Gold.gameObject.SetActiveRecursively(false);
		
		
		Description.SetCharacterSize(NormalTextSize);
		Description.Text = SyberioLocalizationManager.SLocalizeString("#REWARD_DEATH_LABEL#");
	}
	
	private void ButtonDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		}
	}
}
