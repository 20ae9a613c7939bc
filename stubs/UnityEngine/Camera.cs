// Stand-in for the Unity engine: Camera with real projection maths (draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2
	}

	public class Camera : Behaviour
	{
		static Camera s_Current;

		float m_FieldOfView = 60f;
		float m_Near = 0.3f;
		float m_Far = 1000f;
		bool m_Orthographic;
		float m_OrthographicSize = 5f;
		bool m_AspectSet;
		float m_Aspect = 1f;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		bool m_ProjectionSet;
		Matrix4x4 m_Projection;
		bool m_WorldToCameraSet;
		Matrix4x4 m_WorldToCamera;
		float[] m_LayerCullDistances = new float[32];

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
		public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
		// Older names of fieldOfView, nearClipPlane and farClipPlane.
		public float fov { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float near { get { return m_Near; } set { m_Near = value; } }
		public float far { get { return m_Far; } set { m_Far = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public bool isOrthoGraphic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0.0196078438f);
		public RenderTexture targetTexture { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public bool layerCullSpherical { get; set; }
		public bool hdr { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		// Shader replacement kept as set.
		internal Shader m_ReplacementShader;
		internal string m_ReplacementTag;

		// How many times the game asked this camera to render by hand.
		internal int m_RenderCount;

		public float[] layerCullDistances
		{
			get { return (float[])m_LayerCullDistances.Clone(); }
			set
			{
				m_LayerCullDistances = new float[32];
				if (value != null)
				{
					Array.Copy(value, m_LayerCullDistances, Math.Min(32, value.Length));
				}
			}
		}

		// ---- viewport ----

		public Rect rect
		{
			get { return m_Rect; }
			set { m_Rect = value; }
		}

		float TargetWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		float TargetHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		// The viewport rect clipped to 0..1, in pixels.
		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth;
				float h = TargetHeight;
				float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax);
				float y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
				return new Rect(x0 * w, y0 * h, Math.Max(0f, x1 - x0) * w, Math.Max(0f, y1 - y0) * h);
			}
			set
			{
				float w = TargetWidth;
				float h = TargetHeight;
				if (w > 0f && h > 0f)
				{
					m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
				}
			}
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		public float aspect
		{
			get
			{
				if (m_AspectSet)
				{
					return m_Aspect;
				}
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set
			{
				m_Aspect = value;
				m_AspectSet = true;
			}
		}

		public void ResetAspect()
		{
			m_AspectSet = false;
		}

		// ---- matrices ----

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_ProjectionSet)
				{
					return m_Projection;
				}
				if (m_Orthographic)
				{
					float h = m_OrthographicSize;
					float w = h * aspect;
					return Matrix4x4.Ortho(-w, w, -h, h, m_Near, m_Far);
				}
				return Matrix4x4.Perspective(m_FieldOfView, aspect, m_Near, m_Far);
			}
			set
			{
				m_Projection = value;
				m_ProjectionSet = true;
			}
		}

		public void ResetProjectionMatrix()
		{
			m_ProjectionSet = false;
		}

		// Camera space looks down -Z (the transform's scale plays no part).
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (m_WorldToCameraSet)
				{
					return m_WorldToCamera;
				}
				Transform t = transform;
				Matrix4x4 camToWorld = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * camToWorld.inverse;
			}
			set
			{
				m_WorldToCamera = value;
				m_WorldToCameraSet = true;
			}
		}

		public void ResetWorldToCameraMatrix()
		{
			m_WorldToCameraSet = false;
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return worldToCameraMatrix.inverse; }
		}

		// ---- conversions ----

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Matrix4x4 view = worldToCameraMatrix;
			Vector3 camPos = view.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(camPos.x, camPos.y, camPos.z, 1f);
			float w = clip.w;
			if (Math.Abs(w) < 1e-12f)
			{
				w = 1e-12f;
			}
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -camPos.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		// z of the viewport point is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 proj = projectionMatrix;
			Vector4 depthClip = proj * new Vector4(0f, 0f, -position.z, 1f);
			float ndcZ = Math.Abs(depthClip.w) > 1e-12f ? depthClip.z / depthClip.w : depthClip.z;
			Matrix4x4 inv = (proj * worldToCameraMatrix).inverse;
			Vector4 world = inv * new Vector4(position.x * 2f - 1f, position.y * 2f - 1f, ndcZ, 1f);
			if (Math.Abs(world.w) > 1e-12f)
			{
				return new Vector3(world.x / world.w, world.y / world.w, world.z / world.w);
			}
			return new Vector3(world.x, world.y, world.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float w = r.width > 0f ? r.width : 1f;
			float h = r.height > 0f ? r.height : 1f;
			return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		// Starts on the near plane and goes through the point.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_Near));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_Near + Math.Max(1f, m_Far - m_Near) * 0.5f));
			Vector3 dir = far - near;
			if (dir.sqrMagnitude < 1e-12f)
			{
				dir = transform.forward;
			}
			return new Ray(near, dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		// ---- rendering (nothing is drawn) ----

		public void Render()
		{
			Camera previous = s_Current;
			s_Current = this;
			m_RenderCount++;
			s_Current = previous;
		}

		public void RenderWithShader(Shader shader, string replacementTag)
		{
			// shader and replacementTag are ignored here, unlike Unity, which renders this camera
			// once with that replacement shader; in this stub only the render count changes.
			Camera previous = s_Current;
			s_Current = this;
			m_RenderCount++;
			s_Current = previous;
		}

		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			m_ReplacementShader = shader;
			m_ReplacementTag = replacementTag;
		}

		public void ResetReplacementShader()
		{
			m_ReplacementShader = null;
			m_ReplacementTag = null;
		}

		public void CopyFrom(Camera other)
		{
			if (other == null)
			{
				return;
			}
			m_FieldOfView = other.m_FieldOfView;
			m_Near = other.m_Near;
			m_Far = other.m_Far;
			m_Orthographic = other.m_Orthographic;
			m_OrthographicSize = other.m_OrthographicSize;
			m_AspectSet = other.m_AspectSet;
			m_Aspect = other.m_Aspect;
			m_Rect = other.m_Rect;
			m_ProjectionSet = other.m_ProjectionSet;
			m_Projection = other.m_Projection;
			m_WorldToCameraSet = other.m_WorldToCameraSet;
			m_WorldToCamera = other.m_WorldToCamera;
			m_LayerCullDistances = (float[])other.m_LayerCullDistances.Clone();
			depth = other.depth;
			cullingMask = other.cullingMask;
			eventMask = other.eventMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			useOcclusionCulling = other.useOcclusionCulling;
			layerCullSpherical = other.layerCullSpherical;
			hdr = other.hdr;
			depthTextureMode = other.depthTextureMode;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		// ---- finding cameras ----

		bool IsLiveCamera
		{
			get { return !m_Destroyed && enabled && !(m_GameObject is null) && m_GameObject.IsRunning && m_GameObject.activeInHierarchy; }
		}

		static List<Camera> LiveCameras()
		{
			List<Camera> list = new List<Camera>();
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				if (go is null || !go.IsRunning || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					Camera cam = c as Camera;
					if (!(cam is null) && cam.IsLiveCamera)
					{
						list.Add(cam);
					}
				}
			}
			return list;
		}

		// The first enabled camera tagged "MainCamera"; failing that, the first enabled camera.
		public static Camera main
		{
			get
			{
				List<Camera> cams = LiveCameras();
				foreach (Camera c in cams)
				{
					if (c.gameObject.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				// Unity's Camera.main gives null when no enabled camera is tagged MainCamera; this
				// stub falls back to the first live camera instead.
				return cams.Count > 0 ? cams[0] : null;
			}
		}

		public static Camera mainCamera
		{
			get { return main; }
		}

		// The camera rendering now (set while a camera renders, or by SetupCurrent).
		public static Camera current
		{
			get { return s_Current != null && s_Current.IsLiveCamera ? s_Current : null; }
		}

		public static void SetupCurrent(Camera cur)
		{
			s_Current = cur;
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cams = LiveCameras();
				cams.Sort((a, b) => a.depth.CompareTo(b.depth));
				return cams.ToArray();
			}
		}

		public static int allCamerasCount
		{
			get { return LiveCameras().Count; }
		}
	}
}
