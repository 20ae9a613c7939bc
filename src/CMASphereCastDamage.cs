/*
 * Deals damage along a sphere cast from the actor toward its current target. It casts once when
 * the move starts and again on every update until t reaches its end. Targets already hit in this
 * run are skipped unless repeatTargets is set, and hit sounds play only on a target's first hit.
 * Damage is either a fixed value or read from a callback on every cast.
 */
using UnityEngine;
using System.Collections.Generic;


public class CMASphereCastDamage : CMADamage
{
    /// <summary>
    /// Lets the damage be computed from the actor at each cast instead of being fixed at
    /// construction.
    /// </summary>
    public delegate float GetDamageCallback(ActorController ctrl);

    protected float dmg;
    protected GetDamageCallback dmgCallback;
    protected int dmgLvl;
    protected float dmgStunTime;
    protected int dmgStunFrames;
    protected float dmgRange;
    protected bool repeat;
    protected float dur;
    protected int frameDur;
    protected string sound;
    protected float startTime;
    protected float radius;
    protected string effect;
    protected float staggerDist;
    protected string blockSound;
    protected string blockEffect;
    protected DamageType dmgType;
    protected bool blockable;

    /// <summary>
    /// Targets hit since the last Start. Start clears the list, so a target is damaged at most once
    /// per run unless repeat is set.
    /// </summary>
    protected List<TargetableObject> hitTargets= new List<TargetableObject>(); 

    public CMASphereCastDamage( float damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0,
                                float staggerDistance = 0.0f, float damageRange = 2.0f, float sphereRadius = 0.25f,
                                int damageDuration = 0, string hitSound = "hit", string damageEffect = "",
                                string blockedSound = "blocked", string blockedEffect = "", bool repeatTargets = false, bool isBlockable = true )
    {
        dmg = damage;
        dmgCallback = null;
        dmgLvl = damageLevel;
        dmgRange = damageRange;
        radius = sphereRadius;
        repeat = repeatTargets;
        sound = hitSound;
        effect = damageEffect;
        staggerDist = staggerDistance;
        dmgStunFrames = stunFrames;
        frameDur = damageDuration;
        blockSound = blockedSound;
        blockEffect = blockedEffect;
        dmgType = damageType;
        blockable = isBlockable;

    }

    public CMASphereCastDamage(GetDamageCallback damage, DamageType damageType, int damageLevel = 0, int stunFrames = 0,
                               float staggerDistance = 0.0f, float damageRange = 2.0f, float sphereRadius = 0.25f,
                               int damageDuration = 0, string hitSound = "hit", string damageEffect = "",
                               string blockedSound = "blocked", string blockedEffect = "", bool repeatTargets = false, bool isBlockable = true )
    {
        dmg = 0.0f;
        dmgCallback = damage;
        dmgLvl = damageLevel;
        dmgRange = damageRange;
        radius = sphereRadius;
        repeat = repeatTargets;
        sound = hitSound;
        effect = damageEffect;
        staggerDist = staggerDistance;
        dmgStunFrames = stunFrames;
        frameDur = damageDuration;
        blockSound = blockedSound;
        blockEffect = blockedEffect;
        dmgType = damageType;
        blockable = isBlockable;

    }

    protected virtual void DealDamage( ActorController ctrl )
    {
        if( !ctrl.hasTarget || ctrl.curTarget == null )
            return;

        // The cast starts half a unit above the actor. Adding half a unit back to the direction
        // makes its vertical part equal the height difference between actor and target; an actor
        // and target both at y 0 give a level cast.
        Vector3 origin = ctrl.transform.position;
        origin.y += .5f;
        Vector3 direction = ctrl.curTarget.transform.position - origin;
        direction.y += .5f;



        // A callback, when given, replaces the stored damage value on each cast.
        if( dmgCallback != null )
            dmg = dmgCallback( ctrl );

        int hitAmount = 0;
        // SphereCastAll returns every collider the sphere passes within dmgRange, in no guaranteed
        // order.
        RaycastHit[] hits = Physics.SphereCastAll(origin, radius, direction.normalized, dmgRange);
        foreach (RaycastHit hit in hits) {
            TargetableObject trg = hit.collider.GetComponent< TargetableObject>();
            // The actor itself and targets not currently valid are skipped.
            if (trg != null && trg.gameObject != ctrl.gameObject && trg.IsValidTarget) {
                if (repeat || !hitTargets.Contains( trg )){
                    float modifiedDmg = ctrl.ApplyDamageDealtModifiers( dmg, trg.gameObject, dmgType ); 
                    hitAmount++;
                    trg.TakeDamage(ctrl.gameObject, modifiedDmg, dmgLvl, dmgStunTime, effect,blockEffect, staggerDist, dmgType, blockable);
                    // A sound plays only on a target's first hit in this run; the blocked sound is
                    // chosen if the target is blocking.
                    if( !hitTargets.Contains(trg) ){
                        if(!trg.IsBlocking)
                            SoundBank.Play( sound, ctrl.transform.position );
                        else
                            SoundBank.Play( blockSound, ctrl.transform.position );
                    }
                   
                    // With repeat set, the list can hold the same target more than once.
                    hitTargets.Add( trg );
                    ctrl.lastAttackTime = Time.time;
                    ctrl.lastAttackTarget = ctrl.curTarget;
                }
            }


        }

        // For the player's CSS1 or CSS2 moves, a single cast hitting two or more targets counts
        // toward a stats metric. hitAmount counts only this cast's hits, repeats included.
        if( move.moveName == "CSS1" || move.moveName == "CSS2" )
        {

            if( PlayerController.InstanceExists && ctrl == PlayerController.Instance )
            {
                if( hitAmount >= 2 )
                    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.IncrementMetric( "ChargedShotHit2Enemies" );
            }
        }
            
    }

    public override float Start( ActorController ctrl )
    {
        // Negative frame counts skip the conversion, so dmgStunTime and dur keep their earlier
        // values. For example, 6 frames at 1/30 s gives 0.2 s, and the default of 0 frames makes
        // Start return 0.
        if( dmgStunFrames >= 0 )
            dmgStunTime = dmgStunFrames * move.frameTime; // compute stun duration in seconds if required
        if( frameDur >= 0 )
            dur = frameDur * move.frameTime; // compute duration in seconds if required
        hitTargets.Clear();
        startTime = Time.time;

        // Damage is dealt once here, before any Update.
        DealDamage( ctrl );

        base.Start( ctrl );
        return dur;
    }

    public override bool Update( ActorController ctrl, float t )
    {
        bool finished = t >= .99999f;

        // deal damage if we're not done
        if( !finished )
            DealDamage( ctrl );

        // Finishes only when both the base action and this one report done.
        return base.Update( ctrl, t ) && finished;
    }
}
