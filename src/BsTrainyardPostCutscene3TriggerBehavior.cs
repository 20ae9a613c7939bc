/*
 * Fades the screen in from black, then places a pooled corrupted enemy in front of the player,
 * facing them, and plays a death animation before releasing it. Only the fade happens unless both
 * a player and an enemy pool exist.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class BsTrainyardPostCutscene3TriggerBehavior : BsTriggerBehavior
{
	private EnemyPool enemyPool;
	public float playerForwardOffset = 2.5F;
	
	public override void OnTriggerActivated()
	{
		BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
		fadeScript.FadeFromBlack(1.0F, true);
			
		enemyPool = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool;
		
		if(PlayerController.InstanceExists && enemyPool != null)
		{
			// The pool is fetched again through the scene-controller singleton, and the enemy is
			// looked up by the name "CorruptedDelayedRelease".
			EnemyController corrupted = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.GetEnemyInstance("CorruptedDelayedRelease");
			CorruptedAI corruptedAI = corrupted.CurrentAI as CorruptedAI;
			
			// Example: a player at the origin facing +Z with an offset of 2.5 gives a spawn point
			// of (0, 0, 2.5).
			Vector3 spawnPosition = PlayerController.Instance.transform.position +
									PlayerController.Instance.transform.forward * playerForwardOffset;
			corruptedAI.gameObject.transform.position = spawnPosition;
			// Adding 180 degrees of yaw to the player's rotation turns the enemy back toward the
			// player.
			corruptedAI.gameObject.transform.eulerAngles = PlayerController.Instance.transform.eulerAngles +
															new Vector3(0, 180, 0);
			
			AnimationBlender[] animations = corruptedAI.gameObject.GetComponentsInChildren<AnimationBlender>();
			foreach(AnimationBlender anim in animations)
			{
				// Every AnimationBlender in the enemy's hierarchy is given the same "DY" clip with
				// the same arguments.
				anim.Play("DY", 1.0F, 1.067F, 0.0F, false);
			}
			
			// The flag is set before PostDeathRelease is called, so that call already sees it.
			corruptedAI.playDelayedDeathOnStart = true;
			corruptedAI.PostDeathRelease();
		}
	}
}
