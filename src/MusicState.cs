/// <summary>
/// Music switch request a scene state controller handles when it becomes active or inactive:
/// Start (the controller's own start music, turned into Play once handled), Play and Stop.
/// </summary>
public enum MusicState
{
	Start = 0,
	Play,
	Stop,
}
