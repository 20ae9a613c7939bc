/// <summary>
/// What kind of actor an ActorController (or the QTE system's registered actor) drives.
/// </summary>
public enum ControllerType
{
	Player = 0,
	Enemy,
	Camera,
}
