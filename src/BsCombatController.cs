/*
 * Runs one combat encounter as a scene state controller. When made visible it picks the current
 * difficulty's settings, spawns the initial enemies from the scene's enemy pool, and may choose a
 * fragment challenge; when made active it sets up the player, camera, barriers and HUD. Each
 * Update, while it is visible and current, DoCombatProgression spawns waves as the living enemy
 * count drops to each wave's threshold, then detects the end of the fight and finishes through a
 * timer, a fade or at once. EndCombat awards drops, reports stats, hands control to the won state
 * or the parent's default, and clears leftover enemies. Dead enemies come back through
 * OnEnemyDied, which returns them to the pool and removes them from the enemies list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Syberio/Scene Controllers/Combat Controller")]
public class BsCombatController : BsSceneStateController
{   
	/// <summary>
	/// Lower bound in seconds for a wave's start delay; only the first wave of an encounter with no
	/// initial enemies may start sooner. For example, a wave with delay 0.5 waits 2.0 seconds.
	/// </summary>
	private const float minWaveTime = 2.0f;
	public Boolean checkpointAfterSuccess = false;
	public Camera defaultCamera;
	public Boolean bossFight;
	public Boolean alignCamera = false;	
	/// <summary>
	/// Extra actors activated, reset and paused together with the fight; SetActorActive gets false
	/// as its third argument for them, unlike player, boss and enemies.
	/// </summary>
	public StateControllerActor[] effects;
	[HideInInspector]
	public StateControllerActor boss;
	[HideInInspector]
	public List<StateControllerActor> enemies;
	/// <summary>
	/// Where EndCombat hands control; its time, if above zero, becomes a countdown before the end.
	/// </summary>
	public ControllerEndState wonState;
	/// <summary>
	/// When the fight ends and wonState gives no positive time, fade to black and wait for the fade
	/// before EndCombat.
	/// </summary>
	public bool fadeAtEnd;
	public GameObject qteNode;
    /// <summary>
    /// Candidate QTE nodes searched by PrepareQTE; the nearest entry that accepts the enemy
    /// overrides qteNode.
    /// </summary>
    public QuickTimeEventController.QTENodeSettings[] qteNodes;
	/// <summary>
	/// Consumed by Update on the next state update, which kills everything through SkipCombat and
	/// then clears it.
	/// </summary>
	public Boolean skipCombat;

	[Serializable]
	public class Wave
	{
		public int numberOfEnemiesLeftToStart; //Spawn when these many are left.
		public String[] enemyNames;
		/// <summary>
		/// Seconds between reaching the threshold and spawning; raised to minWaveTime in most
		/// cases, see DoCombatProgression.
		/// </summary>
		public float delay = 0.5f;
	}	
	
	[Serializable]
	public class DifficultySettings
	{
		public Wave[] waves;
		/// <summary>
		/// Spawned at spawnPointsOnActivate when the combat becomes visible; in a boss fight the
		/// first name identifies the boss in IsActorBoss.
		/// </summary>
		public String[] namesOfEnemiesToSpawn;
		/// <summary>
		/// Seconds the AI of each newly spawned enemy stays disabled; in interiors the difficulty
		/// minimum wins if it is larger.
		/// </summary>
		public float aiDelay = 0.25f;
	}

    /// <summary>
    /// Kind of optional challenge attached to one enemy; SetVisible may pick GreenQTE, and None
    /// means no challenge.
    /// </summary>
    public enum FragmentChallenge
    {
        None, GreenQTE
    }

	[Serializable]
	public class ItemDropSharedSettings
	{
		public LayerMask RayLayerMask;        
		/// <summary>
		/// Indexed by UniqueItemDrops value; the first two values of a row are passed to
		/// IsShardCollected and CollectShard.
		/// </summary>
		public SyberioIntRow[] ShardsBarrierAndId;
		public Single DistanceFromPlayer = 5.0f;
		public Single DropHeight = 1.0f;
	}

	[Serializable]
	public class ItemDropSettings
	{
		public GameObject PrefabToDrop;
		public Boolean DropRandomTechnique;
        public InventoryItem.UniqueItemDrops UniquePrefabToDrop = InventoryItem.UniqueItemDrops.Count;
        public BsTechniques TechniqueToDrop = BsTechniques.Count; //only used if we decide to drop a technique card
        public InventoryItem.InventoryItemType ItemToDrop = InventoryItem.InventoryItemType.Count; //only used if we decide to drop an item
		/// <summary>
		/// Checked against the saved hasDroppedSpecificItem flag in SetVisible and DropItem.
		/// </summary>
		public Boolean DropSpecificItemOnce = true; //do we want to limit the number of times we receive this item 
        /// <summary>
        /// When true, BsGame's shared ItemDropChances replace DropChances below.
        /// </summary>
        public bool UseGlobalChances = true;
        public ItemDropChances DropChances = new ItemDropChances();
	}

    [Serializable]
    public class ItemDropChances
    {
        /// <summary>
        /// Named list of values indexed by chapter; chapters past the end reuse the last value.
        /// </summary>
        public class ItemDropChapterChances
        {
            public String Name;
            public Int32[] Val;

            public ItemDropChapterChances()
            {
            }

            public ItemDropChapterChances(String name, Int32[] val)
            {
                this.Name = name;
                this.Val = val;
            }

            /// <summary>
            /// Example: Val {3, 5} gives 3 for chapter 0 and 5 for chapter 1 or any later one; an
            /// empty array gives 0.
            /// </summary>
            public Int32 GetDropChances(BsChapters chapter)
            {
                if (this.Val.Length < 1)
                    return 0;
                return Val[Mathf.Clamp((Int32)chapter, 0, Val.Length - 1)];
            }
        }

        public ItemDropChapterChances[] RandomItemChances;
        /// <summary>
        /// Indexed by difficulty in GetDropChance; the defaults give 1.0, 0.75, 0.5 and 0.25 from
        /// index 0 up, and higher difficulties are clamped to the last.
        /// </summary>
        public Single[] DropChance = new [] { 1.0f, 0.75f, 0.5f, 0.25f };
        public Single NoRemedyChance = 0.5f;
        public Single NoTinctureChance = 0.5f;
        /// <summary>
        /// Indexed by how many technique card types the player owns; see GetTechDropChanceScale.
        /// </summary>
        public Single[] TechDropChanceDecrease = new[] { 1.0f, 0.5f, 0.25f, 0.125f, 0.0f };
        /// <summary>
        /// Fills RandomItemChances with one entry per inventory item type from SmallRemedy, then
        /// one per technique from ChargedShockwave, each named after its enum value and holding the
        /// single value 1.
        /// </summary>
        public ItemDropChances()
        {
            this.RandomItemChances = new ItemDropChapterChances[(int)BsTechniques.Count + (int)InventoryItem.InventoryItemType.Count];
            Int32 i = 0;
            for (InventoryItem.InventoryItemType itemType = InventoryItem.InventoryItemType.SmallRemedy; itemType < InventoryItem.InventoryItemType.Count; ++itemType)
            {
                this.RandomItemChances[i] = new ItemDropChapterChances(itemType.ToString(), new [] { 1 });
                ++i;
            }
            for (BsTechniques technique = BsTechniques.ChargedShockwave; technique < BsTechniques.Count; ++technique)
            {
                this.RandomItemChances[i] = new ItemDropChapterChances(technique.ToString(), new[] { 1 });
                ++i;
            }
        }

        /// <summary>
        /// Example with the defaults: owning 2 card types gives 0.25, and owning 4 or more gives
        /// 0.0; an empty table gives 0.
        /// </summary>
        public Single GetTechDropChanceScale()
        {
            if (this.TechDropChanceDecrease.Length < 1)
                return 0.0f;
            Int32 num = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetTechniqueCardTypeCount();
            Int32 index = Mathf.Clamp(num, 0, this.TechDropChanceDecrease.Length - 1);
            return this.TechDropChanceDecrease[index];
        }

        /// <summary>
        /// Returns 0 when no player stats exist, so the callers' near-zero checks reject any drop
        /// or challenge roll.
        /// </summary>
        public Single GetDropChance()
        {
            if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
                return 0.0f;
            return this.GetDropChance(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty);
        }

        /// <summary>
        /// An empty table means a drop always passes (1.0); otherwise the difficulty index is
        /// clamped, so difficulty 2 with the defaults gives 0.5.
        /// </summary>
        public Single GetDropChance(BsDifficulties difficulty)
        {
            if (this.DropChance.Length < 1)
                return 1.0f;
            int index = Mathf.Clamp((Int32)difficulty, 0, this.DropChance.Length - 1);
            return this.DropChance[index];
        }
    }

	/// <summary>
	/// Child CombatBarrier components, looked up lazily by OnStart or Initialise (whichever runs
	/// first) and shown or hidden by SetActive.
	/// </summary>
	private CombatBarrier[] collisionBarriers;
	/// <summary>
	/// Two-step wave timing: the first frame the threshold is met sets nextWaveTime; a later frame
	/// at or past that time spawns the wave and clears the flag.
	/// </summary>
	private Boolean nextWaveScheduled = false;
	private Single nextWaveTime = 0.0f;
	public Transform[] spawnPointsOnActivate;
	public Transform[] waveSpawnPoints;
	/// <summary>
	/// Round-robin index into waveSpawnPoints, carried across waves and reset to 0 whenever the
	/// combat becomes visible.
	/// </summary>
	protected Int32 nextWaveSpawnPoint = 0;
	protected static String BlockOverlayName1H = "OneHand/holdTwoFingersSplash";
	protected static String BlockOverlayName2H = "TwoHand/holdTwoFingersSplash";
	/// <summary>
	/// Progress of the boss punch hint in DoFightHintUpdate: None, then FirstStun at the first
	/// daze, then SecondStun if that daze ends without the QTE state; reset on non-forced
	/// activation.
	/// </summary>
	protected BossHintPhase BossPunchHintPhase = BossHintPhase.None;
	/// <summary>
	/// Set once this controller has bumped the block reminder counter, and once the fullscreen
	/// block overlay has been shown, respectively.
	/// </summary>
	protected Boolean HasDoneDerpReminder = false;
	protected Boolean HasDoneBigDerpReminder = false;    
    /// <summary>
    /// Mirrors the last SetActive request; Reset re-arms triggers only while this is false.
    /// </summary>
    public Boolean ActivationTriggered = false;

	[SerializeField]
	public DifficultySettings[] difficultySettings = new DifficultySettings[(int)BsDifficulties.Count];

	[SerializeField]
    public ItemDropSettings itemDropSettings = new ItemDropSettings();

	protected DifficultySettings inUseSettings = null;
	/// <summary>
	/// Wave waiting to spawn; null means no more waves (HasMoreWaves) and lets DoCombatProgression
	/// move on to end detection.
	/// </summary>
	protected Wave nextWave = null;
	protected Int32 nextWaveIndex;
    /// <summary>
    /// Results of the last PrepareQTE call, read back by HasQTENode, GetQTENode and
    /// GetPrescribedQTE.
    /// </summary>
    protected EnemyController qteEnemy;
    protected Transform selectedQTENode;
    protected String prescribedQTE;
	/// <summary>
	/// Compared, squared, against the mean squared enemy distance in EnemiesTooFar.
	/// </summary>
	public Single unspawnDistanceThreshold = 50.0f;

    /// <summary>
    /// Set by SpawnEnemy when it spawns the boss; together with bossFight it lets a defeated boss
    /// end the fight even with waves left.
    /// </summary>
    private Boolean hasSpawnedBoss;
	/// <summary>
	/// Countdown in seconds after a win when wonState.time is positive; EndCombat runs when it
	/// reaches zero.
	/// </summary>
	private Single combatWonTimer;
	private Boolean playerDead;
	private Boolean isVisible;
	private Boolean startedEndFade;
	/// <summary>
	/// Counter kept by SpawnEnemy (+1) and ReturnEnemy (-1) and reset in SetVisible; unlike
	/// GetNumberOfEnemiesStillAlive it does not check health or active state.
	/// </summary>
	public Int32 numberOfEnemiesAlive = 0;
	/// <summary>
	/// One-shot request from SetActive to show the combat HUD, cleared in Update once the GUI
	/// manager and HUD both exist.
	/// </summary>
	private Boolean enableHUD;
	protected Boolean wasDoingNewMovement;
	protected Boolean doCameraSnap = true;
	/// <summary>
	/// When set, EndCombat returns surviving enemies to the pool instead of zeroing their health.
	/// </summary>
	public Boolean InstantKillEnemies;
	public Boolean AwardNotDrop;

	public Boolean SwipeAttackingAllowed { get; set; }
	/// <summary>
	/// Total configured enemies, initial plus all waves, computed in OnStart and used as the
	/// divisor base in setEnemyChallengeInfo.
	/// </summary>
	public Int32 EnemiesInThisCombat { get; protected set; }
	/// <summary>
	/// Number of SpawnEnemy calls since the last activation; incremented before the pool lookup.
	/// </summary>
	public Int32 EnemiesSpawned { get; protected set; }
    public FragmentChallenge fragmentChallenge { get; protected set; }
    public Boolean hasDoneFragmentChallenge { get; protected set; }
    /// <summary>
    /// Gate for fragment challenges, true here; SetVisible and setEnemyChallengeInfo need it true,
    /// while in DropItem true skips the random spirit fragment.
    /// </summary>
    public virtual Boolean canDoFragmentChallenge
    {
        get
        {
            return true;
        }
    }

	public override Camera DefaultCamera
	{
		get
		{
			return this.defaultCamera;
		}
	}

	public Int32 NumberOfEnemiesAlive
	{
		get
		{
			return this.numberOfEnemiesAlive;
		}
	}

	public Boolean HasMoreWaves 
	{
		get 
		{
			return (null != nextWave);
		}
	}

	/// <summary>
	/// Barriers are looked up if Initialise has not done so, and the camera falls back to any
	/// CameraController's camera. The player actor is bound before base start, and difficulty is
	/// applied before the total: 3 initial names plus waves of 2 and 4 give EnemiesInThisCombat 9.
	/// </summary>
	public override void OnStart()
	{
		if (null == collisionBarriers)
		{
			GetCombatBarrier();
		}		
		
		if (defaultCamera == null)
		{
			CameraController newCameraScript = FindObjectOfType(typeof(CameraController)) as CameraController;
			if (newCameraScript != null)
			{
				defaultCamera = newCameraScript.camera;
			}
		}

		player.actor = PlayerController.Instance.gameObject;
		base.OnStart();
        this.StartItemDrop();
		SetDifficulty();

		if (null != inUseSettings)
		{
			EnemiesInThisCombat = inUseSettings.namesOfEnemiesToSpawn.Length;
			for (Int32 w = 0; w < inUseSettings.waves.Length; ++w)
			{
				Wave wave = inUseSettings.waves[w];
				EnemiesInThisCombat += wave.enemyNames.Length;
			}
		}
	}	

	/// <summary>
	/// Reports how many instances of each enemy name the pool should hold: every initial spawn
	/// plus, per name, the most that any single wave contains, not the sum over all waves. Example:
	/// initial {A, A, B} and waves {A, C} and {A, A} give A 4, B 1, C 1.
	/// </summary>
	public virtual Dictionary<String, Int32> GetEnemyPoolCounts()
	{
		if (null == inUseSettings)
		{
			// Needs inUseSettings, so the difficulty is applied here when this is called before
			// OnStart or SetVisible.
			SetDifficulty();
		}
		Dictionary<String, Int32> enemyCounts = new Dictionary<String, Int32>();
		
		foreach (String name in inUseSettings.namesOfEnemiesToSpawn)
		{
			if (enemyCounts.ContainsKey(name))
			{
				enemyCounts[name]++;
			}
			else
			{
				enemyCounts[name] = 1;
			}
		}

        Dictionary<String, Int32> maxWaveEnemyCounts = new Dictionary<String, Int32>();
        Dictionary<String, Int32> thisWaveEnemyCounts = new Dictionary<String, Int32>();
				
		foreach (Wave aWave in inUseSettings.waves)
		{
			foreach (String name in aWave.enemyNames)
			{
				if (thisWaveEnemyCounts.ContainsKey(name))
				{
					thisWaveEnemyCounts[name]++;
				}
				else
				{
					thisWaveEnemyCounts[name] = 1;
				}
			}

			foreach (KeyValuePair<String,Int32> pair in thisWaveEnemyCounts)
			{
				if (maxWaveEnemyCounts.ContainsKey(pair.Key))
				{
					maxWaveEnemyCounts[pair.Key] = Math.Max(maxWaveEnemyCounts[pair.Key], pair.Value);
				}
				else
				{
					maxWaveEnemyCounts[pair.Key] = pair.Value;
				}
			}

			// Cleared per wave so each wave's counts are measured on their own before taking the
			// maximum.
			thisWaveEnemyCounts.Clear();
		}

		foreach (KeyValuePair<String,Int32> pair in maxWaveEnemyCounts)
		{
			if (enemyCounts.ContainsKey(pair.Key))
			{
				enemyCounts[pair.Key] += pair.Value;
			}
			else
			{
				enemyCounts[pair.Key] = pair.Value;
			}
		}

		return enemyCounts;
	}

	/// <summary>
	/// Clamps to the last configured entry: difficulty value 3 with two entries uses index 1.
	/// </summary>
	protected virtual Int32 GetDifficultySettingsIndex(BsDifficulties difficulty)
	{
		return Math.Min((Int32) difficulty, this.difficultySettings.Length - 1);
	}

	/// <summary>
	/// Picks the settings for the player's current difficulty and rewinds wave progress to the
	/// first wave, or to none when there are no waves.
	/// </summary>
	public virtual void SetDifficulty()
	{
		Int32 settings = this.GetDifficultySettingsIndex(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty);
		this.inUseSettings = this.difficultySettings[settings];
		nextWaveIndex = 0;
		nextWave = null;

		if (null == inUseSettings)
		{
			Debug.LogWarning("Using null settings in combat controller", this);
		}
		else if (inUseSettings.waves.Length > 0)
		{
			nextWaveIndex = 0;
			nextWave = inUseSettings.waves[nextWaveIndex];
		}
	}

	public virtual DifficultySettings GetDifficultySettings(BsDifficulties difficulty)
	{
		Int32 settings = this.GetDifficultySettingsIndex(difficulty);
		return this.difficultySettings[settings];
	}

	/// <summary>
	/// Either this or OnStart performs the barrier lookup, whichever comes first.
	/// </summary>
	public override void Initialise(BsSceneController parent)
	{
		if (null == collisionBarriers)
		{
			GetCombatBarrier();
		}
		base.Initialise(parent);
	}

	private void GetCombatBarrier()
	{
		collisionBarriers = gameObject.GetComponentsInChildren<CombatBarrier>();
	}

	/// <summary>
	/// Order matters: the HUD request and hints run every frame, but state and combat only run
	/// while this controller is visible and current, UpdateState reported an update, no QTE is
	/// active and the object is active.
	/// </summary>
	protected virtual void Update()
	{
		if (this.enableHUD && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsCombatHUD.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsCombatHUD.Instance, true, true);
			this.enableHUD = false;
		}

		if (BsPopupMessage.InstanceExists && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.GameplaySettings != null && BsGame.Instance.GameplaySettings.HintSettings.ReactiveHintsEnabled)
		{
			this.DoFightHintUpdate();
		}

		// Only run the state if we're being displayed
		if (!this.isVisible || SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController != this)
		{
			return;
		}

		bool didUpdateState = this.UpdateState();
		if (!didUpdateState)
		{
			return;
		}
		if (this.skipCombat)
		{
			this.SkipCombat();
			this.skipCombat = false;
		}

		if (!SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive && this.gameObject.active)
		{
			this.DoCombatProgression();
		}
	}

	/// <summary>
	/// Wave phase first: while a wave remains, it returns every frame, spawning the wave once
	/// enough enemies have died. The exception is a boss fight whose spawned boss is already
	/// defeated. Only without a pending wave does end detection run.
	/// </summary>
	protected virtual void DoCombatProgression()
	{
		int numberOfEnemiesStillAlive = this.GetNumberOfEnemiesStillAlive();
		Boolean fightIsOver = this.isFightOver();

		if (null != nextWave)
		{
            // Stays in the wave phase unless all three hold: the fight is over, this is a boss
            // fight, and the boss was spawned.
            if (!fightIsOver || !this.bossFight || !this.hasSpawnedBoss)
            {
                // Example: a threshold of 2 starts scheduling once 2 or fewer enemies are alive.
                if (numberOfEnemiesStillAlive <= nextWave.numberOfEnemiesLeftToStart)
                {
                    if (!nextWaveScheduled)
                    {
                        nextWaveScheduled = true;
                        float delay = nextWave.delay;

                        // Except if we're in an area where there's no enemies to spawn before
                        if (this.inUseSettings != null && nextWave == this.inUseSettings.waves[0])
                        {
                            // The first wave of an encounter without initial enemies keeps its own
                            // delay; any other wave waits at least minWaveTime, so 0.5 becomes
                            // 2.0.
                            if (this.inUseSettings.namesOfEnemiesToSpawn == null || this.inUseSettings.namesOfEnemiesToSpawn.Length == 0)
                            {
                                delay = nextWave.delay;
                            }
                            else
                            {
                                delay = Mathf.Max(minWaveTime, nextWave.delay);
                            }
                        }
                        else
                        {
                            delay = Mathf.Max(minWaveTime, nextWave.delay);
                        }

                        // If 2 enemies are alive at time 10 and the delay is 2, the wave spawns on
                        // the first frame at or after time 12.
                        nextWaveTime = Time.time + delay;
                    }
                    else if (Time.time >= nextWaveTime)
                    {
                        nextWaveScheduled = false;
                        SpawnNextWave();
                    }
                }
                return;
            }
        }

        // Reached only when no wave is pending; marks enemies as not visible in the saved state.
        serializableStateSettings.isEnemyVisible = false;

        BsSceneStateController currWonController = null;
        BsTrigger currWonTrigger = null;

        BsFadeInOut fader = BsGame.Instance.FadeScript;

        if (this.wonState != null)
        {
            currWonController = this.wonState.controller;
            currWonTrigger = this.wonState.trigger;
        }

        // Three end modes, checked in this order: a running win countdown, a started fade waiting
        // to finish, or fresh end detection that starts one of these or ends at once.
        if (this.combatWonTimer > 0.0f)
        {
            this.combatWonTimer -= Time.deltaTime;
            if (this.combatWonTimer <= 0.0f)
            {
                EndCombat(currWonController, currWonTrigger);
                return;
            }
        }
        else if (this.fadeAtEnd && null != fader && startedEndFade)
        {
            if (fader.FadedOut)
            {
                EndCombat(currWonController, currWonTrigger);
                return;
            }
        }
        else
        {
            if (fightIsOver)
            {
                if (wonState != null && wonState.time > 0.0f)
                {
                    this.combatWonTimer = wonState.time;
                }
                else if (this.fadeAtEnd && null != fader)
                {
                    if (!startedEndFade)
                    {
                        // Starts the fade once and pauses the whole scene, then unpauses this
                        // controller so its enemies, effects and boss are not left paused.
                        fader.FadeToBlack(1.0f, false);
                        startedEndFade = true;

                        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true, true, true);

                        this.SetPaused(false);
                    }
                    
                }
                else
                {
                    EndCombat(currWonController, currWonTrigger);
                }
                return;
            }

            // Latched once the player's actor is no longer alive; SetActive clears it.
            if (!this.playerDead)
            {
                if (this.player != null && !this.player.ActorController.isAlive)
                {
                    this.playerDead = true;
                }
            }
        }
	}

	/// <summary>
	/// Sums prefab MaxHealth for every configured name, initial and all waves, counting duplicates;
	/// names missing from the pool are logged and add nothing. Example: two enemies of 100 and one
	/// of 250 give 450, which EndCombat passes to EndBattle.
	/// </summary>
	protected virtual float GetCombinedEnemyHealth()
	{
		if (inUseSettings == null)
		{
			return 0.0f;
		}

		float combinedHealth = 0.0f;
		EnemyPool pool = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool;

		for (int i = 0; i < inUseSettings.namesOfEnemiesToSpawn.Length; ++i)
		{
			EnemyController enemyPrefab = pool.GetEnemyPrefab(inUseSettings.namesOfEnemiesToSpawn[i]);
			if (null != enemyPrefab)
			{
				combinedHealth += enemyPrefab.MaxHealth;
			}
			else
			{
				Debug.Log("Enemy " + inUseSettings.namesOfEnemiesToSpawn[i] + " not specified in pool.");
			}
		}

		for (int j = 0; j < inUseSettings.waves.Length; ++j)
		{
			for (int k = 0; k < inUseSettings.waves[j].enemyNames.Length; ++k)
			{
				EnemyController enemyPrefab = pool.GetEnemyPrefab(inUseSettings.waves[j].enemyNames[k]);
				if (null != enemyPrefab)
				{
					combinedHealth += enemyPrefab.MaxHealth;
				}
				else
				{
					Debug.Log("Enemy " + inUseSettings.waves[j].enemyNames[k] + " not specified in pool.");
				}
			}
		}

		return combinedHealth;
	}

	/// <summary>
	/// Settles rewards and stats first, then unpauses, queues a checkpoint if set, fires the won
	/// trigger, activates the next controller, and finally clears surviving enemies.
	/// </summary>
	protected virtual void EndCombat(BsSceneStateController wonController, BsTrigger wonTrigger)
	{
        this.DropItem();

        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.EndBattle(this.GetCombinedEnemyHealth());

		if (!this.serializableStateSettings.hasRecordedMetrics)
		{
			this.serializableStateSettings.hasRecordedMetrics = true;
		}

		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false, true, false);
		}

		if (checkpointAfterSuccess && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.QueueCheckpoint();
		}

		if (null != wonTrigger)
		{
			wonTrigger.Trigger(false);
		}
		if (null != wonController)
		{
			// Only one target is activated: the won controller, else the parent's default, and the
			// latter only while this is still the parent's current controller.
			wonController.SetActive(true, false);
		}
		else if (null != ParentController && this == ParentController.CurrentController && null != ParentController.defaultController)
		{
			ParentController.defaultController.SetActive(true, false);
		}

		// Walks backward because ReturnEnemy removes the entry from enemies; a forward loop would
		// skip the entry after each removal.
		for (Int32 i = enemies.Count - 1; i >= 0; --i)
		{
			StateControllerActor actor = enemies[i];
			if (null != actor.actor)
			{
				EnemyController enemy = actor.ActorController as EnemyController;
				if (null != enemy && enemy.isAlive)
				{
					if (this.InstantKillEnemies)
					{
						this.ReturnEnemy(enemy);
					}
					else
					{
						enemy.CurHealth = 0.0f;
					}
				}
			}
		}

		if (PlayerController.InstanceExists)
		{
			PlayerController.Instance.lastAttackTarget = null;
		}
	}

	/// <summary>
	/// With a boss actor present, the fight ends when the boss dies or is deactivated, regardless
	/// of other enemies. Otherwise it ends when no enemy is alive and active and the player is not
	/// mid-attack.
	/// </summary>
	protected virtual Boolean isFightOver()
	{
		if (null != boss && null != boss.actor)
		{
			ActorController bossActor = boss.ActorController;
			if (!bossActor.isAlive || !bossActor.gameObject.active)
			{
				return true;
			}
		}
		else if (this.GetNumberOfEnemiesStillAlive() <= 0 && !player.ActorController.isAttacking)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts only entries whose actor exists, is alive and is active, so pooled or disabled
	/// enemies drop out.
	/// </summary>
	protected int GetNumberOfEnemiesStillAlive()
	{
		Int32 enemiesRemaining = 0;
		for (Int32 i = 0; i < enemies.Count; ++i)
		{
			StateControllerActor actor = enemies[i];
			if (null != actor.actor && actor.ActorController.isAlive && actor.ActorController.gameObject.active)
			{
				++enemiesRemaining;
			}
		}

		return enemiesRemaining;
	}

	/// <summary>
	/// Ends the fight at once: every enemy gets zero health. A dazed boss is forced into its dead
	/// state; any other boss is set to 1 health and hit for 1 by the player, so its death goes
	/// through TakeDamage.
	/// </summary>
	protected virtual void SkipCombat()
	{
		if (null != enemies)
		{
			for (Int32 i = 0; i < enemies.Count; i++)
			{
				if (null != enemies[i].actor)
				{
					ActorController enemy = enemies[i].ActorController;
					enemy.CurHealth = 0;
				}
			}
		}
		if (null != boss && null != boss.actor)
		{
			ActorController bossActor = boss.ActorController;
			if (bossActor.curStateName == "dazed")
			{
				bossActor.stateCatalog.ForceStateChange("dead");
			}
			else
			{
				bossActor.CurHealth = 1.0f;
				bossActor.TakeDamage(PlayerController.Instance.gameObject, 1.0f, 0, 0.0f, string.Empty, string.Empty, 0.0f, DamageType.None, false);
			}
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged. Otherwise it resets counters and the boss and
	/// reapplies difficulty, which rewinds waves. It then either spawns the initial enemies with a
	/// possible fragment challenge or despawns everything.
	/// </summary>
	public override void SetVisible(bool visible)
	{
		if (visible == isVisible)
		{
			return;
		}

		numberOfEnemiesAlive = 0;
		boss = null;
        hasSpawnedBoss = false;
		SetDifficulty();

		// Extra enemies still spawn, because SpawnInitialEnemies wraps the spawn point index and
		// some enemies share a point.
		if (null != inUseSettings && inUseSettings.namesOfEnemiesToSpawn.Length > spawnPointsOnActivate.Length)
		{
			Debug.Log("There are more enemies configured than there are spawnpoints. Remove some enemies, or increase the spawn points in the prefab.", this.gameObject);
		}

		if (visible)
		{
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<BsSceneController>.Instance.VisibleCombatController = this;
			}

			SwipeAttackingAllowed = true;
            this.fragmentChallenge = FragmentChallenge.None;
            this.hasDoneFragmentChallenge = false;
            ItemDropChances chances = this.itemDropSettings.UseGlobalChances ? BsGame.Instance.ItemSettings.ItemDropChances : this.itemDropSettings.DropChances;
            Single chance = chances.GetDropChance();            
            // A fragment challenge is only considered when no unique shard is configured or the
            // once-only shard has already dropped. It then also needs a random roll under the drop
            // chance, the gate property and spendable stones.
            if ((this.itemDropSettings.DropSpecificItemOnce && this.serializableStateSettings.hasDroppedSpecificItem) || (this.itemDropSettings.UniquePrefabToDrop == InventoryItem.UniqueItemDrops.Count))
            {
                if (chance > 0.00001f && UnityEngine.Random.Range(0.0f, 1.0f) < chance && this.canDoFragmentChallenge && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CanSpendStones)
                {
                    this.fragmentChallenge = FragmentChallenge.GreenQTE;
                    Debug.Log(String.Format("Doing fragment challenge {0}", this.fragmentChallenge));
                }
            }
			SpawnInitialEnemies();
			nextWaveSpawnPoint = 0;
		}
		else
		{
			DespawnEnemies();
            this.skipCombat = false; // If we're being made inactive, do not skip combat.
		}
	
		isVisible = visible;		
		this.serializableStateSettings.isEnemyVisible = visible;
	}
	
	/// <summary>
	/// Early out when asked to activate while already current. Activation resets per-battle
	/// counters and stats before the base call. Non-forced activation also sets the camera,
	/// disables visibility triggers and resets the boss hint; actors, barriers and player state
	/// follow in both directions.
	/// </summary>
	public override void SetActive(bool shouldBeActive, bool forceSet)
	{
		//Return if we should be active and we already are active
		if (shouldBeActive && ParentController.CurrentController == this)
		{
			return;
		}

		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && !shouldBeActive && SyberioExplicitSingletonComponent<BsSceneController>.Instance.VisibleCombatController == this)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.VisibleCombatController = null;
		}

        this.ActivationTriggered = shouldBeActive;

		if (shouldBeActive)
		{
			enableHUD = true;
			SwipeAttackingAllowed = true;
			EnemiesSpawned = 0;
			PlayerController.Instance.CombatMetrics.Reset();
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StartBattle();
		}

		base.SetActive(shouldBeActive, forceSet);

		if (!forceSet && shouldBeActive)
		{
			startedEndFade = false;
			if (defaultCamera != null)
			{
				SetCurrentCamera(defaultCamera, true);
			}
			else
			{
				CameraController newCameraScript = FindObjectOfType(typeof(CameraController)) as CameraController;
				if (newCameraScript != null)
				{
					SetCurrentCamera(newCameraScript.camera, true);
					defaultCamera = newCameraScript.camera;
				}
				else
				{
					Debug.LogError("BsCombatController - Unable to find a camera to set active!");
				}
			}

			// Triggers carrying BsSetCombatVisibleTriggerBehavior are switched off once the combat
			// is active.
			BsSetCombatVisibleTriggerBehavior[] setVisibleTriggerBehaviors = this.GetComponentsInChildren<BsSetCombatVisibleTriggerBehavior>();
            foreach (BsSetCombatVisibleTriggerBehavior triggerBehavior in setVisibleTriggerBehaviors)
			{
                BsTrigger trigger = triggerBehavior.GetComponent<BsTrigger>();
				if (trigger != null)
				{
                    trigger.SetActive(false, false);
				}
			}

			this.BossPunchHintPhase = BossHintPhase.None;
		}
           
		SetActorActive(player, shouldBeActive, true, forceSet);
		SetActorActive(boss, shouldBeActive, true, forceSet);
		if (null != enemies)
		{
			for (Int32 i = 0; i < enemies.Count; ++i)
			{						
				SetActorActive(enemies[i], shouldBeActive, true, forceSet);
			}
		}
		if (null != effects)
		{
			for (Int32 i = 0; i < effects.Length; ++i)
			{
				SetActorActive(effects[i], shouldBeActive, false, forceSet);
			}
		}

		// Reset player controller
		this.playerDead = false;
        if (this.player != null)
		{
			PlayerController pCon = PlayerController.Instance;
            if (PlayerController.Instance.Mode != PlayerControllerMode.Combat && shouldBeActive)
			{
				SetPlayerState(pCon);
			}
			if (shouldBeActive)
			{		
				// A zero vector stands for no saved value, so only an activation with nothing
				// saved records where the player stood; SetPlayerPosition restores from these.
				if (this.serializableStateSettings.lastPlayerPos == Vector3.zero)
				{
					this.serializableStateSettings.lastPlayerPos = this.player.actor.transform.position;
				}

				if (this.serializableStateSettings.lastPlayerRot == Vector3.zero)
				{
					this.serializableStateSettings.lastPlayerRot = this.player.actor.transform.rotation.eulerAngles;
				}
			}
		}

		if (null != collisionBarriers)
		{
            foreach (CombatBarrier barrier in collisionBarriers)
			{
				if (shouldBeActive)
				{
					barrier.ShowBarrier();
				}
				else
				{
					barrier.HideBarrier();
				}
			}
		}

		if (shouldBeActive && !forceSet && defaultCamera != null && this.doCameraSnap)
		{
			CameraController cCon = this.defaultCamera.gameObject.GetComponent<CameraController>();
			if (cCon != null)
			{
				// The argument is false only when the previous controller was a navigation
				// controller.
				cCon.SnapToPlayer(!(SyberioExplicitSingletonComponent<BsSceneController>.Instance.PreviousController is BsNavigationController));
			}
		}

		if (!shouldBeActive)
		{
			if (BsPopupMessage.InstanceExists)
			{
				BsPopupMessage.Instance.HideMessage(false);
			}
		}

        // Clears isVisible directly so Update stops running this combat; SetVisible is not called,
        // so enemies are not despawned here.
        if (!shouldBeActive && this.isVisible)
        {
            this.isVisible = false;
        }
	}

	/// <summary>
	/// Also clears the Set flag on the actors this class holds: player, boss, enemies and effects.
	/// </summary>
	protected override void ResetAllActors()
	{
		base.ResetAllActors();
		player.Set = false;
		if (null != boss)
		{
			boss.Set = false;
		}
		if (null != enemies)
		{
			for (Int32 i = 0; i < enemies.Count; ++i)
			{
				enemies[i].Set = false;
			}
		}
		if (null != effects)
		{
			for (Int32 i = 0; i < effects.Length; ++i)
			{
				effects[i].Set = false;
			}
		}
	}

	/// <summary>
	/// Propagates the pause to every enemy, effect and the boss; the fade-out end sequence uses
	/// this to unpause the fight while the scene stays paused.
	/// </summary>
	public override void SetPaused(Boolean PauseState)
	{
		base.SetPaused(PauseState);

		foreach (StateControllerActor temp in enemies)
		{
			temp.ActorController.Paused = PauseState;
		}

		foreach (StateControllerActor temp in effects)
		{
			temp.ActorController.Paused = PauseState;
		}

		if (boss != null && boss.ActorController != null)
		{
			boss.ActorController.Paused = PauseState;
		}
	}

	/// <summary>
	/// Takes an instance from the scene's enemy pool and places it, at ground level if asked. It
	/// faces the player, may play the spawn animation with meshes hidden, delays its AI, registers
	/// in enemies and the counters, and becomes the boss if it matches. Returns null if the pool
	/// gives nothing for the name.
	/// </summary>
	public virtual EnemyController SpawnEnemy(String prefabName, Vector3 spawnTransform, Boolean doSpawnMove, Boolean forceYZero)
	{
		if (forceYZero)
		{
			spawnTransform.y = 0.0f;
		}
		EnemiesSpawned++;

		EnemyController enemyController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.GetEnemyInstance(prefabName);

		if (enemyController == null)
		{
			Debug.LogError("Could not spawn ememy " + prefabName);
			return null;
		}

		// Reset paused status
		if (enemyController.Paused)
		{
			enemyController.Paused = false;
		}

		enemyController.transform.position = spawnTransform;
		CombatCollision.BSActorCollisionInfo info = enemyController.GetCollisionInfo();
		if (null != info)
		{
			info.Reset();
		}
		// Rotation follows placement so the facing is computed from the final position.
		enemyController.RotateTo(PlayerController.Instance.transform.position);
		enemyController.currentCombatController = this;

		if (doSpawnMove)
		{
			enemyController.stateCatalog.ForceStateChange("spawn");
			enemyController.HideVisibleMeshes();
		}

		// Interior fights wait at least the difficulty's minimum: aiDelay 0.25 with a minimum of
		// 0.5 gives 0.5. Elsewhere the settings' aiDelay is used as is.
		if (ParentController.isInterior)
		{
            float aiDelay = BsGame.Instance.GameplaySettings.GetDifficultySettings().MinInstantCombatAIDelay;
            if (this.inUseSettings != null)
            {
                aiDelay = Mathf.Max(this.inUseSettings.aiDelay, aiDelay);
            }
            enemyController.CurrentAI.TimedDisable(aiDelay);
		}
		else if (this.inUseSettings != null)
		{
			enemyController.CurrentAI.TimedDisable(this.inUseSettings.aiDelay);
		}

		StateControllerActor newCtrl = new StateControllerActor();
		newCtrl.actor = enemyController.gameObject;
		enemies.Add(newCtrl);

		if (this.IsActorBoss(enemyController))
		{
			boss = newCtrl;
            this.hasSpawnedBoss = true;
		}
		
		numberOfEnemiesAlive = numberOfEnemiesAlive + 1;
		
		enemyController.Spawn();
        this.setEnemyChallengeInfo(enemyController);

		return enemyController;
	}	

    /// <summary>
    /// Picks at most one enemy per combat, each with a chance of 1 over the spawns left, this one
    /// included. With 4 configured enemies the odds are 1/4, 1/3, 1/2 and 1, so each has a 1 in 4
    /// overall chance and the last is certain if none was picked. Max keeps the divisor at least 1.
    /// </summary>
    protected virtual void setEnemyChallengeInfo(EnemyController enemy)
    {
        enemy.fragmentChallengeToDo = FragmentChallenge.None;
        if (this.canDoFragmentChallenge && !this.hasDoneFragmentChallenge && this.fragmentChallenge != FragmentChallenge.None)
        {
            int remainingSpawns = Mathf.Max(1, this.EnemiesInThisCombat - this.EnemiesSpawned + 1);
            float bonusSelectionChance = 1.00f / remainingSpawns;
            if (UnityEngine.Random.value < bonusSelectionChance)
            {
                this.hasDoneFragmentChallenge = true;
                enemy.fragmentChallengeToDo = this.fragmentChallenge;
                Debug.Log(String.Format("Enemy {0} selected for fragment challenge {1}", enemy, this.fragmentChallenge));
            }
        }
    }

	/// <summary>
	/// Detaches the enemy from its state machine and this combat, decrements the alive counter,
	/// returns it to the pool and drops its first matching entry from enemies.
	/// </summary>
	protected void ReturnEnemy(EnemyController enemy)
	{
		enemy.stateCatalog.curState = null; // Reset enemy state machine
		enemy.currentCombatController = null;
		numberOfEnemiesAlive--;

		SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.ReturnToPool(enemy);
		for (Int32 i = 0; i < enemies.Count; ++i)
		{		
			StateControllerActor actor = enemies[i];
			if (actor.ActorController == enemy)
			{
				enemies.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Backward for the same reason as in EndCombat: ReturnEnemy removes entries. Each
	/// ActorController is cast to EnemyController.
	/// </summary>
	public override void DespawnEnemies()
	{
		for (Int32 i = enemies.Count - 1; i >= 0; --i)
		{
			ReturnEnemy((EnemyController)enemies[i].ActorController);
		}
	}

	/// <summary>
	/// Spawn points are reused in order: 5 enemies on 3 points use 0, 1, 2, 0, 1. Initial enemies
	/// appear without the spawn animation.
	/// </summary>
	protected virtual void SpawnInitialEnemies()
	{
		for (Int32 i = 0; i < inUseSettings.namesOfEnemiesToSpawn.Length; ++i)
		{
			Int32 index = i % spawnPointsOnActivate.Length;
			SpawnEnemy(inUseSettings.namesOfEnemiesToSpawn[i], spawnPointsOnActivate[index].position, false, true);
		}
	}

	/// <summary>
	/// Wave enemies use the spawn animation and continue the round-robin over waveSpawnPoints from
	/// where the previous wave stopped. Afterwards nextWave moves to the next entry, or to null
	/// after the last.
	/// </summary>
	protected virtual void SpawnNextWave()
	{
		if (nextWave.enemyNames != null)
		{
			for (Int32 i = 0; i < nextWave.enemyNames.Length; ++i)
			{
				String nextEnemy = nextWave.enemyNames[i];

				SpawnEnemy(nextEnemy, waveSpawnPoints[nextWaveSpawnPoint].position, true, true);
				nextWaveSpawnPoint++;
				nextWaveSpawnPoint %= waveSpawnPoints.Length;
			}
		}

		nextWaveIndex++;
		if (null != inUseSettings)
		{
			if (nextWaveIndex < inUseSettings.waves.Length)
			{
				nextWave = inUseSettings.waves[nextWaveIndex];
			}
			else
			{
				nextWave = null;
			}
		}
	}

	/// <summary>
	/// Records analytics when the analytics manager exists and counts a kill in player stats; the
	/// enemy stays registered until OnEnemyDied.
	/// </summary>
	public virtual void OnEnemyDiedInstant(EnemyController enemy)
	{    
		if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
		{
			BSAnalyticsAgent.Instance.LogEnemyKilled(enemy.Name.ToString());
		}

		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddKill();
	}

	public virtual void OnEnemyDied(EnemyController enemy)
	{
		ReturnEnemy(enemy);
	}


	/// <summary>
	/// Switches the player to combat mode, enables each input channel and damage, and clears the
	/// style history.
	/// </summary>
	protected virtual void SetPlayerState(PlayerController player)
	{
		//Setup Player for combat
		player.Mode = PlayerControllerMode.Combat;
		player.inputHandler.sendMoveInput = true;
		player.inputHandler.sendDodgeInput = true;
		player.inputHandler.sendSlashInput = true;
		player.inputHandler.sendHaymakerInput = true;
		player.inputHandler.sendShootInput = true;
		player.inputHandler.sendBlockInput = true;
		player.canTakeDamage = true;
        player.ClearStyleHistory();
	}

	/// <summary>
	/// Turns the generic Start request into Play with the combat or boss track name.
	/// </summary>
	protected override void HandleMusicSwitch(MusicState state)
	{
		if (state == MusicState.Start)
		{
			backgroundMusic = "combatmusic";
			if (bossFight)
			{
				backgroundMusic = "bosscombatmusic";
			}
			state = MusicState.Play;
		}
		base.HandleMusicSwitch(state);
	}

	/// <summary>
	/// Acts only on a combat that is shown but not activated: it re-arms its child triggers and
	/// hides it, which despawns its enemies.
	/// </summary>
	public virtual void Reset()
	{
		if (this.isVisible && !this.ActivationTriggered)
		{
			//re-enable triggers
			BsTrigger[] myTriggers = gameObject.GetComponentsInChildren<BsTrigger>();
			if (myTriggers != null)
			{
				foreach (BsTrigger trigger in myTriggers)
				{
                    trigger.TriggerState = TriggerState.Active;
				}
			}
			this.SetVisible(false);
		}
	}

	/// <summary>
	/// An enemy counts as the boss when this is a boss fight and its Name equals the first initial
	/// spawn name, so wave enemies with that name also count.
	/// </summary>
	public virtual Boolean IsActorBoss(ActorController ctrl)
	{
		return bossFight && inUseSettings.namesOfEnemiesToSpawn.Length > 0 && inUseSettings.namesOfEnemiesToSpawn[0] == ctrl.Name;
	}

	/// <summary>
	/// True when hidden or without a player; otherwise compares the mean squared enemy distance
	/// with the squared threshold. Example: a threshold of 50 and enemies at 30 and 60 give (900 +
	/// 3600) / 2 = 2250, under 2500, so false.
	/// </summary>
	public Boolean EnemiesTooFar()
	{
		if (!this.isVisible || !PlayerController.InstanceExists)
		{
			return true;
		}

		float distanceToTarget = 0.0f;
		int processed = 0;
		Vector3 playerPosition = PlayerController.Instance.transform.position;
		foreach (StateControllerActor enemy in this.enemies)
		{
			if (enemy.ActorController != null)
			{
				distanceToTarget += (enemy.ActorController.transform.position - playerPosition).sqrMagnitude;
				++processed;
			}
		}

		return distanceToTarget / processed > this.unspawnDistanceThreshold*this.unspawnDistanceThreshold;
	}
	
	/// <summary>
	/// Restores the saved combat position, flattened to y 0, unless the scene was loaded from an
	/// interior with a non-zero start position; the interior position is applied last in either
	/// case.
	/// </summary>
	public override void SetPlayerPosition()
	{
		base.SetPlayerPosition();

        PlayerStartPositionManager startPositionManager = SyberioExplicitSingletonComponent<PlayerStartPositionManager>.Instance;
		if (!startPositionManager.LoadedFromInterior || startPositionManager.StartPosition == Vector3.zero)
		{
			if (this.serializableStateSettings.lastPlayerPos != Vector3.zero)
			{		
				// SetTransform takes a Transform, so a new GameObject carries the target position.
				Transform transform = new GameObject().transform;
				Vector3 spawnPosition = this.serializableStateSettings.lastPlayerPos;
				spawnPosition.y = 0.0f;
				transform.position = spawnPosition;
                SetTransform(PlayerController.Instance.gameObject.transform, transform, false);
				PlayerController.Instance.SetLookAngle(this.serializableStateSettings.lastPlayerRot.y);
				PlayerController.Instance.ResetInputFlags();
                if (PlayerController.Instance.collisionInfo != null)
                {
                    PlayerController.Instance.collisionInfo.Reset();
                }
			}
		}	
		PlayerController.Instance.SetPositionIfLoadedFromInterior();	
	}

	/// <summary>
	/// Three independent reactive hints share one popup: the boss punch hint during a repeated boss
	/// daze, a one-off fullscreen block overlay, and a limited block reminder. Hint keys depend on
	/// whether two-hand touch controls are set.
	/// </summary>
	protected virtual void DoFightHintUpdate()
	{
		if (BsPopupMessage.InstanceExists)
		{
			BsPopupMessage popupMessage = BsPopupMessage.Instance;
			Vector2 hintPos = new Vector2(Screen.width/2, popupMessage.DefaultHintY);
			ControlType controlType = ControlType.Touch1h;
			if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls)
			{
				controlType = ControlType.Touch2h;
			}
			
			String bossPunchHint = null;
			String blockHint = null;
			String dodgeHint = null;

			switch (controlType)
			{
				case ControlType.Touch1h:
				{
					bossPunchHint = "#TUT_HINT_BOSSPUNCH_1h#";
					dodgeHint = "#TUT_HINT_DODGEDAMAGE_1h#";
					blockHint = "#TUT_HINT_BLOCKDAMAGE_1h#";
					break;
				}				
				case ControlType.Touch2h:
				{
					bossPunchHint = "#TUT_HINT_BOSSPUNCH_2h#";
					dodgeHint = "#TUT_HINT_DODGEDAMAGE_2h#";
					blockHint = "#TUT_HINT_BLOCKDAMAGE_2h#";
					break;
				}
				case ControlType.Keyboard:
				{
					bossPunchHint = "#TUT_HINT_BOSSPUNCH_PC#";
					dodgeHint = "#TUT_HINT_DODGEDAMAGE_PC#";
					blockHint = "#TUT_HINT_BLOCKDAMAGE_PC#";
					break;
				}
			}

			// Boss Punch Hint
			if (this.bossFight && this.boss != null && this.boss.ActorController != null)
			{
				// Phase example: boss dazed gives FirstStun; if the daze ends without entering the
				// QTE state it becomes SecondStun, and entering the QTE state instead returns it
				// to None.
				switch (this.BossPunchHintPhase)
				{
					case BossHintPhase.None:
					{
						// Check for boss stun
						if (this.boss.ActorController.stateCatalog.curState is ASDazed)
						{
							this.BossPunchHintPhase = BossHintPhase.FirstStun;
							Debug.Log("Acknowledging first boss stun phase");
						}
						break;
					}

					case BossHintPhase.FirstStun:
					{
						// Check for boss unstun
						// ASQTE = failed counter
						if (this.boss.ActorController.stateCatalog.curState is ASQTE)
						{
							this.BossPunchHintPhase = BossHintPhase.None;
							Debug.Log("Player seems to have failed (or succeeded) with the QTE");
						}
						else if (!(this.boss.ActorController.stateCatalog.curState is ASDazed))
						{
							this.BossPunchHintPhase = BossHintPhase.SecondStun;
							Debug.Log("QTE timed out");
						}
						break;
					}

					case BossHintPhase.SecondStun:
					{
						// Check for another stun and display hint
						if (this.boss.ActorController.stateCatalog.curState is ASDazed &&
							SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsCombatHUD)
						{
							if (!BsInventory.InstanceExists || !BsInventory.Instance.IsVisible)
							{
								if (!popupMessage.Visible || popupMessage.VisibleMessage != bossPunchHint)
								{
									popupMessage.ShowMessage(bossPunchHint, hintPos);
									// Leaves the switch so the hide check below does not remove
									// the hint just shown.
									break;
								}
							}
						}
						if (popupMessage.Visible && popupMessage.VisibleMessage == bossPunchHint)
						{
							popupMessage.HideMessage(false);
						}
						break;
					}
				}
			}
			else
			{
				if (popupMessage.Visible && popupMessage.VisibleMessage == bossPunchHint)
				{
					popupMessage.HideMessage(false);
				}
			}

			// Emergency "you're going to die" response; invokes once until player successfully blocks or dodges access QTE
			if (!this.HasDoneBigDerpReminder && PlayerController.Instance.IsPlayingLikeVeryStupid && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted && SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsCombatHUD)
			{
				if (!BsInventory.InstanceExists || !BsInventory.Instance.IsVisible)
				{
					// Shown once per controller, and the player's count of hits sustained without
					// response is zeroed.
					this.HasDoneBigDerpReminder = true;
					PlayerController.Instance.hitsSustainedWithoutResponse = 0;
					if (BsTutorialFullscreenOverlay.InstanceExists)
					{
						switch (controlType)
						{
							case ControlType.Touch1h:
							{
								BsTutorialFullscreenOverlay.Instance.ShowOverlay(BlockOverlayName1H);
								break;
							}				
							case ControlType.Touch2h:
							{
								BsTutorialFullscreenOverlay.Instance.ShowOverlay(BlockOverlayName2H);
								break;
							}
						}
					}
				}
			}

			// Garden variety "you're not getting hit but not doing anything" response; never displays more than the first time; never displays when player is getting hit
			if (PlayerController.Instance.IsPlayingLikeStupid && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted && SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsCombatHUD && (!BsInventory.InstanceExists || !BsInventory.Instance.IsVisible))
			{
				if (!popupMessage.Visible || (popupMessage.VisibleMessage != blockHint && popupMessage.VisibleMessage != dodgeHint))
				{
                    // Limited by the saved reminder count; this controller adds at most 1 to it,
                    // though it may show the hint again while still under the limit.
                    if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TimesBlockReminded < BsGame.Instance.GameplaySettings.HintSettings.MaxBlockReminders)
                    {
                        if (!this.HasDoneDerpReminder)
                        {
                            this.HasDoneDerpReminder = true;
                            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TimesBlockReminded++;
                        }
                        Debug.Log("Showing block hint");
                        popupMessage.ShowMessage(blockHint, hintPos);
                    }
				}
			}
			else if (popupMessage.Visible && popupMessage.VisibleMessage == blockHint)
			{
				popupMessage.HideMessage(false);
			}
		}
	}    

    /// <summary>
    /// Starts from qteNode with no prescribed QTE, then takes the qteNodes entry nearest the player
    /// by squared distance that accepts this enemy. An empty ValidEnemies list accepts any enemy;
    /// otherwise a listed default type or the enemy's class must match, and the boss-only and
    /// not-boss flags must agree with IsActorBoss.
    /// </summary>
    public virtual void PrepareQTE(EnemyController enemy)
    {
        this.qteEnemy = enemy;
        if (this.qteNode != null)
        {
            this.selectedQTENode = this.qteNode.transform;
        }
        else
        {
            this.selectedQTENode = null;
        }
        this.prescribedQTE = null;
        if (this.qteNodes != null && PlayerController.InstanceExists)
        {
            QuickTimeEventController.QTENodeSettings nearestNode = null;
            Single nearestDistance = Single.MaxValue;
            PlayerController player = PlayerController.Instance;
            for (Int32 i = 0; i < this.qteNodes.Length; ++i)
            {
                QuickTimeEventController.QTENodeSettings settings = this.qteNodes[i];
                Boolean shouldConsider = false;
                if (settings.ValidEnemies.Length == 0)
                {
                    shouldConsider = true;
                }
                else
                {
                    for (Int32 j = 0; j < settings.ValidEnemies.Length; ++j)
                    {
                        EnemyController.EnemyType type = settings.ValidEnemies[j];
                        if (type == default(EnemyController.EnemyType) || type == enemy.EnemyClass)
                        {
                            Boolean isBoss = this.IsActorBoss(enemy);
                            if (!settings.BossEnemyOnly || isBoss)
                            {
                                if (!settings.NotBossEnemy || !isBoss)
                                {
                                    shouldConsider = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (shouldConsider)
                {
                    Single thisDistance = (player.transform.position - settings.qteNode.position).sqrMagnitude;
                    if (thisDistance < nearestDistance)
                    {
                        nearestDistance = thisDistance;
                        nearestNode = settings;
                    }
                }
            }
            if (nearestNode != null)
            {
                this.selectedQTENode = nearestNode.qteNode;
                this.prescribedQTE = nearestNode.prescribedQTE;
            }
        }
    }

    public virtual Boolean HasQTENode()
    {
        return this.selectedQTENode != null;
    }

    public virtual Transform GetQTENode()
    {
        return this.selectedQTENode;
    }

    public virtual String GetPrescribedQTE()
    {
        return this.prescribedQTE;
    }

	/// <summary>
	/// Re-awards a unique shard that was dropped earlier as a prefab but not picked up, using the
	/// saved itemListIndex. It then builds the shared name lookups once per process.
	/// </summary>
	private void StartItemDrop()
	{
		if (this.serializableStateSettings.hasDroppedSpecificItem && !this.serializableStateSettings.hasPickedUpDroppedItem && this.serializableStateSettings.itemDropType == InventoryItem.ITEMDROPTYPE.PREFAB)
		{
			this.DropShard((InventoryItem.UniqueItemDrops)this.serializableStateSettings.itemListIndex);
		}

		if (!dropLookupsInitialized)
		{
			for (Int32 i = 0; i < (Int32)BsTechniques.Count; i++)
			{
				// Maps the enum name of each value from 0 up to Count - 1 back to the value.
				techniqueTypeNames.Add(Enum.GetName(typeof(BsTechniques), i), (BsTechniques)i);
			}
			for (Int32 i = 0; i < (Int32)InventoryItem.InventoryItemType.Count; i++)
			{
				itemTypeNames.Add(Enum.GetName(typeof(InventoryItem.InventoryItemType), i), (InventoryItem.InventoryItemType)i);
			}
			dropLookupsInitialized = true;
		}
		this.AwardNotDrop = true;
	}

    /// <summary>
    /// Awards the card only when the player has unlocked the technique, then marks the specific
    /// drop as done; returns false otherwise.
    /// </summary>
    private Boolean DropTechniqueCard(BsTechniques technique)
    {
        if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.isTechniqueUnlocked(technique))
        {
            BsTechnique.Collect(technique, 1);
            this.serializableStateSettings.hasDroppedSpecificItem = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same rule as DropTechniqueCard, for inventory items.
    /// </summary>
    private Boolean DropInventoryItem(InventoryItem.InventoryItemType itemType)
    {
        if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsItemUnlocked(itemType))
        {
            InventoryItem.Collect(itemType);
            this.serializableStateSettings.hasDroppedSpecificItem = true;
            return true;
        }
        return false;
    }

	/// <summary>
	/// Looks up the row for this unique item in BsGame's shared settings; a shard already collected
	/// is not awarded again. Returns true only when it collects.
	/// </summary>
	private Boolean DropShard(InventoryItem.UniqueItemDrops uniqueItem)
	{
		if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioIntRow[] shardIDs = BsGame.Instance.ItemDropSettings.ShardsBarrierAndId;
			if (shardIDs != null && shardIDs.Length > (int)uniqueItem)
			{
				SyberioIntRow shardBarrierAndID = shardIDs[(Int32)uniqueItem];
				if (shardBarrierAndID != null && shardBarrierAndID.row.Length >= 2 && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsShardCollected(shardBarrierAndID[0], shardBarrierAndID[1]))
				{
					BsCollectableShard.CollectShard(shardBarrierAndID[0], shardBarrierAndID[1]);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With shouldAward the prefab's collectable is awarded directly and marked picked up;
	/// otherwise an instance is placed at itemPosition and tied to a scene controller, the current
	/// one if none is given. Both paths record the drop and its position.
	/// </summary>
	private Boolean DropObjectFromPrefab(GameObject prefab, Vector3 itemPosition, BsSceneStateController sceneController)
	{
		if (null == prefab)
		{
			Debug.LogWarning("Combat trying to drop an object with no prefab specified.", BsGame.Instance);
			return false;
		}

		Boolean shouldAward = true;
		if (!shouldAward && itemPosition == Vector3.zero)
		{
			if (qteNode != null)
			{
				itemPosition = (this.qteNode.transform.position);
				itemPosition.y = BsGame.Instance.ItemDropSettings.DropHeight;
			}
			else
			{
				Debug.LogWarning("No QTE node for this combat. Awarding drop directly.");
				shouldAward = true;
			}
		}

		if (shouldAward)
		{
			BsCollectableItemBase collectableBase = prefab.GetComponent<BsCollectableItemBase>();
			if (null != collectableBase)
			{
				collectableBase.CollectItem(false);
			}
			serializableStateSettings.hasPickedUpDroppedItem = true;
		}
		else
		{
            GameObject anInstance = (GameObject)GameObject.Instantiate(prefab, itemPosition, Quaternion.identity);
			BsCollectableItemBase collectableBase = anInstance.GetComponent<BsCollectableItemBase>();
			if (null != collectableBase)
			{
				collectableBase.SetupTriggersAndSaveState();

				if (sceneController == null)
				{
					collectableBase.SceneController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
				}
				else
				{
					collectableBase.SceneController = sceneController;
				}
			}
		}

		serializableStateSettings.hasDroppedSpecificItem = true;
		serializableStateSettings.itemDropPosition = itemPosition;
		return true;
	}

    /// <summary>
    /// Map marker removed in DropItem when the map menu exists.
    /// </summary>
    private Syberio2DMap.Marker itemMarker;
    /// <summary>
    /// Static, so shared by all combat controllers and filled once by StartItemDrop.
    /// </summary>
    private static Boolean dropLookupsInitialized = false;
    private static Dictionary<String, BsTechniques> techniqueTypeNames = new Dictionary<string, BsTechniques>();
    private static Dictionary<String, InventoryItem.InventoryItemType> itemTypeNames = new Dictionary<string, InventoryItem.InventoryItemType>();

	/// <summary>
	/// Called from EndCombat. Tries the configured unique shard first, unless it is once-only and
	/// already dropped, and stops on success. Otherwise a random spirit fragment may follow, but
	/// only when stones are spendable and fragment challenges are disallowed.
	/// </summary>
	public void DropItem()
	{
		if(!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || !SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists)
		{
			return;
		}

		if (this.itemMarker != null && BsMapMenu.InstanceExists)
		{
			BsMapMenu.Instance.Map.RemoveMarker(itemMarker);
		}

        if (!this.serializableStateSettings.hasDroppedSpecificItem || !this.itemDropSettings.DropSpecificItemOnce)
        {
            if (this.itemDropSettings.UniquePrefabToDrop != InventoryItem.UniqueItemDrops.Count && DropShard(this.itemDropSettings.UniquePrefabToDrop))
            {
                this.serializableStateSettings.hasDroppedSpecificItem = true;
                return;
            }
        }

        if ((SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CanSpendStones) || this.canDoFragmentChallenge)
        {
            return;
        }

        ItemDropChances chances = this.itemDropSettings.UseGlobalChances ? BsGame.Instance.ItemSettings.ItemDropChances : this.itemDropSettings.DropChances;
        Single chance = chances.GetDropChance();
        // Returns on a near-zero chance or a failed roll: with chance 0.75, a roll of 0.8 gives
        // nothing.
        if (chance < 0.00001f || UnityEngine.Random.Range(0.0f, 1.0f) >= chance)
        {
            return;
        }

        Int32 previousFragmentCount = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SpiritFragments;
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddSpiritFragment(false);
        // The notification is shown for new counts 1 and 2 only; reaching 3 from 2 shows nothing
        // here.
        if (SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists && previousFragmentCount + 1 < 3)
        {
            SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayFragment(previousFragmentCount + 1);
        }
	}

    /// <summary>
    /// Selects hint keys and overlay names in DoFightHintUpdate.
    /// </summary>
    protected enum ControlType
    {
        Touch1h,
        Touch2h,
        Keyboard
    }

    /// <summary>
    /// Values of BossPunchHintPhase, advanced in DoFightHintUpdate.
    /// </summary>
    protected enum BossHintPhase
    {
        None,
        FirstStun,
        SecondStun
    }
}
