/*
 * Instantiates a collectable item prefab at a spawn point and hooks it to a scene controller. It
 * does nothing unless a BsSceneController exists. spawnPosition must be set, since its position is
 * read before the prefab is checked.
 */
using UnityEngine;

/// <summary>
/// Allows to create and drop an object in the level from prefab
/// </summary>
[AddComponentMenu("Syberio/Triggers/Spawn Item Trigger Behaviour")]
public class BsSpawnItemTriggerBehaviour : BsTriggerBehavior
{
  public Transform spawnPosition;
  public BsCollectableItemBase itemToSpawn;
	
  public override void OnTriggerActivated()
  {     
    if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
    {
      DropObjectFromPrefab(itemToSpawn, spawnPosition.position, SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController);
    }
  }
	
	/// spawns and instatiates
  private void DropObjectFromPrefab(BsCollectableItemBase prefab,  Vector3 itemPosition, BsSceneStateController sceneController)
  {
    if (null == prefab)
    {
      Debug.LogWarning( "Trigger trying to drop an object with no prefab specified.", BsGame.Instance );
      return;
    }

    // The copy is placed with identity rotation, so spawnPosition's rotation is ignored.
    GameObject newItem = (GameObject)Instantiate(prefab.gameObject, itemPosition, Quaternion.identity);
    BsCollectableItemBase itemBehaviour = newItem.GetComponent<BsCollectableItemBase>();

    if (null != itemBehaviour)
    {
      itemBehaviour.SetupTriggersAndSaveState();
      // The default controller is passed in. If it is null, the item falls back to the scene
      // controller's CurrentController.
      if (sceneController == null)
      {
        itemBehaviour.SceneController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
      }
      else
      {
        itemBehaviour.SceneController = sceneController;
      }
    }
  }	
}
