/*
 * Base for player techniques: it gates activation on unlock state, remaining uses and spirit,
 * spends spirit by one of three rules, and tracks cast and interrupt flags. Activate binds the
 * player and resets the flags. OnStart returns the state name to enter, and OnCast marks the cast,
 * spends spirit, consumes a use and logs metrics. OnUpdate reports when the technique is finished,
 * and OnEnd clears the flags.
 */
using System;
using UnityEngine;

public abstract class BsTechnique
{
    /// <summary>
    /// Values are distinct bits, so one element can combine targets; Blade | Gun is 6.
    /// </summary>
    [Flags]
    public enum TechniqueTarget
    {
        Fist = 1 << 0,
        Blade = 1 << 1,
        Gun = 1 << 2,
        Self = 1 << 3,
    }

    public enum TechniqueSpiritUseType
    {
        ImmediateFixed,
        ImmediateAllAvailable,
        OverTime
    }

    public TechniqueSpiritUseType SpiritUseType;
    public float SpiritUseAmount;
    public Material CardMaterial;

    public TechniqueTarget TechniqueElement;

    protected PlayerController player;
    protected float SpiritUsed = 0.0f;

    public abstract BsTechniques TechniqueType { get; }

    public bool HasCasted { get; private set; }
    public bool Interrupted { get; private set; }

    [Serializable]
    public class TechniqueSerializableData
    {
        public int InventoryCount;
        public bool HasDeck;
        public bool Unlocked;
        public int UseCount;

        public TechniqueSerializableData()
        {
        }

        public void CopyTo(TechniqueSerializableData other)
        {
            other.InventoryCount = InventoryCount;
            other.HasDeck = HasDeck;
            other.Unlocked = Unlocked;
        }
    }

    public static void Collect(BsTechniques technique, int numUses)
    {
        if (NotificationBar.InstanceExists)
        {
            NotificationBar.Instance.DisplayTechnique(technique, null);
        }

        // The card's uses go to the player's technique inventory, as a collected item goes to the
        // item inventory.
        if (BSPlayerStats.InstanceExists)
        {
            BSPlayerStats.Instance.setTechniqueConsumable(technique, BSPlayerStats.Instance.getTechniqueConsumable(technique) + numUses);
        }
    }

    public virtual bool Activate(PlayerController playerObject, ref string stateName)
    {
        player = playerObject;

        BSPlayerStats stats = BSPlayerStats.Instance;

        // Each check returns false straight away, leaving the flags from the previous run
        // unchanged.
        if (!stats.isTechniqueUnlocked(TechniqueType))
            return false;

        if (stats.getTechniqueConsumable(TechniqueType) == 0)
            return false;

        SpiritUsed = 0.0f;

        if (stats.Spirit < BsGame.Instance.GameplaySettings.UpgradeSettings.TechniqueMinCastCost)
            return false;

        switch (SpiritUseType)
        {
            case TechniqueSpiritUseType.ImmediateFixed:
            case TechniqueSpiritUseType.ImmediateAllAvailable:
                // Both immediate types need at least SpiritUseAmount up front, although
                // ImmediateAllAvailable later takes all the spirit.
                if (stats.Spirit < SpiritUseAmount)
                    return false;
                break;
            case TechniqueSpiritUseType.OverTime:
                SpiritUsed = 0.0f;
                break;
        }

        HasCasted = false;
        Interrupted = false;
        // Subclasses may rewrite the caller's state name through GetStateName; the base returns it
        // unchanged.
        stateName = GetStateName(stateName);
        return true;
    }

    public virtual string OnStart()
    {
        return "techcast";
    }

    public virtual void OnCast()
    {
        HasCasted = true;
        BSPlayerStats stats = BSPlayerStats.Instance;

        switch (SpiritUseType)
        {
            // ImmediateAllAvailable empties spirit and records the whole amount; OverTime spends
            // nothing here and drains in OnUpdate instead.
            case TechniqueSpiritUseType.ImmediateAllAvailable:
                SpiritUsed = stats.Spirit;
                stats.Spirit = 0.0f;
                break;
            case TechniqueSpiritUseType.ImmediateFixed:
                SpiritUsed = SpiritUseAmount;
                stats.Spirit -= SpiritUseAmount;
                break;
            case TechniqueSpiritUseType.OverTime:
                SpiritUsed = 0.0f;
                break;
        }

        stats.ConsumeTechnique(TechniqueType);

        stats.TutorialState.TechniquesCast++;
        player.ApplyStylePoints(PlayerController.MoveStyle.Technique, false);

        if (player.CurHealth < 30.0f)
        {
            stats.CombinedMetrics.IncrementMetric("LowHealthTechniqueUse");
        }

        // The metric name comes from the enum, so Regeneration gives UseRegeneration.
        stats.CombinedMetrics.IncrementMetric("Use" + Enum.GetName(typeof(BsTechniques), TechniqueType));
        stats.CombinedMetrics.IncrementMetric("UseAnyTechnique");
        player.CombatMetrics.TimesUsedTechnique++;
        Debug.Log(this + " cast");
    }

    public virtual bool OnUpdate()
    {
        // Returns true when the technique should end: at once if interrupted, right after the cast
        // for immediate types, or when over-time draining empties spirit; it returns false before
        // the cast.
        if (Interrupted)
        {
            return true;
        }
        if (HasCasted)
        {
            if (SpiritUseType == TechniqueSpiritUseType.OverTime)
            {
                // Per-frame drain: 10 per second over a 0.02 s frame with multiplier 1 takes 0.2.
                float DeltaSpirit = SpiritUseAmount * Time.deltaTime * PlayerController.Instance.spiritDrainMultiplier;
                SpiritUsed += DeltaSpirit;
                BSPlayerStats stats = BSPlayerStats.Instance;
                stats.Spirit -= DeltaSpirit;
                if (stats.Spirit <= 0.0f)
                {
                    return true;
                }
                else return false;
            }
            return true;
        }
        return false;
    }

    public virtual void OnEnd()
    {
        HasCasted = false;
        Interrupted = false;
        Debug.Log(this + " ended");
    }

    public virtual void Interrupt()
    {
        // Only sets the flag; the next OnUpdate then returns true.
        Interrupted = true;
    }

    protected virtual string GetStateName(string name)
    {
        return name;
    }
}
