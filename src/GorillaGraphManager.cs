using System;
using GorillaGraph;
using Syberio.Cms;
using UnityEngine;
using P31RestKit;
using LeaderboardsModule;

/// <summary>
/// Leaderboard and achievement calls here only log or return failure; no service is contacted.
/// </summary>
[AddComponentMenu("Syberio/3rd Party/Gorilla Graph Manager")]
public class GorillaGraphManager : SyberioExplicitSingletonComponent<GorillaGraphManager>, SyberioDebugMenu.Section
{
    /// <summary>
    /// This enum is used by the Gorilla library to control which server we use.
    /// </summary>
    public enum ServerType
    {
        Production,
        Test,
        Development,
    }

    /// <summary>
    /// Supported orientations - Use this to enable specific orientations you want to support. Ie combine all the ones you need to
    /// accommodate all the screens that need to support orientations.
    /// Usage: orientationMask = GorillaGraphManager.AllowOrientationMask.Portrait | GorillaGraphManager.AllowOrientationMask.PortraitUpsideDown | GorillaGraphManager.AllowOrientationMask.LandscapeLeft | GorillaGraphManager.AllowOrientationMask.LandscapeRight;
    /// </summary>
    [Flags]
    public enum AllowOrientationMask
    {
        Portrait = 1 << 0,
        PortraitUpsideDown = 1 << 1,
        LandscapeLeft = 1 << 2,
        LandscapeRight = 1 << 3,
        All = Portrait | PortraitUpsideDown | LandscapeLeft | LandscapeRight,
    }

    /// <summary>
    /// The SignInCompleteDelegate is called when sign in completes.
    /// </summary>
    public delegate void SignInCompleteDelegate(Result result);
    public SignInCompleteDelegate OnSignInComplete;

    /// <summary>
    /// The UiStateChangeDelegate is called when the ui is shown or hidden
    /// </summary>
    public delegate void UiStateChangeDelegate(bool visible);
    public UiStateChangeDelegate OnUiStateChange;

    /// <summary>
    /// Use this to enable logging of Gorilla Graph events.
    /// </summary>
    public bool DebugLogging;

    /// <summary>
    /// Used to determine which configuration and scripts to use.
    /// </summary>
    public ServerType serverType = ServerType.Test;

    /// <summary>
    /// Syberio specific settings that determine whether or not this asset is enabled.
    /// Not recommended to edit these, use the SyberioCMS based asset instead.
    /// </summary>
    public class SerializableSettings
    {
        public bool EnableGorillaGraph = true;
        public PlatformQualitySettings.DeviceSKU[] DisabledDevices = new PlatformQualitySettings.DeviceSKU[0];
        public string[] DisabledOsVersions = new string[0];


        public bool ShouldEnableGorillaGraph
        {
            get
            {
                // no global turnoff
                if (!EnableGorillaGraph)
                    return false;

                // Check platform exemptions
                if (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists)
                {
                    if (DisabledDevices != null)
                    {
                        // Any listed device model matching the current device turns the feature
                        // off.
                        for (var i = DisabledDevices.Length - 1; i >= 0; --i)
                        {
                            if (DisabledDevices[i] == SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.DeviceModel)
                            {
                                return false;
                            }
                        }
                    }

                    // OS versions match by exact string equality only.
                    if (DisabledOsVersions != null)
                    {
                        for (var i = DisabledOsVersions.Length - 1; i >= 0; --i)
                        {
                            if (DisabledOsVersions[i] == SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.OperatingSystemVersion)
                            {
                                return false;
                            }
                        }
                    }
                }

                // Default, all systems go
                return true;
            }
        }
    }
    /// <summary>
    /// Defaults to enabled with nothing excluded.
    /// </summary>
    private SerializableSettings Settings = new SerializableSettings();

    /// <summary>
    /// Gorilla Graph API Application ID
    /// </summary>
    [SerializeField]
    private string appId = string.Empty;

    /// <summary>
    /// Use this to determine which orientations the asset should allow.
    /// </summary>
    [SerializeField]
    private AllowOrientationMask allowedOrientations = AllowOrientationMask.All;

    /// <summary>
    /// Internal state
    /// </summary>
    public enum InternalState
    {
        Uninitialized,
        GettingGameInfo,
        SignedOut,
        SigningIn,
        SignedIn,
        GettingLeaderboards,
        GettingTopScores,
        GettingNearbyScores,
        GettingFriendScores,
    }

    /// <summary>
    /// So that you don't call functions you should not be calling.
    /// </summary>
    private InternalState state;
    /// <summary>
    /// The setter fires only on an actual change and mirrors the new state into the debug section
    /// while it is shown.
    /// </summary>
    public InternalState State
    {
        get { return state; }
        private set
        {
            if (value != state)
            {
                state = value;
                Log("new state = " + value);

                if (sectionHelper.ShowSection)
                {
                    sectionHelper.DebugOutput = "GorillaGraphManager.state:" + value;
                }
            }
        }
    }

    private bool isUiVisible;
    public bool IsUiVisible
    {
        get { return isUiVisible; }
        private set
        {
            if (value != isUiVisible)
            {
                isUiVisible = value;

                // Let the game know
                if (OnUiStateChange != null)
                    OnUiStateChange(value);

                if (sectionHelper.ShowSection)
                {
                    // This writes the visibility flag under the state label.
                    sectionHelper.DebugOutput = "GorillaGraphManager.state:" + value;
                }
            }
        } 
    }

    /// <summary>
    /// These rely on the enum declaration order; reordering InternalState changes what counts as
    /// initialised or signed in.
    /// </summary>
    public bool IsInitialized { get { return state > InternalState.Uninitialized; } }
    /// <summary>
    /// Every state after SigningIn counts as signed in, including the fetching states.
    /// </summary>
    public bool IsSignedIn { get { return state > InternalState.SigningIn; } }

    private bool submittedUserToCMS = false;
    private bool signedIntoGameCenter = false;

    /// <summary>
    /// Calls the OnSignInComplete delegate with one of the following results
    ///     Success
    ///     Fail
    /// </summary>
    public enum Result
    {
        Success,
        Fail,
        NotReady,
        InvalidState,
        Pending,
    }

    private void Log(object messageObject, UnityEngine.Object refObject = null)
    {
        // Completely filter out logging here so we don't have to do multiple checks in the calling code
        if (DebugLogging)
        {
            if (null != refObject)
            {
                Debug.Log("GGManager: " + messageObject.ToString(), refObject);
            }
            else
            {
                Debug.Log("GGManager: " + messageObject.ToString());
            }
        }
    }

    /// <summary>
    /// Initialises at once unless the CMS client exists and is busy; otherwise Update retries every
    /// frame.
    /// </summary>
    void Start()
    {
        if (!SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists
            || !SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.IsBusy)
        {
            Init();
        }
    }

    public void Init()
    {
        // Runs only once, while the component is still enabled and uninitialised.
        if (!enabled || state != InternalState.Uninitialized)
            return;

        // Disabling the component stops Update, ending the retry loop, but state stays
        // Uninitialized.
        enabled = false;
    }

    private void Update()
    {
        if (state == InternalState.Uninitialized && SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists && !SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.IsBusy)
        {
            Init();
        }
    }

    public override void OnDestroy()
    {
    }

    /// <summary>
    /// See the coresponding function in the Gorilla Graph class for description of the parameters you should provide
    /// </summary>
    public Result Home(string upsellText = "")
    {
        // Every query below reports InvalidState without doing anything.
        return Result.InvalidState;
    }
    
    public Result SignIn(string upsellText = "")
    {
        return Result.InvalidState;
    }
    
    public Result SignOut()
    {
        return Result.InvalidState;
    }

    public Result GetGameInfo()
    {
        return Result.InvalidState;
    }

    public Result FetchLeaderboards()
    {
        return Result.InvalidState;
    }

    public Result FetchTopScoresForLeaderboard(string leaderboardKey)
    {
        return Result.InvalidState;
    }

    public Result FetchNearbyScoresForLeaderboard(string leaderboardKey)
    {
        return Result.InvalidState;
    }

    public Result FetchFriendScoresForLeaderboard(string leaderboardKey)
    {
        return Result.InvalidState;
    }

    public bool PostScoreToLeaderboard(
        string leaderboardKey,
        int sortValue,
        float score,
        int flags)
    {
        Log("Posting score " + score + ", sortvalue " + sortValue + " to " + leaderboardKey);

        // No score is posted; the false return says so.
        return false;
    }

    public bool PostScoreToLeaderboard(
        string leaderboardKey,
        int sortValue,
        int score,
        int flags)
    {
        Log("Posting score " + score + ", sortvalue " + sortValue + " to " + leaderboardKey);

        return false;
    }

    public void AwardAchievement(string achievementId, string defaultTitle)
    {
        Log("Awarding achievement " + achievementId + ", " + defaultTitle);
    }

    public void DecStat(string statId, float value)
    {
        Log("Decreasing stat " + statId + " by " + value);
    }

    public void IncStat(string statId, float value)
    {
         Log("Increasing stat " + statId + " by " + value);
    }

    SyberioDebugMenu.SectionHelper sectionHelper = new SyberioDebugMenu.SectionHelper("GorillaGraph");

    //! Debugging
    //  SyberioDebugMenu.Section overrides
    //!  This is called when it's time for a section of the debug area to draw its content.
    //!  This is only called when the mouse cursor is inside the SyberioDebugMenu window.
    //! It's assumed there's a scollview around all the sections, so they will be scrollable by default, hence GUILayout controls.
    public void OnDebugMenuGui()
    {
    }

    public void OnDebugInfoGui()
    {
    }
}
