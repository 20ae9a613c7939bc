using System;
using UnityEngine;

[AddComponentMenu("Syberio/Scene Controllers/Navigation Controller")]
public class BsNavigationController : BsSceneStateController {

    public Camera defaultCamera;

    private bool enableHUD;
    private bool tutorialMode;

	/// <summary>
	/// Set once a player position has been applied; from then on Update records position and facing
	/// every frame.
	/// </summary>
	private bool updatePlayerPos;
    private Vector3 prevUpdatePlayerPos;
    private Vector3 prevUpdatePlayerRot;

    public bool TutorialMode {
        get {
            return tutorialMode;
        }
        set {
            tutorialMode = value;
        }
    }

	public bool UpdatePlayerPos {
		get {
			return updatePlayerPos;
		}
		set {
			updatePlayerPos = value;
		}
	}
    
    public override Camera DefaultCamera {
        get {
            return defaultCamera;
        }
    }

    public bool EnableHud {
        get {
            return enableHUD;
        }
        set {
            enableHUD = value;
        }
    }

    // Use this for initialization
    void Start() {
        allowNotifications = true;
    }

    // Update is called once per frame
    protected virtual void Update() {
        bool update = UpdateState();
        if (!update) {
            return;
        }

        if (enableHUD
            && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists
            && !tutorialMode
            && !(SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsTutorialFullscreenOverlay)
            && !(SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsRatingsScreen)
            //don't show the nav hud whilst a tutorial dialog is showing, or when displaying the ratings (navhud would be shown behind ratingscreen)
            ) {
            //hud is enabled and we're not doing a tutorial/tutorial screen showing/or rating screen showing
            if (!SyberioExplicitSingletonComponent<BsLoadingScreen>.InstanceExists || SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance.IsVisible == false) {
                //only show the hud when we're not in the process of loading it/loading
                if (BsNavHUD.InstanceExists == true) {
                    SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsNavHUD.Instance, true, true);

                    // Cleared once the HUD is shown so it is not re-shown every frame;
                    // SetActive(true) arms it again.
                    enableHUD = false;
                }
            }
        }

        //if there is need to update player position, do it - this might not be anything to do with the level!
		if (updatePlayerPos) {
			// Saves last frame's sample rather than the current one, so the stored value lags one
			// frame behind; a zero sample never overwrites a saved one.
			if (prevUpdatePlayerPos != Vector3.zero) {
				serializableStateSettings.lastPlayerPos = prevUpdatePlayerPos;
			}

			if (prevUpdatePlayerRot != Vector3.zero) {
				serializableStateSettings.lastPlayerRot = prevUpdatePlayerRot;
			}

			// Reads player.actor without a null check, so this path assumes a player actor is
			// present while updatePlayerPos is set.
			prevUpdatePlayerPos = player.actor.transform.position;
			prevUpdatePlayerRot = player.actor.transform.rotation.eulerAngles;
		}
    }

    public override void Initialise(BsSceneController parent) {
        base.Initialise(parent);
    }

    // Set active/inactive
    // Used to set whether the scene can receive game updates. For example it is no longer the current level,
    // or is being destroyed.
    public override void SetActive(bool active, bool forceSet) {
        base.SetActive(active, forceSet);

        if (active == true) {
            // Arms the HUD so the next Update shows it once the loading screen and any tutorial or
            // ratings screen are gone.
            enableHUD = true;
            //force the hud to update now so we don't get the bad state when teleporting back into navigation.
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.UpdateStateModifiers();
        }

        //set the default camera active.
        if (forceSet == false && active == true && defaultCamera != null) {
            // Skipped on forced sets so a forced activation does not take over the current camera.
            SetCurrentCamera(defaultCamera, true);
        }

        // Set player actor as well.
        if (player != null) {
            SetActorActive(player, active, true, forceSet);

            PlayerController mainPlayer = PlayerController.Instance;

            //need to setup the player for navigation, which means setting the player mode
            //there will be buttons for performing actions in the nav gui
            if (active == true) {
				// Navigation allows movement only; slash, shoot and block input are switched off
				// and the player cannot take damage here.
				mainPlayer.Mode = PlayerControllerMode.Navigation;

                mainPlayer.inputHandler.sendMoveInput = true;
                mainPlayer.inputHandler.sendSlashInput = false;
                mainPlayer.inputHandler.sendShootInput = false;
                mainPlayer.inputHandler.sendBlockInput = false;
				mainPlayer.canTakeDamage = false;

                //snap to player - don't do this if loading from an interior level, the player controller will reset the camera
                if (defaultCamera != null) {

                    // The snap is skipped when arriving from another navigation or change-scene
                    // controller, where the camera is already placed.
                    CameraController cameraController = defaultCamera.gameObject.GetComponent<CameraController>();

                    if (cameraController != null 
                        && !(SyberioExplicitSingletonComponent<BsSceneController>.Instance.PreviousController is BsNavigationController)
                        && !(SyberioExplicitSingletonComponent<BsSceneController>.Instance.PreviousController is BsChangeSceneController)) {
                     
                        //only snap when actually switching scenes properly
                        cameraController.SnapToPlayer(false);
                    }
                }
            }
        }
    }

    //an override for the music, can be different per level
    protected override void HandleMusicSwitch(MusicState state) {
        //only worry about switching music on when the level is initialised
        if (state == MusicState.Start) {
            //grab the music to play
            backgroundMusic = null;

            //if we are in ep1_cp5 the crash into train level, we want the main "new game music" not the level music.
            if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists == true
                && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter == BsChapters.EP1_CP5 && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists == true
                && BsGame.Instance.IsInArenaMode == false) {
                // The chapter 5 case is checked before the scene-name switch, so outside arena
                // mode it wins over any scene-specific music.
                backgroundMusic = "chapter5music";
            } else {
                //load music for specific chapter
                switch (SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName.ToLower()) {
                    case "chapter1_trainyard":
                    case "ces_demo":
                        backgroundMusic = "canyonmusic";
                        break;
                    case "chapter1_townb":
                        backgroundMusic = "townmusic";
                        break;
                    case "chapter1_towna":
                        backgroundMusic = "townmusic";
                        break;
                    case "chapter2_cavern":
                        backgroundMusic = "cavernmusic";
                        break;
                    case "chapter3_jailhouse":
                        backgroundMusic = "jailhousemusic";
                        break;
                    case "chapter1_saloon":
                        backgroundMusic = "saloonmusic";
                        break;
                    case "hordemode_arena":
                        backgroundMusic = "arenamusic";
                        break;                        
                    default:
                        // Scenes not listed and not containing "interior_" leave backgroundMusic
                        // null.
                        if (SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LastLoadedSceneName.ToLower().Contains("interior_")) {
                            backgroundMusic = "interiormusic";
                        }
                        break;
                }
            } //end of chapter check             

            //switch the state back to playing
            state = MusicState.Play;
        }

        base.HandleMusicSwitch(state);
    }

    //setup position depending on the load loadfromInterior or whatever
    public override void SetPlayerPosition() {
        base.SetPlayerPosition();

		// Turns on per-frame position tracking in Update from this point.
		updatePlayerPos = true;

        //don't reset player postion if loaded from an interior otherwise it crashes.
        if (SyberioExplicitSingletonComponent<PlayerStartPositionManager>.InstanceExists) {
            PlayerStartPositionManager playerStartPosMan = SyberioExplicitSingletonComponent<PlayerStartPositionManager>.Instance;
            // A saved position is reapplied unless the player came from an interior with a
            // non-zero start position; that case is left to SetPositionIfLoadedFromInterior.
            if (playerStartPosMan.LoadedFromInterior == false || playerStartPosMan.StartPosition == Vector3.zero) {
                // Zero means nothing has been saved yet, so the player stays where the base placed
                // them.
                if (serializableStateSettings.lastPlayerPos != Vector3.zero) {

                    // A new GameObject is created on each restore only to carry the target
                    // position for SetTransform.
                    Transform newPos = new GameObject().transform;
                    Vector3 lastPos = serializableStateSettings.lastPlayerPos;
                    // Height is dropped to 0, e.g. a saved (12, 3.5, -40) restores at (12, 0,
                    // -40).
                    lastPos.y = 0;
                    newPos.position = lastPos;

                    SetTransform(PlayerController.Instance.gameObject.transform, newPos, false);

                    //need to account for "wait for shot" but wait for shot is always false in navscene
                    PlayerController.Instance.SetLookAngle(serializableStateSettings.lastPlayerRot.y);

                    //reset input values so that it doesn't drift
                    PlayerController.Instance.ResetInputFlags();

                    if (PlayerController.Instance.collisionInfo != null) {
                        PlayerController.Instance.collisionInfo.Reset();
                    }
                }
            }               
        }

        // Always called last, after any restore above.
        PlayerController.Instance.SetPositionIfLoadedFromInterior();   
    }        
}
