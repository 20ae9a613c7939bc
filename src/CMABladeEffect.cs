/*
 * Plays a named trail effect from the effect bank for a move, either attached to a transform or at
 * a fixed position, and reports a duration in seconds. Start converts a frame count to seconds
 * when one was given. Update finishes the action once the bank reports the trail is no longer
 * emitting, and End cancels the trail by name.
 */
using UnityEngine;

public class CMABladeEffect : CombatMoveAction {
	private string name;
	private float dur;
	private int frameDur;
	private Transform attachmentPoint;
	private Vector3 position;
	
	public CMABladeEffect(string effectName, Transform transformToAttachTo, Vector3 emissionLocation, float duration) {
		name = effectName;
		dur = duration;
		attachmentPoint = transformToAttachTo;
		position = emissionLocation;
		
		// -1 marks the seconds constructor, so Start keeps dur instead of recomputing it from
		// frames.
		frameDur = -1;
	}

	public CMABladeEffect(string effectName, Transform transformToAttachTo, Vector3 emissionLocation, int duration) {
		name = effectName;
		frameDur = duration;
		attachmentPoint = transformToAttachTo;
		position = emissionLocation;
	}

	override public float Start (ActorController ctrl) {
		if (frameDur >= 0) {
			// For example, 12 frames at a frameTime of 1/60 second gives a duration of 0.2
			// seconds.
			dur = (float)frameDur * move.frameTime;
		}
		
		var effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
		if (effectBank) {
			if (attachmentPoint) {
				effectBank.EmitTrails(name, attachmentPoint, position, dur);
			} else {
				effectBank.EmitTrails(name, position, dur);
			}
		}
		
		base.Start(ctrl);
		
		return dur;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		
		var effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
		if (effectBank) {
			return !effectBank.TrailIsEmitting(name);
		}
		
		// With no effect bank present there is nothing to wait on, so the action reports itself
		// done at once.
		return true;
	}

	override public void End (ActorController ctrl, bool naturalEnd) {
		var effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
		if (effectBank) {
			effectBank.CancelTrail(name);
		}
		
		base.End(ctrl, naturalEnd);
	}
}
