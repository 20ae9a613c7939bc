// The start's store and menus in play: the pause menu with the store pages (items, techniques,
// upgrades, attachments, gold bundles), the store William, the inventory tray, the journal (logs
// menu with help, ratings, leaderboards and credits), the message dialog, the popup hint and the
// store managers on the persistent prefab. The HUD (pause, item and card buttons) is host/Hud.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class GuiStore
	{
		public const string PauseMenuPath = "GUI/BsPauseMenu";
		public const string InventoryPath = "GUI/BsInventory";
		public const string JournalPath = "GUI/BsLogsMenu";
		public const string DialogPath = "GUI/BsMessageDialog";
		public const string PopupPath = "GUI/BsPopupMessage";
		public const string WilliamPath = "GUI/Store/StoreWilliam";
		public const string StoreItemPath = "GUI/Store/StoreListItem";
		public const string GoldBundleItemPath = "GUI/Store/GoldBundleListItem";
		public const string TrayItemPath = "GUI/Store/TrayListItem";
		public const string TraySeparatorPath = "GUI/Store/TraySeparator";
		public const string LogsLargeButtonPath = "GUI/Logs/LargeButton";
		public const string LogsSmallButtonPath = "GUI/Logs/SmallButton";
		public const string LogsRankRowPath = "GUI/Logs/RankRow";
		public const string CreditsTitlePath = "GUI/Logs/CreditsTitle";
		public const string CreditsTitleNoNamesPath = "GUI/Logs/CreditsTitleNoNames";
		public const string CreditsNamesPath = "GUI/Logs/CreditsNames";

		// Width and height of a store tile.
		public const float StoreTileSize = 0.4f;

		// Seconds of the hold-to-purchase clips (the hold is timed by HoldToPurchase.PurchaseTime).
		public const float HoldClipLength = 1f;

		public static void Register()
		{
			Persistent.AddGUI(PauseMenuPath, BuildPauseMenu);
			Persistent.AddGUI(InventoryPath, BuildInventory);
			Persistent.AddGUI(JournalPath, BuildJournal);
			Persistent.AddGUI(PopupPath, BuildPopup);
			// The persistent registry lists the dialog already (as a plain GUI with no buttons to
			// press): it keeps its place in the list, and this builder replaces the plain one.
			Persistent.AddGUI(DialogPath, BuildMessageDialog);
			Engine.RegisterPrefab(DialogPath, BuildMessageDialog);

			Engine.RegisterPrefab(WilliamPath, BuildStoreWilliam);
			Engine.RegisterPrefab(StoreItemPath, () => BuildStoreListItem<BsUIInventoryItem>("StoreListItem").gameObject);
			Engine.RegisterPrefab(GoldBundleItemPath, () => BuildStoreListItem<BsUIInventoryItemGoldBundle>("GoldBundleListItem").gameObject);
			Engine.RegisterPrefab(TrayItemPath, BuildTrayItem);
			Engine.RegisterPrefab(TraySeparatorPath, BuildTraySeparator);
			Engine.RegisterPrefab(LogsLargeButtonPath, () => BuildLogsButton("LargeButton"));
			Engine.RegisterPrefab(LogsSmallButtonPath, () => BuildLogsButton("SmallButton"));
			Engine.RegisterPrefab(LogsRankRowPath, BuildRankRow);
			Engine.RegisterPrefab(CreditsTitlePath, () => BuildCreditsEntry("CreditsTitle"));
			Engine.RegisterPrefab(CreditsTitleNoNamesPath, () => BuildCreditsEntry("CreditsTitleNoNames"));
			Engine.RegisterPrefab(CreditsNamesPath, () => BuildCreditsEntry("CreditsNames"));
		}

		// The store's managers, which the persistent prefab holds: the store catalogues, the
		// in-app purchase manager (its billing stand-in answers unpaid) and the leaderboard
		// manager the journal's leaderboard page asks.
		public static void AddManagers(GameObject root)
		{
			Build.Child<SyberioIAPManager>("SyberioIAPManager", root.transform);
			Build.Child<BsStoreItemManager>("BsStoreItemManager", root.transform);
			GorillaGraphManager gorilla = Build.Child<GorillaGraphManager>("GorillaGraphManager", root.transform);
			Build.Fill(gorilla, 0);
			// Greys out locked store tiles and purchase buttons the player cannot use.
			BsUIGreyscaleManager grey = Build.Child<BsUIGreyscaleManager>("BsUIGreyscaleManager", root.transform);
			grey.ShaderName = "GUI/Greyscale";
			grey.NewMaxLOD = 100;
		}

		// The UI camera's fade plane: the screen-filling quad BsFadeInOut colours (it finds the
		// first renderer under the camera); without it no fade ever ends, and the pause menu
		// waits for its fade to black before it opens.
		public static void AddFadePlane(GameObject uiCamera)
		{
			EZScreenPlacement placer = Sprite<EZScreenPlacement>("FadePlane", uiCamera.transform);
			placer.screenPos = new Vector3(0f, 0f, 1f);
		}

		// ---------------------------------------------------------------- small parts

		private static GameObject Obj(string name, Transform parent)
		{
			return Build.Object(name, parent);
		}

		// A label of the kind the game's prefabs hold: it shows a #KEY# text in the locale.
		private static SpriteText Text(string name, Transform parent, string text = "")
		{
			SpriteText t = Build.Child<SyberioLocalizedSpriteText>(name, parent);
			t.anchor = SpriteText.Anchor_Pos.Middle_Center;
			t.alignment = SpriteText.Alignment_Type.Center;
			t.characterSize = 0.06f;
			t.Text = text;
			return t;
		}

		private static BoxCollider Box(GameObject go, float w = 0.3f, float h = 0.15f)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(w, h, 0.01f);
			return box;
		}

		private static UIButton3D Button3D(string name, Transform parent, string label = null, float w = 0.3f, float h = 0.15f)
		{
			UIButton3D button = Build.Child<UIButton3D>(name, parent);
			Box(button.gameObject, w, h);
			Text("Label", button.transform, label ?? name);
			return button;
		}

		private static UIButton Button(string name, Transform parent, string label = null, float w = 0.3f, float h = 0.15f)
		{
			UIButton button = Build.Child<UIButton>(name, parent);
			Box(button.gameObject, w, h);
			button.spriteText = Text("Label", button.transform, label ?? name);
			return button;
		}

		// A sprite with its renderer and a material of its own (a blank texture of the sprite's
		// art), as EZGUI sprites have.
		private static T Sprite<T>(string name, Transform parent) where T : Component
		{
			GameObject go = Build.Object(name, parent);
			go.AddComponent<MeshFilter>();
			MeshRenderer r = go.AddComponent<MeshRenderer>();
			Material m = new Material(Shader.Find("Transparent/Diffuse"));
			m.name = name;
			Texture2D tex = new Texture2D(64, 64);
			tex.name = name;
			m.mainTexture = tex;
			r.sharedMaterial = m;
			return go.AddComponent<T>();
		}

		private static AnimationClip Clip(string path, float length)
		{
			AnimationClip clip = (AnimationClip)Resources.Load(path, typeof(AnimationClip));
			clip.length = length;
			return clip;
		}

		private static void AddClips(Animation anim, string folder, float length, params string[] names)
		{
			foreach (string name in names)
			{
				anim.AddClip(Clip(folder + "/" + name, length), name);
			}
		}

		private static UIScrollList List(string name, Transform parent, UIScrollList.ORIENTATION orientation, float w, float h)
		{
			UIScrollList list = Build.Child<UIScrollList>(name, parent);
			list.orientation = orientation;
			list.viewableArea = new Vector2(w, h);
			list.snap = true;
			Box(list.gameObject, w, h);
			return list;
		}

		// Sets a serialized field the component keeps private, as the scene file would.
		private static void SetField(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		private static T Load<T>(string path) where T : Component
		{
			GameObject prefab = (GameObject)Resources.Load(path, typeof(GameObject));
			return prefab != null ? prefab.GetComponent<T>() : null;
		}

		// The pause menu's player panel (not the HUD's): its health and spirit bars and their
		// upgrade particles, which the upgrade page updates.
		private static BsHUDPlayer BuildPlayerPanel(string name, Transform parent)
		{
			BsHUDPlayer player = Build.Child<BsHUDPlayer>(name, parent);
			player.inHUD = false;
			Transform t = player.transform;
			BsHUDPlayerHealth health = Build.Child<BsHUDPlayerHealth>("Health", t);
			health.leftGraphic = Sprite<PackedSprite>("Left", health.transform);
			health.rightGraphic = Sprite<PackedSprite>("Right", health.transform);
			health.healthSlider = Hud.Slider("HealthSlider", health.transform);
			health.middleBars = Sprite<SimpleSprite>("MiddleBars", health.transform);
			health.spring = Sprite<SimpleSprite>("Spring", health.transform);
			player.playerHealth = health;
			BsHUDPlayerSpirit spirit = Build.Child<BsHUDPlayerSpirit>("Spirit", t);
			spirit.spiritSlider = Hud.Slider("SpiritSlider", spirit.transform);
			spirit.foreLeft = Sprite<PackedSprite>("ForeLeft", spirit.transform);
			spirit.foreRight = Sprite<PackedSprite>("ForeRight", spirit.transform);
			spirit.foreRight.gameObject.AddComponent<ClippingRectSetter>();
			player.playerSpirit = spirit;
			player.upgradeHealthParticles = Build.Child<ParticleSystem>("UpgradeHealthParticles", t);
			player.upgradeSpiritParticles = Build.Child<ParticleSystem>("UpgradeSpiritParticles", t);
			Build.Fill(player, 0);
			return player;
		}

		// ---------------------------------------------------------------- the pause menu

		public static GameObject BuildPauseMenu()
		{
			GameObject root = Obj("PauseMenu", null);
			root.AddComponent<UIPanel>();
			BsPauseMenu menu = root.AddComponent<BsPauseMenu>();
			Transform t = root.transform;

			// Navigation: one button per page, the return button and the get-gold button.
			GameObject nav = Obj("Navigation", t);
			menu.btnAttachments = NavButton("AttachmentsButton", nav.transform, "#PAUSE_ATTACHMENTS#");
			menu.btnUpgrades = NavButton("UpgradesButton", nav.transform, "#PAUSE_UPGRADES#");
			menu.btnItems = NavButton("ItemsButton", nav.transform, "#PAUSE_ITEMS#");
			menu.btnTechniques = NavButton("TechniquesButton", nav.transform, "#PAUSE_TECHNIQUES#");
			menu.btnJournal = NavButton("JournalButton", nav.transform, "#PAUSE_JOURNAL#");
			menu.btnOptions = NavButton("OptionsButton", nav.transform, "#OPTIONS_HEADING#");
			menu.btnReturn = NavButton("ReturnButton", nav.transform, "#PAUSE_RETURN#");
			// The page buttons in a row at the top of the screen (the menu slides each to local y
			// -0.134), the return button under its right end.
			nav.transform.localPosition = new Vector3(0f, 0.834f, 0f);
			for (int i = 0; i < nav.transform.childCount; i++)
			{
				nav.transform.GetChild(i).localPosition = i < 6 ? new Vector3(-1.1f + 0.4f * i, -0.134f, 0f) : new Vector3(0.5f, -0.334f, 0f);
			}
			menu.NavButtonHilight = Obj("NavHighlight", t);

			// Purchase buttons (moved in and out together by buyButtons, which the menu slides to
			// local y -1.784, each button to local y 0): their row puts them at the screen's bottom
			// under the store list (x 0.85), a page's two buttons side by side.
			menu.pnlStoreListAndBtns = Build.Child<UIPanel>("StoreListAndButtons", t);
			Transform store = menu.pnlStoreListAndBtns.transform;
			menu.buyButtons = Obj("BuyButtons", store);
			Transform buy = Obj("Row", menu.buyButtons.transform).transform;
			buy.localPosition = new Vector3(0.85f, 1f, 0f);
			menu.btnBuyOneSmall = PurchaseButton("BuyOneButton", buy, "#BUTTON_BUY#", -0.2f);
			menu.btnBuyInfinite = PurchaseButton("BuyInfiniteButton", buy, "#BUTTON_BUY_INFINITE#", 0.2f);
			menu.btnBuyOneLarge = PurchaseButton("BuyButton", buy, "#BUTTON_BUY#", 0f);
			menu.btnUpgrade = PurchaseButton("UpgradeButton", buy, "#BUTTON_UPGRADE#", 0f);
			menu.btnUse = PurchaseButton("UseButton", buy, "#BUTTON_USE#", 0.2f);
			menu.btnUnlock = PurchaseButton("UnlockButton", buy, "#BUTTON_UNLOCK#", 0f);
			menu.btnEquip = PurchaseButton("EquipButton", buy, "#BUTTON_EQUIP#", 0f);
			menu.BtnUpgradeAmountTxt = Text("UpgradeAmount", menu.btnUpgrade.transform);
			menu.BtnUpgradeUpgradeTxt = Text("UpgradeLabel", menu.btnUpgrade.transform);

			// The lists, one per store page, each with its list item prefab.
			menu.AttachmentsList = StoreList("AttachmentsList", store, StoreItemPath);
			menu.UpgradesList = StoreList("UpgradesList", store, StoreItemPath);
			menu.ItemsList = StoreList("ItemsList", store, StoreItemPath);
			menu.TechniquesList = StoreList("TechniquesList", store, StoreItemPath);
			menu.GoldBundlesList = StoreList("GoldBundlesList", store, GoldBundleItemPath);

			// Item details.
			menu.InfoSection = Obj("InfoSection", t);
			menu.txtItemTitle = Text("ItemTitle", menu.InfoSection.transform);
			menu.txtInfoDetails = Text("ItemDetails", menu.InfoSection.transform);
			menu.ComingSoon = Obj("ComingSoon", t);
			Text("ComingSoonLabel", menu.ComingSoon.transform, "#COMING_SOON#");
			menu.Challenge = Obj("Challenge", menu.InfoSection.transform);
			menu.txtChallengeDetails = Text("ChallengeDetails", menu.Challenge.transform);
			menu.ChallengeProgressBar = Build.Child<UIProgressBar>("ChallengeProgress", menu.Challenge.transform);
			Build.Child<FlashFade>("ChallengeFlash", menu.Challenge.transform);

			// The player's panel (health and spirit bars for the upgrades) and the currency HUD.
			menu.playerPanel = BuildPlayerPanel("PlayerPanel", t).gameObject;
			menu.buyGoldHUD = BuildBuyGoldHUD(t);
			menu.btnGetGold = menu.buyGoldHUD.goButton;

			// Transition and effect objects.
			menu.panelBackground = Obj("PanelBackground", t);
			menu.buyEffects = Obj("BuyEffects", t);
			menu.buyEffectsPro = Obj("BuyEffectsPro", t);
			menu.Swirls = Obj("Swirls", t);
			menu.unlockEffect = Obj("UnlockEffect", t);
			menu.unlockPivot = Obj("UnlockPivot", menu.unlockEffect.transform);
			Build.Child<FlashFade>("UnlockFlash", menu.unlockEffect.transform);
			menu.unlockParticles = Build.Child<ParticleSystem>("UnlockParticles", t).gameObject;
			BsUnlockUpgradeFX upgradeFx = Build.Child<BsUnlockUpgradeFX>("UpgradeEffects", t);
			Build.Fill(upgradeFx, 1);
			menu.upgradeEffects = upgradeFx.gameObject;
			BsGoldPurchaseFX goldFx = Build.Child<BsGoldPurchaseFX>("GoldPurchaseEffects", t);
			Build.Fill(goldFx, 1);
			menu.goldPurchaseEffects = goldFx.gameObject;
			menu.holdToPurchase = BuildHoldToPurchase(t);
			menu.TickSound = Build.Child<AudioSource>("TickSound", t);
			menu.TickSound.clip = (AudioClip)Resources.Load("GUI/Store/Tick", typeof(AudioClip));

			menu.WilliamPrefabPath = WilliamPath;
			// The menu turns the scene camera off; its panel hide turns it back on.
			SetField(menu, "pauseCameraOnShow", true);
			Build.Fill(menu, 0);
			return root;
		}

		private static BsUIPauseButton NavButton(string name, Transform parent, string label)
		{
			BsUIPauseButton nav = Build.Child<BsUIPauseButton>(name, parent);
			nav.button = Button("Button", nav.transform, label);
			Obj("Icon", nav.button.transform);
			nav.label = nav.button.spriteText;
			nav.isPauseNavButton = true;
			return nav;
		}

		private static BsPauseMenuPurchaseButton PurchaseButton(string name, Transform parent, string label, float x)
		{
			BsPauseMenuPurchaseButton button = Sprite<BsPauseMenuPurchaseButton>(name, parent);
			button.transform.localPosition = new Vector3(x, 0f, 0f);
			Box(button.gameObject);
			button.spriteText = Text("Label", button.transform, label);
			button.SubTexts = new SpriteText[] { button.spriteText };
			button.SubRenderers = new Renderer[0];
			button.FreeOverlay = Obj("FreeOverlay", button.transform);
			button.LockedOverlay = Obj("LockedOverlay", button.transform);
			button.gameObject.AddComponent<FlashFade>();
			return button;
		}

		private static BsPauseMenu.ListData StoreList(string name, Transform parent, string itemPrefabPath)
		{
			BsPauseMenu.ListData data = new BsPauseMenu.ListData();
			// One tile wide: the tile in the middle is the one the store shows, and scrolling can
			// bring every tile, the first and last too, to the middle.
			data.ScrollList = List(name, parent, UIScrollList.ORIENTATION.HORIZONTAL, StoreTileSize, StoreTileSize);
			data.ScrollList.clipContents = false;
			data.ItemPrefab = Load<BsUIInventoryItem>(itemPrefabPath);
			return data;
		}

		// A store list tile: icon, name, quantity, lock and buy marks; the list's item controller
		// reports how far it is from the middle (the store selects the middle one).
		private static T BuildStoreListItem<T>(string name) where T : BsUIInventoryItem
		{
			GameObject go = Obj(name, null);
			T item = go.AddComponent<T>();
			Box(go, StoreTileSize, StoreTileSize);
			item.ScaleControl = Obj("ScaleControl", go.transform);
			item.icon = Sprite<SimpleSprite>("Icon", item.ScaleControl.transform);
			Build.Fill(item, 0);
			Text("Name", item.ScaleControl.transform);
			SetField(item, "txtName", go.GetComponentInChildren<SpriteText>());
			item.QtyHolder = Sprite<PackedSprite>("QtyHolder", item.ScaleControl.transform);
			item.txtQty = Text("Qty", item.QtyHolder.transform);
			item.Buy = Sprite<PackedSprite>("Buy", item.ScaleControl.transform);
			item.Lock = Sprite<PackedSprite>("Lock", item.ScaleControl.transform);
			item.InfiniteCount = Sprite<PackedSprite>("Infinite", item.ScaleControl.transform);
			BsUIScrollListItemController controller = go.AddComponent<BsUIScrollListItemController>();
			controller.DoScale = false;
			controller.DoColour = false;
			controller.spritesToColour = new SpriteRoot[0];
			controller.textToColour = new SpriteText[0];
			controller.transformsToRotate = new Transform[0];
			go.AddComponent<SyberioGreyscaleSprite>().rendererToGreyscale = item.icon.renderer;
			return item;
		}

		private static BsHUDBuyGold BuildBuyGoldHUD(Transform parent)
		{
			BsHUDBuyGold gold = Build.Child<BsHUDBuyGold>("BuyGoldHUD", parent);
			Transform t = gold.transform;
			gold.ContainingPanel = Build.Child<UIPanel>("Panel", t);
			gold.goMainPanel = Obj("MainPanel", gold.ContainingPanel.transform);
			gold.goMainPanel.transform.localPosition = new Vector3(1.2f, 0.9f, 0f);
			gold.goldText = Build.Child<SpriteTextTally>("GoldText", gold.goMainPanel.transform);
			gold.goldText.spriteText.Text = "0";
			gold.stoneText = Build.Child<SpriteTextTally>("StoneText", gold.goMainPanel.transform);
			gold.stoneText.spriteText.Text = "0";
			gold.stoneShardsText = Build.Child<SpriteTextTally>("StoneShardsText", gold.goMainPanel.transform);
			gold.stoneShardsText.spriteText.Text = "0";
			gold.background = Sprite<PackedSprite>("Background", gold.goMainPanel.transform);
			gold.goldDecal = Sprite<PackedSprite>("GoldDecal", gold.goMainPanel.transform);
			gold.woodBackground = Build.Child<PackedSpriteParent>("Wood", gold.goMainPanel.transform);
			gold.goButton = Obj("GetGold", gold.ContainingPanel.transform);
			// Left of the currency counters and the HUD's pause button, on the screen.
			gold.goButton.transform.localPosition = new Vector3(0.8f, 0.88f, 0f);
			gold.button = Button3D("GetGoldButton", gold.goButton.transform, "#MESSAGE_BUTTON_GET_GOLD#");
			gold.button.scriptWithMethodToInvoke = gold;
			gold.button.methodToInvoke = "OnBuyGoldBtnClick";
			gold.buttonLabel = gold.button.GetComponentInChildren<SpriteText>();
			gold.buttonLabel.transform.localPosition = new Vector3(0f, 0.01f, -0.01f);
			gold.pressAnimator = gold.button.gameObject.AddComponent<ButtonPressAnimator>();
			return gold;
		}

		private static HoldToPurchase BuildHoldToPurchase(Transform parent)
		{
			HoldToPurchase hold = Build.Child<HoldToPurchase>("HoldToPurchase", parent);
			hold.gameObject.AddComponent<EZScreenPlacement>();
			Animation anim = hold.gameObject.AddComponent<Animation>();
			AddClips(anim, "GUI/Store/HoldToPurchase", HoldClipLength, "holdPurchase", "holdPurchaseFillLoop", "holdPurchaseFade");
			hold.Label = Text("Label", hold.transform, "#HOLD_TO_BUY#");
			return hold;
		}

		// ---------------------------------------------------------------- the store William

		// The store's William: an actor posing in the store (his moves play item, technique and
		// upgrade poses), with his touch area to spin and zoom him and his effect bank.
		public static GameObject BuildStoreWilliam()
		{
			// Left of the store list; his body's collider (an actor has one) behind the UI and his
			// touch area, so taps reach the menu's and dialogs' buttons.
			GameObject root = Obj("StoreWilliam", null);
			root.transform.localPosition = new Vector3(-0.8f, 0f, 0f);
			root.AddComponent<UIPanel>();
			root.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 1f);
			StoreWilliam will = root.AddComponent<StoreWilliam>();
			Build.Fill(will, 0);
			Transform t = root.transform;
			will.moveTransform = Obj("Mover", t).transform;
			will.PlayerRoot = Obj("PlayerRoot", will.moveTransform).transform;
			Transform skeleton = Obj("Skeleton_Nulls_Root", will.PlayerRoot).transform;
			will.neckBone = Obj("Neck", skeleton).transform;
			will.headBone = Obj("Head", will.neckBone).transform;
			Obj("Skeleton_Nulls_Root:L_Hand_Rotate", skeleton);
			Obj("Skeleton_Nulls_Root:R_Hand_Rotate", skeleton);
			Obj("Skeleton_Nulls_Root:R_Foot_bone", skeleton);
			Obj("Skeleton_Nulls_Root:Pelvis", skeleton);
			will.Weapon = Obj("Gunblade", will.PlayerRoot);
			will.ChargedBarrierAttachPoint = Obj("ChargedBarrierAttach", will.PlayerRoot).transform;
			will.RegenerationAttachPoint = Obj("RegenerationAttach", will.PlayerRoot).transform;
			will.SecondWindAttachPoint = Obj("SecondWindAttach", will.PlayerRoot).transform;
			will.storeBank = Build.Child<StoreEffectBank>("StoreEffectBank", t);
			Build.Fill(will.storeBank, 0);
			will.storeLight = Build.Child<Light>("StoreLight", t);
			will.touchArea = Build.Child<UIButton3D>("TouchArea", t);
			will.touchArea.transform.localPosition = new Vector3(0f, 0f, 0.2f);
			Box(will.touchArea.gameObject, 1f, 2f);
			will.BladeRampTextures = new Texture[0];
			root.AddComponent<EquipmentReplicator>();
			Build.Fill(root.GetComponent<EquipmentReplicator>(), 0);
			return root;
		}

		// ---------------------------------------------------------------- the inventory tray

		// The tray in play: a horizontal list of items or techniques with their counts; a tap uses
		// one, or offers to buy it when none is owned (buyFromTray).
		public static GameObject BuildInventory()
		{
			GameObject root = Obj("Inventory", null);
			BsInventory inv = root.AddComponent<BsInventory>();
			inv.HorizontalListPanel = Build.Child<UIPanel>("TrayPanel", root.transform);
			inv.HorizontalItemList = List("TrayList", inv.HorizontalListPanel.transform, UIScrollList.ORIENTATION.HORIZONTAL, 2.4f, 0.5f);
			inv.ItemPrefab = Load<BsUIInventoryItem>(TrayItemPath);
			inv.TechPrefab = inv.ItemPrefab;
			inv.Separator = Load<UIListItemContainer>(TraySeparatorPath);
			inv.FullscreenButton = Button3D("FullscreenButton", root.transform, "", 4f, 3f);
			inv.FullscreenButton.transform.localPosition = new Vector3(0f, 0f, 1f);
			inv.itemClickSound = Build.Child<AudioSource>("ClickSound", root.transform);
			inv.buyFromTray = true;
			Build.Fill(inv, 0);
			return root;
		}

		// A tray tile: the store tile with a button (its tap uses or buys the item).
		private static GameObject BuildTrayItem()
		{
			BsUIInventoryItem item = BuildStoreListItem<BsUIInventoryItem>("TrayListItem");
			item.ShowBuy = true;
			UIButton button = Button("Button", item.transform, "", 0.4f, 0.4f);
			button.transform.localPosition = new Vector3(0f, 0f, -0.02f);
			return item.gameObject;
		}

		private static GameObject BuildTraySeparator()
		{
			GameObject go = Obj("TraySeparator", null);
			go.AddComponent<UIListItemContainer>();
			Box(go, 0.1f, 0.4f);
			return go;
		}

		// ---------------------------------------------------------------- the journal

		// The logs menu the pause menu's Journal page shows: a side list (help, episode ratings
		// with a button per chapter, credits) and the content panels.
		public static GameObject BuildJournal()
		{
			GameObject root = Obj("LogsMenu", null);
			root.AddComponent<UIPanel>();
			BsLogsMenu logs = root.AddComponent<BsLogsMenu>();
			Transform t = root.transform;

			UIPanel side = Build.Child<UIPanel>("SidePanel", t);
			logs.ChildPanels = new UIPanel[] { side };
			logs.LeftScrollList = List("SideList", side.transform, UIScrollList.ORIENTATION.VERTICAL, 0.8f, 2f);
			logs.LargeButtonPrefab = Load<UIListItemContainer>(LogsLargeButtonPath);
			logs.SmallButtonPrefab = Load<UIListItemContainer>(LogsSmallButtonPath);

			logs.MainContentPanelManager = Build.Child<UIPanelManager>("Content", t);
			Transform content = logs.MainContentPanelManager.transform;

			logs.helpPanel = Build.Child<UIPanel>("HelpPanel", content);
			logs.helpPanel.index = 0;
			Text("HelpText", logs.helpPanel.transform, "#LOGS_HELP#");
			logs.MainContentPanelManager.initialPanel = logs.helpPanel;

			logs.summaryPanel = Build.Child<UIPanel>("SummaryPanel", content);
			logs.summaryPanel.index = 1;
			BsLogsPage summary = logs.summaryPanel.gameObject.AddComponent<BsLogsPage>();
			summary.TitleSprite = Text("Title", logs.summaryPanel.transform);
			summary.TitleText = "#LOGS_SUMMARY#";

			logs.episode1Panel = Build.Child<UIPanel>("Episode1Panel", content);
			logs.episode1Panel.index = 2;
			BsLogsRatings ratings = logs.episode1Panel.gameObject.AddComponent<BsLogsRatings>();
			ratings.TitleSprite = Text("Title", logs.episode1Panel.transform);
			ratings.ChaptersList = logs.LeftScrollList;
			ratings.RatingsChapter = BuildRatingsChapter(logs.episode1Panel.transform);

			logs.topScoresPanel = Build.Child<UIPanel>("TopScoresPanel", content);
			logs.topScoresPanel.index = 3;
			BsLogsLeaderboards boards = logs.topScoresPanel.gameObject.AddComponent<BsLogsLeaderboards>();
			boards.TitleSprite = Text("Title", logs.topScoresPanel.transform);
			boards.TitleText = "#LOGS_TOP_SCORES#";
			boards.ListLeaderboardButtons = logs.LeftScrollList;
			boards.LeaderboardButtonPrefab = logs.SmallButtonPrefab;
			boards.ListRankButtons = List("RankList", logs.topScoresPanel.transform, UIScrollList.ORIENTATION.VERTICAL, 1.6f, 4f);
			boards.RankButtonPrefab = Load<UIListItemContainer>(LogsRankRowPath);
			boards.FilterTopButton = Button3D("FilterTop", logs.topScoresPanel.transform, "TOP");
			boards.FilterNearbyButton = Button3D("FilterNearby", logs.topScoresPanel.transform, "NEARBY");
			boards.TestDelay = 1f;

			logs.creditsPanel = Build.Child<UIPanel>("CreditsPanel", content);
			logs.creditsPanel.index = 4;
			BsLogsCredits credits = logs.creditsPanel.gameObject.AddComponent<BsLogsCredits>();
			credits.TitleSprite = Text("Title", logs.creditsPanel.transform);
			credits.TitleText = "#LOGS_CREDITS#";
			credits.creditsList = Build.Child<BsUICreditsList>("CreditsList", logs.creditsPanel.transform);
			credits.creditsList.scrollList = List("CreditsScroll", credits.creditsList.transform, UIScrollList.ORIENTATION.VERTICAL, 1.6f, 2f);
			credits.creditsList.scrollList.clipContents = false;
			credits.creditsList.prefabTitle = Load<UIListItemContainer>(CreditsTitlePath);
			credits.creditsList.prefabTitleNoNames = Load<UIListItemContainer>(CreditsTitleNoNamesPath);
			credits.creditsList.prefabNames = Load<UIListItemContainer>(CreditsNamesPath);

			Build.Fill(logs, 0);
			return root;
		}

		// The chapter ratings page inside the journal (ranks, points, time and fragments of a
		// chapter, or of the whole episode).
		private static BsRatingsPopulateChapter BuildRatingsChapter(Transform parent)
		{
			// No panel of its own: the journal's page shows it (its own panel would be dismissed
			// when it registers as a GUI).
			BsRatingsPopulateChapter ratings = Build.Child<BsRatingsPopulateChapter>("Ratings", parent);
			Build.Fill(ratings, 1);
			ratings.Unlocks = new BsDisplayedUnlock[0];
			ratings.BackgroundPanels = new GameObject[0];
			ratings.Headings = new SpriteText[0];
			return ratings;
		}

		private static GameObject BuildLogsButton(string name)
		{
			GameObject go = Obj(name, null);
			go.AddComponent<UIListItemContainer>();
			// In front of the side list's own collider, so a tap on it reaches the button.
			Button3D("Button", go.transform, "", 0.8f, 0.2f).transform.localPosition = new Vector3(0f, 0f, -0.02f);
			return go;
		}

		private static GameObject BuildRankRow()
		{
			GameObject go = Obj("RankRow", null);
			go.AddComponent<UIListItemContainer>();
			Box(go, 1.6f, 0.2f);
			BsLeaderboardRow row = go.AddComponent<BsLeaderboardRow>();
			SetField(row, "rankLabel", Text("Rank", go.transform));
			SetField(row, "nameLabel", Text("Name", go.transform));
			SetField(row, "scoreLabel", Text("Score", go.transform));
			GameObject[] difficulties = new GameObject[(int)BsDifficulties.Count];
			for (int i = 0; i < difficulties.Length; i++)
			{
				difficulties[i] = Obj("Difficulty" + i, go.transform);
			}
			SetField(row, "DifficultyButtons", difficulties);
			return go;
		}

		private static GameObject BuildCreditsEntry(string name)
		{
			GameObject go = Obj(name, null);
			go.AddComponent<UIListItemContainer>();
			Text("Text", go.transform);
			Box(go, 1.6f, 0.2f);
			return go;
		}

		// ---------------------------------------------------------------- the message dialog

		// The modal dialog: title and message, yes/no buttons (slid in by the dialog), the large
		// and small backgrounds, the aligned texts of a purchase offer and three unlock tiles.
		public static GameObject BuildMessageDialog()
		{
			GameObject root = Obj("MessageDialog", null);
			root.AddComponent<UIPanel>();
			BsMessageDialog dialog = root.AddComponent<BsMessageDialog>();
			// A menu shown again after the dialog goes back to what was before the dialog, not to it.
			dialog.ShouldStorePauseBack = false;
			Transform t = root.transform;
			dialog.InputBlocker = Obj("InputBlocker", t);
			dialog.SmallBackground = Obj("SmallBackground", t);
			dialog.LargeBackground = Obj("LargeBackground", t);
			dialog.Controls = Obj("Controls", t);
			Transform controls = dialog.Controls.transform;
			dialog.MessageTitle = Text("Title", controls);
			dialog.MessageLabel = Text("Message", controls);
			dialog.MessageLabel.maxWidth = 2f;
			dialog.YesButton = DialogButton("YesButton", controls, new Vector3(-0.4f, -0.3f, -0.3f));
			dialog.NoButton = DialogButton("NoButton", controls, new Vector3(0.4f, -0.3f, -0.3f));
			dialog.CenterButtonPos = Obj("CenterButtonPos", controls).transform;
			dialog.CenterButtonPos.localPosition = new Vector3(0f, -0.3f, -0.3f);
			dialog.Icon = Sprite<SimpleSprite>("Icon", controls);
			dialog.AlignedTextControls = Obj("AlignedText", t);
			dialog.LeftAlignedText = Text("Left", dialog.AlignedTextControls.transform);
			dialog.RightAlignedText = Text("Right", dialog.AlignedTextControls.transform);
			dialog.UnlockRoot = Obj("Unlocks", t);
			dialog.Unlocks = new BsDisplayedUnlock[3];
			for (int i = 0; i < dialog.Unlocks.Length; i++)
			{
				dialog.Unlocks[i] = BuildDisplayedUnlock("Unlock" + (i + 1), dialog.UnlockRoot.transform);
			}
			Build.Fill(dialog, 0);
			return root;
		}

		private static UIButton3DParent DialogButton(string name, Transform parent, Vector3 position)
		{
			UIButton3DParent button = Build.Child<UIButton3DParent>(name, parent);
			button.transform.localPosition = position;
			Button3D("Button", button.transform, name == "YesButton" ? "#BUTTON_YES#" : "#BUTTON_NO#");
			button.buttons = new UIButton3D[0];
			return button;
		}

		// An unlock tile of the dialog: the store tile with its button (a tap opens the store at
		// the unlocked thing) and challenge progress.
		private static BsDisplayedUnlock BuildDisplayedUnlock(string name, Transform parent)
		{
			GameObject go = Obj(name, parent);
			BsDisplayedUnlock unlock = go.AddComponent<BsDisplayedUnlock>();
			unlock.ScaleControl = Obj("ScaleControl", go.transform);
			unlock.icon = Sprite<SimpleSprite>("Icon", unlock.ScaleControl.transform);
			Text("Name", unlock.ScaleControl.transform);
			SetField(unlock, "txtName", go.GetComponentInChildren<SpriteText>());
			unlock.Lock = Sprite<PackedSprite>("Lock", unlock.ScaleControl.transform);
			unlock.ChallengeRoot = Obj("Challenge", go.transform);
			unlock.ProgressBar = Build.Child<UIProgressBar>("Progress", unlock.ChallengeRoot.transform);
			unlock.Button = Button3D("Button", go.transform, "", 0.4f, 0.4f);
			go.AddComponent<SyberioGreyscaleSprite>().rendererToGreyscale = unlock.icon.renderer;
			Build.Fill(unlock, 0);
			return unlock;
		}

		// ---------------------------------------------------------------- the popup hint

		// A hint bubble placed on the screen with a pointing hand on one of six sides.
		public static GameObject BuildPopup()
		{
			GameObject root = Obj("PopupMessage", null);
			BsPopupMessage popup = root.AddComponent<BsPopupMessage>();
			Transform t = root.transform;
			popup.ScreenPlacer = root.AddComponent<EZScreenPlacement>();
			popup.Background = Obj("Background", t);
			popup.Label = Text("Label", popup.Background.transform);
			popup.HandDownLeft = Obj("HandDownLeft", t);
			popup.HandDownRight = Obj("HandDownRight", t);
			popup.HandLeft = Obj("HandLeft", t);
			popup.HandRight = Obj("HandRight", t);
			popup.HandUpLeft = Obj("HandUpLeft", t);
			popup.HandUpRight = Obj("HandUpRight", t);
			popup.Faders = new FlashFade[] { popup.Background.AddComponent<FlashFade>() };
			popup.Width = 1f;
			popup.Height = 0.4f;
			Build.Fill(popup, 0);
			return root;
		}
	}
}
