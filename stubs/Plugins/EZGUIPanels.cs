// Stand-in for the EZGUI asset: panels (UIPanelBase, UIPanel), their transitions (EZTransition, AnimParams) and the UIPanelManager.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of a transition: after a delay, for a duration, optionally moving, scaling or turning
/// the panel (or another target) by vec.
/// </summary>
[Serializable]
public class AnimParams
{
	public enum ANIM_TYPE
	{
		Delay,
		Translate,
		Scale,
		RotateEuler
	}

	/// <summary>
	/// Seconds a panel transition takes when nothing else is set up.
	/// </summary>
	public const float DefaultDuration = 0.25f;

	public ANIM_TYPE animType = ANIM_TYPE.Delay;
	public EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.By;
	public EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;
	public GameObject transitionTarget;
	public float delay;
	public float duration = DefaultDuration;
	public Vector3 vec;
}

/// <summary>
/// A named set of animations played together; it ends when the longest is done (real time), and
/// then its end delegates are called. A transition of no length ends inside Start.
/// </summary>
[Serializable]
public class EZTransition
{
	public string name = "";
	public AnimParams[] animParams = new AnimParams[] { new AnimParams() };

	readonly List<EZAnimation> m_running = new List<EZAnimation>();
	EZTimer m_timer;
	bool m_isRunning;
	Action<EZTransition> m_ownerDone;

	public EZTransition()
	{
	}

	public EZTransition(string name)
	{
		this.name = name;
	}

	public bool IsRunning()
	{
		return m_isRunning;
	}

	/// <summary>
	/// Plays the transition on the subject; done is told when it ends.
	/// </summary>
	internal void Start(GameObject subject, Action<EZTransition> done)
	{
		if (m_isRunning)
		{
			End();
		}
		m_isRunning = true;
		m_ownerDone = done;
		m_running.Clear();
		float total = 0f;
		if (animParams != null)
		{
			foreach (AnimParams p in animParams)
			{
				if (p == null)
				{
					continue;
				}
				total = Mathf.Max(total, Mathf.Max(0f, p.delay) + Mathf.Max(0f, p.duration));
				GameObject target = p.transitionTarget != null ? p.transitionTarget : subject;
				EZAnimation a = MakeAnimation(p, target);
				if (a != null)
				{
					m_running.Add(a);
				}
			}
		}
		if (total <= 0f)
		{
			foreach (EZAnimation a in m_running)
			{
				a.End();
			}
			m_running.Clear();
			Finish();
			return;
		}
		m_timer = EZTimer.Make(subject, total, Finish);
		EZAnimator.instance.Add(m_timer);
	}

	static EZAnimation MakeAnimation(AnimParams p, GameObject target)
	{
		if (target == null)
		{
			return null;
		}
		EZAnimation.Interpolator interp = EZAnimation.GetInterpolator(p.easing);
		switch (p.animType)
		{
		case AnimParams.ANIM_TYPE.Translate:
			return AnimatePosition.Do(target, p.mode, p.vec, interp, p.duration, p.delay);
		case AnimParams.ANIM_TYPE.Scale:
			return AnimateScale.Do(target, p.mode, p.vec, interp, p.duration, p.delay);
		case AnimParams.ANIM_TYPE.RotateEuler:
			return AnimateRotation.Do(target, p.mode, p.vec, interp, p.duration, p.delay);
		default:
			return null;
		}
	}

	/// <summary>
	/// Finishes now: every animation jumps to its end and the end delegates are called.
	/// </summary>
	public void End()
	{
		if (!m_isRunning)
		{
			return;
		}
		foreach (EZAnimation a in m_running.ToArray())
		{
			a.End();
		}
		m_running.Clear();
		if (m_timer != null)
		{
			m_timer.Stop();
			m_timer = null;
		}
		Finish();
	}

	void Finish()
	{
		if (!m_isRunning)
		{
			return;
		}
		m_isRunning = false;
		m_timer = null;
		m_running.Clear();
		Action<EZTransition> done = m_ownerDone;
		m_ownerDone = null;
		if (done != null)
		{
			done(this);
		}
	}
}

/// <summary>
/// The transitions of a panel.
/// </summary>
[Serializable]
public class EZTransitionList
{
	public EZTransition[] list;

	// For a copy (a prefab's panel instantiated keeps the transitions set on it).
	public EZTransitionList()
	{
	}

	public EZTransitionList(params EZTransition[] transitions)
	{
		list = transitions;
	}
}

/// <summary>
/// A group of controls brought in and dismissed together. A dismissed panel stays active but
/// neither shows (its texts are not on screen) nor takes input; with deactivateAllOnDismiss it is
/// also switched off.
/// </summary>
public abstract class UIPanelBase : MonoBehaviour, IUIContainer
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public int index;
	public bool deactivateAllOnDismiss;
	public object data;
	public EZTransitionList transitions = new EZTransitionList(
		new EZTransition("Bring In Forward"),
		new EZTransition("Bring In Back"),
		new EZTransition("Dismiss Forward"),
		new EZTransition("Dismiss Back"));

	protected EZTransition prevTransition;
	protected bool m_dismissed;
	protected bool m_controlIsEnabled = true;
	protected IUIContainer container;
	protected EZInputDelegate inputDelegate;
	protected TransitionCompleteDelegate tempTransCompleteDel;

	public bool IsTransitioning
	{
		get { return prevTransition != null && prevTransition.IsRunning(); }
	}

	/// <summary>
	/// Whether the panel has been dismissed (and not brought in since).
	/// </summary>
	public bool IsDismissed
	{
		get { return m_dismissed; }
	}

	public EZTransition GetTransition(int i)
	{
		if (transitions == null || transitions.list == null || i < 0 || i >= transitions.list.Length)
		{
			return null;
		}
		return transitions.list[i];
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		return GetTransition((int)mode);
	}

	public EZTransition GetTransition(string transName)
	{
		if (transitions == null || transitions.list == null)
		{
			return null;
		}
		foreach (EZTransition t in transitions.list)
		{
			if (t != null && t.name == transName)
			{
				return t;
			}
		}
		return null;
	}

	public virtual void BringIn()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public virtual void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	/// <summary>
	/// Plays the transition for the mode. Bringing in shows the panel at once; dismissing hides it
	/// when the transition ends. A transition still running is finished first.
	/// </summary>
	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
		Play(GetTransition(mode), bringIn);
	}

	void Play(EZTransition trans, bool bringIn)
	{
		if (prevTransition != null && prevTransition.IsRunning())
		{
			prevTransition.End();
		}
		if (bringIn)
		{
			m_dismissed = false;
			if (deactivateAllOnDismiss && !gameObject.activeSelf)
			{
				gameObject.SetActiveRecursively(true);
			}
		}
		prevTransition = trans;
		if (trans == null)
		{
			TransitionEnded(null, bringIn);
			return;
		}
		trans.Start(gameObject, t => TransitionEnded(t, bringIn));
	}

	void TransitionEnded(EZTransition trans, bool bringIn)
	{
		if (!bringIn && this != null)
		{
			m_dismissed = true;
			if (deactivateAllOnDismiss)
			{
				gameObject.SetActiveRecursively(false);
			}
		}
		TransitionCompleteDelegate del = tempTransCompleteDel;
		tempTransCompleteDel = null;
		if (del != null)
		{
			del(this, trans);
		}
	}

	/// <summary>
	/// Called once, when the current (or next) transition ends.
	/// </summary>
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransCompleteDel = (TransitionCompleteDelegate)Delegate.Combine(tempTransCompleteDel, del);
	}

	/// <summary>
	/// Marks the panel dismissed or shown at once, without a transition (the manager does this to
	/// the panels it starts hidden).
	/// </summary>
	internal void SetDismissedNow(bool dismissed)
	{
		if (prevTransition != null && prevTransition.IsRunning())
		{
			prevTransition.End();
		}
		m_dismissed = dismissed;
		if (deactivateAllOnDismiss)
		{
			gameObject.SetActiveRecursively(!dismissed);
		}
	}

	/// <summary>
	/// Whether something under this transform is inside a dismissed panel.
	/// </summary>
	public static bool IsHiddenByPanel(Transform t)
	{
		for (Transform p = t; p != null; p = p.parent)
		{
			UIPanelBase panel = p.GetComponent<UIPanelBase>();
			if (panel != null && panel.m_dismissed)
			{
				return true;
			}
		}
		return false;
	}

	// ---- IUIObject / IUIContainer ----

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public IUIContainer Container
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
		return m_dismissed;
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled || m_dismissed)
		{
			return;
		}
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
	}

}

/// <summary>
/// A panel.
/// </summary>
public class UIPanel : UIPanelBase
{
}

/// <summary>
/// Keeps one of its child panels current: bringing one in dismisses the one before.
/// </summary>
public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}

	public enum MENU_DIRECTION
	{
		Auto,
		Forwards,
		Backwards
	}

	public UIPanel initialPanel;
	public bool showInitialOnStart = true;

	protected List<UIPanelBase> panels = new List<UIPanelBase>();
	protected UIPanelBase curPanel;
	protected List<UIPanelBase> breadcrumbs = new List<UIPanelBase>();

	bool m_commanded;
	bool m_started;

	protected virtual void Awake()
	{
		CollectPanels();
	}

	/// <summary>
	/// Unless told something already, starts with every panel but the first one dismissed, and the
	/// first one brought in (when showInitialOnStart).
	/// </summary>
	public virtual void Start()
	{
		if (m_started)
		{
			return;
		}
		m_started = true;
		CollectPanels();
		if (m_commanded)
		{
			foreach (UIPanelBase p in panels)
			{
				if (p != curPanel && !p.IsTransitioning)
				{
					p.SetDismissedNow(true);
				}
			}
			return;
		}
		foreach (UIPanelBase p in panels)
		{
			if (p != initialPanel)
			{
				p.SetDismissedNow(true);
			}
		}
		if (initialPanel != null)
		{
			if (showInitialOnStart)
			{
				curPanel = initialPanel;
				initialPanel.BringIn();
			}
			else
			{
				initialPanel.SetDismissedNow(true);
			}
		}
	}

	void CollectPanels()
	{
		panels.Clear();
		foreach (UIPanelBase p in GetComponentsInChildren<UIPanelBase>(true))
		{
			if (p.gameObject != gameObject)
			{
				panels.Add(p);
			}
		}
		panels.Sort((a, b) => a.index.CompareTo(b.index));
	}

	public UIPanelBase CurrentPanel
	{
		get { return curPanel; }
	}

	public void BringIn(UIPanelBase panel)
	{
		BringIn(panel, MENU_DIRECTION.Auto);
	}

	/// <summary>
	/// Dismisses the current panel and brings in this one.
	/// </summary>
	public void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
	{
		m_commanded = true;
		if (panel == null)
		{
			return;
		}
		if (!panels.Contains(panel))
		{
			panels.Add(panel);
		}
		bool back = dir == MENU_DIRECTION.Backwards || (dir == MENU_DIRECTION.Auto && curPanel != null && panel.index < curPanel.index);
		if (curPanel == panel)
		{
			if (panel.IsDismissed || panel.IsTransitioning)
			{
				panel.StartTransition(back ? SHOW_MODE.BringInBack : SHOW_MODE.BringInForward);
			}
			return;
		}
		if (curPanel != null)
		{
			curPanel.StartTransition(back ? SHOW_MODE.DismissBack : SHOW_MODE.DismissForward);
			if (!back)
			{
				breadcrumbs.Add(curPanel);
			}
		}
		curPanel = panel;
		panel.StartTransition(back ? SHOW_MODE.BringInBack : SHOW_MODE.BringInForward);
	}

	public void BringIn(string panelName)
	{
		BringIn(FindPanel(panelName), MENU_DIRECTION.Auto);
	}

	public void BringIn(int panelIndex)
	{
		foreach (UIPanelBase p in panels)
		{
			if (p.index == panelIndex)
			{
				BringIn(p, MENU_DIRECTION.Auto);
				return;
			}
		}
	}

	UIPanelBase FindPanel(string panelName)
	{
		foreach (UIPanelBase p in panels)
		{
			if (p != null && p.name == panelName)
			{
				return p;
			}
		}
		return null;
	}

	public void Dismiss()
	{
		Dismiss(MENU_DIRECTION.Forwards);
	}

	/// <summary>
	/// Dismisses the current panel; none is current after.
	/// </summary>
	public void Dismiss(MENU_DIRECTION dir)
	{
		m_commanded = true;
		if (curPanel != null)
		{
			curPanel.StartTransition(dir == MENU_DIRECTION.Backwards ? SHOW_MODE.DismissBack : SHOW_MODE.DismissForward);
		}
		curPanel = null;
		breadcrumbs.Clear();
	}

	/// <summary>
	/// Goes back to the panel shown before the current one. Returns false when there is none.
	/// </summary>
	public bool MoveBack()
	{
		while (breadcrumbs.Count > 0)
		{
			UIPanelBase prev = breadcrumbs[breadcrumbs.Count - 1];
			breadcrumbs.RemoveAt(breadcrumbs.Count - 1);
			if (prev != null)
			{
				UIPanelBase cur = curPanel;
				m_commanded = true;
				if (cur != null)
				{
					cur.StartTransition(SHOW_MODE.DismissBack);
				}
				curPanel = prev;
				prev.StartTransition(SHOW_MODE.BringInBack);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Brings in the panel with the next index. Returns false when there is none.
	/// </summary>
	public bool MoveForward()
	{
		UIPanelBase next = null;
		foreach (UIPanelBase p in panels)
		{
			if (p != null && (curPanel == null || p.index > curPanel.index) && (next == null || p.index < next.index))
			{
				next = p;
			}
		}
		if (next == null)
		{
			return false;
		}
		BringIn(next, MENU_DIRECTION.Forwards);
		return true;
	}
}
