using UnityEngine;

// Display subtitle (Dialogue.txt) for a certain duration
public class CMASubtitle : CombatMoveAction
{
	protected float duration;
	protected string subtitle;		// Subtitle Text Container

	public CMASubtitle(float duration, string subtitle)
	{
		this.duration = duration;
		this.subtitle = subtitle;
	}
	
	public override float Start (ActorController ctrl)
	{
		// The base return value is discarded; the action length is the subtitle duration instead.
		base.Start (ctrl);
		if(BsSubtitleHUD.InstanceExists)
		{	// Data based subtitle
			BsSubtitleHUD.Instance.ShowSubtitle(subtitle, -1f);
			// This becomes the action length, so Update's t reaches 1 after duration seconds.
			return duration;
		}
		
		// Zero length makes the action end on its first update when no HUD exists.
		return 0.0f;
	}
	
	public override bool Update (ActorController ctrl, float t)
	{
		// Hides on the same update that ends the action; a subtitle cut short by move end is not
		// hidden here.
		bool	bDone = (t >= 1.0f);
		// Deactivate subtitle once done
		if(bDone && BsSubtitleHUD.InstanceExists)	
			BsSubtitleHUD.Instance.HideSubtitle();
		
		return bDone;
	}
}
