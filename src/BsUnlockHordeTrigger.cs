using UnityEngine;

//Unlocks Horde Mode after this point in story

public class BsUnlockHordeTrigger : BsTriggerBehavior
{	
	/// <summary>
	/// Does nothing without player stats.
	/// </summary>
	public override void OnTriggerActivated()
	{
		if( SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
		{
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockArena();
		}
	}
}
