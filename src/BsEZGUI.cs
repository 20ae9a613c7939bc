using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclass of BsGUI to make it compatible with EZ GUI tweening system, and panel auto-show/hide if present.
/// </summary>
[AddComponentMenu("Syberio/GUI/EZ GUI")]
public class BsEZGUI : BsGUI
{
	protected UIPanel			panel;
	protected UIPanel[]		panels;
	protected UIPanelManager	panelManager;
	[SerializeField]
	protected bool				pauseCameraOnShow;
	
	/// <summary>
	/// If this GUI has only one panel, show it.
	/// </summary>
	protected override void OnShow()
	{
		BsGUIManager.Log("Is " + gameObject.name + " visible: " + visible);
		// Already shown; returning here keeps the panels from tweening in twice and stops
		// analytics from logging the opening again.
		if (visible)
			return;
		
		// Only one source is used, tried in the order panel, then panels, then panelManager.
		base.OnShow();
		
        if (panel != null)
		{
			panel.BringIn();
		}
		else if (null != panels && 0 < panels.Length)
		{
			foreach(UIPanel aPanel in panels)
				aPanel.BringIn();
		}
		else if(panelManager != null)
		{
			UIPanel initialPanel = panelManager.initialPanel;
			panelManager.BringIn(initialPanel);
		}
		
		if (pauseCameraOnShow && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && 
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
		{
			// The scene camera stays disabled until OnHide; both use the same conditions, so the
			// camera is re-enabled as long as the scene camera has not changed in between.
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = false;
			BsGUIManager.Log("Disabling ThirdPersonCamera while menu is up.");
		}
		
	}

	/// <summary>
	/// If this currently shown GUI has only one panel, dismiss it.
	/// </summary>
	protected override void OnHide()
	{
		// Already hidden; this keeps repeated hides from dismissing panels again.
		if (!visible)
			return;

		if (pauseCameraOnShow && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && 
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = true;
		}

		if (panel != null)
		{
			panel.Dismiss();
		}
		else if (null != panels && 0 < panels.Length)
		{
			foreach(UIPanel aPanel in panels)
				aPanel.Dismiss();
		}
		else if(panelManager != null)
		{
			panelManager.Dismiss();
		}
		
		base.OnHide();
	}
	
	/// <summary>
	/// Return true if this panel is still transitioning.
	/// </summary>
	protected override bool OnCheckTransitioning()
	{
		if (panel != null)
		{
			return panel.IsTransitioning;
		}
		else if (null != panels && 0 < panels.Length)
		{
			foreach(UIPanel aPanel in panels)
				if (aPanel.IsTransitioning)
					return true;
			
			return false;
		}
		else if(panelManager != null	&&
				panelManager.CurrentPanel != null)
		{
			return panelManager.CurrentPanel.IsTransitioning;
		}		
		else
		{
			return false;
		}
	}
	
	public override void Start ()
	{
		// Subclasses that fill panels before Start skip the automatic lookup of a single panel or
		// panel manager.
		if (null == panels) {
			panel = gameObject.GetComponent<UIPanel>();
			
			if (panel == null)
			{
				panelManager = gameObject.GetComponent<UIPanelManager>();
			}
		}
		
		base.Start ();
	}
	
	/// <summary>
	/// EZ GUI likes to play its tweening animations when a UIPanel is awake so we'll bypass them to implement EZ Gui Panel management.
	/// </summary>
	public override void Init ()
	{
		// Store our transition info so we can get the old animation params back after initted
		EZTransition trans	= null;
		List<float> oldDurations = new List<float>();
		if (panel != null) {
			// The dismiss durations are zeroed so the initial Hide in base.Init takes effect at
			// once, and are then restored in the same order.
			trans = panel.GetTransition("Dismiss Forward");
			if (null != trans)
			foreach (AnimParams param in trans.animParams) {
				oldDurations.Add(param.duration);
				param.duration = 0;
			}
		}
		
		base.Init ();

		// reset
		if (null != trans) {
			int i = 0;
			foreach (AnimParams param in trans.animParams) {
				param.duration = oldDurations[i];
				++i;
			}
		}
	}
}
