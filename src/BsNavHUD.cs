/*
 * Runs the navigation-mode HUD. While shown, it holds the shared BsHUD in the Nav state with its
 * pause button. Each frame it drops the HUD to a reduced state when the player moves, looks
 * around, dives or loses input, and restores Nav once the player is idle again. Automatic switches
 * wait on a real-time timer, which is reset on show, on each switch and when an open inventory
 * closes. OnShow subscribes OnPauseBtnClick to the HUD's pause click, and that handler reopens the
 * pause menu at its current page.
 */
using UnityEngine;

[AddComponentMenu("Syberio/GUI/Nav HUD")]
public class BsNavHUD : BsEZGUI
{
    public static BsNavHUD Instance { get { return SyberioExplicitSingletonComponent<BsNavHUD>.Instance; } set { SyberioExplicitSingletonComponent<BsNavHUD>.Instance = value; } }
    public static bool InstanceExists { get { return SyberioExplicitSingletonComponent<BsNavHUD>.InstanceExists; } }
    
	/// <summary>
	/// Seconds of real time that must pass after a switch before Update makes another one.
	/// </summary>
	private const float CHANGE_TIME = 1f;
	        
	public bool isHUDHidden = false;
	public bool isInventoryShowing = false;
	
	private float uiChangeTime = 0;
	
	public void Awake()
	{
	    Instance = this;
	}
	
	protected override void OnShow()
	{
		BsGUIManager.Log("BsNavHUD: OnShow()");
		
		base.OnShow();
		
		if (SyberioExplicitSingletonComponent<SyberioAudioManager>.InstanceExists)
			SyberioExplicitSingletonComponent<SyberioAudioManager>.Instance.ApplySourceVolumes();
		
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.Nav);
			if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null)
			{
				SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.currBtnState	= BsHUDPauseBtn.ButtonState.PAUSE;			
				SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.ShowPause();
			}
			// Subscribed on every show and removed in OnHide (or OnDestroy), so show and hide must
			// stay paired or the handler fires more than once per click.
			SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick	+= OnPauseBtnClick;
		}
		
		isHUDHidden = false;
		uiChangeTime = 0f;
	}
	
	protected override void OnHide()
	{
		BsGUIManager.Log("BsNavHUD: OnHide()");
				
		// The shared HUD is reset only when its state is already None. A hide while the HUD holds
		// any other state leaves that state and the pause button untouched.
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists && SyberioExplicitSingletonComponent<BsHUD>.Instance.currentState == BsHUD.HUDState.None)
		{
			SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.None);
			if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null)
			{
				SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.HidePauseImmediate();
			}
		}
		
		base.OnHide();
		
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
			SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick	-= OnPauseBtnClick;
	}
	
	public override void Start()
	{
		base.Start();
	}

	void Update ()
	{
		// check if inventory is showing
		if (BsInventory.InstanceExists && BsInventory.Instance.IsOpen)
		{
			// While the inventory is open, the timer stops and no automatic switch happens.
			isInventoryShowing = true;
			return;
		}
		else if (isInventoryShowing)
		{
			// On the first frame after the inventory closes, Nav and the pause button come back
			// directly, and the next automatic switch waits a full CHANGE_TIME.
			isInventoryShowing = false;
			uiChangeTime = 0f;
			SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.Nav);
			SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.currBtnState	= BsHUDPauseBtn.ButtonState.PAUSE;			
			SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.ShowPause();
			isHUDHidden = false;
		}
		
		uiChangeTime += SyberioGame.RealtimeDelta;
		
		// check if player has moved - get the player info
		if (PlayerController.InstanceExists && SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
		{
			var player	= PlayerController.Instance;
			
			var hud 	= SyberioExplicitSingletonComponent<BsHUD>.Instance;
			
			// While the notification bar is showing or the HUD forces the pause button, the HUD is
			// never reduced, and a hidden HUD is brought back.
			bool pauseShowing = (SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists && SyberioExplicitSingletonComponent<NotificationBar>.Instance.IsShowing)
				|| hud.ForcePauseVisible;
			
			if (uiChangeTime > CHANGE_TIME && player.isAlive)
			{
				// check if HUD is hidden & if we should show it
				if (isHUDHidden && (player.InputEnabled || pauseShowing))
				{
					uiChangeTime = 0f;
					
					// && binds tighter than ||, so this reads as (idle and input enabled) or
					// pauseShowing. The timer was reset above even if this test fails, so a player
					// who is still moving is checked again a second later.
					if (!player.lookingAround && !player.isMoving && !player.isDiving && player.InputEnabled || pauseShowing)
					{
						hud.SetState(BsHUD.HUDState.Nav);
						if ( hud.pauseBtn != null )
						{
							hud.pauseBtn.ShowPause();
						}
						
						isHUDHidden = false;
					}
				
				}
				else // if it's not hidden let's see if it needs to be
				{
					// This branch is also reached when the HUD is already hidden with input off
					// and no pause showing. In that case the reduced state is set again each time
					// the timer passes CHANGE_TIME.
					if ( player.lookingAround || player.isMoving || player.isDiving || !player.InputEnabled )
					{
						if (!pauseShowing)
						{
							uiChangeTime = 0f;
						
							// Raw health above 60, or no input, gives DodgeOnly. For example,
							// health 45 with input enabled gives PlayerOnly.
							if (player.CurHealth > 60f || !player.InputEnabled)
							{
								hud.SetState(BsHUD.HUDState.DodgeOnly);
							}
							else
							{
								hud.SetState(BsHUD.HUDState.PlayerOnly);
							}
							
							if ( hud.pauseBtn != null )
							{
								hud.pauseBtn.HidePause();
							}
						
							isHUDHidden = true;
						}
					}
				}
			}
		}
	}
	
	public override void Init()
	{
		base.Init();
		
		if (PlayerController.InstanceExists && PlayerController.Instance.Mode == PlayerControllerMode.Navigation)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(this, true, true);
	}

	public void OnDestroy()
	{
	    Instance = null;
		// A scene's HUD goes with its scene while shown; its handler leaves the persistent HUD too.
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
			SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick	-= OnPauseBtnClick;
	}
	
	public void OnPauseBtnClick()
	{
		BsGUIManager.Log("BsNavHUD: OnPauseBtnClick()");
		if (BsPauseMenu.InstanceExists)
		{
			var pauseMenu = BsPauseMenu.Instance;
			pauseMenu.ShowPageAndItem(pauseMenu.CurrentPage, null, null);
		}
	}
	
    private void TogglePauseDelegate(ref POINTER_INFO ptr)
    {
    }
}
