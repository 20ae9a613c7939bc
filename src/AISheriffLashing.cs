/*
 * Runs the sheriff's three-phase lashing AI state, driven by the LashingState enum: approach the
 * target, attack, then retreat. Entering targets the player and sets living companions'
 * attackDissuasionFactor to 0.1, and leaving sets it to 0. Entry also decides, from the distance
 * at that moment, whether to hand over to rallying before approaching. The retreat phase ends in
 * rallying, aggressive or defensive, or in raging when there is no room to back off.
 */
using UnityEngine;

public class AISheriffLashing : AIState
{
    public bool HasSummoned;
    public bool WillSummon;
    public LashingState state;

    public AISheriffLashing()
    {
        stateName = "lashing";
        canEnterSelf = false;
    }

    public override void OnEnter(EnemyAI ai)
    {
        ai.ctrl.SetTarget(ai.playerTarget);
        state = LashingState.Approaching;
        SheriffAI Sheriff = (SheriffAI)ai;

        if (Sheriff.Corrupted1 != null && !Sheriff.Corrupted1Death)
        {
            Sheriff.Corrupted1AI.attackDissuasionFactor = 0.1f;
        }
        if (Sheriff.Corrupted2 != null && !Sheriff.Corrupted2Death)
        {
            Sheriff.Corrupted2AI.attackDissuasionFactor = 0.1f;
        }

        //Check if we will summon
        HasSummoned = false;
        if (ai.ctrl.curTarget != null)
        {
            float sqrDistance = (ai.ctrl.transform.position - ai.ctrl.curTarget.transform.position).sqrMagnitude;
            // Squared distance of 10 means the target is at least about 3.16 units away.
            WillSummon = sqrDistance >= 10f;
        }
        else
        {
            WillSummon = false;
        }
        base.OnEnter(ai);
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;

        // Returns true with desiredState left as it was.
        if (ai.ctrl.curTarget == null)
            return true;

        float sqrDistance = (ai.ctrl.transform.position - ai.ctrl.curTarget.transform.position).sqrMagnitude;

        switch (state)
        {
            case LashingState.Approaching:
                // When summoning was planned, approaching hands over to rallying before any
                // movement.
                if (WillSummon && !HasSummoned && Sheriff.summonsAllies)
                {
                    desiredState = "rallying";
                    return true;
                }
                else
                {
                    if (!ai.ctrl.isMoving)
                    {
                        // RunTo is only issued when the controller has stopped, so it follows a
                        // moving target without restarting the run every frame.
                        ai.ctrl.RunTo(ai.ctrl.curTarget.transform.position, true, false);
                    }
                    // Squared comparisons avoid a square root. Inside leap2MinDist a light combo
                    // is used, inside leap2MaxDist a leap combo, each chosen 50/50. Farther away,
                    // running continues.
                    if (sqrDistance <= Sheriff.leap2MinDist * Sheriff.leap2MinDist)
                    {
                        state = LashingState.Attacking;
                        ai.attackStyle = UnityEngine.Random.Range(0, 2) == 0 ? "lightcombo1" : "lightcombo2";
                        ai.ctrl.AttackTarget(ai.ctrl.curTarget, Vector2.zero, ai.attackStyle);
                    }
                    else if (sqrDistance > Sheriff.leap2MinDist * Sheriff.leap2MinDist && sqrDistance <= Sheriff.leap2MaxDist * Sheriff.leap2MaxDist)
                    {
                        state = LashingState.Attacking;
                        ai.attackStyle = UnityEngine.Random.Range(0, 2) == 0 ? "leapcombo1" : "leapcombo2";
                        ai.ctrl.AttackTarget(ai.ctrl.curTarget, Vector2.zero, ai.attackStyle);
                    }
                }
                break;

            case LashingState.Attacking:
                // The attack is over once there is no current move or it is any move other than
                // the chosen attack style.
                if (ai.ctrl.actions.curMove == null || ai.ctrl.actions.curMove.moveName != ai.attackStyle)
                {
                    state = LashingState.Retreating;
                }
                break;

            case LashingState.Retreating:
                if (!ai.ctrl.isMoving)
                {
                    // 9 is 3 squared, so each direction needs 3 units of free space for the 3-unit
                    // step. The order tried is back, left, right. When cornered, the state goes to
                    // raging.
                    if (ai.backSpaceVector.sqrMagnitude >= 9f)
                    {
                        ai.ctrl.RunTo(ai.ctrl.transform.TransformPoint(Vector3.back * 3f), true, false);
                    }
                    else if (ai.leftSpaceVector.sqrMagnitude >= 9f)
                    {
                        ai.ctrl.RunTo(ai.ctrl.transform.TransformPoint(Vector3.left * 3f), true, false);
                    }
                    else if (ai.rightSpaceVector.sqrMagnitude >= 9f)
                    {
                        ai.ctrl.RunTo(ai.ctrl.transform.TransformPoint(Vector3.right * 3f), true, false);
                    }
                    else
                    {
                        desiredState = "raging";
                        return true;
                    }
                }
                // Checked every update, even while still running, once the target is beyond about
                // 2.83 units (the square root of 8).
                if (sqrDistance > 8f)
                {
                    // The rallying chance drops by 0.2 per dead companion: 0.5, 0.3 or 0.1.
                    float chance = 0.5f;
                    chance -= (Sheriff.Corrupted1Death) ? 0.2f : 0f;
                    chance -= (Sheriff.Corrupted2Death) ? 0.2f : 0f;

                    if (Sheriff.summonsAllies && UnityEngine.Random.value < chance)
                    {
                        desiredState = "rallying";
                    }
					else if(Sheriff.Corrupted1Death && Sheriff.Corrupted2Death){
						desiredState = "aggressive";
					}else{
						desiredState = "defensive";
					}

                    return true;
                }
                break;
        }

        return false;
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

    public enum LashingState
    {
        Approaching,
        Attacking,
        Retreating,
    }
}
