/*
 * Fades this dust plane out while the game's current state controller is a BsCombatController, and
 * back in otherwise, by scaling the visibility passed to the base distance fade.
 */
using UnityEngine;


public class DustPlaneFadeInOut : DistanceFadeInOut
{
    public float combatViz = 1.0f;
    public const float InvCombatFadeTime = 0.5f;

    public override bool ProcessFadeObject(Camera curCam, float baseViz, int cullLayer)    // true = keep, false = destroy 
    {
        if (SyberioGame.InstanceExists)
        {
            if (BsGame.Instance.CurrentStateController is BsCombatController)
            {
                // combatViz moves 0.5 per second of SyberioGame.DeltaTime and is clamped to 0..1,
                // so a full fade in either direction takes 2 seconds.
                if (combatViz > 0)
                {
                    combatViz -= InvCombatFadeTime * SyberioGame.DeltaTime;
                    combatViz = Mathf.Max(combatViz, 0);
                }
            }
            else if (combatViz < 1)
            {
                combatViz += InvCombatFadeTime * SyberioGame.DeltaTime;
                combatViz = Mathf.Min(combatViz, 1);
            }
        }

        // While combatViz is 0, the base fade receives zero visibility whatever the distance.
        return base.ProcessFadeObject(curCam, baseViz * combatViz, cullLayer);
    }
}
