using UnityEngine;

/// <summary>
/// Tweening HUD for combat. Inherits from BsEZGUI to make it compatible with EZ GUI Tweening system.
/// </summary>
[AddComponentMenu("Syberio/GUI/Combat HUD")]
public class BsCombatHUD : BsEZGUI
{
	// Public Variables
	public	bool AllowOffscreenIcons		= false;				// offscreen icons supported
	public	bool AllowOffscreenIconInput	= false;				// icons do something in response to player input
	public	bool AllowPausing;										// pausing allowed
	public BsHUDOffscreenIcon damageRightIcon;
	public BsHUDOffscreenIcon damageLeftIcon;
	public bool ForceLAttacking; // For Dev Menu use. Force damageLeftIcon into red "attacking" state
	public bool ForceRAttacking; // For Dev Menu use. Force damageRightIcon into red "attacking" state
	// Private Variables
	private	bool _isPaused = false;

		
	/// <summary>
	/// Same as Instance with a different name.
	/// </summary>
	public static BsCombatHUD Instance {
		get {
			return SyberioExplicitSingletonComponent<BsCombatHUD>.Instance;
		}
		
		set {
			SyberioExplicitSingletonComponent<BsCombatHUD>.Instance = value;
		}
	}
	
	/// <summary>
	/// Same as InstanceExists with a different name.
	/// </summary>
	public static bool InstanceExists {
		get { return SyberioExplicitSingletonComponent<BsCombatHUD>.InstanceExists; }
	}
	
	/// <summary>
	/// Sets up the singleton instance.
	/// </summary>
	public void Awake()
	{ BsCombatHUD.Instance = this; }
	
	/// <summary>
	/// Again, as is often the case with "singleton" Game Objects.
	/// Unity calls disabled <see cref="GameObject" />s OnDestroy() when the scene is unloaded (even if no other level is loaded).
	/// Thus, we have to be sure to clear the singleton at that point, or else the next time BsCombatHUD.Instance is needed, you'll get...disabled objects!
	/// </summary>
	public void OnDestroy()
	{ BsCombatHUD.Instance = null; }
	
	/// <summary>
	/// This is the critical function that handles showing the GUI. If you override this yourself to add Show() behavior that triggers specialized animations, 
	/// or which disables/enables objects depending on whether we're displaying the GUI, you must call base.OnShow() at the end, so that visible is set properly 
	/// and the EZ GUI tweening animation gets played.
	/// </summary>
	protected override void OnShow()
	{
		// Cleared on every show so offscreen icons resume updating; OnHide sets it again, which
		// freezes UpdateOffscreenIcons while hidden.
		_isPaused = false;
		
		BsGUIManager.Log("BsCombatHUD: OnShow()");
		base.OnShow();
		
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists) {
			damageRightIcon	= SyberioExplicitSingletonComponent<BsHUD>.Instance.rightIcon;
			damageLeftIcon	= SyberioExplicitSingletonComponent<BsHUD>.Instance.leftIcon;
			
			BsHUD.HUDState hudState = BsHUD.HUDState.Combat;
			// Shooting gallery scenes get the CombatSG HUD state instead of plain Combat.
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController is BsShootingGalleryController)
				hudState	= BsHUD.HUDState.CombatSG;
			SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(hudState);
			// Subscribed on every show and removed in OnHide; a show without a matching hide would
			// add the handler twice and open the pause menu twice per click.
			SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick	+= OnPauseBtnClick;
			if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null) {
				// A fast-forward state on the button is kept; any other state is reset to PAUSE.
				if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.currBtnState != BsHUDPauseBtn.ButtonState.FAST_FORWARD)
					SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.currBtnState = BsHUDPauseBtn.ButtonState.PAUSE;
				SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.ShowPause();
			}
		}
	}
	
	/// <summary>
	/// This is the critical function that handles hiding the GUI. If you override this yourself to add Hide() behavior that triggers specialized animations, 
	/// or which disables/enables objects depending on whether we're displaying the GUI, you must call base.OnHide() at the end, so that visible is set properly 
	/// and the EZ GUI tweening animation gets played.
	/// </summary>
	protected override void OnHide()
	{
		_isPaused = true;
		// Icons are reset to NONE before the base hide so they do not stay on screen behind a
		// dismissed panel.
		if (damageLeftIcon != null && damageLeftIcon.currState != BsHUDOffscreenIcon.State.NONE)
			damageLeftIcon.SetState(BsHUDOffscreenIcon.State.NONE);
			
		if (damageRightIcon != null && damageRightIcon.currState != BsHUDOffscreenIcon.State.NONE)
			damageRightIcon.SetState(BsHUDOffscreenIcon.State.NONE);
		BsGUIManager.Log("BsCombatHUD: OnHide()");
		base.OnHide();
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
			SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick	-= OnPauseBtnClick;
	}
	
	public void OnPauseBtnClick() {
		BsGUIManager.Log("BsCombatHUD: OnPauseBtnClick()");
		if (BsPauseMenu.InstanceExists)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsPauseMenu.Instance, true, true);
	}

	public override void Start()
	{
		base.Start();
	}

	public override void Init()
	{ 
		base.Init();
		
		// If current PlayerController mode is combat, then show ourselves. We need this check if we don't always show with AdventureHUD
		if (PlayerController.InstanceExists && PlayerController.Instance.Mode == PlayerControllerMode.Combat)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(this, true, true);
	}
	
	void Update()
	{
		UpdateOffscreenIcons();
	}
		
	/// <summary>
	/// Drives each side's icon through the NONE, VISIBLE and ATTACKING states, and points the input
	/// handler at the button that matches the current state.
	/// </summary>
	private void UpdateOffscreenIcons()
	{
		// Sanity check
		if (_isPaused || !this.AllowOffscreenIcons || !PlayerController.InstanceExists || PlayerController.Instance.inputHandler == null || !SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists || SyberioExplicitSingletonComponent<BsSceneController>.Instance.IsCurrentControllerShootingGallery)
			return;
			
		PlayerController player		= PlayerController.Instance;
		CombatInputHandler handler	= player.inputHandler;
		bool playerIsAlive			= player.isAlive;
		
		// Update left icon
		if (playerIsAlive && handler.OffscreenEnemyLeft && damageLeftIcon != null) {
			// The button area is refreshed every frame while an enemy is offscreen, even when the
			// state does not change.
			handler.btnAreaEnemyLeft	= damageLeftIcon.GetButtonArea();
			
			if (handler.OffscreenEnemyLeftAttacking || this.ForceLAttacking) {
				// Buttons, data and enemy are only rebound when the state changes, so this work is
				// not repeated every frame.
				if (damageLeftIcon.currState != BsHUDOffscreenIcon.State.ATTACKING) {
					handler.btnLeft		= damageLeftIcon.buttonAttacking as SyberioUIButton3D;
					damageLeftIcon.SetButtonData(handler.EnemyLeft.TargetableInstance);
					damageLeftIcon.SetState(BsHUDOffscreenIcon.State.ATTACKING);
					damageLeftIcon.SetEnemy(handler.EnemyLeft);
				}
				
				// The timer shader fill is updated every frame from the enemy's
				// ImminentDamagePercent.
				if (damageLeftIcon.buttonAttackingTimer != null && handler.EnemyLeft != null)
					damageLeftIcon.buttonAttackingTimer.material.SetFloat("_FillAmount", handler.EnemyLeft.ImminentDamagePercent);
			}
			else {
				if (damageLeftIcon.currState != BsHUDOffscreenIcon.State.VISIBLE) {
					handler.btnLeft		= damageLeftIcon.buttonNormal as SyberioUIButton3D;				
					damageLeftIcon.SetButtonData(handler.EnemyLeft.TargetableInstance);
					damageLeftIcon.SetState(BsHUDOffscreenIcon.State.VISIBLE);
					damageLeftIcon.SetEnemy(handler.EnemyLeft);
				}
			}			
		}
		else if (damageLeftIcon != null && damageLeftIcon.currState != BsHUDOffscreenIcon.State.NONE) {
			// Clearing the button data means a stale icon cannot hand over an old target.
			damageLeftIcon.SetButtonData(null);
			damageLeftIcon.SetState(BsHUDOffscreenIcon.State.NONE);			
		}
		
		// Update right icon
		if (playerIsAlive && handler.OffscreenEnemyRight && damageRightIcon != null) {
			handler.btnAreaEnemyRight		= damageRightIcon.GetButtonArea();
			
			if (handler.OffscreenEnemyRightAttacking || this.ForceRAttacking) {
				if (damageRightIcon.currState != BsHUDOffscreenIcon.State.ATTACKING) {
					handler.btnRight = damageRightIcon.buttonAttacking as SyberioUIButton3D;
					damageRightIcon.SetButtonData(handler.EnemyRight.TargetableInstance);
					damageRightIcon.SetState(BsHUDOffscreenIcon.State.ATTACKING);
					damageRightIcon.SetEnemy(handler.EnemyRight);
				}
				
				if (damageRightIcon.buttonAttackingTimer != null && handler.EnemyRight != null)
					damageRightIcon.buttonAttackingTimer.material.SetFloat("_FillAmount", handler.EnemyRight.ImminentDamagePercent);
			}
			else {
				if (damageRightIcon.currState != BsHUDOffscreenIcon.State.VISIBLE) {
					handler.btnRight = damageRightIcon.buttonNormal as SyberioUIButton3D;
					damageRightIcon.SetButtonData(handler.EnemyRight.TargetableInstance);
					damageRightIcon.SetState(BsHUDOffscreenIcon.State.VISIBLE);
					damageRightIcon.SetEnemy(handler.EnemyRight);
				}
			}
		}
		else if (damageRightIcon != null && damageRightIcon.currState != BsHUDOffscreenIcon.State.NONE) {
			damageRightIcon.SetButtonData(null);
			damageRightIcon.SetState(BsHUDOffscreenIcon.State.NONE);
		}
	}
	
	/// <summary>
	/// A press on an icon for an enemy dives the player away from it when damage is imminent and
	/// toward it otherwise. A non-enemy targetable is set as the target instead.
	/// </summary>
	private void OnDamageIconClick(ref POINTER_INFO ptr) {
		if (this.AllowOffscreenIconInput && ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			BsGUIManager.Log("Pointer Data: " + ((IEZDragDrop)ptr.targetObj).Data); 	
			
			TargetableObject targetable	= ((IEZDragDrop)ptr.targetObj).Data as TargetableObject;
			GameObject enemyObject		= targetable == null ? null : targetable.gameObject;
			EnemyController enemy		= enemyObject == null ? null : enemyObject.GetComponent<EnemyController>();
			
			if (enemy != null) {
				// This vector is unnormalised, so the dive distance equals the distance to the
				// enemy. An enemy 5 units to the right gives a dive to a point 5 units to the
				// left.
				Vector3 dodgeDir	= enemy.transform.position - PlayerController.Instance.transform.position;
				
				if (enemy.IsDamageImminent)
					PlayerController.Instance.DiveTo(PlayerController.Instance.transform.position - dodgeDir, false);
				else
					PlayerController.Instance.DiveTo(PlayerController.Instance.transform.position + dodgeDir, false);
			}
			else
				PlayerController.Instance.SetTarget((TargetableObject)((IEZDragDrop)ptr.targetObj).Data);
				
			// Set for both the dive and the target paths.
			PlayerController.Instance.targetToOffscreen	= true;
			
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists &&
				SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
			{
					CameraController camCtrlr = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.GetComponent<CameraController>();
					if (camCtrlr != null && camCtrlr.combatCamera != null) {
						// The same Data is cast again here without a null check.
						ActorController targetActor = ((TargetableObject)((IEZDragDrop)ptr.targetObj).Data).GetComponent<ActorController>();
						camCtrlr.combatCamera.ForceTarget(targetActor);
					}
			}
		}
	}
	
	public void BringInCrosshair() {}
	public void HideCrosshair() {}
}
