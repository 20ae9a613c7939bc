/*
 * Describes entries in the store: the abstract base holds each entry's display text, costs, sort
 * order and an optional unlock challenge, and the three concrete kinds (inventory items, upgrades
 * and techniques) read live ownership, level and count from the BSPlayerStats singleton. As a
 * metric listener, an entry is fed metric values through OnMetricChange while ShouldTrackMetric
 * says it is locked and its challenge uses that key; once a value reaches the challenge target,
 * the subclass's OnChallengeComplete unlocks it for free, logs an analytics event when the
 * analytics manager exists, and shows a dialog when one exists. The item and technique getters
 * fall back to 0, false or null when no player stats instance exists, while the upgrade level is
 * read without that check.
 */
using UnityEngine;
using System.IO;

[System.Serializable]
public abstract class StoreItemInfo : BsCombinedPlayerMetric.IMetricListener
{
	public string Name;
	public string Description;
	public bool AvailableInArena = true;

	public string StoreWillAnim;
	public bool LoopAnim = false;

	public int Cost;
	public int UnlockCost;

	public int DisplayOrder = 0;

	public BsIAP CostCurrency = BsIAP.Gold;
	public BsIAP UnlockCostCurrency;

	public string LimitedTo = string.Empty;
	public bool Hidden = false;

	/// <summary>
	/// Cached result of the UITexture getter; it stays null until the first read.
	/// </summary>
	private Texture2D uiTexture = null;

	protected StoreItemInfo() { }

	public virtual string ColouredName
	{
		get { return DisplayableName; }
	}

	public abstract string TypeName { get; }
	public virtual BsCombinedPlayerMetric.MetricChallenge Challenge { get { return null; } }
	public virtual bool Unlocked { get { return true; } }

	public Texture2D UITexture
	{
		get
		{
			// The load runs on first access. If Resources.Load finds nothing or the asset is not a
			// Texture2D, the `as` cast leaves null, so the next access tries the load again.
			if ( null == uiTexture )
			{
				uiTexture = Resources.Load( SyberioUtils.GetAssetPathForIdealQuality( UITexturePath, true ) ) as Texture2D;
			}
			return uiTexture;
		}
	}
	/// <summary>
	/// Each subclass builds this from its own folder and TypeName, so the texture file name must
	/// match the enum name.
	/// </summary>
	protected abstract string UITexturePath { get; }

	public virtual string DisplayableDescription
	{
		get
		{
			// The arena check needs the game singleton. Without it, or outside arena mode, or when
			// the entry is allowed in the arena, the plain Description is returned.
			if ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.IsInArenaMode && ! AvailableInArena )
			{
				return "#UNUSABLE_IN_ARENA#";
			}

			return Description;
		}
	}
	public virtual string DisplayableName { get { return Name; } }

	/// <summary>
	/// Uses Cost and CostCurrency directly; the colour flag is passed through to the formatter
	/// unchanged.
	/// </summary>
	public virtual string GetDisplayableCost( bool colour = false )
	{
		return BSUtil.FormatCurrencyValue( CostCurrency, Cost, colour );
	}

	public virtual string GetDisplayableUnlockCost( bool colour = false )
	{
		return BSUtil.FormatCurrencyValue( UnlockCostCurrency, UnlockCost, colour );
	}

	/// <summary>
	/// The base entry cannot be unlocked and returns false. Each concrete subclass overrides this
	/// to unlock through the player stats.
	/// </summary>
	public virtual bool Unlock( bool free )
	{
		return false;
	}

	/// <summary>
	/// The unlock cost shrinks with challenge progress. A cost of 1000 at 0.3 progress gives 700,
	/// truncated to an int.
	/// </summary>
	public virtual int CurrentUnlockCost
	{
		get
		{
			if ( Challenge == null )
				return UnlockCost;

			return (int)( UnlockCost * ( 1.0f - Challenge.ProgressPercent ) );
		}
	}

	/// <summary>
	/// A null on either side compares as equal, so null entries keep no defined position.
	/// </summary>
	public static int CompareByDisplayOrder( StoreItemInfo one, StoreItemInfo two )
	{
		if ( one == null || two == null )
			return 0;
		
		return one.DisplayOrder.CompareTo( two.DisplayOrder );
	}

	/// <summary>
	/// Empty hook that OnMetricChange calls when the target is reached; the subclasses put the real
	/// unlock here.
	/// </summary>
	public virtual void OnChallengeComplete()
	{
	}

	/// <summary>
	/// Orders entries by TypeName using string.CompareTo, which compares with the current culture's
	/// rules.
	/// </summary>
	public static int CompareByType( StoreItemInfo one, StoreItemInfo two )
	{
		if ( one == null || two == null )
			return 0;
		
		return one.TypeName.CompareTo( two.TypeName );
	}

	/// <summary>
	/// Fires every time a metric update reaches the target, with no check of its own against firing
	/// again.
	/// </summary>
	public void OnMetricChange( int metricValue )
	{
		if ( Challenge != null && metricValue >= Challenge.Value )
		{
			OnChallengeComplete();
		}
	}

	/// <summary>
	/// Metrics are tracked only while the entry is locked and its challenge uses this key.
	/// </summary>
	public bool ShouldTrackMetric( string metricKey )
	{
		return !Unlocked && Challenge != null && Challenge.MetricKey == metricKey;
	}
}

/// <summary>
/// Adds an owned count to the base entry. Only the item and technique entries derive from it;
/// upgrades do not.
/// </summary>
public abstract class StoreItemInfoCountable : StoreItemInfo
{
	protected StoreItemInfoCountable(){}

	public override string ColouredName
	{
		// Wraps the base name in a colour tag and then a white tag, so UI text after the name goes
		// back to white.
		get { return string.Format( "[#E03C1B]{0:#,###0}[#FFFFFF]", base.ColouredName ); }
	}

	public abstract int InventoryCount { get; }
}

[System.Serializable]
public class StoreItemInfoInv : StoreItemInfoCountable
{
	/// <summary>
	/// Cast to int and used as the index into BSPlayerStats.ItemInventory by every per-player
	/// getter below, so it must name a real item in the loaded data.
	/// </summary>
	public InventoryItem.InventoryItemType Type = InventoryItem.InventoryItemType.Count;
	public BsCombinedPlayerMetric.MetricChallenge ChallengeInfo;

	public StoreItemInfoInv(){}

	public override BsCombinedPlayerMetric.MetricChallenge Challenge { get { return ChallengeInfo; } }
	
	public override int InventoryCount
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return 0;
			
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ItemInventory[ ( int )Type ].InventoryCount;
		}
	}

	public override bool Unlocked 
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return false;

			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ItemInventory[ ( int )Type ].Unlocked;
		}
	}

	public InventoryItem.ItemSerializableData InventoryData
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return null;
			
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ItemInventory[ ( int )Type ];
		}
	}	

	public override string TypeName { get { return Type.ToString(); } }
	protected override string UITexturePath { get { return Path.Combine( "NotificationBar/Inventory/", TypeName ); } }
 
	/// <summary>
	/// Needs both the player stats and the game singletons; if either is missing the item is
	/// reported unusable. ignoreCount goes straight to CanUseItem.
	/// </summary>
	public bool CanBeUsed( bool ignoreCount = false )
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || ! SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists )
			return false;

		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CanUseItem( Type, ignoreCount );
	}

	public override bool Unlock( bool free )
	{
		if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
			return false;

		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockItem( Type, free, fromChallenge: false );
	}

	/// <summary>
	/// The order is analytics first, then the free unlock marked as coming from a challenge, then
	/// the dialog. So the unlock still happens when no analytics manager or dialog exists.
	/// </summary>
	public override void OnChallengeComplete()
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
			return;

		if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
		{
			// send to analytics 
			BSAnalyticsAgent.Instance.LogEvent( "Unlock " + Name, "Unlock", "Item", "Challenge" );
		}
		
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockItem( Type, free: true, fromChallenge: true );

        if ( BsMessageDialog.InstanceExists )
        {
            BsMessageDialog.Instance.ShowForItemUnlocked( Type );
        }
	}
}

[System.Serializable]
public class StoreItemInfoUpgrade : StoreItemInfo
{
	public Upgrade Type = Upgrade.NumUpgrades;

	/// <summary>
	/// Indexed by the current upgrade level, so entry n is the price of the purchase that moves
	/// from level n to n + 1.
	/// </summary>
	public int[] UpgradeCosts;
	public BsIAP[] UpgradeCostCurrencies;
	public string[] UpgradeDescriptions;
	public string[] PerLevelWillAnim;
	
	public BsCombinedPlayerMetric.MetricChallenge[] ChallengeInfo;

	public int UpgradeCost
	{
		get 
		{
			// The level is read into a local once, so the player stats are queried a single time
			// per getter.
			var currentLevel = this.currentLevel;

			if ( currentLevel >= UpgradeCosts.Length )
				return 0;

			return UpgradeCosts[ currentLevel ];
		}
	}

	/// <summary>
	/// With UpgradeCosts {100,200,300} at level 1, UpgradeCost is 200 and this total is 200 + 300 =
	/// 500.
	/// </summary>
	public int TotalRemainingUpgradeCost
	{
		get 
		{
			var totalCost = 0;

			// Sums the costs from the current level to the end. Once the level passes the array,
			// the sum is 0.
			for ( int currentLevel = this.currentLevel; currentLevel < UpgradeCosts.Length; ++currentLevel )
			{
				totalCost += UpgradeCosts[currentLevel];
			}

			return totalCost;
		}
	}

	public BsIAP UpgradeCostCurrency
	{
		get
		{
			var currentLevel = this.currentLevel;

			// A missing currency array, or one shorter than the costs, makes the remaining levels
			// cost gold.
			if ( UpgradeCostCurrencies == null || currentLevel >= UpgradeCostCurrencies.Length )
				return BsIAP.Gold;

			return UpgradeCostCurrencies[ currentLevel ];
		}
	}
	
	public string UpgradeDetails
	{
		get
		{
			// Once the level reaches the end of the description array, there is nothing left to
			// describe and an empty string is shown.
			if ( currentLevel >= UpgradeDescriptions.Length )
				return string.Empty;

			return UpgradeDescriptions[ currentLevel ];
		}
	}

	/// <summary>
	/// This reads BSPlayerStats.Instance with no existence check, unlike the other store entries.
	/// </summary>
	public override bool Unlocked
	{
		get 
		{
			return BSPlayerStats.Instance.IsUpgradeUnlocked( Type );
		}
	}

	/// <summary>
	/// Not stored here; each read asks the player stats for the live level, so every getter in this
	/// class reflects purchases made since the last read.
	/// </summary>
	public int currentLevel
	{
		get 
		{
			return BSPlayerStats.Instance.GetUpgradeLevel( Type );
		}
	}

	/// <summary>
	/// Each upgrade level has its own challenge. Past the configured levels, or when none are
	/// configured, there is none.
	/// </summary>
	public override BsCombinedPlayerMetric.MetricChallenge Challenge 
	{
		get
		{
			var currentLevel = this.currentLevel;

			if ( ChallengeInfo == null || currentLevel >= ChallengeInfo.Length )
				return null;

			return ChallengeInfo[ currentLevel ];
		}
	}

	public string DisplayableCurrentLevel 
	{
		get
		{
			// The level is shown as a Roman numeral, so level 2 reads as II.
			return SyberioUtils.ToRoman( currentLevel );
		}
	}

	public string DisplayableNextLevel 
	{
		get
		{
			// This is the level the next purchase would reach. The coloured name also shows this
			// value.
			return SyberioUtils.ToRoman( currentLevel + 1 );
		}
	}

	public override string ColouredName
	{
		// Shows the name followed by the next level in Roman numerals, so an upgrade at level 1 is
		// labelled with II.
		get { return string.Format( "[#E03C1B]{0:#,###0} {1}[#FFFFFF]", base.ColouredName, SyberioUtils.ToRoman( currentLevel + 1 ) ); }
	}

	public bool IsFullyUpgraded
	{ 
		get
		{ 
			// The cap comes from the gameplay settings' AbilityUpgradeMaxCount and not from the
			// length of UpgradeCosts. With a cap of 3, level 3 counts as fully upgraded.
			return currentLevel >= BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount;
		}
	}
	
	public override string TypeName { get { return Type.ToString(); } }
	protected override string UITexturePath { get { return Path.Combine( "NotificationBar/Upgrades/", TypeName ); } }

	public string DisplayableUpgradeCost { get { return BSUtil.FormatCurrencyValue( UpgradeCostCurrency, UpgradeCost, colour: true ); } }

	public override bool Unlock( bool free )
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
			return false;

		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockUpgrade( Type, free, fromChallenge: false );
	}

	public override void OnChallengeComplete()
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
			return;

		if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
		{
			// send to analytics 
			BSAnalyticsAgent.Instance.LogEvent( "Unlock " + Name + " " + DisplayableNextLevel, "Unlock", "Upgrade", "Challenge" );
		}

		// As with items, the unlock is free and flagged as coming from a challenge, and it happens
		// before the dialog for this upgrade is shown.
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockUpgrade( Type, free: true, fromChallenge: true );

        if ( BsMessageDialog.InstanceExists )
        {
            BsMessageDialog.Instance.ShowForUpgradeUnlocked( Type );
        }
	}
}

[System.Serializable]
public class StoreItemInfoTech : StoreItemInfoCountable
{
	/// <summary>
	/// Cast to int and used as the index into BSPlayerStats.TechniqueInventory for the unlock, deck
	/// and data getters.
	/// </summary>
	public BsTechniques Type = BsTechniques.Count;

	/// <summary>
	/// Price of the technique's deck, kept apart from Cost and formatted by GetDisplayableDeckCost
	/// with its own currency.
	/// </summary>
	public int DeckCost = 0;
	public BsIAP DeckCostCurrency = BsIAP.Gold;

	public BsCombinedPlayerMetric.MetricChallenge ChallengeInfo;

	public StoreItemInfoTech(){}
	
	public override BsCombinedPlayerMetric.MetricChallenge Challenge { get { return ChallengeInfo; } }
	
	public override int InventoryCount 
	{
		get 
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return 0;

			// The count comes from getTechniqueConsumable and not from the TechniqueInventory
			// entry that the other getters read.
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.getTechniqueConsumable( Type );
		}
	}

	public override bool Unlocked 
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return false;

			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TechniqueInventory[ ( int )Type ].Unlocked;
		}
	}

	public bool DeckOwned
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return false;

			// Owning the deck is tracked apart from Unlocked, so a technique can be unlocked
			// without its deck.
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TechniqueInventory[ ( int )Type ].HasDeck;
		}
	}

	public BsTechnique.TechniqueSerializableData InventoryData 
	{
		get
		{
			if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
				return null;
			
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TechniqueInventory[ ( int )Type ];
		}
	}

	public override string TypeName { get { return Type.ToString(); } }
	protected override string UITexturePath { get { return Path.Combine( "NotificationBar/Techniques/", TypeName ); } }
	
	public string GetDisplayableDeckCost( bool colour = false )
	{
		return BSUtil.FormatCurrencyValue( DeckCostCurrency, DeckCost, colour );
	}

	public override bool Unlock( bool free )
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
			return false;

		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockTechnique( Type, free, false, true );
	}

	public override void OnChallengeComplete()
	{
		if ( ! SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
			return;

		if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
		{
			// send to analytics 
			BSAnalyticsAgent.Instance.LogEvent( "Unlock " + Name, "Unlock", "Technique", "Challenge" );
		}

		// Always passes true for the free flag, so completing the challenge charges nothing, and
		// then shows the technique dialog when one exists.
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockTechnique( Type, true, true, true );

        if ( BsMessageDialog.InstanceExists )
        {
            BsMessageDialog.Instance.ShowForTechniqueUnlocked( Type );
        }
	}
}
