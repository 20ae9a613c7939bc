/*
 * List-item container tagged with an Upgrade value, NumUpgrades until assigned.
 */
using UnityEngine;

public class BsUIUpgradeItem : UIListItemContainer
{
    public Upgrade Type = Upgrade.NumUpgrades;
}
