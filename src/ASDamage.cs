using UnityEngine;

/*
 * Enter damaged state when we're hit and turn off all inputs/AI
 * Shakes us a bit with the react animation (stumble, hunch up, whatever)
 */
public class ASDamage : ActorState {
	protected int lastDamageLevelResponse;
	protected float lastDamageResponseTime;
	protected bool lastDamageInterrupted;
	protected float lastDamageResponseTimeout = 0.75f;
	
    public ASDamage() {
		// constructor
		this.stateName = "damage";
		// Re-entry lets repeated hits restart the reaction.
		this.canEnterSelf = true; // allow stringing damage states together when you get combo'd down.
	}
	
	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		ctrl.collisionPriority = 2;
		ctrl.canMove = false;
		ctrl.canDive = false;
		ctrl.canAttack = false;
		ctrl.canBlock = false;
		ctrl.isTakingDamage = true;
		
		// Without damage overlap, the actor is immune until it leaves this state.
		if( false == ctrl.allowDamageOverlap )
		{
			ctrl.canTakeDamage = false;
		}
		ctrl.wantsToMove = false;
		ctrl.wantsToDive = false;
		ctrl.wantsToAttack = false;
		ctrl.canChangeTarget = false;
		
		if (ctrl.faceDamageSource && ctrl.lastDamageSource != null) {
			TargetableObject lastDamageTarget = ctrl.lastDamageSource.GetComponent<TargetableObject>();
			if (lastDamageTarget != null) {
				ctrl.hasTarget = true;
				ctrl.curTarget = lastDamageTarget;
				ctrl.RotateTowards(ctrl.curTarget.transform.position);
			}
		}
		
		// The level is clamped to available moves and the ceiling. For example, level 5 with 3
		// moves and ceiling 4 picks index 2.
		ctrl.lastDamageReactLevel = Mathf.Clamp(ctrl.lastDamageLevel, 0, System.Math.Min(ctrl.damageMoves.Count-1, ctrl.damageReactLevelCeiling));
		if (ctrl.damageMoves.Count == 0 || ctrl.damageReactLevelCeiling < 0) {
			// this is the old code path
			ctrl.actions.StartMove(ctrl, "hitsoft");
		} else {
			ctrl.actions.StartMove(ctrl, ctrl.damageMoves[ctrl.lastDamageReactLevel]); // hitsoft, hitmed, hitstrong, knockdown, bounce, killed
		}

		lastDamageLevelResponse = ctrl.lastDamageReactLevel;
		lastDamageResponseTime = Time.time;
		// Marks this hit as handled, so only a later hit can trigger re-entry.
		ctrl.lastDamageReactIndex = ctrl.lastDamageIndex; // permit one reaction per incoming damage 
	}

	public override bool OnUpdate(ActorController ctrl) {
		bool moveDone = ctrl.actions.UpdateMove(ctrl);
		// Cleared before the base update so desiredState holds only this frame's choice.
		desiredState = string.Empty; // this is a bit of a hack, but it works to make us come back here if we get hit again, once only. see GetStateTransition in the base class.
									// it'll check if we're getting hit
									// otherwise it will let the animation play completely out... best of both worlds kinda.
		bool result = base.OnUpdate(ctrl);
		// reset state when we think we've been stunned long enough
		// this will also exit the state early if we're marked dead
		return (moveDone && (Time.time > ctrl.damageStunReleaseTime ||
			(result && desiredState == "damage"))) ||
			(result && desiredState == "dead");
	}

	public override void OnLeave(ActorController ctrl) {
		base.OnLeave(ctrl);
		ctrl.isTakingDamage = false;

		// On a chained hit, records whether the previous reaction was cut short.
		if( desiredState == "damage" )
		{
			lastDamageInterrupted = !ctrl.actions.UpdateMove(ctrl);
		}
		else
		{
			lastDamageInterrupted = false;
			lastDamageLevelResponse = 0;
		}
		ctrl.canMove = true;
		ctrl.canDive = true;
		ctrl.canAttack = true;
		ctrl.canBlock = true;
		ctrl.canChangeTarget = true;
		// Always restores vulnerability, even if entry turned it off.
		ctrl.canTakeDamage = true;
		ctrl.minDamageReactLevel = 0; // waiting for input set this every time you start an attack
		ctrl.faceTarget = true;
		ctrl.isTakingDamage = false;
	}
}
