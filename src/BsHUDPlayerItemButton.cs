using UnityEngine;
using System.Collections;

public class BsHUDPlayerItemButton : MonoBehaviour
{
	//Statics
	public const string ANIM_CARD_BOUNCE = "BsHUDPlayerItemBtn_AnimItemBounce";
	public const string ANIM_SHOW = "BsHUDPlayerItemBtn_AnimShow";

	/// <summary>
	/// Controls all the parent display library of the card button
	/// </summary>
	[HideInInspector]
	public bool isVisible;
	/// <summary>
	/// Controls the state of the card graphic
	/// </summary>
	[HideInInspector]
	public bool isCardButtonActive;

	public PackedSprite itemGraphic;
	public UIButton3D itemButton;
	public PackedSprite background;
	public PackedSprite foreground;
	public GameObject clampsParent;
	public bool controlIsEnabled;
	private bool showingOpen;
	// add the button press animator
	public ButtonPressAnimator buttonPressAnimator;

	#region Event Handlers

	/// <summary>
	/// Plays Some feedback
	/// </summary>
	private void OnEnable()
	{
		OnShowFromHidden();
	}

	/// <summary>
	/// CLeans up our tweens
	/// </summary>
	private void OnDisable()
	{
		// The string form of StopCoroutine only stops coroutines that were started by name, which
		// is why OnShowFromHidden uses the string.
		StopCoroutine("TransShowFromHidden");
		iTween.StopByName(ANIM_SHOW);
		
		// if we are disabling while we are disappearing, then set
		// our target scales to be equivalent to the shown scales.
		if (null != clampsParent)
		{
			// Leaves the clamps at their start-of-show scale so a later enable does not begin from
			// a half-finished tween.
			clampsParent.transform.localScale = new Vector3(1.1f,1.1f,1.1f);
		}
	}
	#endregion

	private void OnShowFromHidden()
	{
		controlIsEnabled = true;
		StartCoroutine("TransShowFromHidden");
	}

	private IEnumerator TransShowFromHidden()
	{
		// Waits a frame after enabling before it resets scales and starts the punch tweens.
		yield return null;
		background.transform.localScale = new Vector3(0,0,0);
		clampsParent.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		background.Hide(false);
		// Both tweens share ANIM_SHOW, so a single StopByName in OnDisable stops the pair.
		iTween.ScaleTo(background.gameObject, iTween.Hash("name", ANIM_SHOW, "scale", Vector3.one, "time", .20f, "ignoretimescale", true, "islocal", true, "easetype", TweenArgs.EaseType.punch));
		iTween.ScaleTo(clampsParent.gameObject, iTween.Hash("name", ANIM_SHOW, "scale", Vector3.one, "time", .25f, "ignoretimescale", true, "islocal", true, "easetype", TweenArgs.EaseType.punch));

		yield return null;
	}

	#region Event Handlers

	/// <summary>
	/// Update
	/// </summary>
	private void Update()
	{
		// handle our item button state based on our visibility
		if (showingOpen)
		{
			// Polls each frame so the graphic follows inventory changes made from elsewhere, not
			// just taps on this button.
			if (!BsInventory.InstanceExists || BsInventory.Instance.CurrentState != BsInventory.State.Items)
			{
				if (null != itemGraphic) itemGraphic.PlayAnim("Inactive");
				showingOpen = false;
			}
		}
		else
		{
			if (BsInventory.InstanceExists && BsInventory.Instance.CurrentState == BsInventory.State.Items)
			{
				if (null != itemGraphic) itemGraphic.PlayAnim("Active");
				showingOpen = true;
			}
		}
	}

	/// <summary>
	/// Event triggered when the button is clicked
	/// </summary>
	public void OnItemBtnClick()
	{
		PlayerController player = PlayerController.Instance;
		if (player.isAlive && BsInventory.InstanceExists)
		{
			// do we have our input enabled or is our inventory showing
			if (player.InputEnabled || BsInventory.Instance.IsVisible)
			{
				BsInventory inventory = BsInventory.Instance;
	            // animate our item button to indicate our press
	             if (null!=buttonPressAnimator)
	             {
	                    buttonPressAnimator.Animate();
	             }
				 
				// if we are visible, and we are in item mode, then hide us
				if (inventory.IsVisible && inventory.CurrentState == BsInventory.State.Items)
				{
					inventory.Hide(false);
					itemGraphic.PlayAnim("Inactive");
					showingOpen = false;
				}
				// else show us
				else
				{
					BSAnalyticsAgent.Instance.LogEvent("Show Item Tray", "UI", "Show", "HUD", null);
					inventory.ShowItems(null);
					itemGraphic.PlayAnim("Active");
					showingOpen = true;
				}
			}
		}
	}
	#endregion
}
