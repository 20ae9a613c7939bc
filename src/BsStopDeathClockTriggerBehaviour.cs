using UnityEngine;

/// <summary>
/// State logic that stops the Gated Town countdown timer.
/// </summary>
[AddComponentMenu("Syberio/Triggers/Stop Death Clock Controller Behavior")]
public class BsStopDeathClockTriggerBehaviour : BsTriggerBehavior
{
    public override void OnTriggerActivated()
    {
        if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
        {
            return;
        }

        // Without player stats there is no clock to stop.
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StopDeathClock();

    }
}
