/*
 * At move start, checks whether the actor's current target can be taken into a quick-time event
 * and starts one if so. A dazed target in range that fails that check is forced dead instead, but
 * only when no QTE HUD exists.
 */
using UnityEngine;

public class CMAQTETriggerTest : CombatMoveAction
{
    protected float range;

	public CMAQTETriggerTest( float range )
	{
        this.range = range;
	}


    public override float Start( ActorController ctrl )
    {
        if( !ctrl.hasTarget || ctrl.curTarget == null )
            return base.Start( ctrl );
        
        TargetableObject trg = ctrl.curTarget;
        // Only targets of the opposite alignment are considered. To start a QTE, the target must
        // be within range of the actor's position, be dazed, and pass CanQTE.
        if( ctrl.alignment != trg.Alignment )
        {
            Vector3 trgPosition = trg.transform.position;
            Vector3 dir = trgPosition - ctrl.transform.position;
            EnemyController trgAI = trg.GetComponent<EnemyController>();

            if (dir.magnitude <= (range) && trgAI.stateCatalog.curState.stateName == "dazed" && trgAI.CanQTE())
            {
                QuickTimeEventController.StartQTEFlag = true;
                // The QTE camera-animation root is placed on the target, and both actors are
                // forced into the qte state.
                QuickTimeEventController.CameraAnimations.transform.position = trgPosition;
                QuickTimeEventController.CameraAnimations.transform.rotation = trg.transform.rotation;
				SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.SetEnemy( trgAI );
                ctrl.stateCatalog.ForceStateChange( "qte" );
                trgAI.stateCatalog.ForceStateChange("qte");
           }
            else if (!BsQTEHUD.InstanceExists && dir.magnitude <= range && trgAI.stateCatalog.curState.stateName == "dazed")
            {
                trgAI.stateCatalog.ForceStateChange( "dead" );

            }
        }
        return base.Start( ctrl );

    }

}
