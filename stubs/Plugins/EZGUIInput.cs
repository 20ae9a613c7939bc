// Stand-in for the EZGUI asset: pointer data, input and value delegates, and the control interfaces.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What one pointer (a finger, the mouse or a host-sent touch) is doing this frame, as a control sees it.
/// </summary>
public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG
	}

	public enum POINTER_TYPE
	{
		MOUSE,
		TOUCHPAD,
		RAY,
		MOUSE_TOUCHPAD,
		TOUCHPAD_AND_RAY
	}

	public POINTER_TYPE type;
	public int id;
	public int actionID;
	public Camera camera;
	public float rayDepth;
	public int layerMask;
	public IUIObject targetObj;
	public Vector3 devicePos;
	public Vector3 origPos;
	public Vector3 inputDelta;
	public bool isTap;
	public bool active;
	public float activeTime;
	public Ray ray;
	public Ray prevRay;
	public RaycastHit hitInfo;
	public INPUT_EVENT evt;
	public bool callerIsControl;

}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);

/// <summary>
/// Something that can carry a payload and be dragged.
/// </summary>
public interface IEZDragDrop
{
	object Data { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }
}

/// <summary>
/// A control that takes pointer input and reports value changes.
/// </summary>
public interface IUIObject : IEZDragDrop
{
	bool controlIsEnabled { get; set; }
	IUIContainer Container { get; set; }
	bool IsHidden();
	void OnInput(ref POINTER_INFO ptr);
}

/// <summary>
/// An object that holds controls and hears the input its controls get.
/// </summary>
public interface IUIContainer : IUIObject
{
}

/// <summary>
/// An entry of a UIScrollList.
/// </summary>
public interface IUIListObject : IUIObject
{
	bool IsContainer();
	void FindOuterEdges();
	Vector2 TopLeftEdge { get; }
	Vector2 BottomRightEdge { get; }
	int Index { get; set; }
	UIScrollList List { get; set; }
	bool selected { get; set; }
}

/// <summary>
/// Shared helpers of the controls: calling the method a control names on its script, and finding
/// the controls under an object.
/// </summary>
public static class EZGUIUtil
{
	/// <summary>
	/// A button's state on an input event, told to setState as the number of its state (NORMAL 0,
	/// OVER 1, ACTIVE 2): pointing at it is OVER (with soundOnOver when it was not OVER already),
	/// pressing or dragging ACTIVE, a tap or release OVER while a mouse is still on its collider
	/// (else NORMAL), leaving it NORMAL.
	/// </summary>
	internal static void ButtonStateInput(Component button, ref POINTER_INFO ptr, bool isOver, AudioSource soundOnOver, Action<int> setState)
	{
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.MOVE:
			if (!isOver)
			{
				setState(1);
				if (soundOnOver != null)
				{
					soundOnOver.PlayOneShot(soundOnOver.clip);
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS:
		case POINTER_INFO.INPUT_EVENT.DRAG:
			setState(2);
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE:
			setState(ptr.type != POINTER_INFO.POINTER_TYPE.TOUCHPAD && ptr.hitInfo.collider == button.GetComponent<Collider>() ? 1 : 0);
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			setState(0);
			break;
		}
	}

	/// <summary>
	/// A button's click: the click sound, the script's method, then the value-changed delegates.
	/// </summary>
	internal static void ButtonClicked(IUIObject button, AudioSource soundOnClick, MonoBehaviour script, string methodName, float delay, EZValueChangedDelegate changeDelegate)
	{
		if (soundOnClick != null)
		{
			soundOnClick.PlayOneShot(soundOnClick.clip);
		}
		InvokeMethod(script, methodName, delay, button);
		if (changeDelegate != null)
		{
			changeDelegate(button);
		}
	}

	/// <summary>
	/// Passes a control's input on: a copy marked as coming from a control goes to the container
	/// (null: none; a null targetObj is filled with fillTarget when that is given), then the
	/// original goes to the input delegates.
	/// </summary>
	internal static void PassInput(IUIContainer container, EZInputDelegate inputDelegate, ref POINTER_INFO ptr, IUIObject fillTarget = null)
	{
		if (container != null)
		{
			POINTER_INFO forwarded = ptr;
			forwarded.callerIsControl = true;
			if (fillTarget != null && forwarded.targetObj == null)
			{
				forwarded.targetObj = fillTarget;
			}
			container.OnInput(ref forwarded);
		}
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
	}

	/// <summary>
	/// Calls methodToInvoke on the script the way EZGUI does (MonoBehaviour.Invoke, after the delay).
	/// A method that takes one argument the control fits gets the control, at once or after the delay.
	/// </summary>
	public static void InvokeMethod(MonoBehaviour script, string methodName, float delay, IUIObject control)
	{
		if (script == null || string.IsNullOrEmpty(methodName))
		{
			return;
		}
		MethodInfo noArg = null;
		MethodInfo withControl = null;
		for (Type t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 && noArg == null)
				{
					noArg = m;
				}
				else if (ps.Length == 1 && withControl == null && control != null && ps[0].ParameterType.IsInstanceOfType(control))
				{
					withControl = m;
				}
			}
		}
		if (noArg == null && withControl != null)
		{
			if (delay <= 0f)
			{
				CallWithControl(script, withControl, control);
			}
			else
			{
				EZAnimator.instance.AddTimer(delay, () => CallWithControl(script, withControl, control));
			}
			return;
		}
		if (noArg == null)
		{
			Debug.LogWarning("EZGUI: " + script.GetType().Name + " has no method " + methodName + " to invoke.");
			return;
		}
		script.Invoke(methodName, delay);
	}

	static void CallWithControl(MonoBehaviour script, MethodInfo m, IUIObject control)
	{
		if (script == null)
		{
			return;
		}
		try
		{
			object result = m.Invoke(script, new object[] { control });
			System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
			if (routine != null && script.gameObject.activeInHierarchy)
			{
				script.StartCoroutine(routine);
			}
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException ?? e);
		}
	}

	/// <summary>
	/// The first control on the object (a component that is an IUIObject), or null.
	/// </summary>
	public static IUIObject ControlOn(GameObject go)
	{
		if (go == null)
		{
			return null;
		}
		return go.GetComponent(typeof(IUIObject)) as IUIObject;
	}

	/// <summary>
	/// Whether the control is still a live object (Unity's null rule for destroyed components).
	/// </summary>
	public static bool IsAlive(IUIObject control)
	{
		UnityEngine.Object o = control as UnityEngine.Object;
		return o != null && control.gameObject != null;
	}

	/// <summary>
	/// Whether the control can be seen and touched: alive, active, not hidden, and not inside a
	/// dismissed panel.
	/// </summary>
	public static bool IsShown(IUIObject control)
	{
		if (!IsAlive(control) || !control.gameObject.activeInHierarchy)
		{
			return false;
		}
		if (control.IsHidden())
		{
			return false;
		}
		return !UIPanelBase.IsHiddenByPanel(control.transform) && !UIScrollList.IsClippedOut(control.transform);
	}

	/// <summary>
	/// Makes a label (a SpriteText on a child object) for a control that has none.
	/// </summary>
	public static SpriteText MakeLabel(GameObject owner)
	{
		GameObject go = new GameObject("Text");
		go.layer = owner.layer;
		go.transform.parent = owner.transform;
		go.transform.localPosition = new Vector3(0f, 0f, -0.01f);
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		SpriteText t = go.AddComponent<SpriteText>();
		t.anchor = SpriteText.Anchor_Pos.Middle_Center;
		t.alignment = SpriteText.Alignment_Type.Center;
		return t;
	}

	/// <summary>
	/// The top-left and bottom-right corners of a sprite in its own space, from its size, anchor and
	/// offset (y up).
	/// </summary>
	public static void SpriteEdges(SpriteRoot s, out Vector2 topLeft, out Vector2 bottomRight)
	{
		float w = s.width;
		float h = s.height;
		float left;
		float top;
		switch (s.anchor)
		{
		case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT: left = 0f; top = 0f; break;
		case SpriteRoot.ANCHOR_METHOD.UPPER_CENTER: left = -w * 0.5f; top = 0f; break;
		case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT: left = -w; top = 0f; break;
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT: left = 0f; top = h * 0.5f; break;
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT: left = -w; top = h * 0.5f; break;
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT: left = 0f; top = h; break;
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER: left = -w * 0.5f; top = h; break;
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT: left = -w; top = h; break;
		default: left = -w * 0.5f; top = h * 0.5f; break;
		}
		topLeft = new Vector2(left + s.offset.x, top + s.offset.y);
		bottomRight = new Vector2(left + w + s.offset.x, top - h + s.offset.y);
	}

	/// <summary>
	/// The top-left and bottom-right corners of a text in its own space, from its laid-out size and
	/// anchor (y up).
	/// </summary>
	public static void TextEdges(SpriteText t, out Vector2 topLeft, out Vector2 bottomRight)
	{
		float w = t.TotalWidth;
		float h = t.TotalHeight;
		float x0;
		switch (t.anchor)
		{
		case SpriteText.Anchor_Pos.Upper_Center:
		case SpriteText.Anchor_Pos.Middle_Center:
		case SpriteText.Anchor_Pos.Lower_Center:
			x0 = -w * 0.5f;
			break;
		case SpriteText.Anchor_Pos.Upper_Right:
		case SpriteText.Anchor_Pos.Middle_Right:
		case SpriteText.Anchor_Pos.Lower_Right:
			x0 = -w;
			break;
		default:
			x0 = 0f;
			break;
		}
		float y0;
		switch (t.anchor)
		{
		case SpriteText.Anchor_Pos.Middle_Left:
		case SpriteText.Anchor_Pos.Middle_Center:
		case SpriteText.Anchor_Pos.Middle_Right:
			y0 = h * 0.5f;
			break;
		case SpriteText.Anchor_Pos.Lower_Left:
		case SpriteText.Anchor_Pos.Lower_Center:
		case SpriteText.Anchor_Pos.Lower_Right:
			y0 = h;
			break;
		default:
			y0 = 0f;
			break;
		}
		topLeft = new Vector2(x0, y0);
		bottomRight = new Vector2(x0 + w, y0 - h);
	}
}
