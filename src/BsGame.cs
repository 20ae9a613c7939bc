/*
 * Acts as the game-wide singleton component that coordinates saving, scene and chapter changes,
 * lazy settings loading, screen fades and default button click sounds. Scene changes go through
 * LoadLevel, which saves player stats and scene state, clears the shared BSUtil lists, shows the
 * loading screen and hands the scene name to the scene loader; the loader's OnSceneLoaded event
 * later hides the loading UI and assigns click sounds. EndChapter and EndGame may defer the next
 * load or the credits to the ratings screen's close callback. Disk work runs on AsyncDiskQueue,
 * which is drained before save data is deleted and before this component is destroyed.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class BsGame : SyberioGame
{
	[SerializeField]
	private bool disableAllGameplay = false;

	/// <summary>
	/// StartGame indexes this array with (int)chapter and takes the first scene of that row, so row
	/// i must be the chapter whose enum value is i. The last two chapters both start in the same
	/// jailhouse scene.
	/// </summary>
	public SyberioStringRow[] ChapterSceneNames = new SyberioStringRow[]
	{
		new SyberioStringRow(BsChapters.EP1_CP1.ToString(), new string[]
		{
			"Chapter1_TrainYard"
		}),
		new SyberioStringRow(BsChapters.EP1_CP2.ToString(), new string[]
		{
			"Chapter1_TownA",
			"Chapter1_Saloon"
		}),
		new SyberioStringRow(BsChapters.EP1_CP3.ToString(), new string[]
		{
			"Chapter1_Bordello"
		}),
		new SyberioStringRow(BsChapters.EP1_CP4.ToString(), new string[]
		{
			"Chapter2_Cavern"
		}),
		new SyberioStringRow(BsChapters.EP1_CP5.ToString(), new string[]
		{
			"Chapter3_Jailhouse"
		}),
		new SyberioStringRow(BsChapters.EP1_CP6.ToString(), new string[]
		{
			"Chapter3_Jailhouse"
		})
	};

	/// <summary>
	/// Awake forces this off when hideUI is set.
	/// </summary>
	public bool TutorialsEnabled = true;

	public string initialLevelName = "Main_Town";

	/// <summary>
	/// Set by LoadSettings once it finishes. If the CMS client is in its Invalid state it stays
	/// false, so the next settings access tries again.
	/// </summary>
	private bool hasLoadedSettings;

	private BsChapterRankSettings chapterRankSettings;

	private BsGameplaySettings gameplaySettings;

	private EquipmentData equipmentData;

	public BsCombatController.ItemDropSharedSettings ItemDropSettings = new global::BsCombatController.ItemDropSharedSettings();

	public float MinimumRetryHPPercentage = 0.25f;

	/// <summary>
	/// Master switch for both AllowSave and AllowTimeSave; when false, Save writes nothing.
	/// </summary>
	public bool saveLoadPlayerState = true;

	/// <summary>
	/// Only affects the flags returned by IOSettings.
	/// </summary>
	[SerializeField]
	private bool compressPlayerState = false;

	[SerializeField]
	private bool encryptPlayerState = false;

	/// <summary>
	/// When set, save data is deleted in ResetSaveSystem (run from Awake) and at quit, and no save
	/// is made on quit.
	/// </summary>
	public bool noSavesBetweenSessions;

	public string forceDeviceId = string.Empty;

	/// <summary>
	/// When set, ResetSaveSystem deletes the current save data and unpacks the DefaultSaveData
	/// resource in its place.
	/// </summary>
	public bool restoreSaveFromDefault;

	public bool disableDoors;

	public bool hideUI;

	public bool allShards;

	public bool startAtChapter5;

	public bool unloadCutsceneAnimations = true;

	public bool alwaysPassGestures;

	public bool noNotifications;

	public bool noCursorLock;

	public bool mobileControlsOnPC;

	/// <summary>
	/// ChapterNames, ChapterDescriptions and FragmentsPerChapter each hold six entries, listed in
	/// the same chapter order as ChapterSceneNames.
	/// </summary>
	public string[] ChapterNames = new string[]
	{
		"Canyon",
		"Hammer's Peak",
		"Confession",
		"Ain't Big Enough",
		"Gauntlet",
		"True Villain"
	};

	public string[] ChapterDescriptions = new string[]
	{
		"William returns home to find things aren't as he remembered.",
		"William discovers the true extent of the corruption of Hammer's Peak.",
		"A terrified Morgan reveals the villainous plot.",
		"Swords clash as William catches up to the Sheriff.",
		"William scrambles to save his brother, and faces off against an unexpected adversary.",
		"In which the true antagonist appears."
	};

	public int[] FragmentsPerChapter = new int[]
	{
		3,
		3,
		6,
		4,
		3,
		1
	};

	[SerializeField]
	private BsSceneController sceneController;

	[SerializeField]
	private AudioSource defaultButtonClickAudioPrefab;

	[SerializeField]
	private AudioSource click3DButtonAudioPrefab;

	/// <summary>
	/// Instantiated once from the matching prefab in SetButtonsDefaultClickSound and reused after
	/// that.
	/// </summary>
	private AudioSource defaultButtonClickAudio;

	private AudioSource click3DButtonAudio;

	/// <summary>
	/// Records whether the game was already paused when the app was suspended, so resuming does not
	/// unpause a pause the player chose.
	/// </summary>
	private bool wasPausedWhenSuspended;

	/// <summary>
	/// Pumped once per frame from Update, started in Awake and restarted on resume if it had
	/// stopped.
	/// </summary>
	public SyberioAsyncQueue AsyncDiskQueue = new global::SyberioAsyncQueue();

	private int lastTouchCount;

	public bool showKillButton;

	public bool showSuicideButton;

	public bool showPlayerEffects;

	public Vector2 debugPosition = new Vector2(10f, 10f);

	/// <summary>
	/// Index into PerfCounter; counter i averages over i seconds, and game time uses the 2-second one.
	/// </summary>
	public enum PerfCounterType
	{
		ePerf_Game_Time = 2
	}

	/// <summary>
	/// Wraps the base SyberioGame singleton; the "as" cast makes the getter return null if the
	/// registered game is not a BsGame.
	/// </summary>
	public static BsGame Instance
	{
		get
		{
			return SyberioExplicitSingletonComponent<SyberioGame>.Instance as BsGame;
		}
		set
		{
			SyberioExplicitSingletonComponent<SyberioGame>.Instance = value;
		}
	}

	/// <summary>
	/// Json and UseMeta are always set; Compress and Encrypt are added from the serialized flags.
	/// With both flags on the result is Json | UseMeta | Compress | Encrypt.
	/// </summary>
	public SyberioUtils.IOSettings IOSettings
	{
		get
		{
			SyberioUtils.IOSettings iOSettings = SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta;
			if (this.compressPlayerState)
			{
				iOSettings |= SyberioUtils.IOSettings.Compress;
			}
			if (this.encryptPlayerState)
			{
				iOSettings |= SyberioUtils.IOSettings.Encrypt;
			}
			return iOSettings;
		}
	}

	/// <summary>
	/// True only when saving is enabled, not suppressed, a scene controller exists, and its current
	/// state is navigation, scene change or cutscene. A combat state never allows a full save here.
	/// </summary>
	public bool AllowSave
	{
		get
		{
			if (this.saveLoadPlayerState && !base.SuppressSave && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				BsSceneStateController currentController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
				if (currentController != null && (currentController is BsNavigationController || currentController is BsChangeSceneController || currentController is BsCutsceneController))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Same checks as AllowSave, except combat is accepted and cutscene is not. Save uses this only
	/// when shutting down, so stats can still be written on quit during combat.
	/// </summary>
	public bool AllowTimeSave
	{
		get
		{
			if (this.saveLoadPlayerState && !base.SuppressSave && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				BsSceneStateController currentController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
				if (currentController != null && (currentController is BsNavigationController || currentController is BsChangeSceneController || currentController is BsCombatController))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Uses the loader's last scene name, or Unity's loaded level name if there is no loader,
	/// lowercased. With hideUI set, "MainMenu" becomes "mainmenu", contains "menu", and the result
	/// is false, so menus and loading scenes keep their UI.
	/// </summary>
	public bool HideUI
	{
		get
		{
			string text = (!SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists) ? Application.loadedLevelName : SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName;
			text = text.ToLower();
			return hideUI && !text.Contains("menu") && !text.Contains("loading");
		}
	}

	public bool IsInArenaMode
	{
		get
		{
			return SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance is BsHordeModeSceneController;
		}
	}

	public bool DisableAllGameplay
	{
		get
		{
			return this.disableAllGameplay;
		}
	}

	public BsSceneStateController CurrentStateController
	{
		get
		{
			return (!SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists) ? null : SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
		}
	}

	public bool IsGameNewGame { get; set; }

	public AudioSource Click3DButtonAudio
	{
		get
		{
			return this.click3DButtonAudio;
		}
	}

	/// <summary>
	/// These four getters share one pattern: load settings on first use, then fill in a
	/// default-constructed object if loading left the field null (no CMS client, or a stream that
	/// did not deserialize).
	/// </summary>
	public BsItemSettings ItemSettings
	{
		get
		{
			if (!this.hasLoadedSettings)
			{
				this.LoadSettings();
			}
			if (this.gameplaySettings == null)
			{
				this.gameplaySettings = new BsGameplaySettings();
			}
			return this.gameplaySettings.ItemSettings;
		}
	}

	public BsGameplaySettings GameplaySettings
	{
		get
		{
			if (!this.hasLoadedSettings)
			{
				this.LoadSettings();
			}
			if (this.gameplaySettings == null)
			{
				this.gameplaySettings = new BsGameplaySettings();
			}
			return this.gameplaySettings;
		}
	}

	public BsChapterRankSettings ChapterRankSettings
	{
		get
		{
			if (!this.hasLoadedSettings)
			{
				this.LoadSettings();
			}
			if (this.chapterRankSettings == null)
			{
				this.chapterRankSettings = new BsChapterRankSettings();
			}
			return this.chapterRankSettings;
		}
	}

	public EquipmentData EquipmentInfo
	{
		get
		{
			if (!this.hasLoadedSettings)
			{
				this.LoadSettings();
			}
			if (this.equipmentData == null)
			{
				this.equipmentData = new EquipmentData();
			}
			return this.equipmentData;
		}
	}

	public override Camera CurrentCamera
	{
		get
		{
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				return SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
			}
			return null;
		}
	}

	/// <summary>
	/// False only when all four hold: a CMS client exists, it is busy, a scene loader exists, and
	/// its last loaded scene is exactly "MainMenu". In every other case it returns true.
	/// </summary>
	public static bool CanUseCMS
	{
		get
		{
			return !SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists || !SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.IsBusy || !SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists || !(SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName == "MainMenu");
		}
	}

	/// <summary>
	/// Subscribes to scene loads so SceneLoadedHandler runs after each load. The disk queue is
	/// started before ResetSaveSystem, which waits on that queue before deleting or restoring save
	/// data.
	/// </summary>
	public override void Awake()
	{
		if (SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.OnSceneLoaded += this.SceneLoadedHandler;
		}
		if (!this.AsyncDiskQueue.IsRunning)
		{
			this.AsyncDiskQueue.StartProcessing();
		}
		this.ResetSaveSystem();
		if (this.hideUI)
		{
			this.TutorialsEnabled = false;
		}
		base.Awake();
		GC.Collect();
	}

	/// <summary>
	/// Leaves the loading UI up while the loader is mid-load, since SceneLoadedHandler hides it
	/// when the load ends. A device reporting more than 512 of memory keeps cutscene animations
	/// loaded.
	/// </summary>
	private void Start()
	{
		if (!SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists || !SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.Loading)
		{
			this.ShowLoadingUI(false);
		}
		this.RegisterActions();
		if (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists && SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.Memory > 512L)
		{
			this.unloadCutsceneAnimations = false;
		}
	}

	/// <summary>
	/// Save(true) enables the combat-time save path. Waiting on the queue afterwards lets the
	/// queued writes finish before the process exits; in the no-saves branch the queue is drained
	/// first so no pending write recreates data after deletion.
	/// </summary>
	public void OnApplicationQuit()
	{
		if (this.noSavesBetweenSessions)
		{
			this.AsyncDiskQueue.WaitForTasks();
			SyberioUtils.DeleteSaveData();
		}
		else
		{
			BsGame.Instance.Save(true);
			this.AsyncDiskQueue.WaitForTasks();
		}
	}

	/// <summary>
	/// On suspend, saves and flushes the disk queue, then pauses unless already paused. On resume,
	/// unpauses only if this method did the pausing, and restarts the disk queue if it is not
	/// running.
	/// </summary>
	public override void OnApplicationPause(bool paused)
	{
		base.OnApplicationPause(paused);
		if (paused)
		{
			BsGame.Instance.Save(false);
			this.AsyncDiskQueue.WaitForTasks();
			if (SyberioGame.Paused)
			{
				this.wasPausedWhenSuspended = true;
			}
			else
			{
				this.SetPaused(true);
				this.wasPausedWhenSuspended = false;
			}
		}
		else
		{
			if (!this.wasPausedWhenSuspended)
			{
				this.SetPaused(false);
			}
			if (!this.AsyncDiskQueue.IsRunning)
			{
				this.AsyncDiskQueue.StartProcessing();
			}
		}
	}

	/// <summary>
	/// Unsubscribes from the loader, then drains the queue before stopping it, so pending writes
	/// are not dropped.
	/// </summary>
	public override void OnDestroy()
	{
		if (SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.OnSceneLoaded -= this.SceneLoadedHandler;
		}
		this.AsyncDiskQueue.WaitForTasks();
		this.AsyncDiskQueue.StopProcessing(true);
		base.OnDestroy();
	}

	/// <summary>
	/// Clears SuppressSave first, so saving is possible again after a reset.
	/// </summary>
	public void ResetSaveSystem()
	{
		base.SuppressSave = false;
		if (this.noSavesBetweenSessions)
		{
			this.AsyncDiskQueue.WaitForTasks();
			SyberioUtils.DeleteSaveData();
		}
		if (this.restoreSaveFromDefault)
		{
			this.AsyncDiskQueue.WaitForTasks();
			SyberioUtils.DeleteSaveData();
			// The bytes passed to the unzip call are CameraHash followed by CountersData,
			// circularly shifted left by the device ID bytes.
			byte[] source = SyberioUtils.CombineArrays<byte>(this.CameraHash, this.CountersData);
			source = SyberioUtils.CircularShiftLeft(source, SyberioUtils.DeviceIdBytes);
			SyberioUtils.UnzipSaveDataFromPathInResources("DefaultSaveData", source, true);
		}
	}

	/// <summary>
	/// Returns true if any save ran. In navigation, scene change or cutscene, both player stats and
	/// scene state are saved. Otherwise, only when shuttingDown and in a combat-capable state, it
	/// waits for the queue, calls Load(true, true) on the stats and saves them. In combat with
	/// shuttingDown false it saves nothing and returns false.
	/// </summary>
	public bool Save(bool shuttingDown = false)
	{
		if (this.AllowSave)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Save(false);
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.Save();
			return true;
		}
		if (this.AllowTimeSave && shuttingDown)
		{
			this.AsyncDiskQueue.WaitForTasks();
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Load(true, true);
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Save(false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passing nulls makes SetButtonsDefaultClickSound search every button type in the newly loaded
	/// scene.
	/// </summary>
	private void SceneLoadedHandler(int sceneId, string sceneName)
	{
		if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
		{
			BSAnalyticsAgent.Instance.LogEvent("Loaded " + sceneName, "Scene", "Load", null, null);
		}
		this.SetButtonsDefaultClickSound(null, null, null);
		this.ShowLoadingUI(false);
	}

	/// <summary>
	/// Returns early unless at least one AudioListener sits on an active game object.
	/// Resources.FindObjectsOfTypeAll also returns inactive objects. A button gets the default clip
	/// only if it has no sound yet and either names a method on a target script or has an input
	/// delegate, so a sound set elsewhere is kept. The 3D click source is only created here;
	/// callers read it through Click3DButtonAudio.
	/// </summary>
	public void SetButtonsDefaultClickSound(UIButton[] buttons = null, UIStateToggleBtn[] toggleButtons = null, UIButton3D[] parentButtons = null)
	{
		AudioListener[] listeners = (AudioListener[])Resources.FindObjectsOfTypeAll(typeof(AudioListener));
		if (listeners == null || listeners.Length <= 0)
		{
			return;
		}
		if (listeners != null)
		{
			bool anyListenerActive = false;
			foreach (AudioListener audioListener in listeners)
			{
				if (audioListener.gameObject != null && audioListener.gameObject.active)
				{
					anyListenerActive = true;
					break;
				}
			}
			if (!anyListenerActive)
			{
				return;
			}
		}
		if (this.click3DButtonAudioPrefab != null && this.click3DButtonAudio == null)
		{
			this.click3DButtonAudio = (UnityEngine.Object.Instantiate(this.click3DButtonAudioPrefab, Vector3.zero, Quaternion.identity) as AudioSource);
		}
		if (this.defaultButtonClickAudioPrefab != null && this.defaultButtonClickAudio == null)
		{
			this.defaultButtonClickAudio = (UnityEngine.Object.Instantiate(this.defaultButtonClickAudioPrefab, Vector3.zero, Quaternion.identity) as AudioSource);
		}
		if (this.defaultButtonClickAudioPrefab != null && this.defaultButtonClickAudio != null)
		{
			if (buttons == null)
			{
				buttons = (UIButton[])Resources.FindObjectsOfTypeAll(typeof(UIButton));
			}
			if (buttons != null && buttons.Length > 0)
			{
				foreach (UIButton uibutton in buttons)
				{
					if (uibutton.soundOnClick == null && ((uibutton.scriptWithMethodToInvoke != null && uibutton.methodToInvoke != null && uibutton.methodToInvoke.Length > 0) || uibutton.InputDelegate != null))
					{
						uibutton.soundOnClick = this.defaultButtonClickAudio;
					}
				}
			}
			buttons = null;
			if (toggleButtons == null)
			{
				toggleButtons = (UIStateToggleBtn[])Resources.FindObjectsOfTypeAll(typeof(UIStateToggleBtn));
			}
			if (toggleButtons != null && toggleButtons.Length > 0)
			{
				foreach (UIStateToggleBtn uistateToggleBtn in toggleButtons)
				{
					if (uistateToggleBtn.soundToPlay == null && ((uistateToggleBtn.scriptWithMethodToInvoke != null && uistateToggleBtn.methodToInvoke != null && uistateToggleBtn.methodToInvoke.Length > 0) || uistateToggleBtn.InputDelegate != null))
					{
						uistateToggleBtn.soundToPlay = this.defaultButtonClickAudio;
					}
				}
			}
			toggleButtons = null;
			if (parentButtons == null)
			{
				parentButtons = (UIButton3D[])Resources.FindObjectsOfTypeAll(typeof(UIButton3D));
			}
			if (parentButtons != null && parentButtons.Length > 0)
			{
				foreach (UIButton3D uibutton3D in parentButtons)
				{
					if (uibutton3D.soundOnClick == null && ((uibutton3D.scriptWithMethodToInvoke != null && uibutton3D.methodToInvoke != null && uibutton3D.methodToInvoke.Length > 0) || uibutton3D.InputDelegate != null))
					{
						uibutton3D.soundOnClick = this.defaultButtonClickAudio;
					}
				}
			}
			toggleButtons = null;
		}
	}

	/// <summary>
	/// Does nothing without a loading screen. Showing it also sets the HUD state to None and hides
	/// the pause button at once.
	/// </summary>
	public void ShowLoadingUI(bool show)
	{
		if (SyberioExplicitSingletonComponent<BsLoadingScreen>.InstanceExists)
		{
			if (show)
			{
				if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
				{
					SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.None);
					if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null)
					{
						SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.HidePauseImmediate();
					}
				}
				SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance.Show();
			}
			else
			{
				SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance.Hide();
			}
		}
	}

	/// <summary>
	/// Only ever unlocks the cursor: it does so when the current GUI is not the navigation, combat
	/// or cutscene HUD, when a message dialog, inventory or gesture overlay is showing, or when the
	/// game is paused.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (BsMapMenu.InstanceExists)
		{
			BsMapMenu.Instance.UpdateFogOfWar();
		}
		this.AsyncDiskQueue.Update();
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			BsGUI currentGUI = SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI;
			if ((!(currentGUI is BsNavHUD) && !(currentGUI is BsCombatHUD) && !(currentGUI is BsCutsceneHUD)) || (BsMessageDialog.InstanceExists && BsMessageDialog.Instance.IsVisible) || (BsInventory.InstanceExists && BsInventory.Instance.IsVisible) || (SyberioExplicitSingletonComponent<BSGestureHandler>.InstanceExists && SyberioExplicitSingletonComponent<BSGestureHandler>.Instance.Showing) || SyberioGame.Paused)
			{
				Screen.lockCursor = false;
			}
		}
		this.lastTouchCount = Input.touchCount;
	}

	public void Load()
	{
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Load(false, false);
	}

	/// <summary>
	/// The chapter is set before LoadLevel so LoadLevel's music tag check sees the new chapter.
	/// Activating the controller runs with SuppressSave forced on, then the previous value is
	/// restored. The chapter backup is taken only for chapters above None.
	/// </summary>
	public void LoadChapter(BsChapters chapterToLoad, string levelToLoad, bool playLoadingMusic, bool resetTriggers, bool force, BsSceneStateController controller)
	{
		Debug.Log("Ending chapter " + SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter);
		Debug.Log("Starting chapter " + chapterToLoad);
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter = chapterToLoad;
		if (controller != null)
		{
			bool suppressSave = base.SuppressSave;
			base.SuppressSave = true;
			controller.SetActive(true, true);
			base.SuppressSave = suppressSave;
		}
		this.LoadLevel(levelToLoad, force, playLoadingMusic, resetTriggers, true);
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter > BsChapters.None)
		{
			BsSceneController.BackupSaveDataForChapter(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter);
		}
	}

	/// <summary>
	/// Advances only when nextChapter is later than the current chapter; otherwise it just loads
	/// the level. When the ratings screen is shown, the load is deferred to its close callback and
	/// loadNow stops the immediate load, so the chapter is never loaded twice.
	/// </summary>
	public void EndChapter(string nextLevelName, BsChapters nextChapter, bool playLoadingMusic, bool resetTriggers, BsSceneStateController controller, bool backupState)
	{
		bool loadNow = true;
		BSPlayerStats instance = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
		if (instance.CurrentChapter < nextChapter)
		{
			// The finished chapter and its difficulty are captured before instance.EndChapter and
			// the chapter change, because the events and analytics report the chapter just
			// finished.
			BsChapters currentChapter = instance.CurrentChapter;
			BsDifficulties difficulty = instance.Difficulty;
			instance.EndChapter();
			instance.CurrentScene = nextLevelName;
			instance.CurrentChapter = nextChapter;
			instance.Save(false);
			if (SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("EndChapter." + currentChapter, null, null, null, null, null);
				// Finishing EP1_CP6 also fires "BeatGame." followed by the difficulty name.
				if (currentChapter == BsChapters.EP1_CP6)
				{
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("BeatGame." + difficulty, null, null, null, null, null);
				}
			}
			if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
			{
				BSAnalyticsAgent instance2 = BSAnalyticsAgent.Instance;
				string text = currentChapter.ToString();
				string text2 = instance.Difficulty.ToString();
				// Combat and style ratings are cast to int before being turned into strings for
				// the analytics parameters.
				string text3 = ((int)instance.GetCurrentScoreCombatRating(currentChapter, instance.Difficulty)).ToString();
				string text4 = ((int)instance.GetCurrentScoreStyleRating(currentChapter, instance.Difficulty)).ToString();
				string text5 = instance.GetCurrentCompletionTime(currentChapter, instance.Difficulty).ToString();
				string[,] additionalParams = new string[,]
				{
					{
						"combatPoints",
						text3
					},
					{
						"stylePoints",
						text4
					},
					{
						"time",
						text5
					}
				};
				if (currentChapter == BsChapters.EP1_CP6)
				{
					instance2.LogEvent("Completed Game on " + text2, "Player", "GameComplete", text2, null);
				}
				instance2.LogEvent("Completed Chapter " + text + " on " + text2, "ChapterComplete", text, text2, additionalParams);
				instance2.LogEvent("Show Chapter Complete", "UI", "Show", "End Chapter", null);
			}
			if (!this.hideUI && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsRatingsScreen.InstanceExists)
			{
				BsRatingsScreen.Instance.ChapterToShow = currentChapter;
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsRatingsScreen.Instance, true, true);
				loadNow = false;
				// The callback captures the load arguments; when it runs, LoadChapter is called
				// with force set to true, the same as the immediate path below.
				BsGame.ChapterLoadCallback chapterLoad = BsGame.ChapterLoadCallback.Create(nextChapter, nextLevelName, playLoadingMusic, resetTriggers, controller);
				BsRatingsScreen.Instance.SetCloseCallback(new BsRatingsScreen.CloseCallback(chapterLoad.OnLoadChapter));
			}
		}
		if (loadNow)
		{
			this.LoadChapter(nextChapter, nextLevelName, playLoadingMusic, resetTriggers, true, controller);
		}
	}

	/// <summary>
	/// Clears SuppressSave so the final stats save can run. CompletedDifficulty is raised to the
	/// current difficulty when it is lower, or when it equals BsDifficulties.Count, and
	/// NewDifficulty is then set. Credits roll at once unless the ratings screen is shown, in which
	/// case its close callback rolls them.
	/// </summary>
	public void EndGame()
	{
		bool rollCreditsNow = true;
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			BSPlayerStats instance = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
			BsChapters currentChapter = instance.CurrentChapter;
			base.SuppressSave = false;
			instance.EndChapter();
			if (instance.CompletedDifficulty < instance.Difficulty || instance.CompletedDifficulty == BsDifficulties.Count)
			{
				instance.CompletedDifficulty = instance.Difficulty;
				instance.NewDifficulty = true;
			}
			instance.GameInProgress = false;
			instance.Save(false);
			if (!this.hideUI && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsRatingsScreen.InstanceExists)
			{
				BsRatingsScreen.Instance.ChapterToShow = currentChapter;
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsRatingsScreen.Instance, true, true);
				rollCreditsNow = false;
				BsRatingsScreen.Instance.SetCloseCallback(new BsRatingsScreen.CloseCallback(this.RollCredits));
			}
		}
		if (rollCreditsNow)
		{
			this.RollCredits();
		}
	}

	/// <summary>
	/// Prefers the end-game screen, then the credits list; both call OnEndCreditsComplete when they
	/// finish. With hideUI set or neither screen present, it goes straight to the main menu.
	/// </summary>
	public void RollCredits()
	{
		bool creditsShown = false;
		if (!this.hideUI && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			if (BsUIEndGameScreen.InstanceExists)
			{
				BsUIEndGameScreen.Instance.SetEndCreditsDelegate(new BsUICreditsListEndGame.EndCreditsDelegate(this.OnEndCreditsComplete));
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsUIEndGameScreen.Instance, true, true);
				creditsShown = true;
			}
			else if (BsUICreditsListEndGame.InstanceExists)
			{
				BsUICreditsListEndGame.Instance.SetEndCreditsDelegate(new BsUICreditsListEndGame.EndCreditsDelegate(this.OnEndCreditsComplete));
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsUICreditsListEndGame.Instance, true, true);
				creditsShown = true;
			}
		}
		if (!creditsShown)
		{
			this.OnEndCreditsComplete();
		}
	}

	public void OnEndCreditsComplete()
	{
		// Uses force, so the main menu loads even if it is already the current scene, and the
		// current state is saved first.
		BsGame.Instance.LoadLevel("MainMenu", true, true, true, true);
	}

	public void EndBattle()
	{
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.EndBattle(0f);
	}

	/// <summary>
	/// Loads stats before anything else so that a continued game uses the stored scene. For a new
	/// game with no sceneName, the scene is the first entry of row (int)chapter; row 1 gives
	/// "Chapter1_TownA". Triggers are reset only for a new game.
	/// </summary>
	public void StartGame(bool newGame, BsDifficulties difficulty, BsChapters chapter, string sceneName = null)
	{
		BSPlayerStats instance = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
		instance.Load(true, false);
		this.IsGameNewGame = newGame;
		if (newGame)
		{
			BsSceneController.DeleteCurrentSaveData();
			if (chapter > BsChapters.None)
			{
				BsSceneController.RestoreChapterSaveData(chapter);
			}
			instance.ResetForNewGame();
			if (SyberioExplicitSingletonComponent<PlayerStartPositionManager>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<PlayerStartPositionManager>.Instance.ResetForNewGame();
			}
			instance.Difficulty = difficulty;
			instance.CurrentChapter = chapter;
			if (string.IsNullOrEmpty(sceneName))
			{
				instance.CurrentScene = this.ChapterSceneNames[(int)chapter][0];
			}
			else
			{
				instance.CurrentScene = sceneName;
			}
		}
		this.LoadLevel(instance.CurrentScene, true, true, newGame, true);
	}

	/// <summary>
	/// Horde mode keeps triggers (resetTriggers is false) but still saves the current state before
	/// loading the arena.
	/// </summary>
	public void StartHorde()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ResetForHordeMode();
		}
		this.LoadLevel("HordeMode_Arena", true, true, false, true);
	}

	/// <summary>
	/// Returns early when levelname is already the current scene and force is false. With
	/// saveCurrentState, the target scene name is stored before saving, so a later reload resumes
	/// in that scene.
	/// </summary>
	public void LoadLevel(string levelname, bool force, bool playLoadingMusic = true, bool resetTriggers = true, bool saveCurrentState = true)
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentScene == levelname && !force)
		{
			return;
		}
		if (saveCurrentState)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentScene = levelname;
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Save(false);
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<BsSceneController>.Instance.Save();
			}
		}
		// These static BSUtil lists are emptied on every scene change, before the new scene is
		// requested.
		BSUtil.controlledObjects.Clear();
		BSUtil.controllers.Clear();
		BSUtil.targets.Clear();
		if (resetTriggers && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.ClearAllTriggers();
		}
		this.ShowLoadingUI(true);
		if (BsMessageDialog.InstanceExists && BsMessageDialog.Instance.IsVisible)
		{
			BsMessageDialog.Instance.ForceHide();
		}
		string tag = null;
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter == BsChapters.EP1_CP5)
		{
			tag = "chapter5music";
		}
		// Only chapter EP1_CP5 passes a music tag. OnCanBeginLoad holds the load back until the
		// loading screen is fully visible.
		SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LoadScene(levelname, true, true, tag, new SyberioSceneLoader.CanBeginLoadHandler(this.OnCanBeginLoad));
		if (SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<NotificationBar>.Instance.CancelMessagesImmediate();
		}
		// LoadSettings returns at once after the first successful load.
		this.LoadSettings();
	}

	/// <summary>
	/// With no CMS client the flag is still set and all three fields stay null, so the getters
	/// supply defaults. Each file is read from the CMS cache and its stream is disposed after
	/// deserializing.
	/// </summary>
	private void LoadSettings()
	{
		if (this.hasLoadedSettings)
		{
			return;
		}
		if (SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists)
		{
			if (SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.CurrentState == global::SyberioCMSClient.State.Invalid)
			{
				return;
			}
			using (Stream stream = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedFile("Settings", "gameplaySettings.txt", "Settings/gameplaySettings"))
			{
				this.gameplaySettings = BsGameplaySettings.DeserializeFromStream(stream);
			}
			using (Stream stream2 = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedFile("Settings", "chapterRankSettings.txt", "Settings/chapterRankSettings"))
			{
				this.chapterRankSettings = new BsChapterRankSettings();
				this.chapterRankSettings.DeserializeFromStream(stream2);
			}
			using (Stream stream3 = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedFile("Settings", "equipmentData.txt", "Settings/equipmentData"))
			{
				this.equipmentData = EquipmentData.DeserializeFromStream(stream3);
			}
		}
		this.hasLoadedSettings = true;
	}

	/// <summary>
	/// Clears player effects and interrupts any running technique before PrepareScene reloads the
	/// scene.
	/// </summary>
	public void TearDownScene()
	{
		Debug.Log("TearDownScene");
		if (PlayerController.InstanceExists)
		{
			PlayerController instance = PlayerController.Instance;
			instance.ClearAllEffects();
			if (instance.CurrentTechnique != null)
			{
				instance.CurrentTechnique.Interrupt();
			}
		}
	}

	/// <summary>
	/// Reloads the last loaded scene with force on, triggers kept and no save of the current state,
	/// then reloads player stats and snaps the camera to the player. The fade from black runs only
	/// if no fade-out is in progress or the screen is already fully dark.
	/// </summary>
	public void PrepareScene()
	{
		Debug.Log("PrepareScene");
		if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<EffectBank>.Instance.StopAllEffects();
		}
		BsLoadingScreen.SetFixedtip("Death", false);
		this.LoadLevel(SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName, true, true, false, false);
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Load(true, false);
		Camera currentCamera = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
		CameraController cameraController = (!(currentCamera != null)) ? null : currentCamera.gameObject.GetComponent<CameraController>();
		if (cameraController != null)
		{
			cameraController.SnapToPlayer(true);
		}
		PlayerController.Instance.PlayIdleAnim();
		BsFadeInOut fadeScript = this.FadeScript;
		if (fadeScript != null && (!fadeScript.FadingOut || fadeScript.FadedOut))
		{
			fadeScript.FadeFromBlack(1f, true);
		}
	}

	public void Retry()
	{
		Debug.Log("Retry");
		base.StartCoroutine(this.RetryFadeBlackCoroutine());
	}

	/// <summary>
	/// Waits one real-time second, fades to black over 2.5 seconds and polls each frame until fully
	/// dark, then hides the current GUI, tears down and prepares the scene. Without a fade script
	/// it skips straight to the teardown.
	/// </summary>
	private IEnumerator RetryFadeBlackCoroutine()
	{
		yield return base.StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1f));
		BsFadeInOut fadeScript = this.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.FadeToBlack(2.5f, true);
			while (!fadeScript.FadedOut)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideCurrentGUI(false);
		}
		this.TearDownScene();
		this.PrepareScene();
		yield break;
	}

	/// <summary>
	/// Yields one frame before fading in.
	/// </summary>
	public IEnumerator FadeInNextFrame()
	{
		yield return null;
		this.FadeIn(true);
		yield break;
	}

	public void FadeIn(bool scaleTime = true)
	{
		BsFadeInOut fadeScript = this.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.FadeFromBlack(-1f, scaleTime);
		}
	}

	public IEnumerator FadeOutNextFrame()
	{
		yield return null;
		this.FadeOut(-1f);
		yield break;
	}

	/// <summary>
	/// -1 is passed through to the fade script as the default time.
	/// </summary>
	public void FadeOut(float time = -1f)
	{
		BsFadeInOut fadeScript = this.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.FadeToBlack(time, true);
		}
	}

	public void InstantBlack()
	{
		BsFadeInOut fadeScript = this.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.InstantBlack();
		}
	}

	/// <summary>
	/// Forwards the state to the scene controller only when its Paused value differs.
	/// </summary>
	public override void SetPaused(bool isPaused)
	{
		base.SetPaused(isPaused);
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused != isPaused)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(isPaused, true, false);
		}
	}

	/// <summary>
	/// Clears player stats, drains the queue and deletes save files only when a stats instance
	/// exists; the CMS client is reset on its own.
	/// </summary>
	public void ClearAllData()
	{
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ClearAllData();
			this.AsyncDiskQueue.WaitForTasks();
			SyberioUtils.DeleteSaveData();
		}
		if (SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.Reset();
		}
	}

	/// <summary>
	/// True when there is no loading screen, or when it is visible and not transitioning.
	/// </summary>
	public bool OnCanBeginLoad()
	{
		return !SyberioExplicitSingletonComponent<BsLoadingScreen>.InstanceExists || (SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance.IsVisible && !SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance.IsTransitioning());
	}

	/// <summary>
	/// True when the player's gold exceeds MiscSettings.ReasonableGold from the gameplay settings.
	/// </summary>
	public bool CheckForHack()
	{
		if (!this.hasLoadedSettings)
		{
			this.LoadSettings();
		}
		return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Gold > this.GameplaySettings.MiscSettings.ReasonableGold;
	}

	public void AskForRating(object[] eventParams = null, string[] linkParams = null)
	{
		if (this.GameplaySettings != null && this.GameplaySettings.MiscSettings != null && SyberioExplicitSingletonComponent<SyberioLocalizationManager>.InstanceExists)
		{
			BsMiscSettings miscSettings = this.GameplaySettings.MiscSettings;
			string title = SyberioLocalizationManager.SLocalizeString("#ASKFORREVIEW_TITLE#");
			string message = SyberioLocalizationManager.SLocalizeString("#ASKFORREVIEW_MESSAGE#");
			// The hours value is truncated to int and passed for two arguments; 36.9 hours becomes
			// 36.
			EtceteraAndroid.askForReview(miscSettings.AskForReviewLaunchCount, (int)miscSettings.AskForReviewHoursBetweenPrompts, (int)miscSettings.AskForReviewHoursBetweenPrompts, title, message, false);
		}
	}

	public void AskForRatingSimple(object[] eventParams = null, string[] linkParams = null)
	{
		if (SyberioExplicitSingletonComponent<SyberioLocalizationManager>.InstanceExists)
		{
			string title = SyberioLocalizationManager.SLocalizeString("#ASKFORREVIEW_TITLE#");
			string message = SyberioLocalizationManager.SLocalizeString("#ASKFORREVIEW_MESSAGE#");
			EtceteraAndroid.askForReviewNow(title, message, false);
		}
	}

	/// <summary>
	/// Uses the first link parameter as the achievement ID and the localized "#ID#" string as its
	/// display text. An empty array awards nothing.
	/// </summary>
	public void AwardAchievement(object[] eventParams, string[] linkParams)
	{
		if (SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists && linkParams.Length > 0)
		{
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.AwardAchievement(linkParams[0], SyberioLocalizationManager.SLocalizeString("#" + linkParams[0] + "#"));
		}
	}

	/// <summary>
	/// Called from Start, so the event pump must exist by then for these three actions to be
	/// registered.
	/// </summary>
	private void RegisterActions()
	{
		if (SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists)
		{
			SyberioEventPump instance = SyberioExplicitSingletonComponent<SyberioEventPump>.Instance;
			instance.RegisterAction("AskForRating", new SyberioEventPump.ActionDelegate(this.AskForRating));
			instance.RegisterAction("AskForRatingSimple", new SyberioEventPump.ActionDelegate(this.AskForRatingSimple));
			instance.RegisterAction("AwardAchievement", new SyberioEventPump.ActionDelegate(this.AwardAchievement));
		}
	}

	/// <summary>
	/// Holds the arguments of a deferred chapter load until the ratings screen closes.
	/// OnLoadChapter goes through BsGame.Instance and always passes force as true.
	/// </summary>
	private class ChapterLoadCallback
	{
		private BsChapters chapterToLoad;

		private string levelToLoad;

		private bool playLoadingMusic;

		private bool resetTriggers;

		private BsSceneStateController controller;

		public static BsGame.ChapterLoadCallback Create(BsChapters chapterToLoad, string levelToLoad, bool playLoadingMusic, bool resetTriggers, BsSceneStateController controller)
		{
			return new BsGame.ChapterLoadCallback
			{
				chapterToLoad = chapterToLoad,
				levelToLoad = levelToLoad,
				playLoadingMusic = playLoadingMusic,
				resetTriggers = resetTriggers,
				controller = controller
			};
		}

		public void OnLoadChapter()
		{
			BsGame.Instance.LoadChapter(this.chapterToLoad, this.levelToLoad, this.playLoadingMusic, this.resetTriggers, true, this.controller);
		}
	}
}
