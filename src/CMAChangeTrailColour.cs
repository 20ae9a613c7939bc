/*
 * Swaps a StoreWilliam actor's trail texture for the length of a combat move, then restores the
 * texture it had before once the move ends. Other controller types are left untouched.
 */
using UnityEngine;

public class CMAChangeTrailColour : CombatMoveAction
{
    Texture newTex;
    Texture previousTex;

    public CMAChangeTrailColour(Texture newTrailTex) : base()
    {
        newTex = newTrailTex;
    }

    public override float Start(ActorController ctrl)
    {
        StoreWilliam thisSW = ctrl as StoreWilliam;
        if(thisSW != null)
        {
            // Saved on each Start so that OnMoveEnded puts back whatever was set before this move.
            previousTex = thisSW.GetTrailTexture();
            thisSW.SetTrailTexture(newTex);
        }

        return base.Start(ctrl);
    }

    public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
    {
        base.OnMoveEnded(ctrl, naturalEnd);

        StoreWilliam thisSW = ctrl as StoreWilliam;
        if (thisSW != null)
        {
            thisSW.SetTrailTexture(previousTex);
        }
    }
}
