/*
 * Turns groups of objects on or off when triggered and shows chapter-specific objects only in
 * their chapter. Objects to activate are enabled with all their children, and every BsTrigger
 * beneath them, inactive ones included, is made Active and enabled. Objects to deactivate keep
 * their GameObject state, but their triggers are set Disabled and marked inactive. The chapter
 * list runs last, so for an object it shares with the first list, its result wins.
 */
using UnityEngine;

/// <summary>
/// Behaviour for a trigger to set scene level data dependent on Chapter or any other values
/// </summary>
[AddComponentMenu("Syberio/Triggers/Activate Scene Controllers")]
public class BsSetSceneControllersActive : BsTriggerBehavior
{
  public ChapterSpecficObject[] ChapterSpecificObjects;
  public GameObject[] ObjectsToActivate;
  public GameObject[] ObjectsToDeativate;
	[System.Serializable]
	public class ChapterSpecficObject
	{
	   public GameObject Item;
		// Selects the chapter that the object is supposed to be active in
	    public BsChapters Chapter;
	}
	
   public override void OnTriggerActivated()
   {
	  if(ObjectsToActivate != null)
	  {
	  	foreach (GameObject obj in ObjectsToActivate)
        {
			if( obj != null)
			{
				obj.SetActiveRecursively(true);

				BsTrigger[]	triggers = obj.GetComponentsInChildren<BsTrigger>(true);
				foreach (BsTrigger t in triggers)
				{
				 	if( t != null)
					{
					  t.TriggerState = TriggerState.Active;
						t.serializableItemSettings.isActive = true;
						t.enabled = true;
					}
				}	
			}
	    }
	  }
	  if(ObjectsToDeativate != null)
	  {
	  	foreach (GameObject obj in ObjectsToDeativate)
        {
			if( obj != null)
			{
				BsTrigger[]	triggers = obj.GetComponentsInChildren<BsTrigger>(true);
				foreach (BsTrigger t in triggers)
				{
				 	if( t != null)
					{
						t.TriggerState = TriggerState.Disabled;
						t.serializableItemSettings.isActive = false;
					}
				}	

			}
	    }
	  }
	  
	  if(null != ChapterSpecificObjects)
	  {
	  		foreach(ChapterSpecficObject item in ChapterSpecificObjects)
	  		{
			if( item != null && item.Item != null)
			{
					// BSPlayerStats is used without an existence check. Each listed object is
					// active exactly when its Chapter equals the current chapter.
					if( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter == item.Chapter)
					{
					  item.Item.SetActiveRecursively(true);
					}
					else
					{
					  item.Item.SetActiveRecursively(false);
					}
			}
	  		}
	  }
	  	
  }
}
