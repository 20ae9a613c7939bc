/*
 * Handles an enemy's death in two steps. On entering the dead state, it records kill metrics and
 * arena boss events when a combat scene is active, then reports the death at once through
 * OnDeadInstant. OnUpdate later calls OnDead a single time, once the death move has finished and
 * the enemy allows release. The notified flag stops that call from repeating, and it starts true
 * for non-enemy actors so they never get the call.
 */
using UnityEngine;

public class ASEnemyDead : ASDead
{
	bool notified;

	public ASEnemyDead()
	{
	}

	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter(ctrl);

		BsCombatController combatController = BsSceneController.Instance.CurrentController as BsCombatController;
		EnemyController enemyController = ctrl as EnemyController;
		if (null != combatController)
		{
			// A player kill always counts KillAnyEnemy. It counts at most one weapon-family
			// metric, because the blade, gun and punch checks are exclusive. The hand cannon and
			// charged-shot styles are counted separately.
			if(ctrl.lastDamageSource == PlayerController.Instance.gameObject)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("KillAnyEnemy");
				if(PlayerController.Instance.IsMoveBladeAttack(ctrl.lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("BladeKillingBlow");
				}
				else if(PlayerController.Instance.IsMoveGunAttack(ctrl.lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("GunKillingBlow");
				}
				else if(PlayerController.Instance.IsMovePunchAttack(ctrl.lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("PunchKillingBlow");
				}

				if (ctrl.lastDamageStyle == "techhandcannon")
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("HandCannonKillingBlow");
				}
				else if(ctrl.lastDamageStyle == "CSS1")
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("ChargedShotKillingBlow");
				}

				// Only enemies with BullyAI count these two. tookNonGunDamage is set in
				// EnemyController.TakeDamage whenever the player hurt the enemy with a non-gun
				// style, and it is cleared by Reset.
				if (enemyController != null && enemyController.CurrentAI as BullyAI != null)
				{
					if (ctrl.lastDamageStyle == "techimpale")
					{
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("ReaperImpaleKillingBlow");
					}

					if (!enemyController.tookNonGunDamage)
					{
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("ReaperGunOnlyKill");
					}
				}

				// Counts KillWhileOtherDazed once if any other enemy in the combat controller is
				// dazed at this moment. The dying enemy itself is skipped, and the loop stops at
				// the first match.
				foreach (BsSceneStateController.StateControllerActor allySoldier in combatController.enemies)
				{
					if (allySoldier.ActorController == enemyController)
					{
						continue;
					}
					
					if (allySoldier.ActorController.stateCatalog.curState.stateName == "dazed")
					{
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("KillWhileOtherDazed");
						break;
					}
				}
				
				// Arena bosses fire an event chosen by enemy class. Corrupted, ranged, Sheriff and
				// unspecified classes fire nothing.
				if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.IsInArenaMode && 
					BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.CombatController.IsActorBoss(ctrl))
				{
					switch(enemyController.EnemyClass)
					{
						case EnemyController.EnemyType.Barman:
							SyberioEventPump.Instance.TriggerEvent("ArenaBossBarman");
							break;
						
						case EnemyController.EnemyType.EliteBarman:
							SyberioEventPump.Instance.TriggerEvent("ArenaBossBurnedBarman");
							break;
						
						case EnemyController.EnemyType.Bully:
							SyberioEventPump.Instance.TriggerEvent("ArenaBossReaper");
							break;
						
						case EnemyController.EnemyType.EliteBully:
							SyberioEventPump.Instance.TriggerEvent("ArenaBossThrasher");
							break;
					}
				}
			}
			else if (ctrl.lastDamageSource != null && null != combatController)
			{
				// A damage source without an ActorController makes killerCtrl null here and
				// counts nothing.
				ActorController killerCtrl = ctrl.lastDamageSource.GetComponent<ActorController>();
				if (killerCtrl != null && killerCtrl.alignment == ActorController.ActorAlignment.ENEMY)
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("EnemyKillOtherEnemy");
				}
			}
		}
		
		// Only EnemyController actors get OnDeadInstant here and the later OnDead from OnUpdate.
		if (enemyController != null) 
		{
			enemyController.OnDeadInstant();
			notified = false;
		}
		else
		{
			notified = true;
		}
	}

	public override bool OnUpdate(ActorController ctrl)
	{
		bool stateChange = base.OnUpdate(ctrl);
		EnemyController enemyController = ctrl as EnemyController;
		// Waits until no move is playing and canRelease allows it. Setting notified before calling
		// OnDead keeps any later update from calling it again.
		if(enemyController != null && ctrl.actions.curMove == null && enemyController.canRelease && notified == false)
		{
			notified = true;
			enemyController.OnDead();
		}
		return stateChange;
	}
}
