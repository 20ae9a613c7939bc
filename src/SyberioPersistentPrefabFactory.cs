/*
 * Loads prefabs from Resources and instantiates each one once per path. The copies are parented
 * under a holder object that survives scene loads, and later requests for the same path return the
 * cached copy. Awake creates the holder if needed, then instantiates every path listed on the
 * component.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Syberio/Helpers/Persistent Prefab Factory")]
public class SyberioPersistentPrefabFactory : MonoBehaviour
{
	public string[] PrefabPathsToInstantiate;
	/// <summary>
	/// Static, so the cache and holder are shared by every instance and last across scenes.
	/// </summary>
	private static Dictionary<string, GameObject> createdPrefabs = new Dictionary<string, GameObject>();

	static GameObject holder = null;

	public void Awake()
	{
		if(null == holder)
		{
			holder = new GameObject("PersistentPrefabs");

			DontDestroyOnLoad(holder);
		}

		if (PrefabPathsToInstantiate != null)
		{
			foreach (string curPath in PrefabPathsToInstantiate)
			{
				InstantiatePrefab(curPath);
			}
		}
	}

	static public GameObject InstantiatePrefab(string path, GameObject parent = null, bool failOK = false)
	{
		if (!string.IsNullOrEmpty(path))
		{
			GameObject result;
			// A cached copy is returned as is, even when a different parent is passed.
			if(createdPrefabs.TryGetValue(path, out result))
			{
				return result;
			}

			float loadTime = Time.realtimeSinceStartup;

			GameObject loadedPrefab = Resources.Load(path) as GameObject;

			loadTime = Time.realtimeSinceStartup - loadTime;
			float instantiateTime = Time.realtimeSinceStartup;

			if (loadedPrefab != null)
			{
				result = GameObject.Instantiate(loadedPrefab) as GameObject;

				if (result != null)
				{
					result.name = loadedPrefab.name;
					if(parent == null)
						parent = holder;
					result.transform.parent = parent.transform;

					createdPrefabs[path] = result;

					instantiateTime = Time.realtimeSinceStartup - instantiateTime;

					return result;
				}
			}

			// Failed paths are not cached, so a later call tries loading again.
			if (failOK == false)
			{
				Debug.LogError("Failed to instantiate required prefab: " + path);
			}
		}

		return null;
	}
}
