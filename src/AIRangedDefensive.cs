/*
 * Runs a ranged enemy's defensive phase. On entry it rolls whether to retreat, with a higher
 * chance the further health is below 75% of max. If a retreat is planned, it waits a random delay,
 * ignoring everything else, and then requests the retreat state. Otherwise it requests neutral
 * when pushed off FirePosition, or aggressive when a retreating or hurt ally wins a response roll.
 * Failing both, it returns the base defensive result.
 */
using UnityEngine;

public class AIRangedDefensive : AISDefensive
{
    float timeToRetreat;
    float lastRetreatResponseTime;

    public AIRangedDefensive()
    {
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);

        RangedAI rai = (RangedAI)ai;
        
        float retreatChance = rai.retreatChance;

        // This is 75% of max health. Example: MaxHealth 20 gives 15. At CurHealth 9, the missing
        // share is (15 - 9) / 15 = 0.4, adding 0.2, so the default 0.15 becomes 0.35. At zero
        // health the bonus reaches 0.5.
        float maxHealthHalfReach = ai.ctrl.MaxHealth * .75f;

        if (ai.ctrl.CurHealth < maxHealthHalfReach)
        {
            float missingHealthChunk = (maxHealthHalfReach - ai.ctrl.CurHealth) / maxHealthHalfReach;
            retreatChance += missingHealthChunk * .5f;
        }

        if (Random.value < retreatChance)
        {
            // The retreat fires between 0 and attackMinTime seconds after entry; -1 marks that no
            // retreat is planned.
            timeToRetreat = Time.time + (rai.attackMinTime * Random.value);
        }
        else
        {
            timeToRetreat = -1;
        }

        lastRetreatResponseTime = -1f;
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        bool needsToChangeStates = base.OnUpdate(ai);

        // While a retreat is pending, this returns false until it is due, which suppresses the
        // base result and every later check.
        if (timeToRetreat > 0)
        {
            if (Time.time >= timeToRetreat)
            {
                desiredState = "retreat";

                return true;
            }
            else
            {
                return false;
            }
        }

        RangedAI rai = (RangedAI)ai;
        Vector3 distVec = ai.ctrl.transform.position - rai.FirePosition;

        // Requests neutral once the squared distance from FirePosition exceeds footprintRadius ×
        // footprintMoveStartPercent.
        if (distVec.sqrMagnitude > ai.ctrl.footprintRadius * ai.ctrl.footprintMoveStartPercent - float.Epsilon)
        {
            desiredState = "neutral";

            return true;
        }

        // Uses the same cooldown and per-ally roll as the aggressive state, but a success switches
        // to aggressive instead of throwing from here.
        if (lastRetreatResponseTime + rai.retreatResponseTime < Time.time)
        {
            BsCombatController curCombat = ai.ctrl.currentCombatController;
            if (curCombat != null)
            {
                foreach (BsSceneStateController.StateControllerActor aic in curCombat.enemies)
                {
                    EnemyController gutts = (EnemyController)aic.ActorController;

                    if (gutts.CurrentAI.curStateName == "retreat" || gutts.CurrentAI.accumulatedDamage > rai.damageAngryThreshold)
                    {
                        if (Random.value < rai.retreatResponseChance)
                        {
                            lastRetreatResponseTime = Time.time;
                            desiredState = "aggressive";

                            return true;
                        }
                    }
                }
            }
        }

        return needsToChangeStates;
    }
}
