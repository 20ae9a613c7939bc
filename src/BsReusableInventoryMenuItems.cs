/*
 * Keeps one preassigned visual per item type and lends it out for reuse. Start hides each visual
 * and records its scale. GetInventoryItem activates a visual and returns it. ReturnInventoryItem
 * hides the visual, reparents it under this object and restores the recorded scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class BsReusableInventoryMenuItems : MonoBehaviour
{
    [System.Serializable]
    public class InventoryMenuItem
    {
        public string Type;
        public GameObject Visual;
        public float yOffset;

        /// <summary>
        /// Recorded in Start so that ReturnInventoryItem can undo any rescaling done by the
        /// borrower.
        /// </summary>
        internal Vector3 scale;
    }

    public InventoryMenuItem[] Visuals;

    public Dictionary<string, InventoryMenuItem> visualsDict;

    public void Start()
    {
        visualsDict = new Dictionary<string, InventoryMenuItem>();

        foreach (InventoryMenuItem i in Visuals)
        {
            i.Visual.SetActiveRecursively(false);
            i.scale = i.Visual.transform.localScale;
            // When two entries share a Type, the last one wins; every Visual must be non-null.
            visualsDict[i.Type] = i;
        }
    }

    // returns the reusable object
    public InventoryMenuItem GetInventoryItem(string type)
    {
        // Only one visual exists per type, so a second request returns the same object even if it
        // is already lent out. An unknown type returns null.
        if (visualsDict.ContainsKey(type))
        {
            InventoryMenuItem menu = visualsDict[type];
            menu.Visual.SetActiveRecursively(true);
            return menu;
        }
        return null;
    }

    // returns the reusable object
    public void ReturnInventoryItem(string type)
    {
        if (visualsDict.ContainsKey(type))
        {
            InventoryMenuItem menu = visualsDict[type];
            menu.Visual.SetActiveRecursively(false);
            menu.Visual.transform.parent = this.transform;
            menu.Visual.transform.localScale = menu.scale;
        }
    }
}
