using UnityEngine;

/// <summary>
/// State logic that kickoff the Gated Town countdown timer,
/// as triggered after player has picked up the pickup powerup
/// from Loi.
/// </summary>
[AddComponentMenu("Syberio/Triggers/Start Death Clock Controller Behavior")]
public class BsStartDeathClockTriggerBehaviour : BsTriggerBehavior
{
    public float deathClockTimeRemaining = 10f;
    public override void OnTriggerActivated()
    {
        if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
        {
            return;
        }
		
        // The clock length always comes from the chapter 5 difficulty setting.
        // deathClockTimeRemaining is not used.
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.StartDeathClock(BsGame.Instance.GameplaySettings.GetDifficultySettings().Chapter5DeathClockTime);
		
    }
}
