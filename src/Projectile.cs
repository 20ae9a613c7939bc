/*
 * A lobbed physics projectile. It waits kinematic with its collider off until ThrowAt solves a
 * launch angle and applies the launch velocity. After that it adds its own random gravity each
 * physics step and freezes and restores its motion around scene pauses. It explodes on collision,
 * on a trigger hit with a non-diving actor, or below ground height, then hands itself back to the
 * scene's enemy pool.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class Projectile : MonoBehaviour {

	public ActorController Owner { get; set; }
	public bool Thrown { get; protected set; }

	public float MinGrav = 8.85f;
	public float MaxGrav = 10.5f;

	public string hitEffect = null;
	public string hitSound = null;

	public float directHitDamage = 0.0f;
	public int damageLevel = 0;
	public DamageType damageType;

	private float lifeTimer = 0.0f;

	private float Grav;

	/// <summary>
	/// Mirrors the scene pause, so velocities are saved once when the pause begins and restored
	/// once when it ends.
	/// </summary>
	private bool Paused = false;
	private Vector3 PauseVel;
	private Vector3 PauseAngularVel;
	// Use this for initialization
	void Start () {
		Reset();
	}
	
	public void Reset() {
		lifeTimer = 0.0f;
		Thrown = false;
		collider.enabled = false;
		rigidbody.isKinematic = true;
	}
	// Update is called once per frame
	void Update () {
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused)
        {
			if ( Paused == false ) {
				PauseAngularVel = rigidbody.angularVelocity;
				PauseVel = rigidbody.velocity;
				Paused = true;
				rigidbody.isKinematic = true;
			}
            return;
        }
		if ( Thrown ) {
			lifeTimer += Time.deltaTime;
			// Collisions and triggers stay off for the first half second of flight.
			if ( lifeTimer >= 0.5 ) {
				collider.enabled = true;
			}
			if ( transform.position.y <= 0 ) {
				Explode( null );
			}
		}
	}

	void FixedUpdate () {
		if (!SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists || SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused == false )
        {
			if ( Paused == true ) {
				Paused = false;
				if ( Thrown ) {
					rigidbody.isKinematic = false;
					rigidbody.velocity = PauseVel;
					rigidbody.angularVelocity = PauseAngularVel;
				}
			}
		}
		// Grav is 0 until ThrowAt sets it. The pull is applied as an acceleration each step and
		// does nothing while the body is kinematic.
		rigidbody.AddForce(new Vector3(0, -Grav, 0), ForceMode.Acceleration);
	}


	public virtual void ThrowAt( Vector3 Position, float Force, bool HighArc, bool AutoForce = true ) {
		Thrown = true;

		rigidbody.isKinematic = false;
		Vector3 dist = Position - transform.position;
		
		float Y = dist.y;
		dist.y = 0.0f;
		float XZ = dist.magnitude;
		
		Grav = Random.Range( MinGrav, MaxGrav );
		
		float V2 = Force*Force;
		float V4 = V2*V2;
		float radicand;
		do {
			V2 = Force*Force;
			V4 = V2*V2;
			// Solves the standard launch-angle equation for speed Force, horizontal distance XZ
			// and height difference Y. A negative radicand means the target is out of reach, so
			// Force rises by 1 until it is reachable. If AutoForce is off, the angle stays at 45
			// degrees instead.
			radicand = V4 - Grav*(Grav*XZ*XZ+2*Y*V2);
			if ( radicand < 0 && AutoForce ) {
				Force += 1;
				Debug.LogWarning("Bumped force to "+Force);
			}
		} while( radicand < 0 && AutoForce);
		float rad = 45f * Mathf.Deg2Rad;
		if ( radicand >= 0 ) { 
			// Example: Force 10, XZ 10, Y 0 and Grav 9.8 give radicand 396 and a square root of
			// about 19.9. The low arc is then atan(80.1/98), about 39 degrees, and the high arc
			// atan(119.9/98), about 51 degrees.
			rad = HighArc ? Mathf.Atan( (V2 + Mathf.Sqrt( radicand )) / (Grav * XZ) ) : Mathf.Atan( (V2 - Mathf.Sqrt( radicand )) / (Grav * XZ) );
		}
		Quaternion origRot = transform.rotation;
		// The transform is pitched up by the angle only to get the launch direction, then restored
		// before the tumble torque is added.
		transform.forward = dist;
		transform.Rotate(Vector3.left, rad * Mathf.Rad2Deg, Space.Self);
		rigidbody.AddForce(transform.forward.normalized*Force, ForceMode.VelocityChange);
		transform.rotation = origRot;

		Vector3 TumbleForce = new Vector3(Random.Range(120f, 500f), Random.value, Random.value);
		rigidbody.AddRelativeTorque(TumbleForce);
	}

	public virtual void Explode( ActorController ctrl, bool playSound = true ) {
		Thrown = false;
        EffectBank bank = null;
        if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists)
            bank = SyberioExplicitSingletonComponent<EffectBank>.Instance;


        if (bank != null)
        {
			bank.EmitParticles( hitEffect, transform.position, Quaternion.identity, false );
        }
        if (playSound)
        {
			SoundBank.Play( hitSound, transform.position );
        }
		
        if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.ReturnToPool(this);
	}
	void OnCollisionEnter( Collision collisionInfo ) {
		ActorController ctrl = collisionInfo.gameObject.GetComponent<ActorController>();
		if( ctrl != null && !ctrl.isDiving )
		{
			// Owner must be set before a hit, since its gameObject is passed as the damage source.
			ctrl.TakeDamage( Owner.gameObject, directHitDamage, damageLevel, 0.0f, string.Empty, string.Empty, 0.0f, damageType );
		}
		Explode( ctrl );
	}

	void OnTriggerEnter( Collider other ) {
		ActorController ctrl = other.gameObject.GetComponent<ActorController>();
		if( ctrl != null && !ctrl.isDiving )
		{
			ctrl.TakeDamage( Owner.gameObject, directHitDamage, damageLevel, 0.0f, string.Empty, string.Empty, 0.0f, damageType );
		    Explode( ctrl );
		}
	}

	public void OnRetry() {
		if(gameObject != null){
			Destroy(gameObject);
		}
	}

}
