using UnityEngine;

/// <summary>
/// Ends the current chapter and moves on to the given chapter
/// </summary>
[AddComponentMenu("Syberio/Triggers/Change Chapter Behaviour")]
public class BsChangeChapterTriggerBehavior : BsTriggerBehavior {
  public BsChapters newChapter;
  
  void Start()
  {
  }
  
  /// <summary>
  /// The chapter being left is read from the player stats, so they must exist when this fires.
  /// </summary>
  public override void OnTriggerActivated() {
    BsGame.Instance.EndChapter(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentScene, newChapter, false, false, null, true);
  }

}
