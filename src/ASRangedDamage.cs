/*
 * When a thrower enters the damage state, any projectile it is still holding is exploded on it and
 * released, so an interrupted throw leaves nothing pending.
 */
using UnityEngine;

public class ASRangedDamage : ASDamage
{
    public ASRangedDamage()
    {
    }

    public override void OnEnter(ActorController ctrl)
    {
        base.OnEnter(ctrl);

        if (ctrl.ThrowingProjectile != null)
        {
            ctrl.ThrowingProjectile.Explode(ctrl, true);
            ctrl.ThrowingProjectile = null;
        }
    }
}
