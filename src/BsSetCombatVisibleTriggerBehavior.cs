/*
 * Makes the parent BsCombatController visible when the trigger fires. The controller is looked up
 * once, in Start or at first activation, whichever comes first. hasStarted is set even if the
 * lookup fails, so the lookup is not retried.
 */
using UnityEngine;

/// <summary>
/// Trigger to mark combat as visible
/// </summary>
[AddComponentMenu("Syberio/Triggers/Set Combat Visible Behavior")]
public class BsSetCombatVisibleTriggerBehavior : BsTriggerBehavior
{
    private BsCombatController	combatController;
	
	private bool hasStarted = false;
	
	public void Start()
	{
	  	if( hasStarted == true)
			return;
		
        this.combatController = transform.parent.GetComponent<BsCombatController>();
        if (this.combatController == null)
        {
            Debug.LogError("This BsSetCombatVisibleTrigger must be a child of a BsCombatController", this.gameObject);
        }
		
		hasStarted = true;
	}
	
    public override void OnTriggerActivated()
    {
	  	if( hasStarted == false)
	    {
	  		Start();
		}

        this.combatController.SetVisible(true);
	}	
}
