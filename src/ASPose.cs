/*
 * Plays the requested pose move for a StoreWilliam controller. It keeps replaying that move until
 * the move ends and the base state allows exit, or until posing is no longer allowed. OnEnter
 * reads the pose name from nextPose, and GetStateTransition re-enters this same state when a
 * different pose is requested.
 */
using UnityEngine;

public class ASPose : ActorState
{
    protected string moveName;

    public ASPose() { stateName = "pose"; canEnterSelf = true; }

    public override void OnEnter(ActorController ctrl)
    {
        base.OnEnter(ctrl);
        StoreWilliam m_store = (StoreWilliam)ctrl;
        moveName = m_store.nextPose;

        ctrl.actions.StartMove(ctrl, moveName);
        // A non-looping request is cleared here, so the same pose is not requested again once it
        // has started.
        m_store.wantsToPose = m_store.wantsToPoseLoop;

        m_store.CancelPersistentEffects();
    }

    public override bool GetStateTransition(ActorController ctrl)
    {
        bool retVal = base.GetStateTransition(ctrl);

        StoreWilliam m_store = (StoreWilliam)ctrl;
        if (m_store.canPose && m_store.wantsToPose && m_store.nextPose != null
            && m_store.nextPose != moveName)
        {
            desiredState = "pose";
            retVal = true;
        }
        else if (m_store.canPose && m_store.wantsToPose
                && m_store.nextPose == moveName && m_store.wantsToPoseLoop)
        {
            // The same looping pose is already playing, so any transition the base state asked for
            // is suppressed.
            retVal = false;
        }

        return retVal;
    }

    public override bool OnUpdate(ActorController ctrl)
    {
        bool retVal = base.OnUpdate(ctrl);

        StoreWilliam m_store = (StoreWilliam)ctrl;

        bool endMove = ctrl.actions.UpdateMove(ctrl);

        // stop posing if we should
        if (endMove && retVal || !m_store.canPose)
        {
            return true;
        }

        // Restarts the pose when it finished without exiting or when another move replaced it.
        if (ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != moveName || endMove)
        {
            ctrl.actions.StartMove(ctrl, moveName);
        }

        // let the state machine decide when we break out of this
        return false;
    }
}
