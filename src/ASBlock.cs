using UnityEngine;

/// <summary>
/// This implements the block state where we freeze and are able to absorb some of the damage but not all.
/// </summary>
public class ASBlock : ActorState {
	protected float blockStartTime;
	protected bool unblockableHit;

	public ASBlock() {// constructor
		this.stateName = "block";
		this.canEnterSelf = false;
	}

	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		ctrl.collisionPriority = 3;
		ctrl.IsBlocking = true;
		blockStartTime = Time.time;
		ctrl.wantsToMove = false;
		ctrl.wantsToDive = false;
		ctrl.wantsToAttack = false;
		ctrl.wantsToBlockRetaliate = false;
		// yucky hardcoded "block"
		ctrl.actions.StartMove(ctrl, "block");
		ctrl.staggerVector = Vector2.zero;// for when you start blocking while being staggered by someone else
		unblockableHit = false;
	}

	public override bool OnUpdate(ActorController ctrl) {
		// Each blocked hit plays a blocked-hit move once, if this actor has one.
		if (ctrl.lastDamageReactIndex < ctrl.lastDamageIndex) {
			// hit blocked, do hit reaction if possible
			ctrl.lastDamageReactIndex = ctrl.lastDamageIndex; // permit one reaction per incoming damage 
			if( ctrl.actions.HasMove("blockedhit") )
			{
				ctrl.actions.StartMove(ctrl, "blockedhit");
			}
		}
		bool result = base.OnUpdate(ctrl);

		// on animation end do next state
		bool moveDone = ctrl.actions.UpdateMove(ctrl);

		// Returns to the block loop when anything else is playing or a move finishes.
		if (ctrl.actions.curMove == null || ((ctrl.actions.curMove.moveName != "block" && ctrl.actions.curMove.moveName != "blockedhit") || moveDone)) {
			ctrl.actions.StartMove(ctrl, "block");
		}
		
		if (unblockableHit)
		{
			desiredState = "damage";
			result = true;
		}
		
		// Leaving needs the stun to be over and the minimum block time to have passed, unless
		// death, an unblockable hit or a retaliation forces it.
		return result && (Time.time > ctrl.damageStunReleaseTime && Time.time > ctrl.minBlockTime + blockStartTime ||
			desiredState=="dead" || unblockableHit || desiredState == "attack");
	}

	public override void OnLeave(ActorController ctrl) {
		base.OnLeave(ctrl);
		ctrl.IsBlocking = false;
		ctrl.wantsToMove = false;
		// Marks all hits as handled so no damage reaction fires for hits absorbed while blocking.
		ctrl.lastDamageReactIndex = ctrl.lastDamageIndex; // force an update if the body check regained us but our index is unreset
		ctrl.minDamageReactLevel = 0; // waiting for input
	}

	#region PUBLIC FUNCTIONS
	public override float TakeDamage(ActorController ctrl, GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, 
	                                string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable )
	{
		// The flag is set before base damage runs, so the next update forces the damage state.
		if (!isBlockable)
		{
			unblockableHit = true;
		}
		return base.TakeDamage(ctrl, source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
	}
	#endregion
}
