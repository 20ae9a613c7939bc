using UnityEngine;

public class ASDive : ActorState {

    public ASDive() { 	// constructor
		this.stateName = "dive";
	}

	private Vector3 startPos;
	private float startTime;
	private bool damageFlag = true;

	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		// Each state sets a collision priority, with higher values winning during collisions.
		ctrl.collisionPriority = 4;
		ctrl.isDiving = true;
		ctrl.RotateTo(ctrl.divePos);
		ctrl.actions.StartMove(ctrl, "dive");
		ctrl.faceTarget = true;
		if (ctrl.fixedDive) {
			startTime = Time.time;
			startPos = ctrl.transform.position;
		}
	}

	public override bool OnUpdate(ActorController ctrl) {
		// The transition is computed before the dive advances, but it only takes effect when the
		// dive move ends or the actor dies.
		bool result = base.OnUpdate(ctrl);
		bool moveDone = ctrl.actions.UpdateMove(ctrl);
		if (ctrl.fixedDive) {
			float pct = 0;

			const float CurveConstant1 = 0.08f;
			const float CurveConstant2 = 0.32f;
			const float CurveConstant3 = 0.39999998f;
			const float CurveConstant4 = 0.39999998f;

			// A fixed dive stays in place for 0.08 s, covers 87.5% of the distance over the next
			// 0.32 s, and then the last 12.5% over 0.4 s.
			if ( Time.time - startTime < CurveConstant1 ) {
				pct = 0;
			} else if ( Time.time - startTime < (CurveConstant1 + CurveConstant2) ) {
				float wp = (Time.time - startTime - CurveConstant1) / CurveConstant2;
				pct = 0.875f * (wp);
			} else if ( Time.time - startTime < (CurveConstant1 + CurveConstant2 + CurveConstant3) ) {
				float wp = (Time.time - startTime - (CurveConstant1 + CurveConstant2)) / CurveConstant4;
				pct = 0.875f + 0.125f * ( wp );
			} else {
				pct = 1f;
			}
			
			ctrl.transform.position = Vector3.Lerp(startPos, ctrl.divePos, pct);
		}
		// on dive end, go into the idle state.
		if ( moveDone ) {
			ctrl.isDiving = false;
			// damageFlag is always true, so the dive end restores vulnerability.
			ctrl.canTakeDamage = damageFlag;
			if (!result) {
				// force transition to idle
				result = true;
				desiredState = "idle";
			}
		}
		return result && (moveDone || desiredState=="dead");
	}

	public override void OnLeave(ActorController ctrl) {
		base.OnLeave(ctrl);
		ctrl.isDiving = false;
		ctrl.faceTarget = true;
		ctrl.fixedDive = false;
	}

}
