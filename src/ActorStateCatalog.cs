/*
 * Defines the dazed actor state, an empty "null" state, and the catalog that holds named states
 * and switches between them. Each frame the catalog's OnUpdate runs the current state's OnUpdate,
 * and a true result or a pending forced change calls DoStateChange. DoStateChange picks the next
 * name in order: the forced name, then the state's desiredState, then the default when the name is
 * unknown. It calls OnLeave on the old state, then OnEnter and one OnUpdate on the new one. Each
 * state object is shared for every entry, so ASDazed resets its fields in OnEnter and restores the
 * saved values in OnLeave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ASDazed : ActorState
{
	public ASDazed()
	{
		stateName = "dazed";
		canEnterSelf = false;
	}

	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter(ctrl);
		// Kept so OnLeave can put back the idle animation after it is swapped for "stun".
		defaultIdle = ctrl.idleAnim;
		ctrl.idleAnim = "stun";
		starEffect = "stunStars";
		// Cleared on each entry so OnLeave only restores damage moves that this entry replaced.
		previousDamageMoves = null;
		ctrl.ClearAllEffects();

		EnemyController actorCtrl = ctrl as EnemyController;
		if (actorCtrl != null)
		{
			actorCtrl.awardFragmentOnQTESuccess = false;

			// A pending GreenQTE challenge is used up here: it is cleared, the enemy is marked to
			// award a fragment on QTE success, and the green star effect is used instead.
			if (actorCtrl.fragmentChallengeToDo == BsCombatController.FragmentChallenge.GreenQTE)
			{
				actorCtrl.fragmentChallengeToDo = BsCombatController.FragmentChallenge.None;
				actorCtrl.awardFragmentOnQTESuccess = true;
				starEffect = "stunStarsGreen";
			}

			var corrupted = actorCtrl.CurrentAI as CorruptedAI;
			// Swaps in the stun-specific damage reactions of a CorruptedAI and keeps the old list
			// for OnLeave.
			if (corrupted != null && corrupted.stunDamageMoves != null)
			{
				previousDamageMoves = ctrl.damageMoves;
				ctrl.damageMoves = corrupted.stunDamageMoves;
			}
		}

		ctrl.collisionPriority = ASDazed.COLLISION_PRIORITY;
		// The timer starts at the QTE trigger duration but only runs down once the "dazed" loop
		// has been seen playing.
		dazedReleaseTimer = ctrl.qteParameters.qteTriggerDuration;
		startedCountingDown = false;

		// Take the actual damage event now
		ctrl.TakeDamage(PlayerController.Instance.gameObject, 0f, 2, 0f, string.Empty, string.Empty, 1f, DamageType.HeavyMelee, false);

		// With forceQTE the timer in OnUpdate never runs, since it needs canTakeDamage, unless
		// something else sets canTakeDamage back to true.
		if (ctrl.qteParameters.forceQTE)
		{
			ctrl.canTakeDamage = false;
		}

	    if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
	        SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom(starEffect, ctrl.PelvisBone, ctrl.StunStarOffset, Quaternion.AngleAxis(-90.0f, Vector3.left));
	}

	public override bool OnUpdate(ActorController ctrl)
	{
		base.OnUpdate(ctrl);

		bool loopEnded = ctrl.actions.UpdateMove(ctrl);

		// Restarts "dazed" when no move is running, when the running move is neither "dazed" nor a
		// damage reaction, or when UpdateMove reports the end. Reactions started by TakeDamage can
		// therefore play out before the loop resumes.
		if (ctrl.actions.curMove == null || ((ctrl.actions.curMove.moveName != "dazed" && !ctrl.damageMoves.Contains(ctrl.actions.curMove.moveName)) || loopEnded))
			ctrl.actions.StartMove(ctrl, "dazed");

		// Once set, this stays true for the rest of this entry, even while hit reactions play.
		if (ctrl.actions.curMove != null && ctrl.actions.curMove.moveName == "dazed")
			startedCountingDown = true;

		// Start counting down only with loop
		if (startedCountingDown && ctrl.canTakeDamage && ctrl.IsValidTarget)
			dazedReleaseTimer -= SyberioGame.DeltaTime;

		// True asks the catalog for a change; a desired "dead" state exits at once, whatever the
		// timer.
		return dazedReleaseTimer <= 0.0f || desiredState == "dead";
	}

	public override void OnLeave(ActorController ctrl)
	{
		float prevHealthPercentage = QuickTimeEventController.DefaultHealthThresholdPercentage;
		if (ctrl.qteParameters.overrideMainQTEHealthThreshold)
		{
			prevHealthPercentage = ctrl.qteParameters.qteHealthThresholdPercentage;
		}

		ctrl.canTakeDamage = true;
		ctrl.idleAnim = defaultIdle;

		if (ctrl.qteParameters.forceQTE)
		{
			// Example: a threshold of 25 gives (25 + 15) / 100 = 0.4, so health is set to 40% of
			// MaxHealth.
			ctrl.CurHealth = ((prevHealthPercentage + 15.0f) / 100.0f) * ctrl.MaxHealth;
		}

		EnemyController actorCtrl = ctrl as EnemyController;
		if (actorCtrl != null)
		{
			var corrupted = actorCtrl.CurrentAI as CorruptedAI;
			// Restores only when this entry swapped the lists.
			if (corrupted != null && previousDamageMoves != null && corrupted.stunDamageMoves != null)
			{
				ctrl.damageMoves = previousDamageMoves;
			}
		}

	    if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
	        SyberioExplicitSingletonComponent<EffectBank>.Instance.CancelCustom(starEffect);
	}

	public override float TakeDamage(ActorController ctrl, GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
	{
		// Any hit on a dazed actor reacts at level 2 or higher.
		dmgLevel = Mathf.Max(dmgLevel, 2);

		if (ctrl.damageMoves.Count == 0)
		{
			ctrl.actions.StartMove(ctrl, "hitsoft");
		}
		else
		{
			// Example: 4 damage moves and a ceiling of 2 give maxLevel 2, so a level 5 hit plays
			// damageMoves[2].
			int maxLevel = Math.Min(ctrl.damageMoves.Count - 1, ctrl.damageReactLevelCeiling);
			int attackLevel = Mathf.Clamp(dmgLevel, 0, maxLevel);
			ctrl.actions.StartMove(ctrl, ctrl.damageMoves[attackLevel]);
		}

		// Under forceQTE the reaction still plays, but no damage is applied and 0 is returned.
		if (ctrl.qteParameters.forceQTE)
		{
			return 0.0f;
		}

		return base.TakeDamage(ctrl, source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
	}

	const int COLLISION_PRIORITY = 1;

	float dazedReleaseTimer;
	string defaultIdle;
	List<string> previousDamageMoves;

	bool startedCountingDown;

	public string starEffect;
}

//-----------------------
// NULL STATE

public class ASNull : ActorState
{
	public ASNull()
	{
		stateName = "null";
		canEnterSelf = false;
	}
}

//-----------------------

public class ActorStateCatalog
{
    public ActorState curState;
	/// <summary>
	/// Holds one pending forced name; a second ForceStateChange before the next update overwrites
	/// the first.
	/// </summary>
	private string forceChange;

    /// <summary>
    /// Keyed by stateName, with one instance per name reused on every entry.
    /// </summary>
    public Hashtable states = new Hashtable();

	public ActorStateCatalog()
	{
		// Always include the base states
		AddState(new ASIdle());
        AddState(new ASMove());
		AddState(new ASDive());
        AddState(new ASAttack());
        AddState(new ASDamage());
        AddState(new ASBlock());
        AddState(new ASDead());
		AddState(new ASDazed());
		AddState(new ASQTE());
		AddState(new ASNull());
	}

	public virtual void ForceStateChange(string newState)
	{
		forceChange = newState;
	}

	public virtual void AddState(ActorState state)
	{
		// Make sure not to add the state twice!
		if (states.ContainsKey(state.stateName))
		{
			states.Remove(state.stateName);
		}

		states.Add(state.stateName, state);
	}

	protected virtual void DoStateChange(ActorController ctrl)
	{
		// See if there is a forced next state
		if (forceChange != null)
		{
			ctrl.nextStateName = forceChange;
			forceChange = null;
		}

		// See if the current state has a desired state
		if (curState != null && ctrl.nextStateName == string.Empty && curState.desiredState != string.Empty)
		{
			ctrl.nextStateName = curState.desiredState;
		}

		// Just transition to the default state if we requested an unknown state!
		if (!states.ContainsKey(ctrl.nextStateName))
		{
			ctrl.nextStateName = ctrl.defaultStateName;
		}

		// If we have a current state:
		if (curState != null)
		{
			// Check to see if we're actually transitioned state!
			// Do nothing if we're not going anywhere!
			if (ctrl.nextStateName == curState.stateName && !curState.canEnterSelf)
			{
				ctrl.nextStateName = string.Empty;
				return;
			}

			if (ctrl.debugLogStateTransitions) Debug.Log("-" + curState.stateName + " " + ctrl.gameObject.name);

			curState.OnLeave(ctrl);
			curState = null;
		}
		
		// Checked again in case the default name is not registered; curState then stays null and
		// the next OnUpdate retries.
		if (states.ContainsKey(ctrl.nextStateName))
		{
			curState = states[ctrl.nextStateName] as ActorState;
			curState.OnEnter(ctrl);

			// Two step init
			curState.OnUpdate(ctrl);

			if (ctrl.debugLogStateTransitions) Debug.Log("+" + curState.stateName + " " + ctrl.gameObject.name);
		}
	}

    public virtual void OnUpdate(ActorController ctrl)
    {
        // Starts true so a catalog with no current state enters one on the first call.
        bool forceChangeActive = true;

        if (curState != null)
        {
            forceChangeActive = curState.OnUpdate(ctrl);
        }

		// A forced change takes effect even while the current state wants to stay.
		if (forceChangeActive || !string.IsNullOrEmpty(forceChange))
            DoStateChange(ctrl);
    }

	public ActorState GetState(string stateName)
	{
		// An unknown name gives null: the Hashtable indexer returns null for a missing key.
		return (states[stateName] as ActorState);
	}
}
