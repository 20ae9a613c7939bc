using System.Collections;
using UnityEngine;

/// <summary>
/// Loads scenes and remembers the last one loaded. Lives for the whole run (it is kept across
/// loads); a load may wait for the game to be ready (e.g. the loading screen to be shown), play
/// loading music, and load asynchronously when AllowAsyncLoading is set. OnSceneLoaded is raised
/// once the new scene's objects have started, in the frame after the load.
/// </summary>
[AddComponentMenu( "Syberio/Helpers/Scene Loader" )]
public class SyberioSceneLoader : SyberioExplicitSingletonComponent<SyberioSceneLoader>
{
	/// <summary>
	/// Asked every frame before a load begins; the load starts once it returns true.
	/// </summary>
	public delegate bool CanBeginLoadHandler();

	public delegate void SceneLoadedHandler( int sceneId, string sceneName );

	/// <summary>
	/// Raised after a scene has loaded, with its build index and name.
	/// </summary>
	public event SceneLoadedHandler OnSceneLoaded;

	/// <summary>
	/// Whether loads may use Application.LoadLevelAsync.
	/// </summary>
	public bool AllowAsyncLoading = true;

	/// <summary>
	/// Music track (MusicBank name) played during the next load that plays loading music, unless
	/// the load names its own; used once.
	/// </summary>
	public string LoadingMusic;

	public bool DebugLogging = false;

	private bool loading;
	private bool releaseHeldMusic;
	private string loadingSceneName;
	private int loadRequestId;
	private string lastLoadedSceneName = string.Empty;
	private int lastLoadedSceneId = -1;

	/// <summary>
	/// True from the moment a load is asked for until the new scene's objects have started.
	/// </summary>
	public bool Loading
	{
		get { return loading; }
	}

	public string LastLoadedSceneName
	{
		get { return lastLoadedSceneName; }
	}

	public int LastLoadedSceneId
	{
		get { return lastLoadedSceneId; }
	}

	public override void Awake()
	{
		base.Awake();
		if ( Instance == this )
		{
			DontDestroyOnLoad( gameObject );
		}
		// The scene the loader starts in counts as loaded.
		lastLoadedSceneName = Application.loadedLevelName;
		lastLoadedSceneId = Application.loadedLevel;
	}

	private void Log( string message )
	{
		if ( DebugLogging )
		{
			Debug.Log( "SyberioSceneLoader: " + message, this );
		}
	}

	/// <summary>
	/// Starts loading sceneName now, without waiting or loading music.
	/// </summary>
	public void LoadSceneImmediate( string sceneName )
	{
		BeginLoad( sceneName, AllowAsyncLoading, false, null, null );
	}

	/// <summary>
	/// Loads sceneName once canBeginLoad (if given) allows it. useAsync loads asynchronously when
	/// AllowAsyncLoading also allows it. With playLoadingMusic, the music playing stops and the
	/// track musicTag (or else LoadingMusic) plays while loading.
	/// </summary>
	public void LoadScene( string sceneName, bool useAsync, bool playLoadingMusic, string musicTag, CanBeginLoadHandler canBeginLoad )
	{
		BeginLoad( sceneName, useAsync && AllowAsyncLoading, playLoadingMusic, musicTag, canBeginLoad );
	}

	private void BeginLoad( string sceneName, bool async, bool playLoadingMusic, string musicTag, CanBeginLoadHandler canBeginLoad )
	{
		if ( string.IsNullOrEmpty( sceneName ) )
		{
			Debug.LogError( "SyberioSceneLoader: no scene name given to load" );
			return;
		}

		Log( "Loading " + sceneName + ( async ? " asynchronously" : string.Empty ) );
		loading = true;
		loadingSceneName = sceneName;
		loadRequestId++;
		StartCoroutine( LoadCoroutine( loadRequestId, sceneName, async, playLoadingMusic, musicTag, canBeginLoad ) );
	}

	private IEnumerator LoadCoroutine( int requestId, string sceneName, bool async, bool playLoadingMusic, string musicTag, CanBeginLoadHandler canBeginLoad )
	{
		while ( canBeginLoad != null && !canBeginLoad() )
		{
			yield return null;
			// A newer request replaces this one.
			if ( requestId != loadRequestId )
			{
				yield break;
			}
		}

		if ( playLoadingMusic )
		{
			PlayLoadingMusic( musicTag );
			releaseHeldMusic = true;
		}

		if ( async )
		{
			AsyncOperation operation = Application.LoadLevelAsync( sceneName );
			while ( operation != null && !operation.isDone )
			{
				yield return null;
			}
		}
		else
		{
			Application.LoadLevel( sceneName );
		}

		// The new scene's objects start in the next frame, while the load still goes on; then it
		// is finished.
		yield return null;
		if ( requestId == loadRequestId && loading )
		{
			FinishLoad( Application.loadedLevel, Application.loadedLevelName );
		}
	}

	private void PlayLoadingMusic( string musicTag )
	{
		string track = string.IsNullOrEmpty( musicTag ) ? LoadingMusic : musicTag;
		LoadingMusic = null;
		if ( !MusicBank.InstanceExists )
		{
			return;
		}

		// The music of the scene being left fades out; only the load's own track plays on through
		// it (playing a track that fades out turns it back up).
		MusicBank bank = MusicBank.Instance;
		bank.StopAll();
		if ( !string.IsNullOrEmpty( track ) && bank.HasMusicTrack( track ) )
		{
			bank.Play( track );
		}
	}

	// A load of this loader's is finished by its coroutine, once the new scene's objects have
	// started; the scene counts as loaded from now on.
	private void OnLevelWasLoaded( int level )
	{
		lastLoadedSceneId = level;
		lastLoadedSceneName = Application.loadedLevelName;
	}

	private void FinishLoad( int sceneId, string sceneName )
	{
		if ( string.IsNullOrEmpty( sceneName ) )
		{
			sceneName = loadingSceneName;
		}

		lastLoadedSceneId = sceneId;
		lastLoadedSceneName = sceneName;
		loading = false;
		loadingSceneName = null;
		Log( "Loaded " + sceneName );

		// Tracks held to play through the load (the loading music) are let go now it is done.
		if ( releaseHeldMusic && MusicBank.InstanceExists )
		{
			MusicBank.Instance.ReleaseHeldTracks();
		}
		releaseHeldMusic = false;

		if ( OnSceneLoaded != null )
		{
			OnSceneLoaded( sceneId, sceneName );
		}
	}
}
