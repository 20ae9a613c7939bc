/*
 * On activation, enables or disables each listed game object together with its children, following
 * setActive; null entries in the array are skipped.
 */
using UnityEngine;

[AddComponentMenu( "Syberio/Triggers/Activate Object Trigger Behaviour" )]
public class BsActivateObjectTriggerBehaviour : BsTriggerBehavior 
{
	public GameObject[] Objects;
	public bool setActive = true;

    public override void OnTriggerActivated()
    {
		if( Objects != null )
		{
			foreach( GameObject obj in Objects )
			{
                if( obj != null )
                {
                    obj.SetActiveRecursively( setActive );
                }
			}
		}
    }
}
