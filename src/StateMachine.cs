using System.Collections.Generic;
using UnityEngine;


//	Using a template to create the State Machine so that it's type safe.  
//	This way anyone using a state machine can pass in an enumerated type for the Lable, which is nice in code for creating and checking states.
public class StateMachine<LabelType>
{
	private Dictionary<LabelType, State<LabelType>> statesDictionary;  
	State<LabelType> currentState;

	// Constructor
	public StateMachine()
	{
		statesDictionary = new Dictionary<LabelType, State<LabelType>>();
	}

    /// <summary>
    /// Add a new State (that is something that we can transition to)
    /// </summary>
    /// <param name="newState">the new State</param>
	public void AddState(State<LabelType> newState)
	{
		// Dictionary.Add throws if a state with the same label was already added.
		statesDictionary.Add(newState.name, newState);
	}

    /// <summary>
    /// Transition to the state with a specific label
    /// </summary>
    /// <param name="stateName">the label of that State</param>
    /// <returns>true if state changed, false otherwise</returns>
	public bool TransitionToState(LabelType stateName)
	{
	    // The indexer throws KeyNotFoundException for a label that was never added.
	    State<LabelType> newState = statesDictionary[stateName];

	    // Re-entering the current state is a no-op, so enter and exit do not fire again.
	    if (newState != currentState)
		{

			//	call the onExit delegate for the current state if it exists
			if (currentState != null && currentState.onExitDelegate != null)
			{
				// Exit runs before enter, and currentState is still the old state during both
				// callbacks.
				currentState.onExitDelegate();
			}

			//	call the onEnter delegate for the new state if it exists
			if (newState != null && newState.onEnterDelegate != null)
			{
				newState.onEnterDelegate();
			}
			
			//set the new sate to the current state
			currentState = newState;

			// We did indeed change state
			return true;
		}

        // We did not change state
        return false;
    }

    /// <summary>
    /// Update the State Machine - Call this in the Monobehavior OnUpdate method of the containing class.
    /// </summary>
	public void Update() 
	{
    	if (currentState != null && currentState.onUpdateDelegate != null)
		{
			currentState.onUpdateDelegate();
		}
	}

    /// <summary>
    /// Lateupdate the state machine. Call this in LateUpdate.
    /// </summary>
    public void LateUpdate() {
        if (currentState != null && currentState.onLateUpdateDelegate != null) {
            currentState.onLateUpdateDelegate();
        }
    }

    /// <summary>
    /// Returns the label of the current State for the machine.
    /// </summary>
    /// <returns>Label of current state</returns>
	public LabelType GetCurrentStateLabel()
	{

		if (currentState != null)
		{
			return currentState.name;
		}
        else
		{
			// With no state entered yet, this returns the label type's default, which for an enum
			// is its zero member and may collide with a real label.
			return default(LabelType);
        }
    }
}
