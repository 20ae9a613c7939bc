/*
 * Base enemy brain component. Awake caches the EnemyController, registers the neutral, aggressive,
 * defensive and taunt states by name, and subscribes to damage. Update does per-frame bookkeeping:
 * resetting the ranged hit streak, decaying accumulated damage, computing facing projections and
 * checking for live allies. On a throttled interval it calls AIUpdate. AIUpdate ticks the current
 * AIState, performs transitions through DoStateChange and periodically probes free space in four
 * directions. A state requests a change by returning true from OnUpdate, with desiredState naming
 * the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EnemyController))]
[RequireComponent(typeof(CapsuleCollider))]
public class EnemyAI : MonoBehaviour
{
    /// <summary>
    /// End of the TimedDisable window, read by TimedDeactivation.
    /// </summary>
    protected float activationTime;

    public float defensiveLeapChance;
    public bool LeapCircle;
    public int simultaneousAttackLimit;
    /// <summary>
    /// Counts consecutive hits of a ranged damage type with positive damage. A hit of any other
    /// type resets it, as does retaliateLeapTimeout seconds without damage.
    /// </summary>
    public int consecutiveRangedAttacksSustained;
    /// <summary>
    /// Grows by every hit's damage in OnDamage and decays over time in Update; the ranged states
    /// compare it with damageAngryThreshold.
    /// </summary>
    public float accumulatedDamage;
    public LayerMask collisionLayer;
    /// <summary>
    /// Offsets from the actor's ground-level position to the clamped reachable point up to 10 units
    /// away in each local direction, refreshed every proximityDetectInterval seconds in AIUpdate.
    /// </summary>
    public Vector3 leftSpaceVector;
    public Vector3 rightSpaceVector;
    public Vector3 backSpaceVector;
    public Vector3 frontSpaceVector;
    /// <summary>
    /// Dot of the two forward vectors: 1 when both face the same way, -1 when facing each other.
    /// TargetForwardProject is 1 when the target is straight ahead. Both are 0 without a target.
    /// </summary>
    public float TargetFacingProjection;
    public float TargetForwardProject;

    #region Public Properties

    /// <summary>
    /// True until activationTime; while it holds, Update does nothing unless doesTaunt is set.
    /// </summary>
    public bool TimedDeactivation { get { return Time.time < activationTime; } }

    #endregion

    #region State Machine Vars

    public bool isActive = true;
    public float lookDetectionRange = 5f;
    public float lookDetectionAngle = 90f;
    public float proximityDetectionRange = 2.5f;
    public float loseTargetRange = 8f;
    /// <summary>
    /// Defensive state related values
    /// </summary>
    public float defensiveHealthPercentMax = 0.4f;
    public float defensiveHealthPercentMin = 0.25f;
    public float defensiveStateChangeMaxChance = 0.8f;
    public float defensiveStateChangeTimeout = 5f;
    public float defensiveStateChangeVariance = 4f;
    public float defensiveLashTime = 2.5f;
    public float defensiveStateStickiness = 0.05f;
    public string defensiveLashAttack = "leap";
    /// <summary>
    /// Neutral related variables
    /// </summary>
    public AIState curState;
    public string prevStateName;
    public string curStateName;
    public string nextStateName;
    public bool avoidOverlap = true;
    public float overlapAdjustDistance = 2f;
    public float overlapAdjustDistanceVariance = 0.5f;
    public bool wanderWhenNeutral = true;
    public float wanderTimeout = 3.5f;
    public float wanderTimeoutVariance = 2f;
    public float wanderDist = 3.25f;
    public float wanderDistVariance = 0.25f;
    /// <summary>
    /// Aggressive state related values
    /// </summary>
    public bool lurkWhenAggressive = true;
    public float attackDistance = 2.5f;
    public float circleDistance = 3.5f;
    public float circleMinMove = 1.5f;
    public float circleMoveTimeout = 2f;
    public float circleMoveTimeoutVariance = 1.5f;
    public float LeapCircleChance = 0.5f;
    public float LeapCircleTimeout = 1.5f;
    public float LeapCircleConsecutiveTime = 2f;
    public int LeapCircleMaxConsecutiveJumps = 3;

    public bool isAlone;
    public float seekOpeningTimeout = 1.5f;
    public float seekOpeningTimeoutVariance = 0.5f;
    public float respectsPlayerChance = 0.5f;
    public float retaliateLeapMaxDistance = 8f;
    public float retaliateLeapTimeout = 3f;
    public string retaliateLeapMove = "leap";
    public string retaliateNearMove = "combo";
    public int aggressiveRetaliateAttackThreshold = 7;
    public int defensiveRetaliateAttackThreshold = 5;
    public int neutralRetaliateAttackThreshold = 5;
    public float playerBehindAttackSkip = 1f;
    public float accumulatedDamageDecaySpeedMin = .1f;
    public float accumulatedDamageDecaySpeedMax = 5f;
    public float accumulatedDamageDecayMinTime = .75f;
    public float accumulatedDamageDecayMaxTime = 3f;
    public float defensiveCrampedLashThreshold = 8f;
    // character's position relative to the player, with front/back/strafes for placeholding
    public float RearThreshold = .6f;
    public float FrontThreshold = -.6f;
    public float RearAggressiveSwitchChance = 0.5f;
    public float RearAggressiveAttackChance = .5f;
    public float FrontAggressiveAttackDissuasion = .1f;
    /// <summary>
    /// Retreat state related values
    /// </summary>
    public bool backWhenDefensive = true;
    public float backDistance = 5.5f;
    public float backMinMove = 1.5f;
    public float backTimeout = 3.5f;
    public float backTimeoutVariance = 0.5f;
    // these two control the duration of an AI's movement that aren't specifically for backing up
    // these values are used by violator to get out of its defensive state and attack the player
    // again if it's been thrown too close but not too close to attack again
    public float returnToAggressiveTimeout = 8f;
    public float returnToAggressiveTimeoutVariance = 3f;

    // charactersheet difficulty/categorization
    public string aiDifficulty;

    #region Behavior Refactor

    public bool debugLogStateTransitions;
    /// <summary>
    /// Maps stateName to AIState. Because AddState replaces an entry with the same name, a state
    /// registered later overrides an earlier one.
    /// </summary>
    public Hashtable states = new Hashtable();
    public string defaultStateName = "neutral";
    public bool freeAttack = false;
    public string attackStyle = "default";
    public float proximityDetectInterval = 0.5f;

    #endregion

    private float lastProximityDetectTime;

    #endregion

    #region Taunt related vars

    public bool doesTaunt = false;
    [HideInInspector]
    public float lastTauntTime = 0;
    public string currentTauntMove = "taunt";
    public float tauntInterval = 10f;
    #endregion

    #region WaitTaunting Related Vars
    public bool tauntsWhileNeutral;
    public float neutralTauntChance = 0.6f;
    public float neutralTauntInterval = 1f;
    public float neutralTauntVariance = 10f;

    public string[] neutralTauntMoves;

    #endregion
    #region Debug stuff
    public bool DumbDebugAI = false;
    #endregion

    #region AI Update

    public EnemyController ctrl;
    public PlayerController playerCtrl;
    public TargetableObject playerTarget;
    /// <summary>
    /// Countdown to the next AIUpdate, decreased in Update.
    /// </summary>
    protected float timeToNextUpdate;

    public virtual void Awake()
    {
        ctrl = GetComponent<EnemyController>();
        // The controller is initialised before states are added and before the damage delegate is
        // attached.
        ctrl.Initialise();

        AddState(new AISNeutral());
        AddState(new AISAggressive());
        AddState(new AISDefensive());
        AddState(new AISTaunt());

        // With no current state, the first AIUpdate calls DoStateChange, which enters this default
        // state.
        nextStateName = defaultStateName;

        ctrl.AddDamageDelegate(OnDamage);
    }

    public virtual void OnEnable()
    {
    }

    public virtual void TimedDisable(float duration)
    {
        // Until Time.time reaches activationTime, Update returns early, except for taunting
        // enemies.
        activationTime = Time.time + duration;
    }

    protected virtual void AIUpdate()
    {
        if (playerCtrl == null)
        {
            playerCtrl = PlayerController.Instance;
            playerTarget = playerCtrl.GetComponent<TargetableObject>();
        }

        // Defaults to true, so with no current state, or with DumbDebugAI set, a state change is
        // attempted on every AI tick without updating the state.
        bool bDoStateChange = true;

        if (curState != null && !DumbDebugAI)
        {
            bDoStateChange = curState.OnUpdate(this);
        }

        if (bDoStateChange)
        {
            DoStateChange();
        }

        Vector3 actorPos = ctrl.transform.position;
        Vector3 rayPos = actorPos;
        rayPos.y += ctrl.collisionHeight;
        CombatCollision combatCollision = SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists ? SyberioExplicitSingletonComponent<CombatCollision>.Instance : null;

        // The probes run at most once per proximityDetectInterval; the timestamp advances even
        // when no CombatCollision exists.
        if (lastProximityDetectTime + proximityDetectInterval <= Time.time)
        {
            if (combatCollision != null)
            {
                // down the probe vectors for each direction
                Vector3 raypos = ctrl.transform.position;
                // Rays are cast just above the ground rather than from the actor's own height.
                raypos.y = 0.01f;
                RaycastHit rayhit;
                float vectorLength = 10.0f;

                // left ray
                if (Physics.Raycast(raypos, ctrl.transform.TransformDirection(Vector3.left), out rayhit, vectorLength, combatCollision.collisionLayer))
                {
                    vectorLength = rayhit.distance;
                }
                this.leftSpaceVector = combatCollision.ClampActorMoveVector(ctrl, raypos, ctrl.transform.TransformPoint(Vector3.left * vectorLength), true, true) - raypos;

                // right ray
                if (Physics.Raycast(raypos, ctrl.transform.TransformDirection(Vector3.right), out rayhit, 10.0f, combatCollision.collisionLayer))
                {
                    vectorLength = rayhit.distance;
                }
                else
                {
                    vectorLength = 10.0f;
                }
                this.rightSpaceVector = combatCollision.ClampActorMoveVector(ctrl, raypos, ctrl.transform.TransformPoint(Vector3.right * vectorLength), true, true) - raypos;

                // front ray
                if (Physics.Raycast(raypos, ctrl.transform.TransformDirection(Vector3.forward), out rayhit, 10.0f, combatCollision.collisionLayer))
                {
                    vectorLength = rayhit.distance;
                }
                else
                {
                    vectorLength = 10.0f;
                }
                this.frontSpaceVector = combatCollision.ClampActorMoveVector(ctrl, raypos, ctrl.transform.TransformPoint(Vector3.forward * vectorLength), true, true) - raypos;

                // back ray
                if (Physics.Raycast(raypos, ctrl.transform.TransformDirection(Vector3.back), out rayhit, 10.0f, combatCollision.collisionLayer))
                {
                    vectorLength = rayhit.distance;
                }
                else
                {
                    vectorLength = 10.0f;
                }
                this.backSpaceVector = combatCollision.ClampActorMoveVector(ctrl, raypos, ctrl.transform.TransformPoint(Vector3.back * vectorLength), true, true) - raypos;
            }

            lastProximityDetectTime = Time.time;
        }
    }

    #endregion

    #region Monobehavior Core funcs

    public void Update()
    {
        if (!isActive || !ctrl.isAlive || ctrl.Paused || !ctrl.controllerActive || (TimedDeactivation && !doesTaunt))
            return;

        if (playerCtrl == null)
        {
            playerCtrl = PlayerController.Instance;
            playerTarget = playerCtrl.GetComponent<TargetableObject>();
        }

        // if more than a threshold has elapsed between hits, then reset the consecutive ranged attack count
        if (Time.time > ctrl.lastDamageTime + retaliateLeapTimeout && consecutiveRangedAttacksSustained > 0)
        {
            consecutiveRangedAttacksSustained = 0;
            ctrl.wantsToBlockRetaliate = false;
        }

        // if more than a threshold has elapsed between hits, slowly remove accumulated retaliate damage
        float timeElapsinceDamage = Time.time - ctrl.lastDamageTime;
        // With the defaults, decay runs at 0.1 per second until 0.75 s after damage. At 2.25 s, p
        // = (2.25 - 0.75) / 3 = 0.5, giving a rate of 2.55. Because the divisor is the max time
        // itself, the full 5 per second is reached at 3.75 s.
        float decayTimeP = Mathf.Clamp((timeElapsinceDamage - accumulatedDamageDecayMinTime) / accumulatedDamageDecayMaxTime, 0f, 1.0f);
        float decayRate = Mathf.Lerp(accumulatedDamageDecaySpeedMin, accumulatedDamageDecaySpeedMax, decayTimeP);

        // Clamped so accumulated damage never drops below zero.
        accumulatedDamage = Mathf.Max(accumulatedDamage - (Time.deltaTime * decayRate), 0f);

        if (ctrl.hasTarget && ctrl.curTarget != null)
        {
            TargetFacingProjection = Vector3.Dot(ctrl.transform.forward.normalized, ctrl.curTarget.transform.forward.normalized);
            TargetForwardProject = Vector3.Dot(ctrl.transform.forward, (ctrl.curTarget.transform.position - ctrl.transform.position).normalized);
        }
        else
        {
            TargetFacingProjection = 0f;
            TargetForwardProject = 0f;
        }

        // Stays true unless BSUtil.controllers holds another living, active actor with the same
        // alignment.
        isAlone = true;

        for (int i = 0; i < BSUtil.controllers.Count; i++)
        {
            ActorController ac = BSUtil.controllers[i];

            if (ac == ctrl || ac.alignment != ctrl.alignment || !ac.isAlive || !ac.gameObject.active)
                continue;

            isAlone = false;

            break;
        }

        // Uses SyberioGame.RealtimeDelta rather than Time.deltaTime, then reloads the interval
        // from PlatformQualitySettings.AIUpdateInterval.
        timeToNextUpdate -= SyberioGame.RealtimeDelta;

        // The small threshold absorbs float drift from repeated subtraction.
        if (timeToNextUpdate <= 1e-05f)
        {
            timeToNextUpdate = PlatformQualitySettings.AIUpdateInterval;

            AIUpdate();
        }
    }

    #endregion

    #region Public Functions

    public virtual void AddState(AIState state)
    {
        // An existing state with the same name is removed first, so re-adding replaces rather than
        // throws.
        if (states.ContainsKey(state.stateName))
            states.Remove(state.stateName);

        states.Add(state.stateName, state);
    }

    /// <summary>
    /// Clears the current state and timers so the next Update runs AIUpdate at once and re-enters
    /// the default state.
    /// </summary>
    public virtual void Reset()
    {
        playerCtrl = null;
        isActive = true;
        accumulatedDamage = 0f;
        curState = null;
        curStateName = null;
        nextStateName = defaultStateName;
        lastProximityDetectTime = 0f;
        lastTauntTime = 0f;

        timeToNextUpdate = 0f;
    }

    #endregion

    #region DEBUG stuff
    // draws an active charcter's full variables worth of space vector rays
    void OnDrawGizmosSelected()
    {
        // Only while playing: draws each space vector as a line lifted one unit off the ground.
        if (Application.isPlaying && ctrl != null)
        {
            Vector3 raypos = ctrl.transform.position;
            Gizmos.DrawLine(ctrl.transform.position + Vector3.up, raypos + this.frontSpaceVector + Vector3.up);
            Gizmos.DrawLine(ctrl.transform.position + Vector3.up, raypos + this.leftSpaceVector + Vector3.up);
            Gizmos.DrawLine(ctrl.transform.position + Vector3.up, raypos + this.rightSpaceVector + Vector3.up);
            Gizmos.DrawLine(ctrl.transform.position + Vector3.up, raypos + this.backSpaceVector + Vector3.up);
        }
    }
    #endregion
    #region Private Functions

    protected virtual void OnDamage(ActorController actor, float damage, DamageType damageType)
    {
        // Only ranged hits with positive damage extend the streak. Zero-damage ranged hits leave
        // it as is; any other type resets it. Damage is accumulated for every type.
        if (damageType == DamageType.HeavyRanged || damageType == DamageType.LightRanged)
        {
            if (damage > 0f)
                consecutiveRangedAttacksSustained++;
        }
        else
        {
            consecutiveRangedAttacksSustained = 0;
        }

        accumulatedDamage += damage;
    }

    protected virtual void DoStateChange()
    {
        // An explicit nextStateName wins; otherwise the current state's desiredState is used.
        if (curState != null && string.IsNullOrEmpty(nextStateName) && !string.IsNullOrEmpty(curState.desiredState))
            nextStateName = curState.desiredState;

        // A null or unregistered name logs an error and falls back to the default state.
        if (nextStateName == null || !states.ContainsKey(nextStateName))
        {
            Debug.LogError("AI - INVALID STATE: '" + nextStateName + "'");
            nextStateName = defaultStateName;
        }

        if (curState != null)
        {
            // A request for the current state is dropped unless canEnterSelf is set. Since
            // nextStateName stays set after an entry, clearing it here lets a later call fall back
            // to desiredState.
            if (nextStateName == curState.stateName && !curState.canEnterSelf)
            {
                nextStateName = string.Empty;

                return;
            }

            if (debugLogStateTransitions)
            {
                Debug.Log("AI -" + curState.stateName);
            }

            // The old state is left before the new one is entered.
            curState.OnLeave(this);
            curState = null;
        }

        if (states.ContainsKey(nextStateName))
        {
            curState = states[nextStateName] as AIState;

            curState.OnEnter(this);

            if (debugLogStateTransitions)
            {
                Debug.Log("AI +" + curState.stateName);
            }
        }
    }

    #endregion
}
