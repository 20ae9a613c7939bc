/// <summary>
/// An actor the quick time event system can drive through its scripted moves.
/// </summary>
public interface IQTEController
{
	ControllerType GetControllerType();

	void StartActionMove(string moveName);

	/// <summary>
	/// Advances the current move; true once it has finished.
	/// </summary>
	bool UpdateMove();

	string GetCurrentMoveName();
}
