/*
 * Switches each listed demon barrier on or off when the trigger fires, keeping its saved isActive
 * flag, its BarrierState and its object hierarchy in step with setActive.
 */
using UnityEngine;

[AddComponentMenu( "Syberio/Triggers/Activate Demon Barrier Trigger Behaviour" )]
public class BsActivateBarrierTriggerBehaviour : BsTriggerBehavior 
{
	public DemonBarrierController[] Barriers;
	public bool setActive = true;

    public override void OnTriggerActivated()
    {
		if( Barriers != null )
		{
			foreach( DemonBarrierController controller in Barriers )
			{
				controller.serializableBarrierSettings.isActive = setActive;

				controller.BarrierState = setActive ? DemonBarrierController.BarrierStates.Active : DemonBarrierController.BarrierStates.Disabled;
				controller.gameObject.SetActiveRecursively( setActive );

                // Reactivate is called only when enabling, after the object has been switched back
                // on.
                if( setActive )
					controller.Reactivate();
			}
		}
    }
}
