/*
 * Variant of the tutorial overlay that offers a choice between one-hand and two-hand controls. It
 * marks the tutorial started and completed, then shows the overlay. The two button labels come
 * with callbacks that set TwoHandControls to false or true on the player stats, when they exist.
 */
using UnityEngine;

public class BsShowControlSelectOvlerlayTriggerBehaviour : BsShowOverlayTriggerBehaviour
{
    protected override void DoShowOverlay(OverlaySettings currentSettings)
    {
        if (BsTutorialFullscreenOverlay.InstanceExists)
        {
			BsTutorialManager.SetTutorialStarted( Tutorial );
			BsTutorialManager.SetTutorialCompleted( Tutorial);
        	BsTutorialFullscreenOverlay overlay = BsTutorialFullscreenOverlay.Instance;
       	 	overlay.ShowOverlay(currentSettings.PathToTexture, OnDismissTrigger, "#ONE_HAND_CONTROL#", "#TWO_HAND_CONTROL#", SelectOneHand, SelectTwoHand, true);
		}
    }
    private void SelectOneHand()
    {
        if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls = false;
    }
    private void SelectTwoHand()
    {
        if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls = true;
    }
}
