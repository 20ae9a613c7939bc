using UnityEngine;
using System.Collections;

/// <summary>
/// Autosets given object as interactive in the scene when the trigger gets fired
/// </summary>

public class BsInteractTriggerBehaviour : BsTriggerBehavior {
	public InteractiveObject InteractiveObject;
	public bool				 ApproachToInteract;

	public override void OnTriggerActivated() {
	    if ( null != InteractiveObject )
		{
			// The coroutine runs on the interactive object, so it is stopped if that object is
			// disabled or destroyed.
			InteractiveObject.StartCoroutine( WaitToInteract() );
		}

    }

	public IEnumerator WaitToInteract()
	{
		// This waits one frame before interacting.
		yield return null; // gives the rest of the initial interrelated triggers time to fire ( p.ie. enemy spawn )
	    
		if(ApproachToInteract && PlayerController.InstanceExists )
		{
			// changes state & animation
			PlayerController.Instance.InteractWith( InteractiveObject );
		}
		else
		{
			// just activates/toggles the object
			InteractiveObject.Interact();
		}
	    
	}
}
