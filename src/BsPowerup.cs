/*
 * Defines timed actor effects granted by inventory items: a base that passes a time limit to
 * ActorEffect, and four subclasses that change spirit gain, movement speed, incoming damage or
 * outgoing damage. Each subclass's AttachEffect first scans the controller's attachedEffects for
 * an instance of its own class. When it finds one, it keeps that instance, raises its
 * timeRemaining to the longer of the two, and returns false instead of attaching a second copy.
 * Effects that change controller values store the originals on attach and write them back in
 * DetachEffect, so attach must come before detach on the same controller.
 */
using System;
using UnityEngine;

[Serializable]
public class BsPowerup : ActorEffect
{
	public BsPowerup(float TimeLimit = -1)
		: base(TimeLimit)
	{
	}
}

public class BsPowerupLoadedDice : BsPowerup
{
	/// <summary>
	/// The goldDice flag only picks which inventory item type is recorded; both variants read the
	/// same Settings fields.
	/// </summary>
	public BsPowerupLoadedDice(Settings settings, bool goldDice = false)
		: base(settings.TimeLimit)
	{
		spiritGainMultiplier = settings.SpiritGainMultiplier;
        InventoryType = goldDice ? InventoryItem.InventoryItemType.GoldDice : InventoryItem.InventoryItemType.LoadedDice;
	}

	private float spiritGainMultiplier, storedSpiritGainMultiplier;

	#region Overrides

	public override bool AttachEffect(ActorController ctrl)
	{
		PlayerController player = ctrl as PlayerController;
		if (player == null)
			return false;

		// A repeated pickup keeps the older instance, so its storedSpiritGainMultiplier, the value
		// from before any dice, is the one restored on detach.
		foreach (ActorEffect e in ctrl.attachedEffects)
		{
			BsPowerupLoadedDice effect = e as BsPowerupLoadedDice;
			if (effect == null) continue;
			effect.timeRemaining = Math.Max(effect.timeRemaining, this.timeRemaining);
			player.spiritGainMultiplier = effect.spiritGainMultiplier;
			return false;
		}

		// Saved before overwriting so DetachEffect can put back whatever multiplier the player
		// had: for example, 1 becomes 2 while active and returns to 1 afterwards.
		this.storedSpiritGainMultiplier = player.spiritGainMultiplier;
		player.spiritGainMultiplier = this.spiritGainMultiplier;

		return base.AttachEffect(ctrl);
	}

	public override void DetachEffect(ActorController ctrl)
	{
		PlayerController player = ctrl as PlayerController;
		player.spiritGainMultiplier = this.storedSpiritGainMultiplier;

		base.DetachEffect(ctrl);
	}

	#endregion

    [Serializable]
    public class Settings
    {
        public float TimeLimit = 5f;
        public float SpiritGainMultiplier = 2;
    }
}

public class BsPowerupMolassesExtract : BsPowerup
{
	public BsPowerupMolassesExtract(Settings settings, bool swiftrootEssence = false)
		: base(settings.TimeLimit)
	{
		boostFactor = settings.BoostFactor;
		InventoryType = swiftrootEssence ? InventoryItem.InventoryItemType.SwiftrootEssence : InventoryItem.InventoryItemType.MolassesExtract;
	}
	private float boostFactor;
    [Serializable]
    public class Settings
    {
        public float TimeLimit = 20f;
        public float BoostFactor = 1.4f;
    }
	float storedWalkSpeed, storedRunSpeed;
	#region Overrides

	public override bool AttachEffect(ActorController ctrl)
	{
		foreach (ActorEffect e in ctrl.attachedEffects)
		{
			BsPowerupMolassesExtract effect = e as BsPowerupMolassesExtract;
			if (effect == null) continue;
			effect.timeRemaining = Math.Max(effect.timeRemaining, this.timeRemaining);		

			// Speeds are rebuilt from the first instance's stored base rather than multiplied
			// again, so boosts do not compound: a run speed of 5 with factor 1.4 becomes 7 on both
			// the first and a repeated pickup, not 9.8.
			ctrl.runSpeed = effect.storedRunSpeed * this.boostFactor;
			ctrl.walkSpeed = effect.storedWalkSpeed * this.boostFactor;
			return false;
		}
		// The unboosted speeds are captured before scaling; DetachEffect restores these exact
		// values instead of dividing by the factor.
		storedRunSpeed = ctrl.runSpeed;
		storedWalkSpeed = ctrl.walkSpeed;
		
		
		ctrl.runSpeed *= this.boostFactor;
		ctrl.walkSpeed *= this.boostFactor;
		ApplyBoostedMoves(ctrl);


		return base.AttachEffect(ctrl);
	}

	public override void DetachEffect(ActorController ctrl)
	{
		ctrl.runSpeed = this.storedRunSpeed;
		ctrl.walkSpeed = this.storedWalkSpeed;
		
		ApplyNormalMoves(ctrl);

		base.DetachEffect(ctrl);
	}

	/// <summary>
	/// Only the player singleton gets move modifiers; on other controllers only the speed fields
	/// change. The inverse is stored alongside (for example, 1 / 1.4 ≈ 0.714), and ResetMoves is
	/// called only after all values are set.
	/// </summary>
	void ApplyBoostedMoves(ActorController ctrl) {
		if (PlayerController.InstanceExists && ctrl == PlayerController.Instance) {
			PlayerController.Instance.moveModifiers.MolassesSpeedBoostValue = boostFactor;
			PlayerController.Instance.moveModifiers.MolassesSpeedInverseBoost = 1f / boostFactor;
			PlayerController.Instance.moveModifiers.MolassesSpeedUp = true;
			PlayerController.Instance.ResetMoves();
		}
	}
	
	
	void ApplyNormalMoves(ActorController ctrl) {
		if (PlayerController.InstanceExists && ctrl == PlayerController.Instance) {
			PlayerController.Instance.moveModifiers.MolassesSpeedUp = false;
			PlayerController.Instance.ResetMoves();
		}
	}

	#endregion

}

public class BsPowerupRabbitsFoot : BsPowerup
{
	public BsPowerupRabbitsFoot(Settings settings, bool protectiveCharm = false)
		: base(settings.TimeLimit)
	{
		InventoryType = protectiveCharm ? InventoryItem.InventoryItemType.ProtectiveCharm : InventoryItem.InventoryItemType.RabbitsFoot;
	}

	#region Overrides

	public override bool AttachEffect(ActorController ctrl)
	{
		foreach (ActorEffect e in ctrl.attachedEffects)
		{
			BsPowerupRabbitsFoot effect = e as BsPowerupRabbitsFoot;
			if (effect == null) continue;
			effect.timeRemaining = Math.Max(effect.timeRemaining, this.timeRemaining);
			return false;
		}

		return base.AttachEffect(ctrl);
	}

	public override float TakeDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject source)
	{
		// block all damage.
		return 0f;
	}

	#endregion

    [Serializable]
    public class Settings
    {
        public float TimeLimit = 5f;
    }
}

public class BsPowerupSnakeOil : BsPowerup
{
	public BsPowerupSnakeOil(Settings settings, bool viperOil = false)
		: base(settings.TimeLimit)
	{
		boostFactor = settings.BoostFactor;
		InventoryType = viperOil ? InventoryItem.InventoryItemType.ViperOil : InventoryItem.InventoryItemType.SnakeOil;
	}
	
	private float boostFactor;

	#region Overrides

	public override bool AttachEffect(ActorController ctrl)
	{
		foreach (ActorEffect e in ctrl.attachedEffects)
		{
			BsPowerupSnakeOil effect = e as BsPowerupSnakeOil;
			if (effect == null) continue;
			effect.timeRemaining = Math.Max(effect.timeRemaining, this.timeRemaining);
			// Unlike the timer, which keeps the longer value, the boost factor is replaced by the
			// newest pickup's, even if that one is smaller.
			effect.boostFactor = this.boostFactor;
			return false;
		}

		return base.AttachEffect(ctrl);
	}

	public override float DealDamage(ActorController ctrl, float Damage, DamageType damageType, GameObject target)
    {
		// Scales outgoing damage: 10 damage with the default factor of 2 becomes 20.
		return Damage * this.boostFactor;
	}

	#endregion

    [Serializable]
    public class Settings
    {
        public float TimeLimit = 5f;
        public float BoostFactor = 2;
    }
}
