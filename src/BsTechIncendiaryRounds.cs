/*
 * Builds a casting move for a buff technique. When cast, the technique attaches an effect that
 * changes every outgoing LightRanged or HeavyRanged hit. OnCast attaches one lazily created
 * IncendiaryRoundsEffect, and OnEnd ends it only if a cast happened. Unlike a chance-based effect,
 * DealDamage applies to every ranged hit: it rescales Soulshank damage, plays feedback when the
 * target has an ActorController, awards style through OnEffect, drains spirit, sets the camera
 * focal scale and applies the multiplicative and linear bonuses.
 */
using UnityEngine;

[System.Serializable()]
public class BsTechIncendiaryRounds : BsTechnique
{
    /// <summary>
    /// Applied to every ranged hit as (base damage × DamageMultiplicativeBonus) +
    /// DamageLinearBonus.
    /// </summary>
    public float    DamageLinearBonus;
    public float    DamageMultiplicativeBonus;
    
    // Private
    private IncendiaryRoundsEffect _CachedEffect = null;
    /// <summary>
    /// The effect is created once and reused, so OnEnd ends the same instance that OnCast attached.
    /// </summary>
    private IncendiaryRoundsEffect Effect { 
        get {
            if (_CachedEffect == null)
                _CachedEffect = new IncendiaryRoundsEffect (this);
            return _CachedEffect;
        }
    }
    
    public override BsTechniques TechniqueType   { 
        get { return BsTechniques.IncendiaryRounds; } 
    }

    public override string OnStart ()
    {   
        CreateMoves ();
        return "techincendiaryrounds";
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
    /// Called by the effect on each ranged hit to award style points; it is virtual so subclasses
    /// can change that.
    /// </summary>
    public virtual void OnEffect ()
    {  
        player.ApplyStylePoints (PlayerController.MoveStyle.TechniqueIncendiaryRounds, false);
    }
    
    private void CreateMoves ()
    {
        CombatMove Move = new CombatMove ("techincendiaryrounds", 0.04f);
        // Frame 0
        {   
            Move.AddAction (0, new CMADisableDamage (true));
            Move.AddAction (0, new CMAAnim ("Weapon_Charges", 1.0f, 0, 0, 5, true, true, 3, true, false, true));
            Move.AddAction (0, new CMAPlaySound ("incendiaryroundscast", false, true));
            // Taking damage cannot cancel the cast from frame 0 until it is re-allowed on frame
            // 30.
            Move.AddAction (0, new CMASetDamageCancel (false));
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
            Move.AddAction (15, new CMAParticles ("flameChargeLevelPop2", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"),
                                                  new Vector3 (-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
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
    private class IncendiaryRoundsEffect : ActorEffect
    {
        protected BsTechIncendiaryRounds Technique = null;
        protected CameraController cam = null;
        
        public IncendiaryRoundsEffect (BsTechIncendiaryRounds Technique) : base (-1.0f)
        {
            this.Technique = Technique;
        }
        
        public override bool AttachEffect (ActorController ctrl)
        {   
            // The camera may be absent; DealDamage checks for null before using it.
            cam = Object.FindObjectOfType (typeof(CameraController)) as CameraController;
            
            if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists) {
                // The custom effect is started by name here and cancelled by the same name in
                // DetachEffect, so the two strings must match.
                SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom ("incendiaryRoundsActive", BSUtil.FindChildTransform (ctrl.gameObject, "Gunblade"), 
                                                                                Vector3.zero, Quaternion.identity);
            }
            
            return base.AttachEffect (ctrl);
        }
        
        public override float DealDamage (ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            if (damageType == DamageType.LightRanged || damageType == DamageType.HeavyRanged) {
                EquipmentItemData gunbladeItemData = PlayerController.Instance.GetWeaponItemData ();
                if (gunbladeItemData.Item == BsEquipmentItems.Soulshank) {
                    Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();
                    // Divides out bladeDamageScale and applies techniqueDamageScale. For example,
                    // bladeDamageScale 2 and techniqueDamageScale 1 halve the damage.
                    Damage *= (1.0f / attr.bladeDamageScale) * attr.techniqueDamageScale;
                }
                
                // Only the sound and particles depend on the target having an ActorController; the
                // style points, spirit drain and bonuses below apply to any ranged hit.
                ActorController enemyController = target.GetComponent<ActorController>();
                if (enemyController != null) {
                    SoundBank.Play("incendiaryroundshit", target.transform.position);
                        
                    Vector3 direction = ctrl.transform.position - target.transform.position;
                    direction.y = 0.0f;
                    direction.Normalize ();
                        
                    enemyController.EmitParticles ("incendiaryHit", direction, true);
                }

                Technique.OnEffect ();
                // The drain uses the rescaled damage from before the bonuses and includes
                // spiritDrainMultiplier. For example, 0.1 × 20 × 1.5 ÷ 1 × 1 = 3 spirit.
                PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut * Damage * 1.5f * (1.0f/ PlayerController.Instance.spiritGainMultiplier) * PlayerController.Instance.spiritDrainMultiplier;
                    
                if (cam != null) {
                    cam.FocalScale = 0.6f;
                }
                    
                // For example, a base of 20 with a multiplier of 1.2 and a linear bonus of 4 gives
                // 28.
                return (base.DealDamage (ctrl, Damage, damageType, target) * Technique.DamageMultiplicativeBonus) + Technique.DamageLinearBonus;
            }
            
            return base.DealDamage (ctrl, Damage, damageType, target);
        }
        
        public override void DetachEffect (ActorController ctrl)
        {   
            if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists) {
                SyberioExplicitSingletonComponent<EffectBank>.Instance.CancelCustom ("incendiaryRoundsActive");
            }
            
            // The base detach runs after the custom effect is cancelled.
            base.DetachEffect (ctrl);
        }
    }
}
