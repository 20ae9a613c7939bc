/*
 * Bloodshot - AI State (Raging)
*/

using UnityEngine;

public class AISheriffRaging : AIState
{
    private bool hasRaged;
    public float newApproachTime;

    public AISheriffRaging()
    {
        stateName = "raging";
    }

    public override void OnEnter(EnemyAI ai)
    {
        // Targets the player, clears the rage flag and allows an approach move at once. Living
        // companions get attackDissuasionFactor 1. isRaging is set here and cleared in OnLeave.
        ai.ctrl.SetTarget(ai.playerTarget);
        hasRaged = false;
        newApproachTime = Time.time;
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = 1f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = 1f;
        }
        Sheriff.isRaging = true;
        base.OnEnter(ai);
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;

        // Returns false without a target, so the state just waits.
        if (!ai.ctrl.hasTarget || ai.ctrl.curTarget == null)
        {
            return false;
        }
        Vector3 pos = ai.transform.position;
        Vector3 targetPos = ai.ctrl.curTarget.transform.position;
        Vector3 diffPos = (targetPos - pos);
        float distance = diffPos.magnitude;

        // Until a rage combo has started, and while not already attacking, an attack is picked by
        // distance band. Every option needs TargetForwardProject of at least 0.6. The leap1 band
        // is checked first, then the leap2 band, then anything closer than leap2MinDist.
        if (!hasRaged && !ai.ctrl.isAttacking)
        {
            if (distance > Sheriff.leap1MinDist && distance <= Sheriff.leap1MaxDist && ai.TargetForwardProject >= 0.6f)
            {
                ai.ctrl.AttackTarget(ai.ctrl.curTarget, new Vector2(0f, 0f), "leap1");
            }
            else if (distance > Sheriff.leap2MinDist && distance <= Sheriff.leap2MaxDist && ai.TargetForwardProject >= 0.6f)
            {
                ai.ctrl.AttackTarget(ai.ctrl.curTarget, new Vector2(0f, 0f), "ragecombo2");
            }
            else if (distance < Sheriff.leap2MinDist && ai.TargetForwardProject >= 0.6f)
            {
                ai.ctrl.AttackTarget(ai.ctrl.curTarget, new Vector2(0f, 0f), "ragecombo1");
            }
            else if (ai.TargetForwardProject >= 0.6f && Time.time > newApproachTime && !ai.ctrl.isMoving)
            {
                //Move more to try and get an opening
                newApproachTime = Time.time + BSUtil.ValueWithVariance(ai.seekOpeningTimeout, ai.seekOpeningTimeoutVariance);

                // The distance is drawn from attackDistance with circleDistance - attackDistance
                // as variance, and never less than circleMinMove.
                float moveDist = Mathf.Max(ai.circleMinMove, BSUtil.ValueWithVariance(ai.attackDistance, ai.circleDistance - ai.attackDistance));
                // The point lies on the line from the target through the sheriff, moveDist from
                // the target, so the move closes in or backs off along that line.
                Vector3 circlePos = targetPos + (pos - targetPos).normalized * moveDist;

                ai.ctrl.RunTo(circlePos, true, false);
            }
        }

        // Only a move whose name contains "ragecombo" counts. After a leap1 attack the state keeps
        // choosing attacks.
        if (!hasRaged && ai.ctrl.isAttacking && ai.ctrl.actions.curMove.moveName.Contains("ragecombo"))
        {
            hasRaged = true;
        }
        else if (hasRaged && !ai.ctrl.isAttacking)
        {
            // Huffs once huffTimeInterval has passed since the last huff, or whenever summoning is
            // off; otherwise rallies. For example, with lastHuffTime 10 and interval 20, ending at
            // time 25 rallies and at 31 huffs.
            if (Time.time > Sheriff.lastHuffTime + Sheriff.huffTimeInterval || !Sheriff.summonsAllies)
            {
                // isHuffing is also set in the huffing state's OnEnter. ASSheriffIdle reads it to
                // choose the huffing idle move.
                desiredState = "huffing";
                ((SheriffController)Sheriff.ctrl).isHuffing = true;
            }
            else
            {
                desiredState = "rallying";
            }
            return true;
        }

        return false;
    }

    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);
        SheriffAI Sheriff = (SheriffAI)ai;

        Sheriff.isRaging = false;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = 0f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = 0f;
        }
    }
}
