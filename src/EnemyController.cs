/*
 * Extends the actor controller with enemy behaviour. It adds the spawn, damage and dead states,
 * finds its AI component and classifies itself by that AI. It also carries an optional
 * weighted-random actor modifier that changes its name, and whose Apply and Restore calls bracket
 * its time on the enemy. Incoming damage can force a dazed quick-time state at a health threshold,
 * and move transitions record when the next hit should land so IsDamageImminent can report it. On
 * death the dead state calls OnDeadInstant and later OnDead, which notify listeners and the combat
 * controller or return the enemy to the pool.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class EnemyController : ActorController
{
	public BsCombatController currentCombatController;
	public bool disableAI;

	public enum EnemyType
	{
		NotSpecified,
		EliteBarman,
		Barman,
		Bully,
		EliteBully,
		Corrupted,
		EliteCorrupted,
		RangedCorrupted,
		Sheriff,
	}
	EnemyType enemyClass = EnemyType.NotSpecified; // cached

	public event EventHandler OnEnemyDied;

	EnemyAI currentAI;

	/// <summary>
	/// Looks up the EnemyAI component lazily and keeps it. While none is found, each read searches
	/// again.
	/// </summary>
	public EnemyAI CurrentAI
	{
		get
		{
			if (currentAI == null)
			{
				currentAI = GetComponent<EnemyAI>();
			}
			return currentAI;
		}
		private set { currentAI = value; }
	}

	/// <summary>
	/// Resolved from the AI type on first read and cached. If no listed AI type matches, the value
	/// stays NotSpecified, so it is worked out again on the next read.
	/// </summary>
	public EnemyType EnemyClass
	{
		get 
		{
			if(enemyClass == EnemyType.NotSpecified)
			{
				if(CurrentAI is CorruptedAI)
				{
					enemyClass = isElite ? EnemyType.EliteCorrupted : EnemyType.Corrupted;
				}
				else if(CurrentAI is BarmanAI)
				{
					enemyClass = isElite ? EnemyType.EliteBarman : EnemyType.Barman;
				}
				else if(CurrentAI is SheriffAI)
				{
					enemyClass = EnemyType.Sheriff;
				}
				else if(CurrentAI is BullyAI)
				{
					enemyClass = isElite ? EnemyType.EliteBully : EnemyType.Bully;
				}
				else if(CurrentAI is RangedAI)
				{
					enemyClass = EnemyType.RangedCorrupted;
				}
			}
			return enemyClass;
		}
	}

	public int AIPriority;
	public bool isElite;
	public string headNode;
	public bool tookNonGunDamage = false;
	public bool blockBreakCounted;
	protected List<BsActorModifierManager.ActorModifier> PotentialModifiers;
	protected int ModiferWeightSum;
	protected BsActorModifierManager.ActorModifier CurrentModifier;
	public float healthModifier;
	public float damageLinearModifier;
	public bool canRelease = true;

	public BsActorModifierManager.ActorModifier ActiveActorModifier { get { return CurrentModifier; } }

	/// <summary>
	/// Wraps the base name with the modifier's non-empty prefix and suffix, each joined by a space.
	/// It then puts exactly one colour in front: the modifier's NameTint when that is not white,
	/// otherwise defaultNameColour.
	/// </summary>
	public override string ActorName
	{
		get
		{
			string actorName = base.ActorName;
			bool hasNameTint = false;

			if (CurrentModifier != null)
			{
				if (!string.IsNullOrEmpty(CurrentModifier.Modifier.NamePrefix))
				{
					actorName = String.Format("{0} {1}", CurrentModifier.Modifier.NamePrefix, actorName);
				}
				
				if (!string.IsNullOrEmpty(CurrentModifier.Modifier.NameSuffix))
				{
					actorName = String.Format("{0} {1}", actorName, CurrentModifier.Modifier.NameSuffix);
				}

				if (CurrentModifier.Modifier.NameTint != Color.white)
				{
					hasNameTint = true;
					actorName = CurrentModifier.Modifier.NameTint + actorName;
				}
			}

			if (!hasNameTint)
			{
				actorName = defaultNameColour + actorName;
			}

			return actorName;
		}
	}

	/// <summary>
	/// healthModifier adds a flat amount. For example, base 200 plus 50 gives 250.
	/// </summary>
	public override float MaxHealth
	{
		get
		{
			return base.MaxHealth + healthModifier;
		}
	}

	public Color defaultNameColour = new Color(0xFE/255.0f, 0xC0/255.0f, 0x2A/255.0f);

	protected float attackStartTime;

	protected float attackDamageOffset = -1f;

	/// <summary>
	/// Reading this can reset the timing. Once Time.time passes attackStartTime +
	/// attackDamageOffset, OnAttackDamageTimeReached restarts the clock from now with the current
	/// move's time until damage. The check is then repeated, so it is true again whenever that new
	/// offset is positive.
	/// </summary>
	public bool IsDamageImminent
	{
		get
		{
			if(!isAttacking || actions.curMove == null)
			{
				return false;
			}
			
			if(attackDamageOffset <= 0)
			{
				return false;
			}
			
			if(Time.time <= attackStartTime + attackDamageOffset)
			{
				return true;
			}
			else
			{
				// try to catch up to the time
				OnAttackDamageTimeReached();
			}

			return (attackDamageOffset > 0 && Time.time <= attackStartTime + attackDamageOffset);
		}
	}

	/// <summary>
	/// This is the share of the wait that is still left. For example, an offset of 0.5 with 0.2
	/// seconds elapsed gives (0.5 - 0.2) / 0.5 = 0.6. The value is clamped to 0..1 and is 0 when no
	/// damage is imminent.
	/// </summary>
	public float ImminentDamagePercent
	{
		get
		{
			if(!IsDamageImminent)
			{
				return 0f;
			}

			float percent = Mathf.Clamp((attackDamageOffset - (Time.time - attackStartTime))/attackDamageOffset, 0f, 1f);
			return percent;
		}
	}

	public float modifierChance = 0.4f;
	
	public float damageMulModifier = 1f;
	
	public bool canHaveActorModifiers = true;

	public BsCombatController.FragmentChallenge fragmentChallengeToDo = BsCombatController.FragmentChallenge.None;
	public bool awardFragmentOnQTESuccess = false;

	/// <summary>
	/// The three enemy states are added only on the first call. PotentialModifiers and
	/// ModiferWeightSum, which is filled by reference, are refreshed on every call while a modifier
	/// manager exists.
	/// </summary>
	public override void Initialise()
	{
		if (!Initialised)
		{
			base.Initialise();
			stateCatalog.AddState(new ASSpawn());
			stateCatalog.AddState(new ASEnemyDamage());
			stateCatalog.AddState(new ASEnemyDead());

			if (CurrentAI == null)
			{
				Debug.LogError("No AI on this controller?");
			}
		}
		
		if (SyberioExplicitSingletonComponent<BsActorModifierManager>.InstanceExists)
		{
			PotentialModifiers = SyberioExplicitSingletonComponent<BsActorModifierManager>.Instance.GetModifiersForEnemy(this,ref ModiferWeightSum);
		}
	}

	/// <summary>
	/// Returns false if the QTE HUD is missing, QTEs are disabled, the enemy is dead, its object is
	/// inactive, or its own QTE parameters disable it.
	/// </summary>
	public virtual bool CanQTE()
	{
		if (!BsQTEHUD.InstanceExists || !QuickTimeEventController.Enabled || !isAlive || !this.gameObject.active || qteParameters.disabled)
		{
			return false;
		}
		
		return true;
	}

	public override float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
	{
		// The threshold is a percentage of MaxHealth. Its source is either this enemy's override
		// or the controller default.
		float percent = qteParameters.overrideMainQTEHealthThreshold ? qteParameters.qteHealthThresholdPercentage : 
			SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.defaultHealthThresholdPercentage;

		bool canDoQTE = CanQTE();

		// lets do the health check
		float qteHealth = percent * MaxHealth / 100f;
		float currentHealth = CurHealth - dmg;
		bool doQTEForthisDamage = currentHealth <= qteHealth;
		// forceQTE bypasses CanQTE. An enemy already dazed is not forced into the dazed state
		// again.
		bool enterQTE = (qteParameters.forceQTE || canDoQTE) && doQTEForthisDamage && stateCatalog.curState.stateName != "dazed";
		
		if (enterQTE)
		{
			stateCatalog.ForceStateChange("dazed");
		}

		float dmgTaken = base.TakeDamage(source,dmg,dmgLevel,stunTime,damageEffect,blockEffect,staggerDistance,damageType,isBlockable);
		
		// When forceQTE applies, the damage bookkeeping is recorded here directly. Health is
		// pinned at qteHealth, and the returned amount becomes the gap between what
		// base.TakeDamage left and qteHealth.
		if(qteParameters.forceQTE && doQTEForthisDamage == true)
		{
			lastDamageTime = Time.time;
			lastDamageSource = source;
			lastDamageAmount = dmg;
			lastDamageLevel = dmgLevel;
			lastDamageIndex++;
			dmgTaken = CurHealth - qteHealth;
			CurHealth = qteHealth;
		}

		// make sure reaper dies to gun only!
		if(dmgTaken > 1e-05f && PlayerController.InstanceExists && lastDamageSource == PlayerController.Instance.gameObject && !PlayerController.Instance.IsMoveGunAttack(lastDamageStyle))
		{
			tookNonGunDamage = true;
		}

		return dmgTaken;
	}

	// called when we start a move
	public override void OnMoveTransition(string moveName, bool isCombo)
	{
		if(isAlive == false)
		{
			return;
		}

		CombatMove cm = actions.GetMove(moveName);

		if(cm == null)
		{
			return;
		}

		attackStartTime = Time.time;
		attackDamageOffset = cm.GetTimeUntilDamage();
	}

	/// <summary>
	/// Restarts the damage clock from the current move, so attacks that hit more than once report
	/// each hit in turn.
	/// </summary>
	void OnAttackDamageTimeReached()
	{
		if (!isAttacking || actions.curMove == null)
		{
			return;
		}
		
		attackStartTime = Time.time;
		attackDamageOffset = actions.curMove.GetTimeUntilDamage();
	}

	public override bool OnMoveDamageCancel(CombatMove curMove)
	{
		// if it is the player that caused the damage
		if(PlayerController.InstanceExists && curMove != null && isAttacking && stateCatalog.curState.stateName == "attack")
		{
			float damageTime = curMove.GetTimeUntilDamage();
			bool isPossibleDamageMove = damageTime > 0f && damageTime < 1f;
			bool willCauseDamage = stateCatalog.curState.desiredState == "damage";
			bool damagedByPlayer = lastDamageSource == PlayerController.Instance.gameObject;

			// enemy attacked and is in the process of causing damage
			if(isPossibleDamageMove && willCauseDamage && damagedByPlayer)
			{
				if(PlayerController.Instance.IsMoveBladeAttack(lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("InterruptAttackWithBlade");
				}
				else if(PlayerController.Instance.IsMoveGunAttack(lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("InterruptAttackWithGun");
				}
				else if(PlayerController.Instance.IsMovePunchAttack(lastDamageStyle))
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("InterruptAttackWithPunch");
				}
			}
		}

		return base.OnMoveDamageCancel(curMove);
	}

	/// <summary>
	/// Called by the dead state as soon as the enemy dies, before the death move ends.
	/// </summary>
	public void OnDeadInstant()
	{
		if (currentCombatController != null)
		{
			currentCombatController.OnEnemyDiedInstant(this);
		}
	}

	/// <summary>
	/// Runs once the death move ends. It raises OnEnemyDied with a null argument, then hands the
	/// enemy to its combat controller. Without a controller, it clears the state and returns the
	/// enemy to the scene's pool itself.
	/// </summary>
	public void OnDead()
	{
		if (OnEnemyDied != null)
		{
			OnEnemyDied(this, null);
		}

		if (currentCombatController != null)
		{
			currentCombatController.OnEnemyDied(this);
		}
		else
		{
			this.stateCatalog.curState = null;
			currentCombatController = null;
			BsSceneController.Instance.EnemyPool.ReturnToPool(this);
		}
	}

	/// <summary>
	/// Clears the per-life flags and restores and drops any modifier before the base reset, so the
	/// next spawn starts without one.
	/// </summary>
	public override void Reset()
	{
		if(CurrentAI != null)
		{
			CurrentAI.Reset();
		}

		tookNonGunDamage = false;
		blockBreakCounted = false;

		if (CurrentModifier != null)
		{
			CurrentModifier.Restore();
			CurrentModifier = null;
		}
		fragmentChallengeToDo = BsCombatController.FragmentChallenge.None;
		awardFragmentOnQTESuccess = false;
		base.Reset();
	}
	
	public override ControllerType GetControllerType()
	{
		return ControllerType.Enemy;
	}

	/// <summary>
	/// A target that the base class accepts also activates this enemy's combat controller.
	/// </summary>
	public override bool SetTarget(TargetableObject obj)
	{
		bool bSetTarget = base.SetTarget(obj);
		if (currentCombatController != null && bSetTarget == true)
		{
			currentCombatController.SetActive(true,false);
		}

		return bSetTarget;
	}
	
	/// <summary>
	/// The multiplier applies before the flat bonus. For example, base 10 with damageMulModifier
	/// 1.5 and damageLinearModifier 2 gives 17.
	/// </summary>
	public override float ApplyDamageDealtModifiers(float damage, GameObject target, DamageType damageType)
	{
		return base.ApplyDamageDealtModifiers(damage, target, damageType) * damageMulModifier + damageLinearModifier;
	}
	
	// switch on AI after time of movement has passed, to avoid instantly changing state to attack
	public void ScheduleSwitchOnAI(float time)
	{
		// Uses Unity's Invoke by method name, so SwitchOnAI runs after the given number of
		// seconds.
		Invoke("SwitchOnAI", time);
	}
	public void SwitchOnAI()
	{
		if(!disableAI)
		{
			// Besides enabling the component, this calls the AI's OnEnable directly. With
			// disableAI set, the AI is forced off instead.
			CurrentAI.enabled = true;
			CurrentAI.OnEnable();
		}
		else
		{
			CurrentAI.enabled = false;
		}
	}

	public void Spawn()
	{
		RerollModifier();
	}
	
	/// <summary>
	/// Restores any previous modifier before applying the new one, so only one modifier is active
	/// at a time. CurHealth is then refilled to MaxHealth, which includes healthModifier.
	/// </summary>
	public void SetActorModifier(BsActorModifierManager.ActorModifier modifier)
	{
		if (CurrentModifier != null)
		{
			CurrentModifier.Restore();
			CurrentModifier = null;
		}
		CurrentModifier = modifier;
		CurrentModifier.Apply();
		CurHealth = MaxHealth;
	}

	protected void RerollModifier()
	{
		if (CurrentModifier != null)
		{
			CurrentModifier.Restore();
			CurrentModifier = null;
		}
		
		int actorModWeightSum = 0;
		foreach(ActorEffect effect in attachedEffects)
		{
			actorModWeightSum += effect.GetActorModWeightModifier();
		}
		
		// Gives a modifierChance probability of any modifier. Each candidate's weight is its
		// Weight plus the summed effect bonus. For example, Weights 3 and 5 with a bonus of 1 give
		// a range of 0..9 when ModiferWeightSum is 8. Values 0..4 keep the first entry, because
		// the loop only moves on while mod exceeds 4. Values 5..9 drop by 4 and land in the second
		// entry.
		if (canHaveActorModifiers && UnityEngine.Random.value < modifierChance && PotentialModifiers != null && PotentialModifiers.Count > 0)
		{
			int mod = UnityEngine.Random.Range(0, ModiferWeightSum + PotentialModifiers.Count *actorModWeightSum);
			int i = 0;

			BsActorModifierManager.ActorModifier curAM = PotentialModifiers[i];
			while (curAM  != null && mod > curAM.Modifier.Weight + actorModWeightSum)
			{
				i++;
				mod -= (curAM.Modifier.Weight + actorModWeightSum);
				if (i < PotentialModifiers.Count)
				{
					curAM = PotentialModifiers[i];
				}
				else 
				{
					//This should never happen
					curAM = null;
					Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
				}
			}
			if (curAM != null)
			{
				SetActorModifier(curAM);
			}
		}
	}
}
