/// <summary>
/// An object a CameraController follows; the camera registers itself with it when it starts.
/// </summary>
public interface IFollowCameraHost
{
	void RegisterCamera(CameraController attachedCamera);
}
