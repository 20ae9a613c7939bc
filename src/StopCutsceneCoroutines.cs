/*
 * Finds named objects once at Start. When this component is disabled, it stops the player HUD's
 * coroutines and deactivates each object it found.
 */
using UnityEngine;

/// <summary>
/// If a cutscene was playing and is skipped, this stops various coroutines
/// that may be running in scripts
/// </summary>
public class StopCutsceneCoroutines : MonoBehaviour
{
    public string[] ObjectsToDisable;
    public string PlayerHUDName;

    GameObject[] disableObjects;
    GameObject playerHUD;

	void Start()
	{
	    playerHUD = GameObject.Find(PlayerHUDName);
        disableObjects = new GameObject[ObjectsToDisable.Length];
        
	    for (int i = 0; i < ObjectsToDisable.Length; i++)
        {
            // GameObject.Find returns only active objects, so an entry stays null if its name had
            // no active match at Start; OnDisable skips those entries.
            disableObjects[i] = GameObject.Find(ObjectsToDisable[i]);
        }
	}

    void OnDisable()
    {
        // Nothing happens if the HUD object was not found, and that includes the object list.
        if (playerHUD != null && disableObjects != null)
        {
            BsHUDPlayer hud = playerHUD.GetComponent<BsHUDPlayer>();
            if (null != hud)
            {
                Debug.Log("Stop coroutines called");
                hud.StopCoroutines();
            }

		    for (int i = 0; i < disableObjects.Length; i++)
            {
                if (null != disableObjects[i])
                {
                    disableObjects[i].SetActiveRecursively(false);
                }
            }
        }
    }
}
