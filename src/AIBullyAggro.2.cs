using UnityEngine;

/// <summary>
/// Aggressive fighting state for the bully enemy. Each update it picks between a danger-driven
/// special, a special1 opener, or a normal attack followed by a queued combo.
/// </summary>
public class AIBullyAggro : AIState
{
	#region Enums

	#endregion
	#region Members

	/// <summary>
	/// Minimum distance away from the target, where this AI will attempt to strafe around him
	/// </summary>
	public float minStrafeDistance = 2.0f;

	/// <summary>
	/// Maximum distance away from the target, where this AI will attempt to strafe around him
	/// </summary>
	public float maxStrafeDistance = 5.0f;

	/// <summary>
	/// Minimum distance that this AI must be from the player before he walks into the player instead of fighting
	/// </summary>
	public float walkIntoPlayerMinDistance = 1.1f;

	/// <summary>
	/// Maximum distance that this AI must be from the player before he walks into the player instead of fighting
	/// </summary>
	public float walkIntoPlayerMaxDistance = 1.5f;

	/// <summary>
	/// Controls how often the AI will attempt to change his distance from the player if not engaging the player.
	/// </summary>
	public float makeDistanceTimeout = 1.5f;

	/// <summary>
	/// Used as the retry interval when an attempt to change distance does not succeed; it is
	/// shorter than makeDistanceTimeout so retries come sooner.
	/// </summary>
	public float makeDistanceRetryTimeout = 0.2f;

	/// <summary>
	/// Prevents ranged attacks from being used in rapid succession. A ranged attack will not occur unless this
	/// amount of time has passed by the last ranged attack.
	/// </summary>
	public float rangedAttackMinTimeout = 1.0f;

	/// <summary>
	/// Controls how often ranged attack will occur
	/// </summary>
	public float rangedAttackDelay = 0.2f;

	/// <summary>
	/// Prevents normal attacks from being used in rapid succession. A normal attack will not occur unless this
	/// amount of time has passed by the last normal attack.
	/// </summary>
	public float normalAttackMinTimeout = 1.0f;

	/// <summary>
	/// Not read or written anywhere in this state.
	/// </summary>
	protected float idleTime;
	/// <summary>
	/// Passed by reference to ReadyForNextAttack and reset from ai.setNextAttackDelay after each
	/// normal attack, so it carries the wait until the next one.
	/// </summary>
	protected float normalAttackDelay;

	#endregion
	#region Properties

	/// <summary>
	/// This name is the key other states use in their transitions, so renaming it breaks any
	/// transition that targets "AggroState".
	/// </summary>
	public override string name { get { return "AggroState"; } }

	#endregion
	#region UnityMethods

	public override void Start()
	{
		base.Start();
		// Transition keys are matched by string, so these must match what the AI layer raises.
		// "out_of_los" is raised below but has no transition registered here.
		AddTransition("target_null", "LostTargetState");
		AddTransition("out_of_range", "HuntState");
	}

	#endregion
	#region Methods

	public override void UpdateState()
	{
		// A pending transition wins over any attack choice, so no new attack is queued on the
		// frame the state is left.
		if (HasTransition())
		{
			return;
		}

		// Taunts and the A5 special1 animation must not be cut off by a new attack. The check
		// includes blending, so the fade-out is covered as well.
		if (ai.anim.IsPlayingWhileBlending("Taunt07ReaperSharpen") || ai.anim.IsPlayingWhileBlending("Taunt08ScratchReaper")
			|| ai.anim.IsPlayingWhileBlending("A5"))
		{
			return;
		}

		// The chance rises with the lava danger level. At DangerLevel 0.3, each of the two tests
		// passes about 30% of the time, so a usable special fires in roughly half of those frames.
		if (((ai.actions.CanUseAction("local/medium2") || ai.actions.CanUseAction("local/special2")) && Random.Range(0f, 1f) < ai.bsController.lavaDetector.DangerLevel)
			|| ( ai.actions.CanUseAction("special2") && Random.Range(0f, 1f) < ai.bsController.lavaDetector.DangerLevel))
		{
			// The return value is not used here; the call is made only to turn the enemy toward
			// the player's forward direction before the attack.
			bool jump = ai.idling.LookAtForwardOfPlayer();
			ai.combat.Attack(false, AttackType.DEFAULT, 0);
			ai.RevertRotationSmoothly();
		}
		else if (!ai.bsController.elite && ai.actions.CanUseAction("special1"))
		{
			ai.combat.Attack(false, AttackType.SPECIAL1);
		}
		else
		{
			// Undoes any rotation left over from the danger branch before normal movement resumes.
			ai.RevertRotationSmoothly();
			
			if (!ai.TargetIsInLos())
			{
				TransitionState("out_of_los");
				return;
			}

			ai.NonAttackMove();

			// normalAttackDelay is updated in place. A normal attack waits at least
			// normalAttackMinTimeout.
			if (ai.ReadyForNextAttack(ref normalAttackDelay, normalAttackMinTimeout))
			{
				bool jump = ai.idling.LookAtForwardOfPlayer();

				ai.combat.Attack(jump);
				normalAttackDelay = ai.setNextAttackDelay;

				// A frenzy needs all of these: not elite, the wildAttack flag set, at least 5 s
				// since the last retaliation, the strong attack usable, and a roll under
				// wildAttackChance. With the default of 0.75, about three in four qualifying
				// attacks become frenzies.
				if (ai.bsController.elite == false && ai.aiBully.wantsToWildAttack && Time.time >= ai.aiBully.lastRetaliationTime + 5f && ai.actions.CanUseAction(ai.enemyAction.GetStrongAttack()) && Random.Range(0f, 1.0f) <= ai.aiBully.wildAttackChance)
				{
					// The limit is defaultAttackLimit + 5 + 2..4, because Random.Range(int, int)
					// excludes its upper bound. With a default of 3, that gives 10 to 12.
					ai.combat.AddNormalMoveToQueue("frenzy", false, ai.combat.defaultAttackLimit + 5 + Random.Range(2, 5));
				}
				else if (Random.Range(0f, 1f) <= 0.50f)
				{
					ai.combat.AddNormalMoveToQueue("combo1", false, ai.combat.defaultAttackLimit + 5 + Random.Range(2, 5));
				}
				else
				{
					ai.combat.AddNormalMoveToQueue("combo2", false, ai.combat.defaultAttackLimit + 5 + Random.Range(2, 5));
				}

				// This sets the next default-attack limit to a value from 6 to 10; the upper bound
				// 11 is excluded.
				ai.combat.SetAttackLimit(AttackType.DEFAULT, Random.Range(6, 11));
			}
			else if (!ai.TargetIsFacingMe() && ai.TargetIsInCircleRange(false, CombatRange.NEAR))
			{
				ai.actions.PerformAction("growl");
			}
		}
	}

	#endregion
}
