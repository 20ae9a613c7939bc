using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares a few large render textures between the effects that each need a small one (character
/// shadows ...): a caller locks a square cell of a page, gets the page texture and the cell's
/// normalized rect, and has the atlas render a camera into that cell. Each lock gets its own
/// render camera under the atlas, so per-lock image effects (AddComponentForLockRender) run only
/// for that cell.
/// </summary>
public class RenderTargetAtlas : SyberioExplicitSingletonComponent<RenderTargetAtlas>
{
	/// <summary>
	/// A locked cell: the page texture, the cell's rect in normalized page coordinates, and the
	/// behaviour added for rendering it (if any).
	/// </summary>
	public class LockedRect
	{
		public RenderTexture rt;
		public Rect uvs;
		public MonoBehaviour renderBehaviour;

		internal Page page;
		internal int cell;
		internal bool clearOnRender;
		internal Camera renderCamera;
	}

	internal class Page
	{
		public RenderTexture rt;
		public RenderTextureFormat format;
		public bool depthBuffer;
		public int cellSize;
		public int cellsPerRow;
		public LockedRect[] cells;
	}

	/// <summary>Width and height of each page, in pixels.</summary>
	public int pageSize = 1024;

	/// <summary>Most pages the atlas creates; a lock fails once they are all full.</summary>
	public int maxPages = 2;

	private readonly List<Page> pages = new List<Page>();

	/// <summary>
	/// Locks a free width x height cell on a page of the given format, creating the page if there is
	/// room for another. Returns null when no cell is free or the size does not fit a page.
	/// depthBuffer asks for a page with a depth buffer; clearOnRender clears the cell to transparent
	/// black before each render into it.
	/// </summary>
	public LockedRect Lock(RenderTextureFormat format, int width, int height, bool depthBuffer, bool clearOnRender)
	{
		int cellSize = Mathf.Max(width, height);
		if (cellSize <= 0 || cellSize > pageSize)
		{
			return null;
		}

		Page page = null;
		int cell = -1;
		foreach (Page candidate in pages)
		{
			if (candidate.format != format || candidate.depthBuffer != depthBuffer || candidate.cellSize != cellSize)
			{
				continue;
			}
			cell = FindFreeCell(candidate);
			if (cell >= 0)
			{
				page = candidate;
				break;
			}
		}

		if (page == null)
		{
			if (pages.Count >= maxPages)
			{
				return null;
			}
			page = CreatePage(format, depthBuffer, cellSize);
			cell = 0;
		}

		LockedRect locked = new LockedRect();
		locked.page = page;
		locked.cell = cell;
		locked.rt = page.rt;
		locked.clearOnRender = clearOnRender;

		int column = cell % page.cellsPerRow;
		int row = cell / page.cellsPerRow;
		float size = (float)page.cellSize / pageSize;
		locked.uvs = new Rect(column * size, row * size, (float)width / pageSize, (float)height / pageSize);

		GameObject cameraObject = new GameObject("RenderTargetAtlasCell" + pages.IndexOf(page) + "_" + cell);
		cameraObject.transform.parent = transform;
		locked.renderCamera = cameraObject.AddComponent<Camera>();
		// Only rendered on request, never by itself.
		locked.renderCamera.enabled = false;

		page.cells[cell] = locked;
		return locked;
	}

	/// <summary>
	/// Hands a locked cell back, so a later Lock can take it, and removes its render camera.
	/// </summary>
	public void Unlock(LockedRect locked)
	{
		locked.page.cells[locked.cell] = null;
		Destroy(locked.renderCamera.gameObject);
	}

	/// <summary>
	/// Adds a component of the given type to the lock's render camera (an image effect for that
	/// cell) and keeps it as the lock's renderBehaviour.
	/// </summary>
	public void AddComponentForLockRender(LockedRect locked, Type componentType)
	{
		if (locked == null || locked.renderCamera == null || componentType == null)
		{
			return;
		}
		locked.renderBehaviour = locked.renderCamera.gameObject.AddComponent(componentType) as MonoBehaviour;
	}

	/// <summary>
	/// Renders what the source camera sees into the locked cell, drawing with the replacement
	/// shader for objects whose shader has the given tag (or normally without a shader).
	/// </summary>
	public void RenderToAtlasRect(LockedRect locked, Camera source, Shader replacementShader, string replacementTag)
	{
		if (locked == null || locked.renderCamera == null || source == null)
		{
			return;
		}

		Camera renderCamera = locked.renderCamera;
		renderCamera.CopyFrom(source);
		renderCamera.targetTexture = locked.rt;
		renderCamera.rect = locked.uvs;
		if (locked.clearOnRender)
		{
			renderCamera.clearFlags = CameraClearFlags.SolidColor;
			renderCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
		}

		if (replacementShader != null)
		{
			renderCamera.RenderWithShader(replacementShader, replacementTag);
		}
		else
		{
			renderCamera.Render();
		}
	}

	public override void OnDestroy()
	{
		foreach (Page page in pages)
		{
			if (page.rt != null)
			{
				Destroy(page.rt);
			}
		}
		pages.Clear();
		base.OnDestroy();
	}

	private static int FindFreeCell(Page page)
	{
		for (int i = 0; i < page.cells.Length; i++)
		{
			if (page.cells[i] == null)
			{
				return i;
			}
		}
		return -1;
	}

	private Page CreatePage(RenderTextureFormat format, bool depthBuffer, int cellSize)
	{
		// The page is found again by the requested format, whatever texture format it ends up with.
		RenderTextureFormat textureFormat = format;
		if (!SystemInfo.SupportsRenderTextureFormat(textureFormat))
		{
			Debug.LogWarning("RenderTargetAtlas: render texture format " + format + " not supported; using ARGB32.");
			textureFormat = RenderTextureFormat.ARGB32;
		}

		Page page = new Page();
		page.format = format;
		page.depthBuffer = depthBuffer;
		page.cellSize = cellSize;
		page.cellsPerRow = Mathf.Max(1, pageSize / cellSize);
		page.cells = new LockedRect[page.cellsPerRow * page.cellsPerRow];
		page.rt = new RenderTexture(pageSize, pageSize, depthBuffer ? 16 : 0, textureFormat);
		page.rt.name = "RenderTargetAtlasPage" + pages.Count;
		page.rt.hideFlags = HideFlags.DontSave;
		page.rt.Create();

		pages.Add(page);
		return page;
	}
}
