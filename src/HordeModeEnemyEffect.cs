/// <summary>
/// Scales enemy damage and mod weight in horde mode by the current wave, and applies these changes
/// only while the scene's current controller is a BsHordeCombatController.
/// </summary>
public class HordeModeEnemyEffect : ActorEffect {
	public HordeModeEnemyEffect () : base (-1f) { }
	
	public override float TakeDamage (ActorController ctrl, float Damage, DamageType damageType, UnityEngine.GameObject source) {
		float ret = base.TakeDamage (ctrl, Damage, damageType, source);
		
		BsHordeCombatController hordeCtrl = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentController as BsHordeCombatController : null;
		// The base result is scaled by the horde's damage-taken multiplier.
		if (hordeCtrl != null) ret *= hordeCtrl.EnemyDamageTakenMultiplier;
		
		return ret;
	}
	
	public override float DealDamage (ActorController ctrl, float Damage, DamageType damageType, UnityEngine.GameObject target) {
		float ret = base.DealDamage (ctrl, Damage, damageType, target);
		
		BsHordeCombatController hordeCtrl = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentController as BsHordeCombatController : null;
		
		if (hordeCtrl != null) {
			BsHordeCombatController.HordeCombatSettings settings = hordeCtrl.HordeSettings;
			// For example, a base of 10 at corrupt wave 3, with a multiplier modifier of 0.1 and a
			// linear modifier of 2, gives 10 × 1.3 + 6 = 19.
			ret = (ret * (1f + settings.CorruptWaveDamageMulModifier * hordeCtrl.CorruptWaveNumber)) + (settings.CorruptWaveDamageLinearModifier * hordeCtrl.CorruptWaveNumber);
		}
		
		return ret;
	}
	
	public override int GetActorModWeightModifier () {
		int ret = base.GetActorModWeightModifier ();

        BsHordeCombatController hordeCtrl = BsSceneController.InstanceExists ? BsSceneController.Instance.CurrentController as BsHordeCombatController : null;
		if (hordeCtrl != null) {
			BsHordeCombatController.HordeCombatSettings settings = hordeCtrl.HordeSettings;
			// The weight grows linearly with CurrentWave and is unchanged when no horde controller
			// is active.
			ret += settings.ActorModWeightWaveModifier * hordeCtrl.CurrentWave;
		}
		
		return ret;
	}
}
