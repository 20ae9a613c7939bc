#pragma warning disable 1591

using UnityEngine;

public class BleedingStatus : StatusAilment
{
	public float DamagePerSecond;
	public string BloodEffectName;
	public float BloodEffectFrequency;
	
	private float nextBloodEffectTime;
	
	public override bool Update( ActorController ctrl )
	{
		// Damage scales with frame time, so 10 per second over a 0.02 frame removes 0.2 health.
		float damage = Time.deltaTime * DamagePerSecond;
		ctrl.CurHealth -= damage;
		
		// The blood effect is skipped while a quick time event is active, and the timer is not
		// advanced then, so it fires on the first frame after.
		if( BloodEffectName != null && string.Empty != BloodEffectName &&
		   Time.time > nextBloodEffectTime )
		{
			if( !SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists ||
			   !SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive )
			{
				nextBloodEffectTime = Time.time + BloodEffectFrequency;
				ctrl.EmitParticles(BloodEffectName, Vector3.up, true);
			}
		}
		
		// Lets the base countdown decide expiry; with the default -1 limit bleeding lasts until
		// ended.
		return base.Update(ctrl);
	}
}
#pragma warning restore 1591
