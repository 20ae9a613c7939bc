/*
 * Drives a GestureLineController by hand for testing. Start opens a line between two fixed screen
 * points and logs some angle math. Update restarts that line and extends it to the mouse while the
 * middle button is held, or adds the mouse position on a right-click frame or while the left
 * button is held.
 */
using UnityEngine;

public class GestureTrailTest : MonoBehaviour {

	public float width = 0.4f;
	public GestureLineController gestures;

	// Use this for initialization
	void Start () {
		gestures.StartGestureLine(width, true, new Vector3(627f, 135f, 0.3f));

		gestures.UpdatePosition(new Vector3(662f, 132f, 0.3f), null);

		// Vector2.Angle has no sign, so both log 90, while the Atan2 values below (π/2, π, 0) give
		// DeltaAngle results of 90 and −90, which keep the turn direction.
		Debug.Log (Vector2.Angle(Vector2.up, Vector2.right));
		Debug.Log (Vector2.Angle(Vector2.up, -Vector2.right));

		float a = Mathf.Atan2(Vector2.up.y, Vector2.up.x);
		float b = Mathf.Atan2(-Vector2.right.y, -Vector2.right.x);
		float c = Mathf.Atan2(Vector2.right.y, Vector2.right.x);

		Debug.Log (a);
		Debug.Log (b);
		Debug.Log (c);

		Debug.Log (Mathf.DeltaAngle(a * Mathf.Rad2Deg, b * Mathf.Rad2Deg));
		Debug.Log (Mathf.DeltaAngle(a * Mathf.Rad2Deg, c * Mathf.Rad2Deg));
	}

	// Update is called once per frame
	void Update () {
		// Middle button wins over the others, and right button acts only on its press frame.
		if(Input.GetMouseButton(2))
		{
			gestures.StartGestureLine(width, true, new Vector3(627f, 135f, 0.3f));

			gestures.UpdatePosition(new Vector3(662f, 132f, 0.3f), null);
			gestures.UpdatePosition(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.3f), null);
		}

		else if(Input.GetMouseButtonDown(1))
		{
			gestures.UpdatePosition(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.3f), null);
		}

		else if(Input.GetMouseButton(0))
		{
			gestures.UpdatePosition(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.3f), null);
		}
	}
}
