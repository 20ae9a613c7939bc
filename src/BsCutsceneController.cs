/*
 * Plays a timed cutscene from Update against the elapsedTime kept by the base state controller.
 * Before starting, it waits for any scene fade-out and an optional loading message. Kickoff then
 * prepares depth of field, the first camera, light and focal, hides all actors, reloads clips and
 * blacks the screen. After a two-frame wait, FirstFrame starts music and fades in. Each later
 * frame advances cameras, lights, focals and subtitles as their times pass, toggles actors by
 * their active windows and sends due commands once. Near endState.time it fades out and fires the
 * end trigger; SetActive handles entry, exit and a forced jump to the end state.
 */
using UnityEngine;

[AddComponentMenu("Syberio/Scene Controllers/Cutscene Controller")]
public class BsCutsceneController : BsSceneStateController
{
	/// <summary>
	/// Timeline entry: a camera switched in once elapsedTime reaches time, and reparented under
	/// parent when one is set.
	/// </summary>
	[System.Serializable]
	public class CutsceneCamera
	{
		public Camera camera;
		public Transform parent;
		public float time;
		
		Transform originalParent;
		public Transform OriginalParent {
			get { return originalParent; }
			set { originalParent = value; }
		}
	}
	/// <summary>
	/// Timeline entry: a light that becomes the single active cutscene light at time.
	/// </summary>
	[System.Serializable]
	public class CutsceneLight
	{
		public Light light;
		public float time;
	}

	/// <summary>
	/// Timeline entry sent with SendMessage to controller, with param as its argument, once
	/// elapsedTime reaches time. Sent keeps it to one send, and ingoreOnSkip leaves it out when the
	/// cutscene is forced to its end.
	/// </summary>
	[System.Serializable]
	public class CutsceneCommand
	{
		public GameObject controller;
		public string command;
		public float param;
		public float time;
		public bool ingoreOnSkip;
		bool sent;
		public bool Sent {
			get { return sent; }
			set { sent = value; }
		}
	}
	/// <summary>
	/// Subtitle text shown from time until time + duration, or until the next entry starts. Showing
	/// tracks whether the HUD currently displays it.
	/// </summary>
	[System.Serializable]
	public class CutsceneSubtitle
	{
		public string subtitle;
		public float time;
		public float duration;
		bool showing;
		public bool Showing {
			get { return showing; }
			set { showing = value; }
		}
	}
	/// <summary>
	/// Depth-of-field target applied at time through DOFSetNewFocalData, using focus, range and
	/// speed.
	/// </summary>
	[System.Serializable]
	public class CutsceneFocal
	{
		public float time;
		public float focus;
		public float range;
		public float speed;
	}
	
	/// <summary>
	/// Public copy of elapsedTime, refreshed at the top of every Update.
	/// </summary>
	public float timeline;
	
    public StateControllerActor[] actors;
    public StateControllerActor[] props;
    public StateControllerActor[] effects;
	public CutsceneLight[] lights;
	public Light defaultLight;
	public CutsceneCamera[] cameras;
    public CutsceneCommand[] commands;
	public CutsceneSubtitle[] subtitles;
	public CutsceneFocal[] focals;
    public BsTrigger onKickoffTrigger;
	public string audioSourceName = string.Empty;
	public ControllerEndState endState;
	public bool sceneStart;
	public bool showPlayerHUD;
	public bool skipCutscene;
	public bool dontFadeBackIn;
	public bool isCheckpoint = true;
	bool fadingOut;
	Light curLight;
	int updateFrames;
	int playbackMultiplier;
	/// <summary>
	/// Frames skipped after Kickoff before the timeline begins; it counts down once per Update.
	/// </summary>
	int waitFrames = 2;
	/// <summary>
	/// Index of the last applied entry in each track. A value of -1 means none has been applied
	/// yet, so the next candidate is index 0.
	/// </summary>
	int currentCameraID = -1;
	int currentLightID = -1;
	int currentFocalID = -1;
	int currentSubtitleID = -1;
	float playbackSpeed = 1;
	
	public static bool DebugLogging = false;
	
	/// <summary>
	/// Sets the fast-forward exponent. Values outside 0..5 fall back to 0, and playbackSpeed
	/// becomes 2 to that power: 3 gives 8x and 7 gives 1x. speedChanged is raised for any input
	/// that differs from the stored value, so Update can pause or resume the music.
	/// </summary>
	public int PlaybackModifier {
		get { return playbackMultiplier; }
		set {
			if (playbackMultiplier != value) {
				speedChanged = true;
				playbackMultiplier = value;
				if (playbackMultiplier > 5 || playbackMultiplier < 0)
					playbackMultiplier = 0;
				
				playbackSpeed = Mathf.Pow(2, playbackMultiplier);
			}
		}
	}
	
	public float PlaybackSpeed {
		get { return playbackSpeed; }
	}
	/// <summary>
	/// Found in SetActive; when present, Update holds kickoff until the scene fade-out has
	/// finished.
	/// </summary>
	BsCustomSceneEvents sceneEventController;
	/// <summary>
	/// Debug menu permission saved on activation and restored on deactivation; it stays null when
	/// no debug menu existed.
	/// </summary>
	bool? previousEnableDebug = null;
	bool speedChanged = false;
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		timeline = elapsedTime;
		
		// Before kickoff, when a scene-event object exists, the fade out is started and Update
		// returns each frame until the screen is fully faded.
		if (!kickedOff)
		{
			//wait for scene to fade out if kicked off
			if (sceneEventController != null)
			{
				BsFadeInOut FadeScript = BsGame.Instance.FadeScript;
				
				if (null != FadeScript)
				{
					if (!FadeScript.FadingOut)
					{
						BsGame.Instance.FadeOut();
					}
					else if (!FadeScript.FadedOut)
					{
						return;
					}
				}
			}
			
			// When cutscene animations are unloaded, the loading message is shown and Update
			// returns. Kickoff then runs on the following frame, after the message has had a frame
			// to appear.
			if (!shownLoadMessage && SyberioGame.InstanceExists && BsGame.Instance.unloadCutsceneAnimations)
			{
				shownLoadMessage = true;
				BsSystemMessage.Instance.ShowMessage("#LOADING#");
				return;
			}

			// Kickoff sets kickedOff, so the next Update proceeds to the frame wait below.
			Kickoff();
			return;
		}
		
		//wait a few frames until cutscene preview camera can be discarded
		if (waitFrames > 0)
		{
			waitFrames --;
			return;
		}
		//First frame initialize
		if (elapsedTime <= 0.00001f)
		{
			// While elapsedTime is still effectively zero, this starts the music, fades in and
			// rewinds the clips.
			FirstFrame();
		}
		else if (!Paused && ParentController != null)
		{
			// The music position tracks real time scaled by the fast-forward factor: a 0.02 s
			// frame at FFWD 4 adds 0.08 s. It is used later to seek the track when playback
			// returns to normal speed.
			elapsedSoundtime += (Time.realtimeSinceStartup - previousRealtime) * ParentController.SlowMo.FFWD;
		}
		
		// Recorded even while paused, so the first unpaused frame adds only one frame's time and
		// not the whole pause.
		previousRealtime = Time.realtimeSinceStartup;
		
		//don't do rest of update if paused
		if (Paused)
		{
			return;
		}
		
		//update timers
		bool Active = UpdateState();
		if (!Active)
			return;
		
		//check for end
		if (endState != null && endState.time != 0)
		{
			bool complete = false;
			
			// The fade-out starts one second before the end, for example at 29 s for an end time
			// of 30 s. fadingOut keeps it to once, and subtitles end at the same moment.
			if (!fadingOut && elapsedTime >= endState.time - 1.0f)
			{
				BsGame.Instance.FadeOut();
				if (BsGUIManager.InstanceExists && BsCutsceneHUD.InstanceExists)
				{
					BsGUIManager.Instance.HideGUI(BsCutsceneHUD.Instance);
				}
				fadingOut = true;
				
				EndSubtitles();
			}
			
			// At the end time this optionally fades back in, fires the end trigger, activates the
			// follow-up controller and marks the state as activated. If this is still the parent's
			// current controller, the default controller is reactivated.
			if (complete || elapsedTime >= endState.time)
			{
				if (!dontFadeBackIn)
					BsGame.Instance.FadeIn(true);
				
				//fire off onComplete trigger
				if (null != endState.trigger)
				{
					endState.trigger.Trigger(true);
				}
				if (endState.controller !=  null)
				{
					endState.controller.SetActive(true);
				}
				
				// hasActivated lets a later forced SetActive(false) replay the end state.
				serializableStateSettings.hasActivated = true;
				
				if (null != ParentController && null != ParentController.defaultController && ParentController.CurrentController == this)
					ParentController.defaultController.SetActive(true);
				
				if (SyberioAnalyticsManager.InstanceExists)
				{
					BSAnalyticsAgent.Instance.LogCutsceneCompleted(gameObject.name, !complete);
				}
			}
			else
			{
				updateFrames ++;
			}
		}
		
		// The parent's slow-motion FFWD is set every frame, which also scales elapsedSoundtime
		// above.
		if (null != ParentController)
			ParentController.SlowMo.FFWD = playbackSpeed;
		
		//start/stop audio if needed
		if (speedChanged)
		{
			// On a speed change, the music is paused above 1x. Back at 1x it resumes and seeks to
			// elapsedSoundtime at 44100 samples per second, so 2.5 s becomes sample 110250.
			if (!string.IsNullOrEmpty(audioSourceName)
				&& MusicBank.InstanceExists
				&& MusicBank.Instance.HasMusicTrack(audioSourceName))
			{
				// Pause playback when fast-forwarding, else resume
				if (playbackSpeed > 1)
				{
					MusicBank.Instance.Pause(audioSourceName);
				}
				else
				{
					Log("Resuming music at " + elapsedSoundtime + " seconds");
					MusicBank.Instance.Resume (audioSourceName);
					var track = MusicBank.Instance[audioSourceName];
					track.Source.AudioSource.timeSamples = (int)(elapsedSoundtime * 44100f);
				}
			}
			speedChanged = false;
		}
		//update all components based on the timer
        CheckActorChanges(actors, true);
        CheckActorChanges(props, true);
		CheckActorChanges(effects, true);
		CheckSubtitles();
        CheckCamera();
		CheckLight();
		CheckFocal();
        
        // Every command whose time has passed is passed on; FireCommand's Sent flag stops repeats
        // from going out.
        if (null != commands)
        {
            for (int i = 0; i < commands.Length; i ++)
            {
                if (commands[i].time <= elapsedTime)
                {
                    FireCommand(commands[i]);
                }
            }
        }
	}
	
	bool kickedOff = false;
	bool dofForced = false;
	bool shownLoadMessage = false;
	float elapsedSoundtime = 0;
	float previousRealtime = 0;
	/// <summary>
	/// Kickoff this instance.
	/// </summary>
	void Kickoff()
	{
		// Fires the kickoff trigger. Depth of field is forced on only if the platform allows it
		// and it is off, and dofForced records this so deactivation can turn it back off.
		if (null != onKickoffTrigger)
			onKickoffTrigger.Trigger(true);

        dofForced = false;
        if (PlatformQualitySettings.AllowDOF && SyberioExplicitSingletonComponent<SyberioPostFXManager>.InstanceExists)
		{
			SyberioPostFXManager fxManager = SyberioExplicitSingletonComponent<SyberioPostFXManager>.Instance;
			if (!fxManager.DOFEnabled)
			{
				fxManager.EnablePostFxEffect (SyberioPostFXManager.PostFxEffect.DOF, true, false, true);
				dofForced = true;
			}
		}
		
		// Applies whichever camera, light and focal entries are due at the current time.
		CheckCamera ();
			
		// All lights are switched off before CheckLight, so only the scheduled entry remains lit.
		DisableAllLights();
		CheckLight ();
		CheckFocal ();
		
		// Disable props
		DisableActors (actors);
		// Props and effects, like actors, start hidden until CheckActorChanges reaches their
		// timeActive.
		DisableActors (props);
		DisableActors (effects);
		
		// Subtitle mode starts only when there are entries and the player has subtitles enabled;
		// otherwise the HUD is told to end subtitles.
		InitSubtitles ();
		CheckSubtitles ();
		
		//load all the animations
		LoadAnimations (actors);
		
		//black out the screen
		BsGame.Instance.InstantBlack();
		
		// The screen is black before the scene controller is unpaused, the cutscene HUD is shown
		// and the player is deactivated. Effects are stopped and a garbage collection runs while
		// nothing is visible.
		if (BsSceneController.InstanceExists && BsSceneController.Instance.Paused)
		{
			BsSceneController.Instance.SetPaused (false, false, false);
		}

		if (BsGUIManager.InstanceExists && BsCutsceneHUD.InstanceExists)
		{
			BsGUIManager.Instance.ShowGUI (BsCutsceneHUD.Instance, true, true);
		}

		if (PlayerController.InstanceExists)
		{
			PlayerController.Instance.SetActive (false, true);	
		}
		if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<EffectBank>.Instance.StopAllEffects();
		}

		System.GC.Collect();
		
		kickedOff = true;
		
		// The loading message shown in Update is hidden once the setup above is done.
		if (shownLoadMessage && SyberioGame.InstanceExists && BsGame.Instance.unloadCutsceneAnimations)
		{
			BsSystemMessage.Instance.HideMessage();
			shownLoadMessage = false;
		}
	}
	
	/// <summary>
	/// Run on first frame.
	/// </summary>
	void FirstFrame()
	{
		// When an audio source is named, the music starts and the sound clock restarts from zero
		// at this frame.
		if (!string.IsNullOrEmpty(audioSourceName) && MusicBank.InstanceExists)
		{
			Log("*** Playing Audio " + audioSourceName + " in frame " + Time.frameCount + "***");
			MusicBank.Instance.Play(audioSourceName);
			elapsedSoundtime = 0;
			previousRealtime = Time.realtimeSinceStartup;
		}

		BsGame.Instance.FadeIn(true);
	
		// Rewinding puts every clip at its start, so actor playback lines up with elapsedTime 0.
		RewindAllAnimations(actors);
		RewindAllAnimations(props);
		RewindAllAnimations(effects);
	}
	
	/// <summary>
	/// Checks the camera.
	/// </summary>
	void CheckCamera()
	{
		// Advances at most one entry per call, and only when the next entry's time has passed;
		// entries are expected in ascending time order.
		if (cameras != null && currentCameraID + 1 < cameras.Length && cameras[currentCameraID + 1].time <= elapsedTime)
			NextCamera();
	}
	
	/// <summary>
	/// Sets the light active.
	/// </summary>
	/// <param name="light">Light.</param>
	/// <param name="active">If set to <c>true</c> active.</param>
	void SetLightActive(Light light, bool active)
	{
		// Null lights are ignored. Activating a light first deactivates curLight, so only one
		// cutscene light is on. If the same light is passed, it is switched off and then on again.
		if (null != light)
		{
			if (active)
			{
				SetLightActive (curLight, false);
			}
			if (light.gameObject.active != active)
			{
				light.gameObject.SetActiveRecursively(active);
				light.enabled = active;
			}
			if (active)
			{
				curLight = light;
				// The new light's data is pushed to the parent's shader helper as the global
				// light.
				if (ParentController != null && ParentController.ShaderHelper != null)
				{
					ParentController.ShaderHelper.SetGlobalLightData(curLight);
				}
			}
		}
	}
	
	/// <summary>
	/// Checks the light.
	/// </summary>
	void CheckLight()
	{
		// Uses the same one-step advance as CheckCamera, driven by currentLightID.
		if (lights != null && currentLightID + 1 < lights.Length && lights[currentLightID + 1].time <= elapsedTime)
			NextLight();
	}
	
	/// <summary>
	/// Checks the focal.
	/// </summary>
	void CheckFocal()
	{
		if (focals != null && currentFocalID + 1 < focals.Length && focals[currentFocalID + 1].time <= elapsedTime)
			NextFocal();
	}
	
	/// <summary>
	/// Inits the subtitles.
	/// </summary>
	void InitSubtitles()
	{
		if (BsSubtitleHUD.InstanceExists)
		{
			var subtitleHUD = BsSubtitleHUD.Instance;
			if (subtitles != null && subtitles.Length > 0 && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SubtitlesEnabled)
			{
				subtitleHUD.StartShowSubtitiles();
			}
			else
			{
				subtitleHUD.EndShowSubtitles();
			}
		}
	}
	
	/// <summary>
	/// Checks the subtitles.
	/// </summary>
	void CheckSubtitles()
	{
		// Runs only with a subtitle HUD, a subtitle list and subtitles enabled in player stats.
		if (BsSubtitleHUD.InstanceExists && subtitles != null && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SubtitlesEnabled)
		{
			var subtitleHUD = BsSubtitleHUD.Instance;
			CutsceneSubtitle subtitle = currentSubtitleID >= 0 ? subtitles[currentSubtitleID] : null;
			// When the next entry's time arrives, the current one is hidden and the next shown,
			// even before its duration runs out.
			if (currentSubtitleID + 1 < subtitles.Length && subtitles[currentSubtitleID + 1].time <= elapsedTime)
			{
				if (subtitle != null && subtitle.Showing)
				{
					subtitle.Showing = false;
					subtitleHUD.HideSubtitle();
				}
				
				currentSubtitleID ++;
				subtitle = subtitles[currentSubtitleID];
				if (subtitle != null)
				{
					subtitle.Showing = true;
					subtitleHUD.ShowSubtitle(subtitle.subtitle);
				}
			}
			else if (subtitle != null && subtitle.Showing && (subtitle.time + subtitle.duration) <= elapsedTime)
			{
				// Otherwise the current entry is hidden once time + duration passes; time 4 with
				// duration 3 hides it at 7.
				subtitle.Showing = false;
				subtitleHUD.HideSubtitle();
			}
		}
	}
	
	/// <summary>
	/// Ends the subtitles.
	/// </summary>
	void EndSubtitles()
	{
		if (BsSubtitleHUD.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			var subtitleHUD = BsSubtitleHUD.Instance;
			subtitleHUD.EndShowSubtitles();
		}
	}

	public override void SetPaused(bool PauseState)
	{
		// After the base pause, the named music track is paused or resumed. On resume it seeks to
		// elapsedTime at 44100 samples per second. Without an audio source name, only a warning is
		// logged.
		base.SetPaused(PauseState);
		
		if ( string.IsNullOrEmpty( audioSourceName ) )
			Debug.LogWarning( "Null or empty audioSourceName in BsCutsceneController.SetPaused" );
		else
		{
			if ( PauseState )
				MusicBank.Instance.Pause( audioSourceName );
			else
			{
				Log("Resuming music " + audioSourceName + " at " + elapsedTime + " seconds");
				MusicBank.Instance.Resume( audioSourceName );
				var track = MusicBank.Instance[audioSourceName];
				track.Source.AudioSource.timeSamples = (int)(elapsedTime * 44100f);
			}
		}
	}
	
	/// <summary>
	/// Forces the cutscene end.
	/// </summary>
	void ForceCompleteCutscene()
	{
		// Jumps the timeline to the end time, then applies every actor's final visibility without
		// time checks, so any actor with a nonzero timeInactive is deactivated.
		elapsedTime = endState.time;
		CheckActorChanges(actors, false);
        CheckActorChanges(props, false);
		CheckActorChanges(effects, false);
		
		// Each clip is sampled at its last frame before the objects are force-disabled, leaving
		// them in their final pose.
		FinishAllAnimations(props);
        FinishAllAnimations(actors);
        FinishAllAnimations(effects);
		
		//idle & hide bones at appropriate times
		DisableActors(actors, true);
		DisableActors(props, true);
		DisableActors(effects, true);

        // Commands not yet sent go out now unless marked ingoreOnSkip; commands already sent are
        // still skipped by FireCommand.
        if (null != commands)
        {			
            for (int i = 0; i < commands.Length; i ++)
            {
				if (!commands[i].ingoreOnSkip)
					FireCommand(commands[i]);
            }
        }
		
		// The music is stopped and subtitles are hidden because the timeline no longer plays.
		if (!string.IsNullOrEmpty(audioSourceName))
			MusicBank.Instance.Stop(audioSourceName);
		
		if (BsSubtitleHUD.InstanceExists)
		{
			var hud = BsSubtitleHUD.Instance;
			hud.HideSubtitle();
			hud.EndShowSubtitles();
		}
	}
	
	/// <summary>
	/// Checks the actor changes.
	/// </summary>
	/// <param name="actorArray">Actor array.</param>
    void CheckActorChanges(StateControllerActor[] actorArray, bool checkAgainstElapsedTime)
    {
        // With checkAgainstElapsedTime true, an actor is active once timeActive has passed and
        // inactive once a nonzero timeInactive has passed. For example, times 2 and 10 at elapsed
        // 5 activate it. With the flag false, every actor counts as active, and those with a
        // nonzero timeInactive also count as inactive, which ActivateActor resolves by
        // deactivating.
        if (null != actorArray)
        {
            for (int j = 0; j < actorArray.Length; j ++)
            {
                if (null != actorArray[j].actor)
                {
					// A timeInactive of zero (within 0.00001) never marks the actor inactive here.
					bool inactive = actorArray[j].timeInactive > 0.00001f && (!checkAgainstElapsedTime || actorArray[j].timeInactive <= elapsedTime) ? true : false;
					bool active = !checkAgainstElapsedTime || actorArray[j].timeActive <= elapsedTime ? true : false;
                    ActivateActor(actorArray[j], active, inactive, actorArray[j].resetCutsceneTransform);
                }
            }
        }
    }

	void DisableActors(StateControllerActor[] actorList, bool forceSet = false)
	{
		// forceSet is passed straight to SetActorActive; null lists are skipped.
		if (null != actorList)
		{
			for (int i = 0; i < actorList.Length; i++)
			{
				SetActorActive(actorList[i], false, false, forceSet);
			}
		}
	}
	
	void ResetActorList(StateControllerActor[] actorList)
	{
		for (int i = 0; i < actorList.Length; i ++)
			actorList[i].Set = false;
	}
	
	protected override void ResetAllActors()
	{
		// Clears Set on all three lists in addition to the base reset, so the next activation of
		// each actor counts as its first again.
		base.ResetAllActors();
		ResetActorList(props);
		ResetActorList(actors);
		ResetActorList(effects);
	}

	/// <summary>
	/// Switches from the current camera to the next one.
	/// </summary>
	void NextCamera()
	{
		// Turns the previous camera off before switching the next one on; with index -1 there is
		// no previous camera. A null camera entry still advances the index.
		if (cameras != null && currentCameraID + 1 < cameras.Length)
		{
			Camera cutsceneCamera;
			if (currentCameraID >= 0)
			{
				cutsceneCamera = cameras[currentCameraID].camera;
				if (null != cutsceneCamera)
				{
					SetCurrentCamera(cutsceneCamera, false);
				}
			}
			
			currentCameraID ++;
			cutsceneCamera = cameras[currentCameraID].camera;
			if (null != cutsceneCamera)
			{
				SetCurrentCamera(cutsceneCamera, true);
				if (null != cameras[currentCameraID].parent)
				{
					SetParent(cutsceneCamera.transform, cameras[currentCameraID].parent);
				}
			}
		}
	}
	
	/// <summary>
	/// Disables all cutscene lights.
	/// </summary>
	void DisableAllLights()
	{
		if (null != lights)
		{
			for (int i = 0; i < lights.Length; i ++)
				SetLightActive(lights[i].light, false);
		}
	}
	
	/// <summary>
	/// Activates the next light.
	/// </summary>
	void NextLight()
	{
		if (lights != null && currentLightID + 1 < lights.Length)
		{
			currentLightID ++;
			SetLightActive(lights[currentLightID].light, true);
		}
	}
	
	/// <summary>
	/// Applies the next focal setting.
	/// </summary>
	void NextFocal()
	{
		// The index only moves while depth of field is enabled, so entries stay pending while it
		// is off.
		if (SyberioExplicitSingletonComponent<SyberioPostFXManager>.InstanceExists && SyberioExplicitSingletonComponent<SyberioPostFXManager>.Instance.DOFEnabled && focals != null && currentFocalID + 1 < focals.Length)
		{
			currentFocalID ++;
			CutsceneFocal focal = focals[currentFocalID];
			SyberioExplicitSingletonComponent<SyberioPostFXManager>.Instance.DOFSetNewFocalData(focal.focus, focal.range, focal.speed, -1);
		}
	}
	
	/// <summary>
	/// Activates the actor.
	/// </summary>
	/// <param name="actorObject">Actor object.</param>
	/// <param name="activate">If set to <c>true</c> activate.</param>
	/// <param name="deactivate">If set to <c>true</c> deactivate.</param>
	/// <param name="resetActorTransforms">If set to <c>true</c> reset.</param>
	void ActivateActor(StateControllerActor actorObject, bool activate, bool deactivate, bool resetActorTransforms)
	{
		// Deactivation takes precedence over activation, and it only acts on an actor that is
		// active and already Set.
		if (deactivate)
		{
			if (actorObject.actor.active && actorObject.Set)
			{
				SetActorActive(actorObject, false, false, false);
			}
		}
		else if (activate)
		{
			// When the actor counts as bling under the current quality settings, it is disabled
			// instead of shown, and the rest is skipped.
			if (PlatformQualitySettings.IsGameObjectBling(actorObject.actor))
			{
				PlatformQualitySettings.DisableObject(actorObject.actor);
				return;
			}
			else if (resetActorTransforms && !actorObject.Set)
			{
				// The transform is zeroed only while Set is false, not on every frame the actor
				// stays active.
				actorObject.actor.transform.position = Vector3.zero;
				actorObject.actor.transform.rotation = Quaternion.identity;
			}
			SetActorActive(actorObject, true, false, false);
             // Bling found among the children is disabled after activation, on each frame the
             // actor counts as active.
             DisableBlingChildren(actorObject.actor.transform);
		}
	}

     /// <summary>
     /// Handels disabling bling that are attached to the objects in a certain quality
     /// </summary>
     /// <param name="trans">The transform that we are looking at and check for bling </param>
     void DisableBlingChildren(Transform trans)
     {
         // A depth-first walk: a bling child is disabled and its subtree skipped, while other
         // children are searched recursively.
         for (var i = 0; i < trans.childCount; ++i)
         {
             Transform child = trans.GetChild(i);
             if (PlatformQualitySettings.IsGameObjectBling(child.gameObject))
             {
                 PlatformQualitySettings.DisableObject(child.gameObject);
             }
             else
             {
                 DisableBlingChildren(child);
             }
         }
     }
	
	/// <summary>
	/// Toggles the pause all animations.
	/// </summary>
	/// <param name="actorArray">Actor array.</param>
	/// <param name="pause">If set to <c>true</c> pause.</param>
	void TogglePauseAllAnimations(StateControllerActor[] actorArray, bool pause)
	{
		// Only actors inside their active window are touched. Those with timeActive after
		// elapsedTime, or with a nonzero timeInactive before it, are skipped.
		for (int i = 0; i < actorArray.Length; i ++)
		{
			StateControllerActor actorObject = actorArray[i];
			if (null == actorObject.actor || null == actorObject.clip || actorObject.timeActive > elapsedTime || (actorObject.timeInactive < elapsedTime && actorObject.timeInactive > 0.0f))
				continue;
			
			int j = 0;
			// The Animation is taken from the actor, or else from the first direct child that has
			// one.
			Animation anim = actorObject.actor.animation;
			while (anim == null && j < actorObject.actor.transform.childCount)
			{
				anim = actorObject.actor.transform.GetChild(j++).animation;
			}
			AnimationState animState = null;
			if (anim != null)
			{
				animState=  anim[actorObject.clip.name];
				if (animState != null)
				{
					// Pausing sets speed 0; resuming restores the current playbackSpeed rather
					// than 1.
					if (pause)
						animState.speed = 0;
					else
						animState.speed = playbackSpeed;
				}
			}
			
			// A missing component or clip state only logs a warning.
			if (null == anim || null == animState)
				Debug.LogWarning("Missing animation or animation state " + actorObject.clip.name + " in BsCutsceneController.TogglePauseAllAnimations");
		}
	}
	
	/// <summary>
	/// Finishs all animations.
	/// </summary>
	/// <param name="actorArray">Actor array.</param>
    void FinishAllAnimations(StateControllerActor[] actorArray)
    {
        // Null entries, entries without a clip and missing actors are skipped.
        for (int i = 0; i < actorArray.Length; i ++)
        {
            StateControllerActor actorObject = actorArray[i];
            if (actorObject == null)
                continue;
            if (actorObject.clip == null)
                continue;
			
			int j = 0;
			if (actorObject.actor)
			{
				Animation anim = actorObject.actor.animation;
				while (anim == null && j < actorObject.actor.transform.childCount)
				{
					anim = actorObject.actor.transform.GetChild(j++).animation;
				}
				if (anim != null)
				{
            		FinishAnimation(anim, actorObject.clip);
				}
			}
        }
    }
	
	/// <summary>
	/// Finishs the animation.
	/// </summary>
	/// <param name="animation">Animation.</param>
	/// <param name="clip">Clip.</param>
    void FinishAnimation(Animation animation, AnimationClip clip)
    {
        // Falls back to the component's default clip. The state is enabled at full weight, moved
        // to its length and sampled once, then disabled, so the final pose is applied without the
        // clip playing on.
        if (null == clip)
            clip = animation.clip;

        if (null != clip) 
        {
            string name = clip.name;
            animation[name].enabled = true;
            animation[name].time = animation[name].length;
            animation[name].weight = 1;
            animation.Sample();
            animation[name].enabled = false;
        }
    }
    
	/// <summary>
	/// Fires the command.
	/// </summary>
	/// <param name="command">Command.</param>
    void FireCommand(CutsceneCommand command)
    {
        // Sent is set even when the controller or command name is missing, so each entry is
        // handled once. RequireReceiver makes Unity log an error if no component handles the
        // message.
        if (!command.Sent)
        {
			if (null != command.controller && !string.IsNullOrEmpty(command.command))
				command.controller.SendMessage(command.command, command.param, SendMessageOptions.RequireReceiver);
			command.Sent = true;
        }
    }
    
	/// <summary>
	/// Rewinds all animations.
	/// </summary>
	/// <param name="actorArray">Actor array.</param>
    void RewindAllAnimations(StateControllerActor[] actorArray)
    {
        // Uses the same actor-or-first-child lookup and enables the component before rewinding.
        for (int i = 0; i < actorArray.Length; i ++)
        {	
            StateControllerActor actorObject = actorArray[i];
            if (null == actorObject.clip || null == actorObject.actor)
            {
                continue;
            }
			
			int j = 0;
			Animation anim = actorObject.actor.animation;
			while (anim == null && j < actorObject.actor.transform.childCount)
			{
				anim = actorObject.actor.transform.GetChild(j++).animation;
			}
			if (anim != null) 
			{
            	anim.enabled = true;
            	anim.Rewind();
			}
        }
    }
    
    public override void SetActive(bool active, bool forceSet)
    {
		//set up some variables for starting up
		if (active)
		{
			// Activation resets the sound clock and frame count, and looks up the scene-event
			// object that gates kickoff in Update.
			elapsedSoundtime = 0;
			previousRealtime = Time.realtimeSinceStartup;
			sceneEventController = FindObjectOfType(typeof(BsCustomSceneEvents)) as BsCustomSceneEvents;
			updateFrames = 0;
			//disable debug menu - no messing around!
			if (SyberioDebugMenu.InstanceExists)
			{
				// The debug menu is blocked during the cutscene, and its previous setting is kept
				// for restoring.
				previousEnableDebug = SyberioDebugMenu.Instance.AllowDebug;
				SyberioDebugMenu.Instance.AllowDebug = false;
			}
			
			// Unless the cutscene starts the scene, activation begins a fade out; sceneStart
			// cutscenes go straight to black below.
			if (!sceneStart)
			{
				BsGame.Instance.FadeOut();
			}
			
			if (isCheckpoint)
			{
				BsSceneController.Instance.QueueCheckpoint();
			}

            if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
            {
                SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.None);
                if(BsHUD.Instance.pauseBtn != null)
                {
                    BsHUD.Instance.pauseBtn.HidePause();
                }
            }
		}
		else
		{
			//restore the debug menu setting as applicable
			if (previousEnableDebug != null)
			{
				SyberioDebugMenu.Instance.AllowDebug = previousEnableDebug.Value;
			}
			
			// A normal deactivation re-enables input, applies actor visibility at the current
			// time, sends every command not yet sent and turns off depth of field if Kickoff
			// forced it on.
			if (!forceSet)
			{
				if (PlayerController.InstanceExists)
				{
					PlayerController.Instance.InputEnabled = true;
				}
				
			    CheckActorChanges(actors, true);
			    CheckActorChanges(props, true);
				CheckActorChanges(effects, true);
				if (null != commands)
			    {			
					for (int i = 0; i < commands.Length; i ++)
					{
						FireCommand(commands[i]);
					}
			    }
				
				if (dofForced)
				{
					SyberioPostFXManager.Instance.EnablePostFxEffect(SyberioPostFXManager.PostFxEffect.DOF, false, false, true);
					dofForced = false;
				}
			}
		}
		
		base.SetActive(active, forceSet);

		if (active)            
		{
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.PauseRecordingTime();
		}
		
		// Actors and lights are disabled on any deactivation and also on a forced activation.
		if (!active || forceSet)
		{
			DisableActors(actors, forceSet );
			DisableActors(props, forceSet );
			DisableActors(effects, forceSet );
			
			//disable all lights
			DisableAllLights();
		}
		
		// Without forceSet, the default light becomes curLight again, on activation as well as
		// deactivation.
		if (!forceSet)
		{
			//restore the default light
			SetLightActive(defaultLight, true);
		}
		
		if (active)
		{
            if (sceneStart)
            {
                BsGame.Instance.InstantBlack();
            }

	        if (PlayerController.InstanceExists)
	        {
	            // The player is switched to cutscene mode with input off and flags cleared; a
	            // normal deactivation enables input again.
	            PlayerController.Instance.Mode = PlayerControllerMode.Cutscene;
	            PlayerController.Instance.InputEnabled = false;
		        PlayerController.Instance.ResetInputFlags();
	        }
				
			// Cleared on each activation; Update sets it again only when the end time is reached.
			serializableStateSettings.hasActivated = false;
		}
		else if (forceSet && serializableStateSettings.hasActivated)
		{
			//load animations
			LoadAnimations(actors);
			// A forced deactivation of a cutscene that had reached its end reloads the clips and
			// reapplies the end state through ForceCompleteCutscene.
			ForceCompleteCutscene();
		}

        // Clips are unloaded on every deactivation, after any forced completion has used them.
        if (!active)
        {
            UnloadAnimations(actors);
        }
    }
    
    protected virtual void UnloadAnimations( StateControllerActor[] actors )
    {
        // unload the clips to free up memory
        foreach (StateControllerActor actor in actors)
        {
            // Only entries flagged unloadClip that have an actor and a loaded clip are processed.
            if (null != actor && actor.unloadClip && null != actor.actor && null != actor.clip)
            { 
				// The first unload records the resource path for LoadAnimations, detaches the clip
				// from the Animation component and unloads the asset.
				if (!actor.clipUnloaded)
				{
					//remember the path for reloading later
					var resourcePath = GetResourcePath( actor );
					Log( "Unloading resource clip: " + resourcePath );
					actor.resourcePath = resourcePath;
					
					if (null != actor.actor.animation[actor.clip.name])
						actor.actor.animation.RemoveClip( actor.clip );
					
					Resources.UnloadAsset( actor.clip );
					actor.clip = null;
					actor.actor.animation.clip = null;
					actor.clipUnloaded = true;
				}
				else if (null != actor.clip)
				{
					// A clip reloaded by LoadAnimations is unloaded again, keeping the stored path
					// and leaving clipUnloaded set.
					Log("Unloading loaded resource clip: " + actor.resourcePath);
					if (null != actor.actor.animation[actor.clip.name])
						actor.actor.animation.RemoveClip( actor.clip );
					Resources.UnloadAsset( actor.clip );
					actor.actor.animation.clip = null;
					actor.clip = null;
				}
            }
        }
    } 
	
	protected virtual void LoadAnimations( StateControllerActor[] actors )
    {
	    foreach (StateControllerActor actor in actors)
	    {
			if (null == actor)
				continue;
			
	        // Previously unloaded clips are reloaded from Resources by their stored path and added
	        // under their own name. A failed load logs an error and leaves the clip null.
	        if (actor.clipUnloaded && actor.resourcePath != null)
	        {
		        //load the clip back from resources
				AnimationClip clip = Resources.Load(actor.resourcePath, typeof(AnimationClip)) as AnimationClip;
				if (null != clip)
				{
					actor.clip = clip;
					Log("Loading unloaded resource clip: " + actor.resourcePath);
			        actor.actor.animation.AddClip( clip, clip.name ); 
				}
				else
				{
					Debug.LogError("ERROR: Unloaded cutscene animation could not be loaded from resources: " + actor.resourcePath);
				}
	        }
			else if (null != actor.clip && null != actor.actor.animation && null == actor.actor.animation.GetClip(actor.clip.name))
			{
				// Clips that were never unloaded are added only when the Animation component lacks
				// a clip of that name.
				actor.actor.animation.AddClip( actor.clip, actor.clip.name ); 
			}
	    }
	} 
	
	protected virtual string GetResourcePath( StateControllerActor actor )
	{
		// Returns an empty string when any part is missing; otherwise an actor named Hero with
		// clip Run gives Cutscenes/Hero/Hero@Run.
		if (actor == null || null == actor.actor || null == actor.clip)
			return string.Empty;
		
		return "Cutscenes/" + actor.actor.name + "/" + actor.actor.name +"@"+ actor.clip.name;
	}
	
	void Log( object messageObject, UnityEngine.Object refObject = null )
	{
		// Writes only while the static DebugLogging is on, prefixed with this object's name. The
		// log context is refObject, or this controller by default.
		if ( DebugLogging )
			if (null != refObject)
			{
				Debug.Log( "BsCutsceneController (" + name + "): " + messageObject.ToString(), refObject );
			
			} else {
				Debug.Log( "BsCutsceneController (" + name + "): " + messageObject.ToString(), this );
			}
	} 
}
