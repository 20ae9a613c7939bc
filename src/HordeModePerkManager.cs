/*
 * Builds a set of horde-mode perks and offers a random choice of them each wave. Start creates one
 * perk object per settings entry loaded from the CMS, and ResetForNewSession clears them for a new
 * run. Each wave, UpdateForWave first passes the wave number to every perk, then splits the
 * selectable ones into paid and free pools and draws from each by weight. Every perk works out its
 * price, rush price and weight from its settings, its level and the wave. Apply charges gold or
 * spirit stones, raises the level and runs the subclass's OnApply. The combat perks attach one
 * ActorEffect to the player, and that effect reads the perk's current level each time it acts.
 * Invest feeds back into pricing by setting the manager's CostModifier, which every perk's Cost
 * reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HordeModePerkManager : MonoBehaviour
{
    #region Abstract Perk Class
    /// <summary>
    /// Keeps each perk's level, wave and applied state and derives price, weight, name and
    /// description from them. Subclasses must supply OnApply and may override the formatting, Cost,
    /// Weight or Reset. Callers must call SetupForWave for the current wave before they read Cost,
    /// RushCost, Weight or CanSelect.
    /// </summary>
    public abstract class HordeModePerk : System.IComparable<HordeModePerk>
    {
        protected HordeModePerkSettings PerkSettings;
        protected HordeModePerkGlobalSettings GlobalSettings;
        /// <summary>
        /// Captured once, when the perk is built. If no scene controller exists at that moment,
        /// Cost always uses a modifier of 1 and Invest's OnApply has no effect.
        /// </summary>
        protected HordeModePerkManager PerkManager;
        /// <summary>
        /// Set by SetupForWave and cleared by Reset. It feeds the wave terms of Cost, RushCost and
        /// Weight.
        /// </summary>
        protected int WaveNumber;
        /// <summary>
        /// Filled on first access to Image and kept across Reset.
        /// </summary>
        private Texture2D CachedImage;

        public HordeModePerk(HordeModePerkSettings Settings, HordeModePerkGlobalSettings GlobalSettings)
        {
            this.PerkSettings = Settings;
            this.GlobalSettings = GlobalSettings;

            this.PerkManager = BsHordeModeSceneController.InstanceExists ? BsHordeModeSceneController.Instance.PerkManager : null;
        }
        #region Properties
        /// <summary>
        /// Zero means the perk is not owned. Only Apply raises it and only Reset clears it.
        /// </summary>
        public int Level
        {
            get;
            protected set;
        }
        public int MaxLevel
        {
            get { return PerkSettings.MaxLevel; }
        }
        public virtual int Cost
        {
            get 
            {
                float priceModifier = PerkManager != null ? PerkManager.CostModifier : 1.0f;
                // Price = modifier × (base + perLevel × Level + perWave × wave), truncated to int.
                // With base 100, perLevel 50, perWave 10, Level 2, wave 3 and modifier 0.8, that
                // gives 0.8 × 230 = 184.
                return (int)(priceModifier * (PerkSettings.GoldCost + PerkSettings.GoldCostPerLevel * Level + PerkSettings.GoldCostPerWave * WaveNumber)); 
            }
        }
        /// <summary>
        /// Unlike Cost, this ignores CostModifier, so Invest never discounts a rush. With RushCost
        /// 1, per-level 0 and per-wave 1 at wave 4, it gives 5.
        /// </summary>
        public virtual int RushCost
        {
            get { return PerkSettings.RushCost + PerkSettings.RushCostPerLevel * Level + PerkSettings.RushCostPerWave * WaveNumber; }
        }
        /// <summary>
        /// Set after the first successful Apply and cleared by Reset. CanSelect uses it only for
        /// OnceOff perks.
        /// </summary>
        public bool HasApplied
        {
            get;
            private set;
        }
        public virtual int Weight
        {
            get
            {
                // Clamps apply only when set above zero, so the default -1 leaves the weight
                // unbounded. A negative computed weight then stays negative and blocks selection
                // through CanSelect.
                int ret = PerkSettings.Weight + PerkSettings.WeightPerWave * WaveNumber + PerkSettings.WeightPerLevel * Level;

                if (PerkSettings.MinWeight > 0)
                    ret = Mathf.Max(ret, PerkSettings.MinWeight);

                // For example, 10 + 2 × wave 5 gives 20, and a MaxWeight of 15 then lowers it to
                // 15.
                if (PerkSettings.MaxWeight > 0)
                    ret = Mathf.Min(ret, PerkSettings.MaxWeight);

                return ret;
            }
        }
        public bool IsAttached
        {
            get { return Level > 0; }
        }
        public string Description
        {
            // This passes WaveNumber where the other descriptions pass a level, so subclasses
            // format their value for the wave number.
            get { return DescriptionForLevel(WaveNumber); }
        }
        public string MaxLevelDescription
        {
            get { return DescriptionForLevel(PerkSettings.MaxLevel); }
        }
        /// <summary>
        /// Subclasses format their values for the level this perk would reach after one more
        /// purchase.
        /// </summary>
        public string NextLevelDescription
        {
            get { return DescriptionForLevel(Level + 1); }
        }
        public string Name
        {
            get { return NameForLevel(Level); }
        }
        public string NextLevelName
        {
            get { return NameForLevel(Level + 1); }
        }
        public string MaxLevelName
        {
            // MaxLevel of zero or below means uncapped, so the level-1 name stands in.
            get { return MaxLevel > 0 ? NameForLevel(MaxLevel) : NameForLevel(1); }
        }
        /// <summary>
        /// This is a Resources-relative path, so the image must sit under a Resources folder at
        /// NotificationBar/Perk_Icons.
        /// </summary>
        public string ImagePath
        {
            get { return "NotificationBar/Perk_Icons/" + PerkSettings.ImageName; }
        }
        public virtual Texture2D Image
        {
            get 
            {
                // Only a successful load is kept. A missing or non-texture asset leaves the cache
                // null, so every access tries to load it again.
                if (CachedImage == null)
                {
                    CachedImage = Resources.Load(ImagePath) as Texture2D;
                }
                return CachedImage; 
            }
        }
        public string SoundName
        {
            get { return PerkSettings.SoundName; }
        }

        /// <summary>
        /// The parameter hides the Level property. A level of 3 gives the localized name followed
        /// by " +3", and levels of 1 or below give the plain name.
        /// </summary>
        protected virtual string NameForLevel(int Level)
        {
            if (Level > 1)
                return string.Format("{0} +{1}", SyberioLocalizationManager.SLocalizeString(PerkSettings.Name), Level);
            else
                return SyberioLocalizationManager.SLocalizeString(PerkSettings.Name);
        }
        /// <summary>
        /// Returns the localized template unchanged. Subclasses pass it to string.Format, so their
        /// values fill its {0} and {1} placeholders.
        /// </summary>
        protected virtual string DescriptionForLevel(int Level)
        {
            return SyberioLocalizationManager.SLocalizeString(PerkSettings.Description);
        }
        #endregion

        #region Core Logic

        /// <summary>
        /// Called by UpdateForWave for every perk before any selection test, so the wave terms in
        /// price and weight are current.
        /// </summary>
        public virtual void SetupForWave(int wave)
        {
            WaveNumber = wave;
        }

        public virtual bool CanSelect()
        {
            // A MaxLevel of zero or below means no level cap. OnceOff perks drop out after their
            // first purchase, and a perk with non-positive Weight is never offered.
            return ((PerkSettings.MaxLevel <= 0 || Level < PerkSettings.MaxLevel) && Weight > 0 && (!HasApplied || !PerkSettings.OnceOff));
        }

        /// <summary>
        /// Rush picks the currency: false checks Cost against gold, true checks RushCost against
        /// spirit stones.
        /// </summary>
        public virtual bool CanApply(bool Rush)
        {
            // Without a BSPlayerStats instance any selectable perk counts as affordable.
            if (CanSelect() && (!BSPlayerStats.InstanceExists || 
                (!Rush && Cost <= BSPlayerStats.Instance.Gold) || (Rush && RushCost <= BSPlayerStats.Instance.SpiritStones)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing if CanApply fails. Otherwise the order is: fix the price, change the level,
        /// fire the event, run OnApply, mark as applied, and charge the player.
        /// </summary>
        public void Apply(bool Rush)
        {
            if (CanApply(Rush))
            {
                // Charged at the price shown and checked, taken before the level changes.
                int price = Rush ? RushCost : Cost;
                // Rush jumps straight to MaxLevel. When MaxLevel is non-positive it sets Level to
                // that value, so IsAttached stays false and the levelled effects compute at that
                // level.
                if (Rush)
                    Level = PerkSettings.MaxLevel;
                else if (this.PerkSettings.MaxLevel > 0)
                    Level++;

                // Fires only for perks whose MaxLevel is exactly 5, at the moment they reach it,
                // whether by a normal purchase or a rush.
                if (SyberioEventPump.InstanceExists && PerkSettings.MaxLevel == 5 && Level == PerkSettings.MaxLevel)
                    SyberioEventPump.Instance.TriggerEvent("ArenaPerkMaxLv5", null, null, null, null, null); 

                // Runs after Level changes, so OnApply in Invest and Scrounger sees the new level.
                this.OnApply();

                HasApplied = true;

                // Stays true when there is no player stats instance or the price is zero or less.
                // Such purchases never mark the player as having taken paid perks.
                bool free = true;

                if (BSPlayerStats.InstanceExists)
                {
                    if (Rush)
                    {
                        BSPlayerStats.Instance.UseSpiritStones(price);
                        if (price > 0)
                            free = false;
                    }
                    else
                    {
                        BSPlayerStats.Instance.UseGold(price);
                        if (price > 0)
                            free = false;
                    }
                }

                if (!free)
                {
                    // Only a purchase that actually cost something sets this flag on the player's
                    // HordePlayerController.
                    HordePlayerController pCont = PlayerController.Instance.GetComponent<HordePlayerController>();
                    if (pCont != null)
                        pCont.hasTakenPaidPerks = true;
                }
            }
        }
        /// <summary>
        /// Clears state but keeps the cached image. Subclasses that change scene state override
        /// this and call it last.
        /// </summary>
        public virtual void Reset()
        {
            Level = 0;
            WaveNumber = 0;
            HasApplied = false;
        }
        #endregion

        /// <summary>
        /// Called on every successful Apply, level-ups included. Heal heals again and TimeTravel
        /// skips more waves on each purchase.
        /// </summary>
        public abstract void OnApply();

        public int CompareTo(HordeModePerk B)
        {
            // The comparison is reversed so that sorting puts heavier perks first.
            return B.Weight.CompareTo(this.Weight);
        }
    }
    #endregion

    #region Perks with Actor Effects
    /// <summary>
    /// Shares one lazily built ActorEffect of type T across the perk's whole lifetime. Subclasses
    /// only supply CreateActorEffect and the effect's behaviour.
    /// </summary>
    public abstract class HMPWithActorEffect<T> : HordeModePerk where T : ActorEffect
    {
        T effect;
        public HMPWithActorEffect(HordeModePerkSettings Settings, HordeModePerkGlobalSettings GlobalSettings)
            : base(Settings, GlobalSettings)
        {
        }

        protected abstract T CreateActorEffect();
        protected T Effect
        {
            get
            {
                // The effect is built once and reused, so Reset ends the same instance that
                // OnApply attached.
                if (effect == null)
                    effect = CreateActorEffect(); ;

                return effect;
            }
        }
        /// <summary>
        /// Holds the result of AttachNewEffect. When no player controller exists it stays false, so
        /// the next Apply tries to attach again.
        /// </summary>
        protected bool EffectApplied
        {
            get;
            private set;
        }

        public override void OnApply()
        {
            // Attaches only once. Later level-ups change behaviour because the effect reads
            // Perk.Level on every hit.
            if (!EffectApplied)
            {
                PlayerController ctrl = PlayerController.Instance;

                if (ctrl != null)
                {
                    EffectApplied = ctrl.AttachNewEffect(Effect);
                }
            }

        }
        /// <summary>
        /// Ends the effect only if it was attached, then clears the base state.
        /// </summary>
        public override void Reset()
        {
            if (EffectApplied && Effect != null)
                Effect.End();

            base.Reset();
        }
    }
    #endregion

    #region Instakills
    /// <summary>
    /// A hit of an allowed damage type on an allowed enemy can set the target's health to zero.
    /// Subclasses choose the damage types.
    /// </summary>
    public abstract class HMPInstakill : HMPWithActorEffect<HMPInstakill.HMPInstaKillEffect>
    {
        public HMPInstakill(HMPInstakillSettings Settings, HordeModePerkGlobalSettings GlobalSettings)
            : base(Settings, GlobalSettings)
        {
        }

        /// <summary>
        /// Computes numerator − numerator / Level + base, which rises toward numerator + base as
        /// Level grows. With numerator 0.2 and base 0.05, level 1 gives 0.05 and level 2 gives
        /// 0.15. Any other settings type gives 0.
        /// </summary>
        protected virtual float EffectChance(int Level)
        {
            return (PerkSettings is HMPInstakillSettings) ?
                ((HMPInstakillSettings)PerkSettings).InstaKillNumerator - ((HMPInstakillSettings)PerkSettings).InstaKillNumerator / Level + ((HMPInstakillSettings)PerkSettings).BaseInstakillChance :
                0.0f;

        }
        /// <summary>
        /// BossOnly allows only bosses and NoBosses allows only non-bosses, so setting both
        /// excludes every target. Any other settings type gives false.
        /// </summary>
        protected virtual bool IsValidEnemyType(ActorController actor)
        {
            return (PerkSettings is HMPInstakillSettings) ?
                (!((HMPInstakillSettings)PerkSettings).BossOnly || BsHordeModeSceneController.Instance.CombatController.IsActorBoss(actor)) &&
                (!((HMPInstakillSettings)PerkSettings).NoBosses || !BsHordeModeSceneController.Instance.CombatController.IsActorBoss(actor)) :
                false;
        }

        protected abstract bool IsValidDamageType(DamageType damageType);

        protected override HMPInstaKillEffect CreateActorEffect()
        {
            return new HMPInstaKillEffect(this);
        }


        /// <summary>
        /// A chance of 0.15 is shown as 15.
        /// </summary>
        protected override string DescriptionForLevel(int level)
        {
            return string.Format(base.DescriptionForLevel(level), EffectChance(level) * 100.0f);
        }

        public class HMPInstaKillEffect : ActorEffect
        {
            protected HMPInstakill Perk;

            public HMPInstaKillEffect(HMPInstakill Perk)
                : base(-1.0f)
            {
                this.Perk = Perk;
            }

            public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
            {
                ActorController targetCtrl = target.GetComponent<ActorController>();
                // Level > 0 keeps the effect idle after a Reset that leaves it attached.
                if (Perk.Level > 0 && targetCtrl != null && Perk.IsValidEnemyType(targetCtrl))
                {
                    // Zero and negative damage never trigger the roll.
                    if (Damage > 0.0f)
                    {
                        if (Perk.IsValidDamageType(damageType))
                        {
                            float effectChance = Perk.EffectChance(Perk.Level);
                            // Random.value is a float in [0, 1], so a chance of 0.15 fires on
                            // about 15% of valid hits.
                            if (UnityEngine.Random.value < effectChance)
                            {
                                SoundBank.Play(Perk.PerkSettings.SoundName);

                                // Health is zeroed before base damage is applied, and the original
                                // damage still passes through.
                                targetCtrl.CurHealth = 0.0f;
                            }
                        }
                    }
                }

                // The damage value goes on through the base effect whether or not the kill fired.
                return base.DealDamage(ctrl, Damage, damageType, target);
            }
        }
    }
    /// <summary>
    /// Uses the BladeInstakill settings entry and allows only the two melee damage types.
    /// </summary>
    public class HMPInstaKillBlade : HMPInstakill
    {
        public HMPInstaKillBlade(HordeModePerkGlobalSettings Settings)
            : base(Settings.BladeInstakill, Settings)
        {
        }

        protected override bool IsValidDamageType(DamageType damageType)
        {
            return damageType == DamageType.LightMelee || damageType == DamageType.HeavyMelee;
        }
    }
    /// <summary>
    /// Uses the GunInstakill settings entry and allows only the two ranged damage types.
    /// </summary>
    public class HMPInstaKillGun : HMPInstakill
    {
        public HMPInstaKillGun(HordeModePerkGlobalSettings Settings)
            : base(Settings.GunInstakill, Settings)
        {
        }

        protected override bool IsValidDamageType(DamageType damageType)
        {
            return damageType == DamageType.LightRanged || damageType == DamageType.HeavyRanged;
        }
    }
    #endregion

    #region Damage Buffs
    /// <summary>
    /// Raises outgoing damage with a multiplier plus a flat bonus, both growing with level.
    /// </summary>
    public class HMPDamageBuff : HMPWithActorEffect<HMPDamageBuff.HMPDamageBuffEffect>
    {
        public HMPDamageBuff(HordeModePerkGlobalSettings Settings)
            : base(Settings.DamageBuff, Settings)
        {
        }

        protected virtual float BuffMultiplier(int Level)
        {
            // A configured extra of 0.1 plus 0.05 per level gives ×1.2 at level 2, shown as 20.
            return 1.0f + ((PerkSettings is HMPDamageBuffSettings) ?
                (((HMPDamageBuffSettings)PerkSettings).BaseExtraDamageMultiplier + ((HMPDamageBuffSettings)PerkSettings).DamageMultiplierPerLevel * Level) :
                0.0f);
        }
        /// <summary>
        /// Computes base + perLevel × Level. For example, 2 + 1 × 3 gives 5 extra damage per hit at
        /// level 3.
        /// </summary>
        protected virtual float LinearBuff(int Level)
        {
            return (PerkSettings is HMPDamageBuffSettings) ?
                (((HMPDamageBuffSettings)PerkSettings).BaseExtraLinearDamage + ((HMPDamageBuffSettings)PerkSettings).LinearDamagePerLevel * Level) :
                1.0f;
        }

        protected override HMPDamageBuffEffect CreateActorEffect()
        {
            return new HMPDamageBuffEffect(this);
        }

        /// <summary>
        /// The multiplier is shown as a percentage gain, so ×1.2 appears as 20.
        /// </summary>
        protected override string DescriptionForLevel(int level)
        {
            return string.Format(base.DescriptionForLevel(level), (BuffMultiplier(level) - 1.0f) * 100.0f);
        }

        public class HMPDamageBuffEffect : ActorEffect
        {
            protected HMPDamageBuff Perk;

            public HMPDamageBuffEffect(HMPDamageBuff Perk)
                : base(-1.0f)
            {
                this.Perk = Perk;
            }

            /// <summary>
            /// Applies to every damage type. For example, a base result of 20 with ×1.2 and +5
            /// becomes 29.
            /// </summary>
            public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
            {
                float Dmg = base.DealDamage(ctrl, Damage, damageType, target);

                // The multiplier applies after any base adjustment, then the flat bonus is added
                // on top.
                Dmg = Dmg * Perk.BuffMultiplier(Perk.Level) + Perk.LinearBuff(Perk.Level);

                return Dmg;
            }
        }
    }

    /// <summary>
    /// Gives melee hits a chance to deal extra damage. The chance grows with level the same way as
    /// the instakill chance, while the crit size stays fixed.
    /// </summary>
    public class HMPBladeCrit : HMPWithActorEffect<HMPBladeCrit.HMPCritEffect>
    {
        public HMPBladeCrit(HordeModePerkGlobalSettings Settings)
            : base(Settings.BladeCritBuff, Settings)
        {
        }

        /// <summary>
        /// Computes numerator − numerator / Level + base. With numerator 0.3 and base 0.1, level 3
        /// gives 0.3 − 0.1 + 0.1 = 0.3.
        /// </summary>
        protected virtual float CritChance(int Level)
        {
            return (PerkSettings is HMPCritSettings) ?
                (((HMPCritSettings)PerkSettings).DamageChanceNumerator - ((HMPCritSettings)PerkSettings).DamageChanceNumerator / Level + ((HMPCritSettings)PerkSettings).DamageBaseChance) :
                0.0f;
        }

        protected override HMPCritEffect CreateActorEffect()
        {
            return new HMPCritEffect(this);
        }

        protected override string DescriptionForLevel(int level)
        {
            HMPCritSettings settings = PerkSettings as HMPCritSettings;
            // {0} is the crit chance and {1} is the extra damage, both as percentages.
            return string.Format(base.DescriptionForLevel(level), CritChance(level) * 100.0f, settings.DamageMultiplier * 100.0f);
        }

        public class HMPCritEffect : ActorEffect
        {
            protected HMPBladeCrit Perk;

            public HMPCritEffect(HMPBladeCrit Perk)
                : base(-1.0f)
            {
                this.Perk = Perk;
            }

            public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
            {
                HMPCritSettings Settings = Perk.PerkSettings as HMPCritSettings;

                // The base result comes first, so a crit multiplies whatever the base effect
                // returned.
                float Dmg = base.DealDamage(ctrl, Damage, damageType, target);

                if (Settings != null)
                {
                    // Only melee hits can crit, whatever the perk's settings say.
                    bool validDamageType = (damageType == DamageType.LightMelee || damageType == DamageType.HeavyMelee);

                    if (validDamageType)
                    {
                        float critChance = Perk.CritChance(Perk.Level);

                        if (UnityEngine.Random.value < critChance)
                        {
                            SoundBank.Play(Perk.PerkSettings.SoundName);

                            // DamageMultiplier is the extra fraction, so 0.5 makes a crit deal
                            // ×1.5.
                            Dmg *= (1.0f + Settings.DamageMultiplier);
                        }
                    }
                }


                return Dmg;
            }
        }
    }
    #endregion

    #region Spirit Regen
    /// <summary>
    /// Adds spirit over time to the player while the effect is attached.
    /// </summary>
    public class HMPSpiritRegen : HMPWithActorEffect<HMPSpiritRegen.HMPSpiritRegenEffect>
    {
        public HMPSpiritRegen(HordeModePerkGlobalSettings Settings)
            : base(Settings.SpiritRegen, Settings)
        {
        }

        /// <summary>
        /// The rate is in spirit per second, because the effect multiplies it by the frame delta.
        /// For example, 0.2 + 0.05 × 1 gives 0.25.
        /// </summary>
        protected virtual float RegenerationRate(int Level)
        {
            HMPSpiritRegenSettings Settings = PerkSettings as HMPSpiritRegenSettings;

            return Settings.RegenRate + Settings.RegenRatePerLevel * Level;
        }

        protected override HMPSpiritRegenEffect CreateActorEffect()
        {
            return new HMPSpiritRegenEffect(this);
        }

        protected override string DescriptionForLevel(int level)
        {
            // The description shows the reciprocal: a rate of 0.25 spirit per second displays as
            // 4.
            return string.Format(base.DescriptionForLevel(level), 1.0f / RegenerationRate(level));
        }

        public class HMPSpiritRegenEffect : ActorEffect
        {
            protected HMPSpiritRegen Perk;

            public HMPSpiritRegenEffect(HMPSpiritRegen Perk)
                : base(-1.0f)
            {
                this.Perk = Perk;
            }

            public override bool Update(ActorController ctrl)
            {
                PlayerController player = ctrl as PlayerController;
                // Regeneration pauses while a technique runs and stops at MaxSpirit, though one
                // tick can overshoot it.
                if (player != null && ctrl.CurSpirit < ctrl.MaxSpirit && player.CurrentTechnique == null)
                {
                    // Adds rate × frame time each update, so 0.25 per second over a 0.02 s frame
                    // adds 0.005.
                    ctrl.CurSpirit += Perk.RegenerationRate(Perk.Level) * SyberioGame.DeltaTime;
                }

                return base.Update(ctrl);
            }
        }
    }
    #endregion

    #region Technique Retaliation
    /// <summary>
    /// When the player is hit, a random unlocked technique may be cast for free and the hit
    /// cancelled.
    /// </summary>
    public class HMPTechniqueRetaliation : HMPWithActorEffect<HMPTechniqueRetaliation.HMPTechniqueRetaliationEffect>
    {
        public HMPTechniqueRetaliation(HordeModePerkGlobalSettings Settings)
            : base(Settings.TechRetaliation, Settings)
        {
        }

        protected virtual float EffectChance(int Level)
        {
            // Uses the same numerator − numerator / Level + base curve as the instakill and crit
            // chances.
            return (PerkSettings is HMPTechRetaliationSettings) ?
                (((HMPTechRetaliationSettings)PerkSettings).ChanceNumerator - ((HMPTechRetaliationSettings)PerkSettings).ChanceNumerator / Level + ((HMPTechRetaliationSettings)PerkSettings).BaseChance) :
                0.0f;
        }

        protected override HMPTechniqueRetaliationEffect CreateActorEffect()
        {
            return new HMPTechniqueRetaliationEffect(this);
        }


        protected override string DescriptionForLevel(int level)
        {
            return string.Format(base.DescriptionForLevel(level), EffectChance(level) * 100.0f);
        }

        public class HMPTechniqueRetaliationEffect : ActorEffect
        {
            protected HMPTechniqueRetaliation Perk;

            /// <summary>
            /// Technique types the effect may cast. It is filled in AttachEffect and is empty until
            /// the effect is attached.
            /// </summary>
            protected List<BsTechniques> UnlockedTechs;

            public HMPTechniqueRetaliationEffect(HMPTechniqueRetaliation Perk)
                : base(-1.0f)
            {
                this.Perk = Perk;

                UnlockedTechs = new List<BsTechniques>();
            }

            public override bool AttachEffect(ActorController ctrl)
            {
                // The technique pool is rebuilt on every attach, so unlocks made since the last
                // attach are picked up.
                UnlockedTechs.Clear();

                if (SyberioGame.InstanceExists && BsStoreItemManager.TechItems != null)
                {
                    for (int i = 0; i < BsStoreItemManager.TechItems.Length; i++)
                    {
                        StoreItemInfoTech tech = BsStoreItemManager.TechItems[i];

                        // In arena mode only techniques marked as available in the arena are
                        // added. Outside it every unlocked technique qualifies.
                        if (tech.Unlocked && (!BsGame.Instance.IsInArenaMode || tech.AvailableInArena))
                            UnlockedTechs.Add(tech.Type);
                    }
                }

                return base.AttachEffect(ctrl);
            }

            public override float TakeDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject source)
            {
                PlayerController player = ctrl as PlayerController;

                // Retaliation needs a player who is not already using a technique and not
                // blocking, enough spirit for the minimum technique cost, and at least one
                // technique in the pool. Otherwise the damage passes through unchanged.
                if (BSPlayerStats.InstanceExists && player != null && player.CurrentTechnique == null && !player.IsBlocking && player.CurSpirit >= BsGame.Instance.GameplaySettings.UpgradeSettings.TechniqueMinCastCost && UnlockedTechs.Count > 0)
                {
                    if (UnityEngine.Random.value < Perk.EffectChance(Perk.Level))
                    {
                        // The integer Random.Range excludes its upper bound, so every index from 0
                        // to Count − 1 can be drawn.
                        BsTechniques randomTech = UnlockedTechs[UnityEngine.Random.Range(0, UnlockedTechs.Count)];

                        // Pay for it
                        BSPlayerStats.Instance.TechniqueInventory[(int)randomTech].InventoryCount++;

                        SoundBank.Play(Perk.PerkSettings.SoundName);
                        player.UseTechnique(randomTech);

                        // It's all or nothing
                        return 0.0f;
                    }
                }

                // When the roll fails or the conditions are not met, the damage goes through the
                // base effect unchanged.
                return base.TakeDamage(ctrl, Damage, damageType, source);
            }
        }
    }
    #endregion

    #region Time Travel
    /// <summary>
    /// Has no lasting effect. Each purchase makes the combat controller prepare the next wave
    /// WavesToSkip times.
    /// </summary>
    public class HMPTimeTravel : HordeModePerk
    {
        public HMPTimeTravel(HMPTimeTravelSettings PerkSettings, HordeModePerkGlobalSettings Settings)
            : base(PerkSettings, Settings)
        {
        }

        public override void OnApply()
        {
            if (BsHordeModeSceneController.InstanceExists)
            {
                HMPTimeTravelSettings settings = PerkSettings as HMPTimeTravelSettings;

                // Each skip calls PrepareForNextWave once; a WavesToSkip of 0 skips nothing.
                for (int i = 0; i < settings.WavesToSkip; i++)
                    BsHordeModeSceneController.Instance.CombatController.PrepareForNextWave();
            }
        }
    }
    #endregion

    #region Armour
        /// <summary>
        /// Reduces incoming damage by a fraction that grows with level.
        /// </summary>
        public class HMPArmour : HMPWithActorEffect<HMPArmour.HMPArmourEffect>
        {
            public HMPArmour(HordeModePerkGlobalSettings Settings)
                : base(Settings.Armour, Settings)
            {
            }

            /// <summary>
            /// Computes base + perLevel × Level. With 0.1 + 0.05 × 2 = 0.2 it is shown as 20, and a
            /// 50-damage hit becomes 40.
            /// </summary>
            protected virtual float EffectMagnitude(int Level)
            {
                return (PerkSettings is HMPArmourSettings) ?
                (((HMPArmourSettings)PerkSettings).BaseDamageReduction + ((HMPArmourSettings)PerkSettings).DamageReductionPerLevel * Level) :
                0.0f;

            }

            protected override HMPArmourEffect CreateActorEffect()
            {
                return new HMPArmourEffect(this);
            }


            protected override string DescriptionForLevel(int level)
            {
                return string.Format(base.DescriptionForLevel(level), EffectMagnitude(level) * 100.0f);
            }

            public class HMPArmourEffect : ActorEffect
            {
                protected HMPArmour Perk;

                public HMPArmourEffect(HMPArmour Perk)
                    : base(-1.0f)
                {
                    this.Perk = Perk;
                }

                public override float TakeDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject source)
                {
                    // A reduction of 1 or more removes all damage, and values above 1 turn it
                    // negative.
                    Damage *= (1.0f - Perk.EffectMagnitude(Perk.Level));

                    return base.TakeDamage(ctrl, Damage, damageType, source);
                }
            }
        }
    #endregion

    #region Invest
    /// <summary>
    /// Lowers the price of every perk's Cost through the manager's shared CostModifier.
    /// </summary>
    public class HMPInvest : HordeModePerk
    {
        public HMPInvest(HMPInvestSettings PerkSettings, HordeModePerkGlobalSettings Settings)
            : base(PerkSettings, Settings)
        {
        }

        public override void OnApply()
        {
            if (PerkManager != null)
            {
                // This overwrites CostModifier rather than stacking it. PriceReductionBase 0.1
                // plus 0.05 per level at level 2 gives 0.8.
                PerkManager.CostModifier = 1.0f - GetValue(Level);
            }
        }
        /// <summary>
        /// Computes the price reduction as base + perLevel × level. Both OnApply and the
        /// description use it.
        /// </summary>
        public float GetValue(int ValeForLevel)
        {
            HMPInvestSettings settings = PerkSettings as HMPInvestSettings;
            return settings.PriceReductionBase + settings.PriceReductionPerLevel * ValeForLevel;
        }
        /// <summary>
        /// A reduction of 0.2 is shown as 20.
        /// </summary>
        protected override string DescriptionForLevel(int Level)
        {
            return string.Format(base.DescriptionForLevel(Level), (GetValue(Level) * 100.0f));
        }
    }
    #endregion

    #region Heal
    /// <summary>
    /// Adds HPToHeal to the player's health on every purchase. This code does no clamping, and
    /// there is no Reset override because nothing persists.
    /// </summary>
    public class HMPHeal : HordeModePerk
    {
        public HMPHeal(HMPHealSettings PerkSettings, HordeModePerkGlobalSettings Settings)
            : base(PerkSettings, Settings)
        {
        }
        public override void OnApply()
        {
            if (BSPlayerStats.InstanceExists)
            {
                HMPHealSettings settings = PerkSettings as HMPHealSettings;

                BSPlayerStats.Instance.Health += settings.HPToHeal;
            }
        }
    }
    #endregion
    #region Scrounger
    /// <summary>
    /// Raises the combat controller's blue star drop chance modifier according to level.
    /// </summary>
    public class HMPScrounger : HordeModePerk
    {
        public HMPScrounger(HMPScroungerSettings PerkSettings, HordeModePerkGlobalSettings Settings)
            : base(PerkSettings, Settings)
        {
        }

        protected override string DescriptionForLevel(int Level)
        {
            float curValue = GetValueForLevel(Level);

            // The description adds the scene's base drop chance, while OnApply sets only the
            // perk's own modifier.
            if (BsHordeModeSceneController.InstanceExists)
                curValue += BsHordeModeSceneController.Instance.CombatController.HordeSettings.BlueStarChance;

            return string.Format(base.DescriptionForLevel(Level), (curValue * 100.0f));
        }

        public override void OnApply()
        {
            if (BsHordeModeSceneController.InstanceExists)
            {
                // Each purchase overwrites the modifier with the value for the new level instead
                // of adding to it.
                BsHordeModeSceneController.Instance.CombatController.BlueStarDropChanceModifier = GetValueForLevel(Level);
            }
        }

        /// <summary>
        /// Clears the drop modifier before the base state, so a new session starts without the
        /// bonus.
        /// </summary>
        public override void Reset()
        {
            if (BsHordeModeSceneController.InstanceExists)
            {
                BsHordeModeSceneController.Instance.CombatController.BlueStarDropChanceModifier = 0f;
            }

            base.Reset();
        }

        private float GetValueForLevel(int Level)
        {
            HMPScroungerSettings settings = PerkSettings as HMPScroungerSettings;
            return settings.BaseChance + settings.ChancePerLevel * Level;
        }
    }
    #endregion
    #region Force
    /// <summary>
    /// Only sets a flag on the combat controller. Its level does not change what it does.
    /// </summary>
    public class HMPForce : HordeModePerk
    {
        public HMPForce(HordeModePerkSettings PerkSettings, HordeModePerkGlobalSettings Settings)
            : base(PerkSettings, Settings)
        {
        }

        public override void OnApply()
        {
            if (BsHordeModeSceneController.InstanceExists)
            {
                BsHordeModeSceneController.Instance.CombatController.HasForcePerk = true;
            }
        }

        public override void Reset()
        {
            if (BsHordeModeSceneController.InstanceExists)
            {
                BsHordeModeSceneController.Instance.CombatController.HasForcePerk = false;
            }

            base.Reset();
        }
    }
    #endregion

    #region Global Settings Structure
    /// <summary>
    /// Loaded from the CMS as JSON. Each field supplies the settings for one perk built in Start,
    /// and Settings passes the whole object to every perk.
    /// </summary>
    public class HordeModePerkGlobalSettings
    {
        public HMPInstakillSettings BladeInstakill;
        public HMPInstakillSettings GunInstakill;
        public HMPDamageBuffSettings DamageBuff;
        public HMPCritSettings BladeCritBuff;
        public HMPSpiritRegenSettings SpiritRegen;
        public HMPTechRetaliationSettings TechRetaliation;
        public HMPArmourSettings Armour;
        public HMPTimeTravelSettings TimeTravel1;
        public HMPTimeTravelSettings TimeTravel2;
        public HMPInvestSettings Invest;
        public HMPHealSettings Heal1;
        public HMPHealSettings Heal2;
        public HMPHealSettings Heal3;
        public HMPScroungerSettings Scrounger;
        public HordeModePerkSettings Force;
    }
    #endregion

    #region Base Settings
    /// <summary>
    /// With the defaults, a perk costs no gold, costs 1 spirit stone to rush, weighs 10, has no
    /// weight clamps and has no level cap.
    /// </summary>
    public class HordeModePerkSettings
    {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public string ImageName = string.Empty;
        public string SoundName = string.Empty;
        public int GoldCost = 0;
        public int GoldCostPerWave = 0;
        public int GoldCostPerLevel = 0;
        /// <summary>
        /// The default rush price is 1 stone, so rushing is never free unless the config says so.
        /// </summary>
        public int RushCost = 1;
        public int RushCostPerWave = 0;
        public int RushCostPerLevel = 0;
        public int Weight = 10;
        public int MinWeight = -1;
        public int MaxWeight = -1;
        public int WeightPerWave = 0;
        public int WeightPerLevel = 0;
        /// <summary>
        /// A non-positive MaxLevel means uncapped, but Apply raises Level only when MaxLevel is
        /// above zero. Such a perk therefore stays at level 0 and can be bought again unless
        /// OnceOff is set.
        /// </summary>
        public int MaxLevel = -1;
        public bool OnceOff = false;
    }
    #endregion
    #region Perk-Specific Settings
    #region Instakill
    /// <summary>
    /// BaseInstakillChance and InstaKillNumerator feed EffectChance. BossOnly and NoBosses feed
    /// IsValidEnemyType.
    /// </summary>
    public class HMPInstakillSettings : HordeModePerkSettings
    {
        public float BaseInstakillChance = 0.0f;
        public float InstaKillNumerator = 0.0f;
        public bool BossOnly = false;
        public bool NoBosses = false;
    }
    #endregion
    #region Damage Buff Dealt
    /// <summary>
    /// The multiplier fields are the extra fraction over ×1. The linear fields are flat damage
    /// added after the multiplier.
    /// </summary>
    public class HMPDamageBuffSettings : HordeModePerkSettings
    {
        public float BaseExtraLinearDamage = 0.0f;
        public float BaseExtraDamageMultiplier = 0.0f;
        public float LinearDamagePerLevel = 0.0f;
        public float DamageMultiplierPerLevel = 0.0f;
    }
    #endregion
    #region Blade Crit Buff
    /// <summary>
    /// DamageBaseChance and DamageChanceNumerator shape the crit chance. DamageMultiplier is the
    /// extra fraction a crit adds.
    /// </summary>
    public class HMPCritSettings : HordeModePerkSettings
    {
        public float DamageMultiplier = 0.0f;
        public float DamageBaseChance = 0.0f;
        public float DamageChanceNumerator = 0.0f;
    }
    #endregion
    #region SpiritRegen
    /// <summary>
    /// Spirit per second at level zero, plus the increase per level.
    /// </summary>
    public class HMPSpiritRegenSettings : HordeModePerkSettings
    {
        public float RegenRate = 0.0f;
        public float RegenRatePerLevel = 0.0f;
    }
    #endregion

    #region Technique Retaliation
    /// <summary>
    /// Shapes the retaliation chance in the same way as the instakill numerator and base.
    /// </summary>
    public class HMPTechRetaliationSettings : HordeModePerkSettings
    {
        public float ChanceNumerator = 0.0f;
        public float BaseChance = 0.0f;
    }
    #endregion

    #region Armour
    /// <summary>
    /// Fractions of incoming damage removed, where 0.25 means a quarter.
    /// </summary>
    public class HMPArmourSettings : HordeModePerkSettings
    {
        public float BaseDamageReduction = 0.0f;
        public float DamageReductionPerLevel = 0.0f;
    }
    #endregion

    #region TimeTravel
    /// <summary>
    /// Number of times one purchase calls PrepareForNextWave.
    /// </summary>
    public class HMPTimeTravelSettings : HordeModePerkSettings
    {
        public int WavesToSkip = 0;
    }
    #endregion

    #region Discount
    /// <summary>
    /// Fractions taken off the price multiplier, where 0.2 leaves a CostModifier of 0.8.
    /// </summary>
    public class HMPInvestSettings : HordeModePerkSettings
    {
        public float PriceReductionBase = 0.0f;
        public float PriceReductionPerLevel = 0.0f;
    }
    #endregion

    #region Health
    /// <summary>
    /// Amount added to the player's health per purchase.
    /// </summary>
    public class HMPHealSettings : HordeModePerkSettings
    {
        public float HPToHeal = 0.0f;
    }
    #endregion

    #region Scrounger
    /// <summary>
    /// Drop-chance modifier values written to the combat controller.
    /// </summary>
    public class HMPScroungerSettings : HordeModePerkSettings
    {
        public float BaseChance = 0.0f;
        public float ChancePerLevel = 0.0f;
    }
    #endregion
    #endregion

    /// <summary>
    /// Built in Start. Its order is the order the weighted draw walks through each subset.
    /// </summary>
    private List<HordeModePerk> Perks;
    /// <summary>
    /// Reused for each wave. UpdateForWave clears it and takes entries out as it picks.
    /// </summary>
    private List<HordeModePerk> selectionSubset;
    private List<HordeModePerk> freeSubset;

    /// <summary>
    /// Returns the live list, which is null until Start has run.
    /// </summary>
    public List<HordeModePerk> AllPerks {
        get { return Perks; }
    }

    private HordeModePerkGlobalSettings _settings;
    /// <summary>
    /// Loaded on first use once the CMS is available and cached after that.
    /// </summary>
    private HordeModePerkGlobalSettings Settings
    {
        get
        {
            // Settings stay null until the CMS can be used, and Start would then fail on null
            // settings.
            if (_settings == null && BsGame.CanUseCMS)
            {
                _settings = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance
                    .GetCachedObject<HordeModePerkGlobalSettings>("Settings", "hordePerkSettings.txt", "Settings/hordePerkSettings", SyberioUtils.IOSettings.Json);
            }
            return _settings;
        }
    }

    /// <summary>
    /// Read by every perk's Cost. ResetForNewSession sets it to 1 and Invest's OnApply overwrites
    /// it.
    /// </summary>
    public float CostModifier { get; set; }

    /// <summary>
    /// Creates the lists and one object per perk. Settings is read many times here but loaded only
    /// once.
    /// </summary>
    public void Start()
    {
        selectionSubset = new List<HordeModePerk>();
        freeSubset = new List<HordeModePerk>();
        Perks = new List<HordeModePerk>();

        Perks.Add(new HMPInstaKillBlade(Settings));
        Perks.Add(new HMPInstaKillGun(Settings));
        Perks.Add(new HMPDamageBuff(Settings));
        Perks.Add(new HMPBladeCrit(Settings));
        Perks.Add(new HMPSpiritRegen(Settings));
        Perks.Add(new HMPTechniqueRetaliation(Settings));
        Perks.Add(new HMPArmour(Settings));
        // The two time-travel, three heal and other perks with their own settings are separate
        // instances, each keeping its own level and applied state.
        Perks.Add(new HMPTimeTravel(Settings.TimeTravel1, Settings));
        Perks.Add(new HMPTimeTravel(Settings.TimeTravel2, Settings));
        Perks.Add(new HMPInvest(Settings.Invest, Settings));
        Perks.Add(new HMPHeal(Settings.Heal1, Settings));
        Perks.Add(new HMPHeal(Settings.Heal2, Settings));
        Perks.Add(new HMPHeal(Settings.Heal3, Settings));
        Perks.Add(new HMPScrounger(Settings.Scrounger, Settings));
        Perks.Add(new HMPForce(Settings.Force, Settings));
    }

    /// <summary>
    /// Resets each perk first, so Scrounger and Force clear their scene flags. CostModifier is then
    /// restored to 1, dropping any Invest discount.
    /// </summary>
    public void ResetForNewSession()
    {
        for (int i = 0; i < Perks.Count; i++)
        {
            Perks[i].Reset();
        }

        // CostModifier starts at 0 until this reset runs, which makes every perk free before the
        // first session.
        CostModifier = 1f;
    }

    public List<HordeModePerk> UpdateForWave(int waveNumber)
    {
        // Returns up to two paid perks followed by the free ones; the list may be shorter, or
        // empty, when too few perks are selectable.
        List<HordeModePerk> selection = new List<HordeModePerk>();
        selectionSubset.Clear();
        freeSubset.Clear();

        int selectableTotalWeight = 0;
        int freeTotalWeight = 0;

        // Each perk lands in at most one pool, and only when it is selectable for this wave.
        for (int i = 0; i < Perks.Count; i++)
        {
            HordeModePerk perk = Perks[i];
            perk.SetupForWave(waveNumber);
            // SetupForWave must run before CanSelect, because Weight and Cost both read
            // WaveNumber.
            if (perk.CanSelect())
            {
                // Perks are split on Cost, which already includes CostModifier and the wave term,
                // so a full discount from Invest or a zero-priced config turns a perk into a free
                // one.
                if (perk.Cost == 0) {
                    freeSubset.Add(perk);
                    freeTotalWeight += perk.Weight;
                } else {
                    selectionSubset.Add(perk);
                    selectableTotalWeight += perk.Weight;
                }
            }
        }

        // Draws up to two paid perks without repeats. Each pick removes its weight from the total
        // and the perk from the pool.
        while (selection.Count < 2 && selectionSubset.Count > 0)
        {
            // Random.Range with ints excludes the maximum, so the draw is in [0, total). With
            // perks weighted 10, 5 and 5 (total 20), a draw of 12 skips the first (12 > 10),
            // leaves 2, and lands on the second.
            int selectedWeight = UnityEngine.Random.Range(0, selectableTotalWeight);

            int index = 0;
            HordeModePerk chosenPerk = selectionSubset[index];

            // Walks the cumulative weights; the test is '>' rather than '>=', so a draw equal to a
            // perk's weight stays on that perk. Because Random.Range(int,int) excludes the upper
            // bound, the first perk covers draws 0..W and the rest only W, which slightly favours
            // the head of the list.
            while (chosenPerk != null && selectedWeight > chosenPerk.Weight)
            {
                index++;
                selectedWeight -= chosenPerk.Weight;

                if (index < selectionSubset.Count)
                {
                    chosenPerk = selectionSubset[index];
                }
                else
                {
                    chosenPerk = null;
                    UnityEngine.Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
                }
            }
            
            if (chosenPerk != null)
            {
                selection.Add(chosenPerk);
                // The picked perk's weight must leave the total as it leaves the list, or later
                // draws could run past the end and hit the warning branch.
                selectableTotalWeight -= chosenPerk.Weight;
                selectionSubset.RemoveAt(index);
            }
            else
            {
                // Stops drawing paid perks if the walk fell off the end of the list.
                break;
            }
        }

        // The free loop runs to three selections in all, so it adds one free perk when two paid
        // ones were picked, and up to three when none were.
        while (selection.Count < 3 && freeSubset.Count > 0)
        {
            // Uses the same cumulative-weight walk as the paid draw, over the free pool and its
            // own total.
            int selectedWeight = UnityEngine.Random.Range(0, freeTotalWeight);

            int index = 0;
            HordeModePerk chosenPerk = freeSubset[index];

            while (chosenPerk != null && selectedWeight > chosenPerk.Weight)
            {
                index++;
                selectedWeight -= chosenPerk.Weight;

                if (index < freeSubset.Count)
                {
                    chosenPerk = freeSubset[index];
                }
                else
                {
                    chosenPerk = null;
                    UnityEngine.Debug.LogWarning("Something up with our weighted selection. It somehow chose nothing");
                }
            }
            
            if (chosenPerk != null)
            {
                selection.Add(chosenPerk);
                // Removing the picked weight keeps the total equal to the sum of the perks still
                // in the free pool.
                freeTotalWeight -= chosenPerk.Weight;
                freeSubset.RemoveAt(index);
            }
            else
            {
                break;
            }
        }

        // Paid picks come first in the list, followed by free ones.
        return selection;
    }
}
