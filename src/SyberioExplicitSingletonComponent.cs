/*
 * Base class that registers one component of type T as a static instance in Awake and clears it in
 * OnDestroy. Setting a second non-null instance while one is set throws, and reading Instance
 * before any Awake logs an error and returns null.
 */
using UnityEngine;

public class SyberioExplicitSingletonComponent<T> : MonoBehaviour where T : Component
{
	protected static readonly object lockObject = new object();
	private static volatile T instance;
	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				Debug.LogError("You are trying to access a Singleton that has not been initialised (of type " + typeof(T) + "). This may be becuase of an initialisation order issue. Avoid accessing Singletons in Awake.");
			}
			return instance;
		}
		set
		{
			// Assigning the same value, or clearing with null, never throws.
			if (instance != value)
			{
				lock (lockObject)
				{
					if(value != null && instance != null)
						throw new System.InvalidOperationException("Attempting to set an instance on a singleton when one is already set.");

					instance = value;
				}
			}
		}
	}
	public static bool InstanceExists
	{
		get
		{
			// Reads the field directly, so unlike Instance it never logs an error.
			return null == instance ? false : true;
		}
	}
	public virtual void Awake()
	{
		Instance = this as T;
	}
	public virtual void OnDestroy()
	{
		// Only the registered instance clears the field, so destroying another component of the
		// type leaves the registration intact.
		if(this == instance)
			lock (lockObject)
			{
				Instance = null;
			}
	}
}
