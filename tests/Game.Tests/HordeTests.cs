// Horde mode, shooting gallery and death clock (jobs J32-J34), from the start as the host joins them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HordeTests
	{
		// Boots, unlocks the arena and enters it from the main menu's arena button; the horde
		// start screen (intro) is up when this returns.
		private static GameRun EnterArena(string dataDir = null)
		{
			GameRun run = new GameRun(dataDir: dataDir);
			run.Wait(2f);
			BSPlayerStats.Instance.ArenaUnlocked = true;
			run.Run("press PlayButton", "wait 1", "press ArenaButton", "wait 4");
			DismissTutorial(run);
			return run;
		}

		// The first time a horde screen (or the blue star) shows, a full-screen tutorial comes up
		// over it; a tap on it dismisses it and the screen comes back.
		private static void DismissTutorial(GameRun run)
		{
			for (int i = 0; i < 3 && BsGUIManager.Instance.CurrentGUI is BsTutorialFullscreenOverlay; i++)
			{
				run.Run("wait 0.6", "press DismissButton", "wait 3");
			}
		}

		// Hits every living enemy of the current wave for more than its health, from the player
		// (the game's damage path: horde effects, metrics, score), until the wave index moves on or
		// the perk screen comes up. A dazed horde boss waits for its quick-time finisher (J25): a
		// haymaker on it from close by, then the symbol asked is traced; the blue star's tutorial,
		// if the star comes now, is dismissed. Returns the names of the enemies met.
		private static List<string> FinishWave(GameRun run, BsHordeCombatController combat)
		{
			List<string> seen = new List<string>();
			int wave = combat.CurrentWave;
			for (int guard = 0; guard < 200 && combat.CurrentWave == wave && !HordePerkScreen.Instance.IsVisible; guard++)
			{
				DismissTutorial(run);
				foreach (BsSceneStateController.StateControllerActor a in new List<BsSceneStateController.StateControllerActor>(combat.enemies))
				{
					EnemyController e = a.ActorController as EnemyController;
					if (e == null || !e.gameObject.activeInHierarchy)
					{
						continue;
					}
					if (!seen.Contains(e.name))
					{
						seen.Add(e.name);
					}
					if (e.curStateName == "dazed")
					{
						PlayerController p = PlayerController.Instance;
						p.transform.position = e.transform.position + (p.transform.position - e.transform.position).normalized * 1.5f;
						p.RotateTo(e.transform.position);
						run.Wait(0.2f);
						CombatTests.HaymakerIntoQTE(run, e);
						ScriptRunner.Trace(GameRun.ShapePath(BsQTEHUD.Instance.NextShape));
						Assert.True(run.WaitUntil(() => !e.isAlive, 15f), "the finisher did not end the boss");
						// Its death (the kill and the boss bonus) comes as the finisher ends, within its wave.
						Assert.True(run.WaitUntil(() => e.curStateName != "qte", 0.2f));
						Assert.Equal(wave, combat.CurrentWave);
						// An arena finisher: the boss burns away in it.
						Assert.True(e.GetComponent<DeathEffectController>().GetCurrentDisolveAmount() > 0f);
					}
					else if (e.isAlive && e.curStateName != "spawn")
					{
						e.TakeDamage(PlayerController.Instance.gameObject, e.CurHealth + 1f, 3, 0f, "", "", 0f, DamageType.HeavyMelee, false);
					}
				}
				run.Wait(0.25f);
			}
			return seen;
		}

		[Fact]
		public void J33_ArenaRunsWeightedWavesToABossThenTheRewardEndsTheRunSavesMetricsAndQuits()
		{
			string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			try
			{
				int score;
				using (GameRun run = EnterArena(dataDir))
				{
					Assert.Equal(Horde.SceneName, Application.loadedLevelName);
					HordePerkScreen screen = HordePerkScreen.Instance;
					Assert.True(screen.IsVisible);
					Assert.Equal(HordePerkScreen.Mode.Intro, screen.CurrentMode);
					// The menu's music went with the menu; the arena plays its own.
					Assert.False(MusicBank.Instance[Audio.MenuTrack].Source.AudioSource.isPlaying);
					Assert.True(MusicBank.Instance["arenamusic"].Source.AudioSource.isPlaying);

					run.Run("press HordeContinue", "wait 3");
					BsHordeModeSceneController scene = BsHordeModeSceneController.Instance;
					BsHordeCombatController combat = scene.CombatController;
					Assert.Same(combat, scene.CurrentController);
					HUDHordeScore hudScore = BsHUD.Instance.arenaScore;

					// Four normal waves of corrupted, then the fifth is the boss wave: the barman.
					for (int wave = 0; wave < 5; wave++)
					{
						Assert.Equal(wave == 4, combat.IsBossWave);
						List<string> met = FinishWave(run, combat);
						Assert.Contains(wave == 4 ? "Barman" : "Corrupted", met);
						if (wave < 4)
						{
							run.Run("frames 1");
							Assert.Equal(wave + 1, combat.CurrentWave);
							Assert.True(hudScore.gameObject.activeInHierarchy);
							Assert.Equal(scene.GetScore().ToString(), hudScore.ScoreText.Text);
						}
					}
					run.Wait(3f);
					DismissTutorial(run);

					// After the boss wave: the perk screen with its offer and the reward to end on.
					Assert.Equal(HordePerkScreen.Mode.PerkSelection, screen.CurrentMode);
					Assert.Equal("Wave complete +250", hudScore.BonusText.Text);
					HordeModeRewardManager.HordeModeReward reward = scene.RewardManager.CurrentReward;
					Assert.NotNull(reward);
					int gold = BSPlayerStats.Instance.Gold;
					score = scene.GetScore();
					Assert.True(score > 5 * 250);

					run.Run("press HordeTakeReward", "wait 5");
					Assert.Equal(HordePerkScreen.Mode.Summary, screen.CurrentMode);
					Assert.Same(reward, scene.RewardManager.LastSelectedReward);
					Assert.Equal(gold + reward.GoldReward, BSPlayerStats.Instance.Gold);
					score += reward.ScoreReward;
					float[] metrics = BSPlayerStats.Instance.ArenaMetricData;
					Assert.Equal(score, metrics[(int)HordeModeMetrics.MetricTypes.Score]);
					Assert.Equal(5f, metrics[(int)HordeModeMetrics.MetricTypes.WavesCompleted]);
					Assert.True(metrics[(int)HordeModeMetrics.MetricTypes.Kills] >= 13f);
					Assert.True(metrics[(int)HordeModeMetrics.MetricTypes.DamageDealt] > 0f);

					run.Run("press HordeQuitButton", "wait 1");
					Assert.True(UIManager.HostTap(UIManager.HostFindControl("YES")));
					run.Wait(4f);
					Assert.Equal("MainMenu", Application.loadedLevelName);
				}
				// The bests are kept in the saved player stats.
				using (GameRun run = new GameRun(dataDir: dataDir))
				{
					run.Wait(2f);
					float[] metrics = BSPlayerStats.Instance.ArenaMetricData;
					Assert.Equal(score, metrics[(int)HordeModeMetrics.MetricTypes.Score]);
					Assert.Equal(5f, metrics[(int)HordeModeMetrics.MetricTypes.WavesCompleted]);
				}
			}
			finally
			{
				if (Directory.Exists(dataDir))
				{
					Directory.Delete(dataDir, true);
				}
			}
		}

		private static readonly FieldInfo InUseSettings = typeof(BsCombatController).GetField("inUseSettings", BindingFlags.Instance | BindingFlags.NonPublic);

		// The first enemy of the wave SetDifficulty picked.
		private static string FirstEnemy(BsHordeCombatController combat)
		{
			return ((BsCombatController.DifficultySettings)InUseSettings.GetValue(combat)).waves[0].enemyNames[0];
		}

		[Fact]
		public void J33_WavesAreDrawnByTheirWeightsWithABossWaveEveryInterval()
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(2f);
				BsGame.Instance.StartHorde();
				run.Wait(4f);
				BsHordeCombatController combat = BsHordeModeSceneController.Instance.CombatController;
				BsHordeCombatController.HordeCombatSettings settings = combat.HordeSettings;
				combat.ResetForNewSession();

				// The first wave draws between two settings weighted 10 and 6 (four and three
				// spawn points): about 10 in 16 draws must be the first.
				Assert.Equal(10, settings.Waves[0].SelectionWeight);
				Assert.Equal(6, settings.Waves[1].SelectionWeight);
				int first = 0;
				const int draws = 4000;
				for (int i = 0; i < draws; i++)
				{
					combat.SetDifficulty();
					first += combat.waveSpawnPoints.Length == settings.Waves[0].SpawnLocations.Length ? 1 : 0;
					if (i % 500 == 0)
					{
						run.Run("frames 1");
					}
				}
				Assert.InRange((float)first / draws, 10f / 16f - 0.025f, 10f / 16f + 0.025f);

				// Every fifth wave is a boss wave from the boss list, in order; past the last
				// configured wave the last five repeat.
				string[] expected = { "Corrupted", null, null, null, "Barman", null, null, null, null, "Reaper", null, null, null, null, "BurnedBarman",
					null, null, null, null, "Thrasher", null, null, null, null, "Thrasher" };
				for (int wave = 0; wave < expected.Length; wave++)
				{
					combat.SetDifficulty();
					Assert.Equal((wave + 1) % settings.BossWaveIntervals == 0, combat.IsBossWave);
					Assert.Equal(combat.IsBossWave, combat.bossFight);
					if (expected[wave] != null)
					{
						Assert.Equal(expected[wave], FirstEnemy(combat));
					}
					combat.PrepareForNextWave();
				}
			}
		}

		// A perk bought on the perk screen costs what the screen shows: gold, or spirit stones
		// when the rush price is shown; without enough the purchase is refused.
		[Theory]
		[InlineData(0, false, 5000, 0, 1050)]   // damage buff, wave 1: 1000 + 50
		[InlineData(0, true, 0, 10, 1)]         // damage buff rushed to its top level: 1 stone
		[InlineData(1, false, 3000, 0, 2500)]   // invest: 2500, before its own discount
		[InlineData(1, false, 2000, 0, 0)]      // invest without enough gold: refused
		public void J33_PerkBoughtOnThePerkScreenCostsItsShownPrice(int slot, bool rush, int gold, int stones, int charged)
		{
			using (GameRun run = EnterArena())
			{
				run.Run("press HordeContinue", "wait 3");
				BsHordeModeSceneController scene = BsHordeModeSceneController.Instance;
				HordeModePerkManager perks = scene.PerkManager;
				// The offer a boss wave makes, as WaveEnd shows it: damage buff, invest, a heal.
				perks.UpdateForWave(1);
				scene.CurrentPerkSelection = new List<HordeModePerkManager.HordeModePerk>
				{
					perks.AllPerks.Find(p => p is HordeModePerkManager.HMPDamageBuff),
					perks.AllPerks.Find(p => p is HordeModePerkManager.HMPInvest),
					perks.AllPerks.Find(p => p is HordeModePerkManager.HMPHeal),
				};
				BSPlayerStats.Instance.UseGold(BSPlayerStats.Instance.Gold);
				BSPlayerStats.Instance.AddGold(gold, false, true);
				BSPlayerStats.Instance.UseSpiritStones(BSPlayerStats.Instance.SpiritStones);
				BSPlayerStats.Instance.AddSpiritStones(stones, false, true);
				HordePerkScreen.Instance.ShowWithMode(HordePerkScreen.Mode.PerkSelection);
				run.Wait(3f);
				DismissTutorial(run);

				HordeScreenInfoHolder holder = HordePerkScreen.Instance.InfoHolders[slot];
				HordeModePerkManager.HordeModePerk perk = scene.CurrentPerkSelection[slot];
				run.Run("press HordePerk" + slot);
				if (rush)
				{
					run.Run("press HordePerk" + slot + "Rush");
				}
				string shown = holder.Cost.Text;
				run.Run("press HordeContinue", "wait 3");

				int expectedGold = rush ? gold : gold - charged;
				int expectedStones = rush ? stones - charged : stones;
				Assert.Equal(expectedGold, BSPlayerStats.Instance.Gold);
				Assert.Equal(expectedStones, BSPlayerStats.Instance.SpiritStones);
				if (charged == 0)
				{
					Assert.Equal(0, perk.Level);
					Assert.True(BsMessageDialog.Instance.IsVisible);
				}
				else
				{
					Assert.Equal(charged.ToString(), new string(Array.FindAll(System.Text.RegularExpressions.Regex.Replace(shown, "\\[#[0-9A-F]{6}\\]", "").ToCharArray(), char.IsDigit)));
					Assert.Equal(rush ? perk.MaxLevel : 1, perk.Level);
					Assert.Same(scene.CombatController, scene.CurrentController);
				}
			}
		}

		[Fact]
		public void J33_BlueStarKnockedOffByAHaymakerFliesToThePlayerForItsBonus()
		{
			using (GameRun run = EnterArena())
			{
				run.Run("press HordeContinue", "wait 3");
				BsHordeModeSceneController scene = BsHordeModeSceneController.Instance;
				BsHordeCombatController combat = scene.CombatController;
				HordeModeTechStar star = scene.TechStar;
				HordePlayerController player = (HordePlayerController)PlayerController.Instance;
				// The star comes on a random wave at a random time; the combat then hangs it on a living
				// enemy, as here on the first wave's first corrupted.
				Assert.True(Engine.RunUntil(() => combat.enemies.Count > 0 && combat.enemies[0].ActorController.curStateName != "spawn", 10f, Program.FrameTime));
				scene.AttachStarToEnemy((EnemyController)combat.enemies[0].ActorController, combat.HordeSettings.BlueStarLifetime);
				Assert.True(star.gameObject.activeSelf);
				Assert.False(star.Detached);
				ActorController holder = star.Parent;
				int score = scene.GetScore();

				holder.TakeDamage(player.gameObject, 1f, 1, 0f, "", "", 0f, DamageType.Haymaker, false);
				Assert.True(star.Detached);
				Assert.True(Engine.RunUntil(() => player.starsCollected == 1, 5f, Program.FrameTime));
				Assert.False(star.gameObject.activeSelf);
				Assert.True(scene.GetScore() >= score + combat.HordeSettings.blueStarScoreBonus);
			}
		}

		// ---------------------------------------------------------------- J32 shooting gallery

		// A gallery scene started with --scene (no game code names it; the game loads it from the
		// main menu); the player walks into its trigger at the start, so the gallery is running
		// when this returns.
		private static BsShootingGalleryController EnterGallery(GameRun run, string scene)
		{
			run.Wait(3f);
			Assert.Equal(scene, Application.loadedLevelName);
			BsShootingGalleryController gallery = GameObject.Find("GalleryTrigger").GetComponent<BsVisibleAndActiveCombatTrigger>().CombatController as BsShootingGalleryController;
			Assert.Same(gallery, BsSceneController.Instance.CurrentController);
			return gallery;
		}

		// A one-finger tap on a world point, as the player taps the screen.
		private static void TapAt(GameRun run, Vector3 world)
		{
			Vector3 p = BsSceneController.Instance.CurrentCamera.WorldToScreenPoint(world);
			run.Run("tap " + p.x + " " + p.y);
		}

		// A quick two-finger tap: the one-hand controls' dodge, toward the screen point given.
		private static void Dodge(float x, float y)
		{
			Input.HostSetTouches(new Touch(0, new Vector2(x, y), TouchPhase.Began), new Touch(1, new Vector2(x + 10f, y), TouchPhase.Began));
			Engine.Frame(Program.FrameTime);
			Input.HostSetTouches(new Touch(0, new Vector2(x, y), TouchPhase.Ended), new Touch(1, new Vector2(x + 10f, y), TouchPhase.Ended));
			Engine.Frame(Program.FrameTime);
			Input.HostSetTouches();
		}

		[Fact]
		public void J32_GalleryHoldsThePlayerOnItsLineWhileTappedShotsClearBuzzardsAndSlotHoppingThrowers()
		{
			using (GameRun run = new GameRun(Gallery.SceneName))
			{
				BsShootingGalleryController gallery = EnterGallery(run, Gallery.SceneName);
				// Opened once the main menu has read the data files: a new player's purse as they give it.
				Assert.Equal(1000, BSPlayerStats.Instance.Gold);
				PlayerController player = PlayerController.Instance;
				CameraController camera = BsSceneController.Instance.CurrentCamera.GetComponent<CameraController>();
				Assert.Equal(CameraController.CameraStateLabel.Gallery, camera.CurrentCameraState);
				Assert.True(player.moveModifiers.ShootingGallery);
				Assert.Equal(gallery.StartPos.position, player.transform.position);
				run.Wait(4f);

				// Each thrower holds a slot of its own: a retreat spot and the firing spot facing it.
				List<int> slots = new List<int>();
				foreach (BsSceneStateController.StateControllerActor a in gallery.enemies)
				{
					RangedAI thrower = a.actor.GetComponent<RangedAI>();
					Assert.DoesNotContain(thrower.SlotIndex, slots);
					slots.Add(thrower.SlotIndex);
					Assert.Equal(gallery.GalleryPositions[thrower.SlotIndex].position, thrower.FirePosition);
					Assert.Equal(gallery.spawnPointsOnActivate[thrower.SlotIndex].position, thrower.RetreatPosition);
				}
				// A dodge across the line keeps the player on it.
				Dodge(Screen.width * 0.9f, Screen.height * 0.3f);
				run.Wait(1f);
				float x = player.transform.position.x;
				Assert.True(x > gallery.StartPos.position.x + 0.5f);
				Assert.InRange(player.transform.position.z, -0.05f, 0.05f);
				// So does a run: a finger held on the ground ahead and to the left.
				run.Run("hold " + (Screen.width * 0.1f) + " " + (Screen.height * 0.2f) + " 0.6", "wait 0.5");
				Assert.True(player.transform.position.x < x - 0.2f);
				Assert.InRange(player.transform.position.z, -0.05f, 0.05f);

				// A tap on a buzzard shoots it down.
				Buzzard buzzard = gallery.Buzzards[0];
				Assert.True(buzzard.IsValidTarget);
				TapAt(run, buzzard.transform.position);
				run.Wait(1f);
				Assert.True(buzzard == null);
				// With no target of its own the player is given the nearest thrower.
				Assert.NotNull(player.curTarget);
				Assert.NotNull(player.curTarget.GetComponent<RangedAI>());

				// Taps on the throwers: a hurt one retreats and comes back to another slot.
				Dictionary<RangedAI, int> first = new Dictionary<RangedAI, int>();
				bool hopped = false;
				for (int i = 0; i < 150 && BsSceneController.Instance.CurrentController == gallery; i++)
				{
					foreach (BsSceneStateController.StateControllerActor a in gallery.enemies)
					{
						RangedAI thrower = a.actor.GetComponent<RangedAI>();
						int slot;
						if (!first.TryGetValue(thrower, out slot))
						{
							first[thrower] = thrower.SlotIndex;
						}
						else if (slot != thrower.SlotIndex)
						{
							hopped = true;
						}
					}
					// The player's target, or (with the other buzzard targeted) a living thrower.
					EnemyController target = player.curTarget != null ? player.curTarget.GetComponent<EnemyController>() : null;
					if (target == null && gallery.enemies.Count > 0)
					{
						target = gallery.enemies[0].actor.GetComponent<EnemyController>();
					}
					if (target != null && target.isAlive && (hopped || target.CurrentAI.curStateName != "retreat"))
					{
						TapAt(run, target.transform.position + Vector3.up);
					}
					run.Wait(0.4f);
				}
				Assert.True(hopped);

				// Cleared: back to navigation, off the line.
				Assert.Same(BsSceneController.Instance.defaultController, BsSceneController.Instance.CurrentController);
				Assert.False(player.moveModifiers.ShootingGallery);
				Assert.Equal(CameraController.CameraStateLabel.FollowTarget, camera.CurrentCameraState);
			}
		}

		[Fact]
		public void J32_BossGallerySheriffsGatlingIsDodgedAndTheGalleryIsWonAfterItsJams()
		{
			using (GameRun run = new GameRun(Gallery.BossSceneName))
			{
				BsBossShootingGalleryController gallery = (BsBossShootingGalleryController)EnterGallery(run, Gallery.BossSceneName);
				PlayerController player = PlayerController.Instance;
				GunController gun = gallery.Gun;
				SheriffController sheriff = (SheriffController)UnityEngine.Object.FindObjectOfType(typeof(SheriffController));
				Assert.True(sheriff.inCabalCombat);
				Assert.Same(gun, sheriff.GunController);
				Assert.DoesNotContain(gallery.enemies, a => a.actor == sheriff.gameObject);

				// Standing in the fire hurts; a dodge along the line is not hit.
				Assert.True(Engine.RunUntil(() => gun.gunState == GunController.GunState.Firing, 5f, Program.FrameTime));
				Assert.Equal("minigunning", sheriff.curStateName);
				float health = player.CurHealth;
				Assert.True(Engine.RunUntil(() => player.CurHealth < health, 3f, Program.FrameTime));
				Dodge(Screen.width * 0.1f, Screen.height * 0.3f);
				health = player.CurHealth;
				Assert.True(player.isDiving);
				Engine.RunUntil(() => !player.isDiving, 2f, Program.FrameTime);
				Assert.Equal(health, player.CurHealth);

				// Each jam: the sheriff reacts; the third wins the gallery. Standing still the player
				// would not last that long: he keeps dodging across the line.
				List<string> reactions = new List<string>();
				for (int i = 0; i < 150 && BsSceneController.Instance.CurrentController == gallery; i++)
				{
					int jams = gun.NumberOfJams;
					Dodge(Screen.width * (i % 2 == 0 ? 0.9f : 0.1f), Screen.height * 0.3f);
					if (Engine.RunUntil(() => gun.NumberOfJams > jams, 0.8f, Program.FrameTime))
					{
						reactions.Add(sheriff.GetCurrentMoveName());
					}
				}
				Assert.Contains("gunjam", reactions);
				Assert.True(player.isAlive);
				Assert.Same(BsSceneController.Instance.defaultController, BsSceneController.Instance.CurrentController);
				Assert.False(sheriff.gameObject.activeSelf);
				Assert.Equal(0, gun.NumberOfJams);
			}
		}

		// ---------------------------------------------------------------- J34 evil mood, death clock

		private static readonly FieldInfo UsedEvil = typeof(BsEvilMoodController).GetField("usedEvil", BindingFlags.Instance | BindingFlags.NonPublic);

		// Puts the player in a trigger of the train yard, as walking there does.
		private static void Enter(GameRun run, string trigger)
		{
			PlayerController.Instance.transform.position = GameObject.Find(trigger).transform.position;
			run.Wait(0.5f);
		}

		[Fact]
		public void J34_DeathClockTriggersRunTheClockOnTheHudAndTheEvilMoodRampsWithItIntoTheAtmosphere()
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(2f);
				BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP1);
				run.Wait(3f);
				BSPlayerStats stats = BSPlayerStats.Instance;
				BsHUDDeathClock hudClock = BsHUD.Instance.GetComponentInChildren<BsHUDDeathClock>(true);
				Assert.False(stats.DeathClockTicking);
				Assert.False(hudClock.gameObject.activeSelf);

				Enter(run, "DeathClockStart");
				Assert.True(stats.DeathClockTicking);
				float length = BsGame.Instance.GameplaySettings.GetDifficultySettings().Chapter5DeathClockTime;
				Assert.InRange(stats.DeathClockTime, length - 5f, length);
				// The HUD shows the clock once it is back in its navigation state.
				run.Run("hold 376 200 0.5", "wait 2");
				Assert.True(hudClock.gameObject.activeInHierarchy);
				Assert.Equal(SyberioUtils.FormatTimeToLegibleString(stats.DeathClockTime, false), hudClock.TimeText.Text);

				// With the clock running the mood starts at half evil and climbs.
				Enter(run, DeathClock.MoodTriggerName);
				BsEvilMoodController mood = BsEvilMoodController.Instance;
				run.Wait(1f);
				float early = (float)UsedEvil.GetValue(mood);
				Assert.InRange(early, 0.5f, 0.51f);
				run.Wait(4f);
				Assert.True((float)UsedEvil.GetValue(mood) > early);
				Assert.True(AtmosphereController.Instance.IsActive());
				Assert.True(AtmosphereController.Instance.ShadowScale > 0f);

				Enter(run, "DeathClockStop");
				Assert.False(stats.DeathClockTicking);
				Assert.Equal(0f, stats.DeathClockTime);
				run.Run("hold 376 200 0.5", "wait 2");
				Assert.False(hudClock.gameObject.activeInHierarchy);
			}
		}
	}
}
