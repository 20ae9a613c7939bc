/*
 * Starts the allies-attack combat move. Each companion that is alive and has both a controller and
 * an AI is pointed at the sheriff's current target, given freeAttack, and has its AI enabled. Base
 * Start supplies the return value.
 */
using UnityEngine;

public class CMASheriffAlliesAttack : CombatMoveAction
{

    public CMASheriffAlliesAttack()
    {
    }

    public override float Start(ActorController ctrl)
    {
        SheriffAI Sheriff = (SheriffAI)((EnemyController)ctrl).CurrentAI;

        if (!Sheriff.Corrupted1Death && Sheriff.Corrupted1 != null && Sheriff.Corrupted1AI != null)
        {
            Sheriff.Corrupted1.SetTarget(Sheriff.ctrl.curTarget);
            Sheriff.Corrupted1AI.freeAttack = true;
            Sheriff.Corrupted1AI.enabled = true;
        }

        if (!Sheriff.Corrupted2Death && Sheriff.Corrupted2 != null && Sheriff.Corrupted2AI != null)
        {
            Sheriff.Corrupted2.SetTarget(Sheriff.ctrl.curTarget);
            Sheriff.Corrupted2AI.freeAttack = true;
            Sheriff.Corrupted2AI.enabled = true;
        }


        return base.Start(ctrl);
    }
}
