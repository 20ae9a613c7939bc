/*
 * Drives the sheriff's aggressive AI state. Entering sets the attackDissuasionFactor of each
 * living corrupted companion to 0.4, and leaving sets it back to 0. Each update with a target (and
 * lurkWhenAggressive set) picks an attack style and maxAttackDistance from the distance band the
 * target is in. At most once every 3 seconds, while attacking and with at least one companion
 * alive, it may hand over to the defensive state.
 */
using UnityEngine;

public class AISheriffAggro : AISAggressive
{
    /// <summary>
    /// Earliest time of the next defensive check; set to the entry time, so the first check can
    /// happen on the first later update.
    /// </summary>
    private float NextDefensiveTime;
    public override void OnEnter(EnemyAI ai)
    {

        base.OnEnter(ai);
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = 0.4f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = 0.4f;
        }
        NextDefensiveTime = Time.time;
    }

    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = 0f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = 0f;
        }
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        //See if we should move into an attack
        CheckTarget(ai);
        // Without a target, or when lurking is off, the inherited aggressive behaviour runs
        // unchanged and no sheriff style is chosen.
        if (curTarget == null || !ai.lurkWhenAggressive)
        {
            return base.OnUpdate(ai);
        }

        Vector3 pos = ai.transform.position;
        Vector3 targetPos = curTarget.transform.position;
        Vector3 diffPos = (targetPos - pos);
        float distance = diffPos.magnitude;

        //Attack Selector
        SheriffAI Sheriff = (SheriffAI)ai;

        // Both leap bands use exclusive bounds. Distances in the gap between bands, on a bound, or
        // beyond leap2MaxDist all fall to the close-range branch below.
        if (distance > Sheriff.leap1MinDist && distance < Sheriff.leap1MaxDist)
        {
            maxAttackDistance = Sheriff.leap1MaxDist;
            Sheriff.attackStyle = "leap1";
        }
        else if (distance > Sheriff.leap2MinDist && distance < Sheriff.leap2MaxDist)
        {
            maxAttackDistance = Sheriff.leap2MaxDist;
            // Random.Range with ints excludes the upper bound, giving 0 to 4: leapcombo1 2/5,
            // leapcombo2 2/5, leap2 1/5.
            switch (UnityEngine.Random.Range(0, 5))
            {
                case 0:
                case 1:
                    ai.attackStyle = "leapcombo1";
                    break;
                case 2:
                case 3:
                    ai.attackStyle = "leapcombo2";
                    break;
                default:
                    ai.attackStyle = "leap2";
                    break;
            }
        }
        else
        {
            maxAttackDistance = Sheriff.leap1MinDist;
            // Values 0 to 9: lightcombo1 30%, lightcombo2 30%, and L1, L2, R1 and R2 10% each.
            switch (UnityEngine.Random.Range(0, 10))
            {
                case 0:
                case 1:
                case 2:
                    ai.attackStyle = "lightcombo1";
                    break;
                case 3:
                case 4:
                case 5:
                    ai.attackStyle = "lightcombo2";
                    break;
                case 6:
                    ai.attackStyle = "L1";
                    break;
                case 7:
                    ai.attackStyle = "L2";
                    break;
                case 8:
                    ai.attackStyle = "R1";
                    break;
                default:
                    ai.attackStyle = "R2";
                    break;
            }
        }
        if (Time.time > NextDefensiveTime)
        {
            if (ai.ctrl.isAttacking)
            {
                // True while at least one companion is still alive.
                if (!Sheriff.Corrupted1Death || !Sheriff.Corrupted2Death)
                {
                    // For example, with aggressiveStayChance 0.7 a target inside attackDistance
                    // still sends the sheriff defensive 30% of the time.
                    if (distance > Sheriff.attackDistance || UnityEngine.Random.value > Sheriff.aggressiveStayChance)
                    {
                        desiredState = "defensive";
                        // The base update still runs this frame, but its result is dropped so the
                        // state change is reported.
                        base.OnUpdate(ai);
                        return true;
                    }
                }
            }
            // Reached only when no switch happened, which limits the check to once per 3 seconds.
            NextDefensiveTime = Time.time + 3f;
        }

        return base.OnUpdate(ai);
    }


    public override float GetDefensiveStateChance(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;

        // Below rageThreshold with a companion alive, adds (threshold - rage) / threshold clamped
        // to 0 to 0.6. For example, threshold 100 and rage 70 adds 0.3, and rage 25 gives 0.75,
        // which clamps to 0.6. Otherwise subtracts 0.2.
        float chance = base.GetDefensiveStateChance(ai);
        if (Sheriff.rage < Sheriff.rageThreshold)
        {
            if (!Sheriff.Corrupted1Death || !Sheriff.Corrupted2Death)
            {
                chance += Mathf.Clamp((Sheriff.rageThreshold - Sheriff.rage) / Sheriff.rageThreshold, 0f, 0.6f);
            }
            else
            {
                chance -= 0.2f;
            }
        }
        else
        {
            chance -= 0.2f;
        }
        return chance;
    }

}   
