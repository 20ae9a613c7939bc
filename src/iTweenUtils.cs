using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers around iTween: waiting for an object's tweens, looking a tween up by name, and the
/// iTween calls that take a TweenArgs instead of a Hash (iTween.MoveTo(target, args) ...).
/// </summary>
public static class iTweenUtils
{
	/// <summary>
	/// Coroutine that returns once the object has no tween waiting or running (or is gone).
	/// </summary>
	public static IEnumerator WaitForTweenFinish(GameObject target)
	{
		while (target != null)
		{
			iTween tweens = target.GetComponent<iTween>();
			if (tweens == null || !tweens.HasRunningTweens())
			{
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// True while a tween started with this "name" is waiting or running on the object.
	/// </summary>
	public static bool HasTweenByName(GameObject target, string tweenName)
	{
		if (target == null)
		{
			return false;
		}
		iTween tweens = target.GetComponent<iTween>();
		return tweens != null && tweens.HasRunningTweens(tweenName);
	}

	extension(iTween)
	{
		public static void MoveTo(GameObject target, TweenArgs args)
		{
			iTween.MoveTo(target, args.ToHash());
		}

		public static void MoveFrom(GameObject target, TweenArgs args)
		{
			iTween.MoveFrom(target, args.ToHash());
		}

		public static void ScaleTo(GameObject target, TweenArgs args)
		{
			iTween.ScaleTo(target, args.ToHash());
		}

		public static void RotateTo(GameObject target, TweenArgs args)
		{
			iTween.RotateTo(target, args.ToHash());
		}

		public static void RotateBy(GameObject target, TweenArgs args)
		{
			iTween.RotateBy(target, args.ToHash());
		}

		public static void FadeTo(GameObject target, TweenArgs args)
		{
			iTween.FadeTo(target, args.ToHash());
		}
	}
}
