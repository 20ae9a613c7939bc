using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Syberio/Triggers/Trigger")]
public class BsTrigger : BsItemStateController
{
	/// <summary>
	/// Bit flags. The mask test in OnTriggerEnter relies on each value below being a single bit or
	/// a union of them.
	/// </summary>
	[Flags]
	public enum TriggerMask
	{
		Player = 1 << 0,
		Enemies = 1 << 1,
		Other = 1 << 2,
		
		PlayerAndEnemies = Player | Enemies,
		
		All = Player | Enemies | Other
	}
	
	public bool triggerOnce;
	public bool isCheckpoint;
	public bool resetNextScene;
	
	private bool actorInTrigger = false;

	
	/// The time this trigger is going to wait until firing!
	public float delay = 0;

	public TriggerMask triggerMask = TriggerMask.Player;
	
	[SerializeField]
	private TriggerState triggerState = TriggerState.Enabled;
	
	private BsTriggerBehavior[] behaviors;
	
	public TriggerState TriggerState
	{
		get
		{
			return this.triggerState;
		}
		// Keeps the component's enabled flag in step with the state, so Update stops polling while
		// the trigger is disabled.
		set
		{
			if(value == TriggerState.Enabled)
			{
				if(!enabled)
					enabled = true;
			}
			else
			{
				if(enabled)
					enabled = false;
			}
			this.triggerState = value;
		}
	}
	
	private void Start()
	{
        // Behaviours are gathered once, so behaviours added after Start are never fired.
        behaviors = GetComponents<BsTriggerBehavior>();
		
		// Reapplies the serialized state through the setter so enabled matches it from the first
		// frame.
		this.TriggerState = this.triggerState;
		
        GameObject theRenderer = gameObject;
        // The volume is invisible in play. Only its collider matters.
        foreach (Renderer renderComponent in theRenderer.GetComponents<Renderer>())
        {
            renderComponent.enabled = false;
        }
		// Until this is set, Trigger refuses to fire and leaves triedToTrigger set, so Update
		// retries.
		hasStarted = true;
	}

    bool hasStarted = false;
    bool triedToTrigger = false;

	private void Update()
	{
        //It seemed like Bs_Trigger functions could be called before BS_scenecontroller and bsplayerstats were fully initialized, which caused reference errors
        //and weird functionality. now that's fixed.
        if (triedToTrigger)
        {
            Trigger();
        }
	}

	public bool Trigger(bool ignoreInputDisabled = false)
	{
        // Scene controller and player stats must both exist and be initialized. Otherwise the
        // attempt is deferred to Update.
        if (!SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists || !SyberioExplicitSingletonComponent<BsSceneController>.Instance.Initialized || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Initialized)
        {
            triedToTrigger = true;
           return false;
        }

        // BsChapters.Count means no chapter restriction for onlyInChapter and notInChapter.
        if(this.TriggerState == TriggerState.Disabled
           || ((this.onlyInChapter != BsChapters.Count) && (this.onlyInChapter != SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter))
           || ( (this.notInChapter != BsChapters.Count) && (this.notInChapter == SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter)) )
           return false;
	
		// With a delay, this returns true at once and each call starts a coroutine. A trigger-once
		// trigger fires from the first only; the later ones find it disabled.
		if (delay > 0.0F)
		{
            triedToTrigger = false;
			StartCoroutine(DelayedFire(delay));
		}
		else
		{
            triedToTrigger = true;
			// A paused game, disabled input (unless ignored) or a missing Start keeps the attempt
			// pending for Update to retry.
			if(SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused || !PlayerController.Instance.InputEnabled && !ignoreInputDisabled || !hasStarted)
				return false;	

			FireBehaviours();
            triedToTrigger = false;
		}
		
		return true;
	}

    IEnumerator DelayedFire(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);

        // After the delay, waits out any pause or disabled input. It does not honour
        // ignoreInputDisabled.
        while (SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused || !PlayerController.Instance.InputEnabled)
        {
            yield return new WaitForEndOfFrame();
        }

        // A trigger-once trigger already fired by an earlier delayed call is disabled by now.
        if (triggerOnce && this.TriggerState == TriggerState.Disabled)
            yield break;

        FireBehaviours();
    }

    void FireBehaviours()
	{
		int behaviorCount = behaviors.Length;

		// Disabled before the behaviours run, so one that calls Trigger again is rejected.
		if( triggerOnce )
		{
			this.TriggerState = TriggerState.Disabled;
			serializableItemSettings.isActive = false;
		}
		
		// The checkpoint is queued before the behaviours run.
		if(isCheckpoint && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.QueueCheckpoint();
		}

		for(int i = 0; i < behaviorCount; ++i)
		{
			behaviors[i].OnTriggerActivated();
		}
		
		if(SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.DequeueTrigger(this);
		}
	}
	
	protected void OnTriggerEnter(Collider other)
	{
		//quit the function if there's an actor in the trigger
		if (actorInTrigger)
		{
			return;
		}

		// Check the masks to see if we do not want to trigger this gameobject.
		bool trigger = true;
		
		// Early out if we enable all
		if (triggerMask == TriggerMask.All) 
		{
			trigger = true;
		}
		else
		{
			if((triggerMask & TriggerMask.Player) == TriggerMask.Player)
			{
				trigger = PlayerController.InstanceExists && other == PlayerController.Instance.collider;
			}
			
			// Each matching flag overwrites the result, so with several flags the last check wins.
			// For Player and Enemies, the enemy test decides.
			if((triggerMask & TriggerMask.Enemies) == TriggerMask.Enemies)
			{
				trigger = other.GetComponentInChildren<ActorController>() != null;
			}
		
			if((triggerMask & TriggerMask.Other) == TriggerMask.Other)
			{
				trigger = other.GetComponentInChildren<ActorController>() == null;
			}
		}
		
		if(trigger)
		{
			// Stays blocked against re-entry only if the trigger actually fired or started its
			// delay.
			actorInTrigger = Trigger();
		}
	}
	
	protected void OnTriggerExit(Collider other)
	{
		// Any collider leaving clears the block, even one that never set it.
		actorInTrigger = false;
	}

	public void Activate()
	{
		
	}
	
	public void ResetForRetry()
	{
        triedToTrigger = false;
		actorInTrigger = false;

        // Turning the object off and on again lets actors already inside register anew after a
        // retry.
        if (this.gameObject.active)
        {
            this.gameObject.active = false;
            this.gameObject.active = true;
        }
	}
	
	public override void SetActive(bool active, bool forceSet)
	{
		
		base.SetActive(active, forceSet);

        this.TriggerState = active ? TriggerState.Enabled : TriggerState.Disabled;
	}
}
