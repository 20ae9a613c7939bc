using UnityEngine;


/// <summary>
/// The base type for all actor states.
/// Implements the base behavior for handling input and properties of the actor in this state.
/// </summary>
public class ActorState {
	public bool canEnterSelf = false; // each state has its own flag for when it can pass back to itself in the GetStateTransition method.  By default this is false,
								      // but it can make sense for states like Attack where we want to allow them to string together with no idle in between.
	public string stateName = "ACTORSTATE"; // name must be set to the StateName in child state implementation
	public string desiredState = string.Empty;

	public virtual void OnEnter( ActorController ctrl ) {
		ctrl.curStateName  = stateName; // for debugging, set the state name first thing in OnEnter.
		ctrl.nextStateName = string.Empty;
		this.desiredState  = string.Empty;
	}

	// call this one to find out if a transition is needed to move to another state. ex: idle -> move
	// it just returns a bool that we use in OnUpdate to decide if we should do the transition.
	public virtual bool GetStateTransition( ActorController ctrl ) {
		// Refresh the target first so the checks below use current data.
		ctrl.UpdateTarget();
		bool result = false;
		// Distance the move target must exceed before movement starts; the test compares squares
		// to avoid a square root.
		float moveFP = ctrl.footprintRadius * ctrl.footprintMoveStartPercent;

		float unlockTime = -1;
		// A missing entry for the current style sets -1, meaning no per-style unlock time.
		if (ctrl.attackStyle != null && ctrl.moveUnlockTime.TryGetValue(ctrl.attackStyle, out unlockTime) == false)
		{
			unlockTime = -1;
		}

		// Deciding which state to transition to!
		if (ctrl.CurHealth <= 0.001f)
		{
			desiredState = "dead";
			result = true;		        
		}
		else if (ctrl.wantsToBlockRetaliate && ctrl.canAttack) {
			// ai only: attack after our last blocked attack recovery is over
			desiredState = "attack";
			result = true;
		} else if (ctrl.canTakeDamage && ctrl.minDamageReactLevel <= ctrl.lastDamageLevel && (!ctrl.isAttacking || ctrl.allowDamageInterrupt) 
			&& ctrl.lastDamageReactIndex != ctrl.lastDamageIndex && !ctrl.IsBlocking
			&& Time.time - ctrl.lastDamageTime < ctrl.damageReactionTimeout && Time.time > ctrl.damageReactionTimeout) { // don't interrupt with damage reaction if we've already reacted
			desiredState = "damage";
			result = true;
		} else if (ctrl.canBlock && ctrl.wantsToBlock && (Time.time > ctrl.damageStunReleaseTime || ctrl.IsBlocking) ) {
				desiredState = "block";
				result = true;
			} else if (ctrl.canAttack && ctrl.wantsToAttack && Time.time > ctrl.damageStunReleaseTime && (Time.time > ctrl.attackUnlockTime || (unlockTime > -1E-5f && Time.time > unlockTime)) ) {
				desiredState = "attack";
				result = true;
			}
			else if (ctrl.canDive && ctrl.wantsToDive) {
				desiredState = "dive";
				result = true;
			}
			else if (ctrl.wantsToMove && ctrl.canMove && 
					((!ctrl.isMoving &&	Vector3.SqrMagnitude(ctrl.moveTarget - ctrl.transform.position) > moveFP * moveFP) ||
					( ctrl.isMoving && 	Vector3.SqrMagnitude(ctrl.moveTarget - ctrl.transform.position) > moveFP * moveFP))) {
				desiredState = "move";
				result = true;
			}
			else if (!ctrl.isDiving && !ctrl.isAttacking && !ctrl.isTakingDamage)
			{
				desiredState = "idle";
				result = true;
			}
		
		// Without canEnterSelf, a state never reports a move back to itself.
		return result && (desiredState != stateName || canEnterSelf);
	}

	// call this one to do all on update processing of a state EXCEPT for GetStateTransition.
	public virtual bool OnUpdate( ActorController ctrl ) {
		// handle staggerVector - only settable in attackee actions via TakeDamage --> staggerDistance parameter.
		if (ctrl.staggerVector.magnitude > 1E-05f)
		{
			float staggerMag = ctrl.staggerVector.magnitude;
			Vector2 staggerDir = ctrl.staggerVector / (staggerMag);
			Vector2 deltaStagger = staggerDir * Mathf.Min(ctrl.staggerVector.magnitude, ctrl.staggerSpeed * Time.deltaTime);
			ctrl.staggerVector -= deltaStagger;
			Vector3 staggerMove = ctrl.transform.position + new Vector3(deltaStagger.x, 0, deltaStagger.y);
			ctrl.transform.position = staggerMove;
			
			// spawn some dust for the stagger
			if ( staggerMag > .25f && SyberioExplicitSingletonComponent<EffectBank>.InstanceExists )
			{
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StartEmitParticles("staggerDust", 
					ctrl.transform, Vector3.zero, Quaternion.identity );
				ctrl.StaggerDust = true;
			}
			// shut off the dust left from the stagger above.
			else if( ctrl.StaggerDust )
			{
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles("staggerDust");
				ctrl.StaggerDust = false;
			}
		}
		// shut off the dust left from the stagger above.
		else if( ctrl.StaggerDust )
		{
			SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles("staggerDust");
			ctrl.StaggerDust = false;
		}
		
		// Transition checks run after stagger so the movement applies even on the frame the state
		// changes.
		return GetStateTransition(ctrl);
	}

	// call this on leaving the state.
	public virtual void OnLeave( ActorController ctrl ) {
		ctrl.prevStateName = stateName;
		ctrl.curStateName  = string.Empty;
	}

	#region PUBLIC API
	// helper function to give the controller the data it needs for walking to a position. abstracted so input controllers can call directly.
	public virtual void WalkTo( ActorController ctrl, Vector3 moveTo, bool strafe) {
		ctrl.wantsToMove = true;
		ctrl.wantsToMoveQuickly = false;
		ctrl.UpdateMoveTarget(moveTo);
		ctrl.moveStrafe = strafe;
	}

	// same as above except for running.
	public virtual void RunTo( ActorController ctrl, Vector3 moveTo, bool strafe ) {
		ctrl.wantsToMove = true;
		ctrl.wantsToMoveQuickly = true;
		ctrl.UpdateMoveTarget(moveTo);
		ctrl.moveStrafe = strafe;
	}
	
	public virtual void StopMoving( ActorController ctrl ) {
		ctrl.wantsToMove = false;
	}

	// helper function to give the controller the data it needs to dive to a position. abstracted so input controllers can call directly.
	public virtual void DiveTo( ActorController ctrl, Vector3 diveTo ) {
		ctrl.wantsToDive = true;
		ctrl.divePos = diveTo;
	}

	// core actor functions that can be called from other states, should be low cost on if tests and object field sets.
	
	// when the input controller or ai controller wants to change targets
	public virtual void SetTarget( ActorController ctrl, TargetableObject obj ) {
		// Asking for the current target cancels any pending change.
		if (ctrl.curTarget == obj) {
			ctrl.wantsToChangeTarget = false;
		} else {
			ctrl.wantsToChangeTarget = true;
			ctrl.nextTarget = obj;
		}
	}

	// when the input controller or ai controller wants us to attack a target.
	public virtual void AttackTarget( ActorController ctrl, TargetableObject obj, Vector2 attackAngle, string attackStyle ) {
		SetTarget(ctrl, obj);
		ctrl.wantsToAttack = true;
		ctrl.attackAngle = attackAngle;
		ctrl.attackStyle = attackStyle;
	}

	// called when we're taking damage
	public virtual float TakeDamage( ActorController ctrl, GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, 
	                                string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable ) 
	{
		// Invulnerable actors take nothing; no effects, stun or stagger are applied.
		if (ctrl.canTakeDamage == false)
		{
			return 0;
		}
		
		// propagate the event to the attackers's actor controller for their effects to modify the damage
		// each effect can return a modified damage amount, resulting is a stacking modifier effect of sorts
		ActorController attacker = source.GetComponent<ActorController>();
		if (null != attacker)
		{
			// The attacker's effects may change damage before difficulty scaling and blocking.
			dmg = attacker.OnDealingDamage(ctrl, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		}
		
		//we just make it easily accessible for status ailments that need a bit more info (if we are the player or not)
		bool isPlayer = PlayerController.InstanceExists && ctrl == PlayerController.Instance;
		
		//Make display of player damage take into account player damage multipliers but not damage taken.
		if (PlayerController.InstanceExists && PlayerController.Instance.CurrentDifficultySettings != null)
		{
			// The player gets the incoming scale and everyone else the outgoing scale.
			dmg *= isPlayer? PlayerController.Instance.CurrentDifficultySettings.IncomingDamageScale : PlayerController.Instance.CurrentDifficultySettings.OutgoingDamageScale;	
		}

		//isBlockable damage can kill you even if you tried to retaliate / counter attack
		//not blockable we can cheat and kill the guard, we don't want you to be able to retal afterward.
		bool allowPlayerToLive = true;
		// A blocked hit can bring health down to 1 at the lowest, never to 0. Unblocked hits use 0
		// as the floor.
		if (ctrl.IsBlocking && isBlockable) {
			dmg *= ctrl.blockedDamageModifier;
			allowPlayerToLive = false;
		} else {
			//hit is not blockable OR we're not blocking, reset our non blocked hit cooldown
			ctrl.lastNonBlockedHitTime = Time.time;
		}
		
		dmg = ctrl.ApplyDamageTakenModifiers(dmg, source, damageType);
		
		// Health never goes negative.
		ctrl.CurHealth =  Mathf.Max( ctrl.CurHealth - dmg, allowPlayerToLive ? 0f : 1f);
		// explicitly don't block if we're dead
		if(ctrl.CurHealth <= 0.0f)
		{
			isBlockable = false;
		}
		ctrl.lastDamageTime = Time.time; // its a hack to go in this state on time but it seems to work...
		ctrl.lastDamageSource = source;
		ctrl.lastDamageAmount = dmg;
		ctrl.lastDamageLevel = dmgLevel;
		// Raising the index tells states a new hit arrived; states compare it with
		// lastDamageReactIndex.
		ctrl.lastDamageIndex++;
		if (attacker != null) {
			ctrl.lastDamageStyle = attacker.actions.curMove != null ? attacker.actions.curMove.moveName : string.Empty;
		} else {
			ctrl.lastDamageStyle = string.Empty;
		}
		
		// STUN!
		float reactionStunTime = Time.time + stunTime;
		// Stun only extends; a shorter stun never cuts an existing one short.
		if (reactionStunTime > ctrl.damageStunReleaseTime &&
			//stun only applies if we passed the min damage react level for us
			dmgLevel >= ctrl.minDamageReactLevel
		    ) {
			ctrl.damageStunReleaseTime = reactionStunTime;
		}
		
		// perform damage push
		Vector3 damageVec = source.transform.position - ctrl.transform.position;
		damageVec.y = 0;
		damageVec.Normalize();
		
		if( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists )
		{
			if( false == ctrl.IsBlocking || false == isBlockable ) {
				// normal damage effect
				if( string.IsNullOrEmpty(damageEffect) == false) {
					ctrl.EmitParticles(damageEffect, damageVec, true);
				}
			}
			else if( string.IsNullOrEmpty(blockEffect) == false ) {
				// blocking effect
				ctrl.EmitParticles(blockEffect, damageVec, false);
			}
		}
		
		// give feedback to attacker, so they know to reset stuff like combos
		if(attacker)
		{
			attacker.OnDealtDamage(ctrl, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		}
		
		Vector2 staggerVec = new Vector2(damageVec.x, damageVec.z);
		// Pushes away from the source, scaled by distance and the actor's own stagger scale.
		ctrl.staggerVector = -staggerVec * staggerDistance * ctrl.staggerScale;
		
		return dmg;
	} // TakeDamage
	
	public virtual float OnDealingDamage(ActorController ctrl, ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		return dmg;
	}
	
	public virtual void OnDealtDamage(ActorController ctrl, ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
	}
	
	/// <summary>
	/// Clears all wishes from the input or AI so nothing left over from the last frame gets acted
	/// on.
	/// </summary>
	public virtual void ResetInputFlags(ActorController ctrl) {
		ctrl.wantsToMove = false;
		ctrl.wantsToDive = false;
		ctrl.wantsToAttack = false;
		ctrl.wantsToBlock = false;
		ctrl.wantsToChangeTarget = false;
	}
	#endregion
} // ActorState
