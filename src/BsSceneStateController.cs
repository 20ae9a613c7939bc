using UnityEngine;

/// <summary>
/// Base for scene sections: a controller switches its actors, camera and music on or off and
/// registers with the GUI manager so its active state can gate notifications.
/// </summary>
public abstract class BsSceneStateController : MonoBehaviour, BsGUIManager.UIStateModifier {
	/// <summary>
	/// A serializable representation of a state controller, containing information that we would like
	/// to persist between levels.
	/// </summary>
	[System.Serializable]
	public class SerializableStateSettings {
		/// <summary>
		/// Sets this controller active by default upon serialization
		/// </summary>
		public bool isActive;

		/// <summary>
		/// Indicates wheter or not this controller has been activated at least once.
		/// Allows us to tell if we've visited this controller or not.
		/// </summary>
		public bool hasActivated;

		/// <summary>
		/// Indicates wheter or not the combat is visible or not.
		/// </summary>
		public bool isEnemyVisible = false;

		/// <summary>
		/// The last known global position of the player
		/// </summary>
		public Vector3 lastPlayerPos;

		/// <summary>
		/// The last known global rotation (euler) of the player
		/// </summary>
		public Vector3 lastPlayerRot;
		
		#region Item dropping/pickup

		/// <summary>
		/// Inidicates whether we've dropped an item that needs to be called by name (only weapons for now)
		/// </summary>
		public bool hasDroppedSpecificItem = false;
		
		/// <summary>
		/// Indicates whether we've picked up an item we previously dropped
		/// </summary>
		public bool hasPickedUpDroppedItem = false;
		
		public InventoryItem.ITEMDROPTYPE itemDropType = InventoryItem.ITEMDROPTYPE.NONE;
		
		/// <summary>
		/// A reference to an item to set in hand based on it's ItemList index,
		/// in the interest of having the vast majority of the serialization data
		/// be primitives
		/// </summary>
		public int itemListIndex = -1;
		
		/// <summary>
		/// Records the position of a discarded item for restoration when it's reloaded in the scene
		/// </summary>
		public Vector3 itemDropPosition;
		
		#endregion
		
		public bool hasRecordedMetrics = false;
	}

	[System.Serializable]
	public class StateControllerActor {
		/// <summary>
		/// Tells us if this object will remain active when the controller is enabled, and when its
		/// state changes. Useful for objects that spawn or will otherwise intefere with other scene
		/// elements.
		/// </summary>
		public bool persist = true;

		/// <summary>
		/// The actor that attached to this controller
		/// </summary>
		public GameObject actor;

		/// <summary>
		/// An animation clip to be attached when this actor is set, can tie into events
		/// </summary>
		public AnimationClip clip;

		/// <summary>
		/// The resource path of the prefab that will be attached to this controller
		/// </summary>
		public string resourcePath;

		/// <summary>
		/// Sets whether or not the clip is unloaded when the level is deactivated
		/// </summary>
		public bool unloadClip = false;

		/// <summary>
		/// A flag indicating whether a clip's resources have been unloaded
		/// </summary>
		public bool clipUnloaded = false;

		/// <summary>
		/// Sets whether events should call reset cutscene transforms when they run
		/// </summary>
		public bool resetCutsceneTransform = true;

		/// <summary>
		/// The transform that will be used (if given) to set this actor to the transform
		/// </summary>
		public Transform transform;

		/// <summary>
		/// Sets whether or not the transform passed in should be parented to this actor
		/// on set
		/// </summary>
		public bool transformIsParent = false;

		/// <summary>
		/// The time this actor will remain active if the BsCutsceneController
		/// is set for a limited time
		/// </summary>
		public float timeActive;

		/// <summary>
		/// The time this actor will remain inactive if the BsCutsceneController
		/// is set for a limited time
		/// </summary>
		public float timeInactive;

		/// <summary>
		/// When forced off before this controller has ever activated, the actor is kept active if
		/// this is set; see SetActorActive.
		/// </summary>
		public bool persistBackwards = false;

		private bool setYet = false;
		private ActorController cachedActorController;
		/// <summary>
		/// Cleared when the actor is turned off, so the transform, animation and controller setup
		/// in SetActorActive run again on the next activation.
		/// </summary>
		public bool Set {
			get { return setYet;}
			set { setYet = value;}
		}

		public ActorController ActorController
		{
			get
			{
				// The lookup only runs while nothing is cached; once an ActorController is found
				// it is kept, even if the actor field later points at another object.
				if (null == cachedActorController && null != actor)
				{
					cachedActorController = actor.gameObject.GetComponent<ActorController>();
				}
				return cachedActorController;
			}
		}
	}
	
	/// <summary>
	/// Describes how quickly we should end a set of events. This is factored in to any calculations about
	/// how long the state will last, so that we end everything seamlessly...
	/// </summary>
	[System.Serializable]
	public class ControllerEndState {
		/// <summary>
		/// The controller to end us up
		/// </summary>
		public BsSceneStateController controller;
		
		/// <summary>
		/// The trigger on the controller to fire up
		/// </summary>
		public BsTrigger trigger;
		
		/// <summary>
		/// How long it will take before we go into the induicated controller
		/// </summary>
		public float time;
	}

	public bool activeAtStart;

	public StateControllerActor player;
	
	[SerializeField]
	public SerializableStateSettings serializableStateSettings;

	[SerializeField]
	private BsSceneController parentController;
	public BsSceneController ParentController {
		get {
			// The parent is resolved from the hierarchy first; any scene controller in the scene
			// is used only when no ancestor has one. The result is cached in the serialized field.
			if(null == parentController) {
				// look at our parent to see if this stuff is attached to anything
				parentController = gameObject.GetComponentFromAncestor<BsSceneController>();
				if(null == parentController) 
					parentController = FindObjectOfType(typeof(BsSceneController)) as BsSceneController;
			}
			return parentController;
		}
	}
	
	
	protected float elapsedTime = 0.0f;
	public float ElapsedTime {
		get { return elapsedTime; }
	}

	public bool Paused {get; private set;}

	public virtual Camera DefaultCamera {
		get { return null; }
	}
	
	protected bool allowNotifications = false;
	
	protected string backgroundMusic = null;
	public string BackgroundMusic {
		get { return backgroundMusic; }
	}
	
	public virtual BsTechnique.TechniqueTarget TechniquesFilter
	{
		get { return BsTechnique.TechniqueTarget.Fist | BsTechnique.TechniqueTarget.Blade | BsTechnique.TechniqueTarget.Gun | BsTechnique.TechniqueTarget.Self ; }
	}

	public bool IsActive {
		get { return this.serializableStateSettings.isActive; }
	}

	/// <summary>
	/// Start
	/// </summary>
	public virtual void OnStart() {
		// register ourselves
		if(SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists) {
			// Must be matched by RemoveStateModifier in OnDestroy so the GUI manager never holds a
			// destroyed controller.
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.AddStateModifier(this);
		}

		// A player assigned in the inspector wins over the singleton player.
		if(null == player.actor && PlayerController.InstanceExists) {
			player.actor = PlayerController.Instance.gameObject;
		}
	}
	
	void OnDestroy() {
		if(SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists) {
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.RemoveStateModifier(this);
		}
	}

	/// <summary>
	/// Returns false while paused so callers can skip their per-frame work; elapsed time stops
	/// advancing too.
	/// </summary>
	protected bool UpdateState() {
		if(!Paused) {
			elapsedTime += Time.deltaTime;

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Initialises the specified parent controller
	/// </summary>
	/// <param name='parent'>
	/// Parent.
	/// </param>
	public virtual void Initialise(BsSceneController parent) {

		// A null parent keeps any parent already assigned and leaves the player actor as it is.
		if(null != parent) {
			this.parentController = parent;
			if(null == player.actor) {
				player.actor = parent.defaultPlayer.actor;
			}
		}


		// forceSet is true here, so initial activation never starts or stops music.
		SetActive(this.activeAtStart, true);
	}

	protected virtual void ResetAllActors() {
	}

	public virtual void SetVisible(bool visible) {
	}

	/// <summary>
	/// Activates or deactivates this controller
	/// </summary>
	/// <param name='active'>
	/// Whether the controller becomes active
	/// </param>
	/// <param name='forceSet'>
	/// When set, the music is left untouched
	/// </param>
	public virtual void SetActive(bool active, bool forceSet = false) {
		// The GameObject flag is switched first so that anything enabled later in this method runs
		// on an active object.
		this.gameObject.active = active;

		if(active) {
			if(null != ParentController) {
				parentController.SetActiveController(this);
			}

			// Elapsed time restarts at every activation, not only the first.
			elapsedTime = 0.0f;
			if(!this.serializableStateSettings.hasActivated) {
				this.serializableStateSettings.hasActivated = true;
			}
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ContinueRecordingTime();
		
			this.SetVisible(true);
		}
		
		// forceSet skips the music switch entirely, in both directions.
		if(!forceSet) {
			HandleMusicSwitch(active ? MusicState.Start : MusicState.Stop);
		}

		// Stored last, so SetVisible and the parent's SetActiveController still see the previous
		// isActive value.
		this.serializableStateSettings.isActive = active;

		// update moves now that we changed controller
		SyberioExplicitSingletonComponent<BsGUIManager>.Instance.UpdateStateModifiers();
	}

	public virtual void SetPlayerPosition() {	}

	public virtual void DespawnEnemies() { }

	protected void SetCurrentCamera(Camera camera, bool active) {
		if(null == camera) {
			return;
		}

		camera.gameObject.SetActiveRecursively(active);
		camera.enabled = active;

		// Only one camera is left enabled: turning one on turns the main camera off unless it is
		// the same camera.
		if(active) {
			// disable main camera and unstable internal rendering 
			if(Camera.mainCamera != camera) {
				SetCurrentCamera(Camera.mainCamera, false);
			}
			if(null != ParentController) {
				parentController.CurrentCamera = camera;
				
				Camera.SetupCurrent(camera); // unity does not seem to be firing OnEnable() on the camera to signal that it is current

				// On tiled renderers a camera that clears depth only is switched to a transparent
				// solid-color clear, unless in-place reflection has already set its own clear
				// flags.
				if(SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists &&
					SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.IsTiledRenderer &&
					camera.clearFlags == CameraClearFlags.Depth) {
					if(PlatformQualitySettings.AllowedReflectionMode != ReflectionMode.InPlace ||
						null == RealtimeReflection.Instance ||
						!RealtimeReflection.Instance.InPlaceReflectionClearFlagsSet) {
						camera.clearFlags = CameraClearFlags.SolidColor;
						camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
					}
				}
			}
		}
	}

	protected void SetActorTransform( StateControllerActor actorObject ) {
		if(null != actorObject.transform) {
			// Set to the transform position
			SetTransform(actorObject.actor.transform, actorObject.transform, false);
		}
	}
	
        // transform offsets are NEVER reset because they apply to cutscenes
	protected void SetTransform( Transform toTrans, Transform fromTrans, bool clearOffset ) {
		toTrans.position = fromTrans.position;
		toTrans.localScale = fromTrans.localScale;
		toTrans.rotation = fromTrans.rotation;
	}
	
	/// <summary>
	/// The local position, scale and rotation are kept across reparenting, so the actor keeps its
	/// local offset under the new parent rather than its world placement.
	/// </summary>
	protected void SetParent( Transform trans, Transform newParent ) {
		Vector3 localPos = trans.localPosition;
		Vector3 localScale = trans.localScale;
		Quaternion localRot = trans.localRotation;
		
		//parent the actor to the transform
		trans.parent = newParent;
		
		// ReSet the local positions for the actor
		trans.localPosition = localPos;
		trans.localScale = localScale;
		trans.localRotation = localRot;
	}
	
	/// <summary>
	/// Plays the animation.. on the actor or first child thereof
	/// </summary>
	/// <param name='actorObject'>
	/// Actor object.
	/// </param>
	protected void PlayAnimation(StateControllerActor actorObject) {
		// exit if no clip
		if(null == actorObject.clip) {
			return;
		}

		// search for animation in direct children of actor
		int ii = 0;
		// Only the actor and its direct children are searched; the first Animation found is used.
		Animation animationComp = actorObject.actor.animation;
		while(null == animationComp && ii < actorObject.actor.transform.childCount) {
			animationComp = actorObject.actor.transform.GetChild(ii++).animation;
		}

		if(null != animationComp) {
			AnimationState animState = animationComp[ actorObject.clip.name ];
			if( animState != null ) {
					
				animationComp.Play(actorObject.clip.name);
				animState.enabled = true;
				animState.time = 0f;
				animState.weight = 1f;
				animState.speed = 1f;
				// Sampling at time zero poses the actor on the first frame before any update runs.
				animationComp.Sample();
				
				// Reset animation
				animationComp.enabled = false;
				animationComp.enabled = true;
			}
		}
	}
	
	public virtual void SetPaused(bool PauseState){

		Paused = PauseState;
		
		// Assumes the player singleton exists; pausing also stops the player.
		PlayerController.Instance.Paused = PauseState;
		
	}

	protected void SetActorControllerActive(StateControllerActor actorObject, bool active) {
		ActorController ac = actorObject.ActorController;
		// set the controller off or on
		if(null != ac) {
				// Input flags are cleared before switching, so held input does not carry across
				// states.
				ac.ResetInputFlags();
				ac.controllerActive = active;
		}
	}
	
	protected virtual bool SetActorActive(StateControllerActor actorObject, bool active, bool controllerActive, bool forceSet)
	{
		if (null != actorObject && null != actorObject.actor) {

			// Rules for keeping an actor active when turning off: a normal switch keeps persist
			// actors; a forced switch keeps persistBackwards actors before first activation and
			// persist actors after it. Returns false when the actor is kept.
			if (! active) {
				// persistent actors are left active
				if ( (!forceSet && actorObject.persist) ||
                                     (forceSet && actorObject.persistBackwards && !serializableStateSettings.hasActivated) ||
                                     (forceSet && actorObject.persist && serializableStateSettings.hasActivated) ) {
					return false;
				}
			}

			// double check - so we don't behave like an assignment operator
			if (actorObject.actor.active != active) {
				// we dont want to interface with our own gameobject
				if (null != actorObject.ActorController)
				{
					actorObject.ActorController.SetActive(active, true);
				}
				else
				{
					actorObject.actor.SetActiveRecursively(active);
				}
			}

			// The setup below runs once per activation, after the actor is active, because
			// activating it may run its own Start or OnEnable.
			if ( active && ! actorObject.Set ) {
				// we arnt set yet too! so now we can play with the actor (as our active switch calls onEnable/Start - stuff that really should concern us)

				#region actual important stuff to do at Set/Update method
				actorObject.Set = true;
				// Now we set the transform and parent according to our state controller settings

				if( actorObject.transformIsParent ) {
					if ( null != actorObject.transform ) {
						// Set the parent
						SetParent( actorObject.actor.transform, actorObject.transform );
					}
				} else {
					// Set to the transform position
					SetActorTransform( actorObject );
				}
				
				// Play an animation if any
				PlayAnimation( actorObject ); 

				// set controller active
				SetActorControllerActive(actorObject, controllerActive);
				#endregion
			} else if (! active && actorObject.Set){
				actorObject.Set = false;
			}

			// True means the actor was switched, or already matched the requested state.
			return true;

		}

		return false;
	}

	/// <summary>
	/// Toggle the controller's music between playing and off - this is the same for all controllers - we could pull it out.
	/// </summary>
	/// <param name="state">Whether to play or stop the music</param>
	protected virtual void HandleMusicSwitch(MusicState state) {
		if (SyberioExplicitSingletonComponent<MusicBank>.InstanceExists) {
			if(state == MusicState.Play) {
				// switch on if we have a music track to play
	            if(!string.IsNullOrEmpty(backgroundMusic)) {
					SyberioExplicitSingletonComponent<MusicBank>.Instance.Play(backgroundMusic);
	            }
	        } else if(state == MusicState.Stop) {
				// switch off the music
				if(!string.IsNullOrEmpty(backgroundMusic)) {
					SyberioExplicitSingletonComponent<MusicBank>.Instance.Stop(backgroundMusic);
					// Cleared after stopping, so the same track is not stopped again and a
					// subclass must set it again before the next Play.
					backgroundMusic = null;
				}
			}
		}
	}

#region State modifier logic
	public bool IsAddedToGuiManager {
		get; set;
	}
	public virtual bool CanShowNotificationBar {
		// Notifications are only blocked while this controller is active and allowNotifications is
		// false.
		get { return allowNotifications || !IsActive; }
	}
	public virtual bool CanShowNotificationDialogs {
		get { return allowNotifications || !IsActive; }
	}
#endregion
}
