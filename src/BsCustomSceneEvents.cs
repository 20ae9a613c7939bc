/*
 * Scene event handlers that each apply one entry, picked by index, from the serialized arrays
 * below: a slow-motion preset, a fog preset, a lightmap set, a reflection toggle, a burn group, or
 * moving a gunblade between hand and holster. Apart from ReplaceGunblade, each handler does
 * nothing when its array is null or the index is past its end. The gunblades array is shared
 * state: ReplaceGunblade swaps in a new transform, so later DrawWeapon and HolsterWeapon calls
 * move the new object.
 */
using UnityEngine;

public class BsCustomSceneEvents : MonoBehaviour
{
	[System.Serializable]
	public class CustomFogSetting
	{
		public Color color = Color.black;
		public float near = 1.0f;
		public float far = 100.0f;

		/// <summary>
		/// Writes to the global RenderSettings, so the preset stays in force for the whole scene
		/// until another fog preset is applied.
		/// </summary>
		public void Set()
		{
			RenderSettings.fogColor = color;
			RenderSettings.fogStartDistance = near;
			RenderSettings.fogEndDistance = far;
		}
	}

	[System.Serializable]
	public class BurnGroup
	{
		public GameObject[] gameObjects;

		/// <summary>
		/// Sets OnFire on every listed object that has a BurnAwayController; null entries and
		/// objects without the controller are skipped.
		/// </summary>
		public void Start()
		{
			for(int i = 0; i < gameObjects.Length; ++i)
			{
				if (gameObjects[i] != null)
				{
					var bac = gameObjects[i].GetComponent<BurnAwayController>();
					if (bac != null)
					{
						bac.OnFire = true;
					}
				}
			}
		}
	}

	public BsSceneController sceneController;
	public LightmapDataController lightmapController;
	/// <summary>
	/// Each Vector4 is one preset whose x, y, z and w are passed in that order to SlowMo.Set.
	/// </summary>
	public Vector4[] slowMoConfigs;
	public BsCustomSceneEvents.CustomFogSetting[] fogSettings;
	public BsCustomSceneEvents.BurnGroup[] burnGroups;
	public GameObject[] dynamicReflectiveObjects;
	public Transform[] gunblades;
	public Transform[] holsters;
	public Transform[] hands;
	
	//-----------------------------------------------------------------------------
	// Enable Reflection
	//-----------------------------------------------------------------------------
	private void EnableReflectiveObject(int config)
	{
		// The index selects one object; if it has no CanReflect component, the call is a no-op.
		if(dynamicReflectiveObjects != null && config < dynamicReflectiveObjects.Length)
		{
			CanReflect cr = dynamicReflectiveObjects[config].GetComponent(typeof(CanReflect)) as CanReflect;
			if(cr != null)
				cr.SetReflectStatus(true);
		}
	}
	
	//-----------------------------------------------------------------------------
	// Disable Reflection
	//-----------------------------------------------------------------------------
	private void DisableReflectiveObject(int config)
	{
		if(dynamicReflectiveObjects != null && config < dynamicReflectiveObjects.Length)
		{
			CanReflect cr = dynamicReflectiveObjects[config].GetComponent(typeof(CanReflect)) as CanReflect;
			if(cr != null)
				cr.SetReflectStatus(false);
		}
	}
	
	//-----------------------------------------------------------------------------
	// Set Slowmo
	//-----------------------------------------------------------------------------
	private void SetSlowMotion(int config)
	{
		if(slowMoConfigs != null && config < slowMoConfigs.Length)
		{
			sceneController.SlowMo.Set(slowMoConfigs[config].x,
										slowMoConfigs[config].y,
										slowMoConfigs[config].z,
										slowMoConfigs[config].w);
		}
	}
	
	//-----------------------------------------------------------------------------
	// Set Fog
	//-----------------------------------------------------------------------------
	private void SetFog(int config)
	{
		// When the platform disallows fog, the current fog state is left untouched even for a
		// valid index.
		if(PlatformQualitySettings.AllowFog && fogSettings != null && config < fogSettings.Length)
			fogSettings[config].Set();
	}

	private void StartBurnGroup(int config)
	{
		if (burnGroups != null && config < burnGroups.Length)
		{
			burnGroups[config].Start();
		}
	}
	
	//-----------------------------------------------------------------------------
	// Set Lightmap
	//-----------------------------------------------------------------------------
	private void SetLightmapSet(int lmSet)
	{
		if(lightmapController != null)
		{
			// Skipped entirely when no lightmap controller is assigned; the second argument is
			// always passed as -1.0f.
			lightmapController.SetLightmapSet(lmSet, -1.0f);
		}
	}
	
	private void StartCutscene3CEvilMood()
	{
		// Mood changes need the singleton to exist, so scenes without a BsEvilMoodController skip
		// them silently.
		if (SyberioExplicitSingletonComponent<BsEvilMoodController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsEvilMoodController>.Instance.StartEvilMood(BsEvilMoodController.MoodType.Global, 3.0f, 0.0f, 1.0f, BsEvilMoodController.UpdateMethod.Pow);
		}
	}
	
	private void EndCutscene3CEvilMood()
	{
		if (SyberioExplicitSingletonComponent<BsEvilMoodController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsEvilMoodController>.Instance.EndEvilMood(BsEvilMoodController.MoodType.Global, 3.0f, BsEvilMoodController.UpdateMethod.Pow);
		}
	}

	private void StartCutscene25EvilMood()
	{
		if (SyberioExplicitSingletonComponent<BsEvilMoodController>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsEvilMoodController>.Instance.StartEvilMood(BsEvilMoodController.MoodType.Global, 1.0f, 0.5f, 0.5f, BsEvilMoodController.UpdateMethod.Linear);
		}
	}
	

	private void DrawWeapon(int index)
	{			
		// Hands, holsters and gunblades are parallel arrays: gunblade i belongs to hand i and
		// holster i. Zeroing the local pose snaps the blade to the new parent's origin.
		if(hands != null && gunblades != null && hands.Length > index && gunblades.Length > index)
		{
			Transform item = gunblades[index].transform;

			item.transform.parent = hands[index];
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
		}
	}
	
	private void HolsterWeapon(int index)
	{			
		if(holsters != null && gunblades != null && holsters.Length > index && gunblades.Length > index)
		{
			Transform item = gunblades[index].transform;
			
			item.transform.parent = holsters[index];
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
		}
	}

	public void ReplaceGunblade(EquipmentReplicator.SlotPlaceholder placeholder, GameObject newGunblade)
	{
		// The slot is found by matching the placeholder's transform against the tracked gunblades;
		// with no match, nothing changes.
		int index = -1;
		for (int i = 0; i < gunblades.Length; ++i)
		{
			if (placeholder.placeholder.transform == gunblades[i])
			{
				index = i;
				break;
			}
		}

		if (index < 0) return;
				
		// The new blade takes over the old blade's hand and local pose only if the old one is
		// currently held. Otherwise the new blade keeps its own parent until the next draw or
		// holster.
		if (gunblades[index].parent == hands[index])
		{
			newGunblade.transform.parent = hands[index];
			newGunblade.transform.localPosition = gunblades[index].localPosition;
			newGunblade.transform.localRotation = gunblades[index].localRotation;
		}

		gunblades[index] = newGunblade.transform;
	}
}
