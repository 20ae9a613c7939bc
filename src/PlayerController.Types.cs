/*
 * Blue-star pickup handling for the player, plus the nested types its combat uses: combo entries
 * matched against input style, angle and distance, queued attacks, shot and difficulty tuning,
 * move modifiers and per-encounter metrics. Collecting a blue star rebuilds the list of eligible
 * techniques, grants one at random, refills spirit and uses it at once. Encounter metrics gather
 * flags and counters during a fight, and OnEndCombat turns them into stat increments before
 * resetting them. The start time is stamped only by Reset, so an instance that was never reset
 * measures from zero play time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public partial class PlayerController : ActorController, IFollowCameraHost
{
	public override void CollectBlueStar()
	{
		SoundBank.Play("starSpawn");
		// The list is reused across pickups: it is created on first use and otherwise emptied, so
		// techniques from a previous star never carry over.
		if (AvailableTechs == null)
		{
			AvailableTechs = new List<BsTechniques>();
		}
		else
		{
			AvailableTechs.Clear();
		}

		// Without the stats singleton no technique is granted, but the base pickup below still
		// runs.
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsStoreItemManager.TechItems != null)
			{
				for (int i = 0; i < BsStoreItemManager.TechItems.Length; ++i)
				{
					var item = BsStoreItemManager.TechItems[i];
					if (item.Unlocked)
					{
						// Outside arena mode every unlocked tech qualifies; in arena mode only
						// those flagged as available there.
						if (!BsGame.Instance.IsInArenaMode || item.AvailableInArena)
						{
							AvailableTechs.Add(item.Type);
						}
					}
				}
			}

			if (AvailableTechs.Count > 0)
			{
				// The int overload of Random.Range excludes its upper bound, so with 3 eligible
				// techs the index is 0, 1 or 2.
				BsTechniques iTechnique = AvailableTechs[UnityEngine.Random.Range(0, AvailableTechs.Count)];

				// The enum value doubles as the index into TechniqueInventory; one charge is added
				// and spirit is refilled to maximum before the technique is used.
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TechniqueInventory[(int)iTechnique].InventoryCount += 1;
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Spirit = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.MaxSpirit;
				UseTechnique(iTechnique);
			}
		}

		base.CollectBlueStar();
	}

	public class ComboEntry
	{
		public string move;
		public string style;
		/// <summary>
		/// Moves that may follow this one in a combo; AddCombo keeps duplicates out.
		/// </summary>
		public List<ComboEntry> nextMoves = new List<ComboEntry>();
		public Vector2 angle = Vector2.zero;
		public float tolerance = 45.0f;
		public float minRange = 0.0f;
		public float maxRange = 2.0f;
		public bool isHeld = false;
		public string heldLoopMove = "";
		public int swipeIndex = -1;
		public bool isCombo = false;

		/// <summary>
		/// swipeIndex and isCombo are not set here and keep their field defaults.
		/// </summary>
		public ComboEntry(string moveName, string inputStyle, Vector2 inputAngle, float angleTolerance, float minDistance, float maxDistance, bool isHeldMove = false, string heldLoopedMoveName = "")
		{
			move = moveName;
			style = inputStyle;
			angle = inputAngle;
			tolerance = angleTolerance;
			minRange = minDistance;
			maxRange = maxDistance;
			isHeld = isHeldMove;
			heldLoopMove = heldLoopedMoveName;
		}

		public void AddCombo(ComboEntry entry)
		{
			// ComboEntry does not override Equals, so Contains compares references and the same
			// instance is added at most once.
			if (!nextMoves.Contains(entry))
			{
				nextMoves.Add(entry);
			}
		}

		public bool IsValidInput(string inputStyle, Vector2 inputAngle)
		{
			// The style must match exactly; an angle with squared length below 0.00001 accepts any
			// direction, otherwise the input must lie within tolerance degrees. Example: angle
			// (1,0), tolerance 45, input (1,1) is 45 degrees off and passes.
			bool valid = ((inputStyle == style)
						  && ((angle.sqrMagnitude < 0.00001f) || (Vector2.Angle(inputAngle, angle) <= tolerance)));
			return(valid);
		}

		public bool IsInRange(float distance)
		{
			// Both bounds are inclusive: with the defaults 0 to 2, distance 2.0 is in range and
			// 2.01 is not.
			bool valid = ((distance >= minRange) && (distance <= maxRange));
			return(valid);
		}
	}

	public enum MoveStyle
	{
		RightSlash = 0,
		LeftSlash = 1,
		UpSlash = 2,
		DownSlash = 3,
		LandingSlash = 4,
		RightSlashFinisher = 5,
		LeftSlashFinisher = 6,
		DownSlashFinisher = 7,

		RevolverShot = 8,
		RevolverFinisher = 9,
		ChargedShot = 10,

		Haymaker = 11,
		ChargedHaymaker = 12,

		BarrierDischarge = 13,
		BlockedHit = 14,
		Dodge = 15,

		Technique = 16,
		TechniqueBurningBlade = 17,
		TechniqueChargedBarrier = 18,
		TechniqueChargedShockwave = 19,
		TechniqueChargedHandCannon = 20,
		TechniqueChargedHollowPointRounds = 21,
		TechniqueImpale = 22,
		TechniqueIncendiaryRounds = 23,
		TechniqueRegeneration = 24,
		TechniqueSecondWind = 25,
		TechniqueStaticRounds = 26,
		TechniqueUnrelentingAssault = 27
	}

	/// <summary>
	/// Bundles a target, input angle and style so an attack request can be held and performed
	/// later.
	/// </summary>
	public class QueuedAttack
	{
		public TargetableObject obj;
		public Vector2 attackAngle;
		public string attackStyle;

		public QueuedAttack(TargetableObject target, Vector2 angle, string style)
		{
			obj = target;
			attackAngle = angle;
			attackStyle = style;
		}
	}

	[Serializable]
	public class ShotInfo
	{
		public int shotTimeout=0;
		public int reloadTimeout=0;
		public float reloadSpeed;
		public int shotCount;
		public float shotRange;
		public float shotStagger;
		public float shotDamage;
		public int shotFinishDamageLevel = 0;
		public float shotFinishDamage = 0;
		public bool shotFinishBlockable = true;
		public int stoppingPower;
		public int quickDraw = 0;
	}

	[Serializable]
	public class DifficultySettings
	{
		/// <summary>
		/// Both multipliers default to 1, leaving damage unchanged.
		/// </summary>
		public float IncomingDamageScale = 1;
		public float OutgoingDamageScale = 1;
	}

	/// <summary>
	/// Flags for active technique effects, with callbacks that supply damage for the static-rounds
	/// and unrelenting-assault effects.
	/// </summary>
	public class MoveModifiers
	{
		public bool MolassesSpeedUp = false;
		public float MolassesSpeedBoostValue;
		public float MolassesSpeedInverseBoost;

		public bool StaticRounds = false;

		public CMATargetDamage.GetDamageCallback StaticRoundsDamage;

		public bool UnrelentingAssault = false;

		public CMARadialDamage.GetDamageCallback UnrelentingAssaultDamage;

		public bool ShootingGallery = false;
	}

	////////////////////////////////////////////////////////////////////////
	// Encounter Metric handling: Used to track metrics for a single combat
	// encounter

	public class CombatEncounterMetrics
	{
		public bool TookDamage;
		public bool UsedBlade;
		public bool UsedGun;
		public bool UsedPunch;
		public bool DidNonTechDamage;
		public int TimesRecoveredHealth;
		public int TimesUsedTechnique;

		public float CombatStartTime;

		public CombatEncounterMetrics()
		{
		}

		public void Reset()
		{
			TookDamage = false;
			UsedBlade = false;
			UsedGun = false;
			UsedPunch = false;
			DidNonTechDamage = false;
			TimesRecoveredHealth = 0;
			TimesUsedTechnique = 0;
			// Needs the stats singleton to exist; stamps the encounter start with the current play
			// time.
			CombatStartTime = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentPlayTime;
		}

		public void OnEndCombat()
		{
			if (!TookDamage)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("NoDamageCombat");
			}

			// The three single-weapon checks exclude each other, so a fight using no weapon or
			// several counts none; each tech-only variant also needs that no damage was dealt
			// outside techniques.
			if (UsedBlade && !UsedGun && !UsedPunch)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("BladeOnlyCombat");

				if (!DidNonTechDamage)
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("BladeTechOnlyCombat");
				}
			}
			else if (UsedGun && !UsedBlade && !UsedPunch)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("GunOnlyCombat");

				if (!DidNonTechDamage)
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("GunTechOnlyCombat");
				}
			}
			else if (UsedPunch && !UsedBlade && !UsedGun)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("PunchOnlyCombat");

				if (!DidNonTechDamage)
				{
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("PunchTechOnlyCombat");
				}
			}

			// A threshold of 2 means recovered more than once; the technique check uses 3 for more
			// than twice.
			if (TimesRecoveredHealth >= 2)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("RecoverHealthMoreThanOnce");
			}

			if (TimesUsedTechnique >= 3)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("UseTechniqueMoreThanTwice");
			}

			float combatTime = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentPlayTime - CombatStartTime;
			// Example: an encounter starting at play time 100 and ending at 125 gives 25, which
			// counts.
			if (combatTime <= 30.0f)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("20SecondCombat");
			}

			// Resetting here clears the flags and restarts the timer for the next encounter.
			Reset();
		}
	}

	/// <summary>
	/// Handler that may rewrite the location and modifier flag through its ref parameters and
	/// returns a bool.
	/// </summary>
	public delegate bool OnInput(ref Vector3 Location, ref bool ModifierFlag);
}
