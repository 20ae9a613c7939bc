/*
 * Virtual joystick whose root follows the finger. StartTouch places the root, and UpdateTouch
 * measures the finger's offset from it, dragging the root along once the offset exceeds the
 * radius. CurrentInputVector maps that offset through the dead zone to a vector of length 0 to 1.
 */
using UnityEngine;
public class VPadControl
{
	
	// member variables ***********
	protected Vector2 rootPos;
	protected Vector2 touchOffset;
	protected float radius;
	protected float deadZone;
	
	
	// methods ***********
	public VPadControl(float radius, float deadZone)
	{
		rootPos = Vector2.zero;
		touchOffset = Vector2.zero;
		this.radius = radius;
		this.deadZone = deadZone;
	}
	
	
	// CURRENT INPUT, normalized
	public Vector2 CurrentInputVector{
		get{
			if (touchOffset.magnitude <= deadZone){
				return Vector2.zero;
			}
			// Example with radius 100 and deadZone 10: an offset of 55 gives (55-10)/(100-10) =
			// 0.5 along the offset direction.
			Vector2 inputDir = touchOffset.normalized*(touchOffset.magnitude - deadZone);
			return inputDir/(radius-deadZone);
		}
		set{
			Vector2 newInput = value;
			if (newInput.magnitude > 1){	// sanity
				newInput = newInput.normalized;
			}
			Vector2 oldOffset = touchOffset;
			// Inverts the getter, then shifts rootPos by the change so rootPos plus touchOffset,
			// the stick's screen position, stays where it was.
			touchOffset = newInput.normalized*deadZone + newInput*(radius-deadZone);
			rootPos += oldOffset - touchOffset;
		}
	}
	
	public Vector2 RootPos{
		get{ return rootPos; }
	}
	
	public Vector2 TouchOffset{
		get{ return touchOffset; }
	}

	public float Radius{
		get{ return radius; }
		set{ radius = value; }
	}
	
	public float DeadZone{
		get{ return deadZone; }
		set{ deadZone = value; }
	}
	
	public Vector2 StartTouch(Vector2 touchPos, bool reset = true)
	{
		if (reset){
			rootPos = touchPos;
			touchOffset = Vector2.zero;
		}else{
			// drag if offset if > radius
			if (touchOffset.magnitude > radius){
				touchOffset = touchOffset.normalized*radius;
			}
			// Without reset, the root is re-placed so the new finger position keeps the existing
			// offset, clamped to the radius.
			rootPos = touchPos - touchOffset;
		}
		return CurrentInputVector;
	}

	public Vector2 UpdateTouch(Vector2 inputPos)
	{
		touchOffset = inputPos - rootPos;
		
		// drag if offset if > radius
		if (touchOffset.magnitude > radius)
		{
			touchOffset = touchOffset.normalized*radius;
			rootPos = inputPos - touchOffset;
		}
		
		return CurrentInputVector;
	}
}
