using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Find the global reward settings and load it so that it can be provided to the scoring bar, or other classes that need it.
/// </summary>
public class HordeModeRewardManager : MonoBehaviour {
    public class HordeModeRewardGlobalSettings {
        /// <summary>
        /// Minimum amount of gold we want to give player per wave
        /// </summary>
        public float MinGoldRewardPerWave = 500f;
        /// <summary>
        /// Minimum amount of fragments we want to give player per wave
        /// </summary>
        public float MinFragmentsRewardPerWave = 0.8f;
        /// <summary>
        /// Minimum amount of score we want to give player per wave
        /// </summary>
        public float MinScoreRewardPerWave = 5000;

        /// <summary>
        /// Round our gold values to multiples of this number
        /// </summary>
        public int GoldFloorInterval = 100;
        /// <summary>
        /// Round our score values to multiples of this number
        /// </summary>
        public int ScoreFloorInterval = 50;

        public HMRGoldSettings GoldRewardSettings;
        public HMRSpiritSetings StoneRewardSettings;
        public HordeModeRewardSettings ItemRewardSettings;
        public HordeModeRewardSettings ThreeItemRewardSettings;
        public HordeModeRewardSettings TechRewardSettings;
        public HMRUnlockSettings UnlockSettings;
    }
    public class HordeModeRewardSettings {
        /// <summary>
        /// Bonus gold given every wave
        /// </summary>
        public float BonusGoldPerWave;
        /// <summary>
        /// Min possible bonus range for the gold per wave. 
        /// </summary>
        public float BonusGoldPerWaveRandomMin;
        /// <summary>
        /// Max possible bonus range for the gold per wave
        /// </summary>
        public float BonusGoldPerWaveRandomMax;

        /// <summary>
        /// Bonus spirit shards given every wave
        /// </summary>
        public float BonusFragmentsPerWave;
        /// <summary>
        /// Min possible bonus range for the spirit shards per wave. 
        /// </summary>
        public float BonusFragmentsPerWaveRandomMin;
        /// <summary>
        /// Max possible bonus range for the spirit shards per wave
        /// </summary>
        public float BonusFragmentsPerWaveRandomMax;

        /// <summary>
        /// Bonus score given each wave
        /// </summary>
        public float BonusScorePerWave;
        /// <summary>
        /// Min possible bonus range for the score per wave. 
        /// </summary>
        public float BonusScorePerWaveRandomMin;
        /// <summary>
        /// Max possible bonus range for the score per wave
        /// </summary>
        public float BonusScorePerWaveRandomMax;

        /// <summary>
        /// How much less likely we are to select this reward per wave (positive number means rewards get more and more likely with every wave we play)
        /// </summary>
        public int WeightPerWave;

        /// <summary>
        /// Name of this reward
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// Description of this reward
        /// </summary>
        public string Description = string.Empty;

        /// <summary>
        /// Chance this reward will appear
        /// </summary>
        public int Weight = 10;
        /// <summary>
        /// Min weight we can ever get
        /// </summary>
        public int MinWeight = -1;
        /// <summary>
        /// Max weight we can ever get
        /// </summary>
        public int MaxWeight = -1;
    }
    public class HMRGoldSettings : HordeModeRewardSettings {
        /// <summary>
        /// Rate at which fragments will be awarded as gold instead (how many gold are in a fragment)
        /// </summary>
        public int FragmentExchangeRate = 100;
    }
    public class HMRSpiritSetings : HordeModeRewardSettings {
        /// <summary>
        /// Rate at which gold will be awarded as fragments instead (how many gold are in a fragment)
        /// </summary>
        public int FragmentExchangeRate = 500;
    }
    public class HMRUnlockSettings : HMRGoldSettings {
        /// <summary>
        /// Gold on top of the wave rewards we are willing to award to unlock
        /// </summary>
        public int ExtraUnlockGold = 400;
    }
    /// <summary>
    /// Base class for defining a reward
    /// </summary>
    public abstract class HordeModeReward : System.IComparable<HordeModeReward> {
        protected HordeModeRewardGlobalSettings GlobalSettings;
        protected HordeModeRewardSettings RewardSettings;
        protected int WaveNumber;

        /// <summary>
        /// Name of this reward
        /// </summary>
        public virtual string Name { get { return SyberioLocalizationManager.SLocalizeString(RewardSettings.Name); } }
        /// <summary>
        /// Description of this reward
        /// </summary>
        public virtual string Description { get { return SyberioLocalizationManager.SLocalizeString(RewardSettings.Description); } }
        
        /// <summary>
        /// Chance this reward will be presented
        /// </summary>
        public virtual int Weight { get {
            // Weight grows linearly with the wave. With Weight 10, WeightPerWave 2 and wave 5 this
            // gives 10 + 2*5 = 20 before clamping.
            int refinedWeight = RewardSettings.Weight + RewardSettings.WeightPerWave * WaveNumber;
            // A MinWeight or MaxWeight of zero or below (the default is -1) switches that bound
            // off, so unclamped weights can reach zero or go negative.
            if (RewardSettings.MinWeight > 0) refinedWeight = Mathf.Max(refinedWeight, RewardSettings.MinWeight);
            // The max clamp runs after the min clamp, so when MinWeight is above MaxWeight the
            // result is MaxWeight.
            if (RewardSettings.MaxWeight > 0) refinedWeight = Mathf.Min(refinedWeight, RewardSettings.MaxWeight);
            return refinedWeight;
        } }
        /// <summary>
        /// How much gold is granted as reward
        /// </summary>
        public virtual int GoldReward { get { return Mathf.FloorToInt(RawGoldValue / GlobalSettings.GoldFloorInterval) * GlobalSettings.GoldFloorInterval; } }
        /// <summary>
        /// How many spirit shards we will be granted as reward
        /// </summary>
        public virtual int FragmentReward {
            get {
                // Shard counts above 3 are rounded down to a multiple of 3, and counts of 3 or
                // below are kept as they are. For example 7.9 gives 7, which becomes 6, while 2.5
                // gives 2.
                int flooredValue = Mathf.FloorToInt(RawFragmentValue);
                if (flooredValue > 3) return (flooredValue / 3) * 3;
                return flooredValue;
            }
        }
        /// <summary>
        /// Extra points granted for this reward
        /// </summary>
        public int ScoreReward { get { return Mathf.FloorToInt(RawExtraScore / GlobalSettings.ScoreFloorInterval) * GlobalSettings.ScoreFloorInterval; } }

        /// <summary>
        /// The raw value of gold that this reward grants
        /// </summary>
        public virtual float RawGoldValue { get; set; }
        /// <summary>
        /// The raw value of spirit shards that this reward grants
        /// </summary>
        public virtual float RawFragmentValue { get; set; }
        /// <summary>
        /// The raw value of extra points gained
        /// </summary>
        public virtual float RawExtraScore { get; set; }

        private Texture2D CachedImage = null;
        /// <summary>
        /// Image displayed for this reward
        /// </summary>
        public virtual Texture2D Image { get { if (CachedImage == null) CachedImage = GetImageForReward(); return CachedImage; } }

        /// <summary>
        /// What to return for our image if we don't have a cached one
        /// </summary>
        /// <returns>Image representing our reward</returns>
        protected abstract Texture2D GetImageForReward();

        public HordeModeReward(HordeModeRewardGlobalSettings globalSettings, HordeModeRewardSettings mySettings) {
            GlobalSettings = globalSettings;
            RewardSettings = mySettings;
        }

        /// <summary>
        /// Award the player the reward
        /// </summary>
        /// <returns>Score reward</returns>
        public virtual int Award() {
            // Without a BSPlayerStats instance, gold and shards are skipped, but the score is
            // still returned.
            if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
                SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddGold(GoldReward, true);
                // Shards are added one at a time, so FragmentReward controls how many
                // AddSpiritFragment calls are made.
                for(int i = 0; i < FragmentReward; i++) SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddSpiritFragment(false);
            }
            return ScoreReward;
        }

        /// <summary>
        /// Prepare with our calcuations for this reward for a selected wave 
        /// </summary>
        /// <param name="waveNumber">Wave number this is preparing for</param>
        public virtual void PrepareForWave(int waveNumber) {
            WaveNumber = waveNumber; //Based on this calculation logic, the wave here is the one the player just played (or next, whichever is selected)
            // Each of the three values scales with the wave number, including the random part.
            // With a minimum of 500, a bonus of 100, a random roll of 50 and wave 3, gold is
            // (500+100+50)*3 = 1950.
            RawGoldValue = GlobalSettings.MinGoldRewardPerWave * WaveNumber + RewardSettings.BonusGoldPerWave * WaveNumber + Random.Range(RewardSettings.BonusGoldPerWaveRandomMin, RewardSettings.BonusGoldPerWaveRandomMax) * WaveNumber;
            RawFragmentValue = GlobalSettings.MinFragmentsRewardPerWave * WaveNumber + RewardSettings.BonusFragmentsPerWave * WaveNumber + Random.Range(RewardSettings.BonusFragmentsPerWaveRandomMin, RewardSettings.BonusFragmentsPerWaveRandomMax) * WaveNumber;
            RawExtraScore = GlobalSettings.MinScoreRewardPerWave * WaveNumber + RewardSettings.BonusScorePerWave * WaveNumber + Random.Range(RewardSettings.BonusScorePerWaveRandomMin, RewardSettings.BonusScorePerWaveRandomMax) * WaveNumber;
        }

        /// <summary>
        /// This lets this object be sortable.  This will end up giving us a sorted list of most likely to least likely.
        /// Higher weight comes first, and so would be earlier in the list
        /// </summary>
        public int CompareTo(HordeModeReward B) { return B.Weight.CompareTo(Weight); }
    }
    /// <summary>
    /// Granting gold
    /// </summary>
    public class HMRGold : HordeModeReward {
        public HMRGold(HordeModeRewardGlobalSettings globalSettings, HMRGoldSettings mySettings) : base(globalSettings, mySettings) { }

        /// <summary>
        /// Raw spirit shards we are allowed to award
        /// </summary>
        public override float RawFragmentValue { get { return 0; } }
        /// <summary>
        /// Raw gold we will award.  Add to that the spirit shards that would cost us in gold
        /// </summary>
        public override float RawGoldValue { get { return ((HMRGoldSettings)RewardSettings != null) ? base.RawGoldValue + base.RawFragmentValue * ((HMRGoldSettings)RewardSettings).FragmentExchangeRate : base.RawGoldValue; } }

        protected override Texture2D GetImageForReward() {
            return Resources.Load(SyberioUtils.GetAssetPathForIdealQuality(@"NotificationBar/General/Gold")) as Texture2D;
        }
    }
    /// <summary>
    /// Granting spirit shards
    /// </summary>
    public class HMRSpirit : HordeModeReward {
        public HMRSpirit(HordeModeRewardGlobalSettings globalSettings, HMRSpiritSetings mySettings) : base(globalSettings, mySettings) {}

        /// <summary>
        /// Raw spirit shards we will awards
        /// </summary>
        public override float RawFragmentValue { get { return ((HMRSpiritSetings)RewardSettings != null) ? base.RawFragmentValue + base.RawGoldValue / ((HMRSpiritSetings)RewardSettings).FragmentExchangeRate : base.RawFragmentValue; } }
        /// <summary>
        /// Raw gold we are allowed to award
        /// </summary>
        public override float RawGoldValue { get { return 0; } }

        protected override Texture2D GetImageForReward() {
            return Resources.Load(SyberioUtils.GetAssetPathForIdealQuality(@"NotificationBar/General/BlueShard")) as Texture2D;
        }
    }
    /// <summary>
    /// Inventory item grant
    /// </summary>
    public class HMRFreeItem : HordeModeReward {
        protected StoreItemInfoInv Item;

        public HMRFreeItem(HordeModeRewardGlobalSettings globalSettings, HordeModeRewardSettings mySettings) : base(globalSettings, mySettings) { }

        /// <summary>
        /// Base.Description is used as a format string, and slot {0} receives the item name. Item
        /// must have been set by PrepareForWave before this is read.
        /// </summary>
        public override string Description { get { return string.Format(base.Description, Item.DisplayableName); } }

        /// <summary>
        /// Chance it will be presented. But, if we couldn't find an item to award as a reward, Just prevent it from being an option    
        /// </summary>
        public override int Weight { get { return Item == null ? 0 : base.Weight; } }

        /// <summary>
        /// Buy the selected item and add it to our inventory
        /// </summary>
        /// <returns></returns>
        public override int Award() { 
            // The item purchase is separate from base.Award. Base.Award still adds gold and shards
            // as well as returning the score.
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuyItem(Item, true);
            return base.Award();
        }

        /// <summary>
        /// Find a random inventory item to award
        /// </summary>
        /// <param name="waveNumber"></param>
        public override void PrepareForWave(int waveNumber) {
            base.PrepareForWave(waveNumber);
            
            //Find a reward item
            int itemWeight = 0;
            List<StoreItemInfoInv> itemSelection = new List<StoreItemInfoInv>();
            // Only unlocked items bought with gold are eligible. Each one is weighted by its gold
            // cost, so more expensive items are picked more often.
            foreach (StoreItemInfoInv item in BsStoreItemManager.InventoryItems) { //Let's just try to find an inventory item able to be purchased
                if (item.Unlocked && item.CostCurrency == BsIAP.Gold) {
                    itemSelection.Add(item);
                    itemWeight += item.Cost;
                }
            }
            
            // If nothing is eligible, Item keeps whatever was picked for an earlier wave.
            if (itemSelection.Count > 0) {
                // Random.Range with ints excludes the upper bound, so the roll is in 0 to
                // itemWeight-1.
                int weightedSelection = Random.Range(0, itemWeight);
                int index = 0;
                Item = itemSelection[index];
                // This walks the list, subtracting each cost, until the remaining roll fits within
                // the current item's cost.
                while (Item != null && weightedSelection > Item.Cost) {
                    index++;
                    weightedSelection -= Item.Cost;

                    if (index < itemSelection.Count) Item = itemSelection[index];
                    else {
                        Item = null;
                        Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
                    }
                }
            }
        }

        protected override Texture2D GetImageForReward() { return Item != null ? Item.UITexture : null; }
    }
    /// <summary>
    /// Inventory item grant
    /// </summary>
    public class HMRMultipleFreeItem : HMRFreeItem {
        public HMRMultipleFreeItem(HordeModeRewardGlobalSettings globalSettings, HordeModeRewardSettings mySettings) : base(globalSettings, mySettings) { }

        /// <summary>
        /// Buy the selected item and add it to our inventory
        /// </summary>
        /// <returns></returns>
        public override int Award() { 
            // The item is bought twice here, and a third purchase happens inside base.Award
            // through HMRFreeItem.Award.
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuyItem(Item, true);
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuyItem(Item, true);
            return base.Award();
        }
    }
    /// <summary>
    /// Tech upgrading grant
    /// </summary>
    public class HMRFreeTech : HordeModeReward {
        protected StoreItemInfoTech Tech;

        /// <summary>
        /// Chance it will be presented. But, if we couldn't find an item to award as a reward, Just prevent it from being an option
        /// </summary>
        public override int Weight { get { return Tech == null ? 0 : base.Weight; } }

        public HMRFreeTech(HordeModeRewardGlobalSettings globalSettings, HordeModeRewardSettings mySettings) : base(globalSettings, mySettings) { }

        public override string Description { get { return string.Format(base.Description, Tech.DisplayableName); } }

        /// <summary>
        /// Buy the tech/module and install it.
        /// </summary>
        /// <returns></returns>
        public override int Award() {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuySingleTechnique(Tech, true);
            return base.Award();
        }

        /// <summary>
        /// Identify a random tech point for our settings
        /// </summary>
        /// <param name="waveNumber"></param>
        public override void PrepareForWave(int waveNumber) {
            base.PrepareForWave(waveNumber);

            //Find a reward item
            int upgradeWeight = 0;
            List<StoreItemInfoTech> upgradeSelection = new List<StoreItemInfoTech>();
            // Tech is chosen the same way as items in HMRFreeItem: among unlocked, gold-priced
            // tech, with each weighted by its cost.
            foreach (StoreItemInfoTech upgrade in BsStoreItemManager.TechItems) { //Let's just try to find a tech upgrade able to be purchased
                if (upgrade.Unlocked && upgrade.CostCurrency == BsIAP.Gold) {
                    upgradeSelection.Add(upgrade);
                    upgradeWeight += upgrade.Cost;
                }
            }

            if (upgradeSelection.Count > 0) {
                int weightedSelection = Random.Range(0, upgradeWeight);
                int index = 0;
                Tech = upgradeSelection[index];
                while (Tech != null && weightedSelection > Tech.Cost) {
                    index++;
                    weightedSelection -= Tech.Cost;

                    if (index < upgradeSelection.Count) Tech = upgradeSelection[index];
                    else {
                        Tech = null;
                        Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
                    }
                }
            }
        }

        protected override Texture2D GetImageForReward() { return Tech != null ? Tech.UITexture : null; }
    }
    /// <summary>
    /// Unlock an item from the shop (not from your level)
    /// </summary>
    public class HMRUnlock : HMRGold {
        protected StoreItemInfo Item;

        /// <summary>
        /// Not gold, we are using a free unlock as our reward instead
        /// </summary>
        public override float RawGoldValue { get { return 0; } }
        /// <summary>
        /// This uses Item.Name, not DisplayableName. Item must not be null when this is read.
        /// </summary>
        public override string Description { get { return string.Format(base.Description, Item.Name); } }

        /// <summary>
        /// Chance to award the player, but item needs to be located first.
        /// </summary>
        public override int Weight { get { return Item == null ? 0 : base.Weight; } }

        public HMRUnlock(HordeModeRewardGlobalSettings globalSettings, HMRUnlockSettings mySettings) : base(globalSettings, mySettings) { }

        /// <summary>
        /// Player unlocks the item
        /// </summary>
        /// <returns></returns>
        public override int Award() {
            // The unlock happens first. Base.Award then still adds any shards and returns the
            // score.
            Item.Unlock(true);
            return base.Award();
        }

        /// <summary>
        /// Compile list of available items for this current wave and pick one
        /// </summary>
        /// <param name="waveNumber"></param>
        public override void PrepareForWave(int waveNumber) {
            base.PrepareForWave(waveNumber);
            HMRUnlockSettings mySettings = RewardSettings as HMRUnlockSettings;
            // Item is cleared before each search, so when no candidate is found the weight becomes
            // 0 and this reward cannot be offered.
            Item = null;

            if (mySettings != null) {
                List<StoreItemInfo> itemsToUnlock = new List<StoreItemInfo>();
                foreach (StoreItemInfoInv item in BsStoreItemManager.InventoryItems) {
                    // An item qualifies only if its unlock cost is strictly below the wave gold
                    // plus ExtraUnlockGold. With 1950 + 400, a cost of exactly 2350 is excluded.
                    if (!item.Unlocked && item.UnlockCostCurrency == BsIAP.Gold && item.UnlockCost < base.RawGoldValue + mySettings.ExtraUnlockGold) itemsToUnlock.Add(item);
                }
                foreach (StoreItemInfoUpgrade item in BsStoreItemManager.UpgradeItems) {
                    if (!item.Unlocked && item.UnlockCostCurrency == BsIAP.Gold && item.UnlockCost < base.RawGoldValue + mySettings.ExtraUnlockGold) itemsToUnlock.Add(item);
                }
                foreach (StoreItemInfoTech item in BsStoreItemManager.TechItems) {
                    if (!item.Unlocked && item.UnlockCostCurrency == BsIAP.Gold && item.UnlockCost < base.RawGoldValue + mySettings.ExtraUnlockGold) itemsToUnlock.Add(item);
                }

                // All affordable locked items have equal chance, whichever list they come from.
                if (itemsToUnlock.Count > 0) Item = itemsToUnlock[Random.Range(0, itemsToUnlock.Count)];
            }
        }

        protected override Texture2D GetImageForReward() { return Item != null ? Item.UITexture : null; }
    }

    /// <summary>
    /// The reward we are offering the player if they pick one
    /// </summary>
    public HordeModeReward CurrentReward { get; protected set; }
    /// <summary>
    /// The reward the player has unlocked if they don't pick the reward now
    /// </summary>
    public HordeModeReward NextReward { get; protected set; }
    /// <summary>
    /// Last reward picked by the player
    /// </summary>
    public HordeModeReward LastSelectedReward { get; set; }

    /// <summary>
    /// int.MinValue means nothing has been prepared yet, so the next call always counts as a new
    /// start.
    /// </summary>
    private int LastPreparedWaveNumber = int.MinValue;
    /// <summary>
    /// The current list and the next list hold separate reward objects, because each object stores
    /// the state for the wave it was prepared for.
    /// </summary>
    private List<HordeModeReward> currentPotentialRewards, nextPotentialRewards; //Pre-initialized set of possible rewards and the current weight value of everything in them
    private int currentPotentialRewardSum, nextPotentialRewardSum;
    private HordeModeRewardGlobalSettings _settings;
    private HordeModeRewardGlobalSettings Settings { get {
        if (_settings == null && BsGame.CanUseCMS) {
            // The settings are read from CMS only when it can be used. Otherwise they stay null,
            // and Start will fail when it reads Settings fields.
            _settings = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<HordeModeRewardGlobalSettings>(@"Settings", "hordeRewardSettings.txt", @"Settings/hordeRewardSettings", SyberioUtils.IOSettings.Json);
        }
        return _settings;
    } }

    /// <summary>
    /// Prepare our sets of potential rewards
    /// </summary>
	public void Start() {
        currentPotentialRewards = new List<HordeModeReward>();
        nextPotentialRewards = new List<HordeModeReward>();
        
        currentPotentialRewards.Add(new HMRGold(Settings, Settings.GoldRewardSettings));
        nextPotentialRewards.Add(new HMRGold(Settings, Settings.GoldRewardSettings));
        currentPotentialRewards.Add(new HMRSpirit(Settings, Settings.StoneRewardSettings));
        nextPotentialRewards.Add(new HMRSpirit(Settings, Settings.StoneRewardSettings));

        currentPotentialRewards.Add(new HMRFreeItem(Settings, Settings.ItemRewardSettings));
        nextPotentialRewards.Add(new HMRFreeItem(Settings, Settings.ItemRewardSettings));
        currentPotentialRewards.Add(new HMRMultipleFreeItem(Settings, Settings.ThreeItemRewardSettings));
        nextPotentialRewards.Add(new HMRMultipleFreeItem(Settings, Settings.ThreeItemRewardSettings));
        currentPotentialRewards.Add(new HMRFreeTech(Settings, Settings.TechRewardSettings));
        nextPotentialRewards.Add(new HMRFreeTech(Settings, Settings.TechRewardSettings));
        currentPotentialRewards.Add(new HMRUnlock(Settings, Settings.UnlockSettings));
        nextPotentialRewards.Add(new HMRUnlock(Settings, Settings.UnlockSettings));
    }

    /// <summary>
    /// Prepare for a new go at hordemode
    /// </summary>
    public void ResetForNewSession() {
        // Resetting to int.MinValue makes the next UpdateForWaveNumber rebuild both rewards from
        // scratch.
        LastPreparedWaveNumber = int.MinValue;
        CurrentReward = null;
        NextReward = null;
    }

    /// <summary>
    /// Update our calculations to pontetially reward the player for surviving this wave
    /// </summary>
    /// <param name="waveNum"></param>
    public void UpdateForWaveNumber(int waveNum) {
        bool shiftNext = false, hasChangeFromLast = false;
        // This is the wave directly after the last prepared one. The prepared next reward becomes
        // the current one, and the old current list is reused for the new next wave.
        if (LastPreparedWaveNumber == waveNum - 1) {
            //We surviving a wave, shift our rewards
            List<HordeModeReward> newNextList = currentPotentialRewards; //Recycle our lists
            currentPotentialRewards = nextPotentialRewards;
            // The sum must move together with its list, because SelectPotentialFromList depends on
            // it matching the weights.
            currentPotentialRewardSum = nextPotentialRewardSum;
            CurrentReward = NextReward;
            nextPotentialRewards = newNextList;
            shiftNext = true; //We want to prepare a new reward
        }
        else if (LastPreparedWaveNumber != waveNum) {
            //Prepare our rewards from scratch
            shiftNext = true;
            // The current reward is only rebuilt for waves above 0. For wave 0 or below,
            // CurrentReward keeps its previous value.
            hasChangeFromLast = waveNum > 0;
        }
        //Otherwise, if the wave stayed the same, don't change anything, since they would get different results each time

        LastPreparedWaveNumber = waveNum; //We are preparing for this

        if (hasChangeFromLast) {
            currentPotentialRewardSum = 0;
            for (int i = 0; i < currentPotentialRewards.Count; i++) {
                HordeModeReward potential = currentPotentialRewards[i];
                potential.PrepareForWave(waveNum);
                // Rewards with non-positive weight are left out of the sum, but they stay in the
                // list.
                if (potential.Weight > 0) currentPotentialRewardSum += potential.Weight;
            }
            // Sorting puts the heaviest rewards first, so the selection walk usually stops early.
            currentPotentialRewards.Sort();
            CurrentReward = SelectPotentialFromList(currentPotentialRewards, currentPotentialRewardSum);
        }

        if (shiftNext) {
            nextPotentialRewardSum = 0;
            for (int i = 0; i < nextPotentialRewards.Count; i++) {
                HordeModeReward potential = nextPotentialRewards[i];
                // The next list is always prepared for one wave ahead of waveNum.
                potential.PrepareForWave(waveNum + 1);
                if (potential.Weight > 0) nextPotentialRewardSum += potential.Weight;
            }
            nextPotentialRewards.Sort();
            NextReward = SelectPotentialFromList(nextPotentialRewards, nextPotentialRewardSum);
        }
    }

    /// <summary>
    /// Select a reward from a given list
    /// </summary>
    /// <param name="list">List to pick from</param>
    /// <param name="weightSum">Value of all items in the preselected sorted list</param>
    /// <returns></returns>
    private HordeModeReward SelectPotentialFromList(List<HordeModeReward> list, int weightSum) {
        HordeModeReward selectedReward = null;
        if (list.Count > 0) {
            // An empty sum of 0 makes the roll 0, and the first entry is returned.
            int weightedSelection = Random.Range(0, weightSum);
            int index = 0;
            selectedReward = list[index];
            // The comparison uses greater-than, so a roll equal to an entry's weight selects that
            // entry. Entries with weight 0 or below subtract nothing and are stepped over.
            while (selectedReward != null && weightedSelection > selectedReward.Weight) {
                index++;
                weightedSelection -= selectedReward.Weight;

                if (index < list.Count) selectedReward = list[index];
                else {
                    selectedReward = null;
                    Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
                }
            }
        }
        return selectedReward;
    }
}
