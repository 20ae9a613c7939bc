using UnityEngine;

public class GestureTest : MonoBehaviour {

	public GestureShape Gesture;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.C))
		{
			// Arguments as passed here: -1 and a null last argument, with the result logged by the
			// callback.
			BSGestureHandler.Instance.DoGesture(Gesture, -1, OnGestureComplete, null);
		}
	}
	
	public void OnGestureComplete(GestureSuccessType Success, GestureShape Shape)
	{
		Debug.Log(Success);
	}
}
