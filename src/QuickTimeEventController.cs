/*
 * Singleton that runs a quick-time event between the player and one chosen enemy. Actors call
 * RegisterActor, and once both have registered they start MOVE_TO_TARGET. UpdateMoves is fed each
 * frame, and when both reach the target, OnTargetReached starts a success move for both.
 * TriggerInteraction slows time and shows the gesture HUD, and OnGesture either lets the success
 * move run or switches both actors to fail moves. When the player's success or failure move
 * completes, AllDone is set and the QTE ends. Two finished flags act as a two-actor barrier, reset
 * between phases.
 */
using System;
using UnityEngine;

public class QuickTimeEventController : SyberioExplicitSingletonComponent<QuickTimeEventController>
{
    #region MoveConstants

    /// <summary>
    /// UpdateMoves matches this name exactly. It sorts all other moves by prefix: any name starting
    /// with QTE_SUCCESS or QTE_FAILURE counts as success or failure.
    /// </summary>
    public const string MOVE_TO_TARGET = "qteMoveToTarget";

    public const string QTE_SUCCESS = "qteSuccess";
    public const string QTE_FAILURE = "qteFailure";
    public const string QTE_FAILURE_PLAYER_GENERIC = "qteFailurePlayerGeneric";
    public const string QTE_FAILURE_BARMAN_ENCOUNTER1 = "qteFailureBarmanEncounter1";
    public const string QTE_FAILURE_BARMAN_ENCOUNTER2 = "qteFailureBarmanEncounter2";
    public const string QTE_FAILURE_BARMAN_ENCOUNTER3 = "qteFailureBarmanEncounter2";
    public const string QTE_SUCCESS_BARMAN_ENCOUNTER = "qteSuccessBarmanEncounter1";
    public const string QTE_SUCCESS_BARMAN_ENCOUNTER2 = "qteSuccessBarmanEncounter2";
    public const string QTE_FAILURE_BULLY_ENCOUNTER1 = "qteFailureBullyEncounter1";
    public const string QTE_FAILURE_BULLY_ENCOUNTER2 = "qteFailureBullyEncounter2";
    public const string QTE_SUCCESS_BULLY_ENCOUNTER = "qteSuccessBullyEncounter";
    public const string QTE_SUCCESS_BULLY_ENCOUNTER2 = "qteSuccessBullyEncounter2";
    public const string QTE_FAILURE_CORRUPTED_ENCOUNTER1 = "qteFailureCorruptedEncounter1";
    public const string QTE_FAILURE_CORRUPTED_ENCOUNTER2 = "qteFailureCorruptedEncounter2";
    public const string QTE_SUCCESS_CORRUPTED_ENCOUNTER = "qteSuccessCorruptedEncounter";
    public const string QTE_SUCCESS_CORRUPTED_ENCOUNTER2 = "qteSuccessCorruptedEncounter2";
    public const string QTE_SUCCESS_CORRUPTED_ENCOUNTER3 = "qteSuccessCorruptedEncounter3";
    public const string QTE_SUCCESS_CORRUPTED_ENCOUNTER4 = "qteSuccessCorruptedEncounter4";
    public const string QTE_SUCCESS_CORRUPTED_ENCOUNTER5 = "qteSuccessCorruptedEncounter5";
    public const string QTE_FAILURE_SHERIFF_ENCOUNTER = "qteFailureSheriffEncounter";
    public const string QTE_SUCCESS_SHERIFF_ENCOUNTER = "qteSuccessSheriffEncounter";
    public const string QTE_FAILURE_ELITE_BULLY_ENCOUNTER = "qteFailureEliteBullyEncounter";
    public const string QTE_SUCCESS_ELITE_BULLY_ENCOUNTER = "qteSuccessEliteBullyEncounter";

    public const string QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER = "qteSuccessBarmanHMEncounter1";
    public const string QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER2 = "qteSuccessBarmanHMEncounter2";
    public const string QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER3 = "qteSuccessBarmanHMEncounter3";
    public const string QTE_SUCCESS_BULLY_ARENA_ENCOUNTER = "qteSuccessBullyHMEncounter1";
    public const string QTE_SUCCESS_BULLY_ARENA_ENCOUNTER2 = "qteSuccessBullyHMEncounter2";
    #endregion

    #region EnemySetup

    [Serializable]
    public class QTENodeSettings
    {
        public Transform qteNode;
        public string prescribedQTE = string.Empty;
        public bool BossEnemyOnly = false;
        public bool NotBossEnemy = false; //used for non-traditional combat(CDs)
        public EnemyController.EnemyType[] ValidEnemies = new EnemyController.EnemyType[1];
    }
    #endregion

    public float defaultHealthThresholdPercentage = 0f;
    public GameObject cameraAnimations;

    private Vector3 cameraSavedPosition;
    private Vector3 cameraSavedLookAt;
    private Quaternion cameraSavedRotation;
    public GestureShape debugSymbol;

    /// <summary>
    /// Set through SetEnemy. RegisterActor compares by reference, so only this enemy counts toward
    /// the barrier.
    /// </summary>
    public IQTEController enemy;
    [HideInInspector] public bool isQTEActive;
    [HideInInspector] public Transform lastQTECameraPos;

    private string playerFailMove  = string.Empty;
    private string enemyFailMove   = string.Empty;
    public bool qteEnabled  = true;
    private EnemyController.EnemyType enemyType;

    private delegate void AllFinishedDelgate();

    private IQTEController player;
    private bool playerMoveFinished;
    private bool enemyMoveFinished;
    private bool playerFailedGesture;
    private bool startQTEFlag = false;

    public static bool Enabled
    {
        get
        {
            return SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.qteEnabled;
        }
    }
    public static bool StartQTEFlag
    {
        get
        {
            return SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.startQTEFlag;
        }
        set
        {
            SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.startQTEFlag = value;
        }
    }
    /// <summary>
    /// Set true when the player's success or failure move completes, and cleared by ResetFlags.
    /// </summary>
    public static bool AllDone
    {
        get;set;
    }
    public static float DefaultHealthThresholdPercentage
    {
        get
        {
            // Returns -100 when no instance exists.
            return SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists ? SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.defaultHealthThresholdPercentage : -100f;
        }
    }

    public bool CanPlayerCancelMoves
    {
        // The player may cancel moves when no QTE is running, or once a failed gesture has started
        // the fail cutscene.
        get { return !isQTEActive || playerFailedGesture; }
    }

    /// <summary>
    /// Must run before the enemy registers, so the reference check matches and the type fallback in
    /// OnTargetReached uses this enemy's class.
    /// </summary>
    public void SetEnemy(EnemyController newEnemy)
    {
        enemy = newEnemy;
        enemyType = newEnemy.EnemyClass;
    }


    public void Start()
    {
        ResetFlags();
    }

    public static GameObject CameraAnimations
    {
        get
        {
            return Instance.cameraAnimations;
        }
    }

    public void RegisterActor(IQTEController ctrl)
    {
        // Each registration marks the QTE active and clears any earlier gesture failure.
        isQTEActive = true;
        playerFailedGesture = false;
        switch(ctrl.GetControllerType())
        {
            case ControllerType.Player:
                // Here the finished flags mean "registered"; the same barrier is reused later for
                // reaching the target.
                playerMoveFinished = true;
                player = ctrl;
                break;
            case ControllerType.Enemy:
                // Any other enemy that registers is force-deactivated and does not count toward
                // the barrier.
                if (ctrl == enemy)
                {
                    enemyMoveFinished = true;
                }
                else
                {
                    (ctrl as EnemyController).SetActive(false, true);
                }
                break;
            // Camera registration only marks the QTE active.
            case ControllerType.Camera:
                break;
            default:
                Debug.LogError("Controller type not handled " + ctrl.GetControllerType(),gameObject);
                break;
        }

        // Example: the player registers and sets its flag, so the check waits; the enemy registers
        // and both flags are set. The flags are cleared before the moves start so the
        // MOVE_TO_TARGET phase can set them again.
        if (HasAllFinished())
        {
            ResetFlags();
            OnAllActorsRegistered();
        }
    }

    public bool UpdateMoves(IQTEController ctrl)
    {
        // The name is read before UpdateMove, so sorting uses the move that was running when it
        // reported completion.
        string moveName = ctrl.GetCurrentMoveName();
        // Returns true only when a success, failure or unknown move completes. A finished
        // MOVE_TO_TARGET returns false.
        if (ctrl.UpdateMove() && moveName != null)
        {
            if (moveName == MOVE_TO_TARGET)
            {
                SetFinished(ctrl.GetControllerType(), OnTargetReached);
            }
            else if (moveName.StartsWith(QTE_SUCCESS))
            {
                // Only the player's completion ends the QTE. The enemy's matching completion just
                // returns true, so the end steps run once.
                if(ctrl.GetControllerType() == ControllerType.Player)
                {
                    OnSuccessComplete();
                }
                return true;
            }
            else if (moveName.StartsWith(QTE_FAILURE))
            {
                if (ctrl.GetControllerType() == ControllerType.Player)
                {
                    OnFailComplete();
                }
                return true;
            }
            else
            {
                // An unknown move name is treated as a failure.
                Debug.LogError("This move cannot be processed by QTE system " + moveName + " " + ctrl.GetControllerType());
                OnFailComplete();
                return true;
            }
        }

        return false;
    }

    private void ResetFlags()
    {
        playerMoveFinished = false;
        enemyMoveFinished = false;
        AllDone = false;
    }

    private bool HasAllFinished()
    {
        return playerMoveFinished && enemyMoveFinished;
    }

    /// <summary>
    /// The callback runs only when the second actor reports in, and the flags are reset after it.
    /// </summary>
    private void SetFinished(ControllerType type, AllFinishedDelgate onAllFinished)
    {
        switch(type)
        {
            case ControllerType.Player:
                playerMoveFinished = true;
                break;
            case ControllerType.Enemy:
                enemyMoveFinished = true;
                break;
            default:
                Debug.LogError("Controller type not handled " + type, gameObject);
                break;
        }

        if (HasAllFinished())
        {
            onAllFinished();
            ResetFlags();
        }
    }

    private void OnAllActorsRegistered()
    {
        player.StartActionMove(MOVE_TO_TARGET);
        EnemyController enemControl = enemy as EnemyController;

        if (enemControl != null)
        {
            // Enemy AI stays off during the QTE. OnGesture turns it back on after a failed
            // gesture.
            enemControl.CurrentAI.enabled = false;
            if (enemControl.currentCombatController != null)
            {
                enemControl.currentCombatController.PrepareQTE(enemControl);
            }
        }
        

        enemy.StartActionMove(MOVE_TO_TARGET);
        StartQTEFlag = false;
    }

    private void PlayFailCutScene()
    {
        player.StartActionMove(playerFailMove);
        enemy.StartActionMove(enemyFailMove);
        // This makes CanPlayerCancelMoves true while the fail moves play.
        playerFailedGesture = true;
    }

    private void OnTargetReached()
    {
        string targetMove = null;
        EnemyController enemController = enemy as EnemyController;
        if (enemController != null)
        {
            if(enemController.currentCombatController != null)
            {
                // A prescribed QTE from the enemy's combat controller wins. Only a null or empty
                // one falls back to the choice by enemy type.
                targetMove = enemController.currentCombatController.GetPrescribedQTE();
            }
            enemController.ClearAllEffects();
        }
        if(string.IsNullOrEmpty(targetMove))
        {
            switch (enemyType)
            {
                case EnemyController.EnemyType.Barman:
                    targetMove = QTE_SUCCESS_BARMAN_ENCOUNTER;
                    break;
                case EnemyController.EnemyType.EliteBarman:
                    targetMove = QTE_SUCCESS_BARMAN_ENCOUNTER2;
                    break;
                case EnemyController.EnemyType.Corrupted:
                case EnemyController.EnemyType.EliteCorrupted:
                    // Integer Random.Range(0, 5) gives 0 to 4. A 0 takes the default branch, so
                    // each of the five moves has a 1 in 5 chance.
                    switch (UnityEngine.Random.Range(0,5))
                    {
                        case 1:
                            targetMove = QTE_SUCCESS_CORRUPTED_ENCOUNTER2;
                            break;
                        case 2:
                            targetMove = QTE_SUCCESS_CORRUPTED_ENCOUNTER3;
                            break;
                        case 3:
                            targetMove = QTE_SUCCESS_CORRUPTED_ENCOUNTER4;
                            break;
                        case 4:
                            targetMove = QTE_SUCCESS_CORRUPTED_ENCOUNTER5;
                            break;
                        default:
                            targetMove = QTE_SUCCESS_CORRUPTED_ENCOUNTER;
                            break;
                    }
                    break;
                case EnemyController.EnemyType.Bully:
					// Gives 0 or 1, so each bully move has an even chance.
					int result =  UnityEngine.Random.Range(0,2);
                    if(result == 1)
					{
						targetMove = 	QTE_SUCCESS_BULLY_ENCOUNTER2;
					}else
					{
						targetMove = 	QTE_SUCCESS_BULLY_ENCOUNTER;
					}
					break;
                case EnemyController.EnemyType.EliteBully:
                    targetMove = QTE_SUCCESS_ELITE_BULLY_ENCOUNTER;
                    break;
                case EnemyController.EnemyType.Sheriff:
                    targetMove = QTE_SUCCESS_SHERIFF_ENCOUNTER;
                    break;
                default:
                    Debug.LogError("A QTE event has been activated for an enemy type that does not support it. PlayFailCutScene fior enemy type " + enemyType.ToString());
                    // With no move, neither actor starts a success move, though the HUD is still
                    // cleared below.
                    targetMove = null;
                    break;
            }
        }

        if (targetMove != null)
        {
            player.StartActionMove(targetMove);
            enemy.StartActionMove(targetMove);
        }

        //cancel health bars if not already gone
        if (BsHUD.InstanceExists)
        {
            BsHUD.Instance.SetState(BsHUD.HUDState.None);

            if (BsHUD.Instance.pauseBtn != null)
            {
                BsHUD.Instance.pauseBtn.HidePause();
            }
        }
    }

    private void OnInteractionFail()
    {
        // Every ending path passes a scale of 1 with zero durations, replacing the slow-down set
        // by TriggerInteraction.
        BsSceneController.Instance.SlowMo.Set(1f, 0f, 0f, 0f);

        PlayFailCutScene();
    }

    private void OnInteractionSuccess()
    {
        BsSceneController.Instance.SlowMo.Set(1f, 0f, 0f, 0f );

        // Success hides only the gesture HUD. The combat HUD comes back later, in
        // OnSuccessComplete, when the player's success move ends.
        HideHUD(false, false);
    }
    
    //called when the slowmo ends and regular play resumes
    private void OnFailComplete()
    {
        BsSceneController.Instance.SlowMo.Set(1f, 0f, 0f, 0f);

        AllDone = true;
        isQTEActive = false;


        // failed plays the HUD's Fail before hiding it, and the combat HUD is shown again.
        HideHUD(true, true);
    }

    private void OnSuccessComplete()
    {
		
        BsSceneController.Instance.SlowMo.Set(1f, 0f, 0f, 0f );
        
        AllDone = true;
        isQTEActive = false;

        HideHUD(false, true);

        // A completed success fills the player's streak meter.
        if (PlayerController.InstanceExists)
            PlayerController.Instance.StreakMeter = PlayerController.Instance.streakMeterMax;
		BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("QTESuccess");
		
		
        //Update tutorial metrics
        if (BSPlayerStats.InstanceExists)
            BSPlayerStats.Instance.TutorialState.QuicktimeEventsSucceeded++;

        EnemyController enem = enemy as EnemyController;
        if (enem != null)
        {
            if (enem.awardFragmentOnQTESuccess)
            {
                // The count is read before the add, and a notice is shown only when frags + 1 is
                // under 3. For example, 1 before shows 2, but 2 before shows nothing.
                int frags = BSPlayerStats.Instance.SpiritFragments;
                BSPlayerStats.Instance.AddSpiritFragment(false);
                if (NotificationBar.InstanceExists)
                    if (frags + 1 < 3)
                        NotificationBar.Instance.DisplayFragment(frags + 1);
            }
        }
    }

    /// <summary>
    /// The failure moves are stored here for PlayFailCutScene to use if the gesture fails.
    /// </summary>
    public void TriggerInteraction(float timeScale, float duration, string playerFailureMove, string enemyFailureMove, GestureShape shape)
    {
        playerFailMove = playerFailureMove;
        enemyFailMove = enemyFailureMove;

        // The slow-down lasts 0.25 longer than the gesture window; for example, a duration of 2
        // gives 2.25.
        BsSceneController.Instance.SlowMo.Set(timeScale, duration + 0.25f, 0.25f, 0.25f);

        ShowHUD(duration, shape);

        SoundBank.Play("qteSlowDown", PlayerController.Instance.transform.position);

        if (BSPlayerStats.InstanceExists)
            BSPlayerStats.Instance.TutorialState.QuicktimeEventsAttempted++;
    }

    private void ShowHUD(float dur, GestureShape shape)
    {
        if (BsQTEHUD.InstanceExists)
        {
            BsQTEHUD qteHud = BsQTEHUD.Instance;
            // The HUD reports the gesture result back through OnGesture.
            qteHud.SetGestureCallback(OnGesture);
            qteHud.Duration = dur;
            qteHud.NextShape = shape;
            BsGUIManager.Instance.ShowGUI(qteHud, false, false);
        }
    }

    private void HideHUD(bool failed, bool finished)
    {
        if (BsQTEHUD.InstanceExists)
        {
            if (failed)
            {
                BsQTEHUD.Instance.Fail();
            }
            BsGUIManager.Instance.HideGUI(BsQTEHUD.Instance, false);
        }
        if(finished || failed)
        {
            if (BsCombatHUD.InstanceExists)
            {
                BsGUIManager.Instance.ShowGUI(BsCombatHUD.Instance, true, true);
            }
        }
    }

    public void OnGesture(GestureSuccessType Success, GestureShape shape)
    {
        // Both branches play the same sound. On success the running success move continues; on
        // failure the fail moves start and the enemy's AI is turned back on.
        if (Success == GestureSuccessType.Success)
        {
			SoundBank.Play("qteSpeedUp", PlayerController.Instance.transform.position);
			OnInteractionSuccess();
        }
        else
        {
			SoundBank.Play("qteSpeedUp", PlayerController.Instance.transform.position);
			OnInteractionFail();
            (enemy as EnemyController).CurrentAI.enabled = true;
        }
    }
}
