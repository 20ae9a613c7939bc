/// <summary>
/// Bundles a label with the enter, update, late-update and exit callbacks for one state; the
/// four-argument constructor leaves late-update null, and StateMachine skips any null callback.
/// </summary>
public class State<LabelType>
{
	/// <summary>
	/// Serves as the dictionary key in StateMachine.AddState, so adding two states with the same
	/// label throws.
	/// </summary>
	public LabelType name;
	public StateDelegate onEnterDelegate;
	public StateDelegate onUpdateDelegate;
    public StateDelegate onLateUpdateDelegate;
	public StateDelegate onExitDelegate;


	// Constructor
	public State(LabelType stateName, StateDelegate enterDelegate, StateDelegate updateDelegate, StateDelegate exitDelegate)
	{
		name = stateName;
		onEnterDelegate = enterDelegate;
		onUpdateDelegate = updateDelegate;
		onExitDelegate = exitDelegate;
        onLateUpdateDelegate = null;
	}

    public State(LabelType stateName, StateDelegate enterDelegate, StateDelegate updateDelegate, StateDelegate lateUpdateDelegate, StateDelegate exitDelegate)
    {
        name = stateName;
        onEnterDelegate = enterDelegate;
        onUpdateDelegate = updateDelegate;
        onLateUpdateDelegate = lateUpdateDelegate;
        onExitDelegate = exitDelegate;
    }

	public delegate void StateDelegate();
}
