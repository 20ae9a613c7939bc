using UnityEngine;

/// <summary>
/// Allows to set check point states for the npc pathing
/// </summary>
[AddComponentMenu("Syberio/Triggers/Activate Check Point Behavior")]
public class BsSetCheckPointActiveTriggerBehavior : BsTriggerBehavior
{
  public  BsNavigationController navController;
  public  string CheckPointName;
  public  bool   setPlayerPos;
  public  bool   checkPointActive = true;

  public override void OnTriggerActivated()
  {
    // With a nav controller assigned, the trigger still has no effect.
    if (navController != null)
    {
    }
  }
}
