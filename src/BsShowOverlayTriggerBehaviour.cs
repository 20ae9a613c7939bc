/*
 * Shows a full-screen tutorial overlay chosen by control scheme, or fires the dismiss trigger
 * straight away when the overlay should not appear. Subclasses change only how the overlay is
 * shown, through DoShowOverlay.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows a texture based full screen overlay to make a point while taking full control of game
/// by fading the rest of the screen etc.
/// This is for the Appolo13 style Tutorials.
/// </summary>
public class BsShowOverlayTriggerBehaviour : BsTriggerBehavior {
	[Serializable]
	public class OverlaySettings
	{
		public string PathToTexture;
		public bool Enabled;
	}
	public OverlaySettings OneHandSettings;
	public OverlaySettings TwoHandButtonSettings;
	public OverlaySettings PCSettings;
	[SerializeField] public BsTrigger OnDismissTrigger;
	public BsTutorialManager.TutorialType Tutorial;
	public override void OnTriggerActivated()
    {
		// One-hand settings are the default, including when no player stats exist. Two-hand
		// settings apply only when TwoHandControls is on.
		OverlaySettings currentSettings = OneHandSettings;
		if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls)
		{
			currentSettings = TwoHandButtonSettings;
		}
        if ( SyberioExplicitSingletonComponent< BsGUIManager > .InstanceExists )
        {
			// The overlay shows only if the chosen settings exist and are enabled, the game and
			// stats exist, tutorials are on and this tutorial is not yet completed. Otherwise
			// OnDismissTrigger fires instead. Nothing at all happens without a BsGUIManager.
			bool tutorialsEnabled = currentSettings != null && currentSettings.Enabled &&
						SyberioExplicitSingletonComponent< SyberioGame > .InstanceExists && BsGame.Instance.TutorialsEnabled && SyberioExplicitSingletonComponent< BSPlayerStats > .InstanceExists;
						
			if( tutorialsEnabled)
			{
				tutorialsEnabled = !(BsTutorialManager.TutorialCompleted(Tutorial));
			}

            if (tutorialsEnabled)
            {
                DoShowOverlay(currentSettings);
            }
            else
            {
				if(null != OnDismissTrigger)
					OnDismissTrigger.Trigger(false);
            }
        }
    }
    protected virtual void DoShowOverlay(OverlaySettings currentSettings)
    {
        if (BsTutorialFullscreenOverlay.InstanceExists)
        {
			BsTutorialManager.SetTutorialStarted( Tutorial );
			// The tutorial is marked completed as it is shown, so a later activation takes the
			// dismiss path.
			BsTutorialManager.SetTutorialCompleted( Tutorial);
        	BsTutorialFullscreenOverlay overlay = BsTutorialFullscreenOverlay.Instance;
       	 	overlay.ShowOverlay(currentSettings.PathToTexture, OnDismissTrigger, null, null, null, null, true);
		}
    }
}
