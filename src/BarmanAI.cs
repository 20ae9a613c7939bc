/*
 * Builds the Barman enemy on top of EnemyAI: when the object wakes, it registers an aggro AI state
 * and an attack action state, sets a "fast" attack style, and fills the controller's move list.
 * Each CombatMove is a timeline of actions keyed by an index given as the first AddAction
 * argument, covering animation, sound, turn speed, damage, movement and cancel rules. All of this
 * goes through the shared ctrl object, so nothing can be built before base.Awake has run and ctrl
 * exists. Combo moves chain the timing of the single moves by shifting their indices. The
 * per-frame AI update adds nothing to the base class.
 */
using UnityEngine;

public class BarmanAI : EnemyAI
{
	/// <summary>
	/// Public so Unity serializes them and they can be set per prefab; this class only declares
	/// them and reads none of them itself.
	/// </summary>
	public float damageRetaliateThreshold = 8f;
	public float threatenedShoveChance = 0.8f;
	public float maxJumpDist = 8f;
	public float minJumpDist = 4f;
	public float leapAttackTimeout = 20f;
	public float leapAttackChance = 0.8f;
	public float blockNearbyChance = 0.30f;
	public float blockTimeout = 4f;
	public float chargedShotResponseMin = 0.5f;
	public float chargedShotResponseMax = 2f;

	/// <summary>
	/// Runs base.Awake first because everything below works through ctrl, which the base setup is
	/// expected to provide.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		// Every later step dereferences ctrl (AddState, stateCatalog, actions), so without this
		// early return an object with no controller would throw here instead of just staying
		// inert.
		if (ctrl == null)
		{
			return;
		}

		// Two registrations go to different places: the AI state through this class's AddState,
		// the attack state into the controller's own state catalog.
		AddState(new AIBarmanAggro());
		ctrl.stateCatalog.AddState(new ASBarmanAttack());
		
		attackStyle = "fast";

        // Standard moves are added before the QTE ones; each call registers its moves directly
        // into ctrl.actions.
        AddStandardMoves();
        AddQTEMoves();
    }

    // Standard moves...
    private void AddStandardMoves() {

		// Overhead slam. Turning runs at 400 from index 0 and stops at 15, so the Barman tracks
		// the target through the wind-up and then holds its facing for the damage at 27. The
		// slow-mo at 18 sits between the turn lock and the hit.
		CombatMove move = new CombatMove("hulksmash", 0.04f);
		// Of the five cancel flags, only the second is set to FALSE here; the taunt below sets all
		// five to FALSE to make itself uninterruptable.
		move.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, 
			CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.NONE, 
			CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE));
		move.AddAction(0, new CMAAnim("A1", 1.0f, 0, 0, 8, true, true, 6));	
		move.AddAction(0, new CMAPlaySound("barmanhulksmash"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 6));
		// Raises the minimum damage react level for the length of the swing; the reset at 52, on
		// the same index as the damage, puts it back. An attack that raises it without a matching
		// reset would leave it raised after the move ends.
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(15, new CMASetTurnSpeed(0f, 0));
		move.AddAction(18, new CMASlowMo());
		// The sixth argument (0.75) is larger than the 0.35 used by the quick R and L swings,
		// while the damage is 7 against their 6.
		move.AddAction(27, new CMATargetDamage(7.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(27, new CMAResetMinDamageReactLevel());
		// Every attack ends with CMAResetInput on its last index, together with or right after the
		// final damage.
		move.AddAction(27, new CMAResetInput());
		ctrl.actions.AddMove(move);

		// Right swing. The turn stop and the hit share index 5, so this is the shortest attack
		// timeline in the file.
		move = new CombatMove("R", 0.04f);
		move.AddAction(0, new CMAAnim("R", 1f, 0, 0, 8, true, true, 2));
		move.AddAction(0, new CMAPlaySound("barmanright"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 4));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(5, new CMASetTurnSpeed(0f, 0));
		move.AddAction(5, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(5, new CMAResetMinDamageReactLevel());
		move.AddAction(5, new CMAResetInput());
        ctrl.actions.AddMove(move);
		
		// Left swing. Turning stops at 8 and the hit comes at 10, two indices later than the turn
		// lock, unlike R where both fall on 5.
		move = new CombatMove("L", 0.04f );
		move.AddAction(0, new CMAAnim("L", 1f, 0, 0, 8, true, true, 3));
		move.AddAction(0, new CMAPlaySound("barmanleft"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 4));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(8, new CMASetTurnSpeed(0f, 0));
		move.AddAction(10, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(10, new CMAResetMinDamageReactLevel());
		move.AddAction(10, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Chains R into L. The R part keeps its standalone timing (hit at 5). L starts at 15 and
		// hits at 25, the same 10-index gap as the standalone L (anim 0, hit 10). Between the two,
		// turning is reopened at 10 at 300 and locked again at 15.
		move = new CombatMove("RLcombo", 0.04f);
		move.AddAction(0, new CMAAnim("R", 1f, 0, 0, 8, true, true, 2));
		move.AddAction(0, new CMAPlaySound("barmanrlcombo"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 4));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(5, new CMASetTurnSpeed(0f, 0));
		move.AddAction(5, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(10, new CMASetTurnSpeed(300f, 5));
		move.AddAction(15, new CMASetTurnSpeed(0f, 0));
		move.AddAction(15, new CMAAnim("L", 1f, 0, 0, 8, true, true, 3));
		move.AddAction(25, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.5f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		// The react level raised at index 0 stays raised across both hits and only resets after
		// the second one.
		move.AddAction(25, new CMAResetMinDamageReactLevel());
		move.AddAction(25, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Chains L into R. L keeps its standalone hit at 10. R starts at 15 and hits at 20,
		// matching the standalone R gap of 5 indices. Each half also plays its own vocal and swing
		// sounds.
		move = new CombatMove("LRcombo", 0.04f);
		move.AddAction(0, new CMAAnim("L", 1f, 0, 0, 8, true, true, 3));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 4));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(8, new CMASetTurnSpeed(0f, 0));
		move.AddAction(10, new CMAPlaySound("swingmeleehard"));
		move.AddAction(10, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(10, new CMASetTurnSpeed(300f, 5));
		move.AddAction(15, new CMASetTurnSpeed(0f, 0));
		move.AddAction(15, new CMAAnim("R", 1f, 0, 0, 8, true, true, 2));
		move.AddAction(15, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(20, new CMAPlaySound("swingmeleehard"));
		move.AddAction(20, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.5f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(20, new CMAResetMinDamageReactLevel());
		move.AddAction(20, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Chains the slam into R and then L. The slam hit stays at 27. R starts at 30 and hits at
		// 35 (30 + 5). L starts at 45 and hits at 55 (45 + 10). Turning reopens at 27 and 40 and
		// locks at 30 and 45, so the Barman re-aims between swings only.
		move = new CombatMove("hulksmashcombo", 0.04f);
		move.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, 
			CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.NONE, 
			CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE));
		// Unlike the single hulksmash, the fifth argument here is 0 rather than 8. The slam sound
		// is also played at 15 instead of 0.
		move.AddAction(0, new CMAAnim("A1", 1.0f, 0, 0, 0, true, true, 6));	
		move.AddAction(0, new CMASetTurnSpeed(400f, 6));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.IMPORTANT));
		move.AddAction(15, new CMAPlaySound("barmanhulkcombo"));
		move.AddAction(15, new CMASetTurnSpeed(0f, 0));
		move.AddAction(18, new CMASlowMo());
		move.AddAction(27, new CMATargetDamage(7.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(27, new CMASetTurnSpeed(300f, 3));
		move.AddAction(30, new CMASetTurnSpeed(0f, 0));
		// The R and L animations inside this combo pass an extra trailing true that the standalone
		// R and L do not.
		move.AddAction(30, new CMAAnim("R", 1f, 0, 0, 0, true, true, 3, true));
		move.AddAction(35, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(40, new CMASetTurnSpeed(300f, 5));
		move.AddAction(45, new CMASetTurnSpeed(0f, 0));
		move.AddAction(45, new CMAAnim("L", 1f, 0, 0, 8, true, true, 5, true));
		move.AddAction(55, new CMATargetDamage(6.0f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(55, new CMAResetMinDamageReactLevel());
		move.AddAction(55, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Close shove. Turning runs fastest here (600) until 10. A self-relative forward step of
		// 0.75 follows at 12, then the hit at 16, which uses HeavySpecial damage and a wider
		// -65..65 bound pair than the -45..45 of the swings.
		move = new CombatMove("shove", 0.04f);
		move.AddAction(0, new CMAAnim("Shove", 1f, 0, 0, 3, true, true, 4));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		// Collision priority drops to MINOR for this move; the idle, walk and block moves each set
		// it back to PLAYER at their index 0.
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.MINOR));
		move.AddAction(0, new CMASetTurnSpeed(600f, 4));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(10, new CMASetTurnSpeed(0f, 0));
		move.AddAction(12, new CMAMove(new Vector2(0, 0.75f), 4, CMAMove.MoveReference.SELF));
		move.AddAction(15, new CMAPlaySound("stepbarman"));
		move.AddAction(16, new CMAPlaySound("swingmeleehard"));
		move.AddAction(16, new CMATargetDamage(4.0f, DamageType.HeavySpecial,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 1.5f, 3f, -65, 65,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(21, new CMASetDamageCancel(false));
		move.AddAction(21, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Jump attack. Turning is fixed at 0 for the whole move, and aiming comes only from the
		// CMARotate toward the target at 10. At 21 the Barman moves relative to the target (offset
		// -0.6 on the second axis) while a slow-mo plays, and the 9-damage hit lands at 34.
		move = new CombatMove("leap", 0.04f);
		move.AddAction(0, new CMAAnim("LeapAttack", 1f, 0, 0, 8, true, true, 3));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.MINOR));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		// Damage cancel is turned off at 0 and back on at 34, on the same index as the hit.
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(10, new CMARotate(0, 8, CMARotate.RotateReference.TARGET));
		move.AddAction(21, new CMAMove(new Vector2(0, -0.6f), 10, CMAMove.MoveReference.TARGET_RELATIVE));
		move.AddAction(21, new CMASlowMo(0.3f, 0.2f, 0f, 0.25f));
		move.AddAction(27, new CMAPlaySound("stepbarman"));
		move.AddAction(33, new CMAPlaySound("swingmeleehard"));
		move.AddAction(34, new CMATargetDamage(9f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.25f, -45, 45,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(34, new CMASetDamageCancel(true));
		move.AddAction(34, new CMAResetInput());
		// Leap-finishing moves also reset the ranged attack counter at their last index.
		move.AddAction(34, new CMAResetRangedAttackCounter());
		ctrl.actions.AddMove(move);

		// Shove followed by the leap. The shove part matches the standalone shove (step at 12, hit
		// at 16). The leap animation starts at 20, and each leap step is shifted by 20 from the
		// standalone leap: rotate 10→30, move 21→41, hit 34→54.
		move = new CombatMove("shoveleapcombo", 0.04f);
		move.AddAction(0, new CMAAnim("Shove", 1f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.MINOR));
		move.AddAction(0, new CMASetTurnSpeed(600f, 4));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(10, new CMASetTurnSpeed(0f, 0));
		move.AddAction(12, new CMAMove(new Vector2(0, 0.75f), 4, CMAMove.MoveReference.SELF));
		move.AddAction(16, new CMAPlaySound("stepbarman"));
		move.AddAction(16, new CMAPlaySound("barmanshoveleapcombo"));
		move.AddAction(16, new CMATargetDamage(4.0f, DamageType.HeavySpecial,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 1.5f, 2.25f, -65, 65,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(20, new CMAAnim("LeapAttack", 1f, 0, 0, 8, true, true, 4, true));
		move.AddAction(20, new CMASetTurnSpeed(0f, 0));
		move.AddAction(30, new CMARotate(0, 8, CMARotate.RotateReference.TARGET));
		move.AddAction(41, new CMAMove(new Vector2(0, -0.6f), 10, CMAMove.MoveReference.TARGET_RELATIVE));
		move.AddAction(41, new CMASlowMo(0.3f, 0.2f, 0f, 0.25f));
		move.AddAction(51, new CMAPlaySound("stepbarman"));
		move.AddAction(54, new CMATargetDamage(9f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.25f, -45, 45,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(54, new CMASetDamageCancel(true));
		move.AddAction(54, new CMAResetInput());
		move.AddAction(54, new CMAResetRangedAttackCounter());
		ctrl.actions.AddMove(move);

		// Backward hop. The Barman rotates to face the target, then makes two self-relative moves
		// with negative second components (-2.5 at 8, -0.5 at 18), the opposite sign to the
		// shove's 0.75 step.
		move = new CombatMove("leapback", 0.04f);
		move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 4, true, true, 4));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(0, new CMARotate(0, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		// This move sets the react level to NORMAL and passes false as a second argument, unlike
		// the attacks, which set IMPORTANT with one argument.
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.NORMAL, false));
		move.AddAction(8, new CMAMove(new Vector2(0, -2.5f), 10, CMAMove.MoveReference.SELF));
		move.AddAction(18, new CMAPlaySound("stepbarman"));
		move.AddAction(18, new CMAMove(new Vector2(0, -0.5f), 6, CMAMove.MoveReference.SELF));
		// Block cancel is enabled at 23, two indices before the react level and input are reset at
		// 25.
		move.AddAction(23, new CMASetBlockCancel(true));
		move.AddAction(25, new CMAResetMinDamageReactLevel());
		move.AddAction(25, new CMAResetInput());
        ctrl.actions.AddMove(move);

		// Back hop followed by the leap. The hop part repeats leapback up to index 18. The leap
		// then starts at 20 with the same +20 shift as in shoveleapcombo: rotate 30, move 41, hit
		// 54.
		move = new CombatMove("leapbackleapcombo", 0.04f);
		move.AddAction(0, new CMAAnim("BO", 1f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(0, new CMARotate(0, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.NORMAL, false));
		move.AddAction(8, new CMAMove(new Vector2(0, -2.5f), 10, CMAMove.MoveReference.SELF));
		move.AddAction(18, new CMAPlaySound("stepbarman"));
		move.AddAction(18, new CMAMove(new Vector2(0, -0.5f), 6, CMAMove.MoveReference.SELF));
		move.AddAction(20, new CMAAnim("LeapAttack", 1f, 0, 0, 8, true, true, 6, true));
		move.AddAction(20, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(30, new CMARotate(0, 8, CMARotate.RotateReference.TARGET));
		move.AddAction(41, new CMAMove(new Vector2(0, -0.6f), 10, CMAMove.MoveReference.TARGET_RELATIVE));
		move.AddAction(41, new CMASlowMo(0.3f, 0.2f, 0f, 0.25f));
		move.AddAction(51, new CMAPlaySound("stepbarman"));
		move.AddAction(53, new CMAPlaySound("swingmeleehard"));
		move.AddAction(54, new CMATargetDamage(9f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.25f, -45, 45,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(54, new CMAResetMinDamageReactLevel());
		move.AddAction(54, new CMAResetInput());
        ctrl.actions.AddMove(move);	

		// Taunt. All cancel flags are cleared at 0, and input is reset at 25. No damage or
		// turn-speed actions are added.
		move = new CombatMove("taunt", 0.04f);
		move.AddAction(0, new CMAAnim("DeathTaunt", 1f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMAPlaySound("barmantaunt"));
		move.AddAction(0, new CMARotate(0, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.FALSE, 
			CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE, 
			CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE)); // Uninterruptable
		move.AddAction(25, new CMAResetInput());
		ctrl.actions.AddMove(move);

		// Idle Move
		ctrl.idleAnim = "Idle";
		// The idle animation name here matches ctrl.idleAnim set just above. The move also
		// restores collision priority and the turn speed.
		move = new CombatMove("idle", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("Idle", 1f, 0, 0, 0, true, true, 12));	
		move.AddAction(0, new CMAResetTurnSpeed(8));
		ctrl.actions.AddMove(move);

		// Walk moves
		move = new CombatMove("walkforward", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("Walk_Forward", 1f, 0, 0, 0, true, true, 6));	
		move.AddAction(0, new CMASetTurnSpeed(800f, 2));
		move.AddAction(1, new CMAPlaySound("stepbarman"));
		move.AddAction(18, new CMAPlaySound("stepbarman"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkback", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("Walk_Back", 1f, 0, 0, 0, true, true, 6));	
		move.AddAction(0, new CMASetTurnSpeed(800f, 2));
		move.AddAction(2, new CMAPlaySound("stepbarman"));
		move.AddAction(22, new CMAPlaySound("stepbarman"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkleft", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("Strafe_Left", 1f, 0, 0, 0, true, true, 6));	
		move.AddAction(0, new CMASetTurnSpeed(800f, 2));
		move.AddAction(1, new CMAPlaySound("stepbarman"));
		move.AddAction(19, new CMAPlaySound("stepbarman"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkright", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("Strafe_Right", 1f, 0, 0, 0, true, true, 6));	
		move.AddAction(0, new CMASetTurnSpeed(800f, 2));
		move.AddAction(2, new CMAPlaySound("stepbarman"));
		move.AddAction(21, new CMAPlaySound("stepbarman"));
		ctrl.actions.AddMove(move);

		// Block
		move = new CombatMove("block", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("BlockIdle", 1f, 0, 0, 0, true, true, 2));	
		move.AddAction(0, new CMASetTurnSpeed(300f, 2));
		ctrl.actions.AddMove(move);

		// Blocked Hits
		move = new CombatMove("blockedhit", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0f, new CMAAnim("BlockHit", 1f, 2, 0, 0, true, false, 2));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		move.AddAction(0f, new CMAPlaySound("barmanblockhit"));
		move.AddAction(2, new CMACallback());
		ctrl.actions.AddMove(move);

		// Hit soft
		move = new CombatMove("hitsoft", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("H0", 1f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(700f, 2));
		// This index-2 action is listed before the index-0 sound below, so actions are not added
		// to this move in index order.
		move.AddAction(2, new CMASetTurnSpeed(0f, 5));
		move.AddAction(0, new CMAPlaySound("vocalhitbarman"));
		ctrl.actions.AddMove(move);
		ctrl.damageMoves.Add(move.moveName);

		// Hit Medium
		move = new CombatMove("hitmedium", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("H1", 1f, 0, 0, 8, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(700f, 2));
		move.AddAction(0, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(2, new CMASetTurnSpeed(0f, 5));
		ctrl.actions.AddMove(move);
		ctrl.damageMoves.Add(move.moveName);

		// Hit Hard
		move = new CombatMove("hithard", 0.04f);
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.PLAYER));
		move.AddAction(0, new CMAAnim("H2", 1f, 0, 0, 8, true, true, 6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		move.AddAction(0, new CMARotate(0, 0, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(6, new CMAMove(new Vector2(0, -1.0f), 16, CMAMove.MoveReference.SELF));
		move.AddAction(7, new CMAPlaySound("stepbarman"));
		move.AddAction(17, new CMAPlaySound("stepbarman"));
		move.AddAction(18, new CMASetAttackCancel(true));
		move.AddAction(18, new CMAClearHitstun());
		ctrl.actions.AddMove(move);
		ctrl.damageMoves.Add(move.moveName);

		// Death Move
		move = new CombatMove("dead", 0.04f);
		move.AddAction(0, new CMAAnim("DY", 1f, 0, 0, 0, true, true, 2));
		move.AddAction(0, new CMARotate(0, 0, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("vocaldiebarman"));
		move.AddAction(10, new CMAPlaySound("bodyimpact"));
		move.AddAction(13, new CMAPlaySound("evaporate"));
		move.AddAction(13, new CMADeathEffect(false));
		ctrl.actions.AddMove(move);

		// Dazed
		move = new CombatMove("dazed", 0.04f);
		move.AddAction(0, new CMAAnim("Stun", 1f, 0, 0, 0, true, true, 3));	
		ctrl.actions.AddMove(move);

		// Boss spawn anim
		if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.IsInArenaMode)
		{
			move = new CombatMove("bossspawn", 0.04f);
			// Unlike the other animations in this file, this one passes 260 as its third argument
			// and false as its sixth.
			move.AddAction(0, new CMAAnim("HMIntro", 1f, 0, 260, 4, false, true, 0));
			// Hidden meshes are shown one index after the intro animation starts.
			move.AddAction(1, new CMAShowHiddenMeshes());
			move.AddAction(4, new CMAPlaySound("vocalattackbarman"));
			move.AddAction(9, new CMAPlaySound("corruptedspawn"));
			move.AddAction(9, new CMAParticles("landSmoke", transform));
			move.AddAction(20, new CMAPlaySound("barmantaunt"));
			ctrl.actions.AddMove(move);
		}
	}
	
	// QTE Moves
	public void AddQTEMoves() {

		// Registered with no actions at all.
		CombatMove move = new CombatMove("qteMoveToTarget", 0.04f);
		ctrl.actions.AddMove(move);

		// Barman encounter 1, QTE Success
		move = new CombatMove("qteSuccessBarmanEncounter1", 0.04f);
		move.AddAction(0, new CMAAnim("QTEBarmanDeath", 1f));
		move.AddAction(0, new CMAToggleAnimationCulling(false));
		move.AddAction(20, new CMAPlaySound("barmanblockhit"));
		// FindChildTransform runs here, while Awake builds the move, so each bone is looked up
		// once and the result is stored in the action rather than looked up when the move plays.
		move.AddAction(53, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Spine_01")));
		move.AddAction(115, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(
			gameObject, "B_Spine_02")));
		move.AddAction(217, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(271, new CMACallback());
		ctrl.actions.AddMove(move);

		// Barman encounter 2, QTE Success
		move = new CombatMove("qteSuccessBarmanEncounter2", 0.04f);
		move.AddAction(0, new CMAAnim("QTEBarmanOnePunch", 1f));
		move.AddAction(0, new CMAToggleAnimationCulling(false));
		move.AddAction(20, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(20, new CMAPlaySound("vocaldiebarman"));
		move.AddAction(55, new CMADeathEffect(true));
		move.AddAction(55, new CMAPlaySound("evaporate"));
		move.AddAction(76, new CMAParticles("landSmoke", BSUtil.FindChildTransform(gameObject, "B_Spine03")));
		move.AddAction(90, new CMACallback());
		ctrl.actions.AddMove(move);

		// Barman HM encounter 1, QTE Success
		move = new CombatMove("qteSuccessBarmanHMEncounter1", 0.04f);
		move.AddAction(0, new CMAAnim("QTEHM_02", 1f));
		move.AddAction(0, new CMAToggleAnimationCulling(false));
		move.AddAction(14, new CMAPlaySound("swingmeleehard"));
		move.AddAction(40, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(67, new CMAPlaySound("stepbarman"));
		move.AddAction(69, new CMAPlaySound("stepbarman"));
		move.AddAction(73, new CMAPlaySound("swingmeleehard"));
		move.AddAction(75, new CMAParticles("bulletDust", BSUtil.FindChildTransform(
			gameObject, "B_Finger_C_03_R")));
		move.AddAction(116, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(116, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(139, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(139, new CMAPlaySound("vocaldiebarman"));
		move.AddAction(145, new CMADeathEffect(true));
		move.AddAction(145, new CMAPlaySound("evaporate"));
		move.AddAction(158, new CMAParticles("landSmoke", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
		ctrl.actions.AddMove(move);

		// Barman HM encounter 2, QTE Success
		move = new CombatMove("qteSuccessBarmanHMEncounter2", 0.04f);
		move.AddAction(0, new CMAAnim("QTEHM_01", 1f));
		move.AddAction(0, new CMAToggleAnimationCulling(false));
		move.AddAction(15, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(22, new CMAPlaySound("swingmeleehard"));
		move.AddAction(28, new CMAPlaySound("hitmeleehard"));
		move.AddAction(45, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(45, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(68, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(92, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(92, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(92, new CMADeathEffect(true));
		move.AddAction(92, new CMAPlaySound("evaporate"));
		ctrl.actions.AddMove(move);

		// Barman HM encounter 3, QTE Success
		move = new CombatMove("qteSuccessBarmanHMEncounter3", 0.04f);
		move.AddAction(0, new CMAAnim("QTEHM_04", 1f));
		move.AddAction(0, new CMAToggleAnimationCulling(false));
		move.AddAction(10, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(14, new CMAPlaySound("swingmeleesoft"));
		move.AddAction(22, new CMAPlaySound("swingmeleehard"));
		move.AddAction(82, new CMAPlaySound("barmantaunt"));
		move.AddAction(137, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(137, new CMAPlaySound("vocalhitbarman"));
		move.AddAction(144, new CMAParticles("landSmoke", BSUtil.FindChildTransform(gameObject, "B_Pelvis")));
		move.AddAction(177, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(
			gameObject, "B_Head")));
		move.AddAction(177, new CMAPlaySound("vocaldiebarman"));
		move.AddAction(177, new CMADeathEffect(true));
		move.AddAction(177, new CMAPlaySound("evaporate"));
		ctrl.actions.AddMove(move);
					
		// Barman encounter 1, QTE Failure
		move = new CombatMove("qteFailureBarmanEncounter1", 0.04f);
		move.AddAction(0, new CMAAnim("L", 1f, 5, 0, 8, true, true, 3));
		move.AddAction(0, new CMAPlaySound("barmanleft"));
		move.AddAction(0, new CMASetTurnSpeed(400f, 4));
		// Sets the react level to NORMAL with a false second argument, as leapback does, instead
		// of the IMPORTANT level the regular left swing uses.
		move.AddAction(0, new CMASetMinDamageReactLevel(DamageInfo.DamageSourceReactLevel.NORMAL, false));
		move.AddAction(3, new CMASetTurnSpeed(0f, 0));
		move.AddAction(5, new CMATargetDamage(12f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.35f, 2.5f, -45, 45, 
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(5, new CMAResetMinDamageReactLevel());
		move.AddAction(5, new CMAResetInput());
		ctrl.actions.AddMove(move);

		// Barman encounter 2, QTE Failure
		move = new CombatMove("qteFailureBarmanEncounter2", 0.04f);
		move.AddAction(0, new CMAAnim("LeapAttack", 1f, 20, 0, 8, true, true, 3));
		move.AddAction(0, new CMAPlaySound("vocalattackbarman"));
		move.AddAction(0, new CMASetCollisionPriority(CollisionPriority.MINOR));
		move.AddAction(0, new CMASetTurnSpeed(0f, 0));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMARotate(0, 8, CMARotate.RotateReference.TARGET));
		move.AddAction(1, new CMAMove(new Vector2(0, -0.6f), 10, CMAMove.MoveReference.TARGET_RELATIVE));
		move.AddAction(7, new CMAPlaySound("stepbarman"));
		move.AddAction(13, new CMAPlaySound("swingmeleehard"));
		move.AddAction(14, new CMATargetDamage(12f, DamageType.HeavyMelee,
			DamageInfo.DamageSourceReactLevel.IMPORTANT, 0, 0.75f, 2.25f, -45, 45,
			"hitmeleeveryhard", "bloodSprayWilliam", "blockedblade", 
			"blockedHit", true));
		move.AddAction(14, new CMASetDamageCancel(false));
		move.AddAction(14, new CMAResetInput());
		ctrl.actions.AddMove(move);
	}
	
	/// <summary>
	/// Adds no behaviour of its own; all per-update AI work comes from the base class.
	/// </summary>
	protected override void AIUpdate()
	{
		base.AIUpdate();
	}	
}
