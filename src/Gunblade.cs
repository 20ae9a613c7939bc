/*
 * A gun-blade weapon. When equipped, it destroys the controller's current weapon and snaps onto
 * the holster or hand grip. When replicated, it takes over the slot's first placeholder, copying
 * its local pose and layer. It then stores itself as that placeholder, so the next replication on
 * the slot replaces it in turn.
 */
using UnityEngine;

public class Gunblade : EquipmentItem
{
    public Transform[] MuzzlePoints;

    [System.Serializable]
    public class CombatAttributes
    {
        public int baseShotCount = 4;
        public int shotDamageLevel = 0;
        public float shotDamageScale = 1.0f;
        public float shotSpeedScale = 1.0f;
        public float shotChargeTimeScale = 1.0f;
        public bool shotRifleStance = false;
        public bool coneShot = false;
        public bool doubleShot = false;

        public float bladeTrailScale = 1.0f;
        public float bladeDamageScale = 1.0f;
        public bool bladeComboScale = false;
        public bool bladeBleedEffect = false;

        public float spiritGainScale = 1.0f;
        public float techniqueDamageScale = 1.0f;
    }

    public CombatAttributes bladeAttributes;
	
    protected BsCustomSceneEvents sceneEventController;

    public override void Awake()
    {
        base.Awake();

        sceneEventController = FindObjectOfType(typeof(BsCustomSceneEvents)) as BsCustomSceneEvents;
    }
	
    public override bool Equip(ActorController ctrl)
    {
        //remove the old object we just unequipped
        if (null != ctrl.Weapon)
        {
            // The old weapon's own Unequip runs before its GameObject is destroyed, so its shadow
            // casters are removed first.
            EquipmentItem item = ctrl.Weapon.GetComponent<EquipmentItem>();

            if (null != item)
                item.Unequip(ctrl);

            Destroy(ctrl.Weapon);
        }

        ctrl.Weapon = gameObject;
        ctrl.MuzzlePoints = MuzzlePoints;

        Transform[] grips = new Transform[1];

        if (ctrl.isWeaponHolstered)
        {
            grips[0] = ctrl.WeaponHolstedPos;
        }
        else
        {
            grips[0] = ctrl.WeaponUnholstedPos;
        }

        // Mounting here sets the mounted flag, so base.Equip below skips its own Mount(null, ...).
        // This override could not take that call, because it reads transforms[0].
        Mount(grips);

        return base.Equip(ctrl);
    }

    public override void Mount(Transform[] transforms, bool castShadows = true)
    {
        // Needs at least one transform: the item takes the first one's world pose and then becomes
        // its child, so it follows that grip.
        gameObject.transform.position = transforms[0].position;
        gameObject.transform.rotation = transforms[0].rotation;
        gameObject.transform.parent = transforms[0];

        base.Mount(transforms, castShadows);
    }

    public override void Replicate(ref EquipmentReplicator.ReplicatedSlot replicate, bool castShadows)
    {
        base.Replicate(ref replicate, castShadows);

        if (replicate.placeholders == null || replicate.placeholders.Length < 1)
        {
            return;
        }

        // Only the first placeholder is used; base.Replicate has already parented this object to
        // that placeholder's parent.
        GameObject placeholder = replicate.placeholders[0].placeholder;

        if (null != placeholder)
        {
            if (null != sceneEventController)
            {
                sceneEventController.ReplaceGunblade(replicate.placeholders[0], gameObject);
            }
            
            gameObject.transform.localPosition = placeholder.transform.localPosition;
            gameObject.transform.localRotation = placeholder.transform.localRotation;
			
			// The placeholder's shadow casters are removed before it is destroyed, and this
			// object's casters are refreshed after it takes the placeholder's layer.
			ShadowCasterAdder[] scas = placeholder.GetComponentsInChildren<ShadowCasterAdder>();
			foreach (ShadowCasterAdder sca in scas) {
				sca.RemoveShadowCasters();
			}
			
			gameObject.SetLayerRecursively(placeholder.layer);
			scas = gameObject.GetComponentsInChildren<ShadowCasterAdder>();
			foreach (ShadowCasterAdder sca in scas) {
				sca.RefreshShadowCasterMeshLayer();
			}
            Destroy(placeholder);
        }

        replicate.placeholders[0].placeholder = gameObject;
    }
}
