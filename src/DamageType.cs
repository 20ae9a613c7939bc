/// <summary>
/// What kind of blow dealt a hit; perks, effects and reactions choose by it.
/// </summary>
public enum DamageType
{
	DEFAULT = 0,
	None,
	LightMelee,
	HeavyMelee,
	LightRanged,
	HeavyRanged,
	LightSpecial,
	HeavySpecial,
	Haymaker,
	ChargedHaymaker,
}
