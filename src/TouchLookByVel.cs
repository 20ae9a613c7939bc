/*
 * Handles drag-to-look and pinch or scroll-to-zoom on a camera. Update first handles zoom, which
 * clamps the FOV. When no zoom is happening, the frame-to-frame pointer delta becomes a smoothed
 * angular velocity that decays by drag and is damped near the yaw and pitch limits. The velocity
 * is applied as a world yaw and a local pitch. After an idle period the view and FOV ease back to
 * the baseline, which Reset captures from the current orientation and field of view; the getters
 * expose the input state.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Touch Look by Velocity")]
public class TouchLookByVel : MonoBehaviour {

	public bool allowLook = true;
	public bool allowZoom = true;
	public float sensitivityX = 0.05f;
	public float sensitivityY = 0.05f;
	public bool invertX = true;
	public bool invertY = true;
	public float maxUpwardAngle = 50.0f;
	public float maxDownwardAngle = 50.0f;
	
	public float maxTurnLeft = 70;
	public float maxTurnRight = 70;
	public float neckStrainAngle = 20.0f;
	
	public float maxVel = 300.0f;

	public float idleTimeBeforeViewReset = 2.0f;
	public float maxSpeedForReturnOnIdle = 4.0f;

	public float MinFieldOfView = 10.0f;
	public float MaxFieldOfView = 100.0f;
	public float FieldOfViewResetSpeed = 15.0f;

	public float DelayBetweenEndOfPinchAndSwipeReactivation = 0.1f;

	private float convertedMaxUpwardAngle;
	private float convertedMinUpwardAngle;

	public float lookSmoothFactor = 1.25f;
	public float drag = 0.09f;

	private bool hasTouch = false;
	private bool hasPinch = false;

	Vector2 velocity = Vector2.zero;
	Vector2 lastPos = Vector2.zero;

	private float initialAngle;
	private float initialElevation;
	
	/// <summary>
	/// A negative value means no pinch is in progress, so the next two-finger frame records a fresh
	/// baseline.
	/// </summary>
	private float basePinchDistance = -1.0f;

	private float lastTouchTime = 0.0f;
	/// <summary>
	/// -1 marks that the total angular offset must be measured at the start of the next idle
	/// return.
	/// </summary>
	private float resetDistance = 0.0f;

	private float baseFieldOfView;
	private float currentFieldOfView;
	private float initialFieldOfView;
	private float fieldOfViewZoomFactor;

	/// <summary>
	/// Counts down after a zoom ends; while it is above zero the whole look stage is skipped.
	/// </summary>
	private float postPinchSwipeNumbTimer = 0.0f;

	private bool hasBeenPinching = false;
	
	void Start() {
		Reset();
	}

	public void Reset() {
		initialAngle = transform.localEulerAngles.y;
		initialElevation = transform.localEulerAngles.x;
		
		// Wraps the limits into 0..360: an elevation of 10 with maxUpwardAngle 50 gives -40, which
		// becomes 320.
		convertedMaxUpwardAngle = initialElevation - maxUpwardAngle;
		convertedMinUpwardAngle = initialElevation + maxDownwardAngle;
		
		if(convertedMaxUpwardAngle > 360)
			convertedMaxUpwardAngle -= 360;
		else if(convertedMaxUpwardAngle < 0)
			convertedMaxUpwardAngle += 360;
		
		if(convertedMinUpwardAngle > 360)
			convertedMinUpwardAngle -= 360;
		else if(convertedMinUpwardAngle < 0)
			convertedMinUpwardAngle += 360;
		
		basePinchDistance = -1.0f;

		baseFieldOfView = camera.fieldOfView;
		currentFieldOfView = baseFieldOfView;
		fieldOfViewZoomFactor = 1.0f;

		hasBeenPinching = false;
	}

	void Update() {
		hasPinch = false;
		if (allowZoom && Input.touchCount > 1) {
			hasPinch = true;

			Vector2 dif = Input.GetTouch(0).position - Input.GetTouch(1).position;
			float dist = dif.magnitude;
			// Only the first pinch frame records the finger spread and the FOV; later frames scale
			// relative to them.
			if(basePinchDistance < -0.0001f) { // set new value
				basePinchDistance = dist;
				initialFieldOfView = currentFieldOfView;
			}
			// Spreading the fingers lowers the ratio and narrows the view. Going from 200 to 400
			// pixels gives 0.5, so a FOV of 60 becomes 30. Touches at the same point make the
			// ratio infinite, and the FOV clamps to MaxFieldOfView.
			float ratio = basePinchDistance / dist;
			
			camera.fieldOfView = initialFieldOfView * ratio;

			if(camera.fieldOfView < MinFieldOfView)
				camera.fieldOfView = MinFieldOfView;
			else if(camera.fieldOfView > MaxFieldOfView)
				camera.fieldOfView = MaxFieldOfView;

			currentFieldOfView = camera.fieldOfView;

			lastTouchTime = Time.realtimeSinceStartup;
			resetDistance = -1.0f;

			// Restarted on every zoom frame, so looking stays off for the full delay after the
			// zoom ends.
			postPinchSwipeNumbTimer = DelayBetweenEndOfPinchAndSwipeReactivation;

			fieldOfViewZoomFactor = currentFieldOfView / baseFieldOfView;

			hasBeenPinching = true;
		} else if (allowZoom && Input.GetAxis("Mouse ScrollWheel") != 0) { // test zoom
			hasPinch = true;

			// Scrolling forward narrows the FOV by 10 degrees per axis unit.
			camera.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * 10.0f;

			if(camera.fieldOfView < MinFieldOfView)
				camera.fieldOfView = MinFieldOfView;
			else if(camera.fieldOfView > MaxFieldOfView)
				camera.fieldOfView = MaxFieldOfView;

			currentFieldOfView = camera.fieldOfView;

			lastTouchTime = Time.realtimeSinceStartup;
			resetDistance = -1.0f;

			postPinchSwipeNumbTimer = DelayBetweenEndOfPinchAndSwipeReactivation;

			fieldOfViewZoomFactor = currentFieldOfView / baseFieldOfView;

			hasBeenPinching = true;
		} else {
			// Clearing the sentinel here makes the next pinch start from the current finger
			// spread, not an old one.
			basePinchDistance = -1.0f;
		}

		if(!hasPinch) {
			// The early return also skips the idle return to the initial view and the velocity
			// decay for this frame.
			if(postPinchSwipeNumbTimer > 0.0f) {
				postPinchSwipeNumbTimer -= Time.deltaTime;
				return;
			}

			// set new position if this is the first frame back without being pinched [otherwise eyes will snap]
			if(allowLook) {
				// Reseeding on a press, or on the first frame after a zoom, keeps the jump from
				// the old pointer position out of the delta.
				if(Input.GetMouseButtonDown(0) || hasBeenPinching) {
					lastPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				}
			}

			hasBeenPinching = false;

			if(allowLook && Input.GetMouseButton(0)) {
				lastTouchTime = Time.realtimeSinceStartup;
				resetDistance = -1.0f;
			}
			else if (Time.realtimeSinceStartup - lastTouchTime > idleTimeBeforeViewReset) { // return to original view after idle
				Vector2 deltaAngles = Vector2.zero;
				
				// diff elevation [need "if" since degrees don't directly subtract (0-330 should be mod 90, not 90-330 = -240)]
				deltaAngles.x = transform.localEulerAngles.x;
				// Example: with an initial elevation of 10 and a current value of 350, the value
				// unwraps to -10. Subtracting 10 gives -20, and the negation yields +20, the
				// rotation that brings the pitch back to 10.
				if(initialElevation - 180 < 0.0f) {
					if(deltaAngles.x > initialElevation + 180.0f)
						deltaAngles.x -= 360.0f;
				} else if (deltaAngles.x < initialElevation - 180.0f)
					deltaAngles.x += 360.0f;
				deltaAngles.x -= initialElevation;
				deltaAngles.x = -deltaAngles.x;
				
				// diff yaw
				deltaAngles.y = transform.localEulerAngles.y;
				if(initialAngle - 180 < 0.0f) {
					if(deltaAngles.y > initialAngle + 180.0f)
						deltaAngles.y -= 360.0f;
				} else if (deltaAngles.y < initialAngle - 180.0f)
					deltaAngles.y += 360.0f;
				deltaAngles.y -= initialAngle;
				deltaAngles.y = -deltaAngles.y;
				
				if(resetDistance < -0.001f) {
					// The starting offset is captured once per return, so progress below is
					// measured against it.
					resetDistance = deltaAngles.magnitude;
				}
				
				// The fraction of the return already done: 0 at the start and close to 1 near the
				// end.
				float remainingDist = 1.0f - (deltaAngles.magnitude / resetDistance);
				
				// The shaping term sin(r * 1.35 * PI) * 0.5 + 0.5 is 0.5 at the start, peaks at 1
				// near r = 0.37, and falls to about 0.055 at r = 1, so the return eases out.
				float rotSpeed = maxSpeedForReturnOnIdle * resetDistance * (Mathf.Sin(remainingDist * Mathf.PI * 2.7f / 2.0f) * 0.5f + 0.5f) * 0.2f * Time.deltaTime;
				
				// Limiting the step to rotSpeed keeps the last frame from overshooting the
				// baseline.
				if(deltaAngles.magnitude > rotSpeed)
					deltaAngles = deltaAngles.normalized * rotSpeed;
				
				// Pitch turns about the local x axis and yaw about the world y axis, which keeps
				// the horizon from rolling.
				transform.Rotate(new Vector3(1.0f,0.0f,0.0f), deltaAngles.x, Space.Self);
				transform.Rotate(new Vector3(0.0f,1.0f,0.0f), deltaAngles.y, Space.World);
				
				if(currentFieldOfView != baseFieldOfView) { // return Field of View to normal
					float FOVReturnToBaseSpeed = FieldOfViewResetSpeed * Time.deltaTime;

					// Moves FieldOfViewResetSpeed degrees per second toward the base value and
					// snaps to it when within one step.
					if(currentFieldOfView > baseFieldOfView + FOVReturnToBaseSpeed) {
						currentFieldOfView -= FOVReturnToBaseSpeed;
					} else if(currentFieldOfView < baseFieldOfView - FOVReturnToBaseSpeed) {
						currentFieldOfView += FOVReturnToBaseSpeed;
					} else {
						currentFieldOfView = baseFieldOfView;
					}

					camera.fieldOfView = currentFieldOfView;

					fieldOfViewZoomFactor = currentFieldOfView / baseFieldOfView;
				}
			}
			
			if(allowLook && Input.GetMouseButton(0)) {
				hasTouch = true;
				
				Vector2 curPos = Input.mousePosition;
				Vector2 deltaPos = curPos - lastPos;
				lastPos = curPos;
				
				if(Time.deltaTime > 0.0f) {
					// Converts the pixel delta to a per-second rate: 10 pixels in a 0.02 s frame
					// at sensitivity 0.05 gives 25.
					deltaPos.x = (deltaPos.x * sensitivityX) / Time.deltaTime;
					deltaPos.y = (deltaPos.y * sensitivityY) / Time.deltaTime;
				} else {
					deltaPos = Vector2.zero;
				}
				
				// The horizontal delta is negated when invertX is set; the vertical delta is
				// negated when invertY is not set.
				if(invertX)
					deltaPos.x = -deltaPos.x;
				if(!invertY)
					deltaPos.y = -deltaPos.y;
				
				// Weights the old velocity by lookSmoothFactor and the new sample by 1. Starting
				// from 0 with a sample of 25, the result is 25 / 2.25, about 11.1.
				velocity = (velocity * lookSmoothFactor + deltaPos) / (lookSmoothFactor + 1.0f);
				
				if(velocity.SqrMagnitude() > maxVel * maxVel) {
					velocity = velocity.normalized * maxVel;
				}
			}
			else
				hasTouch = false;
			
			// Removes the drag fraction once per frame, so the decay does not depend on frame
			// time.
			velocity -= velocity * drag;
			
			// restrict neck turn
			float deltaAngle = transform.localEulerAngles.y;
			
			// diff yaw
			if(initialAngle - 180 < 0.0f) {
				if(deltaAngle > initialAngle + 180.0f)
					deltaAngle -= 360.0f;
			} else if (deltaAngle < initialAngle - 180.0f)
				deltaAngle += 360.0f;
			deltaAngle -= initialAngle;
			
			// neck strain...
			if(deltaAngle < -maxTurnLeft + neckStrainAngle && velocity.x < 0) {
				// Near a yaw limit, motion toward it is scaled down linearly. With limit 70 and
				// strain 20, at -60 the strain is 0.5 and the velocity halves. At -50 nothing
				// changes, and past -70 the component is zeroed.
				if(deltaAngle < -maxTurnLeft) {
					Quaternion newRot = transform.rotation;
					
					newRot.SetLookRotation(new Vector3(
						transform.rotation.eulerAngles.x,
						initialAngle - maxTurnLeft,
						transform.rotation.eulerAngles.z));
					
					velocity.x = 0;
					
				} else if(neckStrainAngle == 0) {
					velocity.x = 0;
				} else {
					float strainAmount = -(deltaAngle + maxTurnLeft - neckStrainAngle) / neckStrainAngle;
					
					velocity.x *= 1.0f - strainAmount;
				}
			} else if(deltaAngle > maxTurnRight - neckStrainAngle && velocity.x > 0) {
				if (deltaAngle > maxTurnRight) {
					Quaternion newRot = transform.rotation;
					
					newRot.SetLookRotation(new Vector3(
						transform.rotation.eulerAngles.x,
						initialAngle + maxTurnRight,
						transform.rotation.eulerAngles.z));
					
					velocity.x = 0;
				} else if(neckStrainAngle == 0) {
					velocity.x = 0;
				} else {
					float strainAmount = (deltaAngle - maxTurnRight + neckStrainAngle) / neckStrainAngle;
					
					velocity.x *= 1.0f - strainAmount;
				}
			}
			
			deltaAngle = transform.localEulerAngles.x;
			
			if(initialElevation - 180 < 0.0f) {
				if(deltaAngle > initialElevation + 180.0f)
					deltaAngle -= 360.0f;
			} else if (deltaAngle < initialElevation - 180.0f)
				deltaAngle += 360.0f;
			deltaAngle -= initialElevation;
			
			// The pitch applies the same strain rule, using maxUpwardAngle and maxDownwardAngle as
			// the limits.
			if(deltaAngle < -maxUpwardAngle + neckStrainAngle && velocity.y < 0) {
				if(deltaAngle < -maxUpwardAngle) {
					Quaternion newRot = transform.rotation;
					
					newRot.SetLookRotation(new Vector3(
						initialElevation - maxUpwardAngle,
						transform.rotation.eulerAngles.y,
						transform.rotation.eulerAngles.z));
					
					velocity.y = 0;
					
				} else if(neckStrainAngle == 0) {
					velocity.y = 0;
				} else {
					float strainAmount = -(deltaAngle + maxUpwardAngle - neckStrainAngle) / neckStrainAngle;
					
					velocity.y *= 1.0f - strainAmount;
				}
			} else if(deltaAngle > maxDownwardAngle - neckStrainAngle && velocity.y > 0) {
				if (deltaAngle > maxDownwardAngle) {
					Quaternion newRot = transform.rotation;
					
					newRot.SetLookRotation(new Vector3(
						initialElevation + maxDownwardAngle,
						transform.rotation.eulerAngles.x,
						transform.rotation.eulerAngles.z));
					
					velocity.y = 0;
				} else if(neckStrainAngle == 0) {
					velocity.y = 0;
				} else {
					float strainAmount = (deltaAngle - maxDownwardAngle + neckStrainAngle) / neckStrainAngle;
					
					velocity.y *= 1.0f - strainAmount;
				}
			}
			
			// end restrict neck turn
			
			Vector2 deltaMove = velocity * Time.deltaTime;
			// The velocity is in degrees per second, so multiplying by deltaTime keeps the turn
			// rate independent of frame rate.
			transform.Rotate(new Vector3(0.0f,1.0f,0.0f), deltaMove.x, Space.World);
			transform.Rotate(new Vector3(1.0f,0.0f,0.0f), deltaMove.y, Space.Self);
		}
	}

	public float GetFieldOfViewZoomFactor() {
		return fieldOfViewZoomFactor;
	}

	public void ResetRecenterTimer() {
		// Setting the time to 0 lets the next frame without touch start the return to the initial
		// view, once realtimeSinceStartup exceeds idleTimeBeforeViewReset.
		lastTouchTime = 0.0f;
	}

	public float GetLastTouchTime() {
		return lastTouchTime;
	}

	public bool GetHasInput() {
		return hasTouch;
	}

	public bool GetIsZoomed() {
		// This is an exact float comparison, so a zoom not yet fully eased back still counts as
		// zoomed.
		return currentFieldOfView != baseFieldOfView ? true : false;
	}

	public bool GetHasPinch() {
		return hasPinch;
	}
	
	public bool GetIsRotated(float threshold=0.05f) {
		bool differentYaw, differentPitch;
		
		// threshold is in degrees and is compared against each raw local Euler angle on its own.
		differentYaw = Mathf.Abs(transform.localEulerAngles.y - initialAngle) > threshold;
		differentPitch = Mathf.Abs(transform.localEulerAngles.x - initialElevation) > threshold;
		
		return differentYaw || differentPitch;
	}
}
