/// <summary>
/// Minimum damage level an actor reacts to (ActorController.minDamageReactLevel): LIGHT reacts to
/// every hit, HEAVY only to heavy ones.
/// </summary>
public enum DamageReactLevel
{
	LIGHT = 0,
	HEAVY = 2,
}
