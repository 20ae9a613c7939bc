/// <summary>
/// Damage levels named by how much a hit should matter to its target.
/// </summary>
public static class DamageInfo
{
	/// <summary>
	/// Damage levels of a hit's source, used both as the level a blow deals and as the minimum
	/// level an actor reacts to: NORMAL hits interrupt ordinary moves, IMPORTANT hits interrupt the
	/// player's attacks and are the only ones that interrupt a move guarded at IMPORTANT.
	/// </summary>
	public static class DamageSourceReactLevel
	{
		public const int NORMAL = 1;
		public const int IMPORTANT = 2;
	}
}
