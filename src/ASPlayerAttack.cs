using UnityEngine;

public class ASPlayerAttack : ASAttack
{
	bool isHolding = false;
	TargetableObject holdTarget = null;

	public ASPlayerAttack()
	{
	}

	public override void OnEnter(ActorController ctrl)
	{
		base.OnEnter(ctrl);

		// Raises the player's collision priority for as long as the attack lasts.
		ctrl.collisionPriority = 6;

		PlayerController pctrl = ctrl as PlayerController;
		if (null == pctrl)
		{
			return;
		}

		// make sure our currentSwipeIndex is pointing to the correct combo so that the AI
		// can know what it is (the idea needs some work...)
		pctrl.currentSwipeIndex = pctrl.nextSwipeIndex;

		// now update the attack/aim params
		pctrl.currentCombo = pctrl.nextCombo;
		pctrl.nextSwipeIndex = -1;
		pctrl.nextCombo = null;
		pctrl.movingToRange = false;

		// we always come here after a attack -- award combo or aim
		if (pctrl.currentCombo != null)
		{
			string curStyle = pctrl.currentCombo.style;
			if (curStyle == "swipe" || curStyle == "lightattack" || curStyle == "heavyattack")
			{
				pctrl.OnSlashAttack();
			}
			else if (curStyle == "tap")
			{
				pctrl.OnShootAttack();
			}
			else if (curStyle == "doubleswipe")
			{
				pctrl.OnPunchAttack();
			}
			else if (curStyle == "release")
			{
				pctrl.OnChargeAttack();
			}

			// Held combos take the custom update path in OnUpdate rather than the base attack
			// logic.
			this.isHolding = pctrl.currentCombo.isHeld;

			// hold attacks only work with shooting moves
			if (this.isHolding && pctrl.actions.HasMove(pctrl.currentCombo.move))
			{
				this.holdTarget = ctrl.curTarget;
			}
		}
	}

	public override bool OnUpdate(ActorController ctrl)
	{
		bool stateChange = false;
		if (!this.isHolding)
		{
			// do normal stuff
			stateChange = base.OnUpdate(ctrl);
		}
		else
		{
			PlayerController pctrl = ctrl as PlayerController;
			if (null == pctrl
				|| pctrl.currentCombo == null)
			{
				return base.OnUpdate(ctrl);
			}
			// A release time further ahead than the timeout allows is treated as bad timing and
			// ends the hold at once.
			bool shouldEnd = pctrl.holdReleaseTime < Time.realtimeSinceStartup || 
				pctrl.holdReleaseTime > Time.realtimeSinceStartup + pctrl.holdReleaseTimeout + 1e-05f;// somehow the time has been bogified, lets release

			// got to check if we are changing to a release move
			if (shouldEnd)
			{
				// Queues the release attack on the target kept when the hold began, whether or not
				// that target is still valid.
				ctrl.AttackTarget(this.holdTarget, Vector2.zero, "release");
			}

			// Giant hack - I'm nicking the logic from AttackState here since we don't make use of it!
			stateChange = this.GetStateTransition(ctrl);
			bool wantsToCombo = ctrl.wantsToAttack && ctrl.actions.CanComboTo(ctrl.attackStyle);
			bool moveUpdating = ctrl.actions.UpdateMove(ctrl);
			//scarily maybe the state can change now after the update...
			if (shouldEnd)
			{
				// dont seem to be able to end moves if they are blending
				ctrl.isAttacking = false;
				ctrl.canChangeTarget = true;
				// turn off running
				ctrl.wantsToMove = false;

				// so just end them
				if (!moveUpdating && !wantsToCombo)
				{
					// wait until done.
					ctrl.actions.curMove.End(ctrl, false);
					ctrl.wantsToAttack = false;
					stateChange = true;
					this.desiredState = "idle";
					ctrl.actions.StartMove(ctrl, "idle");
				}
			}
			else if (moveUpdating && !stateChange)
			{
				// continue in post attack.
				ctrl.actions.StartMove(ctrl, pctrl.currentCombo.heldLoopMove);
			}

			// copied straight from attack state.
			// the rest is here to stop 'chain' going out of attack state and resetting me!
			bool curMoveCanDmgCancel = ctrl.actions.curMove == null ||
				ctrl.actions.curMove.canDamageCancel;
			// Leaves the attack state only to end the hold, take cancellable damage, combo, or
			// die.
			stateChange = stateChange && (shouldEnd || 
				(this.desiredState == "damage" && curMoveCanDmgCancel && moveUpdating) || 
				(this.desiredState == "attack" && wantsToCombo) || 
				this.desiredState == "dead");
		}

		// only innate move changes will take us out of attack
		if (stateChange && null != ctrl.Weapon && PlayerController.Instance.Mode != PlayerControllerMode.Combat && !ctrl.isWeaponHolstered)
		{
			this.desiredState = "holster";
		}

		return stateChange;
	}

	public override void OnLeave(ActorController ctrl)
	{
		base.OnLeave(ctrl);

		PlayerController pctrl = ctrl as PlayerController;
		if (null == pctrl)
		{
			return;
		}
		// save the moveset so that we can branch off it
		pctrl.previousCombo = pctrl.currentCombo;
		pctrl.currentCombo = null;
	}
}
