using UnityEngine;
using System.Collections;

/*
Container class for a list of CombatMove objects.
*/

public class CombatMoveList
{
	
	// The current move being played, or null if none
	public CombatMove curMove = null;
	
	// Hashtable of CombatMove objects
	public Hashtable	moves	= new Hashtable();
	
	// Move was cancel to start a new one
	private bool		moveCancelled	= false;
	
	// Clears out and resets the move list to blank
	virtual public void ClearMoves() {
		moves.Clear();
	}
	
	// Adds a CombatMove object to this list, replacing any move with the same name.
	virtual public void AddMove(CombatMove move) {
		// Replaces an existing move with the same name instead of throwing on a duplicate key.
		if(moves.ContainsKey(move.moveName))
			moves.Remove(move.moveName);
		moves.Add(move.moveName,move);
	}
	
	// Returns true if the move list contains a move with the specified name.
	virtual public bool HasMove(string moveName) {
		return moves.ContainsKey(moveName);
	}
	
	// Get a specific move by name
	virtual public CombatMove GetMove(string moveName) {
		if(! moves.ContainsKey(moveName)) {
			return null;
		}
		return (CombatMove) moves[moveName];
	}
			
	// Check whether or not the current move can combo to a new move. Only returns true if the curMove is set.
	virtual public bool CanComboTo(string nextMove) {
		return curMove != null && curMove.CanComboTo(nextMove);
	}
	
	// Same as 'CanComboTo' but checks whether the move 'could' combo into it
	virtual public bool CanComboUpcoming(string nextMove) {
		 return curMove != null && curMove.CanComboUpcoming(nextMove);
	}
	
	// Start the named move, ending the current move. If the move is not found, or it can't be started, the current move
	// is cleared and false is returned. 
	virtual public bool StartMove(ActorController ctrl, string moveName) {
		// Checked before ending the current move, while its combo list is still filled.
		bool		combo		= CanComboTo(moveName);
		
		if(curMove != null)
			curMove.End(ctrl,false);
		
		// Ensure this move exists
		if(! moves.ContainsKey(moveName)) {
			curMove = null;
			return false;
		}
		
		// Start the new move and return false immediately if it fails
		curMove = (CombatMove)	moves[moveName];
		if(curMove.Start(ctrl)) {
			// A transition counts as a combo if it was listed as a combo or the previous move was
			// cancelled.
			ctrl.OnMoveTransition(curMove.moveName,combo || moveCancelled);
			moveCancelled = false;
			return true;
		}
		
		curMove = null;
		moveCancelled = false;
		return false;
	}
	
	// Update the current move. Returns true if the current move has completed. 
	virtual public bool UpdateMove(ActorController ctrl) {
		if(curMove == null)
			return true;

		// Check for completion and cancelability
		bool done = curMove.Update(ctrl);
		
		bool cancel = CanCancelMove(ctrl);
		// Continues until the move completes or a cancel condition holds.
		if(!done && !cancel)
			return false;
		
		// Move has completed - End it off		
		curMove.End(ctrl,done);
		
		// Remembered so the next StartMove reports its transition as a combo.
		moveCancelled = cancel;
		curMove = null;
		
		return true;	
	}
	
	// Ends the current move
	virtual public void EndMove(ActorController ctrl) {
		if(curMove != null)
			curMove.End(ctrl,false);
		curMove = null;
	}
	
	virtual protected bool CanCancelMove(ActorController ctrl) {
		// Check if QTE disables move cancelation
		if(SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists && !SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.CanPlayerCancelMoves)
			return false;
		
		bool		val	= false;
		
		// Check for attack and movements cancels
		if(curMove.canAttackCancel && ctrl.wantsToAttack ||
			(curMove.canWalkCancel && (ctrl.wantsToMove || ctrl.wantsToChangeTarget)) ||
			(curMove.canDodgeCancel && ctrl.wantsToDive))
		{		
			val = true;
		}
		
		// Check for Block cancel
		if(curMove.canBlockCancel && ctrl.wantsToBlock) {
			val = true;
		}
		
		// Check for damage cancel
		if(curMove.canDamageCancel && ctrl.canTakeDamage && ctrl.minDamageReactLevel <= ctrl.lastDamageLevel && !ctrl.IsBlocking) {
			// Damage cancels only for a damage event not yet reacted to, within the reaction
			// timeout, and only when not attacking or interrupts are allowed.
			if(!ctrl.isAttacking || ctrl.allowDamageInterrupt)
				if(ctrl.lastDamageReactIndex != ctrl.lastDamageIndex && Time.time - ctrl.lastDamageTime < ctrl.damageReactionTimeout && Time.time > ctrl.damageReactionTimeout)
					val = ctrl.OnMoveDamageCancel(curMove);
		}
		
		// If an attack cancel is due, reset the default forced cancel time (-1 if canceled)
		if(val && ctrl.isAttacking)	{
			// Cancelling an attack pushes out the unlock time so a new attack cannot begin before
			// this move would have allowed it.
			float cancelTime	= curMove.GetNextAttackCancelTime(ctrl);
			if(cancelTime > 0) 
				 ctrl.attackUnlockTime = Mathf.Max(ctrl.attackUnlockTime,Time.time + cancelTime);
			// Update combo restrictions
			curMove.UpdateMoveUnlockTimes(ctrl);
		}
		
		return val;
	}
}
