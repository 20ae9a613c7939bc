using UnityEngine;

//
//
// PlayerEquipmentReplicator
// This class exists for easier access to replicate the player's current equipment.
// It's needed to replicate the equipment in the hangar scene or in the character-select
// previews. The PlayerEquipmentReplicator automatically replicates the PlayerController's
// equipment once it's been initialized.
//
//
public class PlayerEquipmentReplicator : EquipmentReplicator {
	
	public virtual void Start()
    {
        // Start does nothing when no player exists; Update keeps retrying SetActor until one
        // appears.
        if( !PlayerController.InstanceExists )
            return;
        
        SetActor( PlayerController.Instance );
    }

    /// <summary>
    /// Polling here lets the preview pick up a player that is created after this object starts.
    /// </summary>
    public override void Update()
    {
        if (null == replicatedActor && PlayerController.InstanceExists)
        {
            SetActor(PlayerController.Instance);
        }

        base.Update();
    }
}
