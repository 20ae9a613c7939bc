using System.Collections;
using UnityEngine;

/// <summary>
/// Tween arguments that hold their own values, keyed by iTween argument name. Only the arguments
/// that were set are passed to iTween, so everything left unset takes iTween's default. Reading an
/// unset argument gives the same fallback a parentless TweenArgsChild gives.
/// TweenArgsChild objects can share one parent's values.
/// </summary>
public class TweenArgsParent : TweenArgs
{
	/// <summary>
	/// Keyed by the iTween argument names, which match the property names below.
	/// </summary>
	private readonly Hashtable values;

	public TweenArgsParent()
	{
		values = new Hashtable();
	}

	private TweenArgsParent(Hashtable source)
	{
		// Copies the table only; the stored values are shared with the source.
		values = new Hashtable(source);
	}

	/// <summary>
	/// A copy with its own table, so later changes to either do not reach the other (the values
	/// themselves are not deep-copied).
	/// </summary>
	public override TweenArgs Clone()
	{
		return new TweenArgsParent(values);
	}

	/// <summary>
	/// Exactly the arguments that were set.
	/// </summary>
	public override Hashtable ToHash()
	{
		// A new table each time, so changing the result does not reach these arguments.
		return new Hashtable(values);
	}

	private T Get<T>(string key, T fallback)
	{
		// A missing key reads as null, which is not a T, so it gives the fallback.
		object value = values[key];
		// A stored value of another type (an int under a float key, say) also gives the fallback,
		// not a conversion. Through the typed setters below, a key always holds its own type.
		if (value is T)
		{
			return (T)value;
		}
		return fallback;
	}

	private object Get(string key)
	{
		return values[key];
	}

	private void Set(string key, object value)
	{
		// Setting null stores the key with a null value. The argument then counts as set and
		// ToHash passes it on, while a read gives the fallback. Only an argument never set is left
		// out.
		values[key] = value;
	}

	/// <summary>
	/// Reading an unset argument gives the fallback but writes nothing, so ToHash still leaves it
	/// out.
	/// </summary>
	public override Color color { get { return Get("color", Color.magenta); } set { Set("color", value); } }
	public override string oncomplete { get { return Get<string>("oncomplete", null); } set { Set("oncomplete", value); } }
	public override string onupdate { get { return Get<string>("onupdate", null); } set { Set("onupdate", value); } }
	public override string type { get { return Get<string>("type", null); } set { Set("type", value); } }
	public override string name { get { return Get<string>("name", null); } set { Set("name", value); } }
	public override string axis { get { return Get<string>("axis", null); } set { Set("axis", value); } }
	public override string onstart { get { return Get<string>("onstart", null); } set { Set("onstart", value); } }
	public override string method { get { return Get<string>("method", null); } set { Set("method", value); } }
	public override float pitch { get { return Get("pitch", 0f); } set { Set("pitch", value); } }
	public override float speed { get { return Get("speed", 0f); } set { Set("speed", value); } }
	public override float volume { get { return Get("volume", 0f); } set { Set("volume", value); } }
	public override float b { get { return Get("b", 0f); } set { Set("b", value); } }
	public override float r { get { return Get("r", 0f); } set { Set("r", value); } }
	public override float x { get { return Get("x", 0f); } set { Set("x", value); } }
	public override float z { get { return Get("z", 0f); } set { Set("z", value); } }
	public override float delay { get { return Get("delay", 0f); } set { Set("delay", value); } }
	public override float looktime { get { return Get("looktime", 0f); } set { Set("looktime", value); } }
	public override float alpha { get { return Get("alpha", 0f); } set { Set("alpha", value); } }
	public override float a { get { return Get("a", 0f); } set { Set("a", value); } }
	public override float g { get { return Get("g", 0f); } set { Set("g", value); } }
	public override float lookahead { get { return Get("lookahead", 0f); } set { Set("lookahead", value); } }
	public override float time { get { return Get("time", 0f); } set { Set("time", value); } }
	public override float y { get { return Get("y", 0f); } set { Set("y", value); } }
	public override Vector3 up { get { return Get("up", Vector3.zero); } set { Set("up", value); } }
	public override GameObject onstarttarget { get { return Get<GameObject>("onstarttarget", null); } set { Set("onstarttarget", value); } }
	public override GameObject oncompletetarget { get { return Get<GameObject>("oncompletetarget", null); } set { Set("oncompletetarget", value); } }
	public override GameObject onupdatetarget { get { return Get<GameObject>("onupdatetarget", null); } set { Set("onupdatetarget", value); } }
	public override AudioClip audioclip { get { return Get<AudioClip>("audioclip", null); } set { Set("audioclip", value); } }
	/// <summary>
	/// includechildren and movetopath fall back to true; the other bools fall back to false.
	/// </summary>
	public override bool includechildren { get { return Get("includechildren", true); } set { Set("includechildren", value); } }
	public override bool orienttopath { get { return Get("orienttopath", false); } set { Set("orienttopath", value); } }
	public override bool islocal { get { return Get("islocal", false); } set { Set("islocal", value); } }
	public override bool ignoretimescale { get { return Get("ignoretimescale", false); } set { Set("ignoretimescale", value); } }
	public override bool movetopath { get { return Get("movetopath", true); } set { Set("movetopath", value); } }
	public override AudioSource audiosource { get { return Get<AudioSource>("audiosource", null); } set { Set("audiosource", value); } }
	public override TweenArgs.LoopType looptype { get { return Get("looptype", TweenArgs.LoopType.none); } set { Set("looptype", value); } }
	/// <summary>
	/// The untyped arguments have no fallback, so an unset one reads as null.
	/// </summary>
	public override object from { get { return Get("from"); } set { Set("from", value); } }
	public override object to { get { return Get("to"); } set { Set("to", value); } }
	public override object rotation { get { return Get("rotation"); } set { Set("rotation", value); } }
	public override object onupdateparams { get { return Get("onupdateparams"); } set { Set("onupdateparams", value); } }
	public override object path { get { return Get("path"); } set { Set("path", value); } }
	public override TweenArgs.EaseType easetype { get { return Get("easetype", TweenArgs.EaseType.linear); } set { Set("easetype", value); } }
	public override object scale { get { return Get("scale"); } set { Set("scale", value); } }
	public override object onstartparams { get { return Get("onstartparams"); } set { Set("onstartparams", value); } }
	public override Space space { get { return Get("space", Space.Self); } set { Set("space", value); } }
	public override object looktarget { get { return Get("looktarget"); } set { Set("looktarget", value); } }
	public override object oncompleteparams { get { return Get("oncompleteparams"); } set { Set("oncompleteparams", value); } }
	public override TweenArgs.NamedValueColor namedcolorvalue { get { return Get("namedcolorvalue", TweenArgs.NamedValueColor._Color); } set { Set("namedcolorvalue", value); } }
	public override object amount { get { return Get("amount"); } set { Set("amount", value); } }
	public override object position { get { return Get("position"); } set { Set("position", value); } }
}
