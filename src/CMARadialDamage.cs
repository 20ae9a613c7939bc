/*
 * Deals damage to each valid targetable object within a range and angular arc in front of the
 * actor. It hits once at Start and again on every Update until normalized time reaches the end. A
 * hit list for the current run skips targets on later passes unless repeats are allowed, and it
 * makes the hit or block sound play only on a target's first hit. Damage is either a fixed amount
 * or recomputed by a callback on every pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class CMARadialDamage : CMADamage {
	public delegate float GetDamageCallback(ActorController ctrl);
	
	protected float dmg;
	/// <summary>
	/// When set, its result replaces dmg at the start of every damage pass.
	/// </summary>
	protected GetDamageCallback dmgCallback;
	protected int dmgLvl;
	protected float dmgStunTime;
	protected int dmgStunFrames;
	protected float dmgRange;
	protected float minAng;
	protected float maxAng;
	protected bool repeat;
	protected float dur;
	protected int frameDur;
	
	protected string sound;
	
	protected float startTime;
	
	protected string effect;
	
	protected float staggerDist;
	
	protected string blockSound;
	protected string blockEffect;
	
	protected DamageType		dmgType;
	protected bool				blockable;
	
	/// <summary>
	/// Cleared at Start; with repeats allowed, the same target can be added many times.
	/// </summary>
	protected List<TargetableObject> hitTargets = new List<TargetableObject>();
	
	
	public CMARadialDamage(float damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0, float staggerDistance = 0, float damageRange = 2, float minAngle = -45, float maxAngle = 45, int damageDuration = 0, string hitSound = "hit", string damageEffect = "",  string blockedSound = "blocked", string blockedEffect = "", bool repeatTargets = false, bool isBlockable = true) {
		dmg = damage;
		dmgCallback = null;
		dmgLvl = damageLevel;
		dmgRange = damageRange;
		minAng = minAngle;
		maxAng = maxAngle;
		
		repeat = repeatTargets;
		
		sound = hitSound;
		
		effect = damageEffect;
		
		staggerDist = staggerDistance;
		
		dmgStunFrames = stunFrames;
		frameDur = damageDuration;
		
		blockSound = blockedSound;
		blockEffect = blockedEffect;

		dmgType = damageType;
		blockable = isBlockable;
	}
	
	public CMARadialDamage(GetDamageCallback damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0, float staggerDistance = 0, float damageRange = 2, float minAngle = -45, float maxAngle = 45, int damageDuration = 0, string hitSound = "hit", string damageEffect = "",  string blockedSound = "blocked", string blockedEffect = "", bool repeatTargets = false, bool isBlockable = true) {
		dmg = 0;
		dmgCallback = damage;
		dmgLvl = damageLevel;
		dmgRange = damageRange;
		minAng = minAngle;
		maxAng = maxAngle;
		
		repeat = repeatTargets;
		
		sound = hitSound;
		
		effect = damageEffect;
		
		staggerDist = staggerDistance;
		
		dmgStunFrames = stunFrames;
		frameDur = damageDuration;
		
		blockSound = blockedSound;
		blockEffect = blockedEffect;

		dmgType = damageType;
		blockable = isBlockable;
	}
	
	protected virtual void DealDamage(ActorController ctrl) {
		var actorPos	= ctrl.transform.position;
		var facing		= ctrl.transform.forward;
		var right		= ctrl.transform.right;
		
		if (dmgCallback != null) {
			dmg = dmgCallback(ctrl);
		}
		
		foreach (TargetableObject target in BSUtil.targets) {
			// The actor itself, invalid targets and, unless repeat is set, targets already hit
			// this run are skipped.
			if (target.gameObject == ctrl.gameObject || target.IsValidTarget == false || (!repeat && hitTargets.Contains(target))) {
				continue;
			}
			
			Vector3 targetPos = target.transform.position;
			Vector3 delta = targetPos - actorPos;
			
			float ang = Vector3.Angle(delta, facing);
			// Vector3.Angle is unsigned, from 0 to 180, so the side comes from the dot product
			// with the actor's right vector.
			bool isRight = Vector3.Dot(delta, right) >= 0;
			
			// Right-side targets test the angle against maxAng and left-side ones test the negated
			// angle against minAng. With the defaults -45 and 45, a target 30 degrees to the left
			// passes since -30 > -45, and one 60 degrees off fails.
			if (delta.magnitude <= dmgRange && ((isRight && ang < maxAng) || (!isRight && -ang > minAng))) {
				// Modifiers are applied per target, so the same base damage can come out
				// differently for each one.
				float damage = ctrl.ApplyDamageDealtModifiers(dmg, target.gameObject, dmgType);
				target.TakeDamage(ctrl.gameObject, damage, dmgLvl, dmgStunTime, effect, blockEffect, staggerDist, dmgType, blockable);
				
				// Checked before the Add below, so the sound plays only on the first hit of each
				// target.
				if (!hitTargets.Contains(target)) {
					if (!target.IsBlocking) {
						SoundBank.Play(sound, ctrl.transform.position);
					} else {
						SoundBank.Play(blockSound, ctrl.transform.position);
					}
				}
				
				hitTargets.Add(target);

				ctrl.lastAttackTime = Time.time;
				// Records the actor's current target, which need not be the object just hit.
				ctrl.lastAttackTarget = ctrl.curTarget;
			}
		}
	}
	
	override public float Start (ActorController ctrl) {
		
		// A negative stun frame count leaves dmgStunTime at its earlier value.
		if (dmgStunFrames >= 0) {
			dmgStunTime = (float)dmgStunFrames * move.frameTime;
		}
		
		// damageDuration defaults to 0, which gives a zero duration.
		if (frameDur >= 0) {
			dur = (float)frameDur * move.frameTime;
		}
		
		hitTargets.Clear();
		startTime = Time.time;
		
		DealDamage(ctrl);
		
		base.Start(ctrl);
		
		return dur;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		// Damage passes run on every update before the end, so with repeat on, a target that stays
		// in the arc is hit each time.
		bool end = t >= 0.99999f;
		if (!end) {
			DealDamage(ctrl);
		}
		// Finishes only when both the base action and this action's time have reached the end.
		return base.Update(ctrl, t) && end;
	}
}
