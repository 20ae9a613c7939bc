using System;
using UnityEngine;

/// <summary>
/// Base GUI object that tracks its own shown and hidden state.
/// 
/// Usage:
/// Derive a class from BsGUI and assign to your EZ GUI object.
/// Override OnShow, OnHide to provide specialized behavior (if any) when showing and hiding GUI elements.
/// Your override should implement whatever GUI specialization and then call base.OnShow or base.OnHide when done.
/// </summary>
[AddComponentMenu("Syberio/GUI/GUI")]
public class BsGUI : MonoBehaviour
{	
	public TransitionCompleteDelegate OnTransitionComplete;	// Delegate called when show/hide transition complete.
	
	/// Delegate callback for when the show/hide transition is complete and this particular GUI is considered "Shown".
	public delegate void TransitionCompleteDelegate();
	
	public static float BaseHeight	= 768.0f;
	
	public bool IsVisible {
		get { return visible; }
	}
	
	public bool ShouldPause {
		get; set;
	}
	
	public bool IsRegistered {
		get; private set;
	}

	public bool ShouldStorePauseBack = true;		// Should LastGUI store this GUI on return when this GUI is exited?	
	
	// show/hide state management. Overrides of show+hide must call base.show+hide when done overriding behavior to keep these updated.
	protected bool visible			= false;		// for knowing if we're in the process of tweening to visible.
	protected bool shouldLogAnalytics	= false;	// Should we log analytics data when we are opened?

	public void Show()
	{
		OnShow();
	}
	
	/// <summary>
	/// A forced hide sets visible first so the guarded OnHide overrides actually run, and then
	/// deactivates the whole object.
	/// </summary>
	public void Hide(bool force = false)
	{
		if (force)
			visible = true;
		OnHide();
		if (force)
			gameObject.SetActiveRecursively(false);
	}
	
	public virtual void ToggleShown() {
		if (visible)
			Hide();
		else
			Show();
	}
	
	public bool IsTransitioning()
	{
		return OnCheckTransitioning();
	}
	
	/// <summary>
	/// Analytics log only on a real hidden-to-shown change.
	/// </summary>
	protected virtual void OnShow() {
		if (!visible && shouldLogAnalytics && SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
			BSAnalyticsAgent.Instance.LogOpenGUI(name);
		visible	= true;
	}
	
	protected virtual void OnHide() {
		if (visible && shouldLogAnalytics && SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
			BSAnalyticsAgent.Instance.LogCloseGUI(name);
		visible	= false;
	}
	
	protected virtual bool OnCheckTransitioning() { return false; }

	public virtual void Start()
	{ 
		// Set to true so that the Hide in Init really runs the dismiss path.
		visible = true;
		
		GameObject guiCameraObject	= GameObject.FindWithTag("UICamera");
		// Null if no object is tagged UICamera; SetCamera then changes nothing.
		Camera guiCamera			= guiCameraObject != null ? guiCameraObject.GetComponent<Camera>() : null;

		SetCamera(this.gameObject, guiCamera);

		Init();
	}
	
	/// <summary>
	/// Override in subclass to set up EZGUI specific items. Assumes camera was set already.
	/// MUST CALL BASE FUNCTION IN OVERRIDDEN METHODS!
	/// </summary>
	public virtual void Init()
	{
		// Don't assume this objetc is active. Always make sure it's dismissed at start.
		// In EZGUI, disabled objects will never fulfill their transitions, which means we
		// can't just say disabled == hidden.
		Hide();
		
		SyberioExplicitSingletonComponent<BsGUIManager>.Instance.RegisterGUI(this);
		this.IsRegistered	= true;
	}
	
	/// <summary>
	/// Makes sure the GUI elements under root always use the proper camera (might be a low priority combat GUI,
	/// might be a high priority level up GUI or pause GUI).
	/// </summary>
	/// <param name='cam'>
	/// The camera to set. Overrides camera set by GUI panel elements.
	/// </param>
	public static void SetCamera(GameObject root, Camera cam)
	{
		if (cam != null) 
		{
			// Sprites, screen placements and texts under root are all moved to the given camera. A
			// null camera changes nothing.
			SpriteBase[] sprites	= root.GetComponentsInChildren<SpriteBase>();
			foreach(SpriteBase s in sprites) {
				s.renderCamera		= cam;
				s.SetCamera(cam);
			}
			
			EZScreenPlacement[] screenPlaces	= root.GetComponentsInChildren<EZScreenPlacement>();
			foreach (EZScreenPlacement s in screenPlaces) {
				s.SetCamera(cam);
			}				
			
			SpriteText[] texts	= root.GetComponentsInChildren<SpriteText>();
			foreach (SpriteText t in texts) {
				t.SetCamera(cam);
			}
			
			EZScreenPlacement screenPlacement = root.GetComponent<EZScreenPlacement>();
			if (screenPlacement)
				screenPlacement.SetCamera(cam);
		}
	}
}
