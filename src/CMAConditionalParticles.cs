using UnityEngine;

/* 

Use this if you don't know whether you should have the move or not when you define the move. 
By passing in a delegate, you can determine at runtime whether the move should play, and if so,
which particles name should you use, based on whatever logic you decide. Pass null as the particle name for no effects.

*/

public class CMAConditionalParticles : CMAParticles {
	
	public delegate string GetParticleName();
	public GetParticleName particleName;

	public CMAConditionalParticles(GetParticleName objectName, Transform transformToAttachTo, Vector3 emissionLocation, Quaternion emissionOrientation) : base(string.Empty, transformToAttachTo, emissionLocation, emissionOrientation) {  
		particleName = objectName;
	}

	/// <summary>
	/// The name is chosen again on every run, so the same action can show different particles each
	/// time.
	/// </summary>
	public override float Start (ActorController ctrl) {
		
		if (particleName != null) {
			name = particleName();
		}

		// No name means no effect: the action marks itself started and takes no time, skipping
		// base Start.
		if (string.IsNullOrEmpty(name)) {
			isStarted = true;
			return 0;
		}
		
		return base.Start(ctrl);
	}

	public override void End(ActorController ctrl, bool naturalEnd) {
		// Ends only when particles were started, so no stop call is made for a run that emitted
		// nothing.
		if (!string.IsNullOrEmpty(name)) {
			base.End(ctrl, naturalEnd);
		}
	}
}
