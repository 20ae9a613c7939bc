using UnityEngine;


public class ASQTE : ActorState {
	
    public ASQTE() { // constructor
		this.stateName = "qte";
		this.canEnterSelf = false;
	}

	public override void OnEnter(ActorController ctrl) 
	{
		base.OnEnter(ctrl);
		// Assumes the quick time event controller exists; no existence check is made.
		SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.RegisterActor(ctrl);
		
		// disable shadows
		foreach( DistanceFadeInOut comp in ctrl.GetFadeComponents() )
		{
			comp.enabled = false;
		}
	}

	public override bool OnUpdate(ActorController ctrl) 
	{
		// feed move stuff into qte controller OnUpdate
		bool result = false;
		
		if( SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive )
		{
			result = SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.UpdateMoves(ctrl);
		}
		else
		{
			result = ctrl.actions.UpdateMove(ctrl);
		}
		
		// Only at the end of the move is the next state chosen; base.GetStateTransition sets
		// desiredState.
		if( result )
		{
			// see ActorState and why GetStateTransition is called (to get the right next state)
			base.GetStateTransition(ctrl);
			ctrl.UpdateTarget();
		}

		return result;
	}

	public override void OnLeave(ActorController ctrl) 
	{
		base.OnLeave(ctrl);
		ctrl.ResetInputFlags();
		// Reactivates an actor that the event disabled.
		if (false == ctrl.isActive)
		{
			ctrl.SetActive(true, true);
		}	
		
		foreach( DistanceFadeInOut comp in ctrl.GetFadeComponents() )
		{
			comp.enabled = true;
		}
	}

} // ASQTE
