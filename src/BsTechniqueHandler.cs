/*
 * Keeps one component per technique in an array indexed by the technique enum's integer value.
 * UseTechnique makes a technique current on the player and forces the animation state it names.
 * OnUpdate then interrupts it when the player leaves combat or stops casting before it has cast,
 * and ends and clears it once its own OnUpdate reports it has finished.
 */
using UnityEngine;

public class BsTechniqueHandler : MonoBehaviour
{
    public BsTechChargedShockwave		ChargedShockwave;
    public BsTechBurningBlade			BurningBlade;
    public BsTechStaticRounds			StaticRounds;
    public BsTechSecondWind				SecondWind;
    public BsTechRegeneration			Regeneration;
    public BsTechIncendiaryRounds		IncendiaryRounds;
    public BsTechHollowPointRounds		HollowPointRounds;
    public BsTechImpale					Impale;
    public BsTechUnrelentingAssault		UnrelentingAssault;
    public BsTechHandCannon				HandCannon;
    public BsTechChargedBarrier			ChargedBarrier;

    BsTechnique[] Techniques;

    public void Awake()
    {
        // Every TechniqueType must convert to an index below 12, or the assignment throws. Two
        // fields with the same type would overwrite each other's slot.
        Techniques = new BsTechnique[		12];
        this.Techniques[	GetTechniqueIndex(		ChargedShockwave.TechniqueType)]		= ChargedShockwave;
        this.Techniques[	GetTechniqueIndex(		BurningBlade.TechniqueType)]			= BurningBlade;
        this.Techniques[	GetTechniqueIndex(		StaticRounds.TechniqueType)]			= StaticRounds;
        this.Techniques[	GetTechniqueIndex(		SecondWind.TechniqueType)]				= SecondWind;
        this.Techniques[	GetTechniqueIndex(		Regeneration.TechniqueType)]			= Regeneration;
        this.Techniques[	GetTechniqueIndex(		IncendiaryRounds.TechniqueType)]		= IncendiaryRounds;
        this.Techniques[	GetTechniqueIndex(		HollowPointRounds.TechniqueType)]		= HollowPointRounds;
        this.Techniques[	GetTechniqueIndex(		Impale.TechniqueType)]					= Impale;
        this.Techniques[	GetTechniqueIndex(		UnrelentingAssault.TechniqueType)]		= UnrelentingAssault;
        this.Techniques[	GetTechniqueIndex(		HandCannon.TechniqueType)]				= HandCannon;
        this.Techniques[	GetTechniqueIndex(		ChargedBarrier.TechniqueType)]			= ChargedBarrier;
    }

    public void OnUpdate(PlayerController player)
    {
        if (player.CurrentTechnique != null)
        {
            // Refreshed every frame while any technique is current.
            player.lastTechniqueActiveTime = Time.time;
            // Interrupts when out of combat, or when no longer casting and the technique has not
            // yet cast. Its OnUpdate still runs this same frame.
            if (player.Mode != PlayerControllerMode.Combat || (!player.isCastingTechnique
                   && !player.CurrentTechnique.HasCasted))
            {
                player.CurrentTechnique.Interrupt();
            }
            if (player.CurrentTechnique.OnUpdate() == true)
            {
                player.CurrentTechnique.OnEnd();
                player.CurrentTechnique = null;
            }
        }
    }

    public BsTechnique GetTechnique(BsTechniques techniqueType)
    {
        int index = GetTechniqueIndex(techniqueType);
        // Values of 12 or more return null instead of throwing.
        if (index < 12)
        {
            return Techniques[index];
        }
        return null;
    }

    public void UseTechnique(PlayerController player, BsTechniques techniqueType)
    {
        var technique = GetTechnique(techniqueType);
        UseTechnique(player,technique);
    }

    public void UseTechnique(PlayerController player, BsTechnique technique)
    {
        // Default state name; Activate may replace it through the ref parameter.
        string stateName = "castingTechnique";
        if (technique != null &&
           technique.Activate(player, ref stateName) == true)
        {
            // Nothing changes on the player when the technique is null or Activate returns false.
            player.CurrentTechnique = technique;
            player.stateCatalog.ForceStateChange(stateName);
        }
    }

    private int GetTechniqueIndex(BsTechniques techniqueType)
    {
        return (int)techniqueType;
    }
}
