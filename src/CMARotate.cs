/*
 * Turns the actor's look angle from its current value to a target angle over a duration, by linear
 * interpolation on normalized time. The target is an absolute angle, the current angle plus an
 * offset, or the angle toward the current target plus an offset. The target is fixed at Start, so
 * the turn does not follow a target that moves during it.
 */
using UnityEngine;

public class CMARotate : CombatMoveAction {
	public enum RotateReference {
		SELF,
		TARGET,
		ABSOLUTE
	}
	
	private float rotOffset;
	private float rotDur;
	private float frameDur;
	private RotateReference rotRef;
	private float startRot;
	private float curRot;
	private float targetRot;
	
	public CMARotate(float rotateOffset, float duration, RotateReference rotateReference) {
		rotOffset = rotateOffset;
		rotDur = duration;
		rotRef = rotateReference;
		
		// -1 marks the seconds constructor, so Start keeps rotDur instead of recomputing it from
		// frames.
		frameDur = -1;
	}
	
	public CMARotate(float rotateOffset, int duration = 0, RotateReference rotateReference = RotateReference.TARGET) {
		rotOffset = rotateOffset;
		rotRef = rotateReference;
		
		frameDur = duration;
	}
	
	public override float Start (ActorController ctrl) {
		
		if (frameDur >= 0) {
			rotDur = (float)frameDur * move.frameTime;
		}
		
		Vector2 curpos = new Vector2(ctrl.transform.position.x, ctrl.transform.position.z);
		
		startRot = ctrl.curLookAngle;
		curRot = startRot;
		
		if (rotRef == RotateReference.ABSOLUTE) {
			targetRot = rotOffset;
		}
		else if (rotRef == RotateReference.TARGET) {
			if (!ctrl.hasTarget || ctrl.curTarget == null) {
				// With no target, the turn keeps the current angle and ignores rotOffset.
				targetRot = startRot;
			}
			else {
				Vector2 forward = new Vector2(ctrl.transform.forward.x, ctrl.transform.forward.z);
				Vector2 left = new Vector2(ctrl.transform.right.x, ctrl.transform.right.z);
				
				Vector2 targetpos = new Vector2(ctrl.curTarget.transform.position.x, ctrl.curTarget.transform.position.z);
				
				Vector2 delta = targetpos - curpos;
				
				float targetAngle = 0;
				// A target closer than 0.01 on the ground plane counts as straight ahead, since a
				// direction toward it is not well defined.
				if (delta.magnitude > 0.01f) {
					targetAngle = Vector2.Angle(forward, delta);
					float dot = Vector2.Dot(left, delta);
					// Vector2.Angle is unsigned, so a target on the side opposite the actor's
					// right vector gets a negative angle.
					if (dot < 0) {
						targetAngle *= -1;
					}
				}
				targetRot = ctrl.curLookAngle + targetAngle + rotOffset;
			}
		}
		else if (rotRef == RotateReference.SELF) {
			targetRot = startRot + rotOffset;
		}
		
		base.Start(ctrl);
		
		return rotDur;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		
		bool end = t >= 0.99999f;
		// Angles are interpolated as plain numbers with no wrapping, so going from 350 to 10
		// passes through 180. The end case sets the exact target value.
		curRot = end ? targetRot : startRot + (targetRot - startRot) * t;
		
		ctrl.SetLookAngle(curRot);
		
		return base.Update(ctrl, t);
	}
}
