/*
 * Runs the corrupted enemy's aggressive state: each update picks an attack style and maximum
 * attack distance from how far the target is, and sets whether the controller wants to block. On a
 * timer it also sums damage across living corrupted allies to decide whether the whole group
 * becomes fearful. OnEnter copies the respect list and schedules the first damage check, and each
 * check schedules the next. Almost every path ends in the base aggressive update; one fear path
 * forces the defensive state instead.
 */
using System;
using System.Linq;
using UnityEngine;

public class AICorruptedAggro : AISAggressive
{
    /// <summary>
    /// Time of the next group damage check, set on entering the state and again each time a check
    /// runs.
    /// </summary>
    private float DamageCheckTime;

    public AICorruptedAggro()
    {
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);

        CorruptedAI corrAI = ai as CorruptedAI;

        // The AI must be a CorruptedAI here, because corrAI is used without a null check.
        respectList = corrAI.RespectList;

        DamageCheckTime = Time.time + BSUtil.ValueWithVariance(corrAI.damageCheckTime, corrAI.damageCheckTimeVariance);
    }
    public override bool OnUpdate(EnemyAI ai)
    {
        // Refreshes curTarget before it is tested below.
        CheckTarget(ai);

        // With no target, or when this AI does not lurk, only the base aggressive update runs and
        // none of the range, fear or block logic applies.
        if (curTarget == null || !ai.lurkWhenAggressive)
        {
            return base.OnUpdate(ai);
        }

        Vector3 myPos = ai.transform.position;
        Vector3 tgtPos = curTarget.transform.position;

        Vector3 delta = tgtPos - myPos;

        float dist = delta.magnitude;

        CorruptedAI corrAI = ai as CorruptedAI;

        bool targetAttacking = false;

        // True only while the player is attacking with a combo whose style is "hold", whoever the
        // player is aiming at.
        if (PlayerController.InstanceExists &&
            PlayerController.Instance.isAttacking &&
            PlayerController.Instance.currentCombo != null &&
            PlayerController.Instance.currentCombo.style == "hold")
        {
            targetAttacking = true;
        }

        bool targetKilledMe = false;

        // True whenever the player's current target is this enemy.
        if (PlayerController.InstanceExists &&
            PlayerController.Instance.curTarget == ai.ctrl.TargetableInstance)
        {
            targetKilledMe = true;
        }



        // Enemy is beyond range where it should normally just attack,
        // but it is also within potential jump range.
        if (dist >  corrAI.jumpDistance &&
            (dist < corrAI.maxJumpDistance || ai.freeAttack))
        {
            // In case the target is at the edge of its max jump distance, 
            // make the range artificially big. If I don't do this, it circles 
            // around the outside of jump distance a lot before actually jumping.

            maxAttackDistance = corrAI.maxJumpDistance;

            // Random.Range(0, 2) returns 0 or 1, so a combo is a coin flip unless freeAttack
            // forces it; freeAttack also drops the upper jump limit. With attackDistance 2,
            // jumpDistance 4 and maxJumpDistance 10, a dist of 7 picks a leap, 3 a stab or fast
            // attack, and 1.5 or exactly 4 falls through to "strong".
            ai.attackStyle = (UnityEngine.Random.Range(0, 2) == 0 || ai.freeAttack) ? "leapcombo" : "leap";
        }
        else if (dist > ai.attackDistance && dist < corrAI.jumpDistance)
        {
            maxAttackDistance = corrAI.jumpDistance;

            ai.attackStyle = (UnityEngine.Random.Range(0, 2) == 0 || ai.freeAttack) ? "stabcombo" : "fast";
        }
        else
        {
            maxAttackDistance = corrAI.attackDistance;

            ai.attackStyle = "strong";
        }

        // Determine whether to enter duck-and-block behavior.

        if (Time.time > DamageCheckTime)
        {
            // The next check is scheduled before any work, so a check runs at most once per
            // interval.
            DamageCheckTime = Time.time + BSUtil.ValueWithVariance(corrAI.damageCheckTime, corrAI.damageCheckTimeVariance);

            float accDmgCumulative = 0f;

            if (targetCtrl != null)
            {
                foreach (ActorController cont in BSUtil.controllers)
                {
                    CorruptedAI corrFriendAI = cont.GetComponent<CorruptedAI>();

                    if (corrFriendAI != null && cont.isAlive && cont.isValidTarget)
                    {
                        // Each living, valid corrupted controller adds its accumulated damage.
                        accDmgCumulative += corrFriendAI.accumulatedDamage;

                        if (targetAttacking && !targetKilledMe)
                        {
                            // While the player hold-attacks someone else, each ally counts again
                            // plus 2: two allies with 3 damage each give 16 instead of 6.
                            accDmgCumulative += 2f + corrFriendAI.accumulatedDamage;
                        }
                    }
                }

                // The fear threshold is rolled again at every check.
                if (accDmgCumulative > BSUtil.ValueWithVariance(
                    corrAI.damageFearThreshold, corrAI.damageFearThresholdVariance))
                {
                    // Every individual in the group feels fear, because this precise instant is when they
                    // checked for it. This is important in the case where an enemy is out of range, because the
                    // rest of them can still bravely rush in to die.

                    foreach (ActorController cont in BSUtil.controllers)
                    {
                        CorruptedAI corrFriendAI = cont.GetComponent<CorruptedAI>();

                        if (corrFriendAI != null && cont.isAlive && cont.isValidTarget)
                        {
                            // All qualifying allies become fearful at the same moment, not just
                            // this one.
                            corrFriendAI.fearResponse = true;
                        }
                    }

                    // Duck for cover after you flee!
                    corrAI.fearResponse = true;
                }
            }
            // This runs at each check even without targetCtrl: unless the player is aiming at this
            // enemy while it has company, a hold attack can grant freeAttack by chance; nothing
            // here clears it.
            if (!targetKilledMe || ai.isAlone)
            {
                if (targetAttacking  &&
                   UnityEngine.Random.value < corrAI.attackChargingPlayerChance)
                {
                    corrAI.freeAttack = true;
                }
            }
        }

        // The guy has taken so much damage that he totally gives up.
        if (corrAI.fearResponse)
        {
            // Flees only when the target is within 3 units, allies are present and the player is
            // not hold-attacking.
            if (corrAI.fleesFromFear &&
                ai.ctrl.hasTarget &&
                ai.ctrl.curTarget != null &&
                (ai.ctrl.curTarget.transform.position - ai.transform.position).magnitude < 3f &&
                !ai.isAlone &&
                !targetAttacking)
            {

                // Run away!
                Debug.Log(ai.ctrl.name + " fleeing!");

                base.OnUpdate(ai);

                // Returning early skips the block logic; the defensive state's OnEnter then clears
                // fear and damage again when a target is set.
                desiredState = "defensive";
                corrAI.accumulatedDamage = 0f;

                return true;
            }
            else if (ai.ctrl.hasTarget &&
                ai.ctrl.curTarget != null &&
                (ai.ctrl.curTarget.transform.position - ai.transform.position).magnitude > corrAI.jumpDistance)
            {
                // A fearful enemy farther than jumpDistance overrides the band choice above and
                // leaps.
                maxAttackDistance = corrAI.maxJumpDistance;
                ai.attackStyle = (UnityEngine.Random.Range(0, 2) == 0 || ai.freeAttack) ? "leapcombo" : "leap";
            }
            else
            {
                // Fear ends once the target is close and fleeing does not apply.
                corrAI.fearResponse = false;
            }
        }

        // Actually do the block!
        if (corrAI != null &&
            ai.ctrl.hasTarget &&
            ai.ctrl.curTarget != null)
        {
            // If the player's attacking, don't do this behavior, because it always does the duck no matter what.
            // Might change this at some point, but it's better for gameplay this way.
            if (!PlayerController.InstanceExists ||
                !targetAttacking ||
                ai.ctrl.curTarget != PlayerController.Instance.TargetableInstance)
            {
                // tgtCtrl is not null-checked here, unlike in the other states.
                ActorController tgtCtrl = ai.ctrl.curTarget.GetComponent<ActorController>();

                // While blocking it leaps in between jump and max range, or leaps back inside jump
                // range; at exactly jumpDistance or beyond max range nothing is queued.
                if (ai.ctrl.IsBlocking)
                {
                    if (dist > corrAI.jumpDistance && dist < corrAI.maxJumpDistance)
                    {
                        ai.ctrl.AttackTarget(ai.ctrl.curTarget, Vector2.zero, "leapcombo");
                    }
                    else if (dist < corrAI.jumpDistance)
                    {
                        ai.ctrl.AttackTarget(ai.ctrl.curTarget, Vector2.zero, "leapbackcombo");
                    }
                }

                // Only elite enemies block, and only while their own target is attacking them.
                if (tgtCtrl.hasTarget &&
                    tgtCtrl.curTarget == ai.ctrl.TargetableInstance && 
                    tgtCtrl.isAttacking && 
                    ai.ctrl.isElite)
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
        }
        else
        {
            ai.ctrl.wantsToBlock = false;
        }

        return base.OnUpdate(ai);
    }
    public override float GetDefensiveStateChance(EnemyAI ai)
    {
        float baseChance = base.GetDefensiveStateChance(ai);
        CorruptedAI corrAI = ai as CorruptedAI;

        // Example: base 0.2 times modifier 0.5 gives 0.1; damage 30 capped at threshold 20 times
        // 0.01 gives 0.2; plus dissuasion 0.05 totals 0.35.
        return baseChance * corrAI.defensiveStateChangeBaseModifier +
            (Mathf.Min(corrAI.accumulatedDamage, corrAI.defensiveStateChangeDamageThreshold) * corrAI.defensiveStateChangeDamageChance) +
            corrAI.attackDissuasionFactor;
    }

    public override void DoOverlapAvoidance(EnemyAI ai)
    {
        Vector3 myPos = ai.transform.position;

        if (!ai.ctrl.isTakingDamage)
        {
            // Skipped while this AI is already taking damage.
            foreach (BSUtil.ControllerOverlapData data in BSUtil.GetControllerOverlaps(myPos, myPos, ai.ctrl))
            {
                if (!data.ctrl.hasTarget || 
                     data.ctrl.curTarget != ai.playerCtrl)
                {
                    if (data.ctrl.isAttacking || data.ctrl.isTakingDamage)
                    {
                        // An overlapping controller that is not targeting the player and is
                        // attacking or hurt knocks this AI with a zero-damage hit.
                        ai.ctrl.TakeDamage(
                            data.ctrl.gameObject, 0f, 2, 0f,
                            string.Empty, string.Empty, 0.5f, 
                            DamageType.None, false);

                        // Only the first such overlap applies, and base avoidance is skipped for
                        // that update.
                        return;
                    }
                }
            }
        }

        base.DoOverlapAvoidance(ai);
    }
}
