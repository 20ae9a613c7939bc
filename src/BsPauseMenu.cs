/*
 * Runs the in-game pause store: it fades the world out, builds scrollable item lists for each
 * store page, shows price and action buttons for the selected entry, and carries out purchases,
 * unlocks, item use and in-app currency buys. Showing starts in OnShow, whose TransShow coroutine
 * locks input, raises render quality, picks a page and calls SetCurrentPage. SetCurrentPage hides
 * the other pages, rebuilds the chosen list through ShowList, and slides it in with switchPage.
 * ShowList's snap and value-change delegates then update the info text and buttons through the
 * UpdateFieldsFor methods. currItem, currList, currentPage, prevBuyBtn and isTransitioning are
 * shared by all these steps. OnHide chooses one of four hide paths, and each one ends in
 * AfterHide, which restores what TransShow changed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Script for the pause menu. Opens when player presses the pause button in the HUD.
/// </summary>
public class BsPauseMenu : BsEZGUI, BsGUIManager.UIStateModifier
{
  #region Members

  /// <summary>
  /// OnShow sets VISIBLE, and OnHide sets HIDEWORLD, HIDEPAUSE or INIT from the name of the GUI
  /// being shown next. OnHide then sends HIDEPAUSE, HIDEWORLD and DISABLED to their own hide paths.
  /// Every other value, including VISIBLE when no GUI manager exists, takes the immediate hide.
  /// </summary>
  public enum State
  {
    INIT,
    VISIBLE,
    DISABLED,
    HIDEWORLD,
    HIDEPAUSE,
  }
  // Current state
  public State currState; 
  /// <summary>
  /// Set true by ShowTransition and by each hide-to-pause, hide-to-world or hide-to-disabled path,
  /// and set false when that path's coroutine finishes. OnCheckTransitioning reports it, Update
  /// skips auto-selection while it is set, and JumpToItem defers jumps while it is set.
  /// </summary>
  public bool isTransitioning;
  /// <summary>
  /// Cleared in ShowTransition and set again by delayReturnButton once the return button has
  /// finished scaling in. That is 1.3 s of real time after a show, and OnReturnBtnClick ignores
  /// taps until then.
  /// </summary>
  private bool returnBtnReady = false;
  

  // Pages
  public enum PausePage
  {
    /// <summary>
    /// The declared order matters. switchPage compares the old and new page values to choose the
    /// slide direction, so Attachments through GoldBundles run left to right in that order.
    /// </summary>
    Attachments,
    Upgrades,
    Items,
    Techniques,
    GoldBundles,
    Journal,
    Options,
    NumPages,
    /// <summary>
    /// None shares its value with NumPages, so it sorts after every real page. Start uses it to
    /// open on the default "coming soon" layout.
    /// </summary>
    None = NumPages,
  }
  
  // Navigation buttons
  public BsUIPauseButton btnAttachments;
  public BsUIPauseButton btnUpgrades;
  public BsUIPauseButton btnItems;
  public BsUIPauseButton btnTechniques;
  public BsUIPauseButton btnJournal;
  public BsUIPauseButton btnOptions;
  public BsUIPauseButton btnReturn;
  public GameObject btnGetGold;
  /// <summary>
  /// Taken in Awake as the first UIButton3D found under btnGetGold, inactive children included.
  /// SetCurrentPage enables or disables it on every page change, so that hierarchy must contain
  /// one.
  /// </summary>
  public UIButton3D btnGetGold3DButton { get; private set; } // reference created on Awake
  public GameObject NavButtonHilight;
  /// <summary>
  /// Local z given to the highlight after it is parented under a nav button, so it sits in front of
  /// or behind the button art.
  /// </summary>
  public float NavHighlightOffset = -0.2f;

  // Purchase buttons
  public BsPauseMenuPurchaseButton btnBuyOneSmall;
  public BsPauseMenuPurchaseButton btnBuyInfinite;
  public BsPauseMenuPurchaseButton btnBuyOneLarge;
  public BsPauseMenuPurchaseButton btnUpgrade;
  public BsPauseMenuPurchaseButton btnUse;
  public BsPauseMenuPurchaseButton btnUnlock;
  public BsPauseMenuPurchaseButton btnEquip;

  // Current buy button states
  private enum BuyButtonState
  {
    /// <summary>
    /// Each value names which of the seven purchase buttons are visible. ShowBuyButtons animates to
    /// a layout and ShowBuyButtonsImmediate snaps to it. None hides all seven.
    /// </summary>
    BuyOne, BuyOneAndInfinite, BuyOneAndUse, Upgrade, Unlock, Equip, None,
  }
  
  
  // What it had previously ( to avoid continous re-animation on scroll )
  private BuyButtonState prevBuyBtn;
  /// <summary>
  /// False from OnShow until TransShow has laid out the buttons. ShowBuyButton and HideBuyButton
  /// check it after waiting a frame and start their tweens only when it is true.
  /// </summary>
  private bool hasPlayedFirstAnimation;

  // Overlays
  public SpriteText txtItemTitle;
  public SpriteText txtInfoDetails;
  public SpriteText BtnUpgradeAmountTxt;
  public SpriteText BtnUpgradeUpgradeTxt;

  // Parents
  public UIPanel pnlStoreListAndBtns;
  public BsHUDBuyGold buyGoldHUD;

  public GameObject ComingSoon;
  public GameObject InfoSection;
  public GameObject playerPanel;

  // Data containers
  [System.Serializable]
  public class ListData
  {
    /// <summary>
    /// One ListData per store page. The inspector supplies the scroll list and item prefab, and
    /// ShowList fills in the hidden runtime fields each time the page is shown.
    /// </summary>
    public UIScrollList ScrollList;
    public BsUIInventoryItem ItemPrefab;

    /// <summary>
    /// True once ShowList has filled the list. Reset clears it. A true value makes the next
    /// ShowList destroy the old item objects before rebuilding, and UpdateAllItemVisuals requires
    /// it.
    /// </summary>
    [HideInInspector]
    public bool IsPopulated = false;

    /// <summary>
    /// Keyed by StoreItemInfo.TypeName. JumpToItem looks items up by that key, and a repeated type
    /// name overwrites the earlier entry.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, BsUIInventoryItem> ListItems;

    /// <summary>
    /// Set by ShowList after it assigns AutoSelectDelegate. AttemptAutoSelect does nothing while it
    /// is false.
    /// </summary>
    [HideInInspector]
    public bool DoAutoSelect = false;

    /// <summary>
    /// The page's snap handler, such as OnItemListSnapped. AttemptAutoSelect calls it with the item
    /// nearest the centre, and that call is how scrolling changes the current selection.
    /// </summary>
    [HideInInspector]
    public UIScrollList.ItemSnappedDelegate AutoSelectDelegate;

    /// <summary>
    /// Holds the controller of every added row that has one. ShowList turns on trackCenterOffset
    /// for each of them so that CenterOffset can be compared here.
    /// </summary>
    [HideInInspector]
    public List<BsUIScrollListItemController> AutoSelectList;
    

    /// <summary>
    /// Picks the row whose CenterOffset is smallest, and on a tie keeps the earlier row. For
    /// offsets 0.4, 0.1 and 0.3 the second row wins. The snap delegate runs only when that row
    /// differs from the menu's currItem, so calling this every frame costs one scan and no repeated
    /// field updates.
    /// </summary>
    public void AttemptAutoSelect()
    {
      // Any missing piece means no auto-selection: no menu instance, auto-select off, an
      // unpopulated list, no delegate, or an empty controller list.
      if ( !BsPauseMenu.InstanceExists || ( !DoAutoSelect || !IsPopulated || AutoSelectList == null || AutoSelectDelegate == null || AutoSelectList.Count <= 0 ) )
        return;

      // find the one with the highest percentage of visibility
      BsUIScrollListItemController highest = null;
      for ( int i = 0; i < AutoSelectList.Count; ++i )
      {
        var item = AutoSelectList[i];
        if ( highest == null || item.CenterOffset < highest.CenterOffset )
          highest = item;
      }
      // Compared against the singleton's currItem, not a field of this ListData, so a selection
      // made elsewhere, for example by JumpToItem, also counts as already selected.
      if ( BsPauseMenu.Instance.currItem != highest.ListItemContainer )
        AutoSelectDelegate(highest.ListItemContainer);
    }
  };
  /// <summary>
  /// One ListData per list page. Journal and Options have no list.
  /// </summary>
  public ListData AttachmentsList;
  public ListData UpgradesList;
  public ListData ItemsList;
  public ListData TechniquesList;
  public ListData GoldBundlesList;
  

  // Transition set up
  public GameObject panelBackground;
  public GameObject buyButtons;
  public GameObject buyEffects;
  public GameObject buyEffectsPro;
  public GameObject Swirls;
  /// <summary>
  /// Built in ShowTransition and used by TransShow's MoveFrom on InfoSection, so the info panel
  /// slides in from local x -1.8.
  /// </summary>
  private TweenArgsParent moveInfo;

  // Purchase effects
  public GameObject unlockEffect;
  public GameObject unlockPivot;
  public GameObject unlockParticles;
  public GameObject upgradeEffects;
  public GameObject goldPurchaseEffects;
  public HoldToPurchase holdToPurchase;

  // Cool guy!
  public string WilliamPrefabPath;
  /// <summary>
  /// Stays null unless Awake loaded and instantiated the prefab. Most helpers check it for null,
  /// and QueueOrPlayWilliamAnimation returns early without it, so moveNameToPlay is only set when
  /// it exists.
  /// </summary>
  private StoreWilliam storeWilliam;
  private UIPanel pnlWilliam;

  // Tick
  public AudioSource TickSound;

  // Challenge
  public GameObject Challenge;
  public SpriteText txtChallengeDetails;
  public UIProgressBar ChallengeProgressBar;
  /// <summary>
  /// Flash effects under the Challenge object, collected in Start. The list input delegates play
  /// them when a locked item is tapped.
  /// </summary>
  private FlashFade[] challengeFlashFades;

  /// <summary>
  /// moveNameToPlay, moveToLoop, itemSelectStartTime and playedMove together form a one-slot
  /// animation queue. QueueOrPlayWilliamAnimation fills it, and Update plays it once
  /// WillAnimationTimeout (0.75 s of real time) has passed since itemSelectStartTime.
  /// </summary>
  private string moveNameToPlay;
  private bool moveToLoop;
  private float itemSelectStartTime;
  private float WillAnimationTimeout = 0.75f;
  private bool playedMove; // whether we've played the move for the selected item

  /// <summary>
  /// When true, OnUseItemClick closes the menu through OnReturnBtnClick after using an item,
  /// instead of refreshing the list.
  /// </summary>
  public bool CloseOnUseItem;
  public int proCostThreshold = 10000;

  // Go back to HUD
  private BsGUI previousMenu;

  // Should always be non-null if showing an item
  private BsUIInventoryItem currItem;
  /// <summary>
  /// The list ShowList last built. Update auto-selects in it, and Journal, Options, None and Reset
  /// set it to null, which stops auto-selection.
  /// </summary>
  private ListData currList;

  // Item to jump to when finished transitioning
  private StoreItemInfo itemToJumpTo;

  // Quality settings
  private bool disabledFog; // no point in fog when we're in a black void
  /// <summary>
  /// TransShow sets this after saving the old values into backupShaderLOD and backupAF. AfterHide
  /// restores them only when it is set, so a hide without a finished show leaves the global
  /// settings alone.
  /// </summary>
  private bool qualityUpped; // whether the quality settings were raised
  private int backupShaderLOD; // Best to have shaders at max lod (300) for reflections on unlock cubes
  private AnisotropicFiltering backupAF; // Bumps anisotropic filtering to max

  #endregion



  #region Properties

  /// <summary>
  /// Backed by the explicit singleton component. Awake sets it and OnDestroy clears it, and static
  /// callers such as ListData reach the menu through it.
  /// </summary>
  public static BsPauseMenu Instance
  {
    get { return (BsPauseMenu)SyberioExplicitSingletonComponent<BsPauseMenu>.Instance; }
    set { SyberioExplicitSingletonComponent<BsPauseMenu>.Instance = value; }
  }

  /// <summary>
  /// True only between Awake and OnDestroy. ListData.AttemptAutoSelect checks it before touching
  /// Instance.
  /// </summary>
  public static bool InstanceExists
  {
    get { return SyberioExplicitSingletonComponent<BsPauseMenu>.InstanceExists; }
  }

  /// <summary>
  /// The six tab buttons in a fixed order, without btnGetGold and btnReturn. TransShow delays
  /// button i by 0.2 + 0.08 × i seconds, so the sixth starts at 0.6 s. SetCurrentPage re-enables
  /// all of them before disabling the active tab.
  /// </summary>
  public BsUIPauseButton[] NavButtons { get; private set; }

  #endregion


  #region Misc


  // Reset this pause menu's entire state. Necessary when exiting game to reset lists, loaded resources, etc
  public void Reset()
  {
    // With IsPopulated false, the next ShowList for each list skips its destroy loop and allocates
    // a new ListItems dictionary and AutoSelectList.
    AttachmentsList.IsPopulated = false;
    UpgradesList.IsPopulated = false;
    ItemsList.IsPopulated = false;
    TechniquesList.IsPopulated = false;
    GoldBundlesList.IsPopulated = false;

    currItem = null;
    currList = null;
  }

  // Set up click event handlers
  public void Awake()
  {    
    // Registered first so that ListData.AttemptAutoSelect and other static access can find this
    // menu.
    BsPauseMenu.Instance = this;

    // Set up navigation button events.
    if ( null != btnAttachments )
    {
      // Each tab names its handler method as a string on this component, so renaming one of the
      // On...BtnClick methods breaks its button without a compile error.
      btnAttachments.button.scriptWithMethodToInvoke = this;
      btnAttachments.button.methodToInvoke = "OnAttachmentBtnClick" ;
    }
    if ( null != btnUpgrades )
    {
      btnUpgrades.button.scriptWithMethodToInvoke = this;
      btnUpgrades.button.methodToInvoke = "OnUpgradesBtnClick" ;
    }
    if ( null != btnItems )
    {
      btnItems.button.scriptWithMethodToInvoke = this;
      btnItems.button.methodToInvoke = "OnItemsBtnClick" ;
    }
    if ( null != btnTechniques )
    {
      btnTechniques.button.scriptWithMethodToInvoke = this;
      btnTechniques.button.methodToInvoke = "OnTechniquesBtnClick" ;
    }
    if ( null != btnJournal )
    {
      btnJournal.button.scriptWithMethodToInvoke = this;
      btnJournal.button.methodToInvoke = "OnJournalBtnClick" ;
    }
    if ( null != btnOptions )
    {
      btnOptions.button.scriptWithMethodToInvoke = this;
      btnOptions.button.methodToInvoke = "OnOptionsBtnClick" ;
    }
    // Built after the tab buttons are wired. Unassigned tabs would still be entries in this array.
    NavButtons = new BsUIPauseButton[] { btnAttachments, btnUpgrades, btnItems, btnTechniques, btnJournal, btnOptions }; 
    
    // Passing true also searches inactive children, because the gold button may be hidden when
    // Awake runs.
    var results = btnGetGold.GetComponentsInChildren<UIButton3D>(true);
    if ( results.Length > 0 )
      btnGetGold3DButton = results[0];

    // Set the return button event.
    if ( null != btnReturn )
    {
      btnReturn.button.scriptWithMethodToInvoke = this;
      btnReturn.button.methodToInvoke = "OnReturnBtnClick" ;
    }

    // Only the target script is set here. ShowList and the UpdateFieldsFor methods assign the
    // method names per page and per item.
    if ( null != btnBuyInfinite )
      btnBuyInfinite.scriptWithMethodToInvoke = this;
    if ( null != btnBuyOneLarge )
      btnBuyOneLarge.scriptWithMethodToInvoke = this;
    if ( null != btnBuyOneSmall )
      btnBuyOneSmall.scriptWithMethodToInvoke = this;
    if ( null != btnUpgrade )
      btnUpgrade.scriptWithMethodToInvoke = this;
    if ( null != btnUnlock )
      btnUnlock.scriptWithMethodToInvoke = this;

    // Instantiate Willliam
    if ( UseWilliam && WilliamPrefabPath != null )
    {
      // Resources.Load returns null for a missing path, and the as cast gives null for a
      // non-GameObject asset. Both cases leave storeWilliam null.
      var williamPrefab = Resources.Load( WilliamPrefabPath ) as GameObject;
      if ( null != williamPrefab )
      {
        // Root
        var williamRoot = (GameObject) Instantiate( williamPrefab );
        if ( null != williamRoot )
        {
          // Takes the prefab's name in place of the default name of the clone.
          williamRoot.name = williamPrefab.name;
          // Parenting under this menu makes it follow the menu's SetActiveRecursively calls.
          williamRoot.transform.parent = transform;
          storeWilliam = williamRoot.GetComponent<StoreWilliam>();
          pnlWilliam = williamRoot.GetComponent<UIPanel>();
        }
      }
    }
  }

  /// <summary>
  /// Only read when Awake decides to instantiate the character, and again by
  /// QueueOrPlayWilliamAnimation. Changing it later does not create the instance.
  /// </summary>
  public bool UseWilliam = true;

  /// <summary>
  /// Unregisters from the GUI manager's state modifiers if the manager still exists, then clears
  /// the singleton.
  /// </summary>
  public void OnDestroy()
  {
    // The manager may already be destroyed during scene teardown, so its existence is checked
    // first.
    if ( SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists )
      SyberioExplicitSingletonComponent<BsGUIManager>.Instance.RemoveStateModifier( (BsGUIManager.UIStateModifier) this );

    BsPauseMenu.Instance = null;
  }

  /// <summary>
  /// Runs the page setup and camera binding before base.Start.
  /// </summary>
  public override void Start()
  {
    // Cached once so that tap handlers can flash the challenge panel without searching every time.
    if ( null != Challenge )
      challengeFlashFades = Challenge.GetComponentsInChildren<FlashFade>();

    // currentPage starts at its default value, Attachments (0). None therefore differs from it,
    // and the default branch hides every page and shows the "coming soon" layout.
    this.SetCurrentPage( PausePage.None, false);
    ShouldPause = true;

    // Set camera
    GameObject uiCamObj = GameObject.FindWithTag("UICamera");
    // The UICamera tag is optional. Without that object or its Camera, sprites keep the camera
    // they already had.
    Camera cam = uiCamObj != null ? uiCamObj.GetComponent<Camera>() : null;
    if (cam != null)
    {
      // Points every sprite and screen placement under the menu at the UI camera, so they render
      // and lay out for that camera.
      SpriteBase[] spriteBase = this.GetComponentsInChildren<SpriteBase>();
      foreach (var spriteBaseData in spriteBase)
      {
        spriteBaseData.renderCamera = cam;
        spriteBaseData.SetCamera( cam );
      }
      EZScreenPlacement[] ezPlacement = this.GetComponentsInChildren<EZScreenPlacement>();
      foreach (var ezPlacementData in ezPlacement)
      {
        ezPlacementData.SetCamera( cam );
      }
    }


    // Called last so that the base class sees the page and camera set up.
    base.Start();
  }

  /// <summary>
  /// Handles three things each frame: auto-selection with its tick sound, the delayed character
  /// animation, and the Escape key.
  /// </summary>
  public virtual void Update()
  {
    // Auto-selection is skipped while a show or hide is running, because lists may still be
    // moving.
    if ( null != currList && !IsTransitioning() )
    {
      // Try to figure out which item is 'in use'
      var oldItem = currItem;
      currList.AttemptAutoSelect();
      // The tick plays only when auto-selection moved the selection to a new, non-null item, so a
      // list resting in one place stays silent.
      if ( oldItem != currItem && null != currItem && null != TickSound && null != TickSound.clip )
        TickSound.PlayOneShot( TickSound.clip );
    }
    // Uses realtimeSinceStartup, so the delay still passes while the game's time scale is paused.
    if ( !playedMove && !String.IsNullOrEmpty( moveNameToPlay ) && Time.realtimeSinceStartup - itemSelectStartTime >= WillAnimationTimeout )
    {
      playedMove = true;
      // Plays the queued animation once: playedMove blocks a repeat and moveNameToPlay is cleared.
      storeWilliam.PlayAnimation( moveNameToPlay, moveToLoop );
      moveNameToPlay = null;
    }

    // Escape is ignored during transitions and while input is blocked. Otherwise it calls the
    // settings menu's quit handler with a synthesized TAP pointer, as if its quit button had been
    // pressed.
    if ( !IsTransitioning() && !UIManager.instance.blockInput && Input.GetKeyDown( KeyCode.Escape ) && BsSettingsMenu.InstanceExists )
    {
      POINTER_INFO ptr = new POINTER_INFO();
      ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
      BsSettingsMenu.Instance.OnQuitBtnClick( ref ptr );
    }
  }

  #endregion


  #region Navigation specific methods

  // The offers button is connected to CheckForOffers because it may need to resolve the real offers url
  public void CheckForOffers()
  {
    // The offers URL is opened only when the content client exists and reports UpToDate. Any other
    // state shows the "no offers" dialog instead.
    if ( SyberioExplicitSingletonComponent<SyberioCMSClient>.InstanceExists && SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.CurrentState == SyberioCMSClient.State.UpToDate )
    {
      // Synchronous, we can open the url right now
      EtceteraAndroid.showWebView( SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.OffersUrl );
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Show( "#MESSAGE_COMMUNICATING_SERVER#", BsMessageDialog.ButtonCombination.None, null, null, false );
      // WaitForOffers runs through WaitForRegainFocus, which the name suggests fires when the app
      // regains focus after the web view.
      StartCoroutine( SyberioUtils.WaitForRegainFocus( WaitForOffers ) );
    }
    else
    {
      // Async, really shouldn't open the browser until we're sure we have a URL, otherwise bad iOS bugs
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Show( "#MESSAGE_NO_OFFERS#", BsMessageDialog.ButtonCombination.Ok, null, null, false );
    }
  }

  /// <summary>
  /// Guards against overlapping earned-offer requests. It is set before the request and cleared in
  /// WaitForOffersCallback.
  /// </summary>
  private bool waitingForOffers = false;
  private void WaitForOffers()
  {
    if ( !waitingForOffers )
    {
      waitingForOffers = true;
      SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetEarnedOffers( WaitForOffersCallback, true );
    }
  }
  /// <summary>
  /// Hides the "communicating" dialog, redeems whatever offers came back, and allows a new request.
  /// </summary>
  private void WaitForOffersCallback( SyberioCMSClient.EarnedOffers Offers ) 
  {
    if ( BsMessageDialog.InstanceExists )
      BsMessageDialog.Instance.Hide();
    if ( SyberioExplicitSingletonComponent<BsStoreItemManager>.InstanceExists )
      SyberioExplicitSingletonComponent<BsStoreItemManager>.Instance.RedeemOffers( Offers, true, true );
    waitingForOffers = false;
  }
  /// <summary>
  /// Same flow as CheckForOffers but through a browser window. If the browser cannot be opened, an
  /// error dialog is shown and no request starts.
  /// </summary>
  private void OpenBrowserAndWait()
  {
    if ( SyberioUtils.OpenBrowserWindow( SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.OffersUrl ) )
    {
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Show( "#MESSAGE_COMMUNICATING_SERVER#", BsMessageDialog.ButtonCombination.None, null, null, false );
      StartCoroutine( SyberioUtils.WaitForRegainFocus( WaitForOffers ) );
    }
    else
    {
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Show( "#MESSAGE_BROWSER_ERROR_PC#", BsMessageDialog.ButtonCombination.Ok, null, null, false );
    }
  }
  /// <summary>
  /// Each tab handler logs an analytics event, but only when the analytics manager exists, and then
  /// switches page. SetCurrentPage skips the page rebuild when the tab is already current.
  /// </summary>
  public void OnAttachmentBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Gear Store", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Attachments );
  }

  public void OnUpgradesBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Upgrade Store", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Upgrades );
  }

  public void OnItemsBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Item Store", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Items );
  }

  public void OnTechniquesBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Techniques Store", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Techniques );
  }

  public void OnJournalBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Journal", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Journal );
  }

  public void OnOptionsBtnClick()
  {
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "Show Settings", "UI", "Show", "Pause Tab" );
    SetCurrentPage( PausePage.Options );
  }

  // Click event handler to go back
  // initiates a transition back to the previous screen.
  public void OnReturnBtnClick()
  {
    // Both conditions are needed: the return button must have finished its 1.3 s intro, and it
    // must not have been disabled by a page.
    if ( returnBtnReady && btnReturn.button.controlIsEnabled )
    {
      // Returns to previousMenu, which OnShow captured. The HUD pause button is then reset to show
      // the pause icon.
      SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI( previousMenu, true );
      SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.currBtnState = BsHUDPauseBtn.ButtonState.PAUSE;
      SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.ShowPause();
    }
  }
  



  // Generic Event Handling functions
  public void OnScroll(ref POINTER_INFO ptr)
  {
    // A hover with the pointer active, or a drag, turns the character to look at the pointer.
    if ((ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE && ptr.active) || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
    {
      if(storeWilliam != null)
        storeWilliam.LookAtScreenPos(ptr.devicePos);
    }
  }
  
  /// <summary>
  /// Shared purchase feedback. The character looks at the mouse, the purchase animation is queued
  /// to play on the next Update, the current row wobbles, and a sound is chosen by item type. Gold
  /// bundles match none of the three types, so they get no sound here.
  /// </summary>
  protected void OnPurchase(StoreItemInfo item, int buyValue)
  {
    // storeWilliam is used here without a null check, so purchases assume the character exists.
    storeWilliam.LookAtScreenPos(Input.mousePosition);
    QueueOrPlayWilliamAnimation("purchaseToast", false, true);
    WobbleCurrentItem();
    
    if(item is StoreItemInfoInv)
      SoundBank.Play("itemBuy");
    else if (item is StoreItemInfoTech)
      SoundBank.Play("techBuy");
    else if (item is StoreItemInfoUpgrade)
      SoundBank.Play("upgradeBuy");
  }

  #endregion


  #region State change methods
  // OnShow
  protected override void OnShow()
  {
    // The show itself runs in TransShow, and base.OnShow is called from there.
    BsGUIManager.Log("BsPauseMenu: OnShow()");

    // Transition in
    if ( SyberioExplicitSingletonComponent<BsGUIManager>.Instance.PreviousGUI != null && SyberioExplicitSingletonComponent<BsGUIManager>.Instance.PreviousGUI.ShouldStorePauseBack ) 
      previousMenu = SyberioExplicitSingletonComponent<BsGUIManager>.Instance.PreviousGUI;
    // Reset so that buy-button coroutines started while the page is being set up do not animate
    // until TransShow has placed the buttons.
    hasPlayedFirstAnimation = false;
    // Starts the fade and the coroutine. The state below is set at once, while the transition is
    // still running.
    ShowTransition();
    // VISIBLE is set before TransShow finishes. ShowPageAndItem and the CurrentPage setter test
    // this value, so calls made during the show act on the live menu.
    currState = State.VISIBLE;
    if ( null != buyGoldHUD )
      buyGoldHUD.updateGoldValues = true;

    // Add to state mods
    SyberioExplicitSingletonComponent<BsGUIManager>.Instance.AddStateModifier( this );
  }

  // Hide, determine transition set for each case
  protected override void OnHide()
  {
    // First chooses currState from the next GUI's name, then runs that hide path, then hides the
    // journal and settings, turns off the scene camera, updates the state modifiers and forces a
    // garbage collection.
    BsGUIManager.Log("BsPauseMenu: OnHide()");
    if ( SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists )
    {
      // A null CurrentGUI means nothing follows the menu, so INIT is chosen and the menu hides at
      // once.
      if ( SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI != null)
      {
        string currName = SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI.name;
        switch ( currName )
        {
          // These four HUD names mean play resumes, so the menu fades back to the world.
          case "HUD":
          case "CutsceneHUD":
          case "NavHUD":
          case "CombatHUD":
            {
              currState = State.HIDEWORLD;
              break;
            };
          // Any other GUI gets the quick HIDEPAUSE path with no fade.
          default:
            {
              currState = State.HIDEPAUSE;
              break;
            }
        }
      }
      else
      {
        // Without a next GUI, the menu skips animation and hides immediately.
        currState = State.INIT;
      }
    }
    // If no GUI manager exists, currState keeps its old value. VISIBLE then falls to the default
    // case.
    switch ( currState )
    {
      case State.HIDEPAUSE:
        {
          OnHideToPause();
          break;
        }
      case State.HIDEWORLD:
        {
          OnHideToWorld();
          break;
        }
      case State.DISABLED:
        {
          OnHideToDisabled();
          break;
        }
      // Covers INIT and VISIBLE.
      default:
        {
          OnHideImmediate();
          break;
        }
    }

    // hide journal if it's showing
    ShowJournal(false);

    // Hide settings
    ShowSettings(false);

    // Turn off the pause camera so that it wont draw anything anymore.
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera )
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = false;  

    // Remove from state mods
    SyberioExplicitSingletonComponent<BsGUIManager>.Instance.UpdateStateModifiers();

    // Attempt to clean up memory
    System.GC.Collect();
  }

  /// <summary>
  /// Lets the base class ask whether a show or hide coroutine is still running.
  /// </summary>
  protected override bool OnCheckTransitioning()
  {
    return isTransitioning;
  }
  #endregion

  #region Transitions
  #region To and from pause
  // Show Transition
  private void ShowTransition()
  {
    // Should fade
    if ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists )
    {
      // Starts a 0.25 s fade-out unless the screen is already faded or fading. TransShow then
      // waits for it to finish.
      BsFadeInOut fader = BsGame.Instance.FadeScript;
      if ( null != fader )
      {
        // Skipping an active fade avoids restarting it when the menu opens over an already dark
        // screen.
        if ( !fader.FadedOut && !fader.FadingOut )
        {
          BsGUIManager.Log("Fading to pause");
          BsGame.Instance.FadeOut( 0.25f );
        }
        // Set whether or not this call started the fade.
        fader.FadeInRealtime = true;
      }
    }

    // Set before the coroutine starts so that Update and OnCheckTransitioning treat the menu as
    // transitioning at once.
    isTransitioning = true;
    // The return button stays unusable until delayReturnButton finishes.
    returnBtnReady = false;
    gameObject.active = true;
    // The info section slides from local x -1.8 to its set place over 0.6 s with easeOutExpo,
    // ignoring the time scale, because the game is paused.
    moveInfo = new TweenArgsParent(){
                 x = -1.8f,
                 islocal = true,
                 easetype = TweenArgs.EaseType.easeOutExpo,
                 time = 0.6f,
                 ignoretimescale = true
    };
    
    // The rest of the show runs in TransShow.
    StartCoroutine(TransShow());
  }

  // Coroutine for OnShowTransition
  IEnumerator TransShow()
  {
    // Prohibit clicking around.
    if ( null != UIManager.instance )
      UIManager.instance.LockInput();

    // Wait until fader is not faded out
    while ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && null != BsGame.Instance.FadeScript && !BsGame.Instance.FadeScript.FadedOut )
      yield return null;
    // The loop ends when the screen is fully faded or when no game or fader exists. The fader is
    // then reset for later fades.
    if ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && null != BsGame.Instance.FadeScript )
      BsGame.Instance.FadeScript.Reset();

    // Turn off the pause camera.
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera )
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = false;  
      

    // Disable all audio except the required sounds for the pause menu to work correctly.
    SoundBank.PauseAllSounds();

    // Perform OnShow actions that would normaly be done in the base class
    base.OnShow();
    
    // Reset time scale to normal
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists )
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.ResetTimescale(1f);

    // Hide player info
    playerPanel.SetActiveRecursively(false);

    // Staggered nav button animation

    // Get highlight scale back so buttons can be seen!
    Vector3 originalHighlightScale = ( null == NavButtonHilight ? Vector3.one : NavButtonHilight.transform.localScale );
    // Each tab is set to local y 0.2 at 0.2 scale. delayNavButton later moves it to y -0.134246
    // and scales it to 1.
    for ( int i = 0; i < NavButtons.Length; ++i )
    {
      // Move the button down
      Vector3 pos = NavButtons[i].transform.localPosition;
      // The value is set absolutely, not added, so repeated shows start every tab from the same
      // place.
      pos.y = +0.2f;
      NavButtons[i].transform.localPosition = pos;

      // Hide the button as well
      NavButtons[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

      // Start delays are 0.2, 0.28, 0.36, 0.44, 0.52 and 0.6 s of real time for the six tabs.
      StartCoroutine( delayNavButton( NavButtons[i].gameObject, 0.2f + i*0.08f, originalHighlightScale ) );
            
    }

    // Interrupt all ongoing iTween animations on the current camera pivot before moving it
    iTween.Stop(gameObject, true);
    // Stopping all tweens on this object and its children first keeps unfinished tweens from an
    // earlier show or hide from fighting the new slide.
    iTween.MoveFrom(InfoSection, moveInfo);
    
    // move panel in
    iTween.MoveFrom( panelBackground, iTween.Hash( "x", -1.8f, "islocal", true, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.5f, "ignoretimescale", true ) );

    // set buy buttons down for sliding
    Vector3 newPos = buyButtons.transform.localPosition;
    // The buy bar starts at local y -2.3. delayPurchaseButtons moves it to -1.784 after 0.5 s.
    newPos.y = -2.3f;
    buyButtons.transform.localPosition = newPos;

    // wait a bit
    StartCoroutine( delayPurchaseButtons( 0.5f ) );

    // Wait a bit to prevent double tapping
    StartCoroutine(delayReturnButton(1f));

    // The player panel is hidden above and reappears after 0.2 s, sliding in from 3 units left.
    StartCoroutine( delayPlayerPanel( 0.2f ) );

    // Display the pause gui
    gameObject.SetActiveRecursively(true);
    // Shows the gold counter HUD alongside the store.
    ShowBuyGold(true);

    // Make sure the purchase effects are off
    if ( null != unlockEffect )
      unlockEffect.SetActiveRecursively( false );
    // Clears any effect left over from a purchase made during an earlier visit.
    if ( null != unlockParticles )
      unlockParticles.active = false;
    if ( null != upgradeEffects )
      upgradeEffects.SetActiveRecursively( false );
    if ( null != goldPurchaseEffects )
      goldPurchaseEffects.SetActiveRecursively( false );
    if ( null != holdToPurchase )
      holdToPurchase.gameObject.SetActiveRecursively( false );

    // Set HUD to show pause and update pause buttons to not show a pause
    SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState( BsHUD.HUDState.PauseWindow );
    // The HUD pause button moves to the return button's world x position, so the two line up.
    SyberioExplicitSingletonComponent<BsHUD>.Instance.pauseBtn.HidePauseToStore( btnReturn.transform.position.x );

    // Show current page
    var pp = CurrentPage;
    // Only Items, Techniques, Upgrades and GoldBundles are kept. Attachments, Journal, Options and
    // None reopen on Items. For example, a menu last closed on Journal opens on Items.
    if ( pp != PausePage.GoldBundles && pp != PausePage.Items && pp != PausePage.Techniques && pp != PausePage.Upgrades )
      pp = PausePage.Items;
    // Force rebuilds the page even when it equals currentPage, so the list reflects stock and
    // prices changed since the last visit.
    SetCurrentPage(pp, true);
    // Snaps the buy buttons to the page's layout at once, while the bar is still off screen. pp is
    // limited to four pages above, so one of the first four cases applies.
    switch (CurrentPage)
    {
      case PausePage.Upgrades:
        ShowBuyButtonsImmediate(BuyButtonState.Upgrade);
        break;
      case PausePage.Items:
        ShowBuyButtonsImmediate(BuyButtonState.BuyOneAndUse);        
        break;
      case PausePage.Techniques:
        ShowBuyButtonsImmediate(BuyButtonState.BuyOneAndInfinite);
        break;
      case PausePage.GoldBundles:
        ShowBuyButtonsImmediate(BuyButtonState.BuyOne);
        break;
      default:
        ShowBuyButtonsImmediate(BuyButtonState.None);
        break;
    }
    // Set after the page setup. The buy-button coroutines it started only resume next frame, so
    // they see this as true.
    hasPlayedFirstAnimation = true;

    // Waits one frame before loading the character's lighting and changing global render settings.
    yield return null;
    
    
    // Show Cool Guy
    if ( storeWilliam != null )
    {
      // Resets the character and gives it the scene's shader helper, or null when no scene
      // controller exists.
      storeWilliam.Reset();
      ShaderSetupHelper lightHelper = null;
      if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
        lightHelper = SyberioExplicitSingletonComponent<BsSceneController>.Instance.ShaderHelper;
      storeWilliam.SetLightAndMaterials(lightHelper);
    }

    // Quality settings
    if ( SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists )
      SyberioExplicitSingletonComponent<AtmosphereController>.Instance.DisableEffect(true);
    // Saved before being overwritten. AfterHide puts them back when qualityUpped is set.
    backupShaderLOD = Shader.globalMaximumLOD;
    backupAF = QualitySettings.anisotropicFiltering;
    // 300 is the maximum LOD this menu uses.
    Shader.globalMaximumLOD = 300;
    QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
    qualityUpped = true;
    
    // Holds whether fog was on. It is turned off only in that case, so AfterHide turns fog back on
    // only if it was on before.
    disabledFog = RenderSettings.fog;
    if ( disabledFog )
      RenderSettings.fog = false;


    // Make darkroom
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.DarkRoom )
    {
      // Activates the dark room object and then disables all of its renderers. Whatever else it
      // contains stays active while nothing of it is drawn.
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.DarkRoom.SetActiveRecursively( true );
      var darkRoomRenderers = SyberioExplicitSingletonComponent<BsSceneController>.Instance.DarkRoom.GetComponentsInChildren<Renderer>();
      for ( var i = 0; i < darkRoomRenderers.Length; ++i )
      {
        var renderer = darkRoomRenderers[i];
        renderer.enabled = false;
      }
    }

    
    // We are no longer transitioning
    isTransitioning = false;

    // Restore input control back.
    if ( null != UIManager.instance )
      UIManager.instance.UnlockInput();
  }
  
  // Hide pause to another menu
  private void OnHideToPause()
  {
    // Hides to another menu in one frame, without a fade.
    BsGUIManager.Log("OnHideToPause");
    isTransitioning = true;
    StartCoroutine(TransHideToPause());
  }

  // Coroutine for hiding the pause menu to another menu
  IEnumerator TransHideToPause()
  {
    // Prohibit clicking around.
    if ( null != UIManager.instance )
      UIManager.instance.LockInput();

    // One frame passes with input locked, so the tap that caused the hide cannot reach the next
    // menu.
    yield return null;

    BsGUIManager.Log("TransHideToPauseComplete");
    // Order matters: the flag is cleared and the base hide runs before the next GUI is shown, and
    // AfterHide restores global state last.
    isTransitioning = false;
    base.OnHide();

    gameObject.SetActiveRecursively(false);
    SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowCurrent();
    AfterHide();

    if ( null != UIManager.instance )
      UIManager.instance.UnlockInput();
  }

  // Functions for clean up after hide
  private void AfterHide()
  {
    // Hide Cool Guy
    if ( storeWilliam != null )
    {
      // Undoes what TransShow changed: character lighting and visibility, shader LOD, anisotropic
      // filtering, atmosphere, fog, dark room and paused sounds. It then runs
      // OnTransitionComplete, if one is set, as the last step.
      if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
      {
        ShaderSetupHelper lightHelper = SyberioExplicitSingletonComponent<BsSceneController>.Instance.ShaderHelper;
        storeWilliam.ResetLight(lightHelper);
      }
      // Hides the character even when no scene controller exists to reset its lighting.
      storeWilliam.OnToggle(false);
    }

    // Restore quality
    if ( qualityUpped )
    {
      // Restored only when TransShow raised them, so a hide without a finished show keeps whatever
      // settings are current.
      Shader.globalMaximumLOD = backupShaderLOD;
      QualitySettings.anisotropicFiltering = backupAF;
      qualityUpped = false;
    }

    // Restore atmosphere
    if ( SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists )
      SyberioExplicitSingletonComponent<AtmosphereController>.Instance.DisableEffect(false);

    // Restore fog
    if ( disabledFog )
    {
      // Turns fog back on only if TransShow turned it off.
      RenderSettings.fog = true;
      disabledFog = false;
    }

    // Turn off ze dark
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.DarkRoom )
    {
      // The dark room is deactivated entirely, not just hidden.
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.DarkRoom.SetActiveRecursively( false );
    }
    // Resume all sounds paused while in pause menu.
    SoundBank.ResumeAllSounds();
    
    // Transition events
    if ( null != OnTransitionComplete )
      OnTransitionComplete();
  }
  #endregion

  #region Hide to Fade



  // Hide pause to world
  private void OnHideToWorld()
  {
    // Fades out, then returns to gameplay. Input is blocked right away so taps during the fade are
    // ignored.
    BsGUIManager.Log("OnHideToWorld");
    // Cleared in TransHideToWorld after the fade finishes.
    isTransitioning = true;

    // Lock out input
    UIManager.instance.blockInput = true;

    // Start fading out if not already fading out
    if ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && null != BsGame.Instance.FadeScript )
    {
      // The fade-out is started without the FadedOut check TransShow uses.
      BsGame.Instance.FadeOut( 0.25f );
      BsGame.Instance.FadeScript.FadeInRealtime = true;
    }
    
    // The gold counter is hidden before the fade so it does not show over the world.
    ShowBuyGold(false);
    StartCoroutine(TransHideToWorld());
  }

  // Coroutine for transitioning back to the world screen
  IEnumerator TransHideToWorld()
  {
    // Prohibit clicking around.
    if ( null != UIManager.instance )
      UIManager.instance.LockInput();

    // Wait for fade out to complete
    while ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && null != BsGame.Instance.FadeScript && !BsGame.Instance.FadeScript.FadedOut )
      yield return null;

    // Move buy buttons back up
    buyButtons.transform.localPosition += new Vector3(0f, 1f, 0f); 
    // Moves the buy bar up one unit and puts the background panel back at the local origin. The
    // next TransShow then sets the buy bar's y absolutely.
    panelBackground.transform.localPosition = Vector3.zero; //MOVE the panel back
    
    // wait for real hide
    BsGUIManager.Log("TransHideToWorld Complete");
    // Same order as TransHideToPause: clear the flag, run the base hide, deactivate the menu and
    // show the next GUI.
    isTransitioning = false;
    base.OnHide();
    gameObject.SetActiveRecursively(false);
    SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowCurrent();

    // unpause and fade in
    if ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && null != BsGame.Instance.FadeScript )
    {
      // Fades back into the world only after the next GUI is showing.
      BsGame.Instance.FadeIn( false );
    }
    
    // Runs AfterHide after the fade-in has started.
    AfterHide();
    
    // Restore input control back.
    if ( null != UIManager.instance )
      UIManager.instance.UnlockInput();
  }


  // Hide pause to disabled
  private void OnHideToDisabled()
  {
    // Only blocks input. The menu's GameObject stays active.
    BsGUIManager.Log("OnHideToDisabled");
    isTransitioning = true;
    
    // Lock out input
    UIManager.instance.blockInput = true;
    
    // The work is finished one frame later in TransHideToDisabled.
    StartCoroutine(TransHideToDisabled());
  }
  
  // Coroutine for disabled pause menu   
  IEnumerator TransHideToDisabled()
  {
    // All other state should automatically show.
    // Since we've only blocked input.
    yield return null;
    
    // Runs the base hide and AfterHide without deactivating the menu or showing another GUI.
    BsGUIManager.Log("TransHideToDisabled Complete");
    isTransitioning = false;
    base.OnHide();

    AfterHide();
  }

  // Hide to immediately hide
  private void OnHideImmediate()
  {
    // Synchronous hide: no coroutine, no fade, and isTransitioning is left unchanged.
    base.OnHide();
    gameObject.SetActiveRecursively(false);
    AfterHide();
  }


  #endregion
  #endregion


  #region Effect particles

  // Unlocking
  public void PlayUnlockEffect()
  {
    // A public entry point so that unlock handlers can start the effect through Instance.
    StartCoroutine(playUnlockEffect());
  }

  // This is a dialog box that has extra data and can't be cancelled. This forces the player to attempt to find gold if they don't have enough.
  private void ShowNotEnoughCurrencyDialog( BsIAP currency, int minAmount, string purchaseName = null )
  {
    // Records where to return after buying currency: the currency, the current page, the selected
    // item, the amount needed and an optional name. The dialog's Yes and No handlers only log
    // analytics.
    if ( BsMessageDialog.InstanceExists )
    {
      buyCurrencyReturnLocation = new BuyCurrencyReturnLocation();
      buyCurrencyReturnLocation.Currency = currency;
      buyCurrencyReturnLocation.Page = CurrentPage;
      // currItem must be non-null here. Every caller checks it before reaching this point.
      buyCurrencyReturnLocation.Item = currItem.ItemInfo;
      buyCurrencyReturnLocation.MinAmount = minAmount;
      buyCurrencyReturnLocation.PurchaseName = purchaseName;

      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Show more gold dialog", "UI", "PauseMenu", "Store", new string[,] { {"Item", buyCurrencyReturnLocation.PurchaseName} });

      // Passes the same return location object that OnIAPPurchaseSuccessful and ShowPageAndItem
      // read later.
      BsMessageDialog.Instance.ShowNotEnoughCurrencyDialog( buyCurrencyReturnLocation, YesPurchaseCurrencyDelegate, NoPurchaseCurrencyDelegate );
    }
  }
  
  // More Gold Yes
  public void YesPurchaseCurrencyDelegate()
  {
    // Logs the choice with the purchase name recorded when the dialog opened.
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "MoreGold Yes", "UI", "PauseMenu", "Store", new string[,] { {"Item", buyCurrencyReturnLocation.PurchaseName} });
  }
  
  // More Gold No
  public void NoPurchaseCurrencyDelegate()
  {
    // Also logs the needed amount, formatted in the recorded currency.
    if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      BSAnalyticsAgent.Instance.LogEvent( "MoreGold No", "UI", "PauseMenu", "Store", new string[,] { {"Item", buyCurrencyReturnLocation.PurchaseName}, { "Cost", BSUtil.FormatCurrencyValue( buyCurrencyReturnLocation.Currency, buyCurrencyReturnLocation.MinAmount, false ) } });
  }

  #endregion



  #region Navigation details

  // Change current category
  public PausePage CurrentPage
  {
    // Reads the field, which SetCurrentPage updates at the end of each page switch.
    get { return currentPage; }
    set
    {
      // When the menu is not visible, only the stored page changes. TransShow reads it on the next
      // show, provided it is one of the four store pages it keeps.
      if ( currentPage != value )
      {
        currentPage = value;
        if ( currState == State.VISIBLE )
          SetCurrentPage( value );
      }
    }
  }
  private PausePage currentPage;

  /// <summary>
  /// Describes where a currency purchase should lead. TrayPurchase and PerkPurchase pick where
  /// OnIAPPurchaseSuccessful returns to. Page and Item pick what ShowPageAndItem reopens, and
  /// MinAmount is the balance the player needs.
  /// </summary>
  public class BuyCurrencyReturnLocation
  {
    public BsIAP         Currency;
    public bool          TrayPurchase;
    public bool          PerkPurchase;
    public PausePage     Page;
    public StoreItemInfo Item;
    public int           MinAmount;
    public string        PurchaseName;
  };
  /// <summary>
  /// Set by ShowNotEnoughCurrencyDialog or ShowPageAndItem, and read when an in-app purchase
  /// succeeds.
  /// </summary>
  private BuyCurrencyReturnLocation buyCurrencyReturnLocation;

  /// <summary>
  /// Looked up from the character's GameObject the first time ShowAttachments runs.
  /// </summary>
  private EquipmentReplicator storeWillReplicator;
  /// <summary>
  /// The bundle row that was bought, set in OnBuyOneGoldBundleClick and passed to the gold effect
  /// when the purchase succeeds.
  /// </summary>
  private BsUIInventoryItem purchasedItem;
  
  /// <summary>
  /// Opens the given page, showing the whole menu first if needed, then chooses which item to
  /// select. On the gold page with a return location and no item, it picks the first bundle that
  /// covers 110% of the shortfall. The jump is deferred when the menu is hidden or the page is
  /// changing.
  /// </summary>
  public void ShowPageAndItem( PausePage page, StoreItemInfo item = null, BuyCurrencyReturnLocation buyCurrencyReturnLocation = null )
  {
    // Set where we should return back, should it want to
    this.buyCurrencyReturnLocation = buyCurrencyReturnLocation;
    // Read before the page changes, because the page switch updates currentPage.
    bool switchingPage = currentPage != page; // switchPage rebuilds the new page's list as it ends, then jumps to itemToJumpTo

    // When hidden, the page is stored first so that TransShow opens on it. The GUI manager then
    // shows this menu.
    if ( currState != State.VISIBLE )
    {
      CurrentPage = page;
      SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI( this, true );
    }
    else
      SetCurrentPage(page);

    // Determine item to select for gold page
    if ( page == PausePage.GoldBundles && null != buyCurrencyReturnLocation && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
    {
      // In case amount isn't specified, specify it instead
      if ( buyCurrencyReturnLocation.MinAmount == 0 && buyCurrencyReturnLocation.Item != null )
      {
        // Fills a missing MinAmount: for gold it is the item's Cost, for any other currency it is
        // 1.
        if ( buyCurrencyReturnLocation.Currency == BsIAP.Gold )
          buyCurrencyReturnLocation.MinAmount = buyCurrencyReturnLocation.Item.Cost;
        else
          buyCurrencyReturnLocation.MinAmount = 1;
      }
      
      // No item specified? Find the best one
      if ( item == null )
      {
        // The shortfall is the needed amount minus the current balance. With MinAmount 500 and 200
        // gold, needed is 300, and a bundle must grant at least (int)(1.1 × 300) = 330 gold to
        // qualify.
        int needed = buyCurrencyReturnLocation.MinAmount;
        if ( buyCurrencyReturnLocation.Currency == BsIAP.Gold )
          needed -= SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Gold;
        else
          needed -= SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SpiritStones;
        
        // Try to find gold bundle closest to the need
        foreach ( StoreItemInfoIAP b in BsStoreItemManager.GoldBundleItems )
        {
          // item is set on every pass, so if no bundle qualifies the last one stays selected. If
          // the bundle list is empty, item stays null and nothing is selected.
          item = b;
          bool found = false;
          if ( null != b.GameCurrencyTypes && null != b.GameCurrencyValues )
          {
            int type;
            // Only indexes present in both arrays are checked, so arrays of different lengths do
            // not cause an out-of-range read.
            int n = Math.Min( b.GameCurrencyTypes.Length, b.GameCurrencyValues.Length );
            for ( type = 0; type < n; ++type )
            {
              // A bundle qualifies if any of its currency entries matches the wanted currency with
              // enough of it. The first qualifying bundle in list order wins.
              if ( b.GameCurrencyTypes[type] == buyCurrencyReturnLocation.Currency && b.GameCurrencyValues[type] >= (int)( 1.1f * needed ) )
              {
                found = true;
                break;
              }
            }
          }
          if ( found )
            break;
        }
      }
    }
    
    // Set item to select
    if ( null != item )
    {
      // switchPage calls JumpToItem with itemToJumpTo when it ends, so deferring here lets the
      // jump happen after the new list is built.
      if ( currState != State.VISIBLE || switchingPage )
        itemToJumpTo = item;
      else
        JumpToItem(currList, item);
    }
  }
  

  // Track current page
  private void SetCurrentPage(PausePage page, bool Force = false)
  {
    // Hidden first on every call. The UpdateFieldsFor methods show it again for locked items.
    ShowChallengeControls( false );
    // A repeated page is ignored unless Force is set, apart from the camera and garbage-collection
    // steps below.
    if ( currentPage != page || Force )
    {
      // enable buttons
      foreach ( var navButton in NavButtons )
        navButton.button.controlIsEnabled = true;
      // Every tab and the gold button are re-enabled, then the chosen one is disabled so it cannot
      // be tapped again.
      btnGetGold3DButton.controlIsEnabled = true;

      switch ( page )
      {
        // List pages all follow this pattern. CurrentPage still holds the old page at this point,
        // because currentPage changes only after the switch. So QuickHideOther keeps the old and
        // new pages, the old page is hidden 0.2 s later, and switchPage slides between them.
        case PausePage.Attachments:
          {
            HighlightNavButton( btnAttachments.gameObject );
            btnAttachments.button.controlIsEnabled = false;
            ShowListPanel(true);
            // Stops slide tweens on all five lists so that a fast second switch starts from a
            // known state.
            StopPageTweens();

            // Immediately hide other pages
            QuickHideOther( CurrentPage, PausePage.Attachments );
            // Delayed hide page
            StopCoroutine("DelayedHideIEnum");
            // The string-based StopCoroutine above can only cancel coroutines started by name,
            // which is how DelayedHideIfNotCurrent starts this one.
            DelayedHideIfNotCurrent(CurrentPage, PausePage.Attachments);

            // show info section
            ShowInfoSection(true);

            // Show page
            ShowAttachments(true);
            // Runs after ShowAttachments has already updated the fields for the first item.
            ShowBuyButtons(BuyButtonState.Unlock);
            ShowWilliam(true);
            ShowBuyGold(true);
            ShowComingSoon(false);
            ShowJournal(false);
            ShowSettings(false);

            // New page animation
            StartCoroutine(switchPage(CurrentPage, PausePage.Attachments));
            break;
          }
        case PausePage.Upgrades:
          {
            HighlightNavButton( btnUpgrades.gameObject );
            btnUpgrades.button.controlIsEnabled = false;
            ShowListPanel(true);
            StopPageTweens();

            // Immediately hide other pages
            QuickHideOther( CurrentPage, PausePage.Upgrades );
            // Delayed hide page
            StopCoroutine("DelayedHideIEnum");
            DelayedHideIfNotCurrent(CurrentPage, PausePage.Upgrades);

            // show info section
            ShowInfoSection(true);

            // Show page
            ShowUpgrades(true);
            // Runs after ShowUpgrades has already updated the fields for the first item.
            ShowBuyButtons(BuyButtonState.Upgrade);
            ShowWilliam(true);
            ShowBuyGold(true);
            ShowComingSoon(false);
            ShowJournal(false);
            ShowSettings(false);

            // New page animation
            StartCoroutine(switchPage(CurrentPage, PausePage.Upgrades));
            break;
          }
        case PausePage.Items:
          {
            HighlightNavButton( btnItems.gameObject );
            btnItems.button.controlIsEnabled = false;
            ShowListPanel(true);
            StopPageTweens();

            // Immediately hide other pages
            QuickHideOther( CurrentPage, PausePage.Items );
            // Delayed hide page
            StopCoroutine("DelayedHideIEnum");
            DelayedHideIfNotCurrent(CurrentPage, PausePage.Items);

            // show info section
            ShowInfoSection(true);

            // Show page
            ShowItems(true);
            // The same layout UpdateFieldsForItem chooses for unlocked items.
            ShowBuyButtons(BuyButtonState.BuyOneAndUse);
            ShowWilliam(true);
            ShowBuyGold(true);
            ShowComingSoon(false);
            ShowJournal(false);
            ShowSettings(false);

            // New page animation
            StartCoroutine(switchPage(CurrentPage, PausePage.Items));
            break;
          }
        case PausePage.Techniques:
          {
            HighlightNavButton( btnTechniques.gameObject );
            btnTechniques.button.controlIsEnabled = false;
            ShowListPanel(true);
            StopPageTweens();

            // Immediately hide other pages
            QuickHideOther( CurrentPage, PausePage.Techniques );
            // Delayed hide page
            StopCoroutine("DelayedHideIEnum");
            DelayedHideIfNotCurrent(CurrentPage, PausePage.Techniques);

            // show info section
            ShowInfoSection(true);

            // Show page
            ShowTechniques(true);
            // The same layout UpdateFieldsForTechnique chooses for unlocked techniques.
            ShowBuyButtons(BuyButtonState.BuyOneAndInfinite);
            ShowWilliam(true);
            ShowBuyGold(true);
            ShowComingSoon(false);
            ShowJournal(false);
            ShowSettings(false);

            // New page animation
            StartCoroutine(switchPage(CurrentPage, PausePage.Techniques));
            break;
          }
        case PausePage.GoldBundles:
          {
            // btnGetGold is not one of NavButtons. Its highlight and enabled state go through
            // btnGetGold3DButton.
            HighlightNavButton( btnGetGold.gameObject );
            btnGetGold3DButton.controlIsEnabled = false;
            ShowListPanel(true);
            StopPageTweens();

            // Immediately hide other pages
            QuickHideOther( CurrentPage, PausePage.GoldBundles );
            // Delayed hide page
            StopCoroutine("DelayedHideIEnum");
            DelayedHideIfNotCurrent(CurrentPage, PausePage.GoldBundles);

            // show info section
            ShowInfoSection(true);

            // Show page
            ShowGoldBundles(true);
            ShowBuyButtons(BuyButtonState.BuyOne);
            ShowWilliam(true);
            ShowBuyGold(true);
            ShowComingSoon(false);
            ShowJournal(false);
            ShowSettings(false);
            ShowChallengeControls( false );

            // New page animation
            StartCoroutine(switchPage(CurrentPage, PausePage.GoldBundles));
            break;
          }
        case PausePage.Journal:
          {
            HighlightNavButton( btnJournal.gameObject );
            btnJournal.button.controlIsEnabled = false;
            // The store panel is dismissed immediately, since the journal has no list or buy bar.
            ShowListPanel(false, true);

            ShowAttachments(false);
            ShowInfoSection(false);
            ShowUpgrades(false);
            ShowItems(false);
            ShowTechniques(false);
            ShowGoldBundles(false);
            ShowBuyButtons(BuyButtonState.None);
            ShowWilliam(false);
            ShowBuyGold(false);
            ShowComingSoon(false);
            ShowJournal(true);
            ShowSettings(false);
            // Clearing currList stops Update from auto-selecting on a hidden list.
            currList = null;
            break;
          }
        case PausePage.Options:
          {
            HighlightNavButton( btnOptions.gameObject );
            btnOptions.button.controlIsEnabled = false;
            ShowListPanel( false, true );

            ShowAttachments(false);
            // Unlike Journal, the settings page keeps the info section visible.
            ShowInfoSection(true);
            ShowUpgrades(false);
            ShowItems(false);
            ShowTechniques(false);
            ShowGoldBundles(false);
            ShowBuyButtons(BuyButtonState.None);
            ShowWilliam(false);
            ShowBuyGold(false);
            ShowComingSoon( false );
            ShowJournal(false);
            ShowSettings(true);
            currList = null;
            break;
          }
        // None, and any value outside the tab list: no highlight, no lists, no buy buttons, the
        // "coming soon" panel and the character shown.
        default:
          {
            HighlightNavButton( null ) ;
            ShowListPanel(true);
            StopPageTweens();

            ShowAttachments(false);
            ShowInfoSection(false);
            ShowUpgrades(false);
            ShowItems(false);
            ShowTechniques(false);
            ShowGoldBundles(false);
            ShowBuyButtons(BuyButtonState.None);
            ShowWilliam(true);
            ShowBuyGold(false);
            ShowComingSoon( true );
            ShowJournal(false);
            ShowSettings(false);
            currList = null;
            break;
          }
      }
      // Updated last so that every case above could read the previous page through CurrentPage.
      currentPage = page;
    }

    // Turn off the pause camera, since we don't need the background
    if ( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera )
      SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = false;

    // Attempt to clean up memory
    System.GC.Collect();
  }

  // Highlight the given nav button object. Pass null if none should be.
  private void HighlightNavButton( GameObject button )
  {
    // Does nothing when no highlight object is assigned.
    if ( null != NavButtonHilight )
    {
      if ( null == button )
      {
        // Moved back under the menu root before hiding, so it does not stay parented to a button
        // that may be hidden.
        NavButtonHilight.transform.parent = transform;
        NavButtonHilight.SetActiveRecursively(false);
      }
      else
      {
        // Reparented under the chosen button at the local origin, offset on z, then scaled from 1
        // down to 0.5 over 0.5 s, ignoring the time scale.
        NavButtonHilight.transform.parent = button.transform;
        NavButtonHilight.transform.localPosition = new Vector3( 0,0, NavHighlightOffset );
        NavButtonHilight.SetActiveRecursively(true);
        NavButtonHilight.transform.localScale = Vector3.one;
        iTween.ScaleTo( NavButtonHilight, iTween.Hash( "scale", new Vector3(0.5f, 0.5f, 0.5f), "time", 0.5f, "ignoretimescale", true, "easetype", TweenArgs.EaseType.easeOutExpo ) );
      }
    }
  }

  // New page animation
  IEnumerator switchPage(PausePage oldPage, PausePage newPage)
  {
    // Prohibit clicking around.
    if ( null != UIManager.instance )
      UIManager.instance.LockInput();

    // Journal, Options and None give null here, and the null checks below then skip that side of
    // the slide.
    GameObject oldGo = GetGameObjectFromPage(oldPage);
    GameObject newGo = GetGameObjectFromPage(newPage);
    
    // A move to a later page slides content left: the old page goes from x 0.846787 to -1.4 and
    // the new one from 2.4 to 0.846787. Going back uses the mirror path. All slides take 0.4 s
    // with easeOutExpo.
    if ( oldPage < newPage )
    {
      if ( null != oldGo )
      {
        Vector3 newPos = oldGo.transform.localPosition;
        newPos.x = 0.846787f;
        oldGo.transform.localPosition = newPos;
        iTween.MoveTo(oldGo, iTween.Hash("x", -1.4f, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.4f, "islocal", true, "ignoretimescale", true) );
      }
      if ( null != newGo )
      {
        Vector3 newPos = newGo.transform.localPosition;
        newPos.x = 2.4f;
        newGo.transform.localPosition = newPos;
        iTween.MoveTo(newGo, iTween.Hash("x", 0.846787f, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.4f, "islocal", true, "ignoretimescale", true));
      }
    }
    else
    {
      if ( null != oldGo )
      {
        Vector3 newPos = oldGo.transform.localPosition;
        newPos.x = 0.846787f;
        oldGo.transform.localPosition = newPos;
        iTween.MoveTo(oldGo, iTween.Hash("x", 2.4f, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.4f, "islocal", true, "ignoretimescale", true) );
      }
      if ( null != newGo )
      {
        Vector3 newPos = newGo.transform.localPosition;
        newPos.x = -1.4f;
        newGo.transform.localPosition = newPos;
        iTween.MoveTo(newGo, iTween.Hash("x", 0.846787f, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.4f, "islocal", true, "ignoretimescale", true));
      }
    }
    
    // One frame passes before the new page is forced visible.
    yield return null;

    // ForceShowPage runs the page's Show method with true, which rebuilds the list through
    // ShowList and resets its selection to the first row.
    ForceShowPage(newPage);

    // Input stays locked for 0.2 s of real time after the forced show.
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.2f ) );

    // Restore input control back.
    if ( null != UIManager.instance )
      UIManager.instance.UnlockInput();
    
    // Jumps to a deferred item only after the list has been rebuilt. The jump goes to currList,
    // which the rebuild set to the new page's list.
    if ( itemToJumpTo != null )
      JumpToItem(currList, itemToJumpTo);
  }

  // Stop all page animations
  private void StopPageTweens()
  {
    // Stops tweens only on the scroll list objects, not their children (false), and skips lists
    // without an assigned ScrollList.
    if ( null != AttachmentsList.ScrollList && null != AttachmentsList.ScrollList.gameObject )
      iTween.Stop( AttachmentsList.ScrollList.gameObject, false );
    if ( null != UpgradesList.ScrollList && null != UpgradesList.ScrollList.gameObject )
      iTween.Stop( UpgradesList.ScrollList.gameObject, false );
    if ( null != ItemsList.ScrollList && null != ItemsList.ScrollList.gameObject )
      iTween.Stop( ItemsList.ScrollList.gameObject, false );
    if ( null != TechniquesList.ScrollList && null != TechniquesList.ScrollList.gameObject )
      iTween.Stop( TechniquesList.ScrollList.gameObject, false );
    if ( null != GoldBundlesList.ScrollList && null != GoldBundlesList.ScrollList.gameObject )
      iTween.Stop( GoldBundlesList.ScrollList.gameObject, false );
  }

  // It's just to switch pages immediately
  private void ForceShowPage(PausePage page)
  {
    // Only the five list pages have a case. Other pages are left as they are.
    switch (page)
    {
      case PausePage.Attachments:
      {
        ShowAttachments(true);
        break;
      }
      case PausePage.GoldBundles:
      {
        ShowGoldBundles(true);
        break;
      }
      case PausePage.Items:
      {
        ShowItems(true);
        break;
      }
      case PausePage.Techniques:
      {
        ShowTechniques(true);
        break;
      }
      case PausePage.Upgrades:
      {
        ShowUpgrades(true);
        break;
      }
    }
  }

  // It's just to hide pages that we're not using immediately.
  private void QuickHideOther(params PausePage[] exceptPages)
  {
    // The arguments name the pages to keep. For example, QuickHideOther(Items, Techniques) hides
    // Attachments, GoldBundles and Upgrades. Hiding GoldBundles also unsubscribes its purchase
    // events.
    if (!ArrayContains(exceptPages, PausePage.Attachments))
      ShowAttachments(false);
    if (!ArrayContains(exceptPages, PausePage.GoldBundles))
      ShowGoldBundles(false);
    if (!ArrayContains(exceptPages, PausePage.Items))
      ShowItems(false);
    if (!ArrayContains(exceptPages, PausePage.Upgrades))
      ShowUpgrades(false);
    if (!ArrayContains(exceptPages, PausePage.Techniques))
      ShowTechniques(false);
  }
  
  // Utility function to check if an array contains a particular element
  private bool ArrayContains(PausePage[] array, PausePage page)
  {
    // Scans the whole array with no early exit. An empty array returns false.
    bool returnVal = false;
    foreach (PausePage p in array)
    {
      if (p == page)
      {
        returnVal = true;
      }
    }
    
    return returnVal;
  }
  
  private void DelayedHideIfNotCurrent(PausePage current, PausePage newPage)
  {
    // Nothing is scheduled when the page did not change. Using the string form of StartCoroutine
    // lets SetCurrentPage cancel it by name.
    if ( current != newPage )
      StartCoroutine( "DelayedHideIEnum", current );
  }

  // Simply hide the page after 0.2 seconds. This is for other animation timings.
  private IEnumerator DelayedHideIEnum(PausePage page)
  {
    // Waits 0.2 s of real time so the old page finishes sliding out before it is hidden.
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.2f ) );
      
    switch (page)
    {
      case PausePage.Attachments:
        {
          ShowAttachments(false);
          break;
        }
      case PausePage.GoldBundles:
        {
          ShowGoldBundles(false);
          break;
        }
      case PausePage.Items:
        {
          ShowItems(false);
          break;
        }
      case PausePage.Upgrades:
        {
          ShowUpgrades(false);
          break;
        }
      case PausePage.Techniques:
        {
          ShowTechniques(false);
          break;
        }
    }

  }
  
  // Show stuff
  // Convert pause page enum to gameObject
  private GameObject GetGameObjectFromPage(PausePage pausePage)
  {
    // Returns the scroll list's GameObject for list pages, and null for other pages or when no
    // list is assigned.
    switch (pausePage)
    {
      case PausePage.Attachments:
        return AttachmentsList != null && null != AttachmentsList.ScrollList ? AttachmentsList.ScrollList.gameObject : null;
      case PausePage.GoldBundles:
        return GoldBundlesList != null && null != GoldBundlesList.ScrollList ? GoldBundlesList.ScrollList.gameObject : null;
      case PausePage.Items:
        return ItemsList != null && null != ItemsList.ScrollList ? ItemsList.ScrollList.gameObject : null;
      case PausePage.Techniques:
        return TechniquesList != null && null != TechniquesList.ScrollList ? TechniquesList.ScrollList.gameObject : null;
      case PausePage.Upgrades:
        return UpgradesList != null && null != UpgradesList.ScrollList ? UpgradesList.ScrollList.gameObject : null;
      default:
        return null;
    }
  }
  
  // Show list
  protected void UpdateAllItemVisuals(ListData list = null)
  {
    // With no argument it refreshes currList. Nothing happens until that list is populated.
    if (list == null)
      list = currList;
    
    if (list != null && list.IsPopulated)
    {    
      foreach (var item in list.ListItems)
      {
        item.Value.UpdateVisuals();
      }
    }
  }

  /// <summary>
  /// Selects the row for item in listData and scrolls to it. While a transition is running, the
  /// item is stored for switchPage to use instead. Returns true only when the jump was started.
  /// </summary>
  private bool JumpToItem(ListData listData, StoreItemInfo item)
  {
    if (isTransitioning)
    {
      itemToJumpTo = item;
    }
    else
    {
      // Matches by TypeName, the same key ShowList uses in ListItems.
      if (item != null && listData != null && listData.ListItems != null && null != listData.ScrollList && listData.ListItems.ContainsKey(item.TypeName))
      {
        var lo = listData.ListItems[item.TypeName];
        listData.ScrollList.SelectedItem = lo;
        // The coroutine runs on the GUI manager, so it does not depend on this menu's GameObject
        // staying active.
        SyberioExplicitSingletonComponent<BsGUIManager>.Instance.StartCoroutine( JumpToItemCoroutine( listData, lo ) );
        return true;
      }
      
      // An unknown item or missing list drops any pending jump so it is not retried.
      itemToJumpTo = null;
    }
    return false;
  }

  // waits until next fixed update to jump to the item. The item positions lag its parent's position by one update! 
  private IEnumerator JumpToItemCoroutine ( ListData listData, IUIListObject listObject )
  {
    yield return new WaitForFixedUpdate();
    // A duration of 0 scrolls to the item at once.
    listData.ScrollList.ScrollToItem( listObject, 0 );
  }
  

  /// <summary>
  /// With show true, it wires the list and buy buttons for this page, destroys any old rows, builds
  /// one row per visible item, selects the first row, and makes this list current. With show false,
  /// it only disables the list and removes its input delegates. Button handlers are method names so
  /// that a null name clears the button.
  /// </summary>
  private void ShowList(bool show, ListData listData, StoreItemInfo[] itemInfos, UIScrollList.ItemSnappedDelegate snapDelegate, EZValueChangedDelegate changeDelegate, EZInputDelegate listInputDelegate, string buyOneDelegate, string buyInfiniteDelegate = null, string useDelegate = null)
  {
    UIScrollList list = listData.ScrollList;
    if ( null != list )
    {
      // The list is enabled and activated, or disabled and deactivated, together.
      list.controlIsEnabled = show;
      list.gameObject.SetActiveRecursively(show);
      if (show)
      {
        // Each show adds OnScroll and the page's input delegate, and each hide removes them.
        list.AddInputDelegate(OnScroll);
        if ( listInputDelegate != null )
          list.AddInputDelegate(listInputDelegate);

        // Button event setup
        if ( null != btnBuyOneLarge )
        {
          // The single-buy name drives three buttons: the large and small buy buttons and the
          // upgrade button. A null name also clears the target script, so the button does nothing.
          btnBuyOneLarge.scriptWithMethodToInvoke = (buyOneDelegate != null ? this : null);
          btnBuyOneLarge.methodToInvoke = buyOneDelegate;
        }
        if ( null != btnBuyOneSmall )
        {
          btnBuyOneSmall.scriptWithMethodToInvoke = (buyOneDelegate != null ? this : null);
          btnBuyOneSmall.methodToInvoke = buyOneDelegate;
        }
        if ( null != btnUpgrade )
        {
          btnUpgrade.scriptWithMethodToInvoke = (buyOneDelegate != null ? this : null);
          btnUpgrade.methodToInvoke = buyOneDelegate;
        }
        // Only techniques pass a name here. Every other page clears the infinite-buy button.
        if ( null != btnBuyInfinite )
        {
          btnBuyInfinite.scriptWithMethodToInvoke = (buyInfiniteDelegate != null ? this : null);
          btnBuyInfinite.methodToInvoke = buyInfiniteDelegate;
        }

        // Rows from the previous build are destroyed before the list is cleared, so rebuilding
        // each time the page opens does not leave old objects behind.
        if ( listData.IsPopulated )
        {
          // clean up all data...
          foreach ( BsUIInventoryItem item in listData.ListItems.Values )
            Destroy(item.gameObject);
          listData.AutoSelectList.Clear();
          listData.ListItems.Clear();
        }
        // Cleared on every show, populated or not, so the list starts empty.
        list.ClearList(true);
        

        // Fresh containers are made on the first build and after Reset. Later builds reuse the
        // cleared ones.
        if ( !listData.IsPopulated )
        {
          listData.ListItems = new Dictionary<string, BsUIInventoryItem>();
          listData.AutoSelectList = new List<BsUIScrollListItemController>();
        }

        // Tell list to auto select after adding items after
        listData.AutoSelectDelegate = snapDelegate;
        // Auto-selection starts right away, so the page's snap delegate picks up a selection.
        listData.DoAutoSelect = true;
        
        // Skips items whose LimitedTo string contains the substring tested below, ignoring case,
        // and items marked Hidden. Each remaining item gets a row from the page prefab.
        foreach (StoreItemInfo item in itemInfos)
        {
          // Skip if limited to tapjoy does something
          if(!string.IsNullOrEmpty(item.LimitedTo) && item.LimitedTo.ToLower().Contains("tapjoy"))
            continue;

          if ( !item.Hidden )
          {
            BsUIInventoryItem obj = (BsUIInventoryItem) Instantiate( listData.ItemPrefab );
            obj.ItemInfo = item;
            list.AddItem( obj );
            // A repeated TypeName replaces the dictionary entry, while both rows stay in the
            // scroll list.
            listData.ListItems[item.TypeName] = obj;
            var controller = obj.gameObject.GetComponent<BsUIScrollListItemController>();
            if ( null != controller )
            {
              // Rows with a controller are given centre tracking and added to AutoSelectList, so
              // AttemptAutoSelect can compare them.
              controller.trackCenterOffset = true;
              listData.AutoSelectList.Add( controller );
              controller.Initialize();
            }
          }
        }

        // start at first item
        list.SetSelectedItem(0);
        // Scrolls to the first row over 0.1 s.
        list.ScrollToItem(0, 0.1f);

        // Attempt to auto select, which should set us back to the first item anyway, since it is closest to the center
        listData.AttemptAutoSelect();

        // Now we're done, and can check percentages
        listData.IsPopulated = true;

        // Try to manually set the current item
        currItem = list.SelectedItem as BsUIInventoryItem;
        // currItem and currList are set directly, because the snap delegate only runs when the
        // selection actually changes.
        currList = listData;
      }
      else
      {
        // remove events
        if ( listInputDelegate != null )
          list.RemoveInputDelegate(listInputDelegate);
        // Removes only the two delegates added on show, so others on the list stay.
        list.RemoveInputDelegate(OnScroll);
      }
    }
  }
  
  /// <summary>
  /// The nested if/else reads as: show brings the panel in, hide dismisses it. immediate chooses
  /// the instant or animated version of each.
  /// </summary>
  private void ShowListPanel(bool show, bool immediate = true)
  {
    if ( null != pnlStoreListAndBtns )
    {
      if ( show )
        if ( immediate )
          pnlStoreListAndBtns.BringInImmediate();
        else
          pnlStoreListAndBtns.BringIn();
      else
        if ( immediate )
          pnlStoreListAndBtns.DismissImmediate();
        else
          pnlStoreListAndBtns.Dismiss();
    }
  }
  
  /// <summary>
  /// Animates to a layout only when it differs from the last one requested, so scrolling between
  /// items that share a layout does not replay the animations.
  /// </summary>
  private void ShowBuyButtons(BuyButtonState state)
  {
    if ( prevBuyBtn != state )
    {
      switch (state)
      {
        // Each case shows the buttons that match its name and hides the rest. Missing buttons are
        // skipped.
        case BuyButtonState.BuyOne:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( ShowBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( HideBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.BuyOneAndInfinite:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( ShowBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( ShowBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.BuyOneAndUse:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( ShowBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( ShowBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.Upgrade:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( HideBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( ShowBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.Unlock:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( HideBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( ShowBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.Equip:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( HideBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( ShowBuyButton( btnEquip ) );
            break;
          }
        case BuyButtonState.None:
          {
            if ( null != btnBuyOneLarge )
              StartCoroutine( HideBuyButton( btnBuyOneLarge ) );
            if ( null != btnBuyOneSmall )
              StartCoroutine( HideBuyButton( btnBuyOneSmall ) );
            if ( null != btnBuyInfinite )
              StartCoroutine( HideBuyButton( btnBuyInfinite ) );
            if ( null != btnUpgrade )
              StartCoroutine( HideBuyButton( btnUpgrade ) );
            if ( null != btnUnlock )
              StartCoroutine( HideBuyButton( btnUnlock ) );
            if ( null != btnUse )
              StartCoroutine( HideBuyButton( btnUse ) );
            if ( null != btnEquip )
              StartCoroutine( HideBuyButton( btnEquip ) );
            break;
          }
      }
    }
    // Recorded every call, so the next call compares against the most recent request.
    prevBuyBtn = state;
  }
  
  /// <summary>
  /// Sets the same button layouts as ShowBuyButtons, but directly with no tween, and leaves
  /// prevBuyBtn unchanged.
  /// </summary>
  private void ShowBuyButtonsImmediate(BuyButtonState state)
  {
    switch (state)
    {
      case BuyButtonState.BuyOne:
        {
          ShowButton( btnBuyOneLarge, true );
          ShowButton( btnBuyOneSmall, false );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, false );
          break;
        }
      case BuyButtonState.BuyOneAndInfinite:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, true );
          ShowButton( btnBuyInfinite, true );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, false );
          break;
        }
      case BuyButtonState.BuyOneAndUse:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, true );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, true );
          ShowButton( btnEquip, false );
          break;
        }
      case BuyButtonState.Upgrade:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, false );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, true );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, false );
          break;
        }
      case BuyButtonState.Unlock:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, false );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, true );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, false );
          break;
        }
      case BuyButtonState.Equip:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, false );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, true);
          break;
        }
      case BuyButtonState.None:
        {
          ShowButton( btnBuyOneLarge, false );
          ShowButton( btnBuyOneSmall, false );
          ShowButton( btnBuyInfinite, false );
          ShowButton( btnUpgrade, false );
          ShowButton( btnUnlock, false );
          ShowButton( btnUse, false );
          ShowButton( btnEquip, false );
          break;
        }
    }
  }
  
  /// <summary>
  /// Activates or deactivates the button. Its FreeOverlay is turned off unless that button is
  /// currently free. Its LockedOverlay is always turned off.
  /// </summary>
  private void ShowButton( BsPauseMenuPurchaseButton button, bool show )
  {
    if ( null != button )
    {
      button.gameObject.SetActiveRecursively( show );
      // A greyed button keeps its current enabled state. Any other button is re-enabled.
      if ( !button.Grey ) button.controlIsEnabled = true;
      if ( null != button.FreeOverlay )
      {
        // The overlay stays on only for btnBuyOneSmall while FreeSingleItem or FreeSingleCard is
        // true, or for btnUpgrade while FreeSingleUpgrade is true. For example, with
        // FreeSingleItem set, btnBuyOneSmall keeps its overlay and btnUse loses it.
        if ( button != btnBuyOneSmall || !FreeSingleItem )
          if ( button != btnBuyOneSmall || !FreeSingleCard )
            if ( button != btnUpgrade || !FreeSingleUpgrade )
              button.FreeOverlay.SetActiveRecursively( false );
      }
      // Every button loses its locked overlay when shown or hidden here.
      if ( null != button.LockedOverlay )
        button.LockedOverlay.SetActiveRecursively( false );
    }
  }
  
  /// <summary>
  /// With show and an item, it shows the item's challenge panel, fills in the challenge text and
  /// progress, and switches to the Unlock layout. Otherwise it hides the panel and clears the
  /// unlock button's handler.
  /// </summary>
  private void ShowChallengeControls(bool show, StoreItemInfo item = null)
  {
    var challenge = ( item == null ? null : item.Challenge );
    // The UpdateFieldsFor methods pass their locked flag as show, so this branch runs only for
    // locked items.
    if ( show && item != null )
    {
      // Turn on or off challenge parent.
      bool isActive = ( challenge != null && ( !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.FullPower ) );
      // The panel appears only when the item has a challenge and the player is not at FullPower.
      // It also appears when no player stats exist.
      if ( isActive )
      {
        if ( null != Challenge )
          Challenge.SetActiveRecursively(true);
        if ( null != txtChallengeDetails )
          txtChallengeDetails.Text = challenge.DisplayDiscription;
        if ( null != ChallengeProgressBar )
          ChallengeProgressBar.Value = challenge.ProgressPercent;
      }
      else if ( null != Challenge )
        Challenge.SetActiveRecursively(false);

      // Locked items always get the Unlock layout, whatever layout the caller chose before.
      ShowBuyButtons( BuyButtonState.Unlock );
      if ( null != btnUnlock )
      {
        // Greyed when the game is in arena mode and the item is not available there.
        bool unlockGrey = SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && !item.AvailableInArena && BsGame.Instance.IsInArenaMode;
        btnUnlock.SetGrey( unlockGrey );

        // Shows the current unlock cost formatted in its currency.
        btnUnlock.Text = BSUtil.FormatCurrencyValue( item.UnlockCostCurrency, item.CurrentUnlockCost, false );
        // The caller sets methodToInvoke before calling this method, so only the target script is
        // restored here.
        if ( !unlockGrey )
          btnUnlock.scriptWithMethodToInvoke = this;
        else
        {
          btnUnlock.scriptWithMethodToInvoke = null;
          btnUnlock.methodToInvoke = null;
        }
      }
    }
    else
    {
      // Clearing both target and method means a hidden unlock button does nothing if tapped.
      if ( null != Challenge )
        Challenge.SetActiveRecursively(false);
      if ( null != btnUnlock )
      {
        btnUnlock.scriptWithMethodToInvoke = null;
        btnUnlock.methodToInvoke = null;
      }
    }
  }
  
  private void ShowWilliam(bool show)
  {
    // Nothing changes without the character's panel. The swirls follow show even when the
    // character is already in that state.
    if ( null != pnlWilliam )
    {
      if ( null != Swirls ) Swirls.SetActiveRecursively( show );
      // The character and its panel are toggled only when its visibility differs from show, so
      // repeated calls do no extra work.
      if ( null != storeWilliam && storeWilliam.Visible != show )
      {
        storeWilliam.OnToggle(show);
        if ( show )
          pnlWilliam.BringInImmediate();
        else
          pnlWilliam.DismissImmediate();
      }
    }
  }
  
  /// <summary>
  /// Does nothing when no gold HUD is assigned.
  /// </summary>
  private void ShowBuyGold(bool show)
  {
    if ( null != buyGoldHUD )
    {
      if ( show )
        buyGoldHUD.Show();
      else
        buyGoldHUD.Hide();
    }
  }
  
  /// <summary>
  /// Does nothing when no info section is assigned.
  /// </summary>
  private void ShowInfoSection(bool show)
  {
    if ( null != InfoSection )
      InfoSection.SetActiveRecursively( show );
  }
  
  /// <summary>
  /// Does nothing when no "coming soon" object is assigned.
  /// </summary>
  private void ShowComingSoon(bool show)
  {
    if ( null != ComingSoon )
      ComingSoon.SetActiveRecursively( show );
  }
  
  /// <summary>
  /// The settings menu is a separate singleton, shown only for the Options page.
  /// </summary>
  private void ShowSettings(bool show)
  {
    if ( BsSettingsMenu.InstanceExists )
    {
      if ( show )
        BsSettingsMenu.Instance.Show();
      else
        BsSettingsMenu.Instance.Hide();
    }
  }
  
  /// <summary>
  /// The journal is a separate singleton, shown only for the Journal page.
  /// </summary>
  private void ShowJournal(bool show)
  {
    if ( BsLogsMenu.InstanceExists )
    {
      if ( show )
        BsLogsMenu.Instance.Show();
      else
        BsLogsMenu.Instance.Hide();
    }
  }

  #endregion

  #region Single Item Buy

  /// <summary>
  /// Set as OnTransitionComplete after a tray currency purchase. AfterHide calls it, and it opens
  /// the item or technique tray on the item the player was buying. It clears itself so it runs only
  /// once.
  /// </summary>
  private void OnTransitionCompleteShowTrayItem()
  {
    if (buyCurrencyReturnLocation != null)
    {
      // Any page other than Items opens the technique tray.
      if (buyCurrencyReturnLocation.Page == PausePage.Items)
      {
        BSAnalyticsAgent.Instance.LogEvent("Show Item Tray after purchase", "UI", "Store", "Tray");
        BsInventory.Instance.ShowItems(buyCurrencyReturnLocation.Item);
      }
      else
      {
        BSAnalyticsAgent.Instance.LogEvent("Show Technique Tray after purchase", "UI", "Store", "Tray");
        BsInventory.Instance.ShowTechniques(buyCurrencyReturnLocation.Item);
      }
    }
    OnTransitionComplete = null;
  }

  /// <summary>
  /// Logs the quit and loads the main menu level, then clears itself so a later hide does not run
  /// it again.
  /// </summary>
  public void OnTransitionCompleteReturnToMenu()
  {
    BSAnalyticsAgent.Instance.LogPlayerQuit();
    BsGame.Instance.LoadLevel("MainMenu", true, true, true, true);
    OnTransitionComplete = null;
  }

  // Show or hide single item button
  IEnumerator ShowBuyButton( BsPauseMenuPurchaseButton buy )
  {
    // Stop and other animation
    iTween.StopByName("HIDE_BUY");
    
    // wait a frame
    yield return null;

    // Runs one frame after the stop call below, so every stop from the same ShowBuyButtons call
    // has happened before any new tween starts. The button slides to local y 0 and fades to alpha
    // 1 over 0.3 s.
    if ( hasPlayedFirstAnimation )
    {
      ShowButton( buy, true );
      iTween.MoveTo( buy.gameObject, iTween.Hash("name", "SHOW_BUY", "y", 0.0f, "time", 0.3f, "easing", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true, "islocal", true) );
      iTween.FadeTo( buy.gameObject, iTween.Hash( "name", "SHOW_BUY", "alpha", 1f, "time", 0.3f, "easing", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true ) );
    }
  }
  
  IEnumerator HideBuyButton( BsPauseMenuPurchaseButton buy )
  {
    // Stop other animation
    iTween.StopByName("SHOW_BUY");
    iTween.StopByName("HIDE_BUY");

    // wait a frame
    yield return null;

    // Only active buttons are animated. The button stays active, moved to y -1 and faded out,
    // until ShowButton deactivates it.
    if ( hasPlayedFirstAnimation && buy.gameObject.active )
    {
      iTween.MoveTo( buy.gameObject, iTween.Hash("name", "HIDE_BUY", "y", -1.0f, "time", 0.3f, "easing", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true, "islocal", true) );
      iTween.FadeTo( buy.gameObject, iTween.Hash( "name", "HIDE_BUY", "alpha", 0f, "time", 0.3f, "easing", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true ) );
    }
  }
  #endregion


  #region Various effects

  IEnumerator delayReturnButton(float t)
  {
    // Hidden at zero scale, shown after t seconds, then marked ready after the 0.3 s scale tween.
    // With t = 1 the button is usable 1.3 s after the show begins.
    btnReturn.transform.localScale = new Vector3(0, 0, 0);
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( t ) );
    iTween.ScaleTo(btnReturn.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.3f, "easetype", TweenArgs.EaseType.easeOutBack, "ignoretimescale", true));
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.3f ) );
    returnBtnReady = true;
  }
  
  IEnumerator delayPlayerPanel(float t)
  {
    // Moved 3 units left before the wait, so it slides in from there once activated.
    playerPanel.transform.localPosition = new Vector3(playerPanel.transform.localPosition.x - 3f, playerPanel.transform.localPosition.y, playerPanel.transform.localPosition.z);
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( t ) );
    if ( null != playerPanel )
    {
      playerPanel.SetActiveRecursively(true);
      iTween.MoveTo(playerPanel, iTween.Hash("position", new Vector3(1.279972f, 0.01020694f, -0.5481873f), "time", 0.3f, "islocal", true, "easing", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true));
    }
  }
  
  IEnumerator delayNavButton(GameObject go, float t, Vector3 originalHighlightScale)
  {
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( t ) );
    // Moves the tab from y 0.2 to -0.134246 over 0.2 s and scales it to 1 over 0.3 s, both
    // ignoring the time scale.
    iTween.MoveTo( go, iTween.Hash("y", -0.134246f, "time", 0.2f,
      "ignoretimescale", true, "islocal", true ) );
    iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one, "time", 0.3f, "ignoretimescale", true));
    
    // Make sure the highlight is back to normal
    NavButtonHilight.transform.localScale = Vector3.one;
    // The highlight is returned to the scale it had when TransShow began.
    if ( null != NavButtonHilight )
      NavButtonHilight.transform.localScale = originalHighlightScale;

  }
  
  IEnumerator delayPurchaseButtons(float t)
  {
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( t ) );
    // Raises the buy bar from -2.3 to -1.784 local y over 0.5 s.
    iTween.MoveTo(buyButtons, iTween.Hash("y", -1.784f, "islocal", true, "easetype", TweenArgs.EaseType.easeOutExpo, "time", 0.5f, "ignoretimescale", true));            
  }
  
  // Utility function, fire effects for particles for all current purchase page particle systems
  private void FireEffects(GameObject root)
  {
    // Positions root for the current page and restarts its particles. Items, Techniques and
    // GoldBundles play particles. Attachments and Upgrades only clear them.
    bool doParticles = false;
    
    Vector3 offset = Vector3.zero;
    
    switch (CurrentPage)
    {
      // Gold!
      case PausePage.GoldBundles:
        {
          doParticles = true;
          // On the gold page the effect is placed relative to the gold HUD's position inside the
          // store panel, plus a fixed offset.
          offset = buyGoldHUD.transform.localPosition - pnlStoreListAndBtns.transform.localPosition + new Vector3(-0.5f, 0.18f, -1.5f);
          break;
        }
      // Items!
      case PausePage.Items:
        {
          doParticles = true;
          offset = new Vector3(1.1f, -0.9f, -0.5f);
          break;
        }
      // Techniques!
      case PausePage.Techniques:
        {
          doParticles = true;
          offset = new Vector3(1.1f, -0.78f, -0.5f);
          break;
        }
      // Pass
      case PausePage.Attachments:
        break;
      // Pass
      case PausePage.Upgrades:
        break;
    }
    
    root.transform.localPosition = offset;
    
    ParticleSystem[] psses = root.GetComponentsInChildren<ParticleSystem>();
    // Playing systems are cleared first so a new burst does not stack on the last one.
    foreach (ParticleSystem ps in psses)
    {
      if(ps.isPlaying)
        ps.Clear();
      if (doParticles)
        ps.Play();
    }
  }
  
  IEnumerator playUnlockEffect()
  {
    // Prohibit clicking around.
    if ( null != UIManager.instance )
      UIManager.instance.LockInput();

    // Timeline with input locked: from 0 to 0.4 s the effect scales from 0.5 to 1, fades in and
    // turns 20° on z. From 0.4 s the pivot turns to 45° over 0.3 s. At 0.9 s particles fire and
    // the effect fades out for 0.5 s. It is deactivated at 1.4 s.
    if ( null != unlockPivot && null != unlockEffect )
    {
      unlockEffect.transform.localRotation = Quaternion.identity;
      unlockPivot.transform.localRotation = Quaternion.identity;
      unlockEffect.SetActiveRecursively(true);
      unlockEffect.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
      
      iTween.ScaleTo(unlockEffect, iTween.Hash("scale", Vector3.one, "time", 0.4f, "easetype", TweenArgs.EaseType.easeOutBack, "ignoretimescale", true));
      iTween.FadeTo(unlockEffect, iTween.Hash("amount", 1f, "time", 0.4f, "easetype", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true));
      iTween.RotateTo(unlockEffect, iTween.Hash("z", 20f, "time", 0.4f, "easetype", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true));

      FlashFade[] fades = unlockEffect.GetComponentsInChildren<FlashFade>(true);
      foreach ( var f in fades )
        f.PlayFade(0.3f);
      yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.4f ) );
      
      iTween.RotateTo(unlockPivot, iTween.Hash("z", 45f, "time", 0.3f, "easetype", TweenArgs.EaseType.easeInOutExpo, "ignoretimescale", true));
      yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.5f ) );

      // unlockParticles must be assigned and have a ParticleSystem whenever unlockPivot and
      // unlockEffect are set.
      unlockParticles.active = true;
      ParticleSystem unlockParts = unlockParticles.GetComponent<ParticleSystem>();
      unlockParts.Play();
      foreach ( var f in fades )
        f.PlayFade(0.5f);

      iTween.FadeTo(unlockEffect, iTween.Hash("amount", 0f, "time", 0.5f, "easetype", TweenArgs.EaseType.easeOutExpo, "ignoretimescale", true));
      yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 0.5f ) );

      unlockParticles.active = false;
      unlockEffect.SetActiveRecursively(false);
    }
    
    // Restore input control back.
    if ( null != UIManager.instance )
      UIManager.instance.UnlockInput();
  }

  private void WobbleCurrentItem()
  {
    BsUIInventoryItem tuple;
    // Only Items and Techniques rows wobble. On other pages it returns before reading currItem.
    if (CurrentPage == PausePage.Items || CurrentPage == PausePage.Techniques)
    {
      tuple = currItem.GetComponent<BsUIInventoryItem>();
    }
    else
    {
      return;
    }

    if (null != tuple)
    {
      if ( null != tuple.icon )
      {
        var go = tuple.icon.gameObject;
        go.transform.localScale = Vector3.one;
        // The icon is punched 0.5 larger and settles back over 0.8 s.
        iTween.PunchScale(go, iTween.Hash("amount", new Vector3(0.5f, 0.5f, 0.5f), "time", 0.8f, "ignoretimescale", true));
      }
      if ( null != tuple.QtyHolder )
      {
        var go = tuple.QtyHolder.gameObject;
        // The quantity label jumps to 1.5 scale and shrinks to 1 over 0.7 s.
        go.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one, "time", 0.7f, "easetype", TweenArgs.EaseType.easeInExpo, "ignoretimescale", true));
      }
    }
  }

  #endregion


  #region Cool Guy animations
  
  // Cool Guy plays animations for pages and purchasables
  private void QueueOrPlayWilliamAnimation(string AnimName, bool Loop, bool Immediate = false)
  {
    // Does nothing when the character is off or missing, so Update only plays animations that have
    // a character.
    if ( !UseWilliam || storeWilliam == null )
      return;

    // A new name stops the current animation and restarts the delay. Asking for the same name
    // again keeps the original start time, so scrolling back and forth does not keep resetting it.
    if ( AnimName != moveNameToPlay )
    {
      UnityEngine.Debug.Log( "Queueing animation " + AnimName );
      storeWilliam.StopAnimation();
      playedMove = false;

      // A start time of 0 makes realtimeSinceStartup − 0 at least 0.75 after the first 0.75 s of
      // runtime, so the next Update plays the animation.
      itemSelectStartTime = ( Immediate ? 0 : Time.realtimeSinceStartup );
      moveNameToPlay = AnimName;
      moveToLoop = Loop;
    }
    else if ( Immediate ) // if the name matches but you want to play it now, well we can play it
    {
      // The same name asked for immediately skips the rest of the wait.
      itemSelectStartTime = 0;
    }
  }
  #endregion




  #region BsGUIManager.UIStateModifier
  /// <summary>
  /// Get whether the notification bar may be shown
  /// </summary>
  /// <value>true if visible</value>
  public bool CanShowNotificationBar
  {
    // The notification bar is allowed only while this menu is not visible.
    get { return !visible; }
  }
  /// <summary>
  /// Get whether a notification dialog may be shown
  /// </summary>
  /// <value>true if visible</value>
  public bool CanShowNotificationDialogs
  {
    // Notification dialogs are allowed at any time.
    get { return true; }
  }

  /// <summary>
  /// Part of the state-modifier contract with the GUI manager.
  /// </summary>
  public bool IsAddedToGuiManager { get; set; }
  #endregion




  #region Attachments

  /// <summary>
  /// Snapping and value changes both make the row current and refresh the attachment fields.
  /// </summary>
  private void OnAttachmentListSnapped(IUIListObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForAttachment(currItem);
  }

  private void OnAttachmentListValueChanged(IUIObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForAttachment(currItem);
  }

  // Snapped item triggers things (ANIMATION)
  private void AttachmentListInputDelegate(ref POINTER_INFO ptr)
  {
    // Reads currItem without a null check. Tapping an unlocked item bounces the buy button,
    // tapping a locked one flashes the challenge, and either queues the item's animation to play
    // now.
    if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
    {
      var item = currItem.ItemInfo as StoreItemInfoEquipment;
      if ( item != null )
      {
        // Bump up the buy button
        if ( item.Unlocked )
        {
          // Bounces btnBuyOneSmall, which the BuyOne layout used for attachments does not show.
          if ( null != btnBuyOneSmall )
            btnBuyOneSmall.BounceForAttention();
        }
        else if ( null != challengeFlashFades )
        {
          foreach ( FlashFade f in challengeFlashFades )
            f.PlayFade(0.5f);
        }
        // Immediate, so a tap plays the animation on the next Update instead of after 0.75 s.
        QueueOrPlayWilliamAnimation( item.StoreWillAnim, item.LoopAnim, true );
      }
    }
  }

  public void OnUnlockAttachmentClick()
  {
    // Needs a selection and player stats. Items that are not equipment are ignored.
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    StoreItemInfoEquipment item = currItem.ItemInfo as StoreItemInfoEquipment;
    if ( item != null )
    {
      BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
      // Unlocks for UnlockCost in its currency. If the player cannot afford it, the
      // not-enough-currency dialog opens with the same amount.
      if ( stats.CanAfford( item.UnlockCostCurrency, item.UnlockCost ) )
      {
        if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
          BSAnalyticsAgent.Instance.LogEvent( "Unlock " + item.Name, "Unlock", "Equipment", "Store", new string[,] { {"Price", item.GetDisplayableCost(false)} });
        // The row and fields are refreshed after the unlock so the buttons switch from Unlock to
        // BuyOne.
        stats.UnlockEquipment(item.Type, false, false);

        currItem.UpdateVisuals();
        UpdateFieldsForAttachment(currItem);
      }
      else
      {
        ShowNotEnoughCurrencyDialog( item.UnlockCostCurrency, item.UnlockCost );
      }
    }
  }
  public void OnBuyAttachmentClick()
  {
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    StoreItemInfoEquipment item = currItem.ItemInfo as StoreItemInfoEquipment;
    if ( item != null )
    {
      BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
      // If the player cannot afford the item, the dialog opens with the same currency and cost.
      if ( stats.CanAfford(item.CostCurrency, item.Cost ) )
      {
        if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
          BSAnalyticsAgent.Instance.LogEvent( "Buy " + item.Name, "Buy", "Equipment", "Store", new string[,] {{"Price", item.GetDisplayableCost(false)}} );
        stats.BuyEquipment(item, false);
        // Counts toward the tutorial's purchase total.
        stats.TutorialState.ThingsBought++;

        currItem.UpdateVisuals();
        UpdateFieldsForAttachment(currItem);

        OnPurchase(item, item.Cost);
      }
      else
      {
        ShowNotEnoughCurrencyDialog( item.CostCurrency, item.Cost );
      }
    }
  }
  public void OnEquipItemClick()
  {
    if ( null == currItem || !PlayerController.InstanceExists )
      return;

    StoreItemInfoEquipment item = currItem.ItemInfo as StoreItemInfoEquipment;
    var epc = PlayerController.Instance;
    var arsenal = epc.equipmentArsenal;
    EquipmentItem current;
    // Equips only when the player's arsenal already holds this equipment type.
    if ( item != null && arsenal.Items.TryGetValue(item.Type, out current) )
    {
      arsenal.EquipItem(item.Type, epc);
      UpdateFieldsForAttachment(currItem);
    }
  }

  private void ShowAttachments(bool show)
  {
    // Resolved once and cached.
    if ( storeWillReplicator == null && storeWilliam != null )
      storeWillReplicator = storeWilliam.gameObject.GetComponent<EquipmentReplicator>();

    // Points the replicator at the live player every time the page is shown, so the character
    // copies the current actor.
    if ( storeWillReplicator != null && PlayerController.InstanceExists )
      storeWillReplicator.SetActor(PlayerController.Instance);

    // Attachments use only the single-buy handler. The infinite-buy button gets no handler.
    ShowList(show, AttachmentsList, BsStoreItemManager.EquipmentItems, OnAttachmentListSnapped, OnAttachmentListValueChanged, AttachmentListInputDelegate, "OnBuyAttachmentClick", null);
    if ( show )
      UpdateFieldsForAttachment(currItem);
  }

  private void UpdateFieldsForAttachment(BsUIInventoryItem item)
  {
    // Needs player stats and a player controller. Equipment the arsenal does not hold leaves the
    // fields unchanged.
    if ( null == item || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists || !PlayerController.InstanceExists )
      return;

    StoreItemInfoEquipment itemInfo = item.ItemInfo as StoreItemInfoEquipment;
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    var epc = PlayerController.Instance;
    var arsenal = epc.equipmentArsenal;
    EquipmentItem equip;

    if ( itemInfo != null && arsenal.Items.TryGetValue(itemInfo.Type, out equip) )
    {
      if ( null != txtItemTitle )
        txtItemTitle.Text = item.ItemInfo.DisplayableName.ToUpper();
      if ( null != btnBuyOneLarge )
        btnBuyOneLarge.Text = item.ItemInfo.GetDisplayableCost(true);
      if ( null != txtInfoDetails )
        txtInfoDetails.Text = item.ItemInfo.Description;

      // Three cases: unlocked and not owned shows BuyOne; unlocked and owned shows Equip; locked
      // is handled by ShowChallengeControls, which switches to Unlock.
      bool locked = !itemInfo.Unlocked;
      bool hasItem = stats.HasEquipment(itemInfo.Type);

      // Can only purchase the item if it's not locked
      if ( null != btnUnlock )
        btnUnlock.methodToInvoke = "OnUnlockAttachmentClick";
      // The BuyOne layout shows btnBuyOneLarge, whose text was set to the cost above.
      if ( !locked && !hasItem )
      {
        ShowBuyButtons(BuyButtonState.BuyOne);
      }
      else if ( !locked && hasItem && null != btnEquip )
      {
        ShowBuyButtons( BuyButtonState.Equip ); // since this doesn't show the original buy button to buy a level, we won't turn off FreeOverlay

        // The Equip button is live only when stats list the equipment as unlocked and it is not
        // already equipped. Otherwise it is greyed with no handler.
        bool enabled = stats.IsEquipmentUnlocked( itemInfo.Type ) && !epc.IsEquipped( equip );
        if ( enabled )
        {
          btnEquip.SetGrey(false);
          btnEquip.scriptWithMethodToInvoke = this;
          btnEquip.methodToInvoke = "OnEquipItemClick";
        }
        else
        {
          btnEquip.SetGrey(true);
          btnEquip.scriptWithMethodToInvoke = null;
          btnEquip.methodToInvoke = null;
        }
      }

      // Flag the challenge if locked
      ShowChallengeControls( locked, itemInfo );

      // Set the datas
      if ( null != storeWillReplicator )
        storeWillReplicator.OnEquipmentChanged(equip);
      
      // Update willy
      QueueOrPlayWilliamAnimation( itemInfo.StoreWillAnim, itemInfo.LoopAnim );     
    }
  }
  #endregion


  #region IAP Handling
  
  /// <summary>
  /// Set by OnBuyOneGoldBundleClick while a store purchase is pending. Each result handler restores
  /// the message, input and buy button when it is set.
  /// </summary>
  private bool WaitingForIAP = false;

  /// <summary>
  /// Grants the currencies of the bought bundle, queues them to be saved with the receipt data,
  /// plays the gold effect, and logs analytics. If a return location was set and the new balance
  /// covers its MinAmount, it goes back to the tray, the perks screen or the store item.
  /// </summary>
  private void OnIAPPurchaseSuccessful( string productId, string productData, string signature )
  {
    if ( WaitingForIAP )
    {
      if ( SyberioExplicitSingletonComponent<BsSystemMessage>.InstanceExists )
        SyberioExplicitSingletonComponent<BsSystemMessage>.Instance.HideMessage();
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Hide();
      UIManager.instance.UnlockInput();
      btnBuyOneLarge.controlIsEnabled = true;
    }

    // productId must be a key in GoldBundleItemsDictionary.
    var b = BsStoreItemManager.GoldBundleItemsDictionary[productId];

    // Gold HUD updates are paused so its numbers do not change before the effect.
    // delayGoldAnimation turns them back on after 1 s.
    if ( InstanceExists && null != Instance.buyGoldHUD )
      Instance.buyGoldHUD.updateGoldValues = false; // we'll update the gold values once the particle grants gold
    // Only indexes present in both arrays are granted.
    int n = Math.Min( b.GameCurrencyTypes.Length, b.GameCurrencyValues.Length );
    for ( int i = 0; i < n; ++i )
    {
      var type = b.GameCurrencyTypes[i];
      var amt = b.GameCurrencyValues[i];

      // SpiritStone entries add spirit stones. Any other currency type is added as gold.
      if ( type == BsIAP.SpiritStone )
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddSpiritStones( amt, false, true );
      else
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddGold( amt, false, true ); // delay becauase we want the particles to appear instantly
      // Every granted entry is queued for saving with the product data and signature.
      SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.QueueSaveCurrency( type, amt, productData, signature );
    }

    if ( InstanceExists && null != Instance.goldPurchaseEffects )
    {
      BsGoldPurchaseFX gold = Instance.goldPurchaseEffects.GetComponent<BsGoldPurchaseFX>();
      // The effect object is activated before firing. The gold HUD refresh is delayed separately.
      gold.gameObject.active = true;

      gold.FireEffect(purchasedItem);
      StartCoroutine( delayGoldAnimation( b ) );
    }

    if ( buyCurrencyReturnLocation != null )
    {
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
      {
        string fromStore = null;
        // The source label is Tray if TrayPurchase is set, otherwise Perks if PerkPurchase is set,
        // otherwise Store.
        if ( buyCurrencyReturnLocation.TrayPurchase )
          fromStore = "Tray";
        else if ( buyCurrencyReturnLocation.PerkPurchase )
          fromStore = "Perks";
        else
          fromStore = "Store";
        BSAnalyticsAgent.Instance.LogEvent( "Complete Buy " + b.Name, "IAP", "Complete", fromStore, new string[,] {{"Price", b.GetDisplayableCost(false)}} );
        if ( fromStore == "Tray" )
          BSAnalyticsAgent.Instance.LogEvent( "Buy Currency Item", "UI", "Store", "Tray", new string[,] { {"Price", b.GetDisplayableCost(false)} });
        else if ( fromStore == "Store" )
          BSAnalyticsAgent.Instance.LogEvent( "Buy Currency Item", "UI", "PauseMenu", "Store", new string[,] { {"Price", b.GetDisplayableCost(false)} });
        else if ( fromStore == "Perks" )
          BSAnalyticsAgent.Instance.LogEvent( "Buy Currency Item", "UI", "Arena", "PerksScreen", new string[,] { {"Price", b.GetDisplayableCost(false)} });
      }

      // Continues only when the new balance of the wanted currency meets MinAmount. For example,
      // MinAmount 500 with 520 gold after the grant goes on, while 480 stays on the gold page.
      if ( (buyCurrencyReturnLocation.Currency == BsIAP.SpiritStone && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SpiritStones >= buyCurrencyReturnLocation.MinAmount) ||
        (buyCurrencyReturnLocation.Currency == BsIAP.Gold && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Gold >= buyCurrencyReturnLocation.MinAmount) )
      {
        // Tray purchases leave the menu with OnTransitionComplete set, so the tray opens once the
        // hide finishes.
        if ( buyCurrencyReturnLocation.TrayPurchase )
        {
          OnTransitionComplete = OnTransitionCompleteShowTrayItem;
          OnReturnBtnClick();
        }
        else if ( buyCurrencyReturnLocation.PerkPurchase )
        {
          OnReturnBtnClick();
        }
        else
        {
          if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
            BSAnalyticsAgent.Instance.LogEvent( "Show Store", "UI", "Show", "Currency Purchase" );
          // Store purchases reopen the original page and item. Passing null clears the return
          // location so this does not run again.
          ShowPageAndItem( buyCurrencyReturnLocation.Page, buyCurrencyReturnLocation.Item, null );
        }
      }

    }
    else
    {
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Complete Buy " + b.Name, "IAP", "Complete", "Store", new string[,] {{"Price", b.GetDisplayableCost(false)}} );
    }
  }

  /// <summary>
  /// Restores the pending-purchase UI as the other results do, then shows the error text in an OK
  /// dialog.
  /// </summary>
  private void OnIAPError( string error )
  {
    if ( WaitingForIAP )
    {
      if ( SyberioExplicitSingletonComponent<BsSystemMessage>.InstanceExists )
        SyberioExplicitSingletonComponent<BsSystemMessage>.Instance.HideMessage();
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Hide();
      UIManager.instance.UnlockInput();
      btnBuyOneLarge.controlIsEnabled = true;
    }

    if ( BsMessageDialog.InstanceExists )
      BsMessageDialog.Instance.Show( error, BsMessageDialog.ButtonCombination.Ok );
  }

  /// <summary>
  /// A cancel restores the UI without any message.
  /// </summary>
  private void OnIAPCancelled( string error )
  {
    if ( WaitingForIAP )
    {
      if ( SyberioExplicitSingletonComponent<BsSystemMessage>.InstanceExists )
        SyberioExplicitSingletonComponent<BsSystemMessage>.Instance.HideMessage();
      if ( BsMessageDialog.InstanceExists )
        BsMessageDialog.Instance.Hide();
      UIManager.instance.UnlockInput();
      btnBuyOneLarge.controlIsEnabled = true;
    }
  }
  #endregion
  
  #region Gold Bundles

  /// <summary>
  /// Snapping and value changes both make the row current and refresh the bundle fields.
  /// </summary>
  private void OnGoldBundleListSnapped(IUIListObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForGoldBundle(currItem);
  }

  private void OnGoldBundleListValueChanged(IUIObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForGoldBundle(currItem);
  }

  /// <summary>
  /// The bounce happens before the guards, so the button reacts even when nothing is bought.
  /// </summary>
  public void OnBuyOneGoldBundleClick()
  {
    if ( null != btnBuyOneLarge )
      btnBuyOneLarge.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    StoreItemInfoIAP item = currItem.ItemInfo as StoreItemInfoIAP;
    if ( item != null )
    {
      // Bundles whose LimitedTo contains the tested substring cannot be bought here, the same
      // filter ShowList uses.
      if ( !string.IsNullOrEmpty( item.LimitedTo ) && item.LimitedTo.ToLower().Contains( "tapjoy" ) )
        return;
      
      if ( SyberioExplicitSingletonComponent<SyberioIAPManager>.InstanceExists )
      {
        // Analytics here to reflect actual purchase attempt
        if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
          BSAnalyticsAgent.Instance.LogEvent( "Begin Buy " + item.Name, "IAP", "Begin", "Store", new string[,] {{"Price", item.GetDisplayableCost(false)}} );
        
        // Prevent spam clicking
        WaitingForIAP = true;
        // Input and the buy button stay locked until one of the purchase result handlers runs.
        btnBuyOneLarge.controlIsEnabled = false;
        UIManager.instance.LockInput();

        if ( SyberioExplicitSingletonComponent<BsSystemMessage>.InstanceExists )
          SyberioExplicitSingletonComponent<BsSystemMessage>.Instance.ShowMessage( string.Empty, true );
        if ( BsMessageDialog.InstanceExists )
          BsMessageDialog.Instance.Show( "#MESSAGE_COMMUNICATING_STORE#", BsMessageDialog.ButtonCombination.None ); // hides when the purchase callback arrives

        // The store request is sent after the UI is locked. The result arrives later through the
        // events ShowGoldBundles subscribes.
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.BuyProduct( item.ProductId );
        purchasedItem = currItem;
        // For a bundle on the gold page, OnPurchase plays no sound and WobbleCurrentItem returns
        // early. Only the character reacts.
        OnPurchase(item, 1);
      }
    }
  }

  IEnumerator delayGoldAnimation( StoreItemInfoIAP bundle )
  {
    // Waits 1 s of real time for the gold effect, then lets the gold HUD update and refreshes it.
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 1.0f ) );
    if ( InstanceExists && null != Instance.buyGoldHUD )
    {
      Instance.buyGoldHUD.updateGoldValues = true;
      Instance.buyGoldHUD.OnCurrencyChanged();
    }
  }

  public void GoldBundlesListInputDelegate(ref POINTER_INFO ptr)
  {
    // Tapping a bundle bounces the large buy button to point the player to it.
    if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
    {
      if ( null != btnBuyOneLarge )
        btnBuyOneLarge.BounceForAttention();
    }
  }

  private void ShowGoldBundles(bool show)
  {
    ShowList(show, GoldBundlesList, BsStoreItemManager.GoldBundleItems, OnGoldBundleListSnapped, OnGoldBundleListValueChanged, GoldBundlesListInputDelegate, "OnBuyOneGoldBundleClick", null);
    if (show)
    {
      UpdateFieldsForGoldBundle(currItem);

      // Removing each handler before adding it means repeated shows leave exactly one
      // subscription.
      if ( SyberioExplicitSingletonComponent<SyberioIAPManager>.InstanceExists )
      {
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseSuccessful -= OnIAPPurchaseSuccessful;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseSuccessful += OnIAPPurchaseSuccessful;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseFailed -= OnIAPError;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseFailed += OnIAPError;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseCancelled -= OnIAPCancelled;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseCancelled += OnIAPCancelled;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnRestorePurchasesFailed -= OnIAPError;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnRestorePurchasesFailed += OnIAPError;
      }
    }
    else
    {
      // Hiding the page unsubscribes, so purchase results that arrive after switching away do not
      // reach these handlers.
      if ( SyberioExplicitSingletonComponent<SyberioIAPManager>.InstanceExists )
      {
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseSuccessful -= OnIAPPurchaseSuccessful;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseFailed -= OnIAPError;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnPurchaseCancelled -= OnIAPCancelled;
        SyberioExplicitSingletonComponent<SyberioIAPManager>.Instance.OnRestorePurchasesFailed -= OnIAPError;
      }
    }
  }

  private void UpdateFieldsForGoldBundle(BsUIInventoryItem item)
  {
    // Shows the bundle's name, its price on the large buy button and its description.
    if ( null == item )
      return;
    
    if ( null != txtItemTitle )
      txtItemTitle.Text = item.ItemInfo.DisplayableName.ToUpper();
    if ( null != btnBuyOneLarge )
      btnBuyOneLarge.Text = item.ItemInfo.GetDisplayableCost(false);
    if ( null != txtInfoDetails )
      txtInfoDetails.Text = item.ItemInfo.DisplayableDescription.ToUpper();
  }
  #endregion
  
  #region Items and Techniques
  
  /// <summary>
  /// Optional hooks for callers, run after an item is bought or used.
  /// </summary>
  public System.Action<StoreItemInfoInv> OnPurchaseItem { get; set; }
  public System.Action<StoreItemInfoInv> OnUseItem { get; set; }
  /// <summary>
  /// When true, OnBuyOneItemClick skips the affordability check and passes the flag to BuyItem.
  /// ShowButton also keeps the small buy button's free overlay.
  /// </summary>
  public bool FreeSingleItem { get; set; }
  
  /// <summary>
  /// Snapping and value changes both make the row current and refresh the item fields.
  /// </summary>
  private void OnItemListSnapped(IUIListObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForItem(currItem);
  }
  
  private void OnItemListValueChanged(IUIObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForItem(currItem);
  }


  /// <summary>
  /// Reads currItem without a null check. Tapping an unlocked item bounces buy, and also use if any
  /// are owned. Tapping a locked item flashes the challenge.
  /// </summary>
  public void ItemsListInputDelegate(ref POINTER_INFO ptr)
  {
    if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
    {
      var item = currItem.ItemInfo as StoreItemInfoInv;
      if ( item != null )
      {
        if ( item.Unlocked )
        {
          if ( null != btnBuyOneSmall )
            btnBuyOneSmall.BounceForAttention();
          if ( null != btnUse && item.InventoryCount > 0 )
            btnUse.BounceForAttention();
        }
        else if ( null != challengeFlashFades )
        {
          foreach ( FlashFade f in challengeFlashFades )
            f.PlayFade(0.5f);
        }
        QueueOrPlayWilliamAnimation( item.StoreWillAnim, item.LoopAnim, true );
      }
    }
  }
  /// <summary>
  /// Refreshes the row quantity, text and buttons for an inventory item. Locked items get the
  /// challenge and Unlock button. Unlocked items get buy and use, each greyed with no handler when
  /// it is not allowed.
  /// </summary>
  private void UpdateFieldsForItem(BsUIInventoryItem item)
  {
    if ( null == item )
      return;
    
    item.UpdateQuantity();
    StoreItemInfoInv itemInfo = item.ItemInfo as StoreItemInfoInv;
    if ( itemInfo != null )
    {
      bool locked = !itemInfo.Unlocked;
      // True in arena mode for items not available in the arena. It blocks both buying and using.
      bool arena = ( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && !itemInfo.AvailableInArena && BsGame.Instance.IsInArenaMode ? true : false );
      if ( null != btnUnlock )
        btnUnlock.methodToInvoke = "OnUnlockItemClick";


      ShowChallengeControls(locked, itemInfo);
      // Buying stops at 99 owned. With 99 in stock the buy button is greyed and has no handler.
      bool canBuy = ( itemInfo.InventoryCount < 99 && !arena );
      

      if ( null != txtItemTitle )
        txtItemTitle.Text = itemInfo.DisplayableName.ToUpper();
      if ( null != txtInfoDetails )
        txtInfoDetails.Text = itemInfo.DisplayableDescription.ToUpper();
      if ( !locked )
      {
        ShowBuyButtons( BuyButtonState.BuyOneAndUse );
        
        if ( null != btnBuyOneSmall )
        {
          var cost = itemInfo.GetDisplayableCost(false);
          btnBuyOneSmall.Text = cost;
          // locked is false inside this branch, so only canBuy decides the grey state.
          btnBuyOneSmall.SetGrey(( locked || !canBuy ));          
          if ( canBuy )
          {
            btnBuyOneSmall.methodToInvoke = "OnBuyOneItemClick";
            btnBuyOneSmall.scriptWithMethodToInvoke = this;
          }
          else
          {
            btnBuyOneSmall.methodToInvoke = null;
            btnBuyOneSmall.scriptWithMethodToInvoke = null;
          }

        }
        if ( null != btnUse )
        {
          // Use is blocked when the item cannot be used right now or the arena forbids it.
          if ( locked || !itemInfo.CanBeUsed(false) || arena )
          {
            btnUse.SetGrey(true);
            btnUse.scriptWithMethodToInvoke = null;
            btnUse.methodToInvoke = null;
          }            
          else
          {
            btnUse.SetGrey(false);
            btnUse.scriptWithMethodToInvoke = this;
            btnUse.methodToInvoke = "OnUseItemClick";
          }
        }
      }

      // Update Willy
      QueueOrPlayWilliamAnimation( itemInfo.StoreWillAnim, itemInfo.LoopAnim );
    }
  }


  public void OnBuyOneItemClick()
  {
    if ( null != btnBuyOneSmall )
      btnBuyOneSmall.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    StoreItemInfoInv item = currItem.ItemInfo as StoreItemInfoInv;
    if ( item != null )
    {
      BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
      // Either a free single item or enough currency allows the purchase. Otherwise the dialog
      // opens for the item's cost.
      if ( FreeSingleItem || stats.CanAfford( item.CostCurrency, item.Cost ) )
      {
        if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
          BSAnalyticsAgent.Instance.LogEvent( "Buy " + item.Name, "Buy", "Item", "Store", new string[,] {{"Price", item.GetDisplayableCost(false)}} );
        stats.BuyItem(item, FreeSingleItem);
        // The caller's hook runs after stats record the purchase and before the visuals refresh.
        if ( null != OnPurchaseItem )
          OnPurchaseItem(item);

        currItem.UpdateVisuals();
        UpdateFieldsForItem(currItem);

        OnPurchase(item, item.Cost);
      }
      else
      {
        ShowNotEnoughCurrencyDialog( item.CostCurrency, item.Cost );
      }
    }
  }
  
  public void OnUseItemClick()
  {
    if ( null != btnUse )
      btnUse.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    var item = currItem.ItemInfo as StoreItemInfoInv;
    if ( item != null )
    {
      // Uses the item through player stats, then runs the caller's hook and logs analytics.
      SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UseItem(item.Type);
      if ( OnUseItem != null )
        OnUseItem(item);
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Use " + item.Name, "Use", "Item", "Store" );

      // Either leaves the menu through the return button's handler or refreshes every row and the
      // current fields in place.
      if ( CloseOnUseItem )
      {
        OnReturnBtnClick();
      }
      else
      {
        UpdateAllItemVisuals();
        UpdateFieldsForItem(currItem);
        currItem.UpdateVisuals();
      }
    }

  }
  
  public void OnUnlockItemClick()
  {
    if ( null != btnUnlock )
      btnUnlock.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;

    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    StoreItemInfo item = currItem.ItemInfo;
    // Unlocking charges CurrentUnlockCost, and the not-enough dialog opens with the same amount.
    if ( stats.CanAfford(item.UnlockCostCurrency, item.CurrentUnlockCost ) )
    {
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Unlock " + item.Name, "Unlock", "Item", "Store", new string[,] {{"Price", item.GetDisplayableUnlockCost(false)}} );
      
      item.Unlock(false);
      UpdateFieldsForItem(currItem);
      currItem.UpdateVisuals();
      // The unlock effect is started through the singleton.
      if ( InstanceExists )
        Instance.PlayUnlockEffect();
    }
    else
    {
      ShowNotEnoughCurrencyDialog( item.UnlockCostCurrency, item.CurrentUnlockCost );
    }
  }
  
  private void ShowItems(bool show)
  {
    // Passes both the buy and use handler names.
    ShowList(show, ItemsList, BsStoreItemManager.InventoryItems, OnItemListSnapped, OnItemListValueChanged, ItemsListInputDelegate, "OnBuyOneItemClick", null, "OnUseItemClick");
    if ( show )
      UpdateFieldsForItem(currItem);
  }

  
  /// <summary>
  /// When true, technique single buys skip the affordability check and analytics.
  /// </summary>
  public bool FreeSingleCard { get; set; }
  public delegate void PurchaseTechniqueDelegate(StoreItemInfoTech technique);
  public PurchaseTechniqueDelegate OnPurchaseTechnique { get; set; }
  
  private void OnTechniqueListSnapped(IUIListObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForTechnique(currItem);
  }
  
  private void OnTechniqueListValueChanged(IUIObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForTechnique(currItem);
  }

  /// <summary>
  /// Buys one technique card. It only acts when the technique is unlocked in stats and its deck is
  /// not already owned.
  /// </summary>
  public void OnBuyOneTechniqueClick()
  {
    if ( null != btnBuyOneSmall )
      btnBuyOneSmall.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;
    
    StoreItemInfoTech item = currItem.ItemInfo as StoreItemInfoTech;
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    if ( stats.isTechniqueUnlocked( item.Type ) && !stats.hasTechniqueDeck(item.Type))
    {
      // A free card or enough currency allows the purchase. Otherwise the dialog opens for the
      // card cost.
      if ( FreeSingleCard || stats.CanAfford( item.CostCurrency, item.Cost ) )
      {
        
        // Buy
        if ( !FreeSingleCard && SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
          BSAnalyticsAgent.Instance.LogEvent( "Buy " + item.Name, "Buy", "Technique", "Store", new string[,] {{"Price", item.GetDisplayableCost(false)}} );
        // The flag is passed on so stats can treat the card as free.
        stats.BuySingleTechnique(item, FreeSingleCard);
        
        if (OnPurchaseTechnique != null)
          OnPurchaseTechnique(item);
        
        // Update visual on list
        currItem.UpdateVisuals();
        
        OnPurchase(item, item.Cost);
      }
      else
      {
        ShowNotEnoughCurrencyDialog( item.CostCurrency, item.Cost );
      }
    }
  }
  
  /// <summary>
  /// Buys the infinite deck for DeckCost under the same unlocked and no-deck conditions as a single
  /// card.
  /// </summary>
  public void OnBuyInfiniteTechniqueClick()
  {
    if ( null != btnBuyInfinite )
      btnBuyInfinite.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;
    
    StoreItemInfoTech item = currItem.ItemInfo as StoreItemInfoTech;
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    if ( stats.isTechniqueUnlocked( item.Type ) && !stats.hasTechniqueDeck(item.Type))
    {
      if ( stats.CanAfford( item.DeckCostCurrency, item.DeckCost ) )
      {
        // Buy
        stats.BuyInfiniteTechnique(item, false);
        
        if (OnPurchaseTechnique != null)
          OnPurchaseTechnique(item);

        // more toggling
        if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
          BSAnalyticsAgent.Instance.LogEvent( "Buy Infinite " + item.Name, "Buy", "Technique Deck", "Store", new string[,] {{"Price", item.GetDisplayableDeckCost(false)}} );
        
        // Update visual on list
        currItem.UpdateVisuals();
        UpdateFieldsForTechnique(currItem);
        // The row's infinite counter scales down from 2× over 0.3 s to mark the new deck.
        iTween.ScaleFrom( currItem.InfiniteCount.gameObject, iTween.Hash("scale", new Vector3( 2, 2, 2 ), "time", 0.3f, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeOutExpo ) );
        
        OnPurchase(item, item.DeckCost);
        
      }
      else
      {
        // The dialog gets a purchase name built from the technique's coloured name.
        ShowNotEnoughCurrencyDialog( item.DeckCostCurrency, item.DeckCost, "Inifinite " + currItem.ItemInfo.ColouredName  );
      }
    }
  }
  
  /// <summary>
  /// Same unlock flow as items, using the technique's current unlock cost.
  /// </summary>
  public void OnUnlockTechniqueClick()
  {
    if ( null != btnUnlock )
      btnUnlock.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    StoreItemInfoTech item = currItem.ItemInfo as StoreItemInfoTech;
    if ( stats.CanAfford(item.UnlockCostCurrency, item.CurrentUnlockCost ) )
    {
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Unlock " + item.Name, "Unlock", "Technique", "Store", new string[,] {{"Price", item.GetDisplayableUnlockCost(false)}} );
      currItem.ItemInfo.Unlock(false);
      UpdateFieldsForTechnique(currItem);
      currItem.UpdateVisuals();
      if ( InstanceExists )
        Instance.PlayUnlockEffect();
    }
    else
    {
      ShowNotEnoughCurrencyDialog( item.UnlockCostCurrency, item.CurrentUnlockCost );
    }
  }
  
  /// <summary>
  /// Bounces both buy buttons only for unlocked techniques whose deck is not owned. Locked ones
  /// flash the challenge.
  /// </summary>
  public void TechniquesListInputDelegate(ref POINTER_INFO ptr)
  {
    if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
    {
      var item = currItem.ItemInfo as StoreItemInfoTech;
      if ( item != null )
      {
        if ( item.Unlocked )
        {
          if ( !item.DeckOwned )
          {
            if ( null != btnBuyOneSmall )
              btnBuyOneSmall.BounceForAttention();
            if ( null != btnBuyInfinite )
              btnBuyInfinite.BounceForAttention();
          }
        }
        else if ( null != challengeFlashFades )
        {
          foreach ( FlashFade f in challengeFlashFades )
            f.PlayFade(0.5f);
        }

        QueueOrPlayWilliamAnimation( item.StoreWillAnim, item.LoopAnim, true );
      }
    }
  }
  
  /// <summary>
  /// Passes the single and infinite handler names, so ShowList wires both btnBuyOneSmall and
  /// btnBuyInfinite for this page.
  /// </summary>
  private void ShowTechniques(bool show)
  {
    ShowList(show, TechniquesList, BsStoreItemManager.TechItems, OnTechniqueListValueChanged, OnTechniqueListValueChanged, TechniquesListInputDelegate, "OnBuyOneTechniqueClick", "OnBuyInfiniteTechniqueClick");
    if ( show )
      UpdateFieldsForTechnique(currItem);
  }
  
  /// <summary>
  /// Refreshes the row quantity, text and buttons for a technique. Both buy buttons share one
  /// canBuy test.
  /// </summary>
  private void UpdateFieldsForTechnique(BsUIInventoryItem item)
  {
    if ( null == item )
      return;
    
    item.UpdateQuantity();
    if ( null != btnUnlock )
      btnUnlock.methodToInvoke = "OnUnlockTechniqueClick";

    StoreItemInfoTech itemInfo = item.ItemInfo as StoreItemInfoTech;
    bool locked = !itemInfo.Unlocked;
    ShowChallengeControls(locked, itemInfo);
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    // Buying needs the technique unlocked, no deck owned and fewer than 99 cards. With 99 cards
    // both buttons are greyed and have no handler.
    bool canBuy = ( !locked && stats.isTechniqueUnlocked( itemInfo.Type ) && !stats.hasTechniqueDeck(itemInfo.Type) && stats.getTechniqueConsumable(itemInfo.Type) < 99 );

    if ( null != txtItemTitle )
      txtItemTitle.Text = itemInfo.DisplayableName.ToUpper();
    if ( null != txtInfoDetails )
      txtInfoDetails.Text = itemInfo.DisplayableDescription.ToUpper();
    if ( !locked )
    {
      ShowBuyButtons(BuyButtonState.BuyOneAndInfinite );
      
      if ( null != btnBuyOneSmall )
      {
        var cost = itemInfo.GetDisplayableCost(false);
        btnBuyOneSmall.Text = cost;
        if ( canBuy )
        {
          btnBuyOneSmall.SetGrey(false);
          btnBuyOneSmall.scriptWithMethodToInvoke = this;
          btnBuyOneSmall.methodToInvoke = "OnBuyOneTechniqueClick";
        }
        else
        {
          btnBuyOneSmall.SetGrey(true);
          btnBuyOneSmall.scriptWithMethodToInvoke = null;
          btnBuyOneSmall.methodToInvoke = null;
        }
      }
      
      
      if ( null != btnBuyInfinite )
      {
        // The deck button shows the raw DeckCost number, not a formatted currency string.
        btnBuyInfinite.Text = itemInfo.DeckCost.ToString();
        if ( canBuy )
        {
          btnBuyInfinite.SetGrey(false);
          btnBuyInfinite.scriptWithMethodToInvoke = this;
          btnBuyInfinite.methodToInvoke = "OnBuyInfiniteTechniqueClick";
        }
        else
        {
          btnBuyInfinite.SetGrey(true);
          btnBuyInfinite.scriptWithMethodToInvoke = null;
          btnBuyInfinite.methodToInvoke = null;
        }
      }
    }

    // Queued without Immediate, so the animation starts 0.75 s after the selection settles.
    QueueOrPlayWilliamAnimation( itemInfo.StoreWillAnim, itemInfo.LoopAnim );
  }
  #endregion

  #region Upgrades
  
  /// <summary>
  /// When true, single upgrades skip the affordability check and analytics, and btnUpgrade keeps
  /// its free overlay.
  /// </summary>
  public bool FreeSingleUpgrade { get; set; }
  public delegate void PurchaseUpgradeDelegate(StoreItemInfoUpgrade upgrade);
  public PurchaseUpgradeDelegate OnPurchaseUpgrade { get; set; }
  
  /// <summary>
  /// Snapping and value changes both make the row current and refresh the upgrade fields.
  /// </summary>
  private void OnUpgradesListSnapped(IUIListObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForUpgrade(currItem);
  }
  
  private void OnUpgradesListValueChanged(IUIObject item)
  {
    currItem = item as BsUIInventoryItem;
    UpdateFieldsForUpgrade(currItem);
  }

  /// <summary>
  /// Buys the next level of the selected upgrade unless it is fully upgraded. It then plays effects
  /// and refreshes bars and fields.
  /// </summary>
  public void OnBuyOneUpgradeClick()
  {
    if ( null != btnUpgrade )
      btnUpgrade.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;
    
    StoreItemInfoUpgrade item = currItem.ItemInfo as StoreItemInfoUpgrade;
    if ( item != null && !item.IsFullyUpgraded )
    {
      BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
      if ( FreeSingleUpgrade || stats.CanAfford( item.UpgradeCostCurrency, item.UpgradeCost ) )
      {
        if ( !FreeSingleUpgrade && SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
          BSAnalyticsAgent.Instance.LogEvent( "Buy " + item.Name, "Buy", "Upgrade", "Store", new string[,] {{"Price", item.GetDisplayableCost(false)}} );
        // The flag is passed on so stats can treat the level as free.
        stats.UpgradeLevel(item.Type, FreeSingleUpgrade);
        if ( InstanceExists && null != Instance.upgradeEffects )
        {
          BsUnlockUpgradeFX upgradeParticles = Instance.upgradeEffects.GetComponent<BsUnlockUpgradeFX>();
          // The effect receives the level reached after this purchase.
          if ( null != upgradeParticles )
            upgradeParticles.FireEffect(item.currentLevel);
        }
        
        if ( null != OnPurchaseUpgrade )
          OnPurchaseUpgrade(item);
        
        // These two upgrade types change bar lengths, so both the HUD bars and the pause menu's
        // player panel bars are refreshed.
        if ( item.Type == Upgrade.NumAbilityUpgrades || item.Type == Upgrade.VitalitySpirit )
        {
          if ( SyberioExplicitSingletonComponent<BsHUD>.InstanceExists )
          {
            SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.playerSpirit.UpdateSpiritBarLength(true, -1, true);
            SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.playerHealth.UpdateHealthBarLength(true, -1, true);
          }
          
          if ( InstanceExists )
          {
            var h = Instance.playerPanel.GetComponent<BsHUDPlayer>();
            h.playerHealth.UpdateHealthBarLength(true, -1, true);
            h.playerSpirit.UpdateSpiritBarLength(true, -1, true);

            if ( item.Type == Upgrade.NumAbilityUpgrades && null != h.upgradeHealthParticles )
            {
              var pos = h.upgradeHealthParticles.transform.localPosition;
              // The health particles start at the slot of the previous upgrade count and slide to
              // the new one. With HealthUpgrades 3 after buying, they move from x 0.453 to 0.4945
              // over 0.5 s.
              pos.x = ( 0.37f + 0.0415f * ( stats.HealthUpgrades - 1 ) );
              h.upgradeHealthParticles.transform.localPosition = pos;
              iTween.MoveTo( h.upgradeHealthParticles.gameObject, iTween.Hash( "x",0.37f + 0.0415f * stats.HealthUpgrades, "time", 0.5f, "islocal", true, "ignoretimescale", true ) );
              h.upgradeHealthParticles.Play();
              // The particles stop after 1.5 s of real time.
              StartCoroutine( StopParticles( h.upgradeHealthParticles ) );
            }
            else if ( item.Type == Upgrade.VitalitySpirit && null != h.upgradeSpiritParticles )
            {
              var pos = h.upgradeSpiritParticles.transform.localPosition;
              // Same slide for spirit, using 0.07 per level from 0.025. At level 2 they move from
              // x 0.095 to 0.165.
              pos.x = ( 0.025f + 0.07f * ( stats.GetUpgradeLevel( Upgrade.VitalitySpirit ) - 1 ) );
              h.upgradeSpiritParticles.transform.localPosition = pos;
              iTween.MoveTo( h.upgradeSpiritParticles.gameObject, iTween.Hash( "x", 0.025f + 0.07f * stats.GetUpgradeLevel( Upgrade.VitalitySpirit ), "time", 0.5f, "islocal", true, "ignoretimescale", true ) );
              h.upgradeSpiritParticles.Play();
              StartCoroutine( StopParticles( h.upgradeSpiritParticles ) );
            }
          }
        }

        UpdateFieldsForUpgrade(currItem);

        OnPurchase(item, item.UpgradeCost);
      }
      else
      {
        ShowNotEnoughCurrencyDialog( item.UpgradeCostCurrency, item.UpgradeCost, item.ColouredName );
      }
    }
  }

  /// <summary>
  /// Lets the burst play for 1.5 s of real time before stopping it.
  /// </summary>
  IEnumerator StopParticles( ParticleSystem ps )
  {
    yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( 1.5f ) );
    ps.Stop();
  }
  
  /// <summary>
  /// Same unlock flow as items and techniques, using the upgrade's current unlock cost.
  /// </summary>
  public void OnUnlockUpgradeClick()
  {
    if ( null != btnUnlock )
      btnUnlock.BounceForClick();
    if ( null == currItem || !SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists )
      return;
    
    BSPlayerStats stats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
    StoreItemInfoUpgrade item = currItem.ItemInfo as StoreItemInfoUpgrade;
    if ( stats.CanAfford(item.UnlockCostCurrency, item.CurrentUnlockCost ) )
    {
      if ( SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists )
        BSAnalyticsAgent.Instance.LogEvent( "Unlock " + item.Name, "Unlock", "Upgrade", "Store", new string[,] {{"Price", item.GetDisplayableUnlockCost(false)}} );
      item.Unlock(false);
      UpdateFieldsForUpgrade(currItem);
      currItem.UpdateVisuals();
      if ( InstanceExists )
        Instance.PlayUnlockEffect();
    }
    else
    {
      ShowNotEnoughCurrencyDialog( item.UnlockCostCurrency, item.CurrentUnlockCost );
    }
  }
  
  /// <summary>
  /// Tapping bounces the upgrade button unless the upgrade is fully upgraded, or flashes the
  /// challenge for locked upgrades. It then queues the animation for the current level.
  /// </summary>
  public void UpgradesListInputDelegate(ref POINTER_INFO ptr)
  {
    if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && null != btnUpgrade )
    {
      var item = currItem.ItemInfo as StoreItemInfoUpgrade;
      if ( item != null )
      {
        if ( item.Unlocked )
        {
          if ( !item.IsFullyUpgraded )
            btnUpgrade.BounceForAttention();
        }
        else if ( null != challengeFlashFades )
        {
          foreach ( FlashFade f in challengeFlashFades )
            f.PlayFade(0.5f);
        }

        string anim = item.StoreWillAnim;
        // Picks the per-level animation, clamped to the last entry. With 3 entries and
        // currentLevel 5, index 2 is used.
        if ( item.PerLevelWillAnim != null && item.PerLevelWillAnim.Length > 0 )
          anim = item.PerLevelWillAnim[Mathf.Min( item.PerLevelWillAnim.Length-1, item.currentLevel )];
        QueueOrPlayWilliamAnimation( anim, item.LoopAnim, true );
      }
    }
  }
  
  /// <summary>
  /// Only the single-buy name is passed, and ShowList assigns it to the upgrade button too.
  /// </summary>
  private void ShowUpgrades(bool show)
  {
    ShowList(show, UpgradesList, BsStoreItemManager.UpgradeItems, OnUpgradesListSnapped, OnUpgradesListValueChanged, UpgradesListInputDelegate, "OnBuyOneUpgradeClick");
    if ( show )
      UpdateFieldsForUpgrade(currItem);
  }
  
  /// <summary>
  /// Refreshes the row visuals and text. A fully upgraded item shows a greyed upgrade button with
  /// no handler. Otherwise the button shows the next level's cost.
  /// </summary>
  private void UpdateFieldsForUpgrade(BsUIInventoryItem item)
  {
    if ( null == item )
      return;
    
    // Calls UpdateVisuals, not UpdateQuantity as the item and technique pages do.
    item.UpdateVisuals();
    StoreItemInfoUpgrade itemInfo = item.ItemInfo as StoreItemInfoUpgrade;
    if ( itemInfo != null )
    {
      bool locked = !itemInfo.Unlocked;
      if ( null != btnUnlock )
        btnUnlock.methodToInvoke = "OnUnlockUpgradeClick";
      ShowChallengeControls(locked, itemInfo);

      // When fully upgraded, the amount text is cleared and the button label switches to the
      // fully-upgraded string key.
      if ( itemInfo.IsFullyUpgraded )
      {
        if ( null != txtItemTitle )
          txtItemTitle.Text = itemInfo.DisplayableName.ToUpper();
        if ( null != txtInfoDetails )
          txtInfoDetails.Text = itemInfo.DisplayableDescription.ToUpper();
        if ( !locked )
        {
          ShowBuyButtons(BuyButtonState.Upgrade);
          
          if ( null != btnUpgrade )
          {
            btnUpgrade.SetGrey(true);
            btnUpgrade.scriptWithMethodToInvoke = null;
            btnUpgrade.methodToInvoke = null;

            if ( null != BtnUpgradeAmountTxt )
              BtnUpgradeAmountTxt.Text = string.Empty;
            if ( null != BtnUpgradeUpgradeTxt )
              BtnUpgradeUpgradeTxt.Text = "#BUTTON_FULLY_UPGRADED#";
          }
        }
      }
      else
      {
        // The title adds the next level's name to the upgrade name.
        if ( null != txtItemTitle )
          txtItemTitle.Text = itemInfo.Name.ToUpper() + " " + itemInfo.DisplayableNextLevel.ToUpper();
        if ( null != txtInfoDetails )
          txtInfoDetails.Text = itemInfo.UpgradeDetails.ToUpper();
        if ( !locked )
        {
          ShowBuyButtons(BuyButtonState.Upgrade);
          if ( null != btnUpgrade )
          {
            var cost = itemInfo.DisplayableUpgradeCost;
            btnUpgrade.Text = cost;
            // locked is false inside this branch, so the button is never greyed here.
            btnUpgrade.SetGrey(locked);
            btnUpgrade.scriptWithMethodToInvoke = this;
            btnUpgrade.methodToInvoke = "OnBuyOneUpgradeClick";

            if ( null != BtnUpgradeUpgradeTxt )
              BtnUpgradeUpgradeTxt.Text = "#BUTTON_UPGRADE#";
          }
        }
      }

      // The same per-level animation choice as the tap delegate, but queued with the normal 0.75 s
      // delay.
      string anim = itemInfo.StoreWillAnim;
      if ( itemInfo.PerLevelWillAnim != null && itemInfo.PerLevelWillAnim.Length > 0 )
        anim = itemInfo.PerLevelWillAnim[Mathf.Min( itemInfo.PerLevelWillAnim.Length-1, itemInfo.currentLevel )];
      QueueOrPlayWilliamAnimation( anim, itemInfo.LoopAnim );     
    }
  }
  #endregion
}
