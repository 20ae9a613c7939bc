/*
 * Runs the idle state for a StoreWilliam controller and hands off to the pose state whenever a
 * pose is requested and allowed. Otherwise it keeps an idle animation playing. Each time the idle
 * move ends or is replaced, it may pick one of two special idles, and it remembers that choice so
 * the same special idle never plays twice in a row.
 */
using UnityEngine;

public class ASStoreWillIdle : ActorState
{
    public string lastSpecialIdle;

    public ASStoreWillIdle()
	{
		stateName = "idle";
	}

    public override bool GetStateTransition(ActorController ctrl)
    {
        bool retVal = base.GetStateTransition(ctrl);
        StoreWilliam m_store = (StoreWilliam)ctrl;

        if (m_store == null)
        {
            // we don't need to do anything
            return retVal;
        }

        if (m_store.canPose && m_store.wantsToPose && m_store.nextPose != null)
        {
            desiredState = "pose";
            retVal = true;
        }

        return retVal;
    }
    
	public override bool OnUpdate(ActorController ctrl)
	{
	    bool retVal = base.OnUpdate(ctrl);
	    bool endMove = ctrl.actions.UpdateMove(ctrl);

        StoreWilliam m_store = (StoreWilliam)ctrl;
        if (m_store == null)
        {
            // we don't need to do anything
            return retVal;
        }

	    // A new animation is chosen only when nothing is playing, when a move other than the
	    // regular idle or the current special idle took over, or when the move just finished.
	    if (ctrl.actions.curMove == null
            || (ctrl.actions.curMove.moveName != "idle"
                && ctrl.actions.curMove.moveName != lastSpecialIdle)
            || endMove)
	    {
            string oldIdle = lastSpecialIdle;
            lastSpecialIdle = null;
            m_store.DoingSpecialIdle = false;

            // No special idle is chosen while head-looking. With a SpecialIdleChance of 0.25,
            // about one cycle in four tries one, and the integer Random.Range excludes 2, so the
            // switch only sees 0 or 1.
            if (!m_store.IsHeadLooking && Random.value < m_store.SpecialIdleChance)
            {
                switch (Random.Range(0, 2))
                {
                    case 0:
                        lastSpecialIdle = "idle3";
                        break;
                    case 1:
                        lastSpecialIdle = "idle2";
                        break;
                }

                // For example, after idle3, drawing idle3 again plays the regular idle instead;
                // oldIdle is then null, so either special idle can follow.
                if (oldIdle == lastSpecialIdle)
                {
                    // We will just use the regular idle animation if we want to choose the one we just did.
                    lastSpecialIdle = null;
                }
                else
                {
                    ctrl.actions.StartMove(ctrl, lastSpecialIdle);
                    m_store.DoingSpecialIdle = true;
                }
            }

            if (null == lastSpecialIdle)
            {
                ctrl.actions.StartMove(ctrl, "idle");
            }
	    }

	    return retVal;
	}
}
