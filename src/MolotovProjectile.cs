/*
 * A thrown molotov that can itself be targeted and shot down in flight. Every Explode leaves a
 * MolotovFire at its position before the base projectile plays its effects and goes back to the
 * pool.
 */
using UnityEngine;

public class MolotovProjectile : Projectile, IDamageable {
	
	public MolotovFire FirePrefab;
	public string ShootOutOfAirSound;
	
	public bool IsBlocking { get { return false;} }
	public bool IsValidTarget { get { return Thrown; } }
	public bool AlwaysTargetable { get { return true; } }
	public ActorController.ActorAlignment Alignment { get { return ActorController.ActorAlignment.ENEMY; } }
	public float TargetSizeScale { get { return 2.0f; } }


    public override void Explode( ActorController ctrl, bool ExplodeSound = true )
    {
		// A molotov bursting on its own thrower deals that thrower 999 damage at level 3.
		if( ctrl != null && ctrl == Owner )
		{
			ctrl.TakeDamage( ctrl.gameObject, 999, 3, 0.0f, null, null, 0.0f, DamageType.HeavySpecial );
		}
		MolotovFire fire = (MolotovFire) Instantiate( FirePrefab );
		fire.transform.position = transform.position;
		
        base.Explode( ctrl, ExplodeSound );
    }

    public float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime,
                            string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
    {
		bool BlockPlayerSound = ShootOutOfAirSound != null;
		if ( BlockPlayerSound ) {
			SoundBank.Play( ShootOutOfAirSound, transform.position );
		}
		if ( Owner != null )
		{
			TargetableObject targetable = Owner.TargetableInstance;
			// If the player was aiming at this molotov, the lock moves to the thrower's targetable
			// object.
			if ( targetable != null && PlayerController.InstanceExists && PlayerController.Instance.hasTarget &&
				PlayerController.Instance.curTarget.gameObject == this.gameObject ) {
				PlayerController.Instance.SetTarget( targetable );
			}
		} 
		
		// Passing null skips the self-hit damage, and the base hit sound is suppressed when a
		// shoot-down sound was played.
		Explode( null, !BlockPlayerSound );
		
		SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("ShootMolotov");
		return dmg;
	}
}
