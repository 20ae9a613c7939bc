/*
 * Emits a named particle effect from an effect bank when a move action starts, either attached to
 * a transform with a local offset or at a fixed position, and stops it by name at End. The bank is
 * chosen at construction and defaults to the global instance. Start returns the base action's
 * duration rather than one of its own.
 */
using UnityEngine;

public class CMAParticles : CombatMoveAction {
	protected string name;
	protected Transform attachmentPoint;
	protected Vector3 position;
	protected Quaternion orientation;
	/// <summary>
	/// Captured once at construction; null if no global bank existed then and none was passed in.
	/// </summary>
	protected EffectBank effectBank;

	public CMAParticles(string objectName, Transform transformToAttachTo, Vector3 emissionLocation, Quaternion emissionOrientation) {  
		name = objectName;
		attachmentPoint = transformToAttachTo;
		position = emissionLocation;
		orientation = emissionOrientation;
		
		effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
	}

	public CMAParticles(EffectBank effectBankToUse, string objectName, Transform transformToAttachTo, Vector3 emissionLocation, Quaternion emissionOrientation) : this(objectName, transformToAttachTo, emissionLocation, emissionOrientation) {  
		effectBank = effectBankToUse;
	}

	public CMAParticles(string objectName, Transform transformToAttachTo) : this(objectName, transformToAttachTo, Vector3.zero, Quaternion.identity) {
	}

	public override float Start (ActorController ctrl) {
		
		if (effectBank) {
			// A null or empty name only logs an error, and End skips stopping in that case.
			if (string.IsNullOrEmpty(name)) {
				Debug.LogError("Name is " + (name == null ? "null" : "empty"));
			} else if (attachmentPoint) {
				effectBank.EmitParticles(name, attachmentPoint, position, orientation, false);
			} else {
				effectBank.EmitParticles(name, position, orientation, false);
			}
		}

		return base.Start(ctrl);
	}

	public override void End(ActorController ctrl, bool naturalEnd) {
		if (effectBank && !string.IsNullOrEmpty(name)) {
			effectBank.StopEmitParticles(name);
		}
		
		base.End(ctrl, naturalEnd);
	}
}
