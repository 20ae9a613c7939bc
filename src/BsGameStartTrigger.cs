/// <summary>
/// Behavior specific to start a new campaign or to resume one
/// </summary>
public class BsGameStartTrigger : BsTriggerBehavior
{
    public BsTrigger[] TriggersToFireOnNewGame;
    public BsTrigger[] TriggersToFireOnReplay;
    public override void OnTriggerActivated()
    {
      // A player counts as returning when BSPlayerStats exists and either some Easy chapter beyond
      // None is unlocked or the chosen difficulty is not Easy. Otherwise, including when no stats
      // object exists, the new-game list fires.
      if (SyberioExplicitSingletonComponent< BSPlayerStats > .InstanceExists &&
          ( SyberioExplicitSingletonComponent< BSPlayerStats > .Instance.GetHighestUnlockedChapterForDifficulty(BsDifficulties.Easy) > BsChapters.None ||
			SyberioExplicitSingletonComponent< BSPlayerStats > .Instance.Difficulty != BsDifficulties.Easy ) )
            {
                 // Each list is fired in array order, with false passed to every trigger.
                 foreach (BsTrigger trigger in TriggersToFireOnReplay)
                 {
                   trigger.Trigger(false);
                 }
            }
           else 
            {
                 foreach (BsTrigger trigger in TriggersToFireOnNewGame)
                  {
                    trigger.Trigger(false);
                  }
            }
    }
}
