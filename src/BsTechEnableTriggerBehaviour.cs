/*
 * Changes the player's techniques-enabled flag when triggered, applying the configured
 * BoolFlagChangeMode to its current value. Nothing happens when no BSPlayerStats exists.
 */
using UnityEngine;
/// <summary>
/// Temporary (but testable) touch-zone for the technique (jump) ability
/// </summary>

[AddComponentMenu("Syberio/Triggers/Drain Player Trigger Behaviour")]
public class BsTechEnableTriggerBehaviour : BsTriggerBehavior {
	
  public SyberioUtils.BoolFlagChangeMode EnableTechniques;
	
  public override void OnTriggerActivated() {
    if (	SyberioExplicitSingletonComponent< BSPlayerStats > .InstanceExists ) {
      SyberioExplicitSingletonComponent< BSPlayerStats > .Instance .TechsEnabled = SyberioUtils.SetBool(SyberioExplicitSingletonComponent< BSPlayerStats > .Instance .TechsEnabled, EnableTechniques);
    }
  }
}
