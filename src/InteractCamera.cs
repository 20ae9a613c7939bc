/*
 * Camera state that, on entry, sends the CameraController to CameraPosition, looking one unit
 * along its forward axis. Over the next half second it lerps the controller's rotate and move slow
 * distances to zero. On exit it restores the saved distances and turns lookAtTarget back on.
 */
using UnityEngine;

[System.Serializable]
public class InteractCamera : ICameraState
{
	private CameraController camera;
	
	private float camValueChangeProgress = -1f;
	
	private float camRotateSlowDistDefault;
	private float camMoveSlowDistDefault;
	
	private float releaseCameraTimer = 0f;
	
	public bool HoldState
	{
		get{ return true; }
	}
	public Transform CameraPosition
	{
		get;set;
	}
	public bool DoBaseUpdate
	{
		get{ return true; }
	}

    public void Start(CameraController camera, PlayerController host)
	{
		this.camera = camera;
	}
	
	public void Update ()
	{
		if(camValueChangeProgress >= 0)
		{
			// A value of -1 means idle. At 2 per second it goes from 0 to 1 in 0.5 s, about 30
			// frames at 60 fps, then returns to -1 so the fields stop being written.
			camValueChangeProgress = Mathf.Clamp01(camValueChangeProgress + Time.deltaTime * 2f);
			
			camera.rotateSlowDistance = Mathf.Lerp(camRotateSlowDistDefault, 0f, camValueChangeProgress);
			camera.moveSlowDistance = Mathf.Lerp(camMoveSlowDistDefault, 0f, camValueChangeProgress);
			
			if(camValueChangeProgress >= 1)
			{
				camValueChangeProgress = -1;
			}
		}
	}
	
	public void UpdateAfterPlayerUpdate()
	{
	}
	
	public void LateUpdate ()
	{
	}
	
	public void Reset ()
	{
		
	}
	
	public void EnterState ()
	{
		// CameraPosition must be set before EnterState.
		camera.SetTargetMovePosition(CameraPosition.position);
		camera.SetTargetLookPosition(CameraPosition.TransformPoint(Vector3.forward));
		
		// The defaults are saved before the ramp starts, so ExitState can put back the values from
		// before entry.
		camRotateSlowDistDefault = camera.rotateSlowDistance;
		camMoveSlowDistDefault = camera.moveSlowDistance;
		
		camValueChangeProgress = 0;
	}
	
	public void ExitState ()
	{
		camera.lookAtTarget = true;
		camera.rotateSlowDistance = camRotateSlowDistDefault;
		camera.moveSlowDistance = camMoveSlowDistDefault;
	}
	
	public void UpdateLookAt ()
	{
	}
}
