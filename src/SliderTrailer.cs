using UnityEngine;

/// <summary>
/// A HUD bar made of two progress bars: the front bar jumps to the new value at once, and the rear
/// bar trails after it, so a loss shows as a strip that drains away behind the front bar (the same
/// "slippy" trail as BsPlayerBarHandler's damage bar). The owning HUD sets the bars' length with
/// SetSize and feeds values from 0 to 1.
/// </summary>
public class SliderTrailer : MonoBehaviour
{
	/// <summary>Bar that shows the value at once.</summary>
	public UIProgressBar sliderFront;

	/// <summary>Bar that trails toward the value.</summary>
	public UIProgressBar sliderRear;

	/// <summary>Slowest and fastest trail speed, in bar fractions per second.</summary>
	public float TrailMinMoveSpeed = 0.05f;
	public float TrailMaxMoveSpeed = 0.3f;

	/// <summary>Seconds the rear bar holds still after a change before it starts to trail.</summary>
	public float TrailDelay = 0.25f;

	/// <summary>The value the front bar shows.</summary>
	public float currentVal = 1.0f;

	private float trailVal = 1.0f;
	private float trailStartTime;
	private float lastRealTime;

	public float Value
	{
		get { return currentVal; }
	}

	/// <summary>
	/// Sets the bar's value (clamped to 0..1). Instant moves the rear bar along with the front one;
	/// otherwise the rear bar keeps its place and trails after a short delay.
	/// </summary>
	public void SetValue(float value, bool instant)
	{
		currentVal = Mathf.Clamp01(value);

		if (instant)
		{
			trailVal = currentVal;
		}
		else
		{
			// Keep the rear bar behind the front one: it shows the lost part of a drop, and never
			// runs ahead of a rise.
			if (trailVal < currentVal)
			{
				trailVal = currentVal;
			}
			trailStartTime = Time.realtimeSinceStartup + TrailDelay;
		}

		ApplyValues();
	}

	private void OnEnable()
	{
		lastRealTime = Time.realtimeSinceStartup;
		ApplyValues();
	}

	private void Update()
	{
		// Real time, so the bar still drains while the game is paused or slowed.
		float now = Time.realtimeSinceStartup;
		float deltaTime = now - lastRealTime;
		lastRealTime = now;

		if (trailVal != currentVal && now >= trailStartTime)
		{
			trailVal = GetTrailValue(trailVal, currentVal, deltaTime);
			ApplyValues();
		}
	}

	/// <summary>
	/// Moves toward the target by the squared distance, kept between the slowest and fastest speed;
	/// snaps once within one slowest step.
	/// </summary>
	private float GetTrailValue(float cur, float target, float deltaTime)
	{
		float maxMove = TrailMaxMoveSpeed * deltaTime;
		float minMove = TrailMinMoveSpeed * deltaTime;

		float dif = target - cur;
		if (Mathf.Abs(dif) <= minMove)
		{
			return target;
		}

		float move = Mathf.Clamp(dif * dif, minMove, maxMove);
		if (target < cur)
		{
			move = -move;
		}
		return Mathf.Clamp01(cur + move);
	}

	private void ApplyValues()
	{
		if (sliderFront != null)
		{
			sliderFront.Value = currentVal;
		}
		if (sliderRear != null)
		{
			sliderRear.Value = trailVal;
		}
	}
}
