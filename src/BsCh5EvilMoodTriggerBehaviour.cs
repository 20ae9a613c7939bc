using UnityEngine;

/// <summary>
/// Starts the Evil Mood in chapter 5 acccording to the current timer state
/// </summary>
[AddComponentMenu( "Syberio/Triggers/Ch 5 Evil Mood Trigger" )]
public class BsCh5EvilMoodTriggerBehaviour : BsTriggerBehavior
{
    /// <summary>
    /// Without an evil mood controller in the scene this trigger does nothing, so the player stats
    /// are never read.
    /// </summary>
    public override void OnTriggerActivated()
    {
        if ( ! SyberioExplicitSingletonComponent< BsEvilMoodController > .InstanceExists )
        {
            return;
        }

        const float DEFAULT_START_VALUE = .5f;
        const float FULL_EVIL_TIME_PERCENT = .8f; // the total amount of time to spend on full evil state
        
       if ( SyberioExplicitSingletonComponent<  BSPlayerStats > .Instance.DeathClockTicking == false )
        {
            // With no clock running, the mood holds steady at the default value and never ramps.
            SyberioExplicitSingletonComponent< BsEvilMoodController > .Instance.StartEvilMood(   BsEvilMoodController.MoodType.Global, 0			// start at time 0
                                                                                            ,DEFAULT_START_VALUE, DEFAULT_START_VALUE	// start and end at some percent of evil
                                                                                            ,BsEvilMoodController.UpdateMethod.Linear   // linear change from start to end
                                                                                            );
        }
        else
        {       
            float ch5deathClockTime = BsGame.Instance.GameplaySettings.GetDifficultySettings().Chapter5DeathClockTime;
            float fullEvilTime = ch5deathClockTime * FULL_EVIL_TIME_PERCENT;
            float remainingTime = SyberioExplicitSingletonComponent< BSPlayerStats > .Instance.DeathClockTime;
            // Example with a 100 s clock: the last 80 s ramp to full evil, so 50 s left gives
            // startTime 30 and 90 s left gives startTime 70, clamped up to 0 if negative.
            float startTime = Mathf.Max( 0, remainingTime - (ch5deathClockTime - fullEvilTime) );
            // With a 100 s clock and 50 s left, startTime 30 of 80 gives 0.625 completed and a
            // start amount of 0.8125. A zero clock time would divide by zero here.
            float percentCompleted = 1 - (startTime) / fullEvilTime;
            // Maps the fraction completed onto the range from the default value up to 1, so 0
            // gives 0.5 and 1 gives full evil.
            float startAmount = DEFAULT_START_VALUE + percentCompleted * ( 1-DEFAULT_START_VALUE );

            SyberioExplicitSingletonComponent< BsEvilMoodController > .Instance.StartEvilMood(   BsEvilMoodController.MoodType.Global, startTime			// start at my current time
                                                                                            ,startAmount,    1f							// start value & end value
                                                                                            ,BsEvilMoodController.UpdateMethod.Linear   // linear change from start to end
                                                                                            );
        }
    }
}
