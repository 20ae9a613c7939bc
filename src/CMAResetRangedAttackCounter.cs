/*
 * At move start, clears an enemy AI's count of ranged attacks sustained and its wish to
 * block-retaliate. Non-enemies are ignored.
 */
using UnityEngine;


public class CMAResetRangedAttackCounter : CombatMoveAction
{
	public CMAResetRangedAttackCounter()
	{ }
	
	public override float Start( ActorController ctrl )
	{
		EnemyController enemy = ctrl as EnemyController ;

		if( enemy != null && enemy.CurrentAI != null)
        {
			enemy.CurrentAI.consecutiveRangedAttacksSustained = 0;

            enemy.wantsToBlockRetaliate = false;

        }

		return base.Start( ctrl );
	}	
}
