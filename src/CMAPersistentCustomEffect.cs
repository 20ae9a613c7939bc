/*
 * Attaches a custom effect to a StoreWilliam actor when a combat move starts, using the given
 * attach point, offset and rotation. Other controllers get nothing. This action does not override
 * OnMoveEnded, so it never removes the effect itself; ASPose.OnEnter calls
 * CancelPersistentEffects.
 */
using UnityEngine;

/// <summary>
/// Spawns persistent custom effect out of the character.
/// </summary>
public class CMAPersistentCustomEffect : CombatMoveAction
{
    string MoveName = "";
    Transform AttachPoint = null;
    Vector3 AttachOffset = Vector3.zero;
    Quaternion AttachRotation = Quaternion.identity;

    public CMAPersistentCustomEffect(string MoveName, Transform AttachPoint, Vector3 Offset, Quaternion Rotation)
    {
        this.MoveName = MoveName;
        this.AttachPoint = AttachPoint;
        AttachOffset = Offset;
        AttachRotation = Rotation;
    }

    public override float Start(ActorController ctrl)
    {
        StoreWilliam thisSW = ctrl as StoreWilliam;
        if(thisSW != null)
        {
            thisSW.AttachCustomEffect(MoveName, AttachPoint, AttachOffset, AttachRotation);
        }

        return base.Start(ctrl);
    }
}
