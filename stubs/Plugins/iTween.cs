// Stand-in for iTween (tweening asset): Hash, the To/From/By/Add/Punch/Value tweens the scripts start, Stop, StopByName; tweens really move their values over time.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tween component. Every static call adds one tween record to the target's iTween component
/// (added on first use and kept afterwards, idle when it has nothing to run); each Update advances
/// its records with Time.deltaTime, or with real time when "ignoretimescale" is true, applies the
/// eased values and sends the "onstart"/"onupdate"/"oncomplete" messages by SendMessage.
/// A finished or stopped record is removed; the component itself stays, so
/// <c>GetComponent&lt;iTween&gt;().HasRunningTweens()</c> can be polled after the tweens end.
/// Keys are case-insensitive ("easeType" reads as "easetype"); numbers may be int, float or double;
/// the ease and loop types may be given as any enum value or string and are read by name.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad,
		easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine,
		easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc,
		linear, spring,
		easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic,
		punch
	}

	public enum LoopType
	{
		none, loop, pingPong
	}

	// Defaults of the asset: one second, no delay, easeOutExpo (linear for colour tweens), world space
	// for positions and rotations, own space for the By/Add/Punch increments, children included in
	// colour tweens.
	const float DefaultTime = 1f;
	const EaseType DefaultEase = EaseType.easeOutExpo;

	/// <summary>Every component that ever held a tween, for Stop() and StopByName.</summary>
	static readonly List<iTween> registry = new List<iTween>();

	readonly List<Tween> tweens = new List<Tween>();
	bool registered;

	#region Public static API

	/// <summary>Builds the argument table from name/value pairs.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		if (args == null)
		{
			return table;
		}
		if (args.Length % 2 != 0)
		{
			Debug.LogError("iTween Error: Hash requires an even number of arguments!");
		}
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "move", "to", false);
	}

	/// <summary>Puts the object at the given place at once and tweens it back to where it was.</summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		LaunchFrom(target, args, "move", "position", VectorSource.Position,
			(t, isLocal) => isLocal ? t.localPosition : t.position,
			(t, isLocal, v) => { if (isLocal) t.localPosition = v; else t.position = v; });
	}

	/// <summary>
	/// The work of the From tweens: reads the vector under key (whole or by "x"/"y"/"z", the missing
	/// parts from the current value; "islocal" picks local or world), puts the object there at once,
	/// and tweens it back to the value it had.
	/// </summary>
	static void LaunchFrom(GameObject target, Hashtable args, string type, string key, VectorSource source,
		Func<Transform, bool, Vector3> read, Action<Transform, bool, Vector3> write)
	{
		if (target == null) return;
		args = CleanArgs(args);
		bool isLocal = GetBool(args, "islocal", false);
		Transform t = target.transform;
		Vector3 current = read(t, isLocal);
		Vector3 from = ReadVector(args, key, current, source);
		write(t, isLocal, from);
		args[key] = current;
		args.Remove("x"); args.Remove("y"); args.Remove("z");
		LaunchClean(target, args, type, "to", false);
	}

	/// <summary>Moves by an amount, in the object's own axes unless "space" says world.</summary>
	public static void MoveBy(GameObject target, Hashtable args)
	{
		Launch(target, args, "move", "by", false);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "scale", "to", false);
	}

	/// <summary>Sets the scale at once and tweens back to the scale it had.</summary>
	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		LaunchFrom(target, args, "scale", "scale", VectorSource.Scale,
			(t, isLocal) => t.localScale,
			(t, isLocal, v) => t.localScale = v);
	}

	/// <summary>Rotates to Euler angles (world unless "islocal"), the short way round on each axis.</summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "rotate", "to", false);
	}

	/// <summary>Sets the Euler angles at once and tweens back to the rotation it had.</summary>
	public static void RotateFrom(GameObject target, Hashtable args)
	{
		LaunchFrom(target, args, "rotate", "rotation", VectorSource.Euler,
			(t, isLocal) => isLocal ? t.localEulerAngles : t.eulerAngles,
			(t, isLocal, v) => { if (isLocal) t.localEulerAngles = v; else t.eulerAngles = v; });
	}

	/// <summary>Rotates by whole turns: an amount of 1 is 360 degrees.</summary>
	public static void RotateBy(GameObject target, Hashtable args)
	{
		Launch(target, args, "rotate", "by", false);
	}

	/// <summary>Rotates by an amount in degrees.</summary>
	public static void RotateAdd(GameObject target, Hashtable args)
	{
		Launch(target, args, "rotate", "add", false);
	}

	/// <summary>Fades the alpha ("alpha" or "amount") of the object's materials, and its children's unless "includechildren" is false.</summary>
	public static void FadeTo(GameObject target, Hashtable args)
	{
		if (target == null) return;
		args = CleanArgs(args);
		if (args.ContainsKey("amount"))
		{
			args["a"] = args["amount"];
		}
		else if (args.ContainsKey("alpha"))
		{
			args["a"] = args["alpha"];
		}
		ColorToClean(target, args);
	}

	/// <summary>Tweens the colour of the object's materials (and lights), and its children's unless "includechildren" is false.</summary>
	public static void ColorTo(GameObject target, Hashtable args)
	{
		if (target == null) return;
		ColorToClean(target, CleanArgs(args));
	}

	/// <summary>
	/// Tweens a float, Vector2, Vector3, Color or Rect from "from" to "to" and sends each value to
	/// "onupdate" on "onupdatetarget" (the tweened object by default).
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		if (target == null) return;
		args = CleanArgs(args);
		if (!args.ContainsKey("onupdate") || !args.ContainsKey("from") || !args.ContainsKey("to"))
		{
			Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
			return;
		}
		LaunchClean(target, args, "value", "to", false);
	}

	/// <summary>Shakes the position by "amount" and settles back, in the object's own axes by default.</summary>
	public static void PunchPosition(GameObject target, Hashtable args)
	{
		Launch(target, args, "punch", "position", false);
	}

	/// <summary>Shakes the rotation by "amount" degrees and settles back.</summary>
	public static void PunchRotation(GameObject target, Hashtable args)
	{
		Launch(target, args, "punch", "rotation", false);
	}

	/// <summary>Shakes the scale by "amount" and settles back to the scale it had.</summary>
	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, args, "punch", "scale", false);
	}

	/// <summary>Stops every tween on every object. Values stay where they are.</summary>
	public static void Stop()
	{
		foreach (iTween component in Snapshot())
		{
			component.StopAll();
		}
	}

	/// <summary>Stops the tweens on the object, and on its children when <paramref name="includechildren"/> is true.</summary>
	public static void Stop(GameObject target, bool includechildren = false)
	{
		if (target == null) return;
		iTween component = target.GetComponent<iTween>();
		if (component != null)
		{
			component.StopAll();
		}
		if (includechildren)
		{
			Transform t = target.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				Stop(t.GetChild(i).gameObject, true);
			}
		}
	}

	/// <summary>Stops every tween, on any object, that was started with this "name".</summary>
	public static void StopByName(string name)
	{
		foreach (iTween component in Snapshot())
		{
			for (int i = component.tweens.Count - 1; i >= 0; i--)
			{
				Tween tween = component.tweens[i];
				if (tween.name != null && tween.name == name)
				{
					component.Remove(tween);
				}
			}
		}
	}

	/// <summary>The number of tweens waiting or running on the object.</summary>
	public static int Count(GameObject target)
	{
		if (target == null) return 0;
		iTween component = target.GetComponent<iTween>();
		return component != null ? component.tweens.Count : 0;
	}

	#endregion

	#region Public instance API

	/// <summary>True while any tween on this object is waiting for its delay or running.</summary>
	public bool HasRunningTweens()
	{
		return tweens.Count > 0;
	}

	/// <summary>True while a tween with this "name" is waiting or running on this object.</summary>
	public bool HasRunningTweens(string name)
	{
		foreach (Tween tween in tweens)
		{
			if (tween.name == name) return true;
		}
		return false;
	}

	#endregion

	#region Launch

	enum VectorSource { Position, Scale, Euler, Amount }

	static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable clean = new Hashtable();
		if (args == null) return clean;
		foreach (DictionaryEntry entry in args)
		{
			if (entry.Key == null) continue;
			clean[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}
		return clean;
	}

	static void Launch(GameObject target, Hashtable args, string type, string method, bool isChild)
	{
		if (target == null) return;
		LaunchClean(target, CleanArgs(args), type, method, isChild);
	}

	static void ColorToClean(GameObject target, Hashtable args)
	{
		if (GetBool(args, "includechildren", true))
		{
			Transform t = target.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				Hashtable childArgs = (Hashtable)args.Clone();
				childArgs["ischild"] = true;
				ColorToClean(t.GetChild(i).gameObject, childArgs);
			}
		}
		if (!args.ContainsKey("easetype"))
		{
			args["easetype"] = EaseType.linear;
		}
		LaunchClean(target, args, "color", "to", GetBool(args, "ischild", false));
	}

	static void LaunchClean(GameObject target, Hashtable args, string type, string method, bool isChild)
	{
		iTween component = target.GetComponent<iTween>();
		if (component == null)
		{
			component = target.AddComponent<iTween>();
		}
		if (!component.registered)
		{
			component.registered = true;
			registry.Add(component);
		}
		Tween tween = new Tween();
		tween.args = args;
		tween.type = type;
		tween.method = method;
		tween.isChild = isChild || GetBool(args, "ischild", false);
		tween.name = args.ContainsKey("name") && args["name"] != null ? args["name"].ToString() : null;
		tween.time = args.ContainsKey("time") ? Mathf.Max(0f, GetFloat(args, "time", DefaultTime)) : DefaultTime;
		tween.delay = Mathf.Max(0f, GetFloat(args, "delay", 0f));
		tween.ease = ParseEase(args.ContainsKey("easetype") ? args["easetype"] : null, DefaultEase);
		tween.loop = ParseLoop(args.ContainsKey("looptype") ? args["looptype"] : null);
		tween.realTime = GetBool(args, "ignoretimescale", false);
		tween.isLocal = GetBool(args, "islocal", false);
		tween.worldSpace = IsWorldSpace(args);
		component.tweens.Add(tween);
	}

	static List<iTween> Snapshot()
	{
		registry.RemoveAll(c => c == null);
		return new List<iTween>(registry);
	}

	#endregion

	#region Frame update

	void Update()
	{
		if (tweens.Count == 0) return;
		foreach (Tween tween in tweens.ToArray())
		{
			if (tween.removed) continue;
			if (this == null) return;
			try
			{
				Step(tween);
			}
			catch (Exception e)
			{
				Debug.LogError("iTween: " + tween.type + " " + tween.method + " tween on '" + name + "' failed: " + e);
				Remove(tween);
			}
		}
	}

	void OnDestroy()
	{
		tweens.Clear();
		registry.Remove(this);
		registered = false;
	}

	float Delta(Tween tween)
	{
		if (tween.realTime)
		{
			float now = Time.realtimeSinceStartup;
			float dt = now - tween.lastRealTime;
			tween.lastRealTime = now;
			return Mathf.Max(0f, dt);
		}
		return Time.deltaTime;
	}

	void Step(Tween tween)
	{
		if (!tween.clockStarted)
		{
			// The clock starts on the first frame this component runs after the call, so the time
			// of the frame in which the tween was asked for is not counted.
			tween.clockStarted = true;
			tween.lastRealTime = Time.realtimeSinceStartup;
			if (tween.delay <= 0f)
			{
				StartTween(tween);
			}
			return;
		}

		float dt = Delta(tween);
		if (!tween.running)
		{
			tween.delayElapsed += dt;
			if (tween.delayElapsed >= tween.delay)
			{
				StartTween(tween);
			}
			return;
		}

		tween.runningTime += dt;
		float fraction = tween.time > 0f ? tween.runningTime / tween.time : 1f;
		if (fraction >= 1f)
		{
			CompleteTween(tween);
			return;
		}
		tween.percentage = tween.reverse ? 1f - fraction : fraction;
		Apply(tween);
		Callback(tween, "onupdate");
	}

	void StartTween(Tween tween)
	{
		tween.running = true;
		tween.runningTime = 0f;
		tween.percentage = tween.reverse ? 1f : 0f;
		if (!tween.targetsReady)
		{
			Callback(tween, "onstart");
			if (tween.removed || this == null) return;
			if (ConflictCheck(tween)) return;
			GenerateTargets(tween);
			tween.targetsReady = true;
		}
		else
		{
			Callback(tween, "onstart");
			if (tween.removed || this == null) return;
		}
		if (tween.time <= 0f)
		{
			CompleteTween(tween);
			return;
		}
		Apply(tween);
	}

	void CompleteTween(Tween tween)
	{
		tween.running = false;
		tween.percentage = tween.reverse ? 0f : 1f;
		Apply(tween);
		if (tween.type == "value")
		{
			Callback(tween, "onupdate");
		}
		if (tween.loop == LoopType.none)
		{
			Remove(tween);
		}
		else
		{
			// A loop jumps back to the start; a ping-pong turns round and runs back.
			if (tween.loop == LoopType.pingPong)
			{
				tween.reverse = !tween.reverse;
			}
			else
			{
				tween.percentage = 0f;
				Apply(tween);
			}
			tween.runningTime = 0f;
			tween.delayElapsed = 0f;
			tween.lastRealTime = Time.realtimeSinceStartup;
			if (tween.delay <= 0f)
			{
				StartTween(tween);
			}
		}
		Callback(tween, "oncomplete");
	}

	/// <summary>
	/// A new tween of the same kind replaces one that is running on the object, unless both were
	/// asked for with the same arguments, in which case the new one is dropped. Value tweens never
	/// conflict. Returns true when the new tween was dropped.
	/// </summary>
	bool ConflictCheck(Tween tween)
	{
		if (tween.type == "value") return false;
		foreach (Tween other in tweens.ToArray())
		{
			if (other == tween || other.removed || !other.running) continue;
			if (other.type != tween.type || other.method != tween.method) continue;
			if (SameArgs(other.args, tween.args))
			{
				Remove(tween);
				return true;
			}
			Remove(other);
			return false;
		}
		return false;
	}

	static bool SameArgs(Hashtable a, Hashtable b)
	{
		if (a.Count != b.Count) return false;
		foreach (DictionaryEntry entry in b)
		{
			if (!a.ContainsKey(entry.Key)) return false;
			if (!Equals(a[entry.Key], entry.Value)) return false;
		}
		return true;
	}

	void Remove(Tween tween)
	{
		tween.removed = true;
		tween.running = false;
		tweens.Remove(tween);
	}

	void StopAll()
	{
		foreach (Tween tween in tweens.ToArray())
		{
			Remove(tween);
		}
	}

	/// <summary>Sends "onstart"/"onupdate"/"oncomplete" to its target (this object by default) with its "...params" value; tweens started on children by "includechildren" send nothing.</summary>
	void Callback(Tween tween, string kind)
	{
		if (tween.isChild) return;
		Hashtable args = tween.args;
		if (!args.ContainsKey(kind) || args[kind] == null) return;
		string method = args[kind] as string;
		if (method == null)
		{
			Debug.LogError("iTween Error: Callback method references must be passed as a String!");
			return;
		}
		GameObject receiver = gameObject;
		if (args.ContainsKey(kind + "target") && args[kind + "target"] != null)
		{
			object t = args[kind + "target"];
			if (t is GameObject)
			{
				receiver = (GameObject)t;
			}
			else if (t is Component)
			{
				Component c = (Component)t;
				receiver = c != null ? c.gameObject : null;
			}
		}
		if (receiver == null) return;
		object parameter = tween.type == "value" && kind == "onupdate" ? tween.valueCurrent : (args.ContainsKey(kind + "params") ? args[kind + "params"] : null);
		if (parameter != null)
		{
			receiver.SendMessage(method, parameter, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			receiver.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
	}

	#endregion

	#region Targets and application

	void GenerateTargets(Tween tween)
	{
		Hashtable args = tween.args;
		Transform t = transform;
		switch (tween.type)
		{
			case "move":
				if (tween.method == "to")
				{
					tween.from = tween.isLocal ? t.localPosition : t.position;
					tween.to = ReadVector(args, "position", tween.from, VectorSource.Position);
				}
				else
				{
					tween.from = Vector3.zero;
					tween.to = ReadVector(args, "amount", Vector3.zero, VectorSource.Amount);
				}
				break;
			case "scale":
				tween.from = t.localScale;
				tween.to = ReadVector(args, "scale", tween.from, VectorSource.Scale);
				break;
			case "rotate":
				if (tween.method == "to")
				{
					tween.from = tween.isLocal ? t.localEulerAngles : t.eulerAngles;
					Vector3 goal = ReadVector(args, "rotation", tween.from, VectorSource.Euler);
					// Each axis goes the short way round.
					tween.to = new Vector3(tween.from.x + ShortAngle(tween.from.x, goal.x),
						tween.from.y + ShortAngle(tween.from.y, goal.y),
						tween.from.z + ShortAngle(tween.from.z, goal.z));
				}
				else
				{
					tween.from = Vector3.zero;
					tween.to = ReadVector(args, "amount", Vector3.zero, VectorSource.Amount);
					if (tween.method == "by")
					{
						tween.to *= 360f;
					}
				}
				break;
			case "punch":
				tween.to = ReadVector(args, "amount", Vector3.zero, VectorSource.Amount);
				tween.from = tween.method == "scale" ? t.localScale : Vector3.zero;
				break;
			case "color":
				GenerateColorTargets(tween);
				break;
			case "value":
				GenerateValueTargets(tween);
				break;
		}
		// The By/Add/Punch tweens move by increments from where the last frame left off.
		tween.lastIncrement = Vector3.zero;

		if (args.ContainsKey("speed") && !args.ContainsKey("time"))
		{
			float speed = GetFloat(args, "speed", 0f);
			if (speed > 0f)
			{
				float distance = tween.type == "value" ? Mathf.Abs(tween.valueDistance) : (tween.to - tween.from).magnitude;
				tween.time = distance / speed;
			}
		}
	}

	void GenerateColorTargets(Tween tween)
	{
		Hashtable args = tween.args;
		List<Color> starts = new List<Color>();
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			foreach (Material m in r.materials)
			{
				starts.Add(m != null ? m.color : Color.white);
			}
		}
		Light l = GetComponent<Light>();
		if (l != null)
		{
			starts.Add(l.color);
		}
		tween.colorFrom = starts.ToArray();
		tween.colorTo = new Color[starts.Count];
		for (int i = 0; i < starts.Count; i++)
		{
			Color goal = starts[i];
			if (args.ContainsKey("color") && args["color"] is Color)
			{
				goal = (Color)args["color"];
			}
			if (args.ContainsKey("r")) goal.r = GetFloat(args, "r", goal.r);
			if (args.ContainsKey("g")) goal.g = GetFloat(args, "g", goal.g);
			if (args.ContainsKey("b")) goal.b = GetFloat(args, "b", goal.b);
			if (args.ContainsKey("a")) goal.a = GetFloat(args, "a", goal.a);
			tween.colorTo[i] = goal;
		}
	}

	static void GenerateValueTargets(Tween tween)
	{
		object from = tween.args["from"];
		object to = tween.args["to"];
		if (from is Vector3 || to is Vector3)
		{
			tween.valueKind = ValueKind.Vector3;
			tween.vFrom = ToVector4(from);
			tween.vTo = ToVector4(to);
		}
		else if (from is Vector2 || to is Vector2)
		{
			tween.valueKind = ValueKind.Vector2;
			tween.vFrom = ToVector4(from);
			tween.vTo = ToVector4(to);
		}
		else if (from is Color || to is Color)
		{
			tween.valueKind = ValueKind.Color;
			tween.vFrom = ToVector4(from);
			tween.vTo = ToVector4(to);
		}
		else if (from is Rect || to is Rect)
		{
			tween.valueKind = ValueKind.Rect;
			tween.vFrom = ToVector4(from);
			tween.vTo = ToVector4(to);
		}
		else
		{
			tween.valueKind = ValueKind.Float;
			tween.vFrom = new Vector4(ToFloat(from, 0f), 0f, 0f, 0f);
			tween.vTo = new Vector4(ToFloat(to, 0f), 0f, 0f, 0f);
		}
		tween.valueDistance = tween.vTo.x - tween.vFrom.x;
		tween.valueCurrent = MakeValue(tween.valueKind, tween.vFrom);
	}

	void Apply(Tween tween)
	{
		if (!tween.targetsReady) return;
		Transform t = transform;
		float p = tween.percentage;
		float e = Ease(tween.ease, p);
		switch (tween.type)
		{
			case "move":
				if (tween.method == "to")
				{
					Vector3 pos = LerpUnclamped(tween.from, tween.to, e);
					if (tween.isLocal) t.localPosition = pos; else t.position = pos;
				}
				else
				{
					Vector3 current = LerpUnclamped(tween.from, tween.to, e);
					t.Translate(current - tween.lastIncrement, tween.worldSpace ? Space.World : Space.Self);
					tween.lastIncrement = current;
				}
				break;
			case "scale":
				t.localScale = LerpUnclamped(tween.from, tween.to, e);
				break;
			case "rotate":
				if (tween.method == "to")
				{
					Vector3 euler = LerpUnclamped(tween.from, tween.to, e);
					if (tween.isLocal) t.localRotation = Quaternion.Euler(euler); else t.rotation = Quaternion.Euler(euler);
				}
				else
				{
					Vector3 current = LerpUnclamped(tween.from, tween.to, e);
					t.Rotate(current - tween.lastIncrement, tween.worldSpace ? Space.World : Space.Self);
					tween.lastIncrement = current;
				}
				break;
			case "punch":
				{
					// Punches ignore the ease type: a decaying shake that is zero at both ends.
					Vector3 offset = new Vector3(Punch(tween.to.x, p), Punch(tween.to.y, p), Punch(tween.to.z, p));
					if (tween.method == "scale")
					{
						t.localScale = tween.from + offset;
					}
					else if (tween.method == "position")
					{
						t.Translate(offset - tween.lastIncrement, tween.worldSpace ? Space.World : Space.Self);
						tween.lastIncrement = offset;
					}
					else
					{
						t.Rotate(offset - tween.lastIncrement, tween.worldSpace ? Space.World : Space.Self);
						tween.lastIncrement = offset;
					}
				}
				break;
			case "color":
				ApplyColors(tween, e);
				break;
			case "value":
				tween.valueCurrent = MakeValue(tween.valueKind, tween.vFrom + (tween.vTo - tween.vFrom) * e);
				break;
		}
	}

	void ApplyColors(Tween tween, float e)
	{
		int index = 0;
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			foreach (Material m in r.materials)
			{
				if (index >= tween.colorFrom.Length) break;
				if (m != null)
				{
					m.color = LerpColor(tween.colorFrom[index], tween.colorTo[index], e);
				}
				index++;
			}
		}
		Light l = GetComponent<Light>();
		if (l != null && index < tween.colorFrom.Length)
		{
			l.color = LerpColor(tween.colorFrom[index], tween.colorTo[index], e);
		}
	}

	#endregion

	#region Helpers

	static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
	{
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}

	static Color LerpColor(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	/// <summary>The signed difference from one angle to another, between -180 and 180 degrees.</summary>
	static float ShortAngle(float from, float to)
	{
		float diff = (to - from) % 360f;
		if (diff > 180f) diff -= 360f;
		if (diff < -180f) diff += 360f;
		return diff;
	}

	/// <summary>The shake used by the punch tweens: an amplitude dying away over the tween, zero at 0 and 1.</summary>
	static float Punch(float amplitude, float value)
	{
		if (value <= 0f || value >= 1f) return 0f;
		const float period = 0.3f;
		return amplitude * Mathf.Pow(2f, -10f * value) * Mathf.Sin(value * (2f * Mathf.PI) / period);
	}

	static bool IsWorldSpace(Hashtable args)
	{
		if (!args.ContainsKey("space") || args["space"] == null) return false;
		return string.Equals(args["space"].ToString(), "World", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Reads a vector argument: the named key (a Vector3, a Vector2, a Transform, or one number for
	/// all axes), then single "x"/"y"/"z" keys override the axes of <paramref name="current"/>.
	/// </summary>
	static Vector3 ReadVector(Hashtable args, string key, Vector3 current, VectorSource source)
	{
		Vector3 result = current;
		if (args.ContainsKey(key) && args[key] != null)
		{
			object v = args[key];
			if (v is Vector3)
			{
				return (Vector3)v;
			}
			if (v is Vector2)
			{
				Vector2 v2 = (Vector2)v;
				return new Vector3(v2.x, v2.y, current.z);
			}
			if (v is Transform)
			{
				Transform tr = (Transform)v;
				switch (source)
				{
					case VectorSource.Scale: return tr.localScale;
					case VectorSource.Euler: return tr.eulerAngles;
					default: return tr.position;
				}
			}
			if (v is IConvertible)
			{
				float f = ToFloat(v, 0f);
				return new Vector3(f, f, f);
			}
		}
		if (args.ContainsKey("x")) result.x = GetFloat(args, "x", result.x);
		if (args.ContainsKey("y")) result.y = GetFloat(args, "y", result.y);
		if (args.ContainsKey("z")) result.z = GetFloat(args, "z", result.z);
		return result;
	}

	static float GetFloat(Hashtable args, string key, float fallback)
	{
		return args.ContainsKey(key) ? ToFloat(args[key], fallback) : fallback;
	}

	static float ToFloat(object value, float fallback)
	{
		if (value == null) return fallback;
		if (value is float) return (float)value;
		if (value is IConvertible)
		{
			try
			{
				return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return fallback;
			}
		}
		return fallback;
	}

	static bool GetBool(Hashtable args, string key, bool fallback)
	{
		if (!args.ContainsKey(key) || args[key] == null) return fallback;
		object v = args[key];
		if (v is bool) return (bool)v;
		if (v is string)
		{
			bool parsed;
			return bool.TryParse((string)v, out parsed) ? parsed : fallback;
		}
		if (v is IConvertible)
		{
			try
			{
				return Convert.ToBoolean(v, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return fallback;
			}
		}
		return fallback;
	}

	static Vector4 ToVector4(object value)
	{
		if (value is Vector3) { Vector3 v = (Vector3)value; return new Vector4(v.x, v.y, v.z, 0f); }
		if (value is Vector2) { Vector2 v = (Vector2)value; return new Vector4(v.x, v.y, 0f, 0f); }
		if (value is Color) { Color c = (Color)value; return new Vector4(c.r, c.g, c.b, c.a); }
		if (value is Rect) { Rect r = (Rect)value; return new Vector4(r.x, r.y, r.width, r.height); }
		float f = ToFloat(value, 0f);
		return new Vector4(f, f, f, f);
	}

	static object MakeValue(ValueKind kind, Vector4 v)
	{
		switch (kind)
		{
			case ValueKind.Vector3: return new Vector3(v.x, v.y, v.z);
			case ValueKind.Vector2: return new Vector2(v.x, v.y);
			case ValueKind.Color: return new Color(v.x, v.y, v.z, v.w);
			case ValueKind.Rect: return new Rect(v.x, v.y, v.z, v.w);
			default: return v.x;
		}
	}

	/// <summary>Reads an ease type from an enum value of any type or a string, by name; unknown names give the default.</summary>
	static EaseType ParseEase(object value, EaseType fallback)
	{
		if (value == null) return fallback;
		if (value is EaseType) return (EaseType)value;
		EaseType parsed;
		if (Enum.TryParse(value.ToString(), true, out parsed) && Enum.IsDefined(typeof(EaseType), parsed))
		{
			return parsed;
		}
		return fallback;
	}

	static LoopType ParseLoop(object value)
	{
		if (value == null) return LoopType.none;
		if (value is LoopType) return (LoopType)value;
		LoopType parsed;
		if (Enum.TryParse(value.ToString(), true, out parsed) && Enum.IsDefined(typeof(LoopType), parsed))
		{
			return parsed;
		}
		return LoopType.none;
	}

	#endregion

	#region Easing

	/// <summary>The eased fraction for a linear fraction <paramref name="t"/> (0 at the start, 1 at the end; Back, Elastic, spring and punch overshoot).</summary>
	static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.linear: return t;
			case EaseType.spring:
				{
					float v = Mathf.Clamp01(t);
					return (Mathf.Sin(v * Mathf.PI * (0.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + 1.2f * (1f - v));
				}
			case EaseType.punch:
				// As an ease: reaches the end value with a dying overshoot around it.
				return t + Punch(1f, t);
			default:
				return EaseCurves.Evaluate(ease.ToString(), t);
		}
	}

	#endregion

	enum ValueKind { Float, Vector2, Vector3, Color, Rect }

	/// <summary>One tween on this object.</summary>
	sealed class Tween
	{
		public Hashtable args;
		public string type;
		public string method;
		public string name;
		public bool isChild;
		public float time;
		public float delay;
		public EaseType ease;
		public LoopType loop;
		public bool realTime;
		public bool isLocal;
		public bool worldSpace;

		public bool clockStarted;
		public bool running;
		public bool removed;
		public bool targetsReady;
		public bool reverse;
		public float delayElapsed;
		public float runningTime;
		public float percentage;
		public float lastRealTime;

		public Vector3 from;
		public Vector3 to;
		public Vector3 lastIncrement;
		public Color[] colorFrom = new Color[0];
		public Color[] colorTo = new Color[0];
		public ValueKind valueKind;
		public Vector4 vFrom;
		public Vector4 vTo;
		public float valueDistance;
		public object valueCurrent;

	}
}

/// <summary>
/// The standard named ease curves (Penner's equations), shared by iTween and Interpolate:
/// the eased fraction of a linear fraction t in [0, 1].
/// </summary>
internal static class EaseCurves
{
	public static float Evaluate(string name, float t)
	{
		switch (name)
		{
			case "easeInQuad": return t * t;
			case "easeOutQuad": return -t * (t - 2f);
			case "easeInOutQuad":
				{
					float v = t * 2f;
					if (v < 1f) return 0.5f * v * v;
					v -= 1f;
					return -0.5f * (v * (v - 2f) - 1f);
				}
			case "easeInCubic": return t * t * t;
			case "easeOutCubic": { float v = t - 1f; return v * v * v + 1f; }
			case "easeInOutCubic":
				{
					float v = t * 2f;
					if (v < 1f) return 0.5f * v * v * v;
					v -= 2f;
					return 0.5f * (v * v * v + 2f);
				}
			case "easeInQuart": return t * t * t * t;
			case "easeOutQuart": { float v = t - 1f; return -(v * v * v * v - 1f); }
			case "easeInOutQuart":
				{
					float v = t * 2f;
					if (v < 1f) return 0.5f * v * v * v * v;
					v -= 2f;
					return -0.5f * (v * v * v * v - 2f);
				}
			case "easeInQuint": return t * t * t * t * t;
			case "easeOutQuint": { float v = t - 1f; return v * v * v * v * v + 1f; }
			case "easeInOutQuint":
				{
					float v = t * 2f;
					if (v < 1f) return 0.5f * v * v * v * v * v;
					v -= 2f;
					return 0.5f * (v * v * v * v * v + 2f);
				}
			case "easeInSine": return 1f - Mathf.Cos(t * (Mathf.PI * 0.5f));
			case "easeOutSine": return Mathf.Sin(t * (Mathf.PI * 0.5f));
			case "easeInOutSine": return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case "easeInExpo": return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case "easeOutExpo": return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case "easeInOutExpo":
				{
					if (t <= 0f) return 0f;
					if (t >= 1f) return 1f;
					float v = t * 2f;
					if (v < 1f) return 0.5f * Mathf.Pow(2f, 10f * (v - 1f));
					v -= 1f;
					return 0.5f * (2f - Mathf.Pow(2f, -10f * v));
				}
			case "easeInCirc": return -(Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) - 1f);
			case "easeOutCirc": { float v = t - 1f; return Mathf.Sqrt(Mathf.Max(0f, 1f - v * v)); }
			case "easeInOutCirc":
				{
					float v = t * 2f;
					if (v < 1f) return -0.5f * (Mathf.Sqrt(Mathf.Max(0f, 1f - v * v)) - 1f);
					v -= 2f;
					return 0.5f * (Mathf.Sqrt(Mathf.Max(0f, 1f - v * v)) + 1f);
				}
			case "easeInBounce": return 1f - BounceOut(1f - t);
			case "easeOutBounce": return BounceOut(t);
			case "easeInOutBounce":
				return t < 0.5f ? (1f - BounceOut(1f - t * 2f)) * 0.5f : BounceOut(t * 2f - 1f) * 0.5f + 0.5f;
			case "easeInBack":
				{
					const float s = 1.70158f;
					return t * t * ((s + 1f) * t - s);
				}
			case "easeOutBack":
				{
					const float s = 1.70158f;
					float v = t - 1f;
					return v * v * ((s + 1f) * v + s) + 1f;
				}
			case "easeInOutBack":
				{
					const float s = 1.70158f * 1.525f;
					float v = t * 2f;
					if (v < 1f) return 0.5f * (v * v * ((s + 1f) * v - s));
					v -= 2f;
					return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
				}
			case "easeInElastic":
				{
					if (t <= 0f) return 0f;
					if (t >= 1f) return 1f;
					const float p = 0.3f;
					float s = p / 4f;
					float v = t - 1f;
					return -(Mathf.Pow(2f, 10f * v) * Mathf.Sin((v - s) * (2f * Mathf.PI) / p));
				}
			case "easeOutElastic":
				{
					if (t <= 0f) return 0f;
					if (t >= 1f) return 1f;
					const float p = 0.3f;
					float s = p / 4f;
					return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (2f * Mathf.PI) / p) + 1f;
				}
			case "easeInOutElastic":
				{
					if (t <= 0f) return 0f;
					if (t >= 1f) return 1f;
					const float p = 0.3f * 1.5f;
					float s = p / 4f;
					float v = t * 2f - 1f;
					if (v < 0f) return -0.5f * (Mathf.Pow(2f, 10f * v) * Mathf.Sin((v - s) * (2f * Mathf.PI) / p));
					return Mathf.Pow(2f, -10f * v) * Mathf.Sin((v - s) * (2f * Mathf.PI) / p) * 0.5f + 1f;
				}
			default:
				return t;
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
