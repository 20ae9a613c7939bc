/*
 * Opens the subtitle console at start without showing any text, keeps the action alive for the
 * given duration, and closes the console when the action ends.
 */
using UnityEngine;

// Prepare subtitle console, but don't actually display anything until given cue
public class CMAPrepSubtitles : CombatMoveAction
{
	protected float duration;
	
	public CMAPrepSubtitles(float duration)
	{
		this.duration = duration;
	}
	
	public override float Start (ActorController ctrl)
	{
		if(BsSubtitleHUD.InstanceExists)
			BsSubtitleHUD.Instance.StartShowSubtitiles();
		
		base.Start (ctrl);
		// The move adds this to the start offset to find the end time, so t reaches 1 after
		// duration seconds.
		return duration;
	}
	
	public override bool Update (ActorController ctrl, float t)
	{
		return (t >= 1.0f);
	}
	
	public override void End (ActorController ctrl, bool naturalEnd)
	{
		base.End (ctrl, naturalEnd);
		
		if(BsSubtitleHUD.InstanceExists)
			BsSubtitleHUD.Instance.EndShowSubtitles();
	}
}
