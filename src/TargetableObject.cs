/*
 * A targeting proxy that registers itself with BSUtil.AddTarget on Start and removes itself on
 * destroy. It forwards its target properties and all damage to another IDamageable, which is found
 * on itself or its children when none is assigned. It falls back to neutral values when there is
 * none.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TargetableObject : MonoBehaviour, IDamageable {
	
	public IDamageable DamageableObject = null;
	
	public ActorController.ActorAlignment Alignment {
		get {
			if ( DamageableObject != null ) {
				return DamageableObject.Alignment;
			}
			// With no linked object, the proxy has no alignment, is never a valid target, never
			// blocks or stays targetable, and uses a size scale of 1.
			return ActorController.ActorAlignment.NONE;
		}
	}
	
	public bool IsValidTarget {
		get {
			if ( DamageableObject != null ) {
				return DamageableObject.IsValidTarget;
			}
			// targetable objects should be invisible, but if they're not tied to
			// a damageable object, they will never be damageable.
			return false;
		}
	}
	
	public bool IsBlocking {
		get {
			if ( DamageableObject != null ) {
				return DamageableObject.IsBlocking;
			}
			return false;
		}
	}
	
	public bool AlwaysTargetable {
		get {
			if ( DamageableObject != null ) {
				return DamageableObject.AlwaysTargetable;
			}
			return false;
		}
	}
	
	public float TargetSizeScale {
		get {
			if ( DamageableObject != null ) {
				return DamageableObject.TargetSizeScale;
			}
			return 1.0f;
		}
	}
	
	// Use this for initialization
	void Start () {
		BSUtil.AddTarget( this );
        if (DamageableObject == null)
        {
            // Each match other than this component overwrites the previous one, so the last one
            // found wins.
            foreach( Component c in GetComponentsInChildren(typeof(IDamageable)) )
            {
                if(c != this)
                    DamageableObject = (IDamageable) c;
            }
        }

        if (DamageableObject == null)
        {
			Debug.Log( "Couldn't find an IDamageable on TargetableObject or its children.", this );
        }
	}
	
	void OnDestroy() {
		BSUtil.RemoveTarget( this );
	}
	
	public float TakeDamage( GameObject source, float dmg, int dmgLevel, float stunTime,
                             string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable )
    {
		// With nothing linked, the damage is dropped and 0 is reported as dealt.
		if ( DamageableObject == null ) {
			return 0.0f;
		}
        return DamageableObject.TakeDamage(source, dmg, dmgLevel, stunTime, damageEffect, blockEffect,
		                                   staggerDistance, damageType, isBlockable);
    }
}
