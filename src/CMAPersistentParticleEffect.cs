/*
 * Attaches a particle effect to a StoreWilliam actor when a combat move starts, placed relative to
 * an attach point with an optional position and rotation. Any other controller gets nothing. Like
 * the custom-effect action, it has no OnMoveEnded override, so this action never removes the
 * effect.
 */
using UnityEngine;

/// <summary>
/// Spawns persistent particle out of the character.
/// </summary>
public class CMAPersistentParticleEffect : CombatMoveAction
{
    string MoveName = "";
    Transform AttachPoint = null;
    Vector3 Position = Vector3.zero;
    Quaternion Rotation = Quaternion.identity;

    /// <summary>
    /// The shorter form passes a zero position and an identity rotation.
    /// </summary>
    public CMAPersistentParticleEffect(string MoveName, Transform AttachPoint)
    {
        this.MoveName = MoveName;
        this.AttachPoint = AttachPoint;
        Position = Vector3.zero;
        Rotation = Quaternion.identity;
    }

    public CMAPersistentParticleEffect(string MoveName, Transform AttachPoint, Vector3 Position, Quaternion Rotation)
    {
        this.MoveName = MoveName;
        this.AttachPoint = AttachPoint;
        this.Position = Position;
        this.Rotation = Rotation;
    }

    public override float Start(ActorController ctrl)
    {
        StoreWilliam thisSW = ctrl as StoreWilliam;
        if (thisSW != null)
        {
            thisSW.AttachParticleEffect(MoveName, AttachPoint, Position, Rotation);
        }

        return base.Start(ctrl);
    }
}
