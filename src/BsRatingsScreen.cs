/*
 * Runs the end-of-chapter ratings screen as a singleton GUI. When shown, it fills in chapter data,
 * hides the HUD, sets a fade depth, switches to end-chapter music and registers itself with the
 * GUI manager as a state modifier. Closing fades to black, asks the GUI manager to hide the screen
 * and sets a flag. Close comes from a Close tap, or from a Skip tap once the animation has
 * finished. Update waits for the transition to end, then either passes the close callback to the
 * chapter start screen or calls it directly. Start likewise defers its first deactivation to
 * Update, so the screen begins hidden after base setup.
 */
using UnityEngine;

[AddComponentMenu("Syberio/GUI/Ratings Screen")]
public class BsRatingsScreen : BsEZGUI, BsGUIManager.UIStateModifier
{
    public delegate void CloseCallback();

    /// <summary>
    /// Backed by the shared singleton slot; Awake fills it and OnDestroy clears it.
    /// </summary>
    public static BsRatingsScreen Instance
    {
        get { return SyberioExplicitSingletonComponent<BsRatingsScreen>.Instance; }
        set { SyberioExplicitSingletonComponent<BsRatingsScreen>.Instance = value; }
    }

    /// <summary>
    /// Must be set before the screen is shown, because OnShow both populates data and decides
    /// AdvanceToChapterStart from it.
    /// </summary>
    public BsChapters ChapterToShow { get; set; }

    public UIButton3D CloseButton;
    public UIButton3D SkipButton;
    public UIPanel[] Panels;
    public GameObject StartScreenRoot;
    /// <summary>
    /// Holds one delegate chain. SetCloseCallback replaces the whole chain, while
    /// RemoveCloseCallback subtracts a single target.
    /// </summary>
    CloseCallback closeCallback;
    /// <summary>
    /// Set by AdvanceScreen and consumed by Update once no transition is running, so the close work
    /// happens after the hide has finished.
    /// </summary>
    bool endChapter = false;
    /// <summary>
    /// Raised at the end of Start so the object is switched off in Update only after base.Start has
    /// run and any transition is over.
    /// </summary>
    bool deactivate = false;
    BsRatingsPopulateChapter populateChapter;
    /// <summary>
    /// Records that OnShow changed the fade depth, so the deferred deactivation knows to restore
    /// DefaultDepth.
    /// </summary>
    bool didSetFadeDepth = false;

    public static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsRatingsScreen>.InstanceExists; }
    }

    /// <summary>
    /// Static, and recomputed on every OnShow: it is true only for chapters whose enum value is
    /// below 5.
    /// </summary>
    public static bool AdvanceToChapterStart { get; set; }
	
    public void Awake()
    {
        Instance = this;
    }

    public void OnDestroy()
    {
        // Unregisters only while the GUI manager still exists, so teardown never touches a missing
        // manager.
        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.RemoveStateModifier(this);
        }
        Instance = null;
    }

    public override void Start()
    {
        // The panel array is handed to the base class before base.Start runs.
        panels = Panels;
        ShouldPause = true;
        populateChapter = GetComponent<BsRatingsPopulateChapter>();

        if (null != CloseButton)
        {
            // The Close button is wired only when there is no populate component or that component
            // opts in. Otherwise Skip acts as close once animating is finished.
            if (null == populateChapter || populateChapter.UseCloseButton)
            {
                CloseButton.SetInputDelegate(CloseButtonDelegate);
            }
        }
        if (null != SkipButton)
        {
            SkipButton.SetInputDelegate(SkipButtonDelegate);
        }
        // The deactivate flag is raised after base setup, so the first Update that finds no
        // transition hides the object once.
        base.Start();
        deactivate = true;
    }

    public override void Init()
    {
        base.Init();
    }

    void Update()
    {
        // Waits for the hide transition to end before deactivating, so the fade and hide are not
        // cut short.
        if (endChapter && !IsTransitioning())
        {
            endChapter = false;
            // Hands the close callback to the chapter start screen so it runs when that screen
            // closes; this screen is switched off before the next one is shown.
            if (AdvanceToChapterStart && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsChapterStartScreen.InstanceExists)
            {
                BsChapterStartScreen.Instance.SetCloseCallback(closeCallback);
                gameObject.SetActiveRecursively(false);
                BsChapterStartScreen.Instance.ShowForChapter(SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter, BsDifficulties.Count, false);
            }
            else
            {
                // Without a chapter start screen, the callback runs before this object is
                // deactivated.
                if (closeCallback != null)
                {
                    closeCallback();
                }
                gameObject.SetActiveRecursively(false);
            }
        }

        if (deactivate && !IsTransitioning())
        {
            deactivate = false;
            gameObject.SetActiveRecursively(false);

            // The fade depth is restored only if OnShow changed it; the check is on SyberioGame
            // while the fade script is read from BsGame.
            if (didSetFadeDepth && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists)
            {
                BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
                if (fadeScript != null)
                {
                    fadeScript.Depth = fadeScript.DefaultDepth;
                }
            }
        }
    }

    protected override void OnShow()
    {
        // The object is activated before the base show and population, so the components being
        // filled are active.
        gameObject.SetActiveRecursively(true);
        base.OnShow();
        GetComponent<BsRatingsPopulateChapter>().PopulateData(ChapterToShow);
        if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.None);
            if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null)
            {
                SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.HidePause();
            }
        }
        BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
        if (fadeScript != null)
        {
            // Sets a fixed fade depth and records it, so the deferred deactivation path can
            // restore DefaultDepth.
            fadeScript.Depth = 4.0f;
            didSetFadeDepth = true;
        }

        if (SyberioExplicitSingletonComponent<MusicBank>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<MusicBank>.Instance.StopAll(0.25f);
            SyberioExplicitSingletonComponent<MusicBank>.Instance.Play("endChapterMusic");

            if (SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists)
            {
                // The same track is also recorded as the scene loader's loading music.
                SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LoadingMusic = "endChapterMusic";
            }
        }

        if (SkipButton != null)
        {
            SkipButton.controlIsEnabled = true;
        }

        // No existence check here, so the GUI manager must exist whenever the screen is shown;
        // OnDestroy removes the registration.
        SyberioExplicitSingletonComponent<BsGUIManager>.Instance.AddStateModifier(this);

        StartScreenRoot.SetActiveRecursively(false);

        // For example, a chapter value of 4 gives true and Update chains to the chapter start
        // screen; a value of 5 or more gives false and Update just calls the callback.
        AdvanceToChapterStart = ((int)ChapterToShow < 5);
    }

    public void SetCloseCallback(CloseCallback callback)
    {
        closeCallback = callback;
    }

    public void RemoveCloseCallback(CloseCallback callback)
    {
        // Removes only the given target from the chain and leaves any other targets in place.
        closeCallback -= callback;
    }

    void CloseButtonDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            OnCloseButtonClick();
        }
    }

    void SkipButtonDelegate(ref POINTER_INFO ptr)
    {
        // Taps are ignored entirely when there is no populate component.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && null != populateChapter)
        {
            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("Skip Chapter Complete", "UI", "Action", null, null);
            }
            // The first tap during animation skips the animation. A later tap closes the screen
            // only when the populate component does not use the Close button.
            if (populateChapter.FinishedAnimating == true)
            {
                if (!populateChapter.UseCloseButton)
                {
                    OnCloseButtonClick();
                }
            }
            else
            {
                populateChapter.SkipAnimating();
            }
        }
    }

    public void OnUnlockClick(BsDisplayedUnlock unlock)
    {
        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsPauseMenu.InstanceExists)
        {
            // Set before the pause menu opens.
            ShouldStorePauseBack = true;

            BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
            if (fadeScript != null)
            {
                fadeScript.InstantBlack();
            }

            // Chooses the Items, Techniques or Upgrades page by item type. Any other type opens no
            // page, but the screen is still deactivated.
            if (unlock.ItemInfo is StoreItemInfoInv)
            {
                if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Item Store", "UI", "Show", "Unlock Item", new string[,] { { "Item", unlock.ItemInfo.Name} });
                }
                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Items, unlock.ItemInfo, null);
            }
            else if (unlock.ItemInfo is StoreItemInfoTech)
            {
                if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Tech Store", "UI", "Show", "Unlock Tech", new string[,] { { "Tech", unlock.ItemInfo.Name} });
                }
                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Techniques, unlock.ItemInfo, null);
            }
            else if (unlock.ItemInfo is StoreItemInfoUpgrade)
            {
                if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Upgrade Store", "UI", "Show", "Unlock Upgrade", new string[,] { { "Upgrade", unlock.ItemInfo.Name} });
                }
                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Upgrades, unlock.ItemInfo, null);
            }
            // Deactivates directly, without HideGUI, the end flag or the close callback.
            gameObject.SetActiveRecursively(false);
        }
    }

    void OnCloseButtonClick()
    {
        bool promptGG = false;
        // The sign-in branch is taken only for the first chapter, when the player is not signed in
        // and player stats exist.
        if (SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists 
            && !SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.IsSignedIn
            && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists
            && ChapterToShow == BsChapters.EP1_CP1)
        {            
            promptGG = true;
        }

        // The watched list is reset on every close, whichever branch follows.
        if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics != null)
        {
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CombinedMetrics.ResetWatchedList();
        }

        if (!promptGG)
        {
            AdvanceScreen();
        }
        else
        {
            PromptGGSignIn();
        }
    }

    /// <summary>
    /// Advances straight away, so the sign-in branch of OnCloseButtonClick ends the same way as the
    /// other branch.
    /// </summary>
    void PromptGGSignIn()
    {
        AdvanceScreen();
    }

    /// <summary>
    /// Subscribes to sign-in completion. The UI-state handler is removed before it is added, so
    /// repeated calls leave exactly one subscription.
    /// </summary>
    void PromptGGSignInYes()
    {
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
            BSAnalyticsAgent.Instance.LogEvent("GG Prompt Yes", "UI", "GG", "Prompt End Chapter", null);
        }
        SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnSignInComplete += OnGGSignInComplete;
        SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
        SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange += OnGGSUiStateChange;
        if (SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.Home(string.Empty);
        }
    }

    /// <summary>
    /// Input stays locked while the overlay is visible; when it hides, input is unlocked and this
    /// handler unsubscribes itself.
    /// </summary>
    void OnGGSUiStateChange(bool visible)
    {
        if (visible)
        {
            UIManager.instance.LockInput();
        }
        else
        {
            UIManager.instance.UnlockInput();
            SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
        }
    }

    void OnGGSignInComplete(GorillaGraphManager.Result result)
    {
        // Acts as a one-shot handler: it unsubscribes first, then advances.
        SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnSignInComplete -= OnGGSignInComplete;
        AdvanceScreen();
    }

    void PromptGGSignInNo()
    {
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
            BSAnalyticsAgent.Instance.LogEvent("GG Prompt No", "UI", "GG", "Prompt End Chapter", null);
        }
        AdvanceScreen();
    }

    /// <summary>
    /// Fades instantly to black and requests the hide. Deactivation and the close callback are
    /// deferred to Update through endChapter.
    /// </summary>
    void AdvanceScreen()
    {
        BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
        if (fadeScript != null)
        {
            fadeScript.InstantBlack();
        }
        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this);
        }
        endChapter = true;
    }

    /// <summary>
    /// Notifications are held back while the screen is visible.
    /// </summary>
    public bool CanShowNotificationBar
    {
        get 
        {
            return !visible;
        }
    }

    public bool CanShowNotificationDialogs
    {
        get 
        {
            return !visible;
        }
    }

    /// <summary>
    /// An auto-property required by the state-modifier interface; nothing here sets it.
    /// </summary>
    public bool IsAddedToGuiManager
    {
        get;
        set;
    }
}
