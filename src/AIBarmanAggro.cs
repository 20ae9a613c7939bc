using System;
using UnityEngine;

/// <summary>
/// Chase the player and attack when the distance is right.
/// </summary>
[Serializable]
[EnemyAIAttribute]
public class AIBarmanAggro : AISAggressive
{
	// the last damage index that the Barman retaliated against
	private int lastRetaliateDamgeIndex = 0;
	// Set if we want to retaliate against damage
	private bool wantsToRetaliate = false;
	// Determines the amount of time between leap attacks
	private float lastLeapAttack = 0.0f;
	// Determines the amount of time between failed blocks
	private float lastBlockFailTime = 0.0f;
	// Determines the amount of time between charged shot responses
	private float chargedShotResponseTime = 0.0f;
	// Set if the player has begun a charged shot
	private bool PlayerChargedShot = false;

	public override void OnEnter (EnemyAI ai)
	{
		base.OnEnter (ai);

		// Timers start on entry, so the leap, block and charged-shot waits count from when this
		// state begins.
		wantsToRetaliate = false;
		lastLeapAttack = Time.time;
		lastBlockFailTime = Time.time;
		chargedShotResponseTime = Time.time;
		PlayerChargedShot = false;
	}

	public override bool OnUpdate (EnemyAI ai)
	{
		CheckTarget (ai);
		BarmanAI bai = (BarmanAI)ai;

		if(curTarget == null || ai.lurkWhenAggressive == false)
		{
			// Without a target, or when not lurking, the base aggressive behaviour runs unchanged.
			return base.OnUpdate (ai);
		}

		Vector3 actorLoc = ai.transform.position;
		Vector3 targetLoc = curTarget.transform.position;

		// Determine distance
		Vector3 targetVector = actorLoc - targetLoc;
		float distance = targetVector.magnitude;

		// Check for incoming swings and retaliate
		if (ai.ctrl.isAttacking || ai.ctrl.lastDamageTime < ai.ctrl.lastAttackTime)
		{
			// While attacking, or when no hit has landed since the last attack started, the
			// current damage index is marked as handled and any pending retaliation is dropped.
			lastRetaliateDamgeIndex = ai.ctrl.lastDamageIndex;
			if (wantsToRetaliate)
			{
				wantsToRetaliate = false;
			}
		}
		if (lastRetaliateDamgeIndex != ai.ctrl.lastDamageIndex && ai.ctrl.isTakingDamage && distance < bai.maxJumpDist)
		{
			// A new damage index while still taking damage within leap range sets one retaliation.
			// The index is stored so the same hit counts only once.
			wantsToRetaliate = true;
			lastRetaliateDamgeIndex = ai.ctrl.lastDamageIndex;
		}

		// Check for charged shots
		if(PlayerController.InstanceExists && PlayerController.Instance.isAttacking && PlayerController.Instance.currentCombo != null && PlayerController.Instance.currentCombo.style == "hold")
		{
			// The response delay is rolled once per charged shot, on its first frame.
			if(PlayerChargedShot == false)
			{
				// Player just began a charged shot, determine a response time
				PlayerChargedShot = true;
				chargedShotResponseTime = Time.time + UnityEngine.Random.Range(bai.chargedShotResponseMin, bai.chargedShotResponseMax);
			}
		}
		else
		{
			PlayerChargedShot = false;
		}


		// Determine if we're crampted
		bool isCrampted = (ai.backSpaceVector.magnitude + ai.rightSpaceVector.magnitude + ai.leftSpaceVector.magnitude) < ai.defensiveCrampedLashThreshold;

		// Reset accumlated damage if we used a move that would negate it
		if (ai.ctrl.isAttacking)
		{
			if (ai.ctrl.actions.curMove.moveName.Contains("leap") || ai.ctrl.actions.curMove.moveName.Contains("combo"))
			{
				// Leaps and combos clear the accumulated damage, so the threshold must build up
				// again before the next forced response.
				ai.accumulatedDamage = 0;
			}
		}

		// Check for retaliat and attack
		if(isCrampted || ai.accumulatedDamage > bai.damageRetaliateThreshold || (PlayerChargedShot && Time.time > chargedShotResponseTime))
		{
			// Cramped space, heavy accumulated damage, or a charged shot past its response delay
			// forces a response.
			bool doAttack = false;
			// Prioritize melee attacks
			if(distance < ai.circleDistance)
			{
				// shove left or right or hulk smash
				if(UnityEngine.Random.value < bai.threatenedShoveChance)
				{
					// Leaping back needs more than 3 units of room behind; otherwise the boss
					// shoves.
					if(ai.backSpaceVector.magnitude > 3)
					{
						ai.attackStyle = "leapbackleapcombo";
					}
					else
					{
						ai.attackStyle = "shoveleapcombo";
					}
				}
				else
				{
					ai.attackStyle = "hulksmashcombo";
				}
				doAttack = true;
			}
			// Check to jump if in the fudge zone
			else if(distance > bai.minJumpDist && distance < bai.maxJumpDist)
			{
				ai.attackStyle = "leap";
				doAttack = true;
			}
			else
			{
				ai.ctrl.RunTo(curTarget.transform.position);
			}

			if(doAttack)
			{
				ai.ctrl.AttackTarget(curTarget, new Vector2(0,0), ai.attackStyle);
			}
		}
		// Check for a retaliate attack
		else if(wantsToRetaliate)
		{
			bool doAttack = false;
			// Prioritize melee attacks
			if (distance < ai.circleDistance)
			{
				if (ai.ctrl.lastDamageLevel >= 2)
				{
					ai.attackStyle = "shoveleapcombo";
				}
				else
				{
					switch (UnityEngine.Random.Range(0, 2))
					{
					case 0:
						ai.attackStyle = "hulksmash";
						break;
					case 1:
						ai.attackStyle = "hulksmash";
						break;
					}
					doAttack = true;
				}
			}
			// Check to jump if in the fudge zone
			else if(distance > bai.minJumpDist && distance < bai.maxJumpDist)
			{
				ai.attackStyle = "leap";
				doAttack = true;
			}
			else
			{
				ai.ctrl.RunTo(curTarget.transform.position);
			}

			if(doAttack)
			{
				ai.ctrl.AttackTarget(curTarget, new Vector2(0,0), ai.attackStyle);
			}
		}
		// Check for an aggressive leap
		else if(Time.time > lastLeapAttack + bai.leapAttackTimeout
			&& distance < bai.maxJumpDist && distance > bai.minJumpDist)
		{
			if(UnityEngine.Random.value < bai.leapAttackChance)
			{
				ai.attackStyle = "leap";
				ai.ctrl.AttackTarget(curTarget, new Vector2(0,0), ai.attackStyle);
			}
			// The timer restarts even when the roll fails, so a failed roll still waits a full
			// timeout.
			lastLeapAttack = Time.time;
		}
		else
		{
			// Only the style is chosen here; this branch issues no attack.
			switch (UnityEngine.Random.Range(0, 5))
			{
			case 0:
				ai.attackStyle = "R";
				break;
			case 1:
				ai.attackStyle = "L";
				break;
			case 2:
				ai.attackStyle = "RLcombo";
				break;
			case 3:
				ai.attackStyle = "LRcombo";
				break;
			default:
				ai.attackStyle = "hulksmash";
				break;
			}
		}

		// Check for a target near to trigger a block
		// A failed block check below restarts the block cooldown
		if(ai.ctrl.hasTarget && ai.ctrl.curTarget != null)
		{
			ActorController target = ai.ctrl.curTarget.GetComponent<ActorController>();
			// The boss blocks only when its target is attacking it and the block cooldown has
			// passed.
			if(Time.time > lastBlockFailTime + bai.blockTimeout
				&& target.hasTarget && target.curTarget == ai.ctrl.TargetableInstance
				&& target.isAttacking)
			{
				if(distance > ai.circleDistance || UnityEngine.Random.value < bai.blockNearbyChance)
				{
					// Blocking needs the target well in front, with a projection above 0.6. Any
					// failed check restarts the block cooldown.
					if(ai.TargetForwardProject > 0.6f)
					{
						ai.ctrl.wantsToBlock = true;
					}
					else
					{
						ai.ctrl.wantsToBlock = false;
						lastBlockFailTime = Time.time;
					}
				}
				else
				{
					ai.ctrl.wantsToBlock = false;
					lastBlockFailTime = Time.time;
				}
			}
			else
			{
				ai.ctrl.wantsToBlock = false;
			}
		}

		// The base update runs last, so it sees the style and block flag chosen above.
		return base.OnUpdate (ai);
	}
}
