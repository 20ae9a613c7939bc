using UnityEngine;

public class RotateZ : MonoBehaviour {

	public float rotateSpeed = 1.0f;

	// Update is called once per frame
	void Update () {
		Vector3 tmpEuler = transform.localRotation.eulerAngles;
		// Adds rotateSpeed degrees every frame, so spin speed depends on frame rate rather than
		// time.
		tmpEuler.z += rotateSpeed;
		transform.localRotation = Quaternion.Euler(tmpEuler);
	}
}
