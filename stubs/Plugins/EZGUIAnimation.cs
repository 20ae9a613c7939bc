// Stand-in for the EZGUI asset: EZAnimation (easing, AnimatePosition/Rotation/Scale, FadeMaterial) and the EZAnimator that runs them in real time.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A value animated over time (after a delay) with an easing curve, then its completion delegate.
/// Animations run on real time, so they go on while the game is paused.
/// </summary>
public abstract class EZAnimation
{
	public enum ANIM_MODE
	{
		To,
		From,
		FromTo,
		By
	}

	public enum EASING_TYPE
	{
		Linear,
		Regular,
		Bezier,
		QuadraticIn,
		QuadraticOut,
		QuadraticInOut,
		CubicIn,
		CubicOut,
		CubicInOut,
		QuarticIn,
		QuarticOut,
		QuarticInOut,
		QuinticIn,
		QuinticOut,
		QuinticInOut,
		SinusoidalIn,
		SinusoidalOut,
		SinusoidalInOut,
		ExpoIn,
		ExpoOut,
		ExpoInOut,
		CircularIn,
		CircularOut,
		CircularInOut,
		BackIn,
		BackOut,
		BackInOut,
		BounceIn,
		BounceOut,
		BounceInOut,
		ElasticIn,
		ElasticOut,
		ElasticInOut
	}

	/// <summary>
	/// Value at time t of a change from start by delta over duration.
	/// </summary>
	public delegate float Interpolator(float time, float start, float delta, float duration);

	public delegate void CompletionDelegate(EZAnimation anim);

	protected ANIM_MODE mode;
	protected Interpolator interpolator;
	protected float duration;
	protected float delay;
	protected float elapsed;
	protected bool running;
	protected bool started;
	protected CompletionDelegate startDelegate;
	protected CompletionDelegate completedDelegate;

	public bool Running
	{
		get { return running; }
	}

	public bool HasStarted
	{
		get { return started; }
	}

	/// <summary>
	/// The object this animation works on (stopping by subject finds it with this).
	/// </summary>
	public abstract UnityEngine.Object GetSubject();

	/// <summary>
	/// Reads the start and end values when the animation begins (after its delay).
	/// </summary>
	protected abstract void Begin();

	/// <summary>
	/// Sets the value for eased progress t (0 at the start, 1 at the end).
	/// </summary>
	protected abstract void Apply(float t);

	protected void Setup(ANIM_MODE m, Interpolator interp, float dur, float del, CompletionDelegate startDel, CompletionDelegate endDel)
	{
		mode = m;
		interpolator = interp ?? linear;
		duration = Mathf.Max(0f, dur);
		delay = Mathf.Max(0f, del);
		startDelegate = startDel;
		completedDelegate = endDel;
		elapsed = 0f;
		running = true;
		started = false;
	}

	/// <summary>
	/// Advances by dt seconds; returns false once finished (or when the subject is gone).
	/// </summary>
	internal bool Step(float dt)
	{
		if (!running)
		{
			return false;
		}
		if (GetSubject() == null)
		{
			running = false;
			return false;
		}
		elapsed += dt;
		if (!started)
		{
			if (elapsed < delay)
			{
				return true;
			}
			StartNow();
		}
		float t = elapsed - delay;
		if (t >= duration)
		{
			Finish();
			return false;
		}
		Apply(interpolator(t, 0f, 1f, duration));
		return true;
	}

	void StartNow()
	{
		started = true;
		EZAnimator.instance.StopOthers(this);
		Begin();
		if (startDelegate != null)
		{
			startDelegate(this);
		}
	}

	void Finish()
	{
		running = false;
		if (GetSubject() != null)
		{
			Apply(1f);
		}
		if (completedDelegate != null)
		{
			completedDelegate(this);
		}
	}

	/// <summary>
	/// Jumps to the end value and completes now.
	/// </summary>
	public void End()
	{
		if (!running)
		{
			return;
		}
		if (!started && GetSubject() != null)
		{
			StartNow();
		}
		Finish();
		EZAnimator.instance.Remove(this);
	}

	/// <summary>
	/// Stops where it is, without completing.
	/// </summary>
	public void Stop()
	{
		running = false;
		EZAnimator.instance.Remove(this);
	}

	internal void StopQuietly()
	{
		running = false;
	}

	protected static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		return a + (b - a) * t;
	}

	protected static Color Lerp(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	// ---- easing ----

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
		case EASING_TYPE.Linear: return linear;
		case EASING_TYPE.Regular: return easeInOutQuad;
		case EASING_TYPE.Bezier: return bezier;
		case EASING_TYPE.QuadraticIn: return easeInQuad;
		case EASING_TYPE.QuadraticOut: return easeOutQuad;
		case EASING_TYPE.QuadraticInOut: return easeInOutQuad;
		case EASING_TYPE.CubicIn: return easeInCubic;
		case EASING_TYPE.CubicOut: return easeOutCubic;
		case EASING_TYPE.CubicInOut: return easeInOutCubic;
		case EASING_TYPE.QuarticIn: return (t, b, c, d) => Power(t, b, c, d, 4f, 0);
		case EASING_TYPE.QuarticOut: return (t, b, c, d) => Power(t, b, c, d, 4f, 1);
		case EASING_TYPE.QuarticInOut: return (t, b, c, d) => Power(t, b, c, d, 4f, 2);
		case EASING_TYPE.QuinticIn: return (t, b, c, d) => Power(t, b, c, d, 5f, 0);
		case EASING_TYPE.QuinticOut: return (t, b, c, d) => Power(t, b, c, d, 5f, 1);
		case EASING_TYPE.QuinticInOut: return (t, b, c, d) => Power(t, b, c, d, 5f, 2);
		case EASING_TYPE.SinusoidalIn: return easeInSine;
		case EASING_TYPE.SinusoidalOut: return easeOutSine;
		case EASING_TYPE.SinusoidalInOut: return easeInOutSine;
		case EASING_TYPE.ExpoIn: return easeInExpo;
		case EASING_TYPE.ExpoOut: return easeOutExpo;
		case EASING_TYPE.ExpoInOut: return easeInOutExpo;
		case EASING_TYPE.CircularIn: return easeInCirc;
		case EASING_TYPE.CircularOut: return easeOutCirc;
		case EASING_TYPE.CircularInOut: return easeInOutCirc;
		case EASING_TYPE.BackIn: return easeInBack;
		case EASING_TYPE.BackOut: return easeOutBack;
		case EASING_TYPE.BackInOut: return easeInOutBack;
		case EASING_TYPE.BounceIn: return easeInBounce;
		case EASING_TYPE.BounceOut: return easeOutBounce;
		case EASING_TYPE.BounceInOut: return easeInOutBounce;
		case EASING_TYPE.ElasticIn: return easeInElastic;
		case EASING_TYPE.ElasticOut: return easeOutElastic;
		case EASING_TYPE.ElasticInOut: return easeInOutElastic;
		default: return linear;
		}
	}

	static float Progress(float t, float d)
	{
		return d <= 0f ? 1f : Mathf.Clamp01(t / d);
	}

	static float Power(float t, float b, float c, float d, float p, int kind)
	{
		float x = Progress(t, d);
		float y;
		if (kind == 0)
		{
			y = Mathf.Pow(x, p);
		}
		else if (kind == 1)
		{
			y = 1f - Mathf.Pow(1f - x, p);
		}
		else
		{
			y = x < 0.5f ? Mathf.Pow(2f * x, p) * 0.5f : 1f - Mathf.Pow(2f - 2f * x, p) * 0.5f;
		}
		return b + c * y;
	}

	public static float linear(float t, float b, float c, float d)
	{
		return b + c * Progress(t, d);
	}

	public static float bezier(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		return b + c * (x * x * (3f - 2f * x));
	}

	public static float easeInQuad(float t, float b, float c, float d) { return Power(t, b, c, d, 2f, 0); }
	public static float easeOutQuad(float t, float b, float c, float d) { return Power(t, b, c, d, 2f, 1); }
	public static float easeInOutQuad(float t, float b, float c, float d) { return Power(t, b, c, d, 2f, 2); }
	public static float easeInCubic(float t, float b, float c, float d) { return Power(t, b, c, d, 3f, 0); }
	public static float easeOutCubic(float t, float b, float c, float d) { return Power(t, b, c, d, 3f, 1); }
	public static float easeInOutCubic(float t, float b, float c, float d) { return Power(t, b, c, d, 3f, 2); }

	public static float easeInSine(float t, float b, float c, float d)
	{
		return b + c * (1f - Mathf.Cos(Progress(t, d) * Mathf.PI * 0.5f));
	}

	public static float easeOutSine(float t, float b, float c, float d)
	{
		return b + c * Mathf.Sin(Progress(t, d) * Mathf.PI * 0.5f);
	}

	public static float easeInOutSine(float t, float b, float c, float d)
	{
		return b + c * 0.5f * (1f - Mathf.Cos(Progress(t, d) * Mathf.PI));
	}

	public static float easeInExpo(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		return b + c * (x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f)));
	}

	public static float easeOutExpo(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		return b + c * (x >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * x));
	}

	public static float easeInOutExpo(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		if (x <= 0f || x >= 1f)
		{
			return b + c * x;
		}
		float y = x < 0.5f ? Mathf.Pow(2f, 20f * x - 10f) * 0.5f : (2f - Mathf.Pow(2f, -20f * x + 10f)) * 0.5f;
		return b + c * y;
	}

	public static float easeInCirc(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		return b + c * (1f - Mathf.Sqrt(1f - x * x));
	}

	public static float easeOutCirc(float t, float b, float c, float d)
	{
		float x = Progress(t, d) - 1f;
		return b + c * Mathf.Sqrt(1f - x * x);
	}

	public static float easeInOutCirc(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		float y = x < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * x * x)) * 0.5f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * x + 2f, 2f)) + 1f) * 0.5f;
		return b + c * y;
	}

	const float BackAmount = 1.70158f;

	public static float easeInBack(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		return b + c * x * x * ((BackAmount + 1f) * x - BackAmount);
	}

	public static float easeOutBack(float t, float b, float c, float d)
	{
		float x = Progress(t, d) - 1f;
		return b + c * (x * x * ((BackAmount + 1f) * x + BackAmount) + 1f);
	}

	public static float easeInOutBack(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		float s = BackAmount * 1.525f;
		float y = x < 0.5f ? (Mathf.Pow(2f * x, 2f) * ((s + 1f) * 2f * x - s)) * 0.5f : (Mathf.Pow(2f * x - 2f, 2f) * ((s + 1f) * (2f * x - 2f) + s) + 2f) * 0.5f;
		return b + c * y;
	}

	static float Bounce(float x)
	{
		if (x < 1f / 2.75f)
		{
			return 7.5625f * x * x;
		}
		if (x < 2f / 2.75f)
		{
			x -= 1.5f / 2.75f;
			return 7.5625f * x * x + 0.75f;
		}
		if (x < 2.5f / 2.75f)
		{
			x -= 2.25f / 2.75f;
			return 7.5625f * x * x + 0.9375f;
		}
		x -= 2.625f / 2.75f;
		return 7.5625f * x * x + 0.984375f;
	}

	public static float easeInBounce(float t, float b, float c, float d)
	{
		return b + c * (1f - Bounce(1f - Progress(t, d)));
	}

	public static float easeOutBounce(float t, float b, float c, float d)
	{
		return b + c * Bounce(Progress(t, d));
	}

	public static float easeInOutBounce(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		float y = x < 0.5f ? (1f - Bounce(1f - 2f * x)) * 0.5f : (1f + Bounce(2f * x - 1f)) * 0.5f;
		return b + c * y;
	}

	static float Elastic(float x, bool outward)
	{
		if (x <= 0f || x >= 1f)
		{
			return x;
		}
		const float period = 0.3f;
		if (outward)
		{
			return Mathf.Pow(2f, -10f * x) * Mathf.Sin((x - period / 4f) * (2f * Mathf.PI) / period) + 1f;
		}
		float y = x - 1f;
		return -(Mathf.Pow(2f, 10f * y) * Mathf.Sin((y - period / 4f) * (2f * Mathf.PI) / period));
	}

	public static float easeInElastic(float t, float b, float c, float d)
	{
		return b + c * Elastic(Progress(t, d), false);
	}

	public static float easeOutElastic(float t, float b, float c, float d)
	{
		return b + c * Elastic(Progress(t, d), true);
	}

	public static float easeInOutElastic(float t, float b, float c, float d)
	{
		float x = Progress(t, d);
		float y = x < 0.5f ? Elastic(2f * x, false) * 0.5f : Elastic(2f * x - 1f, true) * 0.5f + 0.5f;
		return b + c * y;
	}
}

/// <summary>
/// Base of the animations that move a GameObject's transform between two vectors.
/// </summary>
public abstract class AnimateTransformVector : EZAnimation
{
	protected GameObject subject;
	protected Vector3 given;
	protected Vector3 begin;
	protected bool hasBegin;
	protected Vector3 start;
	protected Vector3 end;

	public override UnityEngine.Object GetSubject()
	{
		return subject;
	}

	protected abstract Vector3 Current { get; set; }

	protected override void Begin()
	{
		Vector3 now = Current;
		switch (mode)
		{
		case ANIM_MODE.To:
			start = hasBegin ? begin : now;
			end = given;
			break;
		case ANIM_MODE.From:
			start = given;
			end = now;
			break;
		case ANIM_MODE.FromTo:
			start = hasBegin ? begin : now;
			end = given;
			break;
		default:
			if (hasBegin)
			{
				start = begin;
				end = given;
			}
			else
			{
				start = now;
				end = now + given;
			}
			break;
		}
		Current = start;
	}

	protected override void Apply(float t)
	{
		Current = Lerp(start, end, t);
	}

	protected void Init(GameObject sub, ANIM_MODE m, bool withBegin, Vector3 b, Vector3 dest, Interpolator interp, float dur, float del, CompletionDelegate startDel, CompletionDelegate endDel)
	{
		subject = sub;
		hasBegin = withBegin;
		begin = b;
		given = dest;
		Setup(m, interp, dur, del, startDel, endDel);
		EZAnimator.instance.Add(this);
	}
}

/// <summary>
/// Moves an object's local position.
/// </summary>
public class AnimatePosition : AnimateTransformVector
{
	protected override Vector3 Current
	{
		get { return subject.transform.localPosition; }
		set { subject.transform.localPosition = value; }
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition a = new AnimatePosition();
		a.Init(sub, mode, false, Vector3.zero, dest, interp, dur, delay, startDel, del);
		return a;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition a = new AnimatePosition();
		a.Init(sub, mode, true, begin, dest, interp, dur, delay, startDel, del);
		return a;
	}
}

/// <summary>
/// Turns an object's local rotation, given as Euler angles.
/// </summary>
public class AnimateRotation : AnimateTransformVector
{
	protected override Vector3 Current
	{
		get { return subject.transform.localEulerAngles; }
		set { subject.transform.localEulerAngles = value; }
	}

	protected override void Begin()
	{
		base.Begin();
		// Turn the short way round: the end angles are brought within 180 degrees of the start.
		end = new Vector3(Near(start.x, end.x), Near(start.y, end.y), Near(start.z, end.z));
	}

	static float Near(float from, float to)
	{
		return from + Mathf.DeltaAngle(from, to);
	}

	public static AnimateRotation Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateRotation a = new AnimateRotation();
		a.Init(sub, mode, false, Vector3.zero, dest, interp, dur, delay, startDel, del);
		return a;
	}

	public static AnimateRotation Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateRotation a = new AnimateRotation();
		a.Init(sub, mode, true, begin, dest, interp, dur, delay, startDel, del);
		return a;
	}
}

/// <summary>
/// Scales an object (local scale).
/// </summary>
public class AnimateScale : AnimateTransformVector
{
	protected override Vector3 Current
	{
		get { return subject.transform.localScale; }
		set { subject.transform.localScale = value; }
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateScale a = new AnimateScale();
		a.Init(sub, mode, false, Vector3.zero, dest, interp, dur, delay, startDel, del);
		return a;
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateScale a = new AnimateScale();
		a.Init(sub, mode, true, begin, dest, interp, dur, delay, startDel, del);
		return a;
	}
}

/// <summary>
/// Fades a material's colour.
/// </summary>
public class FadeMaterial : EZAnimation
{
	protected Material subject;
	protected Color given;
	protected Color begin;
	protected bool hasBegin;
	protected Color start;
	protected Color end;

	public override UnityEngine.Object GetSubject()
	{
		return subject;
	}

	protected override void Begin()
	{
		Color now = subject.color;
		switch (mode)
		{
		case ANIM_MODE.From:
			start = given;
			end = now;
			break;
		case ANIM_MODE.By:
			start = hasBegin ? begin : now;
			end = hasBegin ? given : now + given;
			break;
		default:
			start = hasBegin ? begin : now;
			end = given;
			break;
		}
		subject.color = start;
	}

	protected override void Apply(float t)
	{
		subject.color = Lerp(start, end, t);
	}

	public static FadeMaterial Do(Material sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		FadeMaterial a = new FadeMaterial();
		a.subject = sub;
		a.given = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		EZAnimator.instance.Add(a);
		return a;
	}

	public static FadeMaterial Do(Material sub, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		FadeMaterial a = new FadeMaterial();
		a.subject = sub;
		a.hasBegin = true;
		a.begin = begin;
		a.given = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		EZAnimator.instance.Add(a);
		return a;
	}
}

/// <summary>
/// Waits (on real time) and then calls back; what transitions and delayed calls run on.
/// </summary>
public class EZTimer : EZAnimation
{
	UnityEngine.Object m_owner;
	Action m_action;

	public override UnityEngine.Object GetSubject()
	{
		return m_owner;
	}

	protected override void Begin()
	{
	}

	protected override void Apply(float t)
	{
		if (t >= 1f && m_action != null)
		{
			Action a = m_action;
			m_action = null;
			a();
		}
	}

	internal static EZTimer Make(UnityEngine.Object owner, float seconds, Action action)
	{
		EZTimer timer = new EZTimer();
		timer.m_owner = owner;
		timer.m_action = action;
		timer.Setup(ANIM_MODE.To, linear, seconds, 0f, null, null);
		return timer;
	}
}

/// <summary>
/// Runs every EZAnimation each frame on real time (a hidden object kept across scenes).
/// </summary>
public class EZAnimator : MonoBehaviour
{
	static EZAnimator s_instance;

	readonly List<EZAnimation> m_anims = new List<EZAnimation>();
	float m_lastRealtime = -1f;

	public static EZAnimator instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (EZAnimator)FindObjectOfType(typeof(EZAnimator));
				if (s_instance == null)
				{
					GameObject go = new GameObject("EZAnimator");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<EZAnimator>();
				}
			}
			return s_instance;
		}
	}

	internal void Add(EZAnimation anim)
	{
		if (!m_anims.Contains(anim))
		{
			m_anims.Add(anim);
		}
	}

	internal void Remove(EZAnimation anim)
	{
		m_anims.Remove(anim);
	}

	/// <summary>
	/// Calls the action after the seconds of real time have passed.
	/// </summary>
	public void AddTimer(float seconds, Action action)
	{
		Add(EZTimer.Make(this, seconds, action));
	}

	/// <summary>
	/// When an animation starts, an earlier one of the same kind on the same subject stops where it is.
	/// </summary>
	internal void StopOthers(EZAnimation anim)
	{
		if (anim is EZTimer)
		{
			return;
		}
		UnityEngine.Object subject = anim.GetSubject();
		foreach (EZAnimation other in m_anims.ToArray())
		{
			if (other != anim && other.GetType() == anim.GetType() && other.GetSubject() == subject && other.Running && other.HasStarted)
			{
				other.StopQuietly();
				m_anims.Remove(other);
			}
		}
	}

	/// <summary>
	/// Stops every animation on the subject (a GameObject, one of its components, or a material)
	/// where it is, without completing.
	/// </summary>
	public void Stop(UnityEngine.Object subject)
	{
		if (subject == null)
		{
			return;
		}
		Component c = subject as Component;
		UnityEngine.Object key = c != null ? c.gameObject : subject;
		foreach (EZAnimation a in m_anims.ToArray())
		{
			if (a.GetSubject() == key && !(a is EZTimer))
			{
				a.StopQuietly();
				m_anims.Remove(a);
			}
		}
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		float dt = m_lastRealtime < 0f ? 0f : Mathf.Max(0f, now - m_lastRealtime);
		m_lastRealtime = now;
		Tick(dt);
	}

	void Tick(float dt)
	{
		EZAnimation[] current = m_anims.ToArray();
		foreach (EZAnimation a in current)
		{
			if (!m_anims.Contains(a))
			{
				continue;
			}
			bool going;
			try
			{
				going = a.Step(dt);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				going = false;
			}
			if (!going)
			{
				m_anims.Remove(a);
			}
		}
	}
}
