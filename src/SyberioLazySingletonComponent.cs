/*
 * Variant whose Instance getter creates an instance on demand: when none is registered it builds a
 * new GameObject named after the type, adds the component and keeps it across scene loads.
 */
using UnityEngine;

public class SyberioLazySingletonComponent<T> : SyberioExplicitSingletonComponent<T> where T : Component
{
	public static new T Instance
	{
		get
		{
			InstatiateNew<T>();

			return SyberioExplicitSingletonComponent<T>.Instance;
		}
		set
		{
			SyberioExplicitSingletonComponent<T>.Instance = value;
		}
	}

	public static void InstatiateNew<SpecificT>() where SpecificT : T
	{
		// Checked once outside the lock and again inside it.
		if (!InstanceExists)
		{
			lock(lockObject)
			{
				if(null == SyberioExplicitSingletonComponent<T>.Instance)
				{
					GameObject singleton = new GameObject(typeof(SpecificT).Name);
					// AddComponent runs the new component's Awake, which already registers it
					// through the base setter; assigning the same value again is ignored by that
					// setter.
					SyberioExplicitSingletonComponent<T>.Instance = singleton.AddComponent<SpecificT>();
					if (SyberioExplicitSingletonComponent<T>.Instance == null)
					{
						Debug.LogError("There is no instance of " + typeof(T) + " available, nor can one be instatiated. Should you add a prefab with " + typeof(T) + " attached?");
					}
					else
						DontDestroyOnLoad(SyberioExplicitSingletonComponent<T>.Instance);
				}
			}
		}
	}
}
