using UnityEngine;

public class CombatCamera : MonoBehaviour
{
	public GameObject target = null;

	protected bool targetRotationSpecified = false;

	public bool debugDraw = false;
	public bool testShake = false;

	protected bool isShaking = false;
	protected float shakeDur;
	protected float shakeFreq;
	protected Vector2 shakeForce;
	protected float shakeFalloff;
	protected float shakeStartTime;
	protected Quaternion curShakeOffset;

	// Where the camara wants to be pointing at
	public bool lookAtTarget = true;		// specifies whether we use the TargetGameObject's Position or manual targetLookPos
	public float targetLookOffsetY = 1.5f;

	// Where this camera wants to be.
	public float moveSpeedMax = 1.5f;
	public float moveSlowDistance = 0.5f;
	public float moveStopDistance = 0.15f;
	public float moveSlowExponent = 1.5f;
	protected Vector3 targetMovePos = Vector3.zero;

	// How the camera wants to be looking at.
	public float rotateSpeedMax = 1000.0f;
	public float rotateSlowDistance = 50.0f;
	public float rotateStopDistance = 5.0f;
	public float rotateSlowExponent = 1.5f;
	protected Vector3 targetLookPos = Vector3.zero;

	protected Vector3 targetRotation = Vector3.zero;

	// For debug representation.
	public float debugSphereSize = 0.05f;


	public virtual void Start ()
	{
		// A zero vector counts as unset, so a real target at the world origin is replaced here
		// too.
		if (targetLookPos == Vector3.zero)
		{
			targetLookPos = transform.position + transform.forward * 5.0f;
		}

		if (targetMovePos == Vector3.zero)
		{
			targetMovePos = transform.position;
		}

		curShakeOffset = Quaternion.Euler(0, 0, 0);
	}

	// Called by Unity after Update.  For the camera, move and point where we want to be.
	public virtual void LateUpdate()
	{
		// First, update those pesky target variables.
		UpdateTargetLookPosition();
		
		UpdatePosition();

		if (testShake)
		{
			Shake(.75f, 0.045f, new Vector2(10.0f, -10.0f), 0.5f);
			testShake = false;
		}

		UpdateRotation();
	}

	// turns off all the effect, put it in a default clean slate
	public virtual void Reset()
	{
		isShaking = false;
		curShakeOffset = Quaternion.identity;
	}

	// Update where to look
	protected virtual void UpdateTargetLookPosition()
	{
		if (target == null || !lookAtTarget)
			return;

		targetLookPos = new Vector3(target.transform.position.x, target.transform.position.y + targetLookOffsetY, target.transform.position.z);
	}

	// Update the position of the camera: lerp it a little closer to where we want to be
	// So the camera will fly around to wherever we want to put it.
	protected virtual void UpdatePosition()
	{
		Vector3 toTargetMove = targetMovePos - transform.position;
		// 'Stop' the movement when we get close so we prevent odd behaviors where we lerp a little in the wrong direction
		float tooCloseMag = Mathf.Max(toTargetMove.magnitude - moveStopDistance, 0.0f);
		float moveMag = Mathf.Min(tooCloseMag, moveSpeedMax * Time.deltaTime);
		// 'Slow' the movement when we reach the desired distance to create a more natural looking 'ease' for long lerps
		if (moveSlowDistance > 0.000001f)
		{
			// Within moveSlowDistance of the stop point the step shrinks by (distance /
			// moveSlowDistance) ^ moveSlowExponent; e.g. half the distance with exponent 1.5 gives
			// about 0.35 of the step.
			moveMag *= Mathf.Min(Mathf.Pow((tooCloseMag * (1.0f / moveSlowDistance)), moveSlowExponent), 1.0f);
		}
		if (moveMag > 0.000001f)
		{
			transform.position += toTargetMove.normalized * moveMag;
		}
	}

	// Update the camera rotation via slerping the quaternions; same as the position except for angles.
	protected virtual void UpdateRotation()
	{
		Vector3 toTargetLook = targetLookPos - transform.position;
		Quaternion targetRotation = Quaternion.LookRotation(toTargetLook);
		if (targetRotationSpecified)
		{
			targetRotation = Quaternion.Euler(this.targetRotation.x, this.targetRotation.y, this.targetRotation.z);
		}

		// Easing is measured on the rotation without the shake, so the shake never builds up in
		// the view direction.
		Quaternion pre_shake = transform.rotation * Quaternion.Inverse(curShakeOffset);
		float tooCloseMag = Mathf.Max(Quaternion.Angle(targetRotation, pre_shake) - rotateStopDistance, 0.0f);
		float rotateMag = Mathf.Min(tooCloseMag, rotateSpeedMax * Time.deltaTime);
		// 'Slow' the rotation when we reach the desired angle to create a more natural looking 'ease' for long slerps
		if (rotateSlowDistance > 0.000001f)
		{
			rotateMag *= Mathf.Min(Mathf.Pow((tooCloseMag * (1.0f / rotateSlowDistance)), rotateSlowExponent), 1.0f);
		}
		if (rotateMag > 0.000001f)
		{
			pre_shake = Quaternion.RotateTowards(pre_shake, targetRotation, rotateMag);
		}

		UpdateShake();
		// The shake is added after easing, so it only offsets the rotation for display.
		transform.rotation = pre_shake * curShakeOffset;
	}

	protected virtual void UpdateShake()
	{
		float shakeTime = Time.time - shakeStartTime;
		if (!isShaking || shakeTime > shakeDur)
		{
			isShaking = false;
			curShakeOffset = Quaternion.identity;
			return;
		}

		// Each cycle is a triangle wave peaking at half a cycle, its amplitude multiplied by
		// falloff once per cycle, with the sign alternating.
		int cycleCount = (int)(shakeTime / shakeFreq);
		float linearFalloff = 1.0f - Mathf.Abs((shakeTime % shakeFreq) / (shakeFreq) * 2.0f - 1.0f);
		float value = Mathf.Pow(shakeFalloff, cycleCount) * linearFalloff;

		if (cycleCount % 2 != 0)
			value = -value;

		curShakeOffset = Quaternion.Euler(-shakeForce.y * value, shakeForce.x * value, 0.0f);
	}

	public virtual void Shake(float duration, float frequency, Vector2 force, float falloff, bool doMyMath = true)
	{
		if (duration < 0.00001f)
			return;

		curShakeOffset = Quaternion.identity;
		// When doMyMath is false, the duration is rounded up to whole cycles; e.g. 0.75 with a 0.2
		// frequency becomes 0.8.
		shakeDur = doMyMath ? duration : duration + (frequency - (duration % frequency));
		shakeFreq = frequency;
		shakeForce = force;
		shakeFalloff = falloff;
		shakeStartTime = Time.time;

		isShaking = true;
	}

	public virtual void SetTargetLookPosition(Vector3 targetLookPosition)
	{
		lookAtTarget = false;
		targetLookPos = targetLookPosition;
		targetRotationSpecified = false;
	}

	public virtual void SetTargetLookPosition(Vector3 targetLookPosition, Vector3 newTargetRotation)
	{
		SetTargetLookPosition(targetLookPosition);

		targetRotation = newTargetRotation;
		targetRotationSpecified = true;
	}

	public virtual void SetTargetMovePosition(Vector3 targetPosition)
	{
		targetMovePos = targetPosition;
	}

	public virtual Vector3 GetTargetMovePosition()
	{
		return targetMovePos;
	}

	public virtual Vector3 GetTargetLookPosition()
	{
		return targetLookPos;
	}

	public virtual void SnapToPosition(Vector3 newPosition)
	{
		camera.transform.position = newPosition;
		targetMovePos = newPosition;
	}

	public virtual void SnapToLookAtDirection(Vector3 newLookAtDirection)
	{
		Quaternion newRotation = Quaternion.LookRotation(newLookAtDirection);
		camera.transform.rotation = newRotation;
		targetRotationSpecified = false;
		// The look target is set one direction length ahead of the snapped position so the next
		// rotation update keeps this view.
		targetLookPos = camera.transform.position + newLookAtDirection;
	}

	public virtual void OnDrawGizmos()
	{
		if(debugDraw)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawRay( new Ray(transform.position, transform.forward * (transform.position - targetLookPos).magnitude));
			Gizmos.DrawSphere(targetLookPos, debugSphereSize) ;

			Gizmos.color = Color.green;
			Gizmos.DrawRay(new Ray(transform.position , targetMovePos - transform.position));
			Gizmos.DrawSphere(targetMovePos, debugSphereSize );
		}
	}
}
