/*
 * Unrelenting Assault technique: while active, it turns on the melee move modifier, lets basic
 * horizontal slash endings chain straight back into the basic starting slashes, and charges extra
 * spirit on melee hits. OnStart registers the cast move and emits an activation effect. OnCast
 * sets the modifier and damage delegate, rebuilds the moves, remaps the L, L2, R and R2 styles,
 * splices the slash chains and attaches the drain effect. OnEnd, only after a cast, reverses each
 * step, clears the current and next combo and ends the effect.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechUnrelentingAssault : BsTechnique
{
    public float DamageLinearBonus;
    public float DamageMultiplicativeBonus;

    public override BsTechniques TechniqueType
    {
        get { return BsTechniques.UnrelentingAssault; }
    }

    private class UnrelentingAssaultEffect : ActorEffect
    {
        protected BsTechUnrelentingAssault Technique;

        public UnrelentingAssaultEffect(BsTechUnrelentingAssault Technique)
            : base(-1.0f)
        {
            this.Technique = Technique;
        }
                        
        public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
        {
            if (damageType == DamageType.LightMelee || damageType == DamageType.HeavyMelee)
            {
                // burn up spirit more quickly if higher effective damaging
                var combined = PlayerController.Instance.GetWeaponItemData();
                // For the Soulshank the blade scale is divided out and the technique scale
                // applied: 10 with blade scale 2 and technique scale 1.5 gives 7.5, and this
                // rescaled value is also what reaches base.DealDamage.
                if (combined.Item == BsEquipmentItems.Soulshank)
                {
                    Gunblade.CombatAttributes specificStats = PlayerController.Instance.GetGunbladeAttributes();
                    Damage *= 1.0f / specificStats.bladeDamageScale * specificStats.techniqueDamageScale;
                }
                // With gain factor 0.1, Damage 7.5 and both multipliers at 1, a hit costs 0.375
                // spirit.
                PlayerController.Instance.CurSpirit -= BsGame.Instance.GameplaySettings.UpgradeSettings.SpiritGainByDamageOut * Damage * 0.5f * (1.0f / PlayerController.Instance.spiritGainMultiplier) * PlayerController.Instance.spiritDrainMultiplier;
            }
            return base.DealDamage(ctrl, Damage, damageType, target);
        }
    }

    private UnrelentingAssaultEffect _CachedEffect;

    /// <summary>
    /// Cached so the effect attached in OnCast is the same one OnEnd ends.
    /// </summary>
    private UnrelentingAssaultEffect Effect
    {
        get
        {
            if (_CachedEffect == null)
            {
                _CachedEffect = new UnrelentingAssaultEffect(this);
            }
            return _CachedEffect;
        }
    }

    public override string OnStart()
    {
        base.OnStart();
        CreateMove();

        // Like other emits this one checks that the bank exists.
        if (EffectBank.InstanceExists)
        {
            SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("UnrelentingAssaultActivate", player.transform, Vector3.zero, Quaternion.identity);
        }

        return "techcastunrelenting";
    }

    public override void OnCast()
    {
        player.moveModifiers.UnrelentingAssault = true;
        // Stored as a delegate, so the damage is computed from the stats at the moment it is
        // invoked.
        player.moveModifiers.UnrelentingAssaultDamage = GetDamage;

        // Moves are rebuilt after the modifier changes; the style remap and chain splicing below
        // come after the rebuild.
        player.ResetMoves();

        player.AddMoveStyleLookup("L", PlayerController.MoveStyle.TechniqueUnrelentingAssault);
        player.AddMoveStyleLookup("L2", PlayerController.MoveStyle.TechniqueUnrelentingAssault);
        player.AddMoveStyleLookup("R", PlayerController.MoveStyle.TechniqueUnrelentingAssault);
        player.AddMoveStyleLookup("R2", PlayerController.MoveStyle.TechniqueUnrelentingAssault);

        /* insert the basic slashes at the beginning of all horizontal slash endings */
        foreach (var endingSlash in player.endingBasicHorizSlashes)
        {
            // Each starting slash is inserted at the front, so starting slashes A then B on an
            // ending list [X] give [B, A, X]; the Contains check stops a repeat cast from adding
            // duplicates.
            foreach (var startingSlash in player.startingBasicHorizSlashes)
            {
                if (!endingSlash.nextMoves.Contains(startingSlash))
                {
                    endingSlash.nextMoves.Insert(0, startingSlash);
                }
            }
        }

        if (EffectBank.InstanceExists)
        {
            EffectBank.Instance.EmitCustom("unrelentingAssaultActive", player.Weapon.transform, Vector3.zero, Quaternion.identity);
        }

        player.AttachNewEffect(Effect);

        base.OnCast();
    }

    public override void OnEnd()
    {
        if (HasCasted)
        {
            player.moveModifiers.UnrelentingAssault = false;
            player.ResetMoves();

            // Any combo in progress is dropped when the chains are restored.
            player.currentCombo = null;
            player.nextCombo = null;

            player.AddMoveStyleLookup("L", PlayerController.MoveStyle.LeftSlash);
            player.AddMoveStyleLookup("L2", PlayerController.MoveStyle.LeftSlash);
            player.AddMoveStyleLookup("R", PlayerController.MoveStyle.RightSlash);
            player.AddMoveStyleLookup("R2", PlayerController.MoveStyle.RightSlash);

            foreach (var endingSlash in player.endingBasicHorizSlashes)
            {
                foreach (var startingSlash in player.startingBasicHorizSlashes)
                {
                    if (endingSlash.nextMoves.Contains(startingSlash))
                    {
                        // RemoveAll compares by reference and drops every occurrence of the
                        // starting slash from the list.
                        endingSlash.nextMoves.RemoveAll(slash => (object)slash == (object)startingSlash);
                    }
                }
            }

            if (EffectBank.InstanceExists)
            {
                EffectBank.Instance.CancelCustom("unrelentingAssaultActive");
            }
            Effect.End();
        }

        base.OnEnd(); 
    }

    private void CreateMove()
    {
        CombatMove move = new CombatMove("techcastunrelenting", 0.04f);

        // Damage is disabled and damage-cancel blocked from step 0, the technique casts at 14, and
        // steps 31 to 34 reopen dodge, block, attack and damage cancels.
        move.AddAction(0, new CMADisableDamage(true));
        move.AddAction(0, new CMAPlaySound("unrelentingcast", false, true));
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

    private float GetDamage(ActorController actor)
    {
        // A fixed base of 5 is scaled by the multiplier and gets the linear bonus, then the blade
        // modifier: multiplier 1.2 and bonus 2 give 8, and a modifier of 1.5 gives 12.
        float rounds = 5f * DamageMultiplicativeBonus + DamageLinearBonus;
        rounds *= player.BaseDamageModifierBlade;
        return rounds;
    }
}
