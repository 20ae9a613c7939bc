/*
 * Puts an actor into a spawn state in which it cannot move, dive, attack, take damage, be
 * targeted, face or change target, and plays a single spawn move. On leaving, it shows hidden
 * meshes, restores each of those flags and resets input.
 */
using UnityEngine;

public class ASSpawn : ActorState
{
	public ASSpawn()
	{
		stateName = "spawn";
		canEnterSelf = false;
	}

	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter(ctrl);
		ctrl.canMove = false;
		ctrl.canDive = false;
		ctrl.canAttack = false;
		ctrl.canTakeDamage = false;
		ctrl.isValidTarget = false;
		ctrl.faceTarget = false;
		ctrl.canChangeTarget = false;

		// pick a spawn move
		string spawnMove = "spawn";
		// Arena bosses use bossspawn. Other actors pick a random entry of spawnMoves, since the
		// integer Random.Range excludes Count, or fall back to spawn when the list is empty.
		if(SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists  && BsGame.Instance.IsInArenaMode && BsHordeModeSceneController.InstanceExists
			&& BsHordeModeSceneController.Instance.CombatController.IsActorBoss(ctrl))
		{
			spawnMove = "bossspawn";
		}
		else if(ctrl.spawnMoves.Count > 0)
		{
			int moveIndex = Random.Range(0, ctrl.spawnMoves.Count);
			spawnMove = ctrl.spawnMoves[moveIndex];
		}
		
		ctrl.actions.StartMove(ctrl, spawnMove);
	}

	public override bool OnUpdate(ActorController ctrl)
	{
		base.OnUpdate(ctrl);

		// The state ends only when UpdateMove reports a change, so the spawn move itself decides
		// when the actor leaves.
		bool stateChanged = ctrl.actions.UpdateMove(ctrl);
		
		return stateChanged;
	}

	public override void OnLeave(ActorController ctrl)
	{
		base.OnLeave(ctrl);

		ctrl.ShowHiddenMeshes();
		ctrl.canMove = true;
		ctrl.canDive = true;
		ctrl.canAttack = true;
		ctrl.canTakeDamage = true;
		ctrl.isValidTarget = true;
		ctrl.faceTarget = true;
		ctrl.canChangeTarget = true;

		ctrl.ResetInputFlags();
	}
}
