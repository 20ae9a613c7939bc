using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extensions on EZGUI panels.
/// </summary>
public static class SyberioEZGuiExtensions
{
	public const string BringInForwardTransition = "Bring In Forward";
	public const string DismissForwardTransition = "Dismiss Forward";

	/// <summary>
	/// Brings the panel in at once: its "Bring In Forward" transition is played with every
	/// animation duration set to 0, and the durations are put back afterwards.
	/// </summary>
	public static void BringInImmediate( this UIPanel panel )
	{
		if ( panel == null )
		{
			return;
		}

		List<float> oldDurations = ZeroDurations( panel, BringInForwardTransition );
		panel.BringIn();
		RestoreDurations( panel, BringInForwardTransition, oldDurations );
	}

	/// <summary>
	/// Dismisses the panel at once, through its "Dismiss Forward" transition played with zero
	/// durations.
	/// </summary>
	public static void DismissImmediate( this UIPanel panel )
	{
		if ( panel == null )
		{
			return;
		}

		List<float> oldDurations = ZeroDurations( panel, DismissForwardTransition );
		panel.Dismiss();
		RestoreDurations( panel, DismissForwardTransition, oldDurations );
	}

	private static List<float> ZeroDurations( UIPanel panel, string transitionName )
	{
		List<float> oldDurations = new List<float>();
		EZTransition transition = panel.GetTransition( transitionName );
		if ( transition != null && transition.animParams != null )
		{
			foreach ( AnimParams param in transition.animParams )
			{
				oldDurations.Add( param.duration );
				param.duration = 0.0f;
			}
		}
		return oldDurations;
	}

	private static void RestoreDurations( UIPanel panel, string transitionName, List<float> oldDurations )
	{
		EZTransition transition = panel.GetTransition( transitionName );
		if ( transition == null || transition.animParams == null )
		{
			return;
		}

		int i = 0;
		foreach ( AnimParams param in transition.animParams )
		{
			if ( i >= oldDurations.Count )
			{
				break;
			}
			param.duration = oldDurations[i];
			++i;
		}
	}
}
