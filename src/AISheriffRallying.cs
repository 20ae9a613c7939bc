/*
 * Runs the rallying AI state. While not attacking, it starts the summonallies move against the
 * current target and latches playingMove once that move is seen running. As soon as the move is no
 * longer current after that, or whenever summoning is disabled, it switches to defensive.
 */
using UnityEngine;

public class AISheriffRallying : AIState
{
    bool playingMove;
    public AISheriffRallying()
    {
        stateName = "rallying";
    }

    public override void OnEnter(EnemyAI ai)
    {
        base.OnEnter(ai);
        playingMove = false;
		Debug.Log("To me, brothers! " + Time.time);
    }

    public override bool OnUpdate(EnemyAI ai)
    {
        SheriffAI Sheriff = (SheriffAI)ai;
        // Re-issued on each update until the move is seen or an attack is running.
        if (!playingMove && !ai.ctrl.isAttacking && ai.ctrl.curTarget != null)
        {
            ai.ctrl.AttackTarget(ai.ctrl.curTarget, Vector2.zero, "summonallies");
        }

        if (ai.ctrl.actions.curMove != null && ai.ctrl.actions.curMove.moveName == "summonallies")
        {
            playingMove = true;
        }
        else if (playingMove || !Sheriff.summonsAllies)
        {
            desiredState = "defensive";
            return true;
        }

        return false;

    }

    public override void OnLeave(EnemyAI ai)
    {
        base.OnLeave(ai);
    }
}
