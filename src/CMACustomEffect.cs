/*
 * Emits a named custom effect through an effect bank when a move action starts and, for timed
 * actions, cancels it by name when the action ends. The bank is captured at construction, either
 * the global instance or one passed in, so Start and End use the same bank. The effect is parented
 * to the given transform, placed at that transform's local offset converted to world space, or
 * placed at a world position when there is no transform.
 */
using UnityEngine;

public class CMACustomEffect : CombatMoveAction {
	private string name;
	private Transform attachmentPoint;
	private Vector3 position;
	private Quaternion orientation;
	private int duration;
	private bool attach;
	/// <summary>
	/// Captured once in the constructor; null if no global bank existed at that moment.
	/// </summary>
	private EffectBank effects;

	public CMACustomEffect(string objectName, Transform transformToPositionRelativeTo, Vector3 emissionLocation, Quaternion emissionOrientation, bool attachToParent = false, int frameDuration = -1) {
		duration = frameDuration;
		attach = attachToParent;
		name = objectName;
		attachmentPoint = transformToPositionRelativeTo;
		position = emissionLocation;
		orientation = emissionOrientation;
		effects = EffectBank.InstanceExists ? EffectBank.Instance : null;
	}

	public CMACustomEffect(EffectBank effectBankToUse, string objectName, Transform transformToPositionRelativeTo, Vector3 emissionLocation, Quaternion emissionOrientation, bool attachToParent = false, int frameDuration = -1) : this(objectName, transformToPositionRelativeTo, emissionLocation, emissionOrientation, attachToParent, frameDuration) {  
		effects = effectBankToUse;
	}

	public CMACustomEffect(string objectName, Transform transformToPositionRelativeTo) : this(objectName, transformToPositionRelativeTo, Vector3.zero, Quaternion.identity) {
	}

	override public float Start (ActorController ctrl) {
		var effectBank = effects;
		if (effectBank) {
			// Attaching passes the local offset so the effect follows the transform; otherwise the
			// world point is computed once here and the effect stays there.
			if (attachmentPoint != null && attach) {
				effectBank.EmitCustom(name, attachmentPoint, position, orientation);
			} else if (attachmentPoint) {
				effectBank.EmitCustom(name, attachmentPoint.TransformPoint(position), orientation);
			} else {
				effectBank.EmitCustom(name, position, orientation);
			}
		}

		base.Start(ctrl);

		// frameDuration defaults to -1, which makes the action instantaneous and means End does
		// not cancel the effect.
		return duration > 0 ? (float)duration * move.frameTime : 0;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		base.Update(ctrl, t);
		
		return duration <= 0 || t >= 0.99999f;
	}

	override public void End (ActorController ctrl, bool naturalEnd) {
		base.End(ctrl, naturalEnd);
		
		// Only timed effects are cancelled; untimed ones keep playing after the action ends.
		if (duration > 0) {
			var effectBank = effects;
			if (effectBank == null) {
				Debug.LogWarning("Missing Effect Bank on Actor Controller", ctrl);
				return;
			}

			effectBank.CancelCustom(name);
		}
	}
}
