/*
 * Registers a cast move when the technique starts and returns its name; at frame 14 the move
 * queues the cast. OnCast then attaches one cached shield effect. The shield emits barrier
 * particles and a looping sound at AttachBone. Each hit taken is scaled by a blocked or unblocked
 * factor, moves spirit up or down, may stun the attacker, and raises the loop volume. The effect's
 * lastHitTime is shared with Update, which fades the volume back to normal over FadeVolumeTime.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechChargedBarrier : BsTechnique
{
    public Transform AttachBone;
    public Transform OnHitEffectBone;
    /// <summary>
    /// Loop volume when no hit is recent; it is also written back on detach.
    /// </summary>
    public float NormalActiveVolume = 0.6f;
    /// <summary>
    /// Loop volume right at the moment of a hit.
    /// </summary>
    public float HitActiveVolume = 1f;
    /// <summary>
    /// Seconds taken to fade from HitActiveVolume back to NormalActiveVolume.
    /// </summary>
    public float FadeVolumeTime = 2f;
    /// <summary>
    /// A multiplier on unblocked damage rather than an amount removed: 0.5 keeps half of each hit.
    /// </summary>
    public float DamageReductionPercent = 0.5f;
    /// <summary>
    /// Multiplier on blocked damage; at its default of 0, blocked hits pass zero damage to the
    /// base.
    /// </summary>
    public float DamageReductionPercentBlocked;
    public bool StunAttackers;
    public bool StunAttackersWhenBlocking;

    public override BsTechniques TechniqueType { get { return BsTechniques.ChargedBarrier; } }

    public override string OnStart()
    {
        base.OnStart();
        // CreateMove registers the move itself, so nothing else is added here.
        CreateMove();
        return "techcastbarrier";
    }

    private ShieldEffect Effect
    {
        get
        {
            if (_CachedEffect == null)
            {
                _CachedEffect = new ShieldEffect(this, AttachBone, OnHitEffectBone);
            }

            return _CachedEffect;
        }
    }
    private ShieldEffect _CachedEffect;

    public override void OnCast()
    {
        player.AttachNewEffect(Effect);
        base.OnCast();
    }
		

    public override void OnEnd()
    {
        if (HasCasted)
        {
            Effect.End();
        }
    }

    public virtual void OnEffect()
    {
        player.ApplyStylePoints(PlayerController.MoveStyle.TechniqueChargedBarrier);
    }

    private void CreateMove()
    {
        // The cast fires at frame 14, then dodge, block, attack and damage cancels reopen one per
        // frame from 31 to 34.
        CombatMove move = new CombatMove("techcastbarrier", 0.04f);
        move.AddAction(0, new CMADisableDamage(true));
        move.AddAction(0, new CMAPlaySound("chargedbarriercast", false, true));
        move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1, 0, 0, 6, true, true));
        // Damage cannot cancel the cast from frame 0 until frame 34.
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(14, new CMACastTechnique());
        move.AddAction(14, new CMAResetInput());
        move.AddAction(31, new CMASetDodgeCancel(true));
        move.AddAction(32, new CMASetBlockCancel(true));
        move.AddAction(33, new CMASetAttackCancel(true));
        move.AddAction(34, new CMASetDamageCancel(true));
        player.actions.AddMove(move);
    }

    class ShieldEffect : ActorEffect
    {
        protected BsTechChargedBarrier Technique;
        protected Transform AttachPoint;
        protected Transform HitAttachBone;
        protected SyberioAudioSource Sound;
        /// <summary>
        /// Time of the most recent hit; Update reads it to compute the loop volume.
        /// </summary>
        private float lastHitTime;

        public ShieldEffect(BsTechChargedBarrier Technique, Transform AttachPoint, Transform HitAttachBone)
            : base(-1f)
        {
            this.Technique = Technique;
            this.AttachPoint = AttachPoint;
            this.HitAttachBone = HitAttachBone;
        }

        public override bool AttachEffect(ActorController ctrl)
        {
            var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
            if (effects != null)
            {
                effects.EmitCustom("chargedBarrier", AttachPoint, Vector3.zero, Quaternion.identity);
            }
            if (SoundBank.Play("chargedbarrierloop", AttachPoint.position, out Sound))
            {
                Sound.transform.parent = AttachPoint;
                Sound.transform.localPosition = Vector3.zero;
                Sound.AudioSource.loop = true;
            }
            else
            {
                Sound = null;
            }
            // Puts the last hit one full fade window in the past, so Time.time already sits at the
            // end of the window Update interpolates over.
            lastHitTime = Time.time - Technique.FadeVolumeTime;
            return base.AttachEffect(ctrl);
        }

        public override void DetachEffect(ActorController ctrl)
        {
            base.DetachEffect(ctrl);
            var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
            if (effects != null)
            {
                effects.CancelCustom("chargedBarrier");
            }
            if (Sound != null)
            {
                Sound.AudioSource.loop = false;
                Sound.FadeOutAndStop(0.5f);
                Sound.transform.parent = null;
                Sound.Volume = Technique.NormalActiveVolume; // so next play starts at the normal volume
            }
        }

        public override float TakeDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject source)
        {
            // Blocking gains spirit at half rate; not blocking drains it at half rate, divided by
            // the gain multiplier.
            if (ctrl.IsBlocking)
            {
                // Gain 0.1, damage 20 and multiplier 1 add 0.1 * 20 * 1 * 0.5 = 1 spirit.
                PlayerController.Instance.CurSpirit += BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageIn *
                Damage * PlayerController.Instance.spiritGainMultiplier * 0.5f;
                
                Damage *= Technique.DamageReductionPercentBlocked;
                if (Technique.StunAttackersWhenBlocking)
                {
                    // Counter-hits the attacker for 0 damage as LightSpecial, only if the source
                    // has an IDamageable component.
                    IDamageable victim = (IDamageable)source.GetComponent(typeof(IDamageable));
                    if (victim != null)
                    {
                        victim.TakeDamage(ctrl.gameObject, 0, 2, 1f, "ForcefieldHit", "", 0.5f, DamageType.LightSpecial, false);
                    }
					
					// Style points are granted only when the stun option is on.
					Technique.OnEffect();
                }
            }
            else
            {
                PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageIn *
                    Damage * (1.0f / PlayerController.Instance.spiritGainMultiplier) * 0.5f;

                Damage *= Technique.DamageReductionPercent;
                if (Technique.StunAttackers)
                {
                    IDamageable victim = (IDamageable)source.GetComponent(typeof(IDamageable));
                    if (victim != null)
                    {
                        victim.TakeDamage(ctrl.gameObject, 0, 2, 1f, "ForcefieldHit", "", 0.5f, DamageType.LightSpecial, false);
                    }

                    Technique.OnEffect();
                }
            }
			
            // Runs for every hit in either branch: particles face the attacker on the ground
            // plane, and the lightning is emitted at HitAttachBone.
            Vector3 dir = source.transform.position - ctrl.transform.position;
            dir.y = 0;
            dir.Normalize();
            ctrl.EmitParticles("ForcefieldHit", dir, true);
            SoundBank.Play("chargedbarrierhit", ctrl.transform.position);
            var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
            if (effects != null)
            {
                effects.EmitCustom("chargedBarrierLightning", HitAttachBone, Vector3.zero, Quaternion.identity);
            }
            // Restarts the volume fade from HitActiveVolume.
            lastHitTime = Time.time;
            // The base receives the already reduced damage.
            return base.TakeDamage(ctrl, Damage, damageType, source);
        }

        public override bool Update(ActorController ctrl)
        {
            if (Sound != null)
            {
                // Interpolates between HitActiveVolume at lastHitTime and NormalActiveVolume at
                // lastHitTime + FadeVolumeTime.
                Sound.Volume = SyberioUtils.LerpMinMax(Time.time, lastHitTime, lastHitTime + Technique.FadeVolumeTime, Technique.HitActiveVolume, Technique.NormalActiveVolume);
            }
            return base.Update(ctrl);
        }
    }
}
