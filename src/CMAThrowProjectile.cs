/*
 * Releases the projectile held in the actor's ThrowingProjectile toward its current target when
 * the move starts.
 */
using UnityEngine;


public class CMAThrowProjectile : CombatMoveAction
{	
	private float ThrowForce;

    private bool HighThrowArc;
    private float yOffset;

    public CMAThrowProjectile( float ThrowForce, bool HighThrowArc = true, float yOffset = 0f)
	{
		this.ThrowForce = ThrowForce;
        this.HighThrowArc = HighThrowArc;
        this.yOffset = yOffset;
    }
    
    protected virtual void ThrowProjectile( ActorController ctrl )
    {
        // Without a target, the held projectile is destroyed rather than thrown.
        if (!ctrl.hasTarget || ctrl.curTarget == null)
        {
            if (ctrl.ThrowingProjectile != null)
            {
                UnityEngine.Object.Destroy(ctrl.ThrowingProjectile.gameObject);
                ctrl.ThrowingProjectile = null;
            }
                

            return;
        }
           

        Projectile p = ctrl.ThrowingProjectile;
       
		// The actor's slot is emptied before the null check, so it is free for the next prepare
		// either way.
		ctrl.ThrowingProjectile = null;

        
		
		if ( p == null)
		{
			Debug.LogError( "Trying to throw a projectile without first prepping one");
			return;			
		}

		p.transform.parent = null;

		Vector3 dif =ctrl.transform.position - ctrl.curTarget.transform.position ;
		// Speed grows with distance: a target 10 units away with ThrowForce 5 gives 10 / 2 + 5 =
		// 10.
		float speed = dif.magnitude/2.0f + ThrowForce;		


        Vector3 trgPos = ctrl.curTarget.transform.position;
        // The aim point is raised by yOffset above the target's position.
        trgPos.y += yOffset;

        p.ThrowAt(trgPos, speed, HighThrowArc, false);
	}

    public override float Start( ActorController ctrl )
    {
	    ThrowProjectile( ctrl );

	    return base.Start( ctrl );
    }

	public override bool Update( ActorController ctrl, float t )
    {
	    return base.Update( ctrl, t);
    }
}
