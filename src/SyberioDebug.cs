using UnityEngine;

/// <summary>
/// Debug output that can be switched off as a whole (Enabled), e.g. for release builds.
/// </summary>
public static class SyberioDebug
{
	public static bool Enabled = true;

	public static void LogWarning( object message )
	{
		if ( Enabled )
		{
			Debug.LogWarning( message );
		}
	}
}
