/*
 * Builds and registers a charged ground-pound move whose actions are keyed by frame, and supplies
 * the damage callbacks that two of its radial damage actions take. OnStart runs the base setup,
 * builds the CombatMove on the player and returns its name. Damage is switched off while the move
 * charges and strikes. The technique is cast on frame 22, and three radial damage waves follow on
 * frames 25, 26 and 27, each wider than the last. The first two waves get their damage from
 * GetHighDamage and GetModerateDamage, which scale by SpiritUsed and the gunblade's technique
 * damage scale; the third deals zero damage.
 */
using UnityEngine;

[System.Serializable()]
public class BsTechChargedShockwave : BsTechnique
{
    /// <summary>
    /// The frame-25 wave deals only the amount by which this exceeds DamagePerSpiritLight (see
    /// GetHighDamage).
    /// </summary>
    public float    DamagePerSpiritHeavy    = 5.0f;
    public float    DamagePerSpiritLight    = 1.0f;
    /// <summary>
    /// Radii of the three waves in order: the heavy wave on frame 25, the light wave on frame 26
    /// and the zero-damage knockback wave on frame 27.
    /// </summary>
    public float    RangeHeavy              = 5.0f;
    public float    RangeLight              = 8.0f;
    public float    RangeKnockback          = 12.0f;

    public override BsTechniques TechniqueType   { 
        get { return BsTechniques.ChargedShockwave; } 
    }
    
    public override string OnStart () 
    {
        base.OnStart ();
        CreateMove ();
        // This is the same name CreateMove gives the CombatMove and uses for the style lookup;
        // keep the three strings in step.
        return "techchargedshockwave";
    }
    
    private void CreateMove ()
    {
        CombatMove Move = new CombatMove ("techchargedshockwave", 0.04f);
        
        // Frame 0
        {   
            Move.AddAction (0, new CMAPlaySound ("staticdischargecharge", false, true));
            Move.AddAction (0, new CMAAnim ("Static_Discharge", 1.0f, 0, 0, 0, true, true, 3, false, false, true));
            Move.AddAction (0, new CMAResetInput ());
            // Damage stays disabled from here until CMAEnableDamage on frame 28, so the window
            // covers the charge and all three waves.
            Move.AddAction (0, new CMADisableDamage (true));
            Move.AddAction (0, new CMARepeatingParticles ("staticFistCharge", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), new Vector3 (-0.01f, 0.0f, 0.0f), Quaternion.LookRotation (Vector3.forward), 16));
                
            // Allow all cancels
            Move.AddAction (0, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.TRUE,
                                                     CMAAdjustCancels.FlagChange.FALSE));
        }   
            
        // Frame 22
        {
            Move.AddAction (22, new CMABlurDOF (0.1f));
            Move.AddAction (22, new CMAPlaySound ("staticdischargehit", false, true));
            Move.AddAction (22, new CMACustomEffect ("staticGroundPound2", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3 (-0.02445045f,0.009123633f,-0.05347781f), Quaternion.identity, false, -1));
            Move.AddAction (22, new CMACustomEffect ("shockFlashLarge", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3 (-0.02445045f,0.009123633f,-0.05347781f), Quaternion.identity, false, -1));
            // The technique is cast on the impact frame, three frames before the first damage wave
            // lands.
            Move.AddAction (22, new CMACastTechnique ());
        }   
            
        // Frame 24
        {
            // The shake starts one frame before the first damage wave.
            Move.AddAction (24, new CMACameraShake (2.0f, 0.035f, 
                                                    new Vector2 (5.0f, 1.0f), 0.25f));
        }   
            
        // Frame 25
        {   
            // Create a radial damage against the heavy hit
            Move.AddAction (25, new CMARadialDamage (GetHighDamage, DamageType.HeavySpecial, 2, 0, 
                                                     2.0f, 
                                                     RangeHeavy,
                                                     -180, 180, 
                                                     0, "hitmeleehard", string.Empty,"blocked", string.Empty));
        }
        
        // Frame 26
        {
            // Create a radial damage against the moderate damaging targets
            Move.AddAction (26, new CMARadialDamage (GetModerateDamage, DamageType.HeavySpecial, 2, 0, 
                                                     1.5f, 
                                                     RangeLight,
                                                     -180, 180, 
                                                     0, "hitmeleesoft", string.Empty, "blocked", string.Empty));
        }
        
        // Frame 27
        {
           // Create a radial damage for knockback
           Move.AddAction (27, new CMARadialDamage (0.0f, DamageType.HeavySpecial, 2, 0, 
                                                     1.0f, 
                                                     RangeKnockback,
                                                     -180, 180, 
                                                     0, "hitmeleehard", string.Empty, "blocked", string.Empty));
        }
        
        // Frame 28
        {
            // Damage is re-enabled one frame after the last wave.
            Move.AddAction (28, new CMAEnableDamage ());
            
            // Allow only attack cancel (any cancel cancels all subsequent cancels).
            Move.AddAction (28, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE));
        }
        
        // Frame 50
        {
            // Clears buffered input at the end of the timeline, after the frame-28 cancel window
            // has opened.
            Move.AddAction (50, new CMAResetInput ());
        }
        
        player.actions.AddMove (Move);
        // Maps the move name to its style category so that style points can be looked up for this
        // move.
        player.AddMoveStyleLookup (Move.moveName, PlayerController.MoveStyle.TechniqueChargedShockwave);
    }
    
    /// <summary>
    /// Returns only the excess of heavy over light damage per spirit. A target that both the
    /// frame-25 and frame-26 waves reach therefore takes DamagePerSpiritHeavy per spirit in total.
    /// With the defaults 5 and 1, SpiritUsed 3 and scale 1, that is 12 + 3 = 15.
    /// </summary>
    public float GetHighDamage (ActorController ctrl)
    {
        // The attributes are read on every call, so the gunblade's current scale applies at hit
        // time rather than at cast time.
        Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();        
        return (DamagePerSpiritHeavy - DamagePerSpiritLight) * SpiritUsed * attr.techniqueDamageScale;
    }
    
    public float GetModerateDamage (ActorController ctrl)
    {
        Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();        
        // Example: defaults with SpiritUsed 3 and techniqueDamageScale 1.5 give 1 × 3 × 1.5 = 4.5.
        return DamagePerSpiritLight * SpiritUsed * attr.techniqueDamageScale;
    }
}
