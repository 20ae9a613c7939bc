/// <summary>
/// The two in-game currencies. Product currency types from the store list are cast to this enum,
/// so the numbers are part of the product data.
/// </summary>
public enum BsIAP
{
	Gold = 0,
	SpiritStone = 1,
}
