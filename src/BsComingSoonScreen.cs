/*
 * A menu screen that pauses the scene as it is shown, and loads the MainMenu level when its menu
 * button is pressed.
 */
using UnityEngine;

public class BsComingSoonScreen : BsEZGUI {
	public UIButton MenuButton;
	
	public override void Start ()
	{
		base.Start ();
		MenuButton.SetInputDelegate(OnQuit);
	}
	
	protected override void OnShow()
	{
		SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true, true, false);
		base.OnShow();
	}
	
	protected override void OnHide()
	{
		base.OnHide();
	}
	
	private void OnQuit(ref POINTER_INFO ptr) 
	{
		// Only a press loads the level; other pointer events do nothing.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			BsGame.Instance.LoadLevel("MainMenu", true, false, true, true);
	}
}
