/// <summary>
/// This states controls idle animations and behaviors while understanding and waiting for processing current inputs.
/// </summary>
public class ASIdle : ActorState {

	protected float enterTime;
	
    public ASIdle() { // constructor
		// this is used for logging and debugging
		this.stateName = "idle";
	}

	public override void OnEnter(ActorController ctrl) {
		base.OnEnter(ctrl);
		ctrl.collisionPriority = 1;
		// Used to ignore move requests for idleMoveTimeout seconds after entering idle.
		enterTime = UnityEngine.Time.time;
	}

	public override bool OnUpdate(ActorController ctrl) {
		bool result = base.OnUpdate(ctrl);
		// The animation runs every frame, even on a frame that will change state.
		bool moveDone = ctrl.actions.UpdateMove(ctrl);

		if ( ! result ) {
			// idle state should always have an action to play properly.
			// also if we're facing the wrong direction restart the idle so we get the turn animation...
			if ( null == ctrl.actions.curMove || ctrl.actions.curMove.moveName != "idle" || moveDone ) {
				ctrl.actions.StartMove(ctrl, "idle");
			}
		}

		// A move request in this time window is dropped, not delayed.
		if (UnityEngine.Time.time - enterTime < ctrl.idleMoveTimeout && desiredState == "move")
		{
			ctrl.wantsToMove = false;
			result = false;
		}

		return result;
	}
}
