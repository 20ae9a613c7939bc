/*
 * Puts a full-screen touch button over a running cutscene: a short tap toggles the scene's pause,
 * and a held press plays the cutscene at modifier 2 until the touch ends. The button delegate
 * records when a press starts, and Update compares the hold time with HoldThresholdTime. Both act
 * on the scene's current controller through CutsceneController, sharing paused, fastForward,
 * pressTime and downOnStart.
 */
using UnityEngine;

public class BsCutsceneHUD : BsGUI {
	public float FadeOutTime		= 2;										// How fast the HUD will fade out when pressing skip.
	public float HoldThresholdTime	= 0.5f;	// How long user must hold down tap in order for FFWD to begin.
	public UIButton3D FullScreenButton;
	public PackedSprite PausedIcon;
	public PackedSprite FFwdingIcon;
	
	private BsCutsceneController cutsceneController;
	private float timer;
	private bool paused;
	/// <summary>
	/// Set by a press and cleared by a tap or release; Update only speeds playback while it is set.
	/// </summary>
	private bool fastForward;
	private float pressTime;
	/// <summary>
	/// True when the mouse was already down as the HUD appeared, so that touch neither
	/// fast-forwards nor toggles pause.
	/// </summary>
	private bool downOnStart;
		
	public static BsCutsceneHUD Instance {
		get	{ return SyberioExplicitSingletonComponent<BsCutsceneHUD>.Instance; }
		set	{ SyberioExplicitSingletonComponent<BsCutsceneHUD>.Instance = value; } 
	}
	
	public static bool InstanceExists {
		get { return SyberioExplicitSingletonComponent<BsCutsceneHUD>.InstanceExists; }
	}
	
	/// <summary>
	/// Fetched lazily and cached until OnHide. If the current controller is not a cutscene
	/// controller, it logs a warning, hides this HUD and returns null.
	/// </summary>
	public BsCutsceneController CutsceneController {
		get {
			if (cutsceneController == null && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && 
				SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController) {
				
				cutsceneController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCutsceneController;
				if (cutsceneController == null) {
					Debug.LogWarning("Cutscene HUD shown with not cutscene controller active", gameObject);
					SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this, false);
				}
			}
			
			return cutsceneController;  
		}
	}
	
	//need this to force existence, otherwise doesn't get made and subsequent subscriptions/sending to Instance are failures.
	public void Awake() { BsCutsceneHUD.Instance = this; }
	public void OnDestroy() { BsCutsceneHUD.Instance = null; }
	
	protected override void OnShow()
	{
		paused				= false;
		fastForward			= false;
		
		// We still need to show the pause and ffwd buttons
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists) {
			BsHUD hud	= SyberioExplicitSingletonComponent<BsHUD>.Instance;
			hud.SetState(BsHUD.HUDState.Cinematic);
			if (null != hud.pauseBtn) {
				hud.pauseBtn.HidePause();
				hud.pauseBtn.HideFastForward();
			}
		}
		
		if (null != FullScreenButton)
			FullScreenButton.gameObject.SetActiveRecursively(true);
			
		if (null != PausedIcon)
			PausedIcon.gameObject.SetActiveRecursively(false);
			
		if (null != FFwdingIcon)
			FFwdingIcon.gameObject.SetActiveRecursively(false);
			
		downOnStart = Input.GetMouseButton(0);
			
		base.OnShow();
	}
	
	protected override void OnHide()
	{		
		cutsceneController	= null;
		
		if (null != FullScreenButton)
			FullScreenButton.gameObject.SetActiveRecursively(false);
			
		if (null != PausedIcon)
			PausedIcon.gameObject.SetActiveRecursively(false);
			
		if (null != FFwdingIcon)
			FFwdingIcon.gameObject.SetActiveRecursively(false);
			
		base.OnHide();
	}
	
	public override void Start()
	{
		base.Start();
		
		if (null != FullScreenButton) {
			FullScreenButton.AddInputDelegate(FullScreenButtonDelegate);
			// The delegate stays registered, but the button is active only between OnShow and
			// OnHide.
			FullScreenButton.gameObject.SetActiveRecursively(false);
		}
	}
	
	void Update()
	{
		if (!visible)
			return;

		// Real time ignores time scale, so holds are timed even when paused. With a 0.5 threshold,
		// a press at 10.0 starts fast forward at the first Update from 10.5. A nonzero modifier
		// stops this from repeating.
		if (fastForward && 0 == CutsceneController.PlaybackModifier && HoldThresholdTime <= Time.realtimeSinceStartup - pressTime) {
			if (paused)
				TogglePause();
			CutsceneController.PlaybackModifier = 2;
			if (null != FFwdingIcon)
				FFwdingIcon.gameObject.SetActiveRecursively(true);
		}
	}
		
	private void TogglePause()
	{
		if (!SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists) return;
		
		// paused takes whatever state the scene controller reports after toggling.
		paused	= SyberioExplicitSingletonComponent<BsSceneController>.Instance.TogglePause(false);
		if (null != PausedIcon)
			PausedIcon.gameObject.SetActiveRecursively(paused);
	}
	
	private void FullScreenButtonDelegate(ref POINTER_INFO ptr) 
	{
		// Don't register anything on start up
		if (!visible || null == CutsceneController || 0 >= CutsceneController.ElapsedTime || BsGame.Instance.FadeScript.FadingIn) return;
		
		// A tap released before the threshold, for example 0.3 seconds into 0.5, toggles pause; a
		// longer hold only ends fast forward.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			// in case they were pressing down before we came up
			if (!downOnStart) {
				CutsceneController.PlaybackModifier = 0;	// Regardless return to normal speed
				// Turn off Fast forward and show pause again
				if (fastForward && HoldThresholdTime > Time.realtimeSinceStartup - pressTime) // if we didn't FFWD yet
					TogglePause();
					
				if (null != FFwdingIcon)
					FFwdingIcon.gameObject.SetActiveRecursively(false);
				
				fastForward	= false;
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF) {
			// Dragging off or releasing always returns to normal speed and sets the icons to match
			// the pause state.
			downOnStart = false;
			CutsceneController.PlaybackModifier = 0;	// Regardless return to normal speed
			fastForward = false;
			if (null != PausedIcon)
				PausedIcon.gameObject.SetActiveRecursively(paused);
			if (null != FFwdingIcon)
				FFwdingIcon.gameObject.SetActiveRecursively(false);
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			// reset
			if (downOnStart) {
				// The first press after a held-over touch only clears the flag, so later presses
				// behave normally.
				downOnStart = false;
			}
			else {
				fastForward	= true;
				pressTime	= Time.realtimeSinceStartup;
			}
		}
	}
}
