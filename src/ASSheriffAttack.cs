/*
 * Raises the controller's damage-react floor to 4 for the length of an attack. On leave it
 * restores defaultMinDamageReactLevel, so the 0 that the huffing state puts there applies after an
 * attack during a huff.
 */
using UnityEngine;

public class ASSheriffAttack : ASAttack
{
    public ASSheriffAttack()
    {
    }

    public override void OnEnter(ActorController ctrl)
    {
        base.OnEnter(ctrl);
        ctrl.minDamageReactLevel = 4;
    }

    public override void OnLeave(ActorController ctrl)
    {
        base.OnLeave(ctrl);
        //Put back on when done attacking
        ctrl.minDamageReactLevel = ctrl.defaultMinDamageReactLevel;
    }

}
