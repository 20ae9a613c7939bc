using UnityEngine;

/// <summary>
/// Plays the press feedback of a HUD button: the button pops down and springs back to its size,
/// and the FlashFade on the same object (if any) flashes. Works in real time, so it also plays
/// while the game is paused.
/// </summary>
public class ButtonPressAnimator : MonoBehaviour
{
	/// <summary>Scale the button drops to, as a fraction of its rest scale.</summary>
	public float pressedScale = 0.8f;

	/// <summary>Seconds to spring back to the rest scale.</summary>
	public float time = 0.25f;

	private Vector3 restScale;
	private bool restScaleKnown;

	private void Awake()
	{
		StoreRestScale();
	}

	public void Animate()
	{
		StoreRestScale();

		// A press during the previous animation restarts it from the rest scale.
		iTween.Stop(gameObject, false);
		transform.localScale = restScale * pressedScale;
		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", restScale,
			"time", time,
			"easetype", TweenArgs.EaseType.easeOutBack,
			"ignoretimescale", true));

		FlashFade flash = GetComponent<FlashFade>();
		if (flash != null)
		{
			flash.PlayFade(time);
		}
	}

	private void StoreRestScale()
	{
		if (!restScaleKnown)
		{
			restScale = transform.localScale;
			restScaleKnown = true;
		}
	}
}
