/*
 * Drives one store or inventory list cell from a StoreItemInfo. Assigning a non-null ItemInfo
 * clears the icon flag and calls UpdateVisuals, which sets the icon once, then the name, the
 * quantity or buy badge, and the lock sprite. Each optional sprite field is null-checked before
 * use, so a prefab may leave it unset. SetGreyscale works on its own, tinting through a component
 * on the same object.
 */
using UnityEngine;

public class BsUIInventoryItem : UIListItemContainer
{
	public GameObject 		ScaleControl;
	public SimpleSprite		icon;
	public bool				ShowBuy = false;

	[SerializeField]
	protected SpriteText	txtName = null;

	public bool				ShowName = true;
	public SpriteText		txtQty;
	public SpriteBase 		QtyHolder;
	public SpriteBase		Buy;
	public SpriteBase		Lock;
	public SpriteBase		InfiniteCount;

	
	private StoreItemInfo	itemInfo = null;
	public virtual StoreItemInfo ItemInfo
	{
		get { return itemInfo; }
		set
		{
			// Assigning null only stores it, and the visuals keep what the last item set, because
			// UpdateVisuals dereferences itemInfo without a check.
			itemInfo = value;
			if (itemInfo != null)
			{
				iconSet = false;
				UpdateVisuals();
			}
		}
	}

	/// <summary>
	/// Requires a non-null itemInfo; the ItemInfo setter only calls this after its own null check.
	/// </summary>
	public virtual void UpdateVisuals()
	{
		UpdateIcon();

		if (null != txtName && ShowName)
			txtName.Text = itemInfo.DisplayableName;

		UpdateQuantity();

		if (null != Lock)
		{
			// Hide(Unlocked) makes the lock visible only for items that are not unlocked.
			Lock.Hide(itemInfo.Unlocked);
		}
	}

	public virtual void UpdateQuantity()
	{
		if (null != txtQty)
		{
			// Only items that cast to StoreItemInfoCountable change the quantity widgets, so the ∞
			// text also needs the item to pass this cast.
			StoreItemInfoCountable countable = itemInfo as StoreItemInfoCountable;
			bool isInfinite = false;

			StoreItemInfoTech technique = itemInfo as StoreItemInfoTech;
			if (technique != null && technique.DeckOwned)
			{
				isInfinite = true;
			}

			if (countable != null)
			{
				int count = countable.InventoryCount;
				// With ShowBuy off, a zero count still shows "0" instead of a buy prompt.
				if (count > 0 || !ShowBuy)
				{
					txtQty.Hide(false);

					if (null != QtyHolder)
					{
						QtyHolder.Hide(false);
					}

					if (null != Buy)
					{
						Buy.Hide(true);
					}
					if (isInfinite)
					{
						txtQty.Text = "∞";

						if (null != InfiniteCount)
						{
							InfiniteCount.Hide(false);
						}
					}
					else
					{
						// Clamped to two digits, so a count of 150 shows as "99".
						txtQty.Text = Mathf.Clamp(count, 0, 99).ToString();

						if (null != InfiniteCount)
						{
							InfiniteCount.Hide(true);
						}
					}
				}
				else if (null != Buy)
				{
					txtQty.Hide(true);

					if (null != QtyHolder)
					{
						QtyHolder.Hide(true);
					}

					if (null != Buy)
					{
						Buy.Hide(false);
					}

					if (null != InfiniteCount)
					{
						InfiniteCount.Hide(true);
					}
				}
				else
				{
					// Without a Buy sprite, the quantity text itself reads "BUY" in place of a
					// count.
					txtQty.Hide(false);

					if (null != QtyHolder)
					{
						QtyHolder.Hide(false);
					}

					txtQty.Text = "BUY";

					if (null != InfiniteCount)
					{
						InfiniteCount.Hide(true);
					}
				}
			}
		}
	}

	protected void UpdateIcon()
	{
		// iconSet limits the texture swap to once per ItemInfo assignment; the setter resets it.
		if (!iconSet)
		{
			if (null != icon)
			{
				if (null != itemInfo.UITexture)
				{
					icon.Hide(false);
					icon.renderer.material.mainTexture = itemInfo.UITexture;
					// The full 0–1 UV rect shows the whole texture rather than an atlas region.
					icon.SetUVs(new Rect(0, 0, 1, 1));
				}
				else
				{
					icon.Hide(true);
				}
			}

			iconSet = true;
		}
	}

	SyberioGreyscaleSprite greyscaler;
	public void SetGreyscale(bool Grey)
	{
		// Looked up lazily and cached; if the component is absent, the lookup repeats on every
		// call and the call does nothing.
		if (greyscaler == null)
		{
			greyscaler = GetComponent<SyberioGreyscaleSprite>();
		}

		if (greyscaler != null)
		{
			greyscaler.SetGreyscale(Grey);
		}
	}

	private bool	iconSet = false;
}
