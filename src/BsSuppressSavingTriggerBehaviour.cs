using UnityEngine;

//
// This trigger behavior basically just allows one to conditionally toggle
// off the saving to disk mechanism to avoid problems when performing profiling
// sessions on our team.
//
[AddComponentMenu("Syberio/Triggers/Suppress Saving Behavior")]
public class BsSuppressSavingTriggerBehaviour : BsTriggerBehavior
{
	
  public SyberioUtils.BoolFlagChangeMode Suppress;
  public bool DeleteSaveData = false;

  public override void OnTriggerActivated()
  {
    if ( SyberioExplicitSingletonComponent< SyberioGame > .InstanceExists )
    {
      BsGame.Instance.SuppressSave = SyberioUtils.SetBool(BsGame.Instance.SuppressSave, Suppress);
	  // Save data is deleted only when saves are not meant to survive between sessions.
	  if( DeleteSaveData == true && BsGame.Instance.noSavesBetweenSessions == true)
	  {
        // Pending writes must finish first, or they could recreate save files after the delete.
        BsGame.Instance.AsyncDiskQueue.WaitForTasks(); // we need to wait for pending disk operations to finish
        SyberioUtils.DeleteSaveData();
	  }

    }
  }
}
