/*
 * Animates a UI button when its configured input event fires. OnEnable registers the input
 * delegate and resets scales, and OnDisable unregisters it. Each press starts AnimButtonPress,
 * which clears isAnimating once its real-time wait ends. All tweens ignore time scale, so they
 * still play while the game is paused. SetColor tints the sprites and texts found under the
 * object.
 */
using UnityEngine;
using System.Collections;

public class BsUIPauseButton : MonoBehaviour
{
	public	UIButton				button;
	public	SpriteText				label;
	[HideInInspector]public	GameObject				icon;
	public	string					targetScene;
	public	bool					isAnimating;

	public	bool					isPauseNavButton = false;

	private void OnEnable()
	{		
		button.AddInputDelegate(OnButtonPressed);

		// The icon is hidden from the Inspector and found as the child named "Icon" under the
		// button.
		if(icon == null)
		{
			icon = button.transform.FindChild("Icon").gameObject;
		}

		// Resetting both scales keeps a tween cut short by disabling from leaving the button
		// shrunk.
		icon.transform.localScale = Vector3.one;
		button.transform.localScale = Vector3.one;
	}

	private void OnDisable()
	{
		button.RemoveInputDelegate(OnButtonPressed);
	}

	private void OnButtonPressed(ref POINTER_INFO ptr)
	{
		// Only the event the button itself uses to invoke starts the animation.
		if(ptr.evt == button.whenToInvoke)
		{
			isAnimating = true;
			StartCoroutine(AnimButtonPress());
		}
	}

	public virtual IEnumerator AnimButtonPress()
	{


		if (isPauseNavButton) 
		{
			//prime on first half, tween the latter
			button.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			// Waits for any tween already on the button before easing it back from 0.8 to full
			// size.
			yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(button.gameObject));
			iTween.ScaleTo(button.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.2f, "easetype", TweenArgs.EaseType.easeOutBack, "ignoretimescale", true));

			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
			isAnimating = false;
		}
		else
		{
			if(icon != null)
			{
				iTween.PunchScale(icon, iTween.Hash("amount", new Vector3(0.4f, 0.4f, 0.4f), "time", 1.5f, "ignoretimescale", true));
			}
			else
			{
				Debug.LogError("Could not find the icon");
			}
			iTween.PunchScale(button.gameObject, iTween.Hash("amount", new Vector3(-0.2f, -0.2f, -0.2f), "time", 1.5f, "ignoretimescale", true));

			// 1.55 s outlasts the 1.5 s punches, so isAnimating clears only after they end.
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1.55f));
			isAnimating = false;
		}
	}

	public void SetColor(Color c)
	{
		SpriteRoot[] sprs = GetComponentsInChildren<SpriteRoot>();
		foreach(SpriteRoot spr in sprs)
		{
			spr.SetColor(c);
		}

		SpriteText[] texts = GetComponentsInChildren<SpriteText>();
		foreach(SpriteText text in texts)
		{
			text.SetColor(c);
		}

	}
}
