using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Turret that sweeps an aim point toward the player, spins up, fires and jams once hits push
/// jamCounter past jamThreshold. TakeDamage only plays a ricochet and always returns 0, so the gun
/// cannot be destroyed.
/// </summary>
public class GunController : MonoBehaviour, IDamageable
{
    public float fireHeight;			//The height of the gun above the floor
    public float fireInterval = 0.05f;	//The time between shots fired by the gun
    public float turnPositionThreshold = 0.2f;
    public float minSplashOffset;		//The minimum height that a shot will go below the floor
    public float maxSplashOffset;		//The maximum height that a shot will go below the floor
    public float spinUpTime = 3f;		//The time it takes the gun to spin up to full speed
    public float jamClearTime = 3f;		//The time it takes for the gun to clear a jam and spin up again
    public float hitJamBonus = 20f;		//How much the jam counter increases when each hit is scored.

    public float jamThreshold = 200f;	//How high the jam counter can get before it jams
    public float gunCoolSpeed = 10f;	//Per second, how much the jam counter will decrease

    public float minDamage = 5f;		//Damage per hit when the gun has just started hitting
    public float maxDamage = 6f;		//Damage per hit after the gun has kept hitting

    public float maxHorizontalRotation = 10f;
    public float maxVerticalRotation = 7.5f;

    public float spinSpeedAccelerate = 360.0f;	//In degrees per second per second
    public float maxSpinSpeed = 720.0f;			//In degrees per second

    public float maxTurnSpeed;
    public float turnAccelerate;

    public string soundRicochet = "gattlingricochet";	//Sound for when the gun is hit
    public string soundSpinUp = "gattlingspinup";		//Sound for when the gun starts spinning
    public string soundSpinDown = "gattlingspindown";	//Sound for when the gun stops spinning.
    public string soundFire = "gattlingfire";			//Sound for when the gun fires.
    public string muzzleFlash;						//Particle system to trigger when the gun has spun up, marking the start of its firing.
    public string tracer;							//Bullet tracer particle system
    public string dustEffect;							//Dust effect that appears where the bullets would land
    public Transform emitPoint;						//Where bullet tracers are emitted
    public ParticleSystem shellCasings;				//Emit point for shell casings
    protected SyberioAudioSource spinUpSound;			//Sound that is played while it spins up
    protected SyberioAudioSource firingSound;			//Sound that is played while it fires
    public Transform horizontalRotator;				// Transform to show the horixontal rotation of the gun
    public Transform verticalRotator;				// Transform to show vertical rotation of the gun
    public Transform barrelRotator;					// Transform for the barrels of the gun - purely cosmetic
    /// <summary>
    /// Positive while counting down to a restart. Only the NotFiring state reads it, and -1 marks
    /// it idle.
    /// </summary>
    private float restartTimer = -1;				//Countdown for gun restart
    private float jamCounter = 0;					//Counter - the gun jams when it reaches a certain value
    /// <summary>
    /// Starts at 10 so the first Shoot makes it (10+1)%3 = 2, a bullet. From then on every third
    /// shot is a splash.
    /// </summary>
    private byte bulletCounter = 10;				//Used to fire the bullets in threes - 0 is a splash, 1 & 2 are bullets.
    private Vector3 shootPos;						//Position the gun is currently shooting at
    private Vector3 shootPosVelocity;				//Current velocity
    private float spinUpStartTime;					//Time that spin up started
    private float jamStartTime;						//Time that it jammed
    private float lastShoot;						//Time that it last fired
    private float damageCounter = 0f;
    private float spinSpeed = 0f;					//Current barrel spin speed
    private float vertAngle = 0;					//Vertical firing angle
    private float horAngle = 0;						//Horizontal firing angle

    public enum GunState {Firing, SpinningUp, Jammed, NotFiring}; // Jammed means the player blocked bullets too much
    public GunState gunState { get; private set; }				//Current state of gun
    public int NumberOfJams { get; private set; }				//For score purposes;
    public float LastJamTime { get { return jamStartTime; } }	//For score purposes;
    public ActorController.ActorAlignment Alignment { get { return ActorController.ActorAlignment.ENEMY; } }
    public bool IsValidTarget { get { return false; } }
	public bool IsBlocking { get { return false; } }
    public bool AlwaysTargetable { get { return true; } }
    public float TargetSizeScale { get { return 1f; } }

    public float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
    {
		//Make the ricochet sound
		SoundBank.Play (soundRicochet, transform.position);
        return 0;
    }

    void Start ()
	{
        restartTimer = -1f;
		gunState = GunState.NotFiring;
        shellCasings.Stop();
    }

	public void OnStart(Vector3 startPos)
	{
		shootPos = startPos;
		// Called with zero speed so only the rotators snap to startPos. Any velocity is cleared a
		// few lines later.
		UpdateFiringPos(0);
		//Start it in a not firing state - because it will call spinup right after that's set
		StopFiring();	
		SpinUp();
		restartTimer = -1;
		NumberOfJams = 0;
		shootPosVelocity = Vector3.zero;
		spinSpeed = 0;
    }

    void Update ()
	{
        if (BsSceneController.InstanceExists && BsSceneController.Instance.Paused)
        {
			return;
		}
		
		switch(gunState)
		{
			case GunState.Firing:	//If its firing
				//Check to see if its time to fire		
				if(Time.time > lastShoot + fireInterval)
				{
					lastShoot = Time.time;
					Shoot();
                    if (!shellCasings.isPlaying || !shellCasings.enableEmission)
                    {
                        Debug.Log("Casings go!");
                        shellCasings.Play();
                        shellCasings.enableEmission = true;
                    }
				}

				UpdateFiringPos( Time.deltaTime );

				// The jam check runs after Shoot so a hit from this frame can trip it at once.
				if(jamCounter >= jamThreshold)
					Jam();
                else if (PlayerController.InstanceExists && !PlayerController.Instance.isAlive)
                {
                    StopFiring();
                }

                spinSpeed = Mathf.Min (spinSpeed + spinSpeedAccelerate * Time.deltaTime, maxSpinSpeed);

				break;
			case GunState.SpinningUp:
				//Check to see if the gun's finished spinning and can start firing
				if(Time.time >= spinUpStartTime + spinUpTime)
				{
					gunState = GunState.Firing;
                    // EffectBank may be missing, so every effect call is guarded and skipped when
                    // it is absent.
                    var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
                    if (effects != null)
                    {
       				    effects.StartEmitParticles(muzzleFlash, this.emitPoint, Vector3.zero, Quaternion.AngleAxis(-90.0f, Vector3.up));
                    }
                    // Stop and loop
                    if (spinUpSound != null && spinUpSound.AudioSource != null && spinUpSound.AudioSource.isPlaying)
                    {
                        spinUpSound.AudioSource.loop = false;
                        spinUpSound.FadeOutAndStop(0.5f);
                    }

                    // firingSound is only set when Play succeeds. StopFiring null-checks it before
                    // fading it out.
                    if (SoundBank.Play(soundFire, transform.position, out firingSound))
                    {
                        firingSound.AudioSource.loop = true;
                    }
				}
				spinSpeed = Mathf.Min (spinSpeed + spinSpeedAccelerate * Time.deltaTime, maxSpinSpeed);
				break;
			case GunState.Jammed:
				if(Time.time >= jamStartTime+jamClearTime)
				{
					SpinUp();
				}
				// Spin-down is 0.3 of the spin-up acceleration: 360*0.3 = 108 deg/s², so from 720
				// deg/s it takes about 6.7 s to stop.
				spinSpeed = Mathf.Max (spinSpeed - spinSpeedAccelerate * Time.deltaTime * 0.3f, 0);
				break;
			case GunState.NotFiring:
                // counting down to restart?
                if (restartTimer > 0)
                {
                    restartTimer -= Time.deltaTime;
                    if (restartTimer <= 0)
                    {
                        SpinUp();
                        restartTimer = -1;
                    }
                }
				spinSpeed = Mathf.Max (spinSpeed - spinSpeedAccelerate * Time.deltaTime * 0.3f, 0);
				break;
		}
		barrelRotator.RotateAroundLocal(Vector3.forward, spinSpeed * Time.deltaTime * Mathf.Deg2Rad);

		// Cooling only happens outside Firing, and at a random rate averaging half of
		// gunCoolSpeed. While firing, the counter only grows.
		if(gunState != GunState.Firing)
			jamCounter = Mathf.Max(jamCounter-Random.value*gunCoolSpeed*Time.deltaTime, 0);
	}

	/// <summary>
	/// Restarts the spin-up timer from any state, so calling this again delays firing.
	/// </summary>
	public void SpinUp()
	{
        // Store the sound so it can be faded out once firing starts
        SoundBank.Play (soundSpinUp, transform.position, out spinUpSound);
		spinUpStartTime = Time.time;
		gunState = GunState.SpinningUp;

	}

	public void StopFiring()
	{	//Make sure we are stoping a firing - which means a spin down
        if (gunState == GunState.Firing)
        {
            if (firingSound != null && firingSound.AudioSource != null && firingSound.AudioSource.isPlaying)
            {
                firingSound.AudioSource.loop = false;
                firingSound.FadeOutAndStop(0.5f);
            }
            SoundBank.Play(soundSpinDown, transform.position);
        }
        if (shellCasings.isPlaying)
        {
            shellCasings.Stop();
        }
		gunState = GunState.NotFiring;
		shootPosVelocity = Vector3.zero;
		var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
        if (effects != null)
        {
		    effects.StopEmitParticles(muzzleFlash);
        }
	}

    public void Jam()
    {
        // StopFiring sets NotFiring, so Jammed must be assigned after it.
        StopFiring();
		gunState = GunState.Jammed;
        jamStartTime = Time.time;
        jamCounter = 0;
        NumberOfJams++;
    }

    private void Shoot()
    {
        Vector3 shotPos = shootPos;
        PlayerController player = PlayerController.Instance;
        bool hit = false;

        // The byte wraps the counter to 0..2. Value 0 is the splash shot aimed below the floor; 1
        // and 2 are aimed at the player.
        bulletCounter = (byte)((bulletCounter + 1) % 3);
        Vector3 dir;
        Ray ray;

		if(bulletCounter != 0)
		{
            // Aims between half and full fireHeight above the aim point so bullets cross the
            // player's body.
            shotPos.y += Random.Range(fireHeight / 2, fireHeight);
            dir = shotPos - emitPoint.position;
            ray = new Ray(emitPoint.position, dir);

            // A diving player is never hit and takes no damage, but the shot still shows tracer
            // and dust.
            if (!player.isDiving)
            {
                RaycastHit hitInfo;

                // The ray length gets 0.5 extra so a player standing just past the aim point still
                // registers.
                if (player.collider.Raycast(ray, out hitInfo, dir.magnitude + 0.5f))
                {
                    // Maps damageCounter 0..1 onto 1+cos(πc/2+π), which rises from 0 to 1. At c =
                    // 0.5 it gives about 0.29, so damage is about 5.29 with the defaults.
                    float rescaledCounter = 1 + Mathf.Cos(damageCounter * 0.5f * Mathf.PI + Mathf.PI);
                    player.TakeDamage(this.gameObject, Mathf.Lerp(minDamage, maxDamage, rescaledCounter), -1, 0, "bloodSprayWilliam", "bloodSprayWilliam", 0, DamageType.HeavyRanged, false);
                    jamCounter += hitJamBonus;
                    hit = true;
                }
                Debug.DrawRay(emitPoint.position, dir);
            }        
		}
		else
		{
			shotPos.y -= Random.Range(minSplashOffset, maxSplashOffset);
            dir = shotPos - emitPoint.position;
            ray = new Ray(emitPoint.position, dir);
		}

        var effects = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
        
		if (hit)
        {
            // damageCounter ramps by frame time per hit and decays on each miss, clamped to 0..1.
            // A steady stream of hits is needed to reach maxDamage.
            damageCounter = Mathf.Clamp01(damageCounter + Time.deltaTime);
        }
		else
        {
            damageCounter = Mathf.Clamp01(damageCounter - Time.deltaTime);
            // No hit - display dust effect
            if (effects != null)
            {
				// Dust lands where the ray meets the world y = 0 plane. A ray that never reaches
				// it emits no dust.
				Plane playerPlane = new Plane(Vector3.up, Vector3.zero);

				float distance;
				if(playerPlane.Raycast(ray, out distance))
				{
					var pos = ray.GetPoint(distance);
         			effects.EmitParticles(dustEffect, pos, Quaternion.identity, false);
				}
            }
        }

        if (effects != null)
        {
            Quaternion rot = Quaternion.Euler(vertAngle, horAngle + 90, 0);
            effects.EmitParticles(tracer, emitPoint.transform.position, rot, false);
        }
		
		// Every shot adds up to 1, so even steady misses eventually jam the gun.
		jamCounter += Random.value;
    }

    private void UpdateFiringPos(float SpeedScale)
    {
        PlayerController player = PlayerController.Instance;

        // Moves the aim point with acceleration toward the player instead of snapping. Inside
        // turnPositionThreshold it brakes at twice the rate.
        Vector3 aimVect = player.transform.position - shootPos;
        if (aimVect.sqrMagnitude < turnPositionThreshold * turnPositionThreshold)
        {
            shootPosVelocity = MoveToZero(shootPosVelocity, turnAccelerate * SpeedScale * 2f);
        }
        else
        {
            shootPosVelocity += aimVect.normalized * turnAccelerate * SpeedScale;
        }

        // Speed is capped at maxTurnSpeed by comparing squared lengths, which avoids a square
        // root.
        if (shootPosVelocity.sqrMagnitude > maxTurnSpeed * maxTurnSpeed)
        {
            shootPosVelocity = shootPosVelocity.normalized * maxTurnSpeed;
        }

        shootPos += shootPosVelocity * Time.deltaTime;

        Vector3 relTarg = transform.InverseTransformDirection(shootPos - emitPoint.transform.position);
        // The angles are clamped, so a player outside the arc is aimed at from the edge of the
        // arc. The aim point itself keeps moving.
        vertAngle = Mathf.Clamp(Mathf.Atan2(-relTarg.y, relTarg.z) * Mathf.Rad2Deg, -maxVerticalRotation, maxVerticalRotation);
        horAngle = Mathf.Clamp(Mathf.Atan2(relTarg.x, relTarg.z) * Mathf.Rad2Deg, -maxHorizontalRotation, maxHorizontalRotation);

        Quaternion tempRot;
        tempRot = horizontalRotator.localRotation;
		tempRot.eulerAngles = new Vector3(0, horAngle, 0);
        horizontalRotator.localRotation = tempRot;

        tempRot = verticalRotator.localRotation;
        tempRot.eulerAngles = new Vector3(vertAngle, 0, 0);
        verticalRotator.localRotation = tempRot;
        
    }

    /// <summary>
    /// Shrinks each axis toward zero by its share of amount², and sets an axis to 0 when it would
    /// cross over. A zero vector stays zero.
    /// </summary>
    private Vector3 MoveToZero(Vector3 vector, float amount)
    {
        // Sign here means either + or - (and 0)
        Vector3 xn = vector.normalized * amount * amount;
        float xs = Mathf.Sign(vector.x);
        vector.x -= xn.x;
        if (vector.x == 0 || Mathf.Sign(vector.x) != xs)
        {
            vector.x = 0;
        }
        xs = Mathf.Sign(vector.y);
        vector.y -= xn.y;
        if (vector.y == 0 || Mathf.Sign(vector.y) != xs)
        {
            vector.y = 0;
        }
        xs = Mathf.Sign(vector.z);
        vector.z -= xn.z;
        if (vector.z == 0 || Mathf.Sign(vector.z) != xs)
        {
            vector.z = 0;
        }

        return vector;
    }

    public void Reset()
    {
        // Emission is turned off so the Firing branch re-enables it on the next shot.
        shellCasings.enableEmission = false;
        StopFiring();
        NumberOfJams = 0;
        restartTimer = -1;
        shootPosVelocity = Vector3.zero;
        spinSpeed = 0f;
    }
}
