/*
 * Keeps a ranged enemy idle for a randomized wait, then runs it to FirePosition and hands over to
 * aggressive once it stops. Moving records that this state issued the run. A stop after RunTo
 * therefore means the move has ended, while finding the actor already moving without a run of its
 * own sends it to defensive.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class AIRangedNeutral : AISNeutral
{
    bool Moving;

    float NeutralWaitTime;

    public AIRangedNeutral()
    {
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);

        RangedAI rai = (RangedAI)ai;

        Moving = false;
        // With the defaults (neutralWaitTime 3, neutralWaitTimeVariance 1), the wait lasts 3 to 4
        // seconds.
        NeutralWaitTime = Time.time + rai.neutralWaitTime + Random.value * rai.neutralWaitTimeVariance;
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        if (Time.time >= NeutralWaitTime)
        {
            // The base result is discarded; after the wait, only the transitions below can request
            // a change.
            base.OnUpdate(ai);

            if (!ai.ctrl.isMoving)
            {
                if (!Moving)
                {
                    RangedAI rai = (RangedAI)ai;

                    ai.ctrl.RunTo(rai.FirePosition);

                    Moving = true;
                }
                else
                {
                    Moving = false;

                    desiredState = "aggressive";

                    return true;
                }
            }
            else
            {
                if (!Moving)
                {
                    desiredState = "defensive";

                    return true;
                }
            }
        }

        // Before the wait ends, nothing runs and no change is requested.
        return false;
    }

    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);
    }
}
