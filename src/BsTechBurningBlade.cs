/*
 * Builds and registers a cast move when the technique starts, and returns that move's name. At
 * frame 15 the move queues a cast action, and OnCast attaches one cached damage effect to the
 * player. While attached, the effect keeps a looping sound and flame particles on the weapon. On
 * melee hits it rescales damage, plays hit feedback, drains spirit and applies both damage
 * bonuses. OnEnd ends the effect only if a cast happened.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechBurningBlade : BsTechnique
{
	/// <summary>
	/// Added after the multiplier in DealDamage: base result 10, multiplier 1.5 and linear bonus 2
	/// give 10 * 1.5 + 2 = 17.
	/// </summary>
	public float DamageLinearBonus;
	/// <summary>
	/// Scales the base melee damage result; left at its default of 0, melee hits deal only
	/// DamageLinearBonus.
	/// </summary>
	public float DamageMultiplicativeBonus;

    public override BsTechniques TechniqueType { get { return BsTechniques.BurningBlade; } }

    public override string OnStart()
    {
        base.OnStart();
        // CreateMove must run first so burningBladeCastMove is not null when it is registered; the
        // returned name matches the name given to the move.
        CreateMove();
        player.actions.AddMove(burningBladeCastMove);
        return "techcastblade";
    }

    public override void OnEnd()
    {
        // Without a cast, the effect was never attached, and reading Effect here would only build
        // it to end it.
        if (HasCasted)
        {
            Effect.End();
        }
        base.OnEnd();
    }

    public override void OnCast()
    {
        player.AttachNewEffect(Effect);
        base.OnCast();
    }

    public virtual void OnEffect()
    {
        player.ApplyStylePoints(PlayerController.MoveStyle.TechniqueBurningBlade);
    }

    private CombatMove burningBladeCastMove;

    private void CreateMove()
    {
        burningBladeCastMove = new CombatMove("techcastblade", 0.04f);
        burningBladeCastMove.AddAction(0, new CMADisableDamage(true));
        burningBladeCastMove.AddAction(0, new CMAPlaySound("burningBladeCast", false, true));
        burningBladeCastMove.AddAction(0, new CMAAnim("Generic_Technique_Cast", 1, 0, 0, 0, true, true));
        burningBladeCastMove.AddAction(0, new CMAParticles("flamingPulse", this.player.transform, Vector3.zero, Quaternion.identity));
        burningBladeCastMove.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.FALSE));
        // Frame 15 casts the technique, frame 25 hits everything in the full -180 to 180 arc, and
        // frame 29 restores a cancel flag and clears input.
        burningBladeCastMove.AddAction(15, new CMACastTechnique());
        burningBladeCastMove.AddAction(25, new CMABlurDOF(0.1f));
        burningBladeCastMove.AddAction(25, new CMACameraShake(1, 0.07f, new Vector2(0, -12), 0.35f));
        burningBladeCastMove.AddAction(25, new CMARadialDamage(0, DamageType.HeavySpecial, 2, 10, 2.0f, 6.0f, -180, 180, 0, "hitmeleehard", "", "blocked", "", false, false));
        burningBladeCastMove.AddAction(29, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE));
		burningBladeCastMove.AddAction(29, new CMAResetInput());
    }

    /// <summary>
    /// Created lazily and reused, so OnCast attaches and OnEnd ends the same instance.
    /// </summary>
    private FireBladeDamageEffect Effect
    {
        get
        {
            if (_CachedEffect == null)
            {
                _CachedEffect = new FireBladeDamageEffect(this);
            }
            return _CachedEffect;
        }
    }
    private FireBladeDamageEffect _CachedEffect;

    class FireBladeDamageEffect : ActorEffect
    {
        protected BsTechBurningBlade Technique;
        protected SyberioAudioSource Sound;
        protected CameraController cam;

        public FireBladeDamageEffect(BsTechBurningBlade Technique)
            : base(-1f)
        {
            this.Technique = Technique;
        }

        public override bool AttachEffect(ActorController ctrl)
        {
            var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
            cam = (CameraController)UnityEngine.Object.FindObjectOfType(typeof(CameraController));

            // Sound and particles are parented to the weapon transform, so they follow the blade
            // while the effect lasts.
            Transform bone = ctrl.Weapon.transform;
            if (SoundBank.Play("burningBladeLoop", bone.position, out Sound))
            {
                Sound.transform.parent = bone;
                Sound.transform.localPosition = Vector3.zero;
                Sound.AudioSource.loop = true;
            }
            else
            {
                // A null Sound tells DetachEffect there is no loop to fade.
                Sound = null;
            }
            if (effects != null)
            {
                effects.EmitCustom("flamingBlade", bone, Vector3.zero, Quaternion.identity);
            }

            return base.AttachEffect(ctrl);
        }

        public override void DetachEffect(ActorController ctrl)
        {
            base.DetachEffect(ctrl);
            var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
            if (effects != null)
            {
                effects.CancelCustom("flamingBlade");
            }
            if (Sound != null)
            {
                Sound.AudioSource.loop = false;
                Sound.FadeOutAndStop(0.5f);
                Sound.transform.parent = null;
            }
        }

        public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            // Only light and heavy melee get the rescaling, spirit drain and bonuses; every other
            // damage type goes straight to the base.
            if (damageType == DamageType.LightMelee || damageType == DamageType.HeavyMelee)
            {
					EquipmentItemData weaponData = PlayerController.Instance.GetWeaponItemData();

					if(weaponData.Item == BsEquipmentItems.Soulshank)
					{
						Gunblade.CombatAttributes techAttributes 	= PlayerController.Instance.GetGunbladeAttributes();
			    		// Undoes the gun shot scale and applies the technique scale:
			    		// shotDamageScale 2 and techniqueDamageScale 1.5 give 0.5 * 1.5 = 0.75.
			    		float techDamageMultiplier 					= (1/techAttributes.shotDamageScale) * techAttributes.techniqueDamageScale;

						Damage *= techDamageMultiplier;
					}

                ActorController enemy = target.GetComponent<ActorController>();
                if (enemy != null)
                {
                    SoundBank.Play("burningbladehit", target.transform.position);
                    // Points from the target toward the attacker, flattened to the ground plane so
                    // the hit particles face horizontally.
                    Vector3 dir = ctrl.transform.position - target.transform.position;
                    dir.y = 0;
                    dir.Normalize();
                    enemy.EmitParticles("fireBladeHit", dir, true);
                }
                Technique.OnEffect();
                // Uses Damage after any Soulshank rescaling: gain 0.1, damage 10, both multipliers
                // 1 drains 0.1 * 10 * 2 = 2 spirit.
                PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut *
    				    Damage * 2 * (1.0f/PlayerController.Instance.spiritGainMultiplier) * PlayerController.Instance.spiritDrainMultiplier;
                if (cam != null)
                {
                    cam.FocalScale = 0.1f;
                }
                // The base result is scaled first and the linear bonus added last.
                return base.DealDamage(ctrl, Damage, damageType, target) * Technique.DamageMultiplicativeBonus + Technique.DamageLinearBonus;
            }
            return base.DealDamage(ctrl, Damage, damageType, target);
        }
    }
}
