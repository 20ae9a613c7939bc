/*
 * Shows one technique card's state from the player-stats singleton and buys single copies or an
 * infinite deck. UpdateGraphics shows the consumable count and animation when the technique is
 * unlocked, then swaps in the infinity graphic once a deck is owned. BuyOne and BuyInf act only on
 * unlocked techniques without a deck. They spend gold unless the purchase is free, offer a
 * not-enough-gold dialog when short, and then refresh the graphics.
 */
using UnityEngine;

public class BsUITechniquesCard : MonoBehaviour
{
	public StoreItemInfoTech		techItem;
    public SpriteText quantity;
    public PackedSprite card;
    public PackedSprite xGraphic;
    public PackedSprite infGraphic;

    public bool isUnlocked()
    {
        return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.isTechniqueUnlocked(techItem.Type);
    }

    public bool hasDeck()
    {
        return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.hasTechniqueDeck(techItem.Type);
    }

    public int getDeckPrice()
    {
		return techItem.DeckCost;
    }

    public void UpdateGraphics()
    {
        
        if (!isUnlocked())
        {
            quantity.Hide(true);
			xGraphic.Hide(true);
            // Locked cards drop back to the static frame and show no count.
            card.RevertToStatic();
        }
        else
        {
            quantity.Hide(false);
			xGraphic.Hide(false);

			quantity.Text = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.getTechniqueConsumable(techItem.Type).ToString();

			BsGUIManager.Log("Tech item name: " + techItem.Name);
			// The animation is looked up by the technique's Name, so the card sprite needs an
			// animation with that name.
			card.PlayAnim(techItem.Name);
        }


		// Runs after the lock branch, so an owned deck replaces the count and the x with the
		// infinity graphic.
		if (hasDeck())
		{
			quantity.Hide(true);
			xGraphic.Hide(true);
			infGraphic.Hide(false);
		}
		else
		{
			infGraphic.Hide(true);
		}
    }

	public int BuyInf(bool FreePurchase)
	{
		int result = -1;
		if(isUnlocked() && !hasDeck())
		{
			// Gold is checked against DeckCost here and against Cost in BuyOne.
			if (FreePurchase || SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Gold >= getDeckPrice())
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuyInfiniteTechnique(techItem, FreePurchase);
			}
			else if (BsMessageDialog.InstanceExists)
			{
				// The localized template receives the technique's display name as its first format
				// argument.
				string	str = string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_NOT_ENOUGH_GOLD_MORE#"), techItem.DisplayableName);
				BsMessageDialog.Instance.Show("#MESSAGE_NOT_ENOUGH_GOLD_HEADING#", str,
						      BsMessageDialog.ButtonCombination.YesNo, YesPurchaseGoldDelegate);
			}

			// Refreshes the card even when the purchase did not go through.
			UpdateGraphics();
		}

		return result;
	}

	public int BuyOne(bool FreePurchase)
	{
		int result = -1;
		if(isUnlocked() && !hasDeck())
		{
			if (FreePurchase || SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Gold >= techItem.Cost)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuySingleTechnique(techItem, FreePurchase);
			}
			else if (BsMessageDialog.InstanceExists)
			{
				string	str = string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_NOT_ENOUGH_GOLD_MORE#"), techItem.DisplayableName);
				BsMessageDialog.Instance.Show("#MESSAGE_NOT_ENOUGH_GOLD_HEADING#", str,
						      BsMessageDialog.ButtonCombination.YesNo, YesPurchaseGoldDelegate);
			}

			UpdateGraphics();
		}

		return result;
	}

	public void YesPurchaseGoldDelegate()
	{

	}
}
