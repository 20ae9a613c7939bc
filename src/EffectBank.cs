using UnityEngine;
using System.Collections;

/// <summary>
/// A EffectBank contains EffectSets- indexed collections of GameObjects and Particle Emitters,
/// which can be enabled or disabled at will to play a simple special effect.
/// </summary>
public class EffectBank : SyberioExplicitSingletonComponent<EffectBank>
{
    /// <summary>
    /// These three arrays are iterated without a null check by Init, and the particle and custom
    /// ones by WarmupShaders, so each must be assigned before Awake. An empty array is fine.
    /// </summary>
    public EffectSetParticles[] ParticleSets = null;
    public EffectSetTrail[] TrailSets = null;
    public EffectSetCustom[] CustomSets = null;

    /// <summary>
    /// Each table is keyed by EffectSetName. Registering a second set under an existing name
    /// replaces the first, so the last one registered wins.
    /// </summary>
    protected System.Collections.Hashtable particleSetHash = new System.Collections.Hashtable();
    protected System.Collections.Hashtable trailSetHash = new System.Collections.Hashtable();
    protected System.Collections.Hashtable customSetHash = new System.Collections.Hashtable();
	/// <summary>
	/// Every play, stop and cancel call returns false without logging until Init has finished in
	/// Awake.
	/// </summary>
	private bool hasStarted = false;
	
	/// <summary>
	/// Set only once a ShaderWarmupManager instance exists. Until then, Update tries again every
	/// frame.
	/// </summary>
	private bool ShadersWarmed = false;
	
	// Prepare the shaders used by the effect prefabs, if requested
	private void Update()
	{
		// Start makes the first attempt. This covers the case where the manager appears later than
		// this bank.
		if (ShadersWarmed == false)
			WarmupShaders();
	}
	
	// Prepare the shaders used by this effect bank
	private void WarmupShaders()
	{
		if (ShadersWarmed == false && ShaderWarmupManager.InstanceExists == true)
		{
			// Warm up the particle sets
			foreach (EffectSetParticles particleSet in ParticleSets)
			{
				if (particleSet.Warmup == true)
					particleSet.WarmupShaders();
			}

			// Warm up the custom sets
			foreach (EffectSetCustom customSet in CustomSets)
			{
				if (customSet.Warmup == true)
					customSet.WarmupShaders();
			}
			
			// Set even when no set has Warmup enabled, so warmup is attempted at most once after
			// the manager exists.
			ShadersWarmed = true;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		// Registration happens in Awake so the tables are filled before other components' Start
		// methods can request effects.
		Init();
	}
	
	// Initializes this EffectBank, adding its arrays of particle effect prefabs to its hash
	// of usable effects.
	protected void Init()
	{
		foreach (EffectSetParticles set in ParticleSets)
		{
			AddEffectSetParticles(set);
		}
		foreach (EffectSetTrail set in TrailSets)
		{
			AddEffectSetTrail(set);
		}
		foreach (EffectSetCustom set in CustomSets)
		{
			AddEffectSetCustom(set);
		}
		
		// Forces a full collection each time this component initialises.
		System.GC.Collect();
		
		hasStarted = true;
	}
	
	// Used to setup the shaders used by the particle systems.
	public void Start()
	{
		WarmupShaders();
	}

    /// <summary>
    /// Adds an EffectSetParticles to the particle effect hash.
    /// </summary>
    /// <param name="effectSet"></param>
    public void AddEffectSetParticles(EffectSetParticles effectSet)
    {
        if (effectSet == null)
            return;
        // A duplicate name replaces the older entry instead of letting Hashtable.Add throw.
        if (particleSetHash.ContainsKey(effectSet.EffectSetName))
            particleSetHash.Remove(effectSet.EffectSetName);
        particleSetHash.Add(effectSet.EffectSetName, effectSet);

		// Register the numbered copies of this effect set.
		for (int i = 1; i < effectSet.numCopies; i++)
			AddEffectSetParticles(effectSet.MakeCopy(i));

        // Emitter and system objects start inactive so nothing shows until the set is emitted.
        // Null entries are skipped, but both arrays must exist.
        foreach (ParticleEmitter e in effectSet.Emitters)
        {
            if (e)
                e.gameObject.active = false;
        }
        foreach (ParticleSystem ps in effectSet.Systems)
        {
            if (ps)
                ps.gameObject.active = false;
        }
    }

    /// <summary>
    /// Adds an EffectSetTrail to the trail effect hash.
    /// </summary>
    /// <param name="effectSet"></param>
    public void AddEffectSetTrail(EffectSetTrail effectSet)
    {
        if (effectSet == null)
            return;
        if (trailSetHash.ContainsKey(effectSet.EffectSetName))
            trailSetHash.Remove(effectSet.EffectSetName);
        trailSetHash.Add(effectSet.EffectSetName, effectSet);
    }

    /// <summary>
    /// Adds an EffectSetCustom to the custom effect hash.
    /// </summary>
    /// <param name="effectSet"></param>
    public void AddEffectSetCustom(EffectSetCustom effectSet)
    {
        if (effectSet == null)
            return;

		// Owner is assigned before the set is hashed. The CustomEffects array itself must not be
		// null.
		foreach (CustomEffect effect in effectSet.CustomEffects)
		{
			if (effect != null)
				effect.Owner = this;
		}

        if (customSetHash.ContainsKey(effectSet.EffectSetName))
            customSetHash.Remove(effectSet.EffectSetName);
        customSetHash.Add(effectSet.EffectSetName, effectSet);
    }

    /// <summary>
    /// Returns true if the effect bank has a particle effect corresponding to the supplied name.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public bool HasParticleEffect(string effectName)
    {
        return particleSetHash.ContainsKey(effectName);
    }

    /// <summary>
    /// Returns true if the effect bank has a trail effect corresponding to the supplied name.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public bool HasTrailEffect(string effectName)
    {
        return trailSetHash.ContainsKey(effectName);
    }

    /// <summary>
    /// Returns true if the effect bank has a custom effect corresponding to the supplied name.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public bool HasCustomEffect(string effectName)
    {
        return customSetHash.ContainsKey(effectName);
    }

    /// <summary>
    /// Checks whether the bank has this particle effect, and if so, plays it at a specific position and
    /// orientation, removing itself from its parent (if any).
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool EmitParticles(string effectName, Vector3 position, Quaternion orientation, bool Silent = false)
    {
        // Before Init, a request fails silently even when Silent is false.
        if (!hasStarted)
        {
            return false;
        }
        if (!HasParticleEffect(effectName))
        {
            if (!Silent)
                Debug.LogError("EffectBank: request to play missing particle effect: " + effectName);
            return false;
        }

        EffectSetParticles effectSet = particleSetHash[effectName] as EffectSetParticles;
        // Responders below are told even when Emit returns false. Only a successful emit starts
        // the cleanup coroutine.
        bool result = effectSet.Emit(position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnEmit(effectSet, position);
            }
        }

        if(result)
            StartCoroutine(WaitForEnd(effectSet));
        return result;
    }

    /// <summary>
    /// Checks whether the bank has this particle effect, and if so, plays it at a specific position and
    /// orientation, as a child of the supplied parent transform.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="parent"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool EmitParticles(string effectName, Transform parent, Vector3 position, Quaternion orientation, bool Silent = false)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasParticleEffect(effectName))
        {
            if (!Silent)
                Debug.LogError("EffectBank: request to play missing particle effect: " + effectName);
            return false;
        }

        EffectSetParticles effectSet = particleSetHash[effectName] as EffectSetParticles;
        bool result = effectSet.Emit(parent, position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnEmit(effectSet, parent);
            }
        }

        if(result)
            StartCoroutine(WaitForEnd(effectSet));
        return result;
    }

    public bool EmitParticles(string effectName, Transform parent)
    {
        return EmitParticles(effectName, parent, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Checks whether the bank has this particle effect, and if so, plays it at a specific position and
    /// orientation, removing itself from its parent (if any).
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool StartEmitParticles(string effectName, Vector3 position, Quaternion orientation)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasParticleEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing particle effect: " + effectName);
            return false;
        }

        EffectSetParticles effectSet = particleSetHash[effectName] as EffectSetParticles;
        // No WaitForEnd is started here. Cleanup only begins when StopEmitParticles is called for
        // this name.
        bool result = effectSet.StartEmit(position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, position);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks whether the bank has this particle effect, and if so, plays it at a specific position and
    /// orientation, as a child of the supplied parent transform.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="parent"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool StartEmitParticles(string effectName, Transform parent, Vector3 position, Quaternion orientation)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasParticleEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing particle effect: " + effectName);
            return false;
        }

        EffectSetParticles effectSet = particleSetHash[effectName] as EffectSetParticles;
        bool result = effectSet.StartEmit(parent, position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, parent);
            }
        }
        return result;
    }

    public bool StartEmitParticles(string effectName, Transform parent)
    {
        return StartEmitParticles(effectName, parent, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Stops emitting particle emitters and particle systems in this effect set, and
    /// returns all parented objects to their original positions.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool StopEmitParticles(string effectName)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasParticleEffect(effectName))
        {
            Debug.LogError("EffectBank: request to stop missing particle effect: " + effectName);
            return false;
        }

        EffectSetParticles effectSet = particleSetHash[effectName] as EffectSetParticles;
        bool result = effectSet.StopEmit();

        // Notify responders that the effect has stopped.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStopEmit(effectSet);
            }
        }

        // Unity refuses to start a coroutine on an inactive object, so the else branch cleans up
        // synchronously instead.
        if (result)
        {
            if (this.gameObject.active && this.enabled)
            {
                StartCoroutine(WaitForEnd(effectSet));
            }
            else
            {
                // If we've been destroyed or disabled during the effect, we should deactivate all emitters,
                // and place any parented items back where they should be.  No coroutine will be run in
                // this case.
                effectSet.RestoreParents();
                foreach (ParticleEmitter e in effectSet.Emitters)
                {
                    e.gameObject.active = false;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Emits a particle effect at this object's transform
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool EmitParticlesHere(string effectName)
    {
        // Uses the identity rotation, not this transform's rotation, and always logs a missing
        // name.
        return EmitParticles(effectName, transform.position, Quaternion.identity, false);
    }

    /// <summary>
    /// Checks whether the bank has this trail effect, and if so, plays it at a specific position for
    /// a specific duration.  If position = parent.position, the effect will be parented to the object.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="position"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public virtual bool EmitTrails(string effectName, Vector3 position, float duration)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasTrailEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing trail effect: " + effectName);
            return false;
        }

        EffectSetTrail effectSet = trailSetHash[effectName] as EffectSetTrail;
        // Trail lifetime is handled by the set through the duration. No cleanup coroutine is
        // started for trails.
        bool result = effectSet.Emit(position, duration);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, position);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks whether the bank has this trail effect, and if so, plays it at a specific position for
    /// a specific duration.  If position = parent.position, the effect will be parented to the object.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="position"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public virtual bool EmitTrails(string effectName, Transform parent, Vector3 position, float duration)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasTrailEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing trail effect: " + effectName);
            return false;
        }

        EffectSetTrail effectSet = trailSetHash[effectName] as EffectSetTrail;
        bool result = effectSet.Emit(parent, position, duration);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, parent);
            }
        }
        return result;
    }

    /// <summary>
    /// Emits a trail effect at this object's transform
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool EmitTrailsHere(string effectName, float duration)
    {
        return EmitTrails(effectName, transform.position, duration);
    }

    /// <summary>
    /// Checks whether the bank has this trail effect, and if so, returns whether it is currently
    /// emitting.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool TrailIsEmitting(string effectName)
    {
        // No hasStarted check here. An unknown name, or any call before Init, simply returns false
        // without logging.
        if (!HasTrailEffect(effectName))
            return false;

        EffectSetTrail effectSet = trailSetHash[effectName] as EffectSetTrail;
        return effectSet.isEmitting();
    }

    /// <summary>
    /// Checks whether the bank has this Trail effect, and if so, cancels it immediately.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool CancelTrail(string effectName)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasTrailEffect(effectName))
        {
            Debug.LogError("EffectBank: request to stop missing trail effect: " + effectName);
            return false;
        }

        EffectSetTrail effectSet = trailSetHash[effectName] as EffectSetTrail;
        effectSet.Cancel();
        // Notify responders that the effect has stopped.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStopEmit(effectSet);
            }
        }
        // Returns true whenever the name exists, whatever Cancel did.
        return true;
    }

    /// <summary>
    /// Checks whether the bank has this custom effect, and if so, plays it at a specific position and
    /// orientation, as a child of the supplied parent transform.
    /// 
    /// Note that path effects will typically require the Position to be of the parent transform's.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="parent"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool EmitCustom(string effectName, Transform parent, Vector3 position, Quaternion orientation)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasCustomEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing custom effect: " + effectName);
            return false;
        }

        EffectSetCustom effectSet = customSetHash[effectName] as EffectSetCustom;
        bool result = effectSet.Emit(parent, position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, parent);
            }
        }
        return result;
    }

    public bool EmitCustom(string effectName, Transform parent)
    {
        return EmitCustom(effectName, parent, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Checks whether the bank has this custom effect, and if so, plays it at a specific position and
    /// orientation, removing itself from its parent (if any).
    /// 
    /// Note that path effects will typically require the Position to be of the parent transform's location.
    /// </summary>
    /// <param name="effectName"></param>
    /// <param name="position"></param>
    /// <param name="orientation"></param>
    /// <returns></returns>
    public virtual bool EmitCustom(string effectName, Vector3 position, Quaternion orientation)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasCustomEffect(effectName))
        {
            Debug.LogError("EffectBank: request to play missing custom effect: " + effectName);
            return false;
        }

        EffectSetCustom effectSet = customSetHash[effectName] as EffectSetCustom;
        bool result = effectSet.Emit(position, orientation);

        // Notify responders that the effect has started.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStartEmit(effectSet, position);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks whether the bank has this custom effect, and if so, cancels it immediately.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool CancelCustom(string effectName)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasCustomEffect(effectName))
        {
            Debug.LogError("EffectBank: request to stop missing custom effect: " + effectName);
            return false;
        }

        EffectSetCustom effectSet = customSetHash[effectName] as EffectSetCustom;
        bool result = effectSet.Cancel();

        // Notify responders that the effect has stopped.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStopEmit(effectSet);
            }
        }

        return result;
    }

    /// <summary>
    /// Checks whether the bank has this custom effect, and if so, stops it immediately.
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    public virtual bool StopCustom(string effectName)
    {
        if (!hasStarted)
        {
            return false;
        }
        if (!HasCustomEffect(effectName))
        {
            Debug.LogError("EffectBank: request to stop missing custom effect: " + effectName);
            return false;
        }

        EffectSetCustom effectSet = customSetHash[effectName] as EffectSetCustom;
        bool result = effectSet.StopImmediately();

        // Notify responders that the effect has stopped.
        if (effectSet.AttachedResponders != null)
        {
            for(int i = 0; i < effectSet.AttachedResponders.Length; i++)
            {
                if (effectSet.AttachedResponders[i] != null)
                    effectSet.AttachedResponders[i].OnStopEmit(effectSet);
            }
        }
        return result;
    }

    /// <summary>
    /// Stops all effects of all types.
    /// </summary>
    public void StopAllEffects()
    {
        // The loops only read the tables, so enumerating Keys while stopping is allowed. Before
        // Init all three tables are empty and nothing happens.
        foreach (string eName in particleSetHash.Keys)
        {
            StopEmitParticles(eName);
            ((EffectSetParticles)particleSetHash[eName]).RestoreParents();
        }
        foreach (string eName in trailSetHash.Keys)
        {
            CancelTrail(eName);
        }
        foreach (string eName in customSetHash.Keys)
        {
            StopCustom(eName);
        }
    }

    /// <summary>
    /// Checks associated emitters periodically, deactivating objects when their emitters are
    /// finished.  When all emitters are finished, restores parented objects to their original
    /// positions.
    /// </summary>
    /// <param name="EffectSet"></param>
    /// <returns></returns>
    public IEnumerator WaitForEnd(EffectSetParticles EffectSet)
    {
        bool done = false;

        // Both the loop and the final restore require On to be false. If the set reports On again,
        // for example after being re-emitted, this coroutine ends without touching it.
        while (!done && !EffectSet.On)
        {
            done = true;

            // Finished emitters are deactivated one by one while others may still be running. The
            // set counts as done only when none has particles left.
            for (int i = 0; i < EffectSet.Emitters.Length; i++)
            {
                if (EffectSet.Emitters[i])
                {
                    if (EffectSet.Emitters[i].particleCount > 0)
                        done = false;
                    else
                        EffectSet.Emitters[i].gameObject.active = false;
                }
            }
            for (int i = 0; i < EffectSet.Systems.Length; i++)
            {
                if (EffectSet.Systems[i])
                {
                    // A system that is still playing counts as active even with zero particles, so
                    // a system that has not spawned anything yet keeps the set alive.
                    if (EffectSet.Systems[i].particleCount > 0 || EffectSet.Systems[i].isPlaying)
                        done = false;
                    else
                        EffectSet.Systems[i].gameObject.active = false;
                }
            }

            if (!done)
            {
                // Polls once per frame until every emitter and system is finished.
                yield return null;
            }
        }
        if(!EffectSet.On)
            EffectSet.RestoreParents();
    }


    /// <summary>
    /// In the absence of an EffectSet object, check particle count.
    /// </summary>
    public IEnumerator WaitForEnd(ParticleEmitter[] Emitters)
    {
        bool done = false;
        while (!done)
        {
            done = true;

            // No parents are restored here. An empty array finishes on the first pass without
            // yielding, and a null array throws.
            for (int i = 0; i < Emitters.Length; i++)
            {
                if (Emitters[i])
                {
                    if (Emitters[i].particleCount > 0)
                        done = false;
                    else
                        Emitters[i].gameObject.active = false;
                }
            }
            if (!done)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown name without logging, unlike the play and stop calls.
    /// </summary>
    public EffectSetCustom GetCustomEffect(string name)
    {
        if (HasCustomEffect(name))
        {
            return customSetHash[name] as EffectSetCustom;
        }
        return null;
    }

	public EffectSetParticles GetParticleEffect(string name)
    {
        if (HasParticleEffect(name))
        {
            return particleSetHash[name] as EffectSetParticles;
        }
        return null;
    }

	public EffectSetTrail GetTrailEffect(string name)
    {
        if (HasTrailEffect(name))
        {
            return trailSetHash[name] as EffectSetTrail;
        }
        return null;
    }
}
