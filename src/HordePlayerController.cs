/*
 * Adds arena-mode scoring and statistics to the player controller. The combo meter awards a combo
 * bonus when it drops and fires events at 6, 12 and 30. Dealt and taken damage, attack counts and
 * blue stars feed the horde metrics and score. Each hook checks that the horde scene controller
 * exists first.
 */
using UnityEngine;

/// <summary>
/// A player controller with extra stuff for arena mode
/// </summary>
public class HordePlayerController : PlayerController
{
	// stats for arena mode
	public bool hasTakenDamage = false;
	public bool hasTakenPaidPerks = false;
	public int starsCollected = 0;

	/// <summary>
	/// Hides the base accessor. It yields null when the current player is not a
	/// HordePlayerController.
	/// </summary>
	public new static HordePlayerController Instance
	{
		get
		{
			return PlayerController.Instance as HordePlayerController;
		}
	}
	
	public new static bool InstanceExists
	{
		get
		{
			return PlayerController.InstanceExists && PlayerController.Instance is HordePlayerController;
		}
	}

	/// <summary>
	/// Both the getter and the setter compare the stored comboMeter with the new value. Reading the
	/// property can therefore award score, so a drop seen by a read pays the bonus once for the old
	/// combo, based on ScoreByCombo. The events fire only when the value is exactly 6, 12 or 30 and
	/// the meter did not drop.
	/// </summary>
	public override int ComboMeter
	{
		get
		{
			int oldCombo = comboMeter;
			int newCombo = base.ComboMeter;
			if (BsHordeModeSceneController.InstanceExists)
			{
				BsHordeModeSceneController sceneCtrl = BsHordeModeSceneController.Instance;
				if (oldCombo > newCombo)
				{
					sceneCtrl.AddScore(ScoreByCombo(oldCombo),
                        string.Format(SyberioLocalizationManager.SLocalizeString("#HORDE_BONUS_COMBO#"),oldCombo));
					SoundBank.Play("comboBonus");
				}
				else if(newCombo == 6)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo6");
				}
				else if(newCombo == 12)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo12");
				}
				else if(newCombo == 30)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo30");
				}
			}
			return newCombo;
		}
		set
		{
			int oldCombo = comboMeter;
			base.ComboMeter = value;
			if (BsHordeModeSceneController.InstanceExists)
			{
				BsHordeModeSceneController sceneCtrl = BsHordeModeSceneController.Instance;
				if (oldCombo > comboMeter)
				{
					sceneCtrl.AddScore(ScoreByCombo(oldCombo),
                        string.Format(SyberioLocalizationManager.SLocalizeString("#HORDE_BONUS_COMBO#"),oldCombo));
					SoundBank.Play("comboBonus");
				}
				else if(comboMeter == 6)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo6");
				}
				else if(comboMeter == 12)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo12");
				}
				else if(comboMeter == 30)
				{
					SyberioEventPump.Instance.TriggerEvent("ArenaCombo30");
				}
			}
		}
	}

	public void ResetHordeStats()
	{
		hasTakenDamage = false;
		hasTakenPaidPerks = false;
		starsCollected = 0;
	}

	public override void OnDealtDamage(ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		base.OnDealtDamage(target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			BsHordeModeSceneController sceneCtrl = BsHordeModeSceneController.Instance;
			HordeModeMetrics metrics = sceneCtrl.Metrics;
			// Reading ComboMeter here can also pay out a combo bonus if the base meter has
			// dropped.
			metrics.SetMetric(HordeModeMetrics.MetricTypes.BestCombo, ComboMeter);
			metrics.IncrementMetric(HordeModeMetrics.MetricTypes.DamageDealt, dmg);
			float enemyMul = 1.0f;
			if(BsHordeModeSceneController.Instance.CombatController != null
				&& BsHordeModeSceneController.Instance.CombatController.EnemyDamageTakenMultiplier > 1e-05f)
			{
				// For example, dmg 30 with EnemyDamageTakenMultiplier 1.5 gives a score of 20
				// times CombatPointMultiplier, truncated to an int. Multipliers at or near zero
				// leave the factor at 1.
				enemyMul = (1f/BsHordeModeSceneController.Instance.CombatController.EnemyDamageTakenMultiplier);
			}
			sceneCtrl.AddScore((int)(dmg * enemyMul * CombatPointMultiplier), null);
		}
	}

	public override float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
	{
		float takenDmg = base.TakeDamage(source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			HordeModeMetrics metrics = BsHordeModeSceneController.Instance.Metrics;
			metrics.IncrementMetric(HordeModeMetrics.MetricTypes.DamageTaken, takenDmg);
		}
		// Tiny amounts up to 1e-05 do not mark the player as damaged.
		if (takenDmg > 1e-05f)
		{
			hasTakenDamage = true;
		}
		return takenDmg;
	}

	/// <summary>
	/// Combos below minComboToScore score 0. Above that, the second factor is capped at
	/// maxComboToScore and scaled by comboScoreScale. For example, with min 3, max 10 and scale 2,
	/// a combo of 12 gives 12 × 10 × 2 = 240. Without a horde controller the result is simply combo
	/// × combo.
	/// </summary>
	public int ScoreByCombo(int combo)
	{
		int scorePerKill = 1;
		int comboToScore = combo;
		if (BsHordeModeSceneController.InstanceExists
			&& BsHordeModeSceneController.Instance.CombatController != null)
		{
			BsHordeCombatController.HordeCombatSettings settings = BsHordeModeSceneController.Instance.CombatController.HordeSettings;
			if (combo >= settings.minComboToScore)
			{
				if (combo > settings.maxComboToScore)
				{
					comboToScore = settings.maxComboToScore;
				}
				scorePerKill = settings.comboScoreScale;
			}
			else
			{
				scorePerKill = 0;
			}
		}
		return combo * comboToScore * scorePerKill;
	}
	
	/// <summary>
	/// Each attack hook counts its metric before running the base behaviour.
	/// </summary>
	public override void OnSlashAttack()
	{
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			BsHordeModeSceneController.Instance.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.Slashes, 1f);
		}
		base.OnSlashAttack();
	}
	
	public override void OnChargeAttack()
	{
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			BsHordeModeSceneController.Instance.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.ChargedAttacksMade, 1f);
		}
		base.OnChargeAttack();
	}
	
	public override void OnPunchAttack()
	{
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			BsHordeModeSceneController.Instance.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.Punches, 1f);
		}
		base.OnPunchAttack();
	}
	
	public override void OnShootAttack()
	{
		if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null)
		{
			BsHordeModeSceneController.Instance.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.Shots, 1f);
		}
		base.OnShootAttack();
	}
	
	/// <summary>
	/// Each blue star raises starsCollected, fires ArenaBlueStar when the event pump exists, and
	/// adds the configured blueStarScoreBonus score.
	/// </summary>
	public override void CollectBlueStar()
	{
		base.CollectBlueStar();
		
		starsCollected++;

		if (SyberioEventPump.InstanceExists)
		{
			SyberioEventPump.Instance.TriggerEvent("ArenaBlueStar");
		}

		// increment the points
		if (BsHordeModeSceneController.InstanceExists)
		{
			BsHordeModeSceneController sceneCtrl = BsHordeModeSceneController.Instance;
			BsHordeCombatController combatCtrl = sceneCtrl.CombatController;
			sceneCtrl.AddScore(combatCtrl.HordeSettings.blueStarScoreBonus, "#HORDE_BONUS_BLUE_STAR#");
		}
	}
}
