using UnityEngine;

/// <summary>
/// This state controls movement stuff.
/// Intended to be used by both AI and input states.
/// </summary>
public class ASMove : ActorState {
    public ASMove() { 	// constructor
		this.stateName = "move";
	}

	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		ctrl.collisionPriority = 0;
		ctrl.isMoving = true;
	}

	public override bool OnUpdate(ActorController ctrl) {
		bool result = base.OnUpdate(ctrl);
		// if not changing states, go for it
#region Input move
		ctrl.UpdateMoveTarget(ctrl.moveTarget);

		Vector3 moveTo = ctrl.movePos;

		if( ctrl.doingSweptMovePosCheck && SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists )
		{
			// Clamped first against combat collision, then against the actor's own constraints,
			// and the result is stored back so the stop check uses the clamped point.
			moveTo = SyberioExplicitSingletonComponent<CombatCollision>.Instance.ClampActorMoveVector(ctrl, ctrl.transform.position, moveTo, true, false, true);
			moveTo = ctrl.transform.position + ctrl.collisionInfo.ClampVector3ToConstraints(moveTo - ctrl.transform.position, true);

			ctrl.movePos = moveTo;
		}
		Vector3 moveVec = moveTo - ctrl.transform.position;
		// Anything with a target always walks; running needs no target and a quick move request.
		float currentWalkSpeed = (ctrl.hasTarget || !ctrl.wantsToMoveQuickly) ? ctrl.walkSpeed : ctrl.runSpeed;
		// The step is capped at the remaining distance so the actor never overshoots.
		Vector3 motion = ctrl.transform.position + moveVec.normalized * Mathf.Min(moveVec.magnitude, currentWalkSpeed * Time.deltaTime);
		ctrl.transform.position = motion;
		
		if ((ctrl.movePos - ctrl.transform.position).magnitude < ctrl.footprintRadius * ctrl.footprintMoveStopPercent) {
			ctrl.wantsToMove = false;
		} else {
			if (!ctrl.hasTarget && ctrl.faceTarget && !ctrl.moveStrafe) {
				ctrl.RotateTowards(ctrl.movePos);
			}
		}
#endregion

		// play move: WalkForward, WalkLeft, WalkRight, WalkBack
		bool moveDone = ctrl.actions.UpdateMove(ctrl);
		if (ctrl.faceTarget || ctrl.moveStrafe) { // can't strafe if we're not facing a target
			string anim = "walkforward";
			// set appropriate move type based on directional input
			// this is where we'd change from 8 point movement to 4 point
			float forwardAngle = Vector3.Angle(moveVec, ctrl.transform.forward);
			float rightAngle = Vector3.Dot(ctrl.transform.right, moveVec); // strongly positive if its to the right
			if (forwardAngle > 135) { anim = "walkback"; }
			else if (forwardAngle > 45) {
				// it's right or left, don't care about forward since we gave it a test earlier
				if (rightAngle > 0) {
					anim = "walkright";
				} else {
					anim = "walkleft";
				}
			}
			// && binds tighter than ||, so a finished move restarts even when curMove is null.
			if (ctrl.actions.curMove != null && ctrl.actions.curMove.moveName != anim || moveDone) {
				ctrl.actions.StartMove(ctrl, anim);
			}
		} else if ((ctrl.actions.curMove != null && ctrl.actions.curMove.moveName != "walkforward") || moveDone) {
			ctrl.actions.StartMove(ctrl, "walkforward");
		}

		return result;
	}

	public override void OnLeave(ActorController ctrl) {
		base.OnLeave(ctrl);
		ctrl.OnStopMoving();
		ctrl.isMoving = false;
		ctrl.wantsToMove = false;
	}

}
