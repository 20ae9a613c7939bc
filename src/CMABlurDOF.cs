using UnityEngine;

// Custom action that sets the camera's DOF focal scale
public class CMABlurDOF : CombatMoveAction
{
	private float focalScale;
	
	public CMABlurDOF(float focalScale = 0.1f)
	{
		this.focalScale = focalScale;
	}
	
	public override float Start(ActorController ctrl)
	{
		// Searches the scene on every Start; with no CameraController present nothing changes.
		CameraController camera = (CameraController)GameObject.FindObjectOfType(typeof(CameraController));
		if(null != camera)
			camera.FocalScale = focalScale;
		return base.Start (ctrl);
	}
}
