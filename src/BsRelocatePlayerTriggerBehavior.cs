/*
 * Moves the player to a target transform when triggered, optionally turning the player to the
 * target's yaw and snapping the default camera to it. Nothing happens unless both a
 * PlayerController and a target exist.
 */
using UnityEngine;

/// <summary>
/// Relocates the user to the given node
/// </summary>
[AddComponentMenu("Syberio/Triggers/Relocate Player Trigger Behaviour")]
public class BsRelocatePlayerTriggerBehavior : BsTriggerBehavior
{
  public Transform RelocateTo;
  public bool SnapCamera = true;
  public bool RotatePlayer = true;
  
	public override void OnTriggerActivated()
	{
		if(PlayerController.InstanceExists && null != RelocateTo)
		{
			GameObject controller = PlayerController.Instance.gameObject;
			controller.transform.position = RelocateTo.position;
			if(RotatePlayer)
			{
				// Only the Y Euler angle of the target is used, so its pitch and roll are ignored.
				PlayerController.Instance.SetLookAngle( RelocateTo.rotation.eulerAngles.y );
			}
			// Collision info is reset after the position has already changed.
			if(PlayerController.Instance.collisionInfo != null)
				PlayerController.Instance.collisionInfo.Reset();
			
			if(SnapCamera && SyberioExplicitSingletonComponent< BsSceneController > .InstanceExists && SyberioExplicitSingletonComponent< BsSceneController > .Instance.defaultController.DefaultCamera != null)
			{
				CameraController cameraController =  SyberioExplicitSingletonComponent< BsSceneController > .Instance.defaultController.DefaultCamera.GetComponent<CameraController>();
				
				if(cameraController != null)
						cameraController.SnapToPlayer(false);  // needs immediate updating
			}
		}

	}
}
