using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Real-time planar reflection of the scene in wet ground. A reflection camera mirrors the main
/// camera in the plane of the registered reflective objects (their position and up axis) and draws
/// the reflected scene, depending on PlatformQualitySettings.AllowedReflectionMode:
/// Offscreen into a texture that the ground shaders read as a global texture; InPlace straight into
/// the frame before the main camera, which then must clear depth only (its clear flags are set here,
/// see InPlaceReflectionClearFlagsSet); Off not at all.
/// </summary>
public class RealtimeReflection : MonoBehaviour
{
	/// <summary>The reflection of the loaded scene, or null when there is none.</summary>
	public static RealtimeReflection Instance { get; private set; }

	/// <summary>Size of the offscreen reflection texture, in pixels.</summary>
	public int textureSize = 256;

	/// <summary>How far the mirror plane is pushed along its normal to avoid reflecting the ground.</summary>
	public float clipPlaneOffset = 0.07f;

	/// <summary>Layers drawn in the reflection besides the reflective objects' dynamic layers.</summary>
	public LayerMask reflectLayers = -1;

	/// <summary>Global shader texture the offscreen reflection is published as.</summary>
	public string reflectionTextureName = "_ReflectionTex";

	/// <summary>
	/// True while in-place reflection has set the main camera to clear depth only.
	/// </summary>
	public bool InPlaceReflectionClearFlagsSet { get; private set; }

	private class Reflector
	{
		public Transform transform;
		public int dynamicLayer;
		public float farClip;
		public float layerCullDistance;
	}

	private readonly List<Reflector> reflectors = new List<Reflector>();
	private Camera reflectionCamera;
	private RenderTexture reflectionTexture;
	private Camera inPlaceCamera;
	private CameraClearFlags inPlaceSavedClearFlags;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		RestoreInPlaceCamera();
		if (reflectionTexture != null)
		{
			Destroy(reflectionTexture);
			reflectionTexture = null;
		}
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void OnDisable()
	{
		RestoreInPlaceCamera();
	}

	/// <summary>
	/// Registers a surface that shows the reflection. Objects on the dynamic layer are drawn in the
	/// reflection up to layerCullDistance; the reflection camera draws up to farClip.
	/// </summary>
	public void AddReflectiveObject(Transform reflector, int dynamicLayer, float farClip, float layerCullDistance)
	{
		if (reflector == null)
		{
			return;
		}
		foreach (Reflector existing in reflectors)
		{
			if (existing.transform == reflector)
			{
				existing.dynamicLayer = dynamicLayer;
				existing.farClip = farClip;
				existing.layerCullDistance = layerCullDistance;
				return;
			}
		}

		Reflector added = new Reflector();
		added.transform = reflector;
		added.dynamicLayer = dynamicLayer;
		added.farClip = farClip;
		added.layerCullDistance = layerCullDistance;
		reflectors.Add(added);
	}

	private void LateUpdate()
	{
		ReflectionMode mode = PlatformQualitySettings.AllowedReflectionMode;
		Camera mainCamera = Camera.main;
		Reflector mirror = FindMirror(mainCamera);

		if (mode == ReflectionMode.Off || mainCamera == null || mirror == null)
		{
			RestoreInPlaceCamera();
			return;
		}

		Camera reflection = GetReflectionCamera();
		SetUpReflectionCamera(reflection, mainCamera, mirror);

		if (mode == ReflectionMode.Offscreen)
		{
			RestoreInPlaceCamera();

			if (reflectionTexture == null)
			{
				reflectionTexture = new RenderTexture(textureSize, textureSize, 16);
				reflectionTexture.name = "RealtimeReflection";
				reflectionTexture.hideFlags = HideFlags.DontSave;
				reflectionTexture.Create();
			}
			reflection.targetTexture = reflectionTexture;
			reflection.clearFlags = CameraClearFlags.SolidColor;
			reflection.backgroundColor = new Color(0f, 0f, 0f, 0f);
			reflection.Render();
			Shader.SetGlobalTexture(reflectionTextureName, reflectionTexture);
		}
		else
		{
			// Drawn into the frame first; the main camera then draws over it keeping the colour.
			if (inPlaceCamera != mainCamera)
			{
				RestoreInPlaceCamera();
				inPlaceCamera = mainCamera;
				inPlaceSavedClearFlags = mainCamera.clearFlags;
				mainCamera.clearFlags = CameraClearFlags.Depth;
				InPlaceReflectionClearFlagsSet = true;
			}
			reflection.targetTexture = null;
			reflection.depth = mainCamera.depth - 1;
			reflection.clearFlags = CameraClearFlags.SolidColor;
			reflection.backgroundColor = mainCamera.backgroundColor;
			reflection.Render();
		}
	}

	/// <summary>
	/// The registered surface under the camera's view: the live one closest to the camera.
	/// </summary>
	private Reflector FindMirror(Camera mainCamera)
	{
		Reflector best = null;
		float bestDistance = float.MaxValue;
		for (int i = reflectors.Count - 1; i >= 0; i--)
		{
			Reflector candidate = reflectors[i];
			if (candidate.transform == null)
			{
				reflectors.RemoveAt(i);
				continue;
			}
			if (mainCamera == null)
			{
				continue;
			}
			float distance = (candidate.transform.position - mainCamera.transform.position).sqrMagnitude;
			if (best == null || distance < bestDistance)
			{
				best = candidate;
				bestDistance = distance;
			}
		}
		return best;
	}

	private Camera GetReflectionCamera()
	{
		if (reflectionCamera == null)
		{
			GameObject cameraObject = new GameObject("RealtimeReflectionCamera");
			cameraObject.transform.parent = transform;
			reflectionCamera = cameraObject.AddComponent<Camera>();
			// Rendered here on request only.
			reflectionCamera.enabled = false;
		}
		return reflectionCamera;
	}

	private void SetUpReflectionCamera(Camera reflection, Camera source, Reflector mirror)
	{
		reflection.CopyFrom(source);

		Vector3 normal = mirror.transform.up.normalized;
		Vector3 planePoint = mirror.transform.position + normal * clipPlaneOffset;

		// Mirror the camera's position and axes in the plane.
		Vector3 cameraPosition = source.transform.position;
		float distance = Vector3.Dot(normal, cameraPosition - planePoint);
		Vector3 mirroredPosition = cameraPosition - 2.0f * distance * normal;
		Vector3 mirroredForward = Vector3.Reflect(source.transform.forward, normal);
		Vector3 mirroredUp = Vector3.Reflect(source.transform.up, normal);

		reflection.transform.position = mirroredPosition;
		reflection.transform.rotation = Quaternion.LookRotation(mirroredForward, mirroredUp);

		int mask = reflectLayers;
		float[] cullDistances = reflection.layerCullDistances;
		foreach (Reflector reflector in reflectors)
		{
			if (reflector.transform == null || reflector.dynamicLayer < 0 || reflector.dynamicLayer > 31)
			{
				continue;
			}
			mask |= 1 << reflector.dynamicLayer;
			cullDistances[reflector.dynamicLayer] = reflector.layerCullDistance;
		}
		reflection.cullingMask = mask;
		reflection.layerCullDistances = cullDistances;
		reflection.farClipPlane = mirror.farClip;
	}

	private void RestoreInPlaceCamera()
	{
		if (inPlaceCamera != null)
		{
			inPlaceCamera.clearFlags = inPlaceSavedClearFlags;
		}
		inPlaceCamera = null;
		InPlaceReflectionClearFlagsSet = false;
	}
}
