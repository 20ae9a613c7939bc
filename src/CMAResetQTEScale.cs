/*
 * At move start, calls ResetScale on the actor, but only when the actor is set to scale for QTEs.
 */
using UnityEngine;

public class CMAResetQTEScale : CombatMoveAction
{
    public CMAResetQTEScale() { }

    public override float Start( ActorController ctrl )
    {
        if (ctrl.qteParameters.shouldScaleForQTE)
            ctrl.ResetScale();
        return base.Start( ctrl );
    }
}
