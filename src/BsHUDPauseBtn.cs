/*
 * Drives a HUD pause button and a separate fast-forward button: it shows, hides and swaps their
 * icons with iTween animations that ignore Time.timeScale. The property setter, the immediate
 * show/hide methods and the transition coroutines share two flags, isPauseVisible and
 * isTransitioning. Each On... method sets those flags, then starts a coroutine that tweens the
 * parts and ends by calling the matching immediate method to snap everything to its final layout.
 * An immediate call made during a transition cancels the ANIM_BUTTON tweens and every coroutine on
 * this component before resetting. The fast-forward parts keep their own visibility flag and an
 * input delegate that toggles a highlight.
 */
using UnityEngine;
using System.Collections;

public class BsHUDPauseBtn : MonoBehaviour
{
	/// <summary>
	/// Name given to every pause-button tween so iTween.StopByName can cancel them as a group; the
	/// fast-forward tweens are not named and are not stopped by it.
	/// </summary>
	public const string ANIM_BUTTON 			= "BsHUDPauseBtn_Anim_Button";

	public bool isVisible;

	public enum ButtonState
	{
		PAUSE,
		RESUME,
		BACK,
		FAST_FORWARD,
		
		COUNT
	}
	/// <summary>
	/// Starting at COUNT means the first assignment of any real state differs and so is never
	/// swallowed by the same-value check in the setter.
	/// </summary>
	ButtonState	_currBtnState		= ButtonState.COUNT;
	
	/// <summary>
	/// Setting the same state again does nothing. While the button is hidden the icon is switched
	/// at once. While a switch or show animation runs, only the field changes; TransSwitchState and
	/// TransShowFromHidden reread it when they finish.
	/// </summary>
	public ButtonState currBtnState
	{
		get
		{
			return _currBtnState;	
		}
		
		set
		{
			if (_currBtnState == value)
				return;
				
			_currBtnState = value;
			// When hidden, the icon is set directly; TransShowFromHidden applies the current state
			// again when it finishes.
			if (!isPauseVisible)
			{
				// force it through
				SetPauseButtonGraphic(_currBtnState);
			}
			else if (!isTransitioning)
			{
				// Only one switch runs at a time; a state set while one is running is picked up at
				// that coroutine's end.
				StartCoroutine(TransSwitchState());
			}
		}
	}
	
	public PackedSprite background;
	public PackedSprite stateIcon;
	public PackedSprite capsule;
	public UIButton3D button;
	
	public PackedSprite clampLeft;
	public PackedSprite clampRight;
	public PackedSprite clampBottom;
	
	public ButtonPressAnimator buttonAnimator;
	
	/// <summary>
	/// Flipped at the start of a show or hide transition, not at its end, so ShowPause and
	/// HidePause called mid-animation already see the target state.
	/// </summary>
	[HideInInspector]public bool isPauseVisible		= true;
	[HideInInspector]public bool isFastForwardVisible 	= true;
	public GameObject ffParent;
	public GameObject ffSmallClampParent;
	public GameObject ffCapsuleParent;
	public UIButton3D ffButton;
	public PackedSprite ffWideClamp;
	public PackedSprite ffHighlight;
	
	/// <summary>
	/// True while TransSwitchState or a show/hide coroutine runs; the immediate methods read it to
	/// decide whether tweens and coroutines must be stopped.
	/// </summary>
	public bool isTransitioning;
	
//////////////////////////////////////////////////////////////////////////
// General Events.
	void Awake()
	{
		// starts off hidden
		HidePauseImmediate();
		
		// The click is wired by method name to OnPauseBtnClick on this component.
		button.methodToInvoke = "OnPauseBtnClick";
		button.scriptWithMethodToInvoke = this;
	}
	
	/// <summary>
	/// Every enable returns both buttons to hidden and detaches the fast-forward input handler; on
	/// first activation this repeats the hide done in Awake.
	/// </summary>
	void OnEnable()
	{
		// Start off in a hidden state.
		HidePauseImmediate();
		HideFastForwardImmediate();
		DisableFFInteraction();
	}
	
	/// <summary>
	/// Undoes the half-size scale and icon fade that TransSwitchState applies, for when that
	/// coroutine is cut off part way.
	/// </summary>
	void ResetGraphics()
	{
		// Reset any changes made graphical changes made to the buttons in the other methods
		
		if (button != null)
		{
			button.gameObject.transform.localScale = Vector3.one;
		}
		
		if (stateIcon != null)
			stateIcon.SetColor(Color.white);
	}
	
	public void OnPauseBtnClick()
	{
		// animate button
		if (buttonAnimator != null)
			buttonAnimator.Animate();
		
		// Only the press animation happens here; any state change comes back through currBtnState.
		BsHUD.Instance.OnPauseBtnClick();
	}
	
	public void ShowPause()
	{
		if (!isPauseVisible)
			OnShowFromHidden();
	}
	
	public void HidePause()
	{
		if (isPauseVisible)
			OnHideFromVisible();
	}
	
	public void HidePauseToStore( float pauseTargetPosition )
	{
		if (isPauseVisible)
			OnHideFromVisibleStore(pauseTargetPosition);
	}
	
	/// <summary>
	/// Snaps to the visible layout. The clamp offsets -0.135, 0.135 and -0.235 are the targets
	/// TransShowFromHidden tweens to; the hidden layout uses 0.15 and -0.25, so the clamps sit
	/// 0.015 further out when hidden.
	/// </summary>
	public void ShowPauseImmediate()
	{
		background.Hide(false);
		stateIcon.Hide(false);
		capsule.Hide(false);
		button.controlIsEnabled = true;
		
		clampLeft.Hide(false);
		clampRight.Hide(false);
		clampBottom.Hide(false);
		
		// A switch may have been cut before its icon swap, so after resetting the scale and fade
		// the current state's icon is applied again. StopAllCoroutines also ends any fast-forward
		// coroutine.
		if (isTransitioning)
		{
			iTween.StopByName(ANIM_BUTTON);
			StopAllCoroutines();
			isTransitioning = false;
			ResetGraphics();
			SetPauseButtonGraphic(_currBtnState);
		}
		
		clampBottom.transform.localPosition 			= new Vector3(0, -0.235f,clampBottom.transform.localPosition.z);
		clampLeft.transform.localPosition 				= new Vector3(-0.135f,-0.1f,clampLeft.transform.localPosition.z);
		clampRight.transform.localPosition 				= new Vector3(0.135f,-0.1f,clampRight.transform.localPosition.z);
		
		clampBottom.transform.localScale 				= Vector3.one;
		clampLeft.transform.localScale 					= Vector3.one;
		clampRight.transform.localScale 				= Vector3.one;
		
		clampBottom.SetColor(Color.white);
		clampLeft.SetColor(Color.white);
		clampRight.SetColor(Color.white);
		
		// Resets the x offset and rotation that HideFromVisibleStore's slide and spin leave
		// behind.
		capsule.transform.localPosition 				= new Vector3(0,capsule.transform.localPosition.y,capsule.transform.localPosition.z);
		background.transform.localPosition 				= new Vector3(0,background.transform.localPosition.y,background.transform.localPosition.z);
		
		capsule.transform.localRotation 				= Quaternion.Euler(Vector3.zero);
		background.transform.localRotation 				= Quaternion.Euler(Vector3.zero);
		
		capsule.transform.localScale 					= Vector3.one;
		background.transform.localScale 				= Vector3.one;
	
		stateIcon.SetColor(Color.white);
		capsule.SetColor(Color.white);
		background.SetColor(Color.white);
		
		isPauseVisible	 								= true;
		
		// Enable click from meta
		capsule.collider.enabled 						= true;
		// The fast-forward capsule's collider follows the pause button's visibility.
		ffCapsuleParent.collider.enabled 				= true;
		
		// NOTE: Reset the material names so that the global materials swapper knows about this object.
		// This is a band-aid fix for before the new release.
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(this.gameObject);
	}
	
	/// <summary>
	/// Snaps to the hidden layout and also sets hideAtStart on each sprite.
	/// </summary>
	public void HidePauseImmediate()
	{
		background.Hide(true);
		background.hideAtStart = true;
		
		stateIcon.Hide(true);
		stateIcon.hideAtStart = true;
		
		capsule.Hide(true);
		capsule.hideAtStart = true;
		
		button.controlIsEnabled = false;
		
		clampLeft.Hide(true);
		clampLeft.hideAtStart = true;
		
		clampRight.Hide(true);
		clampRight.hideAtStart = true;
		
		clampBottom.Hide(true);
		clampBottom.hideAtStart = true;
		
		capsule.transform.localPosition 			= new Vector3(0,capsule.transform.localPosition.y,capsule.transform.localPosition.z);
		background.transform.localPosition 			= new Vector3(0,background.transform.localPosition.y,background.transform.localPosition.z);
		
		capsule.transform.localRotation 			= Quaternion.Euler(Vector3.zero);
		background.transform.localRotation 			= Quaternion.Euler(Vector3.zero);
		
		if (isTransitioning)
		{
			iTween.StopByName(ANIM_BUTTON);
			StopAllCoroutines();
			isTransitioning = false;
			ResetGraphics();
		}
		
		clampBottom.transform.localPosition 			= new Vector3(0,-0.25f ,clampBottom.transform.localPosition.z);
		clampLeft.transform.localPosition 				= new Vector3(-0.15f,-0.1f ,clampLeft.transform.localPosition.z);
		clampRight.transform.localPosition 				= new Vector3(0.15f,-0.1f ,clampRight.transform.localPosition.z);
		
		// 0.75 is the shrunken size that TransHideFromVisible tweens to and TransShowFromHidden
		// grows back from.
		background.transform.localScale 				= new Vector3(0.75f,0.75f,0.75f);
		capsule.transform.localScale 					= new Vector3(0.75f,0.75f,0.75f);
		
		isPauseVisible 									= false;
	
		// disable click from meta
		capsule.collider.enabled 						= false;
		ffCapsuleParent.collider.enabled 				= false;
	}
	
	/// <summary>
	/// FAST_FORWARD and COUNT have no case, so the icon is left as it is for them.
	/// </summary>
	public void SetPauseButtonGraphic(ButtonState bs)
	{
		// Sets the graphic for the pause button to a new state
		switch (bs)
		{
		case ButtonState.PAUSE:
			stateIcon.PlayAnim("Pause");
			break;
		case ButtonState.BACK:
			stateIcon.PlayAnim("Back");
			break;
		case ButtonState.RESUME:
			stateIcon.PlayAnim("Resume");
			break;
		}
	}
	
	/// <summary>
	/// Snapping to hidden first makes the show animation always start from x -0.235 rotated 140
	/// degrees.
	/// </summary>
	public void ShowFastForward()
	{
		EnableFFInteraction();
		
		HideFastForwardImmediate();
		
		// Started by name so HideFastForward can stop it with StopCoroutine(string), which only
		// affects coroutines started by name.
		StartCoroutine("FFShowAnim");
	}
	
	public void HideFastForward()
	{
		DisableFFInteraction();
		
		StopCoroutine("FFShowAnim");
		StartCoroutine(FFHideAnim());
	}
	
	IEnumerator FFShowAnim()
	{
		// When called through ShowFastForward the flag was just cleared by
		// HideFastForwardImmediate, so this branch runs.
		if (!isFastForwardVisible)
		{
			// HideFastForwardImmediate deactivates ffParent, so it must be reactivated before its
			// children can be shown or tweened.
			ffParent.SetActiveRecursively(true);
			
			ffButton.StopAllCoroutines();
			
			foreach (SpriteRoot s in ffSmallClampParent.GetComponentsInChildren<SpriteRoot>())
			{
				s.Hide(false);
			}
			foreach (SpriteRoot s in ffCapsuleParent.GetComponentsInChildren<SpriteRoot>())
			{
				s.Hide(false);
			}
			ffWideClamp.Hide(false);
			ffHighlight.Hide(true);
			
			iTween.MoveTo(ffButton.gameObject,iTween.Hash("x",0f,"islocal",true,"time",0.5f,"easetype","easeOutExpo", "ignoretimescale", true));
			iTween.RotateTo(ffButton.gameObject,iTween.Hash("z",0f,"islocal",true,"time",0.5f,"easetype","easeOutExpo", "ignoretimescale", true));
			
			// Clamps grow from half size over 2 s with an overshooting ease.
			iTween.ScaleFrom(ffSmallClampParent,iTween.Hash("scale",0.5f, "easetype", "easeOutBack", "time", 2f, "ignoretimescale", true));
			
			iTween.FadeTo(ffParent, iTween.Hash( "alpha", 1f, "time", 0.25f, "ignoretimescale", true));
			
			// Waits only on ffButton's 0.5 s tweens. ShowFastForwardImmediate then stops only
			// ffButton's tweens, so the 2 s clamp scale-up on ffSmallClampParent keeps running.
			yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(ffButton.gameObject));
			
			ShowFastForwardImmediate();
		}
	}
	
	IEnumerator FFHideAnim()
	{
		// The active check also covers a show animation in progress, since isFastForwardVisible
		// only becomes true when FFShowAnim finishes.
		if (isFastForwardVisible || ffParent.active)
		{
			ffButton.StopAllCoroutines();
			
			iTween.MoveTo(ffButton.gameObject,iTween.Hash("x",-0.235f,"islocal",true,"time",0.5f,"easetype","easeOutExpo", "ignoretimescale", true));
			iTween.RotateTo(ffButton.gameObject,iTween.Hash("z",140f,"islocal",true,"time",0.5f,"easetype","easeOutExpo", "ignoretimescale", true));
			
			iTween.FadeTo(ffParent, iTween.Hash( "alpha", 0f, "time", 0.25f, "ignoretimescale", true));
			
			yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(ffButton.gameObject));
			
			HideFastForwardImmediate();
		}
	}
	
	/// <summary>
	/// The handler is removed before it is added so that repeated calls leave one copy attached; C#
	/// delegates built from the same method and target compare equal.
	/// </summary>
	void EnableFFInteraction()
	{
		ffButton.controlIsEnabled = true;
		ffButton.RemoveInputDelegate(new EZInputDelegate(OnFastForwardBtnInput));
		ffButton.AddInputDelegate(new EZInputDelegate(OnFastForwardBtnInput));
	}
	
	void DisableFFInteraction()
	{
		ffButton.RemoveInputDelegate(new EZInputDelegate(OnFastForwardBtnInput));
		ffButton.controlIsEnabled = false;
	}
	
	public void ShowFastForwardImmediate()
	{
		ffParent.SetActiveRecursively(true);
		
		// Passing false stops tweens on ffButton's own object only, not on its children.
		iTween.Stop(ffButton.gameObject, false);
		
		foreach (SpriteRoot s in ffSmallClampParent.GetComponentsInChildren<SpriteRoot>())
		{
			s.Hide(false);
		}
		foreach (SpriteRoot s in ffCapsuleParent.GetComponentsInChildren<SpriteRoot>())
		{
			s.Hide(false);
		}
		ffWideClamp.Hide(false);
		ffHighlight.Hide(true);
		
		// The origin pose with no rotation is the end point of FFShowAnim's move and rotate.
		ffButton.transform.localPosition 				= new Vector3(0,0,0);
		ffButton.transform.localRotation 				= Quaternion.Euler(new Vector3(0,0,0));
		
		isFastForwardVisible							= true;
		
		// NOTE: Reset the material names so that the global materials swapper knows about this object.
		// This is a band-aid fix for before the new release.
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(ffParent);
	}
	
	/// <summary>
	/// Hides every fast-forward sprite and parks the button at x -0.235 rotated 140 degrees, which
	/// is FFHideAnim's target and FFShowAnim's start pose. The material restore is queued before
	/// ffParent is deactivated.
	/// </summary>
	public void HideFastForwardImmediate()
	{
		iTween.Stop(ffButton.gameObject, false);
		ffWideClamp.Hide(true);
		ffWideClamp.hideAtStart = true;
		ffHighlight.Hide(true);
		ffHighlight.hideAtStart = true;
		
		foreach (SpriteRoot s in ffSmallClampParent.GetComponentsInChildren<SpriteRoot>())
		{
			s.Hide(true);
			s.hideAtStart = true;
		}
		foreach (SpriteRoot s in ffCapsuleParent.GetComponentsInChildren<SpriteRoot>())
		{
			s.Hide(true);
			s.hideAtStart = true;
		}
		
		ffButton.gameObject.transform.localPosition 					= new Vector3(-0.235f,0,0);
		ffButton.transform.localRotation 								= Quaternion.Euler(new Vector3(0,0,140));
		
		isFastForwardVisible											= false;
		
		// NOTE: Reset the material names so that the global materials swapper knows about this object.
		// This is a band-aid fix for before the new release.
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(ffParent);
		ffParent.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// The highlight is shown on press and hidden on tap, move-off, release or release-off; other
	/// events leave it as it is.
	/// </summary>
	void OnFastForwardBtnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			ffHighlight.Hide(false);
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP 
			|| ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF
			|| ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE
			|| ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			ffHighlight.Hide(true);
		}
	}
	
//////////////////////////////////////////////////////////////////////////
// Transition Coroutines
	
	public IEnumerator TransSwitchState()
	{
		// Animate bouncing the button down while simultaneously switching the button
		isTransitioning = true;
		// Runs in two 0.25 s halves. The button shrinks to half size while the icon fades out, the
		// icon is swapped at the low point, then both return. Clicks are blocked only during the
		// first half.
		button.controlIsEnabled = false;
		
		iTween.ScaleTo(button.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",new Vector3(0.5f,0.5f,0.5f),"time",0.25f,"ignoretimescale", true));
		iTween.FadeTo(stateIcon.gameObject, iTween.Hash("name",ANIM_BUTTON,"alpha",0f,"time",0.25f, "ignoretimescale", true));
		
		// Waits in real seconds to match tweens that ignore timescale.
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.25f));

		button.controlIsEnabled = true;
		iTween.ScaleTo(button.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",Vector3.one,"time",0.25f, "ignoretimescale", true));
		iTween.FadeTo(stateIcon.gameObject, iTween.Hash("name",ANIM_BUTTON,"alpha",1f,"time",0.25f, "ignoretimescale", true));
		
		// Reads the state only at the midpoint, so any changes made during the first half collapse
		// into one swap.
		ButtonState bs = _currBtnState;
		SetPauseButtonGraphic(bs);

		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.25f));
		
		// Example: a switch from PAUSE to RESUME is running and BACK is set at 0.3 s. The setter
		// only stores BACK, and here bs is RESUME, which differs from BACK, so a second 0.5 s
		// switch runs to BACK while isTransitioning stays true.
		if (_currBtnState != bs)
		{
			StartCoroutine(TransSwitchState());
		}
		else
		{
			isTransitioning = false;
		}
		
		// NOTE: Reset the material names so that the global materials swapper knows about this object.
		// This is a band-aid fix for before the new release.
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(this.gameObject);
	}
	
	/// <summary>
	/// Snapping to the visible layout first cancels any running transition and gives the tweens
	/// known start values. The flags are then overridden, because ShowPauseImmediate leaves the
	/// button enabled and isPauseVisible true.
	/// </summary>
	public void OnHideFromVisible()
	{
		ShowPauseImmediate();
		button.controlIsEnabled = false;
		
		isPauseVisible 		= false;
		isTransitioning 	= true;
		StartCoroutine(TransHideFromVisible());
	}
	
	/// <summary>
	/// Same set-up as OnHideFromVisible, but the button then slides away to a caller-given local x
	/// instead of shrinking in place.
	/// </summary>
	public void OnHideFromVisibleStore( float pauseTargetPosition )
	{
		ShowPauseImmediate();
		button.controlIsEnabled = false;
		
		isPauseVisible 		= false;
		isTransitioning 	= true;
		StartCoroutine(HideFromVisibleStore(pauseTargetPosition));
	}
	
	public IEnumerator HideFromVisibleStore( float targetPosition )
	{
		// The clamps spread out to their hidden offsets and fade out over 0.15 s.
		iTween.MoveTo(clampLeft.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",-0.15f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		iTween.MoveTo(clampRight.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",0.15f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		iTween.MoveTo(clampBottom.gameObject,iTween.Hash("name",ANIM_BUTTON,"y",-0.25f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		
		iTween.FadeTo(clampLeft.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		iTween.FadeTo(clampRight.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		iTween.FadeTo(clampBottom.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		
		// Capsule and background slide to targetPosition over 1.1 s while fading and spinning -180
		// degrees from the zero rotation set by ShowPauseImmediate.
		iTween.MoveTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",targetPosition  ,"time",1.1f,"easetype",TweenArgs.EaseType.ease, "islocal", true, "ignoretimescale", true));
		iTween.MoveTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",targetPosition ,"time",1.1f,"easetype",TweenArgs.EaseType.ease, "islocal", true, "ignoretimescale", true));
		
		iTween.FadeTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",1.1f, "ignoretimescale", true));
		iTween.FadeTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",1.1f, "ignoretimescale", true));
		
		iTween.RotateAdd(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"z",-180f ,"time",1.1f,"easetype",TweenArgs.EaseType.ease, "islocal", true, "ignoretimescale", true));
		iTween.RotateAdd(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"z",-180f ,"time",1.1f,"easetype",TweenArgs.EaseType.ease, "islocal", true, "ignoretimescale", true));
		
		// Waits on the capsule, whose 1.1 s tweens are the longest started here.
		yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(capsule.gameObject));
		
		// Cleared before HidePauseImmediate so that method does not stop tweens and coroutines. It
		// then snaps position x, rotation and scale to the hidden layout.
		isTransitioning = false;
		
		HidePauseImmediate();	
	}

	/// <summary>
	/// Shrinks capsule and background in place to 0.75 while fading them out over 0.25 s, with the
	/// clamps spreading as in HideFromVisibleStore.
	/// </summary>
	public IEnumerator TransHideFromVisible()
	{
		iTween.MoveTo(clampLeft.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",-0.15f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		iTween.MoveTo(clampRight.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",0.15f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		iTween.MoveTo(clampBottom.gameObject,iTween.Hash("name",ANIM_BUTTON,"y",-0.25f ,"time",0.15f, "islocal", true, "ignoretimescale", true));
		
		iTween.FadeTo(clampLeft.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		iTween.FadeTo(clampRight.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		iTween.FadeTo(clampBottom.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.15f, "ignoretimescale", true));
		
		iTween.ScaleTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",new Vector3( 0.75f , 0.75f , 0.75f) ,"time",0.25f, "islocal", true, "ignoretimescale", true));		
		iTween.ScaleTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",new Vector3( 0.75f , 0.75f , 0.75f ),"time",0.25f, "islocal", true, "ignoretimescale", true));
		
		iTween.FadeTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.25f, "ignoretimescale", true));
		iTween.FadeTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",0f ,"time",0.25f, "ignoretimescale", true));
		
		yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(capsule.gameObject));
		
		isTransitioning = false;
		
		HidePauseImmediate();	
	}
	
	/// <summary>
	/// Snapping to hidden first cancels any transition, so the show tweens always grow from 0.75
	/// and move the clamps inward from their hidden offsets.
	/// </summary>
	public void OnShowFromHidden()
	{	
		HidePauseImmediate();	
		HideFastForwardImmediate();
		
		isPauseVisible 		= true;
		isTransitioning 	= true;
		StartCoroutine(TransShowFromHidden());
	}
	
	public IEnumerator TransShowFromHidden()
	{
		capsule.Hide(false);
		background.Hide(false);
		stateIcon.Hide(false);
		
		foreach (SpriteRoot s in ffParent.GetComponentsInChildren<SpriteRoot>())
		{
			s.Hide(false);
		}
		ffHighlight.Hide(true);
		
		// Restores full alpha, because the hide transitions faded these sprites to 0.
		clampBottom.SetColor(Color.white);
		clampLeft.SetColor(Color.white);
		clampRight.SetColor(Color.white);
		capsule.SetColor(Color.white);
		background.SetColor(Color.white);
		
		iTween.ScaleTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",Vector3.one ,"time",0.25f, "islocal", true, "ignoretimescale", true,"easetype",TweenArgs.EaseType.easeOutExpo));		
		iTween.ScaleTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"scale",Vector3.one ,"time",0.25f, "islocal", true, "ignoretimescale", true,"easetype",TweenArgs.EaseType.easeOutExpo));
		
		iTween.FadeTo(capsule.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",1f ,"time",0.25f, "ignoretimescale", true));
		iTween.FadeTo(background.gameObject,iTween.Hash("name",ANIM_BUTTON,"alpha",1f ,"time",0.25f, "ignoretimescale", true));
		
		clampLeft.Hide(false);
		iTween.MoveTo(clampLeft.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",-0.135f ,"time",0.25f, "islocal", true, "ignoretimescale", true));
		
		clampRight.Hide(false);
		iTween.MoveTo(clampRight.gameObject,iTween.Hash("name",ANIM_BUTTON,"x",0.135f ,"time",0.25f, "islocal", true, "ignoretimescale", true));
		
		clampBottom.Hide(false);
		iTween.MoveTo(clampBottom.gameObject,iTween.Hash("name",ANIM_BUTTON,"y",-0.235f ,"time",0.25f, "islocal", true, "ignoretimescale", true));
		
		// Every show tween here lasts 0.25 s, so waiting on clampBottom's move covers them all.
		yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(clampBottom.gameObject));
		
		// Cleared first so ShowPauseImmediate does not stop coroutines. The icon then reflects any
		// state stored by the setter during the animation.
		isTransitioning = false;
		
		ShowPauseImmediate();	
		SetPauseButtonGraphic(_currBtnState);
	}
}
