/*
 * Moves a third-person camera in LateUpdate. Each frame it eases three values toward their goals:
 * the target's yaw, the target's height plus height, and the ground distance. Each value uses its
 * own selectable damping function, advanced by deltaTime times its scale. The camera is then
 * placed behind the target along that yaw, the FOV is optionally widened with distance, and the
 * camera aims at the target plus an offset. SnapToTarget runs one undamped pass. The SmoothDamp
 * velocity fields carry state from one frame to the next.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Follow")]
public class SmoothFollow : MonoBehaviour {
    public bool enableMove = true;
	public Transform target;
    public float distance = 10.0f;
    public float height = 5.0f;
	public float targetHeightOffset = 0.0f;

	// heigh dampening
	public DampingFunction heightDampingFunction = DampingFunction.Lerp;
	public float heightDampingScale = 1.0f;
	public float heightRampMax = 10.0f;
	public float heightSmoothDampTime = 1.0f;
	public float heightSmoothDampMaxSpeed = 100.0f;
	/// <summary>
	/// Mathf.SmoothDamp reads and updates this through ref, so it must persist across frames for
	/// the motion to stay continuous.
	/// </summary>
	private float heightSmoothDampVelocity = 0.0f;

	// rotation dampening
	public DampingFunction rotationDampingFunction = DampingFunction.Lerp;
	public float rotationDampingScale = 1.0f;
	public float rotationSmoothDampTime = 1.0f;
	public float rotationSmoothDampMaxSpeed = 100.0f;
	private float rotationSmoothDampVelocity = 0.0f;

	// Distance
	public DampingFunction distanceDampingFunction = DampingFunction.Lerp;
	public float distanceDampingScale = 1.0f;
	public float distanceMax = 20.0f;
	public float distanceSmoothDampTime = 1.0f;
	public float distanceSmoothDampMaxSpeed = 100.0f;
	private float distanceSmoothDampVelocity = 0.0f;

	// fov dampening
	public bool fovWarpEnabled = false;
	public float fovDefaultValue = 45.0f;
	public float fovMaxValue = 60.0f;
	private Camera fovWarpCamera;

	// other
	public bool dampingEnabled = true;
	public bool snapToTargetOnStart = true;

	/// <summary>
	/// Not every function is honoured on every channel. Rotation accepts only None, Lerp and
	/// SmoothDamp, and distance routes SmoothDamp through the SmoothStep branch.
	/// </summary>
	public enum DampingFunction { None, Lerp, SmoothStep, Ramp, SmoothDamp };

	// start
	public void Start() {
		if (snapToTargetOnStart) {
			SnapToTarget();
		}
	}

	// force the camera to the target position
	public void SnapToTarget() {
		// Saves the flag, clears it, runs one pass so every channel jumps straight to its goal,
		// then restores the flag. With no target the pass returns at once and nothing moves.
		bool damping = dampingEnabled;
		dampingEnabled = false;
		LateUpdate();
		dampingEnabled = damping;
	}

    public void LateUpdate() {
		// Returning here leaves the transform untouched, including the FOV and the look direction.
		if (!target)
			return;

		// current distance
		float wantedDistance = Vector3.Scale(transform.position - target.position, new Vector3(1.0f, 0.0f, 1.0f)).magnitude;

		// move towards the wanted distance only if enabled
		if (enableMove) {
			float wantedRotationAngle = target.eulerAngles.y;
			float currentRotationAngle = transform.eulerAngles.y;
			// With damping off or with an unsupported function, the yaw snaps to the target's yaw.
			if (!dampingEnabled || DampingFunction.None == rotationDampingFunction ||
				DampingFunction.SmoothStep == rotationDampingFunction ||
				DampingFunction.Ramp == rotationDampingFunction) {
				if (dampingEnabled && DampingFunction.None != rotationDampingFunction) {
					// The warning is logged every frame for as long as the unsupported setting is
					// active with damping on.
					Debug.LogWarning("Unsupported damping function set for rotation damping, defaulting to None.", this);
				}
				currentRotationAngle = wantedRotationAngle;
			} else if (DampingFunction.Lerp == rotationDampingFunction) {
				// LerpAngle takes the short way across 0/360, so going from 350 to 10 passes
				// through 0 instead of sweeping 340 degrees back.
				currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDampingScale * Time.deltaTime);
			} else if (DampingFunction.SmoothDamp == rotationDampingFunction) {
				// The last argument is deltaTime times the scale, so a scale of 2 makes the
				// smoothing behave as if time ran twice as fast.
				currentRotationAngle = Mathf.SmoothDampAngle(currentRotationAngle, wantedRotationAngle, ref rotationSmoothDampVelocity, rotationSmoothDampTime, rotationSmoothDampMaxSpeed, rotationDampingScale * Time.deltaTime);
			}

			// the wanted height
			float wantedHeight = target.position.y + height;
			float currentHeight = transform.position.y;

			// heigh damping
			if (!dampingEnabled || DampingFunction.None == heightDampingFunction) {
				currentHeight = wantedHeight;
			} else if (DampingFunction.Lerp == heightDampingFunction) {
				// t is clamped to 1 by Lerp, so a large scale or a long frame jumps straight to
				// the goal.
				currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDampingScale * Time.deltaTime);
			} else if (DampingFunction.SmoothStep == heightDampingFunction) {
				currentHeight = Mathf.SmoothStep(currentHeight, wantedHeight, heightDampingScale * Time.deltaTime);
			} else if (DampingFunction.Ramp == heightDampingFunction) {
				// Normalises the height error by heightRampMax - height. With height 5, a ramp max
				// of 10 and the camera 2.5 above its goal, the ratio is 0.5. heightRampMax equal
				// to height divides by zero.
				float curHeight = (currentHeight - wantedHeight) / (heightRampMax - height);
				float heightInterpolationAmount = 1.0f - SyberioUtils.RampCurveInterpolate(curHeight);
				// Removes a fraction of the remaining gap, equal to the ramp amount times scale
				// times deltaTime.
				currentHeight -= heightInterpolationAmount * heightDampingScale * Time.deltaTime * (currentHeight - wantedHeight);
			} else if (DampingFunction.SmoothDamp == heightDampingFunction) {
				currentHeight = Mathf.SmoothDamp(currentHeight, wantedHeight, ref heightSmoothDampVelocity, heightSmoothDampTime, heightSmoothDampMaxSpeed, heightDampingScale * Time.deltaTime);
			}

			// the new height and rotation
			Quaternion currentRotation = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f);

			// the new position
			Vector3 position = target.position;

			// distance damping
			if (!dampingEnabled || DampingFunction.None == distanceDampingFunction) {
				// Until this point wantedDistance is the camera's present horizontal distance to
				// the target, because y was zeroed before taking the magnitude.
				wantedDistance = distance;
			} else if (DampingFunction.Lerp == distanceDampingFunction) {
				// At a distance of 14, a goal of 10, scale 1 and dt 0.02, this gives 14 + (10 -
				// 14) * 0.02 = 13.92.
				wantedDistance = Mathf.Lerp(wantedDistance, distance, distanceDampingScale * Time.deltaTime);
			} else if (DampingFunction.SmoothStep == distanceDampingFunction ||
				DampingFunction.SmoothDamp == distanceDampingFunction) {
				// Taken for both SmoothStep and SmoothDamp, because this test comes before the
				// SmoothDamp test in the chain.
				wantedDistance = Mathf.SmoothStep(wantedDistance, distance, distanceDampingScale * Time.deltaTime);
			} else if (DampingFunction.Ramp == distanceDampingFunction) {
				// The present distance as a fraction of distanceMax feeds the ramp curve.
				float distInterpolationAmount = wantedDistance / distanceMax;
				float distInterpolationValueBase = 1.0f - SyberioUtils.RampCurveInterpolate(distInterpolationAmount);
				wantedDistance -= distInterpolationValueBase * distanceDampingScale * Time.deltaTime * (wantedDistance - distance);
			} else if (DampingFunction.SmoothDamp == distanceDampingFunction) {
				wantedDistance = Mathf.SmoothDamp(wantedDistance, distance, ref distanceSmoothDampVelocity, distanceSmoothDampTime, distanceSmoothDampMaxSpeed, distanceDampingScale * Time.deltaTime);
			}

			// clamp distance
			wantedDistance = Mathf.Min(distanceMax, wantedDistance);

			// commit new position
			position -= currentRotation * Vector3.forward * wantedDistance;
			// The position is the target minus the yaw's forward direction times the distance, so
			// yaw 0 and distance 10 place the camera 10 units toward -z of the target. The y value
			// is then replaced by the damped height.
			position.y = currentHeight;
			transform.position = position;
		}

		// fov dampening
		if (fovWarpEnabled) {
			if (null == fovWarpCamera) {
				// The lookup is cached. While no Camera is found the field stays null, so the
				// lookup repeats every frame.
				fovWarpCamera = gameObject.GetComponent<Camera>();
			}
			if (null != fovWarpCamera) {
				// Widens the view as the camera drops back: with 45..60 and distance 10 of max 20,
				// the FOV is 52.5. When enableMove is off, wantedDistance is the raw present
				// ground-plane distance.
				fovWarpCamera.fieldOfView = Mathf.Lerp(fovDefaultValue, fovMaxValue, Mathf.Clamp01(wantedDistance / distanceMax));
			}
		}

		// look at own target position
		Vector3 targetPos = new Vector3(target.position.x, target.position.y + targetHeightOffset, target.position.z);
		// Runs after the move so the aim uses the new position, and it also runs when enableMove
		// is off.
		transform.LookAt(targetPos);
    }
}
