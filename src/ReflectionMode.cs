/// <summary>
/// How real-time ground reflections are drawn on the device: not at all, into an offscreen texture,
/// or straight into the frame before the main camera draws.
/// </summary>
public enum ReflectionMode
{
	Off = 0,
	Offscreen,
	InPlace,
}
