// Stand-in for the EZGUI asset: the controls (buttons, 3D buttons, toggle buttons, progress bars, sliders and their knobs, list items).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A control drawn as a sprite. It keeps its enabled state, its text (a SpriteText under it) and
/// its delegates, and passes the input it gets to its container and its input delegates.
/// </summary>
public class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	public SpriteText spriteText;
	public object data;

	protected bool m_controlIsEnabled = true;
	protected bool deleted;
	protected IUIContainer container;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	protected override void Awake()
	{
		base.Awake();
		if (spriteText == null)
		{
			spriteText = GetComponentInChildren<SpriteText>();
		}
	}

	public virtual void OnDestroy()
	{
		deleted = true;
	}

	protected virtual void OnDisable()
	{
		UIManager.Detarget(this);
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
	{
		get { return container; }
		set { container = value; }
	}

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	/// <summary>
	/// The control's label (its SpriteText; one is made under the control when it has none).
	/// </summary>
	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : ""; }
		set
		{
			if (spriteText == null)
			{
				spriteText = EZGUIUtil.MakeLabel(gameObject);
			}
			spriteText.Text = value;
		}
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (spriteText != null)
		{
			spriteText.Hide(tf);
		}
	}

	/// <summary>
	/// Passes the input on: to the container (a list item's list), then to the input delegates.
	/// A deleted, disabled or hidden control ignores it.
	/// </summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || IsHidden())
		{
			return;
		}
		EZGUIUtil.PassInput(container, inputDelegate, ref ptr);
	}

	/// <summary>
	/// The input delegates the control calls (null when none).
	/// </summary>
	public EZInputDelegate InputDelegate
	{
		get { return inputDelegate; }
		set { inputDelegate = value; }
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate = (EZInputDelegate)Delegate.Combine(inputDelegate, del);
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate = (EZInputDelegate)Delegate.Remove(inputDelegate, del);
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = (EZValueChangedDelegate)Delegate.Combine(changeDelegate, del);
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = (EZValueChangedDelegate)Delegate.Remove(changeDelegate, del);
	}
}

/// <summary>
/// What the controls and containers that are plain behaviours share: the enabled state, the
/// hidden state, the container, the data and the input and value-changed delegates.
/// </summary>
public class EZControlBehaviour : MonoBehaviour
{
	public object data;

	protected bool m_controlIsEnabled = true;
	protected bool m_hidden;
	protected IUIContainer container;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
	{
		get { return container; }
		set { container = value; }
	}

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate = (EZInputDelegate)Delegate.Combine(inputDelegate, del);
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate = (EZInputDelegate)Delegate.Remove(inputDelegate, del);
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = (EZValueChangedDelegate)Delegate.Combine(changeDelegate, del);
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = (EZValueChangedDelegate)Delegate.Remove(changeDelegate, del);
	}
}

/// <summary>
/// A control that is a 3D object (a model or a group of sprites) with a collider.
/// </summary>
public class ControlBase : EZControlBehaviour, IUIObject
{
	public SpriteText spriteText;

	protected bool deleted;
	protected bool m_started;

	protected virtual void Awake()
	{
		if (spriteText == null)
		{
			spriteText = GetComponentInChildren<SpriteText>();
		}
	}

	public virtual void Start()
	{
		m_started = true;
	}

	public virtual void OnDestroy()
	{
		deleted = true;
	}

	protected virtual void OnDisable()
	{
		UIManager.Detarget(this);
	}

	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : ""; }
		set
		{
			if (spriteText == null)
			{
				spriteText = EZGUIUtil.MakeLabel(gameObject);
			}
			spriteText.Text = value;
		}
	}

	/// <summary>
	/// Hides or shows the control: its own renderer and its label.
	/// </summary>
	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.enabled = !tf;
		}
		if (spriteText != null)
		{
			spriteText.Hide(tf);
		}
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || m_hidden)
		{
			return;
		}
		EZGUIUtil.PassInput(container, inputDelegate, ref ptr);
	}

	/// <summary>
	/// The input delegates the control calls (null when none).
	/// </summary>
	public EZInputDelegate InputDelegate
	{
		get { return inputDelegate; }
		set { inputDelegate = value; }
	}
}

/// <summary>
/// A button made of a 3D object. A tap (or the chosen event) invokes the script's method and the
/// value-changed delegates.
/// </summary>
public class UIButton3D : ControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED,
		DOWN = ACTIVE
	}

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public AudioSource soundOnOver;
	public AudioSource soundOnClick;

	protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED);
		}
	}

	public override void Start()
	{
		base.Start();
		if (!m_controlIsEnabled)
		{
			SetControlState(CONTROL_STATE.DISABLED, true);
		}
	}

	public void SetControlState(CONTROL_STATE s)
	{
		SetControlState(s, false);
	}

	public virtual void SetControlState(CONTROL_STATE s, bool suppressTransitions)
	{
		m_ctrlState = s;
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || m_hidden)
		{
			return;
		}
		EZGUIUtil.ButtonStateInput(this, ref ptr, m_ctrlState == CONTROL_STATE.OVER, soundOnOver, state => SetControlState((CONTROL_STATE)state));
		base.OnInput(ref ptr);
		if (ptr.evt == whenToInvoke && !deleted)
		{
			EZGUIUtil.ButtonClicked(this, soundOnClick, scriptWithMethodToInvoke, methodToInvoke, delay, changeDelegate);
		}
	}
}

/// <summary>
/// A sprite button. A tap (or the chosen event) invokes the script's method and the value-changed
/// delegates.
/// </summary>
public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED
	}

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public AudioSource soundOnOver;
	public AudioSource soundOnClick;

	protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED);
		}
	}

	public override void Start()
	{
		base.Start();
		if (!m_controlIsEnabled)
		{
			SetControlState(CONTROL_STATE.DISABLED);
		}
	}

	/// <summary>
	/// Shows the state (each state is one of the button's visual states).
	/// </summary>
	public virtual void SetControlState(CONTROL_STATE s)
	{
		m_ctrlState = s;
		SetState((int)s);
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted)
		{
			return;
		}
		if (!m_controlIsEnabled || IsHidden())
		{
			base.OnInput(ref ptr);
			return;
		}
		EZGUIUtil.ButtonStateInput(this, ref ptr, m_ctrlState == CONTROL_STATE.OVER, soundOnOver, state => SetControlState((CONTROL_STATE)state));
		base.OnInput(ref ptr);
		if (ptr.evt == whenToInvoke && !deleted)
		{
			EZGUIUtil.ButtonClicked(this, soundOnClick, scriptWithMethodToInvoke, methodToInvoke, delay, changeDelegate);
		}
	}
}

/// <summary>
/// One named state of a toggle button.
/// </summary>
[Serializable]
public class TextureAnim
{
	public string name = "";

	public TextureAnim()
	{
	}

	public TextureAnim(string name)
	{
		this.name = name;
	}
}

/// <summary>
/// A button that steps through its states each time it is tapped (two states unless set up
/// otherwise: 0 and 1).
/// </summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
	public TextureAnim[] states = new TextureAnim[] { new TextureAnim("State 0"), new TextureAnim("State 1") };
	public int defaultState;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public AudioSource soundToPlay;

	protected int curStateIndex;
	bool m_stateSet;

	public int StateNum
	{
		get { return curStateIndex; }
	}

	public override void Start()
	{
		base.Start();
		if (!m_stateSet)
		{
			SetToggleState(defaultState, true);
		}
	}

	int StateCount
	{
		get { return states != null && states.Length > 0 ? states.Length : 1; }
	}

	/// <summary>
	/// Moves to the next state (wrapping) and returns it.
	/// </summary>
	public int ToggleState()
	{
		SetToggleState((curStateIndex + 1) % StateCount, false);
		return curStateIndex;
	}

	public void SetToggleState(int s)
	{
		SetToggleState(s, false);
	}

	public void SetToggleState(int s, bool suppressTransition)
	{
		int count = StateCount;
		curStateIndex = ((s % count) + count) % count;
		m_stateSet = true;
		SetState(curStateIndex);
	}

	public void SetToggleState(string stateName)
	{
		SetToggleState(stateName, false);
	}

	public void SetToggleState(string stateName, bool suppressTransition)
	{
		if (states == null)
		{
			return;
		}
		for (int i = 0; i < states.Length; i++)
		{
			if (states[i] != null && states[i].name == stateName)
			{
				SetToggleState(i, suppressTransition);
				return;
			}
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || IsHidden())
		{
			return;
		}
		bool invoke = ptr.evt == whenToInvoke;
		if (invoke)
		{
			ToggleState();
			if (soundToPlay != null)
			{
				soundToPlay.PlayOneShot(soundToPlay.clip);
			}
		}
		base.OnInput(ref ptr);
		if (invoke && !deleted)
		{
			if (changeDelegate != null)
			{
				changeDelegate(this);
			}
			EZGUIUtil.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay, this);
		}
	}
}

/// <summary>
/// A bar filled to its Value (0 to 1).
/// </summary>
public class UIProgressBar : AutoSpriteControlBase
{
	protected float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}

/// <summary>
/// A slider along the control's local x axis (its width), with a knob that is dragged to set its
/// Value (0 to 1).
/// </summary>
public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	public UIScrollKnob knob;
	public Vector2 knobSize = Vector2.zero;

	protected float m_value;

	public float Value
	{
		get { return m_value; }
		set
		{
			m_value = Mathf.Clamp01(value);
			PlaceKnob();
		}
	}

	public override void Start()
	{
		base.Start();
		m_value = Mathf.Clamp01(defaultValue);
		if (knob == null)
		{
			GameObject go = new GameObject(name + " - Knob");
			go.layer = gameObject.layer;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			float size = knobSize.y > 0f ? knobSize.y : height;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(knobSize.x > 0f ? knobSize.x : size, size, Mathf.Max(0.01f, size * 0.1f));
			knob = go.AddComponent<UIScrollKnob>();
			knob.width = box.size.x;
			knob.height = box.size.y;
		}
		knob.SetSlider(this);
		PlaceKnob();
	}

	public UIScrollKnob GetKnob()
	{
		return knob;
	}

	void PlaceKnob()
	{
		if (knob == null)
		{
			return;
		}
		Vector3 p = knob.transform.localPosition;
		p.x = Mathf.Lerp(-width * 0.5f, width * 0.5f, m_value);
		knob.transform.localPosition = p;
	}

	/// <summary>
	/// The value under a pointer ray: where it meets the slider's plane, along the slider's length.
	/// Returns false when the ray misses the plane.
	/// </summary>
	internal bool ValueFromRay(Ray ray, out float value)
	{
		value = m_value;
		if (ray.direction == Vector3.zero || width <= 0f)
		{
			return false;
		}
		Plane plane = new Plane(transform.forward, transform.position);
		float dist;
		if (!plane.Raycast(ray, out dist))
		{
			return false;
		}
		Vector3 local = transform.InverseTransformPoint(ray.GetPoint(dist));
		value = Mathf.InverseLerp(-width * 0.5f, width * 0.5f, local.x);
		return true;
	}

	/// <summary>
	/// The knob was moved to a value: the slider takes it and tells its value-changed delegates.
	/// </summary>
	internal void ScrollKnobMoved(UIScrollKnob movedKnob, float value)
	{
		Value = value;
		if (changeDelegate != null)
		{
			changeDelegate(this);
		}
	}

	/// <summary>
	/// Input on the knob reaches the slider's input delegates (the pointer's target is the knob).
	/// </summary>
	internal void OnKnobInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
	}

	/// <summary>
	/// A press on the bar itself moves the knob there; the input is then the knob's, which it
	/// delivers with itself as the pointer's target (a drag moves it on).
	/// </summary>
	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || IsHidden())
		{
			return;
		}
		float v;
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS && ValueFromRay(ptr.ray, out v))
		{
			ScrollKnobMoved(knob, v);
		}
		if (knob == null)
		{
			base.OnInput(ref ptr);
			return;
		}
		ptr.targetObj = knob;
		knob.OnInput(ref ptr);
	}
}

/// <summary>
/// The knob of a UISlider.
/// </summary>
public class UIScrollKnob : UIButton
{
	protected UISlider slider;
	internal float? hostValue;

	public UISlider GetSlider()
	{
		if (slider == null)
		{
			slider = GetComponentInParent<UISlider>();
		}
		return slider;
	}

	internal void SetSlider(UISlider s)
	{
		slider = s;
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		UISlider s = GetSlider();
		if (deleted)
		{
			return;
		}
		if (s == null)
		{
			base.OnInput(ref ptr);
			return;
		}
		if (!m_controlIsEnabled || IsHidden() || !s.controlIsEnabled)
		{
			return;
		}
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
		case POINTER_INFO.INPUT_EVENT.DRAG:
			SetControlState(CONTROL_STATE.ACTIVE);
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			{
				float v;
				if (hostValue.HasValue)
				{
					s.ScrollKnobMoved(this, hostValue.Value);
				}
				else if (s.ValueFromRay(ptr.ray, out v))
				{
					s.ScrollKnobMoved(this, v);
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			SetControlState(CONTROL_STATE.NORMAL);
			break;
		}
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
		s.OnKnobInput(ref ptr);
	}
}

/// <summary>
/// A button that is an entry of a UIScrollList.
/// </summary>
public class UIListItem : UIButton, IUIListObject
{
	protected UIScrollList m_list;
	protected int m_index;
	protected bool m_selected;
	protected Vector2 topLeftEdge;
	protected Vector2 bottomRightEdge;

	public bool IsContainer()
	{
		return false;
	}

	/// <summary>
	/// The item's extent in its own space, from its size and anchor.
	/// </summary>
	public void FindOuterEdges()
	{
		EZGUIUtil.SpriteEdges(this, out topLeftEdge, out bottomRightEdge);
		if (spriteText != null && spriteText.transform.parent == transform)
		{
			float w = spriteText.TotalWidth;
			Vector3 p = spriteText.transform.localPosition;
			topLeftEdge.x = Mathf.Min(topLeftEdge.x, p.x);
			bottomRightEdge.x = Mathf.Max(bottomRightEdge.x, p.x + w);
		}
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

	public bool selected
	{
		get { return m_selected; }
		set { m_selected = value; }
	}

}
