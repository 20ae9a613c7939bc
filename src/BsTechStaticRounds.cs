/*
 * Static Rounds technique: while active, it turns on the player's static-rounds move modifier and
 * charges extra spirit for each ranged hit. OnStart registers the cast move and returns its name.
 * OnCast sets the modifier and its damage delegate, rebuilds the moves, remaps the T and T2 style
 * lookups, emits a weapon effect and attaches the drain effect. OnEnd undoes these only if the
 * cast happened, but cancels the weapon effect either way before the base reset.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechStaticRounds : BsTechnique
{
    public float DamageLinearBonus;
    public float DamageMultiplicativeBonus;

    public override BsTechniques TechniqueType
    {
        get { return BsTechniques.StaticRounds; }
    }

    private class StaticRoundsEffect : ActorEffect
    {
        protected BsTechStaticRounds Technique;

        public StaticRoundsEffect(BsTechStaticRounds Technique)
            : base(-1.0f)
        {
            this.Technique = Technique;
        }
                        
        public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            // Only ranged hits drain; gain factor 0.1, Damage 20 and both multipliers at 1 cost
            // 0.1*20*0.5 = 1 spirit.
            if (damageType == DamageType.LightRanged || damageType == DamageType.HeavyRanged)
            {
                // burn up spirit more quickly if higher effective damaging
                PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut * Damage * 0.5f * (1.0f / PlayerController.Instance.spiritGainMultiplier) * PlayerController.Instance.spiritDrainMultiplier;
            }
            return base.DealDamage(ctrl, Damage, damageType, target);
        }
    }

    private StaticRoundsEffect _CachedEffect;

    /// <summary>
    /// Cached so the effect attached in OnCast is the same one OnEnd ends.
    /// </summary>
    private StaticRoundsEffect Effect
    {
        get
        {
            if (_CachedEffect == null)
            {
                _CachedEffect = new StaticRoundsEffect(this);
            }
            return _CachedEffect;
        }
    }

    public override string OnStart()
    {
        CreateMoves();
        return "techstaticrounds";
    }

    public override void OnCast()
    {
        player.moveModifiers.StaticRounds = true;
        // The modifier holds a delegate, so damage is computed from the stats at the moment it is
        // invoked, not fixed at cast time.
        player.moveModifiers.StaticRoundsDamage = GetDamage;

        // Moves are rebuilt after the modifier changes, and the T and T2 lookups then score shots
        // as this technique.
        player.ResetMoves();

        player.AddMoveStyleLookup("T", PlayerController.MoveStyle.TechniqueStaticRounds);
        player.AddMoveStyleLookup("T2", PlayerController.MoveStyle.TechniqueStaticRounds);

        Transform AttachPoint = player.Weapon.transform;

        if (EffectBank.InstanceExists)
        {
            EffectBank.Instance.EmitCustom("staticRounds", AttachPoint, Vector3.zero, Quaternion.identity);
        }

        player.AttachNewEffect(Effect);

        base.OnCast();
    }

    public override void OnEnd()
    {
        if (HasCasted)
        {
            player.moveModifiers.StaticRounds = false;
            player.ResetMoves();

            // Restores the plain revolver style that OnCast replaced.
            player.AddMoveStyleLookup("T", PlayerController.MoveStyle.RevolverShot);
            player.AddMoveStyleLookup("T2", PlayerController.MoveStyle.RevolverShot);
            Effect.End();
        }

        // Runs whether or not the cast happened.
        if (EffectBank.InstanceExists)
        {
            EffectBank.Instance.CancelCustom("staticRounds");
        }

        base.OnEnd();
    }

    private float GetDamage(ActorController actor)
    {
        // Starts from the current shot damage; for the Soulshank the shot scale is divided out and
        // the technique scale applied, so 10 with shot scale 2 and technique scale 1.5 becomes
        // 7.5.
        float rounds = PlayerController.Instance.GetShotInfo().shotDamage;

        var combined = PlayerController.Instance.GetWeaponItemData();
        if (combined.Item == BsEquipmentItems.Soulshank)
        {
            Gunblade.CombatAttributes specificStats = PlayerController.Instance.GetGunbladeAttributes();
            rounds *= 1.0f / specificStats.shotDamageScale * specificStats.techniqueDamageScale;
        }

        // Multiplier first, then the linear bonus, then the gun modifier: 7.5*2+3 = 18, and a
        // modifier of 1.0 keeps 18.
        rounds *= DamageMultiplicativeBonus;
        rounds += DamageLinearBonus;
        rounds *= player.BaseDamageModifierGun;
        return rounds;
    }

    private void CreateMoves()
    {
        // Charge animation and hand particles start at step 0, slow motion at 14, the cast with
        // blur, shake and hit particles at 15, and attack, dodge, damage and walk cancels open
        // from 25 to 32.
        CombatMove move = new CombatMove("techstaticrounds", 0.04f);

        move.AddAction(0, new CMADisableDamage(true));
        move.AddAction(0, new CMAAnim("Weapon_Charges", 1.0f, 0, 0, 5, true, true, 3, true, false, true));
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMARepeatingParticles("staticFistBlock", BSUtil.FindChildTransform(player.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 18));
        move.AddAction(0, new CMAPlaySound("staticrevolvercast", false, true));
        move.AddAction(14, new CMASlowMo(0.85f, 1.0f, 0.25f, 0.25f));
        move.AddAction(15, new CMACastTechnique());
        move.AddAction(15, new CMABlurDOF(0.6f));
        move.AddAction(15, new CMACameraShake(1.0f, 0.05f, new Vector2(5.0f, -5.0f), 0.4f));
        move.AddAction(15, new CMAParticles("staticFistBlockHit", BSUtil.FindChildTransform(player.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
        move.AddAction(15, new CMAResetInput());
        move.AddAction(25, new CMASetAttackCancel(true));
        move.AddAction(28, new CMASetDodgeCancel(true));
        move.AddAction(30, new CMASetDamageCancel(true));
        move.AddAction(32, new CMASetWalkCancel(true));
        move.AddAction(35, new CMAResetInput());

        player.actions.AddMove(move);
    }
}
