/*
 * Starts a continuous particle emission from an effect bank for a fixed number of frames and stops
 * it by name when the action ends. The bank is chosen at construction and defaults to the global
 * instance. Start returns the frame count converted to seconds, Update finishes once normalized
 * time reaches the end, and End then stops the emission.
 */
using UnityEngine;

public class CMARepeatingParticles : CombatMoveAction {
	/// <summary>
	/// Used only in Start to set the duration; nothing counts it down.
	/// </summary>
	private int FramesRemaining;
	private string name;
	private Transform attachmentPoint;
	private Vector3 position;
	private Quaternion orientation;
	private EffectBank effectBank;

	public CMARepeatingParticles(string objectName, Transform transformToAttachTo, Vector3 emissionLocation, Quaternion emissionOrientation, int NumFrames) {  
		name = objectName;
		attachmentPoint = transformToAttachTo;
		position = emissionLocation;
		orientation = emissionOrientation;
		FramesRemaining = NumFrames;
		
		effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
	}

	public CMARepeatingParticles(EffectBank effectBankToUse, string objectName, Transform transformToAttachTo, Vector3 emissionLocation, Quaternion emissionOrientation, int NumFrames) : this(objectName, transformToAttachTo, emissionLocation, emissionOrientation, NumFrames) {  
		effectBank = effectBankToUse;
	}

	public override float Start (ActorController ctrl) {

		if (effectBank) {
			if (attachmentPoint) {
				effectBank.StartEmitParticles(name, attachmentPoint, position, orientation);
			} else {
				effectBank.StartEmitParticles(name, position, orientation);
			}
		}

		base.Start(ctrl);

		// For example, 30 frames at a frameTime of 1/30 second lasts 1 second.
		return FramesRemaining * move.frameTime;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		base.Update(ctrl, t);
		
		return t >= 0.99999f;
	}

	public override void End(ActorController ctrl, bool naturalEnd) {
		if (effectBank) {
			// Both branches stop the emission by name alone, so the attachment point plays no part
			// in stopping.
			if (attachmentPoint) {
				effectBank.StopEmitParticles(name);
			} else {
				effectBank.StopEmitParticles(name);
			}
		}
		
		base.End(ctrl, naturalEnd);
	}
}
