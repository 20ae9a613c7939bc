/*
 * Runs the screen shown before a chapter starts: it displays the chapter number, title,
 * description and a background image, then offers continue, store and chapter-select buttons.
 * ShowForChapter records the chapter and difficulty and asks BsGUIManager to show this GUI. OnShow
 * then activates the object, fades to black, decides which side buttons appear and starts the
 * ShowingScreen coroutine, which fills the texts, loads a background texture chosen by asset
 * quality and plays a timed sequence of fades and slides. A mouse press during that sequence calls
 * SkipToEnd, which snaps to the final layout. Continue runs HideScreen, and when it sets closing,
 * Update hands the texture to the loading screen or unloads it, invokes the close callback, blanks
 * the screen and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class activates the chapter starting screen. Allows users to
/// advance to the next level, go to the store, or go to the 
/// chapter selection screen.
/// </summary>
public class BsChapterStartScreen : BsEZGUI, BsGUIManager.UIStateModifier
{
    /// <summary>
    /// Hides the base singleton accessor with a per-type slot in SyberioExplicitSingletonComponent;
    /// Awake fills it and OnDestroy clears it.
    /// </summary>
    public new static BsChapterStartScreen Instance
    {
        get { return SyberioExplicitSingletonComponent<BsChapterStartScreen>.Instance; }
        set { SyberioExplicitSingletonComponent<BsChapterStartScreen>.Instance = value; }
    }
    public new static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsChapterStartScreen>.InstanceExists; }
    }
    
    public UIButton3D StoreButton = null;
    public UIButton3D ChapterSelectButton = null;
    public UIButton ContinueButton = null;
    public UIPanel[] Panels = null;
    public GameObject RatingsScreenRoot = null;

    public GameObject StartChapRoot = null;
    public GameObject TopPanel = null;
    public GameObject ButtonsPanel = null;
    public GameObject TextPanel = null;
    public SimpleSprite ChapterFade = null;
    public SpriteText ChapterName = null;
    public SpriteText ChapterTitle = null;
    public SpriteText ChapterDescription = null;
    public GameObject BottomPanel = null;
    public PackedSprite HoldingLeft = null;
    public PackedSprite HoldingRight = null;

    /// <summary>
    /// ShowSelectedDifficulty picks the row at index (int)difficulty, so the order of these rows is
    /// tied to the numeric values of BsDifficulties.
    /// </summary>
    public SyberioGameObjectRow[] Difficulties = new SyberioGameObjectRow[]
    {
        new SyberioGameObjectRow("EASY"),
        new SyberioGameObjectRow("MEDIUM"),
        new SyberioGameObjectRow("HARD"),
        new SyberioGameObjectRow("INSANE"),
    };

    /// <summary>
    /// Resource names indexed by (int)chapter and used when the quality level is High; a chapter
    /// index at or past the array length gets no image, and the sprite size stays at 1024.
    /// </summary>
    public string[] LargeImages = new string[]
    {
        "ChapStart_Chapter01_iPad",
        "ChapStart_Chapter02_iPad",
        "ChapStart_Chapter03_iPad",
        "ChapStart_Chapter04_iPad",
        "ChapStart_Chapter05_iPad",
        "ChapStart_Chapter06_iPad",
    };
    /// <summary>
    /// Same indexing as LargeImages, used for every quality level other than High.
    /// </summary>
    public string[] MediumImages = new string[] 
    {
        "ChapStart_Chapter01_iPhone",
        "ChapStart_Chapter02_iPhone",
        "ChapStart_Chapter03_iPhone",
        "ChapStart_Chapter04_iPhone",
        "ChapStart_Chapter05_iPhone",
        "ChapStart_Chapter06_iPhone",
    };
    /// <summary>
    /// Square pixel size given to the background sprite and to the loading screen, chosen by which
    /// image array was used.
    /// </summary>
    public int iPhoneSize = 1024;
    public int iPadSize = 2048;

    /// <summary>
    /// When true and a loading screen exists, the loaded background is passed on to it instead of
    /// unloaded; when false, AdvanceScreen blanks the screen at once.
    /// </summary>
    public bool BackgroundInLoadingScreen = true;

    public AudioSource ButtonsAppear = null;
    public AudioSource ButtonsSlide = null;

    /// <summary>
    /// Both flags are recomputed in OnShow and decide whether the side panels are activated and
    /// slid out.
    /// </summary>
    private bool showStoreButton = true;
    private bool showChapterButton = true;

    private BsChapters chapter = BsChapters.Count;
    /// <summary>
    /// Set only when HideScreen finishes; Update waits for it together with IsTransitioning before
    /// it tears the screen down.
    /// </summary>
    private bool closing = false;
    private bool skipAnimations = false;
    /// <summary>
    /// True from OnShow until ShowingScreen or SkipToEnd ends; while it is true, a mouse press
    /// skips the animation.
    /// </summary>
    private bool isAnimating = false;
    private BsDifficulties difficulty = BsDifficulties.Easy;
    /// <summary>
    /// True for the whole of HideScreen, so OnCheckTransitioning keeps reporting a transition and
    /// Update does not close early.
    /// </summary>
    private bool fadingOut = false;
    
    /// <summary>
    /// Invoked at most once per close, from Update, after the background has been released or
    /// handed off.
    /// </summary>
    private BsRatingsScreen.CloseCallback closeCallback = null;

    /// <summary>
    /// Loaded in ShowingScreen; ownership passes to the loading screen or the texture is unloaded
    /// in Update, and either way it is not reused by this object.
    /// </summary>
    private Texture2D loadedBackground = null;

    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Unregisters from the GUI manager, matching the AddStateModifier call in OnShow, but only
    /// when that manager still exists.
    /// </summary>
    public void OnDestroy()
    {
        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.RemoveStateModifier(this);
        }

        Instance = null;
    }

    /// <summary>
    /// Hands the inspector panels to the base class and hooks the button delegates before
    /// base.Start runs; any button left unassigned is skipped.
    /// </summary>
    public override void Start()
    {
        panels = Panels;

        ShouldPause = true;

        if (null != ContinueButton)
        {
            ContinueButton.AddInputDelegate(ContinueButtonDelegate);
        }

        if (null != StoreButton)
        {
            StoreButton.AddInputDelegate(StoreButtonDelegate);
        }

        if (null != ChapterSelectButton)
        {
            ChapterSelectButton.AddInputDelegate(ChapterButtonDelegate);
        }

        base.Start();
    }

    private void Update()
    {
        // Left mouse presses only count while the show sequence runs; SkipToEnd stops that
        // coroutine and sets isAnimating to false.
        if (isAnimating && Input.GetMouseButtonDown(0))
        {
            skipAnimations = true;
            SkipToEnd();
        }

        // if we're closing, and we're finally done, clean things up.
        if (closing && !IsTransitioning())
        {
            // Unassign the material so that we don't look like a dumbass for a frame or two when
            // the fade sprite hides AFTER the game camera comes back. (which is so annoying)
            ChapterFade.renderer.material.mainTexture = null;

            // if we loaded our background image, unload it
            if (BackgroundInLoadingScreen && SyberioExplicitSingletonComponent<BsLoadingScreen>.InstanceExists)
            {
                // Recomputes the sprite size with the same rule ShowingScreen used, so the loading
                // screen gets the matching size: High quality with chapter index 2 and six
                // LargeImages gives 2048, while chapter index 6 leaves 1024.
                SyberioUtils.AssetQualityLevel levelOfQuality = SyberioUtils.DetermineIdealQualityLevel();
                int spriteSize = 1024;
                if (levelOfQuality == SyberioUtils.AssetQualityLevel.High)
                {
                    if (LargeImages.Length > (int)chapter)
                    {
                        spriteSize = iPadSize;
                    }
                }
                else
                {
                    if (MediumImages.Length > (int)chapter) 
                    {
                        spriteSize = iPhoneSize;
                    }
                }
                // The texture is handed over here rather than unloaded, so it can still be
                // displayed by the loading screen.
                BsLoadingScreen.SetUpForStartChapterLoading(loadedBackground, spriteSize,
                    (ChapterName != null ? ChapterName.Text : string.Empty),
                    (ChapterTitle != null ? ChapterTitle.Text : string.Empty),
                    (ChapterDescription != null ? ChapterDescription.Text : string.Empty));
            }
            else
            {
                // Releases the texture loaded through Resources.Load when no loading screen will
                // take it.
                Resources.UnloadAsset(loadedBackground);
                loadedBackground = null;
            }

            // Cleared before the callback and deactivation so this teardown block runs only once
            // per close.
            closing = false;

            if (null != closeCallback)
            {
                closeCallback();
            }

            // HACK: The Loading Screen looks bad when it comes up. So we just blank
            //       out instantly.
            BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
            if (fadeInOut != null)
            {
                fadeInOut.InstantBlack();
            }

            // Deactivate self.
            gameObject.SetActiveRecursively(false);
        }
    }
    
    /// <summary>
    /// Extends the base transition check so the slide-out in HideScreen counts as a transition.
    /// </summary>
    protected override bool OnCheckTransitioning()
    {
        return base.OnCheckTransitioning() || fadingOut;
    }

    /// <summary>
    /// Activation must come before base.OnShow and before StartCoroutine, because coroutines cannot
    /// run on an inactive object.
    /// </summary>
    protected override void OnShow()
    {
        gameObject.SetActiveRecursively(true);

        base.OnShow();

        if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.None);
            if (SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn != null)
            {
                SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.HidePause();
            }
        }

        BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
        if (fadeInOut != null)
        {
            // Sets the fader depth, and starts a fade to black only when the fader is neither
            // fully faded out nor fading in.
            fadeInOut.Depth = 4.0f;
            if (fadeInOut.FadedOut == false && fadeInOut.FadingIn == false)
            {
                fadeInOut.FadeToBlack(0.25f, true);
            }
        }

        // Registers this object's notification rules with the GUI manager; OnDestroy removes them
        // again.
        SyberioExplicitSingletonComponent<BsGUIManager>.Instance.AddStateModifier(this);
        RatingsScreenRoot.SetActiveRecursively(false);

        // The store panel is offered only when a scene controller exists.
        showStoreButton = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists;
        // The chapter-select panel is offered only when a save exists and the highest chapter
        // unlocked on Easy is past EP1_CP1.
        showChapterButton = (BSPlayerStats.SaveExists() && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetHighestUnlockedChapterForDifficulty(BsDifficulties.Easy) > BsChapters.EP1_CP1);

        isAnimating = true;
        // Started by name; SkipToEnd's StopAllCoroutines ends it together with any wait it is
        // running.
        StartCoroutine("ShowingScreen");
    }

    /// <summary>
    /// Deactivates every object in every difficulty row, so only the one ShowSelectedDifficulty
    /// turns on later is visible.
    /// </summary>
    private void HideAllDifficulties()
    {
        foreach (SyberioGameObjectRow row in Difficulties)
        {
            foreach (GameObject go in row)
            {
                go.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Activates the chosen row and, for each SpriteRoot below it, un-hides the sprite and forces
    /// alpha to 1, whatever color it had before.
    /// </summary>
    private void ShowSelectedDifficulty()
    {
        SyberioGameObjectRow diffSet = Difficulties[(int)difficulty];
        foreach (GameObject diff in diffSet)
        {
            diff.SetActiveRecursively(true);
            foreach (SpriteRoot sprite in diff.GetComponentsInChildren<SpriteRoot>())
            {
                sprite.Hide(false);
                Color col = sprite.Color;
                col.a = 1.0f;
                sprite.Color = col;
            }
        }
    }

    /// <summary>
    /// Replaces any earlier callback instead of adding to it.
    /// </summary>
    public void SetCloseCallback(BsRatingsScreen.CloseCallback callback)
    {
        closeCallback = callback;
    }

    /// <summary>
    /// Delegate removal: the stored callback is removed only if it matches the one passed in.
    /// </summary>
    public void RemoveCloseCallback(BsRatingsScreen.CloseCallback callback)
    {
        closeCallback -= callback;
    }

    /// <summary>
    /// Starts the slide-out unless a close is already pending; closing is set only once HideScreen
    /// completes.
    /// </summary>
    private void AdvanceScreen()
    {
        // if we're not already in the middle of closing, fade out.
        if (closing == false)
        {
            StartCoroutine(HideScreen());
        }
        // if we aren't planning on immediately loading the level, blank out the screen.
        if (BackgroundInLoadingScreen == false)
        {
            BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
            if (fadeInOut != null)
            {
                fadeInOut.InstantBlack();
            }
        }
    }

    /// <summary>
    /// A difficulty of Count means none was given: the player's current difficulty is used, or Easy
    /// if there are no player stats. Without a GUI manager, the values are stored but nothing is
    /// shown.
    /// </summary>
    public void ShowForChapter(BsChapters chapter, BsDifficulties difficulty = BsDifficulties.Count, bool SkipAnimation = false)
    {
        this.chapter = chapter;
        skipAnimations = SkipAnimation;

        if (difficulty == BsDifficulties.Count)
        {
            this.difficulty = SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists ? SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty : BsDifficulties.Easy;
        }
        else
        {
            this.difficulty = difficulty;
        }

        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(this);
        }
    }

    /// <summary>
    /// Only TAP events act; the other pointer events are ignored.
    /// </summary>
    private void StoreButtonDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StoreButtonClick();
        }
    }

    /// <summary>
    /// Acts only when both the GUI manager and the pause menu exist. It blanks the screen, shows
    /// the pause menu and deactivates this object directly, without HideGUI and without the close
    /// callback.
    /// </summary>
    private void StoreButtonClick()
    {
        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsPauseMenu.InstanceExists)
        {
            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("Enter Store", "UI", "Show", "Chaper Start");
            }

            ShouldStorePauseBack = true;

            BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
            if (fadeInOut != null)
            {
                fadeInOut.InstantBlack();
            }

            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsPauseMenu.Instance, true, true);

            gameObject.SetActiveRecursively(false);
        }
    }

    private void ChapterButtonDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            ChapterSelectButtonClick();
        }
    }

    /// <summary>
    /// When a main menu is present, it fades in from black and opens chapter select with the
    /// player's difficulty. Otherwise it blanks the screen and loads the MainMenu level.
    /// </summary>
    private void ChapterSelectButtonClick()
    {
        if (BsMainMenu.InstanceExists)
        {
            BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
            if (fadeInOut != null)
            {
                fadeInOut.FadeFromBlack(1.0f, true);
            }

            BsMainMenu.Instance.SelectedDifficulty = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty;
            BsMainMenu.Instance.ShowView(BsMainMenu.View.ChapterSelect, true);
        }
        else
        {
            BsFadeInOut fadeInOut = BsGame.Instance.FadeScript;
            if (fadeInOut != null)
            {
                fadeInOut.InstantBlack();
            }

            // Set before LoadLevel so the requested view is already stored when the MainMenu level
            // loads.
            BsMainMenu.ViewOnStart = BsMainMenu.View.ChapterSelect;
            BsGame.Instance.LoadLevel("MainMenu", true);
        }
        // Both paths hide this GUI and deactivate it at once, skipping HideScreen, the background
        // release in Update and the close callback.
        SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this);
        gameObject.SetActiveRecursively(false);
    }

    private void ContinueButtonDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            ContinueButtonClick();
        }
    }

    private void ContinueButtonClick()
    {
        AdvanceScreen();
    }
    
    /// <summary>
    /// Input stays locked from here until the sequence ends or SkipToEnd unlocks it, so the buttons
    /// cannot be used halfway through.
    /// </summary>
    private IEnumerator ShowingScreen()
    {
        UIManager.instance.LockInput();

        // The chapter enum is zero-based and the heading is one-based: index 0 shows the prefix
        // followed by 1.
        int chapNo = (int)chapter + 1;

        if (null != ChapterName)
        {
            ChapterName.Text = "#HEADING_CHAPTER# " + chapNo;
        }
        
        // The title and description are set only when the game singleton exists and the name
        // arrays reach this chapter index; otherwise the old text remains.
        if (null != ChapterTitle && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists
            && BsGame.Instance.ChapterNames.Length > (int)chapter)
        {
            ChapterTitle.Text = BsGame.Instance.ChapterNames[(int)chapter].ToUpperInvariant();
        }
        
        if (ChapterDescription != null && SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists
            && BsGame.Instance.ChapterDescriptions.Length > (int)chapter)
        {
            ChapterDescription.Text = BsGame.Instance.ChapterDescriptions[(int)chapter].ToUpperInvariant();
        }

        // The background is chosen only when the fade sprite has a renderer and material; if no
        // image name applies, the sprite still gets resized with the default size of 1024.
        if (null != ChapterFade && null != ChapterFade.renderer && null != ChapterFade.renderer.material)
        {
            SyberioUtils.AssetQualityLevel levelOfQuality = SyberioUtils.DetermineIdealQualityLevel();
            string materialName = string.Empty;
            int spriteSize = 1024;
            if (levelOfQuality == SyberioUtils.AssetQualityLevel.High)
            {
                if (LargeImages.Length > (int)chapter)
                {
                    materialName = LargeImages[(int)chapter];
                    spriteSize = iPadSize;
                }
            }
            else
            {
                if (MediumImages.Length > (int)chapter)
                {
                    materialName = MediumImages[(int)chapter];
                    spriteSize = iPhoneSize;
                }
            }
            if (string.IsNullOrEmpty(materialName) == false)
            {
                loadedBackground = (Resources.Load(materialName, typeof(Texture2D)) as Texture2D);
                if (loadedBackground != null)
                {
                    ChapterFade.renderer.material.mainTexture = loadedBackground;
                    ChapterFade.SetPixelToUV(loadedBackground);
                }
            }
            // Scales the sprite's width by the screen aspect ratio, keeping its height.
            ChapterFade.width = ChapterFade.height * Screen.width / Screen.height;
            // Maps the sprite onto the whole spriteSize square of the texture, matching the size
            // chosen above.
            ChapterFade.SetPixelDimensions(new Vector2(spriteSize, spriteSize));
            ChapterFade.SetLowerLeftPixel(new Vector2(0.0f, spriteSize));
            ChapterFade.SetSize(ChapterFade.width, ChapterFade.height);
        }

        // Side panels are switched on or off here in both branches, so the skip path also respects
        // the two flags.
        if (null != HoldingLeft)
        {
            HoldingLeft.gameObject.SetActiveRecursively(showChapterButton);
        }

        if (null != HoldingRight)
        {
            HoldingRight.gameObject.SetActiveRecursively(showStoreButton);
        }

        HideAllDifficulties();

        if (skipAnimations == false)
        {
            // Start state for the sequence: text and image hidden, the bottom panel 0.5 below its
            // rest position and the side panels at x = ±0.5, to be moved to 0 and ±0.68 later.
            ChapterFade.Hide(true);
            ChapterTitle.Hide(true);
            ChapterName.Hide(true);
            ChapterDescription.Hide(true);
            if (null != ButtonsPanel)
            {
                ButtonsPanel.transform.localPosition = Vector3.zero;
            }
            if (null != TextPanel)
            {
                TextPanel.transform.localPosition = Vector3.zero;
            }
            if (null != BottomPanel)
            {
                BottomPanel.transform.localPosition = new Vector3(0.0f, -0.5f, 0.0f);
            }
            if (null != HoldingLeft)
            {
                Vector3 HoldingPos = HoldingLeft.transform.localPosition;
                HoldingPos.x = -0.5f;
                HoldingLeft.transform.localPosition = HoldingPos;
            }
            if (null != HoldingRight)
            {
                Vector3 HoldingPos = HoldingRight.transform.localPosition;
                HoldingPos.x = 0.5f;
                HoldingRight.transform.localPosition = HoldingPos;
            }

            // Each element gets alpha 0 and a FadeTo first, and is un-hidden only one frame later,
            // so it first appears already fading in from transparent.
            yield return null;

            ChapterFade.Color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            ChapterTitle.Color = new Color(ChapterTitle.Color.r, ChapterTitle.Color.g, ChapterTitle.Color.b, 0.0f);
            ChapterName.Color = new Color(ChapterName.Color.r, ChapterName.Color.g, ChapterName.Color.b, 0.0f);
            ChapterDescription.Color = new Color(ChapterDescription.Color.r, ChapterDescription.Color.g, ChapterDescription.Color.b, 0.0f);

            iTween.FadeTo(ChapterFade.gameObject,
                iTween.Hash("time", 0.5f, "alpha", 1.0f, "ignoretimescale", true));

            yield return null;

            ChapterFade.Hide(false);

            // The real-time waits before the final slides add up to 3.5 seconds (0.5, 0.5, 1.0,
            // 0.5, 0.5, 0.5), plus one frame for each yield, and they are unaffected by time
            // scale.
            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            iTween.FadeTo(ChapterTitle.gameObject,
                iTween.Hash("time", 0.25f, "alpha", 1.0f, "ignoretimescale", true));
            
            yield return null;

            ChapterTitle.Hide(false);

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            iTween.FadeTo(ChapterName.gameObject,
                iTween.Hash("time", 1.0f, "alpha", 1.0f, "ignoretimescale", true));
            
            yield return null;

            ChapterName.Hide(false);

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1.0f));

            iTween.FadeTo(ChapterDescription.gameObject,
                iTween.Hash("time", 1.0f, "alpha", 1.0f, "ignoretimescale", true));
                
            yield return null;

            ChapterDescription.Hide(false);

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            if (null != BottomPanel)
            {
                // Slides the bottom panel up to local y = 0 with an overshoot ease; SkipToEnd
                // places it at the same spot.
                iTween.MoveTo(BottomPanel,
                    iTween.Hash("time", 0.5f, "y", 0, "islocal", true, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeOutBack));
            }

            if (ButtonsAppear != null)
            {
                ButtonsAppear.PlayOneShot(ButtonsAppear.clip);
            }

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            // Briefly enlarges the continue button by 0.15 on each axis; SkipToEnd resets its
            // scale to one in case this is cut short.
            iTween.PunchScale(ContinueButton.gameObject,
                iTween.Hash("amount", new Vector3(0.15f, 0.15f, 0.15f), "time", 0.5f, "ignoretimescale", true));

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            // Each shown side panel slides out to x = ±0.68 and plays the slide sound, so the
            // sound plays twice when both panels are shown.
            if ((null != HoldingLeft) && (showChapterButton))
            {
                iTween.MoveTo(HoldingLeft.gameObject,
                    iTween.Hash("time", 0.4f, "x", -0.68f, "islocal", true, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeOutBack));
                if (ButtonsSlide != null)
                {
                    ButtonsSlide.PlayOneShot(ButtonsSlide.clip);
                }
            }
            if ((null != HoldingRight) && (showStoreButton))
            {
                iTween.MoveTo(HoldingRight.gameObject,
                    iTween.Hash("time", 0.5f, "x", 0.68f, "islocal", true, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeOutBack));
                if (ButtonsSlide != null)
                {
                    ButtonsSlide.PlayOneShot(ButtonsSlide.clip);
                }
            }

            // The difficulty appears last, after which input is released.
            ShowSelectedDifficulty();

            UIManager.instance.UnlockInput();
        }
        else
        {
            // SkipToEnd snaps to the final layout, the selected difficulty included.
            SkipToEnd();
        }
        isAnimating = false;
    }

    /// <summary>
    /// Moves the button and text panels down by 0.5 and 0.25 over one real-time second while
    /// fadingOut holds the transition open. It then hides the GUI and sets closing for Update to
    /// finish.
    /// </summary>
    private IEnumerator HideScreen()
    {
        fadingOut = true;

        UIManager.instance.LockInput();

        if (null != ButtonsPanel)
        {
            iTween.MoveBy(ButtonsPanel, iTween.Hash("time", 1.0f, "y", -0.5f, "ignoretimescale", true));
        }
        if (null != TextPanel)
        {
            iTween.MoveBy(TextPanel, iTween.Hash("time", 1.0f, "y", -0.25f, "ignoretimescale", true));
        }

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1.0f));

        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this);
        }

        fadingOut = false;

        UIManager.instance.UnlockInput();

        closing = true;
    }

    /// <summary>
    /// Snaps to the final state of ShowingScreen. iTween.Stop halts every running tween and
    /// StopAllCoroutines ends the show sequence; if HideScreen were running, it would end too and
    /// closing would never be set.
    /// </summary>
    private void SkipToEnd()
    {
        iTween.Stop();
        StopAllCoroutines();

        UIManager.instance.UnlockInput();
        
        // Every element is shown at full alpha, matching where the fades in ShowingScreen end.
        ChapterFade.Hide(false);
        ChapterTitle.Hide(false);
        ChapterName.Hide(false);
        ChapterDescription.Hide(false);
        
        ChapterFade.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        ChapterTitle.Color = new Color(ChapterTitle.Color.r, ChapterTitle.Color.g, ChapterTitle.Color.b, 1.0f);
        ChapterName.Color = new Color(ChapterName.Color.r, ChapterName.Color.g, ChapterName.Color.b, 1.0f);
        ChapterDescription.Color = new Color(ChapterDescription.Color.r, ChapterDescription.Color.g, ChapterDescription.Color.b, 1.0f);

        if (null != BottomPanel)
        {
            BottomPanel.transform.localPosition = Vector3.zero;
        }

        if (null != ContinueButton)
        {
            ContinueButton.transform.localScale = Vector3.one;
        }

        // Side panels go to their final x of ±0.68 even if their flag was false; in that case they
        // were already deactivated in ShowingScreen.
        if (null != HoldingLeft)
        {
            Vector3 HoldingPos = HoldingLeft.transform.localPosition;
            HoldingPos.x = -0.68f;
            HoldingLeft.transform.localPosition = HoldingPos;
        }

        if (null != HoldingRight)
        {
            Vector3 HoldingPos = HoldingRight.transform.localPosition;
            HoldingPos.x = 0.68f;
            HoldingRight.transform.localPosition = HoldingPos;
        }

        ShowSelectedDifficulty();

        isAnimating = false;
    }

    #region BsGUIManager.UIStateModifier

    /// <summary>
    /// The notification bar is allowed only while this screen is not visible.
    /// </summary>
    public bool CanShowNotificationBar
    {
        get
        {
            return (!visible);
        }
    }

    /// <summary>
    /// Notification dialogs are allowed at all times, whether this screen is visible or not.
    /// </summary>
    public bool CanShowNotificationDialogs
    {
        get { return true; }
    }

    public bool IsAddedToGuiManager { get; set; }

    #endregion
}
