/*
 * Grants store unlocks when the trigger fires: any combination of one technique, one upgrade and
 * one item, each switched on by its own bool. Nothing happens without BSPlayerStats.
 */
using UnityEngine;

public class BsUnlockStoreItemTrigger : BsTriggerBehavior
{
	public BsTechniques TechniqueToUnlock;
	public bool UnlockTechnique = false;
	public Upgrade UpgradeToUnlock;
	public bool UnlockUpgrade = false;
	public int MaxUpgradeUnlockLevel;
	public InventoryItem.InventoryItemType ItemToUnlock;
	public bool UnlockItem = false;
	
	public bool awardSingleFree = false;
	
	public override void OnTriggerActivated()
	{
		if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			if(UnlockTechnique)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockTechnique(TechniqueToUnlock, true, false, awardSingleFree);
			}
			
			if(UnlockUpgrade)
			{
                // The upgrade unlocks only while its current level is at or below
                // MaxUpgradeUnlockLevel. With a max of 2, level 2 still passes and level 3 is
                // skipped. awardSingleFree is not passed to this call, unlike the technique and
                // item unlocks.
                if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(UpgradeToUnlock) <= MaxUpgradeUnlockLevel)
				    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockUpgrade(UpgradeToUnlock, true, false);
			}
			
			if(UnlockItem)
			{
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UnlockItem(ItemToUnlock, true, false, awardSingleFree);
			}
		}
	}
}
