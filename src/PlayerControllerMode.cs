/// <summary>
/// What the player controller is doing. The free-roaming mode goes by three names in the code
/// (Normal, Default and Navigation), which are the same mode; its number is shared with
/// NavControllerMode.Navigation, which the touch input handler compares it with.
/// </summary>
public enum PlayerControllerMode
{
	Normal = 0,
	Default = Normal,
	Navigation = Normal,

	Combat = 1,
	Cutscene = 2,
}

/// <summary>
/// The navigation controller's mode, numbered like PlayerControllerMode.
/// </summary>
public enum NavControllerMode
{
	Navigation = PlayerControllerMode.Navigation,
}
