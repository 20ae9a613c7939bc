/*
 * Moves a ranged actor straight toward movePos each tick, capped by walk or run speed so it never
 * overshoots, and stops wanting to move inside the stop radius. When faceTarget is set, it picks a
 * directional walk animation from the angle between travel direction and facing. The move restarts
 * when that name changes or the current move phase reports done. Leaving the state notifies the
 * controller and clears isMoving.
 */
using UnityEngine;

public class ASRangedMove : ASMove
{
    public ASRangedMove()
    {
    }

    public override bool OnUpdate(ActorController ctrl)
    {
        bool needsToChangeStates = base.OnUpdate(ctrl);

        Vector3 targetPos = ctrl.movePos;
        Vector3 conectVec = targetPos - (Vector3)ctrl.transform.position;

        // Walks while it has a target or does not want to hurry; runs only when targetless and
        // wantsToMoveQuickly.
        float speed = ctrl.hasTarget || !ctrl.wantsToMoveQuickly ? ctrl.walkSpeed : ctrl.runSpeed;

        // The step is the smaller of the remaining distance and speed × delta. Example: 0.3 units
        // left at speed 4 with delta 0.1 steps exactly 0.3 and lands on movePos.
        Vector3 newPos = ctrl.transform.position + conectVec.normalized * Mathf.Min(conectVec.magnitude, speed * Time.deltaTime);

        // NOTE: THIS IS THE LOCATION OF THE PRIMARY ENEMY MOVEMENT!!
        // DO NOT ALTER THIS FOR ENEMY SPACING
        ctrl.transform.position = newPos;

        // Within footprintRadius × footprintMoveStopPercent, movement is switched off. Otherwise
        // the actor turns toward movePos only when it has no target.
        if ((ctrl.movePos - ctrl.transform.position).magnitude < ctrl.footprintRadius * ctrl.footprintMoveStopPercent)
        {
            ctrl.wantsToMove = false;
        }
        else if (!ctrl.hasTarget && ctrl.faceTarget)
        {
            ctrl.RotateTowards(ctrl.movePos);
        }

        bool movePhaseDone = ctrl.actions.UpdateMove(ctrl);

        if (ctrl.faceTarget)
        {
            string targetMoveName = "walkforward";
            // conectVec was taken before this tick's step. Above 135° picks walkback; 45° to 135°
            // picks a side by the sign of the dot with right; else walkforward. Example: 90° with
            // a positive dot gives walkright.
            float angle = Vector3.Angle(conectVec, ctrl.transform.forward);
            float cross = Vector3.Dot(ctrl.transform.right, conectVec);

            if (angle > 135f)
            {
                targetMoveName = "walkback";
            }
            else if (angle > 45f)
            {
                if (cross > 0f)
                {
                    targetMoveName = "walkright";
                }
                else
                {
                    targetMoveName = "walkleft";
                }
            }

            // With no current move, a new one starts only when UpdateMove reported the phase done.
            if ((ctrl.actions.curMove != null && ctrl.actions.curMove.moveName != targetMoveName) || movePhaseDone)
            {
                ctrl.actions.StartMove(ctrl, targetMoveName);
            }
        }
        else
        {
            if ((ctrl.actions.curMove != null && ctrl.actions.curMove.moveName != "walkforward") || movePhaseDone)
            {
                ctrl.actions.StartMove(ctrl, "walkforward");
            }
        }

        return needsToChangeStates;
    }

    public override void OnLeave(ActorController ctrl)
    {
        base.OnLeave(ctrl);

        ctrl.OnStopMoving();

        ctrl.isMoving = false;
    }
}
