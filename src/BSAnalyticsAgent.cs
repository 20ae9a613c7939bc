using UnityEngine;

/// <summary>
/// The game's analytics events, built on SyberioAnalyticsManager (which it is, so it registers as
/// the analytics manager). Instance never returns null: when no agent is registered one is made
/// on first use, so callers that skip the InstanceExists check still work.
/// </summary>
[AddComponentMenu( "Syberio/Helpers/Analytics Agent" )]
public class BSAnalyticsAgent : SyberioAnalyticsManager
{
	private static BSAnalyticsAgent fallbackAgent;

	public static new BSAnalyticsAgent Instance
	{
		get
		{
			if ( InstanceExists )
			{
				BSAnalyticsAgent registered = SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.Instance as BSAnalyticsAgent;
				if ( registered != null )
				{
					return registered;
				}
			}

			if ( fallbackAgent == null )
			{
				GameObject agentObject = new GameObject( typeof( BSAnalyticsAgent ).Name );
				fallbackAgent = agentObject.AddComponent<BSAnalyticsAgent>();
				DontDestroyOnLoad( agentObject );
			}
			return fallbackAgent;
		}
	}

	/// <summary>
	/// Registers as the analytics manager unless another manager already is; an unregistered
	/// agent still builds and logs its events itself.
	/// </summary>
	public override void Awake()
	{
		if ( !InstanceExists )
		{
			base.Awake();
		}
	}

	private static string CurrentSceneName
	{
		get { return SyberioSceneLoader.InstanceExists ? SyberioSceneLoader.Instance.LastLoadedSceneName : Application.loadedLevelName; }
	}

	public void LogEnemyKilled( string enemyName )
	{
		LogEvent( "Killed " + enemyName, "Combat", "Enemy Killed", enemyName );
	}

	public void LogPlayerKilled( string killerName )
	{
		LogEvent( "Player killed by " + killerName, "Combat", "Player Killed", killerName, new string[,] { { "Scene", CurrentSceneName } } );
	}

	public void LogPlayerQuit()
	{
		LogEvent( "Player quit", "Player", "Quit", CurrentSceneName );
	}

	public void LogPlayerContinue()
	{
		LogEvent( "Player continue", "Player", "Continue", CurrentSceneName );
	}

	public void LogOpenGUI( string guiName )
	{
		LogEvent( "Open " + guiName, "UI", "Open", guiName );
	}

	public void LogCloseGUI( string guiName )
	{
		LogEvent( "Close " + guiName, "UI", "Close", guiName );
	}

	public void LogTutorialStarted( string tutorial )
	{
		LogEvent( "Tutorial started " + tutorial, "Tutorial", "Start", tutorial );
	}

	public void LogTutorialCompleted( string tutorial )
	{
		LogEvent( "Tutorial completed " + tutorial, "Tutorial", "Complete", tutorial );
	}

	public void LogCutsceneCompleted( string cutsceneName, bool skipped )
	{
		LogEvent( ( skipped ? "Skipped cutscene " : "Completed cutscene " ) + cutsceneName, "Cutscene", skipped ? "Skip" : "Complete", cutsceneName );
	}
}
