/*
 * Drives the player character's combat input. AttackTarget turns an input style and swipe angle
 * into a ComboEntry: it looks first among the current combo's follow-up moves, then among the
 * standalone input moves. If neither fits, it walks toward the target or queues the input until
 * the current move can be cancelled. SubmitAttack then sends the chosen entry to a quick-time
 * event, a haymaker, a barrier discharge or a regular attack, and the last three store it in
 * nextCombo and pass a move string to the base actor's AttackTarget. Health, spirit and streak
 * live in the BSPlayerStats singleton and are clamped whenever written through these properties.
 * Setup runs Awake (registers Instance), then Initialise (input handlers, holstered weapon, move
 * tables), then Start (fade objects and player states), and OnDestroy undoes the registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerController : ActorController, IFollowCameraHost
{
	public TargetableObject Target
	{
		get
		{
			// Resolves through the static Instance, so it returns the TargetableObject of
			// whichever player is registered as the singleton.
			return PlayerController.Instance.GetComponent<TargetableObject>();
		}
	}

	public PlayerControllerMode Mode
	{
		get
		{
			return this.mode;
		}
		set
		{
			this.mode = value;
			// Every assignment raises OnModeChanged, even when the value is unchanged.
			this.OnModeChanged();
		}
	}

	public bool Interacting
	{
		get
		{
			return !(this.targetInteractive == null);
		}
	}

	public bool InputEnabled { get; set; }

	public bool IsPlayingLikeStupid
	{
		get
		{
			// True only when the game singleton exists, settings are loaded and the count is
			// strictly above the threshold; with a threshold of 3, the fourth unanswered hit turns
			// it on.
			return SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.GameplaySettings != null && this.hitsSustainedWithoutResponse > BsGame.Instance.GameplaySettings.HintSettings.HitsBeforeDodgeBlockReminder;
		}
	}

	public bool IsPlayingLikeVeryStupid
	{
		get
		{
			// Same test as IsPlayingLikeStupid, but against the larger-reminder threshold.
			return SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.GameplaySettings != null && this.hitsSustainedWithoutResponse > BsGame.Instance.GameplaySettings.HintSettings.HitsBeforeBigDodgeBlockReminder;
		}
	}

	public void RegisterCamera(CameraController attachedCamera)
	{
		this.attachedCamera = attachedCamera;
	}

	public override void SetLookAngle(float lookAngle)
	{
		base.SetLookAngle(lookAngle);
	}

	/// <summary>
	/// A null entry is ignored. The QTE style is checked before the move code, so a QTE entry never
	/// reaches the haymaker or barrier branches.
	/// </summary>
	public virtual void SubmitAttack(TargetableObject obj, PlayerController.ComboEntry entry, int swipeIndex = -1)
	{
		if (entry == null)
		{
			return;
		}
		if (entry.style == "qteMoveToTarget")
		{
			this.HandleQTETransition(obj);
		}
		else if (entry.move == "H")
		{
			this.SubmitHaymaker(obj, entry, swipeIndex);
		}
		else if (entry.move == "BD")
		{
			this.SubmitBarrierDischarge(obj, entry, swipeIndex);
		}
		else
		{
			this.SubmitRegularAttack(obj, entry, swipeIndex);
		}
	}

	public override void AttackTarget(TargetableObject obj, Vector2 attackAngle, string attackStyle)
	{
		this.AttackTarget(obj, attackAngle, attackStyle, -1);
	}

	public virtual void AttackTarget(TargetableObject obj, Vector2 attackAngle, string attackStyle, int swipeIndex)
	{
		// Ignores a repeat of the swipe already being performed; -1 means no swipe, so calls
		// without an index always pass this check.
		if (swipeIndex >= 0 && swipeIndex == this.currentSwipeIndex)
		{
			return;
		}
		this.LastAttack = attackStyle;
		this.CancelInteractions();
		if (attackStyle == "hold")
		{
			// A hold input stays live until a short real-time window ends (0.06 s by default),
			// measured on the unscaled clock.
			this.holdReleaseTime = Time.realtimeSinceStartup + this.holdReleaseTimeout;
		}
		bool foundCombo = false;
		// A distance of zero is used when there is no target or when the active input handler does
		// not restrict attack range, so range checks then test against 0.
		float distToTarget = (obj == null || (this.inputHandler != null && !this.inputHandler.restrictAttackRange)) ? 0f : (obj.transform.position - base.transform.position).magnitude;
		// A combo follow-up is considered only when the move now playing allows that next move to
		// be chained.
		if (this.currentCombo != null && this.actions.curMove != null)
		{
			// Starts above any angle Vector2.Angle can return (0 to 180 degrees), so the first
			// valid follow-up always becomes the best.
			float bestComboAngle = 1000f;
			PlayerController.ComboEntry bestComboEntry = null;
			for (int i = 0; i < this.currentCombo.nextMoves.Count; i++)
			{
				if (this.actions.curMove.CanComboUpcoming(this.currentCombo.nextMoves[i].move))
				{
					if (this.currentCombo.nextMoves[i].IsValidInput(attackStyle, attackAngle) && this.currentCombo.nextMoves[i].IsInRange(distToTarget))
					{
						foundCombo = true;
						// Picks the follow-up whose authored angle is closest to the swipe: with a
						// swipe at 30 degrees, entries at 0 and 90 score 30 and 60, so the
						// 0-degree entry wins.
						float comboAngle = Vector2.Angle(attackAngle, this.currentCombo.nextMoves[i].angle);
						if (comboAngle < bestComboAngle)
						{
							bestComboAngle = comboAngle;
							bestComboEntry = this.currentCombo.nextMoves[i];
						}
					}
				}
			}
			if (foundCombo && bestComboEntry != null)
			{
				bestComboEntry.isCombo = true;
				this.SubmitAttack(obj, bestComboEntry, swipeIndex);
			}
			// This flag is raised whenever the current combo branches, whether or not this input
			// matched a branch.
			if (this.currentCombo.nextMoves.Count > 1)
			{
				this.possibleCombo = true;
			}
		}
		// Standalone moves are tried only when no follow-up matched and the player is free to
		// start a new attack or can cancel the current one.
		if (!foundCombo && (!this.isAttacking || this.actions.curMove == null || this.actions.curMove.canAttackCancel))
		{
			bool outOfRange = false;
			float closestRangeGap = 0f;
			PlayerController.ComboEntry closestOutOfRangeEntry = null;
			bool foundMove = false;
			float bestMoveAngle = 3.40282347E+38f;
			PlayerController.ComboEntry bestMoveEntry = null;
			for (int j = 0; j < this.inputMoves.Count; j++)
			{
				if (this.inputMoves[j].IsValidInput(attackStyle, attackAngle))
				{
					// An always-targetable target bypasses the range check, and it also bypasses
					// the angle comparison, so the last valid entry in the list wins instead of
					// the closest angle.
					if ((obj != null && obj.AlwaysTargetable) || this.inputMoves[j].IsInRange(distToTarget))
					{
						float moveAngle = Vector2.Angle(attackAngle, this.inputMoves[j].angle);
						if ((obj != null && obj.AlwaysTargetable) || moveAngle < bestMoveAngle)
						{
							foundMove = true;
							bestMoveAngle = moveAngle;
							bestMoveEntry = this.inputMoves[j];
						}
					}
					else if (!foundMove)
					{
						outOfRange = true;
						float rangeGap;
						// The gap is the distance to the nearer violated bound. At distance 5, an
						// entry with range 1 to 3 has a gap of 2, and one with minimum 6 has a gap
						// of 1, so the second is kept.
						if (distToTarget < this.inputMoves[j].minRange)
						{
							rangeGap = this.inputMoves[j].minRange - distToTarget;
						}
						else
						{
							rangeGap = distToTarget - this.inputMoves[j].maxRange;
						}
						if (rangeGap < closestRangeGap || closestOutOfRangeEntry == null)
						{
							closestOutOfRangeEntry = this.inputMoves[j];
							closestRangeGap = rangeGap;
							// Remembers which object to approach; it is only acted on below if no
							// in-range move is found.
							this.movingTarget = (obj != null) ? obj.gameObject : null;
						}
					}
				}
			}
			if (bestMoveEntry != null)
			{
				// Marks the entry as a fresh starter rather than a chained follow-up before it is
				// submitted.
				bestMoveEntry.isCombo = false;
			}
			if (foundMove)
			{
				this.SubmitAttack(obj, bestMoveEntry, swipeIndex);
			}
			else if (outOfRange && obj != null)
			{
				// No move fits at this distance, so the player approaches the target with the
				// closest out-of-range entry prepared. Calling base.SetTarget skips this class's
				// override, so targetToOffscreen is left as it is.
				this.movingToRange = true;
				this.nextCombo = closestOutOfRangeEntry;
				base.SetTarget(obj);
			}
		}
		else if (!foundCombo && this.isAttacking && this.actions.curMove != null)
		{
			// The player is mid-move and cannot cancel, so only the latest input is kept; it is
			// replayed by ConsumeQueuedAttack.
			this.queuedAttack = new PlayerController.QueuedAttack(obj, attackAngle, attackStyle);
		}
	}

	public override bool SetTarget(TargetableObject obj)
	{
		// Any explicit retarget clears the off-screen targeting flag before the base class handles
		// it.
		this.targetToOffscreen = false;
		return base.SetTarget(obj);
	}

	public override void ResetInputFlags()
	{
		base.ResetInputFlags();
		// Drops any buffered attack along with the base input flags, so a reset cannot later
		// replay a stale swipe.
		this.queuedAttack = null;
		this.CancelInteractions();
	}

	protected void ConsumeQueuedAttack()
	{
		if (this.queuedAttack != null)
		{
			// Replays through the three-argument overload, so the swipe index is -1 and the
			// duplicate-swipe check cannot reject it. The full range and combo selection runs
			// again with the stored values.
			this.AttackTarget(this.queuedAttack.obj, this.queuedAttack.attackAngle, this.queuedAttack.attackStyle);
			this.queuedAttack = null;
		}
	}

	private void HandleQTETransition(TargetableObject obj)
	{
		QuickTimeEventController.StartQTEFlag = true;
		// Places the shared QTE camera rig at the target's pose before both actors switch state.
		QuickTimeEventController.CameraAnimations.transform.position = obj.transform.position;
		QuickTimeEventController.CameraAnimations.transform.rotation = obj.transform.rotation;
		// Expects the target to carry an EnemyController; both the player and that enemy are
		// forced into the state named "qte".
		EnemyController component = obj.GetComponent<EnemyController>();
		SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.SetEnemy(component);
		this.stateCatalog.ForceStateChange("qte");
		component.stateCatalog.ForceStateChange("qte");
	}

	private void SubmitHaymaker(TargetableObject obj, PlayerController.ComboEntry entry, int swipeIndex)
	{
		// The swipe index is recorded before the early return, so it is updated even when the
		// haymaker is dropped.
		this.nextSwipeIndex = swipeIndex;
		// A charged haymaker or discharge that is already requested is not overridden by another
		// haymaker input.
		if ((this.attackStyle == "HC" || this.attackStyle == "BD") && this.wantsToAttack)
		{
			return;
		}
		this.nextCombo = entry;
		int barrierLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistStaticBarrier);
		int haymakerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistHaymaker);
		bool attacked = false;
		// Discharge needs barrier level 2 or more and blocking, and the last damage must be recent
		// (within 0.5 s by default) and newer than the last unblocked hit, that is, a blocked hit.
		if (barrierLevel >= 2 && this.IsBlocking && Time.time - this.lastDamageTime < this.blockedHitDischargeTimeout && this.lastDamageTime > this.lastNonBlockedHitTime)
		{
			base.AttackTarget(obj, this.nextCombo.angle, "BD");
			attacked = true;
		}
		else if (haymakerLevel >= 2 && this.currentCombo != null && this.currentCombo.move == "RF4")
		{
			base.AttackTarget(obj, this.nextCombo.angle, "BD");
			attacked = true;
		}
		else if (haymakerLevel > 0)
		{
			base.AttackTarget(obj, this.nextCombo.angle, "HC");
			attacked = true;
		}
		if (!attacked)
		{
			// Without any haymaker upgrade, the uncharged variant "HNC" is used. Each branch calls
			// base.AttackTarget, so the combo search in this class is not run again.
			base.AttackTarget(obj, this.nextCombo.angle, "HNC");
		}
	}

	private void SubmitBarrierDischarge(TargetableObject obj, PlayerController.ComboEntry entry, int swipeIndex)
	{
		int barrierLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistStaticBarrier);
		int haymakerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistHaymaker);
		// Uses the same two conditions as the discharge branches of SubmitHaymaker; if neither
		// holds, the input does nothing and nextCombo keeps its old value.
		if ((barrierLevel >= 2 && this.IsBlocking && Time.time - this.lastDamageTime < this.blockedHitDischargeTimeout && this.lastDamageTime > this.lastNonBlockedHitTime) || (haymakerLevel >= 2 && this.currentCombo != null && this.currentCombo.move == "RF4"))
		{
			this.nextCombo = entry;
			base.AttackTarget(obj, this.nextCombo.angle, this.nextCombo.move);
		}
	}

	private void SubmitRegularAttack(TargetableObject obj, PlayerController.ComboEntry entry, int swipeIndex)
	{
		// Stores the entry and passes its own move code and angle straight to the base actor.
		this.nextSwipeIndex = swipeIndex;
		this.nextCombo = entry;
		base.AttackTarget(obj, this.nextCombo.angle, this.nextCombo.move);
	}

	public float BaseDamageModifierBlade
	{
		get
		{
			return this.baseDamageModifierBlade;
		}
	}

	public float BaseDamageModifierGun
	{
		get
		{
			return this.baseDamageModifierGun;
		}
	}

	public int StreakMeter
	{
		get
		{
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StreakMeter;
		}
		set
		{
			// Writes are clamped to 0..streakMeterMax (32 by default), so a large decrement on
			// damage cannot go below zero.
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StreakMeter = Mathf.Clamp(value, 0, this.streakMeterMax);
		}
	}

	public int StreakMultiplier
	{
		get
		{
			// Integer division gives one step per 8 meter points, capped at streakMultiplierMax: a
			// meter of 17 gives 17/8+1 = 3, and a meter of 32 gives 5, clamped to 4.
			return Mathf.Clamp(this.StreakMeter / 8 + 1, 1, this.streakMultiplierMax);
		}
	}

	protected float CombatPointMultiplier
	{
		get
		{
			// Float version without rounding or cap: a meter of 17 gives 3.125, and 32 gives 5.
			return (float)this.StreakMeter / 8f + 1f;
		}
	}

	public virtual int ComboMeter
	{
		get
		{
			// Reading the meter while not attacking also resets it to zero, so the getter has a
			// side effect.
			if (!this.isAttacking)
			{
				this.comboMeter = 0;
			}
			return this.comboMeter;
		}
		set
		{
			this.comboMeter = value;
		}
	}

	public int hitsSustainedWithoutResponse { get; set; }

	public PlayerController.CombatEncounterMetrics CombatMetrics
	{
		get
		{
			// Created on first access, so callers never get null.
			if (this.combatMetrics == null)
			{
				this.combatMetrics = new PlayerController.CombatEncounterMetrics();
			}
			return this.combatMetrics;
		}
	}

	public IInteractive TargetInteractive
	{
		get
		{
			return this.targetInteractive;
		}
	}

	public PlayerController.DifficultySettings CurrentDifficultySettings
	{
		get
		{
			// Depends on both the game settings and the stats singleton being present, and looks
			// up the current difficulty on every read.
			return BsGame.Instance.GameplaySettings.GetDifficultySettings(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty).PlayerDifficultySettings;
		}
	}

	public static PlayerController Instance
	{
		get
		{
			return SyberioExplicitSingletonComponent<PlayerController>.Instance;
		}
		set
		{
			SyberioExplicitSingletonComponent<PlayerController>.Instance = value;
		}
	}

	public static bool InstanceExists
	{
		get
		{
			return SyberioExplicitSingletonComponent<PlayerController>.InstanceExists;
		}
	}

	public override float MaxSpirit
	{
		get
		{
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.MaxSpirit;
		}
	}

	public override float CurSpirit
	{
		get
		{
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Spirit;
		}
		set
		{
			// Spirit written here is clamped to 0..MaxSpirit before it reaches the stats
			// singleton.
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Spirit = Mathf.Clamp(value, 0f, this.MaxSpirit);
		}
	}

	public override float MaxHealth
	{
		get
		{
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.MaxHealth;
		}
	}

	public override float CurHealth
	{
		get
		{
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health;
		}
		set
		{
			// Health is clamped the same way, to 0..MaxHealth.
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health = Mathf.Clamp(value, 0f, this.MaxHealth);
		}
	}

	public BsTechnique CurrentTechnique { get; set; }

	public void UseTechnique(BsTechniques techniqueType)
	{
		// Does nothing if no technique handler is assigned.
		if (this.techniqueHandler != null)
		{
			this.techniqueHandler.UseTechnique(this, techniqueType);
		}
	}

	public void UseTechnique(BsTechnique technique)
	{
		if (this.techniqueHandler != null)
		{
			this.techniqueHandler.UseTechnique(this, technique);
		}
	}

	public override void Awake()
	{
		// Registers the singleton before base.Awake runs, so base setup can already find
		// PlayerController.Instance.
		PlayerController.Instance = this;
		base.Awake();
	}

	public override void Initialise()
	{
		// Guards against repeated initialisation; only the first call does the work.
		if (this.Initialised)
		{
			return;
		}
		base.Initialise();
		this.oneHandInputHandler = base.GetComponent<OneHandCombatInputHandler>();
		this.twoHandInputHandler = base.GetComponent<TwoHandCombatInputHandler>();
		this.keyboardInputHandler = base.GetComponent<KeyboardCombatInputHandler>();
		// The three handlers must be fetched before UpdateInputHandler, which chooses among them.
		this.UpdateInputHandler();
		if (this.Weapon != null)
		{
			this.Weapon.transform.position = this.WeaponHolstedPos.position;
			this.Weapon.transform.rotation = this.WeaponHolstedPos.rotation;
			// Parents the weapon to the holster point after copying its pose, so it moves with the
			// holster from then on.
			this.Weapon.transform.parent = this.WeaponHolstedPos;
			this.isWeaponHolstered = true;
		}
		DateTime today = DateTime.Today;
		// On one fixed calendar day, every blade ramp slot is replaced with a single resource
		// texture; a load failure is logged and leaves the normal ramps.
		if (today.Month == 4 && today.Day == 1)
		{
			try
			{
				Texture texture = (Texture)Resources.Load("bladeRampApril1");
				for (int i = 0; i < this.BladeRampTextures.Length; i++)
				{
					this.BladeRampTextures[i] = texture;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Joke's on us, I guess. Couldn't rainbowify our blade: " + ex.Message);
			}
		}
		// moveModifiers must exist before ResetMoves, which reads its UnrelentingAssault flag when
		// choosing the blade trail texture.
		this.moveModifiers = new PlayerController.MoveModifiers();
		this.ResetMoves();
		this.PopulateStylePoints();
		this.armEmit = BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate");
		this.lightEmit = BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:Pelvis");
	}

	public override void OnDestroy()
	{
		// Clears the singleton and unregisters the fade objects that Start registered.
		PlayerController.Instance = null;
		if (this.distanceFadeObjects != null)
		{
			for (int i = 0; i < this.distanceFadeObjects.Length; i++)
			{
				DistanceFadeManager.RemoveDynamicObject(this.distanceFadeObjects[i]);
			}
		}
	}

	public override void Start()
	{
		base.Start();
		// Fade objects are registered here and removed in OnDestroy; a null array is skipped in
		// both places.
		if (this.distanceFadeObjects != null)
		{
			for (int i = 0; i < this.distanceFadeObjects.Length; i++)
			{
				DistanceFadeManager.AddDynamicObject(this.distanceFadeObjects[i]);
			}
		}
		this.InputEnabled = true;
		// Adds the nine player action states to the state catalog, including the blocking state.
		this.stateCatalog.AddState(new ASPlayerIdle());
		this.stateCatalog.AddState(new ASPlayerMove());
		this.stateCatalog.AddState(new ASPlayerDive());
		this.stateCatalog.AddState(new ASPlayerAttack());
		this.stateCatalog.AddState(new ASPlayerTechnique());
		this.stateCatalog.AddState(new ASPlayerHolster());
		this.stateCatalog.AddState(new ASPlayerUnholster());
		this.stateCatalog.AddState(new ASPlayerDead());
		this.stateCatalog.AddState(new ASPlayerBlock());
	}

	public void PopulateStylePoints()
	{
		// Assigns the base style points for each move style; finishers and techniques are worth
		// more than basic slashes and revolver shots.
		this.SetMoveStylePoints(PlayerController.MoveStyle.RightSlash, 20);
		this.SetMoveStylePoints(PlayerController.MoveStyle.LeftSlash, 20);
		this.SetMoveStylePoints(PlayerController.MoveStyle.UpSlash, 40);
		this.SetMoveStylePoints(PlayerController.MoveStyle.DownSlash, 40);
		this.SetMoveStylePoints(PlayerController.MoveStyle.LandingSlash, 55);
		this.SetMoveStylePoints(PlayerController.MoveStyle.RightSlashFinisher, 60);
		this.SetMoveStylePoints(PlayerController.MoveStyle.LeftSlashFinisher, 60);
		this.SetMoveStylePoints(PlayerController.MoveStyle.DownSlashFinisher, 60);
		this.SetMoveStylePoints(PlayerController.MoveStyle.RevolverShot, 7);
		this.SetMoveStylePoints(PlayerController.MoveStyle.RevolverFinisher, 10);
		this.SetMoveStylePoints(PlayerController.MoveStyle.ChargedShot, 30);
		this.SetMoveStylePoints(PlayerController.MoveStyle.Haymaker, 35);
		this.SetMoveStylePoints(PlayerController.MoveStyle.ChargedHaymaker, 35);
		this.SetMoveStylePoints(PlayerController.MoveStyle.BarrierDischarge, 45);
		this.SetMoveStylePoints(PlayerController.MoveStyle.BlockedHit, 10);
		this.SetMoveStylePoints(PlayerController.MoveStyle.Dodge, 10);
		this.SetMoveStylePoints(PlayerController.MoveStyle.Technique, 20);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueBurningBlade, 7);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueUnrelentingAssault, 25);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueImpale, 60);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueStaticRounds, 9);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueIncendiaryRounds, 5);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueChargedHollowPointRounds, 6);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueChargedHandCannon, 65);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueChargedShockwave, 55);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueChargedBarrier, 12);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueSecondWind, 35);
		this.SetMoveStylePoints(PlayerController.MoveStyle.TechniqueRegeneration, 35);
		// Each category list is cleared before it is filled, so repeated calls rebuild rather than
		// extend it.
		this.bladeAttacks.Clear();
		this.bladeAttacks.Add(PlayerController.MoveStyle.RightSlash);
		this.bladeAttacks.Add(PlayerController.MoveStyle.LeftSlash);
		this.bladeAttacks.Add(PlayerController.MoveStyle.UpSlash);
		this.bladeAttacks.Add(PlayerController.MoveStyle.DownSlash);
		this.bladeAttacks.Add(PlayerController.MoveStyle.LandingSlash);
		this.bladeAttacks.Add(PlayerController.MoveStyle.RightSlashFinisher);
		this.bladeAttacks.Add(PlayerController.MoveStyle.LeftSlashFinisher);
		this.bladeAttacks.Add(PlayerController.MoveStyle.DownSlashFinisher);
		this.bladeAttacks.Add(PlayerController.MoveStyle.TechniqueImpale);
		this.gunAttacks.Clear();
		this.gunAttacks.Add(PlayerController.MoveStyle.RevolverShot);
		this.gunAttacks.Add(PlayerController.MoveStyle.RevolverFinisher);
		this.gunAttacks.Add(PlayerController.MoveStyle.ChargedShot);
		this.gunAttacks.Add(PlayerController.MoveStyle.TechniqueChargedHandCannon);
		this.punchAttacks.Clear();
		this.punchAttacks.Add(PlayerController.MoveStyle.Haymaker);
		this.punchAttacks.Add(PlayerController.MoveStyle.BarrierDischarge);
		this.punchAttacks.Add(PlayerController.MoveStyle.TechniqueChargedBarrier);
		this.punchAttacks.Add(PlayerController.MoveStyle.TechniqueChargedShockwave);
		this.punchAttacks.Add(PlayerController.MoveStyle.TechniqueChargedBarrier);
	}

	public void ResetMoves()
	{
		// Rebuilding needs initialised player stats; before that the method returns and the move
		// tables are left untouched.
		if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Initialized)
		{
			return;
		}
		// Moves are cleared first, then QTE moves, then standard moves are added.
		this.ClearMoves();
		this.AddQTEMoves();
		this.AddStandardMoves();
		try
		{
			if (this.WeaponTrails != null && this.WeaponTrails.Length > 0)
			{
				foreach (MeleeWeaponTrail meleeWeaponTrail in this.WeaponTrails)
				{
					Material material = meleeWeaponTrail.GetMaterial();
					if (material != null)
					{
						Texture value = material.GetTexture("_RampTex");
						// The Unrelenting Assault modifier takes priority over the upgrade-based
						// ramp.
						if (this.moveModifiers.UnrelentingAssault)
						{
							value = this.UnrelentingAssaultTexture;
						}
						else if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
						{
							// The ramp array is indexed by the BladeBruteForce upgrade level, so
							// it needs one slot per level from 0 to the maximum. An index outside
							// the array is caught below and logged, and that trail's texture is
							// left unchanged.
							value = this.BladeRampTextures[SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.BladeBruteForce)];
						}
						material.SetTexture("_RampTex", value);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Couldn't set blade texture" + ex.Message);
		}
		if (this.UpgradedBladeMaterial != null)
		{
			Transform transform = BSUtil.FindChildTransform(base.gameObject, "William_Gunblade_Mesh");
			Renderer renderer = (transform != null) ? transform.renderer : null;
			if (renderer != null)
			{
				BSPlayerStats instance = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
				// The upgraded blade texture appears only when both blade upgrades are at the
				// maximum level; otherwise the default texture is restored.
				if (instance.GetUpgradeLevel(Upgrade.BladeBruteForce) == BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount && instance.GetUpgradeLevel(Upgrade.BladeBladeMaster) == BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount)
				{
					renderer.material.mainTexture = this.UpgradedBladeMaterial.mainTexture;
				}
				else
				{
					renderer.material.mainTexture = this.DefaultBladeMaterial.mainTexture;
				}
			}
		}
	}

	public void ClearMoves()
	{
		// Empties the input and damage move tables, the action set's moves and the damage
		// directions together, so none of them refer to moves from an earlier build.
		this.inputMoves.Clear();
		this.damageMoves.Clear();
		this.actions.ClearMoves();
		this.moveDamageDirections.Clear();
	}

	[SerializeField]
	private PlayerControllerMode mode;

	/// <summary>
	/// previousCombo, currentCombo and nextCombo track the chain; AttackTarget searches
	/// currentCombo's follow-ups, and each submit path writes nextCombo.
	/// </summary>
	public PlayerController.ComboEntry previousCombo;

	public PlayerController.ComboEntry currentCombo;

	public PlayerController.ComboEntry nextCombo;

	/// <summary>
	/// Set when no move reached the target; nextCombo then holds the out-of-range entry to use once
	/// the target is in range.
	/// </summary>
	public bool movingToRange;

	public GameObject movingTarget;

	private float nextFistParticle;

	/// <summary>
	/// Real-time moment when a hold input expires, set by AttackTarget.
	/// </summary>
	public float holdReleaseTime;

	/// <summary>
	/// One texture per BladeBruteForce upgrade level, indexed by that level in ResetMoves.
	/// </summary>
	public Texture[] BladeRampTextures;

	public Texture UnrelentingAssaultTexture;

	public Material UpgradedBladeMaterial;

	public Material DefaultBladeMaterial;

	/// <summary>
	/// currentSwipeIndex is compared with incoming swipes to reject repeats; nextSwipeIndex holds
	/// the swipe of the move just submitted. -1 means none.
	/// </summary>
	public int currentSwipeIndex = -1;

	public int nextSwipeIndex = -1;

	public float lightFlashChance = 0.6f;

	public float fistParticleIntervalMin = 0.4f;

	public float fistParticleIntervalMax = 0.7f;

	protected float baseDamageModifierBlade = 1f;

	protected float baseDamageModifierGun = 1f;

	/// <summary>
	/// Seconds after a blocked hit during which a haymaker input turns into a barrier discharge.
	/// </summary>
	protected float blockedHitDischargeTimeout = 0.5f;

	protected int comboMeter;

	/// <summary>
	/// The one buffered input, stored while the player cannot attack-cancel; each new input
	/// replaces it.
	/// </summary>
	public PlayerController.QueuedAttack queuedAttack;

	public bool isCastingTechnique;

	public float lastTechniqueActiveTime;

	public CombatInputHandler inputHandler;

	public OneHandCombatInputHandler oneHandInputHandler;

	public TwoHandCombatInputHandler twoHandInputHandler;

	public KeyboardCombatInputHandler keyboardInputHandler;

	public BsTechniqueHandler techniqueHandler;

	public PlayerController.MoveModifiers moveModifiers;

	public float holdReleaseTimeout = 0.06f;

	public int streakIncrement = 1;

	public int streakDecrementOnDamage = 8;

	public int streakMeterMax = 32;

	public int streakMultiplierMax = 4;

	public bool canLoseStreak = true;

	public float spiritGainMultiplier = 1f;

	public float spiritDrainMultiplier = 1f;

	/// <summary>
	/// Candidate starter moves that AttackTarget tests for input, range and angle when no combo
	/// follow-up matches.
	/// </summary>
	protected List<PlayerController.ComboEntry> inputMoves = new List<PlayerController.ComboEntry>();

	public List<PlayerController.ComboEntry> startingBasicHorizSlashes = new List<PlayerController.ComboEntry>();

	public List<PlayerController.ComboEntry> endingBasicHorizSlashes = new List<PlayerController.ComboEntry>();

	public float techniqueSpiritGainTimeout = 0.25f;

	private CombatEncounterMetrics combatMetrics;

	private IInteractive targetInteractive;

	public float turnSpeedScale = 1f;

	public bool targetToOffscreen;

	private CameraController attachedCamera;

	public float navWalkSpeed = 1.5f;

	public float sgStrafeSpeed = 3.5f;

	public Vector2 lookVector = Vector2.zero;

	public bool autoRunning;

	public bool navWalk;

	public bool walkIndicatorEnabled = true;

	public bool diveIndicatorEnabled = true;

	public bool lookingAround;

	public float accumulatedLookAroundAmount;

	public int inputTouchCount;

	public bool hasMovementTouch;

	public Vector2 inputTouch1Pos;

	public Vector2 inputTouch2Pos;

	public Vector2 movementTouchPos;

	public bool mouseFreeLooking;

	public float interactDist = 2f;

	public string LastAttack = string.Empty;

	public int moveStyleHistoryLength = 40;

	public float moveStylePointDegradation = 0.8f;

	public float moveStylePointDegratationRecoveryExp = 1.8f;

	public float moveStylePointComboMultiplier = 1.75f;

	/// <summary>
	/// moveStylePoints holds the per-style base values set in PopulateStylePoints.
	/// </summary>
	protected List<PlayerController.MoveStyle> moveStyleHistory = new List<PlayerController.MoveStyle>();

	protected Dictionary<string, PlayerController.MoveStyle> moveStyleLookup = new Dictionary<string, PlayerController.MoveStyle>();

	protected Dictionary<PlayerController.MoveStyle, int> moveStylePoints = new Dictionary<PlayerController.MoveStyle, int>();

	public List<PlayerController.MoveStyle> bladeAttacks = new List<PlayerController.MoveStyle>();

	public List<PlayerController.MoveStyle> gunAttacks = new List<PlayerController.MoveStyle>();

	public List<PlayerController.MoveStyle> punchAttacks = new List<PlayerController.MoveStyle>();

	public PlayerController.OnInput OnDodge;

	public PlayerController.OnInput OnRun;

	protected GameObject walkIndicator;

	protected bool walkIndicatorPlaying;

	protected List<BsTechniques> AvailableTechs;

	public bool LastAttackWasCombo;

	private bool possibleCombo;

	private Transform armEmit;

	private Transform lightEmit;

	private AudioLowPassFilter lowPassFilter;
}
