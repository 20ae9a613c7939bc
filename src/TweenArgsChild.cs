/*
 * Makes a TweenArgs that keeps no tween values of its own and instead passes every overridden
 * property through to a TweenArgsParent held in a single field. Reads return the parent's current
 * value and writes change the parent, so several children built on the same parent all share one
 * set of values. When the parent reference is null, each getter returns a fixed fallback chosen
 * per property and each setter quietly discards the value. Cloning creates another child bound to
 * the same parent and does not copy any values.
 */
using UnityEngine;

/// <summary>
/// In case this class isn't obviously enough of a TweenDataClass, TweenDataClasses
/// standardize access to iTween calls, enhancing intellisense and guarding against
/// unintended errors.
/// 
/// This class will pull all of it's data from it's parent.
/// </summary>

public class TweenArgsChild : TweenArgs
{
    /// <summary>
    /// The only state the child holds. It is assigned once by the public constructor and may be
    /// null, in which case every property below falls back to its own fixed value instead of
    /// throwing.
    /// </summary>
    TweenArgsParent parent;

	/// <summary>
	/// Stops outside code from creating a child without supplying a parent. Nothing in this class
	/// calls it.
	/// </summary>
	private TweenArgsChild () {}

    /// <summary>
    /// The parent is not checked for null here. Passing null gives a child whose getters always
    /// return fallbacks and whose setters never store anything.
    /// </summary>
    public TweenArgsChild(TweenArgsParent parent)
	{
        this.parent = parent;
	}

	/// <summary>
	/// The new child points at the same parent object, so the clone is not independent. For
	/// example, setting time to 2 through the clone makes time read 2 from this child and from the
	/// parent too.
	/// </summary>
	public override TweenArgs Clone()
	{
        return new TweenArgsChild(this.parent);
	}

    /// <summary>
    /// With no parent, color reads as Color.magenta, which is (1, 0, 1, 1), rather than a default
    /// Color.
    /// </summary>
    public override Color color  { get { return this.parent != null ? this.parent.color : Color.magenta; } set { if (this.parent != null) { this.parent.color = value; } } }
    /// <summary>
    /// The string properties from oncomplete through method fall back to null. A set made while
    /// there is no parent is dropped, so reading the property afterwards still returns null.
    /// </summary>
    public override string oncomplete  { get { return this.parent != null ? this.parent.oncomplete : null; } set { if (this.parent != null) { this.parent.oncomplete = value; } } }
    public override string onupdate  { get { return this.parent != null ? this.parent.onupdate : null; } set { if (this.parent != null) { this.parent.onupdate = value; } } }
    public override string type  { get { return this.parent != null ? this.parent.type : null; } set { if (this.parent != null) { this.parent.type = value; } } }
    public override string name  { get { return this.parent != null ? this.parent.name : null; } set { if (this.parent != null) { this.parent.name = value; } } }
    public override string axis  { get { return this.parent != null ? this.parent.axis : null; } set { if (this.parent != null) { this.parent.axis = value; } } }
    public override string onstart  { get { return this.parent != null ? this.parent.onstart : null; } set { if (this.parent != null) { this.parent.onstart = value; } } }
    public override string method  { get { return this.parent != null ? this.parent.method : null; } set { if (this.parent != null) { this.parent.method = value; } } }
    /// <summary>
    /// The float properties from pitch through y fall back to 0. Reading one cannot tell a missing
    /// parent apart from a parent whose value really is 0.
    /// </summary>
    public override float pitch  { get { return this.parent != null ? this.parent.pitch : 0; } set { if (this.parent != null) { this.parent.pitch = value; } } }
    public override float speed  { get { return this.parent != null ? this.parent.speed : 0; } set { if (this.parent != null) { this.parent.speed = value; } } }
    public override float volume  { get { return this.parent != null ? this.parent.volume : 0; } set { if (this.parent != null) { this.parent.volume = value; } } }
    public override float b  { get { return this.parent != null ? this.parent.b : 0; } set { if (this.parent != null) { this.parent.b = value; } } }
    public override float r  { get { return this.parent != null ? this.parent.r : 0; } set { if (this.parent != null) { this.parent.r = value; } } }
    public override float x  { get { return this.parent != null ? this.parent.x : 0; } set { if (this.parent != null) { this.parent.x = value; } } }
    public override float z  { get { return this.parent != null ? this.parent.z : 0; } set { if (this.parent != null) { this.parent.z = value; } } }
    public override float delay  { get { return this.parent != null ? this.parent.delay : 0; } set { if (this.parent != null) { this.parent.delay = value; } } }
    public override float looktime  { get { return this.parent != null ? this.parent.looktime : 0; } set { if (this.parent != null) { this.parent.looktime = value; } } }
    public override float alpha  { get { return this.parent != null ? this.parent.alpha : 0; } set { if (this.parent != null) { this.parent.alpha = value; } } }
    public override float a  { get { return this.parent != null ? this.parent.a : 0; } set { if (this.parent != null) { this.parent.a = value; } } }
    public override float g  { get { return this.parent != null ? this.parent.g : 0; } set { if (this.parent != null) { this.parent.g = value; } } }
    public override float lookahead  { get { return this.parent != null ? this.parent.lookahead : 0; } set { if (this.parent != null) { this.parent.lookahead = value; } } }
    public override float time  { get { return this.parent != null ? this.parent.time : 0; } set { if (this.parent != null) { this.parent.time = value; } } }
    public override float y  { get { return this.parent != null ? this.parent.y : 0; } set { if (this.parent != null) { this.parent.y = value; } } }
    /// <summary>
    /// Without a parent, up falls back to Vector3.zero, and the GameObject, AudioClip and
    /// AudioSource references that follow fall back to null.
    /// </summary>
    public override Vector3 up  { get { return this.parent != null ? this.parent.up : Vector3.zero; } set { if (this.parent != null) { this.parent.up = value; } } }
    public override GameObject onstarttarget  { get { return this.parent != null ? this.parent.onstarttarget : null; } set { if (this.parent != null) { this.parent.onstarttarget = value; } } }
    public override GameObject oncompletetarget  { get { return this.parent != null ? this.parent.oncompletetarget : null; } set { if (this.parent != null) { this.parent.oncompletetarget = value; } } }
    public override GameObject onupdatetarget  { get { return this.parent != null ? this.parent.onupdatetarget : null; } set { if (this.parent != null) { this.parent.onupdatetarget = value; } } }
    public override AudioClip audioclip  { get { return this.parent != null ? this.parent.audioclip : null; } set { if (this.parent != null) { this.parent.audioclip = value; } } }
    /// <summary>
    /// Unlike most of the bools, includechildren falls back to true when there is no parent.
    /// orienttopath, islocal and ignoretimescale fall back to false.
    /// </summary>
    public override bool includechildren  { get { return this.parent != null ? this.parent.includechildren : true; } set { if (this.parent != null) { this.parent.includechildren = value; } } }
    public override bool orienttopath  { get { return this.parent != null ? this.parent.orienttopath : false; } set { if (this.parent != null) { this.parent.orienttopath = value; } } }
    public override bool islocal  { get { return this.parent != null ? this.parent.islocal : false; } set { if (this.parent != null) { this.parent.islocal = value; } } }
    public override bool ignoretimescale  { get { return this.parent != null ? this.parent.ignoretimescale : false; } set { if (this.parent != null) { this.parent.ignoretimescale = value; } } }
    /// <summary>
    /// movetopath is the other bool whose fallback is true rather than false.
    /// </summary>
    public override bool movetopath  { get { return this.parent != null ? this.parent.movetopath : true; } set { if (this.parent != null) { this.parent.movetopath = value; } } }
    public override AudioSource audiosource  { get { return this.parent != null ? this.parent.audiosource : null; } set { if (this.parent != null) { this.parent.audiosource = value; } } }
    /// <summary>
    /// The enum fallbacks are named explicitly: LoopType.none here, EaseType.linear for easetype,
    /// and NamedValueColor._Color for namedcolorvalue.
    /// </summary>
    public override TweenArgs.LoopType looptype  { get { return this.parent != null ? this.parent.looptype : TweenArgs.LoopType.none; } set { if (this.parent != null) { this.parent.looptype = value; } } }
    /// <summary>
    /// The object-typed properties (from, to, rotation, path, scale, looktarget, amount, position
    /// and the callback params) hand back whatever object the parent holds and fall back to null.
    /// No type checking or conversion happens in this class.
    /// </summary>
    public override object from  { get { return this.parent != null ? this.parent.from : null; } set { if (this.parent != null) { this.parent.from = value; } } }
    public override object to  { get { return this.parent != null ? this.parent.to : null; } set { if (this.parent != null) { this.parent.to = value; } } }
    public override object rotation  { get { return this.parent != null ? this.parent.rotation : null; } set { if (this.parent != null) { this.parent.rotation = value; } } }
    public override object onupdateparams  { get { return this.parent != null ? this.parent.onupdateparams : null; } set { if (this.parent != null) { this.parent.onupdateparams = value; } } }
    public override object path  { get { return this.parent != null ? this.parent.path : null; } set { if (this.parent != null) { this.parent.path = value; } } }
    public override TweenArgs.EaseType easetype  { get { return this.parent != null ? this.parent.easetype : TweenArgs.EaseType.linear; } set { if (this.parent != null) { this.parent.easetype = value; } } }
    public override object scale  { get { return this.parent != null ? this.parent.scale : null; } set { if (this.parent != null) { this.parent.scale = value; } } }
    public override object onstartparams  { get { return this.parent != null ? this.parent.onstartparams : null; } set { if (this.parent != null) { this.parent.onstartparams = value; } } }
    /// <summary>
    /// space falls back to UnityEngine's Space.Self when there is no parent.
    /// </summary>
    public override Space space  { get { return this.parent != null ? this.parent.space : Space.Self; } set { if (this.parent != null) { this.parent.space = value; } } }
    public override object looktarget  { get { return this.parent != null ? this.parent.looktarget : null; } set { if (this.parent != null) { this.parent.looktarget = value; } } }
    public override object oncompleteparams  { get { return this.parent != null ? this.parent.oncompleteparams : null; } set { if (this.parent != null) { this.parent.oncompleteparams = value; } } }
    public override TweenArgs.NamedValueColor namedcolorvalue  { get { return this.parent != null ? this.parent.namedcolorvalue : TweenArgs.NamedValueColor._Color; } set { if (this.parent != null) { this.parent.namedcolorvalue = value; } } }
    public override object amount  { get { return this.parent != null ? this.parent.amount : null; } set { if (this.parent != null) { this.parent.amount = value; } } }
    /// <summary>
    /// Only the properties overridden in this class are passed through. Any other TweenArgs member
    /// is left to the base class behaviour and does not reach the parent by way of this class.
    /// </summary>
    public override object position  { get { return this.parent != null ? this.parent.position : null; } set { if (this.parent != null) { this.parent.position = value; } } }
}
