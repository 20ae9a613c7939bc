/*
 * Player-specific actor states, each overriding the OnEnter, OnUpdate and OnLeave hooks of
 * ActorState or of a shared base state (ASIdle, ASMove, ASDive, ASDead, ASBlock). OnUpdate returns
 * a bool built from the base state's result or GetStateTransition, and several states also need
 * the current move to have finished. States steer the next state by writing desiredState strings
 * such as "draw" and "holster". They share flags on the controller, such as canTakeDamage,
 * isCastingTechnique, isChangingWeaponPos and wantsToMove, and add to tutorial counters and
 * metrics on BSPlayerStats.
 */
using UnityEngine;

/// <summary>
/// Used to control the player technique casting state.
/// </summary>
public class ASPlayerTechnique : ActorState {
	/// <summary>
	/// Move name returned by the technique's OnStart; null means no move was started, and OnUpdate
	/// then never reports the move as finished.
	/// </summary>
	protected string castMove;

	public ASPlayerTechnique() {
		this.stateName = "castingTechnique";
	}
	
	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		ctrl.ResetInputFlags();
		// A direct cast, so a controller that is not a PlayerController throws
		// InvalidCastException here.
		PlayerController pCtrl = (PlayerController)ctrl;

		if(pCtrl.CurrentTechnique != null) {
			// The player cannot take damage while casting; OnLeave sets canTakeDamage back to
			// true.
			ctrl.canTakeDamage = false;
			pCtrl.isCastingTechnique = true;
			pCtrl.lastTechniqueActiveTime = Time.time;

			castMove = pCtrl.CurrentTechnique.OnStart();
			if(castMove != null) {
				ctrl.actions.StartMove(ctrl, castMove);
			}
		}
		else {
			castMove = null;
			Debug.LogWarning("Somehow got into the technique state without having an active technique");
		}
	}
	public override bool OnUpdate (ActorController ctrl) {
		PlayerController pCtrl = (PlayerController)ctrl;
		// Refreshed every frame and again in OnLeave, so lastTechniqueActiveTime holds the last
		// moment the technique was running.
		pCtrl.lastTechniqueActiveTime = Time.time;
		bool isValid = base.OnUpdate(ctrl);

		// The && short-circuits, so UpdateMove is skipped when no move was started; isFinished
		// stays false and the method returns false on every frame.
		bool isFinished = (castMove != null) && ctrl.actions.UpdateMove(ctrl);
		return isValid && isFinished;
	}
	public override void OnLeave (ActorController ctrl) {
		PlayerController pCtrl = (PlayerController)ctrl;
		pCtrl.lastTechniqueActiveTime = Time.time;

		pCtrl.isCastingTechnique = false;
		ctrl.canTakeDamage = true;
	}
}

/// <summary>
/// Represents the player holstering their weapon
/// </summary>
public class ASPlayerHolster : ActorState {
	public ASPlayerHolster() {
		this.stateName = "holster";
	}
	
	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		// Held true for the whole holster move and cleared in OnLeave.
		ctrl.isChangingWeaponPos = true;

		ctrl.actions.StartMove(ctrl, "holster");
	}
	public override bool OnUpdate (ActorController ctrl) {
		bool isValid = base.OnUpdate(ctrl);
		// The state reports true only once the base check passes and the holster move has
		// completed.
		bool isFinished = ctrl.actions.UpdateMove(ctrl);
		return isValid && isFinished;
	}
	public override void OnLeave (ActorController ctrl) {
		base.OnLeave(ctrl);

		ctrl.isChangingWeaponPos = false;
	}
}

/// <summary>
/// Represents the player drawing their weapon
/// </summary>
public class ASPlayerUnholster : ActorState {
	public ASPlayerUnholster() {
		this.stateName = "draw";
	}
	
	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		// Held true for the whole draw move and cleared in OnLeave.
		ctrl.isChangingWeaponPos = true;

		ctrl.actions.StartMove(ctrl, "draw");
	}
	public override bool OnUpdate (ActorController ctrl) {
		bool isValid = base.OnUpdate (ctrl);
		bool isFinished = ctrl.actions.UpdateMove(ctrl);
		return isValid && isFinished;
	}
	public override void OnLeave (ActorController ctrl) {
		base.OnLeave(ctrl);

		ctrl.isChangingWeaponPos = false;
	}
}

/// <summary>
/// Represents the player's idle state.
/// </summary>
public class ASPlayerIdle : ASIdle {
	public ASPlayerIdle() {}

	public override bool OnUpdate (ActorController ctrl) {
		// Uses GetStateTransition directly instead of calling base.OnUpdate.
		bool isValid = GetStateTransition(ctrl);

		bool isFinished = ctrl.actions.UpdateMove(ctrl);
		
		// The mode is read from the player singleton rather than from ctrl.
		PlayerController pCtrl = PlayerController.InstanceExists ? PlayerController.Instance : null;

		// The idle move restarts whenever another move is playing or the current one has finished,
		// so it loops: "idlenav" in Default and Cutscene modes, "idle" in Combat. In any other
		// mode the current move is left alone.
		if(pCtrl.Mode == PlayerControllerMode.Default || pCtrl.Mode == PlayerControllerMode.Cutscene) {
			if(ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "idlenav" || isFinished) {
				ctrl.actions.StartMove(ctrl, "idlenav");
			}
		} else if(pCtrl.Mode == PlayerControllerMode.Combat) {
			if(ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "idle" || isFinished) {
				ctrl.actions.StartMove(ctrl, "idle");
			}
		}

		// to allow input to calm down, do not move for first few seconds
		if(Time.time - enterTime < ctrl.idleMoveTimeout && desiredState == "move") {
			ctrl.wantsToMove = false;
			isValid = false;
		}

		// Transition to drawing or holstering the weapon
		if(ctrl.Weapon != null) {
			if(pCtrl.Mode == PlayerControllerMode.Combat) {
				if(ctrl.isWeaponHolstered) {
					desiredState = "draw";
					isValid = true;
				}
			} else {
				if(!ctrl.isWeaponHolstered) {
					desiredState = "holster";
					isValid = true;
				}
			}
		}

		// In combat with no target, and with a shooting-gallery controller active, the player
		// keeps facing the general enemy position.
		if(BsSceneController.InstanceExists && !ctrl.hasTarget && pCtrl.Mode == PlayerControllerMode.Combat) {
			BsShootingGalleryController sgController = BsSceneController.Instance.CurrentController as BsShootingGalleryController;
			if(sgController != null) {
				ctrl.RotateTowards(sgController.GetGeneralEnemyPosition());
			}
		}

		return isValid;
	}
}

/// <summary>
/// Represents the players movement state.
/// </summary>
public class ASPlayerMove : ASMove {
	public ASPlayerMove() {}

	public override bool OnUpdate (ActorController ctrl) {
		bool isValid = GetStateTransition(ctrl);
		PlayerController pCtrl = (PlayerController)ctrl;

		// movePos is refreshed from moveTarget. During swept checks or interaction it is then
		// clamped by CombatCollision, and the clamped value is written back to ctrl.movePos.
		ctrl.UpdateMoveTarget(ctrl.moveTarget);
		Vector3 actualPos = ctrl.movePos;
		
		if(ctrl.doingSweptMovePosCheck || pCtrl.Interacting) {
			if(CombatCollision.InstanceExists) {
				actualPos = CombatCollision.Instance.ClampActorMoveVector(ctrl, ctrl.transform.position, actualPos, true, false, true);
				ctrl.movePos = actualPos;
			}
		}

		float footprintRadius = ctrl.footprintRadius;
		Vector3 delta = actualPos - ctrl.transform.position;

		float speed;
		if(pCtrl.Mode == PlayerControllerMode.Combat) {
			if(pCtrl.moveModifiers.ShootingGallery) {
				speed = pCtrl.sgStrafeSpeed;
			} else {
				speed = ctrl.walkSpeed;
			}
		} else {
			if(!pCtrl.navWalk) {
				speed = ctrl.runSpeed;
			} else {
				speed = pCtrl.navWalkSpeed;
			}
		}

		Vector3 nextPos;
		// Combat and interaction step straight toward the target, so sideways or backward motion
		// is possible; other modes step along the facing direction. The step is capped at the
		// remaining distance: speed 4 and deltaTime 0.02 give 0.08, but a remaining distance of
		// 0.05 gives 0.05.
		if(pCtrl.Mode == PlayerControllerMode.Combat || pCtrl.Interacting) {
			nextPos = ctrl.transform.position + delta.normalized * Mathf.Min(delta.magnitude, speed * Time.deltaTime);
		} else {
			nextPos = ctrl.transform.position + ctrl.transform.forward.normalized * Mathf.Min(delta.magnitude, speed * Time.deltaTime);
		}
		ctrl.transform.position = nextPos;
		BsShootingGalleryController sgController = BsSceneController.Instance.CurrentController as BsShootingGalleryController;

		if(pCtrl.Interacting) {
			Vector2 targetPosXZ = pCtrl.TargetInteractive.GetInteractionLookPosition().To2D();
			Vector2 deltaTargetXZ = targetPosXZ - ctrl.transform.position.To2D();
			Vector2 deltaMoveXZ = delta.To2D();
			// While interacting, movement stops when the target lies within interactDist and the
			// move direction points away from the interaction look position (negative dot
			// product), provided at least one static constraint's normal opposes the move.
			if(deltaMoveXZ.sqrMagnitude < pCtrl.interactDist * pCtrl.interactDist && Vector2.Dot(deltaTargetXZ, deltaMoveXZ) < 0) {
				int numBackwardsConstraints = 0;
				foreach(CombatCollision.BSCollisionConstraint boundary in ctrl.collisionInfo.staticConstraints) {
					if(Vector2.Dot(deltaMoveXZ, boundary.normal) < 0.0f) {
						numBackwardsConstraints++;
					}
				}

				if(numBackwardsConstraints > 0) {
					ctrl.wantsToMove = false;
				}
			}
		}

		// Check to see if the player has reached their desired position
		float footprintRadiusScale = pCtrl.Interacting ? 0.01f : 1.0f;
		float footPrintStop = footprintRadius * ctrl.footprintMoveStopPercent * footprintRadiusScale;
		if(((ctrl.movePos - ctrl.transform.position).sqrMagnitude) < footPrintStop * footPrintStop) {
			ctrl.wantsToMove = false;
		} else if(!ctrl.hasTarget) {
			// If not going to be attacking, then rotate toward the move position
			if(pCtrl.Mode == PlayerControllerMode.Combat && sgController != null) {
				ctrl.RotateTowards(sgController.GetGeneralEnemyPosition());
			} else if(ctrl.faceTarget && !ctrl.moveStrafe) {
				ctrl.RotateTowards(actualPos);
			}
		}

		bool isFinished = ctrl.actions.UpdateMove(ctrl);

		if(pCtrl.Mode == PlayerControllerMode.Combat) {
			if(ctrl.faceTarget) {
				string animName = "walkforward";
				// The angle to the facing picks the move: above 135 degrees gives "walkback", 45
				// to 135 gives "walkright" or "walkleft" by the sign of the dot product with
				// transform.right, and anything else gives "walkforward". Moving exactly along
				// transform.right gives 90 degrees and a positive dot, so "walkright".
				float angle = Vector3.Angle(delta, ctrl.transform.forward);
				float cross = Vector3.Dot(ctrl.transform.right, delta);
				if(angle > 135.0f) {
					animName = "walkback";
				} else if(angle > 45.0f) {
					if(cross > 0) {
						animName = "walkright";
					} else {
						animName = "walkleft";
					}
				}
				if(ctrl.actions.curMove == null || (ctrl.actions.curMove.moveName != animName || isFinished)) {
					ctrl.actions.StartMove(ctrl, animName);
				}
			} else {
				if(ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "walkforward" || isFinished) {
					ctrl.actions.StartMove(ctrl, "walkforward");
				}
			}
		} else if(pCtrl.Mode == PlayerControllerMode.Default || pCtrl.Mode == PlayerControllerMode.Cutscene) {
			if(!pCtrl.navWalk) {
				string animName = "walkforwardnav";
				if(ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != animName || isFinished) {
					ctrl.actions.StartMove(ctrl, animName);
				}
			} else {
				if(ctrl.actions.curMove == null || ctrl.actions.curMove.moveName != "walkforwardnavslow" || isFinished) {
					ctrl.actions.StartMove(ctrl, "walkforwardnavslow");
				}
			}

			// StepsTaken grows each time a navigation walk move completes.
			if(isFinished && BSPlayerStats.InstanceExists) {
				BSPlayerStats.Instance.TutorialState.StepsTaken++;
			}
		}

		// Check to see if the player needs to holster their weapon
		if(ctrl.Weapon != null) {
			if(pCtrl.Mode == PlayerControllerMode.Combat) {
				if(ctrl.isWeaponHolstered) {
					desiredState = "draw";
					isValid = true;
				}
			} else {
				if(!ctrl.isWeaponHolstered) {
					desiredState = "holster";
					isValid = true;
				}
			}
		}

		return isValid;
	}
}

public class ASPlayerDive : ASDive {
	public ASPlayerDive() {}
	
	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		BsCombatController bsController = BsSceneController.Instance.CurrentController as BsCombatController;
		if(null != bsController) {
			PlayerController pController = ctrl as PlayerController;
			// Each living, attacking enemy whose current move will deal damage in more than 0 and
			// less than 1 second counts as one dodged attack. That adds one to "DodgeAttacks" and
			// resets hitsSustainedWithoutResponse.
			foreach(BsSceneStateController.StateControllerActor enemy in bsController.enemies) {
				if(enemy.ActorController.isAlive && enemy.ActorController.isAttacking && enemy.ActorController.actions.curMove != null) {
					float time = enemy.ActorController.actions.curMove.GetTimeUntilDamage();
					if(time > 0.0f && time < 1.0f) {
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric("DodgeAttacks");

						if(pController != null) {
							pController.hitsSustainedWithoutResponse = 0;
						}
					}
				}
			}

			// In a shooting gallery, any dive resets hitsSustainedWithoutResponse, whatever the
			// enemies are doing.
			if(bsController is BsShootingGalleryController && pController != null) {
				pController.hitsSustainedWithoutResponse = 0;
			}
		}
	}

	public override bool OnUpdate (ActorController ctrl) {
		bool isValid = base.OnUpdate(ctrl); 
		// desiredState is only adjusted when the base dive reports valid, and isValid itself is
		// left unchanged.
		if(isValid) {
			if(ctrl.Weapon != null) {
				if(PlayerController.Instance.Mode == PlayerControllerMode.Combat) {
					if(ctrl.isWeaponHolstered) {
						desiredState = "draw";
					}
				} else {
					if(!ctrl.isWeaponHolstered) {
						desiredState = "holster";
					}
				}
			}
		}

		return isValid;
	}

	public override void OnLeave (ActorController ctrl) {
		base.OnLeave(ctrl);

		if(BSPlayerStats.InstanceExists) {
			// Counted once per dive, when the state is left.
			BSPlayerStats.Instance.TutorialState.Dodges++;
		}
	}
}

/// <summary>
/// Represents the players death state.
/// </summary>
public class ASPlayerDead : ASDead {
	/// <summary>
	/// Latches true once the death move has ended and no enemy is taunting; after that UpdateMove
	/// is no longer called.
	/// </summary>
	private bool finished;

	public ASPlayerDead() {
		this.stateName = "dead";
	}

	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		if(BsSceneController.InstanceExists) {
			BsSceneController.Instance.OnPlayerStartDeath();
		}

		finished = false;
	}

	public override bool OnUpdate (ActorController ctrl) {
		// The end of death waits for both the death move and every enemy to stop taunting. Any
		// enemy in AISTaunt forces finished back to false, so OnPlayerEndDeath fires once, on the
		// first frame where both conditions hold.
		if(!finished) {
			finished = ctrl.actions.UpdateMove(ctrl);

			if(BsSceneController.InstanceExists && BsSceneController.Instance.CurrentController != null) {
				BsCombatController cController = BsSceneController.Instance.CurrentController as BsCombatController;
				if(cController != null) {
					foreach(BsSceneStateController.StateControllerActor enemy in cController.enemies) {
						EnemyController eController = enemy.ActorController as EnemyController;
						if(eController != null && eController.CurrentAI.curState is AISTaunt) {
							finished = false;
							break;
						}
					}
				}
			}

			if(finished && BsSceneController.InstanceExists) {
				BsSceneController.Instance.OnPlayerEndDeath();
			}
		}

		// base.OnUpdate runs every frame, whether or not the death has finished.
		return base.OnUpdate(ctrl);
	}

	public override void OnLeave (ActorController ctrl) {
		base.OnLeave(ctrl);
	}
}

public class ASPlayerBlock : ASBlock {
	/// <summary>
	/// Set on the first damage taken during this block and reset on entry.
	/// </summary>
	protected bool successfulBlock;

	public ASPlayerBlock() {}

	public override void OnEnter (ActorController ctrl) {
		base.OnEnter(ctrl);

		successfulBlock = false;
	}

	public override void OnLeave (ActorController ctrl) {
		// A block counts as attempted if it was held longer than 0.25 seconds or absorbed a hit.
		// Entering at 5.0 and leaving at 5.2 with no hit is not counted.
		if(Time.time > blockStartTime + 0.25f || successfulBlock) {
			if(BSPlayerStats.InstanceExists) {
				BSPlayerStats.Instance.TutorialState.BlocksAttempted++;
			}
		}

		base.OnLeave(ctrl);
	}

	public override float TakeDamage (ActorController ctrl, GameObject source, float dmg, int dmgLevel, float stunTime, string damageEffect, string blockEffect, float staggerDistance, DamageType damageType, bool isBlockable) {

		// Only the first hit of each block adds to BlocksSuccessful and "BlockAttacks", whatever
		// isBlockable is. Later hits go straight to base.TakeDamage.
		if(!successfulBlock) {
			successfulBlock = true;

			PlayerController pController = ctrl as PlayerController;
			if(pController != null) {
				pController.hitsSustainedWithoutResponse = 0;
			}

			if(BSPlayerStats.InstanceExists) {
				BSPlayerStats.Instance.TutorialState.BlocksSuccessful++;
				BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("BlockAttacks");
			}
		}

		return base.TakeDamage(ctrl, source, dmg, dmgLevel, stunTime, damageEffect, blockEffect, staggerDistance, damageType, isBlockable);
	}
}
