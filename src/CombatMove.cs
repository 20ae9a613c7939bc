using UnityEngine;
using System.Collections.Generic;

/*
Container for movement and animation for a combat move of a character.
*/

public class CombatMove
{
	/// <summary>
	/// Pairs an action with its window in move time, in seconds from move start.
	/// </summary>
	protected class CombatMoveActionTime {
		public	CombatMoveAction	action;		// Action 
		public		float			startOffset;// Time action starts at
		public		float			endOffset;	// Time action ends at
		
		public CombatMoveActionTime(CombatMoveAction newAction,float startTime,float endTime) {
			action = newAction;
			startOffset = startTime;
			
			// Default to using start time as the end time, which should be less than the value that
			// the combat moves will set it to, unless the action actually is instantaneous, in which case
			// it should end immidiately anyway
			if(endTime > 0.00001f)
				endOffset = endTime;
			else
				endOffset = startTime;
		}		
	}

	// Properties
	// Name of move. This should be unique for each move in move list.
	public string moveName;
	public float frameTime;
	
	// Flag to queue combo in between start and end blocking
	public bool canAttackCancel;
	
	// Flag to allow damaging to cancel this move. Defaults to true
	public bool canDamageCancel;
	
	// Flag to allow walking to cancel this move
	public bool canWalkCancel;
	
	// Flag to allow dodging to cancel this move
	public bool canDodgeCancel;
	
	// Flag to allow blocking to cancel this move
	public bool canBlockCancel;
	
	// Used by AI Behavior to check that this attack is done
	public bool isFinished;
	
	// Contain actions to run
	protected List<CombatMoveActionTime> actionTimes = new List<CombatMoveActionTime>();
	
	// Time that the move has progressed so far
	private float elapsed = 0;
	
	// List of moves that can be combo'ed from this move
	protected	List<string>	comboCancels = new List<string>();
	
	// Constructors
	public CombatMove(string newName, float frameDuration = 0.04f) {
		moveName = newName;
		frameTime = frameDuration;
	}
		
	// Callback for when CMA is added to move
	public virtual bool AddAction(int startFrame, CombatMoveAction action)
	{
		if(action == null) 
			return false;
		// Null actions are rejected so the scheduling loops never see a null action.
		actionTimes.Add(new CombatMoveActionTime(action,startFrame * frameTime,0));
		
		// Callback for CMA resolving frame times
		action.OnAdd(this);
		
		return true;
	}
	
	public virtual bool AddAction(float startTime, CombatMoveAction action) {
		if(action == null) 
			return false;
		actionTimes.Add(new CombatMoveActionTime(action,startTime,0));	
		
		// Callback for CMA resolving frame times
		action.OnAdd(this);		
		
		return true;		
	}
			
	// Clear out all the actions in this move, and reset it
	public void ClearActions() {
		actionTimes.Clear();
	}
		
	// Start combat move. Returns true if the move has started. Returns false on failure.
	public virtual bool Start(ActorController ctrl) {		
		
		canAttackCancel = false;
		canDamageCancel = true;
		canWalkCancel = false;
		canDodgeCancel = false;
		canBlockCancel = false;
		
		isFinished = false;
		
		elapsed = 0.0f;
	
		comboCancels.Clear();		
		
		for(int i=0;i<actionTimes.Count;i++) {
			// Actions are reset before OnMoveStarted so their started and finished state is clear
			// for this run.
			actionTimes[i].action.Reset();
			actionTimes[i].action.OnMoveStarted(ctrl);
		}
		return true;
	}

	// Ends a started action.
	public virtual void End(ActorController ctrl, bool naturalEnd) {
		// Only actions that started and have not finished get End, but every action receives
		// OnMoveEnded.
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
			if(actionCtrl.action.isStarted && !actionCtrl.action.isFinished)
				actionCtrl.action.End(ctrl,naturalEnd);
			actionCtrl.action.OnMoveEnded(ctrl,naturalEnd);
		}
	}
	
	// For a move that has been started, increment the time it has progressed by the delta time,
	// and start, update and end its actions. Returns true if the move is complete.
	public virtual bool Update(ActorController ctrl) {				
		bool isDone = true;
				
		// Update elapsed time
		elapsed += Time.deltaTime;
		        
        float elpasedActionTime = 0;
        float curActionLength = 0;
        
        // Start actions queued to start
        foreach(CombatMoveActionTime actionCtrl in actionTimes) {
        	if(!actionCtrl.action.isStarted) {
        		// Start action if it's standard start time offset has been passed
	        	if(elapsed >= actionCtrl.startOffset) {
	        		// Update action end time using return value from start ... which is generally the animation length or transform move length       			
	        		actionCtrl.endOffset = actionCtrl.startOffset + actionCtrl.action.Start(ctrl);
	        	} else if(actionCtrl.action.isBlocking) {
	        		isDone = false;
	        	}
        	}
        }
        
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
			if(actionCtrl.action.isStarted && !actionCtrl.action.isFinished) {
				curActionLength = actionCtrl.endOffset - actionCtrl.startOffset;
				
				// If action has length, normalize the elapsed time for this clip
				if(curActionLength > 0.00001f) 
					elpasedActionTime = Mathf.Clamp((elapsed - actionCtrl.startOffset) / curActionLength,0.0f,1.0f);
				else
					elpasedActionTime = 1.0f;
				
				// Update and end if it's also finished
				if(actionCtrl.action.Update(ctrl,elpasedActionTime) && elapsed >= (actionCtrl.endOffset - 0.00001f)) {
					actionCtrl.action.End(ctrl,true);
				} else if(actionCtrl.action.isBlocking) {
					isDone = false;
				}
			}
		}
		
		isFinished = isDone;
		
		return isDone;
	}
	
	// Add a move to this one so that it can combo after the current move
	virtual public void AddCombo(string combo)
	{
		// The check keeps combo names unique in the list.
		if(!CanComboTo(combo))
			comboCancels.Add(combo);		
	}
	
	// Remove a move from the combo to list
	virtual public void RemoveCombo(string combo)
	{
		int index = comboCancels.IndexOf(combo);
		if(index != -1)
			comboCancels.RemoveAt(index);
	}
	
	// Check for 'virtual' combo to state where an animation can't viable part combo into animation state yet, but will be able
	// too before the attack stops blocking other moves from starting
	virtual public bool CanComboUpcoming(string combo)
	{
		if(CanComboTo(combo))
			return true;
		
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
			// Looks for a CMAAddCombo for this name that has not yet reached its start time.
			if(!(actionCtrl.action is CMAAddCombo) || ((CMAAddCombo)actionCtrl.action).GetComboName() != combo)
				continue;
			
			if(actionCtrl.startOffset > elapsed)
				return true;
		}
		
		return false;
	}
	
	// Whether this move can combo to the specified move at this time
	virtual public bool CanComboTo(string combo)
	{
		if(comboCancels.IndexOf(combo) == -1)
			return false;
		return true;
	}

	public virtual void UpdateMoveUnlockTimes(ActorController ctrl)
	{
		string			comboStr;
		float			timeVal		= 0.0f;
		// Time.time at which this move started, giving absolute unlock times.
		float			curTime		= Time.time - elapsed;
		
		// Clear any combos previously unlocked
		foreach(string combo in comboCancels)
		{
			// Combos already available get unlock time 0 only if no entry exists; existing entries
			// stay untouched.
			if(!ctrl.moveUnlockTime.TryGetValue(combo, out timeVal))
				ctrl.moveUnlockTime[combo] = 0.0f;
		}
		
		// Update any combos restricted by add combo action
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
		if(actionCtrl.action is CMAAddCombo) {
			comboStr = ((CMAAddCombo)actionCtrl.action).GetComboName();
			// Combos already unlocked are skipped, since they need no future unlock time.
			if(comboStr == null || comboCancels.Contains(comboStr))
				continue;
			
			// Unlock time is move start plus the action's offset; Max keeps the latest of
			// competing restrictions.
			float comboTime = curTime + actionCtrl.startOffset;
			
			if(ctrl.moveUnlockTime.TryGetValue(comboStr, out timeVal))
				ctrl.moveUnlockTime[comboStr] = Mathf.Max(timeVal,comboTime);
			else
				ctrl.moveUnlockTime[comboStr] = comboTime;
		}
		}
	}
	
	// Return the time that this move last until the next attack damage, or -1 if damage is not dealt (such as the last part of a 
	// combo)
	public virtual float GetTimeUntilDamage()
	{
		float			timeUntilDamage	= -1.0f;
		
		// Default values		
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
			// Ignore past actions
			if(actionCtrl.startOffset < elapsed)
				continue;
				
			if(!(actionCtrl.action is CMADamage))
				continue;
			
			// Update previous info
			float time = actionCtrl.startOffset - elapsed;
			
			if(time < timeUntilDamage || timeUntilDamage < 0)
				timeUntilDamage = time;
		}
		
		return timeUntilDamage;
	}
	
	// Return time until this move can be cancelled for attacking
	public virtual float GetNextAttackCancelTime(ActorController ctrl)
	{
		// Two answers: the earliest explicit attack-cancel point, or the latest time blocking
		// lasts without one.
		float			timeUntilCancelable	= float.MaxValue;
		bool			setForwardCancel	= false;
		float			defaultTime			= 0.0f;
				
		foreach(CombatMoveActionTime actionCtrl in actionTimes) {
			if(!actionCtrl.action.isBlocking)
				continue;
			
			// Animation length only feeds the fallback while no explicit cancel point is known;
			// order in the list matters.
			if(!setForwardCancel && actionCtrl.action is CMAAnim) {
				CMAAnim		anim		= ((CMAAnim)actionCtrl.action);
				float		timeLeft	= anim.GetTimeRemaining(ctrl);
				if(timeLeft > defaultTime)
					defaultTime = timeLeft;
				continue;
			} 
			
			// Actions that already ended are ignored.
			if(actionCtrl.endOffset < elapsed)
				continue;
			
			if(actionCtrl.action is CMASetAttackCancel) {
				CMASetAttackCancel	cancel	= ((CMASetAttackCancel)actionCtrl.action);
				float				time	= actionCtrl.startOffset - elapsed;
			
				// An action that grants attack cancelling gives an explicit cancel point; later
				// ones lower it, and the fallback then stops growing.
				if(cancel.cancel) {
					if(time < timeUntilCancelable) {
						timeUntilCancelable = time;
						setForwardCancel = true;
					}
				} else if(!setForwardCancel && time > defaultTime)
					defaultTime = time;
			} else if(actionCtrl.action is CMAAdjustCancels) {				
				CMAAdjustCancels	cancel	= ((CMAAdjustCancels)actionCtrl.action);
				float				time	= actionCtrl.startOffset - elapsed;
			
				if(cancel.atkCancel == CMAAdjustCancels.FlagChange.TRUE) {
					if(time < timeUntilCancelable) {
						timeUntilCancelable = time;
						setForwardCancel = true;
					}
				} else if(!setForwardCancel && time > defaultTime)
					defaultTime = time;
			} else if(!setForwardCancel) {	// Tag blocking as terminating at the action for this length
				float	time	= actionCtrl.endOffset - elapsed;
				
				if(time > defaultTime)
					defaultTime = time;
			}
		}
		
		// Returns the earliest cancel point if any, else the longest remaining blocking time, 0
		// when nothing blocks.
		return setForwardCancel ? timeUntilCancelable : defaultTime;
	}		

}
