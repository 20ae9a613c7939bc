/// <summary>
/// The technique cards. The value is the slot of the technique in the player's technique
/// inventory and in BsTechniqueHandler, and the name is used in metric keys ("Use" + name) and in
/// the drop tables; the order is that of the handler and of the challenge metric list.
/// Count (also __NUM__) marks "no technique".
/// </summary>
public enum BsTechniques
{
	ChargedShockwave = 0,
	BurningBlade,
	StaticRounds,
	SecondWind,
	Regeneration,
	IncendiaryRounds,
	HollowPointRounds,
	Impale,
	UnrelentingAssault,
	HandCannon,
	ChargedBarrier,

	Count,
	__NUM__ = Count,
}
