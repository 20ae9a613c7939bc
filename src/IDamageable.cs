using UnityEngine;

/// <summary>
/// Anything that can be targeted and hit: actors, destructible props, thrown objects. A
/// TargetableObject forwards to the IDamageable on its object or children.
/// </summary>
public interface IDamageable
{
	ActorController.ActorAlignment Alignment { get; }

	bool IsValidTarget { get; }

	bool IsBlocking { get; }

	bool AlwaysTargetable { get; }

	float TargetSizeScale { get; }

	/// <summary>
	/// Applies a hit and returns the damage actually taken.
	/// </summary>
	float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable);
}
