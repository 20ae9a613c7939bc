/*
 * Wraps each emit call so that an effect missing from this bank is first copied from the main
 * EffectBank singleton, moved onto StoreEffectLayer and added here. The base emit then runs. If
 * neither bank has the effect, the emit returns false without calling the base.
 */
using UnityEngine;

// Effect Bank that copies effects from the main effect bank onto the store's layer
public class StoreEffectBank : EffectBank
{
    /// <summary>
    /// An int property left unset is 0, so copies made before it is assigned land on layer 0.
    /// </summary>
    public int StoreEffectLayer { get; set; }

    /// <summary>
    /// Only Init runs here; the base Awake is not called.
    /// </summary>
    public override void Awake()
    {
        Init();

    }

    public override bool EmitCustom(string effectName, Transform parent, Vector3 position, Quaternion orientation)
    {
        // The || short-circuits: a copy is attempted only when this bank lacks the effect, and a
        // null copy means the main bank cannot supply it either.
        if (HasCustomEffect(effectName) || CopyCustomEffect(effectName) != null)
        {
            return base.EmitCustom(effectName, parent, position, orientation);
        }
        return false;
    }

    public override bool EmitCustom(string effectName, Vector3 position, Quaternion orientation)
    {
        if (HasCustomEffect(effectName) || CopyCustomEffect(effectName) != null)
        {
            return base.EmitCustom(effectName, position, orientation);
        }
        return false;
    }

    public override bool EmitParticles(string effectName, Transform parent, Vector3 position, Quaternion orientation, bool Silent = false)
    {
        if (HasParticleEffect(effectName) || CopyParticleEffect(effectName) != null)
        {
            return base.EmitParticles(effectName, parent, position, orientation, Silent);
        }
        return false;
    }

    public override bool EmitParticles(string effectName, Vector3 position, Quaternion orientation, bool Silent = false)
    {
        if (HasParticleEffect(effectName) || CopyParticleEffect(effectName) != null)
        {
            return base.EmitParticles(effectName, position, orientation, Silent);
        }
        return false;
    }

    public override bool EmitParticlesHere(string effectName)
    {
        if (HasParticleEffect(effectName) || CopyParticleEffect(effectName) != null)
        {
            return base.EmitParticlesHere(effectName);
        }
        return false;
    }

    public override bool StartEmitParticles(string effectName, Transform parent, Vector3 position, Quaternion orientation)
    {
        if (HasParticleEffect(effectName) || CopyParticleEffect(effectName) != null)
        {
            return base.StartEmitParticles(effectName, parent, position, orientation);
        }
        return false;
    }

    public override bool StartEmitParticles(string effectName, Vector3 position, Quaternion orientation)
    {
        if (HasParticleEffect(effectName) || CopyParticleEffect(effectName) != null)
        {
            return base.StartEmitParticles(effectName, position, orientation);
        }
        return false;
    }

    /// <summary>
    /// Returns null in three cases: this bank already has the effect, no main EffectBank exists, or
    /// the main bank has no such effect. A null Clone result also gives null.
    /// </summary>
    private EffectSetCustom CopyCustomEffect(string effectName)
    {
        if (!HasCustomEffect(effectName) && SyberioExplicitSingletonComponent<EffectBank>.InstanceExists && EffectBank.Instance.HasCustomEffect(effectName))
        {
            // Clone takes this object's layer; each non-null custom effect inside is then moved to
            // StoreEffectLayer.
            var effect = EffectBank.Instance.GetCustomEffect(effectName).Clone(gameObject.layer);
            if (effect != null)
            {
                foreach (var custEffect in effect.CustomEffects)
                {
                    if (custEffect != null)
                    {
                        custEffect.SetLayer(StoreEffectLayer);
                    }
                }
                AddEffectSetCustom(effect);
                return effect;
            }
        }
        return null;
    }

    /// <summary>
    /// Same rules as CopyCustomEffect, but the copy's emitter and particle system GameObjects are
    /// all assigned StoreEffectLayer directly.
    /// </summary>
    private EffectSetParticles CopyParticleEffect(string effectName)
    {
        if (!HasParticleEffect(effectName) && SyberioExplicitSingletonComponent<EffectBank>.InstanceExists && EffectBank.Instance.HasParticleEffect(effectName))
        {
            var effect = EffectBank.Instance.GetParticleEffect(effectName).MakeCopy();
            foreach (var emitter in effect.Emitters)
            {
                emitter.gameObject.layer = StoreEffectLayer;
            }
            foreach (var system in effect.Systems)
            {
                system.gameObject.layer = StoreEffectLayer;
            }
            AddEffectSetParticles(effect);
            return effect;
        }
        return null;
    }
}
