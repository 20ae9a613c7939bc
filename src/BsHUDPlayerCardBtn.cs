/*
 * Drives the HUD's technique card button: it plays a scale-in when enabled, keeps
 * isCardButtonActive in step with whether the player can cast a technique, and on click toggles
 * the inventory's technique page. EnableTechniques is the one place that switches the button, its
 * bounce tween and its Active or Inactive animation. Update calls it only when the computed state
 * differs, while UpdateTechniqueButton calls it unconditionally. BsHUDPlayer reads
 * isCardButtonActive and controlIsEnabled for its glow effects.
 */
using UnityEngine;
using System.Collections;

public class BsHUDPlayerCardBtn : MonoBehaviour
{	
	// Button INIT animation names
	public const string ANIM_CARD_BOUNCE = "BsHUDPlayerCardBtn_AnimCardBounce";
	public const string ANIM_STREAK_COUNT = "BsHUDPlayerCardBtn_AnimStreakCount";
	public const string ANIM_SHOW = "BsHUDPlayerCardBtn_AnimShow";	

	
	[HideInInspector]
	public bool isVisible = false;

	[HideInInspector]
	public bool isCardButtonActive = false;
	
	public PackedSprite cardGraphic;
	public UIButton3D cardButton;
	public PackedSprite background;	
	public PackedSprite foreground;
	public GameObject clampsParent;
	public bool controlIsEnabled;
	
	/* Animates the button press */
	public ButtonPressAnimator buttonPressAnimator;
	
	[HideInInspector]
	public int currentStreak = -1;
	
	public int currentStreakCount = -1;
	
	/// <summary>
	/// Has an empty body; BsHUDPlayer calls it on every streak change, but neither streak field is
	/// changed by it.
	/// </summary>
	public void UpdateStreak(int streak)
    {
    }
	
    /// <summary>
    /// Each activation, such as BsHUDPlayer showing the HUD, re-enables control and replays the
    /// show animation.
    /// </summary>
    private void OnEnable()
    {
        OnShowFromHidden();
    }
    
    private void OnDisable()
    {
        StopCoroutine("TransShowFromHidden");
        iTween.StopByName(ANIM_SHOW);
        
        if(null != clampsParent)
        {
            // Leaves the clamps at their start scale of 1.25 if a show tween is cut off part way.
            clampsParent.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        }
    }
    
    private void OnShowFromHidden()
	{	
		controlIsEnabled = true;
		StartCoroutine("TransShowFromHidden");
	}
	
	private IEnumerator TransShowFromHidden()
	{
		yield return null;

		background.transform.localScale = new Vector3(0,0,0);
        clampsParent.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        
		// Both tweens share the name ANIM_SHOW, so OnDisable stops them with one StopByName. They
		// ignore timescale, so they also run while the game is paused.
		iTween.ScaleTo(background.gameObject, iTween.Hash(
			"name", ANIM_SHOW, "scale", Vector3.one, "time", 0.2f, "ignoretimescale", true, "islocal", true, "easetype", TweenArgs.EaseType.easeInOutBack));
			
        iTween.ScaleTo(clampsParent.gameObject, iTween.Hash(
			"name", ANIM_SHOW, "scale", Vector3.one, "time", 0.25f, "ignoretimescale", true, "islocal", true, "easetype", TweenArgs.EaseType.easeInOutBack));

		yield return null;
	}
	
	void Update()
	{
		if(BsInventory.InstanceExists && PlayerController.InstanceExists)
		{
			// canCast includes controlIsEnabled but UpdateTechniqueButton's check does not, so
			// this call can reverse that one on the next frame.
			bool canCast = PlayerController.Instance.CanCastTechnique() && controlIsEnabled;
			if(canCast != isCardButtonActive) 
			{
				EnableTechniques(canCast);	
			}			
		}
	}

	public void UpdateTechniqueButton()
	{
		EnableTechniques((PlayerController.InstanceExists && PlayerController.Instance.CanCastTechnique()));
	}

	private void EnableTechniques(bool tf)
	{
		if(tf)
		{
			/* Bounce the card graphic */
			if(!iTweenUtils.HasTweenByName(cardGraphic.gameObject, ANIM_CARD_BOUNCE))
			{
				iTween.ScaleTo(cardGraphic.gameObject, iTween.Hash(
					"name", ANIM_CARD_BOUNCE,
					"scale", new Vector3(0.8f, 0.8f, 0.8f),
                    "time", 0.5f,
					"looptype", TweenArgs.LoopType.pingPong,
					"easeType", TweenArgs.EaseType.linear
				));
			}
			
			isCardButtonActive = true;
			cardButton.controlIsEnabled = true;
			cardGraphic.PlayAnim("Active");	
		}
		else
		{
			isCardButtonActive = false;
			iTween.StopByName(ANIM_CARD_BOUNCE);
			cardButton.transform.localScale = Vector3.one;
			cardButton.controlIsEnabled = false;
			cardGraphic.PlayAnim("Inactive");			
		}
		
		
	}
 
	public void OnCardBtnClick()
	{
		PlayerController player = PlayerController.Instance;
		// Acts only while the player is alive and the inventory exists, and either player input is
		// enabled or the inventory is already open, which lets the button close the tray.
		if (player.isAlive && BsInventory.InstanceExists == true && (player.InputEnabled == true || BsInventory.Instance.IsVisible == true))
		{
            {
				BsInventory inventory = BsInventory.Instance;

                if (null != buttonPressAnimator)
                {
                    buttonPressAnimator.Animate();
                }

                if (inventory.IsVisible == true && inventory.CurrentState == BsInventory.State.Techniques)
                {
                    inventory.Hide();
                }
                else
                {
					BSAnalyticsAgent.Instance.LogEvent("Show Technique Tray", "UI", "Show", "HUD");
                    BsInventory.Instance.ShowTechniques();
                }
            }
        }
    }
}
