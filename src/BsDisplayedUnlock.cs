using UnityEngine;

public class BsDisplayedUnlock : BsUIInventoryItem {
	public bool ButtonFunctionalWhenInvisible	= true;			// The button can do its thing even if invisible. For use by computer.
	public bool VisibleButtonOnlyWhenUnlocked	= true;			// Button does not appear until unlocked;
	public GameObject ChallengeRoot;							// Hidden unless info is challenge and I should show it that way.
	public UIProgressBar ProgressBar;
	public UIButton3D Button;									// Can only be pressed after unlocked.
	
	public delegate void UnlockClickDelegate(BsDisplayedUnlock unlock);
	
	public UnlockClickDelegate clickDelegate;
	
	
	public override StoreItemInfo ItemInfo {
		get { return base.ItemInfo; }
		// Locked items show their challenge progress; unlocked items hide the challenge and show
		// the button.
		set {
			base.ItemInfo = value;
			if (ItemInfo != null) {
				// Switch image between greyscale / color
				SetGreyscale(!ItemInfo.Unlocked);
				// Always hide challenge data when unlocked
				if (ItemInfo.Unlocked) {
					if (ChallengeRoot != null)
						ChallengeRoot.SetActiveRecursively(false);
					if (Button != null)
						Button.gameObject.SetActiveRecursively(true);
				}
				else {
					if (ChallengeRoot != null)
						ChallengeRoot.SetActiveRecursively(true);
					if (ProgressBar != null)
						ProgressBar.Value	= ItemInfo.Challenge.ProgressPercent;
					if (Button != null) {
						Button.gameObject.SetActiveRecursively(!VisibleButtonOnlyWhenUnlocked);
						// We don't take away collider and script if invisible if we want them still functional
						if (VisibleButtonOnlyWhenUnlocked && ButtonFunctionalWhenInvisible) {
							Button.collider.enabled	= true;
							Button.enabled			= true;
							Button.gameObject.active= true;
						}
					}
				}
			}
		}
	}
	
	public override void Start ()
	{
		base.Start ();
		if (Button != null)
			Button.AddInputDelegate(ButtonDelegate);
	}
	
	private void ButtonDelegate(ref POINTER_INFO ptr)
	{	
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && clickDelegate != null)
			clickDelegate(this);
	}
}
