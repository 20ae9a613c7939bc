/*
 * Sets up a heavy scythe enemy. Awake runs the base setup, registers an aggro AI state and an
 * attack state, backdates the cornered timer, picks "fast" as the attack style, and then has
 * InitializeMoves build the combat moves and register each one with ctrl.actions by name. Each
 * move is a set of actions keyed by number, and an elite-only smoke effect is added beside each
 * blade trail when ctrl.isElite is set. InitializeMoves ends by calling AddQTEMoves for the
 * finishing scenes and the failure swings. Hit reactions are added to ctrl.damageMoves and
 * frenzyDamageMoves as they are built, and Awake then points normalDamageMoves at
 * ctrl.damageMoves, so everything here depends on ctrl having been set by the base Awake.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Heavy scythe enemy. At Awake it builds every combat move, keyed by string name, and keeps two
/// damage-reaction lists: normal and frenzy.
/// </summary>
public class BullyAI : EnemyAI
{
	#region Members

	public bool wantsToRetaliate = false;
	public bool wantsToWildAttack = false;
	public float wildAttackInterval = 5.0f;
	public float wildAttackChance = 0.75f;
	public float growlChance = 0.5f;
	/// <summary>
	/// Awake overwrites this with minus corneredFrenzyTimeout. The 0 here stays only when ctrl is
	/// missing and Awake returns before that assignment.
	/// </summary>
	public float lastCorneredTime = 0.0f;
	/// <summary>
	/// Starts at -1, meaning no index has been chosen yet.
	/// </summary>
	public int lastRetaliateDamgeIndex = -1;
	/// <summary>
	/// Starts at -1, like lastRetaliateDamgeIndex and lastCorneredAttackIndex.
	/// </summary>
	public int lastRetaliateAttackIndex = -1;
	public int lastCorneredAttackIndex = -1;
	public float retaliateTimeout = 8f;
	/// <summary>
	/// Awake reads this to backdate lastCorneredTime, so an inspector change here also moves that
	/// start time. With the default 5, lastCorneredTime starts at -5.
	/// </summary>
	public float corneredFrenzyTimeout = 5f;

	public float damageRetaliateThreshold = 7f;
	public float frenzyCornerChance = 0.5f;
	public float frenzyDamageChance = 0.25f;
	public float retaliateChance = 0.35f;
	public float randomLeapTimeout = 10f;
	public float randomLeapChance = 0.5f;
	public float randomLeapDistance = 12f;

	/// <summary>
	/// Assigned at Awake, after InitializeMoves has added the hit reactions to ctrl.damageMoves. It
	/// refers to the same list, so later changes to either one show in both.
	/// </summary>
	public List<string> normalDamageMoves;
	/// <summary>
	/// Created here, unlike normalDamageMoves, because InitializeMoves adds to it directly. Each
	/// run of InitializeMoves adds hitsoft twice and then hitmediumfrenzy once.
	/// </summary>
	public List<string> frenzyDamageMoves = new List<string>();

	#endregion
	#region Properties

	#endregion
	#region UnityMethods

	/// <summary>
	/// The order matters. The base setup runs first, the two states and attackStyle are set before
	/// any move exists, and normalDamageMoves is read last. attackStyle names "fast" before
	/// InitializeMoves registers it, so nothing may look that name up between these two steps.
	/// </summary>
	public override void Awake()
	{
		// ctrl is expected to be set up by the base Awake. If it is missing, no state or move is
		// registered and this enemy has no moves.
		base.Awake();

		if (ctrl == null)
		{
			return;
		}

		// Registered on this AI itself, while ASBullyAttack goes into ctrl.stateCatalog on the
		// next line. Both are added once per Awake.
		AddState(new AIBullyAggro());

		// ctrl.stateCatalog gets no null check of its own; only ctrl passed the check above.
		ctrl.stateCatalog.AddState(new ASBullyAttack());

		// Backdating this time makes the cornered frenzy available at once, instead of only after
		// corneredFrenzyTimeout has passed since time zero.
		lastCorneredTime = -corneredFrenzyTimeout;
		// This must name a move registered in InitializeMoves; "fast" is added there.
		attackStyle = "fast";

		// InitializeMoves is virtual, so a subclass override decides which moves exist. The
		// assignment below still takes whatever ctrl.damageMoves holds once the override returns.
		InitializeMoves();
		// Must run after InitializeMoves, which appends hitsoft and hitmedium to ctrl.damageMoves.
		normalDamageMoves = ctrl.damageMoves;
	}

	#endregion
	#region Methods

	/// <summary>
	/// Initializes the move actions for each move that this enemy can do
	/// </summary>
	public virtual void InitializeMoves()
	{
		//---------------------------------------

		//set up medium1
		const float LINEAR_ANIM_BLEND_TIME = 1.0f / 30;
		// Actions are keyed by the first AddAction argument, which appears to be an animation
		// frame. Order within the code does not matter, only these keys do.
		CombatMove move = new CombatMove("medium1");
		// medium1 holds HEAVY from key 0 to 21, lands a 3.0 radial hit at 17 and plays footsteps
		// at 18 and 36. Every action block in this method reads ctrl, so it must be set before the
		// call; Awake only calls this after its null check.
		move.AddAction(0, new CMAAnim("A1", 1.0f, 0, 0, 4, true, true, 4));
		move.AddAction(0, new CMAPlaySound("reapermedium1"));
		move.AddAction(1, new CMAMove(new Vector2(0.0f, 1.0f), 6, CMAMove.MoveReference.SELF, false, 0));
		// HEAVY stays in place from frame 0 to the reset at frame 21, so the swing is not broken
		// by lighter reactions; removing the reset would leave it raised after the move ends.
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		// Turn speed goes 300 at 0, then 55 at 13, then 0 at 17, where it stays until the next
		// move changes it.
		move.AddAction(0, new CMASetTurnSpeed(300.0f));
		move.AddAction(10, new CMAResetInput());
		move.AddAction(13, new CMASetTurnSpeed(55.0f));
		// Each blade trail in this method pairs with an elite smoke effect on the same key and
		// with the same last count, here 14 and 12.
		move.AddAction(14, new CMABladeTrail(12, 0.15f));

		// ctrl.isElite is read again for each trail while the move is built, so it must be set
		// before Awake. Changing it later does not add or remove smoke on moves that already
		// exist.
		if (ctrl.isElite == true)
		{
			// Elites get a smoke trail whose duration matches the blade trail added on the same
			// frame (12). Keep the two equal when retiming.
			move.AddAction(14, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		// Turning is locked on the same frame the radial damage lands, so the arc is not swept
		// around after it hits.
		move.AddAction(17, new CMASetTurnSpeed(0.0f));
		move.AddAction(18, new CMAPlaySound("stepcorrupted"));
		// The hit falls inside the HEAVY window, which runs from 0 until the reset at 21.
		move.AddAction(17, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", string.Empty, false, true));
		move.AddAction(21, new CMAResetMinDamageReactLevel());
		move.AddAction(36, new CMAPlaySound("stepcorrupted"));
		// The move variable is reused for the next move, so each block must reach AddMove before
		// the next new CombatMove replaces it.
		ctrl.actions.AddMove(move);

		//set up fast
		move = new CombatMove("fast");
		// fast is the move that attackStyle names in Awake. Its one hit is targeted rather than
		// radial, at key 24, and HEAVY holds from 0 to 30.
		move.AddAction(0, new CMAAnim("A2", 1.0f, 0, 0, 4, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMAPlaySound("reaperfast"));
		move.AddAction(10, new CMASetTurnSpeed(5.0f));
		move.AddAction(10, new CMAResetInput());
		// On frame 10, turn speed 5 is replaced straight away by 15, so only 15 takes effect.
		move.AddAction(10, new CMASetTurnSpeed(15.0f));
		move.AddAction(18, new CMAMove(new Vector2(0.0f, 0.35f), 4, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(20, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(20, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(21, new CMAPlaySound("stepcorrupted"));
		move.AddAction(24, new CMASetTurnSpeed(0.0f));
		// combo2 repeats this 6.5 targeted hit at the same key 24, combo1 at 49 and
		// qteFailureBullyEncounter2 at 4.
		move.AddAction(24, new CMATargetDamage(6.5f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -25, 25, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(30, new CMAResetMinDamageReactLevel());
		move.AddAction(45, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		//set up medium2
		move = new CombatMove("medium2", LINEAR_ANIM_BLEND_TIME);
		// Passes LINEAR_ANIM_BLEND_TIME, 1/30 or about 0.033. leap, walkforward and walkback pass
		// the same value.
		move.AddAction(0, new CMAAnim("A3", 1.0f, 0, 0, 4, true, true, 4));
		move.AddAction(0, new CMAPlaySound("reapermedium2"));
		move.AddAction(1, new CMAMove(new Vector2(0.0f, 1.0f), 10, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(10, new CMASetTurnSpeed(5.0f));
		move.AddAction(18, new CMABladeTrail(11, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(18, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 11));
		}

		move.AddAction(19, new CMASetTurnSpeed(0.0f));
		move.AddAction(21, new CMAResetInput());
		// The input reset and the radial hit share key 21, two keys after turning stops at 19.
		// HEAVY then ends at 25.
		move.AddAction(21, new CMARadialDamage(5.5f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.75f, -75, 45, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(26, new CMAPlaySound("stepcorrupted"));
		// The reset at 25 is listed after an action at 26, but frame keys decide timing, so it
		// still runs first.
		move.AddAction(25, new CMAResetMinDamageReactLevel());
		move.AddAction(54, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		//set up strong
		move = new CombatMove("strong");
		// strong passes 10.0 as the first argument of its radial hit, the largest of any radial
		// hit in this method, and only combo2 matches it. HEAVY holds from 0 to 35.
		move.AddAction(0, new CMAAnim("A4", 1.0f, 0, 0, 4, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMAPlaySound("reaperstrong"));
		move.AddAction(15, new CMASetTurnSpeed(5.0f));
		move.AddAction(13, new CMAMove(new Vector2(0.0f, 0.5f), 10, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(15, new CMAResetInput());
		move.AddAction(22, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(22, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(25, new CMASetTurnSpeed(0.0f));
		move.AddAction(25, new CMAPlaySound("stepcorrupted"));
		// The hit at 28 comes three keys after turning stops and the footstep at 25.
		move.AddAction(28, new CMARadialDamage(10.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		// A second forward step at 33 follows the hit, before the reaction level is reset at 35.
		move.AddAction(33, new CMAMove(new Vector2(0.0f, 0.35f), 8, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(35, new CMAResetMinDamageReactLevel());
		ctrl.actions.AddMove(move);

		//set up special1
		move = new CombatMove("special1");

		// special1 is built from three A5 segments starting at keys 0, 15 and 25, and it hits
		// twice: targeted at 30 and radial at 46. Damage cancel is off from 0 to 55, and, unlike
		// the standard swings, no reaction level is set.
		move.AddAction(0, new CMAAnim("A5", 1.0f, 0, 42, 0, true, false, 4, true, false, true, AnimationBlendCurve.Linear));
		// Damage cannot cancel this move until it is turned back on at frame 55; missing that line
		// would leave the enemy unable to be cancelled by damage.
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		// Like every anim segment in this move, the offset applies to the Scythe transform, so
		// changing the rig's bone name breaks the glint.
		move.AddAction(0, new CMAPlaySound("reaperspecial1", true));
		move.AddAction(1, new CMAMove(new Vector2(0.0f, 0.45f), 10, CMAMove.MoveReference.SELF, false, 0));
		// The glint goes on the Scythe child with a fixed local offset. special2 uses the same
		// transform, the same offset and the same key, 10.
		move.AddAction(10, new CMAParticles("bladeGlint", BSUtil.FindChildTransform(gameObject, "Scythe"), new Vector3(-0.3305f, 0.0822f, 1.2873f), Quaternion.identity));
		move.AddAction(15, new CMASetTurnSpeed(25.0f));
		// This middle segment passes 0.50 as its second argument, where the segments at 0 and 25
		// pass 1.0.
		move.AddAction(15, new CMAAnim("A5", 0.50f, 15, 37, 0, true, false, 1, true, false, true, AnimationBlendCurve.Linear));
		move.AddAction(23, new CMAPlaySound("stepcorrupted"));
		move.AddAction(23, new CMABladeTrail(9, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(23, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 9));
		}

		move.AddAction(25, new CMAAnim("A5", 1.0f, 20, 0, 4, true, true, 1, true, false, true, AnimationBlendCurve.Linear));
		move.AddAction(25, new CMAMove(new Vector2(0.0f, 0.25f), 3, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(30, new CMASetTurnSpeed(0.0f));
		// The first hit lands at 30 on the same key that turning stops. Turning resumes at 25.0 on
		// key 32 and stops again at 45, one key before the radial hit at 46.
		move.AddAction(30, new CMATargetDamage(6.0f, DamageType.HeavyMelee, 1, 0, 0.5f, 2.5f, -20, 20, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false));
		move.AddAction(32, new CMASetTurnSpeed(25.0f));
		move.AddAction(43, new CMABladeTrail(9, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(43, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 9));
		}

		move.AddAction(45, new CMASetTurnSpeed(0.0f));
		move.AddAction(45, new CMAMove(new Vector2(0.0f, 0.15f), 4, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(46, new CMARadialDamage(7.0f, DamageType.HeavyMelee, 1, 0, 1.5f, 2.5f, -60, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		// The input reset, the return of damage cancel and a short backward move all share key 55,
		// the last key in this move.
		move.AddAction(55, new CMAResetInput());
		move.AddAction(55, new CMASetDamageCancel());
		move.AddAction(55, new CMAMove(new Vector2(0.0f, -0.25f), 5, CMAMove.MoveReference.SELF, false, 0));
		ctrl.actions.AddMove(move);

		//set up special2
		move = new CombatMove("special2");
		// special2 follows the same layout on A6: segments at 0, 15 and 25, with damage cancel off
		// from 0 until 53. Both of its hits are targeted, 8.0 at 31 and 2.5 at 39, and it plays a
		// draw sound at 10.
		move.AddAction(0, new CMAAnim("A6", 1.0f, 0, 37, 0, true, false, 4, true, false, true, AnimationBlendCurve.Linear));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		move.AddAction(0, new CMAPlaySound("reaperspecial2", true));
		move.AddAction(10, new CMAPlaySound("drawweapon"));
		move.AddAction(10, new CMAParticles("bladeGlint", BSUtil.FindChildTransform(gameObject, "Scythe"), new Vector3(-0.3305f, 0.0822f, 1.2873f), Quaternion.identity));
		move.AddAction(15, new CMASetTurnSpeed(25.0f));
		move.AddAction(15, new CMAAnim("A6", 0.50f, 15, 32, 0, true, false, 1, true, false, true, AnimationBlendCurve.Linear));
		move.AddAction(23, new CMABladeTrail(9, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(23, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 9));
		}

		move.AddAction(25, new CMAAnim("A6", 1.0f, 20, 0, 4, true, true, 1, true, false, true, AnimationBlendCurve.Linear));
		// Listed before the footstep at 26, this forward move is keyed 27, together with the turn
		// lock.
		move.AddAction(27, new CMAMove(new Vector2(0.0f, 1.0f), 6, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(26, new CMAPlaySound("stepcorrupted"));
		move.AddAction(27, new CMASetTurnSpeed(0.0f));
		move.AddAction(31, new CMATargetDamage(8.0f, DamageType.HeavyMelee, 1, 0, 0.5f, 2.5f, -20, 20, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false));
		move.AddAction(31, new CMASetTurnSpeed(25.0f));
		move.AddAction(34, new CMASetTurnSpeed(0.0f));
		move.AddAction(38, new CMABladeTrail(8, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(38, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 8));
		}

		// The last hit passes true as its final argument, as fast does, while the hit at 31 passes
		// false.
		move.AddAction(39, new CMATargetDamage(2.5f, DamageType.HeavyMelee, 1, 0, 1.5f, 2.5f, -20, 20, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(43, new CMAMove(new Vector2(0.0f, -0.25f), 5, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(43, new CMAResetInput());
		// Damage cancel comes back 10 frames after input resets, so the recovery cannot be
		// interrupted.
		move.AddAction(53, new CMASetDamageCancel());
		ctrl.actions.AddMove(move);

		//combo1
		move = new CombatMove("combo1");
		// combo1 opens like medium1, with turn speed 300, then 55 at 13, a trail at 14 and a
		// radial hit at 17, and then runs A2 from 35. fast's keys 18, 20 and 24 show up here as
		// 43, 45 and 49, 25 later, since A2 starts at 35 with 10 as its third argument: 24 - 10 +
		// 35 = 49.
		move.AddAction(0, new CMAAnim("A1", 1.0f, 0, 0, 0, true, false, 4));
		move.AddAction(0, new CMAPlaySound("reapercombo1", true));
		move.AddAction(1, new CMAMove(new Vector2(0.0f, 1.0f), 6, CMAMove.MoveReference.SELF, false, 0));
		// HEAVY is set once here and held across both halves until the reset at 65.
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMASetTurnSpeed(300.0f));
		move.AddAction(13, new CMASetTurnSpeed(55.0f));
		move.AddAction(14, new CMABladeTrail(12, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(14, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		move.AddAction(17, new CMASetTurnSpeed(0.0f));
		// This is the same 3.0 radial hit as medium1's at the same key 17, but it passes 0.25
		// where medium1 passes 0.65.
		move.AddAction(17, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.25f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(18, new CMAPlaySound("stepcorrupted"));
		move.AddAction(35, new CMAPlaySound("stepcorrupted"));
		// The second half begins at 35: A2, the input reset and turn speed 55 all start on this
		// key.
		move.AddAction(35, new CMAAnim("A2", 1.0f, 10, 0, 4, true, true, 6));
		move.AddAction(35, new CMAResetInput());
		move.AddAction(35, new CMASetTurnSpeed(55.0f));
		// A second radial hit at 38 lands before the targeted hit at 49, so this half hits twice.
		move.AddAction(38, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.25f, 2, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(43, new CMAMove(new Vector2(0.0f, 0.35f), 4, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(45, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(45, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(49, new CMASetTurnSpeed(0.0f));
		move.AddAction(49, new CMATargetDamage(6.5f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -25, 25, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(65, new CMAResetMinDamageReactLevel());
		move.AddAction(72, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		//combo2
		move = new CombatMove("combo2");
		// combo2 keeps fast's first 30 keys: turn changes at 10, a step at 18, a trail at 20, a
		// hit at 24 and a reset at 30. It then runs A4 from 35, so strong's keys 22, 28 and 33
		// show up here as 37, 43 and 48, 15 later. For the radial hit, 28 - 20 + 35 = 43, with 20
		// as A4's third argument.
		move.AddAction(0, new CMAAnim("A2", 1.0f, 0, 0, 0, true, false, 4));
		move.AddAction(0, new CMASetTurnSpeed(150.0f));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMAPlaySound("reapercombo2", true));
		move.AddAction(10, new CMASetTurnSpeed(5.0f));
		move.AddAction(10, new CMAResetInput());
		move.AddAction(10, new CMASetTurnSpeed(15.0f));
		move.AddAction(18, new CMAMove(new Vector2(0.0f, 0.35f), 4, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(20, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(20, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(21, new CMAPlaySound("stepcorrupted"));
		move.AddAction(24, new CMASetTurnSpeed(0.0f));
		move.AddAction(24, new CMATargetDamage(6.5f, DamageType.HeavyMelee, 1, 0, 0.35f, 2.5f, -25, 25, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(30, new CMAResetMinDamageReactLevel());
		move.AddAction(35, new CMAAnim("A4", 1.0f, 20, 0, 4, true, true, 6));
		move.AddAction(37, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(37, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(43, new CMARadialDamage(10.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(48, new CMAMove(new Vector2(0.0f, 0.35f), 8, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(48, new CMAResetMinDamageReactLevel());
		ctrl.actions.AddMove(move);

		//frenzy/combo3
		move = new CombatMove("frenzy");
		// frenzy chains eight swings that alternate A1 and A4. A1 starts at 0, 55, 110 and 165 and
		// A4 at 20, 75, 130 and 185, so the pattern repeats every 55 keys. Each A1 swing steps
		// forward 13 keys in and lands a 3.0 radial hit 19 keys in. Each A4 swing steps 15 keys in
		// and hits with 8.0 at 28 keys in, for example 75 + 28 = 103. Damage cancel stays off from
		// 0 until 245.
		move.AddAction(0, new CMASetDamageCancel(false));
		// Each swing starts at turn speed 200 and drops to 0 on the key of its forward step.
		move.AddAction(0, new CMAAnim("A1", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(0, new CMASetTurnSpeed(200.0f));
		move.AddAction(13, new CMASetTurnSpeed(0.0f));
		move.AddAction(13, new CMAMove(new Vector2(0.0f, 1.0f), 5, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(14, new CMABladeTrail(12, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(14, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		move.AddAction(16, new CMAPlaySound("stepcorrupted"));
		move.AddAction(19, new CMAPlaySound("swingblade"));
		move.AddAction(19, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(20, new CMAAnim("A4", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(20, new CMASetTurnSpeed(200.0f));
		move.AddAction(35, new CMASetTurnSpeed(0.0f));
		move.AddAction(35, new CMAMove(new Vector2(0.0f, 1.0f), 12, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(42, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(42, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(47, new CMAPlaySound("stepcorrupted"));
		move.AddAction(48, new CMAPlaySound("swingblade"));
		// This first A4 hit passes 0.65, where the three later A4 hits pass 1.5.
		move.AddAction(48, new CMARadialDamage(8.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(55, new CMAAnim("A1", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(55, new CMASetTurnSpeed(200.0f));
		move.AddAction(68, new CMASetTurnSpeed(0.0f));
		move.AddAction(68, new CMAMove(new Vector2(0.0f, 1.0f), 5, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(69, new CMABladeTrail(12, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(69, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		move.AddAction(69, new CMAPlaySound("stepcorrupted"));
		move.AddAction(74, new CMAPlaySound("swingblade"));
		move.AddAction(74, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(75, new CMAAnim("A4", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(75, new CMASetTurnSpeed(200.0f));
		move.AddAction(90, new CMASetTurnSpeed(0.0f));
		move.AddAction(90, new CMAMove(new Vector2(0.0f, 1.0f), 12, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(99, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(99, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(101, new CMAPlaySound("stepcorrupted"));
		move.AddAction(103, new CMAPlaySound("swingblade"));
		move.AddAction(103, new CMARadialDamage(8.0f, DamageType.HeavyMelee, 1, 0, 1.5f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(110, new CMAAnim("A1", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(110, new CMASetTurnSpeed(200.0f));
		move.AddAction(123, new CMASetTurnSpeed(0.0f));
		move.AddAction(123, new CMAMove(new Vector2(0.0f, 1.0f), 5, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(124, new CMABladeTrail(12, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(124, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		move.AddAction(124, new CMAPlaySound("stepcorrupted"));
		move.AddAction(129, new CMAPlaySound("swingblade"));
		move.AddAction(129, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(130, new CMAAnim("A4", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(130, new CMASetTurnSpeed(200.0f));
		move.AddAction(145, new CMASetTurnSpeed(0.0f));
		move.AddAction(145, new CMAMove(new Vector2(0.0f, 1.0f), 12, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(154, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(154, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(156, new CMAPlaySound("stepcorrupted"));
		move.AddAction(158, new CMAPlaySound("swingblade"));
		move.AddAction(158, new CMARadialDamage(8.0f, DamageType.HeavyMelee, 1, 0, 1.5f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(165, new CMAAnim("A1", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(165, new CMASetTurnSpeed(200.0f));
		move.AddAction(178, new CMASetTurnSpeed(0.0f));
		move.AddAction(178, new CMAMove(new Vector2(0.0f, 1.0f), 5, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(179, new CMABladeTrail(12, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(179, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 12));
		}

		move.AddAction(179, new CMAPlaySound("stepcorrupted"));
		move.AddAction(184, new CMAPlaySound("swingblade"));
		move.AddAction(184, new CMARadialDamage(3.0f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -110, 60, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(185, new CMAAnim("A4", 1.0f, 0, 0, 0, true, true, 8));
		move.AddAction(185, new CMASetTurnSpeed(200.0f));
		move.AddAction(200, new CMASetTurnSpeed(0.0f));
		move.AddAction(200, new CMAMove(new Vector2(0.0f, 1.0f), 12, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(209, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(209, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(211, new CMAPlaySound("stepcorrupted"));
		move.AddAction(213, new CMAPlaySound("swingblade"));
		move.AddAction(213, new CMARadialDamage(8.0f, DamageType.HeavyMelee, 1, 0, 1.5f, 2.5f, -70, 30, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		// The growl reapplies HEAVY because nothing in the swing chain sets or resets the reaction
		// level.
		move.AddAction(220, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		// The growl starts at 220, seven keys after the last hit at 213. Its CMARotate uses TARGET
		// as the reference, unlike the CMARotate(0) in the hit reactions.
		move.AddAction(220, new CMAAnim("Growl", 1.0f, 0, 10, 10, true, true, 6));
		move.AddAction(220, new CMARotate(0, 3, CMARotate.RotateReference.TARGET));
		move.AddAction(220, new CMAPlaySound("vocalgrowlbully"));
		// Damage cancel returns at 245, the last key, 25 keys after the growl starts.
		move.AddAction(245, new CMASetDamageCancel());
		ctrl.actions.AddMove(move);

		//leap
		move = new CombatMove("leap", 1.0f / 30);
		// leap plays a single animation, DeathTaunt, from key 0, and the phase markers below only
		// group keys on it. It hits twice, 12.0 heavy and targeted at 30, then 2.0 light at 113,
		// and it resets the ranged attack counter at 0, 105 and 117.
		move.AddAction(0, new CMAResetRangedAttackCounter());
		move.AddAction(0, new CMAAnim("DeathTaunt", 1.0f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMASetTurnSpeed(300.0f));
		move.AddAction(0, new CMAPlaySound("reaperstrong"));

		//crouch
		move.AddAction(0, new CMAMove(new Vector2(0.0f, -0.15f), 9, CMAMove.MoveReference.SELF, false, 0));

		//jump
		move.AddAction(8, new CMASetDamageCancel(false));
		// LIGHT from take-off; hits can react the enemy only once damage cancel returns at frame 105.
		move.AddAction(8, new CMASetMinDamageReactLevel((int)DamageReactLevel.LIGHT));
		// Turning stops at 11, one key before the jump movement at 12.
		move.AddAction(11, new CMASetTurnSpeed(0.0f));
		// This jump is the only movement in this method or in AddQTEMoves that uses
		// TARGET_RELATIVE; every other one uses SELF.
		move.AddAction(12, new CMAMove(new Vector2(0.0f, -2.25f), 9, CMAMove.MoveReference.TARGET_RELATIVE, false, 0));
		// Collision priority is raised for the flight. Nothing in this move lowers it again.
		move.AddAction(12, new CMASetCollisionPriority(6));
		move.AddAction(13, new CMABladeTrail(18, 0.25f));

		if (ctrl.isElite == true)
		{
			move.AddAction(13, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 18));
		}

		move.AddAction(27, new CMAPlaySound("stepcorrupted"));
		// 12.0 is the largest first argument of any damage action in this method or in
		// AddQTEMoves. Both leap hits pass 3 as the third argument, where every other hit passes
		// 1.
		move.AddAction(30, new CMATargetDamage(12.0f, DamageType.HeavyMelee, 3, 0, 0.75f, 2.75f, -25, 25, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(32, new CMAPlaySound("stepcorrupted"));

		//land
		move.AddAction(70, new CMAPlaySound("vocalgrowlbully"));

		//getup
		move.AddAction(81, new CMAPlaySound("reaperfast"));
		// The getup step starts at 87, after the landing growl at 70 and the sound at 81.
		move.AddAction(87, new CMAMove(new Vector2(0.0f, 1.5f), 18, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(103, new CMAPlaySound("stepcorrupted"));
		// Damage cancel, turned off at frame 8, is turned back on at frame 105.
		move.AddAction(105, new CMASetDamageCancel());
		move.AddAction(105, new CMAResetRangedAttackCounter());

		//swing
		move.AddAction(113, new CMATargetDamage(2.0f, DamageType.LightMelee, 3, 0, 0.75f, 1.75f, -20, 20, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));

		// The last key, 117, plays the footstep and resets the counter again, four keys after the
		// light swing at 113.
		move.AddAction(117, new CMAPlaySound("stepcorrupted"));
		move.AddAction(117, new CMAResetRangedAttackCounter());
		ctrl.actions.AddMove(move);

		//setup idle
		ctrl.idleAnim = "Idle";
		// The idle move and ctrl.idleAnim must both be "Idle" to stay in step.
		move = new CombatMove("idle");
		// Unlike the other moves, idle uses CMAResetTurnSpeed(8) instead of setting a fixed turn
		// speed.
		move.AddAction(0, new CMAAnim("Idle", 1.0f, 0, 0, 0, true, true, 6));
		move.AddAction(0, new CMAResetTurnSpeed(8));
		ctrl.actions.AddMove(move);

		//walk
		const float WALK_LINEAR_ANIM_BLEND_TIME = 1.0f / 30;
		// walkforward and walkback pass WALK_LINEAR_ANIM_BLEND_TIME, 1/30, the same value as
		// LINEAR_ANIM_BLEND_TIME. walkleft and walkright use the one-argument constructor.
		move = new CombatMove("walkforward", WALK_LINEAR_ANIM_BLEND_TIME);
		move.AddAction(0, new CMAAnim("WF", 1.0f, 0, 0, 0, true, true, 4));
		// All four walks set turn speed 800 with a second argument of 2, the highest turn speed in
		// this method.
		move.AddAction(0, new CMASetTurnSpeed(800.0f, 2));
		// Each walk has two footstep keys: 9 and 28 here, 8 and 29 for walkback, and 8 and 18 for
		// the side walks.
		move.AddAction(9, new CMAPlaySound("stepcorrupted"));
		move.AddAction(28, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkback", WALK_LINEAR_ANIM_BLEND_TIME);
		move.AddAction(0, new CMAAnim("WB", 1.0f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(800.0f, 2));
		move.AddAction(8, new CMAPlaySound("stepcorrupted"));
		move.AddAction(29, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkleft");
		move.AddAction(0, new CMAAnim("WL", 1.0f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(800.0f, 2));
		move.AddAction(8, new CMAPlaySound("stepcorrupted"));
		move.AddAction(18, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("walkright");
		move.AddAction(0, new CMAAnim("WR", 1.0f, 0, 0, 0, true, true, 4));
		move.AddAction(0, new CMASetTurnSpeed(800.0f, 2));
		move.AddAction(8, new CMAPlaySound("stepcorrupted"));
		move.AddAction(18, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		//growl
		move = new CombatMove("growl");
		// growl raises the reaction level to HEAVY and has no reset inside the move. Its only
		// later key is the attack cancel at 48.
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMAAnim("Growl", 1.0f, 0, 0, 0, true, true, 6));
		move.AddAction(0, new CMASetTurnSpeed(60.0f));
		move.AddAction(0, new CMAPlaySound("reapergrowl"));
		move.AddAction(48, new CMASetAttackCancel());
		ctrl.actions.AddMove(move);

		//hit soft
		move = new CombatMove("hitsoft");
		// hitsoft lowers the reaction level to LIGHT, stops turning and plays its sound, all on
		// key 0; it has no later keys.
		move.AddAction(0, new CMAAnim("H1", 1.0f, 0, 0, 0, true, true, 2));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.LIGHT));
		move.AddAction(0, new CMASetTurnSpeed(0.0f));
		move.AddAction(0, new CMARotate(0));
		move.AddAction(0, new CMAPlaySound("vocalhitbully"));
		ctrl.actions.AddMove(move);
		// The duplicate entries weight the random pick toward hitsoft. With hitmedium added later,
		// the normal list is 2 hitsoft to 1 hitmedium, and the frenzy list is 2 hitsoft to 1
		// hitmediumfrenzy.
		ctrl.damageMoves.Add(move.moveName);
		ctrl.damageMoves.Add(move.moveName);
		frenzyDamageMoves.Add(move.moveName);
		frenzyDamageMoves.Add(move.moveName);

		//hit medium
		move = new CombatMove("hitmedium");
		// hitmedium raises the level to HEAVY at 0, moves by (0, -0.5) from 6, then returns to
		// LIGHT at 19 and clears hitstun at 20.
		move.AddAction(0, new CMAAnim("H", 1.0f, 0, 0, 0, true, true, 2));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMASetTurnSpeed(0.0f));
		move.AddAction(0, new CMARotate(0));
		move.AddAction(0, new CMAPlaySound("reaperhitmedium"));
		move.AddAction(6, new CMAMove(new Vector2(0.0f, -0.5f), 10, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(11, new CMAPlaySound("stepcorrupted"));
		move.AddAction(15, new CMAPlaySound("stepcorrupted"));
		// Dropping back to LIGHT near the end means further hits can interrupt the recovery.
		move.AddAction(19, new CMASetMinDamageReactLevel((int)DamageReactLevel.LIGHT));
		move.AddAction(20, new CMASetAttackCancel());
		move.AddAction(20, new CMAClearHitstun());
		ctrl.actions.AddMove(move);
		// Added once, after both hitsoft entries, so this method adds three entries to
		// ctrl.damageMoves on each run.
		ctrl.damageMoves.Add(move.moveName);

		//hit medium frenzy
		move = new CombatMove("hitmediumfrenzy");
		// Frenzy variant: damage cancel is turned off and the reaction level is not raised. It is
		// used only through frenzyDamageMoves.
		move.AddAction(0, new CMAAnim("H", 1.0f, 0, 0, 0, true, true, 2));
		// Nothing later in this move turns damage cancel back on.
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMASetTurnSpeed(0.0f));
		move.AddAction(0, new CMARotate(0));
		move.AddAction(0, new CMAPlaySound("reaperhitmediumfrenzy"));
		move.AddAction(6, new CMAMove(new Vector2(0.0f, -0.5f), 10, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(11, new CMAPlaySound("stepcorrupted"));
		move.AddAction(15, new CMAPlaySound("stepcorrupted"));
		move.AddAction(20, new CMASetAttackCancel());
		move.AddAction(20, new CMAClearHitstun());
		ctrl.actions.AddMove(move);
		// This is the only place hitmediumfrenzy is added to a reaction list, so it is never drawn
		// from ctrl.damageMoves.
		frenzyDamageMoves.Add(move.moveName);

		//---------------------------------------

		//set up dead
		move = new CombatMove("dead");
		// dead moves by (0, -1.8) from 11, plays the body impact at 19, and then fires the flash
		// on B_Pelvis, the evaporate sound and the death effect together at 22.
		move.AddAction(0, new CMAAnim("DY", 1.0f, 0, 0, 0, true, true, 6));
		move.AddAction(0, new CMARotate(0));
		move.AddAction(0, new CMAPlaySound("vocaldiebully"));
		move.AddAction(11, new CMAMove(new Vector2(0.0f, -1.8f), 19, CMAMove.MoveReference.SELF, false, 0));
		move.AddAction(19, new CMAPlaySound("bodyimpact"));
		move.AddAction(22, new CMACustomEffect("deathFlash", BSUtil.FindChildTransform(gameObject, "B_Pelvis"), Vector3.zero, Quaternion.identity, false, -1));
		move.AddAction(22, new CMAPlaySound("evaporate"));
		move.AddAction(22, new CMADeathEffect());
		ctrl.actions.AddMove(move);

		// The boss intro is registered only in arena mode and only if a game instance exists. Code
		// that calls "bossspawn" elsewhere has to allow for it being absent.
		if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.IsInArenaMode)
		{
			//set up boss spawn
			move = new CombatMove("bossspawn");
			// bossspawn shares keys 1 and 7 with spawn for the meshes, the sound and the smoke,
			// and adds a growl at 55.
			move.AddAction(0, new CMAAnim("HMIntro", 1.0f, 0, 10, 4, false, true));
			// Meshes are shown from frame 1, so the model appears as the intro starts.
			move.AddAction(1, new CMAShowHiddenMeshes());
			move.AddAction(7, new CMAPlaySound("corruptedspawn"));
			move.AddAction(7, new CMAParticles("landSmoke", this.transform));
			move.AddAction(55, new CMAPlaySound("reapergrowl"));
			ctrl.actions.AddMove(move);
		}

		//set up spawn
		move = new CombatMove("spawn");
		// spawn is registered in every case, after the optional bossspawn.
		move.AddAction(0, new CMAAnim("Spawn", 1.0f, 0, 0, 4, false, true));
		move.AddAction(1, new CMAShowHiddenMeshes());
		move.AddAction(7, new CMAPlaySound("corruptedspawn"));
		move.AddAction(7, new CMAParticles("landSmoke", this.transform));
		ctrl.actions.AddMove(move);

		//set up dazed
		move = new CombatMove("dazed");
		// dazed is only the Stun animation, with no turn, damage or cancel changes.
		move.AddAction(0, new CMAAnim("Stun", 1.0f, 0, 0, 0, true, true, 3));
		ctrl.actions.AddMove(move);

		//set up neutral taunts
		move = new CombatMove("neutralTaunt1");
		move.AddAction(0, new CMAAnim("Taunt07ReaperSharpen", 1.0f, 0, 5, 0, true, true, 3));
		// The sparks are attached to the Scythe child at key 27, which is looked up by name when
		// the move is built.
		move.AddAction(27, new CMACustomEffect("reaperScytheTauntSparks", BSUtil.FindChildTransform(gameObject, "Scythe"), Vector3.zero, Quaternion.identity, true, -1));
		ctrl.actions.AddMove(move);

		move = new CombatMove("neutralTaunt2");
		move.AddAction(0, new CMAAnim("Taunt08ScratchReaper", 1.0f, 0, 5, 0, true, true, 3));
		move.AddAction(7, new CMAPlaySound("vocalgrowlbully"));
		ctrl.actions.AddMove(move);

		// AddQTEMoves runs last, so every finishing and failure move exists once InitializeMoves
		// returns, and its failure moves read ctrl.isElite the same way the combat moves do.
		AddQTEMoves();
	}

	/// <summary>
	/// Finishing-move scenes and the matching failure swings. Success moves keep animation culling
	/// off, so they play even off screen, and end in a death effect.
	/// </summary>
	public void AddQTEMoves()
	{
		// Each move is registered with ctrl.actions right after it is built, and calling this
		// method again builds and adds every move once more.
		CombatMove move;
		const float LINEAR_ANIM_BLEND_TIME = 1.0f / 30;

		//set up qte move
		move = new CombatMove("qteMoveToTarget");
		ctrl.actions.AddMove(move);

		//set up success move
		move = new CombatMove("qteSuccessBullyEncounter");
		// Each success move turns animation culling off at 0 and ends with CMADeathEffect(true)
		// and the evaporate sound on one shared key: 107 here, then 122, 183, 95 and 40 for the
		// ones below.
		move.AddAction(0, new CMAAnim("QTEReaperDeath", 1.0f, 0, 0, 0, false, false));
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		// The sprays at 58 and 103 come from B_Spine03, which is looked up by name when the move
		// is built.
		move.AddAction(58, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine03")));
		move.AddAction(103, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine03")));
		move.AddAction(107, new CMADeathEffect(true));
		move.AddAction(107, new CMAPlaySound("evaporate"));
		ctrl.actions.AddMove(move);

		//set up stomp
		move = new CombatMove("qteSuccessBullyEncounter2");
		move.AddAction(0, new CMAAnim("QTEReaperStomp", 1.0f, 0, 0, 0, false, false));
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		move.AddAction(11, new CMABladeTrail(16, 0.25f));
		move.AddAction(12, new CMAPlaySound("vocalgrowbully"));
		move.AddAction(14, new CMAPlaySound("reaperstrong"));
		move.AddAction(35, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(58, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine03")));
		move.AddAction(90, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(122, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(122, new CMADeathEffect(true));
		move.AddAction(122, new CMAPlaySound("evaporate"));
		ctrl.actions.AddMove(move);

		//set up elite stab
		move = new CombatMove("qteSuccessEliteBullyEncounter");
		move.AddAction(0, new CMAAnim("QTEEliteStab", 1.0f, 0, 0, 0, false, false));
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		move.AddAction(10, new CMAPlaySound("vocalattackbully"));
		// The elite stab adds the smoke without a ctrl.isElite check, matched to its blade trail
		// at 14 with the same count of 10.
		move.AddAction(14, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(14, new CMABladeTrail(10, 0.15f));
		move.AddAction(32, new CMAPlaySound("reapergrowl"));
		move.AddAction(46, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(this.gameObject, "B_LowerLeg_L")));
		move.AddAction(46, new CMAPlaySound("vocalhitbully"));
		move.AddAction(94, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(94, new CMAPlaySound("vocalhitbully"));
		move.AddAction(112, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(112, new CMAPlaySound("vocalhitbully"));


		// The final head spray and death cry at 164 come before the landing smoke, the death
		// effect and the evaporate sound at 183.
		move.AddAction(164, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(164, new CMAPlaySound("vocaldiebully"));
		move.AddAction(183, new CMAParticles("landSmoke", BSUtil.FindChildTransform(this.gameObject, "B_Spine03")));
		move.AddAction(183, new CMADeathEffect(true));
		move.AddAction(183, new CMAPlaySound("evaporate"));
		ctrl.actions.AddMove(move);

		//set up 2 big hit moves
		move = new CombatMove("qteSuccessBullyHMEncounter1");
		move.AddAction(0, new CMAAnim("QTEHMElite_01", 1.0f, 0, 0, 0, false, false));
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		move.AddAction(26, new CMAPlaySound("reapergrowl"));
		move.AddAction(42, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(42, new CMAPlaySound("vocalhitbully"));
		// Key 42 sprays from both B_Head and B_Spine01 and plays the hit sound twice.
		move.AddAction(42, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine01")));
		move.AddAction(42, new CMAPlaySound("vocalhitbully"));
		move.AddAction(80, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine01")));
		move.AddAction(80, new CMAPlaySound("vocaldiebully"));
		move.AddAction(94, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(this.gameObject, "B_Spine01")));
		move.AddAction(95, new CMADeathEffect(true));
		move.AddAction(95, new CMAPlaySound("evaporate"));
		// An empty action at frame 120 seems to extend the move past the death effect at 95.
		move.AddAction(120, new CombatMoveAction());
		ctrl.actions.AddMove(move);

		move = new CombatMove("qteSuccessBullyHMEncounter2");
		move.AddAction(0, new CMAAnim("QTEHMElite_02", 1.0f, 0, 0, 0, false, false));
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		// The shorter scene has one spray and death cry at 36 and the death effect at 40.
		move.AddAction(36, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(this.gameObject, "B_Head")));
		move.AddAction(36, new CMAPlaySound("vocaldiebully"));
		move.AddAction(40, new CMADeathEffect(true));
		move.AddAction(40, new CMAPlaySound("evaporate"));
		// Extends the move to frame 60, past the death effect at 40.
		move.AddAction(60, new CombatMoveAction());
		ctrl.actions.AddMove(move);

		//set up failure move
		move = new CombatMove("qteFailureBullyEncounter1", LINEAR_ANIM_BLEND_TIME);
		// This replays medium2 from 20 keys in, so medium2's keys 21, 25, 26 and 54 show up here
		// as 1, 5, 6 and 34. Its trail, keyed 18 with 11 there, would start before key 0, so here
		// it starts at 0 with 9: 18 + 11 - 20 and 0 + 9 both come to 9.
		move.AddAction(0, new CMAAnim("A3", 1.0f, 20, 0, 4, true, true, 4));
		move.AddAction(0, new CMAPlaySound("reapermedium2"));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMASetTurnSpeed(0.0f));
		move.AddAction(0, new CMABladeTrail(9, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(0, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 9));
		}

		// This is the same 5.5 radial hit as medium2's, at key 1 here against 21 there.
		move.AddAction(1, new CMARadialDamage(5.5f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.75f, -75, 45, 4, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", false, true));
		move.AddAction(6, new CMAPlaySound("stepcorrupted"));
		move.AddAction(5, new CMAResetMinDamageReactLevel());
		move.AddAction(34, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);

		move = new CombatMove("qteFailureBullyEncounter2");
		// This is fast started at offset 20, with damage on frame 4.
		move.AddAction(0, new CMAAnim("A2", 1.0f, 20, 0, 4, true, true, 4));
		// Turning is 0 from the start, where fast begins at 150. The other keys are fast's minus
		// 20: footstep 21 to 1, hit 24 to 4, reset 30 to 10 and footstep 45 to 25.
		move.AddAction(0, new CMASetTurnSpeed(0.0f));
		move.AddAction(0, new CMASetMinDamageReactLevel((int)DamageReactLevel.HEAVY));
		move.AddAction(0, new CMAPlaySound("reaperfast"));
		move.AddAction(0, new CMABladeTrail(10, 0.15f));

		if (ctrl.isElite == true)
		{
			move.AddAction(0, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "BladeBase"), Vector3.zero, Quaternion.identity, 10));
		}

		move.AddAction(1, new CMAPlaySound("stepcorrupted"));
		move.AddAction(4, new CMASetTurnSpeed(0.0f));
		move.AddAction(4, new CMATargetDamage(6.5f, DamageType.HeavyMelee, 1, 0, 0.65f, 2.5f, -25, 25, "hitscythe", "bloodSprayWilliam", "blockedmetalonmetal", "blockedHit", true));
		move.AddAction(10, new CMAResetMinDamageReactLevel());
		move.AddAction(25, new CMAPlaySound("stepcorrupted"));
		ctrl.actions.AddMove(move);
	}

	/// <summary>
	/// Only forwards to the base update.
	/// </summary>
	protected override void AIUpdate()
	{
		base.AIUpdate();
	}
	#endregion
}
