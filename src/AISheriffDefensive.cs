/*
 * Bloodshot - AI State (Defensive)
*/

using UnityEngine;
using System.Collections.Generic;

public class AISheriffDefensive : AISDefensive
{
    /// <summary>
    /// Sets living companions' attackDissuasionFactor to -0.2 for the stay in this state; OnLeave
    /// puts it back to 0.
    /// </summary>
    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = -0.2f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = -0.2f;
        }        
        // Cleared on each entry so a value from an earlier visit does not carry over.
        defensiveReturnTime = 0f;

        //If we dont have a target, use default
        if (!ai.ctrl.hasTarget || ai.ctrl.curTarget == null)
        {
            ai.ctrl.SetTarget(ai.playerTarget);
        }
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
        // While a quick time event runs or there is no target, only the inherited defensive
        // behaviour runs.
        if (SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive || !ai.ctrl.hasTarget
        || ai.ctrl.curTarget == null)
        {

            return base.OnUpdate(ai);
        }

        //Are we too close to the player? If so we need to back off more often
        Vector3 pos = ai.transform.position;
        Vector3 targetPos = ai.ctrl.curTarget.transform.position;
        // Only the magnitude is used, so the direction of this difference does not matter.
        Vector3 diffPos = pos - targetPos;
        float distToPlayer = diffPos.magnitude;



        //Check if we should attempt a move. Either if we resemble a potential overlap
        if (Time.time > nextBackTime && !ai.ctrl.isMoving)
        {
            //See how far we are from the target, or if we are above them
            Vector3 predictPos = ai.ctrl.transform.position;
            // Looks for other controllers overlapping the path from the sheriff's current position
            // to the target.
            List<BSUtil.ControllerOverlapData> moveOverlaps = BSUtil.GetControllerOverlaps(predictPos, targetPos, ai.ctrl);

            bool shouldMove = false;
            if (moveOverlaps.Count > 0)
            {
                // A single overlap with the player alone is not a reason to move. Any other
                // overlap is. With no overlaps at all, a 30% roll decides.
                if (moveOverlaps[0].ctrl != ai.playerCtrl || moveOverlaps.Count > 1)
                {
                    shouldMove = true;
                }
            }
            else if (Random.value < 0.3f)
            {
                shouldMove = true;
            }

            if (shouldMove)
            {
                Vector3 backPos = ai.ctrl.transform.position;
                // Preference order is left, then right, then forward. Forward needs twice
                // backMinMove of free space and the player farther than backDistance. If none
                // fits, backPos stays at the current position and WalkTo still gets it.
                if (ai.leftSpaceVector.magnitude >= ai.backMinMove)
                {
                    backPos = ai.ctrl.transform.TransformPoint(Vector3.left * ai.backMinMove);
                }
                else if (ai.rightSpaceVector.magnitude >= ai.backMinMove)
                {
                    backPos = ai.ctrl.transform.TransformPoint(Vector3.right * ai.backMinMove);
                }
                else if (ai.frontSpaceVector.magnitude >= ai.backMinMove * 2f && distToPlayer > ai.backDistance)
                {
                    backPos = ai.ctrl.transform.TransformPoint(Vector3.forward * ai.backMinMove);
                }
                ai.ctrl.WalkTo(backPos, true, false);
            }
            // Reset whether or not a move was made, so attempts are spaced by a randomized
            // backTimeout.
            nextBackTime = Time.time + BSUtil.ValueWithVariance(ai.backTimeout, ai.backTimeoutVariance);
        }

        return base.OnUpdate(ai);
    }

    public override float GetDefensiveStateChance(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;

        // Same rule as the aggressive state but with no companion check: below the threshold it
        // always adds up to 0.6.
        float chance = base.GetDefensiveStateChance(ai);

        if (Sheriff.rage < Sheriff.rageThreshold)
        {
            chance += Mathf.Clamp((Sheriff.rageThreshold - Sheriff.rage) / Sheriff.rageThreshold, 0f, 0.6f);
        }
        else
        {
            chance -= 0.2f;
        }
        return chance;
    }
}
