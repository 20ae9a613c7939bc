/*
 * Shows a single modal message box that blocks UI input until the player taps one of its buttons,
 * and queues unlock notifications so they can be shown later. Callers fill the dialog through one
 * of the Show methods; each path lays out the controls, goes through SetupButtonsAndBackground,
 * and then calls playShowAnim, which freezes the player and starts the entrance tweens. A tap on a
 * button plays the hide tweens and then runs HideOnDelay, which restores the player's input, hides
 * the dialog and only then calls the stored yes or no action. Unlocked upgrades, techniques and
 * items go into three queues that are saved with the game through JsonFx. Update, OnHide and the
 * ShowFor*Unlocked methods all try to drain those queues into one combined unlock dialog whenever
 * this dialog is hidden and the GUI manager allows notification dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// A modal dialog that prevents user input and forces the user to acknowledge the message via pressing one of the buttons
/// </summary>
[AddComponentMenu("Syberio/GUI/Message Dialog")]
public class BsMessageDialog : BsEZGUI, BsGUIManager.UIStateModifier
{
    #region Public Members
    public enum ButtonCombination
    {
        Yes,
        YesNo,
        Ok,
        OkCancel,
        Cancel,
        None
    }

    public UIButton3DParent YesButton = null;
    public UIButton3DParent NoButton = null;
    public SpriteText MessageLabel = null;
    public GameObject Container = null;
    public GameObject InputBlocker = null;
    public SpriteText MessageTitle = null;
    public GameObject LargeBackground = null;
    public GameObject SmallBackground = null;
    public GameObject Controls = null;

    public GameObject UnlockRoot = null;
    public SimpleSprite Icon = null;

    public GameObject AlignedTextControls = null;
    public SpriteText LeftAlignedText = null;
    public SpriteText RightAlignedText = null;

    public Transform CenterButtonPos = null;

    /// <summary>
    /// Seconds that TryShowUnlockNotificationCoroutine waits before retrying. WaitForSeconds uses
    /// scaled time, unlike the real-time waits on the hide path, so a zero time scale stalls this
    /// retry.
    /// </summary>
    public float enableDelay = 1.0f;
    /// <summary>
    /// Display slots for unlocked entries, filled in order by ShowForUnlocks. Slots beyond the
    /// number of entries are deactivated.
    /// </summary>
    public BsDisplayedUnlock[] Unlocks = null;
    #endregion

    #region Test Members
    /// <summary>
    /// Inspector fields for a test dialog. No method in this class reads them.
    /// </summary>
    public bool Test = false;
    public string TestTitle = "Dialog Test";
    public string TestMessage = "This is a test of the BsMessageDialog class";
    public ButtonCombination TestButtons = ButtonCombination.Ok;
    public Texture2D TestImage = null;
    #endregion

    #region Backing Delegate Fields
    /// <summary>
    /// Actions stored by SetupButtonsAndBackground and passed to HideOnDelay when the matching
    /// button is tapped. Each setup replaces both, so only the most recent caller's actions ever
    /// run.
    /// </summary>
    private Action yesDelegate = null;
    private Action noDelegate = null;
    #endregion

    #region Private Members
    /// <summary>
    /// Records whether the dialog was opened through BsGUIManager.ShowGUI or through the plain Show
    /// call, so that HideOnDelay closes it the same way.
    /// </summary>
    private bool hidExistingUI = false;
    /// <summary>
    /// Layout positions of the two buttons, captured in Start. Single-button combinations move a
    /// button to CenterButtonPos, so two-button combinations copy these back.
    /// </summary>
    private Vector3 yesButtonPos;
    private Vector3 noButtonPos;
    /// <summary>
    /// Saved by ShowNotEnoughCurrencyDialog and passed on to the pause menu by
    /// PurchaseCurrencyYesDelegate after the dialog closes.
    /// </summary>
    private BsPauseMenu.BuyCurrencyReturnLocation buyCurrencyReturnLocation;
    /// <summary>
    /// Keeps Update and TryShowUnlockNotificationDelayed from starting a second delayed retry while
    /// one is already waiting.
    /// </summary>
    private bool tryShowCoroutineStarted = false;
    /// <summary>
    /// Decided by SetupButtonsAndBackground and read a frame later by playShowAnimI, which
    /// reactivates and slides in only the flagged buttons.
    /// </summary>
    private bool showYesButton = false;
    private bool showNoButton = false;
    /// <summary>
    /// Set by OnUnlockClick and read by OpenStoreAtUnlock once the hide delay has passed.
    /// </summary>
    private StoreItemInfo itemInfoToOpenStoreAt;
    /// <summary>
    /// The player's input state before the dialog disabled it in playShowAnim. HideOnDelay puts it
    /// back.
    /// </summary>
    private bool wasInputEnabled;
    #endregion

    /// <summary>
    /// Pending unlock notifications. This is the only state written and read by
    /// SerializeToJsonWriter and DeserializeFromJsonReader, so anything still queued carries over
    /// between saves.
    /// </summary>
    [Serializable]
    public class SerializableData
    {
        public List<InventoryItem.InventoryItemType> itemUnlockNotificationQueue = new List<InventoryItem.InventoryItemType>();
        public List<Upgrade> upgradeUnlockNotificationQueue = new List<Upgrade>();
        public List<BsTechniques> techniqueUnlockNotificationQueue = new List<BsTechniques>();
    }

    /// <summary>
    /// Replaced as a whole by DeserializeFromJsonReader, so the queues must not be cached
    /// elsewhere.
    /// </summary>
    private SerializableData serializableData = new SerializableData();

    public void Awake()
    {
        // Registers this component as the shared singleton that PurchaseCurrencyYesDelegate and
        // other callers reach through Instance.
        Instance = this;

        // Dialogs when are visible should handle pausing on their own
        ShouldPause = false;

        if (null != YesButton)
        {
            YesButton.AddInputDelegate(YesButtonDelegate);
        }

        if (null != NoButton)
        {
            NoButton.AddInputDelegate(NoButtonDelegate);
        }

        // The dialog joins the GUI manager's state modifiers only if the manager already exists
        // when this Awake runs. Without it, CanShowNotificationBar is never consulted.
        if (BsGUIManager.InstanceExists)
        {
            BsGUIManager.Instance.AddStateModifier(this);
        }

        // One list reused for each unlock batch. TryShowUnlockNotification clears it and
        // ShowForUnlocks appends to it.
        UnlocksToDisplay = new List<StoreItemInfo>();
    }

    private List<StoreItemInfo> UnlocksToDisplay;

    /// <summary>
    /// Captures the button positions before any setup call moves them. yesButtonPos and noButtonPos
    /// are the restore points for two-button layouts.
    /// </summary>
    public override void Start()
    {
        if (null != YesButton)
        {
            yesButtonPos = YesButton.transform.localPosition;
        }

        if (null != NoButton)
        {
            noButtonPos = NoButton.transform.localPosition;
        }

        base.Start();
    }

    public void OnDestroy()
    {
        Instance = null;

        if (null != YesButton)
        {
            YesButton.RemoveInputDelegate(YesButtonDelegate);
        }

        if (null != NoButton)
        {
            NoButton.RemoveInputDelegate(NoButtonDelegate);
        }
    }

    /// <summary>
    /// Dropping the texture reference lets an item or arena texture assigned by a setup call be
    /// unloaded while the dialog is inactive.
    /// </summary>
    private void OnDisable()
    {
        // Don't hold onto hi res textures loaded by this class
        if (Icon != null && Icon.renderer != null && Icon.renderer.material != null)
        {
            Icon.renderer.material.mainTexture = null;
        }
    }

    /// <summary>
    /// Polls every frame while hidden, so queued unlocks still appear once the GUI manager starts
    /// allowing notification dialogs again, even if nothing else triggers a retry.
    /// </summary>
    private void Update()
    {
        if (!IsVisible)
        {
            if (!tryShowCoroutineStarted && HasPendingUnlockNotifications && BsGUIManager.Instance.CanShowNotificationDialogs)
            {
                TryShowUnlockNotificationDelayed();
            }
        }
    }

    /// <summary>
    /// Deactivates every section the setup paths may have turned on, so the next Show starts from a
    /// blank layout.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();

        if (null != SmallBackground)
        {
            SmallBackground.SetActiveRecursively(false);
        }

        if (null != LargeBackground)
        {
            LargeBackground.SetActiveRecursively(false);
        }

        if (null != Controls)
        {
            Controls.SetActiveRecursively(false);
        }

        if (null != AlignedTextControls)
        {
            AlignedTextControls.SetActiveRecursively(false);
        }

        if (null != InputBlocker)
        {
            InputBlocker.SetActiveRecursively(false);
        }

        if (null != UnlockRoot)
        {
            UnlockRoot.SetActiveRecursively(false);
        }

        // Try and show the next pending unlock notification
        TryShowUnlockNotification();
    }

    /// <summary>
    /// A coroutine cannot be started on an inactive object, so a hidden, disabled dialog skips the
    /// retry. Update will try again later.
    /// </summary>
    public void TryShowUnlockNotificationDelayed()
    {
        if (gameObject.active && !tryShowCoroutineStarted)
        {
            // Started by name, because StopCoroutine with a string only stops coroutines that were
            // started by that same name, which CancelShowUnlockNotificationDelayed relies on.
            StartCoroutine("TryShowUnlockNotificationCoroutine");
        }
    }

    /// <summary>
    /// True when any of the three queues holds an entry. Update uses it to decide whether a delayed
    /// retry is worth starting.
    /// </summary>
    public bool HasPendingUnlockNotifications
    {
        get
        {
            return 0 < serializableData.itemUnlockNotificationQueue.Count ||
                   0 < serializableData.upgradeUnlockNotificationQueue.Count ||
                   0 < serializableData.techniqueUnlockNotificationQueue.Count;
        }
    }

    /// <summary>
    /// Clears the guard flag as well, so Update can schedule a fresh retry later.
    /// </summary>
    public void CancelShowUnlockNotificationDelayed()
    {
        if (tryShowCoroutineStarted)
        {
            tryShowCoroutineStarted = false;
            StopCoroutine("TryShowUnlockNotificationCoroutine");
        }
    }

    private IEnumerator TryShowUnlockNotificationCoroutine()
    {
        // This first step runs straight away inside StartCoroutine, so the guard is already set
        // when the caller returns.
        tryShowCoroutineStarted = true;
        yield return new WaitForSeconds(enableDelay);
        // Cleared before the attempt, so a failed attempt can be retried by a later Update.
        tryShowCoroutineStarted = false;
        TryShowUnlockNotification();
    }

    /// <summary>
    /// Merges every queued unlock into one dialog instead of one dialog per unlock. Nothing happens
    /// while the dialog is visible, so entries keep waiting until OnHide or Update calls this
    /// again.
    /// </summary>
    private void TryShowUnlockNotification()
    {
        if (!visible && BsSceneController.InstanceExists && BsGUIManager.Instance.CanShowNotificationDialogs)
        {
            // Upgrades are added first, then techniques, then items. That order decides which
            // entries take the first display slots.
            UnlocksToDisplay.Clear();

            while (0 < serializableData.upgradeUnlockNotificationQueue.Count)
            {
                Upgrade upgrade = serializableData.upgradeUnlockNotificationQueue[0];
                // Each entry is removed before the lookup. If no store item manager exists, the
                // entry is dropped rather than kept for later.
                serializableData.upgradeUnlockNotificationQueue.RemoveAt(0);

                if (BsStoreItemManager.InstanceExists)
                {
                    StoreItemInfo itemInfo = BsStoreItemManager.UpgradeItemsDictionary[upgrade];
                    UnlocksToDisplay.Add(itemInfo);
                }
            }

            while (0 < serializableData.techniqueUnlockNotificationQueue.Count)
            {
                BsTechniques technique = serializableData.techniqueUnlockNotificationQueue[0];
                serializableData.techniqueUnlockNotificationQueue.RemoveAt(0);

                if (BsStoreItemManager.InstanceExists)
                {
                    StoreItemInfo itemInfo = BsStoreItemManager.TechItemsDictionary[technique];
                    UnlocksToDisplay.Add(itemInfo);
                }
            }

            while (0 < serializableData.itemUnlockNotificationQueue.Count)
            {
                InventoryItem.InventoryItemType item = serializableData.itemUnlockNotificationQueue[0];
                serializableData.itemUnlockNotificationQueue.RemoveAt(0);

                if (BsStoreItemManager.InstanceExists)
                {
                    StoreItemInfo itemInfo = BsStoreItemManager.InventoryItemsDictionary[item];
                    UnlocksToDisplay.Add(itemInfo);
                }
            }

            // An empty result means there is nothing to show, so the notification bar gets its
            // turn instead.
            if (0 < UnlocksToDisplay.Count)
            {
                ShowForUnlocks(UnlocksToDisplay);
            }
            else
            {
                if (NotificationBar.InstanceExists)
                {
                    NotificationBar.Instance.TryShowNotification();
                }
            }
        }
    }

    /// <summary>
    /// JsonFx writes the public list fields of SerializableData. The dialog's own layout and button
    /// state are not saved.
    /// </summary>
    public void SerializeToJsonWriter(JsonWriter writer)
    {
        writer.Write(serializableData);
    }

    public void DeserializeFromJsonReader(JsonReader reader)
    {
        serializableData = reader.Deserialize<SerializableData>();
    }

    #region Setup Functions
    /// <summary>
    /// Same as the titled overload with an empty title.
    /// </summary>
    public void Setup(string message, ButtonCombination buttons, Action yesDelegate, Action noDelegate, Texture2D tex = null, string yesText = null, string noText = null)
    {
        Setup(string.Empty, message, buttons, yesDelegate, noDelegate, tex, yesText, noText);
    }

    /// <summary>
    /// Fills the plain message layout, hides the unlock slots, then picks the background size and
    /// starts the show animation. The caller must already have made the dialog visible, as both
    /// Show overloads do.
    /// </summary>
    public void Setup(string title, string message, ButtonCombination buttons, Action yesDelegate, Action noDelegate, Texture2D tex = null, string yesText = null, string noText = null)
    {
        // Set when the message wraps past two lines or an image is given. For example, a
        // three-line message without a texture still gets the large background.
        bool hasImageOrLargeBackgroundNeeded = false;

        if (null != Controls)
        {
            Controls.SetActiveRecursively(true);
        }

        if (null != AlignedTextControls)
        {
            AlignedTextControls.SetActiveRecursively(false);
        }

        if (null != MessageTitle)
        {
            MessageTitle.Text = title;
        }

        if (null != MessageLabel)
        {
            // A null message skips localization and is assigned unchanged. Any other message is
            // looked up, then shown in upper case.
            if (null != message)
            {
                message = SyberioLocalizationManager.SLocalizeString(message).ToUpper();
            }

            MessageLabel.Text = message;

            // The line count is read after the text is assigned, so it reflects the localized,
            // upper-cased string.
            if (MessageLabel.GetDisplayLineCount() > 2)
            {
                hasImageOrLargeBackgroundNeeded = true;
            }
        }

        if (null != Icon)
        {
            if (null != tex)
            {
                Icon.Hide(false);
                // Full UVs show the whole texture. OnDisable clears the texture again when the
                // dialog is disabled.
                Icon.renderer.sharedMaterial.mainTexture = tex;
                Icon.SetUVs(new Rect(0, 0, 1, 1));
                hasImageOrLargeBackgroundNeeded = true;
            }
            else
            {
                Icon.Hide(true);
            }
        }

        if (null != UnlockRoot)
        {
            UnlockRoot.SetActiveRecursively(false);
        }

        SetupButtonsAndBackground(buttons, yesDelegate, noDelegate, yesText, noText, hasImageOrLargeBackgroundNeeded);
        playShowAnim(hasImageOrLargeBackgroundNeeded);
    }

    /// <summary>
    /// Shared by every show path. It turns on the input blocker, picks the background, places and
    /// labels the buttons for the combination, and stores the two actions. Both buttons are
    /// deactivated here; playShowAnimI reactivates the ones flagged to show.
    /// </summary>
    private void SetupButtonsAndBackground(ButtonCombination buttons, Action yesDelegate, Action noDelegate, string yesText, string noText, bool showLargeBackground)
    {
        if (null != InputBlocker)
        {
            InputBlocker.SetActiveRecursively(true);
        }

        if (null != SmallBackground)
        {
            SmallBackground.SetActiveRecursively(!showLargeBackground);
        }

        if (null != LargeBackground)
        {
            LargeBackground.SetActiveRecursively(showLargeBackground);
        }

        // Large layouts place the message higher (y 0.27) than small ones (y 0.08). ShowForUnlocks
        // moves it again to 0.49 afterwards.
        if (showLargeBackground)
        {
            MessageLabel.transform.localPosition = new Vector3(0f, 0.27f, -0.25f);
        }
        else
        {
            MessageLabel.transform.localPosition = new Vector3(0f, 0.08f, -0.25f);
        }

        if (null != YesButton)
        {
            YesButton.gameObject.SetActiveRecursively(false);

            showYesButton = true;

            // Ok and Yes put the yes button alone at CenterButtonPos. OkCancel and YesNo restore
            // its layout position. Cancel and None hide it. For example, OkCancel with no yesText
            // gives a yes button at yesButtonPos labelled with the localized OK key.
            switch (buttons)
            {
                case ButtonCombination.Ok:
                    {
                        YesButton.transform.localPosition = CenterButtonPos.localPosition;

                        if (string.IsNullOrEmpty(yesText))
                        {
                            yesText = "#BUTTON_OK#";
                        }

                        break;
                    }

                case ButtonCombination.OkCancel:
                    {
                        YesButton.transform.localPosition = yesButtonPos;

                        if (string.IsNullOrEmpty(yesText))
                        {
                            yesText = "#BUTTON_OK#";
                        }

                        break;
                    }

                case ButtonCombination.Yes:
                    {
                        YesButton.transform.localPosition = CenterButtonPos.localPosition;

                        if (string.IsNullOrEmpty(yesText))
                        {
                            yesText = "#BUTTON_YES#";
                        }

                        break;
                    }

                case ButtonCombination.YesNo:
                    {
                        YesButton.transform.localPosition = yesButtonPos;

                        if (string.IsNullOrEmpty(yesText))
                        {
                            yesText = "#BUTTON_YES#";
                        }

                        break;
                    }

                case ButtonCombination.Cancel:
                default:
                    {
                        showYesButton = false;
                        break;
                    }
            }

            // Labels are localized and upper-cased only for a shown button, so a hidden button
            // keeps whatever text it last had.
            if (showYesButton && !string.IsNullOrEmpty(yesText))
            {
                YesButton.Text = SyberioLocalizationManager.SLocalizeString(yesText).ToUpper();
            }
        }

        if (null != NoButton)
        {
            NoButton.gameObject.SetActiveRecursively(false);

            showNoButton = true;

            // Cancel centres the no button alone. OkCancel and YesNo restore its layout position.
            // Yes, Ok and None fall to the default case and hide it.
            switch (buttons)
            {
                case ButtonCombination.Cancel:
                    {
                        NoButton.transform.localPosition = CenterButtonPos.localPosition;

                        if (string.IsNullOrEmpty(noText))
                        {
                            noText = "#BUTTON_CANCEL#";
                        }

                        break;
                    }

                case ButtonCombination.OkCancel:
                    {
                        NoButton.transform.localPosition = noButtonPos;

                        if (string.IsNullOrEmpty(noText))
                        {
                            noText = "#BUTTON_CANCEL#";
                        }

                        break;
                    }

                case ButtonCombination.YesNo:
                    {
                        NoButton.transform.localPosition = noButtonPos;

                        if (string.IsNullOrEmpty(noText))
                        {
                            noText = "#BUTTON_NO#";
                        }

                        break;
                    }

                case ButtonCombination.Yes:
                default:
                    {
                        showNoButton = false;
                        break;
                    }
            }

            if (showNoButton && !string.IsNullOrEmpty(noText))
            {
                NoButton.Text = SyberioLocalizationManager.SLocalizeString(noText).ToUpper();
            }
        }

        // Stored last, after the layout, so they replace any actions left over from an earlier
        // dialog that never fired.
        this.yesDelegate = yesDelegate;
        this.noDelegate = noDelegate;
    }

    /// <summary>
    /// Show the dialog
    /// </summary>
    /// <param name="title">The message's title</param>
    /// <param name="message">Which message should be shown</param>
    /// <param name="buttons">Which combinations of buttons to use</param>
    /// <param name="yesDelegate">The delegate to call when the user selects an option that would be considered a "yes" selection</param>
    /// <param name="noDelegate">The delegate to call when the user selects an option that would be considered a "no" selection</param>
    /// <param name="tex">The texture to use as the small arena art next to the dialog box</param>
    /// <param name="yesText">The text to appear over the "yes" selection box</param>
    /// <param name="noText">The text to appear over the "no" selection box</param>
    public void Show(string title, string message, ButtonCombination buttons, Action yesDelegate = null, Action noDelegate = null, bool hideExistingUI = true, Texture2D tex = null, string yesText = null, string noText = null)
    {
        // Recorded before showing, so that HideOnDelay later picks the matching hide path.
        hidExistingUI = hideExistingUI;

        // By default the GUI manager shows the dialog, which is the path that also lets it hide
        // other UI. Passing false only makes this component visible.
        if (hideExistingUI)
        {
            BsGUIManager.Instance.ShowGUI(this, true);
        }
        else
        {
            Show();
        }

        // Setup runs after the dialog is made visible, so the layout and show animation apply to a
        // visible dialog.
        Setup(title, message, buttons, yesDelegate, noDelegate, tex, yesText, noText);
    }

    /// <summary>
    /// Show the dialog
    /// </summary>
    /// <param name="message">Which message should be shown</param>
    /// <param name="buttons">Which combinations of buttons to use</param>
    /// <param name="yesDelegate">The delegate to call when the user selects an option that would be considered a "yes" selection</param>
    /// <param name="noDelegate">The delegate to call when the user selects an option that would be considered a "no" selection</param>
    /// <param name="tex">The texture to use as the small arena art next to the dialog box</param>
    /// <param name="yesText">The text to appear over the "yes" selection box</param>
    /// <param name="noText">The text to appear over the "no" selection box</param>
    public void Show(string message, ButtonCombination buttons, Action yesDelegate = null, Action noDelegate = null, bool hideExistingUI = true, Texture2D tex = null, string yesText = null, string noText = null)
    {
        hidExistingUI = hideExistingUI;

        if (hideExistingUI)
        {
            BsGUIManager.Instance.ShowGUI(this, true);
        }
        else
        {
            Show();
        }

        // Goes through the untitled Setup overload, so the title text becomes empty.
        Setup(message, buttons, yesDelegate, noDelegate, tex, yesText, noText);
    }

    /// <summary>
    /// Purchase confirmation layout. The title and message labels are switched off, the two aligned
    /// text blocks show the item name on the left and the player's gold plus the item cost on the
    /// right, and the large background is always used.
    /// </summary>
    public void ShowForItemPurchase(StoreItemInfo itemInfo, ButtonCombination buttons, Action yesDelegate, Action noDelegate, bool hideExistingUI = true)
    {
        hidExistingUI = hideExistingUI;

        if (hideExistingUI)
        {
            BsGUIManager.Instance.ShowGUI(this, true);
        }
        else
        {
            Show();
        }

        if (null != Controls)
        {
            Controls.SetActiveRecursively(true);
        }

        if (null != AlignedTextControls)
        {
            AlignedTextControls.SetActiveRecursively(true);
        }

        if (null != MessageTitle)
        {
            MessageTitle.gameObject.SetActiveRecursively(false);
        }

        if (null != MessageLabel)
        {
            MessageLabel.gameObject.SetActiveRecursively(false);
        }

        if (null != Icon)
        {
            // The icon is shown only when the item has a UI texture, and the whole texture is
            // mapped onto it.
            if (null != itemInfo.UITexture)
            {
                Icon.Hide(false);
                Icon.renderer.sharedMaterial.mainTexture = itemInfo.UITexture;
                Icon.SetUVs(new Rect(0, 0, 1, 1));
            }
            else
            {
                Icon.Hide(true);
            }
        }

        if (null != LeftAlignedText)
        {
            LeftAlignedText.Text = string.Format("#TUT_SPLASH_ARENA_HELP_7#\n{0}", itemInfo.ColouredName);
        }

        // The right-hand text is left unchanged when player stats don't exist.
        if (null != RightAlignedText && BSPlayerStats.InstanceExists)
        {
            RightAlignedText.Text = string.Format("{0}\n{1}", BSUtil.FormatGoldValue(BSPlayerStats.Instance.Gold), itemInfo.GetDisplayableCost());
        }

        string yesText = "#MESSAGE_BOX_BUYUSE#";

        // The default label offers buy-and-use. Inventory items that report they cannot be used
        // get a plain buy label instead.
        if (itemInfo is StoreItemInfoInv && !(itemInfo as StoreItemInfoInv).CanBeUsed())
        {
            yesText = "#BUTTON_BUY#";
        }

        if (null != UnlockRoot)
        {
            UnlockRoot.SetActiveRecursively(false);
        }

        // No no-button text is passed, so combinations with a no button fall back to the localized
        // cancel key.
        SetupButtonsAndBackground(buttons, yesDelegate, noDelegate, yesText, null, true);
        playShowAnim(true);
    }

    /// <summary>
    /// Builds the unlock showcase. It always shows without hiding other UI and uses a single OK
    /// button whose action only logs analytics. Tapping a displayed unlock instead closes the
    /// dialog and opens the store at that entry. The given list is extended in place.
    /// </summary>
    public void ShowForUnlocks(List<StoreItemInfo> itemInfo)
    {
        if (SyberioAnalyticsManager.InstanceExists)
        {
            // Logs two events for every entry, so a batch of three sends six events.
            for (int m = 0; m < itemInfo.Count; m++)
            {
                BSAnalyticsAgent.Instance.LogEvent("Show unlock dialog", "UI", "Store", "Unlock Dialog");
                BSAnalyticsAgent.Instance.LogEvent("Show Unlock " + itemInfo[m].Name, "UI", "Show");
            }
        }

        hidExistingUI = false;
        Show();

        if (null != Controls)
        {
            Controls.SetActiveRecursively(true);
        }

        if (null != AlignedTextControls)
        {
            AlignedTextControls.SetActiveRecursively(false);
        }

        if (null != MessageTitle)
        {
            MessageTitle.gameObject.SetActiveRecursively(true);
            MessageTitle.Text = "#MESSAGE_UNLOCK_TITEL#";
        }

        if (null != MessageLabel)
        {
            MessageLabel.gameObject.SetActiveRecursively(true);
            MessageLabel.Text = "#MESSAGE_UNLOCK_SOME#";
            // With more than three entries only three slots are spread out, and the message names
            // the rest. For example, 5 entries give a count of 2 in the localized text.
            if (3 < itemInfo.Count)
            {
                MessageLabel.Text = string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_UNLOCK_MORE#"), itemInfo.Count - 3);
            }
        }

        // Fills small batches up to three with challenge report entries that are not yet unlocked,
        // in report order, so the showcase shows what is still to come. These are appended to the
        // caller's list.
        if (itemInfo.Count < 3)
        {
            BSPlayerStats.Instance.CombinedMetrics.PopulateChallengeReport();
            List<BsCombinedPlayerMetric.ChallengeReportEntry> challengeReport = BSPlayerStats.Instance.CombinedMetrics.ChallengeReportList;

            // Add items that haven't been unlocked yet until we reach 3 to display
            for (int i = 0; i < challengeReport.Count && itemInfo.Count < 3; ++i)
            {
                BsCombinedPlayerMetric.ChallengeReportEntry challengeReportEntry = challengeReport[i];
                if (null != challengeReportEntry && !challengeReportEntry.Unlocked)
                {
                    itemInfo.Add(challengeReportEntry.StoreItem);
                }
            }
        }

        Icon.Hide(true);

        if (null != UnlockRoot)
        {
            UnlockRoot.SetActiveRecursively(true);

            if (Unlocks != null)
            {
                float pos = 0f;
                float spacing = 0f;

                // Sets the x positions for the filled slots. Two entries sit at -0.2 and 0.2, and
                // three at -0.35, 0 and 0.35. A single entry keeps pos and spacing at 0, so it
                // sits at x 0.
                switch (Mathf.Min(itemInfo.Count, 3))
                {
                    case 2:
                        pos = -0.2f;
                        spacing = 0.4f;
                        break;
                    case 3:
                        pos = -0.35f;
                        spacing = 0.35f;
                        break;
                }

                // Any slot past the third still gets the 0.35 step, but only when the list and the
                // Unlocks array both hold more than three entries.
                for (int i = 0; i < Unlocks.Length; i++)
                {
                    BsDisplayedUnlock unlock = Unlocks[i];

                    if (null != unlock)
                    {
                        if (i < itemInfo.Count)
                        {
                            unlock.Hide(false);
                            unlock.ItemInfo = itemInfo[i];
                            // Tapping a slot routes to OnUnlockClick, which closes the dialog and
                            // opens the store at that entry.
                            unlock.clickDelegate = OnUnlockClick;
                            Vector3 pos2 = unlock.transform.localPosition;
                            pos2.x = pos;
                            unlock.transform.localPosition = pos2;
                            pos += spacing;
                        }
                        else
                        {
                            unlock.gameObject.SetActiveRecursively(false);
                        }
                    }
                }
            }
        }

        // The OK action only logs that the player moved on without opening the store.
        SetupButtonsAndBackground(ButtonCombination.Ok, UnlockNoButtonDelegate, null, "#BUTTON_OK#", null, true);

        if (null != MessageLabel)
        {
            // Runs after SetupButtonsAndBackground, which would otherwise leave the label at the
            // large-layout height of 0.27.
            Vector3 tempPos = MessageLabel.transform.localPosition;
            MessageLabel.transform.localPosition = new Vector3(tempPos.x, 0.49f, tempPos.z);
        }

        // Asks for the inventory to be closed so the showcase is not drawn alongside it.
        playShowAnim(true, true);
    }

    /// <summary>
    /// Queues the unlock and tries to show it at once. If the dialog is busy, the entry waits for
    /// OnHide or Update.
    /// </summary>
    public void ShowForItemUnlocked(InventoryItem.InventoryItemType item)
    {
        serializableData.itemUnlockNotificationQueue.Add(item);
        TryShowUnlockNotification();
    }

    public void ShowForTechniqueUnlocked(BsTechniques technique)
    {
        serializableData.techniqueUnlockNotificationQueue.Add(technique);
        TryShowUnlockNotification();
    }

    public void ShowForUpgradeUnlocked(Upgrade upgrade)
    {
        serializableData.upgradeUnlockNotificationQueue.Add(upgrade);
        TryShowUnlockNotification();
    }

    /// <summary>
    /// Tells the player they lack gold or spirit stones and offers to buy more. The yes action
    /// chains the currency store after the caller's action, and the dialog is shown without hiding
    /// other UI.
    /// </summary>
    public void ShowNotEnoughCurrencyDialog(BsPauseMenu.BuyCurrencyReturnLocation buyCurrencyReturnLocation, Action yesDelegate = null, Action noDelegate = null)
    {
        this.buyCurrencyReturnLocation = buyCurrencyReturnLocation;

        // Falls back to the item's coloured name when the caller gave no purchase name.
        if (string.IsNullOrEmpty(buyCurrencyReturnLocation.PurchaseName))
        {
            buyCurrencyReturnLocation.PurchaseName = buyCurrencyReturnLocation.Item.ColouredName;
        }

        // Delegate combination keeps the caller's action, which runs first, and adds the store
        // step after it. A null caller action leaves just the store step.
        yesDelegate += PurchaseCurrencyYesDelegate;

        if (buyCurrencyReturnLocation.Currency == BsIAP.Gold)
        {
            string heading = "#MESSAGE_NOT_ENOUGH_GOLD_HEADING#";
            // The template is localized first and then filled with the purchase name, the required
            // amount and the player's current amount. The result is passed through localization
            // again.
            string body = string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_NOT_ENOUGH_GOLD_BODY#"),
                                        buyCurrencyReturnLocation.PurchaseName,
                                        BSUtil.FormatGoldValue(buyCurrencyReturnLocation.MinAmount),
                                        BSUtil.FormatGoldValue(BSPlayerStats.Instance.Gold));

            body = SyberioLocalizationManager.SLocalizeString(body);

            // OkCancel with a custom yes label, so the no button falls back to the localized
            // cancel key.
            Show(heading, body, ButtonCombination.OkCancel, yesDelegate, noDelegate, false, null, "#MESSAGE_BUTTON_GET_GOLD#", null);
        }
        else
        {
            string heading = "#MESSAGE_NOT_ENOUGH_STONE_HEADING#";
            string body = string.Format(SyberioLocalizationManager.SLocalizeString("#MESSAGE_NOT_ENOUGH_STONE_BODY#"),
                                        buyCurrencyReturnLocation.PurchaseName,
                                        BSUtil.FormatSpiritStoneValue(buyCurrencyReturnLocation.MinAmount),
                                        BSUtil.FormatSpiritStoneValue(BSPlayerStats.Instance.SpiritStones));

            body = SyberioLocalizationManager.SLocalizeString(body);

            Show(heading, body, ButtonCombination.OkCancel, yesDelegate, noDelegate, false, null, "#MESSAGE_BUTTON_GET_STONES#", null);
        }
    }

    /// <summary>
    /// Runs after the dialog has hidden, as the last part of the yes action. Opens the gold bundle
    /// page with the saved return location. If gold bundles can't be bought, it opens a second,
    /// OK-only dialog.
    /// </summary>
    public void PurchaseCurrencyYesDelegate()
    {
        if (BsStoreItemManager.CanBuyGoldBundles)
        {
            BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.GoldBundles, null, buyCurrencyReturnLocation);
        }
        else if (InstanceExists)
        {
            Instance.Show("#MESSAGE_NOT_SUPPORT_STORE#", ButtonCombination.Ok, null, null, false);
        }
    }

    #endregion

    #region Event Functions
    private void UnlockNoButtonDelegate()
    {
        if (SyberioAnalyticsManager.InstanceExists)
        {
            BSAnalyticsAgent.Instance.LogEvent("Continue without looking", "UI", "Store", "Unlock Dialog");
        }
    }

    /// <summary>
    /// Reacts only to taps, and only while UI input is not blocked. The button punch runs, the hide
    /// tweens start after a frame plus 0.2 s of real time, and at 0.5 s HideOnDelay closes the
    /// dialog and runs the stored yes action.
    /// </summary>
    private void YesButtonDelegate(ref POINTER_INFO ptr)
    {
        if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt && false == UIManager.instance.blockInput)
        {
            playButtonSelectAnim(YesButton.gameObject);
            StartCoroutine(OneFrameInputDisable());
            StartCoroutine(playHideAnim(0.2f));
            StartCoroutine(HideOnDelay(0.5f, yesDelegate));
        }
    }

    /// <summary>
    /// Same sequence as the yes button, ending with the stored no action.
    /// </summary>
    private void NoButtonDelegate(ref POINTER_INFO ptr)
    {
        if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt && false == UIManager.instance.blockInput)
        {
            playButtonSelectAnim(NoButton.gameObject);
            StartCoroutine(OneFrameInputDisable());
            StartCoroutine(playHideAnim(0.2f));
            StartCoroutine(HideOnDelay(0.5f, noDelegate));
        }
    }
    #endregion

    #region Helper Functioons
    /// <summary>
    /// Picks the background chosen by the layout as the animated container, starts it at 75% scale
    /// and launches the entrance tweens. It also saves and disables the player's input and stops
    /// the player moving. The tweens run only when the container and both buttons are assigned.
    /// </summary>
    private void playShowAnim(bool largeVersion, bool ensureInventoryIsClosed = false)
    {
        if (largeVersion)
        {
            Container = LargeBackground;
        }
        else
        {
            Container = SmallBackground;
        }

        if (null != Container && null != YesButton && null != NoButton)
        {
            Container.active = true;
            Container.transform.localScale = new Vector3(.75f, .75f, .75f);
            gameObject.active = true;
            StartCoroutine(playShowAnimI());
        }

        if (ensureInventoryIsClosed && BsInventory.InstanceExists)
        {
            BsInventory.Instance.Hide(false);
        }

        if (PlayerController.InstanceExists)
        {
            PlayerController player = PlayerController.Instance;
            // The saved value is what HideOnDelay restores, so any change made to the player's
            // input while the dialog is open is overwritten on close.
            wasInputEnabled = player.InputEnabled;
            player.InputEnabled = false;
            player.StopMoving();
        }
    }

    /// <summary>
    /// Stopping both named tweens first keeps a hide animation that is still running from fighting
    /// the entrance. UI input is locked only across the single frame this coroutine waits.
    /// </summary>
    private IEnumerator playShowAnimI()
    {
        UIManager.instance.LockInput();
        iTween.StopByName("MESSAGE_BOX_HIDE_ANIM");
        iTween.StopByName("MESSAGE_BOX_SHOW_ANIM");
        yield return null;

        if (null != Container)
        {
            Container.active = true;
            // The container grows from 0.75 to full scale in 0.3 s. ignoretimescale keeps the
            // tweens running while the game is paused.
            iTween.ScaleTo(Container, iTween.Hash("name", "MESSAGE_BOX_SHOW_ANIM", "scale", Vector3.one, "time", .3f, "ignoretimescale", true, "easetype", "easeOutExpo"));
            iTween.FadeTo(Container, iTween.Hash("name", "MESSAGE_BOX_SHOW_ANIM", "alpha", 1.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != Controls)
        {
            Controls.active = true;
            iTween.FadeTo(Controls, iTween.Hash("name", "MESSAGE_BOX_SHOW_ANIM", "alpha", 1.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != UnlockRoot)
        {
            UnlockRoot.active = true;
            iTween.FadeTo(UnlockRoot, iTween.Hash("name", "MESSAGE_BOX_SHOW_ANIM", "alpha", 1.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != InputBlocker)
        {
            InputBlocker.active = true;
            // The blocker fades only to 60% opacity, so the scene behind stays faintly visible.
            iTween.FadeTo(InputBlocker, iTween.Hash("name", "MESSAGE_BOX_SHOW_ANIM", "alpha", 0.6f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        gameObject.active = true;

        if (showYesButton && null != YesButton)
        {
            YesButton.gameObject.SetActiveRecursively(true);
            Vector3 pos = YesButton.gameObject.transform.localPosition;
            // Each shown button starts 5 units off its target, to the left for yes and to the
            // right for no, and slides back to the position it was given by
            // SetupButtonsAndBackground.
            YesButton.gameObject.transform.localPosition = new Vector3(pos.x - 5.0f, pos.y, pos.z);
            iTween.MoveTo(YesButton.gameObject, iTween.Hash("x", pos.x, "easetype", "easeOutExpo", "ignoretimescale", true, "islocal", true, "time", 0.3f));
        }

        if (showNoButton && null != NoButton)
        {
            NoButton.gameObject.SetActiveRecursively(true);
            Vector3 pos = NoButton.gameObject.transform.localPosition;
            NoButton.gameObject.transform.localPosition = new Vector3(pos.x + 5.0f, pos.y, pos.z);
            iTween.MoveTo(NoButton.gameObject, iTween.Hash("x", pos.x, "easetype", "easeOutExpo", "ignoretimescale", true, "islocal", true, "time", 0.3f));
        }

        UIManager.instance.UnlockInput();
    }

    /// <summary>
    /// Reverses the entrance after a real-time delay of t: the container shrinks back to 0.75 and
    /// every section fades out over 0.25 s. With t of 0.2 plus one frame, the fade ends just before
    /// the 0.5 s HideOnDelay.
    /// </summary>
    private IEnumerator playHideAnim(float t)
    {
        iTween.StopByName("MESSAGE_BOX_HIDE_ANIM");
        iTween.StopByName("MESSAGE_BOX_SHOW_ANIM");
        yield return null;

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(t));

        if (null != Container)
        {
            Container.active = true;
            iTween.ScaleTo(Container, iTween.Hash("name", "MESSAGE_BOX_HIDE_ANIM", "scale", new Vector3(.75f, .75f, .75f), "time", .25f, "ignoretimescale", true, "easetype", "easeOutExpo"));
            iTween.FadeTo(Container, iTween.Hash("name", "MESSAGE_BOX_HIDE_ANIM", "alpha", 0.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != Controls)
        {
            Controls.active = true;
            iTween.FadeTo(Controls, iTween.Hash("name", "MESSAGE_BOX_HIDE_ANIM", "alpha", 0.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != UnlockRoot)
        {
            UnlockRoot.active = true;
            iTween.FadeTo(UnlockRoot, iTween.Hash("name", "MESSAGE_BOX_HIDE_ANIM", "alpha", 0.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }

        if (null != InputBlocker)
        {
            InputBlocker.active = true;
            iTween.FadeTo(InputBlocker, iTween.Hash("name", "MESSAGE_BOX_HIDE_ANIM", "alpha", 0.0f, "time", 0.25f, "ignoretimescale", true, "easetype", "linear", "includechildren", true));
        }
    }

    public void ForceHide()
    {
        if (IsVisible)
        {
            // Coroutines need an active object, so the object is activated before the hide tweens
            // start.
            gameObject.active = true;
            StartCoroutine(playHideAnim(0.2f));
            // Uses the same delay as the button paths, so the dialog hides only after the fade
            // finishes. No callback runs.
            StartCoroutine(HideOnDelay(0.5f, null));
        }
    }

    private void playButtonSelectAnim(GameObject button)
    {
        if (null != button)
        {
            iTween.PunchRotation(button, iTween.Hash("z", 10f, "time", 0.2f, "ignoretimescale", true));
        }
    }

    /// <summary>
    /// The final step of every close path. UI input is locked for the real-time wait t. Then the
    /// player's input is restored, the dialog is hidden the same way it was shown, and the
    /// container is reset to full scale so the next entrance starts from a known size.
    /// </summary>
    public IEnumerator HideOnDelay(float t, Action onHideDelegate)
    {
        UIManager.instance.LockInput();

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(t));

        UIManager.instance.UnlockInput();

        if (PlayerController.InstanceExists)
        {
            PlayerController player = PlayerController.Instance;
            player.InputEnabled = wasInputEnabled;
        }

        if (hidExistingUI)
        {
            BsGUIManager.Instance.HideGUI(this, true);
        }
        else
        {
            Hide();
        }

        Container.transform.localScale = new Vector3(1f, 1f, 1f);

        // The action runs after the hide, so it may open this dialog again, as
        // PurchaseCurrencyYesDelegate does.
        if (null != onHideDelegate)
        {
            onHideDelegate();
        }
    }

    /// <summary>
    /// Closes the dialog with the same timing as a button tap, then opens the store at the tapped
    /// entry.
    /// </summary>
    public void OnUnlockClick(BsDisplayedUnlock unlock)
    {
        if (unlock.Button != null)
        {
            playButtonSelectAnim(unlock.Button.gameObject);
        }

        StartCoroutine(OneFrameInputDisable());
        StartCoroutine(playHideAnim(0.2f));
        StartCoroutine(HideOnDelay(0.5f, OpenStoreAtUnlock));

        // Assigned after the coroutines start, but HideOnDelay waits before calling
        // OpenStoreAtUnlock, so the value is in place by then.
        itemInfoToOpenStoreAt = unlock.ItemInfo;
    }

    /// <summary>
    /// Opens the pause menu store page that matches the concrete type of the saved entry: items,
    /// techniques or upgrades. Any other type opens nothing. The saved entry is not cleared
    /// afterwards.
    /// </summary>
    public void OpenStoreAtUnlock()
    {
        if (itemInfoToOpenStoreAt != null)
        {
            if (SyberioAnalyticsManager.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("Enter store from dialog", "UI", "Store", "Unlock Dialog", new string[,] { { "Item", itemInfoToOpenStoreAt.Name } });
            }

            if (itemInfoToOpenStoreAt is StoreItemInfoInv)
            {
                if (SyberioAnalyticsManager.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Item Store", "UI", "Show", "Unlock Item", new string[,] { { "Item", itemInfoToOpenStoreAt.Name } });
                }

                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Items, itemInfoToOpenStoreAt);
            }
            else if (itemInfoToOpenStoreAt is StoreItemInfoTech)
            {
                if (SyberioAnalyticsManager.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Tech Store", "UI", "Show", "Unlock Tech", new string[,] { { "Tech", itemInfoToOpenStoreAt.Name } });
                }

                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Techniques, itemInfoToOpenStoreAt);
            }
            else if (itemInfoToOpenStoreAt is StoreItemInfoUpgrade)
            {
                if (SyberioAnalyticsManager.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show Upgrade Store", "UI", "Show", "Unlock Upgrade", new string[,] { { "Upgrade", itemInfoToOpenStoreAt.Name } });
                }

                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Upgrades, itemInfoToOpenStoreAt);
            }
        }
    }

    /// <summary>
    /// Blocks UI input for exactly one frame, so the same tap cannot also reach controls behind the
    /// closing dialog.
    /// </summary>
    private IEnumerator OneFrameInputDisable()
    {
        UIManager.instance.LockInput();
        yield return null;
        UIManager.instance.UnlockInput();
    }
    #endregion

    #region BsGUIManager.UIStateModifier Members
    /// <summary>
    /// Keeps the GUI manager from showing the notification bar while this dialog is on screen.
    /// </summary>
    public bool CanShowNotificationBar
    {
        get
        {
            return !IsVisible;
        }
    }

    /// <summary>
    /// Always true, so this dialog never blocks notification dialogs, including its own unlock
    /// batches.
    /// </summary>
    public bool CanShowNotificationDialogs
    {
        get
        {
            return true;
        }
    }

    public bool IsAddedToGuiManager { get; set; }
    #endregion

    #region BsMessageDialog Instance
    /// <summary>
    /// Stores the singleton in the shared explicit singleton holder. Awake sets it and OnDestroy
    /// clears it to null.
    /// </summary>
    public static BsMessageDialog Instance
    {
        get
        {
            return SyberioExplicitSingletonComponent<BsMessageDialog>.Instance;
        }

        set
        {
            SyberioExplicitSingletonComponent<BsMessageDialog>.Instance = value;
        }
    }

    public static bool InstanceExists
    {
        get
        {
            return SyberioExplicitSingletonComponent<BsMessageDialog>.InstanceExists;
        }
    }
    #endregion
}
