using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Ionic.Zlib;
using JsonFx.Json;
using UnityEngine;

[GuiInputExcludesAttribute(new string[]{"enabled", "useGUILayout", "active", "tag", "name", "hideFlags"})]
/// \brief Key class representing the all stats about the player
///
/// Includes health, spirit, inventory, techniques, equipment, upgrades, scores, levels, and world state of the player. This
/// information is saved when memory needs to be freed, such as load, unload, background and device sleep.
/// Follows singleton pattern, but is allowed to load itself when first referenced (necessary due to tight reliance on other managers/singletons).
public class BSPlayerStats : SyberioExplicitSingletonComponent<BSPlayerStats>
{
    /// \brief Current version of PlayerStats values.
    public const string CurrentPlayerStatsVersion = "1.7";
    public System.Version LastOldKeyPlayerStatsVersion = new System.Version("1.5");
    /// \brief Current version of the save queue values.
    public const string CurrentSaveQueueVersion = "1.3";
    public System.Version LastOldKeySaveQueueVersion = new System.Version("1.2");
    /// \brief Current version of WorldState values.
    public const string CurrentWorldStateVersion = "1.2";
    public System.Version LastOldKeyWorldStateVersion = new System.Version("1.1");

    /// \brief Initial amount of gold awarded for a new game.
    public const int InitialGold = 999;
    /// \brief Initial amount of spirit stones awarded for a new game.
    public const int InitialSpiritStones = 0;
    /// \brief Initial amount of spirit fragments awarded for a new game.
    public const int InitialSpiritFragments = 0;
    /// \brief Number of spirit fragments required to form a spirit stone.
    public const int FragmentsPerSpiritStone = 3;
    
    /// \brief Filename of the save queue.
    public const string SaveQueueFileName = "SaveQueue.json";
    /// \brief Filename of player stats.
    public const string SaveFileName = "PlayerStats.json";
    /// \brief Filename of world stats.
    public const string WorldStateFileName = "WorldState.json";

    /// \brief Initial camera flipped value for an empty save file.
    public static bool InitialCameraFlipped = false;
    /// \brief Initial ease of control value for an empty save file.
    public static bool InitialTwoHandControls = false;

    /// \brief Amount of time to allow for validation after an IAP
    public static TimeSpan MaxUnverifiedIapTime = new TimeSpan(14, 0, 0, 0);

    /// \brief flag to make player invulnerable for development purposes
    public bool godMode = false;

    /// \brief flag to turn log messages on/off for this class
    public bool DebugLogging = false;

    /// \brief Save queue loaded from disk, holding purchases not yet applied.
    private SaveQueue saveQueue;
    /// \brief Flag indicating whether any technique was unlocked in the loaded data.
    private bool isAnyTechniqueUnlocked;
    /// \brief Flag indicating that loaded data came from a save file.
    private bool dataWasLoaded;
    /// \brief Flag indicating whether or not initialization has completed.
    private bool isInitialized;
    /// \brief Aggregated metrics of the player.
    private BsCombinedPlayerMetric combinedMetrics;
    /// \brief Flag to restore the hacked state after clearing all data.
    private bool reapplyHackFlag;

    /// \brief Delegate for on shards owned changed callback.
    public delegate void ShardsOwnedChangedDelegate();
    /// \brief Event to provide callback on shards owned changed.
    public event ShardsOwnedChangedDelegate OnShardsOwnedChanged;
    
    /// \brief Delegate for on health changed callback.
    public delegate void HealthChangedDelegate();
    /// \brief Event to provide callback on health changed.
    public event HealthChangedDelegate HealthChanged;
    
    /// \brief Delegate for on spirit changed callback.
    public delegate void SpiritChangedDelegate();
    /// \brief Event to provide callback on spirit changed.
    public event SpiritChangedDelegate SpiritChanged;

    /// \brief Delegate for on streak changed callback.
    public delegate void StreakChangedDelegate();
    /// \brief Event to provide callback on streak changed.
    public event StreakChangedDelegate StreakChanged;
    
    /// \brief Delegate for on gold changed callback.
    public delegate void GoldChangedDelegate();
    /// \brief Event to provide callback on gold changed.
    public event GoldChangedDelegate GoldChanged;

    /// \brief Delegate for on spirit stone changed callback.
    public delegate void SpiritStonesChangedDelegate();
    /// \brief Event to provide callback on spirit stone changed.
    public event SpiritStonesChangedDelegate SpiritStonesChanged;

    /// \brief Delegate for on death clock ended callback.
    public delegate void DeathClockEndedDelegate();
    /// \brief Event to provide callback on death clock ended.
    public event DeathClockEndedDelegate OnDeathClockEnded;
    
    /// \brief Flag indicating that loaded data came from a save file
    public bool DataWasLoaded
    {
        get { return dataWasLoaded; }
    }
    
    /// \brief Path where player stats are saved.
    private static string SavePath
    {
        get { return Path.Combine(SyberioUtils.SaveDataPath, SaveFileName); }
    }
    
    /// \brief Path where save queue is saved.
    private static string SaveQueuePath
    {
        get { return Path.Combine(SyberioUtils.SaveDataPath, SaveQueueFileName); }
    }
    
    /// \brief Path where the backup game save is saved.
    private static string BackupSavePath
    {
        get { return SavePath + ".bak"; }
    }
    
    /// \brief Path where world stats are saved.
    private static string WorldStateSavePath
    {
        get { return Path.Combine(BsSceneController.CurrentChapterSaveFolder, WorldStateFileName); }
    }

    [SerializeField]
    /// \brief Serializable data bit containing non-world state part of player data.
    ///
    /// Provides a single, condensed storage for all player data that is not part of world state.
    protected SerializableData serializableStats = new SerializableData();
    /// \brief Cache of world state component of player data.
    ///
    /// Caches all current data the player has that is part of world state, and provides save capability.
    public WorldStateData worldState = new WorldStateData();

    /// \brief Is player hacked flag.
    ///
    /// Provides access to flag determining if the player has hacked the server. Hacked player cannot collect Spirit Stones, and
    /// is subject to additional scrutiny from server to detect hacking.
    public bool IsHacked
    {
        get { return serializableStats.isHacked; }
        set { serializableStats.isHacked = value; }
    }
    
    /// \brief Difficulty level player started at.
    ///
    /// Enumeration of difficulty general difficulty level that the player has been playing the story mode at. Each chapter can have 
    ///  a different completed difficulty, due to chapters not being unlocked.
    public BsDifficulties Difficulty
    {
        get { return serializableStats.difficulty; }
        set { serializableStats.difficulty = value; }
    }
    
    /// \brief Last loaded scene name.
    ///
    /// Stores the name of the last loaded scene, except for menus and horde mode.
    public string CurrentScene
    {
        get { return serializableStats.currentScene; }
        set
        {
            if (!value.ToLower().Contains("menu") && !value.ToLower().Contains("horde"))
            {
                serializableStats.currentScene = value;
            }
        }
    }

    /// \brief Chapter the player last played.
    ///
    /// Each chapter can have a different completed difficulty.
    public BsChapters CurrentChapter
    {
        get { return serializableStats.currentChapter; }
        set { serializableStats.currentChapter = value; }
    }

    /// \brief Maximum difficulty that the player has beaten the story mode on.
    ///
    /// Keeps track of all chapters, because this value is used to determine many things ranging from availability of Arena mode, 
    ///  visibility of chapter leaderboards, etc.
    public BsDifficulties CompletedDifficulty
    {
        get { return serializableStats.maxDifficultyCompleted; }
        set { serializableStats.maxDifficultyCompleted = value; }
    }

    /// \brief flag indicating whether or not the user wants the nav arrow on by default
    public bool WantsNavArrow
    {
        get { return serializableStats.wantsNavArrow; }
        set { serializableStats.wantsNavArrow = value; }
    }

    /// \brief flag indicating whether or not the player wants storm effects
    public bool UseStormEffects
    {
        get { return serializableStats.useStormEffects; }
        set 
        { 
            if( serializableStats.useStormEffects != value ||
                (StormController.InstanceExists && StormController.Instance.enabled != value ) )
            {       
                serializableStats.useStormEffects = value;
                if( StormController.InstanceExists )
                {
                    if( serializableStats.useStormEffects )
                    {
                        StormController.Instance.Enable();
                    }
                    else
                    {
                        StormController.Instance.Stop();
                    }
                }
            }
        }
    }

    /// \brief Get the best stored score for a particular chapter (regardless of difficulty!)
    /// Assumes cannot lose a chapter at a different difficulty that the best score has been attained.
    /// \param chapter Chapter to get best score on.
    /// \return Current highest overall scoring attained (NOTE: not per difficulty)
    public float GetBestScore(BsChapters chapter)
    {
        return serializableStats.bestScore[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }

    /// \brief Get the score for the last play through of chapter
    /// \param chapter Chapter to get last score from
    /// \return Last overall score attained
    public float GetCurrentScore(BsChapters chapter)
    {
        return serializableStats.currentScore[(int)chapter][(int)(serializableStats.difficulty)];
    }

    /// \brief Get difficulty for which the best score was attained.
    /// \param chapter Chapter to get highest score from
    /// \return Difficulty for high score in chapter
    public BsDifficulties GetBestScoreDifficulty(BsChapters chapter)   
    {
        return serializableStats.bestScoreDifficulty[(int)chapter];
    }
    
    public float GetBestScoreCombatRating(BsChapters chapter)
    {
        return serializableStats.bestCombatRating[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }
    
    public float GetBestScoreStyleRating(BsChapters chapter)
    {
        return serializableStats.bestStyleRating[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }
    
    public float GetBestScoreCompletionTime(BsChapters chapter)
    {
        return serializableStats.bestCompletionTime[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }

    public float GetBestScoreGoldEarned(BsChapters chapter)
    {
        return serializableStats.bestGoldEarned[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }
    public float GetBestSpiritStonesCollected(BsChapters chapter)
    {
        return serializableStats.bestSpiritStonesCollected[(int)chapter][(int)(serializableStats.bestScoreDifficulty[(int)chapter])];
    }
    public float GetCurrentScoreCombatRating(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentCombatRating[(int)chapter][(int)difficulty];
    }
    
    public float GetCurrentScoreStyleRating(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentStyleRating[(int)chapter][(int)difficulty];
    }
    
    public float GetCurrentCompletionTime(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentCompletionTime[(int)chapter][(int)difficulty];
    }

    public float GetCurrentScoreGoldEarned(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentGoldEarned[(int)chapter][(int)difficulty];
    }
    public float GetCurrentSpiritStonesCollected(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentSpiritStonesCollected[(int)chapter][(int)difficulty];
    }
    public float GetCurrentSpiritFragmentsCollected(BsChapters chapter, BsDifficulties difficulty)
    {
        return serializableStats.currentFragmentsCollected[(int)chapter][(int)difficulty];
    }
    
    /// \brief Get highest unlocked chapter for current difficulty.
    /// 
    /// Since chapters will be eventually unlocked in increasing order, having the highest chapter unlocked will imply
    /// all previous chapters are unlocked.
    /// \return Highest unlocked chapter.
    public BsChapters HighestUnlockedChapter
    {
        get { return serializableStats.highestUnlockedChapters[(int)Difficulty]; }
        set { serializableStats.highestUnlockedChapters[(int)Difficulty] = value; }
    }
    
    /// \brief Access to current health value, and ability to set as well.
    /// 
    /// Note that setting a health value will auto-clamp to within min and max range (inclusive) of [0, MaxHealth].
    /// Convenience accessor to health stat in WorldState.
    public float Health
    {
        get { return (worldState == null) ? 120 : worldState.health; }
        set
        {
            if (Health != value)
            {
                worldState.health = Mathf.Clamp(value, 0f, MaxHealth);
                if(HealthChanged != null) { HealthChanged(); }
                Log("Setting health to " + Health);
                if (PlayerController.InstanceExists) { PlayerController.Instance.UpdateLowHPAudio(); }
            }
        }
    }
    
    /// \brief Access to current spirit value, and ability to set as well.
    /// 
    /// Note that setting a spirit value will auto-clamp to within min and max rang (inclusive) of [0, MaxSpirit].
    /// Convenience accessor to spirit stat in WorldState. Triggers spirit changed notification, when involved in event.
    public float Spirit
    {
        get { return worldState.spirit; }
        set
        {
            if (Spirit != value)
            {
                worldState.spirit = Mathf.Clamp(value, 0f, MaxSpirit);
                if(SpiritChanged != null) { SpiritChanged(); }
            }
        }
    }

    /// \brief Number of consecutive hits without taking damage i.e. Streak Meter.
    /// 
    /// Convenience accessor to Streak Meter stat in Serializable Data.
    public int StreakMeter
    {
        get { return serializableStats.streakMeter; }
        set 
        {
            if (StreakMeter != value && PlayerController.InstanceExists)
            {
                serializableStats.streakMeter = Mathf.Clamp(value, 0, PlayerController.Instance.streakMeterMax);
                if (StreakChanged != null) { StreakChanged(); }
            }
        }
    }

    /// \brief Current number of health upgrades awarded to player (without a new game).
    /// 
    /// Convenience accessor for whatever is returned from BSPlayerStats.GetUpgradeLevel(Upgrade.NumAbilityUpgradeds).
    public int HealthUpgrades
    {
        get
        { 
            if (!Initialized)
            {
                return 0;
            }
            
            int upgradesOwned = serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades];
            if (upgradesOwned == 3) { return 4; }
            return upgradesOwned; 
        }
    }

    /// \brief Current number of spirit upgrades awarded to player (without a new game).
    /// 
    /// Convenience accessor for whatever is returned from BSPlayerStats.GetUpgradeLevel(Upgrade.VitalitySpirit).
    public int SpiritUpgrades
    {
        get
        {
            if (!Initialized)
            {
                return 0;
            }
            
            return serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit];
        }
    }

    /// \brief Current amount of gold awarded to the player (without a new game).
    /// 
    /// Accessor allows setting gold amount as well. If new gold differes from previous, the collected gold changed notification will occur.
    public int Gold
    {
        get { return serializableStats.gold; }
        set
        {
            if (Gold != value)
            {
                serializableStats.gold = value;
                if (GoldChanged != null) { GoldChanged(); }
            }
        }
    }

    /// \brief Current amount of spirit stones awarded to the player (without a new game).
    /// 
    /// Accessor allows setting spirit stones amount as well. If new spirit stones value differes from previous, the collected spirit stones 
    /// changed notification will occur.
    public int SpiritStones
    {
        get { return serializableStats.spiritStones; }
        set
        {
            if (SpiritStones != value)
            {
                serializableStats.spiritStones = value;
                if (SpiritStonesChanged != null) { SpiritStonesChanged(); }
            }
        }
    }

    /// \brief Current amount of spirit fragments awarded to the player, which can be formed into spirit stones (without a new game).
    public int SpiritFragments
    {
        get { return serializableStats.spiritFragments; }
    }
    
    /// \brief Max Health that can be sustained by the player.
    /// 
    /// Convenience accessor to calculation of maximum health user can have, for UI and other purposes where the user will no longer take damage.
    public float MaxHealth
    {
        get { return BsGame.Instance.GameplaySettings.UpgradeSettings.HealthBaseMax + HealthUpgrades * BsGame.Instance.GameplaySettings.UpgradeSettings.HealthUpgradeAmount; }
    }
    
    /// \brief Max Spirit that can be sustained by the player.
    /// 
    /// Convenience accessor to calculation of maximum spirit user can have, for UI and other purposes where the user will no longer do 
    /// powered up blasts.
    public float MaxSpirit
    {
        get
        {
            return BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritBaseMax + GetUpgradeLevel(Upgrade.VitalitySpirit) * BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritUpgradeAmount;
        }
    }

    /// \brief Current player technique count set (with all info: count, deck owned, unlocked count)
    /// 
    /// Various metrics are stored about the use of a given technique. One thing is how many of a given technique remain before 
    /// the powers can no longer be used. Further, the technique type has to be unlocked. 
    /// 
    /// Gets the full, serializable data of techniques owned by technique type (e.g. [(int)BsTechniques.Stomp] is all Stomp Technique Cards owned);
    public BsTechnique.TechniqueSerializableData[] TechniqueInventory
    {
        get { return serializableStats.techniqueInventory; }
    }
    
    /// \brief Current player item count set (with all info: count, unlocked count, etc.)
    /// 
    /// Various metrics are stored about the use of a given item. One thing is how many of a given item remain before the powers can
    /// no longer be used. Further, the technique type has to be unlocked.
    /// 
    /// Gets the full, serializable data of items owned by item type (e.g. [(int)InventoryItem.InventoryItemType.HealthorbMedium] is all
    ///  medium health packs owned).
    public InventoryItem.ItemSerializableData[] ItemInventory
    {
        get { return serializableStats.itemInventory; }
    }
    
    /// \brief Does the player have any items in the inventory?
    public bool HasAnyItems
    {
        get
        {
            foreach (InventoryItem.ItemSerializableData item in serializableStats.itemInventory)
            {
                if (item.InventoryCount > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// \brief Access to the collected data from the last completed Arena round
    public float[] ArenaMetricData
    {
        get { return serializableStats.arenaMetricData; }
        set { serializableStats.arenaMetricData = value; }
    }

    /// \brief determine if more health upgrades are allowed (determined by number of upgrades owned).
    protected bool CanUpgradeHealth
    {
        get
        {
            return serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades] < BsGame.Instance.GameplaySettings.UpgradeSettings.HealthUpgradeMaxCount && serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades] > -1;
        }
    }
    
    /// \brief determine if more Spirit upgrades are allowed (determined by number of upgrades owned).
    protected bool CanUpgradeSpirit
    {
        get
        {
            return serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit] < BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritUpgradeMaxCount && serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit] > -1;
        }
    }

    /// \brief Determine if the player can afford the requested IAP purchase.
    /// 
    /// \param currency Type of currency to check if can afford.
    /// \param amount Amount of currency needed to afford purchase checking on.
    /// \return Whether or not player can afford the given IAP currency type in the given amount.
    public bool CanAfford(BsIAP currency, int amount)
    {
        if (currency == BsIAP.Gold)
        {
            return Gold >= amount;
        }
        else
        {
            return SpiritStones >= amount;
        }
    }

    /// \brief Internal method for determining if the player has a technique deck (via TechniqueInventory)
    /// as opposed to just units to consume (e.g. one card vs. infinite use).
    /// 
    /// \param technique Type of technique to check for deck bought.
    /// \return Whether or not the player has bought the deck of the giving technique type.
    public bool hasTechniqueDeck(BsTechniques technique)
    {
        return serializableStats.techniqueInventory[(int)technique].HasDeck;
    }

    /// \brief Determines if the player can spend stones for purchase.
    /// 
    /// The player determines if they can spend stones for purchase, by 
    /// comparing what is still needed to be purchased against spirit 
    /// stones. If the amount is not greater than 0, then they will be 
    /// met with a purchase via normal currency.
    ///
    public bool CanSpendStones
    { 
        get
        {   
            int stones = SpiritStones;
            if (BsStoreItemManager.InstanceExists &&
                BsGame.CanUseCMS &&
                SyberioCMSClient.InstanceExists &&
                BSPlayerStats.InstanceExists &&
                BSPlayerStats.Instance.Initialized)
            {
                for (int i = 0; i < BsStoreItemManager.TechItems.Length; i++)
                {
                    StoreItemInfoTech techInfo = BsStoreItemManager.TechItems[i];
                    if (techInfo.DeckOwned == false && techInfo.DeckCostCurrency == BsIAP.SpiritStone)
                    {
                        stones -= techInfo.DeckCost;
                        if (stones < 0)
                        {
                            return true;
                        }
                    }
                    else if(techInfo.Unlocked == false && techInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                    {
                        stones -= techInfo.UnlockCost;
                        if (stones < 0)
                        {
                            return true;
                        }
                    }
                }

                for (int i = 0; i < BsStoreItemManager.UpgradeItems.Length; i++)
                {
                    StoreItemInfoUpgrade techInfo = BsStoreItemManager.UpgradeItems[i];
                    if (techInfo.IsFullyUpgraded == false && techInfo.UpgradeCostCurrency == BsIAP.SpiritStone)
                    {
                        stones -= techInfo.TotalRemainingUpgradeCost;
                        if (stones < 0)
                        {
                            return true;
                        }
                    }
                    else if (techInfo.Unlocked == false && techInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                    {
                        stones -= techInfo.UnlockCost;
                        if (stones < 0)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                return true; // unsure if can use CMS, assume can spend
            }
            return false;
        }
    }

    /// \brief For technique of requested type, find remaining uses of technique.
    /// 
    /// Technique inventory keeps track of techniques by type (e.g. Stomp, Smite, etc.). The count of remaining uses is returned, and 
    /// unlimited use techniques (i.e. decks) are returned as count of 99, due to arbitrary size of deck.
    /// \param technique Technique type to get count of, i.e. (int)BsTechnique.BsTechniques
    /// \return Count of techniques has consumables left.
    public int getTechniqueConsumable(BsTechniques technique)
    {
        if (serializableStats.techniqueInventory[(int)technique].HasDeck)
        {
            return 99;  // Coding convention about the size of a deck
        }
        return serializableStats.techniqueInventory[(int)technique].InventoryCount;
    }

    /// \brief Buy a single card of a given technique type (e.g. the Stomp Technique, Powerup Technique)
    /// 
    /// \param techInfo Store item information for technique to buy.
    /// \param free Flag to determine if technique is actually free.
    public void BuySingleTechnique(StoreItemInfoTech techInfo, bool free)
    {
        if (!free)
        {
            UseCurrency(techInfo.CostCurrency, techInfo.Cost);
            
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                if (worldState.statsBookmark.techniqueInventory[(int)techInfo.Type].Unlocked)
                {
                    if (techInfo.CostCurrency == BsIAP.Gold)
                    {
                        worldState.statsBookmark.gold -= techInfo.Cost;
                    }
                    else if (techInfo.CostCurrency == BsIAP.SpiritStone)
                    {
                        worldState.statsBookmark.spiritStones -= techInfo.Cost;
                    }
                }
            }
        }
        
        setTechniqueConsumable(techInfo.Type, getTechniqueConsumable(techInfo.Type) + 1);
        
        if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid && worldState.statsBookmark.techniqueInventory[(int)techInfo.Type].Unlocked)
        {
            worldState.statsBookmark.techniqueInventory[(int)techInfo.Type].InventoryCount++;
        }
        
        TutorialState.ThingsBought++;
    }

    /// \brief Buy an infinite, technique deck (e.g. the Stomp Technique)
    /// 
    /// \param techInfo Store item information for technique deck to buy.
    /// \param free Flag to determine if technique deck is actually free.
    /// \return Whether or not the technique deck successfully bought.
    public bool BuyInfiniteTechnique(StoreItemInfoTech techInfo, bool free)
    {
        if (techInfo.DeckOwned)
        {
            return false;
        }
        
        if (!free && !CanAfford(techInfo.DeckCostCurrency, techInfo.DeckCost))
        {
            return false;
        }

        if (!free)
        {
            UseCurrency(techInfo.DeckCostCurrency, techInfo.DeckCost);
            TutorialState.ThingsBought++;
            
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                if (worldState.statsBookmark.techniqueInventory[(int)techInfo.Type].Unlocked)
                {
                    if (techInfo.DeckCostCurrency == BsIAP.Gold)
                    {
                        worldState.statsBookmark.gold -= techInfo.DeckCost;
                    }
                    else if (techInfo.DeckCostCurrency == BsIAP.SpiritStone)
                    {
                        worldState.statsBookmark.spiritStones -= techInfo.DeckCost;
                    }
                }
            }
        }
        
        TechniqueDeckBought(techInfo.Type);

        return true;
    }

    /// \param Consume a technique (e.g. player smote with Smite Technique, thus use one of those techniques).
    /// 
    /// \param technique Technique to consume (e.g. BsTechniques.Smite, etc.)
    public void ConsumeTechnique(BsTechniques technique)
    {
        if (!Initialized)
        {
            return;
        }
        
        BsTechnique.TechniqueSerializableData techniqueData = serializableStats.techniqueInventory[(int)technique];
        if (!techniqueData.HasDeck)
        {
            techniqueData.InventoryCount--;
        }
        
        techniqueData.UseCount++;
        
        if (AllTechniquesUsedAtLeastOnce)
        {
            if (SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists)
            {
                SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.AwardAchievement("ACH_016", SyberioLocalizationManager.SLocalizeString("#ACH_016#"));
            }
        }
    }

    /// \brief Set count of available techniques of a given (BsTechniques) type.
    /// 
    /// \param technique Technique to set as overriding counter. No change if player has bought a deck.
    /// \param count Set Technique counter to this amount.
    /// \return int representing the amount left tracking for the technique set.
    public int setTechniqueConsumable(BsTechniques technique, int count)
    {
        if (!Initialized)
        {
            return -1;
        }
        
        if (!(serializableStats.techniqueInventory[(int)technique].HasDeck))
        {
            serializableStats.techniqueInventory[(int)technique].InventoryCount = count;
        } 

        return -1;
    }

    /// \brief Returns the number of total technique types represented in the users inventory
    /// 
    /// \return Integer count of number of total technique types available (i.e. variety of technique types).
    public int GetTechniqueCardTypeCount()
    {
        int count = 0;

        for (int i = 0; i < serializableStats.techniqueInventory.Length; i++)
        {
            if (serializableStats.techniqueInventory[i].InventoryCount > 0 && !serializableStats.techniqueInventory[i].HasDeck)
            {
                ++count;
            }
        }

        return count;
    }

    /// \brief Gets whether or not all techniques have been used at least once
    public bool AllTechniquesUsedAtLeastOnce
    {
        get
        {
            for (int i = 0; i < serializableStats.techniqueInventory.Length; i++)
            {
                if (serializableStats.techniqueInventory[i].UseCount == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
    
    /// \brief Metric container for achievements or challenge tracking.
    /// 
    /// Returns an aggregated view of all metrics, and provide way to track achievements and challenges.
    public BsCombinedPlayerMetric CombinedMetrics
    {
        get { return combinedMetrics; }
    }

    /// \brief Current time player has been playing game for in a given play through.
    /// 
    /// Each play through has its own current play time, and the is serialized to disk so playing can be paused.
    public float CurrentPlayTime
    {
        get
        {
            CalculateTimeElapsedSinceRecordingStarted(); // so updated when accessed with current total amount of play time.
            return serializableStats.timeAccumulated;
        }
    }
    
    /// \brief Total lifetime of play in the current save game for this player.
    ///  
    /// Each play basically tracks when the device is put to sleep, or app state moved to another app. Arena mode
    /// does not accumulate lifetime play time for leaderboard integrity.
    public float LifetimePlayTime
    {
        get
        {
            CalculateTimeElapsedSinceRecordingStarted(); // so updated when accessed with current total amount of play time.
            return serializableStats.timeAccumulatedLifetime;
        }
    }
    
    /// \brief Flag that denotes if the player is in a state when the death clock is ticking.
    /// 
    /// If the death clock is ticking, the player will not be able to respawn for a penalty.
    public bool DeathClockTicking
    {
        get { return serializableStats.deathClockTicking && (!SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists || !BsGame.Instance.IsInArenaMode); }
    }
    
    /// \brief Amount of time remaining on death clock penalty state.
    public float DeathClockTime
    {
        get
        {
            if (!DeathClockTicking)
            {
                return 0;
            }
            
            // updating time being accessed to value at intake of access.
            CalculateTimeElapsedSinceRecordingStarted();
            
            return serializableStats.deathClockTimeRemaining;
        }
    }
    
    /// \brief Flag indicating whether or not the camera is currently flipped.
    /// 
    /// \return Flag denoting camera view: true implies when camera view is flipped.
    public bool CameraFlipped
    {
        get
        {
            if (serializableStats != null)
            {
                return serializableStats.cameraFlipped;
            }
            else
            {
                return InitialCameraFlipped;
            }
        }
    }

    /// \brief Flag indicating whether or not the ease of control setting is active
    /// \return Flag denoting control state: true implies that ease of control (free swipe even
    /// if attackbutton is pressed) is active.
    public bool TwoHandControls
    {
        get
        {
            if (serializableStats != null)
            {
                return serializableStats.twoHandControls;
            }
            else
            {
                return InitialTwoHandControls;
            }
        }
        set
        {
            if (serializableStats == null)
            {
                return;
            }

            if (value == serializableStats.twoHandControls)
            {
                return;
            }

            serializableStats.twoHandControls = value;

            if (PlayerController.InstanceExists)
            {
                PlayerController.Instance.UpdateInputHandler();
            }
            if (BsHUD.InstanceExists && null != BsHUD.Instance.controls)
            {
                BsHUD.Instance.controls.Refresh();
            }
        }
    }
    
    /// \brief Whether or not currency gained is currently being withheld for UI animation.
    /// 
    /// \return Flag indicating whether gold and spirit stone collection is being being prohibited (used for animating UI).
    public bool WithholdingCurrency
    {
        get
        {
            return ((serializableStats.withheldGold >= 0) || (serializableStats.withheldSpiritStones >= 0));
        }
        set
        {
            if (value)
            {
                if (serializableStats.withheldGold < 0)
                {
                    serializableStats.withheldGold = 0;
                }
                if (serializableStats.withheldSpiritStones < 0)
                {
                    serializableStats.withheldSpiritStones = 0;
                }
            }
            else
            {
                int goldToAward = serializableStats.withheldGold;
                serializableStats.withheldGold = -1;
                if (goldToAward > 0)
                {
                    AddGold(goldToAward, false, true);
                }

                int stonesToAward = serializableStats.withheldSpiritStones;
                serializableStats.withheldSpiritStones = -1;
                if (stonesToAward > 0)
                {
                    AddSpiritStones(stonesToAward, false, true);
                }
            }
        }
    }
    
    /// \brief Serializable state of the tutorial mode.
    /// 
    /// \return Player serialization as it pertains to the tutorial mode (tips, tutorial actions, etc.) 
    public BsTutorialManager.SerializableState TutorialState
    {
        get { return serializableStats.tutorialState; }
        set { serializableStats.tutorialState = value; }
    }
    
    /// \brief For those not wanting the grind, there's the choice to receive maximum upgrades on all chapters (i.e. curb the grind), and thus 
    /// full power is what the player gets, and the grind is skipped.
    /// 
    /// \return Flag indicating whether or not the player is full power up and does not have the grind.
    public bool FullPower
    {
        get { return serializableStats.fullPower; }
        set { serializableStats.fullPower = value; }
    }
    
    /// \brief Techniques are not required to win chapters (no longer used)
    /// 
    /// \return Flag indicating whether or not the player has eschewed theem proficiency aspect (technique cards) to win.
    public bool TechsEnabled
    {
        get { return serializableStats.techsEnabled; }
        set { serializableStats.techsEnabled = value; }
    }

    public bool ArenaUnlocked
    {
        get { return serializableStats.arenaUnlocked; }
        set { serializableStats.arenaUnlocked = value; }
    }
    
    /// \brief Flag indicating whether or not the in-game cinematic subtitles and tips are being displayed.
    /// 
    /// \return Flag indicating whether or not the player wants subtitles to display.
    public bool SubtitlesEnabled
    {
        get { return serializableStats.subtitlesEnabled; }
        set { serializableStats.subtitlesEnabled = value; }
    }

    public float CameraSensitivity
    {
        get { return serializableStats.camSensitivity; }
        set { serializableStats.camSensitivity = value; }
    }

    public bool ControlsInverted
    {
        get { return serializableStats.camInvertY; }
        set { serializableStats.camInvertY = value; }
    }

    /// \brief Determines if the player has a game in session
    /// 
    /// \return Flag indicating whether or not player has a game in session. 
    public bool GameInProgress
    {
        get
        {
            return serializableStats.gameInProgress;
        }
        set
        {
            serializableStats.gameInProgress = value;
        }
    }       
    
    /// \brief Flag indicating whether or not the player has seen the different difficulty cinematics
    /// 
    /// Used to skip cinematics for easy/default difficulty, show once otherwise. Otherwise no longer used.
    /// \return Flag indicating whether  or not the player has seen cinematic for non-Easy difficulty.
    public bool NewDifficulty
    {
        get
        {
            return serializableStats.newDifficulty;
        }
        set
        {
            serializableStats.newDifficulty = value;
        }
    }
    
    /// \brief Flag indicating whether or not the BSPlayerStats Singleton instance has been initialized for the first time.
    /// 
    /// \return Flag indicating whether or not PlayerStats has loaded for the first time.
    public bool Initialized
    {
        get
        {
            return isInitialized;
        }
    }
    
    /// \brief Stores item state settings for the current difficulty level
    /// 
    /// \return Serializable dictionary of key item states.
    public SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings> CurrentItemStateSettings
    {
        get { return serializableStats.itemControllerStateSettingsPerDifficulty[(int)Difficulty]; }
    }
    
    /// \brief Messaging class that handles flags to activate logging, and sends an error to console when
    /// logging is turned on.
    /// 
    /// \param messageObject Message object to display to console (at least in development).
    /// \param object refObject Grab game object reference (text finding) if no refObject is present, text search cannot be triggered.
    private void Log(object messageObject, UnityEngine.Object refObject = null)
    {
        if (DebugLogging)
        {
            if (null != refObject)
            {
                UnityEngine.Debug.LogError("BSPlayerStats: " + messageObject.ToString(), refObject);
            }
            else
            {
                UnityEngine.Debug.LogError("BSPlayerStats: " + messageObject.ToString());
            }
        }
    }
    
    /// \brief Initialization level when CMS is available.
    /// 
    /// \return  IEnumerator iteration provisions. Called after game Awake, but before first Update()
    public IEnumerator Start()
    {
        while (!BsGame.CanUseCMS)
        {
            yield return null;
        }

        Initialize();
    }
    
    /// \brief Initialize access to the PlayerStats for storing cache-ing and save game information.
    /// 
    /// Adds cache for player data, and attempts to load and save out game state.
    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        string[] metricNames = Enum.GetNames(typeof(BSPlayerMetric.MetricType));
        BSPlayerMetric[] metrics = new BSPlayerMetric[metricNames.Length];

        for (int i = 0; i < metrics.Length; ++i)
        {
            BSPlayerMetric metric = metrics[i];

            if (metric == null)
            {
                metrics[i] = new BSPlayerMetric((BSPlayerMetric.MetricType)i);
            }
        }

        combinedMetrics = new BsCombinedPlayerMetric(metrics);

        worldState.health = BsGame.Instance.GameplaySettings.UpgradeSettings.HealthBaseMax;
        worldState.spirit = 0;
        
        serializableStats.gold = BsGame.Instance.GameplaySettings.EarnedGoldSettings.StartingGold;
        serializableStats.spiritStones = BsGame.Instance.GameplaySettings.EarnedGoldSettings.StartingStones;
        
        if (serializableStats.techniqueInventory == null || serializableStats.techniqueInventory.Length < 12)
        {
            // create new, but preserve old stats up to 12 (initial length for published technique cards)
            int priorLength = 0;
            
            if (serializableStats.techniqueInventory != null && serializableStats.techniqueInventory.Length > 0)
            {
                BsTechnique.TechniqueSerializableData[] oldContents = serializableStats.techniqueInventory;
                priorLength = oldContents.Length;
                
                serializableStats.techniqueInventory = new BsTechnique.TechniqueSerializableData[12];
                Array.Copy(oldContents, serializableStats.techniqueInventory, oldContents.Length);
            }
            else
            {
                serializableStats.techniqueInventory = new BsTechnique.TechniqueSerializableData[12];
            }
            
            for (int i = priorLength; i < 12; i++)
            {
                serializableStats.techniqueInventory[i] = new BsTechnique.TechniqueSerializableData();
                serializableStats.techniqueInventory[i].Unlocked = IsTechniqueUnlocked((BsTechniques)i);
            }
        }
       
        serializableStats.itemInventory = new InventoryItem.ItemSerializableData[16]; // always 16 item types
        for (int i = 0; i < 16; i++)
        {
            InventoryItem.InventoryItemType type = (InventoryItem.InventoryItemType)i;
            serializableStats.itemInventory[i] = new InventoryItem.ItemSerializableData();
            serializableStats.itemInventory[i].ItemType = type;
            serializableStats.itemInventory[i].Unlocked = IsItemUnlocked(type);
        }
        
        serializableStats.equipmentInventory = new SyberioSerializableDictionary<string, EquipmentSerializableData>();
        
        // Changes to enumerations cause crap if the arrays are NOT re-initialized.
        serializableStats.upgradesUnlocked = new Int32[11];
        serializableStats.upgradesOwned = new Int32[11];

        for (int index = 0; index < serializableStats.upgradesOwned.Length; index++)
        {
            serializableStats.upgradesUnlocked[index] = 0;
            serializableStats.upgradesOwned[index] = 0;
        }

        serializableStats.cameraFlipped = InitialCameraFlipped;
        serializableStats.twoHandControls = InitialTwoHandControls;

        isInitialized = true;
        CurrentScene = SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists
                       ? SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName
                       : Application.loadedLevelName;

        if (SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.OnValidationComplete -= OnValidationComplete;
            SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.OnValidationComplete += OnValidationComplete;
        }

        if (PlatformQualitySettings.InstanceExists && SyberioPostFXManager.InstanceExists)
        {
            bool enableDofForDevice = false;
            switch (PlatformQualitySettings.Instance.DeviceModel)
            {
                case PlatformQualitySettings.DeviceSKU.iPadMini:
                    enableDofForDevice = true;
                    break;
            }
            if (PlatformQualitySettings.Instance.GPU == PlatformQualitySettings.GPUType.Tegra3)
            {
                enableDofForDevice = true;
            }

            if (enableDofForDevice)
            {
                SyberioPostFXManager.Instance.EnablePostFxEffect(SyberioPostFXManager.PostFxEffect.DOF, false);
            }
        }
        
        serializableStats.createdGameVersion = BsGame.Instance.GameVersion;
        serializableStats.lastSavedGameVersion = BsGame.Instance.GameVersion;
        
        Load();
        ApplySettingsToScene();

        if (reapplyHackFlag)
        {
            serializableStats.isHacked = true;
            reapplyHackFlag = false;
        }
    }
    
    /// \brief Keeps the player at full strength while god mode is on.
    public void Update()
    {
        if (godMode)
        {
            Spirit = MaxSpirit;
            Health = MaxHealth;

            for( int i = 0; i < 5; ++i )
            {
                setTechniqueConsumable( (BsTechniques)i, 10 );
            }
        }
    }

    private void ApplySettingsToScene()
    {
        if (StormController.InstanceExists)
        {
            if (UseStormEffects)
            {
                StormController.Instance.Enable();
            }
            else
            {
                StormController.Instance.Stop();
            }
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        ApplySettingsToScene();
    }
    
    /// \brief Resets gold and spirit stone flags for withholding UI animations.
    public void ResetForNewScene()
    {
        WithholdingCurrency = false;
    }
    
    /// \brief Reset player's health for new scene (also restores health) to current scene.
    public void ResetForHordeMode()
    {
        worldState.health = MaxHealth;
        worldState.spirit = 0;
        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.PlayIdleAnim();
            PlayerController.Instance.UpdateLowHPAudio();
        }
    }
    
    /// \brief Reset player to a new game, explicitly resetting all state and save data.
    public void ResetForNewGame()
    {
        serializableStats.currentScene = string.Empty;
        serializableStats.difficulty = BsDifficulties.Easy;
        StreakMeter = 0;
        serializableStats.timeAccumulated = 0;
        serializableStats.tutorialState.ResetControlTutorials();

        bool loaded = false;
        if (File.Exists(WorldStateSavePath))
        {
            Exception ex;
            byte[] key = SyberioUtils.CombineArrays<byte>(SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData);
            worldState = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<WorldStateData>(WorldStateSavePath, out ex, key, SyberioUtils.DeviceIdBytes, LastOldKeyWorldStateVersion, WorldStateDataVersionDelegate<WorldStateData>);
            loaded = (ex == null);
        }

        if (!loaded || worldState == null)
        {
            worldState = new WorldStateData();
            Health = MaxHealth;
            Spirit = 0;
        }

        if (worldState.statsBookmark == null)
        {
            worldState.statsBookmark = new StatsBookmark(serializableStats, combinedMetrics.serializableData);
        }
        else
        {
            worldState.statsBookmark.Generate(serializableStats, combinedMetrics.serializableData);
        }

        WithholdingCurrency = false;
        GameInProgress = true;
        StopDeathClock();
        Save();
    }

    public static bool SaveExists()
    {
        return File.Exists(SavePath);
    }
    
    public static bool BackupExists()
    {
        return File.Exists(BackupSavePath);
    }
    
    private bool Load(string fileName)
    {
        bool recording = serializableStats.isTimeRecording;
        BsGame.Instance.AsyncDiskQueue.WaitForTasks();
        
        // File exists
        if (File.Exists(fileName))
        {
            System.IO.Stream baseStream = null;
            GZipStream gzipDecompressedStream = null;
            System.IO.Stream decryptedStream = null;
            try
            {
                SyberioUtils.IOMeta meta = SyberioUtils.LoadMetaForFile(fileName);
                if (meta == null)
                {
                    return false;
                }
                
                baseStream = System.IO.File.OpenRead(fileName);
                System.IO.Stream rawInputStream = baseStream;

                if( (meta.Settings & SyberioUtils.IOSettings.Encrypt) == SyberioUtils.IOSettings.Encrypt )
                {
                    byte[] key = SyberioUtils.CombineArrays<byte>(SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData);
                    if( meta.Version > LastOldKeyPlayerStatsVersion )
                    {
                        key = SyberioUtils.CircularShiftLeft( key, SyberioUtils.DeviceIdBytes );
                    }
                    rawInputStream = decryptedStream = SyberioUtils.GetDecryptedReadStream(rawInputStream, key, PaddingMode.PKCS7);
                }
                
                if( (meta.Settings & SyberioUtils.IOSettings.Compress ) == SyberioUtils.IOSettings.Compress )
                {
                    gzipDecompressedStream = new GZipStream( rawInputStream, CompressionMode.Decompress );
                    rawInputStream = gzipDecompressedStream;
                }

                SyberioIAPManager iapManager = null;
                if( SyberioIAPManager.InstanceExists )
                {
                    iapManager = SyberioIAPManager.Instance;
                }

                using (StreamReader readStream = new StreamReader(rawInputStream))
                {
                    JsonReader reader = new JsonReader(readStream, SyberioUtils.DefaultJsonReaderSettings);
                    serializableStats = reader.Deserialize<SerializableData>();
                    foreach (BsTechnique.TechniqueSerializableData techData in serializableStats.techniqueInventory)
                    {
                        if (techData.Unlocked)
                        {
                            isAnyTechniqueUnlocked = true;
                        }
                    }
                    
                    
                    combinedMetrics.DeserializeFromJsonReader(reader);
                    
                    if (SyberioAudioManager.InstanceExists)
                    {
                        SyberioAudioManager.Instance.DeserializeFromJsonReader(reader);
                    }
                    
                    if (BsMessageDialog.InstanceExists)
                    {
                        BsMessageDialog.Instance.DeserializeFromJsonReader(reader);
                    }
                    
                    if (SyberioPostFXManager.InstanceExists)
                    {
                        SyberioPostFXManager.Instance.DeserializeFromJsonReader(reader);
                    }
                    
                    if (SyberioLocalizationManager.InstanceExists)
                    {
                        SyberioLocalizationManager.Instance.DeserializeFromJsonReader(reader);
                    }
                }
                
                dataWasLoaded = true;
                
                if (meta.Version.ToString() != CurrentPlayerStatsVersion)
                {
                    UnityEngine.Debug.LogWarning("Serialized file is saved with a different version. Everything should be OK, but if it is not check version inconsistencies");
                    
                    if (meta.Version < new System.Version(CurrentPlayerStatsVersion))
                    {
                        if (meta.Version < new System.Version("1.5"))
                        {
                            serializableStats.createdGameVersion = "1.0.0"; // account for old games playing without method of tracking the game version number
                            UnityEngine.Debug.Log("Handling upgrade from pre version 1.5, copying itemControllerStateSettings into easy difficulty");
                            serializableStats.itemControllerStateSettingsPerDifficulty[(int)BsDifficulties.Easy] = serializableStats.itemControllerStateSettings;
                        }

                        UnityEngine.Debug.Log("Handling upgrade from pre version 1.7, enabling arena mode for all players with techs unlocked");
                        if (TechsEnabled)
                        {
                            ArenaUnlocked = true;
                        }
                    }
                }

                if (File.Exists(SaveQueuePath))
                {
                    Exception ex;
                    byte[] key = SyberioUtils.CombineArrays<byte>(SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData);
                    saveQueue = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<SaveQueue>(SaveQueuePath, out ex, key, SyberioUtils.DeviceIdBytes, LastOldKeySaveQueueVersion, SaveQueueVersionDelegate<SaveQueue>);
                    if(null != saveQueue && null != iapManager)
                    {
                        foreach( SaveQueue.Purchase purchase in saveQueue.Purchases )
                        {
                            if( purchase.type == BsIAP.Gold )
                            {
                                AddGold(purchase.amount, false, true);
                            }
                            else if( purchase.type == BsIAP.SpiritStone )
                            {
                                AddSpiritStones(purchase.amount, false, true);
                            }

                            if (serializableStats.nonValidatedIapReceipts.ContainsKey(purchase.receipt) == false)
                            {
                                serializableStats.nonValidatedIapReceipts[purchase.receipt] = DateTime.Now;
                                serializableStats.nonValidatedIapReceiptData[purchase.receipt] = purchase.purchaseData;
                            }
                        }
                        saveQueue.Purchases.Clear();
                    }
                }

                if (File.Exists(WorldStateSavePath))
                {
                    Exception ex;
                    byte[] key = SyberioUtils.CombineArrays<byte>(SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData);
                    
                    worldState = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<WorldStateData>(WorldStateSavePath, out ex, key, SyberioUtils.DeviceIdBytes, LastOldKeyWorldStateVersion, WorldStateDataVersionDelegate<WorldStateData>);
                    if (worldState == null)
                    {
                        worldState = new WorldStateData();
                        worldState.health = MaxHealth;
                    }
                    worldState.health = Mathf.Max(worldState.health, BsGame.Instance.GameplaySettings.UpgradeSettings.RetryMinHealth);
                    if (HealthChanged != null) { HealthChanged(); }
                    
                    if (worldState.statsBookmark == null)
                    {
                        worldState.statsBookmark = new StatsBookmark(serializableStats, combinedMetrics.serializableData);
                    }
                    else if (worldState.statsBookmark.IsValid == false)
                    {
                        worldState.statsBookmark.Generate(serializableStats, combinedMetrics.serializableData);
                    }
                }
            }
            catch (Exception e)
            {
                Log("Failed to load player stats with exception: " + e.Message + " and innerException: " + e.InnerException);
            }
            finally
            {
                if (gzipDecompressedStream != null)
                {
                    gzipDecompressedStream.Close();
                }
                if (decryptedStream != null)
                {
                    decryptedStream.Close();
                }
                if (baseStream != null)
                {
                    baseStream.Close();
                }
            }
        }
        else // create new game
        {
            ResetForNewGame();
        }

        if( PlayerController.InstanceExists )
        {
            PlayerController.Instance.OnLoad();
        }

        if( BsHUD.InstanceExists && null != BsHUD.Instance.controls )
        {
            BsHUD.Instance.controls.Refresh();
        }

        StartRecordingTime();
        if (!recording)
        {
            PauseRecordingTime();
        }

        if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Initialized &&
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCombatController != null)
        {
            StartBattle();
        }
        
        CheckUpgradeAchievements();
        
        return dataWasLoaded;
    }
    
    /// \brief Forces non-validated IAP receipts to get sent to CMS for validation. 
    public void ValidatePendingReceipts()
    {
        StartCoroutine(ValidatePendingReceiptsCoroutine());
    }
    
    private IEnumerator ValidatePendingReceiptsCoroutine()
    {
        while (!SyberioIAPManager.InstanceExists || !SyberioIAPManager.Instance.CanValidateReceipts)
        {
            yield return null;
        }
        
        SyberioIAPManager iapManager = SyberioIAPManager.Instance;
        foreach (var pair in serializableStats.nonValidatedIapReceipts)
        {
            string purchaseData = serializableStats.nonValidatedIapReceiptData[pair.Key];
            iapManager.ValidatePurchase(purchaseData, pair.Key);
        }
    }
    
    /// \brief Loads player state from device.
    /// 
    /// \return Whether or not the data was loaded successfully.
    public bool Load(bool force = false, bool preserveTime = false)
    {
        if (!isInitialized)
        {
            if (!SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists && SyberioSceneLoader.Instance.LastLoadedSceneName == "MainMenu")
            {
                Debug.LogError("Trying to call BSPlayerStats.Load before Start has completed, bad things will happen");
            }
            else
            {
                Initialize();
            }
        }

        if (dataWasLoaded && force == false)
        {
            return true;
        }
        
        if( BsGame.Instance.saveLoadPlayerState )
        {
            float currentPlayTime = CurrentPlayTime;
            float lifetimePlayTime = LifetimePlayTime;
            
            if (Load(SavePath) == false)
            {
                if (File.Exists(BackupSavePath))
                {
                    if (!Load(BackupSavePath))
                    {
                        Log("Failed to load backup playerstats save");
                    }
                    else
                    {
                        Log("Successfully loaded backup playerstats save");
                    }
                }
            }
            
            if (dataWasLoaded && preserveTime)
            {
                serializableStats.timeAccumulated = currentPlayTime;
                serializableStats.timeAccumulatedLifetime = lifetimePlayTime;
            }
        }
        else
        {
            ResetForNewGame();
            dataWasLoaded = true;
        }
        
        return dataWasLoaded;
    }
    
    /// \brief Mark play time as beginning to record.
    public void StartRecordingTime()
    {
        if (!SyberioGame.InstanceExists || !BsGame.Instance.IsInArenaMode)
        {
            serializableStats.timeStart = Time.time;
            serializableStats.isTimeRecording = true;
        }
    }
    
    /// \brief Pause time recording, and accumulate to playthrough and lifetime.
    public void PauseRecordingTime()
    {
        if (!serializableStats.isTimeRecording)
        {
            return;
        }
        
        CalculateTimeElapsedSinceRecordingStarted();
        
        serializableStats.isTimeRecording = false;
        serializableStats.timeStart = -1;
    }
    
    /// \brief Unpause time recording, and start the playthrough and lifetime recording going again.
    public void ContinueRecordingTime()
    {
        if ((!SyberioGame.InstanceExists || !BsGame.Instance.IsInArenaMode) && !serializableStats.isTimeRecording)
        {
            serializableStats.timeStart = Time.time;
            serializableStats.isTimeRecording = true;
        }
    }
    
    /// \brief Denote end of current playthrough time, and set the shortest play time (playthrough) for the chapter.
    public void RecordEndChapterTime()
    {
        CalculateTimeElapsedSinceRecordingStarted();
        serializableStats.isTimeRecording = false;
        serializableStats.timeStart = -1;
        
        if (serializableStats.timeAccumulated < serializableStats.shortestTime[(int)serializableStats.currentChapter][(int)serializableStats.difficulty])
        {
            serializableStats.shortestTime[(int)serializableStats.currentChapter][(int)serializableStats.difficulty] = serializableStats.timeAccumulated;
        }
    }
    
    /// \brief Updates timeAccumulated to include time since pause/start record time.
    /// 
    /// Differences the start of the time to the current time, and adds delta to the playthroughtime, lifetime time, and death clock (if ticking)
    private void CalculateTimeElapsedSinceRecordingStarted()
    {
        if (serializableStats.isTimeRecording)
        {
            float deltaTime = Mathf.Max(0, Time.time - serializableStats.timeStart);
            
            serializableStats.timeAccumulated += deltaTime;
            serializableStats.timeAccumulatedLifetime += deltaTime;
            serializableStats.timeStart = Time.time;
            
            if (DeathClockTicking)
            {
                serializableStats.deathClockTimeRemaining = Mathf.Max(0, serializableStats.deathClockTimeRemaining - deltaTime);
                if( serializableStats.deathClockTimeRemaining < 0.00001f )
                {
                    DeathClockEnded();
                }
            }
        }
    }
    
    /// \brief Looks for the shortest play time (i.e. shortest playthrough) by difficulty.
    /// 
    /// Determine if a shortest time play thru has been had for a given difficulty.
    /// \param difficulty Determine if a shortest time play thru has been had for a given difficulty, i.e. BsDifficulties
    /// \return Flag indicating whether or not there's a shortest playtime
    public bool HasShortestPlayTime(BsDifficulties difficulty)
    {
        for (int i = 0; i < 6; i++)
        {
            if (serializableStats.shortestTime[i][(int)difficulty] <= 0)
            {
                return false;
            }
            if (serializableStats.shortestTime[i][(int)difficulty] >= float.PositiveInfinity)
            {
                return false;
            }
        }
        
        return true;
    }
    
    /// \brief Start the death clock!
    /// 
    /// \param timeRemaining Give amount of time (in seconds!) that the death clock will wait to respawn the player at (if they are dead) 
    public void StartDeathClock(float timeRemaining)
    {
        if (serializableStats == null)
        {
            return;
        }
        
        if (serializableStats.deathClockTicking == false)
        {
            serializableStats.deathClockTicking = true;
            serializableStats.deathClockTimeRemaining = timeRemaining;
        }
    }
    
    /// \brief Stop the death clock
    public void StopDeathClock()
    {
        if (serializableStats == null)
        {
            return;
        }
        serializableStats.deathClockTicking = false;
        serializableStats.deathClockTimeRemaining = 0;
    }
    
    /// \brief When the death clock ends, the player will reset at the last check point in the current chapter and resume.
    protected void DeathClockEnded()
    {
        serializableStats.deathClockTimeRemaining = 0;
        serializableStats.deathClockTicking = false;
        
        if (OnDeathClockEnded != null)
        {
            OnDeathClockEnded();
        }
        
        Save(true);
        
        Log("DEATH CLOCK ENDED!");
        BsGame.Instance.StartGame(true, Difficulty, CurrentChapter);
    }
    
    /// \brief Return a ChapterScoreRankInfo structure with the results of the given
    ///        chapter relative to the given difficulty given the various metric values.
    /// \param combatScore Total combat "em energy/proficiency" (essentially attacks/combos and the levels of the combos)
    /// \param styleScore Total style "flair" (what prompts were hit, how many, etc.).
    public ChapterScoreRankInfo ScoresToRankInfo( BsDifficulties difficulty, BsChapters chapter,
                                                  int combatScore, int styleScore, float completionTime )
    {
        return BsGame.Instance.ChapterRankSettings.GetChapterScoreRankInfo( difficulty, chapter, combatScore, styleScore, completionTime );
    }
    
    /// \brief Given the total score for the chapter on the given difficulty, figure out what chapter rank that score averages with.
    /// \param score Score to convert to chapter rank based on player's performance in the requested chapter.
    /// 
    public int TotalScoreToChapterRank( BsDifficulties difficulty, BsChapters chapter, int score )
    {
        return BsGame.Instance.ChapterRankSettings.GetChapterRank( difficulty, chapter, score );
    }

    /// \brief Mark on loss of player that checkpoint reached will roll back to current player serialized data.
    /// 
    /// State of the player, know as WorldStateData, is serialized and made available for restoration back to previous checkpoint.
    public void OnCheckpointReached()
    {
        if (worldState == null || worldState.statsBookmark == null)
        {
            return;
        }

        worldState.statsBookmark.Invalidate();
    }
    
    /// \brief Update world state to be restore-able back to checkpoint for loss penalty.
    public void OnCheckpointSaved()
    {
        if (serializableStats == null || combinedMetrics == null || combinedMetrics.serializableData == null)
        {
            return;
        }

        if (worldState.statsBookmark == null)
        {
            worldState.statsBookmark = new StatsBookmark(serializableStats, combinedMetrics.serializableData);
        }
        else if (worldState.statsBookmark.IsValid == false)
        {
            worldState.statsBookmark.Generate(serializableStats, combinedMetrics.serializableData);
        }
    }

    // save current stats
    public void Save(bool force = false)
    {
        if( !isInitialized )
        {
            if (!SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists && SyberioSceneLoader.Instance.LastLoadedSceneName == "MainMenu")
            {
                Debug.LogError("Trying to call BSPlayerStats.Save before Start has completed, bad things will happen");
            }
            else
            {
                Initialize();
            }
        }
        
        if(SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists)
        {
            if (BsGame.Instance.AllowSave || force)
            {
                CalculateTimeElapsedSinceRecordingStarted();
                serializableStats.lastSavedGameVersion = BsGame.Instance.GameVersion;

                if (PlayerController.InstanceExists)
                {
                    SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> equipmentDict = PlayerController.Instance.GetEquippedItems();
                    if (null != equipmentDict)
                    {
                        equipmentDict.ToStringDict(out serializableStats.equippedItems);
                    }
                }

                BsGame.Instance.AsyncDiskQueue.EnqueueTask(new AsyncSave(serializableStats, combinedMetrics, BsGame.Instance.IsInArenaMode ? null : worldState));
            }
        }
    }
    
    /// \brief Put an IAP transaction into the save queue
    /// 
    /// \param type Type of IAP (gold, spirit stone)
    /// \param amount Amount to add to the type of IAP above
    /// \param purchaseData Metadata about the transaction (PurchaseReciept from Authentication)
    /// \param signature Signature used for validation (Signature from Authentication)
    public void QueueSaveCurrency(BsIAP type, int amount, string purchaseData, string signature)
    {
        SaveQueue saveQueue;
        if (File.Exists(SaveQueuePath))
        {
            BsGame.Instance.AsyncDiskQueue.WaitForTasks();
            Exception ex;
            byte[] key = SyberioUtils.CombineArrays<byte>(SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData);
            saveQueue = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<SaveQueue>(SaveQueuePath, out ex, key, SyberioUtils.DeviceIdBytes, LastOldKeySaveQueueVersion, SaveQueueVersionDelegate<SaveQueue>);
        }
        else
        {
            saveQueue = new SaveQueue();
        }
        saveQueue.AddPurchase(type, amount, purchaseData, signature);
        saveQueue.Save();
    }
    
    /// \brief Add some gold to player stats!
    /// \param amount Amount of gold to add.
    /// \param recordForStats Whether or not to record this gold for stats tracks (which in turn feeds leaderboard etc).
    /// \param AlwaysAward Override for award gold to player regardless of withholding currency status.
    public void AddGold(int amount, bool recordForStats, bool AlwaysAward = false)
    {
        if( amount < 0 )
        {
            UseGold( -amount );
            return;
        }
        
        if (recordForStats)
        {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetMetric(BSPlayerMetric.MetricType.GoldEarned).BattleValue += amount;
        }

        if (!WithholdingCurrency || AlwaysAward)
        {
            Gold += amount;

            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                worldState.statsBookmark.gold += amount;
            }
            
            serializableStats.lifeTimeGoldEarned += amount;
            
            if (Gold > serializableStats.peakGold)
            {
                serializableStats.peakGold = Gold;
                serializableStats.peakGoldEarnedDifficulty = serializableStats.difficulty;
            }
            
            if(NotificationBar.InstanceExists && null != BsGame.Instance.CurrentStateController && !BsGame.Instance.CurrentStateController.Paused)
            {
                SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayGold(amount);
            }
        }
        else
        {
            serializableStats.withheldGold += amount;
        }
    }
    
    /// \brief Spend currency in IAP form.
    /// \param currency Type of currency as found in BsIAP.
    /// \param amount Amount to spend of the currency type.
    /// \return Flag of whether transaction successful.
    private bool UseCurrency(BsIAP currency, int amount)
    {
        if (currency == BsIAP.Gold)
        {
            return UseGold(amount);
        }
        return UseSpiritStones(amount);
    }
    
    /// \brief Use an amount of gold
    /// \param amount Amount of gold to attempt to spend.  
    /// \return Whether or not the use was successful with enough gold to buy.
    public bool UseGold(int amount)
    {
        if (Gold >= amount)
        {
            Gold -= amount;
            Log("Used " + amount + " Gold");
            
            return true;
        }
        return false;
    }
    
    /// \brief Add some spirit stones to the player.
    /// \param amount Amount of spirit stones to add.
    /// \param recordForStats Whether or not to record this stat.
    /// \param AlwaysAward Override for award gold to player regardless of withholding currency status.
    public void AddSpiritStones(int amount, bool recordForStats, bool AlwaysAward = false)
    {
        if (amount < 0)
        {
            UseSpiritStones(-amount);
            return;
        }
        
        if (recordForStats)
        {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetMetric(BSPlayerMetric.MetricType.SpiritStonesCollected).BattleValue += amount;
        }
        
        if (!WithholdingCurrency || AlwaysAward)
        {
            SpiritStones += amount;

            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                worldState.statsBookmark.spiritStones += amount;
            }
            
            serializableStats.lifteTimeSpiritStonesCollected += amount;
            
            if (SpiritStones > serializableStats.peakSpiritStones)
            {
                serializableStats.peakSpiritStones = SpiritStones;
                serializableStats.peakSpiritStonesCollectedDifficulty = serializableStats.difficulty;
            }
            
            if( NotificationBar.InstanceExists && null != BsGame.Instance.CurrentStateController && !BsGame.Instance.CurrentStateController.Paused)
            {
                SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplaySpiritStones(amount);
            }
        }
        else
        {
            serializableStats.withheldSpiritStones += amount;
        }
    }
    
    /// \brief Use spirit stones from the player.
    /// \param amount Amount of spirit stones to use.
    /// \return Whether or not the use was successfuly (i.e having enough stones).
    public bool UseSpiritStones(int amount)
    {
        if (SpiritStones >= amount)
        {
            SpiritStones -= amount;
            Log("Used " + amount + " Spirit Stones");
            
            return true;
        }
        return false;
    }
    
    /// \brief Upgrade the health the player has by 1 (if upgrades exceeds max increment returns failure).
    /// \param free Represents whether or not the purchase is free (i.e. no currency needed to spend).
    /// \return Whether or not the upgrade was successfuly (i.e. choice not to upgrade returns false).
    private bool UpgradeHealth(bool free)
    {
        if (CanUpgradeHealth)
        {
            serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades]++;

            if (!free && worldState.statsBookmark != null && worldState.statsBookmark.IsValid &&
                worldState.statsBookmark.upgradesUnlocked[(int)Upgrade.NumAbilityUpgrades] >= serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades])
            {
                worldState.statsBookmark.upgradesOwned[(int)Upgrade.NumAbilityUpgrades] = serializableStats.upgradesOwned[(int)Upgrade.NumAbilityUpgrades];
            }
            
            if (!SyberioGame.InstanceExists || !BsGame.Instance.IsInArenaMode)
            {
                Health = MaxHealth;
            }
            
            return true;
        }
        return false;
    }
    
    /// \brief Upgrade the spirit the player has by 1 (if upgrades exceeds max increment returns failure).
    /// 
    /// \param free Represents whether or not the purchase is free (i.e. no currency needed to spend).
    /// \return Whether or not the upgrade was successfuly.
    private bool UpgradeSpirit(bool free)
    {
        if (CanUpgradeSpirit)
        {
            serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit]++;

            if (!free && worldState.statsBookmark != null && worldState.statsBookmark.IsValid &&
                worldState.statsBookmark.upgradesUnlocked[(int)Upgrade.VitalitySpirit] >= serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit])
            {
                worldState.statsBookmark.upgradesOwned[(int)Upgrade.VitalitySpirit] = serializableStats.upgradesOwned[(int)Upgrade.VitalitySpirit];
            }
            
            return true;
        }
        return false;
    }
    
    /// \brief Determines if the player is allowed to upgrade.
    /// 
    /// \param upgrade Upgrade type to check unlock on (NOTE: may not apply if max reached!)
    /// \return Whether or not the upgrade is allowed.
    public bool CanUpgrade(Upgrade upgrade)
    {
        if (!IsUpgradeUnlocked(upgrade))
        {
            return false;
        }
        bool result = false;
        
        if (upgrade == Upgrade.NumAbilityUpgrades)
        {
            result = CanUpgradeHealth;
        }
        else if( upgrade == Upgrade.VitalitySpirit )
        {
            result = CanUpgradeSpirit;
        }
        else
        {
            if (serializableStats.upgradesOwned[(int)upgrade] < BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount && serializableStats.upgradesOwned[(int)upgrade] > -1)
            {
                if (serializableStats.fullPower)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }
        }
        
        return result;
    }
    
    /// \brief Gets the level of the upgrade associated with the requested upgrade.
    /// 
    /// FullPower mode corresponds to maximum upgrades.
    /// \param upgrade Type of upgrade to return about.
    /// \return Current level of the upgrade type passed in for this player.
    public int GetUpgradeLevel(Upgrade upgrade)
    {
        if (serializableStats.fullPower || godMode)
        {
            return BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount;
        }
        
        if( !Initialized )
        {
            return 0;
        }
        
        return serializableStats.upgradesOwned[(int)upgrade];
    }
    
    /// \brief Determine if a given upgrade is unlocked.
    /// 
    /// Note that performance depends on challenge writes to upgrades as they complete (since challenges can stack!)
    /// \param upgrade Enumberated type of the Upgrade (BSPlayerStats.Upgrade) to check.
    /// \return Whether or not the upgrade is unlocked at this time.
    public bool IsUpgradeUnlocked(Upgrade upgrade)
    {
        if (serializableStats.fullPower || godMode)
        {
            if (upgrade != Upgrade.NumAbilityUpgrades && upgrade != Upgrade.VitalitySpirit)
            {
                return true;
            }
        }

        int owned = serializableStats.upgradesOwned[(int)upgrade];
        int unlocked = serializableStats.upgradesUnlocked[(int)upgrade];

        if (owned > unlocked)
        {
            unlocked = owned;
        }

        // store item info is tied to an upgrade if a challenge can be met to unlock
        if (!BsStoreItemManager.UpgradeItemsDictionary.ContainsKey(upgrade))
        {
            unlocked = owned + 1; // will always be 1 greater than the count index reference
        }
        else
        {
            StoreItemInfoUpgrade upgradeInfo = BsStoreItemManager.UpgradeItemsDictionary[upgrade];

            if (upgradeInfo == null || upgradeInfo.Challenge == null || 
                !CombinedMetrics.MetricExists(upgradeInfo.Challenge.MetricKey))
            {
                if (upgradeInfo != null && upgradeInfo.Challenge != null)
                {
                    if (!CombinedMetrics.MetricExists(upgradeInfo.Challenge.MetricKey))
                    {
                        Debug.LogError("PlayerStats - Challenge for item '" + upgradeInfo.Name + "' references non-existent MetricKey: '" + upgradeInfo.Challenge.MetricKey + "'");
                    }
                }

                unlocked = owned + 1; // will always be 1 greater than the count index reference
            }
            else if (upgradeInfo.Challenge != null && CombinedMetrics.MetricExists(upgradeInfo.Challenge.MetricKey))
            {
                CombinedMetrics.SetMetricTracked(upgradeInfo.Challenge.MetricKey, true);
            }
        }

        serializableStats.upgradesUnlocked[(int) upgrade] = unlocked;
            
        return (unlocked > owned);
    }

    /// \brief Disregards challenges and unlocks any upgrade (but does not increase it's level).
    public void UnlockAllUpgrades()
    {
        for (int index=0; index < 11; index++)
        {
            serializableStats.upgradesUnlocked[index] = 4;
        }
    }
    
    /// \brief Unlock a given upgrade if player can afford it, or the price is waived (free will be passed in).
    /// 
    /// Increments the upgrade count allowed to be purchased, and decrements the cost needed to unlock all increments of
    /// the upgrade.
    /// \param upgrade Type of upgrade to unlock.
    /// \param free Flag denoting whether the purchase is free (will not cost gold or spirit stones to purchase).
    /// \param fromChallenge Flag indicating whether or not this was unlocked via a challenge.
    /// \return Whether or not the upgrade was unlocked successfully.  
    public bool UnlockUpgrade(Upgrade upgrade, bool free, bool fromChallenge = false)
    {
        if (IsUpgradeUnlocked(upgrade))
        {
            return false;
        }
        
        StoreItemInfoUpgrade storeInfo = BsStoreItemManager.UpgradeItemsDictionary[upgrade];
        if (!free && !CanAfford(storeInfo.UnlockCostCurrency, storeInfo.CurrentUnlockCost))
        {
            return false;
        }

        if (storeInfo.Challenge != null)
        {
            CombinedMetrics.SetMetricTracked(storeInfo.Challenge.MetricKey, false);
            CombinedMetrics.WatchMetric(storeInfo.Challenge.MetricKey);
        }

        int is_owned = serializableStats.upgradesOwned[(int)upgrade];
        serializableStats.upgradesUnlocked[(int)upgrade] = is_owned + 1;
        
        if (!free)
        {
            UseCurrency(storeInfo.UnlockCostCurrency, storeInfo.CurrentUnlockCost);
            TutorialState.ThingsBought += 1;
        }

        if (!free || !fromChallenge)
        {
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid && worldState.statsBookmark.upgradesUnlocked[(int)upgrade] == is_owned)
            {
                worldState.statsBookmark.upgradesUnlocked[(int)upgrade] = is_owned + 1;

                if (!free && storeInfo.UnlockCostCurrency == BsIAP.Gold)
                {
                    worldState.statsBookmark.gold -= storeInfo.CurrentUnlockCost;
                }
                else if (!free && storeInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                {
                    worldState.statsBookmark.spiritStones -= storeInfo.CurrentUnlockCost;
                }
            }
        }
        
        return true;
    }

    /// \brief Upgrade the level of a given upgrade in force!
    /// 
    /// Note that this function differs from UnlockUpgrade in that while unlocking upgrades is buying the access to the 
    /// upgrade, the upgrade function is buying a increment of the upgrade in terms of level. For example, a RagingHealingBooster initialy 
    /// cannot be bought beyond 4 times the normal rate, until the rule is unlocked (at which point, the upgrade level can be bought).
    /// \param upgrade Upgrade to upgrade.
    /// \param free Flag indicating whether the purchase is free (will not cost gold or spirit stones to purchase).
    /// \return Whether or not the upgrade was successful.
    public bool UpgradeLevel( Upgrade upgrade, bool free )
    {
        if (!IsUpgradeUnlocked(upgrade))
        {
            return false;
        }

        StoreItemInfoUpgrade storeInfo = BsStoreItemManager.UpgradeItemsDictionary[upgrade];
        BsIAP currency = storeInfo.UpgradeCostCurrency;
        int amount = storeInfo.UpgradeCost;
        
        if (!free && !CanAfford(currency, amount))
        {
            return false;
        }
        
        if (!free)
        {
            UseCurrency(currency, amount);
            TutorialState.ThingsBought += 1;

            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid &&
                worldState.statsBookmark.upgradesUnlocked[(int)upgrade] == serializableStats.upgradesUnlocked[(int)upgrade])
            {
                if (currency == BsIAP.Gold)
                {
                    worldState.statsBookmark.gold -= amount;
                }
                else if (currency == BsIAP.SpiritStone)
                {
                    worldState.statsBookmark.spiritStones -= amount;
                }
            }
        }

        if (upgrade == Upgrade.NumAbilityUpgrades)
        {
            return UpgradeHealth(free);
        }
        else if (upgrade == Upgrade.VitalitySpirit)
        {
            return UpgradeSpirit(free);
        }
        else if (CanUpgrade(upgrade))
        {
            serializableStats.upgradesOwned[(int) upgrade]++;

            if (!free && worldState.statsBookmark != null && worldState.statsBookmark.IsValid &&
                worldState.statsBookmark.upgradesUnlocked[(int)upgrade] >= serializableStats.upgradesOwned[(int)upgrade])
            {
                worldState.statsBookmark.upgradesOwned[(int)upgrade] = serializableStats.upgradesOwned[(int)upgrade];
            }

            if (PlayerController.InstanceExists)
            {
                PlayerController.Instance.ResetMoves();
            }

            IsUpgradeUnlocked(upgrade);
            CombinedMetrics.IncrementMetric("BuyAnyUpgrade");

            CheckUpgradeAchievements();

            return true;
        }
        
        return false;
    }
    
    /// \brief Check if challenges should be awarded based on the current level values and number of upgrades and
    /// unlocks that have occured.  
    public void CheckUpgradeAchievements()
    {   // NOTE - This is not dependent upon game mode, chapter, etc.
        int numUpgrades = serializableStats.upgradesOwned.Length;
        int maxUpgrades = numUpgrades * BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount;
        int totalUpgrades = 0;
        
        for (int index = 0; index < numUpgrades; index++)
        {
            totalUpgrades += serializableStats.upgradesOwned[index];
        }
        
        if (totalUpgrades >= 3)
        {
            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("HasUpgrades3");
        }

        if (totalUpgrades >= 12)
        {
            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("HasUpgrades3");
        }

        if (totalUpgrades >= maxUpgrades )
        {
            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("HasAllUpgrades");
        }
    }
    
    /// \brief Reset an upgrade - Normally DEBUG only / Deprecated
    /// 
    /// NOTE: This is a misnomer, and actually doesn't accomplish a complete reset.
    /// \param upgrade Upgrade type to do reset (Internal) 
    /// \return Whether or not the reset was successful (fails if the user owns no levels of the upgrade).
    public bool ResetUpgrade(Upgrade upgrade)
    {
        if (serializableStats.upgradesOwned[(int)upgrade] > 0)
        {
            serializableStats.upgradesOwned[(int)upgrade] = 0;
            return true;
        }

        return false;
    }
    
    /// \brief Unlock every Technique
    /// 
    /// Only opens the technique card for use, but no copies (i.e. no limited deck sizes) are granted (just access to the enumerations!).
    public void UnlockAllTechniques()
    {
        foreach (BsTechnique.TechniqueSerializableData technique in serializableStats.techniqueInventory)
        {
            technique.Unlocked = true;
        }
    }

    /// \brief Unlock every Technique, plus buy all infinite decks too
    /// 
    /// Only opens the technique card for use including all access to the enumerations (i.e. no limited deck sizes are granted), and all infinite
    /// decks are also bought.
    public void UnlockAndBuyAllTechniques()
    {
        foreach (BsTechnique.TechniqueSerializableData technique in serializableStats.techniqueInventory)
        {
            technique.Unlocked = true;
            technique.HasDeck = true;
        }
    }
    
    /// \brief Determine if a given technique type is unlocked (i.e. part of the player's collection).
    /// 
    /// \param technique Technique type to determine if unlocked.
    /// \return Whether or not the technique is unlocked.
    public bool isTechniqueUnlocked(BsTechniques technique)
    {
        return serializableStats.techniqueInventory[(int)technique].Unlocked;
    }
    
    /// \brief Determine if a given technique type is unlocked (i.e. part of the player's collection), and it's challenge has not been recently written.
    /// 
    /// \param technique Technique type to determine if unlocked.
    /// \return Whether or not the technique is unlocked.
    public bool IsTechniqueUnlocked(BsTechniques technique)
    {
        bool unlocked = serializableStats.techniqueInventory[(int)technique].Unlocked;
        
        if (unlocked || BsStoreItemManager.TechItemsDictionary == null)
        {
            return true;
        }

        if (!BsStoreItemManager.TechItemsDictionary.ContainsKey(technique))
        {
            unlocked = false;
        }
        else
        {
            StoreItemInfoTech techInfo = BsStoreItemManager.TechItemsDictionary[technique];

            if (techInfo == null || techInfo.Challenge == null || 
                !CombinedMetrics.MetricExists(techInfo.Challenge.MetricKey))
            {
                if (techInfo != null && techInfo.Challenge != null)
                {
                    if (!CombinedMetrics.MetricExists(techInfo.Challenge.MetricKey))
                    {
                        Debug.LogError("PlayerStats - Challenge for item '" + techInfo.Name + "' references non-existent MetricKey: '" + techInfo.Challenge.MetricKey + "'");
                    }
                }

                unlocked = true;
            }
            else if (techInfo.Challenge != null && CombinedMetrics.MetricExists(techInfo.Challenge.MetricKey))
            {
                CombinedMetrics.SetMetricTracked(techInfo.Challenge.MetricKey, true);
            }
        }
        
        serializableStats.techniqueInventory[(int)technique].Unlocked = unlocked;
        
        return unlocked;
    }

    /// \brief Unlock a given technique card for future use (with whether or not a single use copy is given).
    /// 
    /// \param technique Technique to unlock.
    /// \param free Flag indicating whether the purchase is free (will not cost gold or spirit stones to purchase).
    /// \param fromChallenge Flag indicating whether or not this was unlocked via a challenge.
    /// \param awardSingleFree Single copy of the technique expendable type gets awarded.
    /// \return Whether or not the unlock succeeded.
    public bool UnlockTechnique(BsTechniques technique, bool free, bool fromChallenge = false, bool awardSingleFree = true)
    {
        if (IsTechniqueUnlocked(technique))
        {
            return false;
        }
        
        StoreItemInfoTech techInfo = BsStoreItemManager.TechItemsDictionary[technique];
        if (!free && !CanAfford(techInfo.UnlockCostCurrency, techInfo.CurrentUnlockCost))
        {
            return false;
        }
        
        if (!free)
        {
            UseCurrency(techInfo.UnlockCostCurrency, techInfo.CurrentUnlockCost);
            TutorialState.ThingsBought += 1;
        }

        if (!free || !fromChallenge)
        {
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                worldState.statsBookmark.techniqueInventory[(int)techInfo.Type].Unlocked = true;
                
                if (!free && techInfo.UnlockCostCurrency == BsIAP.Gold)
                {
                    worldState.statsBookmark.gold -= techInfo.CurrentUnlockCost;
                }
                else if (!free && techInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                {
                    worldState.statsBookmark.spiritStones -= techInfo.CurrentUnlockCost;
                }
            }
        }
        
        serializableStats.techniqueInventory[(int)technique].Unlocked = true;
        
        CombinedMetrics.SetMetricTracked(techInfo.Challenge.MetricKey, false);
        CombinedMetrics.WatchMetric(techInfo.Challenge.MetricKey);

        // award 1 single technique expendable for unlocking
        if (awardSingleFree)
        {
            setTechniqueConsumable(technique, getTechniqueConsumable(technique) + 1);
        }

        return true;
    }

    /// \brief Find a random unlocked technique type (BsTechniques)
    /// 
    /// \return Technique type that's random and unlocked for the player.
    public BsTechniques GetRandomUnlockedTechnique()
    {
        if (!isAnyTechniqueUnlocked)
        {
            return BsTechniques.Count;
        }

        int randShove = UnityEngine.Random.Range(0, 11);
        while (!serializableStats.techniqueInventory[randShove].Unlocked)
        {
            randShove++;
            if (randShove >= 12)
            {
                randShove = 0;
            }
        }

        return (BsTechniques)randShove;
    }
    
    /// \brief Retrieve the highest unlocked chapter for a given difficulty.
    /// 
    /// \param difficulty Difficulty to retrieve highest unlocked chapter for.
    /// \return Chapter attained at difficulty provided (e.g. (i.e. 'chapter4' for 'Hard', even if 'chapter2' is 'Easy'). 
    public BsChapters GetHighestUnlockedChapterForDifficulty(BsDifficulties difficulty)
    {
        int iDifficulty = (int)difficulty;
        if (serializableStats.highestUnlockedChapters.Length > iDifficulty)
        {
            return serializableStats.highestUnlockedChapters[iDifficulty];
        }
        
        return BsChapters.Count;
    }

    /// \brief Once player buys a whole technique deck, this function marks it as bought (for recognizing an infinite supply)
    /// 
    /// \param technique Technique to mark as deck bought (i.e. BsTechniques.Stomp, BsTechniques.Smite, etc.).
    /// \return Reserved for future.
    private int TechniqueDeckBought(BsTechniques technique)
    {
        serializableStats.techniqueInventory[(int)technique].HasDeck = true;
        serializableStats.techniqueInventory[(int)technique].InventoryCount = 0;
        
        if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid && worldState.statsBookmark.techniqueInventory[(int)technique].Unlocked)
        {
            worldState.statsBookmark.techniqueInventory[(int)technique].HasDeck = true;
            worldState.statsBookmark.techniqueInventory[(int)technique].InventoryCount = 0;
        }
        
        return -1;
    }

    /// \brief Gets all of the items that the player has set to be used when they start a new game.
    /// 
    /// This list should not change per game.
    /// \return Gets mapping from equipment slot to equipment item.
    public SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> GetEquippedItems()
    {
        SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> result;
        serializableStats.equippedItems.ToEnumDict(out result);
        return result;
    }

    /// \brief Sets which equipment pieces are to be used for future games.
    /// 
    /// \param equippedItems Mapping from equipment slot to item that is applied to that slot.
    public void SetEquippedItems(SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> equippedItems)
    {
        equippedItems.ToStringDict(out serializableStats.equippedItems);
    }

    /// \brief Determine if an equipment item is unlocked.
    /// 
    /// \param equipment Type of equipment to check on.
    /// \return Whether or not the equipment has been unlocked (i.e. able to be bought).
    public bool IsEquipmentUnlocked(BsEquipmentItems equipment)
    {
        EquipmentSerializableData equipmentData;
        string equipmentSerializableKey = equipment.ToString();
        bool found = serializableStats.equipmentInventory.TryGetValue(equipmentSerializableKey, out equipmentData);
        bool unlocked = found ? equipmentData.Unlocked : false;
        if (unlocked || BsStoreItemManager.EquipmentItemsDictionary == null)
        {
            return true;
        }

        StoreItemInfoEquipment equipmentInfo;
        if (!BsStoreItemManager.EquipmentItemsDictionary.TryGetValue(equipment, out equipmentInfo))
        {
            unlocked = false;
        }
        else if (!equipmentInfo.IsStock)
        {
            if (equipmentInfo == null || equipmentInfo.Challenge == null ||
                !CombinedMetrics.MetricExists(equipmentInfo.Challenge.MetricKey))
            {
                if (equipmentInfo != null && equipmentInfo.Challenge != null && !CombinedMetrics.MetricExists(equipmentInfo.Challenge.MetricKey))
                {
                    Debug.LogError("PlayerStats - Challenge for equipment item '" + equipmentInfo.Name + "' references non-existent MetricKey: '" + equipmentInfo.Challenge.MetricKey + "'");
                }
                unlocked = true;
            }
            else if (equipmentInfo.Challenge != null && CombinedMetrics.MetricExists(equipmentInfo.Challenge.MetricKey))
            {
                CombinedMetrics.SetMetricTracked(equipmentInfo.Challenge.MetricKey, true);
            }
        }
        else
        {
            return true;
        }

        if (unlocked)
        {
            if (!found)
            {
                equipmentData = new EquipmentSerializableData(equipment);
                equipmentData.Unlocked = true;
                serializableStats.equipmentInventory[equipmentSerializableKey] = equipmentData;
            }
            else
            {
                equipmentData.Unlocked = true;
            }
        }
        else if (found)
        {
            equipmentData.Unlocked = false;
        }

        return unlocked;
    }

    /// \brief Unlock an equipment item for purchase.
    /// 
    /// \param equipment Equipment to unlock.
    /// \param free Flag determining if the purchase is free.
    /// \param fromChallenge Flag indicating whether or not this was unlocked via a challenge.
    /// \return Whether or not the unlock occured successfully (via choice, not gold, not a challenge, etc.).
    public bool UnlockEquipment(BsEquipmentItems equipment, bool free, bool fromChallenge = false)
    {
        if (IsEquipmentUnlocked(equipment))
        {
            return false;
        }

        StoreItemInfoEquipment equipInfo = BsStoreItemManager.EquipmentItemsDictionary[equipment];
        if (!free && !CanAfford(equipInfo.UnlockCostCurrency, equipInfo.CurrentUnlockCost))
        {
            return false;
        }

        if (!free)
        {
            UseCurrency(equipInfo.UnlockCostCurrency, equipInfo.CurrentUnlockCost);
            TutorialState.ThingsBought += 1;
        }
        string serializableKey = equipment.ToString();
        EquipmentSerializableData data;
        if (!free || !fromChallenge)
        {
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                if(!worldState.statsBookmark.equipmentInventory.TryGetValue(serializableKey, out data) )
                {
                    data = new EquipmentSerializableData(equipment);
                    worldState.statsBookmark.equipmentInventory[serializableKey] = data;
                }
                
                data.Unlocked = true;
                
                if (equipInfo.UnlockCostCurrency == BsIAP.Gold)
                {
                    worldState.statsBookmark.gold -= equipInfo.CurrentUnlockCost;
                }
                else if (equipInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                {
                    worldState.statsBookmark.spiritStones -= equipInfo.CurrentUnlockCost;
                }
            }
        }
        
        if(!serializableStats.equipmentInventory.TryGetValue(serializableKey, out data))
        {
            data = new EquipmentSerializableData(equipment);
            serializableStats.equipmentInventory[serializableKey] = data;
        }
        
        data.Unlocked = true;
        
        CombinedMetrics.SetMetricTracked(equipInfo.Challenge.MetricKey, false);
        CombinedMetrics.WatchMetric(equipInfo.Challenge.MetricKey);
        return true;
    }

    /// \brief Find out if the player owns an equipment item.
    /// 
    /// \param equipment Item to check on.
    /// \return Whether or not the player owns the equipment item.
    public bool HasEquipment(BsEquipmentItems equipment)
    {
        string equipmentSerializableKey = equipment.ToString();
        EquipmentSerializableData equipmentData;
        if(serializableStats.equipmentInventory.TryGetValue(equipmentSerializableKey, out equipmentData) && equipmentData.Owned)
        {
            return true;
        }
        StoreItemInfoEquipment equipmentInfo;
        if(BsStoreItemManager.InstanceExists && BsStoreItemManager.EquipmentItemsDictionary.TryGetValue(equipment, out equipmentInfo) && equipmentInfo.IsStock)
        {
            return true;
        }
        return false;
    }

    /// \brief Buys an equipment item, that appears in the in game store.
    /// 
    /// \param equipInfo Information on the item being bought.
    /// \param free Flag determing if the purhase is free (no cost!).
    /// \return Whether or not the purchase was successful (i.e. have enough currency, ability to unlock item, etc.).
    public bool BuyEquipment(StoreItemInfoEquipment equipInfo, bool free)
    {
        if (equipInfo.Owned)
        {
            return false;
        }
        
        if (!free && !CanAfford(equipInfo.CostCurrency, equipInfo.Cost))
        {
            return false;
        }

        if (!free)
        {
            UseCurrency(equipInfo.CostCurrency, equipInfo.Cost);
            TutorialState.ThingsBought += 1;
            
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                string serializableKey = equipInfo.Type.ToString();
                if (worldState.statsBookmark.equipmentInventory.ContainsKey(serializableKey) && worldState.statsBookmark.equipmentInventory[serializableKey].Unlocked)
                {
                    if (equipInfo.CostCurrency == BsIAP.Gold)
                    {
                        worldState.statsBookmark.gold -= equipInfo.Cost;
                    }
                    else if (equipInfo.CostCurrency == BsIAP.SpiritStone)
                    {
                        worldState.statsBookmark.spiritStones -= equipInfo.Cost;
                    }
                }
            }
        }
 
        EquipmentBought(equipInfo.Type);
        
        return true;
    }
    
    /// \brief Updates the EquipmentSerializableData in the inventory.
    /// 
    /// Also updates the bookmark if it's part of the current world state. Marks as unlocked and bought.
    /// \param equipment Type of item to set the data for
    private void EquipmentBought(BsEquipmentItems equipment)
    {
        string serializableKey = equipment.ToString();
        EquipmentSerializableData data;
        if(!serializableStats.equipmentInventory.ContainsKey(serializableKey) )
        {
            data = new EquipmentSerializableData(equipment);
            serializableStats.equipmentInventory[serializableKey] = data;
        }
        else
        {
            data = serializableStats.equipmentInventory[serializableKey];
        }
        data.Unlocked = true;
        data.Owned = true;
        
        if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid && 
            worldState.statsBookmark.equipmentInventory.TryGetValue(serializableKey, out data) && data.Unlocked)
        {
            data.Owned = true;
        }
    }
    
    /// \brief Wrapper for the AccessOf BSPlayerMetric to "get" the active metric instance.
    /// 
    /// \param MetricType Type of BSPlayerMetric to get.
    /// \return Active Metric reference for a given type, e.g. BSPlayerMetrics.MetricType.Score, etc.
    public BSPlayerMetric GetMetric(BSPlayerMetric.MetricType MetricType)
    {
        return combinedMetrics.SubMetrics[(int)MetricType];
    }

    /// \brief Runs end-chapter checks and routine for full details
    /// See \ref EndChapter
    ///
    /// End Chapter triggers the chapter score (two kinds: combat aka proficiency, and style), chapter level, chapter difficulty, unlocks on next
    /// chapter, and starts a new play thru.
    public void EndChapter()
    {
        if( (int)CurrentChapter + 1 > (int)HighestUnlockedChapter  )
        {
            int temp = (int)CurrentChapter + 1;
            HighestUnlockedChapter = (BsChapters)(Math.Min(temp, 5));
        }
        
        if(NotificationBar.InstanceExists)
        {
            NotificationBar.Instance.CancelMessagesImmediate();
        }

        Health += BsGame.Instance.GameplaySettings.UpgradeSettings.NewChapterHealthEarned;
        Spirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.NewChapterSpiritDrained;
        StreakMeter = 0;
        combinedMetrics.EndChapter();
        RecordEndChapterTime();

        int combatRating = (int)(GetMetric(BSPlayerMetric.MetricType.CombatRating).AccumulatedBattleValue);
        int styleRating = (int)(GetMetric(BSPlayerMetric.MetricType.StyleRating).AccumulatedBattleValue);
        int goldEarned = (int)GetMetric(BSPlayerMetric.MetricType.GoldEarned).AccumulatedBattleValue;
        int spiritStonesCollected = (int)GetMetric(BSPlayerMetric.MetricType.SpiritStonesCollected).AccumulatedBattleValue;
        int spiritFragments = (int)GetMetric(BSPlayerMetric.MetricType.SpiritFragmentsCollected).AccumulatedBattleValue;
        float completionTime = serializableStats.timeAccumulated;
        ChapterScoreRankInfo chapterRankInfo = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ScoresToRankInfo(Difficulty, CurrentChapter, combatRating, styleRating, completionTime);

        AddGold(chapterRankInfo.GoldEarned, true);
        serializableStats.lifeTimeScoreEarned += chapterRankInfo.TotalPoints;

        serializableStats.timeAccumulated = 0;
        combinedMetrics.Reset();
        
        // Set scores to serializable arrays for save state
        BsDifficulties difficulty = Difficulty;
        int indexChapter = (int)CurrentChapter;
        serializableStats.currentScore[indexChapter][(int)(difficulty)] = chapterRankInfo.TotalPoints;
        serializableStats.currentCombatRating[indexChapter][(int)(difficulty)] = combatRating;
        serializableStats.currentStyleRating[indexChapter][(int)(difficulty)] = styleRating;
        serializableStats.currentCompletionTime[indexChapter][(int)(difficulty)] = completionTime;
        serializableStats.currentGoldEarned[indexChapter][(int)(difficulty)] = goldEarned;
        serializableStats.currentSpiritStonesCollected[indexChapter][(int)(difficulty)] = spiritStonesCollected;
        serializableStats.currentFragmentsCollected[indexChapter][(int)(difficulty)] += spiritFragments;

        if (chapterRankInfo.TotalPoints > serializableStats.bestScore[indexChapter][(int)(difficulty)])
        {
            serializableStats.bestScore[indexChapter][(int)(difficulty)] = chapterRankInfo.TotalPoints;
            serializableStats.bestCombatRating[indexChapter][(int)(difficulty)] = serializableStats.currentCombatRating[indexChapter][(int)(difficulty)];
            serializableStats.bestStyleRating[indexChapter][(int)(difficulty)] = serializableStats.currentStyleRating[indexChapter][(int)(difficulty)];
            serializableStats.bestCompletionTime[indexChapter][(int)(difficulty)] = serializableStats.currentCompletionTime[indexChapter][(int)(difficulty)];
            serializableStats.bestGoldEarned[indexChapter][(int)(difficulty)] = serializableStats.currentGoldEarned[indexChapter][(int)(difficulty)];
            serializableStats.bestSpiritStonesCollected[indexChapter][(int)(difficulty)] = serializableStats.currentSpiritStonesCollected[indexChapter][(int)(difficulty)];
            serializableStats.bestFragmentsCollected[indexChapter][(int)(difficulty)] = serializableStats.currentFragmentsCollected[indexChapter][(int)(difficulty)];

            float bestScoreByDifficulty = 0;
            for (int iDifficulty = 0; iDifficulty < 4; iDifficulty++)
            {
                float bestScore = serializableStats.bestScore[indexChapter][iDifficulty];
                if (bestScore > bestScoreByDifficulty)
                {
                    bestScoreByDifficulty = bestScore;
                    serializableStats.bestScoreDifficulty[indexChapter] = (BsDifficulties)(iDifficulty); 
                }
            }
        }
        
        int maxEP1PlaythroughScore = 0;
        BsDifficulties playThroughDifficulty = BsDifficulties.Easy;
        float minEP1PlaythroughTime = float.PositiveInfinity;
        BsDifficulties timeThroughDifficulty = BsDifficulties.Easy;

        for( BsDifficulties diff = BsDifficulties.Easy; (int)diff < 4; ++diff )
        {
            int currentPlayThrough = (int)(serializableStats.GetBestPlayThroughScore(diff));
            if( currentPlayThrough > maxEP1PlaythroughScore )
            {
                maxEP1PlaythroughScore = currentPlayThrough;
                playThroughDifficulty = diff;
            }
            
            float currentTime = serializableStats.GetShortestPlayThroughTime(diff);
            if( currentTime < minEP1PlaythroughTime )
            {
                minEP1PlaythroughTime = currentTime;
                timeThroughDifficulty = diff;
            }
        }
        
        if( maxEP1PlaythroughScore > 0 )
        {
            BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.MaxEP1PlaythroughScore, maxEP1PlaythroughScore, maxEP1PlaythroughScore, playThroughDifficulty );
        }
        if( minEP1PlaythroughTime < float.PositiveInfinity )
        {
            BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.MinEP1PlaythroughTime, (int)(1000.0f * minEP1PlaythroughTime ), minEP1PlaythroughTime, timeThroughDifficulty );
        }
        
        BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.TotalEP1LifetimeScore, (int)serializableStats.lifeTimeScoreEarned, (int)serializableStats.lifeTimeScoreEarned, BsDifficulties.Count );
        BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.TotalEP1LifetimeGold, serializableStats.lifeTimeGoldEarned, serializableStats.lifeTimeGoldEarned, BsDifficulties.Count );
        BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.MaxEP1LifetimeGold, serializableStats.peakGold, serializableStats.peakGold, BsDifficulties.Count );
        BsLeaderboard.PostScore( BsLeaderboard.LeaderboardId.TotalEP1LifetimeKills, serializableStats.kills, serializableStats.kills, BsDifficulties.Count );
        
        maxEP1PlaythroughScore = (int)(serializableStats.GetBestPlayThroughScore(difficulty));
        if( maxEP1PlaythroughScore > 0 )
        {
            // Max playthrough score for the difficulty
            BsLeaderboard.LeaderboardId leaderboardId = (BsLeaderboard.LeaderboardId)((int)(difficulty) + 6);
            BsLeaderboard.PostScore( leaderboardId, maxEP1PlaythroughScore, maxEP1PlaythroughScore, difficulty );
        }

        int innt = (indexChapter * 4) + (int)difficulty;
        int maxChapterScore = (int)serializableStats.bestScore[indexChapter][(int)difficulty];
        BsLeaderboard.LeaderboardId maxChLeaderboardId = (BsLeaderboard.LeaderboardId)( innt + 9 );
        BsLeaderboard.PostScore( maxChLeaderboardId, maxChapterScore, maxChapterScore, difficulty );

        minEP1PlaythroughTime = serializableStats.GetShortestPlayThroughTime(difficulty);
        if( minEP1PlaythroughTime < float.PositiveInfinity )
        {
            BsLeaderboard.LeaderboardId leaderboardId = (BsLeaderboard.LeaderboardId)( (int) (difficulty) + 27 );
            BsLeaderboard.PostScore( leaderboardId, (int) ( 1000.0f * minEP1PlaythroughTime ), minEP1PlaythroughTime, difficulty );
        }

        float fastestTime = (int)serializableStats.shortestTime[indexChapter][(int)difficulty];
        BsLeaderboard.LeaderboardId fastLeaderboardId = (BsLeaderboard.LeaderboardId)( innt + 30 );
        BsLeaderboard.PostScore( fastLeaderboardId, (int)( 1000.0f * fastestTime ), fastestTime, difficulty );
    }
    
    /// \brief Start battle (for items, requires to be in battle!) 
    public void StartBattle()
    {
        if (!isInitialized)
        {
            return;
        }
    }
    
    /// \brief Player died, restore state back to last save point.
    public void PlayerDied()
    {
        worldState.statsBookmark.Restore(ref serializableStats, ref combinedMetrics.serializableData);
        worldState.statsBookmark.Invalidate();
    }
    
    /// \brief Combat encounter ended - award gold based on the encounter and accumulate its stats.
    public void EndBattle(float combinedEnemyHealth = 0)
    {
        int goldEarned = BsGame.Instance.GameplaySettings.EarnedGoldSettings.CombatGoldBase;
        goldEarned += (int) (combinedEnemyHealth * BsGame.Instance.GameplaySettings.EarnedGoldSettings.CombatGoldEnemyHealthScale);
        goldEarned += (int) (combinedMetrics.SubMetrics[(int)BSPlayerMetric.MetricType.CombatRating].BattleValue * BsGame.Instance.GameplaySettings.EarnedGoldSettings.CombatGoldCombatPointScale);
        goldEarned += (int) (combinedMetrics.SubMetrics[(int)BSPlayerMetric.MetricType.StyleRating].BattleValue * BsGame.Instance.GameplaySettings.EarnedGoldSettings.CombatGoldStylePointScale);

        AddGold(goldEarned, true);
        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.CombatMetrics.OnEndCombat();
        }
        combinedMetrics.EndBattle();  
        
        ++TutorialState.CombatEncountersCompleted;
    }
    
    /// \brief Horde mode - end wave
    public void EndHordeWave()
    {
        int goldEarned = BsGame.Instance.GameplaySettings.EarnedGoldSettings.HordeGoldBase;

        if (BsHordeModeSceneController.InstanceExists && null != BsHordeModeSceneController.Instance.CombatController)
        {
            BsHordeModeSceneController hordeScene = BsHordeModeSceneController.Instance;
            BsHordeCombatController hordeController = hordeScene.CombatController;
            HordeModeMetrics hordeMetrics = hordeScene.Metrics;

            goldEarned += (int) (hordeController.HordeSettings.scoreGoldScale * hordeMetrics.GetMetricCurrentWaveValue(HordeModeMetrics.MetricTypes.Score));
        }

        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.CombatMetrics.OnEndCombat();
        }

        combinedMetrics.EndBattle();
        AddGold(goldEarned, true);
    }
    
    /// \brief Add item to inventory that can be used in a future combat encounter.
    /// 
    /// \param itemType Type of item to add to inventory.
    public void AddItem(InventoryItem.InventoryItemType itemType)
    {
        serializableStats.itemInventory[(int)itemType].InventoryCount++;
    }

    /// \brief Adds an item to inventory in addition to purchasing it with either gold or spirit stones (via IAP)
    /// given a store info object, and whether the purchase is free or expected to be purchased.
    /// 
    /// \param itemInfo Store information for the item to buy.
    /// \param free Flag indicating whether or not the purchase is free (i.e. no money needed to add item to inventory)
    public void BuyItem(StoreItemInfoInv itemInfo, bool free)
    {
        if (!free)
        {
            UseCurrency(itemInfo.CostCurrency, itemInfo.Cost);  
            TutorialState.ThingsBought += 1;
            if( worldState.statsBookmark != null && worldState.statsBookmark.IsValid )
            {
                if (worldState.statsBookmark.itemInventory[(int)itemInfo.Type].Unlocked)
                {
                    if (itemInfo.CostCurrency == BsIAP.Gold)
                    {
                        worldState.statsBookmark.gold -= itemInfo.Cost;
                    }
                    else if (itemInfo.CostCurrency == BsIAP.SpiritStone)
                    {
                        worldState.statsBookmark.spiritStones -= itemInfo.Cost;
                    }
                }
            }
        }
        
        AddItem(itemInfo.Type);

        if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid && worldState.statsBookmark.itemInventory[(int)itemInfo.Type].Unlocked)
        {
            worldState.statsBookmark.itemInventory[(int)itemInfo.Type].InventoryCount++;
        }
    }
    
    /// \brief Uses an item, with the requisite effects, from current inventory.
    /// 
    /// \param itemType Type of item to use from inventory.
    /// \return Whether or not the item was successfully used.
    public bool UseItem(InventoryItem.InventoryItemType itemType)
    {
        PlayerController player = PlayerController.Instance;
        InventoryItem.ItemSerializableData invItem = serializableStats.itemInventory[(int)itemType];
        
        if (player.isAlive && invItem.InventoryCount > 0 && InventoryItem.UseItem(itemType, player))
        {
            invItem.InventoryCount--;
            serializableStats.itemInventory[(int)itemType] = invItem;  // Necessary to write back!
            
            CombinedMetrics.IncrementMetric("UseAnyItem");
            CombinedMetrics.IncrementMetric("Use" + Enum.GetName(typeof(InventoryItem.InventoryItemType), itemType));
            
            return true;
        }
        
        return false;
    }

    /// \brief Determine if a given item type is unlocked (and has had a recent challenge written) - is allowed to be purchased.
    /// 
    /// \param itemType Type of item to check on.
    /// \return Whether or not it is unlocked.
    public bool IsItemUnlocked(InventoryItem.InventoryItemType itemType)
    {
        bool unlocked = serializableStats.itemInventory[(int)itemType].Unlocked;

        if (unlocked || BsStoreItemManager.InventoryItemsDictionary == null)
        {
            return true;
        }

        if (!BsStoreItemManager.InventoryItemsDictionary.ContainsKey(itemType))
        {
            unlocked = true;
        }
        else
        {
            StoreItemInfoInv itemInfo = BsStoreItemManager.InventoryItemsDictionary[itemType];

            if (itemInfo == null || itemInfo.Challenge == null ||
                !CombinedMetrics.MetricExists(itemInfo.Challenge.MetricKey))
            {
                if (itemInfo != null && itemInfo.Challenge != null)
                {
                    if (!CombinedMetrics.MetricExists(itemInfo.Challenge.MetricKey))
                    {
                        Debug.LogError("PlayerStats - Challenge for item '" + itemInfo.Name + "' references non-existent MetricKey: '" + itemInfo.Challenge.MetricKey + "'");
                    }
                }

                unlocked = true;
            }
            else if (itemInfo.Challenge != null && CombinedMetrics.MetricExists(itemInfo.Challenge.MetricKey))
            {
                CombinedMetrics.SetMetricTracked(itemInfo.Challenge.MetricKey, true);
            }
        }

        serializableStats.itemInventory[(int) itemType].Unlocked = unlocked;

        return unlocked;
    }

    /// \brief Ignore challenges, and make all items unlocked for purchase (but not owned).
    public void UnlockAllItems()
    {
        foreach (InventoryItem.ItemSerializableData item in serializableStats.itemInventory)
        {
            UnlockItem(item.ItemType, true);
        }
    }

    /// \brief Unlock an item type by buying - via gold or spirit stones - an unlock fee. 
    /// 
    /// \param itemType Item Type to unlock for purchase. 
    /// \param free Flag indicating whether or not the purchase is free.
    /// \param fromChallenge Flag indicating whether or not this was unlocked via a challenge.
    /// \param awardSingleFree Single copy of the technique expendable type gets awarded.
    /// \return Whether or not the transaction succeeded.
    public bool UnlockItem(InventoryItem.InventoryItemType itemType, bool free, bool fromChallenge = false, bool awardSingleFree = true)
    {
        if (IsItemUnlocked(itemType))
        {
            // cannot unlock twice
            return false;
        }

        StoreItemInfoInv itemInfo = BsStoreItemManager.InventoryItemsDictionary[itemType];
        if (!free && !CanAfford(itemInfo.UnlockCostCurrency, itemInfo.CurrentUnlockCost))
        {
            return false;
        }

        if (!free)
        {
            UseCurrency(itemInfo.UnlockCostCurrency, itemInfo.CurrentUnlockCost);
            TutorialState.ThingsBought += 1;
        }

        if (!free || !fromChallenge)
        {
            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                worldState.statsBookmark.itemInventory[(int)itemInfo.Type].Unlocked = true;
                
                if (!free && itemInfo.UnlockCostCurrency == BsIAP.Gold)
                {
                    worldState.statsBookmark.gold -= itemInfo.CurrentUnlockCost;
                }
                else if (!free && itemInfo.UnlockCostCurrency == BsIAP.SpiritStone)
                {
                    worldState.statsBookmark.spiritStones -= itemInfo.CurrentUnlockCost;
                }
            }
        }
        
        serializableStats.itemInventory[(int)itemType].Unlocked = true;
        CombinedMetrics.SetMetricTracked(itemInfo.Challenge.MetricKey, false);
        CombinedMetrics.WatchMetric(itemInfo.Challenge.MetricKey);

        if (awardSingleFree)
        {
            AddItem(itemType);
        }
        
        return true;
    }
    
    /// \brief Determines if a given item type can be used (i.e. is unlocked for play)
    /// 
    /// \param itemType Type of item to do a check on.
    /// \return Whether or not the item type can be used.
    public bool CanUseItem(InventoryItem.InventoryItemType itemType, bool ignoreCount = false)
    {
        PlayerController player = PlayerController.Instance;
        InventoryItem.ItemSerializableData invItem = serializableStats.itemInventory[(int)itemType];
        if (ignoreCount || invItem.InventoryCount > 0) 
        {
            if (InventoryItem.TestItem(itemType, player))
            {
                return true;
            }
        }
        
        return false;
    }

    /// \brief Ensures all barrier indices are valid.
    /// 
    /// When adding in new chapters (i.e. any new barrier), and new barriers, must add more spaces for insertion here.
    /// \param barrierId Index of barrier to check and size.
    private void EnsureShardCapacity(int barrierId)
    {
        if (barrierId >= worldState.demonShardsCollected.Length)
        {
            // expand (such as for future chapter)
            int oldLength = worldState.demonShardsCollected.Length;
            int[] temp = new Int32[barrierId + 1];
            Array.Copy( worldState.demonShardsCollected, temp, oldLength );
            worldState.demonShardsCollected = temp;
            for (int index = oldLength; index <= barrierId; index++)
            {
                worldState.demonShardsCollected[index] = 0;
            }
        }
    }
    
    /// \brief Checks if a given Demon Shard number is collected.
    /// 
    /// \param barrierId Barrier for shard.
    /// \param shardId Shard to check is collected.
    /// \return Flag indicating whether given shard has been collected.
    public bool IsShardCollected(int barrierId, int shardId)
    {
        EnsureShardCapacity(barrierId);
        return SyberioBitSet.IsSet(worldState.demonShardsCollected[barrierId], shardId);
    }
    
    /// \brief Get total number of collected Deomm Shards (for a given barrier).
    /// 
    /// If the appropriate cheat is entered, the result will revert as if player had collected ALL shards.
    /// \param barrierId ID of Barrier to get total collected shards for.
    /// \return Total number of collected shards for a given barrier.
    public int GetShardsCollected(int barrierId)
    {
        EnsureShardCapacity(barrierId);
        if (SyberioGame.InstanceExists && BsGame.Instance.allShards )
        {
            return Int32.MaxValue;
        }
        return worldState.demonShardsCollected[barrierId];
    }

    /// \brief Get the number of shards collected (    in total) for a barrier.
    /// 
    /// \param barrierId Number of barrier to get shards collected in count for.  
    /// \return Count of collected shards for a given barrier.
    public int GetShardsCollectedCount(int barrierId)
    {
        EnsureShardCapacity(barrierId);
        return SyberioBitSet.CountSetBits(
            worldState.demonShardsCollected[barrierId]
        );
    }
    
    /// \brief Find out in ALL of the chapters at any difficulty, how many unused shards the player has.
    /// 
    /// \return Total number of unused demon shards for any chapter in any difficulty.
    public int GetUnusedShardsCount()
    {
        int rv = 0;
        for (int i = 0; i < 16; i++)
        {
            int collected = worldState.demonShardsCollected[i];
            if (collected > 0 && !SyberioBitSet.IsSet(worldState.barriersCompleted, i)) // if we have shards for a barrier and it isnt completed
            {
                rv += SyberioBitSet.CountSetBits(collected);
            }
        }
        return rv;
    }

    /// \brief Player has collected a shard, now mark of the given shard as collected for the barrier.
    /// 
    /// Also fires an event on shard collection.
    /// \param barrierId Id of barrier in which demon shard collected.
    /// \param shardId Id of the demon shard collected.
    public void SetShardCollected(int barrierId, int shardId)
    {
        EnsureShardCapacity(barrierId);
        int mask = worldState.demonShardsCollected[barrierId];
        SyberioBitSet.Set(ref mask, shardId);
        worldState.demonShardsCollected[barrierId] = mask;
        
        if (OnShardsOwnedChanged != null)
        {
            OnShardsOwnedChanged();
        }
    }
    
    /// \brief Find out if a given barrier has been completed.
    /// 
    /// \param barrierId Barrier to check if completed.
    /// \return Flag indicating whether barrier was completed.
    public bool IsBarrierCompleted(int barrierId)
    {
        return SyberioBitSet.IsSet(worldState.barriersCompleted, barrierId);
    }
    
    /// \brief Mark a given barrier as completed.
    /// 
    /// \param barrierId Id of barrier to mark as completed.
    public void SetBarrierCompleted(int barrierId)
    {
        SyberioBitSet.Set(ref worldState.barriersCompleted, barrierId);
        
        if (OnShardsOwnedChanged != null)
        {
            OnShardsOwnedChanged();
        }
    }
    
    /// \brief Add to the Kill count.
    public void AddKill()
    {
        serializableStats.kills += 1;
    }

    /// \brief Local version delegate for world state (paralleling pattern).
    private static bool WorldStateDataVersionDelegate<WorldStateData>(System.Version loadedVersion, WorldStateData worldStateData)
    {
        if (loadedVersion.ToString() != CurrentWorldStateVersion)
        {
            UnityEngine.Debug.LogWarning("Serialized file is saved with a different version. Everything should be OK, but if it is not check version inconsistencies");
        }
        
        return true;
    }

    /// \brief Local version delegate for savequeue (paralleling pattern).
    private static bool SaveQueueVersionDelegate<SaveQueue>(System.Version loadedVersion, SaveQueue saveQueue)
    {
        if (loadedVersion.ToString() != CurrentSaveQueueVersion)
        {
            UnityEngine.Debug.LogWarning("Serialized file is saved with a different version. Everything should be OK, but if it is not check version inconsistencies");
        }
        
        return true;
    }

    /// \brief Delegate for on validation complete of receipts by the CMS.
    public void OnValidationComplete(string purchaseData, string signature, SyberioCMSClient.ValidationResponse response)
    {
        SyberioCMSClient.ValidationResult result = response == null ? SyberioCMSClient.ValidationResult.Unknown : response.ValidationState;
        
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
            // Log a validation event
            string prodId = response == null || string.IsNullOrEmpty(response.ProductId) ? "Unknown" : response.ProductId;
            string orderId = response == null || string.IsNullOrEmpty(response.OrderId) ? "Unknown" : response.OrderId;
            BSAnalyticsAgent.Instance.LogEvent("Validated " + prodId, "IAP", "Validation", result.ToString(), new [,] {
                    { "prodId", prodId },
                    { "orderId", orderId }
                }
            );
            
            if (result == SyberioCMSClient.ValidationResult.Valid && response.FirstValid && !prodId.Equals("Unknown"))
            {
                StoreItemInfoIAP storeItem = BsStoreItemManager.GoldBundleItemsDictionary[prodId];
                if (null != storeItem)
                {
                    BSAnalyticsAgent.Instance.LogPurchaseEvent(storeItem.Cost, storeItem.Name);
                }
            }
        }
        
        // right now we have a mix match of sig/recipet as keys on different platforms
        string key = signature;
        
        switch ( result )
        {
            case SyberioCMSClient.ValidationResult.Valid:
                if (serializableStats.nonValidatedIapReceipts.ContainsKey(key))
                {
                    serializableStats.nonValidatedIapReceipts.Remove(key);
                }
                if (serializableStats.nonValidatedIapReceiptData.ContainsKey(key))
                {
                    serializableStats.nonValidatedIapReceiptData.Remove(key);
                }
                break;
                
            case SyberioCMSClient.ValidationResult.Unknown:
                if (serializableStats.nonValidatedIapReceipts.ContainsKey(key))
                {
                    DateTime firstAttempt = serializableStats.nonValidatedIapReceipts[key];
                    
                    TimeSpan elapsed = DateTime.Now.Subtract(firstAttempt);
                    if( elapsed > MaxUnverifiedIapTime && BsMessageDialog.InstanceExists )
                    {
                        string title = "Receipt validation";
                        BsMessageDialog.Instance.Show(
                            title, "#MESSAGE_RECEIPT_TIMEOUT#", BsMessageDialog.ButtonCombination.None, null, null, false
                        );
                    }
                }
                else
                {
                    serializableStats.nonValidatedIapReceipts[key] = DateTime.Now;
                    serializableStats.nonValidatedIapReceiptData[key] = purchaseData;
                }
                break;
                
            case SyberioCMSClient.ValidationResult.Invalid:
                IsHacked = true;
                if (SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists)
                {
                    SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.ReportHack();
                }
                break;
                
            default:
                break;
        }
    }

    /// \brief Invalid receipt to release anything with pause rules active (i.e. notification popup), and exit to menu.
    private void OnInvalidReceiptOk()
    {
        if (BsPauseMenu.InstanceExists && BsPauseMenu.Instance.IsVisible)
        {
            // Release pause rule from notification bar, the exit
            BsPauseMenu.Instance.OnTransitionComplete = BsPauseMenu.Instance.OnTransitionCompleteReturnToMenu;
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(BsPauseMenu.Instance, false);
        }
        else
        {
            BsGame.Instance.LoadLevel("MainMenu", true, true, true);
        }
    }
    
    /// \brief Clear all player data,  wipe cache, and re-initialize data.
    /// 
    /// Note this should not flush data on the device.
    public void ClearAllData()
    {
        // wipe cache
        isInitialized = false;
        
        if( serializableStats.isHacked )
        {
            reapplyHackFlag = true;
        }
        
        // reinitialize everything
        serializableStats = new SerializableData();
        worldState = new WorldStateData();
        StartCoroutine(Start());
    }
    
    /// \brief Add spirit fragments to the player's spirit stone count.
    /// 
    /// Check spirit stone count to make sure there are not more than a single stone (i.e. 3 fragments = 1 stone). If so, process conversion
    /// whereby there arent spirit fragments left.
    /// \param bool RecordForMetrics Flag whether or not to record this event for metric tracking. If not, then awarded fragments are considered
    /// to be an aftereffect of a metric so as not to create redundant metric calculations.
    public void AddSpiritFragment(bool RecordForMetrics)
    {
        int total = SpiritFragments + 1;
        while (total >= FragmentsPerSpiritStone)
        {
            SpiritStones += 1;

            total = total - FragmentsPerSpiritStone;

            if (worldState.statsBookmark != null && worldState.statsBookmark.IsValid)
            {
                worldState.statsBookmark.spiritStones += 1;
            }

            if (NotificationBar.InstanceExists)
            {
                NotificationBar.Instance.DisplayAssembly();
            }
        }

        serializableStats.spiritFragments = total;
        if( RecordForMetrics )
        {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetMetric(BSPlayerMetric.MetricType.SpiritFragmentsCollected).BattleValue += 1;
        }
    }
    
    /// \brief Unlock the arena for use
    /// 
    /// Also displays a message!
    public void UnlockArena()
    {
        // we only want to unlock the arena once
        if (!ArenaUnlocked)
        {
            ArenaUnlocked = true;
            if (BsMessageDialog.InstanceExists)
            {
                BsMessageDialog.Instance.Show("#MESSAGE_ARENA_UNLOCK#", BsMessageDialog.ButtonCombination.Ok, null, null, true);
            }
            
            Save(true);
        }
    }

    #region Functionality
    /// <remarks>
    /// Just a wrapper for List<SaveQueue.Purchase> for ease of making this class Serializable and ISyberioAsyncTask compatible
    /// </remarks>
    [Serializable]
    public class SaveQueue
    {
        public List<SaveQueue.Purchase> Purchases = new List<SaveQueue.Purchase>();

        public void Save()
        {
            BsGame.Instance.AsyncDiskQueue.EnqueueTask( new AsyncSave( this ) );
        }

        public void AddPurchase(BsIAP type, int amount, string purchaseData, string signature)
        {
            Purchase purchase = new Purchase();
            purchase.type = type;
            purchase.amount = amount;
            purchase.purchaseData = purchaseData;
            purchase.receipt = signature;
            Purchases.Add(purchase);
        }
        
        public class Purchase
        {
            public BsIAP type;
            public int amount;
            public string purchaseData;
            /// <remarks>
            /// Known to hold just the signature for Amazon
            /// </remarks>
            public string receipt = string.Empty;
        }

        private class AsyncSave : ISyberioAsyncTask
        {
            private byte[] dataBuffer;
            private string savePath;
            private System.Version version;
            private SyberioUtils.IOSettings ioSettings;
            private byte[] keyBytes;
            private bool isCheckpoint;

            private AsyncSave()
            {
            }

            public AsyncSave( SaveQueue saveQueue )
            {
                savePath = SaveQueuePath;
                version = new System.Version( CurrentSaveQueueVersion );
                ioSettings = BsGame.Instance.IOSettings;
                keyBytes = SyberioUtils.CombineArrays<byte>( SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData );
                keyBytes = SyberioUtils.CircularShiftLeft( keyBytes, SyberioUtils.DeviceIdBytes );
                dataBuffer = SyberioUtils.SerializeObjectToBuffer<SaveQueue>( saveQueue, ioSettings );
            }

            public SyberioAsyncTaskStatus Status
            {
                get;
                set;
            }

            public bool Process()
            {
                if( null == dataBuffer )
                {
                    return false;
                }

                bool result = SyberioUtils.SaveBufferToFile(
                    dataBuffer,
                    savePath,
                    ioSettings,
                    keyBytes,
                    version
                );
                dataBuffer = null;

                return result;
            }

            public void Complete()
            {
                if( Status == SyberioAsyncTaskStatus.Failed )
                {
                    Debug.LogError( "Failed to save currency queue" );
                }
            }
        } // AsyncSave
    }

    /// \brief This is a serializable data structure designed to hold any and all world state data for the current scene.
    /// 
    /// In general, this should be cleared when entering or leaving the scene.
    [Serializable]
    public class WorldStateData
    {
        /// \brief How many barriers are supported by the game (not new game+, but game in general).
        public const int SupportedBarriers = 16;

        /// \brief Health of the player (between 0 and 120).
        public float health = 0;
        
        /// \brief Spirit of the player (between 0 and SpiritBar.MaxSpirit).
        public float spirit = 0;
        
        /// \brief Demon shard quantities by spirit stones (collected in barriers).
        /// 
        /// Note that demon shards are collected via barrier boss, and then sold for spirit stones (less IAP penalty factor!)
        public int[] demonShardsCollected = new int[16]; 
        
        /// \brief Flag indicating which Barriers have been completed to indicate mostly which spirit stones are owned (sum total of its values).
        public int barriersCompleted = 0;
        
        /// \brief Bookmark for saving and restoring the state of the game at last check point.
        public StatsBookmark statsBookmark = new StatsBookmark();
    }
    
    /// \brief This is a serializable data structure that represents all data except game world data that is saved to file.
    /// 
    /// Used in preserving the state of a player's profile (gold, etc) during a save/load.
    [Serializable]
    public class SerializableData
    {
        /// \brief Current chapter the player is on.
        public BsChapters currentChapter = BsChapters.FirstChapter;
        
        /// \brief Browser-based smart phone games have last game scene name, should the user close the browser and lose their place.
        public string currentScene = String.Empty;
        
        /// \brief Maximum difficulty that any chapter for this player has been completed at.
        public BsDifficulties maxDifficultyCompleted = BsDifficulties.Count;
        
        /// \brief Difficulty that the player has at their current play through. Note that the player may have been at various difficulties when they started a game/replay/etc.
        public BsDifficulties difficulty = BsDifficulties.Easy;
        
        /// \brief Current count of jabs/shoves that have connected that factor into combo counter.
        public int streakMeter = 0;
        
        /// \brief Amount of gold in account.
        public int gold = InitialGold;

        /// \brief Amount of gold to be added into account once the challenge sequence has began.
        public int withheldGold = -1; // negative values imply currency is not being withheld

        /// \brief Amount of spirit stones to be added into account once the challenge sequence has began.
        public int withheldSpiritStones = -1; // negative values imply currency is not being withheld
        
        /// \brief Amount of spirit stones in possession.
        public int spiritStones = InitialSpiritStones;
        
        /// \brief Amount of spirit fragments in account.
        public int spiritFragments = InitialSpiritFragments;
        
        /// \brief Total number of spirit stones collected across all games (i.e. life time).
        public int lifteTimeSpiritStonesCollected = 0;
        
        /// \brief Life time total of score combining the overall, combat and style scores for chapter rankings.
        public float lifeTimeScoreEarned = 0;
        
        /// \brief Highest amount of gold collected at one given time (i.e. overseeing the account balance).
        public int peakGold = 0;
        
        /// \brief Difficulty that the peak gold amount was attained at (note that scores generally track per chapter as game progresses).
        public BsDifficulties peakGoldEarnedDifficulty = 0;
        
        /// \brief Highest amount of spirit stones collected at one given time (i.e. overseeing the account balance).
        public int peakSpiritStones = 0;
        
        /// \brief Difficulty that the peak spirit stones amount was attained at (note that scores generally track per chapter as game progresses).
        public BsDifficulties peakSpiritStonesCollectedDifficulty = 0;
        
        /// \brief Lifetime kills by player across all play games (i.e. life time).
        public int kills = 0;
        
        /// \brief Player quantity of the technique card type by reference to index (with deck or other metrics indicating the status of the technique)
        public BsTechnique.TechniqueSerializableData[] techniqueInventory = new BsTechnique.TechniqueSerializableData[0];

        /// \brief Player quantity of the item type by reference to index (with deck or other metrics indicating the status of the technique)
        public InventoryItem.ItemSerializableData[] itemInventory = new InventoryItem.ItemSerializableData[0];
        
        /// \brief Lifetime gold that has been earned by the player
        public int lifeTimeGoldEarned = InitialGold;

        /// \brief Unlocked level per upgrade type.
        public int[] upgradesUnlocked = new Int32[11];
        
        /// \brief Owned level per upgrade type.
        public int[] upgradesOwned = new Int32[11];

        public SyberioSerializableDictionary<string, EquipmentSerializableData> equipmentInventory = new SyberioSerializableDictionary<string, EquipmentSerializableData>();
        public SyberioSerializableDictionary<string, BsEquipmentItems> equippedItems = new SyberioSerializableDictionary<string, BsEquipmentItems>();
        
        /// \brief Tutorial mode enabled state.
        public BsTutorialManager.SerializableState tutorialState = new BsTutorialManager.SerializableState();

        /// \brief Flag determining whether the user has kept track of a valid life time play time.
        public bool isTimeRecording = false;
        
        /// \brief Time at which the recording began.
        public float timeStart = 0;

        /// \brief The combined error rating for the current chapter.
        public float currentPlayThroughTime = 0;

        /// \brief How much time has elapsed by the player.
        public float timeAccumulated = 0;
        
        /// \brief How much lifetime time has elapsed in the player's game (what's the most hours spent by a given user?)
        public float timeAccumulatedLifetime = 0;
        
        /// \brief Current score for the current difficulty.
        public float[][] currentScore = new float[6][];
        
        /// \brief Current combat rating for the current difficulty (in that chapter).
        public float[][] currentCombatRating = new float[6][];
        
        /// \brief Current style rating for the current difficulty (in that chapter).
        public float[][] currentStyleRating = new float[6][];
        
        /// \brief Current completion time for the current difficulty (in that chapter).
        public float[][] currentCompletionTime = new float[6][];

        /// \brief Current gold earned for the current difficulty (in that chapter).
        public float[][] currentGoldEarned = new float[6][];

        /// \brief Current spirit stones collected for the current difficulty (in that chapter).
        public float[][] currentSpiritStonesCollected = new float[6][];

        /// \brief Current spirit fragments collected for the current difficulty (in that chapter).
        public float[][] currentFragmentsCollected = new float[6][];

        /// \brief Best score for the given difficulty.
        public float[][] bestScore = new float[6][];
        
        /// \brief Best score for the given difficulty.
        public float[][] bestCombatRating = new float[6][];
        
        /// \brief Best style rating for the given difficulty.
        public float[][] bestStyleRating = new float[6][];
        
        /// \brief Best completion time for the given difficulty.
        public float[][] bestCompletionTime = new float[6][];

        /// \brief Best gold earnings for any playthrough of the given chapter and difficulty.
        public float[][] bestGoldEarned = new float[6][];

        /// \brief Best spirit stones earnings for any playthrough of the given chapter and difficulty.
        public float[][] bestSpiritStonesCollected = new float[6][];

        /// \brief Best spirit stone earnings for any playthrough of the given chapter and difficulty.
        public float[][] bestFragmentsCollected = new float[6][];

        /// \brief Best difficulty for a given chapter.
        public BsDifficulties[] bestScoreDifficulty = new BsDifficulties[6];
        
        /// \brief Shortest time play through per chapter/difficulty pairing
        public float[][] shortestTime = new float[6][];
        
        /// \brief Fastest play though (e.g. shortest time) across any and all chapters and difficulties
        public float shortestPlaytThroughTime = float.PositiveInfinity;
        
        /// \brief Chapters unlocked per difficulty.
        public BsChapters[] highestUnlockedChapters = new BsChapters[4];
        
        /// \brief Item controller state - used for adjusting cinematic backgrounds per screen aspect/resolution.
        public SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings> itemControllerStateSettings = new SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings>();
        
        /// \brief Item controller state for all four difficulties - used for adjusting cinematic backgrounds per screen aspect/resolution.
        public SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings>[] itemControllerStateSettingsPerDifficulty = new SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings>[4];
        
        /// \brief Flag indicating whether or not the camera is flipped in this game.
        public bool cameraFlipped = InitialCameraFlipped;
        
        /// \brief Flag indiciating whether or not the player is using 'Easy of control' (two handed controls)
        public bool twoHandControls = InitialTwoHandControls;
        
        /// \brief Flag representing the player has bypassed the grind of upgrading.
        public bool fullPower = true;
        
        /// \brief Flag indicating whether or not techniques are allowed for chapter victory.
        public bool techsEnabled = false;

        public bool arenaUnlocked = false;

        /// \brief Metric data from the arena mode
        public float[] arenaMetricData;

        /// \brief Flag indicating whether captions should be turned on.
        public bool subtitlesEnabled = false;
        
        /// \brief Flag indicating whether someone is playing the game (versus ended, and just has main menu to navigate).
        public bool gameInProgress = true;

        /// \brief Camera sensitivity value.
        public float camSensitivity = 0.5f;
        
        /// \brief Flag indicating whether or not the player has seen the cinematic for a new difficulty.
        public bool newDifficulty = false;
        
        /// \brief Flag indicating whether or not the daemon shots are active and running (i.e. player cannot spawn until timer runs out).
        public bool deathClockTicking = false;
        
        /// \brief Seconds remaining on the clock until being respawned (e.g. at last checkpoint saved).
        public float deathClockTimeRemaining = 0;
        
        /// \brief Flag indicating whether or not the player has hacked their game from the server.
        public bool isHacked = false;
        
        /// \brief Version string to indicate build the game was created with, for posterity and testing.
        public string createdGameVersion = null;
        
        /// \brief Version string to indicate the last version of the build for most recent save state.
        public string lastSavedGameVersion = null;

        /// \brief Option that dictates whether or not the navigation arrow will be on by default
        public bool wantsNavArrow = true;

        ///< device_unique, non-transmitted option for storm antispecial effect, disabled per request.
        public bool useStormEffects = StormController.AllowStormEffects;

        /// \brief camera y invert setting
        public bool camInvertY = false;

        /// \brief purchase receipts that we haven't been able to get validated yet.
        /// key is the IAP purchase receipt, value is time we started trying to validate the message, not known currency type or amount
        public SyberioSerializableDictionary<string, DateTime> nonValidatedIapReceipts = new SyberioSerializableDictionary<string, DateTime>();
        
        /// \brief Maps the purchase data for a given signature of a non-validated IAP purchase.
        public SyberioSerializableDictionary<string, string> nonValidatedIapReceiptData = new SyberioSerializableDictionary<string, string>();

        /// <summary>
        /// Constructor solely for subscript mapping :(.
        /// </summary>
        public SerializableData()
        {
            useStormEffects = StormController.AllowStormEffects;

            for (var index = 0; index < 6; index++)
            {
                currentScore[index] = new float[4];
                bestScore[index] = new float[4];
                shortestTime[index] = new float[4];
                currentCombatRating[index] = new float[4];
                currentStyleRating[index] = new float[4];
                currentCompletionTime[index] = new float[4];
                currentGoldEarned[index] = new float[4];
                currentSpiritStonesCollected[index] = new float[4];
                currentFragmentsCollected[index] = new float[4];
                bestCombatRating[index] = new float[4];
                bestStyleRating[index] = new float[4];
                bestCompletionTime[index] = new float[4];
                bestGoldEarned[index] = new float[4];
                bestSpiritStonesCollected[index] = new float[4];
                bestFragmentsCollected[index] = new float[4];
                for (int difficultyIndex = 0; difficultyIndex < 4; difficultyIndex++)
                {
                    currentScore[index][difficultyIndex] = 0;
                    bestScore[index][difficultyIndex] = 0;
                    shortestTime[index][difficultyIndex] = Mathf.Infinity;
                    currentCombatRating[index][difficultyIndex] = 0;
                    bestCombatRating[index][difficultyIndex] = 0;
                    currentGoldEarned[index][difficultyIndex] = 0;
                    bestGoldEarned[index][difficultyIndex] = 0;
                    currentSpiritStonesCollected[index][difficultyIndex] = 0;
                    bestSpiritStonesCollected[index][difficultyIndex] = 0;
                    currentSpiritStonesCollected[index][difficultyIndex] = 0;
                    bestFragmentsCollected[index][difficultyIndex] = 0;
                    currentStyleRating[index][difficultyIndex] = 0;
                    bestStyleRating[index][difficultyIndex] = 0;
                    currentCompletionTime[index][difficultyIndex] = Mathf.Infinity;
                    bestCompletionTime[index][difficultyIndex] = Mathf.Infinity;
                }
            }

            highestUnlockedChapters = new BsChapters[4];
            itemControllerStateSettingsPerDifficulty = new SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings>[4];
            for (int index = 0; index < 4; ++index)
            {
                itemControllerStateSettingsPerDifficulty[index] = new SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings>();
            }
        }

        /// <summary>
        /// Convenience method to get the best play through score for a focus of most helpful for leaderboard post.
        /// If someone has not played all chapters (as most will not), then they do not have a lb0eligible score.
        /// </summary>
        /// <param name="difficulty">BsDifficulties. The focused difficulty.</param>
        /// <returns>Float. Total all chapters.</returns>
        public float GetBestPlayThroughScore(BsDifficulties difficulty)
        {
            var totalScore = 0f;
            for( int i = 0; i < 6; ++i )
            {
                if( bestScore[i][(int)difficulty] != 0 )
                {
                    totalScore += bestScore[i][(int)difficulty];
                }
                else
                {
                    return 0f; // must have all chapters successfully beat to qualify
                }
            }
            return totalScore;
        }
        
        /// <summary>
        /// Convenience method to get the play through time score for a focus of most helpful for leaderboard post.
        /// If someone has not played all chapters (as most will not), then they do not have a lb0eligible score.
        /// </summary>
        /// <param name="difficulty">BsDifficulties. The focused difficulty.</param>
        /// <returns>Float. Total all chapters.</returns>
        public float GetShortestPlayThroughTime(BsDifficulties difficulty)
        {
            float shortestTimeForChapter = 0f;
            for( int i = 0; i < 6; ++i )
            {
                if( bestScore[i][(int)difficulty] != 0 )
                {
                    shortestTimeForChapter += shortestTime[i][(int)difficulty];
                }
                else
                {
                    return float.PositiveInfinity; // must have all chapters successfully beat to qualify
                }
            }
            return shortestTimeForChapter;
        }
    }

    /// \brief Holds data that can be used to reset player state.
    /// 
    /// Does not hold all player data like name, level, etc, but does hold any data that may need to be restored when the player loses their last life in a save spot.
    [Serializable]
    public class StatsBookmark
    {
        public int gold;
        public int spiritStones;
        public BsTechnique.TechniqueSerializableData[] techniqueInventory;
        public InventoryItem.ItemSerializableData[] itemInventory;
        public SyberioSerializableDictionary<string, EquipmentSerializableData> equipmentInventory;
        public int[] upgradesUnlocked = new Int32[11];
        
        public int[] upgradesOwned = new Int32[11];
        public SyberioSerializableDictionary<string,int> challengeMetrics = new SyberioSerializableDictionary<string, int>();

        public StatsBookmark()
        {
            IsValid = false;
            
            techniqueInventory = new BsTechnique.TechniqueSerializableData[12];
            for (int index = 0; index < 12; index++)
            {
                techniqueInventory[index] = new BsTechnique.TechniqueSerializableData();
            }
            
            itemInventory = new InventoryItem.ItemSerializableData[16];
            for (int index = 0; index < 16; index++)
            {
                InventoryItem.InventoryItemType type = (InventoryItem.InventoryItemType)index;
                itemInventory[index] = new InventoryItem.ItemSerializableData();
                itemInventory[index].ItemType = type;
            }
            
            equipmentInventory = new SyberioSerializableDictionary<string, EquipmentSerializableData>();

            // Changes to enumerations cause crap if the arrays are NOT re-initialized.
            upgradesUnlocked = new Int32[11];
            upgradesOwned = new Int32[11];

            for (int index = 0; index < upgradesOwned.Length; ++index)
            {
                upgradesUnlocked[index] = 0;
                upgradesOwned[index] = 0;
            }
        }
        
        public StatsBookmark(SerializableData content, BsCombinedPlayerMetric.SerializableData metrics)
            : this()
        {
            Generate(content, metrics);
        }

        public void Generate(SerializableData content, BsCombinedPlayerMetric.SerializableData metrics)
        {
            gold = content.gold;
            spiritStones = content.spiritStones;

            for (int i = 0; i < 12; ++i) 
            {
                content.techniqueInventory[i].CopyTo(techniqueInventory[i]);
            }
            for (int i = 0; i < 16; ++i)
            {
                content.itemInventory[i].CopyTo(itemInventory[i]);
            }

            for (int index = 0; index < upgradesOwned.Length; ++index)
            {
                upgradesUnlocked[index] = content.upgradesUnlocked[index];
                upgradesOwned[index] = content.upgradesOwned[index];
            }

            equipmentInventory.Clear();
            foreach(KeyValuePair<string, EquipmentSerializableData> kvp in content.equipmentInventory)
            {
                equipmentInventory.Add(kvp.Key, kvp.Value.Clone());
            }

            challengeMetrics.Clear();
            foreach (KeyValuePair<string, int> kvp in metrics.challengeMetrics)
            {
                challengeMetrics.Add(kvp.Key, kvp.Value);
            }

            IsValid = true;
        }

        public bool Restore(ref SerializableData content, ref BsCombinedPlayerMetric.SerializableData metrics)
        {
            if (!IsValid)
            {
                return false;
            }

            content.gold = gold;
            content.spiritStones = spiritStones;

            for (int i = 0; i < 12; ++i)
            {
                techniqueInventory[i].CopyTo(content.techniqueInventory[i]);
            }
            for (int i = 0; i < 16; ++i)
            {
                itemInventory[i].CopyTo(content.itemInventory[i]);
            }
            
            for (int index = 0; index < upgradesOwned.Length; ++index)
            {
                content.upgradesUnlocked[index] = upgradesUnlocked[index];
                content.upgradesOwned[index] = upgradesOwned[index];
            }
            
            var tempInventory = content.equipmentInventory;
            content.equipmentInventory = equipmentInventory;
            equipmentInventory = tempInventory;
            
            var tempMetrics = metrics.challengeMetrics;
            metrics.challengeMetrics = challengeMetrics;
            challengeMetrics = tempMetrics;

            IsValid = false;
            return true;
        }

        public void Invalidate()
        {
            IsValid = false;
            challengeMetrics.Clear();
        }

        public bool IsValid
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Task to post the latest BSPlayerStats to disk async
    /// </summary>
    private class AsyncSave : ISyberioAsyncTask
    {
        private byte[] dataBuffer;
        private byte[] worldStateBuffer;
        private string savePath;
        private string backupSavePath;
        private string saveQueuePath;
        private string worldStatePath;
        private System.Version version;
        private System.Version worldStateVersion;
        private SyberioUtils.IOSettings ioSettings;
        private byte[] keyBytes;

        private AsyncSave()
        {

        }
        
        /// <summary>
        /// Construct an object to dump out the current BSPlayerStats immediately
        /// </summary>
        public AsyncSave(
            SerializableData playerStats, BsCombinedPlayerMetric combinedMetrics, 
            WorldStateData worldState )
        {
            savePath = SavePath;
            backupSavePath = BackupSavePath;
            saveQueuePath = SaveQueuePath;
            worldStatePath = WorldStateSavePath;
            version = new System.Version( CurrentPlayerStatsVersion );
            worldStateVersion = new System.Version( CurrentWorldStateVersion );
            ioSettings = BsGame.Instance.IOSettings;
            keyBytes = SyberioUtils.CombineArrays<byte>( SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData );
            keyBytes = SyberioUtils.CircularShiftLeft( keyBytes, SyberioUtils.DeviceIdBytes );
            dataBuffer = null;
            worldStateBuffer = null;
            using( System.IO.MemoryStream stream = new System.IO.MemoryStream() )
            {
                using( JsonWriter writer = new JsonWriter( stream, SyberioUtils.DefaultJsonWriterSettings ) )
                {
                    writer.Write( playerStats );
                    combinedMetrics.SerializeToJsonWriter( writer );
                    if( SyberioAudioManager.InstanceExists )
                    {
                        SyberioAudioManager.Instance.SerializeToJsonWriter( writer );
                    }
                    if( BsMessageDialog.InstanceExists )
                    {
                        BsMessageDialog.Instance.SerializeToJsonWriter( writer );
                    }
                    if( SyberioPostFXManager.InstanceExists )
                    {
                        SyberioPostFXManager.Instance.SerializeToJsonWriter( writer );
                    }
                    if( SyberioLocalizationManager.InstanceExists )
                    {
                        SyberioLocalizationManager.Instance.SerializeToJsonWriter( writer );
                    }

                    writer.TextWriter.Flush();
                    dataBuffer = stream.ToArray();
                }
            }

            if( null != worldState ) // in arena mode we wont save this
            {
                worldStateBuffer = SyberioUtils.SerializeObjectToBuffer<WorldStateData>( worldState, ioSettings );
            }
            else
            {
                worldStateBuffer = null;
            }
        }

        /// <summary>
        /// Get/Set the status of this task
        /// </summary>
        public SyberioAsyncTaskStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// Process the task
        /// - Create the save directory, or back up the existing save
        /// - Write the meta file and the player stats buffer
        /// - Delete the save queue
        /// - Write the world state buffer
        /// </summary>
        public bool Process()
        {
            if( null == dataBuffer )
            {
                return false;
            }

            string saveDir = Path.GetDirectoryName( savePath );
            if( !Directory.Exists( saveDir ) )
            {
                Directory.CreateDirectory( saveDir );
            }
            else if( File.Exists( savePath ) )
            {
                SyberioUtils.CopyFileAndMeta( savePath, backupSavePath, true );
            }

            if( !SyberioUtils.SaveMetaForFile( savePath, ioSettings, version ) )
            {
                return false;
            }

            bool result = SyberioUtils.SaveBufferToFile( dataBuffer, savePath, ioSettings, keyBytes, version );
            dataBuffer = null;

            if( File.Exists( saveQueuePath ) )
            {
                File.Delete( saveQueuePath );
            }

            saveDir = Path.GetDirectoryName( worldStatePath );
            if( !Directory.Exists( saveDir ) )
            {
                Directory.CreateDirectory( saveDir );
            }
            if( null != worldStateBuffer )
            {
                result = result && SyberioUtils.SaveBufferToFile( worldStateBuffer, worldStatePath, ioSettings, keyBytes, worldStateVersion );
                worldStateBuffer = null;
            }

            return result;
        }

        /// <summary>
        /// Frame after processing done, use this phase to synchreonize the state of the object
        /// </summary>
        public void Complete()
        {
            if (Status == SyberioAsyncTaskStatus.Failed)
            {
                Debug.LogError("Failed to save player stats");
            }
        }
    } // AsyncSave task
    #endregion
}
