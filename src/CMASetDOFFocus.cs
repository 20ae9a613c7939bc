/*
 * Changes depth-of-field focus when the action starts and restores the earlier focus when the
 * whole move ends, each only if the post-FX manager exists and DOF is enabled.
 */
using UnityEngine;

// Set DOF Focus data as action
public class CMASetDOFFocus : CombatMoveAction
{
	private		float		FocalLength;
	private		float		FocalDistance;
	private		float		InSpeed;
	private		float		OutSpeed;
	
	// Store previous data for restore later
	private		float		PrevFocalLength;
	private		float		PrevFocalDistance;
	
	public CMASetDOFFocus(float FocalLength, float FocalDistance, float inSpeed = 0f, float outSpeed = 0.5f)
	{
		this.FocalLength	= FocalLength;
		this.FocalDistance	= FocalDistance;
		this.InSpeed		= inSpeed;
		this.OutSpeed		= outSpeed;
	}
	
	public override float Start(ActorController ctrl)
	{
		// Save previous focal data and set new one
		if(SyberioExplicitSingletonComponent<SyberioPostFXManager>.InstanceExists)
		{
			SyberioPostFXManager	FXManager = SyberioPostFXManager.Instance;
			if(FXManager.DOFEnabled)
			{
				// A negative target means no transition is pending, so the current value is saved;
				// otherwise the pending target is kept.
				PrevFocalDistance	= FXManager.DOFTargetFocus >= 0.0f ? FXManager.DOFTargetFocus : FXManager.DOFFocus;
				PrevFocalLength		= FXManager.DOFTargetRange >= 0.0f ? FXManager.DOFTargetRange : FXManager.DOFRange;
				FXManager.DOFSetNewFocalData(FocalDistance, FocalLength, InSpeed, -1);
			}
		}
		return base.Start(ctrl);
	}
	
	/// <summary>
	/// Runs when the move ends rather than when this action ends, so the new focus holds for the
	/// rest of the move.
	/// </summary>
	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		base.OnMoveEnded (ctrl, naturalEnd);
		if(SyberioExplicitSingletonComponent<SyberioPostFXManager>.InstanceExists)
		{
			SyberioPostFXManager	FXManager = SyberioPostFXManager.Instance;
			if(FXManager.DOFEnabled)
				FXManager.DOFSetNewFocalData(PrevFocalDistance, PrevFocalLength, OutSpeed, -1);
		}
	}
}
