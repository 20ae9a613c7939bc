/*
 * Runs one gameplay scene and keeps its saved state. Start fills an enemy pool from the child
 * combat controllers, then Initialise loads the scene save and walks the state, item, barrier and
 * button controllers. Each controller is keyed by its full transform path: it either takes its
 * settings from the loaded save or writes its own into the shared SerializableSceneSettings.
 * Initialise then picks one state controller to make active. Each later save is serialized at once
 * and written by an AsyncSave task on the game's disk queue. The first save after initialisation
 * while checkpointSaved is false counts as a checkpoint, and that save's folder is then copied to
 * the Checkpoint folder. Static helpers copy, restore and delete save folders; pausing and
 * timescale lerping also live here.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

//---------------------------------------------------------
// The BsSceneController will be in control of the gameplay 
//---------------------------------------------------------

public class BsSceneController : SyberioExplicitSingletonComponent<BsSceneController>
{
	/// <summary>
	/// Written into every scene save as a System.Version; on load, LoadedObjectVersionDelegate
	/// compares the stored version with this string and only logs a warning when they differ.
	/// </summary>
	public const string CurrentVersion = "1.0.2";
	/// <summary>
	/// Passed to the BSUtil loader on both the main and the backup load attempt, next to the key
	/// buffer and the device id bytes; how it is compared happens inside that loader.
	/// </summary>
	public System.Version LastOldKeyVersion = new System.Version("1.0.1");

	/// <summary>
	/// Appended to the last loaded scene name to build SavePath, so each scene gets its own file in
	/// the Current folder, with a .bak copy beside it.
	/// </summary>
	private const string SavePathSuffix = ".scn.json";

	//-------------------------------------------------------------------------
	[System.Serializable]
	public class SceneMapSettings
	{
		public string MapName;
		public Vector2 Origin;
		public float Rotation;
		public Vector3 InteriorWorldCoord;
		public float Scale = 0.015f;
	}
	/// <summary>
	/// Fallback for InitSceneStateControllers. It wins over other activeAtStart controllers,
	/// becomes the active one when no other controller qualifies, and positions the player when the
	/// chosen controller is neither a navigation nor a combat controller.
	/// </summary>
	public BsSceneStateController defaultController = null;
	/// <summary>
	/// Its actor is set to the PlayerController's game object in Initialise, after the state
	/// controllers have been set up.
	/// </summary>
	public BsSceneStateController.StateControllerActor defaultPlayer = null;
	
	/// <summary>
	/// Built once per run from the children of the "Gameplay" object and keyed by full transform
	/// path; because the map stays non-null afterwards, later Init calls reuse it and only reapply
	/// the saved state.
	/// </summary>
	public SyberioSerializableDictionary<string, BsItemStateController> itemControllers = null;
	public SyberioSerializableDictionary<string, DemonBarrierController> barrierControllers = null;
	public SyberioSerializableDictionary<string, Bs3DButtonActivateController> buttonControllers = null;

	public SceneMapSettings sceneMapSettings = null;

	public string WilliamFootstepParticles = "runningDust";

	/// <summary>
	/// Each channel is divided by 255 to get the 0 to 1 range that Unity's Color expects, for
	/// example 112 becomes about 0.44.
	/// </summary>
	public Color SceneDustColour = new Color( 112.0f / 255.0f, 99.0f/255.0f, 88.0f/255.0f );

	/// <summary>
	/// Initialise raises the player's chapter to this value when it is lower, and then resets
	/// power, moves and some unlocks to fit the forced chapter.
	/// </summary>
	public BsChapters MinimumChapter;

	[System.Serializable]
	public class SerializableSceneSettings
	{
		/// <summary>
		/// Holds trigger object names, not full paths. Save fills it from cachedCameraTriggers and
		/// Load resolves the names with GameObject.Find, which returns the first object it finds
		/// with that name.
		/// </summary>
		[SerializeField] public List<string> lastCameraTriggers;
		[SerializeField] public string lastStormTrigger;
		/// <summary>
		/// An empty string means no trigger is queued. EnqueueTrigger sets it, DequeueTrigger
		/// clears it, and FireQueuedTrigger fires the named trigger during Initialise.
		/// </summary>
		[SerializeField] public string queueTriggerName = string.Empty;
		/// <summary>
		/// Keyed by full transform path. InitSceneStateControllers and the item, barrier and button
		/// Init methods fill these dictionaries, either from the loaded save or from each
		/// controller's current settings.
		/// </summary>
		[SerializeField] public SyberioSerializableDictionary<string, BsSceneStateController.SerializableStateSettings> SceneControllerStateSettings = null;
		[SerializeField] public SyberioSerializableDictionary<string, BsItemStateController.SerializableItemSettings> ItemControllerStateSettings = null;
		[SerializeField] public SyberioSerializableDictionary<string, DemonBarrierController.SerializableBarrierSettings> BarrierStateSettings = null;
		[SerializeField] public SyberioSerializableDictionary<string, Bs3DButtonActivateController.SerializableButtonSettings> ButtonStateSettings = null;
		/// <summary>
		/// False means the next save after initialisation is taken as a checkpoint. AsyncSave sets
		/// it to true when such a save is queued, and sets it back to false if that write fails;
		/// QueueCheckpoint and Initialise also clear it.
		/// </summary>
		[SerializeField] public bool checkpointSaved = false;
	}
	/// <summary>
	/// Load replaces this whole object when a file is read; otherwise the serialized instance is
	/// used. Save calls Clear on its lastCameraTriggers, so that list must exist.
	/// </summary>
	[SerializeField] private SerializableSceneSettings serializableSceneSettings = null;

	[System.Serializable]
	public class SkippedChapterPlayerStartInfo
	{
		public Transform	StartPosition = null;
		public BsTrigger	StartTrigger = null;
		/// <summary>
		/// Count acts as "no chapter": Initialise skips entries that still hold it.
		/// </summary>
		public BsChapters	Chapter = BsChapters.Count;
	}
	/// <summary>
	/// Used only when no previous save was loaded. The first entry whose Chapter matches the
	/// player's current chapter moves the player and/or fires its trigger, and the search stops
	/// there.
	/// </summary>
	[SerializeField] private SkippedChapterPlayerStartInfo[] skippedChapterPlayerStartInfo = null;

	/// <summary>
	/// Rebuilt by each InitSceneStateControllers call; SetPaused walks it and skips the walk while
	/// it is null.
	/// </summary>
	protected SyberioSerializableDictionary<string, BsSceneStateController> stateControllers;
	private BsSceneStateController currentlyActiveController;
	private BsSceneStateController	previouslyActiveController;
	
	private Camera currentCamera;

	/// <summary>
	/// Set only at the very end of Initialise. Until then SetActiveController does not save,
	/// QueueCheckpoint does nothing, and AsyncSave never marks a save as a checkpoint.
	/// </summary>
	private bool isInitialized;

	private BsCombatController visibleCombatController;
	public BsCombatController VisibleCombatController 
	{
		get { return visibleCombatController; }
		// Resets the outgoing controller only when the value actually changes, so assigning the
		// same controller again does not reset it.
		set
		{ 
			if (visibleCombatController != value) {
				if (visibleCombatController != null) {
					visibleCombatController.Reset();
				}
				visibleCombatController = value;
			}
		}
	}
	/// <summary>
	/// Update ticks it every frame, SetActiveController resets it on every switch, and
	/// UpdateTimescale pushes each lerped timescale into it.
	/// </summary>
	private SlowMotionHandler slowMotionHandler = new SlowMotionHandler();
	private ShaderSetupHelper shaderHelper;
	
	/// <summary>
	/// Created near the end of Initialise; the register, unregister and clear methods expect it to
	/// exist by then.
	/// </summary>
	private List<ITemporaryObject> temporaryObjects;

	public bool isInterior;
	public bool disableAllGameplay;
	/// <summary>
	/// Set from Load's result at the start of Initialise. The Init methods use it to choose between
	/// taking controller state from the save and writing the controllers' current state into it.
	/// </summary>
	public bool LoadedPreviousSettings
	{
		get;
		set;
	}

	/// <summary>
	/// AsyncSave reads this on the calling thread when it is constructed, before the task is
	/// queued.
	/// </summary>
	public static SyberioUtils.IOSettings IOSettings { get { return BsGame.Instance.IOSettings; } }
	public BsSceneController.SerializableSceneSettings SceneSettings { get { return serializableSceneSettings; } }

	// The game object to activate when in a scene where the arena is in darkness
	public GameObject DarkRoom;
	
	/// <summary>
	/// SetLastCameraTrigger prunes this list down to triggers that still contribute fog, camera or
	/// follow settings. Save stores their names and Load fires them again.
	/// </summary>
	private List<BsSetCameraParamTriggerBehaviour> cachedCameraTriggers = new List<BsSetCameraParamTriggerBehaviour>();
	private BsSetStormValuesTriggerBehaviour cachedStormTrigger;
	
	/// <summary>
	/// These three fields are shared by SetPaused, ResetTimescale and the UpdateTimescale
	/// coroutine. While lerpingTimescale is true, changing lerpingToTimescale or timeScaleRate
	/// retargets the running coroutine instead of starting another one.
	/// </summary>
	bool lerpingTimescale;
	float lerpingToTimescale;
	float timeScaleRate;
	
	//Need these global paths so our interactive pages work
	public static string SceneSaveFolder { get { return Path.Combine(SyberioUtils.SaveDataPath, "Scenes"); } }
	public static string CurrentChapterSaveFolder { get { return Path.Combine(SceneSaveFolder, "Current"); } }
	public static string CheckpointSaveFolder { get { return Path.Combine(SceneSaveFolder, "Checkpoint"); } }
	/// <summary>
	/// Read at call time from SyberioSceneLoader's last loaded scene name, so the path follows
	/// whichever scene was loaded most recently.
	/// </summary>
	private static string SavePath { get { return Path.Combine(CurrentChapterSaveFolder, SyberioSceneLoader.Instance.LastLoadedSceneName) + SavePathSuffix; } }
	/// <summary>
	/// AsyncSave copies the previous file here before it overwrites the main one, and Load falls
	/// back to this file when the main one fails to load.
	/// </summary>
	private static string BackupSavePath { get { return SavePath + ".bak"; } }

	public bool DisableSlowMotion = false;
	/// <summary>
	/// FindObjectsOfType returns only active objects. Every barrier found is destroyed, every state
	/// controller except navigation ones is unparented and destroyed, and each trigger's collider
	/// is disabled so it can no longer fire.
	/// </summary>
	private void DisableGameplay( )
	{
		// Destroy all traps
		DemonBarrierController[] barrierControllers = (DemonBarrierController[])GameObject.FindObjectsOfType( typeof( DemonBarrierController ) );
		foreach ( DemonBarrierController barrier in barrierControllers )
		{
			GameObject.Destroy( barrier.gameObject );
		}
		
		// Destroy all controllers
		BsSceneStateController[] stateControllers = GameObject.FindObjectsOfType( typeof( BsSceneStateController ) ) as BsSceneStateController[];
		foreach ( BsSceneStateController controller in stateControllers )
		{
			if ( !(controller is BsNavigationController) )
			{
				controller.transform.parent = null;
				GameObject.Destroy( controller.gameObject );
			}
		}
		
		// Disable all triggers
		BsTrigger[] triggers = GameObject.FindObjectsOfType( typeof( BsTrigger ) ) as BsTrigger[];
		foreach ( BsTrigger trigger in triggers )
		{
			Collider triggerCollider = trigger.gameObject.GetComponent<Collider>();
			if ( null != triggerCollider )
			{
				triggerCollider.enabled = false;
			}
		}
	}
	/// <summary>
	/// The setter also calls UpdateUICamera, which places the new camera into UI camera slot 1.
	/// </summary>
	public UnityEngine.Camera CurrentCamera { get { return currentCamera; } set { currentCamera = value; UpdateUICamera(); } }
	public SlowMotionHandler SlowMo { get { return slowMotionHandler; } set { slowMotionHandler = value; } }

	//---------------------------------------------------------
	public bool IsCurrentControllerShootingGallery
	{
		// Recomputed on every SetActiveController call from the type of the new controller.
		get;
		private set;
	}

	//---------------------------------------------------------
	public BsSceneStateController CurrentController
	{
		get{ return currentlyActiveController; }
	}
	
	//---------------------------------------------------------
	public BsSceneStateController PreviousController
	{
		get{ return previouslyActiveController; }
	}
	
	//---------------------------------------------------------
	public DemonBarrierController CurrentDemonBarrier
	{
		get;
		set;
	}

	//---------------------------------------------------------
	public EnemyPool EnemyPool
	{
		get;
		private set;
	}

	//---------------------------------------------------------
	public ShaderSetupHelper ShaderHelper
	{
		get { return shaderHelper; }
	}

	//---------------------------------------------------------
	void CheckForSameNamedObjects( MonoBehaviour[] behaviours )
	{
		// Full transform paths are the save keys, so two objects with the same path would share
		// one saved entry. This logs an error for every repeat after the first; the stored value
		// is never read, only its presence matters.
		Dictionary<string, string> nameTable = new Dictionary<string, string>( behaviours.Length );
		foreach ( MonoBehaviour mb in behaviours )
		{
			string fullName = mb.transform.FullName();
			if ( nameTable.ContainsKey( fullName ) )
			{
				Debug.LogError( "Duplicate named objects in scene, bad things will happen when saving/loading game: " + fullName, mb );
			}
			else
			{
				nameTable[ fullName ] = fullName;
			}
		}
	}

	//---------------------------------------------------------
	void Start()
	{
		// A fresh pool is created for each scene. Every active child combat controller reports its
		// enemy counts per key, and each pair is passed to EnsureEnemyInstances before Initialise
		// runs.
		EnemyPool = new EnemyPool();
		BsCombatController[] combatControllers = GetComponentsInChildren<BsCombatController>();
		foreach ( BsCombatController combatController in combatControllers )
		{
			System.Collections.Generic.Dictionary<string, int> enemyPoolCounts = combatController.GetEnemyPoolCounts();
			foreach ( System.Collections.Generic.KeyValuePair<string, int> pair in enemyPoolCounts )
			{
				EnemyPool.EnsureEnemyInstances( pair.Key, pair.Value );
			}
		}
		Initialise();
	}
	
	//---------------------------------------------------------
	protected virtual void Update()
	{
		slowMotionHandler.Update();

		// A combat controller that is not the active one stops being the visible one once its
		// enemies are too far away; the setter resets it.
		if( VisibleCombatController != null && currentlyActiveController != VisibleCombatController && VisibleCombatController.EnemiesTooFar() )
		{
			VisibleCombatController = null;
		}
	}

	//---------------------------------------------------------
	void LateUpdate()
	{
		// shaderHelper stays null until Initialise has looked it up, so nothing runs here before
		// that.
		if ( shaderHelper != null )
		{
			shaderHelper.CameraPreRender( CurrentCamera );
		}
	}

	//---------------------------------------------------------
	protected virtual void Initialise()
	{
		// The order matters here. Load must come before the Init calls, because they read
		// LoadedPreviousSettings and the settings object, which Load may replace.
		if (SyberioAudioManager.InstanceExists)
		{
			SyberioAudioManager.Instance.AddMissingSyberioAudioSources();
		}
		if (BSPlayerStats.InstanceExists)
		{
			BSPlayerStats.Instance.StartRecordingTime();
		}

		LoadedPreviousSettings = Load();

		bool needsCheckpointSave = false;
		// Interior scenes, or scenes entered from one, force a checkpoint: clearing
		// checkpointSaved on the loaded settings makes the save at the end of Initialise count as
		// a checkpoint.
		if ( isInterior || ( PlayerStartPositionManager.InstanceExists && PlayerStartPositionManager.Instance.LoadedFromInterior ) )
		{
			needsCheckpointSave = true;
			serializableSceneSettings.checkpointSaved = false;
		}

		if ( BSPlayerStats.InstanceExists )
		{
			BSPlayerStats playerStats = BSPlayerStats.Instance;

			playerStats.ResetForNewScene();

			// This relies on the chapter enum's order. Example: with MinimumChapter EP1_CP2 and a
			// player at EP1_CP1, the chapter becomes EP1_CP2 and full power is switched off. Techs
			// and the arena are unlocked because EP1_CP2 is above EP1_CP1, and the barrier
			// tutorial is marked done.
			if ( playerStats.CurrentChapter < MinimumChapter )
			{
				playerStats.CurrentChapter = MinimumChapter;
				Debug.Log( "Enforcing minimum chapter of " + MinimumChapter + " for this scene. Forcing full power off" );
				playerStats.FullPower = false;
				if ( playerStats.CurrentChapter > BsChapters.EP1_CP1 )
				{
					playerStats.TechsEnabled = true;
					playerStats.ArenaUnlocked = true;
				}
				if ( PlayerController.InstanceExists )
				{
					PlayerController.Instance.ResetMoves();
				}
				if ( MinimumChapter >= BsChapters.EP1_CP2 )
				{
					playerStats.TutorialState.BarrierTutorialCompleted = true;
				}
			}

			if ( playerStats.CurrentChapter == BsChapters.EP1_CP6 )
			{
				//Jump scare chapter, disable pylon visibility
				playerStats.SetShardCollected( 0, 0 );
				playerStats.SetShardCollected( 0, 1 );
				playerStats.SetShardCollected( 0, 2 );
				playerStats.SetShardCollected( 0, 3 );
				playerStats.SetShardCollected( 0, 4 );				
			}
		}

		// State controllers come first so the default player actor can be set afterwards; items,
		// barriers and buttons follow and each reads the same loaded settings.
		InitSceneStateControllers();

		if( defaultPlayer != null  && PlayerController.InstanceExists )
		{
			defaultPlayer.actor = PlayerController.Instance.gameObject;
		}

		InitItemControllers();
		InitBarrierControllers();
		InitButtonControllers();
		
		// Shader setup helper
		shaderHelper = transform.gameObject.GetComponent<ShaderSetupHelper>();
		if ( shaderHelper != null )
		{
			// The helper is found on this object; LateUpdate feeds it the current camera every
			// frame once it is set.
			shaderHelper.Set( false );
		}
		
		if ( PlayerController.InstanceExists )
		{
			PlayerController.Instance.OnLevelStart();
		}

		if (SyberioGame.InstanceExists)
		{
			BsGame.Instance.SetButtonsDefaultClickSound(null, null, null);
		}

		//Move player for start of chapters
		if ( !LoadedPreviousSettings && skippedChapterPlayerStartInfo != null )
		{
			foreach ( SkippedChapterPlayerStartInfo info in skippedChapterPlayerStartInfo )
			{
				// Entries still holding Count, and entries for other chapters, are skipped. This
				// loop uses BSPlayerStats.Instance and PlayerController.Instance without checking
				// that they exist.
				if ( info.Chapter == BsChapters.Count || info.Chapter != BSPlayerStats.Instance.CurrentChapter ) continue;

				if ( info.StartPosition != null )
				{
					PlayerController.Instance.transform.position = info.StartPosition.position;
					PlayerController.Instance.SetLookAngle( info.StartPosition.localEulerAngles.y );
				}
				if ( info.StartTrigger != null )
				{
					info.StartTrigger.Trigger(true);
				}

				break;
			}
		}

		// Created here, so objects registered before Initialise would have no list to join.
		temporaryObjects = new List<ITemporaryObject>( );
		
		// Make sure this is set up only after everything else to guarantee we won't break anything in case of an exception in the intialisation code
		UpdateUICamera();
		// Fired only after every controller has its restored state, so the trigger acts on the
		// loaded scene.
		FireQueuedTrigger();
		isInitialized = true;
		// This must run after all controllers have been restored, so the checkpoint captures their
		// state, and once isInitialized is set, so the save is taken as a checkpoint.
		if ( needsCheckpointSave && !serializableSceneSettings.checkpointSaved ) BsGame.Instance.Save( false );
	}
	
	//---------------------------------------------------------
	void UpdateUICamera()
	{
		// Replaces only when at least two UI cameras exist; index 1 is the second slot.
		if (CurrentCamera != null && UIManager.Exists() && UIManager.instance.uiCameras.Length > 1)
		{
			UIManager.instance.ReplaceCamera(1, CurrentCamera);
		}
	}

	//---------------------------------------------------------
	void InitSceneStateControllers()
	{
		// Initialise state controllers
		BsSceneStateController[] controllers = GetComponentsInChildren<BsSceneStateController>( true );
		// Passing true includes inactive children, so controllers on disabled objects also get
		// keys and saved state.
		stateControllers = new SyberioSerializableDictionary<string,BsSceneStateController>( controllers.Length );
		if ( serializableSceneSettings.SceneControllerStateSettings == null )
		{
			serializableSceneSettings.SceneControllerStateSettings = new SyberioSerializableDictionary<string,BsSceneStateController.SerializableStateSettings>( controllers.Length );
		}
		BsSceneStateController firstActiveController = null;
		BsSceneStateController lastActiveController = null;
		foreach ( BsSceneStateController controller in controllers )
		{
			string fullName = controller.transform.FullName();
			// When loaded state exists, the controller takes the saved settings; otherwise its own
			// current settings are recorded under its path for the next save.
			if ( LoadedPreviousSettings && serializableSceneSettings.SceneControllerStateSettings.ContainsKey( fullName ) )
			{
				controller.serializableStateSettings = serializableSceneSettings.SceneControllerStateSettings[ fullName ];
			}
			else
			{
				serializableSceneSettings.SceneControllerStateSettings[ fullName ] = controller.serializableStateSettings;
			}
			stateControllers[ fullName ] = controller;
			controller.OnStart();

			// Controllers saved as active are gathered first. Each one found before the last is
			// Initialised, so only the last saved active controller is kept. A change-scene
			// controller is never kept, even when it is saved as active.
			if ( controller.serializableStateSettings.isActive )
			{
				if ( controller is BsChangeSceneController )
				{
					// This should never ever happen
					Debug.LogWarning( "Found a change scene controller that was active at start.\nThis should NEVER happen. We probably have a broken checkpoint." );
					controller.Initialise( this );
					continue;
				}
				// Clearing activeAtStart here and below means each controller is judged by its
				// start flag only once.
				controller.activeAtStart = false;
				if ( lastActiveController != null )
				{
					lastActiveController.Initialise( this );
				}
				lastActiveController = controller;
			}
			else if ( controller.activeAtStart )
			{
				controller.activeAtStart = false;
				if ( firstActiveController == null )
				{
				    firstActiveController = controller;
				}
				else
				{
					// Ensure that the default is the one that is initialised
					if ( ( null != defaultController ) && ( ( controller == defaultController ) && ( firstActiveController != defaultController ) ) )
					{
						firstActiveController.Initialise( this );
						firstActiveController = controller;
					}
					else
					{
						controller.Initialise( this );
					}

					Debug.LogError( "DUPLICATE START CONTROLLERS" );
				}
			}
			else
			{
				controller.Initialise( this );
			}

			if( controller.serializableStateSettings.isEnemyVisible )
			{
				controller.SetVisible( true );
			}
		}
		// Never allow nothing to be active
		if ( lastActiveController == null )
		{
			if ( firstActiveController != null )
			{
				lastActiveController = firstActiveController;
			}
			else if ( defaultController != null )
			{
				lastActiveController = defaultController;
			}
		}
		else if ( firstActiveController != null )
		{
			firstActiveController.Initialise( this );
		}
		// Force a particular controller active at start
		if ( lastActiveController != null )
		{
			Debug.Log( "Setting " + lastActiveController + " active at load time", lastActiveController );
			lastActiveController.Initialise( this );
			BsCombatController combatController = lastActiveController as BsCombatController;
			// Navigation and combat controllers place the player themselves; for any other chosen
			// controller the default controller's position is used when one is set.
			if ( ( ( lastActiveController as BsNavigationController ) != null ) || ( combatController != null ) )
			{
				lastActiveController.SetPlayerPosition();
			}
			else if ( defaultController != null )
			{
				defaultController.SetPlayerPosition();
			}

			BsCutsceneController cutsceneController = lastActiveController as BsCutsceneController;
			if ( cutsceneController != null )
			{
				cutsceneController.sceneStart = true;
			}

			if ( combatController )
			{
				// Each difficulty's AI delay is raised to at least the game's
				// MinInstantCombatAIDelay, so a combat started at load does not attack at once;
				// for example 0.2 with a minimum of 0.5 becomes 0.5.
				foreach ( BsCombatController.DifficultySettings setting in combatController.difficultySettings )
				{
					float defaultDelay = BsGame.Instance.GameplaySettings.GetDifficultySettings().MinInstantCombatAIDelay;
					setting.aiDelay = Mathf.Max( defaultDelay, setting.aiDelay );
				}
			}

			// This is the only controller switched on here; SetActiveController is not used, so no
			// save happens during loading.
			lastActiveController.SetActive( true, false );
		}
	}
	
	//---------------------------------------------------------
	void InitItemControllers()
	{
		// Initialise item controllers
		if ( itemControllers == null ) // Check to ensure we only do this once during run
		{
			itemControllers = new SyberioSerializableDictionary<string,BsItemStateController>();
			GameObject gameplay = GameObject.Find( "Gameplay" );
			if ( null != gameplay )
			{
				BsTrigger[] triggers = gameplay.GetComponentsInChildren<BsTrigger>( true );

				foreach ( BsTrigger trigger in triggers )
				{
					if ( trigger.saveInPlayerStats )
					{
						Debug.LogError( "SaveInPlayerStats not supported for triggers just yet." );
					}

					//NOTE: not adding resetNextScene triggers here as we don't need they don't persistent
					//only BsTrigger and BsCollectibles support resetNextScene true, chapter triggers are never saved really
					if ( !trigger.resetNextScene && trigger.gameObject.GetComponent( typeof( BsChapterController ) ) == null )
					{
						string fullName = trigger.transform.FullName( );
						if ( itemControllers.ContainsKey( fullName ) )
						{
							Debug.LogError( "Duplicate named objects in scene, bad things will happen when saving/loading game: " + fullName, trigger );
						}
						else
						{
							itemControllers[ fullName ] = trigger;
						}
					}
				}

				BsCollectableItemBase[] collectables = gameplay.GetComponentsInChildren<BsCollectableItemBase>( true );
				foreach ( BsCollectableItemBase collectableItem in collectables )
				{
					// Collectables run their own setup after the triggers have been mapped.
					collectableItem.SetupTriggersAndSaveState( );
				}
			}
		}
		
		// On a fresh start the old dictionary is dropped, so stale entries from an earlier save
		// cannot leak into the new one.
		if ( serializableSceneSettings.ItemControllerStateSettings == null || !LoadedPreviousSettings )
		{
			serializableSceneSettings.ItemControllerStateSettings = new SyberioSerializableDictionary<string,BsItemStateController.SerializableItemSettings>( itemControllers.Count );
		}
		foreach ( KeyValuePair<string, BsItemStateController> pair in itemControllers )
		{
			BsItemStateController itemController = pair.Value;
			// Items marked saveInPlayerStats keep their state in the player stats dictionary under
			// the same path key. All other items use the scene save, and both kinds are then
			// switched on or off from their settings.
			if ( itemController.saveInPlayerStats )
			{
				if ( BSPlayerStats.InstanceExists )
				{
					// Initialise from player stats
					if ( BSPlayerStats.Instance.CurrentItemStateSettings.ContainsKey( pair.Key ) )
					{
						itemController.serializableItemSettings = BSPlayerStats.Instance.CurrentItemStateSettings[ pair.Key ];
					}
					else
					{
						BSPlayerStats.Instance.CurrentItemStateSettings[ pair.Key ] = itemController.serializableItemSettings;
					}
				}
			}
			else
			{
				// Initialise from checkpoint save
				if ( LoadedPreviousSettings && serializableSceneSettings.ItemControllerStateSettings.ContainsKey( pair.Key ) )
				{
					itemController.serializableItemSettings = serializableSceneSettings.ItemControllerStateSettings[ pair.Key ];
				}
				else
				{
					serializableSceneSettings.ItemControllerStateSettings[ pair.Key ] = itemController.serializableItemSettings;
				}
			}
			itemController.SetActive( itemController.serializableItemSettings.isActive, false );
		}
	}
	
	//---------------------------------------------------------
	void InitBarrierControllers()
	{
		// Initialise barrier controllers
		if ( barrierControllers == null ) // Check to ensure we only do this once during run
		{
			barrierControllers = new SyberioSerializableDictionary<string,DemonBarrierController>();
			GameObject gameplay = GameObject.Find( "Gameplay" );
			if ( gameplay != null )
			{
				DemonBarrierController[] controllers = gameplay.GetComponentsInChildren<DemonBarrierController>( true );

				foreach ( DemonBarrierController controller in controllers )
				{
					string fullName = controller.transform.FullName();
					// extra safety to avoid the exception
					if ( barrierControllers.ContainsKey( fullName ) )
					{
						Debug.LogError( "Duplicate named objects in scene, bad things will happen when saving/loading game: " + fullName, controller );
					}
					else
					{
						barrierControllers[ fullName ] = controller;
					}
				}
			}
		}
		
		if ( serializableSceneSettings.BarrierStateSettings == null || !LoadedPreviousSettings )
		{
			serializableSceneSettings.BarrierStateSettings = new SyberioSerializableDictionary<string,DemonBarrierController.SerializableBarrierSettings>( barrierControllers.Count );
		}
		foreach ( KeyValuePair<string, DemonBarrierController> pair in barrierControllers )
		{
			DemonBarrierController barrierController = pair.Value;
			// Initialise from checkpoint save
			if ( LoadedPreviousSettings && serializableSceneSettings.BarrierStateSettings.ContainsKey( pair.Key ) )
			{
				barrierController.serializableBarrierSettings = serializableSceneSettings.BarrierStateSettings[ pair.Key ];
				barrierController.BarrierState = barrierController.serializableBarrierSettings.isActive ? DemonBarrierController.BarrierStates.Active : DemonBarrierController.BarrierStates.Disabled;
			}
			else
			{
				barrierController.BarrierState = barrierController.serializableBarrierSettings.isActive ? DemonBarrierController.BarrierStates.Active : DemonBarrierController.BarrierStates.Disabled;
				serializableSceneSettings.BarrierStateSettings[ pair.Key ] = barrierController.serializableBarrierSettings;
			}
			// Inactive barriers are switched off recursively, so their whole object hierarchy is
			// hidden.
			if( !barrierController.serializableBarrierSettings.isActive )
			{
				barrierController.gameObject.SetActiveRecursively( false );
			}
		}
	}
	
	//---------------------------------------------------------
	void InitButtonControllers()
	{
		// Initialise button controllers
		if ( buttonControllers == null ) // Check to ensure we only do this once during run
		{
			buttonControllers = new SyberioSerializableDictionary<string,Bs3DButtonActivateController>();
			GameObject gameplay = GameObject.Find( "Gameplay" );
			if ( gameplay != null )
			{
				Bs3DButtonActivateController[] controllers = gameplay.GetComponentsInChildren<Bs3DButtonActivateController>( true );
				buttonControllers = new SyberioSerializableDictionary<string,Bs3DButtonActivateController>( controllers.Length );
				foreach ( Bs3DButtonActivateController controller in controllers )
				{
					string fullName = controller.transform.FullName();
					// extra safety to avoid the exception
					if ( buttonControllers.ContainsKey( fullName ) )
					{
						Debug.LogError( "Duplicate named objects in scene, bad things will happen when saving/loading game: " + fullName, controller );
					}
					else
					{
						buttonControllers[ fullName ] = controller;
					}
				}
			}
		}
		
		if ( serializableSceneSettings.ButtonStateSettings == null || !LoadedPreviousSettings )
		{
			serializableSceneSettings.ButtonStateSettings = new SyberioSerializableDictionary<string,Bs3DButtonActivateController.SerializableButtonSettings>( buttonControllers.Count );
		}
		foreach ( KeyValuePair<string, Bs3DButtonActivateController> pair in buttonControllers )
		{
			Bs3DButtonActivateController buttonController = pair.Value;
			// Initialise from checkpoint save
			if ( LoadedPreviousSettings && serializableSceneSettings.ButtonStateSettings.ContainsKey( pair.Key ) )
			{
				buttonController.SetSerializableState( serializableSceneSettings.ButtonStateSettings[ pair.Key ] );
			}
			else
			{
				serializableSceneSettings.ButtonStateSettings[ pair.Key ] = buttonController.serializableButtonSettings;
			}
			buttonController.SetActive( buttonController.serializableButtonSettings.isActive, buttonController.serializableButtonSettings.hasPlayerInteracted );
		}
	}

	//---------------------------------------------------------
	public void SetActiveController( BsSceneStateController activeController )
	{
		// Switching to the controller that is already current does nothing and triggers no save.
		if ( currentlyActiveController == activeController )
		{
			return;
		}
		bool saved = false;
		if ( isInitialized )
		{
			// The save is skipped only when switching from a cutscene to a combat controller. In
			// every other initialised switch to a combat or cutscene controller, the new one is
			// flagged active, the old one inactive, and the save is taken before the switch.
			if ( null == currentlyActiveController as BsCutsceneController || null == activeController as BsCombatController )
			{
				BsCombatController combatController = activeController as BsCombatController;
				if ( null != combatController || activeController is BsCutsceneController )
				{
					activeController.serializableStateSettings.isActive = true;
					if ( null != combatController && PlayerController.InstanceExists )
					{
					    // A stored zero vector counts as unset, so the player's current position
					    // and rotation are recorded only once per combat controller.
					    if ( combatController.serializableStateSettings.lastPlayerPos == Vector3.zero )
					    {
					        combatController.serializableStateSettings.lastPlayerPos = PlayerController.Instance.transform.position;
					    }
						if ( combatController.serializableStateSettings.lastPlayerRot == Vector3.zero )
						{
							combatController.serializableStateSettings.lastPlayerRot = PlayerController.Instance.transform.rotation.eulerAngles;
						}
					}
					if ( currentlyActiveController != null )
					{
						currentlyActiveController.serializableStateSettings.isActive = false;
					}
				}
				// Save
				saved = BsGame.Instance.Save( false );
			}
		}
		if( currentlyActiveController != null )
		{
			// The exact type is compared, so subclasses of BsCombatController keep their
			// isEnemyVisible flag.
			if ( currentlyActiveController.GetType() == typeof( BsCombatController ) )
			{
				currentlyActiveController.serializableStateSettings.isEnemyVisible = false;
			}
			currentlyActiveController.SetActive( false, false );
		}
		previouslyActiveController = currentlyActiveController;
		currentlyActiveController = activeController;
		IsCurrentControllerShootingGallery = currentlyActiveController is BsShootingGalleryController ? true : false;
		slowMotionHandler.Reset();
		// Every switch after initialisation ends in one save; this covers the cutscene-to-combat
		// case, which is saved after the switch with the isActive flags left unchanged.
		if ( isInitialized && !saved )
		{
			// Save
			BsGame.Instance.Save( false );
		}
	}
	
	//---------------------------------------------------------
	public static bool BackupSaveDataForChapter( BsChapters chapter )
	{
		// Waits for queued disk tasks so pending writes are in the folder before it is copied.
		// Returns false when there is no current folder, and replaces any earlier backup for that
		// chapter.
		BsGame.Instance.AsyncDiskQueue.WaitForTasks();

		string currentSaveFolder = CurrentChapterSaveFolder;
		if ( !Directory.Exists( currentSaveFolder ) ) return false;

		string savePath = Path.Combine( SceneSaveFolder, chapter.ToString() );
		if ( Directory.Exists( savePath ) ) Directory.Delete( savePath, true );

		bool success = SyberioUtils.CopyDirectory( currentSaveFolder, savePath, true, null );

		return success;
	}

	//---------------------------------------------------------
	public static bool RestoreChapterSaveData( BsChapters chapter )
	{
		// The chapter copy is written over the current folder without deleting it first.
		BsGame.Instance.AsyncDiskQueue.WaitForTasks();

		string savePath = Path.Combine( SceneSaveFolder, chapter.ToString() );
		string currentSaveFolder = CurrentChapterSaveFolder;

		bool success = SyberioUtils.CopyDirectory( savePath, currentSaveFolder, true, null );
		
		return success;
	}
	
	//---------------------------------------------------------
	public static bool BackupSaveDataForCheckpoint()
	{
		BsGame.Instance.AsyncDiskQueue.EnqueueTask( new AsyncBackupCheckpoint( CurrentChapterSaveFolder, CheckpointSaveFolder ) );
		return true; //NOTE: true means save is backed up, which just got async and who knows the result...
	}
	
	//---------------------------------------------------------
	private class AsyncBackupCheckpoint : ISyberioAsyncTask
	{
		public SyberioAsyncTaskStatus Status { get; set; }
		
		private string currentChapterFolder;
		private string checkpointFolder;

		public AsyncBackupCheckpoint( string currentChapterFolder, string checkpointFolder )
		{
			this.currentChapterFolder	= currentChapterFolder;
			this.checkpointFolder		= checkpointFolder;
		}

		public bool Process()
		{
			if ( !Directory.Exists( currentChapterFolder ) )
				return false;
			if ( Directory.Exists( checkpointFolder ) )
				Directory.Delete( checkpointFolder, true );
			return SyberioUtils.CopyDirectory( currentChapterFolder, checkpointFolder, true, null );
		}

		public void Complete() {}
	}

	//---------------------------------------------------------
	public static bool RestoreCheckpoint()
	{
		// Waiting first lets any queued checkpoint backup or save finish before the copy runs.
		BsGame.Instance.AsyncDiskQueue.WaitForTasks();
		string savePath = CheckpointSaveFolder;
		string currentSaveFolder = CurrentChapterSaveFolder;
		bool success = SyberioUtils.CopyDirectory( savePath, currentSaveFolder, true, null );
		return success;
	}

	//---------------------------------------------------------
	public static bool DeleteCurrentSaveData()
	{
		BsGame.Instance.AsyncDiskQueue.WaitForTasks();

		string currentSaveFolder = CurrentChapterSaveFolder;

		// A missing folder counts as success. A failed delete is logged and reported as false
		// rather than thrown.
		if ( !Directory.Exists( currentSaveFolder ) )
		{
			return true;
		}

		bool success = true;
		try
		{
			Directory.Delete( currentSaveFolder, true );
		}
		catch ( System.Exception e )
		{
			Debug.LogWarning( "Failed to current save folder " + currentSaveFolder + " with error; " + e.Message );
			success = false;
		}

		return success;
	}

	//---------------------------------------------------------
	public void ClearAllTriggers()
	{
		Debug.Log( "Clearing all trigger states" );
		// Every mapped trigger that resets for the next scene is set active again, then a save is
		// queued.
		foreach ( KeyValuePair<string, BsItemStateController> pair in itemControllers )
		{
			BsTrigger trigger = pair.Value.gameObject.GetComponent<BsTrigger>();
			if ( trigger != null && trigger.resetNextScene )
			{
				trigger.serializableItemSettings.isActive = true;
			}
		}
		
		Save();
	}
	
	//---------------------------------------------------------
	public virtual void Save()
	{
		// Nothing is saved without a game instance, or while saving is disallowed. The storm
		// trigger name becomes null when none is cached.
		if ( SyberioGame.InstanceExists && BsGame.Instance.AllowSave )
		{
			// Cache triggers active at this point in the scene
			serializableSceneSettings.lastCameraTriggers.Clear();
			foreach ( BsSetCameraParamTriggerBehaviour trigger in cachedCameraTriggers )
			{
				serializableSceneSettings.lastCameraTriggers.Add( trigger.gameObject.name );
			}
			serializableSceneSettings.lastStormTrigger = ( cachedStormTrigger != null ) ? cachedStormTrigger.gameObject.name : null;

			// AsyncSave serializes the settings in its constructor, so changes made after this
			// call are not part of this save.
			BsGame.Instance.AsyncDiskQueue.EnqueueTask( new AsyncSave( serializableSceneSettings ) );
		}
	}

	public void QueueCheckpoint()
	{
		// Before initialisation this does nothing, because Initialise manages checkpointSaved
		// itself.
		if ( isInitialized )
		{
			serializableSceneSettings.checkpointSaved = false;
		}
	}
	
	//---------------------------------------------------------
	public virtual bool Load()
	{ 
		// Returns true only when a file, either the main one or the .bak, was read. Waiting first
		// ensures a queued save has finished writing before the file is read.
		if ( SyberioGame.InstanceExists && BsGame.Instance.saveLoadPlayerState )
		{
			BsGame.Instance.AsyncDiskQueue.WaitForTasks();

			//Load from our new global .scn file
			Exception ex;
			// The key buffer joins CameraHash and CountersData; the device id bytes go to the
			// loader as a separate argument.
			var assembledHashBuffer = SyberioUtils.CombineArrays( SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData );
			SerializableSceneSettings loadedSettings = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<SerializableSceneSettings>( SavePath, out ex, assembledHashBuffer, SyberioUtils.DeviceIdBytes, LastOldKeyVersion, LoadedObjectVersionDelegate );
			if ( ex != null )
			{
				Debug.Log( "Failed to load scene settings with exception: " + ex.Message );

				//Try the backup file
				loadedSettings = BSUtil.LoadObjectFromFileWithMetaFileSupportingOldEncryption<SerializableSceneSettings>( BackupSavePath, out ex, assembledHashBuffer, SyberioUtils.DeviceIdBytes, LastOldKeyVersion, LoadedObjectVersionDelegate );
				if ( ex != null )
				{
					Debug.Log( "Failed to load scene settings with exception: " + ex.Message );
				}
				else
				{
					Debug.Log( "Successfully loaded backup." );
				}
			}

			if ( loadedSettings != null )
			{
				serializableSceneSettings = loadedSettings;

				// Load cached triggers active at this point in the scene
				foreach ( string triggerName in serializableSceneSettings.lastCameraTriggers )
				{
					GameObject go = GameObject.Find( triggerName );
					if ( go != null )
					{
						BsSetCameraParamTriggerBehaviour trigger = go.GetComponent<BsSetCameraParamTriggerBehaviour>();
						if ( trigger != null )
						{
							cachedCameraTriggers.Add( trigger );
						}
					}
				}
				// Camera triggers are fired in list order, oldest first, so newer triggers
				// override older ones.
				FireLastCameraTrigger();
				if ( !string.IsNullOrEmpty( serializableSceneSettings.lastStormTrigger ) )
				{
					GameObject go = GameObject.Find( serializableSceneSettings.lastStormTrigger );
					if ( go != null )
					{
						cachedStormTrigger = go.GetComponent<BsSetStormValuesTriggerBehaviour>();
						// ImmediateSet makes the storm values apply at once on load.
						cachedStormTrigger.ImmediateSet = true;
						cachedStormTrigger.OnTriggerActivated();
					}
				}
                return true;
			}
		}
		return false;
	}

	//------------------------------------------------------------
	static private bool LoadedObjectVersionDelegate<SerializableSceneSettings>( System.Version loadedVersion, SerializableSceneSettings settings )
	{
		// The type parameter shares its name with the nested class, so settings is untyped here.
		// Any version is accepted; for example a file saved as 1.0.1 only logs the warning.
		if (loadedVersion.ToString() != CurrentVersion)
		{
			Debug.LogWarning("Serialized file is saved with a different version. Everything should be OK, but if it is not check version inconsistencies");
		}
		return true;
	}

	//---------------------------------------------------------
	public void SetPaused( bool isPaused, bool togglePlayerInput = false, bool LerpTimescale = false )
	{
		// Both branches use BSPlayerStats.Instance without checking that it exists.
		if( isPaused )
		{
			BSPlayerStats.Instance.PauseRecordingTime();
			if( togglePlayerInput && PlayerController.InstanceExists )
			{
				// Input is disabled and the player stopped immediately, but re-enabled only a
				// frame later by InputReenableCoroutine.
				PlayerController.Instance.InputEnabled = false;
				PlayerController.Instance.StopMoving();
			}
		}
		else
		{
			BSPlayerStats.Instance.ContinueRecordingTime();
			if( togglePlayerInput && PlayerController.InstanceExists )
			{
				StartCoroutine( InputReenableCoroutine() );
			}
		}
		
		if( stateControllers != null )
		{
			foreach( KeyValuePair<string, BsSceneStateController> pair in stateControllers )
			{
				// Only controllers whose game object is active are paused or resumed.
				if( pair.Value.gameObject.active )
				{
					pair.Value.SetPaused( isPaused );
				}
			}
		}

		if ( isPaused )
		{
			if ( LerpTimescale )
			{
				// A running lerp is retargeted at rate 1; otherwise a new one starts. At rate 1
				// going from 1 to 0 takes about one second of real time.
				if ( lerpingTimescale )
				{
					Debug.Log( "Updating lerp timescale" );
					lerpingToTimescale = 0.0f;
					timeScaleRate = 1.0f;
				}
				else
				{
					StartCoroutine( UpdateTimescale( 0.0f, 1.0f ) );
				}
			}
			else
			{
				// Setting the target as well stops a running lerp from pulling the timescale away
				// from the value set below.
				if ( lerpingTimescale )
				{
					lerpingToTimescale = 0.0f;
				}
				Time.timeScale = 0.0f;
			}
		}
		else
		{
			if ( LerpTimescale )
			{
				if ( lerpingTimescale )
				{
					Debug.Log( "Updating lerp timescale" );
					lerpingToTimescale = 1.0f;
					timeScaleRate = 1.0f;
				}
				else
				{
					StartCoroutine( UpdateTimescale( 1.0f, 1.0f ) );
				}
			}
			else
			{
				if ( lerpingTimescale )
				{
					lerpingToTimescale = 1.0f;
				}
				Time.timeScale = 1.0f;
			}
		}

		Paused = isPaused;

		// The game's pause is changed only when it differs, to avoid setting the same state twice.
		if (SyberioGame.InstanceExists && SyberioGame.Paused != isPaused)
		{
			BsGame.Instance.SetPaused(isPaused);
		}
	}
	
	//---------------------------------------------------------
	public bool TogglePause( bool disablePlayerInput )
	{
		// Player input is toggled along with the pause, with no lerp; the new paused state is
		// returned.
		SetPaused( !Paused, disablePlayerInput, false );
		return Paused;
	}
	
	//---------------------------------------------------------
	public void SetPlayerPosition()
	{
		if ( currentlyActiveController != null )
		{
			currentlyActiveController.SetPlayerPosition();
		}
	}

	[ContextMenu("Configure Scene")]
	public void ConfigureScene()
	{
		// This runs from the inspector context menu. The camera of the object named
		// 3rdPersonCamera becomes the default camera of every active child combat and navigation
		// controller.
		GameObject camGo = GameObject.Find("3rdPersonCamera");

		BsCombatController[] combatControllers = GetComponentsInChildren<BsCombatController>();

		foreach(var c in combatControllers)
		{
			c.defaultCamera = camGo.camera;
		}

		BsNavigationController[] navControllers = GetComponentsInChildren<BsNavigationController>();
		foreach(var c in navControllers)
		{
			c.defaultCamera = camGo.camera;
		}
	}

	//---------------------------------------------------------
	public bool	Paused
	{
		get;
		private set;
	}

	//---------------------------------------------------------
	public bool Initialized
	{
		get { return isInitialized; }
	}

	//---------------------------------------------------------
	/// <summary>
	/// Remembers a camera trigger to load when the scene is loaded at a checkpoint
	/// </summary>
	public void SetLastCameraTrigger( BsSetCameraParamTriggerBehaviour trigger )
	{
		// Round robin the last camera trigger so we don't load into a camera trigger that has nothing set
		Debug.Log( "Remembering last cam trigger " + trigger );
		cachedCameraTriggers.Add( trigger );
		bool foundFog = false;
		bool foundCamera = false;
		bool foundFollow = false;
		// The walk starts one below the newly added trigger, so the new trigger is not counted. An
		// older trigger is kept only if it is the newest one for some setting it sets. Example:
		// with A fog, B camera and C fog, adding D fog keeps C and B, removes A, and leaves B, C,
		// D.
		for ( int i = cachedCameraTriggers.Count - 2; i >= 0 ; --i )
		{
			BsSetCameraParamTriggerBehaviour testTrigger = cachedCameraTriggers[ i ];
			bool triggerContributes = false;
			if ( !foundFog && testTrigger.SetFogSettings )
			{
				triggerContributes = true;
				foundFog = true;
			}
			if ( !foundCamera && testTrigger.SetCameraSettings )
			{
				triggerContributes = true;
				foundCamera = true;
			}
			if ( !foundFollow && testTrigger.SetFollowCameraDistance )
			{
				triggerContributes = true;
				foundFollow = true;
			}
			if ( !triggerContributes )
			{
				cachedCameraTriggers.RemoveAt( i );
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Remembers a storm trigger to load when the scene is loaded at a checkpoint
	/// </summary>
	public void SetLastStormTrigger( BsSetStormValuesTriggerBehaviour trigger )
	{
		cachedStormTrigger = trigger;
	}

	//---------------------------------------------------------
	/// <summary>
	/// Remembers a trigger to be fired when the scene is loaded at a checkpoint
	/// </summary>
	public void EnqueueTrigger( BsTrigger trigger )
	{
		// Only the object name is stored, and FireQueuedTrigger resolves it with GameObject.Find.
		serializableSceneSettings.queueTriggerName = trigger.gameObject.name;
	}

	//---------------------------------------------------------
	/// <summary>
	/// Removes a queued trigger from being fired when the scene is loaded at a checkpoint
	/// </summary>
	public void DequeueTrigger( BsTrigger trigger )
	{
		// The queued trigger is cleared only when it is this trigger's name, so another trigger's
		// entry stays queued.
		if ( serializableSceneSettings.queueTriggerName == trigger.gameObject.name )
		{
			serializableSceneSettings.queueTriggerName = string.Empty;
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Fires a trigger remembered from Starting at a checkpoint
	/// </summary>
	public void FireQueuedTrigger()
	{
		// An object that is missing, or has no BsTrigger, is ignored.
		if ( serializableSceneSettings.queueTriggerName != string.Empty )
		{
			GameObject go = GameObject.Find( serializableSceneSettings.queueTriggerName );
			if ( go != null )
			{
				BsTrigger trigger = go.GetComponent<BsTrigger>();
				if ( trigger != null )
				{
					trigger.Trigger(false);
				}
			}
		}
	}

	//---------------------------------------------------------
	public void RegisterTemporaryObject( ITemporaryObject temporaryObject )
	{
		temporaryObjects.Add( temporaryObject );
	}

	//---------------------------------------------------------
	public void UnregisterTemporaryObject( ITemporaryObject temporaryObject )
	{
		// Objects that are not registered are ignored.
		if ( temporaryObjects.Contains( temporaryObject ) )
		{
			temporaryObjects.Remove( temporaryObject );
		}
	}
	public void ClearTemporaryObjects( )
	{
		// Calling UnregisterTemporaryObject from inside OnRetry would change the list during this
		// foreach and throw.
		foreach ( ITemporaryObject temporaryObject in temporaryObjects )
		{
			temporaryObject.OnRetry();
		}
		temporaryObjects.Clear();
	}

	//---------------------------------------------------------
	void FireLastCameraTrigger()
	{
		// Iterating a copy lets the list change while the triggers fire. SetLerpValue(1) is
		// applied before each trigger fires.
		BsSetCameraParamTriggerBehaviour[] cachedCameraTriggersArray = cachedCameraTriggers.ToArray();
		foreach ( BsSetCameraParamTriggerBehaviour cachedTrigger in cachedCameraTriggersArray )
		{
			Debug.Log( "Firing trigger " + cachedTrigger );
			cachedTrigger.SetLerpValue( 1.0f );
			cachedTrigger.OnTriggerActivated();
		}
	}

	//---------------------------------------------------------
	IEnumerator InputReenableCoroutine()
	{
		// Waiting one frame keeps the input that resumed the game from reaching the player.
		yield return null;
		if( PlayerController.InstanceExists )
		{
			PlayerController.Instance.InputEnabled = true;
		}
	}
	
	//---------------------------------------------------------
	public void ResetTimescale( float newTimeScale = 1f )
	{
		// Retargeting the running lerp stops it from moving the timescale away from the new value.
		Time.timeScale = newTimeScale;
		if ( lerpingTimescale )
		{
			lerpingToTimescale = newTimeScale;
		}
	}
	
	//---------------------------------------------------------
	IEnumerator UpdateTimescale( float newTimeScale, float rate )
	{
		lerpingTimescale	= true;
	 	lerpingToTimescale	= newTimeScale;
		timeScaleRate		= rate;

		// Steps use real time, because Time.deltaTime scales with timeScale and would stop at
		// zero. Each step is clamped to the target; at rate 1 with 0.02 s frames, going from 1 to
		// 0 takes about 50 frames.
		while ( Mathf.Abs( Time.timeScale - lerpingToTimescale ) > 0.00001f )
		{
			if( Time.timeScale > lerpingToTimescale )
			{
				Time.timeScale = Mathf.Max( lerpingToTimescale, Time.timeScale - ( SyberioGame.RealtimeDelta * timeScaleRate ) );
			}
			else if( Time.timeScale < lerpingToTimescale )
			{
				Time.timeScale = Mathf.Min( lerpingToTimescale, Time.timeScale + ( SyberioGame.RealtimeDelta * timeScaleRate ) );
			}
			
			SlowMo.Set( Time.timeScale );
			yield return null;
		}

		lerpingTimescale = false;
	}

	//---------------------------------------------------------
	public virtual void OnPlayerStartDeath()
	{
		// The death is recorded and player stats are saved before the checkpoint folder is copied
		// over the current one, so the retry loads checkpoint state.
		BSPlayerStats.Instance.PauseRecordingTime();
		BSPlayerStats.Instance.PlayerDied();
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Save( true );

		// Restore checkpoint save
		RestoreCheckpoint( );

		//Close inventory panels
		if (BsInventory.InstanceExists && BsInventory.Instance.IsVisible)
		{
			BsInventory.Instance.Hide(false);
		}

		// Deactivate HUD
		if ( BsHUD.InstanceExists )
		{
			BsHUD bsHud = BsHUD.Instance;
			bsHud.SetState( BsHUD.HUDState.HealthFadeOnly );
			if ( bsHud.pauseBtn != null )
			{
				bsHud.pauseBtn.HidePause();
			}
			bsHud.playerHUD.isVisibile = false;
		}
		if ( UIManager.instance != null )
		{
			// Input is locked here and unlocked in OnPlayerEndDeath before Retry, so the two calls
			// must come as a pair.
			UIManager.instance.LockInput();
		}
	}

	//---------------------------------------------------------
	public virtual void OnPlayerEndDeath( )
	{
		if ( UIManager.instance != null )
		{
			UIManager.instance.UnlockInput();
		}
		BsGame.Instance.Retry();
	}

	//---------------------------------------------------------
	private class AsyncSave : ISyberioAsyncTask
	{
		public SyberioAsyncTaskStatus Status { get; set; }

		private byte[] dataBuffer			= null;
		private string savePath				= null;
		private string backupSavePath		= null;
		private System.Version version		= null;
		private SyberioUtils.IOSettings ioSettings;
		private byte[] keyBytes				= null;
		private bool isCheckpoint			= false;

		private AsyncSave()
		{
		}

		public AsyncSave( SerializableSceneSettings settings )
		{
			// Whether the save is a checkpoint is decided, and the flag set, when the save is
			// queued, so a second save queued before the first completes is not also a checkpoint.
			isCheckpoint = SyberioExplicitSingletonComponent<BsSceneController>.Instance.Initialized && !settings.checkpointSaved;
			if ( isCheckpoint )
			{
				settings.checkpointSaved = true;
			}
			savePath		= BsSceneController.SavePath;
			backupSavePath	= BsSceneController.BackupSavePath;
			version			= new System.Version( CurrentVersion );
			ioSettings		= BsSceneController.IOSettings;

			//This doesn't work on the MainThread due to some threading crap with GA stuff, so fake it...
			keyBytes = SyberioUtils.CombineArrays( SyberioGame.Instance.CameraHash, SyberioGame.Instance.CountersData );
			// The combined buffer is shifted using the device id bytes before it is used as the
			// write key.
			keyBytes = SyberioUtils.CircularShiftLeft( keyBytes, SyberioUtils.DeviceIdBytes );

			dataBuffer		= SyberioUtils.SerializeObjectToBuffer<SerializableSceneSettings>( settings, ioSettings );

			if ( isCheckpoint && SyberioExplicitSingletonComponent<BsSystemMessage>.InstanceExists )
			{
				// The timed message is shown for 4 seconds, and only for checkpoint saves.
				SyberioExplicitSingletonComponent<BsSystemMessage>.Instance.ShowTimedMessage( "#SAVING#", 4.0f, true );
			}
		}

		public bool Process()
		{
			if ( dataBuffer == null )
				return false;

			// The previous file and its meta are copied to the backup path first, so a failed
			// write still leaves the last good save for Load to fall back on.
			if ( File.Exists( savePath ) )
				SyberioUtils.CopyFileAndMeta( savePath, backupSavePath, true );

			bool succeeded = SyberioUtils.SaveBufferToFile( dataBuffer, savePath, ioSettings, keyBytes, version );
			// The buffer is released after the write, so a second Process call returns false.
			dataBuffer = null;

			return succeeded;
		}

		public void Complete()
		{
			if ( Status == SyberioAsyncTaskStatus.Failed )
			{
				// Clearing the flag again after a failed checkpoint lets the next save retry the
				// checkpoint.
				if ( isCheckpoint )
				{
					SyberioExplicitSingletonComponent<BsSceneController>.Instance.serializableSceneSettings.checkpointSaved = false;
				}

				Debug.LogError( "Failed to save scene settings" );
			}
			else if ( Status == SyberioAsyncTaskStatus.Succeeded && isCheckpoint )
			{
				// On a successful checkpoint, player stats are saved, and the current folder copy
				// to the Checkpoint folder is queued behind this task.
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.OnCheckpointReached();
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Save( true );
				BsSceneController.BackupSaveDataForCheckpoint();
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.OnCheckpointSaved();
			}
		}
	}
}
