/*
 * Combat follow-camera variant for a fixed stand. Free look is turned off on entry and the state
 * always holds. The camera and look targets come from the default offsets, turned by the stand
 * transform instead of the host.
 */
using UnityEngine;

[System.Serializable]
public class ShootingGalleryCamera : CombatCameraFollowTarget 
{
	public Transform ShootingGalleryStandPosition;

    public override void EnterState()
    {
        allowFreeLook = false;
		base.EnterState();
	}

    public override bool HoldState
    {
        get { return true; }
    }

	protected override void CalculateBaseLookTargetPositions (bool allowFlipChange, bool doCollision, out Vector3 targetPos, out Vector3 lookPos)
	{
		//Calculates the relative positions of the camera position and look position.
		Vector3 lookDir = host.transform.InverseTransformDirection(ShootingGalleryStandPosition.TransformDirection(defaultLookOffset));
		// The offset goes into world space by the stand's rotation, then back into the host's
		// local space. The direction passed on is host-relative but keeps the stand's orientation.
		lookPos = camera.GetClosestTargetPos(lookDir, false, false, true);

		Vector3 offsetDir = host.transform.InverseTransformDirection(ShootingGalleryStandPosition.TransformDirection(defaultFollowOffset));
		targetPos = camera.GetClosestTargetPos(offsetDir, false, false, true);
	}
}
