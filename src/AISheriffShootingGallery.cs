/*
 * Runs the minigunning AI state, which forces the controller's animation state of the same name on
 * entry. The state holds until the controller is not a SheriffController in cabal combat. Leaving
 * marks the sheriff as a valid target again, which ASSheriffMinigunning sets false on each of its
 * updates.
 */
using UnityEngine;

public class AISheriffShootingGallery : AIState
{

    public AISheriffShootingGallery()
    {
        stateName = "minigunning";
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);
        ai.ctrl.stateCatalog.ForceStateChange("minigunning");
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        SheriffController sheriff = ai.ctrl as SheriffController;
        if (sheriff == null || !sheriff.inCabalCombat)
        {
            return true; //Out
        }
        return false;
    }


    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);
		ai.ctrl.isValidTarget = true;
    }


}
