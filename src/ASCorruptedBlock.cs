/*
 * Extends blocking for corrupted enemies: a blockable hit above level 1 breaks the block, and the
 * next update forces the damage state. Unblockable hits and broken blocks both record in the
 * player's metrics which kind of player move broke it.
 */
using UnityEngine;

public class ASCorruptedBlock : ASBlock
{
    protected bool gotRocked;

    public ASCorruptedBlock()
    {
    }

    public override void OnEnter(ActorController ctrl)
    {
        base.OnEnter(ctrl);

        // Reset after the base enter so every block starts unbroken.
        gotRocked = false;
    }

    public override bool OnUpdate(ActorController ctrl)
    {
        bool retVal = base.OnUpdate(ctrl);

        // With the exception of running away scary, this is the only exit path.
        // So it's clearly the coolest.
        if (gotRocked)
        {
            // Level 1 damage with an immediate stun release is the exit from this state.
            ctrl.lastDamageLevel = 1;
            ctrl.damageStunReleaseTime = Time.time;
            desiredState = "damage";

            retVal = true;

            TestForBlockBreak(ctrl);
        }

        return retVal;
    }

    public override float TakeDamage(ActorController ctrl, GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
    {
        // Level 1 hits and unblockable ones do not set this flag.
        if (dmgLevel > 1 && isBlockable)
        {
            gotRocked = true;
        }

        float retVal = base.TakeDamage(ctrl, source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType,  isBlockable);

        // Unblockable hits record metrics at once, without waiting for an update.
        if (!isBlockable)
        {
            TestForBlockBreak(ctrl);
        }

        return retVal;
    }

    protected void TestForBlockBreak(ActorController ctrl)
    {
        // metrics for blocking.
        if (ctrl.lastDamageSource == PlayerController.Instance.gameObject)
        {
            EnemyController eCtrl = ctrl as EnemyController;

            if (eCtrl == null)
            {
                return;
            }

            if (PlayerController.Instance.IsMoveBladeAttack(ctrl.lastDamageStyle))
            {
                BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("BreakBlockWithBlade");
                eCtrl.blockBreakCounted = true;
            }
            else if (PlayerController.Instance.IsMoveGunAttack(ctrl.lastDamageStyle))
            {
                BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("BreakBlockWithGun");
                eCtrl.blockBreakCounted = true;
            }
            else if (PlayerController.Instance.IsMovePunchAttack(ctrl.lastDamageStyle))
            {
                BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("BreakBlockWithPunch");
                eCtrl.blockBreakCounted = true;
            }
        }
    }
}
