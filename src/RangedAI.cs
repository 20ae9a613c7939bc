/*
 * Specializes the enemy brain for a ranged thrower. Awake adds ranged aggressive, defensive,
 * neutral and retreat states on top of the base ones, replacing any with the same names. It also
 * installs ranged damage and move actor states and builds the "throwHigh" and "throwLow" moves.
 * Each AI tick disables the controller's collision handling and holds the minimum damage reaction
 * level at 1 before the base update. The states read its positions, timings and chances, and the
 * retreat state calls SlotChange.
 */
using UnityEngine;

public class RangedAI : CorruptedAI
{
    public Vector3 RetreatPosition;
    public Vector3 FirePosition;
    public string projectilePrefabName;

    public float projectilesSkipChance;
    public float projectilesMaxSkipChance;
    public float attackingSkipChance;
    /// <summary>
    /// SlotIndex is not read by any code shown here.
    /// </summary>
    public int SlotIndex;

    public float attackVariance = 10.0f;
    public float attackMinTime = 5.0f;
    public float neutralWaitTime = 3.0f;
    public float neutralWaitTimeVariance = 1.0f;
    public float retreatChance = 0.15f;
    public float retreatResponseTime = 5.0f;
    public float retreatResponseChance = 0.8f;

    /// <summary>
    /// Compared against a squared distance, so 9 means within 3 units of FirePosition.
    /// </summary>
    public float untargetableSqrDist = 9.0f;

    public float damageAngryThreshold = 10.0f;

    public string rangedAttackStyle = "throwLow";

    protected override void AIUpdate()
    {
        if (ctrl.collisionInfo != null)
        {
            // Collision handling is switched off again on every tick rather than once.
            ctrl.collisionInfo.collisionEnabled = false;
        }

        //Makes some enemy actually hittable
        ctrl.defaultMinDamageReactLevel = 1;

        base.AIUpdate();
    }

    public virtual void UpdateTargettable()
    {
        // Targetable only while alive, with health above 0, and within the untargetable radius.
        // Example: 2 units away gives 4 < 9, so it is targetable.
        if ((ctrl.transform.position - FirePosition).sqrMagnitude < untargetableSqrDist && ctrl.isAlive && ctrl.CurHealth > 0f)
        {
            ctrl.isValidTarget = true;
        }
        else
        {
            ctrl.isValidTarget = false;
        }
    }

    public override void Awake()
    {
        base.Awake();

        // base.Awake fills ctrl from GetComponent; without it, nothing below is set up.
        if (ctrl == null)
        {
            return;
        }

        AddState(new AIRangedAggressive());
        AddState(new AIRangedDefensive());
        AddState(new AIRangedNeutral());
        AddState(new AIRangedRetreat());

        ctrl.stateCatalog.AddState(new ASRangedDamage());
        ctrl.stateCatalog.AddState(new ASRangedMove());

        // Both throw moves share the same action sequence and differ only in the sound and throw
        // parameters at step 17. Steps 2 and 18 raise and then restore the minimum damage reaction
        // level. projectilePrefabName and the "B_Wrist_L" child are resolved at Awake, so they
        // must already be set.
        CombatMove move = new CombatMove("throwHigh", .04f);
        move.AddAction(0, new CMAAnim("Throw", 1.0f, 0, 0, 4, true, true, 4));
        move.AddAction(0, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(0, new CMASetTurnSpeed(0));
        move.AddAction(0, new CMARotate(0, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(2, new CMASetMinDamageReactLevel(2, false));
        move.AddAction(5, new CMAResetInput());
        move.AddAction(8, new CMAPrepareProjectile(projectilePrefabName, BSUtil.FindChildTransform(ctrl.gameObject, "B_Wrist_L")));
        move.AddAction(17, new CMAPlaySound("throwrock"));
        move.AddAction(17, new CMAThrowProjectile(2.0f));
        move.AddAction(18, new CMAResetMinDamageReactLevel());
        ctrl.actions.AddMove(move);

        move = new CombatMove("throwLow", .04f);
        move.AddAction(0, new CMAAnim("Throw", 1.0f, 0, 0, 4, true, true, 4));
        move.AddAction(0, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(0, new CMASetTurnSpeed(0));
        move.AddAction(0, new CMARotate(0, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(2, new CMASetMinDamageReactLevel(2, false));
        move.AddAction(5, new CMAResetInput());
        move.AddAction(8, new CMAPrepareProjectile(projectilePrefabName, BSUtil.FindChildTransform(ctrl.gameObject, "B_Wrist_L")));
        move.AddAction(17, new CMAPlaySound("throwmolotov"));
        move.AddAction(17, new CMAThrowProjectile(3.0f, false, 0.25f));
        move.AddAction(18, new CMAResetMinDamageReactLevel());
        ctrl.actions.AddMove(move);

        // The name rangedAttackStyle defaults to, "throwLow", is the move that the ranged states
        // trigger.
        ctrl.AlwaysTargetable = true;
        ctrl.TargetSizeScale = 2.0f;
        ctrl.enabledSlowmoCombat = false;
    }

    public void SlotChange()
    {
        // Only a shooting-gallery combat can reassign slots; in any other combat this does
        // nothing.
        BsShootingGalleryController shootingGalleryScript = ctrl.currentCombatController as BsShootingGalleryController;

        if (shootingGalleryScript != null)
            shootingGalleryScript.MoveEnemyToNewSlot(this);
    }

    public override void Reset()
    {
        base.Reset();

        // Restores both reaction levels to 1 after the base reset.
        ctrl.defaultMinDamageReactLevel = 1;

        ctrl.minDamageReactLevel = 1;
    }
}
