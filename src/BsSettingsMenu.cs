/*
 * Drives the in-game settings panel: it reads audio, camera, toggle and language values from the
 * audio, player-stats, post-effects and localization singletons into the sliders and toggles, and
 * writes user changes back to them. Start runs once, whether Unity or OnShow calls it first, and
 * builds the scrolling options list. OnShow restores every control and attaches its handlers, and
 * OnHide detaches them again, so the two must stay paired. OnShow also staggers the slide-in of
 * the options, and confirmation dialogs gate enabling depth of field, clearing data and quitting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;

[RequireComponent( typeof( SyberioAudioSource ) )]
public class BsSettingsMenu : BsEZGUI
{
	public UIPanel[] ChildPanels; //children of this menu that get animated in and out

	public UIButton3D	btnClearData;
	public UIButton3D	btnQuit;
	public UIButton3D	btnFeedback;
	public UIButton3D	btnKerosene;
	
	public UISlider		sliderMusicVolume;
	public UISlider		sliderSFXVolume;
	public UISlider		sliderCutsceneVolume;
	public UISlider		sliderSensitivity;
	public UIStateToggleBtn tglDof;
	public UIStateToggleBtn tglNav;
	public UIStateToggleBtn tgl2h;
	public UIStateToggleBtn tglStorm;
	public UIStateToggleBtn tglSubs;
	public UIStateToggleBtn tglInvert;
	public UIStateToggleBtn tglEn;
	public UIStateToggleBtn tglFr;
	public UIStateToggleBtn tglIt;
	public UIStateToggleBtn tglDe;
	public UIStateToggleBtn tglJp;
	public UIStateToggleBtn tglKr;
	public UIStateToggleBtn tglEs;
	public UIScrollList scrollOptions;
	public UIListItemContainer contNavArrow;
	public UIListItemContainer contLookSensitivity;
	public UIListItemContainer contDof;
	public UIListItemContainer cont2h;
	public UIListItemContainer contStorm;
	public UIListItemContainer contSubs;
	public UIListItemContainer contInvert;
	
	/// <summary>
	/// Options that slide in on each show, one after another in this list's order. Start fills it
	/// in the same order the containers join scrollOptions.
	/// </summary>
	public List<GameObject> animatedOptions = new List<GameObject>();
	/// <summary>
	/// Fetched lazily near the end of the first OnShow. Until then it is null, and every handler
	/// skips its click sound.
	/// </summary>
	private SyberioAudioSource audioScript;

	/// <summary>
	/// Guards Start: OnShow calls Start each time, so without this flag options would be added to
	/// the list again and button delegates registered twice.
	/// </summary>
	private bool hasStarted = false;
	
	/// <summary>
	/// Backed by the shared explicit-singleton holder, which Awake fills and OnDestroy clears.
	/// </summary>
	public static BsSettingsMenu Instance 
	{ 
		get { return SyberioExplicitSingletonComponent<BsSettingsMenu>.Instance; } 
		set { SyberioExplicitSingletonComponent<BsSettingsMenu>.Instance = value; } 
	}
	
	public static bool InstanceExists 
	{ 
		get { return SyberioExplicitSingletonComponent<BsSettingsMenu>.InstanceExists; } 
	}
	
	/// <summary>
	/// Raw pointer handler for the effects slider. PRESS switches the shared audio source to the
	/// Effects category, each DRAG writes the knob's slider value straight to EffectVolume, and
	/// RELEASE or RELEASE_OFF plays the source so the new level is heard.
	/// </summary>
	private void OnSfxInput( ref POINTER_INFO ptr )
	{		
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.RELEASE:  //occurs when ptr is released after just holding it down
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:  //occurs when ptr is released outside the control
			if( audioScript != null && audioScript.AudioSource != null ) 
			{
				audioScript.AudioSource.Play();
			}
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			// Assumes the drag target is the slider's scroll knob; the cast reads the value from
			// the knob's owning slider.
			float sliderValue = ((UIScrollKnob)ptr.targetObj).GetSlider().Value;
			SyberioAudioManager.Instance.EffectVolume = sliderValue;
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS:  //occurs when ptr is first pressed down
			if( audioScript != null && audioScript.AudioSource != null ) 
			{
				audioScript.Category = SyberioAudioManager.EAudioCategories.Effects;
			}
			break;
		}
	}
	
	/// <summary>
	/// Same press/drag/release flow as OnSfxInput, but for the Cutscene category and
	/// CutsceneVolume. Both handlers share one audio source, so the category set on PRESS decides
	/// how the release sound is played.
	/// </summary>
	private void OnCutsceneInput( ref POINTER_INFO ptr )
	{		
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.RELEASE:  //occurs when ptr is released after just holding it down
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:  //occurs when ptr is released outside the control
			if( audioScript != null && audioScript.AudioSource != null ) 
			{
				audioScript.AudioSource.Play();
			}
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			float sliderValue = ((UIScrollKnob)ptr.targetObj).GetSlider().Value;
			SyberioAudioManager.Instance.CutsceneVolume = sliderValue;
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS:  //occurs when ptr is first pressed down
			if( audioScript != null && audioScript.AudioSource != null ) 
			{
				audioScript.Category = SyberioAudioManager.EAudioCategories.Cutscene;
			}
			break;
		}
	}
	
	/// <summary>
	/// Value-changed handler: copies the slider value unchanged into
	/// BSPlayerStats.CameraSensitivity.
	/// </summary>
	private void OnSensitivityChanged( IUIObject target )
	{		
		float sliderValue = ((UISlider)target).Value;
		BSPlayerStats.Instance.CameraSensitivity = sliderValue;
	}
	
	private void OnMusicVolumeChanged( IUIObject target )
	{
		float sliderValue = ((UISlider)target).Value;
		SyberioAudioManager.Instance.MusicVolume = sliderValue;
	}
	
	/// <summary>
	/// Toggle state 0 means off; any other state means on. The same rule holds in every toggle
	/// handler below.
	/// </summary>
	private void OnNavChanged( IUIObject target )
	{
		UIStateToggleBtn toggleButton = (UIStateToggleBtn)target;
		if(toggleButton.StateNum == 0)
		{
			BsGUIManager.Log("Nav arrow toggled off");
			BSPlayerStats.Instance.WantsNavArrow = false;
		}
		else
		{
			BsGUIManager.Log("Nav arrow toggled on");
			BSPlayerStats.Instance.WantsNavArrow = true;
		}
		
		if( audioScript != null && audioScript.AudioSource != null ) 
		{
			audioScript.AudioSource.Play();
		}
	}
	
	/// <summary>
	/// After storing the two-hand setting, it shows an informational dialog with a single Ok
	/// button, whichever way the toggle went.
	/// </summary>
	private void On2hChanged( IUIObject target )
	{
		UIStateToggleBtn toggleButton = (UIStateToggleBtn)target;
		if(toggleButton.StateNum == 0)
		{
			BsGUIManager.Log("2h controls toggled off");
			BSPlayerStats.Instance.TwoHandControls = false;
		}
		else
		{
			BsGUIManager.Log("2h controls toggled on");
			BSPlayerStats.Instance.TwoHandControls = true;
		}
		
		if( BsMessageDialog.InstanceExists )
		{
			string sTitle = "#MESSAGE_ALT_CONTROL_HEADING#";
			string sMessage = "#MESSAGE_ALT_CONTROL#";		
			BsMessageDialog.Instance.Show( sTitle, sMessage, BsMessageDialog.ButtonCombination.Ok);
		}
		
		if( audioScript != null && audioScript.AudioSource != null ) 
		{
			audioScript.AudioSource.Play();
		}
	}
	
	/// <summary>
	/// Turning DOF off takes effect at once. Turning it on only opens a Yes/No dialog, and the
	/// effect is enabled in EnableDofYesDelegate. Nothing happens, not even the click sound, when
	/// no SyberioPostFXManager exists.
	/// </summary>
	private void OnDofChanged( IUIObject target )
	{
		if( SyberioPostFXManager.InstanceExists )
		{
			if(((UIStateToggleBtn)target).StateNum == 0)
			{
				BsGUIManager.Log("Dof toggled off");
				SyberioPostFXManager.Instance.EnablePostFxEffect(SyberioPostFXManager.PostFxEffect.DOF, false, false, true);
			}
			else
			{
				BsGUIManager.Log("Dof togged on");
				if( BsMessageDialog.InstanceExists )
				{
					string sTitle = "#MESSAGE_DOF_HEADING#";
					string sMessage = "#MESSAGE_DOF#";
					BsMessageDialog.Instance.Show( sTitle, sMessage, BsMessageDialog.ButtonCombination.YesNo, this.EnableDofYesDelegate, this.EnableDofNoDelegate);
				}
			}
			
			if( audioScript != null && audioScript.AudioSource != null ) 
			{
				audioScript.AudioSource.Play();
			}
		}
	}
	
	/// <summary>
	/// Stores the storm flag only when BSPlayerStats exists. Unlike the nav and DOF handlers, it
	/// plays no click sound.
	/// </summary>
	private void OnStormChanged( IUIObject target )
	{		
		if( BSPlayerStats.InstanceExists )
		{
			if(((UIStateToggleBtn)target).StateNum == 0)
			{
				BsGUIManager.Log("Storm toggled off");			
				BSPlayerStats.Instance.UseStormEffects = false;
			}
			else
			{
				BsGUIManager.Log("Storm toggled on");			
				BSPlayerStats.Instance.UseStormEffects = true;
			}
		}
	}
	
	private void OnSubsChanged( IUIObject target )
	{		
		if( BSPlayerStats.InstanceExists )
		{
			if(((UIStateToggleBtn)target).StateNum == 0)
			{
				BsGUIManager.Log("Subtitles toggled off");			
				BSPlayerStats.Instance.SubtitlesEnabled = false;
			}
			else
			{
				BsGUIManager.Log("Subtitles toggled on");			
				BSPlayerStats.Instance.SubtitlesEnabled = true;
			}
		}
	}
	
	private void OnInvertChanged( IUIObject target )
	{		
		if( BSPlayerStats.InstanceExists )
		{
			if(((UIStateToggleBtn)target).StateNum == 0)
			{
				BsGUIManager.Log("Invert Y toggled off");			
				BSPlayerStats.Instance.ControlsInverted = false;
			}
			else
			{
				BsGUIManager.Log("Invert Y toggled on");			
				BSPlayerStats.Instance.ControlsInverted = true;
			}
		}
	}
	
	/// <summary>
	/// Yes answer of the DOF dialog; this is the only place that turns the effect on.
	/// </summary>
	private void EnableDofYesDelegate()
	{
		BsGUIManager.Log("Yes to enable Dof");
		SyberioPostFXManager.Instance.EnablePostFxEffect(SyberioPostFXManager.PostFxEffect.DOF, true, false, true);
	}
	
	/// <summary>
	/// No answer of the DOF dialog: moves the toggle back to state 0 so it matches the effect,
	/// which stays off.
	/// </summary>
	private void EnableDofNoDelegate()
	{
		BsGUIManager.Log("No to enable Dof");
		tglDof.SetToggleState(0);
	}
	
	/// <summary>
	/// Acts only on TAP. The dialog gets just a Yes handler, so declining does nothing.
	/// </summary>
	private void OnClearDataBtnClick( ref POINTER_INFO ptr )
	{
		if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt)
		{
			BsGUIManager.Log( "Clear Data button clicked" );
			
			if( BsMessageDialog.InstanceExists )
			{
				string sTitle = "#MESSAGE_CLEARDATA_HEADING#";
				string sMessage = "#MESSAGE_CLEARDATA#";
				BsMessageDialog.Instance.Show( sTitle, sMessage, BsMessageDialog.ButtonCombination.YesNo, this.ClearDataYesDelegate, null, false );
			}
		}
	}
	
	private void ClearDataYesDelegate()
	{
		BsGUIManager.Log( "Yes to Clear Data clicked" );
		
		// Nothing happens unless an SyberioGame instance exists. The pause menu is hidden with the
		// return-to-menu callback before the data is cleared.
		if( SyberioGame.InstanceExists ) 
		{ 
			// The callback must be set before HideGUI so that, when the pause menu finishes
			// hiding, it goes back to the menu.
			BsPauseMenu.Instance.OnTransitionComplete = new BsGUI.TransitionCompleteDelegate( BsPauseMenu.Instance.OnTransitionCompleteReturnToMenu ); 
			BsGUIManager.Instance.HideGUI( BsPauseMenu.Instance, false );
			
			//don't let the app save after you clear data - this will re-write the file to the directory
			BsGame.Instance.SuppressSave = true;
			
			BsGame.Instance.ClearAllData();
		}
	}
	
	/// <summary>
	/// Acts only on TAP. Confirmation goes through OnConfirmQuitBtnClick.
	/// </summary>
	public void OnQuitBtnClick( ref POINTER_INFO ptr )
	{
		if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt)
		{
			if( BsMessageDialog.InstanceExists )
			{			
				BsMessageDialog.Instance.Show("#MESSAGE_RETURN_TO_MENU_TITLE#", "#MESSAGE_RETURN_TO_MENU#", BsMessageDialog.ButtonCombination.YesNo, this.OnConfirmQuitBtnClick, this.OnCancelQuitBtnClick, false);
			}
		}
	}
	
	private void OnKeroseneBtnClick( ref POINTER_INFO ptr )
	{
		if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt)
		{
			// Removing first and then adding keeps exactly one subscription, however many times
			// the button is tapped.
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange += OnGGSUiStateChange;
			
			if( SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists )
			{
				SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.Home(string.Empty); //string are optional params but don't serialize well
			}
		}
	}
	
	/* This Overrides the UI Lock set in the UI Manager */
	private void OnGGSUiStateChange(bool visible)
	{
		if (visible)
		{
			UIManager.instance.LockInput();
			return;
		}
		else
		{
			UIManager.instance.UnlockInput();
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
		}
	}
	
	private void OnFeedbackBtnClick( ref POINTER_INFO ptr )
	{
		if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt)
		{
			BSUtil.SendFeedbackEmail();
		}
	}
	
	/// <summary>
	/// Runs the same return-to-menu hide sequence as clearing data. It also clears the HUD state
	/// and hides the pause button at once.
	/// </summary>
	private void OnConfirmQuitBtnClick()
	{
		BsPauseMenu.Instance.OnTransitionComplete = new BsGUI.TransitionCompleteDelegate( BsPauseMenu.Instance.OnTransitionCompleteReturnToMenu ); 
		BsGUIManager.Instance.HideGUI( BsPauseMenu.Instance, false );
		BsHUD.Instance.SetState( BsHUD.HUDState.None );
		BsHUD.Instance.pauseBtn.HidePauseImmediate();
	}
	
	private void OnCancelQuitBtnClick()
	{
		
	}
	
	/// <summary>
	/// Maps the tapped toggle to a locale code; for example tglJp gives "ja". An unknown target
	/// leaves the code null and the locale unchanged.
	/// </summary>
	private void OnLanguageChanged( IUIObject target )
	{
		string newLanguage = null;
		if( target == tglEn )
		{
			newLanguage = "en";
		}
		else if( target == tglFr )
		{
			newLanguage = "fr";
		}
		else if( target == tglIt )
		{
			newLanguage = "it";
		}
		else if( target == tglDe )
		{
			newLanguage = "de";
		}
		else if( target == tglJp )
		{
			newLanguage = "ja";
		}
		else if( target == tglKr )
		{
			newLanguage = "ko";
		}
		else if( target == tglEs )
		{
			newLanguage = "es";
		}
		
		// Handlers are detached while the locale changes, because UpdateLanguageToggles sets the
		// state of every language toggle and could otherwise call back into this method.
		RemoveLanguageDelegates();	
		
		if( newLanguage != null && SyberioLocalizationManager.InstanceExists )
		{
			SyberioLocalizationManager.Instance.ChangeLocale( newLanguage );
			UpdateLanguageToggles();
		}
		
		AddLanguageDelegates();
	}
	
	public void Awake()
	{
		Instance = this;
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}
	
	/// <summary>
	/// Order matters: button delegates first, then options are added to the scroll list and
	/// repositioned, and base.Start runs last.
	/// </summary>
	public override void Start()
	{
		if( hasStarted ) 
			return;
		else
			hasStarted = true;
		
		shouldLogAnalytics = true;
		ShouldPause = true;
		
		//make sure all the children (EZPlacements and SlidSprites) are rendering from the UICamera
		GameObject uiCameraObj = GameObject.FindWithTag("UICamera");
		// FindWithTag returns null if no object has the UICamera tag; the camera then stays null.
		Camera uiCamera = uiCameraObj != null ? uiCameraObj.GetComponent<Camera>() : null;
		
		// With no UI camera found, sprites and placements keep whatever camera they already had.
		if(null != uiCamera)
		{
			SpriteBase[] allSlidSprites = GetComponentsInChildren<SpriteBase>();
			foreach(SpriteBase spriteScript in allSlidSprites)
			{
				spriteScript.renderCamera = uiCamera;
				spriteScript.SetCamera(uiCamera);
			}
			
			EZScreenPlacement[] allPlacements = GetComponentsInChildren<EZScreenPlacement>();
			foreach(EZScreenPlacement screenPlacement in allPlacements)
			{
				screenPlacement.SetCamera(uiCamera);
			}
		}
		
		if( null != btnClearData ) 
		{
			btnClearData.AddInputDelegate( this.OnClearDataBtnClick );
		}
		
		if( null != btnQuit ) 
		{
			btnQuit.AddInputDelegate( this.OnQuitBtnClick );
		}
		
		if( null != btnFeedback )
		{
			btnFeedback.AddInputDelegate( this.OnFeedbackBtnClick );
		}
		
		if( null != btnKerosene )
		{
			btnKerosene.AddInputDelegate( this.OnKeroseneBtnClick );
		}
		
		//Eliminates the look sensitivity Setting
		if( null != contLookSensitivity )
		{
			Destroy(contLookSensitivity.gameObject);
		}
		
		// The order of these blocks sets the list order: invert, nav arrow, subtitles, DOF, storm,
		// two-hand.
		if( null != contInvert ) 
		{
			animatedOptions.Add(contInvert.gameObject);
			scrollOptions.AddItem( contInvert );
		}
		
		if( null != contNavArrow ) 
		{
			animatedOptions.Add(contNavArrow.gameObject);
			scrollOptions.AddItem( contNavArrow );
		}
		
		if( null != contSubs ) 
		{
			animatedOptions.Add(contSubs.gameObject);
			scrollOptions.AddItem( contSubs );
		}
		
		// The DOF and storm rows are destroyed rather than hidden when their feature is
		// unavailable or there is no scroll list.
		if( null != contDof ) 
		{
			if( ShowDOFToggle() && null != scrollOptions ) 
			{
				animatedOptions.Add(contDof.gameObject);
				scrollOptions.AddItem( contDof );
			}
			else 
			{
				Destroy( contDof.gameObject );
			}
		}
		
		if( null != contStorm ) 
		{
			if( StormController.AllowStormEffects && null != scrollOptions ) 
			{
				animatedOptions.Add(contStorm.gameObject);
				scrollOptions.AddItem( contStorm );
			}
			else 
			{
				Destroy( contStorm.gameObject );
			}
		}
		
		if( null != cont2h && null != scrollOptions ) 
		{
			animatedOptions.Add(cont2h.gameObject);
			scrollOptions.AddItem( cont2h );
		}
		
		if( null != scrollOptions ) 
		{
			scrollOptions.RepositionItems();
		}
		
		base.Start();
	}
	
	//-------------------------------------------
	// Should we show the DOF toggle on the panel 
	// Is within the device whitelists
	//-------------------------------------------
	private bool ShowDOFToggle()
	{
		if(Application.isEditor)
		{
			return true;
		}
		
		if( PlatformQualitySettings.InstanceExists ) 
		{
			if( PlatformQualitySettings.Instance.DeviceModel == PlatformQualitySettings.DeviceSKU.iPadMini 
				|| PlatformQualitySettings.Instance.IsTegra3
			  ) 
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Start is called first so that the options list exists before the controls are filled in and
	/// animated. After the first call it returns at once.
	/// </summary>
	protected override void OnShow()
	{
		Start();
		if( null != btnKerosene )
		{
			Destroy(btnKerosene.gameObject);
		}
		
		EZScreenPlacement placement = GetComponent<EZScreenPlacement>();
		if(null != placement)
		{
			placement.PositionOnScreen(0, 0, 2.0f); //manually offset the position to fix misalignment issues.
		}	
		
		transform.localPosition = Vector3.zero;
		
		SyberioAudioManager syberioAudio = SyberioAudioManager.Instance;
		BSPlayerStats playerStats = BSPlayerStats.Instance;
		
		if( null != sliderMusicVolume ) 
		{
			// Value and defaultValue both take the current setting. The handler is attached right
			// after, so later user moves are written back.
			sliderMusicVolume.Value = sliderMusicVolume.defaultValue = syberioAudio.MusicVolume;
			
			sliderMusicVolume.AddValueChangedDelegate( this.OnMusicVolumeChanged );
		}
		
		if( null != sliderSFXVolume ) 
		{
			sliderSFXVolume.Value = sliderSFXVolume.defaultValue = syberioAudio.EffectVolume;
			
			sliderSFXVolume.AddInputDelegate( this.OnSfxInput );
		}
		
		if( null != sliderCutsceneVolume ) 
		{
			sliderCutsceneVolume.Value = sliderCutsceneVolume.defaultValue = syberioAudio.CutsceneVolume;
			
			sliderCutsceneVolume.AddInputDelegate( this.OnCutsceneInput );
		}
		
		if( null != sliderSensitivity ) 
		{
			sliderSensitivity.Value = sliderSensitivity.defaultValue = playerStats.CameraSensitivity;
			sliderSensitivity.AddValueChangedDelegate( this.OnSensitivityChanged );
		}
		
		if( null != tglDof ) 
		{
			// Reads index 0 of GlobalEffectSettings as the DOF state and needs an
			// SyberioPostFXManager instance. OnDofChanged checks InstanceExists, but this line
			// doesn't.
			tglDof.defaultState = SyberioPostFXManager.Instance.GlobalEffectSettings[0]?1:0;
			tglDof.SetToggleState( tglDof.defaultState, true );
		}
		
		if( null != tglNav ) 
		{
			tglNav.defaultState = playerStats.WantsNavArrow?1:0;
			tglNav.SetToggleState( tglNav.defaultState, true );
		}
		
		if( null != tgl2h ) 
		{
			tgl2h.defaultState = playerStats.TwoHandControls?1:0;
			tgl2h.SetToggleState( tgl2h.defaultState, true );
		}
		
		if( null != tglStorm ) 
		{
			tglStorm.defaultState = playerStats.UseStormEffects?1:0;
			tglStorm.SetToggleState( tglStorm.defaultState, true );
		}
		
		if( null != tglSubs ) 
		{
			tglSubs.defaultState = playerStats.SubtitlesEnabled?1:0;
			tglSubs.SetToggleState( tglSubs.defaultState, true );
		}
		
		if( null != tglInvert ) 
		{
			tglInvert.defaultState = playerStats.ControlsInverted?1:0;
			tglInvert.SetToggleState( tglInvert.defaultState, true );
		}

		UpdateLanguageToggles();
		
		base.OnShow();
		
		// Child panels are brought in after base.OnShow. OnHide dismisses them before base.OnHide.
		foreach( UIPanel sub in ChildPanels ) 
		{
			sub.BringIn();	
		}
		
		// While the menu is shown, the HUD pause button reopens the pause menu. OnHide removes
		// this subscription.
		BsHUD.Instance.PauseBtnClick += OnPauseBtnClick;
		
		if( null != tglDof ) 
		{
			tglDof.AddValueChangedDelegate( this.OnDofChanged );
		}
		
		if( null != tglNav ) 
		{
			tglNav.AddValueChangedDelegate( this.OnNavChanged );
		}
		
		if( null != tgl2h ) 
		{
			tgl2h.AddValueChangedDelegate( this.On2hChanged );
		}
		
		if( null != tglStorm ) 
		{
			tglStorm.AddValueChangedDelegate( this.OnStormChanged );
		}
		
		if( null != tglSubs ) 
		{
			tglSubs.AddValueChangedDelegate( this.OnSubsChanged );
		}
		
		if( null != tglInvert ) 
		{
			tglInvert.AddValueChangedDelegate( this.OnInvertChanged );
		}
		
		AddLanguageDelegates();
		
		if( audioScript == null )
		{
			audioScript = GetComponent<SyberioAudioSource>();
		}
		
		// Example: the fourth option (i = 3) is moved 3 units left and, after 0.3 s of real time,
		// tweens back to local x 0 over 0.4 s. Stopping any running tween first keeps a tween from
		// an earlier show from fighting the reset.
		for( int i = 0; i < animatedOptions.Count; i++ ) 
		{
			//animate the options in one by one (i), with a delay (i*delay)
			iTween.Stop(animatedOptions[i], false);
			
			Vector3 originalPos = animatedOptions[i].transform.localPosition;
			originalPos.x -= 3.0f;
			animatedOptions[i].transform.localPosition = originalPos;
				
			StartCoroutine(AnimateOptions(animatedOptions[i], i * 0.1f));
		}
		
		if( null != btnFeedback ) 
		{
			// Put at local x 0.2 here; AnimateFeedback slides it to its final x after half a
			// second.
			btnFeedback.transform.localPosition = new Vector3( 0.2f, btnFeedback.transform.localPosition.y, btnFeedback.transform.localPosition.z);
		}
		
		if( null != btnKerosene ) 
		{
			btnKerosene.transform.localPosition = new Vector3( 0.2f, btnKerosene.transform.localPosition.y, btnKerosene.transform.localPosition.z);
		}	
		
		StartCoroutine( AnimateFeedback(0.5f) );
	}
	
	private void AddLanguageDelegates()
	{
		if( null != tglEn ) 
		{
			tglEn.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglFr )
		{
			tglFr.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglIt )
		{
			tglIt.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglDe )
		{
			tglDe.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglJp )
		{
			tglJp.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglKr )
		{
			tglKr.AddValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglEs )
		{
			tglEs.AddValueChangedDelegate( this.OnLanguageChanged );
		}
	}
	
	/// <summary>
	/// Falls back to "en" when no localization manager exists. The toggle whose code matches gets
	/// state 1 and every other gets 0; an unlisted code leaves all seven at 0.
	/// </summary>
	private void UpdateLanguageToggles()
	{
		string language = SyberioLocalizationManager.InstanceExists ? SyberioLocalizationManager.Instance.Language : "en";	
		
		if( null != tglEn ) 
		{
			tglEn.defaultState = (language == "en")?1:0;
			tglEn.SetToggleState( tglEn.defaultState, true);
		}
		
		if( null != tglFr )
		{
			tglFr.defaultState = (language == "fr")?1:0;
			tglFr.SetToggleState( tglFr.defaultState, true);
		}
		
		if( null != tglIt )
		{
			tglIt.defaultState = (language == "it")?1:0;
			tglIt.SetToggleState( tglIt.defaultState, true);
		}
		
		if( null != tglDe )
		{
			tglDe.defaultState = (language == "de")?1:0;
			tglDe.SetToggleState( tglDe.defaultState, true);
		}
		
		if( null != tglJp )
		{
			tglJp.defaultState = (language == "ja")?1:0;
			tglJp.SetToggleState( tglJp.defaultState, true);
		}
		
		if( null != tglKr )
		{
			tglKr.defaultState = (language == "ko")?1:0;
			tglKr.SetToggleState( tglKr.defaultState, true);
		}
		
		if( null != tglEs )
		{
			tglEs.defaultState = (language == "es")?1:0;
			tglEs.SetToggleState( tglEs.defaultState, true);
		}
	}
	
	/// <summary>
	/// Waits in real seconds, so the tween still starts when the game is paused.
	/// </summary>
	private IEnumerator AnimateFeedback(float delay)
	{
		yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( delay ) );
		
		TweenArgsParent mtFeedback = new TweenArgsParent() { x = -0.216241f, time = 0.3f, easetype = TweenArgs.EaseType.easeOutCubic, islocal = true};
		TweenArgsParent mtKerosene = new TweenArgsParent() { x = -0.216241f, time = 0.3f, easetype = TweenArgs.EaseType.easeOutCubic, islocal = true};
		
		if( null != btnFeedback ) 
		{
			iTween.MoveTo( btnFeedback.gameObject, mtFeedback);
		}
		
		if( null != btnKerosene ) 
		{
			iTween.MoveTo(btnKerosene.gameObject, mtKerosene);
		}
	}
	
	/// <summary>
	/// Real-time wait plus ignoretimescale, so the slide-in runs even while ShouldPause holds the
	/// game paused.
	/// </summary>
	private IEnumerator AnimateOptions(GameObject go, float delay)
	{
		yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( delay ) );
		
		iTween.MoveTo(go, iTween.Hash("x", 0, "islocal", true, "ignoretimescale", true, "time", 0.4f, "easetype", TweenArgs.EaseType.easeOutCubic));
	}
	
	/// <summary>
	/// Removes each delegate OnShow adds, so repeated show and hide cycles never stack handlers.
	/// The button input delegates from Start are left in place, because Start registers them only
	/// once.
	/// </summary>
	protected override void OnHide()
	{		
		if( null != sliderMusicVolume ) 
		{
			sliderMusicVolume.RemoveValueChangedDelegate( this.OnMusicVolumeChanged );
		}
		
		if( null != sliderSFXVolume )
		{
			sliderSFXVolume.RemoveInputDelegate( this.OnSfxInput );
		}
		
		if( null != sliderCutsceneVolume )
		{
			sliderCutsceneVolume.RemoveInputDelegate( this.OnCutsceneInput );
		}
		
		if( null != sliderSensitivity ) 
		{
			sliderSensitivity.RemoveValueChangedDelegate( this.OnSensitivityChanged );
		}
		
		if( null != tglDof ) 
		{
			tglDof.RemoveValueChangedDelegate( this.OnDofChanged );
		}
		
		if( null != tglNav ) 
		{
			tglNav.RemoveValueChangedDelegate( this.OnNavChanged );
		}
		
		if( null != tgl2h ) 
		{
			tgl2h.RemoveValueChangedDelegate( this.On2hChanged );
		}
		
		if( null != tglStorm )
		{
			tglStorm.RemoveValueChangedDelegate( this.OnStormChanged );
		}
		
		if( null != tglSubs ) 
		{
			tglSubs.RemoveValueChangedDelegate( this.OnSubsChanged );
		}
		
		if( null != tglInvert )
		{
			tglInvert.RemoveValueChangedDelegate( this.OnInvertChanged );
		}

		RemoveLanguageDelegates();
		
		BsHUD.Instance.PauseBtnClick -= OnPauseBtnClick;
		
		foreach( UIPanel sub in ChildPanels ) 
		{
			sub.Dismiss();	
		}
		
		base.OnHide();
	}
	
	private void RemoveLanguageDelegates()
	{
		if( null != tglEn ) 
		{
			tglEn.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglFr )
		{
			tglFr.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglIt )
		{
			tglIt.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglDe )
		{
			tglDe.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglJp )
		{
			tglJp.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglKr )
		{
			tglKr.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
		
		if( null != tglEs )
		{
			tglEs.RemoveValueChangedDelegate( this.OnLanguageChanged );
		}
	}
	
	/// <summary>
	/// Reopens the pause menu through BsGUIManager, and only when a BsPauseMenu instance exists.
	/// </summary>
	public void OnPauseBtnClick()
	{
		if( BsPauseMenu.InstanceExists )
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI( BsPauseMenu.Instance, true, true );
	}
}
