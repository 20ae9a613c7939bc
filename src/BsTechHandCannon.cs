/*
 * Builds a charged ranged shot technique that must have an enemy targeted before it starts.
 * Activate keeps the current target only if it carries an ActorController and is not a
 * GunController inside the boss shooting gallery scene. Otherwise, when the target may change, it
 * picks the nearest living, valid enemy of the current combat controller and targets it before
 * calling the base activation. OnStart builds a timed move that turns the player toward that
 * target, fires a sphere-cast of HeavyRanged damage on frame 12 using GetDamage, and registers the
 * move with a style lookup.
 */
using UnityEngine;

[System.Serializable()]
public class BsTechHandCannon : BsTechnique
{
    public float    DamagePerSpirit;
    
    public override BsTechniques TechniqueType   { 
        get { return BsTechniques.HandCannon; } 
    }
    
    public override bool  Activate (PlayerController playerObject, ref string stateName)
    {
        // Ensure that an object is targeted.
        bool targetValid = playerObject.hasTarget && playerObject.curTarget.GetComponent<ActorController>() != null;
        
        // In the boss shooting gallery, a target carrying a GunController counts as invalid even
        // if it has an ActorController. This forces the nearest-enemy search below.
        if (playerObject.hasTarget && playerObject.curTarget != null &&
            SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists &&
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController is BsBossShootingGalleryController &&
            playerObject.curTarget.GetComponent<GunController>() != null) {
            targetValid = false;
        }
        
        if (!targetValid) {
            // If the target may not change, activation fails instead of going ahead against an
            // invalid target.
            if (!playerObject.canChangeTarget)
                return false;
            
            BsCombatController combatController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController as BsCombatController;
            // Any current controller that is not a BsCombatController makes the as-cast yield
            // null, and activation fails.
            if (combatController == null)
                return false;
            
            // Squared distances are compared, which keeps the same ordering without a square root.
            // For example, enemies at 3 and 4 units give 9 and 16, so the 3-unit enemy wins.
            // Because the test uses strict <, a tie keeps the enemy that comes first in the list.
            float closestDistance = float.MaxValue;
            ActorController targetActor = null;
            foreach (BsSceneStateController.StateControllerActor enemy in combatController.enemies) {
                // Its gotta be alive.
                if (!enemy.ActorController.isAlive || !enemy.ActorController.isValidTarget) {
                    continue;
                }      
                
                // Get the distance. We want the closest actor.
                Vector3 S = enemy.ActorController.transform.position - playerObject.transform.position;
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
                // With no candidate the method returns before base.Activate, so the technique does
                // not start.
                return false;
            }
        }
        
        // Base activation is reached only once a valid target is set.
        return base.Activate (playerObject, ref stateName);
    }
    
    public override string OnStart ()
    {   
        base.OnStart ();
        CreateMove ();
        return "techhandcannon";
    }
    
    public void CreateMove ()
    {
        CombatMove Move = new CombatMove ("techhandcannon", 0.04f);
        
        // Frame 0
        {   
            Move.AddAction (0, new CMAPlaySound ("killshotcharge", false, true));
            Move.AddAction (0, new CMAAnim ("Charged_Shot2", 1.0f, 0, 0, 0, true, false, 2, false, false, true));            
            Move.AddAction (0, new CMAResetInput ());
            Move.AddAction (0, new CMADisableDamage (true));
            // Facing is driven by CMARotate, which references the target chosen in Activate; turn
            // speed is set to zero alongside it.
            Move.AddAction (0, new CMASetTurnSpeed (0, 0));
            Move.AddAction (0, new CMARotate (0, 8, CMARotate.RotateReference.TARGET));
            Move.AddAction (0, new CMARepeatingParticles ("flameCharge2", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3 (-0.0368f,-0.0102f,0.0061f), Quaternion.identity, 14));
                
            // Allow all cancels
            Move.AddAction (0, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE,
                                                     CMAAdjustCancels.FlagChange.FALSE));
        }   
            
        // Frame 11
        {
            // A second, short rotation toward the target happens one frame before the shot.
            Move.AddAction (11, new CMARotate (0, 1, CMARotate.RotateReference.TARGET));
        }   
            
        // Frame 12
        {   
            // The cast, the shot effects and the damage all happen on the same frame.
            Move.AddAction (12, new CMACastTechnique ());
            Move.AddAction (12, new CMAPlaySound ("revolvershot", false, true));
            Move.AddAction (12, new CMAParticles ("muzzleFlashCharged1", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3 (-0.0368f,-0.0102f,0.0061f), Quaternion.Euler(0f, 180f, -10)));
            Move.AddAction (12, new CMAAnim ("Charged_Shot3", 1.0f, 0, 0, 4, true, true, 0, true, false, true));            
            Move.AddAction (12, new CMACustomEffect ("fireFlashLarge", BSUtil.FindChildTransform (player.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3 (-0.0368f,-0.0102f,0.0061f), Quaternion.identity, false, -1));
            Move.AddAction (12, new CMABlurDOF (0.1f));
            Move.AddAction (12, new CMACameraShake (1.0f, 0.07f, 
                                                    new Vector2 (4.0f, 12.0f), 0.35f));
            // GetDamage is passed as a callback, and the damage type is HeavyRanged. That is one
            // of the two types the rounds effects in BsTechHollowPointRounds and
            // BsTechIncendiaryRounds modify, so an active rounds effect also changes this shot.
            Move.AddAction (12, new CMASphereCastDamage (GetDamage, DamageType.HeavyRanged, 1, 10, 0.5f, 50.0f, 0.3f, 
                                        0, "hitbullet", "impactCharged1", "blockedbullet", string.Empty));
        }   
            
        // Frame 13
        {
            // Allow only attack cancel (any cancel cancels all subsequent cancels).
            Move.AddAction (13, new CMAAdjustCancels (CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE,
                                                      CMAAdjustCancels.FlagChange.TRUE,
                                                      CMAAdjustCancels.FlagChange.FALSE));
        }   
            
        // Frame 32
        {   
            // From frame 32 a block can cancel the recovery.
            Move.AddAction (32, new CMASetBlockCancel (true));
        }   
            
        // Frame 33
        {
            Move.AddAction (33, new CMAResetInput ());
            // Re-enables the damage that was disabled on frame 0, together with the final input
            // reset.
            Move.AddAction (33, new CMAEnableDamage ());
        }   
            
        
        player.actions.AddMove (Move);
        // Maps the move name to its style category so that style points can be looked up for this
        // move.
        player.AddMoveStyleLookup (Move.moveName, PlayerController.MoveStyle.TechniqueChargedHandCannon);
    }   
    
    public float GetDamage (ActorController ctrl)
    {
        Gunblade.CombatAttributes attr = PlayerController.Instance.GetGunbladeAttributes ();        
        // Example: DamagePerSpirit 10, SpiritUsed 2 and techniqueDamageScale 1.5 give 30.
        return DamagePerSpirit * SpiritUsed * attr.techniqueDamageScale;
    }
}
