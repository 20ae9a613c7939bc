/*
 * Calls the method named functionToCall on scriptToCall through Invoke with zero delay when the
 * trigger fires, provided both are set.
 */
using UnityEngine;

[AddComponentMenu ("Syberio/Triggers/Call Function Behavior")]
public class BsCallFunctionTriggerBehavior : BsTriggerBehavior 
{
    public MonoBehaviour scriptToCall;
    public string functionToCall;
	
    public override void OnTriggerActivated()
    {
        if ( null != scriptToCall && false == string.IsNullOrEmpty( functionToCall ) )
        {
            scriptToCall.Invoke(functionToCall, 0);
        }
    }
}
