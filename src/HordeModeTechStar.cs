using UnityEngine;

public class HordeModeTechStar : MonoBehaviour {
    /// <summary>
    /// Scale to set ourselves to when fully attached
    /// </summary>
    public float MaxScale = 2;
    /// <summary>
    /// Scale to shrink down to as we fade
    /// </summary>
    public float MinScale = 0.1f;
    /// <summary>
    /// Top speed of attraction when we come unattached from the player
    /// </summary>
    public float MaxAttractionForce;
    /// <summary>
    /// Force we knock ourselves away with when knocked away
    /// </summary>
    public float KnockOffForce = 5;
    /// <summary>
    /// Raw Y knockback
    /// </summary>
    public float MaxKnockOffForceY = 0.75f;
    /// <summary>
    /// Speed we rotate at
    /// </summary>
    public float RotateSpeed = 70;
    /// <summary>
    /// Root transform of this star that we can compare our rotation to
    /// </summary>
    public Transform RootTransform;

    /// <summary>
    /// Speed we rotate as we bob
    /// </summary>
    public float BobSpeed = 1.0995574f;
    /// <summary>
    /// Height we bob along
    /// </summary>
    public float BobExtent = 0.3f;
    /// <summary>
    /// Starting Y pos we are deemed to bob along
    /// </summary>
    private float StartY = float.NaN;

    /// <summary>
    /// Current amount of attraction we feel towards a player
    /// </summary>
    private float AttractForce;
    /// <summary>
    /// Axis of rotation we move relative to
    /// </summary>
    private Vector3 rotateAxis, metaRotateAxis;
    /// <summary>
    /// Amount we have gone along our sin wave path
    /// </summary>
    private float BobAmount;
    /// <summary>
    /// Lifetime of this star when attached
    /// </summary>
    private float Lifetime;
    /// <summary>
    /// Lifetime we have left when we are attached
    /// </summary>
    private float RemainingLifetime;
    /// <summary>
    /// Has this been knocked off its parent?
    /// </summary>
    public bool Detached { get; private set; }
    /// <summary>
    /// The parent this star is attached to
    /// </summary>
    public ActorController Parent { get; private set; }
    /// <summary>
    /// The actor that is knocking us away
    /// </summary>
    public ActorController DetachingActor { get; private set; }

    /// <summary>
    /// Cached effect that keeps this star attached until it is knocked off
    /// </summary>
    private HordeModeStarEffect _effect;
    /// <summary>
    /// Dealing with our star still being attached to someone
    /// </summary>
    private HordeModeStarEffect Effect {
        get {
            if (_effect == null) _effect = new HordeModeStarEffect(this);
            return _effect;
        }
    }

    void Start() {
        rotateAxis = Random.onUnitSphere;
        metaRotateAxis = Random.onUnitSphere;
    }
	
	void Update() {
        if (Parent != null) {
            if (!Detached) {
                // NaN means the base height is not yet recorded; it is read once, whatever its sign.
                if (float.IsNaN(StartY)) StartY = transform.localPosition.y;
        	    // The rotation axis itself turns around a second random axis, so the spin keeps
        	    // changing direction.
        	    rotateAxis = Quaternion.AngleAxis(RotateSpeed * Time.deltaTime, metaRotateAxis) * rotateAxis;
                transform.RotateAround(rotateAxis, RotateSpeed * Mathf.Deg2Rad * Time.deltaTime);

                BobAmount += BobSpeed * Time.deltaTime;
                Vector3 currentPosition = transform.localPosition;
                currentPosition.y = Mathf.Sin(BobAmount) * BobExtent + StartY;
                transform.localPosition = currentPosition;
                
                RemainingLifetime -= Time.deltaTime;
                // The star ends early if its holder is dazed or dead.
                if (RemainingLifetime <= 0 || Parent.curStateName == "dazed" || !Parent.isAlive) Fizzle();
                else {
                    // This is an ease-out shrink. At half the life left, 1-(0.5*0.5) = 0.75, which
                    // puts the scale three quarters of the way from MinScale to MaxScale.
                    float lifeAfterEaseInOut = RemainingLifetime / Lifetime;
                    lifeAfterEaseInOut = 1 - lifeAfterEaseInOut;
                    lifeAfterEaseInOut *= lifeAfterEaseInOut;
                    lifeAfterEaseInOut = 1 - lifeAfterEaseInOut;
                    lifeAfterEaseInOut = Mathf.Lerp(MinScale, MaxScale, lifeAfterEaseInOut);
                    transform.localScale = new Vector3(lifeAfterEaseInOut, lifeAfterEaseInOut, lifeAfterEaseInOut);
                }
            }
            else if(AttractForce < MaxAttractionForce) {
                // The pull reaches its maximum in about two seconds once detached.
                AttractForce = Mathf.Min(MaxAttractionForce, AttractForce + Time.deltaTime * MaxAttractionForce * 0.5f); //Ramp up the speed a little bit
            }
        }
	}

    /// <summary>
    /// Update the effects of our rigidbody physics every time-step
    /// </summary>
    private void FixedUpdate() {
        if (Parent != null && Detached && DetachingActor != null && rigidbody != null) {
            Vector3 dirToPlayer = DetachingActor.PelvisBone.position - rigidbody.transform.position;
            Vector3 newDir = Vector3.Normalize(dirToPlayer);
            rigidbody.AddForce(newDir * AttractForce);

            // A small upward acceleration is added while the star is below the pelvis of the actor
            // it is pulled toward.
            if (rigidbody.position.y < DetachingActor.PelvisBone.position.y) rigidbody.AddForce(Vector3.up, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Star picked up by an actor
    /// </summary>
    /// <param name="other"></param>
    void OnTriggerEnter(Collider other) {
        // Only the actor that knocked the star off can collect it.
        if (Detached && DetachingActor != null && other.gameObject == DetachingActor.gameObject) {
            // Fizzle runs before the collect call and clears Parent, so Update and FixedUpdate
            // stop acting on the star.
            Fizzle();
            DetachingActor.CollectBlueStar();
        }
    }

    /// <summary>
    /// Attach this tech star to an enemy
    /// </summary>
    /// <param name="actor"></param>
    /// <param name="life"></param>
    public void AttachTo(EnemyController actor, float life) {
        gameObject.SetActiveRecursively(true);
        Parent = actor;
        Lifetime = life;
        RemainingLifetime = life;
        RootTransform.parent = actor.PelvisBone;
        RootTransform.localPosition = Vector3.zero;
        RootTransform.localRotation = Quaternion.identity;
        transform.localPosition = new Vector3(0, actor.BlueStarOffset, 0);
        // Resetting to NaN makes Update record a new bob base height after the new local position
        // is set.
        StartY = float.NaN; //Recalculate our bob at all times when re-attached

        SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles("pickupSpawn", transform.position, Quaternion.identity);
        SoundBank.Play("starSpawn");

        // Kinematic with no collider keeps the star fixed to the pelvis and stops anyone
        // collecting it while attached.
        if (rigidbody != null) rigidbody.isKinematic = true;
        if (collider != null) collider.enabled = false;
        Detached = false;

        if (Effect != null) actor.AttachNewEffect(Effect);
    }
    /// <summary>
    /// Detach from our enemy and get free from the collision of this effect to do that
    /// </summary>
    /// <param name="actorToApproach">Actor we will be drawn towards once detached</param>
    public void Detach(ActorController actorToApproach) {
        if (Effect != null) Effect.End();
        
        Detached = true;
        DetachingActor = actorToApproach;
        transform.localScale = new Vector3(MaxScale, MaxScale, MaxScale);
        RootTransform.parent = null;

        if (rigidbody != null) {
            rigidbody.isKinematic = false;
            // DetachingActor is read here before the null check further down, so a null actor
            // while a rigidbody is present fails at this line.
            Vector3 knockbackDir = Vector3.Normalize(rigidbody.transform.position - DetachingActor.PelvisBone.position);
            knockbackDir *= KnockOffForce;
            // Y is set directly rather than scaled, so every knock-off gets the same upward
            // impulse.
            knockbackDir.y = MaxKnockOffForceY;
            rigidbody.AddForce(knockbackDir, ForceMode.Impulse);
        }
        if (collider != null) collider.enabled = true; //Need to be done after so we don't immediately hit us
        if (actorToApproach == null) {
            Debug.LogWarning("Tech star detached by something that wasn't an actor?");
            Fizzle();
        }
    }
    /// <summary>
    /// Called when we reach our end of life for whatever reason.  We need to fade away
    /// </summary>
    public void Fizzle() {
        if (Effect != null) Effect.End();
        SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles("pickupCollect", transform.position, Quaternion.identity);
        Parent = null;
        // The star is deactivated rather than destroyed, so AttachTo can use it again.
        gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Temporary effect to give the "star" the effect of being attached to an actor until it gets detached
    /// </summary>
    private class HordeModeStarEffect : ActorEffect {
        protected HordeModeTechStar Star;

        public HordeModeStarEffect(HordeModeTechStar Star) : base() {
            this.Star = Star;
        }

        /// <summary>
        /// Get detached when the player hits us
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="Damage"></param>
        /// <param name="damageType"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override float TakeDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject source) {
            // Only hits from the player can detach the star. Damage is still passed on to the base
            // effect either way.
            if (PlayerController.InstanceExists && source == PlayerController.Instance.gameObject) { //Source isn't the player?  No effect.
                bool hasForcePerk = BsHordeModeSceneController.InstanceExists ? BsHordeModeSceneController.Instance.CombatController.HasForcePerk : false;
                // Only haymakers knock the star off, unless the force perk is active, in which
                // case any player hit does.
                if (damageType == DamageType.Haymaker || damageType == DamageType.ChargedHaymaker || hasForcePerk) { //Haymakers get them off
                    Star.Detach(source.GetComponent<ActorController>());
                }
            }
            return base.TakeDamage(ctrl, Damage, damageType, source);
        }
    }
}
