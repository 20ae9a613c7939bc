/*
 * Rotates this transform every frame by RotationSpeed degrees per second around x, then y, then z,
 * using world or local axes, and scales by SyberioGame.RealtimeDelta or Time.deltaTime.
 */
using UnityEngine;

public class ObjectSpinner : MonoBehaviour
{
	public Vector3 RotationSpeed = new Vector3(0, 25, 0);
	public bool RotateInRealTime = false;
	public bool RotateInWorldSpace = true;
	
	void Update ()
	{
		// Converted to radians for RotateAround. Example: 25 deg/s over 0.02 s gives 0.5 degrees,
		// about 0.0087 radians.
		Vector3 rotate = RotationSpeed * (RotateInRealTime ? SyberioGame.RealtimeDelta : Time.deltaTime) * Mathf.Deg2Rad;
		if (RotateInWorldSpace)
		{
    		transform.RotateAround (Vector3.right, rotate.x);
			transform.RotateAround (Vector3.up, rotate.y);
			transform.RotateAround (Vector3.forward, rotate.z);
		}
		else
		{
    		transform.RotateAroundLocal (Vector3.right, rotate.x);
			transform.RotateAroundLocal (Vector3.up, rotate.y);
			transform.RotateAroundLocal (Vector3.forward, rotate.z);
		}
	}
}
