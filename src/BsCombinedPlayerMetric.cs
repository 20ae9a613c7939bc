/*
 * Combines a set of per-player sub metrics with a table of challenge counters, keyed by metric
 * name, that store items and achievements listen to. The listener table is built on first use from
 * the store's inventory, tech and upgrade items and, when the CMS is usable, from a cached
 * achievement list; registering the first listener for a key starts tracking that key at zero.
 * IncrementMetric raises a tracked counter, adds its key to the watch list and notifies the key's
 * listeners. EndChapter closes out the sub metrics and rebuilds a sorted challenge report from the
 * watched and tracked keys. Serialization writes the shared data block and then each sub metric,
 * and reading must consume them in that same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx;
using JsonFx.Json;

[GuiInputExcludesAttribute(new string[] { "SubMetrics"})]
public class BsCombinedPlayerMetric
{
	[Serializable]
	public class SerializableData
	{
		/// <summary>
		/// Number of sub metric records written after this block; the reader uses it to know how
		/// many records follow.
		/// </summary>
		public int subMetricLength = 0;
		/// <summary>
		/// Counter per tracked metric key; having an entry here is what marks a key as tracked, and
		/// removing the entry drops its count.
		/// </summary>
		public SyberioSerializableDictionary<string, int> challengeMetrics = new SyberioSerializableDictionary<string, int>();
		/// <summary>
		/// Keys incremented since the last reset, kept without duplicates; they are listed first
		/// and flagged as watched in the challenge report.
		/// </summary>
		public List<string> challengeReportWatchList = new List<string>();
	}
	
	[SerializeField]
	public SerializableData serializableData = new SerializableData();
	
	// Assigning through the property also records the sub metric count in serializableData.
	public BsCombinedPlayerMetric( BSPlayerMetric[] subMetrics )
	{
		SubMetrics = subMetrics;
	}
	
	public BSPlayerMetric[] SubMetrics
	{
		// Keeps subMetricLength in step with the array so a later write reports the right count; a
		// null array yields 0.
		private set
		{
			subMetrics = value;
			serializableData.subMetricLength = SubMetrics == null ? 0 : SubMetrics.Length;
		}
		get
		{
			return subMetrics;
		}
	}
	private BSPlayerMetric[] subMetrics;
	
	private Dictionary<string, List<IMetricListener>> metricListeners;
	// Built once on first read and then reused. Items without a challenge are skipped, and each
	// non-null entry of an upgrade's challenge array registers that upgrade under the entry's key,
	// so one upgrade can listen to several keys.
	public Dictionary<string, List<IMetricListener>> MetricListeners
	{
		get
		{
			if( metricListeners == null )
			{
				metricListeners = new Dictionary<string, List<IMetricListener>>();
				
				foreach( StoreItemInfoInv iteminfo in BsStoreItemManager.InventoryItemsDictionary.Values )
				{
					if( iteminfo.Challenge != null )
					{
						AddMetricListener( iteminfo.Challenge.MetricKey, iteminfo );
					}
				}
				
				foreach( StoreItemInfoTech iteminfo in BsStoreItemManager.TechItemsDictionary.Values )
				{
					if( iteminfo.Challenge != null )
					{
						AddMetricListener( iteminfo.Challenge.MetricKey, iteminfo );
					}
				}
				
				foreach( StoreItemInfoUpgrade iteminfo in BsStoreItemManager.UpgradeItemsDictionary.Values )
				{
					if( iteminfo.ChallengeInfo != null )
					{
						foreach( MetricChallenge metric in iteminfo.ChallengeInfo )
						{
							if( metric != null )
							{
								AddMetricListener( metric.MetricKey, iteminfo );
							}
						}
					}
				}
				
				// The achievement list is read as JSON through the CMS client's cache under
				// "Settings". It is loaded only when the game allows CMS use and the client
				// instance exists; otherwise achievements get no listeners.
				if( BsGame.CanUseCMS && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists )
				{
					MetricListenerAchievement[] achievementListeners = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<MetricListenerAchievement[]>( "Settings", "achievementListeners.txt", "Settings/achievementListeners", SyberioUtils.IOSettings.Json );
					foreach( MetricListenerAchievement achievementListener in achievementListeners )
					{
						if( achievementListener.Challenge != null )
						{
							AddMetricListener( achievementListener.Challenge.MetricKey, achievementListener );
						}
					}
				}
			}
			return metricListeners;
		}
	}
	
	// Appends the listener to the key's list, creating the list on first use, and does not filter
	// duplicates. Only a new key calls SetMetricTracked. During the lazy build above the field is
	// already set, so that call sees the partly filled table instead of starting another build.
	public void AddMetricListener( string metricKey, IMetricListener listener )
	{
		if( metricListeners == null ) 
			metricListeners = new Dictionary<string, List<IMetricListener>>();
		if( metricListeners.ContainsKey( metricKey ) )
		{
			metricListeners[ metricKey ].Add( listener );
		}
		else
		{
			metricListeners[ metricKey ] = new List<IMetricListener>( 1 );
			metricListeners[ metricKey ].Add( listener );
			
			SetMetricTracked( metricKey, true );
		}
	}
	
	// Refreshes the count before writing so the reader's loop matches the sub metrics that follow;
	// a null array writes a count of 0 and no sub records.
	public void SerializeToJsonWriter( JsonWriter writer )
	{
        serializableData.subMetricLength = SubMetrics == null ? 0 : SubMetrics.Length;
        writer.Write( serializableData );
        if( SubMetrics != null )
		{
			foreach( BSPlayerMetric metric in SubMetrics )
			{
                metric.SerializeToJsonWriter( writer );
			}
		}
	}
	
	// Mirrors SerializeToJsonWriter: one SerializableData record, then exactly subMetricLength sub
	// metric records read in sequence from the same reader. SubMetrics starts as an empty array,
	// so a zero count leaves it empty rather than null, and a null record is replaced by fresh
	// defaults.
	public void DeserializeFromJsonReader( JsonReader reader )
	{
		SubMetrics = new BSPlayerMetric[0];
        // Deserialize SerializableData directly
       serializableData = reader.Deserialize<SerializableData>();

        if ( serializableData != null)
        {
            if(0 < serializableData.subMetricLength )
            {
                SubMetrics = new BSPlayerMetric[serializableData.subMetricLength];
                
                for (int i = 0; i < serializableData.subMetricLength; i++)
                {
                    SubMetrics[i] = new BSPlayerMetric();
                    SubMetrics[i].DeserializeFromJsonReader(reader);
                }
            }
        
        }
        else
        {
            serializableData = new SerializableData();
        }
	}
	// Forwards to each sub metric in array order.
	public void EndBattle()
	{
		foreach( BSPlayerMetric metric in SubMetrics )
		{
			metric.EndBattle();
		}
	}
	
	// EndBattle runs first so each sub metric closes its battle before its chapter, and the report
	// is rebuilt only after all sub metrics have ended.
	public void EndChapter()
	{
		EndBattle();
		
		foreach( BSPlayerMetric metric in SubMetrics )
		{
			metric.EndChapter();
		}
		
		PopulateChallengeReport();
	}
	
	// Keeps the watch list free of duplicates.
	public void WatchMetric( string metricKey )
	{
		if( !serializableData.challengeReportWatchList.Contains( metricKey ) )
		{
			serializableData.challengeReportWatchList.Add( metricKey );
		}
	}
	
	public void ResetWatchedList()
	{
		serializableData.challengeReportWatchList.Clear();
	}
	
	// Builds the report in two passes that share the added-key and added-name lists, so each store
	// item appears at most once, under the first key that reached it. Watched keys come first and
	// give entries flagged as watched. The second pass walks the tracked counters and adds
	// unwatched entries. Listeners that are not store items, such as achievements, never produce
	// entries.
	public void PopulateChallengeReport()
	{
		challengeReportList.Clear();
		
		List<string> addedMetricKeys = new List<string>();
		List<string> addedItemNames = new List<string>();
		
		foreach( string metricKey in serializableData.challengeReportWatchList )
		{
			if( !addedMetricKeys.Contains( metricKey ) && MetricListeners.ContainsKey( metricKey ) )
			{
				List<IMetricListener> listeners = MetricListeners[ metricKey ];
				foreach( IMetricListener listener in listeners )
				{
					StoreItemInfo item = listener as StoreItemInfo;
					if( item != null && !addedItemNames.Contains( item.Name ) )
					{
						addedItemNames.Add( item.Name );
						addedMetricKeys.Add( metricKey );
						challengeReportList.Add( new ChallengeReportEntry( metricKey, item, true ) );
					}
				}
			}
		}
		
		foreach( KeyValuePair<string, int> challenge in serializableData.challengeMetrics )
		{
			if( !addedMetricKeys.Contains( challenge.Key ) && MetricListeners.ContainsKey( challenge.Key ) )
			{
				List<IMetricListener> listeners = MetricListeners[ challenge.Key ];
				foreach( IMetricListener listener in listeners )
				{
					StoreItemInfo item = listener as StoreItemInfo;
					if( item != null && !addedItemNames.Contains( item.Name ) )
					{
						addedItemNames.Add( item.Name );
						addedMetricKeys.Add( challenge.Key );
						
						if( !serializableData.challengeReportWatchList.Contains( challenge.Key ) )
						{
							challengeReportList.Add( new ChallengeReportEntry( challenge.Key, item, false ) );
						}
					}
				}
			}
		}
		// After sorting, entries at index 2 are removed while they are unlocked and more than
		// three entries remain. For example, a sorted [U,U,U,U,L] becomes [U,U,L], so a long list
		// keeps at most two unlocked entries ahead of the locked ones.
		challengeReportList.Sort();
		while( challengeReportList.Count > 3 && challengeReportList[2].Unlocked )
		{
			challengeReportList.RemoveAt( 2 );
		}
	}
	
	// Resets only the sub metrics; challenge counters and the watch list are left as they are.
	public void Reset()
	{
		foreach( BSPlayerMetric metric in SubMetrics )
		{
			metric.Reset();
		}
	}
	
	
	/// <summary>
	/// challenge metric functionality
	/// </summary>
	[Serializable]
	public class MetricChallenge
	{
		public string MetricKey;
		public int Value;
		public string Description;
		
		public MetricChallenge()
		{}
		
		/// <summary>
		/// Reads the live counter from the player stats singleton's combined metrics; returns 0
		/// when that singleton is absent or the key is untracked.
		/// </summary>
		public int Progress
		{
			get
			{
				if( !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
					return 0;
				return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.GetMetricValue( MetricKey );
			}
		}
		
		/// <summary>
		/// Example: Progress 3 with Value 10 gives 0.3. The result is not clamped, so counts past
		/// Value give more than 1.
		/// </summary>
		public float ProgressPercent
		{
			get { return (float)Progress / (float)Value; }
		}
		
		/// <summary>
		/// Example: description "Kill enemies", progress 3 and value 10 yield "KILL ENEMIES
		/// (3/10)".
		/// </summary>
		public string DisplayDiscription
		{
			get { return string.Format( "{0} ({1}/{2})", Description, Progress, Value ).ToUpper(); }
		}
	}
	
	public class MetricListenerAchievement : IMetricListener
	{
		public MetricChallenge Challenge;
		public string AchievementId;
		
		public MetricListenerAchievement()
		{}
		
		/// <summary>
		/// Awards on every notification at or above the target, not only on the one that crosses
		/// it, and does nothing when the graph manager singleton is absent. The display text is
		/// looked up with the id wrapped in '#' markers.
		/// </summary>
		public void OnMetricChange( int metricValue )
		{
			if( metricValue >= Challenge.Value && SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists )
			{
				SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.AwardAchievement(AchievementId, SyberioLocalizationManager.SLocalizeString( "#" + AchievementId + "#" ) );
			}
		}
		
		public bool ShouldTrackMetric( string metricKey )
		{
			return Challenge != null && Challenge.MetricKey == metricKey;
		}
	}
	
	
	///Challnge Report
	private List<string> challengeMetricKeyList = new List<string>(challengeMetricKeys);
	// Cleared and refilled by PopulateChallengeReport and exposed as is through
	// ChallengeReportList, so callers holding it see later rebuilds.
	private List<ChallengeReportEntry> challengeReportList = new List<ChallengeReportEntry>();
	
	public List<ChallengeReportEntry> ChallengeReportList
	{
		get
		{
			return challengeReportList;
		}
	}
	
	public class ChallengeReportEntry : IComparable<ChallengeReportEntry>
	{
		public StoreItemInfo StoreItem;
		public string MetricKey;
		public int Progress;
		public int Limit;
		public float ProgressPercent;
		public bool Unlocked;
		public bool Watched;
		public Type ItemType;
		
		/// <summary>
		/// For upgrades, challengeIndex becomes the 1-based position of the challenge with this
		/// key, or the array length if none matches. Example: a key at slot 1 gives 2, so the entry
		/// counts as unlocked at currentLevel 2 or above, or at level 1 when the upgrade itself is
		/// unlocked. Other items copy their own Unlocked flag.
		/// </summary>
		public ChallengeReportEntry( string metricKey, StoreItemInfo storeItem, bool watched )
		{
			MetricKey = metricKey;
			StoreItem = storeItem;

			if (StoreItem is StoreItemInfoUpgrade)
			{	
				Unlocked = false;
				StoreItemInfoUpgrade upgrade = ( (StoreItemInfoUpgrade)StoreItem );
				int challengeIndex = 0;
				for ( ; challengeIndex < upgrade.ChallengeInfo.Length; challengeIndex++ )
				{
					if ( upgrade.ChallengeInfo[ challengeIndex ] != null && upgrade.ChallengeInfo[ challengeIndex ].MetricKey == metricKey )
					{
						challengeIndex += 1;	//we want to know the index of this challenge + 1
						break;
					}
				}
				
				if ( upgrade.currentLevel >= challengeIndex || upgrade.currentLevel == challengeIndex - 1 && upgrade.Unlocked )
				{
					Unlocked = true;
				}
			}
			else
			{
				Unlocked = StoreItem.Unlocked;
			}

			// Unlocked entries show full progress; items without a challenge show 1 of 1 at 100
			// percent.
			if( StoreItem.Challenge != null )
			{
				Limit = StoreItem.Challenge.Value;
				Progress = Unlocked ? Limit : StoreItem.Challenge.Progress;
				ProgressPercent = Unlocked ? 1 : StoreItem.Challenge.ProgressPercent;
			}
			else
			{
				Limit = Progress = 1;
				ProgressPercent = 1;
			}
			
			Watched = watched;
			
			ItemType = (StoreItem).GetType();
		}
		
		/// <summary>
		/// Sorts entries with positive progress ahead of those at zero or below, then unlocked
		/// before locked, then watched before unwatched, then higher percentage first.
		/// </summary>
		public int CompareTo( ChallengeReportEntry other )
		{
			if( this == other ) return 0;
			if( Progress <= 0 ) return 1;
			if( other.Progress <= 0 ) return -1;
			if( Unlocked && !other.Unlocked ) return -1;
			if( !Unlocked && other.Unlocked ) return 1;
			if( Watched && !other.Watched ) return -1;
			if( !Watched && other.Watched ) return 1;
			if( ProgressPercent > other.ProgressPercent ) return -1;
			if( ProgressPercent < other.ProgressPercent ) return 1;
			return 0;
		}
	}
	
	// Implemented by the store items and achievements registered in MetricListeners.
	public interface IMetricListener
	{
		void OnMetricChange( int metricValue );
		bool ShouldTrackMetric( string metricKey );
	}
	
	// Fixed set of keys accepted by MetricExists; a key outside it never counts as tracked, and
	// incrementing it logs an error. Being static, it is initialized before the instance list that
	// copies it.
	private static string[] challengeMetricKeys = new string[] {  "UseAnyItem", "UseBlueShard", "UseSmallRemedy", "UseBigRemedy", "UseSmallTincture", "UseBigTincture", "UseMinorElixer", "UseMajorElixer", "UseMolassesExtract", "UseSwiftrootEssence", "UseSnakeOil", "UseViperOil", "UseLoadedDice", "UseGoldDice", "UseRabbitsFoot", "UseProtectiveCharm", "UseAnyTechnique", "UseChargedShockwave", "UseBurningBlade", "UseStaticRounds", "UseSecondWind", "UseRegeneration", "UseIncendiaryRounds", "UseHollowPointRounds", "UseImpale", "UseUnrelentingAssault", "UseHandCannon", "UseChargedBarrier", "UseSteadyAim", "BuyAnyUpgrade", "LowHealthTechniqueUse", "BlockAttacks", "DodgeAttacks", "FillSpiritBar", "KillAnyEnemy", "BladeKillingBlow", "GunKillingBlow", "PunchKillingBlow", "HandCannonKillingBlow", "ChargedShotKillingBlow", "ChargedShotHit2Enemies", "ReaperImpaleKillingBlow", "ReaperGunOnlyKill", "QTESuccess", "ChargedHaymakerStun", "KillWhileOtherDazed", "EnemyKnockdown", "StaticShockwaveKnockdown", "ShootMolotov", "FullGunCombo", "InterruptAttackWithBlade", "InterruptAttackWithGun", "InterruptAttackWithPunch", "BreakBlockWithBlade", "BreakBlockWithGun", "BreakBlockWithPunch", "RecoverFromLessThan1Health", "RecoverHealthMoreThanOnce", "UseTechniqueMoreThanTwice", "NoDamageCombat", "BladeOnlyCombat", "BladeTechOnlyCombat", "GunOnlyCombat", "GunTechOnlyCombat", "PunchOnlyCombat", "PunchTechOnlyCombat", "20SecondCombat", "EnemyKillOtherEnemy", "ExperienceADrain", "EnterHammersPeak", "UnknownMetric" };
	
	public bool MetricExists( string metricKey )
	{
		return challengeMetricKeyList.Contains( metricKey );
	}
	
	// Tracked means the key is known and also has an entry in the counter table.
	public bool MetricTracked( string metricKey )
	{
		return MetricExists( metricKey ) && serializableData.challengeMetrics.ContainsKey( metricKey );
	}
	
	// Turning tracking on needs at least one listener for the key, which can trigger the lazy
	// listener build, and keeps any existing count; turning it off discards the count.
	public void SetMetricTracked( string metricKey, bool tracked )
	{
		if( tracked )
		{
			if( !MetricListeners.ContainsKey( metricKey ) )
				return;
			
			if( !MetricTracked( metricKey ) )
			{
				serializableData.challengeMetrics[metricKey] = 0;
			}
		}
		else
		{
			ClearMetric( metricKey );
		}
	}
	
	public int GetMetricValue( string metricKey )
	{
		if( !MetricTracked( metricKey ) )
			return 0;
		return serializableData.challengeMetrics[ metricKey ];
	}
	
	// Does nothing while the player is at full power. Unknown keys log an error and untracked keys
	// are ignored. The listeners are scanned from the end for any that still wants the key; if
	// none does, tracking stops and the count is dropped.
	public void IncrementMetric( string metricKey )
	{
		if( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.FullPower ) return;
		
		if( !MetricExists( metricKey ) )
		{
			Debug.LogError( "CombinedMetrics - Attempting to increment a metric that does not exist: " + metricKey );
			return;
		}
		if( !MetricTracked( metricKey ) )
			return;
		bool validItemIsEquiped = false;
		List<IMetricListener> listeners = null;
		if( MetricListeners.ContainsKey( metricKey ) )
		{
			listeners = MetricListeners[ metricKey ];
			for( int i = listeners.Count - 1; i >= 0; i-- )
			{
				IMetricListener listener = listeners[ i ];
				if( listener.ShouldTrackMetric( metricKey ) )
				{
					validItemIsEquiped = true;
					break;
				}
			}
		}
		if( !validItemIsEquiped )
		{
			SetMetricTracked( metricKey, false );
			return;
		}
		// The count is clamped at 0; at int.MaxValue the unchecked addition wraps to a negative
		// number and the stored result becomes 0.
		int newValue = Mathf.Max(0, serializableData.challengeMetrics[ metricKey ] + 1);
		serializableData.challengeMetrics[ metricKey ] = Mathf.Max(0, serializableData.challengeMetrics[ metricKey ] + 1);
		WatchMetric( metricKey );
		
		// Every listener of the key is notified, in reverse order, including those whose
		// ShouldTrackMetric returned false.
		for( int i = listeners.Count - 1; i >= 0; i-- )
		{
			listeners[ i ].OnMetricChange( newValue );
		}
	}

	// Only tracked keys are removed, so an entry whose key is not in the known list stays in the
	// table.
	public void ClearMetric( string metricKey )
	{
		if( !MetricTracked( metricKey ) )
			return;
		serializableData.challengeMetrics.Remove( metricKey );
	}
}
