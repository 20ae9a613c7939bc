using UnityEngine;

/// <summary>
/// Explicit triggered event to activate the first combat tutorial check
/// </summary>
[AddComponentMenu("Syberio/Triggers/Store Tutorial Trigger Behaviour")]
public class BsStoreTutorialTriggerBehaviour : BsTriggerBehavior
{
  public override void OnTriggerActivated()
  {
    if (SyberioExplicitSingletonComponent< BSPlayerStats > .InstanceExists)
    {
      // This flag in the tutorial state is what the store tutorial checks for.
      SyberioExplicitSingletonComponent< BSPlayerStats > .Instance.TutorialState.StoreTutorialExplicitTrigger = true;
    }
  }
}
