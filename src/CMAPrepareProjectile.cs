/*
 * Takes a named projectile from the scene's enemy pool, mounts it at zero local offset on a given
 * transform, and stores it on the actor as ThrowingProjectile, where a later throw action picks it
 * up.
 */
using UnityEngine;


public class CMAPrepareProjectile : CombatMoveAction
{	
	private string ProjectileToCreate;
	private Transform TransformToAttachTo;
	
	public CMAPrepareProjectile( string Projectile, Transform AttachTo )
	{		
		ProjectileToCreate = Projectile;
		TransformToAttachTo = AttachTo;
	}

	public override float Start( ActorController ctrl )
    {		
	
        if ( ctrl.ThrowingProjectile != null )
			Debug.LogError( "Hit CMAPrepareProjectile, but actor already has a projectile" );
	  	else
	   {
			Projectile p = SyberioExplicitSingletonComponent<BsSceneController>.Instance.EnemyPool.GetProjectileInstance( ProjectileToCreate ) as Projectile ;
            if ( p != null)
            {
                p.transform.parent = TransformToAttachTo;
                p.transform.localPosition = Vector3.zero;
                p.transform.localRotation = Quaternion.identity;
                p.Owner = ctrl;

                p.gameObject.SetActiveRecursively(true);
            }
            // Assigned even when the pool returned nothing, so the actor then holds null.
            ctrl.ThrowingProjectile = p;
	   }
     
		return base.Start( ctrl );
	}
	
}
