// Techniques, items and power-ups, death and retry, the chapter end and the tutorials (jobs
// J27-J31), from the start as the host joins them: the first chapter's player with his techniques
// (host/Tech.cs), the HUD's card and item buttons (host/Hud.cs), the inventory tray and store
// (host/GuiStore.cs), the game-over, ratings and overlay screens and the yard's tutorials
// (host/Tech.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TechTests
	{
		private const float Frame = 1f / 30f;

		// ------------------------------------------------------------ helpers

		// Boots, starts a new game at chapter one (as the main menu does) and waits for the yard.
		private static GameRun StartChapter(BsDifficulties difficulty = BsDifficulties.Medium, string dataDir = null)
		{
			GameRun run = new GameRun(dataDir: dataDir);
			run.Wait(2f);
			BsGame.Instance.StartGame(true, difficulty, BsChapters.EP1_CP1);
			run.Wait(3f);
			Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
			// The yard's start drains the new player; the fights here are tested at full power.
			BSPlayerStats.Instance.FullPower = true;
			PlayerController.Instance.ResetMoves();
			return run;
		}

		private static void Tap(GameRun run, IUIObject control)
		{
			Assert.True(UIManager.HostTap(control), "could not tap " + control.gameObject.name);
			run.Wait(Frame * 3f);
		}

		// The player walks into the yard's encounter and waits for its first enemies to stand.
		private static BsCombatController StartFight(GameRun run)
		{
			PlayerController.Instance.transform.position = GameObject.Find(Combat.StartTriggerName).transform.position;
			// Put past the barrier, as a relocation does (BsRelocatePlayerTriggerBehavior).
			PlayerController.Instance.collisionInfo.Reset();
			run.Wait(0.5f);
			BsCombatController combat = BsSceneController.Instance.CurrentController as BsCombatController;
			Assert.NotNull(combat);
			Assert.True(run.WaitUntil(() => Enemies(combat).Count > 0 && Enemies(combat).All(e => e.curStateName != "spawn"), 5f));
			return combat;
		}

		private static List<EnemyController> Enemies(BsCombatController combat)
		{
			return combat.enemies.Select(a => a.ActorController as EnemyController).Where(e => e != null && e.isAlive && e.gameObject.active).ToList();
		}

		// Techniques unlocked with one card each (the first, which needs no unlocking, given one).
		private static void GiveTechniques(params BsTechniques[] types)
		{
			BSPlayerStats stats = BSPlayerStats.Instance;
			stats.TechsEnabled = true;
			foreach (BsTechniques t in types)
			{
				stats.UnlockTechnique(t, true);
				if (stats.getTechniqueConsumable(t) == 0)
				{
					stats.BuySingleTechnique(BsStoreItemManager.TechItemsDictionary[t], true);
				}
			}
		}

		// The player taps the HUD's card button and the technique's card in the tray that opens.
		private static void CastFromTray(GameRun run, BsTechniques type)
		{
			BsInventory tray = BsInventory.Instance;
			Tap(run, BsHUD.Instance.playerHUD.cardButton.cardButton);
			Assert.Equal(BsInventory.State.Techniques, tray.CurrentState);
			BsUIInventoryItem card = TrayTile(tray, BsStoreItemManager.TechItemsDictionary[type]);
			Assert.True(card != null, "no card for " + type);
			tray.HorizontalItemList.ScrollToItem(card, 0f);
			run.Wait(Frame);
			Tap(run, card.GetComponentInChildren<UIButton>());
			Assert.Equal(BsInventory.State.Hidden, tray.CurrentState);
		}

		private static BsUIInventoryItem TrayTile(BsInventory tray, StoreItemInfo info)
		{
			UIScrollList list = tray.HorizontalItemList;
			for (int i = 0; i < list.Count; i++)
			{
				BsUIInventoryItem tile = list.GetItem(i) as BsUIInventoryItem;
				if (tile != null && tile.ItemInfo == info)
				{
					return tile;
				}
			}
			return null;
		}

		private static int Count(InventoryItem.InventoryItemType type)
		{
			return BSPlayerStats.Instance.ItemInventory[(int)type].InventoryCount;
		}

		// The player taps the HUD's item button and the item's tile in the tray that opens.
		private static void UseFromTray(GameRun run, InventoryItem.InventoryItemType type)
		{
			BsInventory tray = BsInventory.Instance;
			Tap(run, BsHUD.Instance.playerHUD.itemButton.itemButton);
			Assert.Equal(BsInventory.State.Items, tray.CurrentState);
			BsUIInventoryItem tile = TrayTile(tray, BsStoreItemManager.InventoryItemsDictionary[type]);
			Assert.NotNull(tile);
			tray.HorizontalItemList.ScrollToItem(tile, 0f);
			run.Wait(Frame);
			Tap(run, tile.GetComponentInChildren<UIButton>());
			Assert.Equal(BsInventory.State.Hidden, tray.CurrentState);
		}

		// The HUD's power-up badge showing this power-up, if any.
		private static BsBuffIndicator Badge(BsPowerup powerup)
		{
			return BsHUD.Instance.playerHUD.Powerups.FirstOrDefault(b => b.visible && b.powerup == powerup);
		}

		// ------------------------------------------------------------ J27 techniques

		// Each technique, cast in the fight from the HUD card and the tray, spends a card and its
		// spirit and does what it does: the blasts and strikes spend all the spirit on damage to
		// the enemies, the lasting ones change the player's damage dealt or taken, his health or
		// his moves while their spirit drains, and undo it when it runs out.
		[Fact]
		public void J27_EachTechniqueCastFromTheCardSpendsSpiritAndTakesEffect()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsCombatController combat = StartFight(run);
				// The enemies stand still (their AI off) so that only the techniques change health.
				Enemies(combat).ForEach(e => e.CurrentAI.enabled = false);
				GiveTechniques(Enumerable.Range(0, (int)BsTechniques.Count).Select(i => (BsTechniques)i).ToArray());
				GameObject dummy = Enemies(combat)[0].gameObject;
				// The player faces the first from within his auto-targeting reach.
				player.transform.position = dummy.transform.position + (player.transform.position - dummy.transform.position).normalized * 2f;
				player.RotateTo(dummy.transform.position);

				foreach (BsTechniques type in Enumerable.Range(0, (int)BsTechniques.Count).Select(i => (BsTechniques)i))
				{
					stats.Spirit = stats.MaxSpirit;
					stats.Health = 60f;
					// The enemies are kept standing for the next strikes.
					Enemies(combat).ForEach(e => e.CurHealth = e.MaxHealth);
					int cards = stats.getTechniqueConsumable(type);
					float enemyHealth = Enemies(combat).Sum(e => e.CurHealth);
					run.Wait(0.2f);
					CastFromTray(run, type);
					BsTechnique tech = player.CurrentTechnique;
					Assert.True(tech != null, type + " did not start: " + player.curStateName + " spirit " + stats.Spirit + " cards " + stats.getTechniqueConsumable(type) + " mode " + player.Mode + " target " + player.curTarget);
					Assert.Equal(type, tech.TechniqueType);
					Assert.True(run.WaitUntil(() => tech.HasCasted || player.CurrentTechnique == null, 3f), type + " never cast");
					Assert.Equal(cards - 1, stats.getTechniqueConsumable(type));

					switch (type)
					{
						case BsTechniques.ChargedShockwave:
						case BsTechniques.Impale:
						case BsTechniques.HandCannon:
							Assert.Equal(0f, stats.Spirit);
							Assert.True(run.WaitUntil(() => Enemies(combat).Sum(e => e.CurHealth) < enemyHealth, 2f), type + " hurt no enemy");
							break;
						case BsTechniques.SecondWind:
							Assert.Equal(stats.MaxSpirit - 1f, stats.Spirit, 2);
							Assert.Equal(60f + (stats.MaxHealth - 60f) * 0.5f, stats.Health, 1);
							break;
						case BsTechniques.BurningBlade:
							Assert.Equal(10f * 1.5f + 2f, player.ApplyDamageDealtModifiers(10f, dummy, DamageType.HeavyMelee), 3);
							Assert.Equal(10f, player.ApplyDamageDealtModifiers(10f, dummy, DamageType.LightRanged), 3);
							break;
						case BsTechniques.IncendiaryRounds:
							Assert.Equal(10f * 1.5f + 3f, player.ApplyDamageDealtModifiers(10f, dummy, DamageType.LightRanged), 3);
							Assert.Equal(10f, player.ApplyDamageDealtModifiers(10f, dummy, DamageType.LightMelee), 3);
							break;
						case BsTechniques.HollowPointRounds:
							float[] hits = Enumerable.Range(0, 30).Select(i => player.ApplyDamageDealtModifiers(10f, dummy, DamageType.LightRanged)).ToArray();
							Assert.Contains(10f * 2f + 5f, hits);
							Assert.Contains(10f, hits);
							break;
						case BsTechniques.Regeneration:
							player.ApplyDamageDealtModifiers(20f, dummy, DamageType.LightMelee);
							Assert.Equal(60f + 20f * 0.25f, stats.Health, 1);
							break;
						case BsTechniques.ChargedBarrier:
							Assert.Equal(5f, player.ApplyDamageTakenModifiers(10f, dummy, DamageType.LightMelee), 3);
							break;
						case BsTechniques.StaticRounds:
							Assert.True(player.moveModifiers.StaticRounds);
							break;
						case BsTechniques.UnrelentingAssault:
							Assert.True(player.moveModifiers.UnrelentingAssault);
							Assert.All(player.endingBasicHorizSlashes, e => Assert.Contains(player.startingBasicHorizSlashes[0], e.nextMoves));
							break;
					}

					if (tech.SpiritUseType == BsTechnique.TechniqueSpiritUseType.OverTime)
					{
						// It lasts while its spirit drains, then ends and is undone.
						float spirit = stats.Spirit;
						run.Wait(1f);
						Assert.Same(tech, player.CurrentTechnique);
						Assert.True(stats.Spirit < spirit, type + " drained no spirit");
						stats.Spirit = 0.05f;
						Assert.True(run.WaitUntil(() => player.CurrentTechnique == null, 2f), type + " never ended");
						Assert.True(run.WaitUntil(() => player.attachedEffects.All(e => e is BsPowerup), 1f), type + " left its effect on");
						Assert.False(player.moveModifiers.StaticRounds || player.moveModifiers.UnrelentingAssault);
						Assert.Equal(10f, player.ApplyDamageDealtModifiers(10f, dummy, DamageType.HeavyMelee), 3);
						Assert.Equal(10f, player.ApplyDamageTakenModifiers(10f, dummy, DamageType.LightMelee), 3);
					}
					Assert.True(run.WaitUntil(() => player.CurrentTechnique == null && player.curStateName != "castingTechnique", 3f));
					Assert.Contains(tech + " cast", run.Output);
				}
				Assert.Equal((int)BsTechniques.Count, stats.TutorialState.TechniquesCast);
			}
		}

		// A technique is refused when it is not unlocked (the tray does not list it), when no card
		// of it is held (its tile offers to buy one), when spirit is below the cast cost or the
		// player is not fighting (the card button is off), and while another runs; nothing is
		// spent.
		[Theory]
		[InlineData("Locked")]
		[InlineData("NoCard")]
		[InlineData("LowSpirit")]
		[InlineData("OutOfCombat")]
		[InlineData("AnotherRunning")]
		public void J27_ATechniqueIsRefusedWithoutUnlockCardSpiritOrFight(string why)
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsInventory tray = BsInventory.Instance;
				BsHUDPlayerCardBtn card = BsHUD.Instance.playerHUD.cardButton;
				const BsTechniques type = BsTechniques.SecondWind;
				stats.TechsEnabled = true;
				if (why != "OutOfCombat")
				{
					// The enemies stand still (their AI off): nothing but a cast changes health.
					Enemies(StartFight(run)).ForEach(e => e.CurrentAI.enabled = false);
				}
				if (why != "Locked")
				{
					stats.UnlockTechnique(type, true, false, why != "NoCard");
				}
				else
				{
					GiveTechniques(BsTechniques.ChargedShockwave);
				}
				if (why == "AnotherRunning")
				{
					GiveTechniques(BsTechniques.Regeneration);
					stats.Spirit = stats.MaxSpirit;
					CastFromTray(run, BsTechniques.Regeneration);
					Assert.True(run.WaitUntil(() => player.CurrentTechnique != null && player.CurrentTechnique.HasCasted, 3f));
				}
				stats.Spirit = why == "LowSpirit" ? BsGame.Instance.GameplaySettings.UpgradeSettings.TechniqueMinCastCost * 0.5f : stats.MaxSpirit;
				stats.Health = 60f;
				run.Wait(0.5f);
				BsTechnique running = player.CurrentTechnique;
				float spirit = stats.Spirit;
				int cards = stats.getTechniqueConsumable(type);

				switch (why)
				{
					case "Locked":
						Tap(run, card.cardButton);
						Assert.Equal(BsInventory.State.Techniques, tray.CurrentState);
						Assert.Null(TrayTile(tray, BsStoreItemManager.TechItemsDictionary[type]));
						Assert.NotNull(TrayTile(tray, BsStoreItemManager.TechItemsDictionary[BsTechniques.ChargedShockwave]));
						tray.Hide(false);
						break;
					case "NoCard":
						Tap(run, card.cardButton);
						BsUIInventoryItem tile = TrayTile(tray, BsStoreItemManager.TechItemsDictionary[type]);
						Assert.NotNull(tile);
						tray.HorizontalItemList.ScrollToItem(tile, 0f);
						run.Wait(Frame);
						Tap(run, tile.GetComponentInChildren<UIButton>());
						Assert.True(run.WaitUntil(() => BsMessageDialog.Instance.IsVisible, 1f));
						break;
					default:
						Assert.False(card.isCardButtonActive);
						Assert.False(card.cardButton.controlIsEnabled);
						UIManager.HostTap(card.cardButton);
						run.Wait(0.2f);
						Assert.False(tray.IsOpen);
						break;
				}
				// The cast the tray makes is refused too (with another running the card is the
				// only guard: the tray cannot be opened).
				if (why != "AnotherRunning")
				{
					player.UseTechnique(type);
				}
				run.Wait(2f);
				Assert.Equal(cards, stats.getTechniqueConsumable(type));
				Assert.Equal(60f, stats.Health);
				if (why == "AnotherRunning")
				{
					Assert.Same(running, player.CurrentTechnique);
				}
				else
				{
					Assert.Null(player.CurrentTechnique);
					Assert.Equal(spirit, stats.Spirit);
				}
				Assert.DoesNotContain("BsTechSecondWind cast", run.Output);
			}
		}

		// ------------------------------------------------------------ J28 items and power-ups

		// Remedies and tinctures from the tray restore health and spirit by the settings' amounts;
		// the power-ups change speed, damage dealt, damage taken and spirit gain for their time, a
		// badge on the HUD counting it down, and a second dose extends the first.
		[Fact]
		public void J28_ItemsRestoreBySettingsAndPowerUpsLastTheirTimeOnTheBuffBadges()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsItemSettings settings = BsGame.Instance.ItemSettings;
				foreach (InventoryItem.InventoryItemType type in new[] { InventoryItem.InventoryItemType.SmallRemedy, InventoryItem.InventoryItemType.BigRemedy,
					InventoryItem.InventoryItemType.SmallTincture, InventoryItem.InventoryItemType.BigTincture, InventoryItem.InventoryItemType.MolassesExtract,
					InventoryItem.InventoryItemType.SnakeOil, InventoryItem.InventoryItemType.RabbitsFoot, InventoryItem.InventoryItemType.LoadedDice })
				{
					stats.ItemInventory[(int)type].Unlocked = true;
					stats.ItemInventory[(int)type].InventoryCount = 2;
				}
				GameObject other = new GameObject("Someone");

				// Health and spirit.
				stats.Health = 20f;
				UseFromTray(run, InventoryItem.InventoryItemType.SmallRemedy);
				Assert.Equal(20f + settings.SmallRemedyRestoreAmount, stats.Health);
				UseFromTray(run, InventoryItem.InventoryItemType.BigRemedy);
				Assert.Equal(Mathf.Min(stats.MaxHealth, 20f + settings.SmallRemedyRestoreAmount + settings.BigRemedyRestoreAmount), stats.Health);
				Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));
				stats.Spirit = 0f;
				UseFromTray(run, InventoryItem.InventoryItemType.SmallTincture);
				Assert.Equal(settings.SmallTinctureRestoreAmount, stats.Spirit);
				UseFromTray(run, InventoryItem.InventoryItemType.BigTincture);
				Assert.Equal(settings.SmallTinctureRestoreAmount + settings.BigTinctureRestoreAmount, stats.Spirit);

				// Speed: its time from the settings, shown on a badge, extended by a second dose.
				float run0 = player.runSpeed;
				float walk0 = player.walkSpeed;
				UseFromTray(run, InventoryItem.InventoryItemType.MolassesExtract);
				BsPowerup speed = player.attachedPowerups.Single();
				Assert.IsType<BsPowerupMolassesExtract>(speed);
				Assert.Equal(run0 * settings.MolassesExtractSettings.BoostFactor, player.runSpeed, 3);
				Assert.Equal(walk0 * settings.MolassesExtractSettings.BoostFactor, player.walkSpeed, 3);
				Assert.True(player.moveModifiers.MolassesSpeedUp);
				run.Wait(1f);
				Assert.NotNull(Badge(speed));
				float limit = settings.MolassesExtractSettings.TimeLimit;
				run.Wait(limit / 2f - 1f);
				Assert.Equal(0.5f, Badge(speed).TimeRemaining.Value, 1);
				Assert.True(stats.UseItem(InventoryItem.InventoryItemType.MolassesExtract));
				Assert.Same(speed, player.attachedPowerups.Single());
				Assert.Equal(limit, speed.TimeRemaining, 0);
				run.Wait(limit - 1f);
				Assert.True(speed.Attached);
				Assert.Equal(run0 * settings.MolassesExtractSettings.BoostFactor, player.runSpeed, 3);
				run.Wait(2f);
				Assert.False(speed.Attached);
				Assert.Empty(player.attachedPowerups);
				Assert.Equal(run0, player.runSpeed, 3);
				Assert.Equal(walk0, player.walkSpeed, 3);
				Assert.False(player.moveModifiers.MolassesSpeedUp);
				Assert.Null(Badge(speed));

				// Damage dealt, damage taken and spirit gain, side by side on three badges.
				float gain0 = player.spiritGainMultiplier;
				UseFromTray(run, InventoryItem.InventoryItemType.SnakeOil);
				UseFromTray(run, InventoryItem.InventoryItemType.RabbitsFoot);
				UseFromTray(run, InventoryItem.InventoryItemType.LoadedDice);
				run.Wait(0.5f);
				Assert.Equal(3, player.attachedPowerups.Count);
				Assert.All(player.attachedPowerups, p => Assert.NotNull(Badge(p)));
				Assert.Equal(10f * settings.SnakeOilSettings.BoostFactor, player.ApplyDamageDealtModifiers(10f, other, DamageType.LightMelee), 3);
				Assert.Equal(0f, player.ApplyDamageTakenModifiers(10f, other, DamageType.HeavyMelee));
				Assert.Equal(settings.LoadedDiceSettings.SpiritGainMultiplier, player.spiritGainMultiplier);
				// Each runs out on its own time.
				float[] times = { settings.SnakeOilSettings.TimeLimit, settings.RabbitsFootSettings.TimeLimit, settings.LoadedDiceSettings.TimeLimit };
				run.Wait(times.Max() + 0.5f);
				Assert.Empty(player.attachedPowerups);
				Assert.Equal(10f, player.ApplyDamageDealtModifiers(10f, other, DamageType.LightMelee), 3);
				Assert.Equal(10f, player.ApplyDamageTakenModifiers(10f, other, DamageType.HeavyMelee), 3);
				Assert.Equal(gain0, player.spiritGainMultiplier);
				Assert.All(BsHUD.Instance.playerHUD.Powerups, b => Assert.False(b.visible));
			}
		}

		// ------------------------------------------------------------ J29 death and retry

		// The fight's start is a checkpoint. The player dies in it: the items he used since come
		// back (the gold he earned stays, an item he bought stays bought and its spirit stones
		// spent), the HUD fades to his health alone, and the retry reloads the scene from the
		// checkpoint with the fight on again and at least the retry health.
		[Fact]
		public void J29_DeathRollsBackToTheCheckpointAndTheRetryReloadsWithTheRetryHealth()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				stats.Health = 10f;
				stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallRemedy].InventoryCount = 2;
				stats.UnlockItem(InventoryItem.InventoryItemType.MajorElixer, true, false, false);
				stats.SpiritStones = 5;
				BsCombatController combat = StartFight(run);
				BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				run.Wait(0.5f);
				// Since the checkpoint: gold earned, a remedy used, a technique unlocked free (the yard's
				// unlock trigger).
				int remedies = Count(InventoryItem.InventoryItemType.SmallRemedy);
				int gold = stats.Gold;
				stats.AddGold(500, true, true);
				GameObject.Find("Unlocks").GetComponent<BsUnlockStoreItemTrigger>().OnTriggerActivated();
				Assert.True(stats.UseItem(InventoryItem.InventoryItemType.SmallRemedy));
				Assert.Equal(remedies - 1, Count(InventoryItem.InventoryItemType.SmallRemedy));
				// An elixir bought in the store for two spirit stones.
				BsPauseMenu menu = BsPauseMenu.Instance;
				menu.ShowPageAndItem(BsPauseMenu.PausePage.Items, BsStoreItemManager.InventoryItemsDictionary[InventoryItem.InventoryItemType.MajorElixer]);
				run.Wait(2f);
				Hold(run, menu.btnBuyOneSmall, 1.2f);
				Tap(run, menu.btnReturn.button);
				Assert.True(run.WaitUntil(() => !SyberioGame.Paused, 3f));

				// Death: the remedy comes back, the gold earned stays, the free unlock stays and costs
				// nothing, the elixir stays bought and paid for.
				player.TakeDamage(Enemies(combat)[0].gameObject, 1000f, 3, 0f, "", "", 0f, DamageType.HeavyMelee, false);
				Assert.True(run.WaitUntil(() => player.curStateName == "dead", 1f));
				Assert.False(player.isAlive);
				Assert.Equal(gold + 500, stats.Gold);
				Assert.True(stats.IsTechniqueUnlocked(BsTechniques.BurningBlade));
				Assert.Equal(remedies, Count(InventoryItem.InventoryItemType.SmallRemedy));
				Assert.Equal(1, Count(InventoryItem.InventoryItemType.MajorElixer));
				Assert.Equal(3, stats.SpiritStones);
				Assert.Equal(BsHUD.HUDState.HealthFadeOnly, BsHUD.Instance.currentState);
				Assert.True(UIManager.instance.blockInput);

				Assert.True(run.WaitUntil(() => run.Output.Contains("Retry"), 10f));
				Assert.True(run.WaitUntil(() => player == null && PlayerController.InstanceExists && BsSceneController.Instance.Initialized, 10f));
				run.Wait(1f);
				PlayerController again = PlayerController.Instance;
				Assert.True(again.isAlive);
				Assert.Equal(BsGame.Instance.GameplaySettings.UpgradeSettings.RetryMinHealth, stats.Health);
				Assert.Equal(gold + 500, stats.Gold);
				Assert.Equal(remedies, Count(InventoryItem.InventoryItemType.SmallRemedy));
				Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
				BsCombatController fight = BsSceneController.Instance.CurrentController as BsCombatController;
				Assert.NotNull(fight);
				Assert.Equal(Combat.EncounterName, fight.name);
				Assert.True(run.WaitUntil(() => Enemies(fight).Count == 2 && Enemies(fight).All(e => e.CurHealth == e.MaxHealth), 5f));
				Assert.False(UIManager.instance.blockInput);
				Assert.Equal(PlayerControllerMode.Combat, again.Mode);
			}
		}

		// The game-over screen over a fight (the GUI manager shows it as any screen): it tears the
		// scene down (the player's technique and power-ups end); its continue reloads the scene
		// from the last save (a retry for the tutorials' count), replay starts the chapter again
		// and quit goes back to the main menu.
		[Theory]
		[InlineData("ContinueButton")]
		[InlineData("ReplayButton")]
		[InlineData("QuitButton")]
		public void J29_TheGameOverScreenContinuesReplaysOrQuits(string button)
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				StartFight(run);
				BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				int retries = stats.TutorialState.Retries;

				BsGUIManager.Instance.ShowGUI(BsGameOverScreen.Instance);
				Assert.True(run.WaitUntil(() => BsGameOverScreen.Instance.IsVisible && !BsGameOverScreen.Instance.IsTransitioning(), 2f));
				Assert.Contains("TearDownScene", run.Output);
				Assert.Equal(BsHUD.HUDState.None, BsHUD.Instance.currentState);
				run.Run("press BsGameOverScreen/" + button);
				Assert.True(run.WaitUntil(() => !BsGameOverScreen.Instance.IsVisible, 3f));
				Assert.True(run.WaitUntil(() => player == null && (button == "QuitButton" ? BsMainMenu.Instance != null : PlayerController.InstanceExists && BsSceneController.Instance.Initialized), 8f));
				Assert.False(UIManager.instance.blockInput);
				switch (button)
				{
					case "ContinueButton":
						Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
						Assert.Equal(retries + 1, stats.TutorialState.Retries);
						Assert.Equal(Combat.EncounterName, BsSceneController.Instance.CurrentController.name);
						break;
					case "ReplayButton":
						Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
						Assert.Equal(retries, stats.TutorialState.Retries);
						Assert.IsType<BsNavigationController>(BsSceneController.Instance.CurrentController);
						Assert.Equal(BsChapters.EP1_CP1, stats.CurrentChapter);
						break;
					case "QuitButton":
						Assert.Equal("MainMenu", Application.loadedLevelName);
						break;
				}
			}
		}

		// ------------------------------------------------------------ J30 chapter end

		// The animation a sprite shows (its index in the sprite's animations).
		private static int ShownAnim(PackedSprite sprite)
		{
			System.Reflection.FieldInfo f = typeof(AutoSpriteBase).GetField("curAnimIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			return (int)f.GetValue(sprite);
		}

		// The player stands by one of the fight's enemies after another and casts charged
		// shockwaves on full spirit until they are all down.
		private static void Blast(GameRun run, BsCombatController combat)
		{
			BSPlayerStats stats = BSPlayerStats.Instance;
			PlayerController player = PlayerController.Instance;
			GiveTechniques(BsTechniques.ChargedShockwave);
			for (int i = 0; i < 12 && Enemies(combat).Count > 0; i++)
			{
				Assert.True(run.WaitUntil(() => Enemies(combat).All(e => e.curStateName != "spawn") && player.CurrentTechnique == null, 5f), "busy: " + player.CurrentTechnique + " " + player.curStateName + " " + string.Join(",", Enemies(combat).Select(e => e.curStateName)));
				List<EnemyController> enemies = Enemies(combat);
				if (enemies.Count == 0)
				{
					break;
				}
				player.transform.position = enemies[0].transform.position + Vector3.back;
				stats.Health = stats.MaxHealth;
				stats.Spirit = stats.MaxSpirit;
				if (stats.getTechniqueConsumable(BsTechniques.ChargedShockwave) == 0)
				{
					stats.BuySingleTechnique(BsStoreItemManager.TechItemsDictionary[BsTechniques.ChargedShockwave], true);
				}
				player.UseTechnique(BsTechniques.ChargedShockwave);
				run.Wait(2.5f);
			}
			Assert.True(run.WaitUntil(() => Enemies(combat).Count == 0, 3f), "left: " + string.Join(",", Enemies(combat).Select(e => e.name + " " + e.CurHealth + " " + e.curStateName + " " + e.transform.position)) + " player " + player.transform.position);
		}

		// The yard's fight won, then the player walks into the trigger that ends the chapter: the
		// chapter's combat, style and time are ranked by the rank settings of the difficulty and
		// chapter, the chapter's gold is paid and the next chapter unlocked and saved; the ratings
		// screen counts the results up (a tap skips to the end) and its next button brings the next
		// chapter's start screen, whose continue loads it.
		[Fact]
		public void J30_EndingTheChapterRanksItPaysItsGoldAndLeadsToTheNextChapter()
		{
			using (GameRun run = StartChapter(BsDifficulties.Hard))
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				BsCombatController combat = StartFight(run);
				Blast(run, combat);
				Assert.True(run.WaitUntil(() => Enemies(combat).Count == 2, 6f));
				Blast(run, combat);
				Assert.True(run.WaitUntil(() => BsSceneController.Instance.CurrentController is BsNavigationController, 10f));
				int combatPoints = (int)stats.GetMetric(BSPlayerMetric.MetricType.CombatRating).AccumulatedBattleValue;
				int stylePoints = (int)stats.GetMetric(BSPlayerMetric.MetricType.StyleRating).AccumulatedBattleValue;
				Assert.True(combatPoints > 0 && stylePoints > 0);
				run.Wait(1f);
				int gold = stats.Gold;
				PlayerController player = PlayerController.Instance;

				player.transform.position = GameObject.Find("NextChapter").transform.position;
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI is BsRatingsScreen, 2f));
				BsRatingsScreen screen = BsRatingsScreen.Instance;
				BsRatingsPopulateChapter page = screen.GetComponent<BsRatingsPopulateChapter>();
				Assert.Equal(BsChapters.EP1_CP1, screen.ChapterToShow);

				// Ranked by the hard chapter-one limits, paid and saved with the next chapter.
				float time = stats.GetCurrentCompletionTime(BsChapters.EP1_CP1, BsDifficulties.Hard);
				Assert.InRange(time, 5f, 30f);
				ChapterScoreRankInfo rank = BsGame.Instance.ChapterRankSettings.GetChapterScoreRankInfo(BsDifficulties.Hard, BsChapters.EP1_CP1, combatPoints, stylePoints, time);
				Assert.Equal(combatPoints + stylePoints + rank.TimePoints, rank.TotalPoints);
				Assert.Equal(3, rank.TimeRank);
				Assert.Equal(rank.TotalPoints, (int)stats.GetCurrentScore(BsChapters.EP1_CP1));
				Assert.Equal(combatPoints, (int)stats.GetCurrentScoreCombatRating(BsChapters.EP1_CP1, BsDifficulties.Hard));
				Assert.Equal(gold + rank.GoldEarned, stats.Gold);
				Assert.Equal(BsChapters.EP1_CP2, stats.CurrentChapter);
				Assert.Equal(BsChapters.EP1_CP2, stats.HighestUnlockedChapter);
				Assert.Equal(0, (int)stats.GetMetric(BSPlayerMetric.MetricType.CombatRating).AccumulatedBattleValue);
				BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				Assert.Contains("\"currentChapter\":\"EP1_CP2\"", File.ReadAllText(Path.Combine(run.DataDir, "SaveData", "PlayerStats.json")));

				// The count-up, skipped by a tap, ends on the results and their rank cards.
				run.Wait(2f);
				Assert.False(page.FinishedAnimating);
				Assert.False(page.btnNext.gameObject.active);
				Tap(run, screen.SkipButton);
				Assert.True(run.WaitUntil(() => page.FinishedAnimating, 1f));
				Assert.Equal(combatPoints.ToString("n0"), page.CombatPoints.Text);
				Assert.Equal(stylePoints.ToString("n0"), page.StylePoints.Text);
				Assert.Equal(rank.TimePoints.ToString("n0"), page.TimeSpentPoints.Text);
				Assert.Equal(rank.TotalPoints.ToString("n0"), page.Total.Text);
				Assert.Equal(rank.GoldEarned.ToString(), page.GoldEarned.Text);
				Assert.Equal(page.GetTimeString(time), page.TimeSpent.Text);
				Assert.Equal(rank.CombatRank, ShownAnim(page.subRatingCombat));
				Assert.Equal(rank.StyleRank, ShownAnim(page.subRatingStyle));
				Assert.Equal(rank.TimeRank, ShownAnim(page.subRatingTime));
				Assert.Equal(rank.OverallRank, ShownAnim(page.totalRating));
				Assert.True(page.Difficulties[(int)BsDifficulties.Hard].row[0].active);
				Assert.False(page.Difficulties[(int)BsDifficulties.Easy].row[0].active);
				// The unlocks the chapter's challenges report, one tile each.
				List<BsCombinedPlayerMetric.ChallengeReportEntry> report = stats.CombinedMetrics.ChallengeReportList;
				Assert.NotEmpty(report);
				List<string> shown = SpriteText.AllVisibleTexts().ToList();
				for (int i = 0; i < page.Unlocks.Length; i++)
				{
					StoreItemInfo unlocked = i < report.Count ? report[i].StoreItem : null;
					Assert.Same(unlocked, page.Unlocks[i].ItemInfo);
					if (unlocked != null)
					{
						Assert.Contains(SyberioLocalizationManager.SLocalizeString(unlocked.Name), shown);
					}
				}

				// Next: the second chapter's start screen; its continue loads the chapter.
				Tap(run, page.btnNext);
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI is BsChapterStartScreen, 3f));
				Assert.True(run.WaitUntil(() => !UIManager.instance.blockInput && SpriteText.AllVisibleTexts().Contains("HAMMER'S PEAK"), 8f));
				Assert.False(screen.gameObject.active);
				run.Run("press BsChapterStartScreen/ContinueButton");
				Assert.True(run.WaitUntil(() => run.Output.Contains("Starting chapter EP1_CP2"), 5f));
				Assert.True(run.WaitUntil(() => player == null && PlayerController.InstanceExists && BsSceneController.InstanceExists && BsSceneController.Instance.Initialized, 8f));
				Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
				// The ratings' chapter-end piece plays once and ends; the chapter's own music plays on.
				AudioSource endMusic = MusicBank.Instance[Audio.EndChapterTrack].Source.AudioSource;
				Assert.True(run.WaitUntil(() => !endMusic.isPlaying, Audio.EndChapterLength));
				Assert.True(MusicBank.Instance["canyonmusic"].Source.AudioSource.isPlaying);

				// The new chapter's HUD: its pause button opens the pause menu.
				run.Wait(1f);
				Assert.True(UIManager.HostTap(BsHUD.Instance.pauseBtn.button));
				run.Wait(1f);
				Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
			}
		}

		// The rank rules on the rank settings file: a score meets a limit at equality; the limits
		// depend on the difficulty and the chapter; time points climb from a rank's bonus towards
		// the next one as the time falls between its limits, and stop at the top bonus; the total's
		// rank and the chapter gold follow.
		[Theory]
		//         difficulty, chapter, combat, style, time, combat, style, time rank, time points, overall rank, gold
		[InlineData(BsDifficulties.Medium, 0, 4000, 1499, 1000f, 1, 0, 2, 2500, 1, 607)]
		[InlineData(BsDifficulties.Easy, 0, 3999, 1100, 1750f, 1, 1, 0, 500, 1, 544)]
		[InlineData(BsDifficulties.Medium, 0, 3999, 1100, 5000f, 0, 0, 0, 0, 0, 446)]
		[InlineData(BsDifficulties.Hard, 2, 30000, 13100, 1200f, 3, 3, 3, 5000, 3, 2000)]
		[InlineData(BsDifficulties.Insane, 5, 0, 0, 2250f, 0, 0, 2, 3125, 0, 272)]
		[InlineData(BsDifficulties.Medium, 0, 0, 0, 625f, 0, 0, 3, 6250, 0, 490)]
		[InlineData(BsDifficulties.Medium, 0, 0, 0, 100f, 0, 0, 3, 7500, 1, 571)]
		public void J30_RankRulesFollowTheLimitsOfTheDifficultyAndChapter(BsDifficulties difficulty, int chapter, int combat, int style, float time,
			int combatRank, int styleRank, int timeRank, int timePoints, int overallRank, int gold)
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(0.5f);
				ChapterScoreRankInfo rank = BsGame.Instance.ChapterRankSettings.GetChapterScoreRankInfo(difficulty, (BsChapters)chapter, combat, style, time);
				Assert.Equal(combatRank, rank.CombatRank);
				Assert.Equal(styleRank, rank.StyleRank);
				Assert.Equal(timeRank, rank.TimeRank);
				Assert.Equal(timePoints, rank.TimePoints);
				Assert.Equal(combat + style + timePoints, rank.TotalPoints);
				Assert.Equal(overallRank, rank.OverallRank);
				Assert.Equal(gold, rank.GoldEarned);
			}
		}

		// ------------------------------------------------------------ J31 tutorials

		private static BsTutorialFullscreenOverlay Overlay
		{
			get { return BsTutorialFullscreenOverlay.Instance; }
		}

		// The overlay is up showing this picture (the texture loaded from its path).
		private static bool Showing(string picture)
		{
			Texture shown = Overlay.OverlayImage.material.mainTexture;
			return BsGUIManager.Instance.CurrentGUI == Overlay && Overlay.IsVisible && shown != null && shown.name == picture.Substring(picture.LastIndexOf('/') + 1);
		}

		// The player reads the picture, then taps the screen to close it.
		private static void Dismiss(GameRun run)
		{
			run.Wait(Overlay.MinDisplayTime + 0.1f);
			Tap(run, Overlay.DismissButton);
			Assert.True(run.WaitUntil(() => !Overlay.IsVisible, 1f));
		}

		private static bool Hint(string message)
		{
			return BsPopupMessage.Instance.Visible && BsPopupMessage.Instance.VisibleMessage == message;
		}

		// The screen rect the one-hand input handler gives an enemy.
		private static Rect ScreenRect(EnemyController e)
		{
			OneHandCombatInputHandler handler = (OneHandCombatInputHandler)PlayerController.Instance.inputHandler;
			Assert.True(handler.projections.ContainsKey(e.TargetableInstance.GetInstanceID()), e.name + " not on screen: " + e.curStateName + " " + e.CurHealth + " alive " + e.isAlive + " player " + PlayerController.Instance.curStateName);
			return handler.projections[e.TargetableInstance.GetInstanceID()].rect;
		}

		// The slash tutorial fight: a picture for each way to attack (shoot, then slash, then
		// punch, then combos), each shown once the player has made enough of the attacks before,
		// with the hint for the attack the player is learning and only that attack's input let
		// through; each stage sets its tutorial flag.
		[Fact]
		public void J31_TheSlashTutorialStepsThroughShootSlashPunchAndCombo()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsTutorialManager.SerializableState state = stats.TutorialState;
				player.transform.position = GameObject.Find(Tech.SlashTutorialName + "Trigger").transform.position;
				Assert.True(run.WaitUntil(() => Showing("OneHand/shootSplash"), 3f));
				BsCombatController fight = (BsCombatController)BsSceneController.Instance.CurrentController;
				Assert.Equal(Tech.SlashTutorialName, fight.name);
				EnemyController enemy = Enemies(fight).Single();
				Assert.True(enemy.qteParameters.forceQTE);
				Dismiss(run);
				Assert.True(run.WaitUntil(() => Hint("#TUT_HINT_GUN_1h#"), 1f));
				Assert.False(player.inputHandler.sendSlashInput);
				Assert.False(player.inputHandler.sendHaymakerInput);
				Assert.True(player.inputHandler.sendShootInput);

				// Five shots (a player keeps shooting until the picture comes): the slash picture.
				player.transform.position = enemy.transform.position + Vector3.back * 3f;
				player.RotateTo(enemy.transform.position);
				for (int i = 0; i < 12 && !Showing("OneHand/slashSplash"); i++)
				{
					run.Wait(0.6f);
					if (Showing("OneHand/slashSplash"))
					{
						break;
					}
					Rect r = ScreenRect(enemy);
					run.Script.Stroke(r.center, r.center, 0.1f);
				}
				Assert.True(run.WaitUntil(() => Showing("OneHand/slashSplash"), 3f), "shots " + state.ShotAttacksMade);
				Assert.True(state.ShotAttacksMade >= 5);
				Assert.True(state.ShootTutorialCompleted);
				Assert.False(state.SlashTutorialCompleted);
				Assert.Equal(enemy.MaxHealth, enemy.CurHealth);
				Dismiss(run);
				Assert.True(run.WaitUntil(() => Hint("#TUT_HINT_BLADE_1h#"), 1f));
				Assert.True(player.inputHandler.sendSlashInput);
				Assert.False(player.inputHandler.sendShootInput);

				// Eight slashes: the punch picture.
				for (int i = 0; i < 20 && !Showing("OneHand/punchSplash"); i++)
				{
					run.Wait(0.6f);
					player.transform.position = enemy.transform.position + (player.transform.position - enemy.transform.position).normalized * 1.5f;
					Rect r = ScreenRect(enemy);
					run.Script.Stroke(new Vector2(r.xMin - 20f, r.center.y), new Vector2(r.xMax + 20f, r.center.y), 0.15f);
				}
				Assert.True(run.WaitUntil(() => Showing("OneHand/punchSplash"), 3f), "slashes " + state.SlashAttacksMade);
				Assert.True(state.SlashAttacksMade >= 8);
				Assert.True(state.SlashTutorialCompleted);
				Dismiss(run);
				Assert.True(run.WaitUntil(() => Hint("#TUT_HINT_PUNCH_1h#"), 1f));
				Assert.True(player.inputHandler.sendHaymakerInput);
				Assert.False(player.inputHandler.sendSlashInput);

				// Punches. The enemy, slashed low, stands dazed (the tutorial forces the finisher):
				// the punch walks the player in and he traces the symbol; then he punches it
				// again. The combo picture; every attack let through again.
				Assert.Equal("dazed", enemy.curStateName);
				for (int i = 0; i < 6 && !Showing("OneHand/comboSplash"); i++)
				{
					run.Wait(1f);
					player.transform.position = enemy.transform.position + (player.transform.position - enemy.transform.position).normalized * 1.5f;
					GameRun.DoubleSwipe(ScreenRect(enemy));
					if (run.WaitUntil(() => QuickTimeEventController.Instance.isQTEActive || Showing("OneHand/comboSplash"), 2f) && QuickTimeEventController.Instance.isQTEActive)
					{
						Assert.True(run.WaitUntil(() => BsQTEHUD.Instance.State == BsQTEHUD.HudState.ShowingSymbol && BsGUIManager.Instance.CurrentGUI == BsQTEHUD.Instance, 3f));
						ScriptRunner.Trace(GameRun.ShapePath(BsQTEHUD.Instance.NextShape));
						Assert.True(run.WaitUntil(() => !QuickTimeEventController.Instance.isQTEActive, 10f));
						Assert.True(enemy.isAlive);
					}
				}
				Assert.True(run.WaitUntil(() => Showing("OneHand/comboSplash"), 5f), "punches " + state.PunchAttacksMade + " enemy " + enemy.curStateName + " alive " + enemy.isAlive);
				Assert.True(state.PunchAttacksMade >= 2);
				Assert.True(state.PunchTutorialCompleted);
				Assert.True(state.ComboTutorialCompleted);
				Assert.False(enemy.qteParameters.forceQTE);
				Dismiss(run);
				Assert.True(player.inputHandler.sendSlashInput && player.inputHandler.sendShootInput && player.inputHandler.sendHaymakerInput);
				run.Wait(0.5f);
				Assert.False(BsPopupMessage.Instance.Visible);
			}
		}

		// A finger held on a control for the given seconds, then lifted on it.
		private static void Hold(GameRun run, IUIObject control, float seconds)
		{
			Assert.True(UIManager.HostPress(control), "could not press " + control.gameObject.name);
			run.Wait(seconds);
			UIManager.HostRelease(true);
			run.Wait(0.5f);
		}

		private static void Walk(GameRun run, string trigger)
		{
			PlayerController.Instance.transform.position = GameObject.Find(trigger).transform.position;
			run.Wait(0.3f);
		}

		// The technique tutorials. In the store (a player owning no technique card): the store
		// opens at a card, every page but the techniques and the way back locked, the first card
		// free; once bought, the way back opens and leaving ends it. In a fight: spirit is set just
		// short of full, a hint at the spirit bar until it fills (here by a tincture from the
		// tray), a hint at the card button in slow motion, a hint over the tray, and the cast ends
		// it and sets its flag.
		[Fact]
		public void J31_TheTechniqueTutorialsGiveAFreeCardThenTeachCastingIt()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsPauseMenu menu = BsPauseMenu.Instance;
				stats.FullPower = false;
				stats.TechsEnabled = true;
				stats.UnlockTechnique(BsTechniques.BurningBlade, true, false, false);
				Assert.All(Enumerable.Range(0, (int)BsTechniques.Count), t => Assert.Equal(0, stats.getTechniqueConsumable((BsTechniques)t)));
				int gold = stats.Gold;

				Walk(run, Tech.TechniqueStoreTutorialName + "Trigger");
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI == menu && menu.CurrentPage == BsPauseMenu.PausePage.Techniques && Hint("#TUT_TECH1#"), 5f));
				Assert.Equal(Tech.TechniqueStoreTutorialName, BsSceneController.Instance.CurrentController.name);
				Assert.Equal(SyberioLocalizationManager.SLocalizeString("#TECH_BURNINGBLADE#"), menu.txtItemTitle.Text);
				Assert.All(menu.NavButtons, b => Assert.Equal(b == menu.btnTechniques, b.button.controlIsEnabled));
				Assert.False(menu.btnReturn.button.controlIsEnabled);
				Assert.True(BsGame.Instance.SuppressSave);
				Hold(run, menu.btnBuyOneSmall, 1.2f);
				Assert.Equal(1, stats.getTechniqueConsumable(BsTechniques.BurningBlade));
				Assert.Equal(gold, stats.Gold);
				Assert.True(run.WaitUntil(() => Hint("#TUT_GENERIC_BACK#"), 2f));
				Assert.True(menu.btnReturn.button.controlIsEnabled);
				Tap(run, menu.btnReturn.button);
				Assert.True(run.WaitUntil(() => BsSceneController.Instance.CurrentController is BsNavigationController && BsSceneController.Instance.CurrentController.name == "Navigation", 3f));
				Assert.False(BsGame.Instance.SuppressSave);
				Assert.False(menu.FreeSingleCard);
				Assert.False(BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Techniques2));

				// The fight.
				stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallTincture].InventoryCount = 1;
				Walk(run, Tech.TechniqueTutorialName + "Trigger");
				Assert.True(run.WaitUntil(() => Hint("#TUT_TECH2#"), 3f));
				Assert.Equal(Tech.TechniqueTutorialName, BsSceneController.Instance.CurrentController.name);
				Assert.Equal(stats.MaxSpirit - 0.2f, stats.Spirit, 3);
				UseFromTray(run, InventoryItem.InventoryItemType.SmallTincture);
				Assert.True(run.WaitUntil(() => Hint("#TUT_TECH3#"), 2f));
				Assert.True(Time.timeScale < 0.1f);
				Tap(run, BsHUD.Instance.playerHUD.cardButton.cardButton);
				Assert.True(run.WaitUntil(() => Hint("#TUT_TECH4#"), 2f));
				BsUIInventoryItem card = TrayTile(BsInventory.Instance, BsStoreItemManager.TechItemsDictionary[BsTechniques.BurningBlade]);
				Tap(run, card.GetComponentInChildren<UIButton>());
				Assert.IsType<BsTechBurningBlade>(player.CurrentTechnique);
				Assert.True(BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Techniques2));
				run.Wait(0.5f);
				Assert.False(BsPopupMessage.Instance.Visible);
			}
		}

		// The item tutorial: health is lowered, the player held still with a hint at the pause
		// button; the store opens at the items, all but buying locked, the first item free; a hint
		// at its use button, then at the way back; leaving the store ends it (the game's navigation
		// again, the gold button unlocked, saving back on) and sets its flag.
		[Fact]
		public void J31_TheItemTutorialWalksThroughBuyingAndUsingAnItem()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsPauseMenu menu = BsPauseMenu.Instance;
				stats.FullPower = false;
				int gold = stats.Gold;
				Walk(run, Tech.ItemTutorialName + "Trigger");
				Assert.Equal(Tech.ItemTutorialName, BsSceneController.Instance.CurrentController.name);
				Assert.Equal(stats.MaxHealth - 60f, stats.Health);
				Assert.True(run.WaitUntil(() => Hint("#TUT_ITEM1#"), 3f));
				Assert.False(player.InputEnabled);
				Assert.True(BsHUD.Instance.ForcePauseVisible);

				Tap(run, BsHUD.Instance.pauseBtn.button);
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI == menu && menu.CurrentPage == BsPauseMenu.PausePage.Items && Hint("#TUT_ITEM2#"), 5f));
				Assert.All(menu.NavButtons, b => Assert.Equal(b == menu.btnItems, b.button.controlIsEnabled));
				Assert.False(menu.btnReturn.button.controlIsEnabled);
				Assert.False(menu.btnUse.controlIsEnabled);
				Assert.Equal(SyberioLocalizationManager.SLocalizeString("#ITEM_SMALLREMEDY#"), menu.txtItemTitle.Text);
				Hold(run, menu.btnBuyOneSmall, 1.2f);
				Assert.Equal(1, Count(InventoryItem.InventoryItemType.SmallRemedy));
				Assert.Equal(gold, stats.Gold);
				Assert.True(run.WaitUntil(() => Hint("#TUT_ITEM3#"), 2f));
				Assert.True(menu.btnUse.controlIsEnabled);
				Hold(run, menu.btnUse, 1.2f);
				Assert.Equal(0, Count(InventoryItem.InventoryItemType.SmallRemedy));
				Assert.Equal(stats.MaxHealth - 60f + BsGame.Instance.ItemSettings.SmallRemedyRestoreAmount, stats.Health);
				Assert.True(run.WaitUntil(() => Hint("#TUT_GENERIC_BACK#"), 2f));
				Assert.False(BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Items));
				Tap(run, menu.btnReturn.button);
				Assert.True(run.WaitUntil(() => BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Items), 3f));
				run.Wait(1f);
				Assert.False(BsPopupMessage.Instance.Visible);
				Assert.True(player.InputEnabled);
				Assert.False(SyberioGame.Paused);
				Assert.True(menu.btnGetGold3DButton.controlIsEnabled);
				Assert.False(BsGame.Instance.SuppressSave);
				Assert.Equal("Navigation", BsSceneController.Instance.CurrentController.name);
			}
		}

		// The upgrade tutorial: the store opens at an upgrade, every page but upgrades and the way
		// back locked, the first level free; then the way back opens and leaving ends it (the
		// game's navigation again) and sets its flag.
		[Fact]
		public void J31_TheUpgradeTutorialGivesAFreeLevelAndEndsOnLeaving()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				BsPauseMenu menu = BsPauseMenu.Instance;
				stats.FullPower = false;
				int gold = stats.Gold;
				Walk(run, Tech.UpgradeTutorialName + "Trigger");
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI == menu && menu.CurrentPage == BsPauseMenu.PausePage.Upgrades && Hint("#TUT_UPGRADE1#"), 5f));
				Assert.All(menu.NavButtons, b => Assert.Equal(b == menu.btnUpgrades, b.button.controlIsEnabled));
				Assert.False(menu.btnReturn.button.controlIsEnabled);
				Hold(run, menu.btnUpgrade, 1.2f);
				Assert.Equal(1, stats.GetUpgradeLevel(Upgrade.BladeBladeMaster));
				Assert.Equal(gold, stats.Gold);
				Assert.True(run.WaitUntil(() => Hint("#TUT_GENERIC_BACK#"), 2f));
				Assert.False(BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Upgrade));
				Tap(run, menu.btnReturn.button);
				Assert.True(run.WaitUntil(() => BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Upgrade), 3f));
				Assert.Equal("Navigation", BsSceneController.Instance.CurrentController.name);
				Assert.False(menu.FreeSingleUpgrade);
				Assert.False(BsGame.Instance.SuppressSave);
			}
		}

		// The backpack hint points at the item button until the player opens the tray (or five
		// seconds pass), then hands back to the yard's navigation.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void J31_TheBackpackHintEndsWhenTheTrayOpensOrItTimesOut(bool open)
		{
			using (GameRun run = StartChapter())
			{
				Walk(run, Tech.BackpackTutorialName + "Trigger");
				Assert.Equal(Tech.BackpackTutorialName, BsSceneController.Instance.CurrentController.name);
				Assert.True(run.WaitUntil(() => Hint("#TUT_BACKPACK_ICON_HINT#"), 3f));
				Assert.True(BsHUD.Instance.ForcePauseVisible);
				if (open)
				{
					Tap(run, BsHUD.Instance.playerHUD.itemButton.itemButton);
					Assert.True(BsInventory.Instance.IsOpen);
				}
				else
				{
					run.Wait(4f);
					Assert.Equal(Tech.BackpackTutorialName, BsSceneController.Instance.CurrentController.name);
				}
				Assert.True(run.WaitUntil(() => BsSceneController.Instance.CurrentController.name == "Navigation", 2f));
				Assert.False(Hint("#TUT_BACKPACK_ICON_HINT#"));
				Assert.False(BsHUD.Instance.ForcePauseVisible);
			}
		}

		// An overlay trigger shows its tutorial's picture over the paused game and marks the
		// tutorial done; a tap (not before the picture's minimum time) closes it and fires its
		// dismiss trigger. A tutorial already done shows nothing and fires the dismiss trigger at
		// once.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void J31_AnOverlayShowsOnceAndItsDismissFiresItsTrigger(bool doneBefore)
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				GameObject sign = GameObject.Find("TutorialSigns").transform.Find(Tech.DodgeOverlayName + "Sign").gameObject;
				Assert.False(sign.active);
				stats.TutorialState.DodgeTutorialCompleted = doneBefore;
				Walk(run, Tech.DodgeOverlayName + "Trigger");
				if (doneBefore)
				{
					Assert.False(Overlay.IsVisible);
					Assert.True(sign.active);
					return;
				}
				Assert.True(run.WaitUntil(() => Showing("OneHand/dodgeSplash"), 2f));
				Assert.True(stats.TutorialState.DodgeTutorialCompleted);
				Assert.True(SyberioGame.Paused);
				Tap(run, Overlay.DismissButton);
				Assert.True(Overlay.IsVisible);
				Dismiss(run);
				Assert.True(run.WaitUntil(() => sign.active, 1f));
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI is BsNavHUD && !SyberioGame.Paused, 2f));
			}
		}

		// The control choice overlay waits for one of its two buttons (a tap elsewhere does not
		// close it); the button chosen sets the controls, and the dismiss trigger fires.
		[Fact]
		public void J31_TheControlChoiceOverlayWaitsForAButtonAndSetsTheControls()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				GameObject sign = GameObject.Find("TutorialSigns").transform.Find(Tech.ControlSelectName + "Sign").gameObject;
				Assert.False(stats.TwoHandControls);
				Walk(run, Tech.ControlSelectName + "Trigger");
				Assert.True(run.WaitUntil(() => Showing("controlSelectSplash"), 2f));
				Assert.True(Overlay.OptionButton1.gameObject.active && Overlay.OptionButton2.gameObject.active);
				run.Wait(Overlay.MinDisplayTime + 0.1f);
				Tap(run, Overlay.DismissButton);
				Assert.True(Overlay.IsVisible);
				Tap(run, Overlay.OptionButton2);
				Assert.True(run.WaitUntil(() => !Overlay.IsVisible, 1f));
				Assert.True(stats.TwoHandControls);
				Assert.True(run.WaitUntil(() => sign.active, 1f));
				Assert.True(BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Walk));
				Assert.False(Overlay.OptionButton1.gameObject.active || Overlay.OptionButton2.gameObject.active);
			}
		}

		// In a fight, once the block tutorial is done, a player taking hits without blocking or
		// dodging gets the block hint after the settings' number of hits, and the block picture
		// after the larger number (which starts the count again).
		[Fact]
		public void J31_ReactiveHintsAppearAfterTheSetNumberOfHits()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				BsHintSettings hints = BsGame.Instance.GameplaySettings.HintSettings;
				stats.TutorialState.BlockTutorialCompleted = true;
				BsCombatController combat = StartFight(run);
				List<EnemyController> enemies = Enemies(combat);
				enemies.ForEach(e => e.CurrentAI.enabled = false);
				player.hitsSustainedWithoutResponse = 0;
				int reminded = stats.TutorialState.TimesBlockReminded;
				for (int hit = 1; hit <= hints.HitsBeforeBigDodgeBlockReminder + 1; hit++)
				{
					stats.Health = stats.MaxHealth;
					player.TakeDamage(enemies[0].gameObject, 2f, 1, 0f, "", "", 0f, DamageType.LightMelee, true);
					run.Wait(0.6f);
					bool hint = Hint("#TUT_HINT_BLOCKDAMAGE_1h#");
					if (hit <= hints.HitsBeforeDodgeBlockReminder)
					{
						Assert.False(hint, "hint after " + hit + " hits");
					}
					else if (hit <= hints.HitsBeforeBigDodgeBlockReminder)
					{
						Assert.True(hint, "no hint after " + hit + " hits");
						Assert.Equal(reminded + 1, stats.TutorialState.TimesBlockReminded);
					}
				}
				Assert.True(run.WaitUntil(() => Showing("OneHand/holdTwoFingersSplash"), 1f));
				Assert.Equal(0, player.hitsSustainedWithoutResponse);
				Dismiss(run);
				Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI is BsCombatHUD, 2f));
			}
		}

		// ------------------------------------------------------------ J40 combo meter (a gap given to this file)

		// The HUD's combo meter in a fight names the level the combo has reached, up to the top
		// one (HUD levels: 1, 5, 10, 20, 40 hits).
		[Fact]
		public void J40_TheComboMeterNamesEachLevelUpToTheTop()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				StartFight(run);
				SpriteText desc = BsHUD.Instance.transform.Find("Combo/Desc").GetComponent<SpriteText>();
				// A long combo: the player keeps attacking while the hits count up.
				player.isAttacking = true;
				foreach (BsHUDCombo.ComboMeterLevelData level in Hud.ComboLevels.Skip(1))
				{
					player.ComboMeter = level.hits - 1;
					run.Wait(Frame * 2f);
					player.ComboMeter = level.hits;
					run.Wait(Frame * 2f);
					Assert.Equal(level.label, desc.Text);
				}
				// The combo drops: the level's name goes with the counter.
				player.ComboMeter = 0;
				run.Wait(Frame * 2f);
				Assert.True(desc.IsHidden());
			}
		}

		// ------------------------------------------------------------ touch input

	}
}

