// Stand-in for the EZGUI asset: UIScrollList (a scrolling column or row of items) and UIListItemContainer.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling list. Items are children of a "Mover" object and are laid out in a column or row
/// from the edge of the viewable area; scrolling (0 to 1 over the length the content exceeds the
/// viewable area) moves the mover. Drags on the list or its items scroll it; a tap on an item
/// selects it.
/// </summary>
public class UIScrollList : EZControlBehaviour, IUIContainer
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	public enum DIRECTION
	{
		TtoB_LtoR,
		BtoT_RtoL
	}

	public delegate void ItemSnappedDelegate(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.VERTICAL;
	public DIRECTION direction = DIRECTION.TtoB_LtoR;
	public Vector2 viewableArea = new Vector2(1f, 1f);
	public float itemSpacing;
	public float extraEndSpacing;
	public bool snap;
	public float snapDuration = 0.5f;
	public bool clipContents = true;
	public GameObject[] sceneItems = new GameObject[0];
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public Camera renderCamera;

	protected List<IUIListObject> items = new List<IUIListObject>();
	protected float scrollPos;
	protected float amtOfPlay;
	protected float contentExtents;
	protected bool isScrolling;
	protected GameObject mover;
	protected IUIListObject selectedItem;
	protected IUIObject lastClickedControl;
	protected ItemSnappedDelegate itemSnappedDel;

	bool m_dragging;
	bool m_sceneItemsAdded;
	float m_scrollFrom;
	float m_scrollTo;
	float m_scrollDuration;
	float m_scrollElapsed;
	float m_lastRealtime;
	IUIListObject m_scrollTarget;
	readonly HashSet<Transform> m_clipped = new HashSet<Transform>();

	protected virtual void Awake()
	{
		EnsureMover();
	}

	public virtual void Start()
	{
		EnsureMover();
		if (!m_sceneItemsAdded)
		{
			m_sceneItemsAdded = true;
			if (sceneItems != null)
			{
				foreach (GameObject go in sceneItems)
				{
					if (go != null)
					{
						AddItem(go);
					}
				}
			}
		}
		if (renderCamera == null)
		{
			renderCamera = Camera.main;
		}
	}

	void EnsureMover()
	{
		if (mover != null)
		{
			return;
		}
		Transform existing = transform.Find("Mover");
		if (existing != null)
		{
			mover = existing.gameObject;
			return;
		}
		mover = new GameObject("Mover");
		mover.layer = gameObject.layer;
		mover.transform.parent = transform;
		mover.transform.localPosition = Vector3.zero;
		mover.transform.localRotation = Quaternion.identity;
		mover.transform.localScale = Vector3.one;
	}

	// ---- items ----

	public int Count
	{
		get { return items.Count; }
	}

	public IUIListObject GetItem(int index)
	{
		if (index < 0 || index >= items.Count)
		{
			return null;
		}
		return items[index];
	}

	public int GetItemPositionInList(IUIListObject item)
	{
		return item == null ? -1 : items.IndexOf(item);
	}

	/// <summary>
	/// Makes an item from the prefab (a copy, added at the end) and returns it.
	/// </summary>
	public IUIListObject CreateItem(GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject go = (GameObject)Instantiate(prefab);
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item == null)
		{
			Debug.LogError("The prefab " + prefab.name + " has no list item (UIListItem or UIListItemContainer) on it.");
			Destroy(go);
			return null;
		}
		InsertItem(item, items.Count);
		return item;
	}

	public void AddItem(GameObject itemGO)
	{
		if (itemGO == null)
		{
			return;
		}
		IUIListObject item = itemGO.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item == null)
		{
			Debug.LogError("The object " + itemGO.name + " has no list item (UIListItem or UIListItemContainer) on it.");
			return;
		}
		AddItem(item);
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, items.Count);
	}

	/// <summary>
	/// Puts the item into the list at the position (clamped), under the mover, and lays the list out.
	/// </summary>
	public void InsertItem(IUIListObject item, int position)
	{
		if (item == null || item.gameObject == null)
		{
			return;
		}
		EnsureMover();
		if (items.Contains(item))
		{
			items.Remove(item);
		}
		position = Mathf.Clamp(position, 0, items.Count);
		if (!item.gameObject.activeSelf)
		{
			item.gameObject.SetActive(true);
		}
		Transform t = item.transform;
		Vector3 scale = t.localScale;
		t.parent = mover.transform;
		t.localRotation = Quaternion.identity;
		t.localScale = scale;
		item.List = this;
		if (item.IsContainer())
		{
			UIListItemContainer c = item as UIListItemContainer;
			if (c != null)
			{
				c.ScanChildren();
			}
		}
		else
		{
			item.Container = this;
		}
		item.FindOuterEdges();
		items.Insert(position, item);
		UpdateIndices();
		PositionItems();
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= items.Count)
		{
			return;
		}
		IUIListObject item = items[index];
		items.RemoveAt(index);
		Release(item, destroy);
		UpdateIndices();
		PositionItems();
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		int index = GetItemPositionInList(item);
		if (index >= 0)
		{
			RemoveItem(index, destroy);
		}
	}

	/// <summary>
	/// Empties the list. Kept items are taken out of it and switched off.
	/// </summary>
	public void ClearList(bool destroy)
	{
		List<IUIListObject> old = new List<IUIListObject>(items);
		items.Clear();
		foreach (IUIListObject item in old)
		{
			Release(item, destroy);
		}
		selectedItem = null;
		lastClickedControl = null;
		isScrolling = false;
		m_scrollTarget = null;
		scrollPos = 0f;
		PositionItems();
	}

	void Release(IUIListObject item, bool destroy)
	{
		UnityEngine.Object o = item as UnityEngine.Object;
		if (o == null)
		{
			return;
		}
		if (item == selectedItem)
		{
			selectedItem = null;
		}
		if (m_scrollTarget == item)
		{
			m_scrollTarget = null;
		}
		item.List = null;
		if (destroy)
		{
			Destroy(item.gameObject);
		}
		else
		{
			item.transform.parent = null;
			item.gameObject.SetActive(false);
		}
	}

	void UpdateIndices()
	{
		for (int i = 0; i < items.Count; i++)
		{
			items[i].Index = i;
		}
	}

	// ---- layout and scrolling ----

	/// <summary>
	/// Finds every item's extent again, then lays them out.
	/// </summary>
	public void RepositionItems()
	{
		foreach (IUIListObject item in items)
		{
			if (EZGUIUtil.IsAlive(item))
			{
				item.FindOuterEdges();
			}
		}
		PositionItems();
	}

	/// <summary>
	/// Lays the items out one after another from the start edge of the viewable area, works out how
	/// far the list can scroll, and puts the mover at the scroll position.
	/// </summary>
	public void PositionItems()
	{
		EnsureMover();
		items.RemoveAll(i => !EZGUIUtil.IsAlive(i));
		bool vertical = orientation == ORIENTATION.VERTICAL;
		bool forward = direction == DIRECTION.TtoB_LtoR;
		float cursor = vertical ? (forward ? viewableArea.y * 0.5f : -viewableArea.y * 0.5f) : (forward ? -viewableArea.x * 0.5f : viewableArea.x * 0.5f);
		float total = 0f;
		for (int i = 0; i < items.Count; i++)
		{
			IUIListObject item = items[i];
			Vector2 tl = item.TopLeftEdge;
			Vector2 br = item.BottomRightEdge;
			float size = vertical ? tl.y - br.y : br.x - tl.x;
			Vector3 p = item.transform.localPosition;
			if (vertical)
			{
				p.x = 0f;
				p.y = forward ? cursor - tl.y : cursor - br.y;
				cursor += forward ? -(size + itemSpacing) : size + itemSpacing;
			}
			else
			{
				p.y = 0f;
				p.x = forward ? cursor - tl.x : cursor - br.x;
				cursor += forward ? size + itemSpacing : -(size + itemSpacing);
			}
			item.transform.localPosition = p;
			total += size;
			if (i > 0)
			{
				total += itemSpacing;
			}
		}
		contentExtents = total + extraEndSpacing;
		amtOfPlay = Mathf.Max(0f, contentExtents - (vertical ? viewableArea.y : viewableArea.x));
		scrollPos = Mathf.Clamp01(scrollPos);
		ApplyScroll();
	}

	void ApplyScroll()
	{
		if (mover == null)
		{
			return;
		}
		float shift = scrollPos * amtOfPlay;
		bool forward = direction == DIRECTION.TtoB_LtoR;
		if (orientation == ORIENTATION.VERTICAL)
		{
			mover.transform.localPosition = new Vector3(0f, forward ? shift : -shift, 0f);
		}
		else
		{
			mover.transform.localPosition = new Vector3(forward ? -shift : shift, 0f, 0f);
		}
		UpdateClipping();
	}

	/// <summary>
	/// Items wholly outside the viewable area are clipped: not on screen and not touchable.
	/// </summary>
	void UpdateClipping()
	{
		m_clipped.Clear();
		if (!clipContents || mover == null)
		{
			return;
		}
		Vector3 m = mover.transform.localPosition;
		float hx = viewableArea.x * 0.5f;
		float hy = viewableArea.y * 0.5f;
		foreach (IUIListObject item in items)
		{
			if (!EZGUIUtil.IsAlive(item))
			{
				continue;
			}
			Vector3 p = item.transform.localPosition + m;
			Vector2 tl = item.TopLeftEdge;
			Vector2 br = item.BottomRightEdge;
			bool inView = p.x + br.x > -hx && p.x + tl.x < hx && p.y + tl.y > -hy && p.y + br.y < hy;
			if (!inView)
			{
				m_clipped.Add(item.transform);
			}
		}
	}

	/// <summary>
	/// Whether something under this transform belongs to a list item scrolled out of its list's view.
	/// </summary>
	public static bool IsClippedOut(Transform t)
	{
		for (Transform p = t; p != null; p = p.parent)
		{
			Transform moverT = p.parent;
			if (moverT == null || moverT.parent == null)
			{
				continue;
			}
			UIScrollList list = moverT.parent.GetComponent<UIScrollList>();
			if (list != null && list.mover == moverT.gameObject && list.m_clipped.Contains(p))
			{
				return true;
			}
		}
		return false;
	}

	public float ScrollPosition
	{
		get { return scrollPos; }
		set { ScrollListTo(value); }
	}

	/// <summary>
	/// Jumps to the scroll position (0 to 1).
	/// </summary>
	public void ScrollListTo(float pos)
	{
		isScrolling = false;
		m_scrollTarget = null;
		scrollPos = Mathf.Clamp01(pos);
		ApplyScroll();
	}

	/// <summary>
	/// The scroll position that puts the item in the middle of the viewable area (0 to 1).
	/// </summary>
	float ScrollPosFor(IUIListObject item)
	{
		if (amtOfPlay <= 0f || !EZGUIUtil.IsAlive(item))
		{
			return 0f;
		}
		Vector3 p = item.transform.localPosition;
		Vector2 tl = item.TopLeftEdge;
		Vector2 br = item.BottomRightEdge;
		bool forward = direction == DIRECTION.TtoB_LtoR;
		float pos;
		if (orientation == ORIENTATION.VERTICAL)
		{
			float centre = p.y + (tl.y + br.y) * 0.5f;
			pos = forward ? -centre / amtOfPlay : centre / amtOfPlay;
		}
		else
		{
			float centre = p.x + (tl.x + br.x) * 0.5f;
			pos = forward ? centre / amtOfPlay : -centre / amtOfPlay;
		}
		return Mathf.Clamp01(pos);
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		ScrollToItem(GetItem(index), scrollTime);
	}

	/// <summary>
	/// Scrolls so the item sits in the middle of the view, over scrollTime seconds (real time);
	/// then the item-snapped delegates hear of it.
	/// </summary>
	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		if (!EZGUIUtil.IsAlive(item) || !items.Contains(item))
		{
			return;
		}
		float target = ScrollPosFor(item);
		if (scrollTime <= 0f || Mathf.Approximately(target, scrollPos))
		{
			scrollPos = target;
			ApplyScroll();
			isScrolling = false;
			m_scrollTarget = null;
			if (itemSnappedDel != null)
			{
				itemSnappedDel(item);
			}
			return;
		}
		m_scrollFrom = scrollPos;
		m_scrollTo = target;
		m_scrollDuration = scrollTime;
		m_scrollElapsed = 0f;
		m_scrollTarget = item;
		m_lastRealtime = Time.realtimeSinceStartup;
		isScrolling = true;
	}

	protected virtual void Update()
	{
		if (!isScrolling || m_dragging)
		{
			return;
		}
		float now = Time.realtimeSinceStartup;
		m_scrollElapsed += Mathf.Max(0f, now - m_lastRealtime);
		m_lastRealtime = now;
		float t = m_scrollDuration > 0f ? Mathf.Clamp01(m_scrollElapsed / m_scrollDuration) : 1f;
		float eased = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExpoOut)(t, 0f, 1f, 1f);
		scrollPos = Mathf.Lerp(m_scrollFrom, m_scrollTo, eased);
		ApplyScroll();
		if (t >= 1f)
		{
			isScrolling = false;
			IUIListObject target = m_scrollTarget;
			m_scrollTarget = null;
			if (target != null && itemSnappedDel != null && EZGUIUtil.IsAlive(target))
			{
				itemSnappedDel(target);
			}
		}
	}

	IUIListObject NearestItem()
	{
		IUIListObject best = null;
		float bestDist = float.MaxValue;
		foreach (IUIListObject item in items)
		{
			float d = Mathf.Abs(ScrollPosFor(item) - scrollPos);
			if (d < bestDist)
			{
				bestDist = d;
				best = item;
			}
		}
		return best;
	}

	// ---- selection ----

	public IUIListObject SelectedItem
	{
		get { return selectedItem; }
		set
		{
			if (selectedItem != null && EZGUIUtil.IsAlive(selectedItem))
			{
				selectedItem.selected = false;
			}
			selectedItem = value;
			if (selectedItem != null)
			{
				selectedItem.selected = true;
			}
		}
	}

	public void SetSelectedItem(int index)
	{
		SelectedItem = GetItem(index);
	}

	public IUIObject LastClickedControl
	{
		get { return lastClickedControl; }
	}

	public void SetItemSnappedDelegate(ItemSnappedDelegate del)
	{
		itemSnappedDel = del;
	}

	/// <summary>
	/// The list item a control belongs to (the control itself or the item object above it).
	/// </summary>
	IUIListObject ItemFor(IUIObject control)
	{
		if (!EZGUIUtil.IsAlive(control))
		{
			return null;
		}
		for (Transform t = control.transform; t != null && t != transform; t = t.parent)
		{
			foreach (IUIListObject item in items)
			{
				if (EZGUIUtil.IsAlive(item) && item.transform == t)
				{
					return item;
				}
			}
		}
		return null;
	}

	void DidClick(IUIListObject item, IUIObject control)
	{
		lastClickedControl = control;
		SelectedItem = item;
		if (changeDelegate != null)
		{
			changeDelegate(this);
		}
		EZGUIUtil.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, 0f, this);
	}

	// ---- input ----

	/// <summary>
	/// Input on the list or forwarded from its items: drags scroll it (snapping to the nearest item on
	/// release when snap is on), an item tap selects the item; then the input delegates hear it.
	/// </summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled || m_hidden)
		{
			return;
		}
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			m_dragging = false;
			if (isScrolling)
			{
				isScrolling = false;
				m_scrollTarget = null;
			}
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			m_dragging = true;
			isScrolling = true;
			ScrollByDrag(ref ptr);
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			if (m_dragging)
			{
				m_dragging = false;
				isScrolling = false;
				if (snap)
				{
					IUIListObject nearest = NearestItem();
					if (nearest != null)
					{
						ScrollToItem(nearest, snapDuration);
					}
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
			m_dragging = false;
			if (ptr.callerIsControl)
			{
				IUIListObject item = ItemFor(ptr.targetObj);
				if (item != null)
				{
					DidClick(item, ptr.targetObj);
				}
			}
			break;
		}
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
	}

	void ScrollByDrag(ref POINTER_INFO ptr)
	{
		if (amtOfPlay <= 0f)
		{
			return;
		}
		Vector3 now;
		Vector3 before;
		Plane plane = new Plane(transform.forward, transform.position);
		float d0;
		float d1;
		if (ptr.ray.direction != Vector3.zero && ptr.prevRay.direction != Vector3.zero && plane.Raycast(ptr.ray, out d1) && plane.Raycast(ptr.prevRay, out d0))
		{
			now = transform.InverseTransformPoint(ptr.ray.GetPoint(d1));
			before = transform.InverseTransformPoint(ptr.prevRay.GetPoint(d0));
		}
		else
		{
			Camera cam = ptr.camera != null ? ptr.camera : renderCamera;
			float unitsPerPixel = cam != null ? SpriteRoot.WorldUnitsPerPixel(cam, transform.position) : 0.01f;
			now = ptr.inputDelta * unitsPerPixel;
			before = Vector3.zero;
		}
		Vector3 delta = now - before;
		bool forward = direction == DIRECTION.TtoB_LtoR;
		if (orientation == ORIENTATION.VERTICAL)
		{
			scrollPos += (forward ? delta.y : -delta.y) / amtOfPlay;
		}
		else
		{
			scrollPos += (forward ? -delta.x : delta.x) / amtOfPlay;
		}
		scrollPos = Mathf.Clamp01(scrollPos);
		ApplyScroll();
	}

	// ---- IUIObject / IUIContainer ----
}

/// <summary>
/// A list entry made of several controls and sprites under one object. The controls under it pass
/// their input to it, and it passes the input to its list.
/// </summary>
public class UIListItemContainer : EZControlBehaviour, IUIListObject, IUIContainer
{
	protected UIScrollList m_list;
	protected int m_index;
	protected bool m_selected;
	protected Vector2 topLeftEdge = new Vector2(-0.5f, 0.5f);
	protected Vector2 bottomRightEdge = new Vector2(0.5f, -0.5f);
	protected bool m_started;

	/// <summary>
	/// Takes in the controls under it and finds its extent.
	/// </summary>
	public virtual void Start()
	{
		if (m_started)
		{
			return;
		}
		m_started = true;
		ScanChildren();
		FindOuterEdges();
	}

	/// <summary>
	/// Makes this the container of every control under it that has no nearer container.
	/// </summary>
	public void ScanChildren()
	{
		foreach (Component c in GetComponentsInChildren(typeof(MonoBehaviour), true))
		{
			IUIObject control = c as IUIObject;
			if (control == null || ReferenceEquals(control, this))
			{
				continue;
			}
			if (NearestContainerAbove(c.transform) == this)
			{
				control.Container = this;
			}
		}
	}

	UIListItemContainer NearestContainerAbove(Transform t)
	{
		for (Transform p = t.parent; p != null; p = p.parent)
		{
			UIListItemContainer c = p.GetComponent<UIListItemContainer>();
			if (c != null)
			{
				return c;
			}
		}
		return null;
	}

	public bool IsContainer()
	{
		return true;
	}

	/// <summary>
	/// The extent of the sprites, texts and box colliders under the container, in its own space.
	/// </summary>
	public void FindOuterEdges()
	{
		bool any = false;
		float left = 0f;
		float right = 0f;
		float top = 0f;
		float bottom = 0f;
		Action<Vector3> take = world =>
		{
			Vector3 l = transform.InverseTransformPoint(world);
			if (!any)
			{
				left = right = l.x;
				top = bottom = l.y;
				any = true;
				return;
			}
			left = Mathf.Min(left, l.x);
			right = Mathf.Max(right, l.x);
			top = Mathf.Max(top, l.y);
			bottom = Mathf.Min(bottom, l.y);
		};
		foreach (SpriteRoot s in GetComponentsInChildren<SpriteRoot>())
		{
			Vector2 tl;
			Vector2 br;
			EZGUIUtil.SpriteEdges(s, out tl, out br);
			take(s.transform.TransformPoint(new Vector3(tl.x, tl.y, 0f)));
			take(s.transform.TransformPoint(new Vector3(br.x, br.y, 0f)));
		}
		foreach (SpriteText t in GetComponentsInChildren<SpriteText>())
		{
			if (t.TotalWidth <= 0f && t.TotalHeight <= 0f)
			{
				continue;
			}
			Vector2 tl;
			Vector2 br;
			EZGUIUtil.TextEdges(t, out tl, out br);
			take(t.transform.TransformPoint(new Vector3(tl.x, tl.y, 0f)));
			take(t.transform.TransformPoint(new Vector3(br.x, br.y, 0f)));
		}
		foreach (BoxCollider b in GetComponentsInChildren<BoxCollider>())
		{
			Vector3 half = b.size * 0.5f;
			take(b.transform.TransformPoint(b.center + new Vector3(-half.x, half.y, 0f)));
			take(b.transform.TransformPoint(b.center + new Vector3(half.x, -half.y, 0f)));
		}
		if (!any || right - left <= 0f && top - bottom <= 0f)
		{
			topLeftEdge = new Vector2(-0.5f, 0.5f);
			bottomRightEdge = new Vector2(0.5f, -0.5f);
			return;
		}
		topLeftEdge = new Vector2(left, top);
		bottomRightEdge = new Vector2(right, bottom);
	}

	public Vector2 TopLeftEdge
	{
		get { return topLeftEdge; }
	}

	public Vector2 BottomRightEdge
	{
		get { return bottomRightEdge; }
	}

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public UIScrollList List
	{
		get { return m_list; }
		set { m_list = value; }
	}

	public UIScrollList GetScrollList()
	{
		return m_list;
	}

	public bool selected
	{
		get { return m_selected; }
		set { m_selected = value; }
	}

	public SpriteText TextObj
	{
		get { return GetComponentInChildren<SpriteText>(); }
	}

	/// <summary>
	/// The text of the first SpriteText under the container (one is made when there is none).
	/// </summary>
	public string Text
	{
		get
		{
			SpriteText t = TextObj;
			return t != null ? t.Text : "";
		}
		set
		{
			SpriteText t = TextObj;
			if (t == null)
			{
				t = EZGUIUtil.MakeLabel(gameObject);
			}
			t.Text = value;
		}
	}

	/// <summary>
	/// Hides or shows every sprite, text and control under the container.
	/// </summary>
	public void Hide(bool tf)
	{
		m_hidden = tf;
		foreach (SpriteRoot s in GetComponentsInChildren<SpriteRoot>(true))
		{
			s.Hide(tf);
		}
		foreach (SpriteText t in GetComponentsInChildren<SpriteText>(true))
		{
			t.Hide(tf);
		}
		foreach (ControlBase c in GetComponentsInChildren<ControlBase>(true))
		{
			c.Hide(tf);
		}
	}

	/// <summary>
	/// Input on the container or one of its controls goes on to the list, then to the container's
	/// input delegates.
	/// </summary>
	public void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled || m_hidden)
		{
			return;
		}
		if (m_list != null)
		{
			EZGUIUtil.PassInput(m_list, inputDelegate, ref ptr, this);
		}
		else
		{
			EZGUIUtil.PassInput(container, inputDelegate, ref ptr);
		}
	}
}
