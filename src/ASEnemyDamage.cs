/*
 * When an enemy enters its damage state, this counts an EnemyKnockdown metric if all of these
 * hold: a combat scene is active, the player dealt the hit, the enemy runs CorruptedAI and its
 * current move is hitknockedown. A BD damage style also counts a static shockwave knockdown.
 */
using UnityEngine;

public class ASEnemyDamage : ASDamage
{
	public ASEnemyDamage()
	{
	}

	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter(ctrl);

		BsCombatController combatController = BsSceneController.Instance.CurrentController as BsCombatController;
		EnemyController enemyController = ctrl as EnemyController;
		if (null != combatController 
			&& ctrl.lastDamageSource == PlayerController.Instance.gameObject
			&& enemyController != null
			&& (enemyController.CurrentAI as CorruptedAI) != null 
			&& ctrl.actions.curMove != null)
		{
			if (ctrl.actions.curMove.moveName == "hitknockedown")
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("EnemyKnockdown");

				if (ctrl.lastDamageStyle == "BD")
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("StaticShockwaveKnockdown");
				}
			}
		}
	}
}
