using UnityEngine;

public class CombatCameraAngledFollow : CombatCamera
{
	private Vector2 forwardDir;
	private Vector2 rightDir;

	// Angled follow properties.
	public bool updateTargetMovePosition = true;
	public float forwardOffset = 4.0f;		// Units away from transform along transform.forward to not update the target position.
	// One-way to change the offset so there will be subtle, gradual, left-and-right behaviour inside the forward offset area.
	public float forwardTolerance = 0.25f;

	// The allowance of the angle between the y target's actual position and where we'd like to have it.
	// Also 'angle allowance' means a little extra space on the focal point before the MoveToTargetPosition thing kicks in and sets the target position.
	public float angleMinAllowance = 7.0f;
	public float angleMaxAllowance = 22.0f;

	// Our target y position stays fixed relative to where it is initially, at least for now.
	public float baseHeight = 4.0f;


	public override void Start()
	{
		// The follow axes are fixed from the starting facing on the ground plane; rightDir is
		// forwardDir turned a quarter turn clockwise seen from above.
		forwardDir = new Vector2(transform.forward.x, transform.forward.z).normalized;
		rightDir = new Vector2(forwardDir.y, -forwardDir.x);
	}

	public override void LateUpdate()
	{
		if (target != null)
			UpdateTargetMovePosition();

		base.LateUpdate();
	}

	protected virtual void UpdateTargetMovePosition()
	{
		if (target == null)
			return;

		Vector2 targetPos = new Vector2(target.transform.position.x, target.transform.position.z);
		Vector2 pos = new Vector2(transform.position.x, transform.position.z);
		Vector2 toTarget = targetPos - pos;

		float rightVal = Vector2.Dot(toTarget, rightDir);
		// The forward part of the offset to the target is clamped to forwardOffset plus or minus
		// forwardTolerance, so inside that band the camera holds still along forward.
		Vector2 forwardProj = toTarget - rightDir * rightVal;
		forwardProj = BSUtil.ClosestPointToVec((forwardDir * (forwardOffset - forwardTolerance)),
			(forwardDir * (forwardOffset + forwardTolerance)), forwardProj);
		Vector2 centeredProj = targetPos - forwardProj;

		Vector2 forwardProj2 = toTarget - forwardDir * Vector2.Dot(toTarget, forwardDir);

		centeredProj -= forwardProj2;

		float currAngle = Vector2.Angle(forwardDir, toTarget);
		float shiftAmount = 1.0f;
		if (angleMaxAllowance - angleMinAllowance > 0.0f)
		{
			// Sideways shift grows from 0 at angleMinAllowance to 1 at angleMaxAllowance; e.g.
			// 14.5 degrees with 7 and 22 gives 0.5, and it is not capped above 1.
			shiftAmount = Mathf.Max(currAngle - angleMinAllowance, 0.0f) / (angleMaxAllowance - angleMinAllowance);
		}
		else if (currAngle < angleMinAllowance)
		{
			shiftAmount = 0.0f;
		}
		if (rightVal < 0.0f)
		{
			shiftAmount = -shiftAmount;
		}

		centeredProj += rightDir * shiftAmount * moveSlowDistance;

		// The height is always baseHeight, not the target's height.
		SetTargetMovePosition(new Vector3(centeredProj.x, baseHeight, centeredProj.y));
	}
}
