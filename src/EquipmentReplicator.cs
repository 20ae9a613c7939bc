using UnityEngine;
using System.Collections.Generic;

//
// EquipmentReplication
//
// This class is used to replicate a portion of the equipment that an
// ActorController is using. In the Update() method it waits for the
// ActorController to initialize its own equipmentArsenal, and then it 
// replicates the actor's own items based on the provided slot data.
//
public class EquipmentReplicator : MonoBehaviour 
{
    //
    // SlotPlaceholders
    // Stores parent's placeholder and its stuff
    //
    [System.Serializable]
    public class SlotPlaceholder
    {
        public Transform                        parent;
        public GameObject                       placeholder;
    }

    //
    // ReplicatedSlot
    // Mounting position for item. will leave empty while item is being instantiated
    //
    [System.Serializable]
    public class ReplicatedSlot
    {
        public BsEquipmentSlots         slot;
		public SlotPlaceholder[]        placeholders;
    }

    public ReplicatedSlot[]             replicatedSlots;
    protected ActorController           replicatedActor;
    protected ActorController           hostedActor;

    // wait until the child is done initializing to get a reference
    protected bool initialized = false;

    public bool castShadows = true;

    public virtual void Awake()
    {
        // Try to find an actor controller here. Our instantiated object
        // may not have one.
        hostedActor = GetComponentInChildren<ActorController>();
    }

    // Update to poll and see if the ActorController has created its
    // arsenal yet. And then to initialize the equipment if it has.
    public virtual void Update()
    {
        // Update polls because the actor may create its arsenal after SetActor ran; initialized
        // stops it repeating once it succeeds.
        if (replicatedActor != null && replicatedActor.equipmentArsenal != null && !initialized)
        {
            InitializeEquipment();
        }
    }

    public virtual void OnDestroy()
    {
        if (replicatedActor != null)
        {
            replicatedActor.OnEquipmentChanged -= OnEquipmentChanged;
        }
    }

    public virtual void SetActor(ActorController ctrl)
    {
        // Reset so a new actor gets its equipment copied again, and the old actor's event is
        // dropped so its changes stop reaching this copy.
        initialized = false;

        if (null != replicatedActor)
        {
            replicatedActor.OnEquipmentChanged -= OnEquipmentChanged;
        }

        replicatedActor = ctrl;

        if (null == replicatedActor)
        {
            return;
        }

        InitializeEquipment();
    }
    

    public virtual void InitializeEquipment()
    {
        if (null == replicatedActor)
        {
            return;
        }

        EquipmentArsenal arsenal = replicatedActor.equipmentArsenal;
        if (null == arsenal) {
            return;
        }

        if (!replicatedActor.IsArsenalInitialized)
        {
            // One attempt to build the arsenal now; if it still isn't ready, Update retries next
            // frame.
            replicatedActor.UpdateArsenal();
        }

        if (!replicatedActor.IsArsenalInitialized)
        {
            return;
        }
        
        Dictionary<BsEquipmentSlots, BsEquipmentItems> hostedSlotList = replicatedActor.GetEquippedItems();
        foreach( KeyValuePair<BsEquipmentSlots,BsEquipmentItems> pair in hostedSlotList )
        {
            EquipmentItem item;
			if (arsenal.Items.TryGetValue(pair.Value, out item)) {
				OnEquipmentChanged(item);
            }
        }
        
        // Subscribing only after the current items are copied keeps this from running twice during
        // setup; it returns early before this line on failure, so no handler leaks.
        replicatedActor.OnEquipmentChanged += OnEquipmentChanged;
        initialized = true;
    }

    public virtual void OnEquipmentChanged(EquipmentItem newItem)
    {
		if (newItem.ItemData == null) { 
			return;
		}
		BsEquipmentSlots slot = newItem.ItemData.Slot;
		
		ReplicatedSlot repSlot = null;
		
		// The first slot entry matching the item's slot wins; items whose slot is not listed are
		// ignored.
		for( int i = 0; i < replicatedSlots.Length; i++ )
		{
            if( replicatedSlots[i].slot == slot )
            {
				repSlot = replicatedSlots[i];
                break;
            }
        }
		
		if (repSlot == null) {
			return;
		}

		EquipmentItem equipment = newItem.GetInstance().GetComponent<EquipmentItem>();

		// Matches the preview's active state, as EquipmentArsenal.EquipItem does for the actor.
		if (!gameObject.active)
		{
			equipment.gameObject.SetActiveRecursively(false);
		}

		equipment.Replicate(ref repSlot, castShadows);
		
		// if we have a parent actor then save the current instance
		if (hostedActor != null) {
			// Only a Gunblade sets the hosted actor's Weapon and MuzzlePoints; other items just go
			// through OnEquip.
			Gunblade gb = equipment as Gunblade;
			if (gb is Gunblade) {
				hostedActor.Weapon = gb.gameObject;
				hostedActor.MuzzlePoints = gb.MuzzlePoints;
			}
			hostedActor.OnEquip(equipment);
		}
	}
}
