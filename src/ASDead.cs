using UnityEngine;

// permanent state for a controller whose character has been killed.
public class ASDead : ActorState {
	public ASDead() {
		this.stateName = "dead";
	}

	public override void OnEnter (ActorController ctrl)
	{
		base.OnEnter (ctrl);
		ctrl.collisionPriority = 100;
		ctrl.ClearAllEffects();
		
		// The death move and slow motion play only on the first death, while isAlive is still
		// true.
		if(ctrl.isAlive && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			if(ctrl.enabledSlowmoCombat)
			{	
				SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Set(0.3f, 0.6f, 0.2f, 1.15f);
			}
	
			string deathMove = ctrl.GetDeathMove();
			ctrl.actions.StartMove( ctrl, deathMove );
		}
		
		ctrl.isAlive = false;
		ctrl.canMove = false;
		ctrl.canDive = false;
		ctrl.canAttack = false;
		ctrl.canTakeDamage = false;
		ctrl.isValidTarget = false;
		ctrl.faceTarget = false;
		ctrl.canChangeTarget = false;
		ctrl.curTarget = null;
		ctrl.hasTarget = false;
		// Health is forced to zero so the transition logic keeps selecting dead.
		ctrl.CurHealth = 0;
		ctrl.lastDamageTime = 0;
	}

	public override bool OnUpdate (ActorController ctrl)
	{
		// stay STILL! Don't do a thing and stay down when attacked.
		ctrl.actions.UpdateMove( ctrl );
		// The base check keeps choosing dead while health is zero, so the actor stays here until
		// something outside restores health.
		return base.OnUpdate (ctrl);
	}

	public override void OnLeave (ActorController ctrl)
	{
		base.OnLeave (ctrl);
		// Leaving death fully restores the actor's abilities and clears wishes.
		ctrl.isAlive = true;
		ctrl.canMove = true;
		ctrl.canDive = true;
		ctrl.canAttack = true;
		ctrl.canTakeDamage = true;
		ctrl.isValidTarget = true;
		ctrl.faceTarget = true;
		ctrl.canChangeTarget = true;
		ctrl.wantsToMove = false;
		ctrl.wantsToDive = false;
		ctrl.wantsToBlock = false;
		ctrl.wantsToAttack = false;
	}
}
