/*
 * Runs the minigun animation state. Entry caches the sheriff's gun and the gun's last jam time.
 * Each update returns true to exit outside cabal combat. Otherwise it keeps the sheriff from being
 * a valid target, plays gunjam once for each new jam, and keeps idle running.
 */
using UnityEngine;

public class ASSheriffMinigunning : ASIdle
{
    GunController Gun;
    float LastGunJamResponseTime;


    public ASSheriffMinigunning()
    {
        stateName = "minigunning";
    }

    public override void OnEnter(ActorController ctrl)
    {
        base.OnEnter(ctrl);
        SheriffController Sheriff = ctrl as SheriffController;
        if (Sheriff != null)
        {
            Gun = Sheriff.GunController;
        }
        if (Gun != null)
        {
            // Starting from the current jam time means a jam from before entry does not trigger
            // gunjam.
            LastGunJamResponseTime = Gun.LastJamTime;
        }
    }

    public override bool OnUpdate(ActorController ctrl)
    {
        //Calling this will check timers that has move end
        bool canChangeMove = ctrl.actions.UpdateMove(ctrl);

        SheriffController sheriff = ctrl as SheriffController;


        if (sheriff == null || !sheriff.inCabalCombat)
        {
            return true;
        }

        if (sheriff != null)
        {
            sheriff.isValidTarget = false;
        }

        // Compares jam times so each jam starts gunjam only once.
        if (Gun != null && Gun.LastJamTime > LastGunJamResponseTime)
        {
            sheriff.actions.StartMove(ctrl, "gunjam");
            LastGunJamResponseTime = Gun.LastJamTime;
        }
        else if (sheriff.actions.curMove == null || canChangeMove || (sheriff.actions.curMove.moveName != "idle" && sheriff.actions.curMove.moveName != "gunjam"))
        {
            sheriff.actions.StartMove(sheriff, "idle");
        }

        return false;
    }
}
