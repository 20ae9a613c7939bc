/*
 * Moves the actor across the ground plane over a number of frames, optionally after a delay. The
 * offset is read relative to the actor's facing, relative to the line toward the target, as a
 * world-axis offset from the target, or as a world position. Start fixes the timing and the split
 * between delay and motion, and the first Update captures the start position and total
 * displacement. Each later Update applies only the share of that displacement covered since the
 * previous call.
 */
using UnityEngine;

public class CMAMove : CombatMoveAction {
	public enum MoveReference {
		SELF,
		TARGET_RELATIVE,
		TARGET_WORLD,
		WORLD
	}
	
	private Vector2 movOffset;
	private float movDur = 0;
	private float delayDur = 0;
	private int frameDur = 0;
	private int delayFrames = 0;
	private float startT = 0;
	private float movT = 0;
	private MoveReference movRef;
	private float lastT;
	private Vector2 startPos;
	private Vector2 targetVec;
	private bool swept;
	private bool calculateTargetPos = true;
	
	public CMAMove(Vector2 moveOffset, int duration, MoveReference moveReference, bool doSweptCheck = false, int delayFrames = 0) {
		movOffset = moveOffset;
		frameDur = duration;
		movRef = moveReference;
		swept = doSweptCheck;
		this.delayFrames = delayFrames;
	}	
	
	public override float Start (ActorController ctrl) {
		
		calculateTargetPos = true;
		
		if (frameDur >= 0) {
			movDur = (float)frameDur * move.frameTime;
		}
		if (delayDur >= 0) {
			delayDur = (float)delayFrames * move.frameTime;
		}
		lastT = 0;
		
		// For example, 10 move frames and 5 delay frames give startT = 5/15 = 1/3 and movT = 10/15
		// = 2/3 of normalized time.
		float dur = movDur + delayDur;
		// With zero total duration, startT and movT keep whatever values they already had.
		if (dur > 0) {
			startT = delayDur / dur;
			movT = movDur / dur;
		}
		
		base.Start(ctrl);
		
		return dur;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		
		// Computed once per run on the first Update; Start re-arms the flag so each run measures
		// from where the actor is then.
		if( calculateTargetPos ) {
			calculateTargetPos = false;
			
			startPos = new Vector2(ctrl.transform.position.x, ctrl.transform.position.z);
			
			if (movRef == MoveReference.TARGET_RELATIVE) {//determine relative location
				if (!ctrl.hasTarget || ctrl.curTarget == null) {
					Debug.LogError("CMAMove - No target: " + move.moveName+" "+ctrl.gameObject);
					targetVec = Vector2.zero;
				}
				else {
					Vector2 targetpos = new Vector2(ctrl.curTarget.transform.position.x, ctrl.curTarget.transform.position.z);
					
					Vector2 delta = targetpos - startPos;
	
					// left is perpendicular to the line toward the target, so movOffset.y moves
					// along that line and movOffset.x moves sideways. Target 4 units ahead with
					// offset (0, -1): delta (0, 4), the end point is 1 unit short, targetVec (0,
					// 3).
					Vector2 left = new Vector2(delta.y, -delta.x);
					
					targetpos += delta.normalized * movOffset.y + left.normalized * movOffset.x;
					targetVec = targetpos - startPos;
				}
			}
			else if (movRef == MoveReference.TARGET_WORLD) {//determine position from free location
				if (!ctrl.hasTarget || ctrl.curTarget == null) {
					// Unlike TARGET_RELATIVE, a missing target here produces no movement and no
					// error.
					targetVec = Vector2.zero;
				}
				else {
					Vector2 targetpos = new Vector2(ctrl.curTarget.transform.position.x, ctrl.curTarget.transform.position.z);
					targetpos += movOffset;
					targetVec = targetpos - startPos;
				}
			}
			else if (movRef == MoveReference.SELF) {//determine position relative to facing
				
				Vector2 forward = new Vector2(ctrl.transform.forward.x, ctrl.transform.forward.z);
				Vector2 left = new Vector2(ctrl.transform.right.x, ctrl.transform.right.z);
				
				targetVec = forward * movOffset.y + left * movOffset.x;
			}
			else if (movRef == MoveReference.WORLD) {//determine position from free location
				// movOffset is treated as an absolute x/z position, not as an offset.
				targetVec = movOffset - startPos;
			}
		}
		
		if (t > startT && t <= 1) {
			
			// Remaps t into motion progress; with startT 1/3 and movT 2/3, t = 2/3 becomes 0.5.
			t = Mathf.Clamp((t - startT) / movT, 0, 1);
			
			// Only the progress since lastT is applied to the current position, so the move builds
			// up step by step instead of being set absolutely.
			Vector3 adjust = (targetVec*(t - lastT)).To3D();
			
			Vector3 newpos = ctrl.transform.position + adjust;
			
			//don't let moves move through other actors or walls
			if (swept && ctrl.hasTarget && ctrl.curTarget != null && CombatCollision.InstanceExists) {
				Vector3 sweptPos = CombatCollision.Instance.ClampActorMoveVector(ctrl, ctrl.transform.position, newpos, true, false, true);
				// Averaging the clamped and unclamped positions keeps half of any motion the
				// collision check would have blocked.
				newpos = (sweptPos + newpos) / 2;
			}
			
			ctrl.transform.position = newpos;
			
			lastT = t;
		}
		return base.Update(ctrl, t);
	}
}
