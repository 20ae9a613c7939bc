using UnityEngine;

public partial class BSGestureHandler
{
	/// <summary>
	/// Reads the first touch, or the mouse when no finger is down, as a screen point set
	/// DistanceFromCamera in front of the UI camera (the depth the gesture lines draw at), and the
	/// world point under it on that plane, which the gesture library samples.
	/// </summary>
	void GetTouchPosition(out Vector2 worldPos, out Vector3 screenPos)
	{
		screenPos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
		screenPos.z = DistanceFromCamera;
		worldPos = UICamera.ScreenToWorldPoint(screenPos);
	}
}
