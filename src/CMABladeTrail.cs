/*
 * Turns on one of the actor's weapon trails for a move and picks its subdivision count from the
 * average frame cost of the fencing performance counter. The count is stored on the actor, so each
 * swing adjusts from the last one: it steps up when frames are cheap, drops straight to the
 * minimum when they are very expensive, and steps down when they are moderately expensive. End
 * stops emission only for timed trails.
 */
using UnityEngine;

public class CMABladeTrail : CombatMoveAction {
	const int	maxSubdivisions = 4;
	const float	subdivisionIncreaseMSThreshold = 28.5f;
	const float	subdivisionIncreaseJitterZone = 0.5f;		// To avoid going back and forth between frames, we have a "jitter zone" after we start increasing.
	const float	subdivisionDecreasePanicMS = 34f;
		
	int duration;
	float length;
	int index;
	int minSubdivisions;
	
	public CMABladeTrail(int frameDuration, float trailLength, int minimumSubdivisions = 1, int trailIndex = 0) {
		duration = frameDuration;
		length = trailLength;
		index = trailIndex;
		minSubdivisions = minimumSubdivisions;
	}

	public override float Start (ActorController ctrl) {
		
		// When trails are disabled by quality settings, missing, or too few for index, all trail
		// setup is skipped and only the base start runs.
		if (!PlatformQualitySettings.AllowWeaponTrails || ctrl.WeaponTrails == null || ctrl.WeaponTrails.Length <= index) {
			return base.Start(ctrl);
		}
			
		int		desiredSubdivisions = Mathf.Max(minSubdivisions, ctrl.LastTrailSubdivisions);
		float	curThresh = subdivisionIncreaseMSThreshold;
		float	curMS = BsGame.Instance.PerfCounter[(int)PerfCounters.Fencing].AvgMS;
			
		// With these constants, a step up needs under 28 ms, a step down needs over 29 ms, and
		// over 34 ms resets to minSubdivisions; between 28 and 29 ms the count holds.
		if (desiredSubdivisions < maxSubdivisions && curMS < curThresh - subdivisionIncreaseJitterZone) {
			++desiredSubdivisions;
		}
		else if (desiredSubdivisions > minSubdivisions && curMS > subdivisionDecreasePanicMS) {
			desiredSubdivisions = minSubdivisions;
		}
		else if (desiredSubdivisions > minSubdivisions && curMS > curThresh + subdivisionIncreaseJitterZone) {
			--desiredSubdivisions;
		}
		
		ctrl.LastTrailSubdivisions = desiredSubdivisions;

		ctrl.WeaponTrails[index].Lifetime = length;
		ctrl.WeaponTrails[index].Emit = true;
		ctrl.WeaponTrails[index].Subdivisions = desiredSubdivisions;
		
		base.Start(ctrl);

		// A non-positive duration returns 0 and leaves the trail emitting, because End only clears
		// Emit when duration is positive.
		return duration > 0 ? (float)duration * move.frameTime : 0;
	}
	
	public override bool Update(ActorController ctrl, float t) {
		base.Update(ctrl, t);
		
		// Untimed trails finish at once; timed ones finish when t reaches effectively 1.
		return duration <= 0 || t >= 0.99999f;
	}

	public override void End(ActorController ctrl, bool naturalEnd) {
		base.End(ctrl, naturalEnd);
		
		if (ctrl.WeaponTrails == null || ctrl.WeaponTrails.Length <= index) {
			return;
		}
		
		if (duration > 0) {
			ctrl.WeaponTrails[index].Emit = false;
		}
	}
}
