/*
 * Drives a sheriff boss enemy. Awake registers its AI states, its controller action states and a
 * set of frame-timed combat moves. Each AI update then either forces the minigun state during
 * cabal combat or runs a rage loop. The rage loop finds two CorruptedAI minions among the combat
 * controller's enemies and adds rage from minion deaths, from hits on minions and, in OnDamage,
 * from hits on the sheriff. It decays rage each frame and, on crossing a randomized threshold,
 * requests a "raging" or "lashing" state. Reset clears the shared rage, floor, threshold and
 * minion fields for a new fight.
 */
using UnityEngine;
using System;

/// <summary>
/// ctrl is cast to SheriffController in AIUpdate, CabalUpdate and Reset, so this AI must run on a
/// controller of that type; any other controller type makes those casts throw InvalidCastException.
/// </summary>
public class SheriffAI : EnemyAI {

	/// <summary>
	/// NormalUpdate adds 1000 per minion death plus scaled minion damage, and OnDamage adds scaled
	/// hits on the sheriff. Per-frame decay pulls rage down but never below minRage. Crossing
	/// currentRageThreshold, huffing or raging drops it back to minRage.
	/// </summary>
	public float rage;
	/// <summary>
	/// Drawn from rageThreshold and rageVariance in Awake and again on every crossing. It stays at
	/// its default of zero if Awake returned early because ctrl was null.
	/// </summary>
	private float currentRageThreshold;
	/// <summary>
	/// Floor for rage. It rises by 1.5 on the forced rage after each minion death, so after both
	/// deaths it is 3.0 higher, and Reset sets it back to zero.
	/// </summary>
	public float minRage;
	
	/// <summary>
	/// Multiplier OnDamage starts from for damage taken by the sheriff, before any retaliate bonus.
	/// While both minions live, at 0.8 a 5-damage hit adds 4 rage.
	/// </summary>
	public float damageRageFactor = 0.8f;
	/// <summary>
	/// Added to the OnDamage factor once per dead minion, but the both-dead case replaces the whole
	/// sum with 1.0.
	/// </summary>
	public float deadCorruptedDamageRageIncrease = 2.0f;
	/// <summary>
	/// Multiplier for damage a minion takes, applied to its lastDamageAmount in NormalUpdate; at
	/// 0.4, a 10-damage hit on a minion adds 4 rage.
	/// </summary>
	public float corruptedDamageRageFactor = 0.4f;
	/// <summary>
	/// Further multiplier on the same minion damage, added only when the player stands within
	/// corruptedAttackResponseRange of the sheriff.
	/// </summary>
	public float corruptedNearDamageRageFactor = 5.0f;
	
	public float aggressiveStayChance = 0.6f;
	
	/// <summary>
	/// Distance in units between the sheriff and the player, not between the player and the minion.
	/// It is squared before it is compared with sqrMagnitude, so 3.0 becomes 9.0.
	/// </summary>
	public float corruptedAttackResponseRange = 3.0f;
	
	/// <summary>
	/// Chance in 0..1 of picking raging instead of lashing on a threshold crossing. It is consulted
	/// only once both minions are dead and both forced rages have been spent.
	/// </summary>
	public float randomRageChance = 0.5f;
	
	/// <summary>
	/// Centre value passed with rageVariance to BSUtil.ValueWithVariance whenever a new
	/// currentRageThreshold is drawn.
	/// </summary>
	public float rageThreshold = 40.0f;
	public float rageVariance =  20.0f;
	
	/// <summary>
	/// While true, NormalUpdate pins rage to minRage on every update that does not cross the
	/// threshold; Reset clears it.
	/// </summary>
	public bool  isRaging;
	public bool  canRage = true;
	
	public bool summonsAllies = true;
	
	/// <summary>
	/// Probability per living minion that a hit on the sheriff gets the RetaliateRageFactor bonus
	/// in OnDamage.
	/// </summary>
	public float RetaliateChance = 0.4f;
	/// <summary>
	/// Added to the damage multiplier when a retaliate roll succeeds; at the defaults it is by far
	/// the largest term of the factor.
	/// </summary>
	public float RetaliateRageFactor = 20.0f;
	
	/// <summary>
	/// Set in Awake to huffTimeInterval seconds before the current time.
	/// </summary>
	public float lastHuffTime;
	public float huffTime =  10.0f;
	public float huffTimeVariance = 2.0f;
	public float huffTimeInterval = 30.0f;
	
	/// <summary>
	/// Filled by the lazy search in NormalUpdate. Once both are set the search stops, and a dead
	/// minion keeps its reference so its isAlive and damage fields can still be read.
	/// </summary>
	public EnemyController Corrupted1 = null;
	public EnemyController Corrupted2 = null;
	public CorruptedAI Corrupted1AI = null;
	public CorruptedAI Corrupted2AI = null;
	
	/// <summary>
	/// Set when NormalUpdate sees a minion no longer alive, or both at once when fewer than two
	/// minions exist and the sheriff switches to rallying. They raise the OnDamage factor and block
	/// retaliate rolls for that minion.
	/// </summary>
	public bool  Corrupted1Death = false;
	public bool  Corrupted2Death = false;
	/// <summary>
	/// Mark that a death's one forced raging reaction has been used, so the same death cannot force
	/// it again.
	/// </summary>
	public bool  Corrupted1WasDead = false;
	public bool  Corrupted2WasDead = false;
	
	/// <summary>
	/// Time.time of the most recent minion hit counted into rage; a minion hit counts only when its
	/// lastDamageTime is newer. It also drives the decay ramp, because decay speed grows with the
	/// time elapsed since this value.
	/// </summary>
	public float lastMinionDamageCounted = 0.0f;
	
	public float leap1MinDist = 4.0f;
	public float leap1MaxDist = 6.0f;
	public float leap2MinDist = 3.0f;
	public float leap2MaxDist = 4.0f;
	
	/// <summary>
	/// Indexed by the player's difficulty cast to int, so entry order must follow the difficulty
	/// enum order; difficulties past the last entry are clamped to the final element.
	/// </summary>
	public DifficultySettings[] difficultySettings;
	public DifficultySettings currentDifficultySettings;
	
	/// <summary>
	/// Serializable so the settings array can be filled in from the Unity inspector.
	/// </summary>
	[Serializable]
	public class DifficultySettings
	{
		public EnemyController Corrupted1Prefab;
		public EnemyController Corrupted2Prefab;
	}
	
	/// <summary>
	/// Registration happens once per instance here, and every move is stored in ctrl.actions under
	/// its name string, so code that requests a move must use these exact names.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		// Backdating by huffTimeInterval makes the huff interval count as already elapsed at
		// spawn.
		lastHuffTime = Time.time - huffTimeInterval;
		
		// Without a controller, none of the states or moves can be registered. The threshold is
		// also left unset in that case.
		if (ctrl == null)
		{
			return;
		}
		
		// The threshold is re-drawn after every outburst so the rage needed varies between fights
		// and phases.
		currentRageThreshold = BSUtil.ValueWithVariance(rageThreshold, rageVariance);
		
		// The seven AI states are registered by instance; NormalUpdate and CabalUpdate later
		// request states through nextStateName strings such as "raging", "lashing", "rallying" and
		// "minigunning".
		AddState(new AISheriffAggro());
		AddState(new AISheriffRaging());
		AddState(new AISheriffDefensive());
		AddState(new AISheriffLashing());
		AddState(new AISheriffHuffing());
		AddState(new AISheriffRallying());
		AddState(new AISheriffShootingGallery());
		
		// These three go into the controller's stateCatalog, a separate registry from the AI
		// states added above.
		ctrl.stateCatalog.AddState(new ASSheriffIdle());
		ctrl.stateCatalog.AddState(new ASSheriffAttack());
		ctrl.stateCatalog.AddState(new ASSheriffMinigunning());
		
		// attackStyle gets a fixed value here; nothing in this class changes it afterwards.
		attackStyle = "attack1";
		
		// Both calls dereference ctrl.actions, which the early return above keeps reachable; each
		// adds its moves by name.
		CreateMoves();
		AddQTEMoves();
	}
	
	/// <summary>
	/// Difficulty is selected again on every enable rather than once in Awake, so a sheriff that is
	/// disabled and enabled again picks up the player's current difficulty.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SelectDifficultySettings();
	}
	
	/// <summary>
	/// Virtual so a subclass can choose its settings differently; OnEnable is its only caller here.
	/// </summary>
	protected virtual void SelectDifficultySettings()
	{
		// Without a stats instance, currentDifficultySettings keeps whatever value it had before.
		if (!BSPlayerStats.InstanceExists)
		{
			return;
		}
		
		// The difficulty enum is cast to its integer value to index the settings array.
		int diffIndex = (int)BSPlayerStats.Instance.Difficulty;
		// The difficulty index is clamped so a difficulty enum larger than the configured array
		// reuses the last entry. An empty array would still index out of range.
		diffIndex = Mathf.Clamp(diffIndex, 0, difficultySettings.Length - 1);

		currentDifficultySettings = difficultySettings[diffIndex];
	}
		
	
	//----------------------------------------------------------------
	public virtual void CreateMoves()
	{
		// Each frame index passed to AddAction is a multiple of this interval. For example, frame
		// 30 is about 1 second.
		float interval = 0.033333335f;
		
		//light attack1
		CombatMove move = new CombatMove("L1", interval);
		
		// CreateMoves builds each move as a CombatMove with a name and a per-frame interval, adds
		// actions keyed by frame number, then registers it with ctrl.actions.AddMove. Attack moves
		// set collision priority 6 at frame 0, while idle, walk and hit moves set 5. Sword-base
		// transforms are looked up by child name while each move is built, so those children must
		// exist on ctrl.gameObject when this runs.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		// L1 starts left and right sword trails on frames 1 and 2, lands two hits on frames 5 and
		// 7, and ends with a further self-relative move at frame 17, about 0.57 s in.
		move.AddAction(0, new CMAAnim("L1", 1.0f, 0, 0, 3, true, true, 3, false, false, true));
		move.AddAction(0, new CMAPlaySound("sheriffl1", false, true));
		
		// Zero turn speed together with a rotate referenced to the target on frame 0 is the
		// opening shared by every standard attack in this method.
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAMove(new Vector2(0.0f, 0.25f), 10, CMAMove.MoveReference.SELF));
	
		//S swing.
		move.AddAction(1, new CMABladeTrail(9, 0.25f, 1, 0));
		// Each blade trail is paired with smoke particles on the matching sword base, and in each
		// pair the particles' last argument equals the trail's first argument; keep the two equal
		// when retiming a swing. FindChildTransform runs now, at build time, so the transform
		// handed to the action is fixed for the life of the move.
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));

		move.AddAction(2, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(2, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));

		// These two hits land two frames apart with different values, so one swing can connect
		// twice.
		move.AddAction(5, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.15f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(7, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		// The input reset follows the last damage frame of the move.
		move.AddAction(7, new CMAResetInput());
		
		move.AddAction(17, new CMAMove(new Vector2(0.0f, 0.2f), 8, CMAMove.MoveReference.SELF, true));
		
		ctrl.actions.AddMove(move);
		
		//Light attack2
		move = new CombatMove("L2", interval);
		
		// L2 follows L1's timing but moves at frame 2 instead of frame 0 and starts its closing
		// move at frame 18.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("L2", 1.0f, 0, 0, 3, true, true, 2, false, false, true));
		move.AddAction(0, new CMAPlaySound("sheriffl2", false, true));
			
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		
		move.AddAction(1, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(2, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(2, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(2, new CMAMove(new Vector2(0.0f, 0.25f), 8, CMAMove.MoveReference.SELF));

		move.AddAction(5, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.15f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(7, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));

		move.AddAction(7, new CMAResetInput());
		
		move.AddAction(18, new CMAMove(new Vector2(0.0f, 0.2f), 8, CMAMove.MoveReference.SELF, true));
		
		ctrl.actions.AddMove(move);
		
		//heavy attack1
		move = new CombatMove("R1", interval);

		// R1 has a shorter move at frame 0, a second move at frame 4 alongside its first hit, and
		// a first damage argument of 3.0 on both hits instead of the 5.0 used by L1 and L2.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("R1", 1.0f, 0, 0, 3, true, true, 3, false, false, true));
		move.AddAction(0, new CMAPlaySound("sheriffl1", false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAMove(new Vector2(0.0f, 0.15f), 3, CMAMove.MoveReference.SELF));
	
		move.AddAction(1, new CMABladeTrail(10, 0.25f, 1, 0));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(2, new CMABladeTrail(8, 0.25f, 1, 1));
		move.AddAction(2, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF));
		
		move.AddAction(4, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.15f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(6, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(5, new CMAResetInput());
		
		ctrl.actions.AddMove(move);
		
		//heavy attack2
		move = new CombatMove("R2", interval);
		
		// Unlike R1, R2 starts both sword trails on frame 1.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("R2", 1.0f, 0, 0, 3, true, true, 3, false, false, true));
		move.AddAction(0, new CMAPlaySound("sheriffl2", false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAMove(new Vector2(0.0f, 0.25f), 3, CMAMove.MoveReference.SELF));
	
		move.AddAction(1, new CMABladeTrail(8, 0.25f, 1, 0));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(1, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.2f), 6, CMAMove.MoveReference.SELF));
		
		move.AddAction(4, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.15f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(6, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(6, new CMAResetInput());
		
		ctrl.actions.AddMove(move);
		
			
		//"Leap Attack 1" - L3
		move = new CombatMove("leap1", interval);
		
		// leap1 opens with the Jump_Slash animation, and no move action runs before frame 11,
		// about 0.37 s in.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("Jump_Slash", 1.0f, 0, 0, 3, true, true, 6, false, false, true));
		// The leap sound is delayed to frame 14 to match the jump, unlike the other moves whose
		// sounds start at frame 0.
		move.AddAction(14, new CMAPlaySound("sheriffleap1", false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
			
		// Movement is relative to the target, with a 0.7 offset on the y axis, so the leap lands
		// short of the target's position instead of on it.
		move.AddAction(11, new CMAMove(new Vector2(0.0f, -0.7f), 11, CMAMove.MoveReference.TARGET_RELATIVE));

		move.AddAction(13, new CMABladeTrail(8, 0.25f, 1, 0));
		move.AddAction(13, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(16, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(16, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		
		// The first hit at frame 17 comes six frames after the target-relative move begins at
		// frame 11; the second hit, with a larger first argument, waits until frame 23.
		move.AddAction(17, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		// Actions may be listed out of frame order; for example, frame 22 here is added before
		// frame 20.
		move.AddAction(22, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF, true));
		move.AddAction(20, new CMAPlaySound("stepspurs"));
		
		move.AddAction(23, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(23, new CMAResetInput());
		
		ctrl.actions.AddMove(move);
		
		//"Leap Attack 2"
		move = new CombatMove("leap2", interval);
		
		// leap2 runs two self-relative moves, a short one at frame 4 and a 2.0 one at frame 5,
		// then hits on frames 10 and 13.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("R3", 2.0f, 0, 0, 2, true, true, 6, false, false, true));
		move.AddAction(0, new CMAPlaySound("sheriffleap2", false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.2f), 1, CMAMove.MoveReference.SELF));
		
		move.AddAction(5, new CMAMove(new Vector2(0.0f, 2.0f), 6, CMAMove.MoveReference.SELF));

		move.AddAction(7, new CMABladeTrail(7, 0.25f, 1, 0));
		move.AddAction(7, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(10, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(10, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(10, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(11, new CMAMove(new Vector2(0.0f, 0.5f), 5, CMAMove.MoveReference.SELF, true));
		move.AddAction(11, new CMAPlaySound("stepspurs"));
		
		move.AddAction(13, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.2f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(13, new CMAResetInput());
		
		ctrl.actions.AddMove(move);
		
		//Light Combo 1
		move = new CombatMove("lightcombo1", interval);
		
		// This combo chains an R1-style segment into an L2 segment that starts at frame 10, each
		// with its own pair of hits; unlike the single attacks it has no CMAResetInput.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAPlaySound("sherifflightcombo1", true, true));
		move.AddAction(0, new CMAAnim("R1", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAMove(new Vector2(0.0f, 0.15f), 3, CMAMove.MoveReference.SELF));
		
		move.AddAction(1, new CMABladeTrail(10, 0.25f, 1, 0));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(2, new CMABladeTrail(8, 0.25f, 1, 1));
		move.AddAction(2, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF));
		
		move.AddAction(4, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(6, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		// Turn speed is raised between combo segments so the sheriff can re-face the target, then
		// set back to zero before each strike.
		move.AddAction(8, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(10, new CMAAnim("L2", 1.0f, 0, 0, 0, true, true, 2, true, false, true));
		move.AddAction(11, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(11, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(12, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(12, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(12, new CMAMove(new Vector2(0.0f, 0.25f), 8, CMAMove.MoveReference.SELF));
		move.AddAction(12, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(15, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(17, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.75f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
				
		ctrl.actions.AddMove(move);
			
		//light combo 2
		move = new CombatMove("lightcombo2", interval);
		
		// lightcombo2 has the same two-segment shape as lightcombo1 with R2 followed by L1, and
		// its L1 segment moves from frame 10 instead of frame 12.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		
		move.AddAction(0, new CMAPlaySound("sherifflightcombo1", true, true));
		move.AddAction(0, new CMAAnim("R2", 1.0f, 0, 0, 0, true, false, 3, true, false, true));

		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAMove(new Vector2(0.0f, 0.25f), 3, CMAMove.MoveReference.SELF));
	
		move.AddAction(1, new CMABladeTrail(8, 0.25f, 1, 0));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(1, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(1, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.2f), 6, CMAMove.MoveReference.SELF));
		
		move.AddAction(4, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(6, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(8, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(10, new CMAAnim("L1", 1.0f, 0, 0, 0, true, true, 3, true, false, true));
		
		move.AddAction(10, new CMAMove(new Vector2(0.0f, 0.25f), 10, CMAMove.MoveReference.SELF));
		move.AddAction(11, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(11, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(12, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(12, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(12, new CMASetTurnSpeed(0.0f, 3));
		move.AddAction(15, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(17, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.75f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		
		ctrl.actions.AddMove(move);
		
		//leap combo 1
		move = new CombatMove("leapcombo1", interval);
		
		// leapcombo1 reuses leap2's opening for its first 13 frames, then chains an L2 segment at
		// frame 20 with hits on frames 25 and 27.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAPlaySound("sheriffleapcombo1", true, true));
		move.AddAction(0, new CMAAnim("R3", 2.0f, 0, 0, 0, true, false, 6, true, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.2f), 1, CMAMove.MoveReference.SELF));
		
		move.AddAction(5, new CMAMove(new Vector2(0.0f, 2.0f), 6, CMAMove.MoveReference.SELF));

		move.AddAction(7, new CMABladeTrail(7, 0.25f, 1, 0));
		move.AddAction(7, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(10, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(10, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(10, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(11, new CMAMove(new Vector2(0.0f, 0.5f), 5, CMAMove.MoveReference.SELF, true));
		// This sound shares frame 10 with the first hit even though it is listed after a frame-11
		// action.
		move.AddAction(10, new CMAPlaySound("stepspurs"));
		
		move.AddAction(13, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(20, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(20, new CMAAnim("L2", 1.0f, 0, 0, 0, true, false, 2, true, false, true));
		move.AddAction(21, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(21, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(22, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(22, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(22, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF));
		move.AddAction(22, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(25, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(27, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		ctrl.actions.AddMove(move);
		
		//leap combo 2
		move = new CombatMove("leapcombo2", interval);
		
		// leapcombo2 has leap2's opening with larger first damage arguments (4.0 and 5.0) and
		// follows it with an L1 segment at frame 20.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAPlaySound("sheriffleapcombo2", true, true));
		move.AddAction(0, new CMAAnim("R3", 2.0f, 0, 0, 0, true, false, 6, true, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 0));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		
		move.AddAction(4, new CMAMove(new Vector2(0.0f, 0.2f), 1, CMAMove.MoveReference.SELF));
		
		move.AddAction(5, new CMAMove(new Vector2(0.0f, 2.0f), 6, CMAMove.MoveReference.SELF));

		move.AddAction(7, new CMABladeTrail(7, 0.25f, 1, 0));
		move.AddAction(7, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(10, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(10, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(10, new CMATargetDamage(4.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(11, new CMAMove(new Vector2(0.0f, 0.5f), 5, CMAMove.MoveReference.SELF, true));
		move.AddAction(10, new CMAPlaySound("stepspurs"));
		
		move.AddAction(13, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(20, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(20, new CMAAnim("L1", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(20, new CMAMove(new Vector2(0.0f, 0.25f), 10, CMAMove.MoveReference.SELF));
		
		move.AddAction(21, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(21, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
			
		move.AddAction(22, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(2, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(22, new CMASetTurnSpeed(0.0f, 3));
		move.AddAction(25, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(27, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		ctrl.actions.AddMove(move);
		
		//------------------------------RAGE MOVES
		
		move = new CombatMove("ragecombo1", interval);
		
		// ragecombo1 plays the rage announcement, then five strike segments starting at frames 55
		// (R1), 65 (L2), 75 (R2), 85 (L1) and 100 (R3). Each segment raises turn speed a couple of
		// frames before its animation and drops it a couple of frames in. The last hit at frame
		// 117 is about 3.9 s into the move.
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		// Rage combos open with a long announcement, and the first strike animation starts at
		// frame 55 (about 1.8 seconds).
		move.AddAction(0, new CMAAnim("Rage_Announce2", 1.0f, 0, 0, 3, true, false, 4, true, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 3));
		
		move.AddAction(0, new CMAPlaySound("rageannouncesheriff", false, true));
		
		move.AddAction(43, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(55, new CMAAnim("R1", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(55, new CMAMove(new Vector2(0.0f, 0.15f), 3, CMAMove.MoveReference.SELF));
		
		move.AddAction(56, new CMABladeTrail(10, 0.25f, 1, 0));
		move.AddAction(57, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(57, new CMABladeTrail(8, 0.25f, 1, 1));
		move.AddAction(57, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 8));
		move.AddAction(57, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(59, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF));
		
		move.AddAction(61, new CMAPlaySound("sheriffragecombo2", true, true));
		// This segment's first hit is on frame 59 even though it is listed after the frame-61
		// sound.
		move.AddAction(59, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(61, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(63, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(65, new CMAAnim("L2", 1.0f, 0, 0, 0, true, false, 2, true, false, true));
		move.AddAction(66, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(66, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(67, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(67, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(67, new CMAMove(new Vector2(0.0f, 0.25f), 8, CMAMove.MoveReference.SELF));
		move.AddAction(67, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(70, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(72, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(73, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(75, new CMAAnim("R2", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(75, new CMAMove(new Vector2(0.0f, 0.25f), 3, CMAMove.MoveReference.SELF));
		
		move.AddAction(76, new CMABladeTrail(8, 0.25f, 1, 0));
		move.AddAction(76, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(76, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(76, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(77, new CMASetTurnSpeed(0.0f, 1));
		move.AddAction(79, new CMAMove(new Vector2(0.0f, 0.2f), 6, CMAMove.MoveReference.SELF));
		move.AddAction(79, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(81, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
			
		move.AddAction(83, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(85, new CMAAnim("L1", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(85, new CMAMove(new Vector2(0.0f, 0.25f), 10, CMAMove.MoveReference.SELF));
		
		move.AddAction(86, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(86, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(87, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(87, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(87, new CMASetTurnSpeed(0.0f, 3));
		move.AddAction(90, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(92, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(98, new CMASetTurnSpeed(400, 4));
		
		// The closing R3 segment follows leap2's pattern shifted by about 100 frames, with moves
		// on 108 and 109 and hits on 114 and 117.
		move.AddAction(100, new CMAAnim("R3", 2.0f, 0, 0, 0, true, true, 6, true, false, true));
		
		move.AddAction(102, new CMASetTurnSpeed(0, 4));
			
		move.AddAction(107, new CMABladeTrail(7, 0.25f, 1, 0));
		move.AddAction(107, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(110, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(110, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(108, new CMAMove(new Vector2(0.0f, 0.2f), 1, CMAMove.MoveReference.SELF));
		
		move.AddAction(109, new CMAMove(new Vector2(0.0f, 2.0f), 6, CMAMove.MoveReference.SELF));
		move.AddAction(114, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.35f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(115, new CMAMove(new Vector2(0.0f, 0.5f), 5, CMAMove.MoveReference.SELF, true));
		move.AddAction(115, new CMAPlaySound("stepspurs"));
		
		move.AddAction(117, new CMATargetDamage(5.0f, DamageType.HeavyMelee, 0, 0, 0.65f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		ctrl.actions.AddMove(move);
		
		// ragecombo2 puts the R3 segment first at frame 50, then L2, R2, L1 and R1 segments at
		// frames 65, 75, 85 and 95, with the last hit on frame 101.
		move = new CombatMove("ragecombo2", interval);
		
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("Rage_Announce2", 1.0f, 0, 0, 3, true, false, 4, true, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 3));
		
		move.AddAction(0, new CMAPlaySound("rageannouncesheriff", false, true));
		
		move.AddAction(48, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(50, new CMAAnim("R3", 2.0f, 0, 0, 0, true, false, 6, true, false, true));
		
		move.AddAction(52, new CMASetTurnSpeed(0, 4));
		
		move.AddAction(54, new CMAMove(new Vector2(0.0f, 0.2f), 1, CMAMove.MoveReference.SELF));
		
		move.AddAction(55, new CMAMove(new Vector2(0.0f, 2.0f), 6, CMAMove.MoveReference.SELF));

		move.AddAction(57, new CMABladeTrail(7, 0.25f, 1, 0));
		move.AddAction(57, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(60, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(60, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		
		move.AddAction(64, new CMAPlaySound("sheriffragecombo1", true, true));
		move.AddAction(60, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(61, new CMAMove(new Vector2(0.0f, 0.5f), 5, CMAMove.MoveReference.SELF, true));
		move.AddAction(61, new CMAPlaySound("stepspurs"));
		move.AddAction(63, new CMATargetDamage(4.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(64, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(65, new CMAAnim("L2", 1.0f, 0, 0, 0, true, false, 2, true, false, true));
		
		move.AddAction(67, new CMAMove(new Vector2(0.0f, 0.25f), 8, CMAMove.MoveReference.SELF));
		move.AddAction(67, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(70, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(72, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(73, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(75, new CMAAnim("R2", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(75, new CMAMove(new Vector2(0.0f, 0.25f), 3, CMAMove.MoveReference.SELF));
		
		move.AddAction(76, new CMABladeTrail(8, 0.25f, 1, 0));
		move.AddAction(76, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 8));
		
		move.AddAction(76, new CMABladeTrail(10, 0.25f, 1, 1));
		move.AddAction(76, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 10));
		move.AddAction(77, new CMASetTurnSpeed(0.0f, 1));
		move.AddAction(79, new CMAMove(new Vector2(0.0f, 0.2f), 6, CMAMove.MoveReference.SELF));
		move.AddAction(81, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(89, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
			
		move.AddAction(83, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(85, new CMAAnim("L1", 1.0f, 0, 0, 0, true, false, 3, true, false, true));
		move.AddAction(85, new CMAMove(new Vector2(0.0f, 0.25f), 10, CMAMove.MoveReference.SELF));
		
		move.AddAction(86, new CMABladeTrail(9, 0.25f, 1, 0));
		move.AddAction(86, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 9));
		
		move.AddAction(87, new CMABladeTrail(7, 0.25f, 1, 1));
		move.AddAction(87, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 7));
		move.AddAction(87, new CMASetTurnSpeed(0.0f, 3));
		move.AddAction(90, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(92, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.25f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(93, new CMASetTurnSpeed(400, 4));
		
		move.AddAction(95, new CMAAnim("R1", 1.0f, 0, 0, 0, true, true, 3, true, false, true));
		move.AddAction(95, new CMAMove(new Vector2(0.0f, 0.15f), 3, CMAMove.MoveReference.SELF));
		
		move.AddAction(96, new CMABladeTrail(10, 0.25f, 1, 0));
		move.AddAction(96, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseL"), Vector3.zero, Quaternion.identity, 10));
		
		move.AddAction(97, new CMABladeTrail(8, 0.25f, 1, 1));
		move.AddAction(97, new CMARepeatingParticles("corruptTrailSmoke", BSUtil.FindChildTransform(ctrl.gameObject, "SwordBaseR"), Vector3.zero, Quaternion.identity, 8));
		move.AddAction(97, new CMASetTurnSpeed(0.0f, 2));
		move.AddAction(99, new CMAMove(new Vector2(0.0f, 0.25f), 4, CMAMove.MoveReference.SELF));
		move.AddAction(99, new CMATargetDamage(2.0f, DamageType.HeavyMelee, 0, 0, 0.15f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		move.AddAction(101, new CMATargetDamage(3.0f, DamageType.HeavyMelee, 0, 0, 0.65f, 1.75f, -45.0f, 45.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		ctrl.actions.AddMove(move);
		
		// summonallies summons at frame 5, strikes once at frame 25 and orders the allies' attack
		// at frame 35, about 1.17 s in.
		move = new CombatMove("summonallies", interval);
		
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMAAnim("AttackCommand", 1.0f, 0, 0, 3, true, true, 4, false, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(0.0f, 3));
		
		move.AddAction(0, new CMAPlaySound("rageannouncesheriff", false, true));
		
		// The allies-attack order at frame 35 comes after the summon at frame 5 and the command
		// strike at frame 25.
		move.AddAction(5, new CMASheriffSummonAllies(4.0f));
		
		move.AddAction(16, new CMABladeTrail(11, 0.25f, 1, 1));
		// This command strike is the only LightMelee damage in the file and uses a -15 to 15 angle
		// range instead of the -45 to 45 used by every other hit.
		move.AddAction(25, new CMATargetDamage(1.0f, DamageType.LightMelee, 0, 0, 0.0f, 2.0f, -15.0f, 15.0f, "hit", "bloodSprayWilliam", "blockedblade", "blockedHit"));
		
		move.AddAction(35, new CMASheriffAlliesAttack());
		
		ctrl.actions.AddMove(move);

		// ragerun uses walkforward's animation, turn speed and footstep frames, but sets collision
		// priority 6 and disables damage cancel as the attacks do.
		move = new CombatMove("ragerun", interval);
		
		move.AddAction(0, new CMASetCollisionPriority(6));
		move.AddAction(0, new CMASetDamageCancel(false));
		
		move.AddAction(0, new CMAAnim("Run_Forward", 1.0f, 0, 0, 0, true, true, 4, false, false, true));
		
		move.AddAction(0, new CMASetTurnSpeed(800, 2));
		// Damage cancel is set to false twice in this move; the second call repeats the first.
		move.AddAction(0, new CMASetDamageCancel(false));
		
		move.AddAction(9, new CMAPlaySound("stepspurs"));
		
		move.AddAction(21, new CMAPlaySound("stepspurs"));
		
		ctrl.actions.AddMove(move);
		

		//----------------------------------Taunt--------------------------------------
		move = new CombatMove("taunt", 0.04f);
		
		// taunt, dazed and the QTE moves use a 0.04 interval, so their frame 25 is exactly 1 s
		// instead of about 0.83 s.
		move.AddAction(0, new CMAAnim("DeathTaunt", 1, 0, 0, 0, true, true, 4, false, false, true));
		move.AddAction(0, new CMARotate(0.0f, 5, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("sherifftaunt", false, true));
		// All five cancel flags are set to FALSE for the taunt.
		move.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.FALSE,
											   CMAAdjustCancels.FlagChange.FALSE,
											   CMAAdjustCancels.FlagChange.FALSE,
											   CMAAdjustCancels.FlagChange.FALSE,
											   CMAAdjustCancels.FlagChange.FALSE));
		
		move.AddAction(25, new CMAResetInput());	
		
		ctrl.actions.AddMove(move);
		
		
		//----------------------------------Idle----------------------------------
		ctrl.idleAnim = "Idle";
		
		// The idle animation name is set on the controller directly just above and again by this
		// move's CMASetIdleAnim; idlehuffing and gunjam change it later through the same action.
		move = new CombatMove("idle", interval);
		
		// Idle and the four walk moves reset the minimum damage-react level that hitmedium,
		// hithard and idlehuffing set.
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Idle", 1, 0, 0, 0, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetIdleAnim("Idle"));
		move.AddAction(0, new CMAResetTurnSpeed(8));
	
		ctrl.actions.AddMove(move);
		
		//---------------------------
		//walk forward
		move = new CombatMove("walkforward", interval);
			
		// The four walk moves share one layout and differ only in animation name and footstep
		// frames: 9/21 forward, 7/19 back, 9/23 left and 9/22 right.
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		
		move.AddAction(0, new CMAAnim("Run_Forward", 1, 0, 0, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(800, 2));
		
		move.AddAction(9, new CMAPlaySound("stepspurs"));
		
		move.AddAction(21, new CMAPlaySound("stepspurs"));
		
		ctrl.actions.AddMove(move);
		
		//---------------------------
		//walk back
		move = new CombatMove("walkback", interval);
			
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		
		move.AddAction(0, new CMAAnim("Run_Back", 1, 0, 0, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(800, 2));
		
		move.AddAction(7, new CMAPlaySound("stepspurs"));
		
		move.AddAction(19, new CMAPlaySound("stepspurs"));
		
		ctrl.actions.AddMove(move);
		
		//---------------------------
		//walk left
		move = new CombatMove("walkleft", interval);
			
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		
		move.AddAction(0, new CMAAnim("Strafe_Left", 1, 0, 0, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(800, 2));
		
		move.AddAction(9, new CMAPlaySound("stepspurs"));
		
		move.AddAction(23, new CMAPlaySound("stepspurs"));
	
		ctrl.actions.AddMove(move);
		
		//---------------------------
		//walk right
		move = new CombatMove("walkright", interval);
			
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		
		move.AddAction(0, new CMAAnim("Strafe_Right", 1, 0, 0, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(800, 2));
		
		move.AddAction(9, new CMAPlaySound("stepspurs"));
		
		move.AddAction(22, new CMAPlaySound("stepspurs"));
	
		ctrl.actions.AddMove(move);
		
		//---------------------------
		
		move = new CombatMove("idlehuffing", interval);
		
		// Huffing uses a damage-react level of 0, the lowest of the levels set in this file
		// (hitmedium sets 1, hithard sets 2).
		move.AddAction(0, new CMASetMinDamageReactLevel(0, true));
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Huffing", 1, 0, 0, 0, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetIdleAnim("Huffing"));
		move.AddAction(0, new CMASetTurnSpeed(0, 3));
	
		ctrl.actions.AddMove(move);
		
		// gunjam resets the react level and turn speed and sets the idle animation back to Idle,
		// undoing the Huffing idle that idlehuffing sets.
		move = new CombatMove("gunjam", interval);
		
		move.AddAction(0, new CMAResetMinDamageReactLevel());
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Gun_Jam", 1, 0, 0, 0, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetIdleAnim("Idle"));
		move.AddAction(0, new CMAResetTurnSpeed(8));
	
		// The empty action at frame 122 only extends the move's length so the jam animation plays
		// out (about 4 seconds).
		move.AddAction(122, new CombatMoveAction());
	
		ctrl.actions.AddMove(move);
				
		
		//---- Hit Anims ----
		//nonleth 
		move = new CombatMove("hitmedium", interval);
		
		// hitmedium sets react level 1 and a high turn speed at frame 0, then zeroes turn speed at
		// frame 2; the move itself never resets the react level.
		move.AddAction(0, new CMASetMinDamageReactLevel(1, true));
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Hit1", 1, 0, 0, 8, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(700, 2));
		move.AddAction(0, new CMAPlaySound("vocalhitsheriff", false, true));
		
		move.AddAction(2, new CMASetTurnSpeed(0, 5));
	
		ctrl.actions.AddMove(move);
		
		// "hitmedium" is added to damageMoves twice, which gives it two entries against one each
		// for the harder reactions.
		ctrl.damageMoves.Add(move.moveName);
		ctrl.damageMoves.Add(move.moveName);
		

		//"hard" hit anim
		move = new CombatMove("hithard", interval);
		
		// hithard sets react level 2 and moves by -1.0 on the y axis relative to itself over 12
		// frames from frame 1, with footsteps at frames 6 and 12.
		move.AddAction(0, new CMASetMinDamageReactLevel(2, true));
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Knock_Back", 1, 0, 0, 8, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(0, 0));
		move.AddAction(0, new CMARotate(0.0f, 0, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("vocalhitsheriff", false, true));
		
		move.AddAction(1, new CMAMove(new Vector2(0.0f, -1.0f), 12, CMAMove.MoveReference.SELF));
		
		move.AddAction(6, new CMAPlaySound("stepspurs"));
		
		move.AddAction(12, new CMAPlaySound("stepspurs"));
		
		// Attack cancel and hitstun clearing at frame 16 let the sheriff act before the knockback
		// animation ends.
		move.AddAction(16, new CMASetAttackCancel(true));
		move.AddAction(16, new CMAClearHitstun());
		
		// The react level of 2 set at frame 0 is reset at frame 18, two frames after attack cancel
		// and hitstun clearing.
		move.AddAction(18, new CMAResetMinDamageReactLevel());
		
		ctrl.actions.AddMove(move);
		
		ctrl.damageMoves.Add(move.moveName);
		
		
		// hitknockedown sets no damage-react level, and it disables damage cancel both at frame 0
		// and at frame 62, after hitstun clears.
		move = new CombatMove("hitknockedown", interval);
		
		move.AddAction(0, new CMASetCollisionPriority(5));
		move.AddAction(0, new CMAAnim("Fall_Back", 1, 0, 0, 8, true, true, 6, false, false, true));
		move.AddAction(0, new CMASetTurnSpeed(0, 0));
		move.AddAction(0, new CMASetDamageCancel(false));
		move.AddAction(0, new CMARotate(0.0f, 0, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("vocalhitsheriff", false, true));
		
		move.AddAction(1, new CMAMove(new Vector2(0.0f, -1.0f),18, CMAMove.MoveReference.SELF));
		
		move.AddAction(4, new CMAPlaySound("stepspurs"));
		
		move.AddAction(12, new CMAPlaySound("stepspurs"));
			
		// A knockdown keeps him in hitstun for 60 frames, about 2 seconds, before he can act.
		move.AddAction(60, new CMASetAttackCancel(true));
		move.AddAction(60, new CMAClearHitstun());
		
		move.AddAction(62, new CMASetDamageCancel(false));
		
		ctrl.actions.AddMove(move);
		
		ctrl.damageMoves.Add(move.moveName);
		
		//deaths
		//nonlethal
		move = new CombatMove("dead", interval);
					
		// The normal death plays the evaporate sound and calls the death effect with false at
		// frame 55, about 1.83 s in; the QTE success sequence calls the same effect with true.
		move.AddAction(0, new CMAAnim("Death", 1, 0, 0, 0, true, true, 3, false, false, true));
		move.AddAction(0, new CMARotate(0.0f, 0, CMARotate.RotateReference.TARGET));
		move.AddAction(0, new CMAPlaySound("vocaldiesheriff", false, true));
		
		move.AddAction(55, new CMAPlaySound("evaporate", false, true));
		move.AddAction(55, new CMADeathEffect(false));
		
		ctrl.actions.AddMove(move);
		
		//---- Other Anims ----
		
		//------------------------------Dazed-----------------------------
		move = new CombatMove("dazed", 0.04f);
		
		// dazed sets no collision priority, turn speed or cancel flags; it only plays the Stun
		// animation.
		move.AddAction(0, new CMAAnim("Stun", 1, 0, 0, 0, true, true, 0, false, false, true));
		
		ctrl.actions.AddMove(move);
	}
	
	
	//-------------------------------------------------------
	//qte Moves
	public void AddQTEMoves()
	{
		// The move-to-target and failure QTE moves are registered with no actions.
		CombatMove move = new CombatMove("qteMoveToTarget", 0.04f);
		ctrl.actions.AddMove(move);
		
		// The QTE bone lookups use this component's gameObject rather than ctrl.gameObject, and
		// the bone names contain a space after the underscore, which must match the rig exactly.
		move = new CombatMove("qteSuccessSheriffEncounter", 0.04f);
		move.AddAction(0, new CMAAnim("QTESheriffDeath", 1.0f, 0, 0, 0, true, true, 4, false, false, true));
		// Animation culling is toggled here, at the start of the QTE death sequence.
		move.AddAction(0, new CMAToggleAnimationCulling(false, true));
		
		// At 0.04 per frame the four blood effects fire 0.52 s, 1.52 s, 4.2 s and 5.56 s into the
		// sequence.
		move.AddAction(13, new CMAParticles("bloodSpraySlashLow", BSUtil.FindChildTransform(gameObject, "Sheriff_ Spine"), Vector3.zero, Quaternion.identity));
		move.AddAction(38, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "Sheriff_ Spine"), Vector3.zero, Quaternion.identity));
		move.AddAction(105, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "Sheriff_ Spine"), Vector3.zero, Quaternion.identity));
		move.AddAction(139, new CMAParticles("bloodSprayShotLow", BSUtil.FindChildTransform(gameObject, "Sheriff_ Head"), Vector3.zero, Quaternion.identity));
		
		// The death effect fires at frame 320, about 12.8 seconds at 0.04 per frame, after the
		// last blood effect at frame 139.
		move.AddAction(320, new CMADeathEffect(true));
		
		ctrl.actions.AddMove(move);
		
		move = new CombatMove("qteFailureSheriffEncounter", 0.04f);
		ctrl.actions.AddMove(move);
	
	}
	
	//-------------------------------------------------------
	protected override void AIUpdate()
	{
		// The cabal fight bypasses all rage logic. Base update still runs after either branch.
		if (((SheriffController)ctrl).inCabalCombat)
		{
			CabalUpdate();
		}
		else
		{
			NormalUpdate();
		}
		
		base.AIUpdate();
	}
	
	/// <summary>
	/// Runs the rage loop in a fixed order: lazy minion search, death detection, counting one new
	/// minion hit, time-based decay, then the threshold check that may request a new state. It
	/// returns without touching rage when ctrl or playerCtrl is missing.
	/// </summary>
	private void NormalUpdate()
	{
		if (ctrl == null || playerCtrl == null)
		{
			return;
		}
		
		// Only the threshold branch sets this, so DoStateChange is called at most once per update
		// from the end of this method.
		bool  doChange = false;
		
		// Minions are looked up lazily each update until both are found. Until then, rage and
		// minion-death tracking are skipped.
		if (Corrupted1 == null || Corrupted2 == null)
		{
			//find corrupted
			BsCombatController combatCtrl = BsGame.Instance.CurrentStateController as BsCombatController;
			
			// When the current game state controller is not a BsCombatController, the search is
			// skipped and the checks below decide whether to rally or wait.
			if (combatCtrl != null)
			{
				int foundCorrupted = 0;
				// Actors that are not EnemyControllers, and enemies whose CurrentAI is not a
				// CorruptedAI, are passed over.
				foreach (BsSceneStateController.StateControllerActor actor in combatCtrl.enemies)
				{
					EnemyController enemyCtrl = actor.ActorController as EnemyController;
					
					if (enemyCtrl != null)
					{
						CorruptedAI corruptedAI = enemyCtrl.CurrentAI as CorruptedAI;
						
						if (corruptedAI != null)
						{
							// The first CorruptedAI found becomes Corrupted1 and the second
							// becomes Corrupted2. Any further ones are ignored by the break.
							if (foundCorrupted == 0)
							{
								// Each search starts over in enemy-list order with foundCorrupted
								// at zero, so a minion stored by an earlier partial search can be
								// replaced by another one.
								Corrupted1 = enemyCtrl;
								Corrupted1AI = corruptedAI;
								foundCorrupted++;
								
							}
							else
							{
								Corrupted2 = enemyCtrl;
								Corrupted2AI = corruptedAI;
								break;
							}
						}
					}
				}
			}
			
			
			// If fewer than two minions exist while the player has this sheriff targeted, he
			// treats both as dead and switches to "rallying". Setting the death flags also changes
			// the damage-rage factor in OnDamage.
			if (Corrupted1 == null || Corrupted2 == null)
			{
				// The switch needs all of these: current state not already rallying, a combat
				// controller whose object is active, and the player targeting this sheriff's
				// targetable instance. Otherwise the update returns below, and the search runs
				// again on the next update.
				if (curStateName != "rallying" && ctrl.currentCombatController != null && ctrl.currentCombatController.gameObject.active && playerCtrl != null && playerCtrl.hasTarget && playerCtrl.curTarget == ctrl.TargetableInstance)
				{
					Corrupted1Death = true;
					Corrupted2Death = true;
					nextStateName = "rallying";
					DoStateChange();
					// Returning here skips death detection, damage counting and decay for this
					// update; base.AIUpdate still runs from AIUpdate.
					return;
				}
			}

			// With only one or zero minions found, the rest of the update dereferences both, so it
			// must stop here.
			if (Corrupted1 == null || Corrupted2 == null)
			{
				return;
			}
		}
		
		// A minion death adds 1000 at once, far above rageThreshold plus rageVariance at their
		// defaults (40 and 20), so the next threshold check always fires.
		if (!Corrupted1.isAlive && !Corrupted1Death)
		{
			rage += 1000.0f;
			Corrupted1Death = true;
		}
		
		if (!Corrupted2.isAlive && !Corrupted2Death)
		{
			rage += 1000.0f;
			Corrupted2Death = true;
		}
		
		// Both minions share one last-counted timestamp, and the else-if counts at most one
		// minion's hit per update. If both were hit in the same update, the one with the earlier
		// time can be skipped, because the timestamp jumps past it.
		if (Corrupted1.lastDamageTime > lastMinionDamageCounted)
		{
			// The timestamp advances before rage is added, so this hit counts only once even
			// though lastDamageTime keeps the same value on later updates.
			lastMinionDamageCounted = Corrupted1.lastDamageTime;
			
			rage += Corrupted1.lastDamageAmount * corruptedDamageRageFactor;
			
			// The extra factor applies when the player is within
			// corruptedAttackResponseRange of the sheriff. With the defaults, a 10-damage hit
			// from inside 3 units adds 10*0.4 + 10*5 = 54 rage.
			if ((ctrl.transform.position - playerCtrl.transform.position).sqrMagnitude < corruptedAttackResponseRange * corruptedAttackResponseRange)
			{
				rage += Corrupted1.lastDamageAmount * corruptedNearDamageRageFactor;
			}
		}
		else if (Corrupted2.lastDamageTime > lastMinionDamageCounted)
		{
			// Reached only when Corrupted1 has no newer hit to count on this update.
			lastMinionDamageCounted = Corrupted2.lastDamageTime;
			
			rage += Corrupted2.lastDamageAmount * corruptedDamageRageFactor;
			
			if ((ctrl.transform.position - playerCtrl.transform.position).sqrMagnitude < corruptedAttackResponseRange * corruptedAttackResponseRange)
			{
				rage += Corrupted2.lastDamageAmount * corruptedNearDamageRageFactor;
			}
		}
		
		// Until a minion hit is counted, lastMinionDamageCounted is 0, so this is simply
		// Time.time.
		float timeSinceDamageCounted = Time.time - lastMinionDamageCounted;
		
		// Decay speed ramps with time since the last minion hit was counted. Below
		// accumulatedDamageDecayMinTime the lerp clamps to 0 and the minimum speed applies; the
		// maximum speed is reached once the excess reaches accumulatedDamageDecayMaxTime.
		float lerp = Mathf.Clamp((timeSinceDamageCounted - accumulatedDamageDecayMinTime) / accumulatedDamageDecayMaxTime, 0.0f, 1.0f);
		
		// Example: with a minimum time of 2 and a maximum time of 4, 4 s since the last counted
		// hit gives (4-2)/4 = 0.5 and a speed halfway between the two decay speeds; full speed
		// needs 6 s. With that speed at 10, a 0.02 s frame takes rage from 30 to 29.8, while the
		// same step from 1.55 with minRage 1.5 stops at 1.5.
		float damageDecay = Mathf.Lerp(accumulatedDamageDecaySpeedMin, accumulatedDamageDecaySpeedMax, lerp);
		
		// Decay never takes rage below minRage, so each minion death that raises minRage also
		// raises the floor rage falls back to after every outburst.
		rage = Mathf.Max(rage - Time.deltaTime * damageDecay, minRage);
		
		// Crossing the threshold spends the rage: a fresh randomized threshold is drawn, one
		// reaction is chosen, and rage drops back to minRage.
		if (rage > currentRageThreshold)
		{
			// The new threshold is drawn before the reaction is picked, so the next outburst needs
			// a fresh amount whichever state is chosen.
			currentRageThreshold = BSUtil.ValueWithVariance(rageThreshold, rageVariance);
			
			// The first pass after a minion's death always picks "raging" and adds 1.5 to minRage.
			// The WasDead flags keep each death from forcing this more than once.
			if (Corrupted1Death && !Corrupted1WasDead)
			{
				Corrupted1WasDead = true;
				nextStateName = "raging";
				doChange = true;
				minRage += 1.5f;
			}
			else if (Corrupted2Death && !Corrupted2WasDead)
			{
				// Corrupted1's unspent death is handled first, so when both are unspent,
				// Corrupted2's forced rage comes on a later crossing.
				Corrupted2WasDead = true;
				nextStateName = "raging";
				doChange = true;
				minRage += 1.5f;
			}
			else if (Corrupted1Death && Corrupted2Death && UnityEngine.Random.value < randomRageChance)
			{
				// Reached with both deaths set only after both forced rages have been used, since
				// an unspent one is caught by the branches above.
				nextStateName = "raging";
				doChange = true;
			}
			else
			{
				// While at least one minion is alive, every crossing that is not a forced rage
				// ends here.
				nextStateName = "lashing";
				doChange = true;
			}
			
			// Resetting to minRage rather than zero keeps the raised floor, so after both forced
			// rages each outburst starts again from 3.0.
			rage = minRage;
		}
		else if (((SheriffController)ctrl).isHuffing || isRaging)
		{
			// Rage added by OnDamage while huffing or raging is discarded on the next update, so
			// neither state builds toward the next outburst. A hit large enough to cross the
			// threshold still counts, because that check runs first.
			rage = minRage;
		}
		
		if (doChange)
		{
			// The state change is requested only after all rage bookkeeping for this update is
			// done.
			DoStateChange();
		}
		
	}
	
	/// <summary>
	/// Ignores rage, minions and damage; it keeps asking for minigunning until curState is an
	/// AISheriffShootingGallery, then does nothing.
	/// </summary>
	private void CabalUpdate()
	{
		// This re-requests "minigunning" on every update until the current state is the
		// shooting-gallery state.
		if (!(curState is AISheriffShootingGallery))
		{
			nextStateName = "minigunning";
			DoStateChange();
		}
	}

	/// <summary>
	/// Clearing the minion references forces NormalUpdate to search for minions again on the next
	/// update.
	/// </summary>
	public override void Reset()
	{
		// Only the references are cleared here; the minion objects themselves are left as they
		// are.
		Corrupted1 = null;
		Corrupted1AI = null;
		Corrupted2 = null;
		Corrupted2AI = null;
		
		Corrupted1Death = false;
		Corrupted2Death = false;
		Corrupted1WasDead = false;
		Corrupted2WasDead = false;
		isRaging = false;
		
		// minRage is zeroed as well, because earlier minion deaths had raised the rage floor.
		minRage = 0;
		rage = 0;
		
		// The cabal flag is cleared only when a controller exists, so that AIUpdate returns to the
		// normal rage loop after a reset.
		if (ctrl != null)
		{
			((SheriffController)ctrl).inCabalCombat = false;
		}
		
		base.Reset();
	}
	
	/// <summary>
	/// Converts damage taken by the sheriff into rage. The Death flags it reads change only in
	/// NormalUpdate, so a hit that lands before NormalUpdate has seen a minion's death still uses
	/// the earlier factor.
	/// </summary>
	protected override void OnDamage(ActorController actor, float damage, DamageType damageType)
	{
		// The base reaction runs first; rage is only accumulated afterwards from the raw damage
		// amount.
		base.OnDamage(actor, damage, damageType);
		
		// The factor is rebuilt from scratch on every call; nothing carries over from one hit to
		// the next.
		float factor = damageRageFactor;
		
		// Each dead minion adds deadCorruptedDamageRageIncrease. With the defaults, one dead gives
		// 0.8 + 2 = 2.8.
		if (Corrupted1Death)
		{
			factor += deadCorruptedDamageRageIncrease;
		}
		if (Corrupted2Death)
		{
			factor += deadCorruptedDamageRageIncrease;
		}
		// Both dead overrides the summed factor to a flat 1.0, lower than the one-dead 2.8 at
		// default values.
		if (Corrupted1Death && Corrupted2Death)
		{
			// The override comes before the retaliate check, and that check needs a living minion,
			// so with both dead the factor is always exactly 1.0 and a 5-damage hit adds 5.
			factor = 1.0f;
		}
		// Each living minion gives a separate RetaliateChance roll. With both alive at 0.4, the
		// chance of the bonus is 1 - 0.6*0.6 = 0.64. The bonus adds 20, so a 5-damage hit then
		// yields 5 * 20.8 = 104 rage.
		if ((!Corrupted1Death && UnityEngine.Random.value < RetaliateChance) || (!Corrupted2Death && UnityEngine.Random.value < RetaliateChance))
		{
			// The || short-circuits, so the second minion's roll is drawn only when the first roll
			// fails or the first minion is dead. With one minion dead the factor is 2.8, or 22.8
			// with probability 0.4.
			factor += RetaliateRageFactor;
		}
		
		// Rage has no cap here; the threshold comparison and the pinning to minRage happen on the
		// next NormalUpdate.
		rage += damage * factor;
	}
}
