/*
 * Implements pickups that the player collects by walking into them, plus static helpers that add
 * inventory items and apply them to an actor. The abstract base emits spawn effects in Start. Each
 * frame it starts or stops idle particles as the player enters or leaves IdleDistance. On player
 * contact, Interact plays collect effects, calls the virtual CollectItem, deactivates the item
 * through its BsItemStateController and flags the pickup on the scene state. Shards spin and bob,
 * then record themselves in BSPlayerStats; techniques raise OnInteract before collecting.
 * InventoryItem.UseItem applies a consumable's effect and reports success, while TestItem checks
 * the same per-type conditions without any side effects.
 */
using System;
using UnityEngine;

// Must have a state controller
[RequireComponent(typeof(BsItemStateController))]
public abstract class BsCollectableItemBase : InteractiveObject {

	/** The radius at which to display the idle particles on the item */
	public float IdleDistance = 5.0f;

	/// <summary>
	/// Tracks whether idle emission has been started, so Update calls StartEmitParticles or
	/// StopEmitParticles only when the player crosses the radius, not every frame.
	/// </summary>
	protected bool DrawingParticles = false;
	/// <summary>
	/// Each effect or sound name is checked with IsNullOrEmpty before use, so an empty string turns
	/// that effect off; SpawnSoundName defaults to empty, so spawning is silent unless it is set.
	/// </summary>
	public string SpawnParticlesName = "pickupSpawn";
	public string IdleParticlesName = "pickupIdle";
	public string SpawnSoundName = String.Empty;
	public string CollectParticlesName = "pickupCollect";
	public string CollectSoundName = "pickupCollect";
	/// <summary>
	/// Cached in Start and fetched again in SetupTriggersAndSaveState if that method runs while it
	/// is still null.
	/// </summary>
	private BsItemStateController StateController;
	/// <summary>
	/// When set, Interact raises the picked-up flag on this controller; when null, it falls back to
	/// the BsSceneController singleton's CurrentController.
	/// </summary>
	private BsSceneStateController sceneController;

	public BsSceneStateController SceneController { set { sceneController = value; } get { return sceneController; } }

	protected override void Start() {
		StateController = GetComponent<BsItemStateController>();
		
		base.Start();

		// Draw particles when the item is spawned
		if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists && !String.IsNullOrEmpty(SpawnParticlesName)) {
			SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles(SpawnParticlesName, this.transform);
		}

		// Reset to not drawing particles (they haven't had a chance to run fully)
		DrawingParticles = false;

		// Play the sound if there is one
		if (!String.IsNullOrEmpty(SpawnSoundName)) {
			SoundBank.Play(SpawnSoundName, this.transform.position);
		}
	}

	// Update is called once per frame
	protected override void Update () {
		// Compares squared distances so no square root is needed: with IdleDistance 5 the limit is
		// 25, and a player offset of (3,4,0) gives 25, which counts as in range because the test
		// is <=.
		base.Update();

		// If in range, start drawing idle particles
		bool inRange = false;

		// With no player, inRange stays false, so any idle emission that is running gets stopped
		// below.
		if ( PlayerController.InstanceExists ) {
			// If inside the radius, start drawing particles
			if ( (PlayerController.Instance.transform.position-this.transform.position).sqrMagnitude <= IdleDistance*IdleDistance) {
				inRange = true;
			}
		}

		// Do idle particles when drawing
		if (!String.IsNullOrEmpty(IdleParticlesName) && SyberioExplicitSingletonComponent<EffectBank>.InstanceExists) {
			// In range and not drawing, draw particles
			if ( inRange && !DrawingParticles ) {
				// EffectBank existence is checked above, as in Start and Interact.
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StartEmitParticles(IdleParticlesName, this.transform);
				// Set only after the start call, so the next frame in range skips starting again.
				DrawingParticles = true;
			}
			// Out of range and drawing, quit drawing
			else if ( !inRange && DrawingParticles ) {
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles(IdleParticlesName);
				// Cleared so that re-entering the radius starts emission afresh.
				DrawingParticles = false;
			}
		}

	}

	/// <summary>
	/// Turns every collider returned by GetComponentsInChildren into a trigger, so OnTriggerEnter
	/// fires instead of a physical collision. It then marks the item active and registers its state
	/// controller with the scene controller under the item's FullName string.
	/// </summary>
	public void SetupTriggersAndSaveState() {
		// Make sure all our children colliders are set as triggers
		Collider[] childColliders = GetComponentsInChildren<Collider>();
		for(int i=0;i<childColliders.Length;++i) {
			childColliders[i].isTrigger = true;
		}
		// Set our state controller's active.
		if (null == StateController) {
			StateController = GetComponent<BsItemStateController>();
		}
		if (StateController != null) {
			StateController.serializableItemSettings.isActive = true;
			// Prefers the singleton and falls back to a scene search; if both fail, only a warning
			// is logged and the item stays unregistered.
			BsSceneController sceneController = (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists) ? SyberioExplicitSingletonComponent<BsSceneController>.Instance : FindObjectOfType(typeof(BsSceneController)) as BsSceneController;
			if (sceneController == null) {
				Debug.LogWarning("Couldn't find a scene controller. This object may not be saved.");
			} else {
				if (sceneController.itemControllers == null) {
					// Creates the dictionary on first registration, so the first item in a scene
					// can still be recorded.
					sceneController.itemControllers = new SyberioSerializableDictionary<string, BsItemStateController>();
				}
				string itemPath = StateController.transform.FullName();
				// A duplicate key keeps the controller that was registered first; later items with
				// the same FullName are not stored.
				if (!sceneController.itemControllers.ContainsKey(itemPath)) {
					sceneController.itemControllers[itemPath] = StateController;
				}
			}
		}
	}

	/// <summary>
	/// Only a collider on the player's own GameObject matches; any other GameObject entering the
	/// trigger is ignored.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		// Get the gameobject that was hit
		if ( other.gameObject == PlayerController.Instance.gameObject ) {
			// Call interact to do the actual collection
			Interact();
		}
	}

	/// <summary>
	/// Hook run by Interact with CollectedFromWorld true; the base does nothing, and subclasses
	/// record their reward and then call it.
	/// </summary>
	public virtual void CollectItem(bool CollectedFromWorld) {
	}

	// The collection event actually happens in Interact
	public override string Interact() {
		// If this has been collected already, don't do anything else...
		if ( InteractCalled ) {
			// A repeated interaction returns null right away, with no effects, no CollectItem call
			// and no deactivation.
			return null;
		}
		// Particle calls are skipped when no EffectBank exists; the collect sound below is played
		// either way.
		if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
			// Stop the idle particles

			// Only draw particles and sound if it has a name
			if ( !String.IsNullOrEmpty(CollectParticlesName) ) {
				SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles(CollectParticlesName, null, this.transform.position, this.transform.rotation);
			}
			if ( !String.IsNullOrEmpty(IdleParticlesName) ) {
				// Stops idle emission whenever a name is set, whether or not DrawingParticles is
				// true.
				SyberioExplicitSingletonComponent<EffectBank>.Instance.StopEmitParticles(IdleParticlesName);
			}
		}
		// Start the sound 
		if ( !String.IsNullOrEmpty(CollectSoundName)) {
			SoundBank.Play(CollectSoundName, this.transform.position);
		}
		
		// Run item collect
		CollectItem(true);
	
		// Instead of deactivating, just disable our collider
		StateController.SetActive(false, false);

		// remove map marker it the item had one
		RemoveMapMarker();

		// Records the pickup on the assigned scene state controller, or on the singleton's
		// CurrentController when none was assigned.
		if (sceneController != null)
			sceneController.serializableStateSettings.hasPickedUpDroppedItem = true;
		else
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.serializableStateSettings.hasPickedUpDroppedItem = true;

		// Passes on whatever base.Interact returns.
		return base.Interact();
	}

}

/**
 * Shards that players can pick up
 */
[RequireComponent(typeof(Rigidbody))]
public class BsCollectableShard : BsCollectableItemBase {
	/// <summary>
	/// ShardIndex and BarrierShardType are the two keys passed to CollectShard and
	/// SetShardCollected.
	/// </summary>
	public int ShardIndex = 1;
	public int BarrierShardType=0;

	/// <summary>
	/// Degrees per second; it both turns the spin axis and, after conversion to radians, spins the
	/// shard.
	/// </summary>
	public float RotateSpeed = 70.0f;
	public float BobSpeed = 1.0995574f;
	/// <summary>
	/// Bob amplitude: with StartY 2 and 0.3, the height moves between 1.7 and 2.3.
	/// </summary>
	public float BobExtent = .3f;

	/// <summary>
	/// Spin axis, precessing around metaRotateAxis; both are random unit vectors picked in Start,
	/// so each shard tumbles differently.
	/// </summary>
	private Vector3 rotateAxis;
	private Vector3 metaRotateAxis;
	/// <summary>
	/// Phase of the sine bob, in radians, growing by BobSpeed each second.
	/// </summary>
	private float BobAmount = 0.0f;
	/// <summary>
	/// NaN means not yet captured; Update reads the scene position on the first frame.
	/// </summary>
	private float StartY = float.NaN;
	
	protected override void Start () {
		base.Start();

		rotateAxis = UnityEngine.Random.onUnitSphere;
		metaRotateAxis = UnityEngine.Random.onUnitSphere;
	}

	protected override void Update() {
		base.Update();

		// set the initial y.  
		// Do it here, cause we want to make sure the position is correct in the scene before checking the value
		if ( float.IsNaN(StartY) ) {
			// Captured once, whatever the sign of the scene height.
			StartY = this.transform.position.y;
		}

		// Random Axis Rotation
		rotateAxis = Quaternion.AngleAxis(RotateSpeed*Time.deltaTime, metaRotateAxis)*rotateAxis;
		// This RotateAround overload takes its angle in radians, hence the Deg2Rad factor: 70
		// degrees per second is about 1.22 radians per second.
		this.transform.RotateAround(rotateAxis, (RotateSpeed*Mathf.Deg2Rad)*Time.deltaTime);
		
		/// Bob Up and Down
		// Move and adjust
		BobAmount += BobSpeed*Time.deltaTime;
		// Set the y
		Vector3 pos = this.transform.position;
		// Overwrites y on every frame, so any other vertical motion of the shard is replaced by
		// the bob around StartY.
		pos.y = Mathf.Sin(BobAmount)*BobExtent + StartY;
		this.transform.position = pos;
	}

	/// <summary>
	/// Records the shard first, then runs the base hook.
	/// </summary>
	public override void CollectItem(bool CollectedFromWorld) {
		CollectShard(BarrierShardType, ShardIndex);

		// Do the normal collection
		base.CollectItem(CollectedFromWorld);
	}
	
	/// <summary>
	/// Static, so a shard can be recorded without a world pickup. It writes to BSPlayerStats first,
	/// then shows a notification only if a NotificationBar exists.
	/// </summary>
	public static void CollectShard(int barrierShardType, int shardIndex) {
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SetShardCollected(barrierShardType, shardIndex);
		
		// Notify the notification bar, if present
		if ( SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists ) {
			// For type 0, it shows the number of type-0 shards collected so far together with the
			// literal 5; any other type shows the generic shard message.
			if (barrierShardType == 0)	// some cool text if it is
				SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayChapter5Shard(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetShardsCollectedCount(barrierShardType), 5);
			else	// base text otherwise
				SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayShard();
		}
	}
}

/**
 * Technique-based item to collect
 */
public class BsCollectableTechnique : BsCollectableItemBase {

	/// <summary>
	/// Passed with Technique to BsTechnique.Collect when the item is collected.
	/// </summary>
	public int NumUses = 0;
	public BsTechniques Technique;
	
	/// <summary>
	/// Raised with null event args on the first interaction only, before base collection runs.
	/// </summary>
	public event EventHandler OnInteract;
	
	public override void CollectItem(bool CollectedFromWorld) {
		BsTechnique.Collect(Technique, NumUses);
		
		// do the normal collection
		base.CollectItem(CollectedFromWorld);
	}
	
	public override string Interact() {
		// This check repeats the base guard so that listeners are not notified again on repeated
		// triggers.
		if (InteractCalled) {
			return null;
		}
		// notify interaction listeners
		if ( OnInteract != null) {
			OnInteract(this, null);
		}
		
		// do the normal interaction
		return base.Interact();
	}
	
}

/**
 *	Common class for Inventory Item operations
 */
public static class InventoryItem {
	/// <summary>
	/// Values run from 0 to 15 in declaration order, and Count ends up as 16. Inserting a member
	/// shifts every later value, which changes the meaning of any enum stored as an integer, such
	/// as ItemType in ItemSerializableData. Unused1 and RejuvinationSalts fall into the default
	/// branch of both UseItem and TestItem.
	/// </summary>
	public enum InventoryItemType {
		SmallRemedy = 0,
		BigRemedy,
		SmallTincture,
		BigTincture,
		MolassesExtract,
		LoadedDice,
		SnakeOil,
		RabbitsFoot,
		Unused1,
		GoldDice,
		MajorElixer,
		MinorElixer,
		ProtectiveCharm,
		RejuvinationSalts,
		SwiftrootEssence,
		ViperOil,
		Count
	}

	/// <summary>
	/// Count is 14, the number of members before it.
	/// </summary>
	public enum UniqueItemDrops {
		BarrierShard0a,
		BarrierShard0b,
		BarrierShard0c,
		BarrierShard0d,
		BarrierShard0e,
		BarrierShard1,
		BarrierShard2,
		BarrierShard3,
		BarrierShard4,
		BarrierShard5,
		BarrierShard6,
		BarrierShard7,
		BarrierShard8,
		BarrierShard9,
		Count
	}

	public enum ITEMDROPTYPE {
		ITEM=0,
		CARD,
		PREFAB,
		NONE
	};

	[System.Serializable]
	public class ItemSerializableData {
		public InventoryItemType ItemType;
		public int	InventoryCount;
		public bool	Unlocked;

		public ItemSerializableData() {
		}
		/// <summary>
		/// Field-by-field copy into an existing instance; a null argument throws
		/// NullReferenceException.
		/// </summary>
		public void CopyTo(ItemSerializableData other) {
			other.ItemType = this.ItemType;
			other.InventoryCount = this.InventoryCount;
			other.Unlocked = this.Unlocked;
		}
	}
	
	/**
	 * "Collect" the item, so that it is added
	 */
	public static void Collect(InventoryItemType itemType) {
		// Notify the notification bar, if present
		if ( SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists ) {
			// Shows the notification before adding the item; each step is skipped if its singleton
			// is missing.
			SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayItem(itemType);
		}
		
		// Add the item to the player's inventory (god)
		if ( SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists ) {
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddItem(itemType);
		}
	}
	
	/**
	 * Use the item
	 * Does nothing if not present in the inventory
	 * @param itemType 
	 * @param ctrl the actor to attach effects to/modify
	 * return true if actor was effected
	 */
	public static bool UseItem(InventoryItemType itemType, ActorController ctrl) {
		// return false if actor doesn't exist...
		if ( null != ctrl ) {
			// Powerup cases always attach a new effect and return true, without checking for one
			// already attached; that check exists only in TestItem.
			switch(itemType) {
				case InventoryItemType.MolassesExtract:
	 				// Each "High" variant reuses its base powerup class with its own settings and
	 				// a true flag, emits the matching "High" effect and plays the same sound.
	 				ActorEffect effect = new BsPowerupMolassesExtract(BsGame.Instance.ItemSettings.MolassesExtractSettings);
					SoundBank.Play("itemMolasses");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemMolasses", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.SwiftrootEssence:
	 				effect = new BsPowerupMolassesExtract(BsGame.Instance.ItemSettings.SwiftrootEssenceSettings, true);
					SoundBank.Play("itemMolasses");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemMolassesHigh", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.RabbitsFoot:
					effect = new BsPowerupRabbitsFoot(BsGame.Instance.ItemSettings.RabbitsFootSettings);
					SoundBank.Play("itemRabbitsFoot");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemRabbitsFoot", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.ProtectiveCharm:
					effect = new BsPowerupRabbitsFoot(BsGame.Instance.ItemSettings.ProtectiveCharmSettings, true);
					SoundBank.Play("itemRabbitsFoot");
					ctrl.AttachNewEffect(effect);
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemRabbitsFootHigh", ctrl.transform);
					}
					return true;
				case InventoryItemType.LoadedDice:
					effect = new BsPowerupLoadedDice(BsGame.Instance.ItemSettings.LoadedDiceSettings);
					SoundBank.Play("itemDice");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemDice", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.GoldDice:
					effect = new BsPowerupLoadedDice(BsGame.Instance.ItemSettings.GoldDiceSettings, true);
					SoundBank.Play("itemDice");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemDiceHigh", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.SnakeOil:
					effect = new BsPowerupSnakeOil(BsGame.Instance.ItemSettings.SnakeOilSettings);
					SoundBank.Play("itemSnakeOil");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSnakeOil", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.ViperOil:
					effect = new BsPowerupSnakeOil(BsGame.Instance.ItemSettings.ViperOilSettings, true);
					SoundBank.Play("itemSnakeOil");
					if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
						SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSnakeOilHigh", ctrl.transform);
					}
					ctrl.AttachNewEffect(effect);
					return true;
				case InventoryItemType.SmallRemedy:
					// Restores only while below max; at full health it returns false with no
					// effects. The amount is added to CurHealth as it is.
					if ( ctrl.CurHealth < ctrl.MaxHealth ) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemPotion", ctrl.transform);
						}
						SoundBank.Play("itemPotion");
						// The metric reads BSPlayerStats.Health rather than ctrl, and is checked
						// before the restore: a Health of 10 counts, while 15 does not.
						if ( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health < 15.0f ) {
							SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric ("RecoverFromLessThan1Health");
						}
						ctrl.CurHealth += BsGame.Instance.ItemSettings.SmallRemedyRestoreAmount;
						if ( PlayerController.InstanceExists ) {
							PlayerController.Instance.CombatMetrics.TimesRecoveredHealth += 1;
						}
						return true;
					} else {
						return false;
					}
				case InventoryItemType.BigRemedy:
					if ( ctrl.CurHealth < ctrl.MaxHealth ) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemPotionHigh", ctrl.transform);
						}
						SoundBank.Play("itemPotion");
						if ( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health < 15.0f ) {
							SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric ("RecoverFromLessThan1Health");
						}
						ctrl.CurHealth += BsGame.Instance.ItemSettings.BigRemedyRestoreAmount;
						if ( PlayerController.InstanceExists ) {
							PlayerController.Instance.CombatMetrics.TimesRecoveredHealth += 1;
						}
						return true;
					} else {
						return false;
					}
				case InventoryItemType.SmallTincture:
					if ( ctrl.CurSpirit < ctrl.MaxSpirit ) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSpirit", ctrl.transform);
						}
						SoundBank.Play("itemSpirit");
						ctrl.CurSpirit += BsGame.Instance.ItemSettings.SmallTinctureRestoreAmount;
						return true;
					} else {
						return false;
					}
				case InventoryItemType.BigTincture:
					if ( ctrl.CurSpirit < ctrl.MaxSpirit ) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSpiritHigh", ctrl.transform);
						}
						SoundBank.Play("itemSpirit");
						ctrl.CurSpirit += BsGame.Instance.ItemSettings.BigTinctureRestoreAmount;
						return true;
					} else {
						return false;
					}
				case InventoryItemType.MinorElixer:
					// Accepted when either stat is below max, and then both amounts are added; for
					// example, full health with low spirit still adds the health amount.
					if ( ctrl.CurHealth < ctrl.MaxHealth || ctrl.CurSpirit < ctrl.MaxSpirit) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSpirit", ctrl.transform);
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemPotion", ctrl.transform);
						}
						SoundBank.Play("itemSpirit");
						SoundBank.Play("itemPotion");
						if ( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health < 15.0f ) {
							SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric ("RecoverFromLessThan1Health");
						}
						// The minor elixir reuses the small remedy and small tincture amounts; the
						// major elixir below uses the big ones.
						ctrl.CurHealth += BsGame.Instance.ItemSettings.SmallRemedyRestoreAmount;
						ctrl.CurSpirit += BsGame.Instance.ItemSettings.SmallTinctureRestoreAmount;
						if ( PlayerController.InstanceExists ) {
							PlayerController.Instance.CombatMetrics.TimesRecoveredHealth += 1;
						}
						return true;
					} else {
						return false;
					}
				case InventoryItemType.MajorElixer:
					if ( ctrl.CurHealth < ctrl.MaxHealth || ctrl.CurSpirit < ctrl.MaxSpirit) {
						if ( SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ) {
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemSpiritHigh", ctrl.transform);
							SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitCustom("itemPotionHigh", ctrl.transform);
						}
						SoundBank.Play("itemSpirit");
						SoundBank.Play("itemPotion");
						if ( SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Health < 15.0f ) {
							SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric ("RecoverFromLessThan1Health");
						}
						ctrl.CurHealth += BsGame.Instance.ItemSettings.BigRemedyRestoreAmount;
						ctrl.CurSpirit += BsGame.Instance.ItemSettings.BigTinctureRestoreAmount;
						if ( PlayerController.InstanceExists ) {
							PlayerController.Instance.CombatMetrics.TimesRecoveredHealth += 1;
						}
						return true;
					} else {
						return false;
					}
				default:
					// Unhandled types log a message and fall through to return false.
					Debug.Log("Item not yet implemented");
					break;
			}
		} 
		// return false, because we couldn't use the item
		return false;
	}
	
    /// <summary>
    /// Side-effect-free check with the same health and spirit conditions as UseItem. Powerups are
    /// refused while an effect of the same class is attached, so Swiftroot Essence and Molasses
    /// Extract block each other because both use BsPowerupMolassesExtract.
    /// </summary>
    public static bool TestItem(InventoryItemType itemType, ActorController ctrl) {
		// return false if actor doesn't exist...
		if ( null != ctrl ) {
			switch(itemType) {
				case InventoryItemType.MolassesExtract:
	 				return !ctrl.HasAttachedEffect(typeof(BsPowerupMolassesExtract));
				case InventoryItemType.SwiftrootEssence:
	 				return !ctrl.HasAttachedEffect(typeof(BsPowerupMolassesExtract));
				case InventoryItemType.RabbitsFoot:
				// Rabbit's Foot and Protective Charm share BsPowerupRabbitsFoot, so either one
				// blocks the other.
				case InventoryItemType.ProtectiveCharm:
					return !ctrl.HasAttachedEffect(typeof(BsPowerupRabbitsFoot));
				case InventoryItemType.LoadedDice:
					return !ctrl.HasAttachedEffect(typeof(BsPowerupLoadedDice));
				case InventoryItemType.GoldDice:
					return !ctrl.HasAttachedEffect(typeof(BsPowerupLoadedDice));
				case InventoryItemType.SnakeOil:
					return !ctrl.HasAttachedEffect(typeof(BsPowerupSnakeOil));
				case InventoryItemType.ViperOil:
					return !ctrl.HasAttachedEffect(typeof(BsPowerupSnakeOil));
				case InventoryItemType.SmallRemedy:
				case InventoryItemType.BigRemedy:
					return (ctrl.CurHealth < ctrl.MaxHealth);
				case InventoryItemType.SmallTincture:
				case InventoryItemType.BigTincture:
					return (ctrl.CurSpirit < ctrl.MaxSpirit);
				case InventoryItemType.MinorElixer:
				case InventoryItemType.MajorElixer:
					return (ctrl.CurHealth < ctrl.MaxHealth) || (ctrl.CurSpirit < ctrl.MaxSpirit);
				default:
					Debug.Log("Item not yet implemented");
					break;
			}
		} 
		// return false, because we couldn't use the item
		return false;
	}
	
}
