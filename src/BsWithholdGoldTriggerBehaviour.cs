using UnityEngine;

[AddComponentMenu("Syberio/Triggers/Withhold GoldBehavior")]
public class BsWithholdGoldTriggerBehaviour : BsTriggerBehavior
{
	public SyberioUtils.BoolFlagChangeMode Withhold;		

	public override void OnTriggerActivated()
	{
		if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			// The current value is passed in, so SyberioUtils.SetBool can keep or flip it.
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.WithholdingCurrency = SyberioUtils.SetBool(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.WithholdingCurrency, Withhold);
		}
	}
}
