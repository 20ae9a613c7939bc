/*
 * Touch camera: one finger rotates it, two fingers move it, and the cursor is locked from Start
 * until the component is disabled or destroyed.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour 
{ 
	public float MouseSensY = 2.5f;
	public float MouseSensX = 2.5f;
	
	public float MoveSpeed = 6.0f;
	
	// Use this for initialization 
	void Start () 
	{
		Screen.lockCursor = true;
	}
	
	void OnDisable()
	{
		Screen.lockCursor = false;
	}
	
	void OnDestroy()
	{
		Screen.lockCursor = false;
	}
	
	// Update is called once per frame 
	void Update () 
	{
		// DPI is floored at 96 so that a low reported value can't blow up metricConv; touch deltas
		// are then divided by DPI.
		float ScreenDpi = Mathf.Max(PlatformQualitySettings.ScreenDPI, 96.0f);
        float metricConv = 1 / ScreenDpi;
        
        //a single-finger drag rotates the camera
        Vector3 NewMiceAngleIncrement = Vector3.zero;
        if (Input.touchCount == 1)
		{
			Vector2 touchScaledDelta = Input.touches[0].deltaPosition * metricConv;
			// A vertical drag changes the x angle (pitch) and a horizontal drag changes y (yaw);
			// MouseSensX scales the pitch term.
			NewMiceAngleIncrement = new Vector3(-touchScaledDelta.y, touchScaledDelta.x, 0.0f);
		}
		
		// Apply the rotation
		Vector3 NewAngle = transform.eulerAngles + Vector3.Scale(NewMiceAngleIncrement, new Vector3(MouseSensX, MouseSensY, 1.0f));
		transform.eulerAngles = NewAngle;
		
		// Move with a two-finger drag.
		if (Input.touchCount == 2)
		{
			// Averages the two fingers' deltas; Translate moves along the camera's own forward and
			// right axes.
			Vector2 TouchSum = (Input.touches[0].deltaPosition + Input.touches[1].deltaPosition) * 0.5f;
			transform.Translate(Vector3.forward * TouchSum.y * MoveSpeed * metricConv * 0.033f);
			transform.Translate(Vector3.right * TouchSum.x * MoveSpeed * metricConv * 0.033f);
		}
	}
}
