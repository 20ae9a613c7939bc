/*
 * Shooting-gallery target that dies from its first damaging hit: TakeDamage starts a short delayed
 * death, which emits the DeathEffect particles and destroys the object. It counts as a valid
 * target only while alive and while its ParentController is the scene's current controller.
 */
using System.Collections;
using UnityEngine;

public class Buzzard : MonoBehaviour, IDamageable
{
    public string DeathEffect = "feathersExplode";

    public BsShootingGalleryController ParentController {get; set;}
    public bool Alive {get; private set;}

    public ActorController.ActorAlignment Alignment
    {
        get
        {
            return ActorController.ActorAlignment.ENEMY;
        }
    }
    
    public bool IsValidTarget
    {
        get
        {
            if (ParentController!=null && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController == ParentController && Alive)
                return true;
            return false;
        }
    }
    
    public bool IsBlocking
    {
        get
        {
            return false;
        }
    }
    
    public bool AlwaysTargetable
    {
        get
        {
            return true;
        }
    }
    
    public float TargetSizeScale
    {
        get
        {
            return 0.95f;
        }
    }
    
    public float TakeDamage(GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable)
    {
	    // Zero or negative damage is passed back without any effect.
	    if (dmg <= 0)
			return dmg;
        // DelayedDeath clears Alive before its first wait, so further hits before destruction
        // return dmg without starting another coroutine.
        if (Alive)
            StartCoroutine(DelayedDeath());
        return dmg;
    }
    
	/// <summary>
	/// Alive stays false until Start runs, so the buzzard is not a valid target before then.
	/// </summary>
	private void Start()
	{
        Alive = true;
	}
    
    private IEnumerator DelayedDeath()
    {
        Alive = false;
        yield return new WaitForSeconds(0.1f);
        // Particles are emitted at the collider's bounds centre only when an EffectBank exists and
        // a collider is present; the object is destroyed either way.
        if (SyberioExplicitSingletonComponent<EffectBank>.InstanceExists && collider != null)
            SyberioExplicitSingletonComponent<EffectBank>.Instance.EmitParticles(DeathEffect, collider.bounds.center, Quaternion.identity, false);
        Destroy(gameObject);
    }
}
