/// <summary>
/// One behaviour of the CameraController (follow, combat, interaction, steady aim, gallery).
/// The controller starts every state once, then enters and exits them as it switches and runs the
/// current one's updates.
/// </summary>
public interface ICameraState
{
	/// <summary>
	/// While true the controller keeps this state instead of choosing one from the player's mode.
	/// </summary>
	bool HoldState { get; }

	/// <summary>
	/// Whether the controller's own positioning runs after this state's LateUpdate.
	/// </summary>
	bool DoBaseUpdate { get; }

	void Start(CameraController camera, PlayerController host);

	void EnterState();

	void ExitState();

	void Update();

	void LateUpdate();

	void UpdateAfterPlayerUpdate();

	void UpdateLookAt();
}
