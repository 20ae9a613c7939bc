/// <summary>
/// Gold-bundle cell that sets the name to the IAP item's game-currency value, optionally coloured,
/// and skips quantity and lock.
/// </summary>
public class BsUIInventoryItemGoldBundle : BsUIInventoryItem
{
	public bool		ColourValueText = false;

	public override void UpdateVisuals()
	{
		UpdateIcon();

		StoreItemInfoIAP	item = ItemInfo as StoreItemInfoIAP;
		if (ShowName && null != txtName && item != null)
			txtName.Text = item.GetDisplayableGameCurrencyValue(ColourValueText, false);
	}
}
