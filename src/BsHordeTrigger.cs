/*
 * Shows the horde start screen when the trigger fires, but only if a horde scene controller
 * exists.
 */
using UnityEngine;

//Triggers Horde Mode

public class BsHordeTrigger : BsTriggerBehavior
{	
	public override void OnTriggerActivated()
	{
		if( BsHordeModeSceneController.InstanceExists )
		{
			BsHordeModeSceneController.Instance.ShowHordeStartScreen();
        }
	}
}
