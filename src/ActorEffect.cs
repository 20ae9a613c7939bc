#pragma warning disable 1591

using UnityEngine;

/// <summary>
/// Base for timed effects on an actor; a time limit of zero or below means the effect never ends by
/// timer.
/// </summary>
[System.Serializable]
public abstract class ActorEffect
{
	[System.Serializable]
	public struct ActorEffectData
	{
		public float timeRemaining;
		public float initialTime;
		public InventoryItem.InventoryItemType type;
	}
	
	/// <summary>
	/// The default of -1 makes the effect last until End is called.
	/// </summary>
	public ActorEffect( float TimeLimit = -1 )
	{
		timeRemaining = TimeLimit;
		initialTime = TimeLimit;
	}
	
	[SerializeField]protected float timeRemaining;
	public float TimeRemaining
	{
		get { return timeRemaining; }
		set { timeRemaining = value; }
	}
	
	[SerializeField]protected float initialTime;
	public float InitialTime
	{
		get { return initialTime; }
		set { initialTime = value; }
	}
	
	public bool Attached { get; private set; }
	
	public InventoryItem.InventoryItemType InventoryType { get; protected set; }
	
	/// <summary>
	/// A fresh snapshot struct each call, so editing the result does not change the effect.
	/// </summary>
	public ActorEffectData EffectData
	{
		get
		{
			return new ActorEffectData()
			{
				timeRemaining = this.timeRemaining,
				initialTime = this.initialTime,
				type = this.InventoryType
			};
		}
	}
	
	protected bool EffectEnded;
	
	/// <summary>
	/// Counts down only while time is positive, so a -1 effect never expires here. Returns true
	/// once ended, including after End was called.
	/// </summary>
	public virtual bool Update( ActorController ctrl )
	{
		if ( timeRemaining > 0 )
		{
			timeRemaining -= Time.deltaTime;
			// A step can overshoot below zero, for example 0.01 remaining minus a 0.016 frame
			// gives -0.006, which still ends the effect.
			if ( timeRemaining <= 0 )
			{
				EffectEnded = true;
			}
		}
		return EffectEnded;
	}
	
	/// <summary>
	/// Hook for outgoing damage; the returned value replaces the damage, so effects can scale or
	/// cancel it.
	/// </summary>
	public virtual float DealDamage( ActorController ctrl, float Damage, DamageType damageType, GameObject target )
	{
		return Damage;
	}
	
	public virtual float TakeDamage( ActorController ctrl, float Damage, DamageType damageType, GameObject source )
	{
		return Damage;
	}
	
	/// <summary>
	/// Clears any earlier end flag so a reattached effect runs again.
	/// </summary>
	public virtual bool AttachEffect( ActorController ctrl )
	{
		EffectEnded = false;
		Attached = true;
		return true;
	}
	
	public virtual void DetachEffect( ActorController ctrl )
	{
		Attached = false;
	}
	
	public virtual void End()
	{
		EffectEnded = true;
	}
	
	public virtual int GetActorModWeightModifier()
	{
		return 0;
	}
}
#pragma warning restore 1591
