/*
 * Holds one gold bundle for the store, filled from an IAP product by the store manager, and
 * formats its price, currency contents and description for display; the product id serves as its
 * type name.
 */
using System;
using System.IO;
using System.Text;

//////////////////////////////////////////////////////////////////////

[Serializable]
public class StoreItemInfoIAP : StoreItemInfo {
	
	///////////////////////////////////////////////////////////

	public string ProductId;
	public BsIAP[] GameCurrencyTypes;
	public int[] GameCurrencyValues;
	public string Price;
	
	//////////////////////////////////////

	public override string TypeName {
		get { return ProductId; }
	}
	
	//////////////////////////////////////
	
	protected override string UITexturePath {
		get { return Path.Combine("NotificationBar/GoldBundles/", TypeName); }
	}
	
	//////////////////////////////////////////////////////////////////// DISPLAY
	
	public override string GetDisplayableCost(bool colour = false) {
		if (colour) {
			// Wraps the price in colour markup and switches back to white after it.
			return string.Format("[#F2D02F]{0}[#FFFFFF]", Price);
		} else {
			return Price;
		}
	}
	
	//////////////////////////////////////
	
	public string GetDisplayableGameCurrencyValue(bool colour = false, bool newlineMultiple = false) {
		if (GameCurrencyTypes != null && GameCurrencyValues != null) {
			StringBuilder toReturn = new StringBuilder();
			
			// Pairs types and values up to the shorter array. Example: types [Gold, other] with
			// values [100, 5] give two formatted amounts, joined by a space or by a newline when
			// newlineMultiple is set.
			int numValues = Math.Min(GameCurrencyTypes.Length, GameCurrencyValues.Length);
			for (int i = 0; i < numValues; i++) {
				if (i > 0) {
					if (newlineMultiple) {
						toReturn.Append("\n");
					} else {
						toReturn.Append(" ");
					}
				}
				toReturn.Append(BSUtil.FormatCurrencyValue(GameCurrencyTypes[i], GameCurrencyValues[i], colour));
			}
			
			return toReturn.ToString();
		}
		
		return string.Empty;
	}

	//////////////////////////////////////

	public override string DisplayableDescription {
		get {
			// The ints are boxed into an object array so that each value fills its own
			// placeholder, {0}, {1} and so on, in the description. Null values pass a single null
			// argument, so {0} formats as empty.
			object[] args = GameCurrencyValues == null ? new object[] { null } : Array.ConvertAll<int, object>(GameCurrencyValues, v => v);
			return string.Format(base.DisplayableDescription, args);
		}
	}
}
