using UnityEngine;

public class BsCollectableItem : BsCollectableItemBase {
	/// <summary>
	/// Inventory item this is
	/// </summary>
	public InventoryItem.InventoryItemType ItemType;
	
	/// <summary>
	/// Give the player this item to use
	/// </summary>
	/// <param name="CollectedFromWorld"></param>
	public override void CollectItem(bool CollectedFromWorld) {
		// The item is granted before the base collect runs.
		InventoryItem.Collect(ItemType);
		base.CollectItem(CollectedFromWorld);
	}
}
