/*
 * A 3D button that the player triggers through Interact. Interact writes where the player should
 * reappear and which way they face into the player-start manager and the current scene
 * controller's saved state, then sets Activated and activateTime. Update later reads these and,
 * after ActivateDelay seconds of real time, switches controllerToActivate on or off. Each frame
 * Update takes one branch: hide everything while doors are disabled, fire a pending activation,
 * spin while the player approaches, or throb the scale. The serializable settings decide whether
 * interaction is allowed, and UpdateDependents makes the linked animation and audio follow them.
 */
using UnityEngine;

public class Bs3DButtonActivateController : InteractiveObject 
{
	[System.Serializable]
	public class SerializableButtonSettings
	{
		public bool hasPlayerInteracted = false;
		public bool isActive = true;
	}

	public SerializableButtonSettings serializableButtonSettings;
	public BsSceneStateController controllerToActivate;
	public bool forceSet = false;
	public bool controllerActive = true;
	public bool automaticDisable = false;
	public bool rememberActivation = true;
	public float activeDistance;
	public Transform runPosition;
	public Transform exitPosition;
	public bool useExitPositionRotation = false;
	public Transform transformRoot;
	public float ActivateDelay;
	public Animation animationToControl = null;
	public AudioSource audioSourceToControl = null;
	public bool visibleDuringCutscenes = true;
	public bool Activated = false;		// Player interacted with button this session
	public float MinScaleThrob = 0.75f;
	public float MaxScaleThrob = 1.25f;
	public float ScaleThrobSpeed;
	float scaleThrob = 1;
	/// <summary>
	/// Interpolation factor from 0 to 1, advanced by scaleSpeed per second. Starting at 0.5 means
	/// the first throb leg begins halfway through.
	/// </summary>
	float scaleTime = 0.5f;
	float scaleSpeed;
	float targetScaleThrob = 1.0f;
	bool canInteract = false;
	Vector3 StartRot;
	Vector3 StartScale;
	PlayerController player;
	BsItemStateController itemController;
	float activateTime;

	// Use this for initialization
	protected override void Start () 
	{
		base.Start();

		player = PlayerController.Instance;
		itemController = GetComponent<BsItemStateController>();

		// canInteract follows the item controller's isActive. With no item controller it stays
		// true, so only Activated and the serializable isActive can block repeat presses.
		if (itemController != null)
		{
			if (itemController.serializableItemSettings.isActive == true)
			{
				canInteract = true;
			}
			else
			{
				canInteract = false;
			}
		}
		else
		{
			canInteract = true;
		}

		// StartRot and StartScale are captured for the navigation animations and for
		// CancelInteraction to restore. The throb starts heading toward MaxScaleThrob.
		if (transformRoot != null)
		{
			StartRot = transformRoot.localRotation.eulerAngles;
			StartScale = transformRoot.localScale;

			scaleSpeed = ScaleThrobSpeed;
			targetScaleThrob = MaxScaleThrob;
		}
	}
	
	// Update is called once per frame
	protected override void Update () 
	{
		base.Update();
	
		if (SyberioGame.InstanceExists && BsGame.Instance.disableDoors)
		{
			gameObject.SetActiveRecursively(false);
		}
		else if (Activated)
		{
			// Real time ignores Time.timeScale. For example, activateTime 10.0 with ActivateDelay
			// 0.5 fires on the first frame at or after 10.5. While controllerToActivate is null,
			// Activated stays true, so this branch keeps taking precedence over spinning and
			// throbbing.
			if (Time.realtimeSinceStartup >= activateTime + ActivateDelay && controllerToActivate != null)
			{
				PlayerController.Instance.CancelInteractions();
				controllerToActivate.SetActive(controllerActive, forceSet);
				Activated = false;

				// The click sound is skipped if it is already playing, so sounds do not stack.
				if (SyberioGame.InstanceExists && BsGame.Instance.Click3DButtonAudio != null && !BsGame.Instance.Click3DButtonAudio.isPlaying)
					BsGame.Instance.Click3DButtonAudio.PlayOneShot(BsGame.Instance.Click3DButtonAudio.clip);
			}
		}
		else if (ApproachingToInteract)
		{
			if (transformRoot != null)
				transformRoot.RotateAroundLocal(Vector3.up, -120*SyberioGame.RealtimeDelta*Mathf.Deg2Rad);
		}
		else if (transformRoot != null && !useGlowMeshes && ScaleThrobSpeed != 0)
		{
			scaleTime += SyberioGame.DeltaTime * scaleSpeed;
			scaleTime = Mathf.Clamp01(scaleTime);

			// SmoothStep from the current value with a growing factor eases toward the target.
			// Once it is within 0.01, the target flips: from about 1.25 it switches to
			// MinScaleThrob, otherwise to MaxScaleThrob, and the factor restarts at 0.
			scaleThrob = Mathf.SmoothStep(scaleThrob, targetScaleThrob, scaleTime);

			// Are we there, yet?
			if (SyberioUtils.Approximately(scaleThrob, targetScaleThrob, 0.01f))
			{
				// Set new target;
				targetScaleThrob = SyberioUtils.Approximately(scaleThrob, MaxScaleThrob, 0.01f) ? MinScaleThrob : MaxScaleThrob;
				scaleTime = 0;
			}

			// Writes a uniform scale, so any non-uniform proportions in StartScale are not kept
			// while throbbing.
			transformRoot.localScale = new Vector3(scaleThrob, scaleThrob, scaleThrob);
		}
	}

	public override string Interact () 
	{
		if (canInteract == true && Activated == false && serializableButtonSettings.isActive == true)
		{
			if (itemController != null)
			{
				// Consumes the item and blocks further presses from this component.
				itemController.serializableItemSettings.isActive = false;
				canInteract = false;
			}

			if (automaticDisable == true)
			{
				this.SetSerializableState(false);				
			}

			PlayerStartPositionManager playerStart = PlayerStartPositionManager.Instance;
			
			Vector3 SpawnRotation;
			// Without the exit rotation, the yaw faces from the button toward the exit: atan2(dx,
			// dz) measures from +z. An exit one unit along +x gives dx 1 and dz 0, so the yaw is
			// 90 degrees.
			if (useExitPositionRotation)
				SpawnRotation = exitPosition.rotation.eulerAngles;
			else
				SpawnRotation = new Vector3(0f, Mathf.Atan2(exitPosition.position.x - transform.position.x, exitPosition.position.z - transform.position.z) * Mathf.Rad2Deg, 0f);
			
			// In interiors only the flag is set; the start position and rotation are not written.
			if (!BsSceneController.Instance.isInterior) {
				playerStart.StartPosition = exitPosition.position;
				playerStart.StartRotate = SpawnRotation;
				playerStart.LoadedFromInterior = false;
			} else {
				playerStart.LoadedFromInterior = true;
			}
			
			BsSceneController.Instance.CurrentController.serializableStateSettings.lastPlayerPos = exitPosition.position;
			
			if (useExitPositionRotation)
				BsSceneController.Instance.CurrentController.serializableStateSettings.lastPlayerRot = exitPosition.rotation.eulerAngles;
			else
				BsSceneController.Instance.CurrentController.serializableStateSettings.lastPlayerRot = SpawnRotation;

			// An exact type comparison, so subclasses of BsNavigationController do not have
			// UpdatePlayerPos cleared.
			if (BsSceneController.Instance.CurrentController.GetType() == typeof(BsNavigationController))
				((BsNavigationController)BsSceneController.Instance.CurrentController).UpdatePlayerPos = false;
		
			Activated = true;
			activateTime = Time.realtimeSinceStartup;
			
			// hasPlayerInteracted lives in the serializable settings, unlike the per-session
			// Activated flag.
			if (rememberActivation == true)
				serializableButtonSettings.hasPlayerInteracted = true;
			
			return base.Interact();
		}
		else return string.Empty;
	}
	
	public override Vector3 GetInteractionPosition () 
	{
		return runPosition.position;
	}

	/// <summary>
	/// Restores the visual state from InteractedWith and re-syncs the animation and audio with the
	/// current settings.
	/// </summary>
	public void SetActive(bool active, bool InteractedWith)
	{
		gameObject.SetActiveRecursively(active);
		InteractCalled = InteractedWith;
		ShowButtonState(InteractCalled ? InteractiveObject.InteractiveState.Activated : InteractiveObject.InteractiveState.Normal);
		UpdateDependents();
	}
	
	public void SetSerializableState(bool active)
	{
		serializableButtonSettings.isActive = active;
		UpdateDependents();
	}
	
	public void SetSerializableState(SerializableButtonSettings newState)
	{
		serializableButtonSettings = newState;
		UpdateDependents();
	}

	/// <summary>
	/// Enables or disables the linked animation and audio to match isActive; a null reference is
	/// skipped.
	/// </summary>
	void UpdateDependents()
	{
		if (animationToControl != null)
		{
			animationToControl.enabled = serializableButtonSettings.isActive;
		}
		
		if (audioSourceToControl != null)
		{
			audioSourceToControl.enabled = serializableButtonSettings.isActive;
		}
	}

	protected override void OnEnterNavigation()
	{
		base.OnEnterNavigation();		
		
		// Animates from 120 degrees past the start back to StartRot over one second. The scale
		// animation from StartScale to StartScale holds the scale there for that second.
		Vector3 OpenRot = StartRot;
		OpenRot.y += 120;

		if (transformRoot != null)
		{
			EZAnimator.instance.Stop(transformRoot);
			ShowButtonState(InteractCalled ? InteractiveObject.InteractiveState.Activated : InteractiveObject.InteractiveState.Normal);
			AnimateRotation.Do(transformRoot.gameObject, EZAnimation.ANIM_MODE.FromTo, OpenRot, StartRot, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 1, 0, null, null);
			AnimateScale.Do(transformRoot.gameObject, EZAnimation.ANIM_MODE.FromTo, StartScale, StartScale, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 1, 0, null, null);
		}
	}

	protected override void OnExitNavigation()
	{
		// Child renderers fade unless a cutscene with visibleDuringCutscenes is starting. In that
		// cutscene case the buttons also stay shown after the rotation ends.
		bool inCutscene = BsSceneController.Instance.CurrentController is BsCutsceneController && visibleDuringCutscenes;
		this.FadeChildRenderers = !inCutscene;

		base.OnExitNavigation();
		
		if (transformRoot)
		{
			Vector3 CurrRot = transformRoot.localRotation.eulerAngles;
			// This local variable shadows the field: the button turns back 120 degrees from
			// wherever it currently is.
			Vector3 StartRot = CurrRot;
			StartRot.y -= 120;
			EZAnimator.instance.Stop(transformRoot);
			AnimateRotation.Do(transformRoot.gameObject, EZAnimation.ANIM_MODE.FromTo, CurrRot, StartRot, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 1, 0, null, (anim) => { if (!inCutscene) HideAllButtons(); });
			AnimateScale.Do(transformRoot.gameObject, EZAnimation.ANIM_MODE.FromTo, StartScale, StartScale, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 1, 0, null, null);
		}
	}
	
	public override void CancelInteraction()
	{
		// Undoes the approach spin by snapping back to the rotation captured in Start.
		if (transformRoot != null)
			transformRoot.localRotation = Quaternion.Euler(StartRot);
		
		base.CancelInteraction();

		ApproachingToInteract = false;
	}

	bool IsPlayerCloseEnough()
	{
		// Full 3D distance, inclusive of activeDistance.
		Vector3 diff = player.transform.position - transform.position;
		float l = diff.magnitude;
		return l <= activeDistance;
	}
	
	bool PlayerIsThere()
	{
		Vector3 diff = player.transform.position - this.transform.position;
		// Distance measured in the x/y plane only, inclusive of 3 units.
		float mag = Mathf.Sqrt(diff.x*diff.x + diff.y*diff.y);
		float dist = mag;
		
		return ( dist <= 3.0f );
	}
}
