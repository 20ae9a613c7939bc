/*
 * Runs a boss shooting-gallery round. On activation it spawns a sheriff at SheriffPosition, gives
 * him the shared Gun, and takes him out of the enemies list so he cannot be shot. It then starts
 * the gun at a point 3 units to one side of StartPos. The round ends once the gun has jammed
 * NumberOfGunJamsToWin times or the base end condition holds. Despawning and ending combat both
 * return the sheriff to the enemy pool, clear the reference and reset the gun.
 */
using System;
using UnityEngine;

//turns on/off area acts as "Controller"
public class BsBossShootingGalleryController : BsShootingGalleryController
{
    public GunController Gun;
    public Transform SheriffPosition;
    public EnemyController SheriffPrefab;
    public int NumberOfGunJamsToWin = 3;
    private SheriffController Sheriff;

    public override void SetActive(bool active, bool forceSet)
    {
        // Activating again while this is already the parent's current controller returns before
        // the base call, so no second sheriff is spawned and the gun is not restarted.
        if (active && (ParentController.CurrentController == this))
        {
            // stay active infinitely! activating may happen as we're in the process of deactivating
            return;
        }
        base.SetActive(active, forceSet);

        if (!active && Gun != null)
        {
            Gun.Reset();
        }
        if (active && (SheriffPosition != null))
        {
            // Requires SheriffPrefab to be set whenever SheriffPosition is set, since its Name is
            // read here.
            EnemyController sheriff = SpawnEnemy(SheriffPrefab.Name, SheriffPosition.position, false, false);
            // If the spawned enemy is not a SheriffController, the cast gives null: he stays in
            // enemies and is never linked to the gun.
            Sheriff = sheriff as SheriffController;
            if (Sheriff != null)
            {
                Sheriff.inCabalCombat = true;
                Sheriff.GunController = Gun;
                // don't allow the sheriff to be shot
                for(int i = 0; i <  enemies.Count; ++i)
                {
                    if(enemies[i].ActorController == sheriff)
                    {
                        // Only the first matching entry is removed. The break also stops the index
                        // walk after the list has shifted.
                        enemies.RemoveAt(i);
                        break;
                    }
                }
            }
            // The gun is started only while it is not firing, so activating mid-fire leaves it
            // where it is.
            if (Gun != null && Gun.gunState == GunController.GunState.NotFiring)
            {
                Vector3 gunPos = StartPos.position;
                // Integer Random.Range(0, 2) returns 0 or 1 with equal odds. A 1 picks the left of
                // StartPos and a 0 picks the right.
                Vector3 startShootingDir = (UnityEngine.Random.Range(0, 2) == 1) ? (-StartPos.right) : (StartPos.right);
                // Example: StartPos at (0,0,0) with right (1,0,0) and a roll of 1 gives a gun
                // position of (-3,0,0).
                gunPos = StartPos.position + startShootingDir.normalized * 3.0f; // pull it back a bit
                Gun.OnStart(gunPos);
            }
        }
    }

    public override void DespawnEnemies()
    {
        base.DespawnEnemies();
        if (Sheriff != null)
        {
            // The sheriff was taken out of enemies, so he is returned here through his own
            // reference. Nulling him keeps EndCombat from returning him a second time.
            BsSceneController.Instance.EnemyPool.ReturnToPool(Sheriff);
            Sheriff = null;
        }
        if (Gun != null)
        {
            Gun.Reset();
        }
    }
    protected override void Update()
    {
        base.Update();
    }
    protected override bool isFightOver()
    {
        bool outcome = false;
        if (Gun != null)
        {
            // With NumberOfGunJamsToWin 3, two jams give false and three give true. With no Gun,
            // only the base condition decides.
            outcome = Gun.NumberOfJams >= NumberOfGunJamsToWin;
        }
        return outcome || base.isFightOver();
    }
    protected override void EndCombat(BsSceneStateController wonController, BsTrigger wonTrigger)
    {
        if (Sheriff != null)
        {
            BsSceneController.Instance.EnemyPool.ReturnToPool(Sheriff);
            Sheriff = null;
        }
        if (Gun != null)
        {
            Gun.Reset();
        }
        base.EndCombat(wonController, wonTrigger);
    }
}
