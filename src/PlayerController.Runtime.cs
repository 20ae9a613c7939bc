/*
 * Drives the player actor at runtime: per-frame input, ambient effects, buffered attacks and
 * approaching a target for a pending combo, plus the damage hooks that feed the streak, combo and
 * spirit meters, style and combat ratings and on-hit effects. Update does its own input and
 * particle work before calling the base actor update, then acts on the result with the technique
 * handler, queued attack, range approach and camera follow-up. OnMoveTransition feeds
 * ApplyStylePoints, and both share the moveStyleLookup table that the blade, gun and punch checks
 * also read. Interactions run through targetInteractive: BeginToInteractWith or InteractWith set
 * it, movement overrides cancel it, and OnStopMoving completes it on arrival. Equipment, shot
 * stats, input-handler choice and low-health audio round out the class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerController : ActorController, IFollowCameraHost
{
	/// <summary>
	/// Stops the looping walk indicator when the player is disabled. The flag is only cleared when
	/// the EffectBank exists, so with no bank it stays set and a later disable tries again.
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();
		if (walkIndicatorPlaying)
		{
			if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
			{
				walkIndicatorPlaying = false;
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles("walkIndicator");
			}
		}
	}

	public override void Update()
	{
		// An inactive or paused controller skips the whole frame, including the base actor update
		// and the camera follow-up.
		if (!controllerActive || Paused)
		{
			return;
		}
		// Input is polled only in Normal or Combat mode. In any other mode, or with input
		// disabled, the else branch clears touch count, look vector and handler state so stale
		// input is not acted on when input returns.
		if (InputEnabled && null != inputHandler && (mode == PlayerControllerMode.Normal || mode == PlayerControllerMode.Combat))
		{
			inputHandler.OnUpdate();
			// A second touch while interacting aborts the interaction and any walk towards it.
			if (Interacting && inputTouchCount > 1)
			{
				CancelInteractions();
				if (isMoving)
				{
					StopMoving();
				}
			}
		}
		else
		{
			inputTouchCount = 0;
			lookVector = Vector2.zero;
			if (null != inputHandler)
			{
				inputHandler.ResetInput(null);
			}
		}
		if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
		{
			// The dive marker is emitted each frame while every condition holds, offset 0.01 up on
			// y from divePos. It is suppressed while blocking, dead, changing weapon position, in
			// a cutscene or during an active quick-time event.
			if (diveIndicatorEnabled && (wantsToDive && canDive) && !IsBlocking && (isAlive && !isChangingWeaponPos) && mode != PlayerControllerMode.Cutscene && (!SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists || !SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive))
			{
				SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles("diveIndicator", divePos + new Vector3(0f, 0.01f, 0f), Quaternion.identity);
			}
			// Idle arm sparks need IronFistStaticBarrier at level 3 or above. nextFistParticle
			// throttles them to a random interval between fistParticleIntervalMin and
			// fistParticleIntervalMax, and each burst has lightFlashChance of adding a small flash
			// at lightEmit.
			if (Time.time > nextFistParticle && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistStaticBarrier) >= 3)
			{
				SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles("staticFistIdle", armEmit.position, armEmit.rotation);
				if (UnityEngine.Random.value < lightFlashChance)
				{
					SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("shockFlashTiny", lightEmit, new Vector3(-0.04522819f, -0.006710589f, 6.402843E-08f), Quaternion.identity);
				}
				nextFistParticle = Time.time + UnityEngine.Random.Range(fistParticleIntervalMin, fistParticleIntervalMax);
			}
		}
		// The base actor update runs after input and effects, and before the technique handler,
		// queued attack and range approach below.
		base.Update();
		if (null != techniqueHandler)
		{
			techniqueHandler.OnUpdate(this);
		}
		// A buffered attack fires only when no move is playing or the current move allows an
		// attack cancel; otherwise it waits for a later frame.
		if (queuedAttack != null)
		{
			if (actions.curMove == null || actions.curMove.canAttackCancel)
			{
				ConsumeQueuedAttack();
			}
		}
		// The approach is abandoned and the pending combo dropped if the target is lost or the
		// player is hit, blocking, diving or dead.
		if (movingToRange)
		{
			if (!hasTarget || curTarget == null || nextCombo == null || isTakingDamage || IsBlocking || isDiving || !isAlive)
			{
				movingToRange = false;
				nextCombo = null;
			}
		}
		// A second check drops the approach when the target is no longer a valid target or its
		// ActorController reports it dead.
		if (movingToRange)
		{
			ActorController component = curTarget.GetComponent<ActorController>();
			if (curTarget == null || !curTarget.IsValidTarget || (component != null && !component.isAlive))
			{
				movingToRange = false;
				nextCombo = null;
			}
		}
		if (movingToRange)
		{
			float targetDist;
			if (curTarget)
			{
				targetDist = (curTarget.transform.position - transform.position).magnitude;
			}
			else
			{
				targetDist = 0f;
			}
			// Once the distance is inside the combo's range the approach ends and the attack is
			// submitted.
			if (nextCombo.IsInRange(targetDist))
			{
				movingToRange = false;
				SubmitAttack(curTarget, nextCombo);
			}
			else
			{
				// Direction from the target back to the player; the run point lies along it at one
				// of the combo's range distances from the target.
				Vector3 normalized = transform.position - curTarget.transform.position;
				// Beyond maxRange the player runs in to minRange; otherwise, not in range and not
				// beyond maxRange, the player runs out to maxRange. Example: minRange 1, maxRange
				// 3 and distance 5 give a point 1 unit from the target on the player's side.
				if (targetDist > nextCombo.maxRange)
				{
					RunTo(curTarget.transform.position + normalized.normalized * nextCombo.minRange, false);
				}
				else
				{
					RunTo(curTarget.transform.position + normalized.normalized * nextCombo.maxRange, false);
				}
			}
		}
		// The camera is updated only after all player state for the frame is settled.
		if (attachedCamera != null)
		{
			attachedCamera.UpdateAfterPlayerUpdate();
		}
		// Combo flags persist only while an attack is in progress.
		if (!(isAttacking))
		{
			possibleCombo = false;
			LastAttackWasCombo = false;
		}
	}

	/// <summary>
	/// Applies base damage, then the player-side consequences: spirit gain from damage taken,
	/// analytics on death, streak loss, camera shake and red flash, and a count of unanswered hits.
	/// </summary>
	public override float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable = false)
	{
		BsFadeInOut fader;
		Camera gameCamera = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
		float calcedDamage = base.TakeDamage(source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
		GainSpiritByDamage(calcedDamage, false);
		if (CurHealth <= 0f && SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
		{
			BSAnalyticsAgent.Instance.LogPlayerKilled(source.name);
		}
		// Streak loss needs damage above a tiny epsilon, a hit that is not a blockable hit taken
		// while blocking, and canLoseStreak.
		if (calcedDamage > 1E-05f)
		{
			if (!IsBlocking || !isBlockable)
			{
				if (canLoseStreak)
				{
					StreakMeter -= streakDecrementOnDamage;
					combatMetrics.TookDamage = true;
				}
			}
		}
		if (gameCamera != null)
		{
			CameraController camcontroller = gameCamera.GetComponent<CameraController>();
			if (camcontroller != null)
			{
				// The kick points away from the source in the player's local x/z plane, with
				// length (1 + dmgLevel) * 5. Example: dmgLevel 2 gives zoomAmount 3, a kick of
				// length 15 and a first shake argument of 1 + 3/4 = 1.75.
				Vector3 kickPos = transform.InverseTransformPoint(source.transform.position) * -1f;
				Vector2 kick = new Vector2(kickPos.x, kickPos.z).normalized;
				float zoomAmount = 1f + dmgLevel;
				kick *= zoomAmount * 5f;
				camcontroller.Shake(1f + zoomAmount / 4f, 0.05f, kick, 0.5f);
				if (calcedDamage > 1E-05f)
				{
					if (!isBlockable || !IsBlocking)
					{
						fader = BsGame.Instance.FadeScript;
						if (fader != null)
						{
							Color red = Color.red;
							// Flash alpha and duration grow with dmgLevel: at zoomAmount 3 the
							// alpha is 0.225 and the fade length 1.7.
							red.a = 0.15f + zoomAmount * 0.025f;
							fader.StartFade(1.4f + zoomAmount * 0.1f, red);
						}
					}
				}
				// Focal scale falls as dmgLevel rises: 0.4 at level 0, 0.2 at level 2, 0 at level
				// 4.
				camcontroller.FocalScale = 0.5f - 0.1f * zoomAmount;
			}
		}
		// Same condition as the streak check, so blocked blockable hits do not count toward
		// hitsSustainedWithoutResponse.
		if (calcedDamage > 1E-05f)
		{
			if (!IsBlocking || !isBlockable)
			{
				hitsSustainedWithoutResponse++;
			}
		}
		return calcedDamage;
	}

	/// <summary>
	/// Adjusts outgoing damage before it is applied and advances the streak and combo meters.
	/// Returns the possibly boosted damage, quartered when the stats report IsHacked.
	/// </summary>
	public override float OnDealingDamage(ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		EnemyController enemy = target as EnemyController;
		// The streak rises on every call, even for zero damage, capped at streakMeterMax.
		StreakMeter = Mathf.Min(StreakMeter + streakIncrement, streakMeterMax);
		if (dmg > 1E-05f)
		{
			// The combo count carries on only when the current combo entry is flagged isCombo; any
			// other damaging hit restarts it at 1.
			if (currentCombo != null && currentCombo.isCombo)
			{
				ComboMeter++;
			}
			else
			{
				ComboMeter = 1;
			}
		}
		if (enemy != null)
		{
			if (currentCombo != null && IsMoveBladeAttack(currentCombo.move))
			{
				Gunblade.CombatAttributes bladeAttributes = GetGunbladeAttributes();
				if (bladeAttributes.bladeComboScale)
				{
					// Logarithmic bonus: ComboMeter 1 adds 0, and 10 adds about 23.
					float comboBonus = Mathf.Log(ComboMeter) * 10f;
					dmg += comboBonus;
				}
				if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(BsEquipmentItems.Clipper))
				{
					if (dmgLevel > 3)
					{
						// Zero while the enemy is above half health, rising linearly to 1 at zero
						// health. At 25% health: (0.75 * 2) - 1 = 0.5, so dmg gains 2.5 + dmg *
						// 0.6. At full health no bonus is added and the earlier value is kept.
						float targetHealthAmt = Mathf.Max(0f, (1f - enemy.CurHealth / enemy.MaxHealth) * 2f - 1f);
						dmg += 5f * targetHealthAmt + dmg * 1.2f * targetHealthAmt;
					}
				}
				if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(BsEquipmentItems.Bucksaw))
				{
					// The Bucksaw bonus applies when this hit's target differs from
					// lastAttackTarget: 10 damage becomes 3 + 10 + 1 = 14.
					if (null != lastAttackTarget && target.gameObject != lastAttackTarget.gameObject)
					{
						dmg += 3f + dmg * 0.1f;
					}
				}
			}
		}
		// Applied last, so it scales every bonus above as well.
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsHacked)
		{
			dmg *= 0.25f;
		}
		return dmg;
	}

	/// <summary>
	/// Runs after damage lands: grants spirit, adds to the combat rating, applies haymaker daze or
	/// blade bleed to enemies, calls the base handler, then may set LastAttackWasCombo.
	/// </summary>
	public override void OnDealtDamage(ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		EnemyController enemy = target as EnemyController;
		GainSpiritByDamage(dmg);
		float playerDamageIncomingScale = 1f;
		float outgoingDamageScale = CurrentDifficultySettings.OutgoingDamageScale;
		// The combat rating uses the inverse of the difficulty's outgoing damage scale; a scale
		// near zero leaves the factor at 1. Example: scale 2 and 10 damage add 5 times
		// CombatPointMultiplier.
		if (outgoingDamageScale > 1E-05f)
		{
			playerDamageIncomingScale = 1f / outgoingDamageScale;
		}
		// The rating only accrues while the scene has not yet recorded its metrics.
		if (!SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.serializableStateSettings.hasRecordedMetrics)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetMetric(BSPlayerMetric.MetricType.CombatRating).BattleValue += dmg * playerDamageIncomingScale * CombatPointMultiplier;
		}
		if (enemy != null)
		{
			if (damageType == DamageType.ChargedHaymaker)
			{
				int haymakerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistHaymaker);
				if (haymakerLevel > 0)
				{
					float stunProbability;
					float healthPct;
					// The haymaker level picks the daze chance and the health ceiling; level 3 and
					// any higher level share the default row.
					switch (haymakerLevel)
					{
					case 1:
						stunProbability = 0.2f;
						healthPct = 0.3f;
						break;
					case 2:
						stunProbability = 0.25f;
						healthPct = 0.4f;
						break;
					default:
						stunProbability = 0.3f;
						healthPct = 0.5f;
						break;
					}
					// A daze needs the roll, health below the ceiling, the QTE HUD present and a
					// target not already dazed. Example at level 2: an enemy at 35% health is
					// dazed on 25% of charged haymakers, one at 45% never.
					bool validHPPct = target.CurHealth / target.MaxHealth < healthPct;
					if (UnityEngine.Random.value <= stunProbability && validHPPct && BsQTEHUD.InstanceExists && target.stateCatalog.curState.stateName != "dazed")
					{
						target.stateCatalog.ForceStateChange("dazed");
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("ChargedHaymakerStun");
					}
				}
			}
			else if (currentCombo != null && IsMoveBladeAttack(currentCombo.move))
			{
				Gunblade.CombatAttributes bladeAttributes = GetGunbladeAttributes();
				if (bladeAttributes.bladeBleedEffect)
				{
					BleedingStatus bleedStatus = null;
					// Reuses the first BleedingStatus found on the enemy; a new one is created and
					// attached only when none exists.
					foreach (ActorEffect effect in enemy.attachedEffects)
					{
						bleedStatus = effect as BleedingStatus;
						if (bleedStatus != null)
						{
							break;
						}
					}
					if (bleedStatus == null)
					{
						bleedStatus = new BleedingStatus();
						bleedStatus.Source = this;
						bleedStatus.DamagePerSecond = 7f;
						bleedStatus.InitialTime = 5f;
						bleedStatus.BloodEffectName = "bloodSprayShotLow";
						bleedStatus.BloodEffectFrequency = 0.3f;
						enemy.AttachNewEffect(bleedStatus);
					}
					// Each blade hit sets the remaining time to 10 seconds for new and existing
					// bleeds alike, so repeated hits keep the bleed running.
					bleedStatus.TimeRemaining = 10f;
				}
			}
		}
		base.OnDealtDamage(target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		if (currentCombo != null)
		{
			if (currentCombo.nextMoves != null)
			{
				// A move with at most one follow-up, reached while possibleCombo is set, marks
				// LastAttackWasCombo.
				if (currentCombo.nextMoves.Count <= 1 && possibleCombo)
				{
					LastAttackWasCombo = true;
				}
			}
		}
	}

	/// <summary>
	/// Converts damage into spirit: the outgoing factor, scaled by the gunblade's spiritGainScale,
	/// when the player dealt it, and the incoming factor when the player took it. Within
	/// techniqueSpiritGainTimeout seconds of the last technique no spirit is gained, and player
	/// damage instead sets DidNonTechDamage.
	/// </summary>
	public virtual void GainSpiritByDamage(float dmg, bool playerDealtDamage = true)
	{
		if (Time.time > lastTechniqueActiveTime + techniqueSpiritGainTimeout)
		{
			float origSpirit = CurSpirit;
			float spiritGainFactor = ((!playerDealtDamage) ? BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageIn : BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut);
			Gunblade.CombatAttributes bladeAttributes = GetGunbladeAttributes();
			if (playerDealtDamage)
			{
				spiritGainFactor *= bladeAttributes.spiritGainScale;
			}
			CurSpirit += dmg * spiritGainFactor * spiritGainMultiplier;
			// The metric fires only on the crossing into a full bar, not on each gain while
			// already full.
			if (origSpirit < MaxSpirit && CurSpirit >= MaxSpirit)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("FillSpiritBar");
			}
		}
		else if (playerDealtDamage)
		{
			combatMetrics.DidNonTechDamage = true;
		}
	}

	/// <summary>
	/// Scores style and records which weapon kinds were used, only in Combat mode and before the
	/// scene has recorded its metrics. A move absent from moveStyleLookup gets no style points and
	/// no weapon flag; blade is checked before gun and punch, so a move counts toward one kind at
	/// most.
	/// </summary>
	public override void OnMoveTransition(string moveName, bool isCombo)
	{
		if (Mode != PlayerControllerMode.Combat || SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.serializableStateSettings.hasRecordedMetrics)
		{
			return;
		}
		if (moveStyleLookup.ContainsKey(moveName))
		{
			MoveStyle moveStyle = moveStyleLookup[moveName];
			ApplyStylePoints(moveStyle, isCombo);
			if (moveStyle == MoveStyle.RevolverFinisher)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("FullGunCombo");
			}
		}
		if (IsMoveBladeAttack(moveName))
		{
			combatMetrics.UsedBlade = true;
		}
		else if (IsMoveGunAttack(moveName))
		{
			combatMetrics.UsedGun = true;
		}
		else if (IsMovePunchAttack(moveName))
		{
			combatMetrics.UsedPunch = true;
		}
	}

	/// <summary>
	/// Awards style rating for a move, reduced for each recent repeat of the same style, then
	/// pushes the style onto moveStyleHistory.
	/// </summary>
	public virtual void ApplyStylePoints(MoveStyle moveStyle, bool isCombo = false)
	{
		if (!moveStylePoints.ContainsKey(moveStyle) || !ShouldApplyStylePoints(moveStyle))
		{
			return;
		}
		float stylePoints = moveStylePoints[moveStyle];
		if (isCombo)
		{
			stylePoints *= moveStylePointComboMultiplier;
		}
		float dropOffFactor = Mathf.Clamp(moveStylePointDegradation, 0f, 1f);
		float improvementFactor = 1f;
		for (int i = 0; i < moveStyleHistory.Count; i++)
		{
			if (moveStyleHistory[i] != moveStyle)
			{
				continue;
			}
			// Each earlier repeat at history index i multiplies the award by d + (1 - d) * ((i +
			// 1) / length)^exp, where d is the clamped degradation. Example with d 0.5, length 4,
			// exp 1: a repeat at index 0 gives 0.625 and one at index 3 gives 1, so recent repeats
			// cost most.
			float dropOff = (1f - dropOffFactor) * Mathf.Pow((float)(i + 1) / moveStyleHistoryLength, moveStylePointDegratationRecoveryExp);
			improvementFactor *= dropOffFactor + dropOff;
		}
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetMetric(BSPlayerMetric.MetricType.StyleRating).BattleValue += stylePoints * improvementFactor;
		// The newest entry goes at index 0, which the weighting above relies on; a history length
		// of zero or less leaves the list untrimmed.
		moveStyleHistory.Insert(0, moveStyle);
		if (moveStyleHistory.Count > moveStyleHistoryLength && moveStyleHistoryLength > 0)
		{
			moveStyleHistory.RemoveRange(moveStyleHistoryLength, moveStyleHistory.Count - moveStyleHistoryLength);
		}
	}

	/// <summary>
	/// Hook for subclasses to veto style points per style; here every style qualifies.
	/// </summary>
	protected virtual bool ShouldApplyStylePoints(MoveStyle moveStyle)
	{
		return true;
	}

	public virtual void ClearStyleHistory()
	{
		moveStyleHistory.Clear();
	}

	/// <summary>
	/// Replaces any existing mapping, so the latest registration for a move name wins.
	/// </summary>
	public virtual void AddMoveStyleLookup(string moveName, MoveStyle moveType)
	{
		if (moveStyleLookup.ContainsKey(moveName))
		{
			moveStyleLookup.Remove(moveName);
		}
		moveStyleLookup.Add(moveName, moveType);
	}

	/// <summary>
	/// Same replace-or-add rule, keyed by style.
	/// </summary>
	protected virtual void SetMoveStylePoints(MoveStyle moveType, int stylePoints)
	{
		if (moveStylePoints.ContainsKey(moveType))
		{
			moveStylePoints.Remove(moveType);
		}
		moveStylePoints.Add(moveType, stylePoints);
	}

	/// <summary>
	/// An unmapped move name is never a blade attack; the gun and punch checks below use the same
	/// lookup-then-set test.
	/// </summary>
	public virtual bool IsMoveBladeAttack(string moveName)
	{
		if (!moveStyleLookup.ContainsKey(moveName))
		{
			return false;
		}
		MoveStyle moveStyle = moveStyleLookup[moveName];
		if (bladeAttacks.Contains(moveStyle))
		{
			return true;
		}
		return false;
	}

	public virtual bool IsMoveGunAttack(string moveName)
	{
		if (!moveStyleLookup.ContainsKey(moveName))
		{
			return false;
		}
		MoveStyle moveStyle = moveStyleLookup[moveName];
		if (gunAttacks.Contains(moveStyle))
		{
			return true;
		}
		return false;
	}

	public virtual bool IsMovePunchAttack(string moveName)
	{
		if (!moveStyleLookup.ContainsKey(moveName))
		{
			return false;
		}
		MoveStyle moveStyle = moveStyleLookup[moveName];
		if (punchAttacks.Contains(moveStyle))
		{
			return true;
		}
		return false;
	}

	public override ControllerType GetControllerType()
	{
		return ControllerType.Player;
	}

	public override void UpdateLookAt()
	{
		base.UpdateLookAt();
	}

	/// <summary>
	/// Outside Combat mode all targeting state is cleared on each call instead of running base
	/// targeting.
	/// </summary>
	public override void UpdateTarget()
	{
		if (mode != PlayerControllerMode.Combat)
		{
			curTarget = null;
			hasTarget = false;
			wantsToChangeTarget = false;
			nextTarget = null;
		}
		else
		{
			base.UpdateTarget();
		}
	}

	/// <summary>
	/// Any pending interaction is cancelled first. An OnDodge handler may rewrite the destination
	/// and exactness through its ref arguments, or return false to veto the dive.
	/// </summary>
	public override void DiveTo(Vector3 diveTo, bool exact = false)
	{
		CancelInteractions();
		if (OnDodge == null || OnDodge(ref diveTo, ref exact))
		{
			base.DiveTo(diveTo, exact);
		}
	}

	/// <summary>
	/// Same pattern through OnRun; doSweptCheck is passed by ref, but strafe is not exposed to the
	/// handler.
	/// </summary>
	public override void RunTo(Vector3 moveTo, bool doSweptCheck = true, bool strafe = false)
	{
		if (Interacting)
		{
			CancelInteractions();
		}
		if (OnRun == null || OnRun(ref moveTo, ref doSweptCheck))
		{
			base.RunTo(moveTo, doSweptCheck, strafe);
		}
	}

	/// <summary>
	/// Walking shares the OnRun hook with running.
	/// </summary>
	public override void WalkTo(Vector3 moveTo, bool doSweptCheck = true, bool strafe = false)
	{
		if (Interacting)
		{
			CancelInteractions();
		}
		if (OnRun == null || OnRun(ref moveTo, ref doSweptCheck))
		{
			base.WalkTo(moveTo, doSweptCheck, strafe);
		}
	}

	/// <summary>
	/// During an interaction the base update runs; otherwise moveTarget and movePos are both set
	/// directly to the new point.
	/// </summary>
	public override void UpdateMoveTarget(Vector3 moveTo)
	{
		if (Interacting)
		{
			base.UpdateMoveTarget(moveTo);
		}
		else
		{
			moveTarget = moveTo;
			movePos = moveTo;
		}
	}

	/// <summary>
	/// Turns about world up towards the target's x/z, at most the adjusted turn speed times
	/// deltaTime in degrees per frame. Interacting multiplies the speed by 1000 so the turn is
	/// effectively immediate, and moving in Normal mode applies turnSpeedScale.
	/// </summary>
	public override void RotateTowards(Vector3 target)
	{
		float turnSpeedAdjusted = turnSpeed;
		if (Interacting)
		{
			turnSpeedAdjusted *= 1000f;
		}
		else if (isMoving && Mode == PlayerControllerMode.Normal)
		{
			turnSpeedAdjusted *= turnSpeedScale;
		}
		Vector3 endPosition = new Vector3(target.x, transform.position.y, target.z);
		Vector3 relative = endPosition - transform.position;
		float angle = Vector3.Angle(relative, transform.forward);
		// The sign of the dot product with transform.right gives the side: negative means the
		// target is to the left, so the angle is negated.
		float direction = Vector3.Dot(transform.right, relative);
		float rotateAmt = Time.deltaTime * turnSpeedAdjusted;
		if (angle > rotateAmt)
		{
			angle = rotateAmt;
		}
		if (direction < 0f)
		{
			angle *= -1f;
		}
		transform.Rotate(Vector3.up * angle, Space.World);
		// Keeps curLookAngle in step with the yaw just applied.
		curLookAngle = transform.eulerAngles.y;
	}

	/// <summary>
	/// Clears the prior interaction and movement before storing the new target; StopMoving also
	/// cancels interactions, so storing the target first would drop it.
	/// </summary>
	public void BeginToInteractWith(IInteractive target)
	{
		CancelInteractions();
		StopMoving();
		if (inputHandler != null)
		{
			inputHandler.OnStartInteract();
		}
		targetInteractive = target;
	}

	/// <summary>
	/// Interacts at once when within footprintRadius * footprintMoveStopPercent on the x/z plane;
	/// otherwise runs there and leaves OnStopMoving to finish. Example: radius 0.5 and percent 0.8
	/// give a threshold of 0.4, compared squared as 0.16.
	/// </summary>
	public void InteractWith(IInteractive target)
	{
		if (!canMove)
		{
			return;
		}
		if (targetInteractive != null && targetInteractive != target)
		{
			CancelInteractions();
		}
		Vector2 myXY = transform.position.To2D();
		Vector2 targetXY = target.GetInteractionPosition().To2D();
		if (Vector2.SqrMagnitude(myXY - targetXY) < Mathf.Pow(footprintRadius * footprintMoveStopPercent, 2f))
		{
			target.Interact();
			return;
		}
		// Cleared across the RunTo call and restored after it, leaving this target pending for
		// OnStopMoving.
		targetInteractive = null;
		RunTo(targetXY.To3D(transform.position.y), false);
		targetInteractive = target;
	}

	/// <summary>
	/// Notifies the target before forgetting it; does nothing when no target is pending.
	/// </summary>
	public void CancelInteractions()
	{
		if (targetInteractive != null)
		{
			targetInteractive.CancelInteraction();
			targetInteractive = null;
		}
	}

	public override void StopMoving()
	{
		CancelInteractions();
		base.StopMoving();
	}

	/// <summary>
	/// On arrival, interacts only when within interactDist on the x/z plane, then clears the
	/// interaction whether or not it fired.
	/// </summary>
	public override void OnStopMoving()
	{
		if (Interacting)
		{
			Vector2 myXY = transform.position.To2D();
			Vector2 targetXY = targetInteractive.GetInteractionPosition().To2D();
			if (Vector2.SqrMagnitude(myXY - targetXY) < interactDist * interactDist)
			{
				targetInteractive.Interact();
			}
			CancelInteractions();
		}
	}

	/// <summary>
	/// Returns an empty string when no scene controller exists.
	/// </summary>
	public string GetDustName()
	{
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			return SyberioExplicitSingletonComponent<BsSceneController>.Instance.WilliamFootstepParticles;
		}
		return string.Empty;
	}

	/// <summary>
	/// Resolves the right-hand item to its data; null when nothing is equipped there or the arsenal
	/// has no entry for it.
	/// </summary>
	public EquipmentItemData GetWeaponItemData()
	{
		BsEquipmentItems itemtype;
		if (equippedItems == null || !equippedItems.TryGetValue(BsEquipmentSlots.RightHand, out itemtype))
		{
			return null;
		}
		EquipmentItem item;
		if (equipmentArsenal.Items == null || !equipmentArsenal.Items.TryGetValue(itemtype, out item))
		{
			return null;
		}
		return item.ItemData;
	}

	/// <summary>
	/// Falls back to a new default CombatAttributes when the weapon has no Gunblade or no
	/// attributes, so callers read fields without null checks.
	/// </summary>
	public Gunblade.CombatAttributes GetGunbladeAttributes()
	{
		Gunblade gunblade = Weapon.GetComponent<Gunblade>();
		return (null == gunblade || gunblade.bladeAttributes == null) ? new Gunblade.CombatAttributes() : gunblade.bladeAttributes;
	}

	/// <summary>
	/// Builds shot parameters from the QuickDraw and StoppingPower upgrade levels plus the gunblade
	/// attributes; levels outside 1 to 3, including 0, take the default rows.
	/// </summary>
	public ShotInfo GetShotInfo()
	{
		ShotInfo shotInfo = new ShotInfo();
		shotInfo.quickDraw = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverQuickDraw);
		shotInfo.stoppingPower = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverStoppingPower);
		Gunblade.CombatAttributes bladeAttributes = GetGunbladeAttributes();
		shotInfo.shotCount = bladeAttributes.baseShotCount;
		// Each QuickDraw level lowers the shot and reload timeouts by 1, raises reloadSpeed by 0.1
		// and adds one shot over baseShotCount. Example: level 2 with a base of 6 gives 8 shots.
		switch (shotInfo.quickDraw)
		{
		case 1:
			shotInfo.shotTimeout = 5;
			shotInfo.reloadTimeout = 14;
			shotInfo.reloadSpeed = 1.6f;
			shotInfo.shotCount++;
			break;
		case 2:
			shotInfo.shotTimeout = 4;
			shotInfo.reloadTimeout = 13;
			shotInfo.reloadSpeed = 1.7f;
			shotInfo.shotCount += 2;
			break;
		case 3:
			shotInfo.shotTimeout = 3;
			shotInfo.reloadTimeout = 12;
			shotInfo.reloadSpeed = 1.8f;
			shotInfo.shotCount += 3;
			break;
		default:
			shotInfo.shotTimeout = 6;
			shotInfo.reloadTimeout = 15;
			shotInfo.reloadSpeed = 1.5f;
			break;
		}
		// Only level 3 makes the finishing shot unblockable; elsewhere shotFinishBlockable keeps
		// its ShotInfo default.
		switch (shotInfo.stoppingPower)
		{
		case 1:
			shotInfo.shotFinishDamageLevel = 2;
			shotInfo.shotStagger = 0.2f;
			break;
		case 2:
			shotInfo.shotFinishDamageLevel = 3;
			shotInfo.shotStagger = 0.3f;
			break;
		case 3:
			shotInfo.shotFinishDamageLevel = 3;
			shotInfo.shotFinishBlockable = false;
			shotInfo.shotStagger = 0.4f;
			break;
		default:
			shotInfo.shotFinishDamageLevel = 1;
			shotInfo.shotStagger = 0.1f;
			break;
		}
		// Example: modifier 1 and scale 1 give shotDamage 2 and shotFinishDamage 4.5; with Caliber
		// the finish becomes 4.5 * 1.2 + 2.5 = 7.9.
		shotInfo.shotDamage = 2f * baseDamageModifierGun * bladeAttributes.shotDamageScale;
		shotInfo.shotFinishDamage = 2f * baseDamageModifierGun * bladeAttributes.shotDamageScale + 2.5f;
		// The short 6-unit range applies only to the cone shot while neither ShootingGallery nor
		// StaticRounds is active; every other case gets 50.
		shotInfo.shotRange = (!moveModifiers.ShootingGallery && bladeAttributes.coneShot && !moveModifiers.StaticRounds) ? 6f : 50f;
		// Double shot overrides the stagger chosen from StoppingPower.
		if (bladeAttributes.doubleShot)
		{
			shotInfo.shotStagger = 0.09f;
		}
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(BsEquipmentItems.Caliber))
		{
			shotInfo.shotFinishDamage = shotInfo.shotFinishDamage * 1.2f + 2.5f;
		}
		return shotInfo;
	}

	/// <summary>
	/// True only when techniques are enabled, the mode is Combat, no technique is running, spirit
	/// meets the minimum cast cost, and at least one technique, bought from the tray or held in
	/// inventory, has all its elements inside the scene's TechniquesFilter.
	/// </summary>
	public bool CanCastTechnique()
	{
		bool hasAnyValidTech = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TechsEnabled && mode == PlayerControllerMode.Combat && CurrentTechnique == null && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Spirit >= BsGame.Instance.GameplaySettings.UpgradeSettings.TechniqueMinCastCost;
		if (hasAnyValidTech)
		{
			hasAnyValidTech = false;
			bool buyingFromTray = BsInventory.Instance.buyFromTray;
			var techTarget = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.TechniquesFilter;
			for (int techIndex = 0; techIndex < BsStoreItemManager.TechItems.Length; techIndex++)
			{
				StoreItemInfoTech techInfo = BsStoreItemManager.TechItems[techIndex];
				if (techInfo.Type == BsTechniques.Count)
				{
					continue;
				}
				if (buyingFromTray || techInfo.InventoryCount > 0)
				{
					BsTechnique tech = Instance.techniqueHandler.GetTechnique(techInfo.Type);
					// Bitmask subset test: every element bit of the technique must be set in the
					// filter. Example: element 0b011 passes against filter 0b111 and fails against
					// 0b001.
					if ((tech.TechniqueElement & techTarget) == tech.TechniqueElement)
					{
						hasAnyValidTech = true;
						break;
					}
				}
			}
		}
		return hasAnyValidTech;
	}

	/// <summary>
	/// Sets the right-hand slot to Sixblade when that slot exists, then overlays saved equipment
	/// from player stats for each slot whose item is in the arsenal, valid and passes CanEquip.
	/// </summary>
	protected override void OnEquippedItemsInitialized()
	{
		base.OnEquippedItemsInitialized();
		if (equippedItems.ContainsKey(BsEquipmentSlots.RightHand))
		{
			equippedItems[BsEquipmentSlots.RightHand] = BsEquipmentItems.Sixblade;
		}
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Initialized)
		{
			SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> savedEquippedItems = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetEquippedItems();
			foreach (KeyValuePair<BsEquipmentSlots, BsEquipmentItems> kvp in savedEquippedItems)
			{
				EquipmentItem savedItem;
				if (equipmentArsenal.Items.TryGetValue(kvp.Value, out savedItem) && savedItem.ItemData != null && savedItem.ItemData.IsValid && CanEquip(savedItem.ItemData))
				{
					equippedItems[kvp.Key] = kvp.Value;
				}
			}
		}
	}

	public override bool CanEquip(EquipmentItemData eItemData)
	{
		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(eItemData.Item);
	}

	/// <summary>
	/// Equipping a weapon refreshes the trail list, inactive children included, and rebuilds moves;
	/// invalid item data stops after the base call.
	/// </summary>
	public override void OnEquip(EquipmentItem eItem)
	{
		base.OnEquip(eItem);
		if (eItem.ItemData == null || !eItem.ItemData.IsValid)
		{
			return;
		}
		BsEquipmentClasses equipmentClass = eItem.ItemData.Class;
		if (equipmentClass == BsEquipmentClasses.Weapon)
		{
			WeaponTrails = Weapon.GetComponentsInChildren<MeleeWeaponTrail>(true);
			ResetMoves();
		}
	}

	/// <summary>
	/// Refreshes low-health audio, moves and the input handler after a load.
	/// </summary>
	public void OnLoad()
	{
		UpdateLowHPAudio();
		ResetMoves();
		UpdateInputHandler();
	}

	/// <summary>
	/// Picks the two-hand or one-hand handler from TwoHandControls, using one-hand when stats are
	/// absent. The new handler is reset from the old one, and nothing changes when the wanted
	/// handler is missing or already active.
	/// </summary>
	public void UpdateInputHandler()
	{
		bool oldWilliam = (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) ? SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls : false;
		if (oldWilliam)
		{
			if (null != twoHandInputHandler && inputHandler != twoHandInputHandler)
			{
				CombatInputHandler oldInputHandler = inputHandler;
				inputHandler = twoHandInputHandler;
				if (null != oldInputHandler)
				{
					twoHandInputHandler.ResetInput(oldInputHandler);
				}
			}
		}
		else if (null != oneHandInputHandler && inputHandler != oneHandInputHandler)
		{
			CombatInputHandler oldInputHandler2 = inputHandler;
			inputHandler = oneHandInputHandler;
			if (null != oldInputHandler2)
			{
				oneHandInputHandler.ResetInput(oldInputHandler2);
			}
		}
	}

	public void OnModeChanged()
	{
		UpdateLowHPAudio();
	}

	public void OnLevelStart()
	{
		UpdateLowHPAudio();
	}

	public void UpdateLowHPAudio()
	{
		// The filter is active below 60 health outside cutscenes, once the scene controller is
		// initialized.
		bool active = CurHealth < 60f && Mode != PlayerControllerMode.Cutscene && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Initialized;
		// The filter is looked up lazily from the current camera, or else the default controller's
		// camera, and cached; with none found the method returns.
		if (null == lowPassFilter && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			if (null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera)
			{
				lowPassFilter = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.GetComponent<AudioLowPassFilter>();
			}
			else if (null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController.DefaultCamera)
			{
				lowPassFilter = SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController.DefaultCamera.GetComponent<AudioLowPassFilter>();
			}
		}
		if (null == lowPassFilter)
		{
			return;
		}
		if (active)
		{
			lowPassFilter.enabled = true;
			// The cutoff eases from 2500 Hz at 30 health or less towards 8000 Hz at 60. Example:
			// 45 health gives t 0.5 and 5250 Hz.
			lowPassFilter.cutoffFrequency = Mathf.SmoothStep(2500f, 8000f, (Mathf.Max(30f, CurHealth) - 30f) / 30f);
		}
		else
		{
			lowPassFilter.enabled = false;
		}
	}

	/// <summary>
	/// Tutorial counters; this and the three hooks below do nothing without player stats.
	/// </summary>
	public virtual void OnSlashAttack()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SlashAttacksMade++;
		}
	}

	public virtual void OnPunchAttack()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.PunchAttacksMade++;
		}
	}

	public virtual void OnShootAttack()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ShotAttacksMade++;
		}
	}

	public virtual void OnChargeAttack()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ChargedAttacksMade++;
		}
	}
}
