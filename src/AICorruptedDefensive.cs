using UnityEngine;

public class AICorruptedDefensive : AISDefensive
{
    public AICorruptedDefensive()
    {
    }

    public override void OnEnter(EnemyAI ai)
    {
        // Selfish mechanic - only relieve stress if you didn't run off screen because a target was out of range.
        if (ai.ctrl.curTarget != null)
        {
            // Damage is reset only when there is a target, so leaving because the target went out
            // of range keeps accumulated stress.
            ai.accumulatedDamage = 0f;

            CorruptedAI corrAI = ai as CorruptedAI;

            // Fear is also released at this time, with the new accumulated damage being 0.
            if(corrAI != null)
            {
                corrAI.fearResponse = false;
            }
        }

        base.OnEnter(ai);
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        if (ai.ctrl.hasTarget && ai.ctrl.curTarget != null)
        {
            ActorController tgtCtrl = ai.ctrl.curTarget.GetComponent<ActorController>();

            if (tgtCtrl != null && tgtCtrl.hasTarget && tgtCtrl.curTarget == ai.ctrl.TargetableInstance 
                                                     && tgtCtrl.isAttacking
                                                     && ai.ctrl.isElite)
            {
                ai.ctrl.wantsToBlock = true;
            }
            else
            {
                ai.ctrl.wantsToBlock = false;
            }
        }
        else
        {
            ai.ctrl.wantsToBlock = false;
        }

        return base.OnUpdate(ai);
    }

    public override void OnLeave(EnemyAI ai)
    {
        CorruptedAI corrAI = ai as CorruptedAI;
        // Assumes a CorruptedAI. Fear is also cleared on leave, so it never outlasts the defensive
        // state.
        corrAI.fearResponse = false;

        ai.ctrl.wantsToBlock = false;

        base.OnLeave(ai);
    }
}
