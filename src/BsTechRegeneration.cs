/*
 * Regeneration technique: the cast move attaches a heal effect to the player, and while it is
 * attached each hit the player deals heals them in proportion to the damage and costs extra
 * spirit. OnStart registers the cast move and returns its name. OnCast attaches the cached effect,
 * and OnEnd ends that same instance if the cast happened. The effect's attach step starts looping
 * particles and sound on the pelvis bone, and its detach step stops them.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechRegeneration : BsTechnique
{
    public float HealPerSecond;

    public override BsTechniques TechniqueType
    {
        get
        {
            return BsTechniques.Regeneration;
        }
    }

    /// <summary>
    /// Its DealDamage override turns the damage dealt into healing and an added spirit cost.
    /// </summary>
    private class HealEffect : ActorEffect
    {
        protected BsTechRegeneration technique;

        protected Transform attachPoint;

        protected SyberioAudioSource Sound;

        public HealEffect(BsTechRegeneration tech, Transform AttachPoint)
            : base(-1.0f)
        {
            technique = tech;
            attachPoint = AttachPoint;
        }

        public override bool AttachEffect(ActorController ctrl)
        {
            EffectBank effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;

            if (PlayerController.InstanceExists)
            {
                PlayerController.Instance.CombatMetrics.TimesRecoveredHealth++;
            }

            if (BSPlayerStats.Instance.Health < 15.0f)
            {
                BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("RecoverFromLessThan1Health");
            }

            if (effectBank != null)
            {
                effectBank.StartEmitParticles("regeneration", attachPoint, Vector3.zero, Quaternion.AngleAxis(90.0f, Vector3.back));
            }
            // The looping sound is parented to the attach point so it follows the bone; if
            // playback fails, Sound is cleared so DetachEffect skips the fade.
            if (SoundBank.Play("regenerationloop", attachPoint.position, out Sound))
            {
                Sound.transform.parent = attachPoint;
                Sound.transform.localPosition = Vector3.zero;
                Sound.AudioSource.loop = true;
            }
            else
            {
                Sound = null;
            }
            return base.AttachEffect(ctrl);
        }

        public override void DetachEffect(ActorController ctrl)
        {
            base.DetachEffect(ctrl);

            EffectBank effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;

            if (effectBank != null)
            {
                effectBank.StopEmitParticles("regeneration");
            }

            if (Sound != null)
            {
                // Looping is turned off before the half-second fade, and the source is unparented
                // so it stops following the bone while it fades.
                Sound.AudioSource.loop = false;
                Sound.FadeOutAndStop(0.5f);
                Sound.transform.parent = null;
            }
        }

        public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            // Spirit cost scales with damage and HealPerSecond; gain factor 0.1, Damage 20,
            // HealPerSecond 0.2 and multiplier 1 cost 0.1*20*0.15 = 0.3 spirit.
            PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut * Damage * (technique.HealPerSecond * 0.75f) * (1.0f / PlayerController.Instance.spiritGainMultiplier);
            // Healing is HealPerSecond times the damage, not a rate over time: Damage 20 at 0.2
            // heals 4.
            ctrl.CurHealth += technique.HealPerSecond * Damage;
            return base.DealDamage(ctrl, Damage, damageType, target);
        }
    }

    private HealEffect _CachedEffect;

    /// <summary>
    /// Built on first use because it needs the player's bone, and player is only assigned in
    /// Activate; caching lets OnEnd end the same instance OnCast attached.
    /// </summary>
    private HealEffect Effect
    {
        get
        {
            if (_CachedEffect == null)
            {
                _CachedEffect = new HealEffect(this, BSUtil.FindChildTransform(player.gameObject, "Skeleton_Nulls_Root:Pelvis"));
            }
            return _CachedEffect;
        }
    }

    public override string OnStart()
    {
        base.OnStart();
        CreateMove();
        return "techcastregen";
    }

    public override void OnCast()
    {
        player.AttachNewEffect(Effect);
        base.OnCast();
        player.ApplyStylePoints(PlayerController.MoveStyle.TechniqueRegeneration, false);
    }

    public override void OnEnd()
    {
        if (HasCasted)
        {
            Effect.End();
        }
    }

    private void CreateMove()
    {
        CombatMove move = new CombatMove("techcastregen", 0.04f);

        // Damage is disabled and damage-cancel blocked from step 0, the technique casts at 14, and
        // steps 31 to 34 reopen dodge, block, attack and damage cancels.
        move.AddAction(0, new CMADisableDamage(true));

        move.AddAction(0, new CMAPlaySound("regenerationcast", false, true));
        move.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1.0f, 0, 0, 6, true, true, 3, true, false, true));

        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(14, new CMACastTechnique());
        move.AddAction(14, new CMAResetInput());
        move.AddAction(31, new CMASetDodgeCancel(true));
        move.AddAction(32, new CMASetBlockCancel(true));
        move.AddAction(33, new CMASetAttackCancel(true));
        move.AddAction(34, new CMASetDamageCancel(true));

        player.actions.AddMove(move);
    }
}
