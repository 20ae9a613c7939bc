/*
 * Sets up a melee enemy's AI and fills its controller's move catalog. Awake registers three AI
 * states and a block action state, then builds timed combat, hit-react, death, spawn, taunt and
 * QTE moves; each move is a list of actions keyed by number. Inspector flags read during Awake
 * decide which death and spawn moves exist, so those flags must be set before Awake runs. At
 * runtime the class resets the controller's damage react ceiling on every AI tick and rebuilds a
 * list of higher-priority enemies on each enable. It can also force a delayed-release death,
 * either from Start or through PostDeathRelease.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Each override below (Awake, AIUpdate, Reset, OnEnable) calls its base method first and then adds
/// its own steps. All move setup writes into ctrl, so the class relies on the inherited controller
/// being present.
/// </summary>
public class CorruptedAI : EnemyAI
{
    #region data

    public float jumpDistance = 3f;
    public float maxJumpDistance = 6f;
    public float damageCheckTime = 1.5f;
    public float damageCheckTimeVariance = .5f;
    /// <summary>
    /// Has no default in this class; Reset sets it back to 0 after the base reset.
    /// </summary>
    public float attackDissuasionFactor;
    public float defensiveStateChangeBaseModifier = .20f;
    public float defensiveStateChangeDamageThreshold = 15f;
    public float defensiveStateChangeDamageChance = .40f;
    public float damageFearThreshold = 20f;
    public float damageFearThresholdVariance = 10f;
    public bool fleesFromFear = true;
    public bool fearResponse;
    public float blockTimeoutAfterDamage = .25f;
    public float idleBlockChance = 0.5f;
    public float attackChargingPlayerChance = .75f;
    public int lastBlockCheck;
    /// <summary>
    /// Read only while AddCombatMoves runs. When true, "dead" stops before the death effect and a
    /// separate "deadrelease" move is registered, and simpleDeathOnly is then ignored.
    /// </summary>
    public bool delayedReleaseDeath;
    /// <summary>
    /// Read in Start. The move that PostDeathRelease starts, "deadrelease", is registered only when
    /// delayedReleaseDeath is also true.
    /// </summary>
    public bool playDelayedDeathOnStart;
    /// <summary>
    /// Only consulted when delayedReleaseDeath is false. True leaves "dead" as the only death move,
    /// and it is registered for the Neutral direction alone.
    /// </summary>
    public bool simpleDeathOnly; //Some fights need to simplfy  the corrupted's deaths cause environment works

    /// <summary>
    /// Filled in OnEnable with enemies whose AIPriority is strictly higher than this actor's. It is
    /// created in Awake only after the null ctrl check, so OnEnable depends on Awake having got
    /// past that check.
    /// </summary>
    public List<ActorController> RespectList
    {
        get; private set;
    }
    /// <summary>
    /// Names of the hit reactions grouped as stun reactions: hitsoft, hitnormal, hitmedium and
    /// hitknockedownstun. It overlaps with ctrl.damageMoves but is not the same list:
    /// ctrl.damageMoves gets hitknockedown instead of hitknockedownstun.
    /// </summary>
    public List<string> stunDamageMoves
    {
        get; private set;
    }
    #endregion
    #region producers   
    /// <summary>
    /// Every step after the null check writes into ctrl. An actor without a controller therefore
    /// gets no states, no moves and no RespectList.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        if (ctrl == null)
        {
            return;
        }

        RespectList = new List<ActorController>();
        AddState(new AICorruptedAggro());
        AddState(new AICorruptedNeutral());
        AddState(new AICorruptedDefensive());
        // The block state goes into the controller's own state catalog. The three AI states above
        // go through this class's AddState instead.
        ctrl.stateCatalog.AddState(new ASCorruptedBlock());
        // The same string names the first move that AddCombatMoves registers.
        attackStyle = "fast";
        // Combat moves are registered before QTE moves. The death and spawn sets depend on
        // delayedReleaseDeath, simpleDeathOnly and ctrl.isElite as they stand at this call, so
        // changing those values later does not re-register anything.
        AddCombatMoves();
        AddQTEMoves();
    }
    /// <summary>
    /// Runs after Awake has registered the moves. If delayedReleaseDeath was set, the "deadrelease"
    /// move started through PostDeathRelease already exists at this point.
    /// </summary>
    public virtual void Start()
    {
        if (playDelayedDeathOnStart)
        {
            PostDeathRelease();
        }
    }
    /// <summary>
    /// Each move is a named CombatMove whose actions are keyed by a number, and several actions can
    /// share one key. The single local "move" is reused for every entry, so each block must hand
    /// its move to ctrl.actions.AddMove before the next new CombatMove replaces it.
    /// </summary>
    public void AddCombatMoves()
    {
        CombatMove move;
        // Equals 1/30, about 0.0333. Only the death moves pass this as the second constructor
        // argument; every other move passes 0.04.
        float frameLen = (1f / 30f);

        //Fast hit in combat
        move = new CombatMove("fast", 0.04f);
        // The move opens on the Taunt01 animation with turning set to 0 and a rotation towards the
        // target. At key 15 it switches to the F1 strike, lunges at 30 and checks damage at 35.
        move.AddAction(0, new CMAAnim("Taunt01", 1f, 45, 0, 0, true, false, 4, true, false, false));
        move.AddAction(0, new CMASetMinDamageReactLevel(2, true));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 5, CMARotate.RotateReference.TARGET));
        // The dust and blockedblade cue at 13 are attached to ctrl.transform with a fixed offset.
        // The same offset and sound recur at keys 40 and 58 of neutralTaunt1.
        move.AddAction(13, new CMAParticles("bulletDust", ctrl.transform, new Vector3(1.389251f, 0.000000f, 1.097131f), Quaternion.identity));
        move.AddAction(13, new CMAPlaySound("blockedblade"));
        move.AddAction(15, new CMAAnim("F1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(15, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(15, new CMASetTurnSpeed(300, 5));
        move.AddAction(28, new CMASetTurnSpeed(300, 5));
        move.AddAction(30, new CMAMove(new Vector2(0f, 2f), 5, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(30, new CMAResetInput());
        move.AddAction(35, new CMAPlaySound("swingmeleemedium"));
        // Damage actions in this file differ mainly in the first argument and the third argument.
        // The first is 3 for fast hits, 4 for strong hits and 5 for leaps; the third is 0 or 1.
        // The rest of the numbers and effect names repeat unchanged.
        move.AddAction(35, new CMATargetDamage(3f, DamageType.LightMelee, 0, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(35, new CMAMove(new Vector2(0f, .5f), 10, CMAMove.MoveReference.SELF, false, 0));
        ctrl.actions.AddMove(move);

        //Leap in combat
        move = new CombatMove("leap", 0.04f);
        // leap and leapcombo have identical actions up to key 25. The jump at 25 uses
        // TARGET_RELATIVE movement, whereas the steps in the other attacks are SELF-relative.
        move.AddAction(0, new CMAAnim("Taunt01", 1f, 0, 0, 0, true, false, 4, true, false, false));
        // Damage cancel is switched off for the whole leap; no later action in this move turns it
        // back on.
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(8, new CMAPlaySound("vocalgrowlcorrupted"));
        move.AddAction(25, new CMAAnim("L1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(25, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(25, new CMASetTurnSpeed(300, 5));
        move.AddAction(25, new CMAMove(new Vector2(0f, -1f), 6, CMAMove.MoveReference.TARGET_RELATIVE, false, 21));
        // Turn speed drops back to 0 at 43, before the hit at 52; leapcombo does the same at 46.
        move.AddAction(43, new CMASetTurnSpeed(0, 0));
        move.AddAction(46, new CMAResetInput());
        move.AddAction(47, new CMAPlaySound("stepcorrupted"));
        move.AddAction(52, new CMAPlaySound("swingmeleehard"));
        move.AddAction(52, new CMATargetDamage(5f, DamageType.LightMelee, 1, 0, 0.2f, 2.15f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(67, new CMAMove(new Vector2(0f, -1f), 16, CMAMove.MoveReference.SELF, false, 0));
        ctrl.actions.AddMove(move);

        //Strong In combat
        move = new CombatMove("strong", 0.04f);
        // This move starts its attack animation D1 at key 0 with no taunt lead-in. That puts its
        // hit at 23, the earliest hit of the combat attacks here: fast hits at 35, leapbackcombo
        // at 41, stabcombo at 43 and the leaps at 52.
        move.AddAction(0, new CMAAnim("D1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetMinDamageReactLevel(2, true));
        move.AddAction(0, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
        move.AddAction(14, new CMAResetInput());
        move.AddAction(18, new CMAPlaySound("stepcorrupted"));
        move.AddAction(23, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(23, new CMATargetDamage(4f, DamageType.LightMelee, 1, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        ctrl.actions.AddMove(move);

        //In Combat Stab Combo
        move = new CombatMove("stabcombo", 0.04f);
        // Two hits. A1 starts at 35 and checks damage at 43; A3 is blended in at 53 and checks
        // damage again at 83. The min damage react level of 2 set here is not reset anywhere
        // inside this move.
        move.AddAction(0, new CMASetMinDamageReactLevel(2, true));
        move.AddAction(0, new CMAAnim("Taunt03", 1f, 0, 0, 0, true, false, 4, true, false, false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(16, new CMAPlaySound("hitmeleesoft"));
        move.AddAction(26, new CMAPlaySound("hitmeleesoft"));
        move.AddAction(35, new CMAAnim("A1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(35, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(35, new CMASetTurnSpeed(300, 5));
        move.AddAction(37, new CMAMove(new Vector2(0f, 2f), 6, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(41, new CMASetTurnSpeed(0, 0));
        move.AddAction(43, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(43, new CMAPlaySound("stepcorrupted"));
        move.AddAction(43, new CMATargetDamage(3f, DamageType.LightMelee, 0, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(43, new CMAMove(new Vector2(0f, .5f), 10, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(53, new CMAAnim("A3", 1f, 0, 0, 0, true, true, 10));
        move.AddAction(53, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(53, new CMASetTurnSpeed(150, 0));
        move.AddAction(70, new CMASetTurnSpeed(0, 0));
        move.AddAction(70, new CMAMove(new Vector2(0f, 1f), 11, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(73, new CMAResetInput());
        move.AddAction(76, new CMAPlaySound("stepcorrupted"));
        move.AddAction(79, new CMAPlaySound("stepcorrupted"));
        move.AddAction(83, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(83, new CMAPlaySound("stepcorrupted"));
        move.AddAction(83, new CMATargetDamage(4f, DamageType.LightMelee, 1, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        ctrl.actions.AddMove(move);

        //Leap in Combat
        move = new CombatMove("leapcombo", 0.04f);
        // Same opening as leap. At the hit key 52 it also starts D1 and sets turn speed 175,
        // chaining into a second damage check at 75, where the min damage react level is reset.
        move.AddAction(0, new CMAAnim("Taunt01", 1f, 0, 0, 0, true, false, 4, true, false, false));
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(8, new CMAPlaySound("vocalgrowlcorrupted"));
        move.AddAction(25, new CMAAnim("L1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(25, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(25, new CMASetTurnSpeed(300, 5));
        move.AddAction(25, new CMAMove(new Vector2(0f, -1f), 6, CMAMove.MoveReference.TARGET_RELATIVE, false, 21));
        move.AddAction(46, new CMASetTurnSpeed(0, 0));
        move.AddAction(46, new CMAResetInput());
        move.AddAction(51, new CMAPlaySound("stepcorrupted"));
        move.AddAction(52, new CMAPlaySound("swingmeleehard"));
        move.AddAction(52, new CMATargetDamage(5f, DamageType.LightMelee, 1, 0, 0.2f, 2.15f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(52, new CMASetTurnSpeed(175, 0));
        move.AddAction(52, new CMAAnim("D1", 1f, 0, 0, 0, true, true, 10));
        move.AddAction(52, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(65, new CMAResetInput());
        move.AddAction(65, new CMASetTurnSpeed(0, 0));
        move.AddAction(70, new CMAPlaySound("stepcorrupted"));
        move.AddAction(75, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(75, new CMATargetDamage(4f, DamageType.LightMelee, 0, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(75, new CMAResetMinDamageReactLevel());
        ctrl.actions.AddMove(move);

        //Leap back Combo in combat
        move = new CombatMove("leapbackcombo", 0.04f);
        // It first moves (0, -3.25) relative to itself, exactly as leapback does. From key 14 it
        // raises the min damage react level to 2, re-aims, and closes in at 35 with a zero-offset
        // TARGET_RELATIVE move. The level is reset at the hit key 41.
        move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
        move.AddAction(6, new CMASetTurnSpeed(300, 0));
        move.AddAction(6, new CMAMove(new Vector2(0f, -3.25f), 8, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(13, new CMAPlaySound("stepcorrupted"));
        move.AddAction(14, new CMASetMinDamageReactLevel(2, false));
        move.AddAction(14, new CMAAnim("L1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(14, new CMAPlaySound("vocalgrowlcorrupted"));
        move.AddAction(14, new CMASetTurnSpeed(0, 0));
        move.AddAction(14, new CMARotate(0f, 8, CMARotate.RotateReference.TARGET));
        move.AddAction(35, new CMAMove(new Vector2(0f, 0f), 6, CMAMove.MoveReference.TARGET_RELATIVE, false));
        move.AddAction(35, new CMAResetInput());
        move.AddAction(41, new CMAPlaySound("swingmeleehard"));
        move.AddAction(40, new CMAPlaySound("stepcorrupted"));
        move.AddAction(41, new CMATargetDamage(5f, DamageType.LightMelee, 1, 0, 0.2f, 2.15f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(41, new CMAResetMinDamageReactLevel());
        move.AddAction(56, new CMAMove(new Vector2(0f, -1f), 16, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(56, new CMAResetInput());
        ctrl.actions.AddMove(move);

        //leap strafe right in combat
        move = new CombatMove("leapright", 0.04f);
        // leapright, leapleft and leapback differ only in the SELF move vector: (2.25, 0), (-2.25,
        // 0) and (0, -3.25). Each raises the min damage react level to 3, and none has a damage
        // action.
        move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetMinDamageReactLevel(3, false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
        move.AddAction(6, new CMASetTurnSpeed(300, 0));
        move.AddAction(6, new CMAMove(new Vector2(2.25f, 0f), 8, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(13, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //leap strafe left in combat
        move = new CombatMove("leapleft", 0.04f);
        move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetMinDamageReactLevel(3, false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
        move.AddAction(6, new CMASetTurnSpeed(300, 0));
        move.AddAction(6, new CMAMove(new Vector2(-2.25f, 0f), 8, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(13, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //leap back in combat
        move = new CombatMove("leapback", 0.04f);
        move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetMinDamageReactLevel(3, false));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
        move.AddAction(6, new CMASetTurnSpeed(300, 0));
        move.AddAction(6, new CMAMove(new Vector2(0f, -3.25f), 8, CMAMove.MoveReference.SELF, false, 0));
        move.AddAction(13, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //using idle in place of combat moves
        ctrl.idleAnim = "I";
        move = new CombatMove("idle", 0.04f);
        move.AddAction(0, new CMAAnim("I", 1f, 0, 0, 0, true, true, 6));
        move.AddAction(0, new CMAResetTurnSpeed(8));
        ctrl.actions.AddMove(move);

        //Walk forward in combat
        move = new CombatMove("walkforward", 0.04f);
        // The four walk moves differ only in animation name and footstep keys. Each sets turn
        // speed 800, well above the 300 used inside attacks.
        move.AddAction(0, new CMAAnim("walk", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(800, 2));
        move.AddAction(8, new CMAPlaySound("stepcorrupted"));
        move.AddAction(28, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //combat move walk back
        move = new CombatMove("walkback", 0.04f);
        move.AddAction(0, new CMAAnim("walkBack", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(800, 2));
        move.AddAction(8, new CMAPlaySound("stepcorrupted"));
        move.AddAction(27, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //combat move walk left
        move = new CombatMove("walkleft", 0.04f);
        move.AddAction(0, new CMAAnim("Strafe left", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(800, 2));
        move.AddAction(9, new CMAPlaySound("stepcorrupted"));
        move.AddAction(27, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //combat move walk right
        move = new CombatMove("walkright", 0.04f);
        move.AddAction(0, new CMAAnim("Strafe Right", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(800, 2));
        move.AddAction(9, new CMAPlaySound("stepcorrupted"));
        move.AddAction(27, new CMAPlaySound("stepcorrupted"));
        ctrl.actions.AddMove(move);

        //Combat move Block
        move = new CombatMove("block", 0.04f);
        // Blocking keeps a turn speed of 120, compared with 800 while walking.
        move.AddAction(0, new CMAAnim("Block", 1f, 0, 0, 0, true, true, 2));
        move.AddAction(0, new CMASetTurnSpeed(120, 2));
        ctrl.actions.AddMove(move);

        //Combat move Blocked Hit
        move = new CombatMove("blockedhit", 0.04f);
        // The last action, at key 2, is a plain CombatMoveAction with no arguments.
        move.AddAction(0.0f, new CMAAnim("HB", 1f, 2, 0, 0, true, false, 2));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(2, new CombatMoveAction());
        ctrl.actions.AddMove(move);

        //Regularly interruptible combat hit reacts
        if (stunDamageMoves == null)
        {
            stunDamageMoves = new List<string>();
        }
        stunDamageMoves.Clear();
        //HS
        move = new CombatMove("hitsoft", 0.04f);
        move.AddAction(0, new CMAAnim("H0", 1f, 0, 0, 4, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAPlaySound("vocalhitcorrupted"));
        ctrl.actions.AddMove(move);
        // hitsoft is registered in both ctrl.damageMoves and stunDamageMoves; hitnormal and
        // hitmedium follow the same pattern.
        ctrl.damageMoves.Add(move.moveName);
        stunDamageMoves.Add(move.moveName);

        //HN
        move = new CombatMove("hitnormal", 0.04f);
        move.AddAction(0, new CMAAnim("H1", 1f, 0, 0, 0, true, true, 4));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        // The level of 2 holds only until key 8, where this move drops it to 0.
        move.AddAction(0, new CMASetMinDamageReactLevel(2, false));
        move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(8, new CMASetMinDamageReactLevel(0, false));
        ctrl.actions.AddMove(move);
        ctrl.damageMoves.Add(move.moveName);
        stunDamageMoves.Add(move.moveName);

        //HM
        move = new CombatMove("hitmedium", 0.04f);
        move.AddAction(0, new CMAAnim("H3", 1f, 0, 0, 0, true, true, 2));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        // hitmedium raises the level to 3, steps back at 6, re-enables attack cancel at 15, and
        // drops the level to 0 at 16.
        move.AddAction(0, new CMASetMinDamageReactLevel(3, false));
        move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(6, new CMAMove(new Vector2(0f, -1f), 10, CMAMove.MoveReference.SELF, false));
        move.AddAction(15, new CMASetAttackCancel(true));
        move.AddAction(16, new CMASetMinDamageReactLevel(0, false));
        move.AddAction(16, new CMAResetInput());
        ctrl.actions.AddMove(move);
        ctrl.damageMoves.Add(move.moveName);
        stunDamageMoves.Add(move.moveName);

        //HK
        move = new CombatMove("hitknockedown", 0.04f);
        // Knockdown switches off damage cancel and sets min damage react level 100, far above the
        // 2 or 3 that AIUpdate sets as damageReactLevelCeiling. It also applies CMAInvalidTarget
        // at key 0. Attack, walk and block cancel return only at 85. The move goes into
        // ctrl.damageMoves but not into stunDamageMoves.
        move.AddAction(0, new CMAAnim("H4SU", 1f, 0, 0, 0, true, false, 2));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMASetMinDamageReactLevel(100, false));
        move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(0, new CMAInvalidTarget(2.75f));
        move.AddAction(0, new CMAMove(new Vector2(0f, -3.25f), 25, CMAMove.MoveReference.SELF, false));
        move.AddAction(14, new CMAPlaySound("bodyimpact"));
        move.AddAction(60, new CMAMove(new Vector2(0f, 1.25f), 9, CMAMove.MoveReference.SELF, false));
        move.AddAction(85, new CMASetAttackCancel(true));
        move.AddAction(85, new CMASetWalkCancel(true));
        move.AddAction(85, new CMASetBlockCancel(true));
        move.AddAction(85, new CMAResetInput());
        ctrl.actions.AddMove(move);
        ctrl.damageMoves.Add(move.moveName);
        //HKS
        move = new CombatMove("hitknockedownstun", 0.04f);
        // The fall is the same as hitknockedown, with these differences: CMAAnim gets 67 and an
        // extra true, and CMAInvalidTarget gets 115 instead of 2.75. KB_StunStandUp starts at 48,
        // and the cancels return at 113. This move goes into stunDamageMoves but not into
        // ctrl.damageMoves.
        move.AddAction(0, new CMAAnim("H4SU", 1f, 0, 67, 0, true, false, 2, true));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMASetDamageCancel(false));
        move.AddAction(0, new CMASetMinDamageReactLevel(100, false));
        move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(0, new CMAInvalidTarget(115));
        move.AddAction(0, new CMAMove(new Vector2(0f, -3.25f), 25, CMAMove.MoveReference.SELF, false));
        move.AddAction(14, new CMAPlaySound("bodyimpact"));
        move.AddAction(48, new CMAAnim("KB_StunStandUp", 1f, 0, 0, 0, true, false, 0, false, false, true));
        move.AddAction(82, new CMAMove(new Vector2(0f, 1.8f), 27, CMAMove.MoveReference.SELF, false));
        move.AddAction(113, new CMASetAttackCancel(true));
        move.AddAction(113, new CMASetWalkCancel(true));
        move.AddAction(113, new CMASetBlockCancel(true));
        move.AddAction(113, new CMAResetInput());
        // A plain CombatMoveAction at 198 is the last action, long after the cancels come back at
        // 113.
        move.AddAction(198, new CombatMoveAction());
        ctrl.actions.AddMove(move);
        stunDamageMoves.Add(move.moveName);

        //DY
        if (!delayedReleaseDeath)
        {
            move = new CombatMove("dead", frameLen);
            move.AddAction(0, new CMAAnim("DY", 1f, 0, 0, 0, true, true, 2));
            move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
            move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
            move.AddAction(11, new CMAMove(new Vector2(0f, -2.3f), 19, CMAMove.MoveReference.SELF, false));
            move.AddAction(19, new CMAPlaySound("bodyimpact"));
            // The bone lookup is evaluated here during setup, so the transform is captured when
            // the move is built, not when the action fires.
            move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
            move.AddAction(22, new CMAPlaySound("evaporate"));
            move.AddAction(22, new CMADeathEffect());
            ctrl.actions.AddMove(move);
            // In the full layout, Neutral ends up with three entries (dead, deadLeft and
            // deadRight). StageLeft gets deadLeft and deadLeft2, and StageRight gets deadRight and
            // deadRight2.
            ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.Neutral));

            if (!simpleDeathOnly)
            {
                //kneel death
                move = new CombatMove("deadLeft", frameLen);
                // Every default death fires the deathFlash effect on B_Pelvis, the evaporate sound
                // and CMADeathEffect together at key 22, three keys after bodyimpact at 19.
                move.AddAction(0, new CMAAnim("NewDeath_01", 1f, 0, 0, 0, true, true, 2));
                move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
                move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
                move.AddAction(9, new CMAMove(new Vector2(-0.25f, -2.3f), 10, CMAMove.MoveReference.SELF, false));
                move.AddAction(19, new CMAPlaySound("bodyimpact"));
                move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
                move.AddAction(22, new CMAPlaySound("evaporate"));
                move.AddAction(22, new CMADeathEffect());
                ctrl.actions.AddMove(move);
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageLeft));
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.Neutral));

                //Face Down Death
                move = new CombatMove("deadRight", frameLen);
                move.AddAction(0, new CMAAnim("NewDeath_02", 1f, 0, 0, 0, true, true, 2));
                move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
                move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
                move.AddAction(3, new CMAMove(new Vector2(0.25f, -2.5f), 20, CMAMove.MoveReference.SELF, false));
                move.AddAction(19, new CMAPlaySound("bodyimpact"));
                move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
                move.AddAction(22, new CMAPlaySound("evaporate"));
                move.AddAction(22, new CMADeathEffect());
                ctrl.actions.AddMove(move);
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageRight));
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.Neutral));

                //Charging From Left And Right
                move = new CombatMove("deadLeft2", frameLen);
                move.AddAction(0, new CMAAnim("NewDeath_03L", 1f, 0, 0, 0, true, true, 2));
                move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
                move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
                move.AddAction(3, new CMAMove(new Vector2(-1.5f, -2.25f), 17, CMAMove.MoveReference.SELF, false));
                move.AddAction(19, new CMAPlaySound("bodyimpact"));
                move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
                move.AddAction(22, new CMAPlaySound("evaporate"));
                move.AddAction(22, new CMADeathEffect());
                ctrl.actions.AddMove(move);
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageLeft));
                move = new CombatMove("deadRight2", frameLen);
                move.AddAction(0, new CMAAnim("NewDeath_03R", 1f, 0, 0, 0, true, true, 2));
                move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
                move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
                move.AddAction(5, new CMAMove(new Vector2(1f, -2.5f), 14, CMAMove.MoveReference.SELF, false));
                move.AddAction(19, new CMAPlaySound("bodyimpact"));
                move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
                move.AddAction(22, new CMAPlaySound("evaporate"));
                move.AddAction(22, new CMADeathEffect());
                ctrl.actions.AddMove(move);
                ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageRight));
            }

        }
        else
        {
            move = new CombatMove("dead", frameLen);
            // Plays the same fall as the default "dead" but leaves out the death flash, the
            // evaporate sound and CMADeathEffect. It begins with CMAToggleEnemyRelease(false).
            move.AddAction(0, new CMAToggleEnemyRelease(false));
            move.AddAction(0, new CMAAnim("DY", 1f, 0, 0, 0, true, true, 2));
            move.AddAction(0, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
            move.AddAction(0, new CMAPlaySound("vocaldiecorrupted"));
            move.AddAction(11, new CMAMove(new Vector2(0f, -2.3f), 19, CMAMove.MoveReference.SELF, false));
            move.AddAction(19, new CMAPlaySound("bodyimpact"));
            ctrl.actions.AddMove(move);
            // In this layout, this single "dead" move covers all three directions.
            ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.Neutral));
            ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageLeft));
            ctrl.deathMoves.Add(new ActorController.DeathMove(move.moveName, ActorController.DamageDirection.StageRight));

            // "deadrelease" is not added to deathMoves; PostDeathRelease starts it by name. It
            // passes 32 as CMAAnim's third argument, fires the death effect, flash and evaporate
            // at key 0, and calls CMAToggleEnemyRelease with its default argument at 24.
            move = new CombatMove("deadrelease", frameLen);
            move.AddAction(0, new CMAAnim("DY", 1f, 32, 0, 0, false, false, 0, false, false, false));
            move.AddAction(0, new CMADeathEffect());
            move.AddAction(0, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
            move.AddAction(0, new CMAPlaySound("evaporate"));
            move.AddAction(24, new CMAToggleEnemyRelease());
            ctrl.actions.AddMove(move);
        }

        //S
        move = new CombatMove("spawn", 0.04f);
        // Every spawn move reveals hidden meshes at key 1 and plays the spawn sound with landSmoke
        // at 7. Each is added to ctrl.spawnMoves after being registered.
        move.AddAction(0, new CMAAnim("Spawn", 1f, 0, 0, 0, false, true, 0, false, false, true));
        move.AddAction(1, new CMAShowHiddenMeshes());
        move.AddAction(7, new CMAPlaySound("corruptedspawn"));
        move.AddAction(7, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
        ctrl.actions.AddMove(move);
        ctrl.spawnMoves.Add(move.moveName);

        //SA
        move = new CombatMove("spawnAggro", 0.04f);
        move.AddAction(0, new CMAAnim("HM_Spawn_Aggro", 1f, 0, 0, 0, false, true, 0, false, false, true));
        move.AddAction(1, new CMAShowHiddenMeshes());
        move.AddAction(7, new CMAPlaySound("corruptedspawn"));
        move.AddAction(7, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
        move.AddAction(14, new CMAPlaySound("vocalgrowlcorrupted"));
        ctrl.actions.AddMove(move);
        ctrl.spawnMoves.Add(move.moveName);

        // Elite actors skip spawnFall, so they have four spawn moves instead of five.
        if (!ctrl.isElite)
        {
            //SF
            move = new CombatMove("spawnFall", 0.04f);
            move.AddAction(0, new CMAAnim("HM_Spawn_Fall", 1f, 0, 0, 0, false, false, 0, false, false, true));
            move.AddAction(1, new CMAShowHiddenMeshes());
            move.AddAction(7, new CMAPlaySound("corruptedspawn"));
            move.AddAction(7, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
            move.AddAction(17, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
            move.AddAction(17, new CMAPlaySound("vocalgrowlcorrupted"));
            // A plain CombatMoveAction at 80 is the last action of spawnFall.
            move.AddAction(80, new CombatMoveAction());
            ctrl.actions.AddMove(move);
            ctrl.spawnMoves.Add(move.moveName);
        }

        //SS
        move = new CombatMove("spawnSupport", 0.04f);
        move.AddAction(0, new CMAAnim("HM_Spawn_SpadeSupport", 1f, 0, 0, 0, false, true, 0, false, false, true));
        move.AddAction(1, new CMAShowHiddenMeshes());
        move.AddAction(7, new CMAPlaySound("corruptedspawn"));
        move.AddAction(7, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
        move.AddAction(17, new CMAPlaySound("hitmeleemedium"));
        ctrl.actions.AddMove(move);
        ctrl.spawnMoves.Add(move.moveName);

        //SN
        move = new CombatMove("spawnStandard", 0.04f);
        move.AddAction(0, new CMAAnim("HM_Spawn_Standard", 1f, 0, 0, 0, false, true, 0, false, false, true));
        move.AddAction(1, new CMAShowHiddenMeshes());
        move.AddAction(7, new CMAPlaySound("corruptedspawn"));
        move.AddAction(7, new CMAParticles("landSmoke", transform, Vector3.zero, Quaternion.identity));
        ctrl.actions.AddMove(move);
        ctrl.spawnMoves.Add(move.moveName);

        //Dazed
        move = new CombatMove("dazed", 0.04f);
        // dazed and the six neutral taunts below are registered only in ctrl.actions, not in any
        // of the controller's damage, death or spawn lists.
        move.AddAction(0, new CMAAnim("Stun", 1f, 0, 0, 0, true, true, 3));
        ctrl.actions.AddMove(move);

        //Taunt 1
        move = new CombatMove("neutralTaunt1", 0.04f);
        // Each taunt passes a nonzero fourth argument to CMAAnim (5, 15 or 20), where the attack
        // moves pass 0.
        move.AddAction(0, new CMAAnim("Taunt01", 1f, 0, 5, 0, true, true, 3));
        move.AddAction(8, new CMAPlaySound("vocaldiecorrupted"));
        move.AddAction(40, new CMAParticles("bulletDust", ctrl.transform, new Vector3(1.389251f, 0.000000f, 1.097131f), Quaternion.identity));
        move.AddAction(40, new CMAPlaySound("blockedblade"));
        move.AddAction(58, new CMAParticles("bulletDust", ctrl.transform, new Vector3(1.389251f, 0.000000f, 1.097131f), Quaternion.identity));
        move.AddAction(58, new CMAPlaySound("blockedblade"));
        ctrl.actions.AddMove(move);

        //Taunt 2
        move = new CombatMove("neutralTaunt2", 0.04f);
        move.AddAction(0, new CMAAnim("Taunt02", 1f, 0, 15, 0, true, true, 3));
        move.AddAction(7, new CMAPlaySound("vocalgrowlcorrupted"));
        move.AddAction(11, new CMAPlaySound("swingmeleesoft"));
        ctrl.actions.AddMove(move);

        //Taunt 3
        move = new CombatMove("neutralTaunt3", 0.04f);
        move.AddAction(0, new CMAAnim("Taunt03", 1f, 0, 15, 0, true, true, 3));
        move.AddAction(5, new CMAPlaySound("vocalgrowlcorrupted"));
        move.AddAction(16, new CMAPlaySound("hitmeleesoft"));
        move.AddAction(26, new CMAPlaySound("hitmeleesoft"));
        move.AddAction(38, new CMAPlaySound("vocalgrowlcorrupted"));
        ctrl.actions.AddMove(move);

        //Taunt 4
        move = new CombatMove("neutralTaunt4", 0.04f);
        move.AddAction(0, new CMAAnim("Taunt04", 1f, 0, 15, 0, true, true, 3));
        move.AddAction(13, new CMAPlaySound("vocalgrowlcorrupted"));
        ctrl.actions.AddMove(move);

        //Taunt 5
        move = new CombatMove("neutralTaunt5", 0.04f);
        move.AddAction(0, new CMAAnim("Taunt05", 1f, 0, 20, 0, true, true, 3));
        move.AddAction(8, new CMAPlaySound("vocalgrowlcorrupted"));
        ctrl.actions.AddMove(move);

        //Taunt 6
        move = new CombatMove("neutralTaunt6", 0.04f);
        move.AddAction(0, new CMAAnim("Taunt06Scratch", 1f, 0, 5, 0, true, true, 3));
        move.AddAction(8, new CMAPlaySound("vocalgrowlcorrupted"));
        ctrl.actions.AddMove(move);
    }
    public void AddQTEMoves()
    {
        // qteMoveToTarget is registered with no actions at all.
        CombatMove move = new CombatMove("qteMoveToTarget", 0.04f);
        ctrl.actions.AddMove(move);

        //Success 1
        move = new CombatMove("qteSuccessCorruptedEncounter", 0.04f);
        move.AddAction(0, new CMAAnim("QTECorruptedDeath", 1f, 0, 0, 0, false, false, 0, false, false, true));
        move.AddAction(0, new CMAToggleAnimationCulling(false));
        move.AddAction(17, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(33, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(51, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        // Here CMADeathEffect comes one key after the last blood spray. This finisher adds no
        // deathFlash or evaporate, unlike the other four.
        move.AddAction(52, new CMADeathEffect(true));
        ctrl.actions.AddMove(move);

        //Success 2
        move = new CombatMove("qteSuccessCorruptedEncounter2", 0.04f);
        move.AddAction(0, new CMAAnim("QTECorruptedUpperImpale", 1f, 0, 0, 0, false, false, 0, false, false, true));
        move.AddAction(0, new CMAToggleAnimationCulling(false));
        move.AddAction(21, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(21, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(43, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(43, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(69, new CMAParticles("landSmoke", transform, new Vector3(0.3343572f, 0, -2.247474f), Quaternion.identity));
        move.AddAction(98, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(98, new CMAPlaySound("vocaldiecorrupted"));
        // In the other four finishers, CMADeathEffect, deathFlash and evaporate all share one key
        // at the end (98, 35, 126 and 93).
        move.AddAction(98, new CMADeathEffect(true));
        move.AddAction(98, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
        move.AddAction(98, new CMAPlaySound("evaporate"));
        ctrl.actions.AddMove(move);

        //Success 3
        move = new CombatMove("qteSuccessCorruptedEncounter3", 0.04f);
        move.AddAction(0, new CMAAnim("QTECorruptedOnePunch", 1f, 0, 0, 0, false, false, 0, false, false, true));
        move.AddAction(0, new CMAToggleAnimationCulling(false));
        move.AddAction(27, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(27, new CMAPlaySound("vocaldiecorrupted"));
        move.AddAction(35, new CMADeathEffect(true));
        move.AddAction(35, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
        move.AddAction(35, new CMAPlaySound("evaporate"));
        ctrl.actions.AddMove(move);

        //Success 4
        move = new CombatMove("qteSuccessCorruptedEncounter4", 0.04f);
        move.AddAction(0, new CMAAnim("QTECorruptedJumpStab", 1f, 0, 0, 0, false, false, 0, false, false, true));
        move.AddAction(0, new CMAToggleAnimationCulling(false));
        move.AddAction(18, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(18, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(25, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(25, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(57, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(57, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(101, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine03"), Vector3.zero, Quaternion.identity));
        move.AddAction(101, new CMAPlaySound("vocaldiecorrupted"));
        move.AddAction(126, new CMADeathEffect(true));
        move.AddAction(126, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
        move.AddAction(126, new CMAPlaySound("evaporate"));
        ctrl.actions.AddMove(move);

        //Success 5
        move = new CombatMove("qteSuccessCorruptedEncounter5", 0.04f);
        move.AddAction(0, new CMAAnim("QTECorruptedStabKick", 1f, 0, 0, 0, false, false, 0, false, false, true));
        move.AddAction(0, new CMAToggleAnimationCulling(false));
        move.AddAction(21, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(21, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(42, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(33, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(42, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(63, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(33, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "B_Spine01"), Vector3.zero, Quaternion.identity));
        move.AddAction(63, new CMAPlaySound("vocalhitcorrupted"));
        move.AddAction(92, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "B_Head"), Vector3.zero, Quaternion.identity));
        move.AddAction(92, new CMAPlaySound("vocaldiecorrupted"));
        move.AddAction(93, new CMADeathEffect(true));
        move.AddAction(93, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
        move.AddAction(93, new CMAPlaySound("evaporate"));
        ctrl.actions.AddMove(move);

        //Failure 1
        move = new CombatMove("qteFailureCorruptedEncounter1", 0.04f);
        // A compressed version of fast's strike. It plays F1 with 16 as the third argument, does a
        // TARGET_RELATIVE move at 0, and checks damage at 4 instead of 35, using the same damage
        // arguments as fast.
        move.AddAction(0, new CMAAnim("F1", 1f, 16, 0, 4, true, true, 4));
        move.AddAction(0, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMARotate(0f, 5, CMARotate.RotateReference.TARGET));
        move.AddAction(0, new CMAMove(new Vector2(0f, -1.5f), 4, CMAMove.MoveReference.TARGET_RELATIVE, false, 0));
        move.AddAction(0, new CMAResetInput());
        move.AddAction(4, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(4, new CMATargetDamage(3f, DamageType.LightMelee, 0, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        move.AddAction(4, new CMAMove(new Vector2(0f, .5f), 10, CMAMove.MoveReference.SELF, false, 0));
        ctrl.actions.AddMove(move);

        //Failure 2
        move = new CombatMove("qteFailureCorruptedEncounter2", 0.04f);
        // Uses D1 with 15 as the third argument and strong's damage arguments, but hits at 8
        // instead of 23.
        move.AddAction(0, new CMAAnim("D1", 1f, 15, 0, 4, true, true, 4));
        move.AddAction(0, new CMAPlaySound("vocalattackcorrupted"));
        move.AddAction(0, new CMASetTurnSpeed(0, 0));
        move.AddAction(0, new CMAResetInput());
        move.AddAction(3, new CMAPlaySound("stepcorrupted"));
        move.AddAction(8, new CMAPlaySound("swingmeleemedium"));
        move.AddAction(8, new CMATargetDamage(4f, DamageType.LightMelee, 1, 0, 0.2f, 2.25f, -25f, 25f, "hitmelestab", "bloodSprayWilliam", "blockedblade", "blockedHit", true));
        ctrl.actions.AddMove(move);
    }
    #endregion
    #region consumers
    /// <summary>
    /// Puts the actor straight into the released death without any damage. DY is played at once;
    /// the actor is marked not alive, with zero health and release disabled; then "deadrelease"
    /// runs, and its action at key 24 toggles release.
    /// </summary>
    public virtual void PostDeathRelease()
    {
        if (null == ctrl)
        {
            return;
        }

        // DY is started here directly, and again by the CMAAnim at key 0 of "deadrelease".
        ctrl.PlayAnim("DY", 1f, 1.28f, 0f, false);
        ctrl.canRelease = false;
        ctrl.isAlive = false;
        ctrl.CurHealth = 0;
        ctrl.actions.StartMove(ctrl, "deadrelease");
        // Cleared so the flag no longer requests a death once that death has been carried out.
        playDelayedDeathOnStart = false;
    }
    #endregion
    #region reactors
    /// <summary>
    /// damageReactLevelCeiling is reassigned on every tick after the base update, so a change in
    /// isAlone takes effect on the next tick. isAlone true gives 2; false gives 3.
    /// </summary>
    protected override void AIUpdate()
    {
        base.AIUpdate();

        ctrl.damageReactLevelCeiling = (isAlone) ? 2 : 3;
    }
    /// <summary>
    /// Beyond the base reset, only attackDissuasionFactor is cleared.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        attackDissuasionFactor = 0;
    }
    /// <summary>
    /// Rebuilds RespectList from scratch on every enable. Unity calls Awake before the first
    /// OnEnable, so RespectList exists here whenever Awake got past its ctrl check.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        RespectList.Clear();
        // If the current state controller is not a BsCombatController, the cast yields null and
        // the list stays empty.
        BsCombatController controller = BsGame.Instance.CurrentStateController as BsCombatController;
        if (controller != null)
        {
            foreach (BsSceneStateController.StateControllerActor actor in controller.enemies)
            {
                EnemyController enemyController = actor.ActorController as EnemyController;
                // The comparison is strictly greater, so this actor and any enemy with equal
                // priority are never added; entries that are not EnemyControllers are also
                // skipped. Example: with own priority 2 and enemies at 1, 2 and 3, only the enemy
                // at 3 is added.
                if (enemyController != null && enemyController.AIPriority > ctrl.AIPriority)
                {
                    RespectList.Add(enemyController);
                }
            }
        }
    }
    #endregion
}
