/*
 * Bloodshot - Animation State Idle
*/

using UnityEngine;
public class ASSheriffIdle : ASIdle
{
    public ASSheriffIdle()
    {

    }

    public override bool OnUpdate(ActorController ctrl)
    {
        // The transition is read before the move update and the idle move selection below.
        bool stateTransition = GetStateTransition(ctrl);

        //Calling this will check timers that has move end
        bool canChangeMove = ctrl.actions.UpdateMove(ctrl);

        SheriffController sheriff = (SheriffController)ctrl;
        if (!sheriff.isHuffing)
        {
            //Start the move if we dont already
            if (ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "idle" || canChangeMove)
            {
                ctrl.actions.StartMove(ctrl, "idle");
            }
        }
        else
        {
            //Start the move if we dont already
            if (ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "idlehuffing" || canChangeMove)
            {
                ctrl.actions.StartMove(ctrl, "idlehuffing");
            }
        }

        //See if we should stop moving
        if (Time.time - enterTime < ctrl.idleMoveTimeout && desiredState == "move")
        {
            ctrl.wantsToMove = false;
            stateTransition = false;
        }

        return stateTransition;

    }

}
