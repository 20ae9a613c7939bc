/*
 * Extends the inventory icon for upgrade items so that only the light at index currentLevel minus
 * one is lit. Level 2 lights index 1, and level 0 lights none.
 */
using UnityEngine;

public class BsUIAbilitiesIcon : BsUIInventoryItem
{
    public GameObject[] levelLights;

    public override void UpdateVisuals()
    {
        base.UpdateVisuals();

        StoreItemInfoUpgrade item = ItemInfo as StoreItemInfoUpgrade;
        if (item != null)
        {
            for (int i = 0; i < levelLights.Length; ++i)
            {
                levelLights[i].SetActiveRecursively(i == (item.currentLevel - 1));
            }
        }
    }
}
