using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base state for the enemy AI. It acquires and drops the player as a target, rolls between
/// aggressive and defensive on a timer, triggers taunts, and nudges idle enemies apart. A true
/// return from OnUpdate means desiredState has been set.
/// </summary>
public class AIState {
	public string stateName;
	public string desiredState;
	public bool canEnterSelf = false;						// whether or not it's okay to re-enter the same state when we think we need to
	
	public float nextAttackStateChangeTime;
	
	public virtual void OnEnter(EnemyAI ai){
		ai.curStateName = stateName;
		ai.nextStateName = string.Empty;
		
		// With no previous state this is the first entry, so the attack-state timer is due at once
		// and the first OnUpdate picks aggressive or defensive straight away.
		nextAttackStateChangeTime = ai.prevStateName == string.Empty ? 0 : Time.time+BSUtil.ValueWithVariance(ai.defensiveStateChangeTimeout, ai.defensiveStateChangeVariance);
	}
	
	public virtual bool OnUpdate(EnemyAI ai){
		
		if(ai.playerCtrl == null || ai.playerTarget == null)
			return false;

		bool stateChanged = false;
		Vector3 delta = ai.playerCtrl.transform.position - ai.transform.position;
		EnemyController ctrl = ai.ctrl;
		
		// target is the player and it's alive, but we aren't targeting it yet
		if (ai.playerCtrl.isAlive && ai.playerCtrl.isValidTarget && (!ctrl.hasTarget || ctrl.curTarget != ai.playerTarget)){
			// we don't have the player as a target and the player is in range, get one
			if(ctrl.currentCombatController == null || ctrl.currentCombatController.ActivationTriggered){	
				// The look cone is checked first; the proximity range below catches the player
				// whatever our facing.
				float facingAngle = Vector3.Angle(delta, ai.transform.forward);
				
				if(facingAngle < ai.lookDetectionAngle && delta.sqrMagnitude < ai.lookDetectionRange*ai.lookDetectionRange)
					ctrl.SetTarget(ai.playerTarget);
				else if (delta.sqrMagnitude < ai.proximityDetectionRange*ai.proximityDetectionRange)	// if the player is within immediate proximity, no need to face them
					ctrl.SetTarget(ai.playerTarget);
			}
			
			// Making the timer due now forces an immediate aggressive/defensive roll on the frame
			// the target is acquired.
			if(ctrl.hasTarget)
				nextAttackStateChangeTime = Time.time;
		}else{
			// forget about the target if we're out of range
			if(delta.sqrMagnitude > ai.loseTargetRange*ai.loseTargetRange) {
				ctrl.SetTarget(null);
			}
		}
		
		if(ctrl.hasTarget) {
			// check to see when we should switch desired states to ease the pressure
			if (Time.time >= nextAttackStateChangeTime) {	
				desiredState = "aggressive";
				
				float defensiveChance = GetDefensiveStateChance(ai);
				
				if(Random.value < defensiveChance) {
					desiredState = "defensive";
				}

				stateChanged = true;
				nextAttackStateChangeTime = Time.time+BSUtil.ValueWithVariance(ai.defensiveStateChangeTimeout, ai.defensiveStateChangeVariance);
			}
		}else{
			desiredState = "neutral";
			stateChanged = true;
		}
		
		// check for taunting
		if ((ai.ctrl.hasTarget) && (ai.doesTaunt) && ((ai.lastTauntTime + ai.tauntInterval) <= Time.time))
		{
			if (!ai.playerCtrl.isAlive || ai.TimedDeactivation)
			{
				ai.currentTauntMove = "taunt";
				desiredState = "taunt";
				return true;
			}
		}
		
		// Overlap avoidance runs only while standing still so it never overrides a move in
		// progress.
		if(!ai.ctrl.isMoving && ai.avoidOverlap)
			DoOverlapAvoidance(ai);
		
		return stateChanged;
	}
	
	public virtual void SwitchToCombatMode(EnemyAI ai)
	{
		
	}
	
	public virtual void DoOverlapAvoidance(EnemyAI ai) {
		Vector3 pos = ai.transform.position;
		
		Vector3 clamp;
		
		bool clampResult = BSUtil.ClampMoveVector(pos, pos, ai.ctrl, out clamp);
		
		// A false result means the position overlaps something and clamp holds where to go
		// instead.
		if(!clampResult){
			ai.ctrl.RunTo(clamp);
		}
		
	}
	
	public virtual float GetDefensiveStateChance(EnemyAI ai) {
		// This is the width of the health band above min, not an upper bound; a zero width means
		// no defensive chance at all.
		float range = ai.ctrl.MaxHealth * ai.defensiveHealthPercentMax;
		float min = ai.ctrl.MaxHealth * ai.defensiveHealthPercentMin;
			
		if(range != 0) {
			float normalized = Mathf.Clamp((ai.ctrl.CurHealth - min) / range, 0.0f, 1f);
			
			// Chance falls as health rises. Example: MaxHealth 100, min 0.2, max 0.5 gives min 20,
			// range 50; health 45 gives normalized 0.5 and half the max chance, health 70 or more
			// gives 0, health 20 or less gives the full max chance.
			float chance = (normalized < 1) ? ((normalized == 0) ? ai.defensiveStateChangeMaxChance : Mathf.Lerp(ai.defensiveStateChangeMaxChance, 0, normalized)) : 0;
	
			// Staying defensive adds stickiness, so the result can go past 1 and make the switch
			// to defensive certain.
			if(stateName == "defensive"){
				chance += ai.defensiveStateStickiness;
			}

			return chance;
		}
		
		return 0;
		
	}
	
	public virtual void OnLeave(EnemyAI ai){
		ai.prevStateName = stateName;
		ai.curStateName = string.Empty;
	}
}

/// <summary>
/// Calm wandering state. It also keeps the AI facing the player when the player is in another
/// combat room.
/// </summary>
public class AISNeutral : AIState {
	
	public AISNeutral(){
		stateName = "neutral";
	}
	
	protected float lastWanderTime;
	
	protected bool wasMoving;
	protected float nextWanderTime;
	protected float nextTauntTime;
	
	public override void OnEnter(EnemyAI ai){
		base.OnEnter(ai);

		wasMoving = ai.ctrl.isMoving;
		
		nextTauntTime = Time.time+ai.neutralTauntInterval+Random.value*ai.neutralTauntVariance;
	}
	
	public override bool OnUpdate(EnemyAI ai){
		bool stateChanged = base.OnUpdate(ai);
		
		
		// force us to face the player if we shouldn't be in this combat room
		if(SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists) {
			BsCombatController currentController = ai.ctrl.currentCombatController;
			
			// While the player is in another room the target is cleared by hand and any state
			// change from the base is cancelled, so the AI stays neutral.
			if(SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController == currentController){
				ai.ctrl.SetTarget(currentController.player.ActorController.TargetableInstance);	
			}else{	//  player isn't in this room
				if(PlayerController.InstanceExists){
					ai.ctrl.RotateTo(PlayerController.Instance.transform.position);
				}
				
				ai.ctrl.hasTarget = false;
				ai.ctrl.curTarget = null;
				stateChanged = false;
			}
		}

		
		
		if(!ai.ctrl.isMoving) {
			// The frame movement stops only restarts the wander timer; a new wander begins once
			// that timer runs out.
			if( ai.wanderWhenNeutral && wasMoving) {
				nextWanderTime = Time.time+BSUtil.ValueWithVariance(ai.wanderTimeout, ai.wanderTimeoutVariance);
			}else if(ai.wanderWhenNeutral && Time.time > nextWanderTime) {
				float dist = BSUtil.ValueWithVariance(ai.wanderDist, ai.wanderDistVariance);
			
				if(ai.ctrl.collisionInfo != null){
					// Wandering along the average collision normal moves away from whatever we are
					// touching.
					Vector3 offsetVector = dist*ai.ctrl.collisionInfo.GetAverageNormal3D(ai.transform.position.y);
					ai.ctrl.WalkTo(ai.ctrl.transform.position+offsetVector);	
				}else{
					// Random.value*360 is in degrees but Cos and Sin take radians; the result is
					// still some direction of length dist on the ground plane.
					float dir = Random.value*360f;
					Vector3 clampWander = dist*(new Vector3(Mathf.Cos(dir), 0, Mathf.Sin(dir)));
					ai.ctrl.WalkTo(ai.ctrl.transform.position+clampWander);
				}
			}
			wasMoving = false;
		}else{
			wasMoving = true;
		}
		
		
		// A failed taunt roll waits a full interval before retrying; a successful one leaves
		// nextTauntTime as it is until the next OnEnter.
		if(ai.tauntsWhileNeutral && ai.neutralTauntMoves.Length > 0 && nextTauntTime < Time.time){
			if(Random.value < ai.neutralTauntChance){
				ai.currentTauntMove = ai.neutralTauntMoves[Random.Range(0,ai.neutralTauntMoves.Length)];
				desiredState = "taunt";
				stateChanged = true;
			}else{
				nextTauntTime = Time.time+ai.neutralTauntInterval+Random.value*ai.neutralTauntVariance;
			}
		}
		
		int threshold = ai.neutralRetaliateAttackThreshold;
		
		if(threshold > 0){
			int powerLevel = 0;
			
			// Full power counts as upgrade level 0, the largest reduction.
			if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.FullPower)
				powerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverQuickDraw);
			
			// this code will probably only be hit in hardcore mode
			threshold = Mathf.Max(1, threshold- (3 - powerLevel));

			if(ai.consecutiveRangedAttacksSustained > threshold && ai.ctrl.curTarget != null)
			{
				if((ai.ctrl.transform.position-ai.ctrl.curTarget.transform.position).magnitude <= ai.retaliateLeapMaxDistance)
				{
					ai.ctrl.wantsToBlockRetaliate = true;
					ai.ctrl.attackStyle = ai.retaliateLeapMove;
				}
			}
			
		}
		
		return stateChanged;
	}
	
	public override void OnLeave(EnemyAI ai){
		base.OnLeave(ai);
		ai.ctrl.StopMoving();
	}
}

/// <summary>
/// Attacking state. The AI circles the target, waits for an opening, respects how many others are
/// already attacking, and may leap sideways.
/// </summary>
public class AISAggressive : AIState {
	
	public AISAggressive(){
		stateName = "aggressive";
	}
	
	public TargetableObject curTarget;
	public ActorController targetCtrl;
	public List<ActorController> respectList;
	
	public bool circling = false;
	public float nextCircleTime;

	public bool seekingOpening = false;
	public float nextSeekOpeningTime;
	
	public float lastMoveTime;
	
	public float lastLeapCircleAttemptTime;
	public float lastLeapTime;
	public int consecutiveLeaps;
	
	public float nextRearAttackChanceTime;
	
	public Vector3 debugPos;
	
	protected float maxAttackDistance;
	
	protected bool startedFreeAttack;
	
	/// <summary>
	/// Registration with the target's attacker list follows curTarget, so the old target is
	/// unregistered before switching; this keeps other enemies' attacker counts accurate.
	/// </summary>
	public virtual void CheckTarget(EnemyAI ai){
		if(curTarget != ai.ctrl.curTarget){
			if(targetCtrl != null)
				targetCtrl.UnregisterAttacker(ai.ctrl);
			
			curTarget = (ai.ctrl.hasTarget && ai.ctrl.curTarget != null) ? ai.ctrl.curTarget : null;
			
			if(curTarget != null)
				targetCtrl = curTarget.GetComponent<ActorController>();
			
			if(targetCtrl != null)
				targetCtrl.RegisterAttacker(ai.ctrl);

			ResetStatus();
		}
	}
	
	public virtual void ResetStatus()
	{
		circling = false;
		seekingOpening = false;
	}
	
	public override void OnEnter(EnemyAI ai){
		base.OnEnter(ai);

		CheckTarget(ai);
		
		maxAttackDistance = ai.circleDistance;
		
		startedFreeAttack = false;
	}
	
	public override bool OnUpdate(EnemyAI ai){
		bool stateChanged = base.OnUpdate(ai);

		CheckTarget(ai);
		
		if(curTarget != null) {
			SwitchToCombatMode(ai);
		}

		if(curTarget == null || !ai.lurkWhenAggressive)
			return stateChanged;

		// if we're too far out, move in again
		Vector3 aiPos = ai.transform.position;
		Vector3 targetPos = curTarget.transform.position;
		Vector3 deltaPos = targetPos - aiPos;

		float distance = deltaPos.magnitude;
		Debug.DrawLine(aiPos, debugPos, Color.magenta);
		// Outside circle distance, stop and wait a timeout, then run to a point on the line to the
		// target between attack and circle distance.
		if(distance > ai.circleDistance){
			if(!ai.ctrl.isMoving) {
				if(!circling) {
					nextCircleTime = Time.time+BSUtil.ValueWithVariance(ai.circleMoveTimeout, ai.circleMoveTimeoutVariance);
					circling = true;
				}else if(Time.time > nextCircleTime){
					// Example: attackDistance 2 and circleDistance 5 give a distance in the
					// variance range around 2 of up to 3, never below circleMinMove.
					float dist = Mathf.Max(ai.circleMinMove, BSUtil.ValueWithVariance(ai.attackDistance, ai.circleDistance-ai.attackDistance));
					
					Vector3 circlePos = targetPos + (aiPos-targetPos).normalized*dist;
					
					debugPos = circlePos;
					ai.ctrl.RunTo(circlePos);
				}
				
			}else{
				circling = false;
			}
			seekingOpening = false;
		}
		
		if(distance < maxAttackDistance || ai.freeAttack) {
			
			if(!ai.ctrl.isAttacking) {
				bool shouldAttack = false;
				
				// The projections come from EnemyAI; this branch gives a chance to attack while
				// the player's back is turned, rolled at most once per seek-opening timeout.
				if(ai.TargetFacingProjection > ai.RearThreshold && ai.TargetForwardProject > 0 && Time.time > nextRearAttackChanceTime)
				{
					nextRearAttackChanceTime = Time.time+BSUtil.ValueWithVariance(ai.seekOpeningTimeout, ai.seekOpeningTimeoutVariance);
			
					// the player is in back of us...
					if(Random.value < ai.RearAggressiveAttackChance)
					{
						shouldAttack = true;
					}
				}
				
				if(!seekingOpening) {
					nextSeekOpeningTime = Time.time+BSUtil.ValueWithVariance(ai.seekOpeningTimeout, ai.seekOpeningTimeoutVariance);
					seekingOpening = true;
				}else if(Time.time > nextSeekOpeningTime) {
					shouldAttack = true;
				}
				
				// Even a chosen attack may be skipped when the forward projection is low.
				if(ai.TargetForwardProject < .6f && Random.value < ai.playerBehindAttackSkip)
					shouldAttack = false;	// skip the attack
				
				if(shouldAttack || ai.freeAttack) {
					
					int attackerCount = 0;
					
					if(targetCtrl != null) {
						
						if(targetCtrl.isTakingDamage || targetCtrl.isAttacking)
							attackerCount++;
						
						for(int i = 0; i < targetCtrl.attackers.Count; i++) {
							EnemyController attacker = targetCtrl.attackers[i] as EnemyController;
							
							if(null == attacker)
								continue;
							
							if(attacker.isAlive && attacker.IsDamageImminent) {
								attackerCount++;
							}
						}
						
					}
					
					
					bool overlappingAlly = false;
					
					if(respectList != null && respectList.Count > 0){
						List<BSUtil.ControllerOverlapData> ol = BSUtil.GetControllerOverlaps(ai.ctrl.transform.position, curTarget.transform.position, ai.ctrl);
						
						for(int i = 0; i < ol.Count; i++){
							BSUtil.ControllerOverlapData data = ol[i];
							
							if(respectList.Contains(data.ctrl)){
								overlappingAlly = true;
								// When an ally from respectList stands in the way, we circle on
								// the next check instead of attacking.
								nextCircleTime = Time.time; // if we can't have our opening, go circle
								break;
							}
						}
					}
					
					// Attack if forced, if the player isn't attacking, or if we beat
					// respectsPlayerChance and the player is not facing us, dissuasion fails, or
					// we are alone; otherwise back off to defensive.
					if(ai.freeAttack || !PlayerController.Instance.isAttacking ||
						(	Random.value >= ai.respectsPlayerChance &&
						 	(ai.TargetFacingProjection > ai.FrontThreshold ||
							Random.value >= ai.FrontAggressiveAttackDissuasion || ai.isAlone)))
					{
						if(ai.freeAttack || (!overlappingAlly && attackerCount <= ai.simultaneousAttackLimit)){
							ai.ctrl.AttackTarget(curTarget, new Vector2(0,0), ai.attackStyle);
							startedFreeAttack = ai.freeAttack;
						}
					}else{
						stateChanged = true;
						desiredState = "defensive";
					}
					
					
				}
				
			}else{
				seekingOpening = false;
				
				// freeAttack is cleared only once the attack it started is running, so it forces
				// exactly one attack.
				if(startedFreeAttack){
					ai.freeAttack = false;
					startedFreeAttack = false;
				}
			}
			
			// The 0.25s gap after the last reposition stops a fresh move being issued every frame.
			if(!ai.ctrl.isAttacking && !ai.ctrl.isMoving && Time.time-lastMoveTime > .25f && !ai.freeAttack){
				if(Time.time >= lastLeapTime+ai.LeapCircleConsecutiveTime)
					consecutiveLeaps = 0;
				
				bool didLeap = false;

				if( consecutiveLeaps < ai.LeapCircleMaxConsecutiveJumps &&
					Time.time > lastLeapCircleAttemptTime+ai.LeapCircleTimeout &&
					ai.LeapCircle &&
					Random.value <= ai.LeapCircleChance &&
					ai.ctrl.hasTarget && ai.ctrl.curTarget != null)
				{
					// compare the target's facing against our left and right sides
					float leftDot = Vector3.Dot(-ai.ctrl.transform.right, ai.ctrl.curTarget.transform.forward);	
					float rightDot = Vector3.Dot(ai.ctrl.transform.right, ai.ctrl.curTarget.transform.forward);
				
					didLeap = true;
				
				
					string leapMove;
				
					// Leap toward the side the target's forward points away from, only when more
					// than 3 units of space are free that way.
					if(leftDot < rightDot){
						leapMove = "leapleft";
						didLeap = ai.leftSpaceVector.magnitude > 3;
					}else{ 
						leapMove = "leapright";
						didLeap = ai.rightSpaceVector.magnitude > 3;
					}
					
					if(didLeap){
						ai.ctrl.AttackTarget(ai.ctrl.curTarget, new Vector2(0,0), leapMove);
						
						consecutiveLeaps++;
					
						lastLeapTime = Time.time;
					}
				}


				if(!didLeap && ai.ctrl.curTarget != null)
				{
					Vector3 flockVector = -ai.transform.forward;
					// apply a simple flocking impulse
					for(int i = 0; i < BSUtil.controlledObjects.Count; i++) 
					{
						
						if(BSUtil.controlledObjects[i] == ai.gameObject || BSUtil.controlledObjects[i] == ai.ctrl.curTarget.gameObject)
							continue;
						
						// Each other controlled object pushes us away with twice its offset; the
						// target and ourselves are skipped.
						flockVector += (ai.transform.position-BSUtil.controlledObjects[i].transform.position)*2f;
					}
					
					
					float dist = Mathf.Max(ai.circleMinMove, BSUtil.ValueWithVariance(ai.attackDistance, ai.circleDistance-ai.attackDistance));
					
					Vector3 circlePos = ai.ctrl.curTarget.transform.position + flockVector.normalized*dist;
				
					
					ai.ctrl.RunTo(circlePos);
					
					lastMoveTime = Time.time; 
				}
				
				lastLeapCircleAttemptTime = Time.time;
			}
			
			
			
			circling = false;
		}
		
		int threshold = ai.aggressiveRetaliateAttackThreshold;
		
		if(threshold > 0){
			int powerLevel = 0;
			
			if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.FullPower)
				powerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverQuickDraw);
			
			// this code will probably only be hit in hardcore mode
			threshold = Mathf.Max(1, threshold- (3 - powerLevel));

			if(ai.consecutiveRangedAttacksSustained > threshold && curTarget != null)
			{
				// A near move is preferred within attack distance; the leap is used farther out,
				// up to retaliateLeapMaxDistance, and only if we have that move.
				if(distance <= ai.attackDistance && ai.ctrl.actions.HasMove(ai.retaliateNearMove))
				{
					ai.ctrl.wantsToBlockRetaliate = true;
					ai.ctrl.attackStyle = ai.retaliateNearMove;
				}
				else if (distance <= ai.retaliateLeapMaxDistance && ai.ctrl.actions.HasMove(ai.retaliateLeapMove))
				{
					ai.ctrl.wantsToBlockRetaliate = true;
					ai.ctrl.attackStyle = ai.retaliateLeapMove;
				}
			}
			
		}
		
		return stateChanged;
	}
	
	public override void OnLeave(EnemyAI ai){
		base.OnLeave(ai);
		
		if(targetCtrl != null)
			targetCtrl.UnregisterAttacker(ai.ctrl);
	}
}

/// <summary>
/// Backing-off state. The AI keeps its distance, lashes out when cornered or pressed too long, and
/// returns to aggressive on a timer or when the player comes round the front.
/// </summary>
public class AISDefensive : AIState {
	
	public bool backing = false;
	public bool triedSwitch = false;

	public float nextBackTime;
	
	public float defensiveReturnTime;
	
	public float targetProximityTime;
	
	public AISDefensive(){
		stateName = "defensive";
	}
	
	public override bool OnUpdate(EnemyAI ai){
		bool stateChanged = base.OnUpdate(ai);
		
		// A return time of zero means OnEnter has not set one yet.
		if(Time.time > defensiveReturnTime && defensiveReturnTime > 0){
			desiredState = "aggressive";
			return true;
		}
		
		if(!ai.ctrl.hasTarget || ai.ctrl.curTarget == null || !ai.backWhenDefensive)
			return stateChanged;
			
		Vector3 aiPos = ai.transform.position;
		Vector3 targetPos = ai.ctrl.curTarget.transform.position;
		Vector3 deltaPos = aiPos-targetPos;

		float distToBack = deltaPos.magnitude;
		
		if(distToBack < ai.backDistance) { // player is in back
			if(!ai.ctrl.isMoving) {
				if(!backing){
					nextBackTime = Time.time+BSUtil.ValueWithVariance(ai.backTimeout, ai.backTimeoutVariance);
					backing = true;
				}else if(Time.time > nextBackTime){
					Vector3 vecToPlayer = (aiPos-targetPos);
					
					Vector3 backDest = targetPos + vecToPlayer.normalized*ai.backDistance;
					// make sure we move far enough
					Vector3 curVec = targetPos - aiPos;
					// This replaces the earlier backDest: we step straight away from the target by
					// at least backMinMove or the current distance, whichever is larger.
					backDest = aiPos + vecToPlayer.normalized*Mathf.Max(curVec.magnitude, ai.backMinMove);
					
					ai.ctrl.WalkTo(backDest);
				}
			}else{
				backing = false;
			}
			
			
			// check for attack or if we need to get the hell outta here
			if(Time.time-targetProximityTime > ai.defensiveLashTime ||
				(ai.backSpaceVector.magnitude+ai.rightSpaceVector.magnitude+ai.leftSpaceVector.magnitude < ai.defensiveCrampedLashThreshold &&
				 	distToBack <= ai.attackDistance)) { // lash back if we're too close
				
				if(!ai.ctrl.isAttacking) {
					TargetableObject curTarget;
					ActorController curTargetCtrl = null;
			
					curTarget = (ai.ctrl.hasTarget && ai.ctrl.curTarget != null) ? ai.ctrl.curTarget : null;
			
					if(curTarget != null)
						curTargetCtrl = curTarget.GetComponent<ActorController>();
					
					if(curTargetCtrl != null) {
						
						int attackerCount = 0;
						
						if(curTargetCtrl != null) {
							
							if(curTargetCtrl.isTakingDamage || curTargetCtrl.isAttacking)
								attackerCount++;
							
							for(int i = 0; i < curTargetCtrl.attackers.Count; i++) {
								ActorController attacker = curTargetCtrl.attackers[i];
								
								if(attacker.isAlive){
									if(attacker.isAttacking || attacker.wantsToAttack) {
										attackerCount++;
									}
								}
							}
						}
						
						if(attackerCount <= ai.simultaneousAttackLimit){
							ai.ctrl.AttackTarget(curTarget, new Vector2(0,0), ai.defensiveLashAttack);
						}
					}
				}
				
				desiredState = "aggressive";
				return true;
			}
		}else{
			// This timer measures only continuous time the target has spent inside backDistance.
			targetProximityTime = Time.time;
		}
		
		if(ai.TargetFacingProjection > ai.FrontThreshold && !triedSwitch)
		{
			// The front-facing switch is rolled only once per defensive stay.
			triedSwitch = true;
			// player is coming around the front, head back to being aggressive
			if(Random.value <= ai.RearAggressiveSwitchChance)
			{
				desiredState = "aggressive";
				return true;
			}
		}
		
		
		int threshold = ai.defensiveRetaliateAttackThreshold;
		
		if(threshold > 0){
			int powerLevel = 0;
			
			if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.FullPower)
				powerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverQuickDraw);
			
			// this code will probably only be hit in hardcore mode
			threshold = Mathf.Max(1, threshold- (3 - powerLevel));

			if(ai.consecutiveRangedAttacksSustained > threshold && ai.ctrl.curTarget != null)
			{
				if((ai.ctrl.transform.position-ai.ctrl.curTarget.transform.position).magnitude <= ai.retaliateLeapMaxDistance)
				{
					ai.ctrl.wantsToBlockRetaliate = true;
					ai.ctrl.attackStyle = ai.retaliateLeapMove;
				}
			}
			
		}
		
		// Returns false even when the base call reported a change, so those base changes are
		// dropped here.
		return false;
	}
	
	public override void OnEnter(EnemyAI ai){
		base.OnEnter(ai);

		// calculate a time when we need to switch back to aggressive
		defensiveReturnTime = Time.time+BSUtil.ValueWithVariance(ai.returnToAggressiveTimeout, ai.returnToAggressiveTimeoutVariance);
		targetProximityTime = Time.time;
		triedSwitch = false;
		
		if(ai.ctrl.curTarget == null)
			return;
		
		// do a lil leap if we can
		Vector3 aiPos = ai.transform.position;
		Vector3 targetPos = ai.ctrl.curTarget.transform.position;
		Vector3 deltaPos = aiPos-targetPos;

		float distToBack = deltaPos.magnitude;
		
		if(ai.ctrl.curTarget != null && ai.defensiveLeapChance > Random.value && distToBack < ai.backDistance) // player is in back
		{
		
			// find a direction that we can move in
			string leapMove = "leapback";
			float l = ai.leftSpaceVector.sqrMagnitude;
			float r = ai.rightSpaceVector.sqrMagnitude;
			float b = ai.backSpaceVector.sqrMagnitude;
			
			// Leap toward the roomiest side, preferring back on ties with it and right when left
			// and right tie.
			if(r > b && r >= l) {
				leapMove = "leapright";
			}else if(l > b && l >= r) {
				leapMove = "leapleft";
			}
			
			ai.ctrl.AttackTarget(ai.ctrl.curTarget, new Vector2(0,0), leapMove);
		}
	}
}

/// <summary>
/// The taunt ends as soon as the current move is no longer the taunt move.
/// </summary>
public class AISTaunt : AIState {	//should be really small, just a longer cooldown-like state
	
	private bool MoveStarted = false;		//Need to know when taunt actually starts, otherwise it will register as complete immediately when trying to taunt
	
	public AISTaunt(){
		stateName = "taunt";
	}
	
	public override void OnEnter(EnemyAI ai){
		base.OnEnter(ai);
		ai.lastTauntTime = Time.time;
		MoveStarted = false;
	}
	
	public override bool OnUpdate(EnemyAI ai){
		if (MoveStarted)
		{
			if ((ai.ctrl.actions.curMove == null) || (ai.ctrl.actions.curMove.moveName != ai.currentTauntMove))
			{
				desiredState = "neutral";
				return true;
			}
		}
		else
		{
			if(PlayerController.InstanceExists){
				// The taunt is played as an attack move aimed at the player.
				ai.ctrl.AttackTarget(PlayerController.Instance.TargetableInstance, Vector2.zero, ai.currentTauntMove);
				MoveStarted = true;
			}else{
				desiredState = "neutral";
				return true;
			}
		}
		
		return false;
	}
}
