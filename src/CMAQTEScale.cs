using UnityEngine;

// CMAQTEScale - Changes the scale of the actor for qtes
public class CMAQTEScale : CombatMoveAction
{
	public CMAQTEScale()
	{
	}

	/// <summary>
	/// Applies the QTE scale only to actors set up for it.
	/// </summary>
	public override float Start( ActorController ctrl )
	{	if (ctrl.qteParameters.shouldScaleForQTE)
		  ctrl.qteParameters.meshToScale.transform.localScale = ctrl.qteParameters.QTEScale;

	  return base.Start( ctrl );
	}
}
