using UnityEngine;

/// <summary>
/// Fires NormalTrigger when activated.
/// DemoTrigger holds the trigger meant for demo mode.
/// </summary>
public class BsDemoTrigger : BsTriggerBehavior {
  
  public BsTrigger DemoTrigger;
  public BsTrigger NormalTrigger;
  public bool ignoreInputDisabled = true;
	
  /// <summary>
  /// DemoTrigger is never fired here. NormalTrigger must be assigned, or this throws.
  /// </summary>
  public override void OnTriggerActivated() {
	NormalTrigger.Trigger(ignoreInputDisabled);
  }
}
