/*
 * Drives a ranged enemy's aggressive phase. While it stays near FirePosition, it throws on a
 * randomized timer, and that throw is skipped more often when many of its projectiles are already
 * active or other enemies in the combat are attacking. It also throws early when it is badly hurt,
 * or when an ally is retreating or hurt. It reads all tuning from the passed EnemyAI cast to
 * RangedAI, so it only works with that type. A regular throw requests the defensive state, an
 * angry throw requests retreat, and drifting off the fire position requests neutral; otherwise the
 * base aggressive result is returned.
 */
using UnityEngine;

public class AIRangedAggressive : AISAggressive
{
    /// <summary>
    /// Absolute Time.time at which the next regular throw is rolled for. Besides being rescheduled
    /// after each roll, it is pulled earlier while the player attacks this enemy.
    /// </summary>
    float NextAttackTime;
    /// <summary>
    /// Time of the last throw made in answer to a retreating or hurt ally. It is set to -1 on
    /// entry, so the cooldown is measured from before the state began.
    /// </summary>
    float lastRetreatResponseTime;

    public AIRangedAggressive()
    {
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);

        RangedAI rai = (RangedAI)ai;

        // Worked example with the defaults (attackMinTime 5, attackVariance 10): the first throw
        // is considered between 5 and 15 seconds after entering.
        NextAttackTime = Time.time + rai.attackMinTime + Random.value * rai.attackVariance;
        lastRetreatResponseTime = -1f;
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        RangedAI rai = (RangedAI)ai;

        bool needsToChangeStates = base.OnUpdate(ai);

        Vector3 distVec = ai.ctrl.transform.position - rai.FirePosition;

        // A squared distance above 2 means the enemy is more than about 1.41 units from
        // FirePosition. This is checked before any attack, so a displaced enemy goes back through
        // neutral, which walks it home.
        if (distVec.sqrMagnitude > 2)
        {
            desiredState = "neutral";

            return true;
        }

        BsCombatController curCombat = ai.ctrl.currentCombatController;

        if (Time.time >= NextAttackTime)
        {
            float projectilesSkipPercent = 0;
            
            // With no scene controller or enemy pool, this skip chance stays 0. Example: 3 active
            // projectiles, projectilesSkipChance 0.2 and projectilesMaxSkipChance 0.5 give
            // min(0.6, 0.5) = 0.5.
            if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool != null)
            {
                int activeProjectiles = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.GetProjectilesActive(rai.projectilePrefabName);
                projectilesSkipPercent = Mathf.Min(activeProjectiles * rai.projectilesSkipChance, rai.projectilesMaxSkipChance);
            }

            float otherAttackingSkipPercent = 0;

            int numAttacking = 0;

            // Counts every enemy in the current combat whose controller is flagged isAttacking;
            // entries with a null controller are not counted. The skip chance is capped at 1.
            // Example: 2 attackers with attackingSkipChance 0.3 give 0.6.
            if (curCombat != null)
            foreach (BsSceneStateController.StateControllerActor guntsler in curCombat.enemies)
            {
                EnemyController gutts = (EnemyController) guntsler.ActorController;

                if (gutts != null && gutts.isAttacking)
                    numAttacking++;

                otherAttackingSkipPercent = Mathf.Min(1.0f, numAttacking * rai.attackingSkipChance);
            }

            // Two independent rolls must both pass, so the throw chance is (1 - p)(1 - q). With
            // 0.5 and 0.6, that is 0.5 × 0.4 = 0.2.
            if (Random.value >= projectilesSkipPercent && Random.value >= otherAttackingSkipPercent)
            {
                ai.attackStyle = rai.rangedAttackStyle;

                ai.ctrl.AttackTarget(ai.playerTarget, new Vector2(0f, 0f),ai.attackStyle);

                NextAttackTime = Time.time + rai.attackMinTime + Random.value * rai.attackVariance;

                desiredState = "defensive";

                return true;
            }
            else
            {
                // A skipped throw is retried after only the random part of the delay, between 0
                // and attackVariance seconds, without attackMinTime.
                NextAttackTime = Time.time + (Random.value * rai.attackVariance);
            }
        }
        else if (ai.accumulatedDamage > rai.damageAngryThreshold)
        {
            ai.attackStyle = rai.rangedAttackStyle;

            ai.ctrl.AttackTarget(ai.playerTarget, new Vector2(0f,0f),ai.attackStyle);

            nextAttackStateChangeTime = NextAttackTime;

            desiredState = "retreat";

            return true;
        }
        else if (lastRetreatResponseTime + rai.retreatResponseTime < Time.time && curCombat != null)
        {
            foreach (BsSceneStateController.StateControllerActor aic in curCombat.enemies)
            {
                EnemyController gutts = (EnemyController)aic.ActorController;

                if (gutts.CurrentAI.curStateName == "retreat" || gutts.CurrentAI.accumulatedDamage > rai.damageAngryThreshold)
                {
                    if (Random.value < rai.retreatResponseChance)
                    {
                        ai.attackStyle = rai.rangedAttackStyle;

                        ai.ctrl.AttackTarget(ai.playerTarget, new Vector2(0f, 0f),ai.attackStyle);

                        NextAttackTime = Time.time + rai.attackMinTime + Random.value * rai.attackVariance;
                        lastRetreatResponseTime = Time.time;

                        break;
                    }
                }
            }
        }

        // Subtracts one frame's delta per AI update while the player is attacking and targeting
        // this enemy, which brings the next throw slightly closer.
        if (ai.playerCtrl.isAttacking && ai.playerCtrl.Target == ai.ctrl.TargetableInstance)
        {
            NextAttackTime -= Time.deltaTime;
        }

        return needsToChangeStates;
    }
}
