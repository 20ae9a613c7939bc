/*
 * Paints strokes into rtCamera's render texture: while the left button is held, a knob object
 * moves along mouse raycast hits and rtCamera renders at steps no longer than maxDistance; the
 * right button renders a clear plane once to wipe it.
 */
using UnityEngine;

public class BsGestureTexture : MonoBehaviour 
{
    public Camera rtCamera;
	public int textureLength = 256;
	public GameObject knob;
	public GameObject clearPlane;
	public float maxDistance;
	private RenderTexture rtex;
	
	void Start()
	{
	     rtex = rtCamera.targetTexture;
	}
	
	void Update()
	{
		RaycastHit hit;
	    if (Input.GetMouseButtonDown(0))
		{
			if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100))
			{
				knob.transform.position = hit.point;
			}							
		}
		else if (Input.GetMouseButton(0))
		{
			if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100))
			{
				// Nothing is drawn within maxDistance of the last stamp. Farther away, the knob
				// steps toward the hit and renders each step; a 2.5-unit move with maxDistance 1
				// renders at 1 and 2, then at the hit point.
				if((hit.point - knob.transform.position).sqrMagnitude < maxDistance*maxDistance)
				{
					knob.active=false;
				}
				else
				{
					knob.active=true;
					while((hit.point - knob.transform.position).sqrMagnitude > maxDistance*maxDistance)
					{
						knob.transform.position+=(hit.point-knob.transform.position).normalized*maxDistance;
						rtCamera.Render();
					}
					knob.transform.position = hit.point;
					RenderTexture.active = rtex;
					rtCamera.Render();
				}
			}
		}
		if(Input.GetMouseButtonUp(0))
		{
			knob.active=false;
		}
		
		if(Input.GetMouseButtonDown(1))
		{
			ClearRT(rtCamera, clearPlane);
		}
	}	
	
	void ClearRT(Camera rtCamera, GameObject blank)
	{
	   	blank.active = true;
		rtCamera.Render();
		blank.active = false;
	}
}
