/*
 * Base behaviour for equippable gear. GetInstance clones the item, and then either Equip attaches
 * it with no target transforms, or Replicate turns a slot's placeholders into their parent
 * transforms and mounts on those. Mount and Unequip add and remove shadow casters.
 */
using UnityEngine;

public abstract class EquipmentItem : MonoBehaviour
{
    #region Editor-Defined Fields
    public BsEquipmentItems EquipmentType = BsEquipmentItems.Count;
	
	public ShadowCasterAdder shadowCasterAdder;
    #endregion

	[HideInInspector]
	public EquipmentItemData ItemData;
	
    /// <summary>
    /// Mount sets this and nothing here clears it, so Equip calls Mount at most once per instance.
    /// </summary>
    private bool isMounted = false;

	public virtual GameObject GetInstance()
    {
        return Instantiate(gameObject) as GameObject;
    }

    public virtual bool Equip(ActorController ctrl)
    {
        if (!isMounted)
        {
            Mount(null, true);
        }

        return true;
    }

    public virtual void Mount(Transform[] transforms, bool castShadows = true)
    {
        // Shadow casters are added by hand only when shadows are wanted and the adder does not add
        // them on its own.
        if (castShadows && null != shadowCasterAdder && !shadowCasterAdder.AutoAdd)
        {
            shadowCasterAdder.AddShadowCasters();
        }
        
        isMounted = true;
    }

    public virtual bool Unequip(ActorController ctrl)
    {
        if (null != shadowCasterAdder)
        {
            shadowCasterAdder.RemoveShadowCasters();
        }

        return true;
    }

    public virtual void Replicate(ref EquipmentReplicator.ReplicatedSlot replicate, bool castShadows)
    {
		Transform[] transforms = null;
		if (replicate.placeholders != null)
		{
			transforms = new Transform[replicate.placeholders.Length];
			for (int i = 0; i < transforms.Length; i++)
			{
				transforms[i] = replicate.placeholders[i].parent;
			}
		}

        Mount(transforms, castShadows);
    }
	
	public virtual void Awake()
	{
		shadowCasterAdder = GetComponent<ShadowCasterAdder>();
	}
}
