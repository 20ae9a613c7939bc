/// <summary>
/// A short-lived scene object (fire, debris) registered with the scene controller so that a retry
/// can clear it.
/// </summary>
public interface ITemporaryObject
{
	/// <summary>
	/// Called when the player retries from a checkpoint: the object removes itself.
	/// </summary>
	void OnRetry();
}
