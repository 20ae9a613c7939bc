/*
 * Barman attack action that records whether a hit it dealt landed on a blocking target, clearing
 * the flag on each entry so it reflects only the current attack.
 */
using System;
using UnityEngine;

/// <summary>
/// Determines if the hit was blocked or not
/// </summary>
[Serializable]
[EnemyActionAttribute]
public class ASBarmanAttack : ASAttack {
	protected bool wasBlocked = false;
	
	public override void OnEnter(ActorController ctrl) {

		base.OnEnter(ctrl);
		wasBlocked = false;
	}
	
	public override void OnDealtDamage(ActorController ctrl, ActorController target, float dmg, int dmgLevel, 
	                                   float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		base.OnDealtDamage(ctrl, target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);

		// Hits with damage level zero never count as blocked.
		if(target.IsBlocking && dmgLevel > 0)
		{
			wasBlocked = true;
		}
	}
}
