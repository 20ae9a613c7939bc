using UnityEngine;

public class FakeReflectionCubeCapture : MonoBehaviour {
	// shader to apply to the captured texture
	public Shader shader;
	
	// Whether or not to draw the bottom half of the cube
	public bool halfCube;
	
	// Setups for generated texture
	public enum TextureSize { square64 = 64, square128 = 128, square256 = 256, square512 = 512, square1024 = 1024 };
	/// <summary>
	/// Each enum value equals the texture edge in pixels, e.g. (int)TextureSize.square512 is 512.
	/// </summary>
	public TextureSize textureSize = TextureSize.square512;
	
	// Slight vertical adjustment so that the ground isn't reflected
	public float yOffset = 0.1f;
	
	// Camera configuration for capturing
	public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
	public Color clearColor = Color.black;
	
	/// <summary>
	/// A value of 0 is a mask with no layers selected.
	/// </summary>
	public LayerMask fakeReflectionLayer = 0;
	
	// Brightness threshold for HDR captures
	public Color brightnessTint = new Color(0.5f, 0.5f, 0.5f, 1f);
	public float brightnessThreshold = 0.6f;
}
