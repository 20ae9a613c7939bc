/*
 * When the move ends, the enemy running it goes through both death calls and is then flagged dead
 * with zero health.
 */
using UnityEngine;

public class CMABackToPool : CombatMoveAction
{
    
    public CMABackToPool()
    {

    }

    public override void OnMoveEnded( ActorController ctrl, bool naturalEnd )
    {
        base.OnMoveEnded( ctrl, naturalEnd );
        // Dead.
        ( ctrl as EnemyController ).OnDeadInstant();
        ( ctrl as EnemyController ).OnDead();
		ctrl.isAlive = false;
		ctrl.CurHealth = 0.0f;

    }


}
