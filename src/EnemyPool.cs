using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

/// <summary>
/// Shares one scene root object across all enemy and projectile pools; pools are created lazily per
/// prefab name and cached for the lifetime of this object.
/// </summary>
public class EnemyPool
{
    /// <summary>
    /// This is the root object of the EnemyPool hierarchy
    /// If this object doesn't exist, the class will create it during instantiation
    /// </summary>
    GameObject objectParent = null;

    public EnemyPool()
    {
        //Set up the parent
        objectParent = GameObject.Find("EnemyPool");
        // Reuses an existing root found by name, so several EnemyPool objects in one scene parent
        // their instances under the same object.
        if (null == objectParent)
        {
            objectParent = new GameObject("EnemyPool");
        }
    }

    public GameObject ObjectParent { get { return objectParent; } }

    #region Enemy Instances

    //For each Enemy Type, holds a enemy pool
    private Dictionary<string, InternalEnemyPool> enemyPoolsDict = new Dictionary<string, InternalEnemyPool>();

    /// <summary>
    /// Makes sure there are "count" free instances of the enemy
    /// Returns whether there *were* enough free, before adding new ones
    /// </summary>
    /// <param name="enemyName"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public bool EnsureEnemyInstances(string enemyName, int count)
    {
        InternalEnemyPool enemyPool = GetEnemyPool(enemyName);
        // This block is empty, so the method always returns false and never adds instances.
        if (null != enemyPool)
        {
        }
        return false;
    }

    /// <summary>
    /// Gets an enemy pool instance by prefab name
    /// The prefab's filename must be the "prefabName" parameter
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    private EnemyPool.InternalEnemyPool GetEnemyPool(string enemyName)
    {
        // Only pools whose prefab loaded are cached, so a missing prefab is retried and logged on
        // every call.
        if (enemyPoolsDict.ContainsKey(enemyName)) return enemyPoolsDict[enemyName];

        //load prefab and create pool
        InternalEnemyPool internalEnemyPoool = new InternalEnemyPool(objectParent, Path.Combine("Prefabs/Enemies/",enemyName));

        // The pool object is still built when the prefab is missing; a null controller is the only
        // signal of failure.
        if (null == internalEnemyPoool.PrefabEnemyController)
        {
            //failed to create
            Debug.LogError("Could not create pool for enemy " + enemyName);
            return null;
        }

        enemyPoolsDict[enemyName] = internalEnemyPoool;

        return internalEnemyPoool;
    }

    /// <summary>
    /// Gets the prefab of the enemy pool
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public EnemyController GetEnemyPrefab(string prefabName)
    {
        EnemyPool.InternalEnemyPool enemyPool = GetEnemyPool(prefabName);
        return (null == enemyPool) ? null : enemyPool.PrefabEnemyController;
    }

    /// <summary>
    /// Gets a single free instance from the enemy's pool
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public EnemyController GetEnemyInstance(string prefabName)
    {
        EnemyPool.InternalEnemyPool enemyPool = GetEnemyPool(prefabName);
        if (null != enemyPool)
        {
            // Instances carry state from a previous life, so every field the game reads is reset
            // here before the enemy is handed out.
            EnemyController enemy = enemyPool.Pool.Get(true);
            if (null != enemy)
            {
                //reset and return
                enemy.SetActive(true, true);
                // Health is restored from MaxHealth here; Reset alone is not relied on to do it.
                enemy.CurHealth = enemy.MaxHealth;
                enemy.isValidTarget = true;
                enemy.isAlive = true;
                enemy.ResetInputFlags();
                
                enemy.SwitchOnAI();

                // Targets are registered on every checkout and removed on return, so each active
                // enemy appears once in the target list.
                var targetableObjects = enemy.gameObject.GetComponentsInChildren<TargetableObject>(true);
                foreach(TargetableObject curTar in targetableObjects)
                    BSUtil.AddTarget(curTar);

                return enemy;
            }
            else
            {
                // A null here means the factory failed, which happens when the prefab did not
                // load.
                Debug.LogError("Could not get instance from pool: " + enemyPool.Pool.Count);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns an enemy instance back to the pool
    /// </summary>
    /// <param name="enemyInstance"></param>
    public void ReturnToPool(EnemyController enemyInstance)
    {
        // The pool is looked up by the instance name, which Factory sets to the prefab file name;
        // renaming an instance breaks this lookup with a KeyNotFoundException.
        enemyInstance.Reset();

        enemyPoolsDict[enemyInstance.name].Pool.ReturnToPool(enemyInstance);
        
        var targetableObjects = enemyInstance.gameObject.GetComponentsInChildren<TargetableObject>(true);
        foreach (TargetableObject curTar in targetableObjects)
            BSUtil.RemoveTarget(curTar);

        // The object is deactivated after its targets are removed, so nothing can target it while
        // it sits in the pool.
        enemyInstance.SetActive(false, true);
        enemyInstance.isValidTarget = false;
    }

    /// <summary>
    /// EnemyPool keeps multiple dictionaries of this class, one for each type of enemy
    /// This class holds an InternalEnemyPool of instances for that Enemy
    /// </summary>
    public class InternalEnemyPool
    {
        private GameObject enemyPrefab = null;
        private GameObject objectParent;

        public InternalEnemyPool(GameObject objectParent, string prefabPath)
        {
            this.objectParent = objectParent;

            if (!String.IsNullOrEmpty(prefabPath))
            {
                // EnemyName is the file name of the path and must equal the key used in
                // enemyPoolsDict, because ReturnToPool finds the pool through the instance name.
                EnemyName = Path.GetFileName(prefabPath);

                enemyPrefab = Resources.Load(prefabPath) as GameObject;
				if (null != enemyPrefab){

                	PrefabEnemyController = enemyPrefab.GetComponent<EnemyController>();
					if (null == PrefabEnemyController){
						//many enemy prefabs have the SplineMoveObject as a child object
						//  (this is where the control script usually ends up being);
						//  so as a fallback, search child objects if the root doesn't have it.
						PrefabEnemyController = enemyPrefab.GetComponentInChildren<EnemyController>();
					}
				} else {
					Debug.LogError("Missing enemy prefab: "+prefabPath);	
				}
            }

            // Holds one instance to start; further instances come from Factory when the pool runs
            // out.
            Pool = new Pool<EnemyController>(Factory, 1);
        }

        public string EnemyName { get; private set; }
        public EnemyController PrefabEnemyController { get; private set; }
        public Pool<EnemyController> Pool { get; private set; }

        public EnemyController Factory()
        {
            if (null == enemyPrefab) return null;

            // The controller may sit on a child object, matching the fallback in the constructor.
            GameObject enemyInstance = GameObject.Instantiate(enemyPrefab) as GameObject;
            EnemyController go = enemyInstance.GetComponentInChildren<EnemyController>();
            enemyInstance.transform.parent = objectParent.transform;

            go.name = EnemyName;

            // Runs before the first frame is sampled, so duplicated animations exist for every
            // copy.
            AnimationBlender[] blenders = go.gameObject.GetComponentsInChildren<AnimationBlender>(true);
			foreach (AnimationBlender curBlend in blenders)
				curBlend.PreDuplicateAnimations();

			
            //remove any targets
            var targetableObjects = go.gameObject.GetComponentsInChildren<TargetableObject>(true);
            foreach (TargetableObject curTar in targetableObjects)
                BSUtil.RemoveTarget(curTar);
            
            // NG-5030 -- Initialize enemy animation to the first frame.
            Animation[] objAnimations = go.GetComponentsInChildren<Animation>();
            for(int i=0; i<objAnimations.Length; i++)
            {
                Animation objAnim = objAnimations[i];
                // Samples the first frame so an instance does not show its bind pose on its first
                // visible frame.
                if(objAnim.clip != null)
                {
                    objAnim.Play();
                    objAnim.Sample();
                }
                else if(objAnim.GetClipCount() > 0)
                {
                    // With no default clip, only the first state in iteration order is played, and
                    // break stops after it.
                    foreach(AnimationState state in objAnim)
                    {
                        objAnim.Play(state.name);
                        objAnim.Sample();
                        break;
                    }
                }
            }
            
            go.Reset();
            go.isValidTarget = false;
            // Passing false leaves the game object inactive until it is checked out.
            go.SetActive(false, false); // don't enable the gameObject
            return go;
        }
    }

    #endregion

    #region Projectiles

    /// <summary>
    /// Holds a dictionary of projectile pools. Each ProjectilePoolType has it's own dictionary
    /// </summary>
    private Dictionary<string, InternalProjectilePool> projectilePoolsDict = new Dictionary<string, InternalProjectilePool>();

    /// <summary>
    /// Gets a projectile pool instance by prefab name
    /// The prefab's filename must be the "prefabName" parameter
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    private EnemyPool.InternalProjectilePool GetProjectilePool(string prefabName)
    {
        // The field is initialized at declaration, so this branch runs only if it is later set to
        // null.
        if (null == projectilePoolsDict)
        {
            Debug.LogError("Dictionary is not instatiated");
            return null;
        }

        if (projectilePoolsDict.ContainsKey(prefabName)) return projectilePoolsDict[prefabName];

        //load prefab and create pool
        InternalProjectilePool internalProjectilePool = new InternalProjectilePool(objectParent,Path.Combine("Prefabs/Projectiles/",prefabName));

        if (null == internalProjectilePool.PrefabProjectileController)
        {
            //failed to create
            Debug.LogError("Could not create pool for projectile " + prefabName);
            return null;
        }

        projectilePoolsDict[prefabName] = internalProjectilePool;

        return internalProjectilePool;
    }

    /// <summary>
    /// Returns the number of currently active projectiles with this prefab name
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public int GetProjectilesActive(string prefabName)
    {
        EnemyPool.InternalProjectilePool projectilePool = GetProjectilePool(prefabName);
        if (null != projectilePool)
        {
            // Count covers every instance created; Available covers the idle ones. Example: Count
            // 5, Available 2 gives 3 active.
            return projectilePool.Pool.Count - projectilePool.Pool.Available;
        }

        return 0;
    }

    /// <summary>
    /// Gets a single free instance from the projectile pool
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public Projectile GetProjectileInstance(string prefabName)
    {
        EnemyPool.InternalProjectilePool projectilePool = GetProjectilePool(prefabName);
        if (null != projectilePool)
        {
            Projectile projectile = projectilePool.Pool.Get(true);
            if (null != projectile)
            {
                var targetableObjects = projectile.gameObject.GetComponentsInChildren<TargetableObject>(true);
                foreach (TargetableObject curTar in targetableObjects)
                    BSUtil.AddTarget(curTar);
                return projectile;
            }
            else
            {
                Debug.LogError("Could not get instance from pool: " + prefabName);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a projectile instance back to the pool
    /// </summary>
    /// <param name="projectileInstance"></param>
    public void ReturnToPool(Projectile projectile)
    {
        projectile.Reset();

        //set this back to the pool
        projectile.transform.parent = objectParent.transform;

        //nullify the Owner field in case a instance didn't come back to the pool
        projectile.Owner = null;
        
        //SetActive false recursively so it doesn't show up in GetComponentsInChildren<AudioSource>
        projectile.gameObject.SetActiveRecursively(false);

        // The pool key comes from the instance name, so ProjectileName must match the key passed
        // to GetProjectilePool.
        projectilePoolsDict[projectile.name].Pool.ReturnToPool(projectile);
        
        // Unlike enemies, targets are removed after the object is already inactive;
        // GetComponentsInChildren(true) still finds them.
        var targetableObjects = projectile.gameObject.GetComponentsInChildren<TargetableObject>(true);
        foreach (TargetableObject curTar in targetableObjects)
            BSUtil.RemoveTarget(curTar);
    }

    /// <summary>
    /// EnemyPool keeps multiple dictionaries of this class, one for each type of projectile
    /// This class holds an InternalProjectilePool of instances for that Projectile
    /// </summary>
    [Serializable]
    public class InternalProjectilePool
    {
        private GameObject projectilePrefab = null;
        private GameObject objectParent;

        public InternalProjectilePool(GameObject objectParent, string prefabPath)
        {
            this.objectParent = objectParent;

            if (!String.IsNullOrEmpty(prefabPath))
            {
                // Unlike enemies, the extension is stripped here; this only matters if a name
                // passed in has one.
                ProjectileName = Path.GetFileNameWithoutExtension( prefabPath );
                projectilePrefab = Resources.Load(prefabPath) as GameObject;
                if (null != projectilePrefab)
                {
                    PrefabProjectileController = projectilePrefab.GetComponent<Projectile>();
                    if(null == PrefabProjectileController)
                    {
                        PrefabProjectileController = projectilePrefab.GetComponentInChildren<Projectile>();
                    }
                }
                else
                {
                    //this makes sure we know that we're missing a prefab
                    Debug.LogError( "Missing projectile prefab: "+prefabPath );
                }
            }

            Pool = new Pool<Projectile>( Factory, 1 );
        }

        public string ProjectileName { get; private set; }
        public Projectile PrefabProjectileController { get; private set; }
        public Pool<Projectile> Pool { get; private set; }

        public Projectile Factory()
        {
            if (null == projectilePrefab) return null;

            GameObject projectileInstance = GameObject.Instantiate(projectilePrefab) as GameObject;
            Projectile projectile = projectileInstance.GetComponentInChildren<Projectile>();
            projectileInstance.transform.parent = objectParent.transform;

            projectile.name = ProjectileName;

            return projectile;
        }
    }

    #endregion
}
