// Stand-in for the EZGUI asset: sprites (SpriteRoot, SpriteBase, AutoSpriteBase, PackedSprite, SimpleSprite), their animations and clipping rects.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A quad sprite. Nothing is drawn; the sprite keeps its size, colour, UVs, camera and hidden state.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public enum SPRITE_PLANE
	{
		XY,
		XZ,
		YZ
	}

	public float width = 1f;
	public float height = 1f;
	public ANCHOR_METHOD anchor = ANCHOR_METHOD.TEXTURE_OFFSET;
	public SPRITE_PLANE plane = SPRITE_PLANE.XY;
	public Vector3 offset = Vector3.zero;
	public Color color = Color.white;
	public bool pixelPerfect;
	public bool autoResize;
	public Camera renderCamera;
	public bool hideAtStart;
	public bool ignoreClipping;
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;

	protected bool m_hidden;
	protected bool m_started;
	protected bool m_awake;
	protected Material m_savedMaterial;
	protected EZScreenPlacement screenPlacer;
	protected float worldUnitsPerScreenPixel;
	protected Vector2 pixelsToUV = Vector2.zero;
	protected Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	protected bool clipped;
	protected Rect3D clippingRect;

	protected virtual void Awake()
	{
		if (m_awake)
		{
			return;
		}
		m_awake = true;
		screenPlacer = GetComponent<EZScreenPlacement>();
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			m_savedMaterial = r.sharedMaterial;
			if (r.sharedMaterial != null && r.sharedMaterial.mainTexture != null && pixelsToUV == Vector2.zero)
			{
				SetPixelToUV(r.sharedMaterial.mainTexture);
			}
		}
	}

	public virtual void Start()
	{
		if (m_started)
		{
			return;
		}
		m_started = true;
		if (!m_awake)
		{
			Awake();
		}
		if (renderCamera == null)
		{
			renderCamera = Camera.main;
		}
		SetCamera(renderCamera);
		if (hideAtStart)
		{
			Hide(true);
		}
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public virtual void SetColor(Color c)
	{
		color = c;
	}

	/// <summary>
	/// Hides or shows the sprite (its renderer is switched off while hidden).
	/// </summary>
	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.enabled = !tf;
		}
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public virtual void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public virtual void SetUVs(Rect uv)
	{
		uvRect = uv;
	}

	public void SetPixelToUV(Texture tex)
	{
		if (tex == null)
		{
			return;
		}
		SetPixelToUV(tex.width, tex.height);
	}

	public void SetPixelToUV(int texWidth, int texHeight)
	{
		pixelsToUV = new Vector2(texWidth > 0 ? 1f / texWidth : 0f, texHeight > 0 ? 1f / texHeight : 0f);
	}

	public virtual void SetLowerLeftPixel(Vector2 lowerLeft)
	{
		lowerLeftPixel = lowerLeft;
		UpdateUVs();
	}

	public virtual void SetPixelDimensions(Vector2 size)
	{
		pixelDimensions = size;
		UpdateUVs();
		if (pixelPerfect)
		{
			CalcSize();
		}
	}

	/// <summary>
	/// Recomputes the UV rect from the pixel rect (lower-left pixel and dimensions, y down from the
	/// texture top) and the texture's size.
	/// </summary>
	public virtual void UpdateUVs()
	{
		if (pixelsToUV == Vector2.zero)
		{
			return;
		}
		float x = lowerLeftPixel.x * pixelsToUV.x;
		float y = 1f - lowerLeftPixel.y * pixelsToUV.y;
		uvRect = new Rect(x, y, pixelDimensions.x * pixelsToUV.x, pixelDimensions.y * pixelsToUV.y);
	}

	/// <summary>
	/// Pixel-perfect sprites take their world size from their pixel size and the camera.
	/// </summary>
	public virtual void CalcSize()
	{
		if (pixelPerfect && worldUnitsPerScreenPixel > 0f && pixelDimensions != Vector2.zero)
		{
			width = pixelDimensions.x * worldUnitsPerScreenPixel;
			height = pixelDimensions.y * worldUnitsPerScreenPixel;
		}
	}

	/// <summary>
	/// The sprite's size on screen in pixels.
	/// </summary>
	public Vector2 PixelSize
	{
		get
		{
			if (worldUnitsPerScreenPixel > 0f)
			{
				return new Vector2(width / worldUnitsPerScreenPixel, height / worldUnitsPerScreenPixel);
			}
			if (pixelDimensions != Vector2.zero)
			{
				return pixelDimensions;
			}
			return new Vector2(width, height);
		}
	}

	public float WorldUnitsPerScreenPixel
	{
		get { return worldUnitsPerScreenPixel; }
	}

	/// <summary>
	/// Sets the camera the sprite is drawn by, and works out how many world units one screen pixel is
	/// at the sprite's distance.
	/// </summary>
	public virtual void SetCamera(Camera c)
	{
		if (c == null)
		{
			return;
		}
		renderCamera = c;
		worldUnitsPerScreenPixel = WorldUnitsPerPixel(c, transform.position);
		if (pixelPerfect)
		{
			CalcSize();
		}
	}

	public void UpdateCamera()
	{
		SetCamera(renderCamera);
	}

	internal static float WorldUnitsPerPixel(Camera c, Vector3 worldPos)
	{
		float screenHeight = Screen.height > 0 ? Screen.height : 768f;
		if (c.orthographic)
		{
			return c.orthographicSize * 2f / screenHeight;
		}
		float dist = Vector3.Dot(worldPos - c.transform.position, c.transform.forward);
		if (dist <= 0f)
		{
			dist = 1f;
		}
		return 2f * dist * Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad) / screenHeight;
	}

	public Rect3D ClippingRect
	{
		get { return clippingRect; }
		set
		{
			clippingRect = value;
			clipped = !ignoreClipping;
		}
	}

	/// <summary>
	/// Puts back the material the sprite had at start (after a fade swapped or changed it).
	/// </summary>
	public virtual void RestoreMaterial()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null && m_savedMaterial != null && r.sharedMaterial != m_savedMaterial)
		{
			r.sharedMaterial = m_savedMaterial;
		}
	}
}

/// <summary>
/// One named sprite animation: its run of UV frames.
/// </summary>
[Serializable]
public class UVAnimation
{
	public string name = "";
	public Rect[] frames = new Rect[0];
}

/// <summary>
/// A sprite that can play an animation (it shows the animation's first frame; nothing is drawn).
/// </summary>
public class SpriteBase : SpriteRoot
{
	public bool playAnimOnStart;
	public int defaultAnim;

	protected UVAnimation curAnim;

	public virtual void PlayAnim(UVAnimation anim)
	{
		if (anim == null)
		{
			return;
		}
		curAnim = anim;
		if (anim.frames != null && anim.frames.Length > 0)
		{
			SetUVs(anim.frames[0]);
		}
	}

	public virtual void RevertToStatic()
	{
		curAnim = null;
	}
}

/// <summary>
/// A sprite with a list of named animations it can play by index or name.
/// </summary>
public class AutoSpriteBase : SpriteBase
{
	public UVAnimation[] animations = new UVAnimation[0];

	protected int curAnimIndex = -1;
	protected int stateIndex = -1;

	public override void Start()
	{
		base.Start();
		if (playAnimOnStart && animations != null && defaultAnim >= 0 && defaultAnim < animations.Length)
		{
			PlayAnim(defaultAnim);
		}
	}

	public UVAnimation GetAnim(string name)
	{
		if (animations == null)
		{
			return null;
		}
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null && animations[i].name == name)
			{
				return animations[i];
			}
		}
		return null;
	}

	public void PlayAnim(int index)
	{
		if (animations == null || index < 0 || index >= animations.Length)
		{
			return;
		}
		curAnimIndex = index;
		PlayAnim(animations[index]);
	}

	public void PlayAnim(string name)
	{
		if (animations == null)
		{
			return;
		}
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null && animations[i].name == name)
			{
				PlayAnim(i);
				return;
			}
		}
	}

	public override void RevertToStatic()
	{
		base.RevertToStatic();
		curAnimIndex = -1;
	}

	/// <summary>
	/// Shows the visual state with this index (the animation of that index, when there is one).
	/// </summary>
	public virtual void SetState(int index)
	{
		stateIndex = index;
		if (animations != null && index >= 0 && index < animations.Length)
		{
			PlayAnim(index);
		}
	}
}

/// <summary>
/// A sprite whose frames come from a packed atlas.
/// </summary>
public class PackedSprite : AutoSpriteBase
{
}

/// <summary>
/// A sprite showing one fixed part of a texture.
/// </summary>
public class SimpleSprite : SpriteRoot
{
}

/// <summary>
/// A rectangle in 3D (four corners), used for clipping sprites.
/// </summary>
public struct Rect3D
{
	Vector3 m_tl;
	Vector3 m_tr;
	Vector3 m_bl;
	Vector3 m_br;

	public Rect3D(Rect r)
	{
		m_tl = new Vector3(r.xMin, r.yMax, 0f);
		m_tr = new Vector3(r.xMax, r.yMax, 0f);
		m_bl = new Vector3(r.xMin, r.yMin, 0f);
		m_br = new Vector3(r.xMax, r.yMin, 0f);
	}



	/// <summary>
	/// Transforms the corners by the matrix (points, no projection).
	/// </summary>
	public void MultFast(Matrix4x4 matrix)
	{
		m_tl = matrix.MultiplyPoint3x4(m_tl);
		m_tr = matrix.MultiplyPoint3x4(m_tr);
		m_bl = matrix.MultiplyPoint3x4(m_bl);
		m_br = matrix.MultiplyPoint3x4(m_br);
	}

}
