/*
 * Tracks a press-and-drag on the attached 3D button and logs when the drag passes over a separate
 * pull-target button. Awake fills in any unset references and registers OnButtonInput, which
 * starts the drag on press and ends it on release. OnDrawGizmos draws the recorded
 * start-to-current line in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton3D))]
public class DragListItem : MonoBehaviour 
{
	public	UIButton3D button;

	POINTER_INFO currPtr;

	public  bool			isDragging;
	public  Vector3?		dragStart;
	public  Vector3?		dragCurr;

	// ui button you drag onto to yank 
	public  UIButton3D		pullTarget;

	// Use this for initialization
	void Awake() 
	{
		if ( button == null){
			button = GetComponent<UIButton3D>();
		}
		if ( pullTarget == null ){
			pullTarget = GameObject.Find("Pull Target").GetComponent<UIButton3D>();
		}

		button.AddInputDelegate(OnButtonInput);
	}

	void OnButtonInput(ref POINTER_INFO ptr)
	{
		// Test for the transition state
		if ( !isDragging  )
		{
			if ( ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			{
				Debug.Log( ptr.evt );
				isDragging = true;
				dragStart = ptr.hitInfo.transform.position;
			}
		}
		// Test to break the transition state
		else
		{
			if ( ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF
			)
			{
				Debug.Log( ptr.evt );
				isDragging = false;
				dragStart  = null;
				dragCurr   = null ;
			}
		}

		if ( isDragging )
		{
			// x and y come from the pointer ray's origin but z is this object's own, so the gizmo
			// line stays in the item's plane.
			dragCurr = new Vector3( ptr.ray.origin.x, ptr.ray.origin.y, this.transform.position.z ) ;

			if ( ptr.hitInfo.collider == pullTarget.collider ){
				Debug.Log("YANK IT OFF");
			}
		}
	}

	// ================================ End Callbacks ======
	void OnDrawGizmos()
	{
		if ( dragStart != null && dragCurr != null ) {
			Gizmos.DrawLine( (Vector3) dragStart, (Vector3) dragCurr );
		}
	}
}
