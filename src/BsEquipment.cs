/// <summary>
/// Equipment items. The name is the key of an item in the player's saved equipment inventory.
/// None is a valid "empty" item for a slot; Count means "not set".
/// </summary>
public enum BsEquipmentItems
{
	None = 0,
	Sixblade,
	Soulshank,
	Clipper,
	Bucksaw,
	Caliber,

	Count,
}

/// <summary>
/// Where an item is worn. Unknown is what an item carries before the equipment data has linked it
/// to its slot.
/// </summary>
public enum BsEquipmentSlots
{
	Unknown = -1,
	RightHand = 0,
}

/// <summary>
/// The class of an item inside its slot. Unknown is what an item carries before the equipment data
/// has linked it to its class; None is a real class for items that are not weapons. Count means
/// "not set".
/// </summary>
public enum BsEquipmentClasses
{
	Unknown = -1,
	None = 0,
	Weapon,
	Gunblade,

	Count,
}
