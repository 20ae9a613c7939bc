using UnityEngine;

/// <summary>
/// This state controls the player's attacking abilities.
/// It looks ahead on the combo chain to determine if some move is next.  if it is, it lets a comboed move play out.
/// </summary>
public class ASAttack : ActorState {
	protected ActorController attackTarget;
	protected Vector2 attackAngle;
	protected string attackStyle;

    public ASAttack() { 	// constructor
		this.stateName = "attack";
		// Re-entry lets attacks chain without idle between them.
		this.canEnterSelf = true; // allow reentry to ourself in GetStateTransition.
	}

	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		ctrl.collisionPriority = 5;
		ctrl.canMove = false; // we can't move while attacking, but can block
		ctrl.canDive = false; // no diving
		ctrl.isAttacking = true;
		ctrl.wantsToMove = false;
		ctrl.wantsToDive = false;
		ctrl.wantsToAttack = false;
		ctrl.wantsToBlockRetaliate = false;
		// The target is briefly unlocked so it can refresh on entry, then locked for the attack.
		ctrl.canChangeTarget = true;
		ctrl.UpdateTarget();
		ctrl.canChangeTarget = false;

		attackAngle = ctrl.attackAngle;
		attackStyle = ctrl.attackStyle;
		ctrl.lastAttackIndex++;

		// start the animation
		ctrl.actions.StartMove(ctrl, attackStyle);

		// reset the whole dict, we can cool down this attack style as soon as we start another one
		ctrl.moveUnlockTime.Clear();
	}

	public override bool OnUpdate(ActorController ctrl) {
		bool result = base.OnUpdate(ctrl);

		// on animation end do next state
		bool moveDone = ctrl.actions.UpdateMove(ctrl) || 
			(ctrl.wantsToAttack && ctrl.actions.CanComboTo(ctrl.attackStyle));

		if (moveDone)
		{
			ctrl.isAttacking = false;
			ctrl.canChangeTarget = true;
			ctrl.wantsToMove = false;
		}
	
		// Leaves only when the attack ends or the actor dies, so damage cannot cut the animation
		// unless the rules allow it.
		return result && (moveDone || desiredState=="dead");
	}

	public override void OnLeave(ActorController ctrl) {
		base.OnLeave(ctrl);
		ctrl.canMove = true;
		ctrl.canDive = true;
		ctrl.faceTarget = true;
		ctrl.isAttacking = false;
		ctrl.canChangeTarget = true;
		// Restores the default damage react level.
		ctrl.minDamageReactLevel = ctrl.defaultMinDamageReactLevel;
	}

	#region PUBLIC API
	public override void AttackTarget( ActorController ctrl, TargetableObject obj, Vector2 attackAngle, string attackStyle ) {
		// allow combo attack edits
		if ( ctrl.wantsToAttack && ctrl.actions.CanComboUpcoming(ctrl.attackStyle) )
		{
			var nextAttackCanUpdateTarget = ctrl.actions.CanComboUpcoming(attackStyle);
			if ( !nextAttackCanUpdateTarget || obj != ctrl.curTarget )
			{
				ctrl.wantsToChangeTarget = false;
				return;
			}
		}

		base.SetTarget(ctrl, obj);
		base.AttackTarget(ctrl, obj, attackAngle, attackStyle);
	}
	
	/// <summary>
	/// Left empty so targets cannot switch during an attack; AttackTarget calls the base version
	/// directly.
	/// </summary>
	public override void SetTarget( ActorController ctrl, TargetableObject obj ) {
		// we're already attacking, basically disable target switching since our target is already set.
	}
	#endregion
}
