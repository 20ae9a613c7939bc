/*
 * Instantiates a configured list of Resources prefabs in Awake as children of this object. There
 * is no caching, so each call creates a new copy. Each path first passes through
 * SyberioUtils.GetAssetPathForIdealQuality. A failed load logs an error unless that entry has
 * FailOk set.
 */
using UnityEngine;
using System;

[AddComponentMenu("Syberio/Helpers/Prefab Factory")]
public class SyberioPrefabFactory : MonoBehaviour
{
	[Serializable]
	public class PrefabInfo
	{
		public string Path;
		public bool FailOk;
	}

	public PrefabInfo[] PrefabsToInstantiate;
	public bool DebugLogging = false;

	public void Awake()
	{
		if (PrefabsToInstantiate != null)
		{
			foreach (PrefabInfo curInfo in PrefabsToInstantiate)
			{
				InstantiatePrefab(curInfo);
			}
		}
	}

	public GameObject InstantiatePrefab(PrefabInfo info)
	{
		if (info != null && !string.IsNullOrEmpty(info.Path))
		{
			// The adjusted path is what gets loaded, but the error message reports the configured
			// path.
			string path = SyberioUtils.GetAssetPathForIdealQuality(info.Path, false, false);
			float loadTime = Time.realtimeSinceStartup;
			GameObject loadedPrefab = Resources.Load(path) as GameObject;
			if (loadedPrefab != null)
			{
				GameObject result = GameObject.Instantiate(loadedPrefab) as GameObject;

				if (result != null)
				{
					result.name = loadedPrefab.name;
					// Parented to this object, so it is destroyed along with it.
					result.transform.parent = this.transform;

					if (DebugLogging)
					{
						// The reported time covers both loading and instantiating.
						Debug.Log("Instantiated required prefab " + loadedPrefab.name + " in " + (Time.realtimeSinceStartup - loadTime) + " seconds", result);
					}

					return result;
				}
			}

			if (info.FailOk == false)
			{
				Debug.LogError("Failed to instantiate required prefab: " + info.Path);
			}
		}

		return null;
	}
}
