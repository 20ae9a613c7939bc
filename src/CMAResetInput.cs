/*
 * Clears the actor's input flags when the move action starts and adds no duration of its own.
 */
using UnityEngine;

public class CMAResetInput : CombatMoveAction {
	
	public CMAResetInput() {
		
	}
	
	public override float Start (ActorController ctrl) {
		ctrl.ResetInputFlags();
		
		return base.Start(ctrl);
	}
}
