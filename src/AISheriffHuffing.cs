/*
 * Runs the sheriff's huffing AI state. It marks the controller as huffing and drops its
 * damage-react floor to 0, restoring the saved floor on leave. It then waits a randomized huff
 * time before choosing rallying, aggressive or defensive. Each dead companion raises the odds of
 * rallying.
 */
using UnityEngine;

public class AISheriffHuffing : AIState
{
    public float HuffTimer;
    public int defaultMinDamageReactLevel;

    public AISheriffHuffing()
    {
        stateName = "huffing";
    }

    public override void OnEnter(EnemyAI ai)
    {
        ((SheriffController)ai.ctrl).isHuffing = true;
        SheriffAI Sheriff = (SheriffAI)ai;

        // Absolute end time for the huff, drawn from huffTime with huffTimeVariance.
        HuffTimer = Time.time + BSUtil.ValueWithVariance(Sheriff.huffTime, Sheriff.huffTimeVariance);
        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            // -1 is the lowest companion attackDissuasionFactor set in these states. It is not
            // reset on leave here.
            Sheriff.Corrupted1AI.attackDissuasionFactor = -1f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = -1f;
        }
        // The raging state compares against this to space huffs by huffTimeInterval.
        Sheriff.lastHuffTime = Time.time;
        // Saved before zeroing so OnLeave can restore it, so OnEnter and OnLeave must run in
        // pairs.
        defaultMinDamageReactLevel = ai.ctrl.defaultMinDamageReactLevel;
        ai.ctrl.defaultMinDamageReactLevel = 0;
        base.OnEnter(ai);
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Time.time > HuffTimer)
        {
            // count is 2, 4 or 6 with 0, 1 or 2 dead companions. Range(0, 6) gives 0 to 5, so
            // rallying odds are 2/6, 4/6, or certain when summoning is allowed.
            int count = 2;
            count += (Sheriff.Corrupted1Death) ? 2 : 0;
            count += (Sheriff.Corrupted2Death) ? 2 : 0;
            if (Sheriff.summonsAllies && UnityEngine.Random.Range(0, 6) < count)
            {
                desiredState = "rallying";
            }
            else
            {
                if (Sheriff.Corrupted1Death && Sheriff.Corrupted2Death)
                {
                    desiredState = "aggressive";
                }
                else
                {
                    desiredState = "defensive";
                }
            }
            return true;
        }

        return false;
    }

    public override void OnLeave(EnemyAI ai)
    {
        ((SheriffController)ai.ctrl).isHuffing = false;
        ai.ctrl.defaultMinDamageReactLevel = defaultMinDamageReactLevel;
        base.OnLeave(ai);
    }


}
