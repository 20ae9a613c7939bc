/// <summary>
/// State of a BsTrigger. Only Disabled refuses to fire; Enabled also keeps the trigger's component
/// enabled (polling), Active is armed without it.
/// </summary>
public enum TriggerState
{
	Enabled = 0,
	Disabled,
	Active,
}
