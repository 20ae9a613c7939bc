// Stand-in for the EZGUI asset: UIManager (turns touches and the mouse into control input by raycasting through the UI cameras; host-facing taps, drags and lookups) and EZScreenPlacement.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A camera the UI is seen through, the layers its rays test and how far they go.
/// </summary>
[Serializable]
public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
	public float rayDepth = Mathf.Infinity;
}

/// <summary>
/// Delivers pointer input to controls. Each frame it reads the touches (or, without touches, the
/// left mouse button), casts each pointer's ray through the UI cameras in order, and sends the
/// control under it PRESS when the pointer goes down, DRAG while it moves past the drag threshold,
/// and TAP (released on it without dragging), RELEASE (released on it after dragging) or
/// RELEASE_OFF (released elsewhere) when it lifts. While blockInput is set, nothing is delivered.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// The pointer id of touches the host sends straight to a control.
	/// </summary>
	public const int HostPointerId = 100;

	public const int MaxPointers = 5;

	static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[] { new EZCameraSettings(), new EZCameraSettings() };
	public Camera rayCamera;
	public float dragThreshold = 8f;
	public bool blockInput;
	public POINTER_INFO[,] pointers = new POINTER_INFO[2, MaxPointers];


	sealed class PointerState
	{
		public int id;
		public int slot;
		public POINTER_INFO.POINTER_TYPE type;
		public IUIObject target;
		public Vector2 origPos;
		public Vector2 lastPos;
		public bool isTap;
		public float startTime;
		public int camIndex;
		public Ray lastRay;
	}

	readonly Dictionary<int, PointerState> m_pointers = new Dictionary<int, PointerState>();
	PointerState m_hostPointer;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
				if (s_instance == null)
				{
					GameObject go = new GameObject("UIManager");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<UIManager>();
				}
			}
			return s_instance;
		}
	}

	public static bool Exists()
	{
		return s_instance != null || FindObjectOfType(typeof(UIManager)) != null;
	}

	protected virtual void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
		else if (s_instance != this)
		{
			Debug.LogWarning("A second UIManager (" + name + ") was found; " + s_instance.name + " stays the one in use.");
		}
	}

	protected virtual void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	// ---- set-up ----

	/// <summary>
	/// Puts a camera into a UI camera slot (growing the list when the slot is past its end).
	/// </summary>
	public void ReplaceCamera(int index, Camera cam)
	{
		if (index < 0)
		{
			return;
		}
		if (uiCameras == null || index >= uiCameras.Length)
		{
			EZCameraSettings[] grown = new EZCameraSettings[index + 1];
			for (int i = 0; i < grown.Length; i++)
			{
				grown[i] = uiCameras != null && i < uiCameras.Length && uiCameras[i] != null ? uiCameras[i] : new EZCameraSettings();
			}
			uiCameras = grown;
		}
		if (uiCameras[index] == null)
		{
			uiCameras[index] = new EZCameraSettings();
		}
		uiCameras[index].camera = cam;
		EnsurePointerTable();
	}

	void EnsurePointerTable()
	{
		int cams = uiCameras == null ? 0 : uiCameras.Length;
		if (pointers == null || pointers.GetLength(0) != cams || pointers.GetLength(1) != MaxPointers)
		{
			pointers = new POINTER_INFO[cams, MaxPointers];
		}
	}

	/// <summary>
	/// Blocks input until the next UnlockInput. Not counted: the game locks from coroutines that
	/// may be stopped before they unlock (their object hidden), and any later unlock frees input.
	/// </summary>
	public void LockInput()
	{
		blockInput = true;
	}

	public void UnlockInput()
	{
		blockInput = false;
	}

	// ---- raycasting ----

	bool CameraUsable(EZCameraSettings s)
	{
		return s != null && s.camera != null && s.camera.enabled && s.camera.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Casts the screen point through the UI cameras in order. The first camera whose ray hits a
	/// solid collider decides: the nearest such hit, and its control when it has one that is shown.
	/// </summary>
	bool Raycast(Vector2 screenPos, out IUIObject control, out RaycastHit hit, out int camIndex)
	{
		control = null;
		hit = new RaycastHit();
		camIndex = -1;
		if (uiCameras == null)
		{
			return false;
		}
		for (int c = 0; c < uiCameras.Length; c++)
		{
			EZCameraSettings s = uiCameras[c];
			if (!CameraUsable(s))
			{
				continue;
			}
			Ray ray = s.camera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
			RaycastHit[] hits = Physics.RaycastAll(ray, s.rayDepth, s.mask.value);
			if (hits == null || hits.Length == 0)
			{
				continue;
			}
			Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			foreach (RaycastHit h in hits)
			{
				if (h.collider == null)
				{
					continue;
				}
				IUIObject ctl = EZGUIUtil.ControlOn(h.collider.gameObject);
				if (ctl != null)
				{
					if (!EZGUIUtil.IsShown(ctl))
					{
						continue;
					}
					control = ctl;
					hit = h;
					camIndex = c;
					return true;
				}
				if (h.collider.isTrigger)
				{
					continue;
				}
				hit = h;
				camIndex = c;
				return true;
			}
		}
		return false;
	}

	Ray RayFor(int camIndex, Vector2 screenPos)
	{
		if (uiCameras != null && camIndex >= 0 && camIndex < uiCameras.Length && CameraUsable(uiCameras[camIndex]))
		{
			return uiCameras[camIndex].camera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
		}
		return new Ray(Vector3.zero, Vector3.forward);
	}

	/// <summary>
	/// Whether a finger (or the held mouse button) is on a control right now.
	/// </summary>
	public bool DidAnyPointerHitUI()
	{
		foreach (PointerState p in m_pointers.Values)
		{
			if (p.target != null && EZGUIUtil.IsAlive(p.target))
			{
				return true;
			}
		}
		IUIObject control;
		RaycastHit hit;
		int cam;
		int count = Input.touchCount;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				if (Raycast(Input.GetTouch(i).position, out control, out hit, out cam) && control != null)
				{
					return true;
				}
			}
			return false;
		}
		if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
		{
			Vector3 m = Input.mousePosition;
			return Raycast(new Vector2(m.x, m.y), out control, out hit, out cam) && control != null;
		}
		return false;
	}

	// ---- the input pump ----

	protected virtual void Update()
	{
		if (instance != this)
		{
			return;
		}
		EnsurePointerTable();
		int count = Input.touchCount;
		bool usedTouches = false;
		if (count > 0)
		{
			usedTouches = true;
			HashSet<int> seen = new HashSet<int>();
			for (int i = 0; i < count; i++)
			{
				Touch t = Input.GetTouch(i);
				seen.Add(t.fingerId);
				bool began = t.phase == TouchPhase.Began;
				bool ended = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
				Process(t.fingerId, POINTER_INFO.POINTER_TYPE.TOUCHPAD, t.position, began, ended);
			}
			foreach (int id in new List<int>(m_pointers.Keys))
			{
				if (!seen.Contains(id) && m_pointers[id].type == POINTER_INFO.POINTER_TYPE.TOUCHPAD)
				{
					Process(id, POINTER_INFO.POINTER_TYPE.TOUCHPAD, m_pointers[id].lastPos, false, true);
				}
			}
		}
		else
		{
			foreach (int id in new List<int>(m_pointers.Keys))
			{
				if (m_pointers[id].type == POINTER_INFO.POINTER_TYPE.TOUCHPAD)
				{
					Process(id, POINTER_INFO.POINTER_TYPE.TOUCHPAD, m_pointers[id].lastPos, false, true);
					usedTouches = true;
				}
			}
		}
		if (!usedTouches)
		{
			Vector3 m = Input.mousePosition;
			bool down = Input.GetMouseButtonDown(0);
			bool held = Input.GetMouseButton(0);
			bool up = Input.GetMouseButtonUp(0);
			if (down || held || up || m_pointers.ContainsKey(-1))
			{
				Process(-1, POINTER_INFO.POINTER_TYPE.MOUSE, new Vector2(m.x, m.y), down, up || !held);
			}
		}
	}

	/// <summary>
	/// One pointer this frame: fills its row in the pointer table and sends its control the event.
	/// </summary>
	void Process(int id, POINTER_INFO.POINTER_TYPE type, Vector2 pos, bool began, bool ended)
	{
		PointerState st;
		bool known = m_pointers.TryGetValue(id, out st);
		if (!known)
		{
			if (ended && !began)
			{
				return;
			}
			st = new PointerState();
			st.id = id;
			st.type = type;
			st.slot = id < 0 ? 0 : Mathf.Clamp(id, 0, MaxPointers - 1);
			began = true;
		}
		IUIObject control;
		RaycastHit hit;
		int camIndex;
		Raycast(pos, out control, out hit, out camIndex);

		POINTER_INFO ptr = new POINTER_INFO();
		ptr.type = type;
		ptr.id = id;
		ptr.devicePos = new Vector3(pos.x, pos.y, 0f);
		ptr.inputDelta = began ? Vector3.zero : new Vector3(pos.x - st.lastPos.x, pos.y - st.lastPos.y, 0f);
		ptr.hitInfo = hit;
		ptr.active = !ended;

		if (began)
		{
			st.origPos = pos;
			st.lastPos = pos;
			st.isTap = true;
			st.startTime = Time.realtimeSinceStartup;
			st.target = blockInput ? null : control;
			st.camIndex = control != null ? camIndex : (camIndex >= 0 ? camIndex : 0);
			st.lastRay = RayFor(st.camIndex, pos);
			m_pointers[id] = st;
		}
		else if ((pos - st.origPos).magnitude > dragThreshold)
		{
			st.isTap = false;
		}

		ptr.origPos = new Vector3(st.origPos.x, st.origPos.y, 0f);
		ptr.isTap = st.isTap;
		ptr.activeTime = st.startTime;
		ptr.ray = RayFor(st.camIndex, pos);
		ptr.prevRay = st.lastRay;
		if (CameraIndexValid(st.camIndex))
		{
			ptr.camera = uiCameras[st.camIndex].camera;
			ptr.rayDepth = uiCameras[st.camIndex].rayDepth;
			ptr.layerMask = uiCameras[st.camIndex].mask.value;
		}
		ptr.targetObj = st.target;

		POINTER_INFO.INPUT_EVENT evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		if (began)
		{
			evt = POINTER_INFO.INPUT_EVENT.PRESS;
		}
		else if (ended)
		{
			bool onTarget = st.target != null && ReferenceEquals(control, st.target);
			evt = onTarget ? (st.isTap ? POINTER_INFO.INPUT_EVENT.TAP : POINTER_INFO.INPUT_EVENT.RELEASE) : POINTER_INFO.INPUT_EVENT.RELEASE_OFF;
		}
		else if (!st.isTap && ptr.inputDelta != Vector3.zero)
		{
			evt = POINTER_INFO.INPUT_EVENT.DRAG;
		}
		ptr.evt = evt;

		FillTable(st.slot, ptr, pos);

		st.lastPos = pos;
		st.lastRay = ptr.ray;
		IUIObject target = st.target;
		if (ended)
		{
			// A lifted finger is gone before its release is handled: a control that the release
			// switches off is not sent it twice.
			m_pointers.Remove(id);
		}
		if (target != null && evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE && !blockInput)
		{
			Send(target, ref ptr);
		}
	}

	bool CameraIndexValid(int i)
	{
		return uiCameras != null && i >= 0 && i < uiCameras.Length && uiCameras[i] != null && uiCameras[i].camera != null;
	}

	void FillTable(int slot, POINTER_INFO ptr, Vector2 pos)
	{
		if (pointers == null || slot < 0 || slot >= pointers.GetLength(1))
		{
			return;
		}
		for (int c = 0; c < pointers.GetLength(0); c++)
		{
			POINTER_INFO row = ptr;
			Ray prev = pointers[c, slot].ray;
			row.ray = RayFor(c, pos);
			row.prevRay = ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS ? row.ray : prev;
			if (CameraIndexValid(c))
			{
				row.camera = uiCameras[c].camera;
				row.rayDepth = uiCameras[c].rayDepth;
				row.layerMask = uiCameras[c].mask.value;
			}
			pointers[c, slot] = row;
		}
	}

	/// <summary>
	/// Hands the event to the control if it is still alive and active (or, evenIfInactive, being
	/// switched off).
	/// </summary>
	static void Send(IUIObject control, ref POINTER_INFO ptr, bool evenIfInactive = false)
	{
		if (!EZGUIUtil.IsAlive(control) || !(evenIfInactive || control.gameObject.activeInHierarchy))
		{
			return;
		}
		try
		{
			control.OnInput(ref ptr);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// A control that a finger is on is being switched off: the finger's release (RELEASE_OFF) is
	/// delivered to it now, and the finger targets nothing after.
	/// </summary>
	internal static void Detarget(IUIObject control)
	{
		if (s_instance == null)
		{
			return;
		}
		List<PointerState> all = new List<PointerState>(s_instance.m_pointers.Values);
		all.Add(s_instance.m_hostPointer);
		foreach (PointerState st in all)
		{
			if (st != null && ReferenceEquals(st.target, control))
			{
				st.target = null;
				POINTER_INFO ptr = s_instance.HostPointer(control, st.lastPos, POINTER_INFO.INPUT_EVENT.RELEASE_OFF, st.lastRay, false);
				ptr.id = st.id;
				ptr.type = st.type;
				ptr.isTap = st.isTap;
				Send(control, ref ptr, true);
			}
		}
	}

	// ---- host-facing ----

	/// <summary>
	/// The camera that shows the control: the first UI camera that draws its layer (else the main camera).
	/// </summary>
	public Camera CameraFor(IUIObject control, out int camIndex)
	{
		camIndex = -1;
		if (!EZGUIUtil.IsAlive(control))
		{
			return null;
		}
		int bit = 1 << control.gameObject.layer;
		if (uiCameras != null)
		{
			for (int c = 0; c < uiCameras.Length; c++)
			{
				EZCameraSettings s = uiCameras[c];
				if (CameraUsable(s) && (s.camera.cullingMask & bit) != 0 && (s.mask.value & bit) != 0)
				{
					camIndex = c;
					return s.camera;
				}
			}
		}
		return Camera.main;
	}

	/// <summary>
	/// Where the control is on screen (the centre of its collider, else its position).
	/// </summary>
	public Vector2 ScreenPointOf(IUIObject control)
	{
		int camIndex;
		Camera cam = CameraFor(control, out camIndex);
		if (cam == null)
		{
			return Vector2.zero;
		}
		Collider col = control.gameObject.GetComponent<Collider>();
		Vector3 world = col != null && col.enabled ? col.bounds.center : control.transform.position;
		Vector3 s = cam.WorldToScreenPoint(world);
		return new Vector2(s.x, s.y);
	}

	POINTER_INFO HostPointer(IUIObject control, Vector2 screenPos, POINTER_INFO.INPUT_EVENT evt, Ray prevRay, bool first)
	{
		int camIndex;
		Camera cam = CameraFor(control, out camIndex);
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
		ptr.id = HostPointerId;
		ptr.evt = evt;
		ptr.targetObj = control;
		ptr.camera = cam;
		ptr.devicePos = new Vector3(screenPos.x, screenPos.y, 0f);
		ptr.isTap = true;
		ptr.active = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.DRAG;
		ptr.activeTime = Time.realtimeSinceStartup;
		if (camIndex >= 0)
		{
			ptr.rayDepth = uiCameras[camIndex].rayDepth;
			ptr.layerMask = uiCameras[camIndex].mask.value;
		}
		if (cam != null)
		{
			ptr.ray = cam.ScreenPointToRay(ptr.devicePos);
			ptr.prevRay = first ? ptr.ray : prevRay;
			RaycastHit[] hits = Physics.RaycastAll(ptr.ray, camIndex >= 0 ? uiCameras[camIndex].rayDepth : Mathf.Infinity, camIndex >= 0 ? uiCameras[camIndex].mask.value : -1);
			float best = float.MaxValue;
			Collider own = control.gameObject.GetComponent<Collider>();
			foreach (RaycastHit h in hits)
			{
				if (h.collider != null && h.distance < best && (own == null || h.collider == own || ReferenceEquals(EZGUIUtil.ControlOn(h.collider.gameObject), control)))
				{
					best = h.distance;
					ptr.hitInfo = h;
				}
			}
			if (ptr.hitInfo.collider == null && own != null)
			{
				RaycastHit made = new RaycastHit();
				made.collider = own;
				made.point = own.bounds.center;
				made.normal = -ptr.ray.direction;
				made.distance = Vector3.Distance(ptr.ray.origin, made.point);
				ptr.hitInfo = made;
			}
		}
		return ptr;
	}

	bool HostCanReach(IUIObject control)
	{
		if (blockInput)
		{
			return false;
		}
		return EZGUIUtil.IsShown(control);
	}

	/// <summary>
	/// The touch EZGUI sends a control when it is tapped: PRESS, then TAP. Returns false (sending
	/// nothing) when input is blocked or the control is gone, inactive, hidden or in a dismissed
	/// panel. A disabled control is sent the touch and ignores it as it would a real one.
	/// </summary>
	public static bool HostTap(IUIObject control)
	{
		UIManager m = instance;
		if (!m.HostCanReach(control))
		{
			return false;
		}
		Vector2 at = m.ScreenPointOf(control);
		POINTER_INFO press = m.HostPointer(control, at, POINTER_INFO.INPUT_EVENT.PRESS, new Ray(), true);
		Send(control, ref press);
		POINTER_INFO tap = m.HostPointer(control, at, POINTER_INFO.INPUT_EVENT.TAP, press.ray, false);
		Send(control, ref tap);
		return true;
	}

	/// <summary>
	/// Puts a host finger down on the control (PRESS) and keeps it there until HostRelease.
	/// </summary>
	public static bool HostPress(IUIObject control)
	{
		UIManager m = instance;
		if (!m.HostCanReach(control))
		{
			return false;
		}
		if (m.m_hostPointer != null && m.m_hostPointer.target != null)
		{
			HostRelease(false);
		}
		Vector2 at = m.ScreenPointOf(control);
		POINTER_INFO press = m.HostPointer(control, at, POINTER_INFO.INPUT_EVENT.PRESS, new Ray(), true);
		PointerState st = new PointerState();
		st.id = HostPointerId;
		st.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
		st.target = control;
		st.origPos = at;
		st.lastPos = at;
		st.isTap = true;
		st.startTime = Time.realtimeSinceStartup;
		st.lastRay = press.ray;
		m.m_hostPointer = st;
		Send(control, ref press);
		return true;
	}

	/// <summary>
	/// Lifts the host finger put down by HostPress: TAP when onControl (the finger stayed on it),
	/// RELEASE_OFF otherwise.
	/// </summary>
	public static bool HostRelease(bool onControl)
	{
		UIManager m = instance;
		PointerState st = m.m_hostPointer;
		m.m_hostPointer = null;
		if (st == null || !EZGUIUtil.IsAlive(st.target))
		{
			return false;
		}
		POINTER_INFO.INPUT_EVENT evt = onControl ? (st.isTap ? POINTER_INFO.INPUT_EVENT.TAP : POINTER_INFO.INPUT_EVENT.RELEASE) : POINTER_INFO.INPUT_EVENT.RELEASE_OFF;
		POINTER_INFO ptr = m.HostPointer(st.target, st.lastPos, evt, st.lastRay, false);
		ptr.isTap = st.isTap;
		Send(st.target, ref ptr);
		return true;
	}

	/// <summary>
	/// A finger put down on the control at from (screen pixels), moved to to in steps (DRAG each
	/// step), and lifted: RELEASE if it ends over the control, RELEASE_OFF if not. Scroll lists
	/// scroll and slider knobs follow.
	/// </summary>
	public static bool HostDrag(IUIObject control, Vector2 from, Vector2 to, int steps)
	{
		UIManager m = instance;
		if (!m.HostCanReach(control))
		{
			return false;
		}
		steps = Mathf.Max(1, steps);
		POINTER_INFO ptr = m.HostPointer(control, from, POINTER_INFO.INPUT_EVENT.PRESS, new Ray(), true);
		ptr.origPos = ptr.devicePos;
		Send(control, ref ptr);
		Vector2 last = from;
		Ray lastRay = ptr.ray;
		for (int i = 1; i <= steps; i++)
		{
			if (!EZGUIUtil.IsAlive(control))
			{
				return true;
			}
			Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
			POINTER_INFO drag = m.HostPointer(control, p, POINTER_INFO.INPUT_EVENT.DRAG, lastRay, false);
			drag.isTap = false;
			drag.origPos = new Vector3(from.x, from.y, 0f);
			drag.inputDelta = new Vector3(p.x - last.x, p.y - last.y, 0f);
			Send(control, ref drag);
			last = p;
			lastRay = drag.ray;
		}
		if (!EZGUIUtil.IsAlive(control))
		{
			return true;
		}
		IUIObject under;
		RaycastHit hit;
		int cam;
		bool over = m.Raycast(to, out under, out hit, out cam) && ReferenceEquals(under, control);
		POINTER_INFO release = m.HostPointer(control, to, over ? POINTER_INFO.INPUT_EVENT.RELEASE : POINTER_INFO.INPUT_EVENT.RELEASE_OFF, lastRay, false);
		release.isTap = false;
		release.origPos = new Vector3(from.x, from.y, 0f);
		Send(control, ref release);
		return true;
	}

	/// <summary>
	/// Drags a slider's knob to the value (0 to 1): the knob gets PRESS, DRAG and RELEASE as from a
	/// finger, the slider's value changes and its value-changed and input delegates hear of it.
	/// </summary>
	public static bool HostSetSlider(UISlider slider, float value)
	{
		UIManager m = instance;
		if (slider == null || !m.HostCanReach(slider))
		{
			return false;
		}
		UIScrollKnob knob = slider.GetKnob();
		if (knob == null)
		{
			slider.Start();
			knob = slider.GetKnob();
		}
		if (knob == null)
		{
			return false;
		}
		Vector2 at = m.ScreenPointOf(knob);
		POINTER_INFO press = m.HostPointer(knob, at, POINTER_INFO.INPUT_EVENT.PRESS, new Ray(), true);
		Send(knob, ref press);
		knob.hostValue = Mathf.Clamp01(value);
		try
		{
			POINTER_INFO drag = m.HostPointer(knob, at, POINTER_INFO.INPUT_EVENT.DRAG, press.ray, false);
			drag.isTap = false;
			Send(knob, ref drag);
		}
		finally
		{
			knob.hostValue = null;
		}
		POINTER_INFO release = m.HostPointer(knob, m.ScreenPointOf(knob), POINTER_INFO.INPUT_EVENT.RELEASE, press.ray, false);
		release.isTap = false;
		Send(knob, ref release);
		return true;
	}

	/// <summary>
	/// Every control that can be touched now (alive, active, not hidden, not in a dismissed panel).
	/// </summary>
	public static List<IUIObject> HostListControls()
	{
		List<IUIObject> result = new List<IUIObject>();
		foreach (UnityEngine.Object o in FindObjectsOfType(typeof(MonoBehaviour)))
		{
			IUIObject c = o as IUIObject;
			if (c != null && EZGUIUtil.IsShown(c))
			{
				result.Add(c);
			}
		}
		return result;
	}

	/// <summary>
	/// A touchable control by its object's name, or else by the text on it (case ignored, colour
	/// tags left out). Null when none matches.
	/// </summary>
	public static IUIObject HostFindControl(string nameOrText)
	{
		if (string.IsNullOrEmpty(nameOrText))
		{
			return null;
		}
		List<IUIObject> all = HostListControls();
		foreach (IUIObject c in all)
		{
			if (c.gameObject.name == nameOrText)
			{
				return c;
			}
		}
		foreach (IUIObject c in all)
		{
			if (string.Equals(c.gameObject.name, nameOrText, StringComparison.OrdinalIgnoreCase))
			{
				return c;
			}
		}
		foreach (IUIObject c in all)
		{
			SpriteText label = c.gameObject.GetComponentInChildren<SpriteText>();
			if (label != null && label.IsShowing && string.Equals(label.PlainText.Trim(), nameOrText.Trim(), StringComparison.OrdinalIgnoreCase))
			{
				// The text is on the nearest shown control above it (a list item's button, not the item).
				for (Transform t = label.transform; t != c.gameObject.transform; t = t.parent)
				{
					IUIObject inner = EZGUIUtil.ControlOn(t.gameObject);
					if (inner != null && all.Contains(inner))
					{
						return inner;
					}
				}
				return c;
			}
		}
		return null;
	}
}

/// <summary>
/// Places an object at a point on the screen (pixels from the chosen screen edges, and a distance
/// from the camera) through its camera.
/// </summary>
public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN
	{
		NONE,
		SCREEN_LEFT,
		SCREEN_RIGHT,
		SCREEN_CENTER,
		OBJECT
	}

	public enum VERTICAL_ALIGN
	{
		NONE,
		SCREEN_TOP,
		SCREEN_BOTTOM,
		SCREEN_CENTER,
		OBJECT
	}

	[Serializable]
	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal = HORIZONTAL_ALIGN.SCREEN_LEFT;
		public VERTICAL_ALIGN vertical = VERTICAL_ALIGN.SCREEN_BOTTOM;
	}

	public Camera renderCamera;
	public Vector3 screenPos = new Vector3(0f, 0f, 1f);
	public RelativeTo relativeTo = new RelativeTo();
	public Transform relativeObject;

	protected bool m_started;

	public virtual void Start()
	{
		m_started = true;
		if (renderCamera == null)
		{
			renderCamera = Camera.main;
		}
		PositionOnScreen();
	}

	public void SetCamera(Camera c)
	{
		if (c == null)
		{
			return;
		}
		renderCamera = c;
		PositionOnScreen();
	}

	public void PositionOnScreen(int x, int y, float depth)
	{
		PositionOnScreen(new Vector3(x, y, depth));
	}

	public void PositionOnScreen(Vector3 pos)
	{
		screenPos = pos;
		PositionOnScreen();
	}

	/// <summary>
	/// Moves the object to screenPos, as seen through its camera.
	/// </summary>
	public void PositionOnScreen()
	{
		if (renderCamera == null)
		{
			return;
		}
		transform.position = ScreenPosToWorldPos(screenPos);
	}

	/// <summary>
	/// The world point for a screen position relative to this placement's edges.
	/// </summary>
	public Vector3 ScreenPosToWorldPos(Vector3 pos)
	{
		Vector3 current = renderCamera.WorldToScreenPoint(transform.position);
		Vector3 anchorObj = relativeObject != null ? renderCamera.WorldToScreenPoint(relativeObject.position) : Vector3.zero;
		float x;
		switch (relativeTo.horizontal)
		{
		case HORIZONTAL_ALIGN.SCREEN_RIGHT: x = Screen.width + pos.x; break;
		case HORIZONTAL_ALIGN.SCREEN_CENTER: x = Screen.width * 0.5f + pos.x; break;
		case HORIZONTAL_ALIGN.OBJECT: x = anchorObj.x + pos.x; break;
		case HORIZONTAL_ALIGN.NONE: x = current.x; break;
		default: x = pos.x; break;
		}
		float y;
		switch (relativeTo.vertical)
		{
		case VERTICAL_ALIGN.SCREEN_TOP: y = Screen.height + pos.y; break;
		case VERTICAL_ALIGN.SCREEN_CENTER: y = Screen.height * 0.5f + pos.y; break;
		case VERTICAL_ALIGN.OBJECT: y = anchorObj.y + pos.y; break;
		case VERTICAL_ALIGN.NONE: y = current.y; break;
		default: y = pos.y; break;
		}
		return renderCamera.ScreenToWorldPoint(new Vector3(x, y, pos.z));
	}
}
