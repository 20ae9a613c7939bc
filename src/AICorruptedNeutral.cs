/*
 * Lets elite corrupted enemies in the neutral state decide to block when their target attacks
 * them, at most once for each new last damage index, and clears the block wish on leaving.
 */
using System;
using UnityEngine;

public class AICorruptedNeutral : AISNeutral
{
    public AICorruptedNeutral()
    {
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        CorruptedAI corrAI = ai as CorruptedAI;

        if (corrAI != null && ai.ctrl.hasTarget && ai.ctrl.curTarget != null)
        {
            ActorController tgtCtrl = ai.ctrl.curTarget.GetComponent<ActorController>();

            // The roll succeeds when Random.value exceeds idleBlockChance, so a higher value means
            // fewer blocks.
            if (tgtCtrl != null && tgtCtrl.hasTarget && tgtCtrl.curTarget == ai.ctrl.TargetableInstance
                && tgtCtrl.isAttacking
                && corrAI.lastBlockCheck != ai.ctrl.lastDamageIndex
                && UnityEngine.Random.value > corrAI.idleBlockChance
                && ai.ctrl.isElite)
            {
                ai.ctrl.wantsToBlock = true;
            }
            else
            {
                ai.ctrl.wantsToBlock = false;
            }

            // Recording the index makes the next update fail the check above, so wantsToBlock
            // stays true for a single update per damage index.
            corrAI.lastBlockCheck = ai.ctrl.lastDamageIndex;
        }
        else
        {
            ai.ctrl.wantsToBlock = false;
        }

        return base.OnUpdate(ai);
    }
    public override void OnLeave(EnemyAI ai)
    {
        ai.ctrl.wantsToBlock = false;

        base.OnLeave(ai);
    }
}
