using UnityEngine;

// Toggle animation culling like updateWhenOffscreen on selected characters
public class CMAToggleAnimationCulling : CombatMoveAction
{
	private bool	resetAfter;		// Resets to opposite of specified value when move ends
	private bool	enable;			// Culling should be enabled or not

	public CMAToggleAnimationCulling(bool enable, bool resetAtMoveEnd = false)
	{
		this.enable		= enable;
		this.resetAfter	= resetAtMoveEnd;
	}

	public override float Start(ActorController ctrl)
	{
		if(ctrl.SkinnedRenderers != null)
		{
			// updateWhenOffscreen is the inverse of culling: enable=true stops off-screen skinning
			// updates.
			foreach(SkinnedMeshRenderer renderer in ctrl.SkinnedRenderers)
				renderer.updateWhenOffscreen = !enable;
		}
		return base.Start (ctrl);
	}

	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		base.OnMoveEnded(ctrl, naturalEnd);
		// Only when resetAfter is set; restoring writes updateWhenOffscreen = enable, the opposite
		// of what Start applied.
		if(resetAfter && ctrl.SkinnedRenderers != null)
		{
			foreach(SkinnedMeshRenderer renderer in ctrl.SkinnedRenderers)
				renderer.updateWhenOffscreen = enable;
		}
	}
}
