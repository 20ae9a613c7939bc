/*
 * Sets the listed triggers, and every BsTrigger under the listed parents including inactive ones,
 * to Active or Disabled according to the Activate flag.
 */
using UnityEngine;

/// <summary>
/// Set the triggers states in the level to be  active/disabled
/// </summary>
[AddComponentMenu("Syberio/Triggers/Set Trigger Enabled And Active Behaviour")]
public class BsSetTriggerActiveBehaviour : BsTriggerBehavior
{
  public BsTrigger[] Triggers;
  public Transform[] Parents;
  public bool		 Activate = true;

  void Start()
  {
  }  
  
	public override void OnTriggerActivated ()
	{
    	if (Triggers != null)
    	{
			foreach (BsTrigger trigger in Triggers)
			{
				SetTrigger( trigger );
			}
    	}
		
	    if (Parents != null)
    	{
			foreach (Transform parent in Parents)
			{
                foreach( BsTrigger trigger in parent.GetComponentsInChildren< BsTrigger >( true ) )
                {
					SetTrigger( trigger );
				}
			}
    	}
	}
	
	/// set the state and visibility of a trigger
	private void SetTrigger( BsTrigger trigger )
	{
		if (null != trigger)
		{
			// The GameObject and its children are switched on in both cases. Deactivating
			// therefore leaves the object active and only marks the trigger Disabled and not
			// active in its saved settings.
			trigger.gameObject.SetActiveRecursively( true );
			trigger.TriggerState = Activate ? TriggerState.Active : TriggerState.Disabled;
			trigger.serializableItemSettings.isActive = Activate;
			
		}
	}
}
