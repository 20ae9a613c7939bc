/*
 * Deals a single hit of damage to the actor's current target when the move action starts. The hit
 * lands if the target is within range and inside the allowed angular arc, or if it is flagged as
 * always targetable. Damage is fixed or computed by a callback, then passed through the actor's
 * damage modifiers before the target takes it, and a hit or block sound plays at the target. The
 * action has no duration of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class CMATargetDamage : CMADamage {
	public delegate float GetDamageCallback(ActorController ctrl);
	
	protected float dmg;
	protected GetDamageCallback dmgCallback;
	protected int dmgLvl;
	protected float dmgStunTime;
	protected int dmgStunFrames;
	protected float dmgRange;
	
	protected string sound;
	protected string effect;
	
	protected string blockSound;
	protected string blockEffect;
	
	protected float staggerDist;
	
	protected float minAng;
	protected float maxAng;
	
	protected List<ActorController> hitTargets = new List<ActorController>();	// not really used, but could come in handy.
	
	protected DamageType		dmgType;
	protected bool				blockable;
	
	public CMATargetDamage(float damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0, float staggerDistance = 0, float damageRange = 2, float minAngle = -45, float maxAngle = 45, string hitSound = "hit", string damageEffect = "", string blockedSound = "blocked", string blockedEffect = "", bool isBlockable = true) {
		dmg = damage;
		dmgCallback = null;
		dmgLvl = damageLevel;
		dmgStunFrames = stunFrames;
		dmgRange = damageRange;
		
		sound = hitSound;
		effect = damageEffect;
		
		staggerDist = staggerDistance;
		
		minAng = minAngle;
		maxAng = maxAngle;
		
		blockSound = blockedSound;
		blockEffect = blockedEffect;
		
		dmgType = damageType;
		blockable = isBlockable;
	}
	
	public CMATargetDamage(GetDamageCallback damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0, float staggerDistance = 0, float damageRange = 2, float minAngle = -45, float maxAngle = 45, string hitSound = "hit", string damageEffect = "", string blockedSound = "blocked", string blockedEffect = "", bool isBlockable = true) {
		dmg = 0;
		dmgCallback = damage;
		dmgLvl = damageLevel;
		dmgStunFrames = stunFrames;
		dmgRange = damageRange;
		
		sound = hitSound;
		effect = damageEffect;
		
		staggerDist = staggerDistance;
		
		minAng = minAngle;
		maxAng = maxAngle;
		
		blockSound = blockedSound;
		blockEffect = blockedEffect;
		
		dmgType = damageType;
		blockable = isBlockable;
	}
	
	protected virtual void DealDamage(ActorController ctrl) {
		if (dmgCallback != null) {
			// The callback runs even when there is no target to hit.
			dmg = dmgCallback(ctrl);
		}
		
		if (ctrl.hasTarget == false || ctrl.curTarget == null) {
			return;
		}
		
		// A negative stun frame count leaves dmgStunTime at its earlier value.
		if (dmgStunFrames >= 0) {
			dmgStunTime = (float)dmgStunFrames * move.frameTime;
		}
		
		TargetableObject target = ctrl.curTarget;
		
		Vector3 targetPos = target.transform.position;
		Vector3 delta = targetPos - ctrl.transform.position;
		
		float ang = Vector3.Angle(delta, ctrl.transform.forward);
		// Vector3.Angle is unsigned, so the side comes from the dot product with the actor's right
		// vector.
		bool right = Vector3.Dot(delta, ctrl.transform.right) >= 0;
		
		// AlwaysTargetable skips both the range and arc tests. Otherwise, with the default arc of
		// -45 to 45, a target 50 degrees to the right is missed.
		if (target.AlwaysTargetable || (delta.magnitude <= dmgRange && ((right && ang < maxAng) || (!right && -ang > minAng)))) {
			float damage = ctrl.ApplyDamageDealtModifiers(dmg, target.gameObject, dmgType);
			target.TakeDamage(ctrl.gameObject, damage, dmgLvl, dmgStunTime, effect, blockEffect, staggerDist, dmgType, blockable);
			
			ctrl.lastAttackTime = Time.time;
			ctrl.lastAttackTarget = ctrl.curTarget;
			
			// Blocking is read after TakeDamage, so the sound reflects the target's state after
			// the hit.
			if (!target.IsBlocking) {
				// Unlike the radial version, the sound plays at the target's position rather than
				// the attacker's.
				SoundBank.Play(sound, target.transform.position);
			} else {
				SoundBank.Play(blockSound, target.transform.position);
			}
		}
	}
		
	override public float Start (ActorController ctrl) {
		DealDamage(ctrl);

		return base.Start(ctrl);
	}
}
