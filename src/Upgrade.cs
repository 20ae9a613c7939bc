/// <summary>
/// The upgrades sold in the store. The value is the slot in the player's upgrade arrays.
/// The weapon abilities come first (blade, iron fist, revolver); NumAbilityUpgrades is their
/// count and, right after them, the slot of the vitality health upgrade, which the player stats
/// and the pause menu address by that name. VitalitySpirit follows; NumUpgrades marks "no upgrade".
/// </summary>
public enum Upgrade
{
	BladeBladeMaster = 0,
	BladeBruteForce,
	IronFistHaymaker,
	IronFistStaticBarrier,
	RevolverChargedShot,
	RevolverQuickDraw,
	RevolverStoppingPower,

	NumAbilityUpgrades,
	VitalitySpirit,

	NumUpgrades,
}
