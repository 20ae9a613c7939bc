/*
 * FreeLook variant that first moves the camera to a fixed CameraPosition while easing the
 * controller's slow distances to zero over two seconds of real time. Mouse look only starts once
 * the camera is within about 0.22 units of its move target. Yaw orbits the camera around the host
 * and turns the host to match, while pitch uses the base rotation.
 */
using UnityEngine;

[System.Serializable]
public class SteadyAimCameraState : FreeLookCameraState
{
	private float camRotateSlowDistDefault;
	private float camMoveSlowDistDefault;
	
	private float camValueChangeProgress = -1f;
	
	private bool LookActive;
	
	public override bool HoldState
	{
		get{ return true; }
	}
	public Transform CameraPosition
	{
		get;set;
	}
	
	public override bool DoBaseUpdate
	{
		get{ return !LookActive; }
	}
	
	public override void Update ()
	{
		base.Update();
		
		if(camValueChangeProgress >= 0)
		{
			// This advances at 0.5 per second of unscaled time, so the full ramp takes 2 s, about
			// 100 frames at a RealTimeDelta of 0.02.
			camValueChangeProgress = Mathf.Clamp01(camValueChangeProgress + RealTimeDelta * 0.5f);
			
			camera.rotateSlowDistance = Mathf.Lerp(camRotateSlowDistDefault, 0f, camValueChangeProgress);
			camera.moveSlowDistance = Mathf.Lerp(camMoveSlowDistDefault, 0f, camValueChangeProgress);
			
			if(camValueChangeProgress >= 1)
			{
				camValueChangeProgress = -1;
			}
		}
		 
		float sqrDist = (camera.transform.position - camera.GetTargetMovePosition()).sqrMagnitude;

		// 0.05 is the squared distance, about 0.22 units. LookActive stays latched until
		// EnterState clears it, so drifting away later does not switch look off.
		if(sqrDist < 0.05f)
		{
			LookActive = true;
		}
	}
	
	public override void LateUpdate ()
	{
		if(LookActive)
		{
			base.LateUpdate();
		}
	}
	
	public override void EnterState ()
	{
		mode = FreeLookMode.FreeLook;
		
		camera.SetTargetMovePosition(CameraPosition.position);
		camera.SetTargetLookPosition(CameraPosition.TransformPoint(Vector3.forward));

		camRotateSlowDistDefault = camera.rotateSlowDistance;
		camMoveSlowDistDefault = camera.moveSlowDistance;
		
		camValueChangeProgress = 0;
		
		LookActive = false;
		
		MaxSpeedForReturnOnIdle = 0f;
		
		host.faceTarget = false;

		Reset();
	}
	
	public override void ExitState ()
	{
		base.ExitState();

		host.faceTarget = true;
		camera.lookAtTarget = true;
		camera.rotateSlowDistance = camRotateSlowDistDefault;
		camera.moveSlowDistance = camMoveSlowDistDefault;
	}
	
	protected override void PerformRotation ()
	{
		// velocity.x is zeroed during the base call so that it only pitches. Yaw then orbits the
		// host's position around world up, and the camera's resulting yaw becomes the host's look
		// angle.
		float oldX = velocity.x;
		velocity.x = 0;
		base.PerformRotation();
		velocity.x = oldX;
		
		camera.transform.RotateAround(host.transform.position, Vector3.up, velocity.x * RealTimeDelta);
		host.SetLookAngle(camera.transform.rotation.eulerAngles.y);
	}
}
