/*
 * Builds a melee lunge technique that must have an enemy targeted before it starts. Activate keeps
 * the current target if it carries an ActorController; otherwise, when the target may change, it
 * targets the nearest living, valid enemy of the current combat controller. OnStart builds a timed
 * move that turns the player toward the target and casts on frame 19 while moving relative to that
 * target. On frame 22 it deals HeavyMelee sphere-cast damage computed by GetDamage, then registers
 * the move with a style lookup.
 */
using UnityEngine;

[System.Serializable()]
public class BsTechImpale : BsTechnique
{
    public float DamagePerSpirit;
    
    public override BsTechniques TechniqueType   { 
        get { return BsTechniques.Impale; } 
    }
    
    public override bool  Activate (PlayerController playerObject, ref string stateName)
    {
        // Ensure that an object is targeted.
        if (!playerObject.hasTarget || playerObject.curTarget.GetComponent<ActorController>() == null) {
            if (!playerObject.canChangeTarget)
                return false;
            
            // Any current controller that is not a BsCombatController makes the as-cast yield
            // null, and activation fails.
            BsCombatController combatController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCombatController;
            if (combatController == null)
                return false;
            
            float closestDistance = float.MaxValue;
            ActorController targetActor = null;
            foreach (BsSceneStateController.StateControllerActor enemy in combatController.enemies) {
                // Its gotta be alive.
                if (!enemy.ActorController.isAlive || !enemy.ActorController.isValidTarget) {
                    continue;
                }      
                
                // Get the distance. We want the closest actor.
                Vector3 S = enemy.ActorController.transform.position - playerObject.transform.position;
                // Squared distance keeps the nearest-first ordering; for example, 2 and 5 units
                // compare as 4 and 25. With strict <, a tie keeps the earlier enemy in the list.
                float mag = S.sqrMagnitude;
                if (mag < closestDistance) {
                    closestDistance = mag;
                    targetActor = enemy.ActorController;
                }
            }
            
            // Set it.
            if (targetActor != null) {
                playerObject.SetTarget(targetActor.TargetableInstance);
            } else {
                // With no candidate the technique does not start, because the move's rotation and
                // lunge both reference the target.
                return false;
            }            
        }
        
        return base.Activate (playerObject, ref stateName);
    }
    
    public override string OnStart ()
    {
        base.OnStart ();
        CreateMove ();
        return "techimpale";
    }

    public void CreateMove ()
    {
        CombatMove Move = new CombatMove ("techimpale", 0.04f);

        // Frame 0
        {
            Move.AddAction (0, new CMAPlaySound ("rendasundercharge", false, true));
            Move.AddAction (0, new CMAAnim ("Rend_Assunder", 1.0f, 0, 0, 0, true, true,3, false, false, true));
            Move.AddAction (0, new CMAResetInput ());
            Move.AddAction (0, new CMADisableDamage (true));
            // Turn speed is zeroed while CMARotate turns the player toward the target chosen in
            // Activate.
            Move.AddAction (0, new CMASetTurnSpeed (0, 0));
            Move.AddAction (0, new CMARotate (0, 8, CMARotate.RotateReference.TARGET));
            
            // Allow all cancels
            Move.AddAction (0, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.TRUE,
                                                     CMAAdjustCancels.FlagChange.FALSE));
        }
        
        // Frame 18
        {
            // The blade particles start one frame before the cast.
            Move.AddAction (18, new CMARepeatingParticles ("Rend", BSUtil.FindChildTransform (player.gameObject, "Gunblade"), new Vector3 (-0.65f, 0.0f, 0.0f), Quaternion.identity, 6));
        }
        
        // Frame 19
        {
            Move.AddAction (19, new CMACastTechnique ());
            // The lunge is measured relative to the target, which is why Activate will not run
            // without one.
            Move.AddAction (19, new CMAMove (new Vector2 (0.0f, -1.1f), 5, CMAMove.MoveReference.TARGET_RELATIVE, false, 0));
            // From the cast onward, dodging cannot cancel the lunge.
            Move.AddAction (19, new CMASetDodgeCancel (false));
        }
        
        // Frame 22
        {
            Move.AddAction (22, new CMABlurDOF (0.1f));
            Move.AddAction (22, new CMACameraShake (1.0f, 0.07f, 
                                                    new Vector2 (-12.0f, 5.0f), 0.35f));
            // The damage type is HeavyMelee, so the ranged-only rounds effects do not modify this
            // hit.
            Move.AddAction (22, new CMASphereCastDamage (GetDamage, DamageType.HeavyMelee, 2, 10, 
                                        3, 2.25f, 0.5f, 3, "hitmelestab", "fireBladeHit","blockedblade", 
                                                         string.Empty));
        }
        
        // Frame 26
        {
            // Re-enables the damage that was disabled on frame 0, four frames after the strike.
            Move.AddAction (26, new CMAEnableDamage ());
        }
        
        // Frame 27
        {
            // Allow only attack cancel (any cancel cancels all subsequent cancels).
            Move.AddAction (27, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE));
        }
        
        //  Frame 35
        {
            //  Resets the input buffer after the time for cancels
            //  has finished.
            Move.AddAction (35, new CMAResetInput ());
        }
        
        player.actions.AddMove (Move);
        // Maps the move name to its style category so that style points can be looked up for this
        // move.
        player.AddMoveStyleLookup (Move.moveName, PlayerController.MoveStyle.TechniqueImpale);
    }
    
    public float GetDamage (ActorController ctrl)
    {
        Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();        
        // Example: DamagePerSpirit 8, SpiritUsed 3 and techniqueDamageScale 1 give 24.
        return DamagePerSpirit * SpiritUsed * attr.techniqueDamageScale;
    }
}
