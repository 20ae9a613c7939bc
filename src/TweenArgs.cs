using System.Collections;
using UnityEngine;

/// <summary>
/// Typed arguments for an iTween call: each property is one iTween argument of the same name, so a
/// tween can be described once (usually in a TweenArgsParent kept on the caller) and started with
/// iTween.MoveTo(target, args) and the like (see iTweenUtils) instead of building a Hash of
/// name/value pairs each time.
/// </summary>
public abstract class TweenArgs
{
	/// <summary>
	/// Easing curves, by the names iTween reads. "ease" names no particular curve, so iTween uses
	/// its default easing for it.
	/// </summary>
	public enum EaseType
	{
		linear,
		ease,
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		easeOutCirc,
		easeInBack,
		easeOutBack,
		easeInOutBack,
		easeOutElastic,
		spring,
		punch,
	}

	/// <summary>
	/// How a tween repeats. iTween reads the name case-insensitively, so PingPong and pingPong are
	/// the same loop.
	/// </summary>
	public enum LoopType
	{
		none,
		loop,
		pingPong,
		PingPong = pingPong,
	}

	/// <summary>
	/// The material colour a colour or fade tween drives.
	/// </summary>
	public enum NamedValueColor
	{
		_Color,
	}

	public abstract Color color { get; set; }
	public abstract string oncomplete { get; set; }
	public abstract string onupdate { get; set; }
	public abstract string type { get; set; }
	public abstract string name { get; set; }
	public abstract string axis { get; set; }
	public abstract string onstart { get; set; }
	public abstract string method { get; set; }
	public abstract float pitch { get; set; }
	public abstract float speed { get; set; }
	public abstract float volume { get; set; }
	public abstract float b { get; set; }
	public abstract float r { get; set; }
	public abstract float x { get; set; }
	public abstract float z { get; set; }
	public abstract float delay { get; set; }
	public abstract float looktime { get; set; }
	public abstract float alpha { get; set; }
	public abstract float a { get; set; }
	public abstract float g { get; set; }
	public abstract float lookahead { get; set; }
	public abstract float time { get; set; }
	public abstract float y { get; set; }
	public abstract Vector3 up { get; set; }
	public abstract GameObject onstarttarget { get; set; }
	public abstract GameObject oncompletetarget { get; set; }
	public abstract GameObject onupdatetarget { get; set; }
	public abstract AudioClip audioclip { get; set; }
	public abstract bool includechildren { get; set; }
	public abstract bool orienttopath { get; set; }
	public abstract bool islocal { get; set; }
	public abstract bool ignoretimescale { get; set; }
	public abstract bool movetopath { get; set; }
	public abstract AudioSource audiosource { get; set; }
	public abstract LoopType looptype { get; set; }
	public abstract object from { get; set; }
	public abstract object to { get; set; }
	public abstract object rotation { get; set; }
	public abstract object onupdateparams { get; set; }
	public abstract object path { get; set; }
	public abstract EaseType easetype { get; set; }
	public abstract object scale { get; set; }
	public abstract object onstartparams { get; set; }
	public abstract Space space { get; set; }
	public abstract object looktarget { get; set; }
	public abstract object oncompleteparams { get; set; }
	public abstract NamedValueColor namedcolorvalue { get; set; }
	public abstract object amount { get; set; }
	public abstract object position { get; set; }

	/// <summary>
	/// An independent or shared copy, as the concrete class defines.
	/// </summary>
	public abstract TweenArgs Clone();

	/// <summary>
	/// The iTween argument table. This general form reads every property and passes on those that
	/// hold something other than the unset value (null, 0, magenta, linear, none, Self, _Color, and
	/// iTween's own defaults for the flags); TweenArgsParent passes exactly the values set on it.
	/// </summary>
	public virtual Hashtable ToHash()
	{
		Hashtable hash = new Hashtable();

		AddObject(hash, "oncomplete", oncomplete);
		AddObject(hash, "onupdate", onupdate);
		AddObject(hash, "onstart", onstart);
		AddObject(hash, "type", type);
		AddObject(hash, "name", name);
		AddObject(hash, "axis", axis);
		AddObject(hash, "method", method);

		AddFloat(hash, "pitch", pitch);
		AddFloat(hash, "speed", speed);
		AddFloat(hash, "volume", volume);
		AddFloat(hash, "r", r);
		AddFloat(hash, "g", g);
		AddFloat(hash, "b", b);
		AddFloat(hash, "a", a);
		AddFloat(hash, "x", x);
		AddFloat(hash, "y", y);
		AddFloat(hash, "z", z);
		AddFloat(hash, "delay", delay);
		AddFloat(hash, "looktime", looktime);
		AddFloat(hash, "alpha", alpha);
		AddFloat(hash, "lookahead", lookahead);
		AddFloat(hash, "time", time);

		if (color != Color.magenta)
		{
			hash["color"] = color;
		}
		if (up != Vector3.zero)
		{
			hash["up"] = up;
		}

		AddObject(hash, "onstarttarget", onstarttarget);
		AddObject(hash, "oncompletetarget", oncompletetarget);
		AddObject(hash, "onupdatetarget", onupdatetarget);
		AddObject(hash, "audioclip", audioclip);
		AddObject(hash, "audiosource", audiosource);

		if (!includechildren)
		{
			hash["includechildren"] = false;
		}
		if (!movetopath)
		{
			hash["movetopath"] = false;
		}
		if (orienttopath)
		{
			hash["orienttopath"] = true;
		}
		if (islocal)
		{
			hash["islocal"] = true;
		}
		if (ignoretimescale)
		{
			hash["ignoretimescale"] = true;
		}

		if (looptype != LoopType.none)
		{
			hash["looptype"] = looptype;
		}
		if (easetype != EaseType.linear)
		{
			hash["easetype"] = easetype;
		}
		if (space != Space.Self)
		{
			hash["space"] = space;
		}
		if (namedcolorvalue != NamedValueColor._Color)
		{
			hash["namedcolorvalue"] = namedcolorvalue;
		}

		AddObject(hash, "from", from);
		AddObject(hash, "to", to);
		AddObject(hash, "rotation", rotation);
		AddObject(hash, "path", path);
		AddObject(hash, "scale", scale);
		AddObject(hash, "looktarget", looktarget);
		AddObject(hash, "amount", amount);
		AddObject(hash, "position", position);
		AddObject(hash, "onstartparams", onstartparams);
		AddObject(hash, "onupdateparams", onupdateparams);
		AddObject(hash, "oncompleteparams", oncompleteparams);

		return hash;
	}

	private static void AddObject(Hashtable hash, string key, object value)
	{
		// Unity objects that were destroyed compare equal to null and are left out too.
		if (value == null || (value is Object && (Object)value == null))
		{
			return;
		}
		hash[key] = value;
	}

	private static void AddFloat(Hashtable hash, string key, float value)
	{
		if (value != 0f)
		{
			hash[key] = value;
		}
	}
}
