/// <summary>
/// Character shadow quality allowed on the device, lowest first.
/// </summary>
public enum CharacterShadowMode
{
	Off = 0,
	Blob,
	Realtime,
	RealtimeBlur,
}
