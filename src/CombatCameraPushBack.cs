/*
 * Sets the combat camera's move target each LateUpdate, before the base update, to the target's
 * position mirrored through the object named CameraArea.
 */
using UnityEngine;

public class CombatCameraPushBack : CombatCamera
{
	GameObject cameraArea;

	public override void Start()
	{
		cameraArea = GameObject.Find("CameraArea");
		base.Start();
	}

	public override void LateUpdate()
	{
		UpateTargetMovePosition();
		
		base.LateUpdate();
	}

	protected virtual void UpateTargetMovePosition()
	{
		if (target == null || cameraArea == null)
		{
			return;
		}

		SetTargetMovePosition(cameraArea.transform.position + (cameraArea.transform.position - target.transform.position));
	}
}
