/*
 * Bully attack state: when a hit above damage level 2 lands on a blocking target, the next update
 * sends the attacker into its damage state with a random level of 0 or 2, unless a frenzy window
 * is active.
 */
using UnityEngine;

public class ASBullyAttack : ASAttack
{
	protected bool wasBlocked;
	
	public ASBullyAttack()
	{
	}
	
	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter (ctrl);
		
		wasBlocked = false;
	}

	public override bool OnUpdate(ActorController ctrl)
	{
		bool ret = base.OnUpdate (ctrl);

		BullyAI bullyAi = ctrl.gameObject.GetComponent<BullyAI>();
		// Frenzy window means less than corneredFrenzyTimeout since lastCorneredTime; without
		// BullyAI it never applies.
		bool isFrenzying = (bullyAi != null) ? (Time.time - bullyAi.lastCorneredTime < bullyAi.corneredFrenzyTimeout) : false;

		if(wasBlocked)
		{
			// go into damage state when our target blocks on us
			
			wasBlocked = false;

			if(!isFrenzying)
			{
				int mindex = Random.Range(0, 2);
				if(mindex == 0)
					ctrl.lastDamageLevel = 0;
				else
					ctrl.lastDamageLevel = 2;
					
				desiredState = "damage";
					
				ret = true;
			}
		}
		
		return ret;
	}
	
	public override void OnDealtDamage(ActorController ctrl, ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		base.OnDealtDamage (ctrl, target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		
		if(target.IsBlocking && dmgLevel > 2)
		{
			wasBlocked = true;
		}
	}
}
