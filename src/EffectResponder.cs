/*
 * Groups particle emitters and systems, trail renderers or custom effects into named sets, each of
 * which can be fired at a world position or attached under a parent transform with local offsets.
 * Before the particle set reparents its effects, it records their parents in one array: emitters
 * come first, then systems offset by Emitters.Length. It puts those parents back at the start of
 * the next emit or when RestoreParents is called. The trail set keeps a single previous parent and
 * restores it on Cancel. The copy methods instantiate duplicates under the same parents. The
 * warmup methods pass shared materials to ShaderWarmupManager when an instance exists.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds the name and responder list common to the particle, trail and custom sets.
/// </summary>
public abstract class EffectSet
{
	public String EffectSetName = String.Empty;
	public EffectResponder[] AttachedResponders = null;
}
	
[Serializable]
public class EffectSetParticles : EffectSet
{
	public ParticleEmitter[] Emitters;
	public ParticleSystem[] Systems;
	
	public bool On = false;
	
	public int numCopies = 1;
	
	public bool Warmup = false;

	/// <summary>
	/// Has one slot per emitter, followed by one per system. It stays null until the first emit of
	/// any kind allocates it.
	/// </summary>
	private Transform[] previousParents = null;
	
	/// <summary>
	/// Every "_0" in the name becomes "_" plus the id, so "Spark_0" with id 3 gives "Spark_3". Only
	/// the name and the instantiated emitters and systems are carried over; On, numCopies and
	/// Warmup keep their defaults.
	/// </summary>
	public EffectSetParticles MakeCopy(int id)
	{
		EffectSetParticles newSet = new EffectSetParticles();
		
		newSet.EffectSetName = EffectSetName.Replace("_0", "_" + id);
		
		newSet.Emitters = new ParticleEmitter[this.Emitters.Length];
		for( int ii = 0; ii < this.Emitters.Length; ++ii )
		{
			ParticleEmitter emitter = this.Emitters[ii];
			
			Transform parent = emitter.transform.parent;
			
			// Instantiate does not keep the source's parent, so the clone is reattached to it on
			// the next line.
			newSet.Emitters[ii] = MonoBehaviour.Instantiate(emitter) as ParticleEmitter;
			
			newSet.Emitters[ii].transform.parent = parent;
		}
		
		newSet.Systems = new ParticleSystem[this.Systems.Length];
		for( int ii = 0; ii < this.Systems.Length; ++ii )
		{
			ParticleSystem system = this.Systems[ii];
			
			Transform parent = system.transform.parent;
			
			newSet.Systems[ii] = MonoBehaviour.Instantiate(system) as ParticleSystem;
			
			newSet.Systems[ii].transform.parent = parent;
		}
		
		return newSet;
	}
	
	/// <summary>
	/// Works like MakeCopy(int) but keeps the name unchanged.
	/// </summary>
	public EffectSetParticles MakeCopy()
	{
		EffectSetParticles newSet = new EffectSetParticles();
		
		newSet.EffectSetName = EffectSetName;
		
		newSet.Emitters = new ParticleEmitter[this.Emitters.Length];
		for( int ii = 0; ii < this.Emitters.Length; ++ii )
		{
			ParticleEmitter emitter = this.Emitters[ii];
			
			Transform parent = emitter.transform.parent;
			
			newSet.Emitters[ii] = MonoBehaviour.Instantiate(emitter) as ParticleEmitter;
			
			newSet.Emitters[ii].transform.parent = parent;
		}
		
		newSet.Systems = new ParticleSystem[this.Systems.Length];
		for( int ii = 0; ii < this.Systems.Length; ++ii )
		{
			ParticleSystem system = this.Systems[ii];
			
			Transform parent = system.transform.parent;
			
			newSet.Systems[ii] = MonoBehaviour.Instantiate(system) as ParticleSystem;
			
			newSet.Systems[ii].transform.parent = parent;
		}
		
		return newSet;
	}

	public bool Emit(Vector3 position, Quaternion orientation)
	{
        // After the first call, each effect is first put back under the parent recorded last time.
        // A set attached by an earlier emit is then re-recorded with its earlier parent rather
        // than the attach target.
        if (previousParents == null)
        {
            previousParents = new Transform[Emitters.Length + Systems.Length];
        }
        else
        {
            RestoreParents();
        }

		for (int i=0; i<Emitters.Length; i++)
		{
			if (Emitters[i])
			{
                Emitters[i].gameObject.active = true;
                
                previousParents[i] = Emitters[i].transform.parent;

				// Places the effect in world space and leaves its current parent in place.
				Emitters[i].transform.position = position;
				Emitters[i].transform.rotation = orientation;
				Emitters[i].Emit();
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if (Systems[i])
			{
                Systems[i].gameObject.active = true;
                
                // Systems are stored after the emitters. With 2 emitters, system 0 goes into slot
                // 2.
                previousParents[i+Emitters.Length] = Systems[i].transform.parent;

				Systems[i].transform.position = position;
				Systems[i].transform.rotation = orientation;
				Systems[i].Play();
			}
		}
		
		return true;
	}

	public bool Emit(Transform parent, Vector3 position, Quaternion orientation)
	{
		if (previousParents == null)
        {
            previousParents = new Transform[Emitters.Length + Systems.Length];
        }
        else
        {
            RestoreParents();
        }

        for (int i=0; i<Emitters.Length; i++)
		{
			if (Emitters[i])
			{
                Emitters[i].gameObject.active = true;
                
                previousParents[i] = Emitters[i].transform.parent;

				// The parent is set before the local rotation and position so that both are
				// relative to the new parent.
				Emitters[i].transform.parent = parent;
				Emitters[i].transform.localRotation = orientation;
				Emitters[i].transform.localPosition = position;
				Emitters[i].Emit();
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if (Systems[i])
			{
                Systems[i].gameObject.active = true;
                
                previousParents[i+Emitters.Length] = Systems[i].transform.parent;
                
				Systems[i].transform.parent = parent;
				Systems[i].transform.localRotation = orientation;
				Systems[i].transform.localPosition = position;
				Systems[i].Play();
			}
		}
		
		return true;
	}

	public bool StartEmit(Vector3 position, Quaternion orientation)
	{
		if (previousParents == null)
        {
            previousParents = new Transform[Emitters.Length + Systems.Length];
        }
        else
        {
            RestoreParents();
        }

        for (int i=0; i<Emitters.Length; i++)
		{
			if (Emitters[i])
			{
                Emitters[i].gameObject.active = true;
                
                previousParents[i] = Emitters[i].transform.parent;
                
				Emitters[i].transform.position = position;
				Emitters[i].transform.rotation = orientation;
				// StartEmit turns on continuous emission. On becomes true only if at least one
				// entry is non-null.
				Emitters[i].emit = true;
				this.On = true;
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if (Systems[i])
			{
                Systems[i].gameObject.active = true;
                
                previousParents[i+Emitters.Length] = Systems[i].transform.parent;

				Systems[i].transform.position = position;
				Systems[i].transform.rotation = orientation;
				Systems[i].Play();
				this.On = true;
			}
		}
		
		return true;
	}

	public bool StartEmit(Transform parent, Vector3 position, Quaternion orientation)
	{
		if (previousParents == null)
        {
            previousParents = new Transform[Emitters.Length + Systems.Length];
        }
        else
        {
            RestoreParents();
        }

        for (int i=0; i<Emitters.Length; i++)
		{
			if (Emitters[i])
			{
                Emitters[i].gameObject.active = true;
                
                previousParents[i] = Emitters[i].transform.parent;

				Emitters[i].transform.parent = parent;
				Emitters[i].transform.localRotation = orientation;
				Emitters[i].transform.localPosition = position;
				Emitters[i].emit = true;
				this.On = true;
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if (Systems[i])
			{
                Systems[i].gameObject.active = true;
                
                previousParents[i+Emitters.Length] = Systems[i].transform.parent;

				Systems[i].transform.parent = parent;
				Systems[i].transform.localRotation = orientation;
				Systems[i].transform.localPosition = position;
				Systems[i].Play();
				this.On = true;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Stops emission without restoring parents. On is cleared only if some entry is non-null.
	/// </summary>
	public bool StopEmit()
	{
		for (int i=0; i<Emitters.Length; i++)
		{
			if (Emitters[i])
			{
				Emitters[i].emit = false;
				this.On = false;
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if (Systems[i])
			{
				Systems[i].Stop();
				this.On = false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Each effect present is returned to its recorded parent, which is null when it had no
	/// parent.
	/// </summary>
	public void RestoreParents()
	{
		for (int i=0; i<Emitters.Length; i++)
		{
			if( Emitters[i] )
			{
				// If no emit has yet allocated the array, this does nothing.
				if( previousParents != null )
				{
					Emitters[i].transform.parent = previousParents[i];
				}
			}
		}
		
		for (int i=0; i<Systems.Length; i++)
		{
			if( Systems[i] )
			{
				if( previousParents != null )
				{
					Systems[i].transform.parent = previousParents[i+Emitters.Length];
				}
			}
		}
	}

	/// <summary>
	/// Only runs when a ShaderWarmupManager instance exists. Every shared material on each present
	/// emitter's and system's renderer is passed to it.
	/// </summary>
	public void WarmupShaders()
	{
		if( ShaderWarmupManager.InstanceExists )
		{
			ShaderWarmupManager manager = ShaderWarmupManager.Instance;
			
            for (int i=0; i<Emitters.Length; i++)
            {
            	ParticleEmitter emitter = Emitters[i];
            	if( emitter && emitter.renderer )
            	{
	            	Material[] materials = emitter.renderer.sharedMaterials;
	            	for( int j = 0; j < materials.Length; ++j )
	            	{
	            		manager.WarmupMaterial(materials[j]);
	            	}
	            }
            }
            
            for (int i=0; i<Systems.Length; i++)
            {
            	ParticleSystem system = Systems[i];
            	if( system && system.renderer )
            	{
	            	Material[] materials = system.renderer.sharedMaterials;
	            	for( int j = 0; j < materials.Length; ++j )
	            	{
	            		manager.WarmupMaterial(materials[j]);
	            	}
	            }
            }
		}
	}
}

[Serializable]
public class EffectSetTrail : EffectSet
{
	public AlignedTrailRenderer[] TrailRenderers;

	/// <summary>
	/// One slot is shared by all trail renderers, so the parent of the last renderer processed is
	/// the one Cancel restores.
	/// </summary>
	private Transform previousParent = null;

	/// <summary>
	/// Holds the parent given to the last attached Emit. It lets a repeated emit recognise
	/// renderers that are still attached.
	/// </summary>
	private Transform attachedParent = null;

	public bool Emit(Vector3 position, float duration)
	{
        for (int i=0; i<TrailRenderers.Length; i++)
		{
			if (TrailRenderers[i])
			{
                // The parent is only recorded when the renderer is not already under the last
                // attach target. Re-emitting while still attached therefore keeps the original
                // parent.
                if (attachedParent == null || TrailRenderers[i].transform.parent != attachedParent)
                {
                    previousParent = TrailRenderers[i].transform.parent;
                }
                
				TrailRenderers[i].transform.position = position;
				TrailRenderers[i].Emit(duration);
			}
		}
		
		return true;
	}

	public bool Emit(Transform parent, Vector3 position, float duration)
	{
        for (int i=0; i<TrailRenderers.Length; i++)
		{
			if (TrailRenderers[i])
			{
				// The local rotation is reset before reparenting and the local position is set
				// after it.
				TrailRenderers[i].transform.localRotation = Quaternion.identity;
                
                if (attachedParent == null || TrailRenderers[i].transform.parent != attachedParent)
                {
                    previousParent = TrailRenderers[i].transform.parent;
                }

				TrailRenderers[i].transform.parent = parent;
				TrailRenderers[i].transform.localPosition = position;
				TrailRenderers[i].Emit(duration);
			}
		}
		
		attachedParent = parent;
		
		return true;
	}

	/// <summary>
	/// Returns true as soon as any present renderer is still emitting; returns false for an empty
	/// array.
	/// </summary>
	public bool isEmitting()
	{
        for (int i=0; i<TrailRenderers.Length; i++)
		{
            if (TrailRenderers[i] && TrailRenderers[i].emit)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Only renderers still emitting are cancelled and reparented, and a null previousParent leaves
	/// them where they are.
	/// </summary>
	public void Cancel()
	{
		for (int i=0; i<TrailRenderers.Length; i++)
		{
			if (TrailRenderers[i] && TrailRenderers[i].emit)
			{
	            TrailRenderers[i].CancelTrail();
	            
	            if( previousParent != null )
	            {
					TrailRenderers[i].transform.parent = previousParent;
				}
			}
		}
	}
}

[Serializable]
public class EffectSetCustom : EffectSet
{
	public CustomEffect[] CustomEffects;
	
	public bool Warmup = false;
	
	/// <summary>
	/// A negative newLayer keeps the source layer. Null entries stay null in the copy, and each
	/// clone is reattached to its source's parent.
	/// </summary>
	public EffectSetCustom Clone(int newLayer)
	{
		EffectSetCustom newSet = new EffectSetCustom();
		
		newSet.EffectSetName = EffectSetName;
		
		newSet.CustomEffects = new CustomEffect[this.CustomEffects.Length];
		for( int ii = 0; ii < this.CustomEffects.Length; ++ii )
		{
			CustomEffect effect = this.CustomEffects[ii];
			if( effect != null )
			{
				newSet.CustomEffects[ii] = MonoBehaviour.Instantiate(effect) as CustomEffect;
				
				newSet.CustomEffects[ii].transform.parent = effect.transform.parent;
				
				if( newLayer >= 0 )
				{
					newSet.CustomEffects[ii].gameObject.layer = newLayer;
				}
			}
		}
		
		return newSet;
	}

	public bool Emit(Vector3 position, Quaternion orientation)
	{
		for (int i=0; i<CustomEffects.Length; i++)
		{
			if (CustomEffects[i] != null)
			{
				// Emit is called before the transform is placed. The attached variant attaches
				// before applying the local offsets.
				CustomEffects[i].Emit();
				CustomEffects[i].transform.position = position;
				CustomEffects[i].transform.rotation = orientation;
			}
		}
		
		return true;
	}

	public bool Emit(Transform parent, Vector3 position, Quaternion orientation)
	{
		for (int i=0; i<CustomEffects.Length; i++)
		{
			if (CustomEffects[i] != null)
			{
				CustomEffects[i].Emit();
				CustomEffects[i].AttachTo(parent);
				CustomEffects[i].transform.localPosition = position;
				CustomEffects[i].transform.localRotation = orientation;
			}
		}
		
		return true;
	}

	public bool Cancel()
	{
		for (int i=0; i<CustomEffects.Length; i++)
		{
			if (CustomEffects[i] != null)
			{
				CustomEffects[i].Cancel();
			}
		}
		
		return true;
	}
	
	public bool StopImmediately()
	{
		for (int i=0; i<CustomEffects.Length; i++)
		{
			if (CustomEffects[i] != null)
			{
				CustomEffects[i].StopImmediately();
			}
		}
		
		return true;
	}

	public void WarmupShaders()
	{
		if( ShaderWarmupManager.InstanceExists )
		{
			ShaderWarmupManager manager = ShaderWarmupManager.Instance;
			
            for (int i=0; i<CustomEffects.Length; i++)
            {
            	CustomEffect effect = CustomEffects[i];
            	if( effect )
            	{
					// Passing true includes renderers on inactive children, so materials of
					// effects that are not yet shown are warmed as well.
					foreach( Renderer renderer in effect.GetComponentsInChildren<Renderer>(true) )
					{
		            	Material[] materials = renderer.sharedMaterials;
		            	for( int j = 0; j < materials.Length; ++j )
		            	{
		            		manager.WarmupMaterial(materials[j]);
		            	}
		            }
	            }
            }
		}
	}
}
	
/// <summary>
/// Callbacks for single emits, continuous starts and stops, given either a world location or a
/// parent transform.
/// </summary>
public abstract class EffectResponder : MonoBehaviour
{
	public abstract void OnEmit(EffectSet Effect, Vector3 Location);
	
	public abstract void OnEmit(EffectSet Effect, Transform Parent);
	
	public abstract void OnStartEmit(EffectSet Effect, Vector3 Location);
	
	public abstract void OnStartEmit(EffectSet Effect, Transform Parent);
	
	public abstract void OnStopEmit(EffectSet Effect);
}
	
/// <summary>
/// The operations EffectSetCustom forwards to each custom effect, plus the EffectBank that owns it.
/// </summary>
public abstract class CustomEffect : MonoBehaviour
{
	public abstract void SetLayer(int layer);
	
	public abstract void AttachTo(Transform newParent);
	
	public abstract void Emit();
	
	public abstract void Cancel();
	
	public abstract void StopImmediately();
	
	public EffectBank Owner
	{
		get;
		set;
	}
}
