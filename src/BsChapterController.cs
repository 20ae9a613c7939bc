/*
 * The first time the player's current chapter equals Chapter, this turns one set of objects on,
 * turns another off and fires the BsTrigger on the same object, if one exists. By default this
 * only happens in a new game. The check runs in Start and every frame after that, and hasActivated
 * keeps it to a single run.
 */
using Code.Core;
using Code.Game.Core;
using UnityEngine;
//turns on/off area acts as "Controller"
[AddComponentMenu("Syberio/Scene Controllers/Chapter Controller")]
public class BsChapterController : MonoBehaviour
{
    public BsChapters Chapter;
    public GameObject[] ObjectsToActivate;
    public GameObject[] ObjectsToDeactivate;
    public bool triggerOnlyIfNewGame = true;
    private bool hasActivated = false;

    void Start()
    {
        CheckObjects();
    }
    void Update()
    {
        CheckObjects();
    }

    private void CheckObjects()
    {
        // When the game is not new and triggerOnlyIfNewGame is set, every frame returns here and
        // nothing ever activates.
        if (triggerOnlyIfNewGame && !BsGame.Instance.IsGameNewGame)
            return;

        if (BSPlayerStats.Instance.CurrentChapter == Chapter && !hasActivated)
        {
            ActivateObjects(ObjectsToActivate, true);
            ActivateObjects(ObjectsToDeactivate, false);
            var trigger = GetComponent<BsTrigger>();
            if (null != trigger)
            {
                trigger.Trigger(false);
            }
            hasActivated = true;
        }

    }
    private void ActivateObjects(GameObject[] list, bool active)
    {
        foreach (var toActivate in list)
        {
            if (null != toActivate)
            {
                // Null entries are skipped, so empty array slots are allowed.
                toActivate.SetActiveRecursively(active);
            }
        }
    }

}
