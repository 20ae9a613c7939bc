// Stand-in for Interpolate (easing helper script): EaseType and Ease(EaseType) returning the named ease as a Function.
using System;

/// <summary>Named ease curves as functions of (start, distance, elapsedTime, duration).</summary>
public static class Interpolate
{
	public enum EaseType
	{
		Linear,
		EaseInQuad, EaseOutQuad, EaseInOutQuad,
		EaseInCubic, EaseOutCubic, EaseInOutCubic,
		EaseInQuart, EaseOutQuart, EaseInOutQuart,
		EaseInQuint, EaseOutQuint, EaseInOutQuint,
		EaseInSine, EaseOutSine, EaseInOutSine,
		EaseInExpo, EaseOutExpo, EaseInOutExpo,
		EaseInCirc, EaseOutCirc, EaseInOutCirc
	}

	/// <summary>
	/// The value at <paramref name="elapsedTime"/> of a change of <paramref name="distance"/> from
	/// <paramref name="start"/> lasting <paramref name="duration"/>; the elapsed time is clamped to
	/// the duration, so past the end the value stays at start + distance.
	/// </summary>
	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type)
	{
		if (type == EaseType.Linear)
		{
			return Linear;
		}
		// "EaseInQuad" is the curve named "easeInQuad".
		string name = type.ToString();
		string curve = char.ToLowerInvariant(name[0]) + name.Substring(1);
		return (start, distance, elapsedTime, duration) => start + distance * EaseCurves.Evaluate(curve, Fraction(elapsedTime, duration));
	}

	static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		return start + distance * Fraction(elapsedTime, duration);
	}

	static float Fraction(float elapsedTime, float duration)
	{
		if (duration <= 0f)
		{
			return 1f;
		}
		float t = elapsedTime / duration;
		return t < 0f ? 0f : (t > 1f ? 1f : t);
	}
}
