using System;
using System.Collections.Generic;
using System.Linq;

#region Equipment System Helpers

/// <summary>
/// EquipmentItemData 
///		This class stores data related to each equipment item, identifying it and placing it into its equipment
///		class and slot and connecting class and slot data.
/// </summary>
[Serializable]
public class EquipmentItemData
{
	/// <summary>
	/// Initialized flag is set to true as part of the loading process (EquipmentData.BuildLookups).
	/// </summary>
	public bool Initialized;
	/// <summary>
	/// Here so we can easily move from an EquipmentItemData object to its parent class.
	/// </summary>
	public EquipmentClassData ClassData;
	/// <summary>
	/// Quick reference to the corresponding game equipment item, if any.
	/// </summary>
	public BsEquipmentItems Item;
	/// <summary>
	/// Also used for display and debugging, and for linking to the corresponding equipment item.
	/// </summary>
	public string Name;

	/// <summary>
	/// ClassData.Class is used to link the class dictionaries between equipment items, classes, and slots.
	/// </summary>
	public BsEquipmentClasses Class = BsEquipmentClasses.Unknown;
	/// <summary>
	/// Used for display, linking to classes, and setting up slot-based lookup dictionary.
	/// </summary>
	public BsEquipmentSlots Slot = BsEquipmentSlots.Unknown;

	/// <summary>
	/// True only after BuildLookups has linked this item and its class back to the slot and the
	/// class and slot both match those links; an item whose class or slot was dropped as a
	/// duplicate stays false.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return 	Initialized && 
					Class != BsEquipmentClasses.Unknown &&
					Slot != BsEquipmentSlots.Unknown &&
					ClassData != null &&
					ClassData.Class == Class &&
					ClassData.SlotData != null &&
					ClassData.SlotData.Slot == Slot;
		}
	}

	public bool IsItem
	{
		get
		{
			// A valid entry can still carry BsEquipmentItems.None, so callers wanting a real item
			// check this instead of IsValid.
			return IsValid && Item != BsEquipmentItems.None;
		}
	}
}

/// <summary>
/// EquipmentClassData 
///		This equipment item contains item data for individual objects (from EquipmentItemData)
/// </summary>
[Serializable]
public class EquipmentClassData
{
	/// <summary>
	/// Set by BuildLookups, not by the serialized data; null until loading links the class to its
	/// slot.
	/// </summary>
	public EquipmentSlotData SlotData;
	public BsEquipmentClasses Class;
	public string Name;
	public EquipmentItemData[] Items;
	/// <summary>
	/// Slot is computed during the load process and stored here to make lookups easier via the slot
	/// dictionary.
	/// </summary>
	public BsEquipmentSlots Slot = BsEquipmentSlots.Unknown;
}

/// <summary>
/// EquipmentSlotData 
///		This equipment item contains class data for individual objects (from EquipmentClassData)
/// </summary>
[Serializable]
public class EquipmentSlotData
{
	public BsEquipmentSlots Slot;
	public string Name;
	public EquipmentClassData[] Classes;
}

/// <summary>
/// EquipmentData 
///		Root container class for equipment stats in Blade Symphony.  This class has an array of slots, allowing
///		easy serialization.  See EquipmentSlotData for the next level down in the hierarchical structure.
/// </summary>
public class EquipmentData
{
	/// <summary>
	/// This is where all the data is serializated and deserialized, allowing substructures to eventually be
	/// referenced by the dictionaries.
	/// </summary>
	public EquipmentSlotData[] EquipmentSlots;

	/// <summary>
	/// For ease of lookup, I'm creating convenience dictionaries for looking up slots, classes, and items
	/// without having to do all the browsing via the serialized hierarchy each time.
	/// </summary>
	public Dictionary<BsEquipmentSlots, EquipmentSlotData> EquipmentSlotDict =
		new Dictionary<BsEquipmentSlots, EquipmentSlotData>();
	public Dictionary<BsEquipmentClasses, EquipmentClassData> EquipmentClassDict =
		new Dictionary<BsEquipmentClasses, EquipmentClassData>();
	public Dictionary<BsEquipmentItems, EquipmentItemData> EquipmentItemDict =
		new Dictionary<BsEquipmentItems, EquipmentItemData>();

	/// <summary>
	/// Lookups are built right after deserializing, so every instance returned here already has its
	/// dictionaries filled and its duplicates removed.
	/// </summary>
	public static EquipmentData DeserializeFromStream(System.IO.Stream stream) {
		EquipmentData info = SyberioUtils.DeserializeObjectFromStream<EquipmentData>(stream, SyberioUtils.IOSettings.Json);
		info.BuildLookups();
		return info;
	}

	/// <summary>
	/// Build the dictionaries per the equipment info.
	/// 
	/// This function also sets up all the class and slot connections and detects any configuration errors.
	///
	/// The lookup build should proceed class lists within slots, items within classes, and in general,
	/// anything that needs lookup should induce a lookup buildout based on the substructures.
	/// </summary>
	private void BuildLookups()
	{
		// Clearing first lets the method run again on the same object without Add throwing on keys
		// already present.
		EquipmentSlotDict.Clear();
		EquipmentClassDict.Clear();
		EquipmentItemDict.Clear();
		
		List<EquipmentSlotData> UsedSlots = new List<EquipmentSlotData>();
		List<EquipmentClassData> UsedClasses = new List<EquipmentClassData>();
		List<EquipmentItemData> UsedItems = new List<EquipmentItemData>();
		
		///////////////////////////////////////////////////////////////////////
		// Loop through the slot declarations, adding each slot to the slot
		// dictionary and creating a list of used slots
		// Then proceed down the memory structure initializing the class
		// dictionaries in EquipmentData, and linking the parent structures and
		// sub structures to each other, and resolving the lookups into the
		// convenience array structures we'll be using in the game.
		foreach (EquipmentSlotData slot in EquipmentSlots)
		{
			// Only the first slot with a given enum is kept; later duplicates are skipped along
			// with all their classes and items.
			if (!EquipmentSlotDict.ContainsKey(slot.Slot)) {
				UsedSlots.Add(slot);
				EquipmentSlotDict.Add(slot.Slot, slot);
				
				// The lists are reused per slot and per class, so each must be cleared before its
				// loop and copied out with ToArray before the next reuse.
				UsedClasses.Clear();
				foreach (EquipmentClassData class_ in slot.Classes)
				{
					// Class enums are unique across all slots, so a class listed under a second
					// slot is dropped there.
					if (!EquipmentClassDict.ContainsKey(class_.Class)) {
						UsedClasses.Add(class_);
						// Link the class back to its parent slot.
						class_.SlotData = slot;
						// Move the class so that Slot can be used later.
						class_.Slot = slot.Slot;
						// Add the class to the class dictionary.
						EquipmentClassDict.Add(class_.Class, class_);
						
						UsedItems.Clear();
						foreach (EquipmentItemData item in class_.Items)
						{
							// Item enums are unique across the whole table; a repeated item keeps
							// only its first class and slot.
							if (!EquipmentItemDict.ContainsKey(item.Item)) {
								UsedItems.Add(item);
								// Link the item back to its parent class.
								item.ClassData = class_;
								// Move the class so that Class and Slot can be used later.
								item.Class = class_.Class;
								// Slot is taken from the enclosing slot, not from the class, so
								// items always agree with where their class was placed.
								item.Slot = slot.Slot;
								// Setting Initialized last means IsValid turns true only for items
								// that made it into the dictionary.
								item.Initialized = true;
								// Add the item to the item dictionary.
								EquipmentItemDict.Add(item.Item, item);
							}
						}
						
						// Replace the class items with the known good item list
						// with each enum represented once.
						class_.Items = UsedItems.ToArray();
					}
				}

				// Replace the slot classes with the known good class list
				// with each enum represented once.
				slot.Classes = UsedClasses.ToArray();
			}
		}

		// Replace the slots array with the known good slot list with each enum
		// represented once.
		EquipmentSlots = UsedSlots.ToArray();
	}

}

/// <summary>
/// EquipmentSerializableData
/// </summary>
[Serializable]
public class EquipmentSerializableData
{
	public BsEquipmentItems Type;
	public bool Unlocked;
	public bool Owned;

	public EquipmentSerializableData() {}
	public EquipmentSerializableData( BsEquipmentItems type )
	{
		Type = type;
	}
	public void CopyTo( EquipmentSerializableData other )
	{
		other.Type = Type;
		other.Unlocked = Unlocked;
		other.Owned = Owned;
	}
	public EquipmentSerializableData Clone()
	{
		// Copies every field, giving a new object with the same Type, Unlocked and Owned.
		EquipmentSerializableData other = new EquipmentSerializableData( Type );
		other.Unlocked = Unlocked;
		other.Owned = Owned;
		return other;
	}
}

#endregion
