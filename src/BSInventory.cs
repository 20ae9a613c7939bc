/*
 * Shows a horizontal tray of usable items or techniques that the player taps to use, buy or open
 * in the store. SetState is the single entry point for switching between the Hidden, Items and
 * Techniques states: opening fills the scroll list and then pauses or slows the game and disables
 * player input, and hiding restores both. Tapping an entry either uses it, asks to buy it through
 * a message dialog, or opens the pause-menu store, depending on its count and buyFromTray. The
 * dialog callbacks resume the game, and NoDialogDelegate reopens the tray on the page it was
 * showing. Awake and OnDestroy register and clear the shared singleton.
 */
using UnityEngine;
using System.Collections.Generic;

public class BsInventory : BsGUI
{
    /// <summary>
    /// The one list that both the item page and the technique page are built into; each
    /// repopulation clears it first.
    /// </summary>
    public UIScrollList HorizontalItemList;
    /// <summary>
    /// Instantiated once per list entry; each copy gets its StoreItemInfo assigned in
    /// AddItemToList.
    /// </summary>
    public BsUIInventoryItem ItemPrefab, TechPrefab;
	/// <summary>
	/// Optional; a copy is placed between entries the player owns and zero-count entries, and only
	/// when both groups are non-empty.
	/// </summary>
	public UIListItemContainer Separator;

    public UIPanel HorizontalListPanel;
    public UIButton3D FullscreenButton;
	
	public bool showItemNames = true;
    public bool isReturningToGame = false; /// Do we want to automatically unpause after pressing back?
	/// <summary>
	/// Takes precedence over slowGame: when both are set, opening the tray pauses instead of
	/// slowing down.
	/// </summary>
	public bool pauseGame = true;
	/// <summary>
	/// In combat the tray sets slow motion to 0.05 instead of pausing; outside combat it still
	/// pauses.
	/// </summary>
	public bool slowGame = false;

    public AudioSource itemClickSound;

    /// <summary>
    /// Decides what tapping a zero-count entry does: true shows a buy dialog in place, false opens
    /// the pause-menu store page.
    /// </summary>
    public bool buyFromTray = false;
    /// <summary>
    /// When true, items failing CanBeUsed(true) are left out of the item page entirely.
    /// </summary>
    public bool hideUnusableItems = true;
    /// <summary>
    /// Only has an effect on unusable items that are still shown, that is when hideUnusableItems is
    /// false.
    /// </summary>
    public bool fadeUnusableItems = false;
    public float unusableItemsFadeAlpha = .25f;
	
	/// <summary>
	/// Hidden is the only closed state; IsOpen and Update both read this.
	/// </summary>
	private State currentState = State.Hidden;
	/// <summary>
	/// Captured by SetStateOpen when the tray opens and written back to the player by SetStateHide.
	/// </summary>
	private bool wasPlayerInputEnabled = false;
    /// <summary>
    /// The item or technique waiting for the player to confirm a purchase; the Yes delegates read
    /// it, and OnHide and NoDialogDelegate reset it.
    /// </summary>
    private StoreItemInfo buyAndUseItem = null;

    /// <summary>
    /// Recorded only by SetState when switching to Hidden.
    /// </summary>
    private State stateBeforeHide = State.Hidden; // used to reset the state after returning from the 'buy more gold' dialog

    /// <summary>
    /// Set only when the player lacks gold; while it is non-null, NoDialogDelegate logs the
    /// gold-dialog decline instead of the item decline.
    /// </summary>
    private BsPauseMenu.BuyCurrencyReturnLocation buyCurrencyReturnLocation = null;       // This is the location to return to from the 'Get More Gold' store.

    /// <summary>
    /// Forwards to the shared singleton holder; Awake sets it and OnDestroy clears it.
    /// </summary>
    public static BsInventory Instance
    {
        get { return SyberioExplicitSingletonComponent<BsInventory>.Instance; }
        set { SyberioExplicitSingletonComponent<BsInventory>.Instance = value; }
    }

    public static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsInventory>.InstanceExists; } 
    }

    public bool IsOpen { get { return currentState != State.Hidden; } }

    public State CurrentState { get { return currentState; } }
	
	
	
	/// <summary>
	/// Unsubscribes from the HUD pause button and switches to Hidden, which undoes the pause or
	/// slow motion and restores player input before base hiding runs; the pending purchase fields
	/// are cleared last.
	/// </summary>
	protected override void OnHide()
	{
        if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
            SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick -= OnPauseBtnClick;

        if (null != FullscreenButton)
            FullscreenButton.gameObject.SetActiveRecursively(false);

        SetState(State.Hidden);
        base.OnHide();
		
		buyCurrencyReturnLocation = null;
        buyAndUseItem = null;
	}
	
	
	/// <summary>
	/// Subscribes to the HUD pause button so pressing it closes the tray; the matching unsubscribe
	/// in OnHide keeps one subscription per show and hide pair.
	/// </summary>
	protected override void OnShow()

	{
        if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
            SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick += OnPauseBtnClick;

        if (null != FullscreenButton)
            FullscreenButton.gameObject.SetActiveRecursively(true);

        base.OnShow();
	}

    public void Awake()
    {
        Instance = this;
    }

    public void OnDestroy()
    {
        Instance = null;
    }
	
	
    public override void Start()
    {
        base.Start();

        // Starts with the panel off-screen without its transition, so the first BringIn animates
        // from the closed position.
        HorizontalListPanel.DismissImmediate();

        if (null != FullscreenButton)
            FullscreenButton.AddInputDelegate(OnFullscreenButton);
    }
	
	
	
	/// <summary>
	/// Does work only when the tray is closed. SetState assigns currentState after calling this, so
	/// switching between Items and Techniques sees IsOpen as true and neither pauses again nor
	/// re-saves player input.
	/// </summary>
	private void SetStateOpen()
	{
        if (!IsOpen)
        {
            HorizontalListPanel.BringIn();
			
            if (pauseGame)
                SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true);
            else
			if (slowGame)
            {
                if (BsGame.Instance.CurrentStateController is BsCombatController)
                {
                    if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo)
                        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Set(0.05f);
                }
                else
                    SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true);                	 
            }

            if ( PlayerController.InstanceExists )
            {
                // Saved before disabling, so SetStateHide puts back whatever the player had rather
                // than forcing input on.
                wasPlayerInputEnabled = PlayerController.Instance.InputEnabled;
                PlayerController.Instance.InputEnabled = false; // save and restore this later

            }
        }
	}

    /// <summary>
    /// Opens the tray on the item page and, when item is given, selects and scrolls to it. If the
    /// tray is already on the item page, SetState does nothing, so the list is neither rebuilt nor
    /// scrolled.
    /// </summary>
    public void ShowItems(StoreItemInfo item = null)
    {
        if (!IsVisible)
            Show();
        SetState(State.Items, item);
    }


    /// <summary>
    /// Technique-page counterpart of ShowItems, with the same behaviour when the page is already
    /// showing.
    /// </summary>
    public void ShowTechniques(StoreItemInfo item = null)
    {
        if (!IsVisible)
            Show();
        
        SetState(State.Techniques, item);
    }

    /// <summary>
    /// Mirror of SetStateOpen; it runs while currentState still holds the open state, so IsOpen is
    /// true here, and it undoes the same pause, slow-motion and input changes.
    /// </summary>
    private void SetStateHide()
    {
        if (IsOpen)
        {
            HorizontalListPanel.Dismiss();
            
            if (pauseGame)
                SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false);
            else
				if (slowGame)
                {
                    if (BsGame.Instance.CurrentStateController is BsCombatController)
                    {
                        if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo)
                            SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Reset();
                    }
                    else
                         SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false);
                }

            if (PlayerController.InstanceExists)
                PlayerController.Instance.InputEnabled = wasPlayerInputEnabled;

        }
    }

	
	/// <summary>
	/// While open in combat with slowGame, the slow-motion value is set again every frame, so it
	/// stays at 0.05 for as long as the tray is open.
	/// </summary>
	private void Update()
	{
		if (currentState != State.Hidden)
        {
            if (slowGame && BsGame.Instance.CurrentStateController is BsCombatController)
            {
                if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo)
                    SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Set(0.05f);
            }
            
        }
	}
	
	
	
	/// <summary>
	/// Does nothing when the requested state is already current. The list is filled before
	/// SetStateOpen runs, and currentState is updated only after the switch, which SetStateOpen and
	/// SetStateHide rely on to see the previous state.
	/// </summary>
	private void SetState(State newState, StoreItemInfo item = null)
	{
        if (currentState != newState)
        {
            switch (newState)
            {
                case State.Hidden:
                    // Remembered so NoDialogDelegate can reopen the same page after a declined
                    // purchase.
                    stateBeforeHide = currentState;
                    SetStateHide();

                    if( pauseGame )
                        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false);
                                        
                    break;

                case State.Items:
                    PopulateItemList(HorizontalItemList, item);
                    SetStateOpen();
                    break;

                case State.Techniques:
                    PopulateTechniquesList(HorizontalItemList, item);
                    SetStateOpen();
                    break;

            }

            currentState = newState;
        }
	}

    /// <summary>
    /// Refreshes the visuals of every entry by looking up the inventory item component under each
    /// list container.
    /// </summary>
    private void UpdateInventoryQuantities()
    {
        for (int i = 0; i < HorizontalItemList.Count; i++)
        {
            UIListItemContainer c = (UIListItemContainer)HorizontalItemList.GetItem(i);

            BsUIInventoryItem item = (BsUIInventoryItem)c.GetComponentInChildren(typeof(BsUIInventoryItem));

            item.UpdateVisuals();
        }
    }
	
	/// <summary>
	/// Fills the list with unlocked techniques that pass the scene's element filter and the arena
	/// rule. Techniques the player has (count above zero) come first, then a separator, then
	/// unlocked zero-count techniques; index counts every added row, separator included, so it
	/// matches list positions. Example: two owned, one zero-count, and a separator give positions 0
	/// and 1, separator 2, zero-count 3. If item is not found, position 0 is selected.
	/// </summary>
	private void PopulateTechniquesList( UIScrollList listToPopulate, StoreItemInfo item = null )
	{
		ClearItemList(listToPopulate);
		
		bool bAddedItem = false;
		
		int indexToScrollTo = 0;
        int index = 0;

        // Capacity is the full technique count, which is the most entries this list can receive.
        List<StoreItemInfoTech> purchasedLockedTechList = new List<StoreItemInfoTech>(BsStoreItemManager.TechItems.Length);
		
		foreach( StoreItemInfoTech tech in BsStoreItemManager.TechItems )
		{
            BsTechnique techPlayer = PlayerController.Instance.techniqueHandler.GetTechnique(tech.Type);

            bool bShow = tech.Unlocked;

            if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
                bShow &= (techPlayer.TechniqueElement & SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.TechniquesFilter) == techPlayer.TechniqueElement;

            if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists)
                bShow &= !BsGame.Instance.IsInArenaMode || tech.AvailableInArena;

            if (bShow)
            {
                if (tech.InventoryCount > 0)
                {
                                        
                    bAddedItem |= true;
                    AddItemToList(listToPopulate, tech, TechPrefab, false, false );
                    if (tech == item)
                        indexToScrollTo = index;

                    index++;

                }
                else
                {
                    purchasedLockedTechList.Add(tech);
                }
            }
		}
		
		if (null != Separator && bAddedItem == true && purchasedLockedTechList.Count > 0)
		{
			// add a separator if there are purchased but locked techniques in the store
			listToPopulate.AddItem((IUIListObject)(UIListItemContainer)(Instantiate(Separator) as UIListItemContainer));
            index++;
		}

        foreach (StoreItemInfoTech tech in purchasedLockedTechList)
        {
            // Zero-count techniques are added with the defaults, so unlike zero-count items they
            // are neither greyed nor faded.
            AddItemToList(listToPopulate, tech, TechPrefab);
            if (tech == item)
                indexToScrollTo = index;

            index++;
        }

        // Selects and scrolls instantly to the requested entry, or to the first row when none
        // matched.
        listToPopulate.SetSelectedItem(indexToScrollTo);
        listToPopulate.ScrollToItem(indexToScrollTo, 0);
	}
    
	/// <summary>
	/// Fills the list with unlocked items, leaving out unusable ones when hideUnusableItems is set
	/// and, in arena mode, those not available there. Owned items come first and zero-count items
	/// follow after an optional separator, with the same position counting as the technique list.
	/// Unusable items that remain are faded when fadeUnusableItems is set.
	/// </summary>
	private void PopulateItemList(UIScrollList listToPopulate, StoreItemInfo item = null)
    {
        ClearItemList(listToPopulate);

        bool bAddedItem = false;
		
		int indexToScrollTo = 0;
        int index = 0;

        List<StoreItemInfoInv> purchasedLockedItemsList = new List<StoreItemInfoInv>();
		
		foreach( StoreItemInfoInv itemInfo in BsStoreItemManager.InventoryItems )
		{
            InventoryItem.ItemSerializableData invData = itemInfo.InventoryData;

            bool bCanBeUsed = itemInfo.CanBeUsed(true);

            if (itemInfo.Unlocked)
            {
                if (bCanBeUsed || !hideUnusableItems)
                {
                    // Passes when there is no game singleton, when the item is allowed in the
                    // arena, or when the game is not in arena mode.
                    if( (!SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists ||
                         itemInfo.AvailableInArena ||
                         !BsGame.Instance.IsInArenaMode))
                {
                    if (invData.InventoryCount > 0)
                    {
                        bAddedItem |= true;
                        AddItemToList(listToPopulate, itemInfo, ItemPrefab, false, fadeUnusableItems && !bCanBeUsed);
                        if (itemInfo == item)
                            indexToScrollTo = index;

                        index++;
                    }
                    else
                    {                        
                        purchasedLockedItemsList.Add(itemInfo);
                    }
                    }
                }
            }
		}
		
		if (null != Separator && bAddedItem == true && purchasedLockedItemsList.Count > 0)
		{
			// add a separator if there are purchased but locked items in the store
			listToPopulate.AddItem((IUIListObject)(UIListItemContainer)(Instantiate(Separator) as UIListItemContainer));	
            index++;
		}

        
        foreach (StoreItemInfoInv itemInfo in purchasedLockedItemsList)
        {
            // Zero-count items are greyed and, when fading applies, also faded.
            AddItemToList(listToPopulate, itemInfo, ItemPrefab, true, fadeUnusableItems && !itemInfo.CanBeUsed(true));
            if (itemInfo == item)
                indexToScrollTo = index;

            index++;

        }


        listToPopulate.SetSelectedItem(indexToScrollTo);
        listToPopulate.ScrollToItem(indexToScrollTo, 0);
		
    }
	
	/// <summary>
	/// Builds one entry from the prefab. Its child button is wired two ways: ItemButtonDelegate
	/// receives the button's input events, and methodToInvoke names OnStoreBtnClick on this
	/// component. Fading works by setting addAlpha on the entry's scroll-list controller, if it has
	/// one.
	/// </summary>
	private BsUIInventoryItem AddItemToList(UIScrollList listToPopulate, StoreItemInfo invInfo, BsUIInventoryItem prefab, bool grey = false, bool alpha = false)
	{
        BsUIInventoryItem item = (BsUIInventoryItem)Instantiate(prefab);
        item.ItemInfo = invInfo;
        item.ShowName = showItemNames;

        if (grey)
            item.SetGreyscale(true);

        UIButton button = item.gameObject.GetComponentInChildren<UIButton>();
        if ( null != button)
        {
            button.AddInputDelegate(ItemButtonDelegate);
			button.scriptWithMethodToInvoke = this;
			button.methodToInvoke = "OnStoreBtnClick";
        }

        if (alpha)
        {
            BsUIScrollListItemController listItem = item.GetComponent<BsUIScrollListItemController>();

            if (null != listItem)
                listItem.addAlpha = unusableItemsFadeAlpha;
        }

        listToPopulate.AddItem((IUIListObject)item);
        return item;
	}

    /// <summary>
    /// Unhooks ItemButtonDelegate from each inventory entry's button before the list is cleared;
    /// rows that are not inventory items, such as separators, are skipped.
    /// </summary>
    private void ClearItemList(UIScrollList listToClear)
    {
		for( int i=0; i < listToClear.Count; i++ )
		{
		    BsUIInventoryItem item = listToClear.GetItem(i) as BsUIInventoryItem;
			if ( null != item )
			{
                UIButton button = item.gameObject.GetComponentInChildren<UIButton>();
                if( null != button )
                    button.RemoveInputDelegate(ItemButtonDelegate);
			}
		}
		
        listToClear.ClearList(true);
    }
	
	
	
	/// <summary>
	/// From the item page this moves to techniques when the player can cast one, and otherwise
	/// closes; from the technique page it closes. In the Hidden state it does nothing.
	/// </summary>
	private void OnStoreBtnClick()
	{
		switch( currentState )
		{
		case State.Items:
			if (PlayerController.InstanceExists && PlayerController.Instance.CanCastTechnique())
				SetState(State.Techniques);                // switch to Techniques screen
			else
				Hide(false);                        /// Hide the inventory
			break;
			
		case State.Techniques:
			Hide(false);                         /// Hide the inventory
			break;
		}
	}
	
	
	/// <summary>
	/// Handles taps only. The entry is found by walking up from the tapped object, so taps on child
	/// parts of an entry also count. The tray is closed first, then the entry is used if the player
	/// has at least one, or else offered for purchase or shown in the store.
	/// </summary>
	private void ItemButtonDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
            if (null == ptr.targetObj)
                return;

            BsUIInventoryItem item = (BsUIInventoryItem)SyberioUnityExtensions.GetComponentFromAncestor<BsUIInventoryItem>(ptr.targetObj.gameObject);

            if (null == item)
                return;
            
            if (item.ScaleControl == null)
            {
                Debug.LogWarning("Scale Control hasn't been assigned on the " + item.gameObject.name);
            }
            else
            {
                // Shrinks the entry to 0.7 and springs it back to full size over half a second;
                // the tween ignores time scale, so it still plays while the game is paused or
                // slowed.
                item.ScaleControl.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                iTween.ScaleTo(item.ScaleControl, iTween.Hash("scale", Vector3.one, "time", 0.5f, "ignoretimescale", true, "easetype", TweenArgs.EaseType.spring));
            
            }

            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                BSAnalyticsAgent.Instance.LogEvent("Use " + item.ItemInfo.Name, "Use", "Item", "Tray");

            if (item.ItemInfo is StoreItemInfoInv)
            {
                StoreItemInfoInv itemInfo = item.ItemInfo as StoreItemInfoInv;

                if (null != itemInfo)
                {
                    Hide(false);

                    if ( 0 < itemInfo.InventoryCount )
                        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UseItem(itemInfo.Type);
                    else if (buyFromTray)
                    {
                        if (BsMessageDialog.InstanceExists)
                        {
                            BSPlayerStats playerStats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;

                            // Equal gold is enough: with 100 gold and a cost of 100, the confirm
                            // dialog is shown.
                            if (playerStats.Gold >= itemInfo.Cost)
                            {
                                buyAndUseItem = itemInfo;

                                BsMessageDialog.Instance.ShowForItemPurchase(itemInfo, BsMessageDialog.ButtonCombination.OkCancel, YesPurchaseItemDelegate, NoDialogDelegate, true);
                            }
                            else
                            {
                                if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                                    BSAnalyticsAgent.Instance.LogEvent("Show more gold dialog", "UI", "Store", "Tray");

                                // Describes where the store should return to and the least gold
                                // needed, which is this item's cost.
                                buyCurrencyReturnLocation = new BsPauseMenu.BuyCurrencyReturnLocation();
                                buyCurrencyReturnLocation.TrayPurchase = true;
                                buyCurrencyReturnLocation.Page = BsPauseMenu.PausePage.Items;
                                buyCurrencyReturnLocation.Item = itemInfo;
                                buyCurrencyReturnLocation.MinAmount = itemInfo.Cost;

                                BsMessageDialog.Instance.ShowNotEnoughCurrencyDialog(buyCurrencyReturnLocation, YesPurchaseGoldDelegate, NoDialogDelegate);
                            }

                            // Paused for both dialogs; the Yes delegates undo it with
                            // SetPaused(false, true) and NoDialogDelegate with SetPaused(false,
                            // false).
                            if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
                                SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true, true);
                        }
                    }
                    else
                    {
                        // not in tray purchase mode. This will go to the store.
                        if ( BsPauseMenu.InstanceExists && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists )
                        {
                            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                                BSAnalyticsAgent.Instance.LogEvent("Show Item Store", "UI", "Show", "Tray Purchase");

                            // Opens the pause menu's item page on this item.
                            BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Items, itemInfo);
                        }
                    }
                }
            }
            else if (item.ItemInfo is StoreItemInfoTech)
            {
                StoreItemInfoTech itemInfo = item.ItemInfo as StoreItemInfoTech;

                if (null != itemInfo)
                {
                    Hide(false);

                    if ( 0 < itemInfo.InventoryCount )
                        PlayerController.Instance.UseTechnique(itemInfo.Type);
                    else if (buyFromTray)
                    {
                        if (BsMessageDialog.InstanceExists)
                        {
                            BSPlayerStats playerStats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;

                            if (playerStats.Gold >= itemInfo.Cost)
                            {
                                buyAndUseItem = itemInfo;

                                BsMessageDialog.Instance.ShowForItemPurchase(itemInfo, BsMessageDialog.ButtonCombination.OkCancel, YesPurchaseTechniqueDelegate, NoDialogDelegate, true);
                            }
                            else
                            {
                                if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                                    BSAnalyticsAgent.Instance.LogEvent("Show more gold dialog", "UI", "Store", "Tray");

                                buyCurrencyReturnLocation = new BsPauseMenu.BuyCurrencyReturnLocation();
                                buyCurrencyReturnLocation.TrayPurchase = true;
                                buyCurrencyReturnLocation.Page = BsPauseMenu.PausePage.Techniques;
                                buyCurrencyReturnLocation.Item = itemInfo;
                                buyCurrencyReturnLocation.MinAmount = itemInfo.Cost;

                                BsMessageDialog.Instance.ShowNotEnoughCurrencyDialog(buyCurrencyReturnLocation, YesPurchaseGoldDelegate, NoDialogDelegate);
                            }

                            if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
                                SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(true, true);
                        }
                    }
                    else
                    {
                        // not in tray purchase mode. This will go to the store.
                        if ( BsPauseMenu.InstanceExists && SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists )
                        {
                            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                                BSAnalyticsAgent.Instance.LogEvent("Show Tech Store", "UI", "Show", "Tray Purchase");

                            BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.Techniques, itemInfo);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resumes the game, records the purchase, buys the pending item, and uses it only if it can be
    /// used right now; otherwise the bought item stays in the inventory.
    /// </summary>
    public void YesPurchaseItemDelegate()
    {
        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false, true);

        StoreItemInfoInv itemInfo = buyAndUseItem as StoreItemInfoInv;

        if (null != itemInfo && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
        {
            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                BSAnalyticsAgent.Instance.LogEvent("Buy " + itemInfo.Name,
                                                    "Buy",
                                                    "Item",
                                                    "Tray",
                                                    new string[,] { { "Price", itemInfo.GetDisplayableCost(false) } });

            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuyItem(itemInfo, false);

            if (itemInfo.CanBeUsed(false))
                SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UseItem(itemInfo.Type);
        }
    }

    /// <summary>
    /// Resumes the game and buys one of the pending technique, then uses it at once, with no
    /// usability check; both the player stats and player controller singletons must exist.
    /// </summary>
    public void YesPurchaseTechniqueDelegate()
    {
        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false, true);

        StoreItemInfoTech itemInfo = buyAndUseItem as StoreItemInfoTech;

        if (null != itemInfo && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && PlayerController.InstanceExists)
        {
            if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("AcceptBuy&Use",
                                                    "UI",
                                                    "Action",
                                                    "Tray Purchase",
                                                    new string[,] { { "Item", itemInfo.Name } });

                BSAnalyticsAgent.Instance.LogEvent("Buy " + itemInfo.Name,
                                                    "Buy",
                                                    "Tech",
                                                    "Tray",
                                                    new string[,] { { "Price", itemInfo.GetDisplayableCost(false) },
                                                                    { "Method", "Tray" } });
            }

            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.BuySingleTechnique(itemInfo, false);
            PlayerController.Instance.UseTechnique(itemInfo.Type);
        }
    }

    /// <summary>
    /// Logs the accepted gold offer using the stored return location and resumes the game; the tray
    /// is not reopened here.
    /// </summary>
    public void YesPurchaseGoldDelegate()
    {
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
            BSAnalyticsAgent.Instance.LogEvent("Show more gold dialog - Yes", "UI",
                                                    "Store", "Tray", new string[,] { { "Item", buyCurrencyReturnLocation.PurchaseName } });

        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false, true);
    }

    /// <summary>
    /// Logs which dialog was declined (the gold dialog takes precedence), clears both pending
    /// fields, undoes the dialog pause and the tray's slow motion or pause, and then reopens the
    /// tray on the page it showed before.
    /// </summary>
    public void NoDialogDelegate()
    {
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
            if (buyCurrencyReturnLocation != null)
            {
                BSAnalyticsAgent.Instance.LogEvent("Show more gold dialog - No", "UI",
                                                    "Store", "Tray", new string[,] { { "Item", buyCurrencyReturnLocation.PurchaseName },
                                                    { "Cost", BSUtil.FormatCurrencyValue(buyCurrencyReturnLocation.Currency, buyCurrencyReturnLocation.MinAmount, false) } });
            }
            else if (buyAndUseItem != null)
            {
                BSAnalyticsAgent.Instance.LogEvent("Decline Use " + buyAndUseItem.Name, "UI",
                                                    "Action", "Tray Purchase");
            }
        }

        buyCurrencyReturnLocation = null;
        buyAndUseItem = null;

        if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false, false);

        if (slowGame)
        {
            if (!(BsGame.Instance.CurrentStateController is BsCombatController))
                SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetPaused(false);
            else
            {
                if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo)
                    SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Reset();
            }
        }

        // Reopening runs SetStateOpen, which overwrites the saved input flag, so the value
        // captured when the tray first opened is kept in a local and written back afterwards.
        bool wasPlayerInputEnabled = this.wasPlayerInputEnabled;

        // Show and SetState put the tray's own pause or slow motion back in place after it was
        // cleared above.
        Show();
        SetState(stateBeforeHide);

        this.wasPlayerInputEnabled = wasPlayerInputEnabled;
    }

    public void OnPauseBtnClick()
    {
        Hide(false);
    }
	
	/// <summary>
	/// A tap on the full-screen button closes the tray; other pointer events are ignored.
	/// </summary>
	public void OnFullscreenButton(ref POINTER_INFO ptr)
	{
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
            Hide(false);
	}

    /// <summary>
    /// Hidden comes first, so it is the default value of a State field.
    /// </summary>
    public enum State
    {
        Hidden,
        Items,
        Techniques
    }
}
