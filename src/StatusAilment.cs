#pragma warning disable 1591

using UnityEngine;

public class StatusAilment : ActorEffect
{
	/// <summary>
	/// Ailments have no time limit unless TimeRemaining is set after construction.
	/// </summary>
	public StatusAilment() : base(-1)
	{
	}
	
	public ActorController Source { get; set; }
}
#pragma warning restore 1591
