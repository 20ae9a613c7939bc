// Stand-in for the Unity engine: textures, render textures and PNG encoding (real pixel storage, nothing drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		ARGB4444 = 5,
		Default = 7
	}

	public class Texture : Object
	{
		static int s_AnisoForcedMin = 9;
		static int s_AnisoGlobalMax = 16;

		internal int m_Width;
		internal int m_Height;
		// Pixels, row by row from the bottom row up (as Unity's pixel coordinates), made on first use.
		internal Color32[] m_Pixels;

		internal Texture()
		{
		}

		public int width
		{
			get { return m_Width; }
		}

		public int height
		{
			get { return m_Height; }
		}

		// Anisotropic levels used when filtering is forced on (at least forcedMin) and the cap for all textures.
		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax)
		{
			s_AnisoForcedMin = Math.Max(1, forcedMin);
			s_AnisoGlobalMax = Math.Max(s_AnisoForcedMin, globalMax);
		}

		internal static int AnisoForcedMin
		{
			get { return s_AnisoForcedMin; }
		}

		internal static int AnisoGlobalMax
		{
			get { return s_AnisoGlobalMax; }
		}

		internal Color32[] Pixels
		{
			get
			{
				int n = Math.Max(0, m_Width) * Math.Max(0, m_Height);
				if (m_Pixels == null || m_Pixels.Length != n)
				{
					m_Pixels = new Color32[n];
				}
				return m_Pixels;
			}
		}

		internal Color32 PixelAt(int x, int y)
		{
			if (m_Width <= 0 || m_Height <= 0)
			{
				return new Color32(0, 0, 0, 0);
			}
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return Pixels[y * m_Width + x];
		}

		// Copies the pixels of another texture, stretched to this size (Graphics.Blit with no shader to run).
		internal void CopyStretchedFrom(Texture source)
		{
			Color32[] dst = Pixels;
			for (int y = 0; y < m_Height; y++)
			{
				int sy = source.m_Height <= 0 ? 0 : (int)((y + 0.5f) * source.m_Height / m_Height);
				for (int x = 0; x < m_Width; x++)
				{
					int sx = source.m_Width <= 0 ? 0 : (int)((x + 0.5f) * source.m_Width / m_Width);
					dst[y * m_Width + x] = source.PixelAt(sx, sy);
				}
			}
		}
	}

	public sealed class Texture2D : Texture
	{
		TextureFormat m_Format = TextureFormat.ARGB32;
		bool m_MipMap = true;

		// A placeholder texture: one white pixel.
		Texture2D() : this(1, 1)
		{
			Pixels[0] = new Color32(255, 255, 255, 255);
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Format = format;
			m_MipMap = mipmap;
		}

		public TextureFormat format
		{
			get { return m_Format; }
		}

		internal bool HasMipMaps
		{
			get { return m_MipMap; }
		}

		/// <summary>
		/// Coordinates out of range are always clamped to the edge here, whereas Unity clamps or
		/// repeats them according to the texture's wrap mode.
		/// </summary>
		internal Color GetPixel(int x, int y)
		{
			return PixelAt(x, y);
		}

		/// <summary>
		/// The pixel is stored at once and every later read sees it, Blit included, whereas in
		/// Unity a set pixel reaches the GPU copy only after Apply.
		/// </summary>
		internal void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return;
			}
			Pixels[y * m_Width + x] = Stored(color);
		}

		// The colour as the texture's format keeps it (formats without alpha are opaque).
		Color32 Stored(Color32 c)
		{
			if (m_Format == TextureFormat.RGB24)
			{
				c.a = 255;
			}
			return c;
		}

		// Reads a rectangle of pixels from the active render texture (or the screen, which nothing draws to:
		// black) into this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		/// <summary>
		/// recalculateMipMaps is ignored because this stub keeps no mipmap levels, whereas Unity
		/// updates them after the read when it is true.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture from = RenderTexture.active;
			int sx0 = (int)source.x;
			int sy0 = (int)source.y;
			int w = (int)source.width;
			int h = (int)source.height;
			Color32[] dst = Pixels;
			for (int y = 0; y < h; y++)
			{
				int dy = destY + y;
				if (dy < 0 || dy >= m_Height)
				{
					continue;
				}
				for (int x = 0; x < w; x++)
				{
					int dx = destX + x;
					if (dx < 0 || dx >= m_Width)
					{
						continue;
					}
					Color32 c;
					int sx = sx0 + x;
					int sy = sy0 + y;
					if (!(from is null) && sx >= 0 && sy >= 0 && sx < from.m_Width && sy < from.m_Height)
					{
						c = from.Pixels[sy * from.m_Width + sx];
					}
					else
					{
						c = new Color32(0, 0, 0, 255);
					}
					dst[dy * m_Width + dx] = Stored(c);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = m_Format != TextureFormat.RGB24;
			return PngEncoder.Encode(Pixels, m_Width, m_Height, alpha);
		}
	}

	public sealed class RenderTexture : Texture
	{
		static RenderTexture s_Active;
		static readonly List<RenderTexture> s_TemporaryFree = new List<RenderTexture>();

		int m_Depth;
		RenderTextureFormat m_Format = RenderTextureFormat.Default;
		bool m_Created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Depth = depth;
			m_Format = format;
		}

		public static RenderTexture active
		{
			get { return s_Active; }
			set { s_Active = value; }
		}

		public int depth
		{
			get { return m_Depth; }
		}

		public RenderTextureFormat format
		{
			get { return m_Format; }
		}

		public bool Create()
		{
			m_Created = m_Width > 0 && m_Height > 0;
			if (m_Created && Pixels.Length == 0)
			{
				m_Created = false;
			}
			return m_Created;
		}

		internal bool IsCreated()
		{
			return m_Created;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < s_TemporaryFree.Count; i++)
			{
				RenderTexture rt = s_TemporaryFree[i];
				if (rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.m_Format == format && !rt.m_Destroyed)
				{
					s_TemporaryFree.RemoveAt(i);
					return rt;
				}
			}
			RenderTexture made = new RenderTexture(width, height, depthBuffer, format);
			made.name = "TempBuffer";
			made.Create();
			return made;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp is null || s_TemporaryFree.Contains(temp))
			{
				return;
			}
			if (s_Active == temp)
			{
				s_Active = null;
			}
			s_TemporaryFree.Add(temp);
		}
	}

	// Writes pixels as a PNG file: 8-bit RGB or RGBA, one zlib-compressed image data chunk.
	internal static class PngEncoder
	{
		static uint[] s_CrcTable;

		internal static byte[] Encode(Color32[] pixels, int width, int height, bool alpha)
		{
			int channels = alpha ? 4 : 3;
			MemoryStream output = new MemoryStream();
			output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

			byte[] ihdr = new byte[13];
			WriteUInt(ihdr, 0, (uint)width);
			WriteUInt(ihdr, 4, (uint)height);
			ihdr[8] = 8;
			ihdr[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(output, "IHDR", ihdr);

			MemoryStream raw = new MemoryStream();
			byte[] row = new byte[1 + width * channels];
			// PNG rows go from the top down; the texture's row 0 is its bottom row.
			for (int y = height - 1; y >= 0; y--)
			{
				row[0] = 0;
				int o = 1;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					row[o++] = c.r;
					row[o++] = c.g;
					row[o++] = c.b;
					if (alpha)
					{
						row[o++] = c.a;
					}
				}
				raw.Write(row, 0, row.Length);
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			WriteChunk(output, "IDAT", compressed.ToArray());
			WriteChunk(output, "IEND", new byte[0]);
			return output.ToArray();
		}

		static void WriteUInt(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteUInt(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] typeAndData = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
			{
				typeAndData[i] = (byte)type[i];
			}
			Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
			s.Write(typeAndData, 0, typeAndData.Length);
			byte[] crc = new byte[4];
			WriteUInt(crc, 0, Crc(typeAndData));
			s.Write(crc, 0, 4);
		}

		static uint Crc(byte[] data)
		{
			if (s_CrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				s_CrcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
