/*
 * Describes one equipment entry of the store catalogue as loaded from JSON, and links it to the
 * game's equipment data and to the player's unlock and ownership state. Its type name and texture
 * path both derive from Type.
 */
using System;
using System.IO;

/////////////////////////////////////////////////////////////////////////

[Serializable]
public class StoreItemInfoEquipment : StoreItemInfo {
	
	////////////////////////////////////////

	public BsEquipmentItems Type = BsEquipmentItems.Count;
	public BsEquipmentClasses ClassType = BsEquipmentClasses.Count;

	public string PassiveBonus = string.Empty;	
	public string EquipBonus = string.Empty;
	public float[] Stats = new float[0];
	
	public BsCombinedPlayerMetric.MetricChallenge ChallengeInfo;
	public bool IsStock;
	
	///////////////////////////////////////

	public override string TypeName {
		get { return Type.ToString(); }
	}
	
	//////////////////////////////////////
	
	protected override string UITexturePath {
		get { return Path.Combine("NotificationBar/Equipment/", TypeName); }
	}
	
	private EquipmentItemData itemData;
	public EquipmentItemData ItemData {
		get {
			if (itemData == null) {
				// The result is cached once found. On a miss the error is logged and null is
				// returned, and because the field stays null, the lookup and the log repeat on
				// every later read.
				if (!BsGame.Instance.EquipmentInfo.EquipmentItemDict.TryGetValue(Type, out itemData)) {
					UnityEngine.Debug.LogError("Store equipment with set type not found in game's equipment info: \"" + Type.ToString() + "\"");
				}
			}
			return itemData;
		}
	}

	///////////////////////////////////////
	
	public override BsCombinedPlayerMetric.MetricChallenge Challenge {
		get { return ChallengeInfo; }
	}

	//////////////////////////////////////
	
	public override bool Unlocked {
		get {
			// Without player stats the item counts as locked, and Owned below likewise reports it
			// as not owned.
			if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
				return false;
			}
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsEquipmentUnlocked(Type);
		}
	}
	
	//////////////////////////////////////

	public bool Owned {
		get {
			if (!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
				return false;
			}
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(Type);
		}
	}
}
