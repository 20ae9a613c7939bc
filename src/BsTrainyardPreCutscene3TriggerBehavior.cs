/*
 * Hides the first pooled enemy that has CorruptedAI by deactivating its whole hierarchy when the
 * trigger fires.
 */
using UnityEngine;

public class BsTrainyardPreCutscene3TriggerBehavior : BsTriggerBehavior
{
	private EnemyPool enemyPool;
	
	public override void OnTriggerActivated()
	{
		enemyPool = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool;
		
		if(!PlayerController.InstanceExists || enemyPool == null)
			return;
		
		// Find corrupted in enemy pool
		CorruptedAI corrupted = null;
		// Only direct children of the pool's ObjectParent are searched, and the loop stops at the
		// first match.
		for(int i = 0; i < enemyPool.ObjectParent.transform.GetChildCount(); ++i)
		{
			GameObject enemy = enemyPool.ObjectParent.transform.GetChild(i).gameObject;
			corrupted = enemy.GetComponent<CorruptedAI>();
			if(corrupted != null)
				break;
		}

		// If no child has CorruptedAI, there is nothing to hide and the method returns without
		// changes.
		if(corrupted == null)
			return;
		
		corrupted.gameObject.SetActiveRecursively(false);
	}
}
