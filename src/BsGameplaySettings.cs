/*
 * Holds the gameplay tuning groups read from one JSON stream: misc, input, upgrade, gold,
 * difficulty, item and hint settings, mostly plain fields with defaults. DeserializeFromStream
 * creates the object and calls Initialize, which prepares the item never-drop list and indexes the
 * DifficultySettings array by difficulty. GetDifficultySettings then returns the entry for the
 * current player's difficulty. When no player stats exist, or that difficulty was never loaded, it
 * falls back to a shared default instance. BsEarnedGoldSettings also turns a ranked chapter result
 * into completion bonus gold by interpolating between per-rank gold values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BsMiscSettings
{
	public int ReasonableGold = 5000000;
	public int AskForReviewLaunchCount = 2;
	public float AskForReviewHoursBetweenPrompts = 2f;
}

[Serializable]
public class BsInputSettings
{
	public float VPadSizeScreenPercent = 0.13f;
	public float VPadDeadZoneScreenPercent = 0.01f;
	public float VPadFudgeAngleThreshold = 115.0f;
	public float VPadFudgeExponent = 1.2f;
}

[Serializable]
public class BsUpgradeSettings
{
	public float HealthBaseMax = 120;
	public float HealthUpgradeAmount = 15;
	public int HealthUpgradeMaxCount = 4;

	public float SpiritBaseMax = 3;
	public float SpiritUpgradeAmount = 1;
	public int SpiritUpgradeMaxCount = 3;
	public float SpiritGainByDamageOut = 0.0035f;
	public float SpiritGainByDamageIn = 0.002f;

	public float TechniqueMinCastCost = 3;
	public int AbilityUpgradeMaxCount = 3;

	public float RetryMinHealth = 30;
	public float NewChapterHealthEarned = 40;
	public float NewChapterSpiritDrained = 0.5f;
}

[Serializable]
public class BsEarnedGoldSettings
{
	public int StartingGold = 999;
	public int StartingStones = 1;
	public int CombatGoldBase = 100;
	public float CombatGoldEnemyHealthScale = 0.05f;
	public float CombatGoldCombatPointScale = 0.025f;
	public float CombatGoldStylePointScale = 0.025f;

	public int HordeGoldBase = 5;
	public float HordeGoldEnemyHealthScale = 0.05f;
	public float HordeGoldCombatPointScale = 0.01f;
	public float HordeGoldStylePointScale = 0.015f;

	public int EpisodeCompletionBonusGold = 0;

	/// <summary>
	/// Gold per overall rank, indexed by OverallRank; the default single entry yields no bonus.
	/// </summary>
	public int[] ChapterCompletionBonusGold = new int[1];

	/// <summary>
	/// Example with [0, 100, 250, 500]: OverallRank 2 and FractionalRank 2.4 give 250 + 0.4 * (500
	/// - 250) = 350. The top rank reuses the gap below it, so rank 3 at 3.6 gives 500 + 0.6 * 250 =
	/// 650.
	/// </summary>
	public int GetChapterCompletionBonusGold( ChapterScoreRankInfo scoreRankInfo )
	{
		// The default array has one entry; the top-rank branch below reads the entry under the
		// top one, so fewer than two entries give no bonus.
		if ( ChapterCompletionBonusGold.Length < 2 )
			return 0;

		// Clamping keeps ranks beyond the table's range on its first or last entry.
		var upperRankIndex = Mathf.Clamp( scoreRankInfo.OverallRank, 0, ChapterCompletionBonusGold.Length - 1 );
		var bonusGoldFloor = ChapterCompletionBonusGold[ upperRankIndex ];

		var deltaToNextMinRank = 0;

		if ( upperRankIndex == ChapterCompletionBonusGold.Length - 1 )
		{
			deltaToNextMinRank = ChapterCompletionBonusGold[ upperRankIndex ] - ChapterCompletionBonusGold[ upperRankIndex - 1 ];
		}
		else
		{
			// Get rank min score of the rank above
			deltaToNextMinRank = ChapterCompletionBonusGold[ upperRankIndex + 1 ] - ChapterCompletionBonusGold[ upperRankIndex ];
		}

		// now get where we are in between our ranks
		var fracPart = scoreRankInfo.FractionalRank - Mathf.Floor( scoreRankInfo.FractionalRank );
		
		if ( fracPart > 1e-05f && upperRankIndex == ChapterCompletionBonusGold.Length )
		{
			// if we're on the highest rank, do a rediculous mapping between 0.5 - 1.0
			fracPart = ( Mathf.Log10( 2f * fracPart ) + 2 ) * 0.25f;
		}

		return bonusGoldFloor + (int)( deltaToNextMinRank * fracPart );
	}
}

[Serializable]
public class BsDifficultySettings
{
	public int DifficultyID;
	public PlayerController.DifficultySettings PlayerDifficultySettings = new PlayerController.DifficultySettings();
	public float QTETimeScale = 1.0f;

	public float MinInstantCombatAIDelay = 2.0f; // DOG instant becomes QTE regular if player busy pressing a button for longer than this.
	public int Chapter5DeathClockTime = 1500;
}

[Serializable]
public class BsItemSettings
{
	public string[] NeverDropList;

	/// <summary>
	/// Runtime copy of NeverDropList; it stays null until Initialize runs, and CanDrop then allows
	/// every item.
	/// </summary>
	private List<string> neverDrop;

	public float SmallRemedyRestoreAmount = 30;
	public float BigRemedyRestoreAmount = 75;
	public float SmallTinctureRestoreAmount = 1;
	public float BigTinctureRestoreAmount = 3 ;

	public BsPowerupMolassesExtract.Settings MolassesExtractSettings = new BsPowerupMolassesExtract.Settings();
	public BsPowerupMolassesExtract.Settings SwiftrootEssenceSettings = new BsPowerupMolassesExtract.Settings();

	public BsPowerupSnakeOil.Settings SnakeOilSettings = new BsPowerupSnakeOil.Settings();
	public BsPowerupSnakeOil.Settings ViperOilSettings = new BsPowerupSnakeOil.Settings();

	public BsPowerupLoadedDice.Settings LoadedDiceSettings = new BsPowerupLoadedDice.Settings();
	public BsPowerupLoadedDice.Settings GoldDiceSettings = new BsPowerupLoadedDice.Settings();

	public BsPowerupRabbitsFoot.Settings RabbitsFootSettings = new BsPowerupRabbitsFoot.Settings();
	public BsPowerupRabbitsFoot.Settings ProtectiveCharmSettings = new BsPowerupRabbitsFoot.Settings();

	public BsCombatController.ItemDropChances ItemDropChances = new BsCombatController.ItemDropChances();

	public void Initialize()
	{
		// copy data so we can have dynamic lists on runtime
		if ( NeverDropList != null )
			neverDrop = new List<string>( NeverDropList );
	}

	/// <summary>
	/// Checks for an exact, case-sensitive match against the names copied in Initialize.
	/// </summary>
	public bool CanDrop( string itemName )
	{
		if ( neverDrop != null )
			return !neverDrop.Contains( itemName );
		else
			return true;
	}
}

[Serializable]
public class BsHintSettings
{
	public bool ReactiveHintsEnabled = true;

	public int MaxBlockReminders = 4;
	public int MaxDodgeReminders = 4;
	public int MaxBigBlockReminders = 2;
	public int MaxBigDodgeReminders = 2;

	public int HitsBeforeDodgeBlockReminder = 5;
	public int HitsBeforeBigDodgeBlockReminder = 8;
}

[Serializable]
public class BsGameplaySettings
{
	public BsMiscSettings MiscSettings = new BsMiscSettings(); 
	public BsUpgradeSettings UpgradeSettings = new BsUpgradeSettings();
	public BsInputSettings InputSettings = new BsInputSettings();
	public BsEarnedGoldSettings EarnedGoldSettings = new BsEarnedGoldSettings();

	public BsDifficultySettings[] DifficultySettings;
	private BsDifficultySettings defaultDifficultySettings;

	/// <summary>
	/// Built by Initialize from DifficultySettings; only IDs 0 to 3 are kept.
	/// </summary>
	private Dictionary<BsDifficulties, BsDifficultySettings> difficultySettings = new Dictionary<BsDifficulties, BsDifficultySettings>();

	public BsItemSettings ItemSettings = new BsItemSettings();

	public BsHintSettings HintSettings = new BsHintSettings();

	public static BsGameplaySettings DeserializeFromStream( System.IO.Stream stream )
	{
		var gameplaySettings = SyberioUtils.DeserializeObjectFromStream<BsGameplaySettings>( stream, SyberioUtils.IOSettings.Json );

		gameplaySettings.Initialize();
		
		return gameplaySettings;
	}

	public void Initialize()
	{
		ItemSettings.Initialize();

		// Clearing first lets Initialize run again without Add failing on keys already present; a
		// duplicate DifficultyID within the array still makes Dictionary.Add throw.
		difficultySettings.Clear();

		foreach ( var info in DifficultySettings )
		{
			if ( info.DifficultyID < 0 || info.DifficultyID >= 4 )
			{
				Debug.LogError( "Attepmtping to add difficulty settings for non-existent difficulty." );
				continue;
			}
			
			difficultySettings.Add( (BsDifficulties)info.DifficultyID, info );
		}
	}

	/// <summary>
	/// Without a BSPlayerStats instance there is no current difficulty, so the lazily created
	/// default is returned; the missing-difficulty path below shares that same instance.
	/// </summary>
	public BsDifficultySettings GetDifficultySettings()
	{
		if( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
		{
			if ( defaultDifficultySettings == null )
			{
				defaultDifficultySettings = new BsDifficultySettings();
			}
			
			return defaultDifficultySettings;
		}
		
		return GetDifficultySettings( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty );
	}

	public BsDifficultySettings GetDifficultySettings(BsDifficulties difficulty)
	{
		if ( ! difficultySettings.ContainsKey( difficulty ) )
		{
			Debug.LogError( "Requesting difficulty settings that we don't have: " + difficulty );

			if ( defaultDifficultySettings == null )
			{
				defaultDifficultySettings = new BsDifficultySettings();
			}
			
			return defaultDifficultySettings;
		}
		
		return difficultySettings[ difficulty ];
	}
}
