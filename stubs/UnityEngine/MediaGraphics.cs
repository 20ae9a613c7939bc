// Stand-in for the Unity engine: GL, Graphics, quality, render and lightmap settings (state kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	// Immediate-mode drawing: the matrices, colour, texture coordinate and vertices submitted are kept;
	// nothing reaches a screen.
	public sealed class GL
	{
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;

		static readonly Stack<Matrix4x4[]> s_Stack = new Stack<Matrix4x4[]>();
		static Matrix4x4 s_ModelView = Matrix4x4.identity;
		static Matrix4x4 s_Projection = Matrix4x4.identity;
		static Color s_Color = UnityEngine.Color.white;
		static Vector3 s_TexCoord;
		static int s_Mode = -1;
		static readonly List<Vector3> s_Batch = new List<Vector3>();
		static int s_LastBatchVertices;
		static int s_TotalVertices;

		GL()
		{
		}

		public static void PushMatrix()
		{
			s_Stack.Push(new Matrix4x4[] { s_ModelView, s_Projection });
		}

		public static void PopMatrix()
		{
			if (s_Stack.Count == 0)
			{
				Debug.LogError("GL.PopMatrix: matrix stack underflow.");
				return;
			}
			Matrix4x4[] top = s_Stack.Pop();
			s_ModelView = top[0];
			s_Projection = top[1];
		}

		// Pixel coordinates: (0,0) at the bottom left, Screen.width x Screen.height at the top right.
		public static void LoadPixelMatrix()
		{
			s_ModelView = Matrix4x4.identity;
			s_Projection = Matrix4x4.Ortho(0f, Screen.width, 0f, Screen.height, -1f, 100f);
		}

		public static void Begin(int mode)
		{
			if (s_Mode >= 0)
			{
				Debug.LogError("GL.Begin: already inside a Begin/End pair.");
			}
			s_Mode = mode;
			s_Batch.Clear();
		}

		public static void End()
		{
			if (s_Mode < 0)
			{
				Debug.LogError("GL.End: called without GL.Begin.");
				return;
			}
			s_LastBatchVertices = s_Batch.Count;
			s_TotalVertices += s_Batch.Count;
			s_Batch.Clear();
			s_Mode = -1;
		}

		public static void Vertex(Vector3 v)
		{
			if (s_Mode < 0)
			{
				return;
			}
			s_Batch.Add(s_ModelView.MultiplyPoint3x4(v));
		}

		public static void Vertex3(float x, float y, float z)
		{
			Vertex(new Vector3(x, y, z));
		}

		public static void TexCoord2(float x, float y)
		{
			s_TexCoord = new Vector3(x, y, 0f);
		}

		/// <summary>
		/// The colour, like the texture coordinate from TexCoord2, is only kept as the latest value
		/// and is not stored with the vertices that follow, unlike Unity, which applies it to each
		/// later vertex of the batch.
		/// </summary>
		public static void Color(Color c)
		{
			s_Color = c;
		}

		// The projection as the GPU takes it. The mobile target is OpenGL ES, whose clip space is Unity's own,
		// so the matrix goes through unchanged (render target or not).
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
		{
			return proj;
		}

		// What was submitted (for the host and tests).
		internal static Color CurrentColor
		{
			get { return s_Color; }
		}

		internal static Vector3 CurrentTexCoord
		{
			get { return s_TexCoord; }
		}

		internal static Matrix4x4 CurrentProjection
		{
			get { return s_Projection; }
		}

		internal static int LastBatchVertices
		{
			get { return s_LastBatchVertices; }
		}

		internal static int TotalVertices
		{
			get { return s_TotalVertices; }
		}
	}

	public sealed class Graphics
	{
		static bool s_DynamicBatching = true;
		static int s_MeshesDrawn;

		Graphics()
		{
		}

		public static bool enableDynamicBatching
		{
			get { return s_DynamicBatching; }
			set { s_DynamicBatching = value; }
		}

		// No shader runs here: the destination gets the source's pixels (stretched to its size); a null
		// destination is the screen, which keeps nothing.
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
			if (source is null || dest is null)
			{
				return;
			}
			dest.CopyStretchedFrom(source);
		}

		/// <summary>
		/// The matrix argument is ignored and only a count is kept, unlike Unity, which draws the
		/// mesh at that matrix with the material pass set beforehand; a null mesh logs an error and
		/// adds nothing to MeshesDrawn.
		/// </summary>
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
			if (mesh is null)
			{
				Debug.LogError("Graphics.DrawMeshNow: the mesh is null.");
				return;
			}
			s_MeshesDrawn++;
		}

		internal static int MeshesDrawn
		{
			get { return s_MeshesDrawn; }
		}
	}

	public sealed class QualitySettings
	{
		static AnisotropicFiltering s_Aniso = AnisotropicFiltering.Enable;
		static int s_MasterTextureLimit;
		static float s_LodBias = 1f;
		static int s_MaximumLODLevel;
		static BlendWeights s_BlendWeights = BlendWeights.TwoBones;
		static int s_AntiAliasing;

		QualitySettings()
		{
		}

		public static AnisotropicFiltering anisotropicFiltering
		{
			get { return s_Aniso; }
			set { s_Aniso = value; }
		}

		// Mip levels dropped from every texture (0 = full size).
		public static int masterTextureLimit
		{
			get { return s_MasterTextureLimit; }
			set { s_MasterTextureLimit = Math.Max(0, value); }
		}

		public static float lodBias
		{
			get { return s_LodBias; }
			set { s_LodBias = value; }
		}

		public static int maximumLODLevel
		{
			get { return s_MaximumLODLevel; }
			set { s_MaximumLODLevel = Math.Max(0, value); }
		}

		public static BlendWeights blendWeights
		{
			get { return s_BlendWeights; }
			set { s_BlendWeights = value; }
		}

		// Multisample count: 0 (off), 2, 4 or 8; other values are taken down to the nearest of these.
		public static int antiAliasing
		{
			get { return s_AntiAliasing; }
			set
			{
				int v = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 0;
				s_AntiAliasing = v;
			}
		}
	}

	public sealed class RenderSettings
	{
		static bool s_Fog;
		static Color s_FogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		static float s_FogStart;
		static float s_FogEnd = 300f;
		static Color s_Ambient = new Color(0.2f, 0.2f, 0.2f, 1f);

		RenderSettings()
		{
		}

		public static bool fog
		{
			get { return s_Fog; }
			set { s_Fog = value; }
		}

		public static Color fogColor
		{
			get { return s_FogColor; }
			set { s_FogColor = value; }
		}

		public static float fogStartDistance
		{
			get { return s_FogStart; }
			set { s_FogStart = value; }
		}

		public static float fogEndDistance
		{
			get { return s_FogEnd; }
			set { s_FogEnd = value; }
		}

		public static Color ambientLight
		{
			get { return s_Ambient; }
			set { s_Ambient = value; }
		}
	}

	public sealed class LightmapData
	{
		Texture2D m_Far;
		Texture2D m_Near;

		public Texture2D lightmapFar
		{
			get { return m_Far; }
			set { m_Far = value; }
		}

		public Texture2D lightmapNear
		{
			get { return m_Near; }
			set { m_Near = value; }
		}
	}

	public sealed class LightProbes : Object
	{
		float[] m_Coefficients = new float[0];

		LightProbes()
		{
		}

		// Nine RGB spherical-harmonics terms (27 floats) per probe.
		public float[] coefficients
		{
			get { return (float[])m_Coefficients.Clone(); }
			set
			{
				float[] v = value ?? new float[0];
				if (m_Coefficients.Length > 0 && v.Length != m_Coefficients.Length)
				{
					Debug.LogError("LightProbes.coefficients: the array must keep its length (" + m_Coefficients.Length + ").");
					return;
				}
				m_Coefficients = (float[])v.Clone();
			}
		}
	}

	public sealed class LightmapSettings
	{
		static LightmapData[] s_Lightmaps = new LightmapData[0];
		static LightProbes s_LightProbes;

		LightmapSettings()
		{
		}

		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])s_Lightmaps.Clone(); }
			set { s_Lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
		}

		public static LightProbes lightProbes
		{
			get { return s_LightProbes; }
			set { s_LightProbes = value; }
		}
	}
}
