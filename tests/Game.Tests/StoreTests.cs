// The store and menus in play (J9 pause menu and store, J10 inventory tray, J11 journal, J12
// dialogs and notices), run from the start into the first chapter as a new game.
using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StoreTests
	{
		// ------------------------------------------------------------ helpers

		// A new game in the first chapter, started as the main menu starts one, past the prologue's
		// full power (abilities at level 0), with the purse given.
		private static GameRun NewGame(int gold, int stones = 0, string dataDir = null)
		{
			GameRun run = new GameRun(dataDir: dataDir);
			// Every wait lets the frame loop run that much play time, so the checks after it see
			// what the call before it set off.
			run.Wait(2f);
			BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP1);
			run.Wait(3f);
			Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
			BSPlayerStats stats = BSPlayerStats.Instance;
			stats.FullPower = false;
			stats.Gold = gold;
			stats.SpiritStones = stones;
			return run;
		}

		private static void Tap(GameRun run, IUIObject control)
		{
			Assert.True(UIManager.HostTap(control), "could not tap " + control.gameObject.name);
			run.Wait(0.5f);
		}

		// A finger held on a control for the given seconds, then lifted on it.
		private static void Hold(GameRun run, IUIObject control, float seconds)
		{
			Assert.True(UIManager.HostPress(control), "could not press " + control.gameObject.name);
			run.Wait(seconds);
			UIManager.HostRelease(true);
			run.Wait(0.5f);
		}

		// The HUD's pause button, as the player opens the store in play.
		private static BsPauseMenu OpenStore(GameRun run)
		{
			Tap(run, BsHUD.Instance.pauseBtn.button);
			run.Wait(1.5f);
			Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
			return BsPauseMenu.Instance;
		}

		// The store opened from play at a page with the thing selected (the call the tray, the low
		// health button and the unlock dialog make).
		private static BsPauseMenu ShowInStore(GameRun run, BsPauseMenu.PausePage page, StoreItemInfo item)
		{
			BsPauseMenu menu = BsPauseMenu.Instance;
			menu.ShowPageAndItem(page, item);
			run.Wait(2f);
			Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
			Assert.Equal(page, menu.CurrentPage);
			// Only the first words are compared, so the title has to match the item's upper-cased,
			// localised name only up to its first space.
			Assert.Equal(L(item.DisplayableName.ToUpper()).Split(' ')[0], menu.txtItemTitle.Text.Split(' ')[0]);
			return menu;
		}

		// A text as the game's localised labels show it.
		private static string L(string text)
		{
			return SyberioLocalizationManager.SLocalizeString(text);
		}

		private static StoreItemInfoInv Item(InventoryItem.InventoryItemType type)
		{
			return BsStoreItemManager.InventoryItemsDictionary[type];
		}

		private static int Count(InventoryItem.InventoryItemType type)
		{
			// The inventory is indexed by the item type's integer value.
			return BSPlayerStats.Instance.ItemInventory[(int)type].InventoryCount;
		}

		private static BsMessageDialog Dialog
		{
			get { return BsMessageDialog.Instance; }
		}

		private static UIButton3D YesButton
		{
			get { return Dialog.YesButton.GetComponentInChildren<UIButton3D>(); }
		}

		private static UIButton3D NoButton
		{
			get { return Dialog.NoButton.GetComponentInChildren<UIButton3D>(); }
		}

		private static List<BsUIInventoryItem> Tiles(UIScrollList list)
		{
			List<BsUIInventoryItem> tiles = new List<BsUIInventoryItem>();
			for (int i = 0; i < list.Count; i++)
			{
				BsUIInventoryItem tile = list.GetItem(i) as BsUIInventoryItem;
				if (tile != null)
				{
					tiles.Add(tile);
				}
			}
			return tiles;
		}

		private static BsUIInventoryItem Tile(UIScrollList list, StoreItemInfo info)
		{
			// Gives null when no tile in the list shows that item.
			return Tiles(list).Find(t => t.ItemInfo == info);
		}

		private static int Shown<T>(T[] items) where T : StoreItemInfo
		{
			// Hidden entries get no row, so the expected row count leaves them out.
			return Array.FindAll(items, i => !i.Hidden).Length;
		}

		// ------------------------------------------------------------ J9 pause menu and store

		[Fact]
		public void J9_TheStorePagesListTheStoreDataAndAHeldBuyIsPaidAndSaved()
		{
			// A fresh save folder per run keeps other runs' saves out. It is deleted in the
			// finally block even when a check fails.
			string dir = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (GameRun run = NewGame(1000, 0, dir))
				{
					BsPauseMenu menu = OpenStore(run);
					Assert.Equal(BsPauseMenu.PausePage.Items, menu.CurrentPage);
					Assert.True(SyberioGame.Paused);
					// The store opens at the items page.
					Assert.Equal(Shown(BsStoreItemManager.InventoryItems), menu.ItemsList.ScrollList.Count);

					Tap(run, menu.btnTechniques.button);
					Assert.Equal(BsPauseMenu.PausePage.Techniques, menu.CurrentPage);
					Assert.Equal(Shown(BsStoreItemManager.TechItems), menu.TechniquesList.ScrollList.Count);
					// The items page's use button is slid off the screen, out of what the screen shows.
					Assert.DoesNotContain(L("#BUTTON_USE#"), SpriteText.AllVisibleTexts());
					Tap(run, menu.btnUpgrades.button);
					Assert.Equal(BsPauseMenu.PausePage.Upgrades, menu.CurrentPage);
					Assert.Equal(Shown(BsStoreItemManager.UpgradeItems), menu.UpgradesList.ScrollList.Count);
					Tap(run, menu.btnAttachments.button);
					Assert.Equal(BsPauseMenu.PausePage.Attachments, menu.CurrentPage);
					Assert.Equal(Shown(BsStoreItemManager.EquipmentItems), menu.AttachmentsList.ScrollList.Count);
					Tap(run, menu.btnGetGold3DButton);
					Assert.Equal(BsPauseMenu.PausePage.GoldBundles, menu.CurrentPage);
					Assert.Equal(Shown(BsStoreItemManager.GoldBundleItems), menu.GoldBundlesList.ScrollList.Count);
					Tap(run, menu.btnJournal.button);
					Assert.Equal(BsPauseMenu.PausePage.Journal, menu.CurrentPage);
					Assert.True(BsLogsMenu.Instance.IsVisible);
					Tap(run, menu.btnOptions.button);
					Assert.Equal(BsPauseMenu.PausePage.Options, menu.CurrentPage);
					Assert.False(BsLogsMenu.Instance.IsVisible);

					Tap(run, menu.btnItems.button);
					Assert.Equal(L("#ITEM_SMALLREMEDY#"), menu.txtItemTitle.Text);
					// The held buy takes 1000 - 150 = 850 gold and adds one remedy, which the
					// tile's count shows.
					Assert.Equal("150 GOLD", menu.btnBuyOneSmall.Text);
					Hold(run, menu.btnBuyOneSmall, 1.2f);
					Assert.Equal(850, BSPlayerStats.Instance.Gold);
					Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));
					Assert.Equal("1", Tile(menu.ItemsList.ScrollList, Item(InventoryItem.InventoryItemType.SmallRemedy)).txtQty.Text);

					Tap(run, menu.btnReturn.button);
					run.Wait(1.5f);
					Assert.IsType<BsNavHUD>(BsGUIManager.Instance.CurrentGUI);
					Assert.False(SyberioGame.Paused);
				}
				// A second run on the same folder starts from what the first one saved, so the
				// purchase has to have been written out.
				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(2f);
					Assert.Equal(850, BSPlayerStats.Instance.Gold);
					Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));
				}
			}
			finally
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		/// <summary>
		/// The purchase time is 1 s. A 0.5 s hold ends before it and buys nothing; a 1.2 s hold
		/// passes it and pays 150 of the 1000 gold.
		/// </summary>
		[Theory]
		[InlineData(0.5f, false)]
		[InlineData(1.2f, true)]
		public void J9_AHoldShorterThanThePurchaseTimeBuysNothing(float seconds, bool bought)
		{
			using (GameRun run = NewGame(1000))
			{
				BsPauseMenu menu = OpenStore(run);
				Assert.Equal(1f, menu.holdToPurchase.PurchaseTime);
				Hold(run, menu.btnBuyOneSmall, seconds);
				Assert.Equal(bought ? 850 : 1000, BSPlayerStats.Instance.Gold);
				Assert.Equal(bought ? 1 : 0, Count(InventoryItem.InventoryItemType.SmallRemedy));
			}
		}

		// Each thing is paid in its own currency at its own price; an upgrade's currency can change
		// with its level (Static Barrier's third level costs spirit stones).
		[Theory]
		[InlineData("item", 150, 0)]
		[InlineData("deck", 0, 10)]
		[InlineData("upgrade", 1000, 0)]
		[InlineData("upgradeLevel3", 0, 3)]
		[InlineData("health", 0, 2)]
		public void J9_BuyingPaysThePriceInItsCurrency(string what, int goldPaid, int stonesPaid)
		{
			// The purse of 10000 gold and 50 stones covers every row. The end checks take each
			// row's price from it, e.g. 10000 - 1000 = 9000 after the upgrade.
			using (GameRun run = NewGame(10000, 50))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				switch (what)
				{
				case "item":
				{
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Items, Item(InventoryItem.InventoryItemType.SmallRemedy));
					Hold(run, menu.btnBuyOneSmall, 1.2f);
					Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));
					break;
				}
				case "deck":
				{
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Techniques, BsStoreItemManager.TechItemsDictionary[BsTechniques.ChargedShockwave]);
					Hold(run, menu.btnBuyInfinite, 1.2f);
					Assert.True(stats.hasTechniqueDeck(BsTechniques.ChargedShockwave));
					break;
				}
				case "upgrade":
				{
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.BladeBladeMaster]);
					Hold(run, menu.btnUpgrade, 1.2f);
					Assert.Equal(1, stats.GetUpgradeLevel(Upgrade.BladeBladeMaster));
					break;
				}
				case "upgradeLevel3":
				{
					// After the unlock, the two level-ups here bring it to level 2. The held buy
					// is then for the third level, which is priced in stones.
					stats.UnlockUpgrade(Upgrade.IronFistStaticBarrier, true);
					stats.UpgradeLevel(Upgrade.IronFistStaticBarrier, true);
					stats.UpgradeLevel(Upgrade.IronFistStaticBarrier, true);
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.IronFistStaticBarrier]);
					Assert.Contains("3 SPIRIT STONES", menu.btnUpgrade.Text);
					Hold(run, menu.btnUpgrade, 1.2f);
					Assert.Equal(3, stats.GetUpgradeLevel(Upgrade.IronFistStaticBarrier));
					break;
				}
				case "health":
				{
					float max = stats.MaxHealth;
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.NumAbilityUpgrades]);
					Hold(run, menu.btnUpgrade, 1.2f);
					// This entry's buy raises HealthUpgrades and with it MaxHealth.
					Assert.Equal(1, stats.HealthUpgrades);
					Assert.True(stats.MaxHealth > max);
					break;
				}
				}
				Assert.Equal(10000 - goldPaid, stats.Gold);
				Assert.Equal(50 - stonesPaid, stats.SpiritStones);
			}
		}

		// A weapon is bought on the attachments page, then equipped on the player; the stock
		// weapon is owned from the start and equipped.
		[Fact]
		public void J9_AnAttachmentIsBoughtThenEquipped()
		{
			using (GameRun run = NewGame(10000))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				Assert.Equal(BsEquipmentItems.Sixblade, player.GetEquippedItems()[BsEquipmentSlots.RightHand]);
				StoreItemInfoEquipment soulshank = BsStoreItemManager.EquipmentItemsDictionary[BsEquipmentItems.Soulshank];
				// The store opens at its item pages; the attachments page is a tap away.
				BsPauseMenu menu = OpenStore(run);
				Tap(run, menu.btnAttachments.button);
				// The tap shows the attachments page; this call then selects Soulshank on it.
				menu.ShowPageAndItem(BsPauseMenu.PausePage.Attachments, soulshank);
				run.Wait(1f);
				Assert.Equal(L("#EQUIP_SOULSHANK#"), menu.txtItemTitle.Text);
				Assert.False(stats.HasEquipment(BsEquipmentItems.Soulshank));
				Assert.Equal(0f, menu.btnBuyOneLarge.transform.localPosition.y);
				// The price carries colour tags around it. Buying it leaves 10000 - 8000 = 2000
				// gold.
				Assert.Equal("[#F2D02F]8,000 GOLD[#FFFFFF]", menu.btnBuyOneLarge.Text);
				Hold(run, menu.btnBuyOneLarge, 1.2f);
				Assert.Equal(2000, stats.Gold);
				Assert.True(stats.HasEquipment(BsEquipmentItems.Soulshank));

				// The equip button is in place and live once the weapon is owned. Equipping costs
				// nothing (gold stays 2000) and greys the button.
				Assert.Equal(0f, menu.btnEquip.transform.localPosition.y);
				Assert.False(menu.btnEquip.Grey);
				Hold(run, menu.btnEquip, 1.2f);
				Assert.Equal(BsEquipmentItems.Soulshank, player.GetEquippedItems()[BsEquipmentSlots.RightHand]);
				Assert.True(menu.btnEquip.Grey);
				Assert.Equal(2000, stats.Gold);
			}
		}

		// A locked item offers only its unlock (at the unlock price, with one given free); then it
		// is sold at its own price.
		[Fact]
		public void J9_ALockedItemIsUnlockedBeforeItIsSold()
		{
			using (GameRun run = NewGame(5000))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				StoreItemInfoInv elixir = Item(InventoryItem.InventoryItemType.MinorElixer);
				Assert.False(elixir.Unlocked);
				BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Items, elixir);
				// The buy button is moved down out of sight, the unlock button is up.
				Assert.True(menu.btnBuyOneSmall.transform.localPosition.y < -0.5f);
				Assert.Equal(0f, menu.btnUnlock.transform.localPosition.y);
				Assert.Equal("1,500 GOLD", menu.btnUnlock.Text);

				Hold(run, menu.btnUnlock, 1.2f);
				// The extra wait lets the unlock finish before the buttons are checked.
				run.Wait(2f);
				Assert.True(elixir.Unlocked);
				// The unlock costs 1500 (5000 - 1500 = 3500) and gives one elixir. The buy at 600
				// leaves 2900 and makes two.
				Assert.Equal(3500, stats.Gold);
				Assert.Equal(1, Count(InventoryItem.InventoryItemType.MinorElixer));
				Assert.Equal(0f, menu.btnBuyOneSmall.transform.localPosition.y);
				Assert.True(menu.btnUnlock.transform.localPosition.y < -0.5f);
				Assert.Equal("600 GOLD", menu.btnBuyOneSmall.Text);
				Hold(run, menu.btnBuyOneSmall, 1.2f);
				Assert.Equal(2900, stats.Gold);
				Assert.Equal(2, Count(InventoryItem.InventoryItemType.MinorElixer));
			}
		}

		// An owned technique deck is not sold again, nor an ability past its last level.
		[Theory]
		[InlineData("deck")]
		[InlineData("upgrade")]
		public void J9_WhatIsOwnedOrAtItsCapIsNotSoldAgain(string what)
		{
			using (GameRun run = NewGame(10000, 50))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				BsPauseMenuPurchaseButton button;
				if (what == "deck")
				{
					StoreItemInfoTech tech = BsStoreItemManager.TechItemsDictionary[BsTechniques.ChargedShockwave];
					// The deck is bought outright before the store is opened, so the store shows
					// it as owned.
					Assert.True(stats.BuyInfiniteTechnique(tech, true));
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Techniques, tech);
					button = menu.btnBuyInfinite;
				}
				else
				{
					// Each level-up must succeed up to the cap, so the store shows the ability as
					// fully upgraded.
					int max = BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount;
					for (int i = 0; i < max; i++)
					{
						Assert.True(stats.UpgradeLevel(Upgrade.BladeBladeMaster, true));
					}
					BsPauseMenu menu = ShowInStore(run, BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.BladeBladeMaster]);
					Assert.Equal(L("#BUTTON_FULLY_UPGRADED#"), menu.BtnUpgradeUpgradeTxt.Text);
					button = menu.btnUpgrade;
				}
				Assert.True(button.Grey);
				// The press result is not asserted, as Hold would do, because a grey button may
				// refuse the press. Either way nothing may be paid.
				UIManager.HostPress(button);
				run.Wait(1.2f);
				UIManager.HostRelease(true);
				run.Wait(0.5f);
				Assert.Equal(10000, stats.Gold);
				Assert.Equal(50, stats.SpiritStones);
				if (what == "upgrade")
				{
					Assert.Equal(BsGame.Instance.GameplaySettings.UpgradeSettings.AbilityUpgradeMaxCount, stats.GetUpgradeLevel(Upgrade.BladeBladeMaster));
				}
			}
		}

		// Too little of the currency opens the dialog whose "get more" answer leads to the bundle
		// page, with the first bundle giving enough of that currency selected.
		[Theory]
		[InlineData(BsIAP.Gold, "#MESSAGE_NOT_ENOUGH_GOLD_HEADING#", "#IAP_GOLD_SMALL#")]
		[InlineData(BsIAP.SpiritStone, "#MESSAGE_NOT_ENOUGH_STONE_HEADING#", "#IAP_STONES_SMALL#")]
		public void J9_TooLittleCurrencyOpensTheDialogThatLeadsToTheBundles(BsIAP currency, string heading, string bundle)
		{
			// 100 gold is under the remedy's 150. The single stone is too few for the upgrade in
			// the other row.
			using (GameRun run = NewGame(100, 1))
			{
				BsPauseMenu menu;
				if (currency == BsIAP.Gold)
				{
					menu = ShowInStore(run, BsPauseMenu.PausePage.Items, Item(InventoryItem.InventoryItemType.SmallRemedy));
					Hold(run, menu.btnBuyOneSmall, 1.2f);
				}
				else
				{
					menu = ShowInStore(run, BsPauseMenu.PausePage.Upgrades, BsStoreItemManager.UpgradeItemsDictionary[Upgrade.VitalitySpirit]);
					Hold(run, menu.btnUpgrade, 1.2f);
				}
				Assert.True(Dialog.IsVisible);
				Assert.Equal(L(heading), Dialog.MessageTitle.Text);
				// The purse is untouched while the dialog is up.
				Assert.Equal(100, BSPlayerStats.Instance.Gold);
				Assert.Equal(1, BSPlayerStats.Instance.SpiritStones);

				Tap(run, YesButton);
				run.Wait(2f);
				Assert.False(Dialog.IsVisible);
				Assert.Equal(BsPauseMenu.PausePage.GoldBundles, menu.CurrentPage);
				Assert.Equal(L(bundle), menu.txtItemTitle.Text);
			}
		}

		// A gold bundle is bought through the in-app purchase manager and the store's billing,
		// which answers unpaid: no gold. Only this test's own switch makes it answer paid.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void J9_AGoldBundleIsBoughtThroughTheBillingWhichAnswersUnpaid(bool paid)
		{
			// The switch is static. It is reset in the finally block so later tests get the unpaid
			// answer even when a check here fails.
			Billing.BillingService.AnswerPurchasesAsPaidForTests(paid);
			try
			{
				using (GameRun run = NewGame(100))
				{
					BsPauseMenu menu = OpenStore(run);
					Tap(run, menu.btnGetGold3DButton);
					Assert.Equal(BsPauseMenu.PausePage.GoldBundles, menu.CurrentPage);
					Assert.Equal(L("#IAP_GOLD_SMALL#"), menu.txtItemTitle.Text);
					Assert.Equal("$0.99", menu.btnBuyOneLarge.Text);
					Hold(run, menu.btnBuyOneLarge, 1.2f);
					run.Wait(2f);
					string queue = Path.Combine(SyberioUtils.SaveDataPath, BSPlayerStats.SaveQueueFileName);
					if (paid)
					{
						// 100 + 5000 = 5100 gold. The paid purchase also writes the save queue
						// file.
						Assert.Equal(5100, BSPlayerStats.Instance.Gold);
						Assert.True(File.Exists(queue));
					}
					else
					{
						Assert.Equal(100, BSPlayerStats.Instance.Gold);
						// An unpaid answer adds no gold and writes no queue file; the billing
						// error shows upper-cased in the dialog.
						Assert.False(File.Exists(queue));
						Assert.True(Dialog.IsVisible);
						Assert.Equal(Billing.BillingService.NotPaidError.ToUpper(), Dialog.MessageLabel.Text);
					}
				}
			}
			finally
			{
				Billing.BillingService.AnswerPurchasesAsPaidForTests(false);
			}
		}

		// ------------------------------------------------------------ J10 inventory tray

		[Fact]
		public void J10_TheHUDButtonsOpenTheTrayWithCountsAndATapUsesOne()
		{
			using (GameRun run = NewGame(0))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				// Two remedies and 40 health, so a use has something to heal and leaves one.
				stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallRemedy].InventoryCount = 2;
				stats.Health = 40f;

				Tap(run, BsHUD.Instance.playerHUD.itemButton.itemButton);
				BsInventory tray = BsInventory.Instance;
				Assert.Equal(BsInventory.State.Items, tray.CurrentState);
				// The small remedy is the first tile on the items tray.
				BsUIInventoryItem remedy = Tiles(tray.HorizontalItemList)[0];
				Assert.Equal("#ITEM_SMALLREMEDY#", remedy.ItemInfo.Name);
				Assert.Equal("2", remedy.txtQty.Text);
				Tap(run, remedy.GetComponentInChildren<UIButton>());
				Assert.Equal(BsInventory.State.Hidden, tray.CurrentState);
				Assert.True(player.CurHealth > 40f);
				Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));

				// Techniques: the card button in combat.
				stats.TechsEnabled = true;
				stats.UnlockTechnique(BsTechniques.ChargedShockwave, true);
				StoreItemInfoTech shockwave = BsStoreItemManager.TechItemsDictionary[BsTechniques.ChargedShockwave];
				// Two single buys give the card count of 2 that the tray shows.
				stats.BuySingleTechnique(shockwave, true);
				stats.BuySingleTechnique(shockwave, true);
				// The card button is for combat, so the combat is started and spirit filled before
				// the tap.
				GameObject.Find(Combat.StartTriggerName).GetComponent<BsTrigger>().Trigger();
				run.Wait(3f);
				stats.Spirit = stats.MaxSpirit;
				run.Wait(0.5f);
				Tap(run, BsHUD.Instance.playerHUD.cardButton.cardButton);
				Assert.Equal(BsInventory.State.Techniques, tray.CurrentState);
				BsUIInventoryItem card = Tile(tray.HorizontalItemList, shockwave);
				Assert.Equal("2", card.txtQty.Text);
				Tap(run, card.GetComponentInChildren<UIButton>());
				Assert.Equal(BsInventory.State.Hidden, tray.CurrentState);
				Assert.IsType<BsTechChargedShockwave>(player.CurrentTechnique);
			}
		}

		// An item not owned offers to buy it: yes buys and uses it, no buys nothing and reopens
		// the tray.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void J10_AnItemNotOwnedOpensTheBuyDialog(bool yes)
		{
			using (GameRun run = NewGame(1000))
			{
				PlayerController player = PlayerController.Instance;
				BSPlayerStats.Instance.Health = 40f;
				Tap(run, BsHUD.Instance.playerHUD.itemButton.itemButton);
				BsInventory tray = BsInventory.Instance;
				BsUIInventoryItem big = Tile(tray.HorizontalItemList, Item(InventoryItem.InventoryItemType.BigRemedy));
				Assert.Equal(0, Count(InventoryItem.InventoryItemType.BigRemedy));
				// Scrolls the tile into view so the tap reaches it.
				tray.HorizontalItemList.ScrollToItem(big, 0f);
				Tap(run, big.GetComponentInChildren<UIButton>());
				Assert.True(Dialog.IsVisible);
				// The purse and the price, one per line; a yes leaves 1000 - 400 = 600.
				Assert.Equal("1,000 GOLD\n400 GOLD", Dialog.RightAlignedText.Text);

				Tap(run, yes ? YesButton : NoButton);
				run.Wait(1.5f);
				Assert.False(Dialog.IsVisible);
				if (yes)
				{
					Assert.Equal(600, BSPlayerStats.Instance.Gold);
					Assert.True(player.CurHealth > 40f);
					Assert.False(tray.IsOpen);
				}
				else
				{
					Assert.Equal(1000, BSPlayerStats.Instance.Gold);
					Assert.Equal(40f, player.CurHealth);
					Assert.Equal(BsInventory.State.Items, tray.CurrentState);
				}
				// Yes buys the remedy and uses it at once, so the count stays 0 either way.
				Assert.Equal(0, Count(InventoryItem.InventoryItemType.BigRemedy));
			}
		}

		// ------------------------------------------------------------ J11 journal

		[Fact]
		public void J11_TheJournalShowsHelpRatingsCreditsAndLeaderboards()
		{
			using (GameRun run = NewGame(0))
			{
				BsPauseMenu menu = OpenStore(run);
				Tap(run, menu.btnJournal.button);
				BsLogsMenu logs = BsLogsMenu.Instance;
				Assert.Equal(BsLogsMenu.MenuState.HELP, logs.CurrentState);
				Assert.Contains(L("#LOGS_HELP#"), SpriteText.AllVisibleTexts());

				// Set before the episode page opens, so its chapter rows reflect it.
				BSPlayerStats.Instance.HighestUnlockedChapter = BsChapters.EP1_CP3;
				Tap(run, ((UIListItemContainer)logs.LeftScrollList.GetItem(1)).GetComponentInChildren<UIButton3D>());
				Assert.Equal(BsLogsMenu.MenuState.EPISODE1, logs.CurrentState);
				BsLogsRatings ratings = logs.episode1Panel.GetComponent<BsLogsRatings>();
				Assert.Equal(BsLogsRatings.RatingState.EPISODE, ratings.CurrentState);
				// Rows are help (0), episode (1), chapters 1 to 6 (2 to 7) and credits (8): 3 + 6.
				// Row 3 is chapter 2.
				Assert.Equal(3 + 6, logs.LeftScrollList.Count);
				Tap(run, ((UIListItemContainer)logs.LeftScrollList.GetItem(3)).GetComponentInChildren<UIButton3D>());
				Assert.Equal(BsChapters.EP1_CP2, ratings.CurrentChapter);
				Assert.Equal("Chapter 2 ratings", ratings.TitleSprite.Text);
				Assert.Equal(L("#HEADING_CHAPTER# 2 - #RATING_HEADING_COMPLETE#"), ratings.RatingsChapter.ChapterName.Text);
				// Chapters past the highest unlocked one are not offered.
				Assert.False(((UIListItemContainer)logs.LeftScrollList.GetItem(5)).GetComponentInChildren<UIButton3D>().controlIsEnabled);

				UIListItemContainer credits = (UIListItemContainer)logs.LeftScrollList.GetItem(logs.LeftScrollList.Count - 1);
				Tap(run, credits.GetComponentInChildren<UIButton3D>());
				Assert.Equal(BsLogsMenu.MenuState.CREDITS, logs.CurrentState);
				BsUICreditsList list = logs.creditsPanel.GetComponent<BsLogsCredits>().creditsList;
				// An entry gives a title and a names row; those limited to Tegra or iOS devices are left
				// out here.
				int expected = 0;
				foreach (BsUICreditsList.CreditsEntry entry in list.creditsData)
				{
					if (entry.LimitedTo != "Tegra" && entry.LimitedTo != "iOS")
					{
						// An entry with a title and names adds two rows, with only one of them one
						// row, with neither none.
						expected += (string.IsNullOrEmpty(entry.Title) ? 0 : 1) + (entry.Names != null && entry.Names.Length > 0 ? 1 : 0);
					}
				}
				Assert.True(expected > 0);
				Assert.Equal(expected, list.scrollList.Count);
				Assert.Equal(L(list.creditsData[0].Title), ((UIListItemContainer)list.scrollList.GetItem(0)).Text);

				// The leaderboards page opens when a sign-in completes; it draws its sample rows.
				GorillaGraphManager.Instance.OnSignInComplete(GorillaGraphManager.Result.Success);
				run.Wait(2f);
				Assert.Equal(BsLogsMenu.MenuState.TOPSCORES, logs.CurrentState);
				BsLogsLeaderboards boards = logs.topScoresPanel.GetComponent<BsLogsLeaderboards>();
				Assert.Equal(18, boards.ListRankButtons.Count);
				Assert.Contains(SpriteText.AllVisibleTexts(), t => t.StartsWith("Player"));
				// The wait dialog closed over the journal, which stays in the store.
				Assert.False(Dialog.IsVisible);
				Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
				Assert.True(logs.IsVisible);
			}
		}

		// Each chapter's button shows that chapter's ratings.
		[Theory]
		[InlineData(1)]
		[InlineData(4)]
		[InlineData(6)]
		public void J11_EachChapterButtonShowsItsOwnRatings(int chapter)
		{
			using (GameRun run = NewGame(0))
			{
				// Unlocks every chapter so each chapter row can be tapped.
				BSPlayerStats.Instance.HighestUnlockedChapter = BsChapters.Count;
				BsPauseMenu menu = OpenStore(run);
				Tap(run, menu.btnJournal.button);
				BsLogsMenu logs = BsLogsMenu.Instance;
				Tap(run, ((UIListItemContainer)logs.LeftScrollList.GetItem(1)).GetComponentInChildren<UIButton3D>());
				// Chapter rows start at index 2, so chapter 4 is row 5. The chapter enum starts at
				// 0, so chapter 4 is value 3.
				UIListItemContainer button = (UIListItemContainer)logs.LeftScrollList.GetItem(1 + chapter);
				Assert.Equal(L("#HEADING_CHAPTER# " + chapter), button.Text);
				Tap(run, button.GetComponentInChildren<UIButton3D>());
				BsLogsRatings ratings = logs.episode1Panel.GetComponent<BsLogsRatings>();
				Assert.Equal((BsChapters)(chapter - 1), ratings.CurrentChapter);
				Assert.Equal("Chapter " + chapter + " ratings", ratings.TitleSprite.Text);
			}
		}

		// ------------------------------------------------------------ J12 dialogs and notices

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void J12_TheDialogRunsTheCallbackOfTheButtonTapped(bool yes)
		{
			using (GameRun run = NewGame(0))
			{
				string answer = null;
				Dialog.Show("#MESSAGE_QUIT_GAME#", BsMessageDialog.ButtonCombination.YesNo, () => answer = "yes", () => answer = "no");
				run.Wait(0.5f);
				Assert.True(Dialog.IsVisible);
				Assert.Equal("YES", YesButton.GetComponentInChildren<SpriteText>().Text);
				Assert.Equal("NO", NoButton.GetComponentInChildren<SpriteText>().Text);
				Assert.False(PlayerController.Instance.InputEnabled);
				Tap(run, yes ? YesButton : NoButton);
				// The callback has not run yet right after the tap; it runs within the next
				// second, as the dialog closes.
				Assert.Null(answer);
				run.Wait(1f);
				Assert.Equal(yes ? "yes" : "no", answer);
				Assert.False(Dialog.IsVisible);
				Assert.True(PlayerController.Instance.InputEnabled);
			}
		}

		// Using small remedies completes the Minor Elixir's challenge: it is unlocked and shown in
		// the unlock dialog, whose tile opens the store at it. An unlock queued while a dialog is up
		// waits for it to close; one still waiting is saved and shown after a restart.
		[Fact]
		public void J12_UnlocksAreQueuedSavedAndShownInTheUnlockDialog()
		{
			string dir = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (GameRun run = NewGame(0, 0, dir))
				{
					BSPlayerStats stats = BSPlayerStats.Instance;
					// The challenge's count is how many remedies have to be used, so exactly that
					// many are given.
					int challenge = Item(InventoryItem.InventoryItemType.MinorElixer).Challenge.Value;
					stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallRemedy].InventoryCount = challenge;
					stats.Health = 10f;
					BsPauseMenu menu = OpenStore(run);
					for (int i = 0; i < challenge; i++)
					{
						// Health is knocked down before every use so each remedy has health to
						// restore.
						stats.Health = 10f;
						Hold(run, menu.btnUse, 1.2f);
					}
					Assert.Equal(0, Count(InventoryItem.InventoryItemType.SmallRemedy));
					run.Wait(2f);
					Assert.True(Item(InventoryItem.InventoryItemType.MinorElixer).Unlocked);
					Assert.True(Dialog.IsVisible);
					Assert.Equal(L("#MESSAGE_UNLOCK_TITEL#"), Dialog.MessageTitle.Text);
					Assert.Equal("#ITEM_MINORELIXER#", Dialog.Unlocks[0].ItemInfo.Name);

					// Queued while the dialog is up: it waits, then shows when the dialog closes.
					Dialog.ShowForUpgradeUnlocked(Upgrade.IronFistHaymaker);
					Assert.True(Dialog.HasPendingUnlockNotifications);
					// The tile's tap opens the store at the elixir and closes the dialog, which
					// lets the waiting Haymaker unlock show next.
					Tap(run, Dialog.Unlocks[0].Button);
					run.Wait(2.5f);
					Assert.Equal(BsPauseMenu.PausePage.Items, menu.CurrentPage);
					Assert.Equal(L("#ITEM_MINORELIXER#"), menu.txtItemTitle.Text);
					Assert.False(Dialog.HasPendingUnlockNotifications);
					Assert.True(Dialog.IsVisible);
					Assert.Equal("#UPGRADE_IRONFISTHAYMAKER#", Dialog.Unlocks[0].ItemInfo.Name);

					// One still waiting when the game is left.
					Dialog.ShowForTechniqueUnlocked(BsTechniques.BurningBlade);
					Assert.True(Dialog.HasPendingUnlockNotifications);
				}
				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(2f);
					Assert.True(Dialog.HasPendingUnlockNotifications);
					BsGame.Instance.StartGame(false, BsDifficulties.Easy, BsChapters.EP1_CP1);
					run.Wait(4f);
					Assert.False(Dialog.HasPendingUnlockNotifications);
					Assert.True(Dialog.IsVisible);
					Assert.Equal("#TECH_BURNINGBLADE#", Dialog.Unlocks[0].ItemInfo.Name);
				}
			}
			finally
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		// Gold, item, technique, shard, fragment and stone notices show one at a time in order, and
		// each ends so the next can show.
		[Fact]
		public void J12_TheNotificationBarShowsEachNoticeInTurn()
		{
			using (GameRun run = NewGame(0))
			{
				NotificationBar bar = NotificationBar.Instance;
				bar.DisplayGold(500);
				bar.DisplayItem(InventoryItem.InventoryItemType.SmallRemedy);
				bar.DisplayTechnique(BsTechniques.BurningBlade);
				bar.DisplayShard();
				bar.DisplayFragment(1);
				bar.DisplaySpiritStones(2);
				bar.DisplayAssembly();
				bar.DisplayMessage("#NOTIFICATION_LAST#");
				List<string> shown = new List<string>();
				// Polls every 0.05 s for at most 800 polls, i.e. 40 s, until the bar is idle. A
				// text seen on consecutive polls is recorded once.
				for (int i = 0; i < 800 && (bar.IsShowing || bar.HasQueue); i++)
				{
					run.Wait(0.05f);
					string text = bar.label.IsShowing ? bar.label.Text : null;
					if (!string.IsNullOrEmpty(text) && (shown.Count == 0 || shown[shown.Count - 1] != text))
					{
						shown.Add(text);
					}
				}
				Assert.False(bar.IsShowing);
				Assert.False(bar.HasQueue);
				// The expected texts are localised as the bar's label shows them.
				Assert.Equal(Array.ConvertAll(new[]
				{
					"Earned [#F2D02F]500 GOLD[#FFFFFF]",
					"Found [#E03C1B]#ITEM_SMALLREMEDY#[#FFFFFF]",
					"Found [#E03C1B]#TECH_BURNINGBLADE#[#FFFFFF]",
					"Found a barrier shard",
					"Found a spirit fragment",
					"Acquired [#52C6F2]2 SPIRIT STONES[#FFFFFF]",
					"#NOTIFICATION_LAST#",
				}, L), shown);
			}
		}

		// The store holds notices back; they show once play resumes.
		[Fact]
		public void J12_NoticesWaitWhileTheStoreIsOpen()
		{
			using (GameRun run = NewGame(0))
			{
				BsPauseMenu menu = OpenStore(run);
				NotificationBar bar = NotificationBar.Instance;
				bar.DisplayGold(500);
				// Four seconds in the store show nothing and keep the notice queued; after return,
				// five seconds let it show and end.
				run.Wait(4f);
				Assert.False(bar.IsShowing);
				Assert.True(bar.HasQueue);
				Tap(run, menu.btnReturn.button);
				run.Wait(5f);
				Assert.False(bar.HasQueue);
			}
		}

		[Fact]
		public void J12_APopupHintPointsAtItsPlaceUntilHidden()
		{
			using (GameRun run = NewGame(0))
			{
				BsPopupMessage popup = BsPopupMessage.Instance;
				Assert.False(popup.Visible);
				// The hand pointing down-right is the one shown, the up-left one stays hidden.
				popup.ShowMessage("#HINT_BLOCK#", new Vector2(200f, 120f), BsPopupMessage.ArrowDirection.DownRight, true);
				run.Wait(1f);
				Assert.True(popup.Visible);
				Assert.Equal("#HINT_BLOCK#", popup.VisibleMessage);
				Assert.True(popup.HandDownRight.activeInHierarchy);
				Assert.False(popup.HandUpLeft.activeInHierarchy);
				Assert.Contains("#HINT_BLOCK#", SpriteText.AllVisibleTexts());
				popup.HideMessage(false);
				run.Wait(0.5f);
				Assert.False(popup.Visible);
				Assert.DoesNotContain("#HINT_BLOCK#", SpriteText.AllVisibleTexts());
			}
		}
	}
}
