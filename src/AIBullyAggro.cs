/*
 * Picks which attack a bully enemy makes against its current target on each update, then hands
 * control back to the base aggressive state. When the enemy lurks and faces the target, it sets
 * how easily damage interrupts it and rolls timed chances for a frenzy (when cornered or badly
 * hurt), for retaliation after a fresh hit and for a wild attack as the player closes in. It then
 * chooses one of these in order: frenzy, heavy retaliation, wild attack, random leap or a random
 * melee style. The frenzy flag, timeouts and the smoothed player-approach value carry between
 * updates, and OnEnter seeds them.
 */
using UnityEngine;

public class AIBullyAggro : AISAggressive
{
	/// <summary>
	/// Set from the update that starts a frenzy until the controller stops attacking; while set,
	/// every other attack choice is skipped.
	/// </summary>
	bool wasFrenzying = false;

	float wildAttackTimeOut;
	float leapAttackTimeOut;
	/// <summary>
	/// Smoothed measure of how far the player has pushed inside circleDistance while moving closer.
	/// </summary>
	float averagePlayerRelativeDeltaZ;
	float previousPlayerRelativeZ;

	float lastRetaliate;

	public override void OnEnter(EnemyAI ai)
	{
		base.OnEnter (ai);

		BullyAI bullyAi = ai as BullyAI;
		bullyAi.wantsToRetaliate = false;
		bullyAi.wantsToWildAttack = (Random.value < bullyAi.wildAttackChance);

		wildAttackTimeOut = Time.time;
		leapAttackTimeOut = Time.time;

		// Seeded with the current offset so the first update does not read the approach against
		// zero.
		previousPlayerRelativeZ = ai.ctrl.transform.InverseTransformPoint(ai.playerCtrl.transform.position).z;

		lastRetaliate = 0f;
	}

	public override bool OnUpdate(EnemyAI ai)
	{
		BullyAI bullyAi = ai as BullyAI;

		CheckTarget(ai);

		if(curTarget == null || !ai.lurkWhenAggressive)
			return base.OnUpdate(ai);

		if(ai.TargetForwardProject < 0.6f)
			return base.OnUpdate (ai);
		
		Vector3 diff = ai.transform.position - curTarget.transform.position;
		float dist = diff.magnitude;

		// Example: back, right and left space of 0.5, 0.3 and 0.4 sum to 1.2, so a threshold of
		// 1.5 counts as cornered.
		bool isCornered = ai.backSpaceVector.magnitude + ai.rightSpaceVector.magnitude + ai.leftSpaceVector.magnitude < ai.defensiveCrampedLashThreshold;

		// set minimum react level
		if(wasFrenzying)
		{
			// not reactable during frenzying
			ai.ctrl.minDamageReactLevel = 100;
		}
		else if(ai.ctrl.isAttacking)
		{
			// hard to interrupt anyway while attacking
			ai.ctrl.minDamageReactLevel = 2;
		}
		else
		{
			ai.ctrl.minDamageReactLevel = 1;
		}
		ai.ctrl.defaultMinDamageReactLevel = ai.ctrl.minDamageReactLevel;

		// check frenzy update

		bool startFrenzy = false;
		// Rolled at most once per corneredFrenzyTimeout; lastCorneredTime resets whether or not
		// the roll succeeds, and ASBullyAttack reads it to tell a frenzy window.
		if(Time.time > bullyAi.lastCorneredTime + bullyAi.corneredFrenzyTimeout)
		{
			bullyAi.lastCorneredTime = Time.time;
			if((isCornered && Random.value < bullyAi.frenzyCornerChance) || 
			   (ai.accumulatedDamage > bullyAi.damageRetaliateThreshold && Random.value < bullyAi.frenzyDamageChance))
			{
				startFrenzy = true;
				// Cleared so the same stored damage cannot start another frenzy.
				ai.accumulatedDamage = 0f;
			}
		}

		// double check even if we don't match the thresholds, we still get a chance to use retaliate
		if(ai.ctrl.isTakingDamage && bullyAi.lastRetaliateDamgeIndex != ai.ctrl.lastDamageIndex && Time.time > lastRetaliate + bullyAi.retaliateTimeout)
		{
			// Each hit is weighed once: its index must differ from the one last retaliated
			// against.
			lastRetaliate = Time.time;
			bullyAi.wantsToRetaliate = (Random.value < bullyAi.retaliateChance);
		}

		// detect player approaching us

		Vector3 playerRelativePos = ai.ctrl.transform.InverseTransformPoint(ai.playerCtrl.transform.position);
		float playerRelativeZ = playerRelativePos.z;
		float playerRelativeDeltaZ;
		// Counts only when the player's local z shrank and it is moving; with circleDistance 3, z
		// of 2 gives 1 and z of 5 gives 0.
		if(previousPlayerRelativeZ - playerRelativeZ > 0.00001f && ai.playerCtrl.isMoving)
			playerRelativeDeltaZ = Mathf.Max(ai.circleDistance - playerRelativeZ, 0f);
		else
			playerRelativeDeltaZ = 0f;
		previousPlayerRelativeZ = playerRelativeZ;
		// Example: deltas 1, 1, 0, 0, 0 give 0.5, 0.75, 0.375, 0.1875, 0.09375.
		averagePlayerRelativeDeltaZ = averagePlayerRelativeDeltaZ * 0.5f + playerRelativeDeltaZ * 0.5f;

		if(averagePlayerRelativeDeltaZ > 0.1f && Time.time > wildAttackTimeOut)
		{
			// init chance to do wildAttack the next time mid-approaching
			bullyAi.wantsToWildAttack = (Random.value < bullyAi.wildAttackChance);
			wildAttackTimeOut = Time.time + bullyAi.wildAttackInterval;
		}

		if(startFrenzy)
		{
			// initiate frenzy attack
			ai.attackStyle = "frenzy";
			ai.ctrl.AttackTarget(curTarget, new Vector2(0f, 0f), ai.attackStyle);
			ai.ctrl.canAttack = true;
			
			wasFrenzying = true;
			bullyAi.ctrl.damageMoves = bullyAi.frenzyDamageMoves;
		}
		else if(wasFrenzying)
		{
			// keeps frenzying until the frenzy is done
			ai.ctrl.canAttack = false;
			
			// The frenzy is over once the attack ends, so normal damage moves return and pending
			// retaliation is dropped.
			if(!ai.ctrl.isAttacking)
			{
				ai.ctrl.canAttack = true;

				wasFrenzying = false;
				bullyAi.wantsToRetaliate = false;

				Debug.Log("REAPER: NORMAL damage moves");
				bullyAi.ctrl.damageMoves = bullyAi.normalDamageMoves;
			}
		}
		else if(dist < ai.circleDistance && bullyAi.wantsToRetaliate)
		{
			// heavy hit

			// randomize which move to use
			switch(Random.Range(0, 2))
			{
			// Random.Range with ints excludes the maximum, so this is an even pick of two.
			case 0:
				ai.attackStyle = "special1";
				break;
			default:
				ai.attackStyle = "special2";
				break;
			}

			ai.ctrl.AttackTarget(curTarget, new Vector2(0f, 0f), ai.attackStyle);

			// Recorded so this hit cannot trigger another retaliation.
			bullyAi.lastRetaliateDamgeIndex = ai.ctrl.lastDamageIndex;
			bullyAi.wantsToRetaliate = false;
			ai.ctrl.canAttack = true;
		}
		else if(dist > ai.circleDistance && bullyAi.wantsToWildAttack)
		{
			// wild attack

			// randomize which move to use
			switch(Random.Range(0, 3))
			{
			case 0:
				ai.attackStyle = "medium1";
				break;
			case 1:
				ai.attackStyle = "special1";
				break;
			default:
				ai.attackStyle = "special2";
				break;
			}

			ai.ctrl.AttackTarget(curTarget, new Vector2(0f, 0f), ai.attackStyle);

			// Cleared so another wild attack needs a fresh roll.
			bullyAi.wantsToWildAttack = false;
		}
		else
		{
			bool wantsToRandomLeap = false;
			// Leap is rolled at most once per randomLeapTimeout, and only when beyond
			// circleDistance.
			if(Time.time > leapAttackTimeOut && dist > ai.circleDistance)
			{
				leapAttackTimeOut = Time.time + bullyAi.randomLeapTimeout;
				wantsToRandomLeap = (Random.value < bullyAi.randomLeapChance);
			}

			if(wantsToRandomLeap)
			{				
				// decide on attack
				ai.attackStyle = "leap";
				maxAttackDistance = bullyAi.randomLeapDistance;
			}
			else
			{
				// lunge towards player
				maxAttackDistance = ai.circleDistance;

				// attack
				float dot = Vector3.Dot(diff, ai.ctrl.transform.right);
				
				// randomize which move to use
				switch(Random.Range(0, 10))
				{
				// Ten equal cases; 6 and 7 and 8 and 9 pick by side, since diff points from target
				// to bully: a target one unit to the bully's left gives dot 1.
				case 0:
					ai.attackStyle = "strong";
					break;
				case 1:
					ai.attackStyle = "medium1";
					break;
				case 2:
					ai.attackStyle = "medium2";
					break;
				case 3:
					ai.attackStyle = "fast";
					break;
				case 4:
					ai.attackStyle = "combo1";
					break;
				case 5:
					ai.attackStyle = "combo2";
					break;
				case 6:
				case 7:
				{
					if(dot >= 0.2f)
						ai.attackStyle = "medium1";
					else if(dot <= 0.2f)
						ai.attackStyle = "strong";
					else
						ai.attackStyle = "fast";
				}
					break;
				case 8:
				case 9:
				{
					if(dot >= 0.2f)
						ai.attackStyle = "medium2";
					else
						ai.attackStyle = "medium1";
				}
					break;
				}
			}
		}

		// Whatever style was chosen, the result comes from the base update.
		return base.OnUpdate(ai);
	}
}
