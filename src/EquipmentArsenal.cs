using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds all the equipment that the character can use, represents inventory.
/// </summary>
public class EquipmentArsenal : MonoBehaviour
{
    public EquipmentItem[] equipmentItems;

    private Dictionary<BsEquipmentItems, EquipmentItem> equipmentItemDict;

	/// <summary>
	/// Returns a lookup-dictionary of type BsEquipmentItems.  Builds it in memory (expensive the
	/// first time).  Also caches the EquipmentItemData in the individual equipmentItems so that
	/// they can be retrieved after this is built from the EquipmentItem object itself.
	/// </summary>
	public Dictionary<BsEquipmentItems, EquipmentItem> Items
    {
        get
        {
            // build equipmentItemDict lazy, after objects have had a chance to call Awake
            // (Awake is called when making a new object with Instantiate, not "new".)
			if (equipmentItemDict == null) {
				// Returns null without caching while the CMS client is Invalid, so a later call
				// can still build the table; callers must handle null.
				if (SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.CurrentState == SyberioCMSClient.State.Invalid)
				{
					return null;
				}
				equipmentItemDict = new Dictionary<BsEquipmentItems, EquipmentItem>();
				EquipmentItemData equipmentItemData;
				foreach (EquipmentItem eItem in equipmentItems) {
					// Items missing from the loaded equipment table are logged and left out, so
					// Items can hold fewer entries than equipmentItems.
					if (!BsGame.Instance.EquipmentInfo.EquipmentItemDict.TryGetValue(eItem.EquipmentType, out equipmentItemData)) {
						Debug.LogError("Equipment arsenal has an item with no associated game equipment info: \""+eItem.EquipmentType+"\"");
					} else {
						eItem.ItemData = equipmentItemData;
						// Add throws if two arsenal entries share an EquipmentType.
						equipmentItemDict.Add(eItem.EquipmentType, eItem);
					}
				}
			}
            return equipmentItemDict;
		}
	}

	/// <summary>
	/// Gives one entry per slot that has at least one valid item, every value starting as None,
	/// i.e. nothing equipped.
	/// </summary>
	public SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> GenerateSlotDictionary() {
		if (Items == null) {
			return null;
		}
		SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems> d =
			new SyberioSerializableDictionary<BsEquipmentSlots, BsEquipmentItems>();
		foreach (EquipmentItem item in Items.Values) {
			if (item.ItemData == null || !item.ItemData.IsValid) {
				continue;
			}
			BsEquipmentSlots slot = item.ItemData.Slot;
			if (!d.ContainsKey(slot)) {
				d.Add(slot, BsEquipmentItems.None);
			}
		}
		
		return d;
	}
	
	public bool HasItem(BsEquipmentItems eType) {
		return Items == null ? false : Items.ContainsKey(eType);
	}
	
	public bool EquipItem(BsEquipmentItems eType, ActorController ctrl) {
		EquipmentItem eItem;
		
        // The arsenal keeps prefabs; a fresh instance is made below, so the stored item itself is
        // never mounted.
        if (Items == null || !Items.TryGetValue(eType, out eItem) || eItem == null ||
			eItem.ItemData == null) {
            return false;
		}
		
		if (!ctrl.CanEquip(eItem.ItemData))
		{
			return false;
		}

		GameObject eObject = eItem.GetInstance();
		if (eObject == null) {
			return false;
		}
		
		EquipmentItem equipment = eObject.GetComponent<EquipmentItem>();
		if (equipment == null) {
			return false;
		}

		// The new weapon is deactivated to match an inactive owner, so it does not show or run on
		// a hidden character.
		if (!ctrl.gameObject.active)
		{
			equipment.gameObject.SetActiveRecursively(false);
		}

		// Equip runs before OnEquip, so the controller is notified only after the item is mounted.
		equipment.Equip(ctrl);
		ctrl.OnEquip(equipment);
		
		return true;
	}
}
