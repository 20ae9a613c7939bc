/*
 * A burning patch that lives a random time between MinLifeTime and MaxLifeTime, fades its light in
 * and out with flicker, and falls until its y is 0.25. While the player stands in its trigger, it
 * builds up damage and applies it to the player in half-second batches.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class MolotovFire : MonoBehaviour, ITemporaryObject {
	public float DamagePerSecond = 0.0f;


	public float MinLifeTime = 0.0f;
	public float MaxLifeTime = 0.0f;

	public float FallSpeed = 0.0f;
	public Light AttachedLight;

	private float DamageTimer = 0.0f;

	private float DamageAccumulator = 0.0f;

	private bool PlayerOnFire = false;
	private float Life = 0.0f;
	private float FallVel = 0.0f;
	private float lightIntensity = 0.0f;
	private float startLife = 0;
	// Use this for initialization
	void Start () {
		// The light starts dark and fades up to its editor intensity, which is saved here.
		if (AttachedLight != null) {
			lightIntensity = AttachedLight.intensity;
			AttachedLight.intensity = 0.0f;
		}
		Life = Random.Range( MinLifeTime, MaxLifeTime );
		startLife = Life;

		if( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists )
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.RegisterTemporaryObject( this );

		DamageTimer = 0.5f;
	}
	
	// Update is called once per frame
	void Update () {
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused)
        {
            return;
        }
		
		Life = Mathf.Max(Life-Time.deltaTime, 0);
		if (AttachedLight != null) {
			// In the first second the intensity rises with elapsed time, in the last half second
			// it falls with Life*2, and otherwise it is full. Example: intensity 2 with 0.4 s
			// elapsed gives 0.8, and the flicker below scales that by a random 0.5 to 1, giving
			// 0.4 to 0.8.
			if (Life > startLife -1) {
				AttachedLight.intensity = Mathf.Lerp(0, lightIntensity, startLife-Life);
			} else if (Life < .5) {
				AttachedLight.intensity = Mathf.Lerp(0, lightIntensity, Life*2 );
			} else {
				AttachedLight.intensity = lightIntensity;
			}
			AttachedLight.intensity *= .5f + .5f * Random.value;
		}
		if ( Life <= 0 )
		{
            // Once life runs out, emission stops, and the object is destroyed only when no
            // particles remain or there is no emitter.
            if (particleEmitter != null)
            {
                if (particleEmitter.emit)
                {
                    particleEmitter.emit = false;
                }
            }


            if (particleEmitter == null || particleEmitter.particleCount == 0)
            {
                Destroy(gameObject);
            }

			if( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists )
			    SyberioExplicitSingletonComponent<BsSceneController>.Instance.UnregisterTemporaryObject( this );
		}
		if ( transform.position.y > 0.25f ) {
			// FallVel grows each frame and is subtracted as a per-frame distance, so the fall
			// speeds up until the clamp holds it at 0.25.
			FallVel += FallSpeed * Time.deltaTime;
			Vector3 pos = transform.position;
			pos.y = Mathf.Max(0.25f, pos.y - FallVel);
			transform.position = pos;
		}
		// Damage builds while the player is inside; on leaving, whatever has built up is applied
		// at once.
		if ( PlayerOnFire && Life > 0 ) {
			DamageAccumulator += DamagePerSecond*SyberioGame.DeltaTime;
		} else {
			if ( DamageAccumulator > 0 ) {
				PlayerController.Instance.TakeDamage( this.gameObject, DamageAccumulator, -1, 0.0f, null, null, 0.0f, DamageType.LightSpecial );
				DamageAccumulator = 0.0f;
			}
		}
		// Counts down in real time. Adding 0.5 rather than resetting keeps the cadence when a
		// frame overshoots. Example: 10 damage per second sends about 5 per batch.
		DamageTimer -= SyberioGame.RealtimeDelta;
		if ( DamageTimer <= 0.0f ) {
			DamageTimer += 0.5f;
			PlayerController.Instance.TakeDamage( this.gameObject, DamageAccumulator, -1, 0.0f, null, null, 0.0f, DamageType.LightSpecial );
			DamageAccumulator = 0.0f;
		}
	}

	void OnTriggerEnter( Collider other ) {
		PlayerController player = PlayerController.Instance;
		if(player.gameObject == other.gameObject && !SyberioGame.Paused) {
			PlayerOnFire = true;
		}
	}

	void OnTriggerExit( Collider other ) {
		PlayerController player = PlayerController.Instance;
		if(player.gameObject == other.gameObject && !SyberioGame.Paused) {
			PlayerOnFire = false;
		}
	}
	
	public void OnRetry() {
		if(gameObject != null){
			Destroy(gameObject);
		}
	}
}
