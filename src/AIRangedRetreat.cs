/*
 * Moves a ranged enemy to RetreatPosition while other enemies remain in its combat, dropping its
 * target on the way. On arrival it asks for a new slot, heals a little and returns to neutral.
 * Moving separates the tick that issues RunTo from a later tick where movement has stopped.
 * OnLeave lets the controller change targets again and recomputes whether it can be targeted.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class AIRangedRetreat : AIState
{
    bool Moving;

    public AIRangedRetreat()
    {
        // States are stored and compared by this name; the other ranged states check curStateName
        // against "retreat".
        stateName = "retreat";
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);

        Moving = false;
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        bool needsToChangeStates = base.OnUpdate(ai);

        RangedAI rai = (RangedAI)ai;

        // The last enemy left in the combat, or one outside any combat, does not retreat.
        if (ai.ctrl.currentCombatController == null || ai.ctrl.currentCombatController.enemies.Count == 1)
        {
            desiredState = "aggressive";
            return true;
        }
        
        if (!ai.ctrl.isMoving)
        {
            if (!Moving)
            {
                ai.ctrl.RunTo(rai.RetreatPosition);
                Moving = true;
            }
            else
            {
                Moving = false;

                // Arrival tolerance. If the enemy stopped short, Moving is already reset, so the
                // next stopped tick issues RunTo again.
                if ((ai.ctrl.transform.position - rai.RetreatPosition).magnitude <= ai.ctrl.footprintRadius * ai.ctrl.footprintMoveStartPercent + float.Epsilon)
                {
                    rai.SlotChange();

                    desiredState = "neutral";

                    // Heals only below 75% of max, by a random amount up to min(25% of max, 3).
                    // For example, MaxHealth 8 allows up to 2.
                    if (ai.ctrl.CurHealth < ai.ctrl.MaxHealth * .75f)
                    {
                        ai.ctrl.CurHealth += Random.value * Mathf.Min(ai.ctrl.MaxHealth * .25f, 3f);
                    }

                    return true;
                }
            }
        }
        else
        {
            // Clears the target on every tick of its own run and locks target changes until
            // OnLeave.
            if (Moving)
            {
                ai.ctrl.hasTarget = false;
                ai.ctrl.curTarget = null;
                ai.ctrl.canChangeTarget = false;
            }
            else
            {
                // Movement not started by this state leaves the decision to the base result.
                return needsToChangeStates;
            }
        }

        return false;
    }

    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);

        ai.ctrl.canChangeTarget = true;
        ai.ctrl.isValidTarget = ai.ctrl.isAlive && ai.ctrl.CurHealth > 0f; //can be untargetable again
    }
}
