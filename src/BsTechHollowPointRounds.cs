/*
 * Builds a casting move for a buff technique. When cast, the technique attaches an effect to the
 * player that changes outgoing ranged damage. OnCast attaches one lazily created
 * HollowPointRoundsEffect, and OnEnd ends it only if a cast happened. The effect's DealDamage
 * first rescales every LightRanged or HeavyRanged hit made with the Soulshank, then rolls
 * EffectChance. On success it plays hit feedback, awards style through OnEffect, drains spirit,
 * sets the camera focal scale and applies the multiplicative and linear bonuses.
 */
using UnityEngine;

[System.Serializable()]
public class BsTechHollowPointRounds : BsTechnique
{
    /// <summary>
    /// The two bonuses apply only on a successful roll, as (base damage ×
    /// DamageMultiplicativeBonus) + DamageLinearBonus.
    /// </summary>
    public float DamageLinearBonus;
    public float DamageMultiplicativeBonus;
    /// <summary>
    /// Compared against Random.value, which lies between 0 and 1. A value of 0.25 succeeds on about
    /// one ranged hit in four.
    /// </summary>
    public float EffectChance;
    
    // Private
    private HollowPointRoundsEffect _CachedEffect           = null;
    /// <summary>
    /// The effect is created once and reused, so OnEnd ends the same instance that OnCast attached.
    /// </summary>
    private HollowPointRoundsEffect  Effect { 
        get {
            if (_CachedEffect == null)
                _CachedEffect = new HollowPointRoundsEffect (this);
            return _CachedEffect;
        }
    }
    
    public override BsTechniques TechniqueType   { 
        get { return BsTechniques.HollowPointRounds; } 
    }

    public override string OnStart ()
    {   
        CreateMoves ();
        return "techhollowpointrounds";
    }
    
    public override void OnCast ()
    {
        player.AttachNewEffect (Effect);
        base.OnCast ();
    }
    
    public override void OnEnd ()
    {
        // OnCast is the only place in this class that attaches the effect, so a technique that
        // never cast has nothing to end.
        if (HasCasted) {
            Effect.End ();
        }
        base.OnEnd ();
    }
    
    /// <summary>
    /// Called by the effect on each successful roll to award style points; it is virtual so
    /// subclasses can change that.
    /// </summary>
    public virtual void OnEffect ()
    {        
        player.ApplyStylePoints (PlayerController.MoveStyle.TechniqueChargedHollowPointRounds, false);
    }
    
    private void CreateMoves ()
    {
        CombatMove Move = new CombatMove ("techhollowpointrounds", 0.04f);
        // Frame 0
        {   
            Move.AddAction (0, new CMADisableDamage (true));
            Move.AddAction (0, new CMAAnim ("Weapon_Charges", 1.0f, 0, 0, 5, true, true, 3, true, false, true)); 
            // Taking damage cannot cancel the cast from frame 0 until it is re-allowed on frame
            // 30.
            Move.AddAction (0, new CMASetDamageCancel (false));
            Move.AddAction (0, new CMAPlaySound ("hollowpointcast", false, true));
        }   
        
        // Frame 6
        {   
            Move.AddAction (6, new CMAParticles ("hollowPointCast", BSUtil.FindChildTransform (player.gameObject, "Gunblade"), Vector3.zero, Quaternion.identity));
        }   
            
        // Frame 14
        {   
            // The slow motion starts one frame before the cast.
            Move.AddAction (14, new CMASlowMo (0.85f, 1.0f, 0.25f, 0.25f));
        }   

            
        // Frame 15
        {   
            Move.AddAction (15, new CMACastTechnique ());
            Move.AddAction (15, new CMABlurDOF (0.6f));
            Move.AddAction (15, new CMACameraShake (1.0f, 0.05f, 
                                                    new Vector2 (5.0f, -5.0f), 0.4f));
            Move.AddAction (15, new CMAResetInput ());
        }   
        
        // Frame 25
        {
            // Cancels open in stages after the cast: attack on frame 25, dodge on 28, damage on 30
            // and walk on 32.
            Move.AddAction (25, new CMASetAttackCancel (true));
        }   
            
    
        // Frame 28
        {
            Move.AddAction (28, new CMASetDodgeCancel (true));
        }   
            
        // Frame 30
        {
            Move.AddAction (30, new CMASetDamageCancel (true));
        }   
            
    
        // Frame 32
        {
            Move.AddAction (32, new CMASetWalkCancel (true));
        }   

    
        // Frame 35
        {   
            Move.AddAction (35, new CMAResetInput ());
        }
            
        player.actions.AddMove (Move);
    }
    
    // Private Effect Class
    private class HollowPointRoundsEffect : ActorEffect
    {
        protected BsTechHollowPointRounds Technique = null;
        protected SyberioAudioSource Sound = null;
        protected CameraController cam = null;
        
        public HollowPointRoundsEffect (BsTechHollowPointRounds Technique) : base (-1.0f)
        {
            this.Technique = Technique;
        }
        
        public override bool AttachEffect (ActorController ctrl)
        {   
            // The camera may be absent; DealDamage checks for null before using it.
            cam = Object.FindObjectOfType (typeof(CameraController)) as CameraController;
            
            Transform emitTransform = ctrl.Weapon.transform;
            if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists) {
                SyberioExplicitSingletonComponent<EffectBank>.Instance.StartEmitParticles ("hollowPointActive", emitTransform, Vector3.zero, Quaternion.identity);
            }
            
            // The loop sound is parented to the weapon so that it follows it. If Play fails, Sound
            // is set to null so that DetachEffect skips the fade.
            if (SoundBank.Play ("hollowpointloop", emitTransform.position, out Sound)) {
                Sound.transform.parent = emitTransform;
                Sound.transform.localPosition = Vector3.zero;
                Sound.AudioSource.loop = true;
            } else
                Sound = null;
            
            return base.AttachEffect (ctrl);
        }
        
        public override float DealDamage (ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            if (damageType == DamageType.LightRanged || damageType == DamageType.HeavyRanged) {
                EquipmentItemData gunbladeItemData = PlayerController.Instance.GetWeaponItemData ();
                // The Soulshank rescale happens before the chance roll, so it applies to every
                // ranged hit with that weapon, whether or not the roll succeeds. For example,
                // shotDamageScale 2 and techniqueDamageScale 1.5 multiply Damage by 0.75.
                if (gunbladeItemData.Item == BsEquipmentItems.Soulshank) {
                    Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();
                    float undo = (1.0f / attr.shotDamageScale) * attr.techniqueDamageScale;
                    Damage *= undo;
                }
                
                if (Random.value < Technique.EffectChance) {
                    ActorController enemyController = target.GetComponent<ActorController>();
                    if (enemyController != null) {
                        SoundBank.Play("hollowpointshit", target.transform.position);
                        
                        Vector3 direction = ctrl.transform.position - target.transform.position;
                        direction.y = 0.0f;
                        direction.Normalize ();
                        
                        enemyController.EmitParticles ("hollowPointHit", direction, true);
                    }
                    
                    Technique.OnEffect ();
                    // The drain uses the rescaled damage from before the bonuses:
                    // SpiritGainByDamageOut × Damage × 2.25 ÷ spiritGainMultiplier. For example,
                    // 0.1 × 20 × 2.25 ÷ 1 = 4.5 spirit.
                    PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut * Damage * 2.25f * (1.0f/ PlayerController.Instance.spiritGainMultiplier);
                    
                    if (cam != null) {
                        cam.FocalScale = 0.1f;
                    }
                    
                    // Base damage is computed first and the bonuses are applied to its result. For
                    // example, a base of 20 with a multiplier of 1.5 and a linear bonus of 5 gives
                    // 35.
                    return (base.DealDamage (ctrl, Damage, damageType, target) * Technique.DamageMultiplicativeBonus) + Technique.DamageLinearBonus;
                }
            }
            return base.DealDamage (ctrl, Damage, damageType, target);
        }
        
        public override void DetachEffect (ActorController ctrl)
        {   
            if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists) {
                SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles ("hollowPointActive");
            }
            
            // End the sound
            if(Sound != null) {
                // Looping is stopped before the fade, and the sound is unparented so the fading
                // audio no longer follows the weapon.
                Sound.AudioSource.loop = false;
                Sound.FadeOutAndStop (0.5f);
                Sound.transform.parent = null;
            }   
        }
    }
}
