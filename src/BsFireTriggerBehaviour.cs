using UnityEngine;

/// <summary>
/// Causes any other triggers to fire when its own parent behavior is activated.
/// allows us to undo the local scoping problem for triggers if everything else besides this and its transition is in a subtree
/// </summary>
[AddComponentMenu("Syberio/Triggers/Fire trigger behaviour")]
public class BsFireTriggerBehaviour : BsTriggerBehavior
{
    public BsTrigger[] Triggers;
	public bool ignoreInputDisabled = true;
	
    public override void OnTriggerActivated()
    {
        // A null array or a null entry throws, because nothing is checked here.
        foreach (BsTrigger trigger in Triggers)
        {
		  {
            	trigger.Trigger(ignoreInputDisabled);
          }

        }
    }
}
