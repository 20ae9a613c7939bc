#region Using

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

[RequireComponent(typeof (TargetableObject))]
public abstract class ActorController : MonoBehaviour, IQTEController, IDamageable
{
	#region Data

	#region Public Members

	public enum ActorAlignment {
		PLAYER,
		ENEMY,
		NONE
	}

	#region QTE

	[Serializable]
	public class QTEParameters
	{
		public bool shouldScaleForQTE = false;
		public GameObject meshToScale;
		public Vector3 DefaultScale { get; set; }
		public Vector3 QTEScale = Vector3.one;
		public float animationRadius = 1.0f;
		public float qteTriggerDuration = 4.0f;
		public float qteHealthThresholdPercentage = -100.0f;
		public bool overrideMainQTEHealthThreshold = false;
		public bool disabled = false;
		public bool forceQTE = false;
	}
	
	public QTEParameters qteParameters; 
	
	
	#endregion
	
	public string debugID;
	public ActorAlignment alignment;
	public ActorAlignment Alignment { get { return alignment; } }

	public bool controllerActive = true;
	public bool enabledSlowmoCombat = true;
	
	public bool canMove = true;
	public bool wantsToMove = false;
	public bool wantsToMoveQuickly = true;
	public Vector3 movePos = Vector3.zero;			// The current position for our move (typically \ref moveTarget)
	public Vector3 moveTarget = Vector3.zero;		// The actual position we are moving towards
	public float pathUpdateInterval = 2.0f;			// The time between path recalculations
	public float idleMoveTimeout = 0.2f;			// Will stop movement if walk/run keys aren't pressed within this amount of time
	public UnityEngine.NavMeshPath curPath;		// What's the actual path we want to move?
	public bool isMoving = false;
	public bool moveStrafe = false;
	public bool doingSweptMovePosCheck = false;

	public bool canDive = true;
	public Vector3 divePos = Vector3.zero;
	public bool wantsToDive = false;
	public bool isDiving = false;
	public bool fixedDive = false;
	
	public bool faceTarget = true;
	public float curLookAngle = 0;
	public bool doNavMesh = false;
	public bool canChangeTarget = true;
	public bool hasTarget = false;
	public TargetableObject curTarget;
	public bool wantsToChangeTarget = false;
	public TargetableObject nextTarget;
	
	public bool canAttack = true;
	public bool wantsToAttack = false;
	public bool isAttacking = false;
	public Vector2 attackAngle = Vector2.zero;
	public string attackStyle = string.Empty;
	public float attackUnlockTime = 0;
	public int lastAttackIndex;
	public float lastAttackTime = 0;
	public Dictionary<string, float> moveUnlockTime = new Dictionary<string, float>();
	public TargetableObject lastAttackTarget { get { return lastAttackTargetValue; } set { lastAttackTargetValue = value; }}
	private TargetableObject lastAttackTargetValue;
	
	public bool canTakeDamage = true;
	public int minDamageReactLevel = 0;
	public int defaultMinDamageReactLevel = 0;
	public int damageReactLevelCeiling = 3;
	public float lastDamageTime = 0;
	public GameObject lastDamageSource = null;
	public float lastDamageAmount = 0;
	public int lastDamageLevel = 0;
	public int lastDamageIndex;
	public int lastDamageReactIndex;
	public int lastDamageReactLevel;
	public bool faceDamageSource = true;
	public DamageType lastDamageType = DamageType.DEFAULT;
	public string lastDamageStyle = string.Empty;
	public bool isTakingDamage = false;
	public float damageStunReleaseTime = 0.0f;
	public float damageReactionTimeout = 0.1f;		// Will stop damage amimation if walk/run keys aren't pressed within this amount of time
	public bool allowDamageOverlap = false;
	public bool allowDamageInterrupt = true;

	public bool canBlock = true;
	public bool wantsToBlock = false;
	public bool IsBlocking { get; set; }
	public float minBlockTime = 0.3f;
	public float blockedDamageModifier = 0.0f;
	public float lastNonBlockedHitTime = 0.0f;
	
	public bool wantsToBlockRetaliate = false;
	
	private CombatCollision combatCollision;
	public int collisionPriority = 0;
	
	public ActorStateCatalog stateCatalog;
	public CombatMoveList actions;
	public AnimationBlender[] animators;

	public bool isValidTarget = true;
	public bool IsValidTarget { get { return isValidTarget; } }
	public bool isAlive = true;
	public List<ActorController> attackers = new List<ActorController>();
	public List<string> damageMoves;

	public List<string> spawnMoves = new List<string>();
	
	
	[SerializeField]
	private float maxHealth = 100;
	[SerializeField]
	private float curHealth = 100;
	public virtual float MaxSpirit { get{ return maxSpirit; } }
	private float maxSpirit = 100;
	public virtual float CurSpirit { 
		get { return curSpirit; } 
		set { curSpirit = Mathf.Clamp(value, 0, MaxSpirit); }
	}
	private float curSpirit = 100;
	
	public virtual float MaxHealth { get { return maxHealth; }}
	public virtual float CurHealth { 
		get { return curHealth; } 
		set { 
			curHealth = Mathf.Clamp( value, 0, MaxHealth );
			if (HealthChanged != null)
				HealthChanged();
		}
	}
	public TargetableObject TargetableInstance { get; protected set; }
	public bool AlwaysTargetable {get; set;}
	public bool debugDraw = false;
	
	[SerializeField]
	private string actorName = @"Rename Me";
	public virtual string ActorName { get { return actorName; } }
	
	protected bool Initialised = false;
	private bool _Paused = false;
	public virtual bool Paused
	{
		set {
			if (_Paused == value)
				return;
			foreach (AnimationBlender anim in animators) {
				anim.SetPaused(value);
			}
			_Paused = value;
		}
		get { return _Paused; }
	}

	public float footprintRadius = 1.0f;
	public float footprintMoveStartPercent = 0.75f;
	public float footprintMoveStopPercent = 0.2f;
	public float collisionRadius = 0.6f;
	public float collisionHeight = 1.5f;
	public float walkSpeed = 1.5f;
	public float runSpeed = 1.5f;
	public float diveDistance = 3.5f;
	public float defaultTurnSpeed = 90;
	public float turnSpeed = 90;
	
	public string prevStateName = string.Empty;
	public string curStateName = string.Empty;
	public string nextStateName = string.Empty;
	public string defaultStateName = @"idle";
	public string idleAnim = @"idle";
	
	public MeleeWeaponTrail[] WeaponTrails { get; protected set; }

	public int LastTrailSubdivisions { get; set; }

	public SkinnedMeshRenderer[] SkinnedRenderers { get { return skinnedRenderers; } }

	public bool debugLogStateTransitions = false;

	public Dictionary<string, DamageDirection> moveDamageDirections = new Dictionary<string, DamageDirection>();

	public enum DamageDirection {
		Neutral,
		StageLeft,
		StageRight
	}

	public class DeathMove
	{
		public string Move;
		public DamageDirection Direction;

		private DeathMove(){}
		public DeathMove(string moveName, DamageDirection dir)
		{
			Move = moveName;
			Direction = dir;
		}
	}

	public List<DeathMove> deathMoves = new List<DeathMove>();

	public float staggerSpeed = 1.0f;
	public float staggerScale = 1.0f;
	public Vector2 staggerVector = Vector2.zero;
	public Transform PelvisBone;
	public bool StaggerDust;
	
	protected List<Renderer> hiddenMeshes = new List<Renderer>();
	
	public bool isActive = true;

	private EffectBank effectBank = null;

	public Material slashMaterial;

	protected SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> equippedItems = null;

	public Collider actorCollider = null;
	public CombatCollision.BSActorCollisionInfo collisionInfo = null;

	public bool isChangingWeaponPos = false;
	public bool isWeaponHolstered = false;
	public GameObject Weapon;
	public Transform WeaponHolstedPos;
	public Transform WeaponUnholstedPos;
	public Transform[] MuzzlePoints;

	public EquipmentArsenal equipmentArsenal;
	public virtual bool IsArsenalInitialized { get { return arsenalInitialized; } }

	#region Events

	public event EnemyChangedDelegate EnemyChanged;
	public event HealthChangedDelegate HealthChanged;
	protected DamageDelegate damageDelegate = null;
	
	public delegate void EnemyChangedDelegate();
	public delegate void HealthChangedDelegate();
	public delegate void OnEquipmentChangedDelegate(EquipmentItem equipment);

	public OnEquipmentChangedDelegate OnEquipmentChanged;

	#endregion


	public Projectile ThrowingProjectile = null;

	public List<ActorEffect> attachedEffects = null;
	
	public List<BsPowerup> attachedPowerups = null;

	public bool testSpawn = false;
	
	#endregion
	#region Private Members

	protected bool arsenalInitialized = false;
	
	private ShadowCasterAdder shadowCasterAdder;
	
	protected DistanceFadeInOut[] distanceFadeObjects;
	
	private PelvevelRender[] pelvevelRenderers;

	protected SkinnedMeshRenderer[] skinnedRenderers = null;
	
	#endregion
	
	#endregion
	#region Unity Overrides

	public virtual void Awake()
	{
		if (qteParameters.shouldScaleForQTE)
			SaveDefaultScale();
		
		Initialise();
	}

	public virtual void Initialise()
	{
		if (!Initialised)
		{
			if (stateCatalog == null)
				stateCatalog = new ActorStateCatalog();
			
			if (actions == null)
				actions = new CombatMoveList();
			
			attachedEffects = new List<ActorEffect>();
			attachedPowerups = new List<BsPowerup>();
			
			if (collider)
				actorCollider = collider;
			
			TargetableInstance = GetComponent<TargetableObject>();
			AlwaysTargetable = false;
			TargetSizeScale = 1.0f;
			
			pelvevelRenderers = gameObject.GetComponentsInChildren<PelvevelRender>(true);
			shadowCasterAdder = gameObject.GetComponent<ShadowCasterAdder>();
			distanceFadeObjects = gameObject.GetComponentsInChildren<DistanceFadeInOut>(true);
			WeaponTrails = gameObject.GetComponentsInChildren<MeleeWeaponTrail>(true);
			skinnedRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			
			if (WeaponTrails != null && WeaponTrails.Length > 0) {
				foreach (MeleeWeaponTrail weapon in WeaponTrails) {
					weapon.Emit = false;
					weapon.enabled = false;
				}
			}
			
			animators = GetComponentsInChildren<AnimationBlender>();
			curLookAngle = transform.eulerAngles.y;

			Initialised = true;
		}
	}
	
	public virtual void Start()
	{
		combatCollision = SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists ? SyberioExplicitSingletonComponent<CombatCollision>.Instance : null;
		BSUtil.AddControlledObject(gameObject);
		effectBank = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
	}
	
	public virtual void OnDestroy()
	{
		BSUtil.RemoveControlledObject (gameObject);
		foreach (ActorEffect effect in attachedEffects)
			effect.End();
		UpdateActorEffects();
	}
	
	public virtual void Update() {
		
		if (Paused)
			return;
		
		UpdateArsenal();
		stateCatalog.OnUpdate(this);
		if (controllerActive && combatCollision != null && combatCollision.enabled)
		{
			if (collisionInfo == null)
				collisionInfo = new CombatCollision.BSActorCollisionInfo(this);
			combatCollision.ReportActive(this);
		}

		UpdateActorEffects();

		if (testSpawn)
		{
			testSpawn = false;
			stateCatalog.ForceStateChange(@"spawn");
		}
	}
	
	public virtual void LateUpdate()
	{			
		if (!controllerActive || !isAlive || Paused)
			return;
		
		if (combatCollision != null)
		{
			combatCollision.OnUpdateFinished();
		}
		else
			UpdateLookAt();
	}

	private void UpdateActorEffects()
	{
		// Handle attached effects
		for (int i = attachedEffects.Count - 1; i >= 0; --i)
		{
			ActorEffect effect = attachedEffects[i];
			if (effect.Update(this))
			{
				for (int j = attachedPowerups.Count - 1; j >= 0; --j)
				{
					if (effect == attachedPowerups[j])
						attachedPowerups.RemoveAt(j);
				}
				
				effect.DetachEffect(this);
				attachedEffects.RemoveAt(i);
			}
		}
	}
	
	public virtual void OnDisable()
	{
		foreach (var trail in WeaponTrails) {
			if (trail != null)
				trail.Stop();
		}
	}
	
	public virtual void OnDrawGizmos()
	{
		if (debugDraw) {
			if (isMoving || wantsToMove) {
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(movePos, 0.1f);
				Gizmos.color = Color.green;
				Gizmos.DrawSphere(moveTarget, 0.1f);
			} else if (isDiving || wantsToDive) {
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere(divePos, 0.1f);
			}

			if (curPath != null) {
				Gizmos.color = Color.red;
				foreach (Vector3 v in curPath.corners)
					Gizmos.DrawSphere(v, 0.1f);
			}
		}
	}
	
	#endregion

	#region Public Methods

	public virtual void UpdateLookAt()
	{
		if (faceTarget && hasTarget && curTarget != null) { 
			RotateTowards(curTarget.transform.position);
		} else
			SetLookAngle(curLookAngle);
	}
	
	public virtual void UpdateTarget()
	{
		// check if current target is valid
		if (curTarget != null && !wantsToChangeTarget) {
			if (!curTarget.IsValidTarget || !curTarget.gameObject.active) {
				wantsToChangeTarget = true;
				wantsToAttack = false;
				nextTarget = null;
			}
		}
		
		if (wantsToChangeTarget && canChangeTarget) {
			TargetableObject tempTarget = curTarget;
			
			curTarget = nextTarget;
			nextTarget = null;
			wantsToChangeTarget = false;
			hasTarget = curTarget != null;
			
			if (curTarget != tempTarget) {
				if (EnemyChanged != null)
					EnemyChanged();
			}	
		}
	}

	public virtual void RotateTowards(Vector3 target)
	{
		Vector3 realTarget = new Vector3(target.x, transform.position.y, target.z);
		Vector3 dir = realTarget - transform.position;
		float angle = Vector3.Angle(dir, transform.forward);
		float sign = Vector3.Dot(transform.right, dir);
		float max = Time.deltaTime * turnSpeed;
		
		if (angle > max)
			angle = max;
		
		if (sign < 0)
			angle *= -1;
		
		transform.Rotate(Vector3.up * angle, Space.World);
		curLookAngle = transform.eulerAngles.y;
	}
	
	public virtual void RotateTo(Vector3 target)
	{
		Vector3 realTarget = new Vector3(target.x, transform.position.y, target.z);
		Vector3 dir = realTarget - transform.position;
		float angle = Vector3.Angle(dir, transform.forward);
		float sign = Vector3.Dot(transform.right, dir);
		
		if (sign < 0)
			angle *= -1;
		
		transform.Rotate(Vector3.up * angle, Space.World);
		curLookAngle = transform.eulerAngles.y;
	}
	
	public virtual void Rotate(float lookDelta)
	{
		transform.Rotate(Vector3.up * lookDelta, Space.World);
		curLookAngle = transform.eulerAngles.y;
	}

	public virtual void SetLookAngle(float lookAngle)
	{
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, lookAngle, transform.eulerAngles.z);
		curLookAngle = transform.eulerAngles.y;
	}
	
	public virtual void WalkTo(Vector3 moveTo, bool doSweptCheck = true, bool strafe = false)
	{
		if (doSweptCheck && combatCollision != null)
		{
#if UNITY_ANDROID || UNITY_IPHONE
			moveTo = combatCollision.ClampMobileActorMoveVector(this, transform.position, moveTo, true, false, true);
#else   // UNITY_ANDROID || UNITY_IPHONE
			moveTo = combatCollision.ClampActorMoveVector(this, transform.position, moveTo, true, false, true);
#endif  // UNITY_ANDROID || UNITY_IPHONE
			doingSweptMovePosCheck = true;
		}
		else
			doingSweptMovePosCheck = false;

		curPath = null;
		
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.WalkTo(this, moveTo, strafe);
	}
	
	public virtual void RunTo(Vector3 moveTo, bool doSweptCheck = true, bool strafe = false)
	{
		if (doSweptCheck && combatCollision != null)
		{
#if UNITY_ANDROID || UNITY_IPHONE
			moveTo = combatCollision.ClampMobileActorMoveVector(this, transform.position, moveTo, true, false, true);
#else   // UNITY_ANDROID || UNITY_IPHONE
			moveTo = combatCollision.ClampActorMoveVector(this, transform.position, moveTo, true, false, true);
#endif  // UNITY_ANDROID || UNITY_IPHONE
			doingSweptMovePosCheck = true;
		}
		else
			doingSweptMovePosCheck = false;

		curPath = null;
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.RunTo(this, moveTo, strafe);
	}
	
	public virtual void UpdateMoveTarget(Vector3 moveTo)
	{
		moveTarget = moveTo;
		if (!doNavMesh) {
			movePos = moveTarget;
			return;
		}

		// Don't recalculate the path until we reach the previously calculated position
		Vector3 actorPos = transform.position;
		if (curPath != null && curPath.corners.Length > 2) {
			Vector3 dist = actorPos - movePos;
			if (dist.magnitude < footprintRadius) {
				actorPos = curPath.corners[2];
				curPath = null;
			} else if (isMoving) {
				// Also don't recalculate the path if the new position isn't well outside the last sampled-to position
				if ((moveTo - moveTarget).magnitude < footprintRadius * footprintMoveStartPercent) {
					return;
				}
			}
		}

		// Calculate the path
		if (curPath == null) {
			// Calculate the path
			UnityEngine.NavMeshPath nextPath = new UnityEngine.NavMeshPath();
			UnityEngine.NavMeshHit hit = new UnityEngine.NavMeshHit();
			if (UnityEngine.NavMesh.SamplePosition(actorPos, out hit, 60.0f, -1)) {
				if (!UnityEngine.NavMesh.CalculatePath(hit.position, moveTo, -1, nextPath)) {
					// Sample the target position
					UnityEngine.NavMeshHit targetHit = new UnityEngine.NavMeshHit();
					if (UnityEngine.NavMesh.SamplePosition(moveTarget, out targetHit, 60.0f, -1)) {
						UnityEngine.NavMesh.CalculatePath(hit.position, targetHit.position, -1, nextPath);
					}
				}
			}

			curPath = nextPath;
		}
		
		// Update the movement vector to match the path
		if (curPath.corners.Length > 1) {
			movePos = curPath.corners[1];
			moveTarget = curPath.corners[curPath.corners.Length - 1]; // We'll hold the final target on the last corner, even if we're using a sampled target
		} else if (curPath.corners.Length > 0) {
			movePos = curPath.corners[0];
			moveTarget = curPath.corners[curPath.corners.Length - 1]; // We'll hold the final target on the last corner, even if we're using a sampled target
		} else {
			movePos = moveTarget;
			curPath = null;
		}
	}
	
	public virtual void StopMoving()
	{
		curPath = null;
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.StopMoving(this);
	}
	
	public virtual void DiveTo(Vector3 diveTo, bool exact = false)
	{
		if (stateCatalog != null && stateCatalog.curState != null) {
			fixedDive = exact;
			stateCatalog.curState.DiveTo(this, diveTo);
		}
	}
	
	public virtual bool SetTarget(TargetableObject obj)
	{
		bool result = false;
		if (stateCatalog != null && stateCatalog.curState != null) {
			stateCatalog.curState.SetTarget(this, obj);
			result = true;
		}
		return result;
	}
	
	public virtual void AttackTarget(TargetableObject obj, Vector2 attackAngle, string attackStyle)
	{
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.AttackTarget(this, obj, attackAngle, attackStyle);
	}
	
	public virtual float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable = false)
	{
		if (stateCatalog != null && stateCatalog.curState != null) {
			float damage = stateCatalog.curState.TakeDamage(this, source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
			if (damageDelegate != null)
				damageDelegate(this, damage, damageType);
			return damage;
		}
		return 0.0f;
	}

	public virtual DamageDirection GetDamageDirection(string moveName)
	{
		DamageDirection dir;
		if (!moveDamageDirections.TryGetValue(moveName, out dir))
			return DamageDirection.Neutral;

		return dir;
	}

	public virtual string GetDeathMove()
	{
		string currentDeathMove = "dead";

		if (deathMoves.Count < 1 || lastDamageSource == null || lastDamageStyle == null || lastDamageStyle == string.Empty)
			return currentDeathMove;

		ActorController actorController = lastDamageSource.GetComponent<ActorController>();
		if (actorController == null)
			return currentDeathMove;

		DamageDirection dir = actorController.GetDamageDirection(this.lastDamageStyle);

		List<string> moveCandidates = new List<string>();
		foreach (DeathMove dm in deathMoves)
		{
			if (dm.Direction == dir)
				moveCandidates.Add(dm.Move);
		}

		if (moveCandidates.Count < 1)
			return currentDeathMove;

		int index = UnityEngine.Random.Range(0, moveCandidates.Count);
		return moveCandidates[index];
	}

	public virtual float ApplyDamageDealtModifiers(float damage, GameObject target, DamageType damageType)
	{
		// Handle attached effects
		for (int i = attachedEffects.Count - 1; i >= 0; --i)
		{
			damage = attachedEffects[i].DealDamage (this, damage, damageType, target);
		}
		
		return damage;
	}
	
	public virtual float ApplyDamageTakenModifiers(float damage, GameObject source, DamageType damageType)
	{
		// Handle attached effects
		for (int i = attachedEffects.Count - 1; i >= 0; --i)
		{
			damage = attachedEffects[i].TakeDamage (this, damage, damageType, source);
		}
		
		return damage;
	}
	
	public virtual float OnDealingDamage(ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		if (stateCatalog != null && stateCatalog.curState != null)
			dmg = stateCatalog.curState.OnDealingDamage(this, target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
		
		return dmg;
	}
	
	public virtual void OnDealtDamage(ActorController target, float dmg, int dmgLevel, float stunTime, string damageEffect, float staggerDistance, DamageType damageType)
	{
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.OnDealtDamage(this, target, dmg, dmgLevel, stunTime, damageEffect, staggerDistance, damageType);
	}
	
	public virtual void RegisterAttacker(ActorController attacker)
	{
		if (attackers.IndexOf(attacker) == -1)
			attackers.Add(attacker);
	}
	
	public virtual bool IsAttackerRegistered(ActorController attacker)
	{
		return (attackers.IndexOf(attacker) != -1);
	}
	
	public virtual void UnregisterAttacker(ActorController attacker)
	{
		int index = attackers.IndexOf(attacker);
		if (index >= 0)
			attackers.RemoveAt(index);
	}
	
	public virtual void UpdateArsenal()
	{
		if (equipmentArsenal == null || equipmentArsenal.Items == null) {
			return;
		}

		if (equippedItems == null) {
			equippedItems = equipmentArsenal.GenerateSlotDictionary();
			OnEquippedItemsInitialized();
		}
		
		if (!arsenalInitialized)
			InitializeArsenal();
	}

	public SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> GetEquippedItems()
	{
		return equippedItems;
	}

	protected virtual void OnEquippedItemsInitialized()
	{
		// Overridables.
	}
	
	protected virtual void InitializeArsenal()
	{
		// equip default weapon
		if (equippedItems == null) {
			return;
		}

		var items = new List<BsEquipmentItems>(equippedItems.Values);
		foreach (BsEquipmentItems itemType in items)
		{
			if (itemType != BsEquipmentItems.None)
				equipmentArsenal.EquipItem(itemType, this);
		}
		
		arsenalInitialized = true;
	}

	public virtual bool CanEquip(EquipmentItemData eItemData)
	{
		return true;
	}
	
	public virtual void OnEquip(EquipmentItem eItem)
	{
		if (equippedItems != null && eItem.ItemData != null && eItem.ItemData.IsValid) {
			equippedItems[eItem.ItemData.Slot] = eItem.EquipmentType;
		}
		
		if (OnEquipmentChanged != null)
			OnEquipmentChanged(eItem);
	}
	
	public virtual bool IsEquipped(EquipmentItem eItem)
	{
		if (equippedItems == null || eItem.ItemData == null || !eItem.ItemData.IsValid) {
			return false;
		}		

		return equippedItems[eItem.ItemData.Slot] == eItem.EquipmentType;
	}

	public virtual void Reset()
	{
		ResetScale();
		ResetInputFlags();
		
		CurHealth = MaxHealth;
		
		if (collisionInfo != null)
			collisionInfo.Reset();

		Update();
		
		ClearAllEffects();

		if (skinnedRenderers != null) {
			foreach (var renderer in skinnedRenderers)
			{
				renderer.updateWhenOffscreen = false;
			}
		}

		canMove = true;
		canDive = true;
		canAttack = true;
		canTakeDamage = true;
		faceTarget = true;
		canBlock = true;
		canChangeTarget = true;
		minDamageReactLevel = defaultMinDamageReactLevel;
		isValidTarget = true;
		isMoving = false;
		isAttacking = false;
		isDiving = false;
		isTakingDamage = false;
		curTarget = null;
		nextTarget = null;
	}
	
	public virtual void ResetInputFlags()
	{
		if (stateCatalog != null && stateCatalog.curState != null)
			stateCatalog.curState.ResetInputFlags(this);
	}

	public virtual void PlayIdleAnim()
	{
		foreach (AnimationBlender anim in animators) {
    		anim.Play(idleAnim, 1.0f, 0.0f, 0.0f, true);
		}
	}
	
	public virtual void PlayAnim(string anim, float time = 1.0f, float startOffset = 0.0f, float endOffset = 0.0f, bool loopAnim = false)
	{
		foreach (AnimationBlender a in animators) {
			a.Play(anim, time, startOffset, endOffset, loopAnim);
		}
	}

	public virtual void CrossFadeAnim(string anim, float speed = 1.0f, float startOffset = 0.0f, float endOffset = 0.0f, bool loopAnim = false, float blendTime = 0.12f, bool stopBlend = false, bool blendToSelf = true)
	{
		foreach (AnimationBlender a in animators) {
			a.BlendTo(anim, speed, startOffset, endOffset, loopAnim, blendTime, stopBlend, blendToSelf, AnimationBlendCurve.SCurve);
		}
	}

	public virtual void CrossFadeAnim(string anim, float speed, float startOffset, float endOffset, bool loopAnim, float blendTime, bool stopBlend, bool blendToSelf, AnimationBlendCurve blendCurve)
	{
		foreach (AnimationBlender a in animators) {
			a.BlendTo(anim, speed, startOffset, endOffset, loopAnim, blendTime, stopBlend, blendToSelf, blendCurve);
		}
	}
	
	public virtual void HideVisibleMeshes()
	{
		ShowHiddenMeshes();
		
		Renderer[] renders = gameObject.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renders.Length; i++) {
			if (renders[i].enabled) {
				hiddenMeshes.Add(renders[i]);
				renders[i].enabled = false;
			}
		}
	}
	
	public virtual void ShowHiddenMeshes()
	{
		foreach (Renderer rend in hiddenMeshes)
			rend.enabled = true;
		
		hiddenMeshes.Clear();
	}
	
	public void StartActionMove(string moveName)
	{
		Debug.Log(moveName);
		actions.StartMove(this, moveName);	
	}

	public string GetCurrentMoveName()
	{
		if (actions.curMove == null)
			return null;
		return actions.curMove.moveName;
	}

	public bool UpdateMove()
	{
		return actions.UpdateMove(this);
	}
	
	public virtual void OnMoveTransition(string moveName, bool isCombo)
	{
	}
	
	public virtual bool OnMoveDamageCancel(CombatMove curMove)
	{
		return true;
	}

	#region Effect Handling
	
	public bool AttachNewEffect(ActorEffect effect)
	{
		if (effect.AttachEffect(this)) {
			attachedEffects.Add(effect);
			BsPowerup powerup = effect as BsPowerup;
			if (powerup != null)
				attachedPowerups.Add(powerup);
			return true;
		}
		
		return false;
	}

	public bool HasAttachedEffect(System.Type effectType)
	{
		for(int i = 0; i < attachedPowerups.Count; ++i)
		{
			if (attachedPowerups[i].GetType() == effectType)
				return true;
		}
		
		return false;
	}

	public void ClearAllEffects()
	{
		foreach (ActorEffect effect in attachedEffects)
			effect.End();
	}

	#endregion

	#region Particle Support

	// Emit particles from this controller
	public virtual void EmitParticles(string effectName, Vector3 orientation, bool fromCenter = true)
	{
		if (effectBank != null && !string.IsNullOrEmpty(effectName)) {
			Vector3 pos = transform.position;
			
			// Get the settings from the actor collider
			float radius = 0.2f;
			float y = 0.5f;
			
			if (actorCollider && actorCollider is CapsuleCollider) {
				radius = ((CapsuleCollider)actorCollider).radius * 0.8f;
				y = actorCollider.bounds.center.y - transform.position.y + (((CapsuleCollider)actorCollider).height * 0.25f);
			}
			
			// Place point at center
			pos.y += y;
			
			if (!fromCenter)
				pos += orientation * radius;

			Quaternion lookDir = Quaternion.LookRotation(orientation);
			if (!effectBank.EmitParticles(effectName, pos, lookDir, true))
				effectBank.EmitCustom(effectName, pos, lookDir);
		}
	}

	#endregion

	public virtual void OnStopMoving()
	{
	}

	public float GetCollisionRadius()
	{
		return collisionRadius;
	}
	
	public float GetCollisionHeight()
	{
		return collisionHeight;
	}
	
	public int GetCollisionPriority()
	{
		return collisionPriority;
	}
	
	public Transform GetTransform()
	{
		return transform;
	}
	
	public CombatCollision.BSActorCollisionInfo GetCollisionInfo()
	{
		return collisionInfo;
	}
	
	public bool IsCamera()
	{
		return false;
	}
	
	public string Name
	{
		get { return name; }
	}

	private void SaveDefaultScale()
	{
		if (qteParameters.shouldScaleForQTE) {
			if (qteParameters.meshToScale != null) {
				qteParameters.DefaultScale = qteParameters.meshToScale.transform.localScale;
			} else {
				 
				Debug.LogError("For this prefab \"shouldScale\" is true, but no mesh is specified for the scaling");
			}	
		}
	}

	public void ResetScale()
	{
		if (qteParameters.shouldScaleForQTE) {
			if (qteParameters.meshToScale != null) {
				qteParameters.meshToScale.transform.localScale = qteParameters.DefaultScale;
			} else {
			
				Debug.LogError("For this prefab \"shouldScale\" is true, but no mesh is specified for the scaling");
			}	
		}
	}

	public void SetActive (bool active, bool setWorldData)
	{
		isActive = active;
		gameObject.SetActiveRecursively (active);

		if (!active)
		{
			actions.EndMove(this);
		}

		if (setWorldData)
		{
			if (active)
			{
				if(shadowCasterAdder != null)
				{
					shadowCasterAdder.AddShadowCasters();
				}
				if(distanceFadeObjects != null)
				{
					for(int i = 0; i < distanceFadeObjects.Length; i++)
					{
						DistanceFadeManager.AddDynamicObject(distanceFadeObjects[i]);
    	    		}
				}
				pelvevelRenderers = gameObject.GetComponentsInChildren<PelvevelRender>();
				if(pelvevelRenderers != null)
				{
					for(int i = 0; i<pelvevelRenderers.Length; i++)
						pelvevelRenderers[i].enabled = true;
				}
			}
			else
			{
				if(shadowCasterAdder != null)
				{
					shadowCasterAdder.RemoveShadowCasters();
				}
				if(distanceFadeObjects != null)
				{
					for(int i = 0; i < distanceFadeObjects.Length; i++)
    	    		{
						DistanceFadeManager.RemoveDynamicObject(distanceFadeObjects[i]);
    	    		}
				}
				pelvevelRenderers = gameObject.GetComponentsInChildren<PelvevelRender>();
				if(pelvevelRenderers != null)
				{
					for(int i = 0; i<pelvevelRenderers.Length; i++)
						pelvevelRenderers[i].enabled = false;
				}
			}
		}
	}

	public DistanceFadeInOut[] GetFadeComponents()
	{
		return distanceFadeObjects;
	}

	public virtual void CollectBlueStar()
	{

	}

	public virtual float TargetSizeScale { get; set; }
	
	public Vector3 StunStarOffset = new Vector3(0.0f, 0.0f, 0.4f);
	
	public float BlueStarOffset = 0.4f;

	#region Delegate Methods

	public void AddDamageDelegate(DamageDelegate del)
	{
		damageDelegate += del;
	}

	public void RemoveDamageDelegate(DamageDelegate del)
	{
		damageDelegate -= del;
	}

	#endregion
	#endregion
	#region Abstract/Virtual Methods

	public abstract ControllerType GetControllerType();

	public delegate void DamageDelegate(ActorController actor, float damage, DamageType damageType);

	#endregion
}
