/*
 * Loads the store's item catalogues from CMS-cached JSON on first read and keeps them in static
 * fields shared by every instance, sorting most of them by display order. Each catalogue has a
 * dictionary that is built lazily from its array, so it stays null until the array has loaded.
 * Gold bundles come from the IAP manager's product list instead, copied into store item records.
 * Reset clears most caches so the next read reloads them. RedeemOffers uses the bundle dictionary
 * to turn earned offers into gold and spirit stone totals, credits the player, and can show a
 * message.
 */
using System;
using System.Text;
using System.Collections.Generic;


public class BsStoreItemManager : SyberioExplicitSingletonComponent<BsStoreItemManager> {
	
	//////////////////////////////////////

	#region cached CMS values
	private static StoreItemInfoInv[] inventoryItems = null;
	private static Dictionary<InventoryItem.InventoryItemType, StoreItemInfoInv> inventoryItemsDict;
	public static StoreItemInfoInv[] InventoryItems {
		get {
			// Stays null while the CMS can't be used or its client doesn't exist, so a later read
			// tries again; once loaded, the array is kept until Reset.
			if (inventoryItems == null && BsGame.CanUseCMS && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists) {
				inventoryItems = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<StoreItemInfoInv[]>("Store", "storeItems.txt", "Store/storeItems", SyberioUtils.IOSettings.Json);
				// The sort is in place, so the cached array, and any caller holding it, is in
				// display order.
				Array.Sort(inventoryItems, StoreItemInfo.CompareByDisplayOrder);
			}
			return inventoryItems;
		}
	}
	public static Dictionary<InventoryItem.InventoryItemType, StoreItemInfoInv> InventoryItemsDictionary {
		get {
			// Built only once the array is available, so a null result means the catalogue hasn't
			// loaded yet. The indexer assignment means two entries with one Type don't throw: the
			// one later in display order replaces the earlier one.
			if (inventoryItemsDict == null && InventoryItems != null) {
				inventoryItemsDict = new Dictionary<InventoryItem.InventoryItemType, StoreItemInfoInv>();
				foreach (StoreItemInfoInv invItem in InventoryItems) {
					inventoryItemsDict[invItem.Type] = invItem;
				}
			}
			return inventoryItemsDict;
		}
	}
	
	///////////////////////////////////////////////////////////

	private static StoreItemInfoTech[] techItems;
	private static Dictionary<BsTechniques, StoreItemInfoTech> techItemsDict;
	public static StoreItemInfoTech[] TechItems {
		get {
			if (techItems == null && BsGame.CanUseCMS && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists) {
				techItems = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<StoreItemInfoTech[]>("Store", "storeTechniques.txt", "Store/storeTechniques", SyberioUtils.IOSettings.Json);
				Array.Sort(techItems, StoreItemInfo.CompareByDisplayOrder);
			}
			return techItems;
		}
	}
	public static Dictionary<BsTechniques, StoreItemInfoTech> TechItemsDictionary {
		get {
			// Same lazy build as the inventory dictionary, keyed by technique.
			if (techItemsDict == null && TechItems != null) {
				techItemsDict = new Dictionary<BsTechniques, StoreItemInfoTech>();
				foreach (StoreItemInfoTech techItem in TechItems) {
					techItemsDict[techItem.Type] = techItem;
				}
			}
			return techItemsDict;
		}
	}
	
	///////////////////////////////////////////////////////////

	private static StoreItemInfoEquipment[] equipmentItems;
	private static Dictionary<BsEquipmentItems, StoreItemInfoEquipment> equipmentItemsDict;
	public static StoreItemInfoEquipment[] EquipmentItems {
		get {
			// Unlike the other catalogues, this array isn't sorted, so it keeps the order in which
			// the loaded data lists it.
			if (equipmentItems == null && BsGame.CanUseCMS && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists) {
				equipmentItems = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<StoreItemInfoEquipment[]>("Store", "storeEquipment.txt", "Store/storeEquipment", SyberioUtils.IOSettings.Json);
			}
			return equipmentItems;
		}
	}
	public static Dictionary<BsEquipmentItems, StoreItemInfoEquipment> EquipmentItemsDictionary {
		get {
			if (equipmentItemsDict == null && EquipmentItems != null) {
				equipmentItemsDict = new Dictionary<BsEquipmentItems, StoreItemInfoEquipment>();
				foreach (StoreItemInfoEquipment equipItem in EquipmentItems) {
					equipmentItemsDict[equipItem.Type] = equipItem;
				}
			}
			return equipmentItemsDict;
		}
	}
	
	///////////////////////////////////////////////////////////

	private static StoreItemInfoUpgrade[] upgradeItems;
	private static Dictionary<Upgrade, StoreItemInfoUpgrade> upgradeItemsDict;
	public static StoreItemInfoUpgrade[] UpgradeItems {
		get {
			if (upgradeItems == null && BsGame.CanUseCMS && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists) {
				upgradeItems = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<StoreItemInfoUpgrade[]>("Store", "abilityItems.txt", "Store/abilityItems", SyberioUtils.IOSettings.Json);
				Array.Sort(upgradeItems, StoreItemInfo.CompareByDisplayOrder);
			}
			return upgradeItems;
		}
	}
	public static Dictionary<Upgrade, StoreItemInfoUpgrade> UpgradeItemsDictionary {
		get {
			if (upgradeItemsDict == null && UpgradeItems != null) {
				upgradeItemsDict = new Dictionary<Upgrade, StoreItemInfoUpgrade>();
				foreach (StoreItemInfoUpgrade upgradeItem in UpgradeItems) {
					upgradeItemsDict[upgradeItem.Type] = upgradeItem;
				}
			}
			return upgradeItemsDict;
		}
	}
	
	///////////////////////////////////////////////////////////

	private static StoreItemInfoIAP[] goldBundleItems;
	private static Dictionary<string, StoreItemInfoIAP> goldBundleItemsDict;
	public static StoreItemInfoIAP[] GoldBundleItems {
		get {
			// Needs the IAP manager to exist and report IAP as available; otherwise the property
			// returns null and tries again on the next read.
			if (goldBundleItems == null && BsGame.CanUseCMS && CanBuyGoldBundles) {
				SyberioIAPManager.ProductList iapProductList = SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.IAPProductList;
				// One store record per IAP product, at the same index until the sort below
				// reorders them.
				goldBundleItems = new StoreItemInfoIAP[iapProductList.Products.Count];
				
				for (int i = 0; i < iapProductList.Products.Count; i++) {
					SyberioIAPManager.Product iapProduct = iapProductList.Products[i];
					
					StoreItemInfoIAP iap = new StoreItemInfoIAP();
					iap.ProductId = iapProduct.ProductId;
					iap.Name = iapProduct.Title;
					iap.Description = iapProduct.Description;
					
					// A product without currency types leaves GameCurrencyTypes null, which
					// RedeemOffers and the display code treat as a bundle with no currency.
					if (iapProduct.GameCurrencyTypes != null) {
						iap.GameCurrencyTypes = new BsIAP[iapProduct.GameCurrencyTypes.Length];
						for (int j = iap.GameCurrencyTypes.Length-1; j>= 0; j--) {
							iap.GameCurrencyTypes[j] = (BsIAP) iapProduct.GameCurrencyTypes[j];
						}
					}
					iap.GameCurrencyValues = iapProduct.GameCurrencyValues;
					iap.Price = iapProduct.Price;
					// Cost holds the price in cents, while Price keeps the product's display
					// string.
					iap.Cost = iapProduct.PriceInCents;
					iap.DisplayOrder = iapProduct.DisplayOrder;
					iap.Hidden = iapProduct.Hidden;
					iap.LimitedTo = iapProduct.LimitedTo;
					
					goldBundleItems[i] = iap;
				}
				
				Array.Sort(goldBundleItems, StoreItemInfo.CompareByDisplayOrder);
			}
			return goldBundleItems;
		}
	}
	public static Dictionary<string, StoreItemInfoIAP> GoldBundleItemsDictionary {
		get {
			if (goldBundleItemsDict == null && GoldBundleItems != null) {
				goldBundleItemsDict = new Dictionary<string, StoreItemInfoIAP>();
				foreach (StoreItemInfoIAP bundleItem in GoldBundleItems) {
					// Keyed by product id, the same id that earned offers list in RedeemOffers.
					goldBundleItemsDict[bundleItem.ProductId] = bundleItem;
				}
			}
			return goldBundleItemsDict;
		}
	}
	#endregion

	/////////////////////////////////////////////
	
	public static bool CanBuyGoldBundles {
		get { return SyberioExplicitSingletonComponent<SyberioIAPManager>.InstanceExists && SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.IAPAvailable; }
	}
	
	//////////////////////////////////////

	public void Reset() {
		// Clearing the caches makes the next getter read load from the CMS or the IAP manager
		// again. Each dictionary is cleared with its array so that it is rebuilt from the fresh
		// data.
		inventoryItems = null;
		inventoryItemsDict = null;
		techItems = null;
		techItemsDict = null;
		upgradeItems = null;
		upgradeItemsDict = null;
		goldBundleItems = null;
		goldBundleItemsDict = null;

		SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.Reset();
		GC.Collect();
	}
	
	//////////////////////////////////////

	public void Start() {
		// Initialises the IAP manager, whose product list GoldBundleItems is built from.
		SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.Init();
		GC.Collect();
	}
	
	///////////////////////////////////////////////////////////

	public void RedeemOffers(SyberioCMSClient.EarnedOffers offers, bool MessageWhenNoOffers = false, bool MessageWithRedeem = false) {
		
		// any records whether anything was credited. sb starts with a newline so that the redeemed
		// amounts begin on a new line of the message.
		bool any = false;
		StringBuilder sb = new StringBuilder();
		sb.Append("\n");
		// Without offers or player stats nothing is credited, but the no-offers message can still
		// show below.
		if (offers != null && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
			int redeemGold = 0;
			int redeemSpiritStones = 0;
			if (offers.Bundles != null) {
				Dictionary<string, StoreItemInfoIAP> bundleDict = GoldBundleItemsDictionary;
				foreach (string bundleProductID in offers.Bundles) {
					StoreItemInfoIAP bundleItem;
					if (bundleDict != null && bundleDict.TryGetValue(bundleProductID, out bundleItem)
						&& bundleItem.GameCurrencyTypes != null && bundleItem.GameCurrencyValues != null) {
						// Types and values are paired by index up to the shorter array, so
						// unmatched trailing entries are ignored. Every type other than Gold
						// counts as spirit stones.
						int numValues = Math.Min(bundleItem.GameCurrencyTypes.Length, bundleItem.GameCurrencyValues.Length);
						for (int i = 0; i < numValues; i++) {
							if (bundleItem.GameCurrencyTypes[i] == BsIAP.Gold) {
								redeemGold += bundleItem.GameCurrencyValues[i];
							} else {
								redeemSpiritStones += bundleItem.GameCurrencyValues[i];
							}
						}
					}
				}
			}
			
			// Currency id 0 is gold and any other id is spirit stones. Example: a bundle giving
			// Gold 100 and one other type 5, plus ids [0, 1] with amounts [50, 20], totals 150
			// gold and 25 spirit stones.
			if (offers.CurrencyIds != null && offers.CurrencyAmounts != null) {
				int numCurrencies = Math.Min(offers.CurrencyIds.Length, offers.CurrencyAmounts.Length);
				for (int i = 0; i < numCurrencies; i++) {
					int currVal = offers.CurrencyAmounts[i];
					if (offers.CurrencyIds[i] == 0) {
						redeemGold += currVal;
					} else {
						redeemSpiritStones += currVal;
					}
				}
			}
			
			// Only positive totals are credited and listed, so offers that sum to zero or less
			// credit nothing and leave any false.
			if (redeemGold > 0) {
				any = true;
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddGold(redeemGold, false, true);
				sb.AppendLine(BSUtil.FormatGoldValue(redeemGold, true));
			}
			if (redeemSpiritStones > 0) {
				any = true;
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddSpiritStones(redeemSpiritStones, false, true);
				sb.AppendLine(BSUtil.FormatSpiritStoneValue(redeemSpiritStones, true));
			}
		}
		
		// Without a dialog instance no message is shown, but the currency has already been
		// credited by this point.
		if (BsMessageDialog.InstanceExists) {
			if (!any && MessageWhenNoOffers) {
				BsMessageDialog.Instance.Show("#MESSAGE_NO_OFFERS_REDEEMED#", BsMessageDialog.ButtonCombination.Ok);
			} else if (any && MessageWithRedeem) {
				// The localised text is used as a format string, and its {0} receives the list of
				// redeemed amounts.
				BsMessageDialog.Instance.Show(string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_OFFERS_REDEEMED#"), sb), BsMessageDialog.ButtonCombination.Ok);
			}
		}
	}
	
}
