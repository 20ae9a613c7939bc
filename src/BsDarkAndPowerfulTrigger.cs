using UnityEngine;
/// <summary>
/// Changes the player's full power flag and resets the player's moves
/// </summary>
/// 
[AddComponentMenu("Syberio/Triggers/Drain Player Trigger Behaviour")]
public class BsDarkAndPowerfulTrigger : BsTriggerBehavior {
  
  public SyberioUtils.BoolFlagChangeMode FullPower;
	
  public override void OnTriggerActivated() {
    if (	SyberioExplicitSingletonComponent< BSPlayerStats > .InstanceExists ) {
      // SetBool combines the current flag with the chosen change mode, so one trigger can set,
      // clear or toggle full power.
      SyberioExplicitSingletonComponent< BSPlayerStats > .Instance .FullPower = SyberioUtils.SetBool(SyberioExplicitSingletonComponent< BSPlayerStats > .Instance .FullPower, FullPower);
	  
	  
	  // Moves are reset after the flag changes, so the player can pick up the new power state.
	  if (PlayerController.InstanceExists)
	  {
		PlayerController.Instance.ResetMoves();
	  }
	} // exists check
	
  } // trigger func
}
