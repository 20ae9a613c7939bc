// Story play in the first chapter scene (jobs J13-J21), from the start as the host joins it.
using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StoryTests
	{
		// Boots, starts a new game at chapter one (BsGame.StartGame, as the main menu does) and waits
		// for the train yard to be up.
		private static GameRun StartChapter(string dataDir = null, bool newGame = true)
		{
			GameRun run = new GameRun(dataDir: dataDir);
			run.Wait(2f);
			BsGame.Instance.StartGame(newGame, BsDifficulties.Easy, BsChapters.EP1_CP1);
			run.Wait(3f);
			Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
			return run;
		}

		private static string X(float fraction)
		{
			return (Screen.width * fraction).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string Y(float fraction)
		{
			return (Screen.height * fraction).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		private static GameObject Find(string path)
		{
			GameObject go = GameObject.Find(path);
			Assert.True(go != null, path + " not found");
			return go;
		}

		[Fact]
		public void J13_TouchesMoveThePlayerAndTheCameraFollows()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				Camera cam = BsSceneController.Instance.CurrentCamera;
				Assert.True(BsSceneController.Instance.CurrentController is BsNavigationController);
				Assert.Same(player.oneHandInputHandler, player.inputHandler);
				Assert.True(BsNavHUD.Instance.IsVisible, "nav HUD not shown");
				Assert.Same(BsNavHUD.Instance, BsGUIManager.Instance.CurrentGUI);
				Vector3 start = player.transform.position;
				Vector3 camStart = cam.transform.position;

				// One hand: a finger held on the ground ahead of the player runs him there.
				run.Run("hold " + X(0.5f) + " " + Y(0.4f) + " 1.5");
				Vector3 afterGround = player.transform.position;
				Assert.True(afterGround.z - start.z > 2f, "ground touch: " + afterGround);
				Assert.True(Mathf.Abs(afterGround.x - start.x) < 1f, "ground touch went sideways: " + afterGround);
				Assert.True(cam.transform.position.z - camStart.z > 1.5f, "camera stayed at " + cam.transform.position);

				// One hand, virtual pad: a drag to the right from where the finger lands.
				player.oneHandInputHandler.useVpadClassic = true;
				BsMovementIndicator arrow = BsHUD.Instance.movementIndicator;
				Assert.False(arrow.Visible);
				Vector2 from = new Vector2(Screen.width * 0.5f, Screen.height * 0.3f);
				Vector2 to = new Vector2(Screen.width * 0.7f, Screen.height * 0.3f);
				Input.HostSetTouches(new Touch(0, from, TouchPhase.Began));
				Engine.Frame(Host.Program.FrameTime);
				for (int i = 1; i <= 45; i++)
				{
					Vector2 at = Vector2.Lerp(from, to, Mathf.Min(1f, i / 10f));
					Input.HostSetTouches(new Touch(0, at, i <= 10 ? TouchPhase.Moved : TouchPhase.Stationary));
					Engine.Frame(Host.Program.FrameTime);
				}
				Assert.True(player.isMoving);
				Assert.True(arrow.Visible, "movement arrow hidden while the pad is held");
				Input.HostSetTouches(new Touch(0, to, TouchPhase.Ended));
				Engine.Frame(Host.Program.FrameTime);
				Input.HostSetTouches();
				run.Wait(0.5f);
				Assert.False(arrow.Visible);
				Vector3 afterPad = player.transform.position;
				Assert.True(afterPad.x - afterGround.x > 2f, "virtual pad: " + afterPad);
				Assert.NotNull(player.inputHandler.GetVpad());

				// Two hands: the left thumb's floating pad pushed up runs the player forward.
				BSPlayerStats.Instance.TwoHandControls = true;
				Assert.Same(player.twoHandInputHandler, player.inputHandler);
				run.Run("swipe " + X(0.2f) + " " + Y(0.3f) + " " + X(0.2f) + " " + Y(0.5f) + " 1.5");
				Vector3 afterTwoHand = player.transform.position;
				Assert.True(Vector3.Distance(afterTwoHand, afterPad) > 2f, "two-hand pad: " + afterTwoHand);
				Assert.True(Vector3.Distance(cam.transform.position, afterTwoHand) < 8f, "camera left behind at " + cam.transform.position);
			}
		}

		// Puts the player at a point (inside or outside a trigger volume) and lets physics see it.
		private static void Stand(GameRun run, Vector3 at)
		{
			PlayerController.Instance.StopMoving();
			PlayerController.Instance.transform.position = at;
			run.Run("frames 3");
		}

		// Answers the message dialogs that come up (unlock notices and the like) with their first
		// shown button, as a player taps it.
		private static void AnswerDialogs(GameRun run)
		{
			while (Engine.RunUntil(() => BsMessageDialog.InstanceExists && BsMessageDialog.Instance.IsVisible, 3f, Host.Program.FrameTime))
			{
				run.Wait(1f);
				foreach (UIButton3DParent parent in new[] { BsMessageDialog.Instance.YesButton, BsMessageDialog.Instance.NoButton })
				{
					UIButton3D button = parent.GetComponentInChildren<UIButton3D>();
					if (button != null && button.gameObject.activeInHierarchy)
					{
						Assert.True(UIManager.HostTap(button));
						break;
					}
				}
				run.Wait(1f);
			}
		}

		private static BsTrigger Trigger(string name)
		{
			return Find("Gameplay/Triggers/" + name).GetComponent<BsTrigger>();
		}

		[Fact]
		public void J14_WalkingIntoATriggerFiresItsBehaviours()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				Syberio2DMap map = BsMapMenu.Instance.Map;
				int markers = map.GetComponentsInChildren<UIButton>(true).Length;
				stats.TechsEnabled = false;
				BsTrigger welcome = Trigger("Welcome");
				Assert.False(GameObject.Find("Scenery").transform.Find("Bridge").gameObject.active);
				// The new player starts inside the drain: full power is off before any step.
				Assert.False(stats.FullPower);

				// Walk up the path into it.
				run.Run("hold " + X(0.5f) + " " + Y(0.4f) + " 2.5");
				Assert.True(PlayerController.Instance.transform.position.z > 6f);
				Assert.True(stats.TechsEnabled);
				Assert.True(Find("Scenery/Bridge").active);
				Assert.Equal(markers + 1, map.GetComponentsInChildren<UIButton>(true).Length);
				// A checkpoint trigger makes the next save a checkpoint.
				Assert.False(BsSceneController.Instance.SceneSettings.checkpointSaved);
				Assert.True(BsGame.Instance.Save());
				Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(BsSceneController.CheckpointSaveFolder, Chapter.SceneName + ".scn.json")), 3f, Host.Program.FrameTime), "no checkpoint written");
				Assert.True(BsSceneController.Instance.SceneSettings.checkpointSaved);
				Assert.Equal(TriggerState.Disabled, welcome.TriggerState);
				Assert.False(welcome.serializableItemSettings.isActive);
				Assert.True(Engine.RunUntil(() => Shows("#NOTICE_TRAINYARD#") || SpriteText.AllVisibleTexts().Contains("#NOTICE_TRAINYARD#"), 6f, Host.Program.FrameTime), "notice not shown");
			}
		}

		[Fact]
		public void J14_TriggerBehavioursActOnTheGame()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController player = PlayerController.Instance;
				Vector3 clear = new Vector3(Chapter.PathX + 20f, 0f, -10f);
				Func<string, Vector3> at = name => Trigger(name).transform.position + Vector3.up * 0.1f;

				// Spawn item: a remedy pickup appears at the spawn point.
				int remedies = UnityEngine.Object.FindObjectsOfType(typeof(BsCollectableItem)).Length;
				Stand(run, at("SpawnRemedy"));
				Assert.Equal(remedies + 1, UnityEngine.Object.FindObjectsOfType(typeof(BsCollectableItem)).Length);
				Stand(run, clear);

				// Camera parameters blend in over half a second.
				Camera cam = BsSceneController.Instance.CurrentCamera;
				CameraController camController = cam.GetComponent<CameraController>();
				Stand(run, at("CameraParams"));
				run.Wait(1f);
				Assert.Equal(0.5f, cam.nearClipPlane, 3);
				Assert.Equal(60f, cam.farClipPlane, 3);
				Assert.Equal(new Vector3(0f, 4f, -7f), camController.combatCameraFollowTarget.defaultFollowOffset);
				Assert.True(RenderSettings.fog);
				Assert.Equal(40f, RenderSettings.fogEndDistance, 3);
				Stand(run, clear);

				// Fade in from black (the trigger fades in only a faded-out screen), this frame and next.
				foreach (string fade in new[] { "FadeIn", "FadeInNextFrame" })
				{
					BsGame.Instance.InstantBlack();
					run.Run("frames 2");
					Assert.True(BsGame.Instance.FadeScript.FadedOut);
					Stand(run, at(fade));
					run.Wait(2f);
					Assert.False(BsGame.Instance.FadeScript.FadedOut, fade + " left the screen black");
					Stand(run, clear);
				}
				// Fade out next frame (only on a screen not faded out): the fade to black starts.
				Stand(run, at("FadeOutNextFrame"));
				Assert.True(BsGame.Instance.FadeScript.FadingOut && BsGame.Instance.FadeScript.CurrentAlpha < 1f);
				Stand(run, clear);

				// Relocate: the player is put on the relocation point, facing its way.
				Stand(run, at("Relocate"));
				Assert.Equal(new Vector3(Chapter.PathX - 20f, 0f, -20f), player.transform.position);
				Assert.Equal(90f, player.transform.eulerAngles.y, 1);
				Stand(run, clear);

				// Store unlocks and the arena.
				Assert.False(stats.isTechniqueUnlocked(BsTechniques.BurningBlade));
				Assert.False(stats.ArenaUnlocked);
				Stand(run, at("Unlocks"));
				Assert.True(stats.isTechniqueUnlocked(BsTechniques.BurningBlade));
				Assert.True(stats.IsItemUnlocked(InventoryItem.InventoryItemType.BigRemedy));
				Assert.True(stats.ArenaUnlocked);
				Stand(run, clear);
				AnswerDialogs(run);
				Assert.True(player.InputEnabled);

				// Death clock start and stop.
				Stand(run, at("DeathClockStart"));
				Assert.True(stats.DeathClockTicking);
				Stand(run, at("DeathClockStop"));
				Assert.False(stats.DeathClockTicking);
				Stand(run, clear);

				// Saving suppressed.
				Assert.False(BsGame.Instance.SuppressSave);
				Stand(run, at("SuppressSaving"));
				Assert.True(BsGame.Instance.SuppressSave);
				Assert.False(BsGame.Instance.Save());
				Stand(run, clear);

				// Change of chapter: chapter two begins.
				Stand(run, at("NextChapter"));
				Assert.Equal(BsChapters.EP1_CP2, stats.CurrentChapter);
			}
		}

		// Remedies a rule trigger has dropped beside it.
		private static int Dropped(BsTrigger trigger)
		{
			Vector3 spot = trigger.GetComponent<BsSpawnItemTriggerBehaviour>().spawnPosition.position;
			int count = 0;
			foreach (BsCollectableItem item in UnityEngine.Object.FindObjectsOfType(typeof(BsCollectableItem)))
			{
				if (Vector3.Distance(item.transform.position, spot) < 0.5f)
				{
					count++;
				}
			}
			return count;
		}

		// Entering twice (walking out between; before the delay ends, then waiting it out), or firing
		// from code in chapter one: how many times the trigger's behaviours ran.
		[Theory]
		[InlineData("Once", 1)]
		[InlineData("EveryTime", 2)]
		[InlineData("Delayed", 1)]
		[InlineData("OnlyInChapter1", 1)]
		[InlineData("OnlyInChapter2", 0)]
		[InlineData("NotInChapter1", 0)]
		public void J14_TriggerRules(string name, int firings)
		{
			using (GameRun run = StartChapter())
			{
				Assert.Equal(BsChapters.EP1_CP1, BSPlayerStats.Instance.CurrentChapter);
				BsTrigger trigger = Find("Gameplay/Triggers").transform.Find(name).GetComponent<BsTrigger>();
				Vector3 inside = trigger.transform.position + Vector3.up * 0.1f;
				Vector3 outside = inside + new Vector3(-6f, 0f, 0f);
				if (name.Contains("Chapter"))
				{
					// A trigger meant for another chapter is not even there to walk into.
					Assert.Equal(name != "OnlyInChapter1", !trigger.gameObject.activeSelf);
					Assert.Equal(firings > 0, trigger.Trigger());
				}
				else if (name == "Delayed")
				{
					Stand(run, inside);
					Stand(run, outside);
					Stand(run, inside);
					Assert.Equal(0, Dropped(trigger));
					run.Wait(1f);
					Assert.Equal(0, Dropped(trigger));
					run.Wait(1f);
				}
				else
				{
					Stand(run, inside);
					Stand(run, outside);
					Stand(run, inside);
				}
				run.Run("frames 2");
				Assert.Equal(firings, Dropped(trigger));
			}
		}

		// Taps the screen where the scene camera shows a point of the world.
		private static void TapAt(GameRun run, Vector3 world)
		{
			Vector3 screen = BsSceneController.Instance.CurrentCamera.WorldToScreenPoint(world);
			Assert.True(screen.z > 0f && screen.x > 0f && screen.x < Screen.width && screen.y > 0f && screen.y < Screen.height, world + " is off screen: " + screen);
			run.Script.Stroke(new Vector2(screen.x, screen.y), new Vector2(screen.x, screen.y), 0.1f);
		}

		[Fact]
		public void J15_TappingAnInteractiveObjectWalksThePlayerThereAndUsesIt()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				Bs3DButtonActivateController yardSwitch = Find("Gameplay/Interactables/YardSwitch").GetComponent<Bs3DButtonActivateController>();
				GameObject gate = GameObject.Find("Scenery").transform.Find("GateOpen").gameObject;
				Assert.False(gate.active);

				// After a visit to the pause menu (its closing gives the scene camera back).
				run.Run("press PauseBtn/Button", "wait 2", "press ReturnButton/Button", "wait 2");
				// The switch: the player runs to its spot, the switch's trigger opens the gate and,
				// after its delay, the switch starts its controller (the gate cutscene).
				TapAt(run, yardSwitch.transform.position + Vector3.up);
				Assert.True(player.Interacting);
				Assert.True(Engine.RunUntil(() => yardSwitch.InteractCalled, 4f, Host.Program.FrameTime), "switch never used; player at " + player.transform.position);
				Assert.True(Vector3.Distance(player.transform.position, yardSwitch.runPosition.position) < 2f);
				Assert.True(gate.active);
				Assert.Equal(yardSwitch.exitPosition.position, PlayerStartPositionManager.Instance.StartPosition);
				Assert.True(yardSwitch.serializableButtonSettings.hasPlayerInteracted);
				run.Wait(1f);
				Assert.IsType<BsCutsceneController>(BsSceneController.Instance.CurrentController);

				// Tapping it again in the cutscene does nothing: its collider is off outside navigation.
				Assert.False(yardSwitch.GetComponent<UIButton3D>().controlIsEnabled);
			}
		}

		[Fact]
		public void J15_ThePuzzleStandHandsOverToItsPuzzleWhoseSuccessFiresItsTrigger()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				BsPuzzleInteract stand = Find("Gameplay/Interactables/PuzzleStand").GetComponent<BsPuzzleInteract>();
				BsSlidingPuzzle puzzle = Find("Gameplay/Interactables/SlidingPuzzle").GetComponent<BsSlidingPuzzle>();
				GameObject reward = GameObject.Find("Scenery").transform.Find("PuzzleReward").gameObject;
				Assert.False(puzzle.CanInteract);

				TapAt(run, stand.transform.position + Vector3.up * 0.5f);
				Assert.True(Engine.RunUntil(() => puzzle.CanInteract, 6f, Host.Program.FrameTime), "puzzle never activated; player at " + player.transform.position);
				Assert.True(Vector3.Distance(player.transform.position, stand.TargetPlayerLocation.position) < 2f);

				// What solving the puzzle calls.
				puzzle.Success();
				run.Run("frames 2");
				Assert.False(puzzle.CanInteract);
				Assert.True(reward.active);
			}
		}

		[Fact]
		public void J16_CutsceneRunsPausesFastForwardsShowsSubtitlesAndHandsBack()
		{
			using (GameRun run = StartChapter())
			{
				float dt = Host.Program.FrameTime;
				BSPlayerStats.Instance.SubtitlesEnabled = true;
				PlayerController player = PlayerController.Instance;
				BsCutsceneController cutscene = Find("Gameplay").transform.Find("Controllers/GateCutscene").GetComponent<BsCutsceneController>();
				GameObject stranger = GameObject.Find("Scenery").transform.Find("Stranger").gameObject;
				GameObject gone = GameObject.Find("Scenery").transform.Find("StrangerGone").gameObject;

				// Started as the yard switch starts it.
				cutscene.SetActive(true, false);
				Assert.Same(cutscene, BsSceneController.Instance.CurrentController);
				Assert.Equal(PlayerControllerMode.Cutscene, player.Mode);
				Assert.False(player.InputEnabled);
				Assert.True(Engine.RunUntil(() => BsCutsceneHUD.Instance.IsVisible && cutscene.ElapsedTime > 0.6f, 3f, dt), "cutscene HUD not up");
				Assert.True(stranger.active);
				Assert.True(stranger.animation.IsPlaying("Stranger_WalkOff"));
				Assert.Same(GameObject.Find("CutsceneCam").camera, BsSceneController.Instance.CurrentCamera);
				Assert.True(Shows("#CUT_GATE_01#"), "first subtitle not shown");

				// A tap pauses, a second one resumes (once the picture has faded in).
				Assert.True(Engine.RunUntil(() => !BsGame.Instance.FadeScript.FadingIn, 2f, dt));
				string centre = X(0.5f) + " " + Y(0.5f);
				run.Run("tap " + centre);
				Assert.True(BsSceneController.Instance.Paused);
				float pausedAt = cutscene.ElapsedTime;
				run.Wait(1f);
				Assert.Equal(pausedAt, cutscene.ElapsedTime);
				run.Run("tap " + centre);
				Assert.False(BsSceneController.Instance.Paused);
				run.Wait(0.5f);
				Assert.True(cutscene.ElapsedTime > pausedAt);

				// A hold fast-forwards while the finger stays down.
				float before = cutscene.ElapsedTime;
				Vector2 c = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
				Input.HostSetTouches(new Touch(0, c, TouchPhase.Began));
				Engine.Frame(dt);
				for (int i = 0; i < 30; i++)
				{
					Input.HostSetTouches(new Touch(0, c, TouchPhase.Stationary));
					Engine.Frame(dt);
				}
				Assert.Equal(4f, cutscene.PlaybackSpeed);
				Input.HostSetTouches(new Touch(0, c, TouchPhase.Ended));
				Engine.Frame(dt);
				Input.HostSetTouches();
				Engine.Frame(dt);
				Assert.Equal(1f, cutscene.PlaybackSpeed);
				Assert.True(cutscene.ElapsedTime - before > 1.5f, "fast forward went " + (cutscene.ElapsedTime - before));
				Assert.True(Shows("#CUT_GATE_02#"), "second subtitle not shown");

				// Held again on past its end: the end trigger fires and navigation takes over again.
				// The HUD hides a second before the end and its button gets the finger's release then,
				// so play goes on at normal speed.
				float fastest = 1f;
				Input.HostSetTouches(new Touch(0, c, TouchPhase.Began));
				Engine.Frame(dt);
				Assert.True(Engine.RunUntil(() =>
				{
					Input.HostSetTouches(new Touch(0, c, TouchPhase.Stationary));
					fastest = Mathf.Max(fastest, cutscene.PlaybackSpeed);
					return BsSceneController.Instance.CurrentController is BsNavigationController;
				}, 8f, dt), "cutscene never ended");
				Input.HostSetTouches(new Touch(0, c, TouchPhase.Ended));
				Engine.Frame(dt);
				Input.HostSetTouches();
				Assert.Equal(4f, fastest);
				Assert.True(gone.active);
				Assert.False(BsCutsceneHUD.Instance.IsVisible);
				Assert.Equal(PlayerControllerMode.Navigation, player.Mode);
				run.Wait(1f);
				Assert.Equal(1f, Time.timeScale);
				Assert.True(player.InputEnabled);
				Assert.True(cutscene.serializableStateSettings.hasActivated);
			}
		}

		[Fact]
		public void J16_WithSubtitlesOffTheCutsceneShowsNone()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats.Instance.SubtitlesEnabled = false;
				BsCutsceneController cutscene = Find("Gameplay").transform.Find("Controllers/GateCutscene").GetComponent<BsCutsceneController>();
				cutscene.SetActive(true, false);
				Assert.True(Engine.RunUntil(() => cutscene.ElapsedTime > 3.5f, 6f, Host.Program.FrameTime));
				Assert.False(Shows("#CUT_GATE_01#"));
				Assert.False(Shows("#CUT_GATE_02#"));
				Assert.False(BsSubtitleHUD.Instance.Showing);
			}
		}

		[Fact]
		public void J17_TheSaloonDoorLoadsTheInteriorAndItsDoorBringsThePlayerBackOutside()
		{
			using (GameRun run = StartChapter())
			{
				float dt = Host.Program.FrameTime;
				Bs3DButtonActivateController door = Find("Gameplay/Interactables/SaloonDoor").GetComponent<Bs3DButtonActivateController>();
				Vector3 outside = door.exitPosition.position;

				TapAt(run, door.transform.position + Vector3.up);
				Assert.True(Engine.RunUntil(() => BsLoadingScreen.Instance.IsVisible, 6f, dt), "no loading screen");
				Assert.True(Engine.RunUntil(() => Application.loadedLevelName == Chapter.InteriorSceneName && BsSceneController.InstanceExists && BsSceneController.Instance.Initialized, 10f, dt), "saloon not loaded");
				Assert.Equal(Chapter.InteriorSceneName, BSPlayerStats.Instance.CurrentScene);
				Assert.True(BsSceneController.Instance.isInterior);
				Assert.Equal(outside, PlayerStartPositionManager.Instance.StartPosition);
				Assert.True(Engine.RunUntil(() => !BsLoadingScreen.Instance.IsVisible, 10f, dt), "loading screen stays");
				run.Wait(1f);
				// Entering the interior took a checkpoint of it.
				Assert.True(File.Exists(Path.Combine(BsSceneController.CheckpointSaveFolder, Chapter.InteriorSceneName + ".scn.json")), "no checkpoint of the saloon");
				// One tap on the pause button opens the pause menu once: the yard's HUD, gone with
				// its scene, left no handler on the pause button.
				int before = run.Output.Length;
				run.Run("press PauseBtn/Button", "wait 2", "press ReturnButton/Button", "wait 2");
				Assert.DoesNotContain("is inactive", run.Output.Substring(before));

				// Out again through the saloon's door.
				Bs3DButtonActivateController exit = Find("Gameplay/Interactables/SaloonExit").GetComponent<Bs3DButtonActivateController>();
				TapAt(run, exit.transform.position + Vector3.up);
				Assert.True(Engine.RunUntil(() => Application.loadedLevelName == Chapter.SceneName && BsSceneController.InstanceExists && BsSceneController.Instance.Initialized, 12f, dt), "yard not loaded again");
				run.Wait(0.5f);
				Vector3 at = PlayerController.Instance.transform.position;
				Assert.True(Vector3.Distance(at, new Vector3(outside.x, 0f, outside.z)) < 0.01f, "player at " + at + " not at the door " + outside);
				Assert.Equal(180f, PlayerController.Instance.transform.eulerAngles.y, 1);
				Assert.False(PlayerStartPositionManager.Instance.LoadedFromInterior);
			}
		}

		private static bool Shows(string key)
		{
			string text = SyberioLocalizationManager.SLocalizeString(key);
			return SpriteText.AllVisibleTexts().Exists(t => t.Contains(text));
		}

		[Fact]
		public void J18_PickupsChangeTheStatsShowANoticeAndStayCollectedAfterAReload()
		{
			string data = Path.Combine(Path.GetTempPath(), "story-j18-" + Guid.NewGuid().ToString("N"));
			try
			{
				float dt = Host.Program.FrameTime;
				using (GameRun run = StartChapter(data))
				{
					BSPlayerStats stats = BSPlayerStats.Instance;
					Transform items = Find("Gameplay/Collectables").transform;
					Syberio2DMap map = BsMapMenu.Instance.Map;
					int markers = map.GetComponentsInChildren<UIButton>(true).Length;

					// A barrier shard.
					Assert.False(stats.IsShardCollected(Chapter.BarrierId, 0));
					Stand(run, items.Find("Shard1").position);
					Assert.True(stats.IsShardCollected(Chapter.BarrierId, 0));
					Assert.False(items.Find("Shard1").gameObject.active);
					Assert.True(Engine.RunUntil(() => Shows("#NOTIFICATION_FOUND_SHARD#"), 6f, dt), "no shard notice");

					// A remedy: one more in the inventory, and its map marker goes.
					int remedies = stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallRemedy].InventoryCount;
					Stand(run, items.Find("Remedy").position);
					Assert.Equal(remedies + 1, stats.ItemInventory[(int)InventoryItem.InventoryItemType.SmallRemedy].InventoryCount);
					run.Run("frames 2");
					Assert.Equal(markers - 1, map.GetComponentsInChildren<UIButton>(true).Length);

					// A spirit fragment.
					int fragments = stats.SpiritFragments;
					Stand(run, items.Find("SpiritFragment").position);
					Assert.Equal(fragments + 1, stats.SpiritFragments);

					// A technique card: its use goes to the technique.
					int uses = stats.getTechniqueConsumable(BsTechniques.Regeneration);
					Stand(run, items.Find("TechniqueCard").position);
					Assert.False(items.Find("TechniqueCard").gameObject.active);
					Assert.Equal(uses + 1, stats.getTechniqueConsumable(BsTechniques.Regeneration));
					Stand(run, new Vector3(Chapter.PathX, 0f, -5f));

					// Touching an item again does nothing more.
					Stand(run, items.Find("Shard1").position);
					Assert.Equal(fragments + 1, stats.SpiritFragments);

					Assert.True(BsGame.Instance.Save());
					BsGame.Instance.AsyncDiskQueue.WaitForTasks();
					run.Run("frames 2");
				}

				// Continue the game: what was picked up is gone, the rest still lies there.
				using (GameRun run = StartChapter(data, newGame: false))
				{
					Transform items = Find("Gameplay/Collectables").transform;
					foreach (string picked in new[] { "Shard1", "Remedy", "SpiritFragment", "TechniqueCard" })
					{
						Assert.False(items.Find(picked).gameObject.active, picked + " is back");
					}
					Assert.True(items.Find("Shard2").gameObject.active);
					Assert.True(BSPlayerStats.Instance.IsShardCollected(Chapter.BarrierId, 0));
				}
			}
			finally
			{
				if (Directory.Exists(data))
				{
					Directory.Delete(data, true);
				}
			}
		}

		// One finger drawn through the given screen directions (x right, y up), a fifth of the screen
		// height each, 8 frames a segment.
		private static void Trace(Vector2 start, params Vector2[] directions)
		{
			Vector2[] points = new Vector2[directions.Length + 1];
			points[0] = start;
			for (int i = 0; i < directions.Length; i++)
			{
				points[i + 1] = points[i] + directions[i].normalized * (Screen.height * 0.2f);
			}
			ScriptRunner.Trace(points, directions.Length * 8 * Host.Program.FrameTime);
		}

		[Fact]
		public void J19_ShardsPlacedSymbolTracedBarrierBrokenAndSaved()
		{
			string data = Path.Combine(Path.GetTempPath(), "story-j19-" + Guid.NewGuid().ToString("N"));
			try
			{
				float dt = Host.Program.FrameTime;
				using (GameRun run = StartChapter(data))
				{
					BSPlayerStats stats = BSPlayerStats.Instance;
					DemonBarrierController barrier = Find("Gameplay/DemonBarrier").GetComponent<DemonBarrierController>();
					Transform items = Find("Gameplay/Collectables").transform;
					GameObject pathOpen = GameObject.Find("Scenery").transform.Find("PathOpen").gameObject;
					Assert.Equal(1 << 2, barrier.serializableBarrierSettings.PlacedShards);

					// The two missing shards.
					Stand(run, items.Find("Shard1").position);
					Stand(run, items.Find("Shard2").position);
					Stand(run, new Vector3(Chapter.PathX, 0f, 14f));
					run.Wait(2f);
					Assert.Equal(3, stats.GetShardsCollected(Chapter.BarrierId));

					// Tapped, the player walks up, the shards fly in and the symbol is asked for.
					TapAt(run, barrier.transform.position + new Vector3(-2.8f, 0.3f, 0f));
					Assert.True(Engine.RunUntil(() => BSGestureHandler.Instance.Showing, 8f, dt), "no trace asked for; player at " + PlayerController.Instance.transform.position);
					Assert.Equal(GestureShape.DemonBarrier1, BSGestureHandler.Instance.CurrentShape);
					Assert.Equal(7, barrier.serializableBarrierSettings.PlacedShards);
					Assert.False(PlayerController.Instance.InputEnabled);
					run.Run("frames 2");

					// A wrong trace: the symbol is asked for again.
					Vector2 start = new Vector2(Screen.width * 0.45f, Screen.height * 0.8f);
					Trace(start, Vector2.right, Vector2.right);
					Assert.False(BSGestureHandler.Instance.Showing);
					Assert.True(Engine.RunUntil(() => BSGestureHandler.Instance.Showing, 2f, dt), "trace not offered again");
					Assert.Equal(DemonBarrierController.BarrierStates.Active, barrier.BarrierState);
					run.Run("frames 2");

					// The barrier's symbol: down-right, down-left, left, up-left, up-right.
					Trace(start, new Vector2(0.809f, -0.5878f), new Vector2(-0.309f, -0.9511f), new Vector2(-1f, 0f), new Vector2(-0.309f, 0.9511f), new Vector2(0.809f, 0.5878f));
					Assert.Equal(DemonBarrierController.BarrierStates.Disabled, barrier.BarrierState);
					Assert.False(barrier.serializableBarrierSettings.isActive);
					Assert.True(stats.IsBarrierCompleted(Chapter.BarrierId));
					Assert.True(Engine.RunUntil(() => !barrier.gameObject.active, 6f, dt), "barrier still up");
					Assert.True(pathOpen.active);
					Assert.True(PlayerController.Instance.InputEnabled);
					BsGame.Instance.AsyncDiskQueue.WaitForTasks();
					run.Run("frames 2");
				}

				// Saved: it stays broken.
				using (GameRun run = StartChapter(data, newGame: false))
				{
					Assert.Null(GameObject.Find("Gameplay/DemonBarrier"));
					Assert.False(Find("Gameplay").transform.Find("DemonBarrier").GetComponent<DemonBarrierController>().serializableBarrierSettings.isActive);
				}
			}
			finally
			{
				if (Directory.Exists(data))
				{
					Directory.Delete(data, true);
				}
			}
		}

		// With one of the two missing shards, the player taps the barrier (the shard flies in), then
		// taps it again: it stays shut, no symbol is asked for.
		[Fact]
		public void J19_ABarrierMissingAShardStaysShutHoweverOftenItIsTapped()
		{
			using (GameRun run = StartChapter())
			{
				float dt = Host.Program.FrameTime;
				DemonBarrierController barrier = Find("Gameplay/DemonBarrier").GetComponent<DemonBarrierController>();
				Stand(run, Find("Gameplay/Collectables").transform.Find("Shard1").position);
				Stand(run, new Vector3(Chapter.PathX, 0f, 14f));
				run.Wait(2f);
				TapAt(run, barrier.transform.position + new Vector3(-2.8f, 0.3f, 0f));
				Assert.True(Engine.RunUntil(() => barrier.serializableBarrierSettings.PlacedShards == 5, 8f, dt), "shard not placed");
				run.Wait(barrier.ShowBarrierTime + 1f);
				TapAt(run, barrier.transform.position + new Vector3(2.5f, 1f, 0f));
				Assert.False(Engine.RunUntil(() => BSGestureHandler.Instance.Showing, 8f, dt), "trace asked for with a shard missing");
				Assert.Equal(DemonBarrierController.BarrierStates.Active, barrier.BarrierState);
			}
		}

		// The board as cells (y * 3 + x) holding each tile's home index, -1 for the gap.
		private static int[] Board(BsSlidingPuzzle puzzle)
		{
			int[] cells = new int[puzzle.gridSize * puzzle.gridSize];
			for (int i = 0; i < cells.Length; i++)
			{
				cells[i] = -1;
			}
			foreach (BsSlidingPuzzleTile tile in puzzle.PuzzlePlane.GetComponentsInChildren<BsSlidingPuzzleTile>())
			{
				cells[tile.yPos * puzzle.gridSize + tile.xPos] = tile.PuzzlePositionIndex;
			}
			return cells;
		}

		private static bool Solved(int[] cells)
		{
			for (int i = 0; i < cells.Length - 1; i++)
			{
				if (cells[i] != i)
				{
					return false;
				}
			}
			return true;
		}

		// The shortest sequence of tiles (by home index) to slide into the gap, breadth first.
		private static List<int> ShortestSolution(int[] start, int size)
		{
			Dictionary<string, KeyValuePair<string, int>> from = new Dictionary<string, KeyValuePair<string, int>>();
			Queue<int[]> open = new Queue<int[]>();
			string key = string.Join(",", start);
			from[key] = new KeyValuePair<string, int>(null, -1);
			open.Enqueue(start);
			while (open.Count > 0)
			{
				int[] cells = open.Dequeue();
				string k = string.Join(",", cells);
				if (Solved(cells))
				{
					List<int> moves = new List<int>();
					for (; from[k].Key != null; k = from[k].Key)
					{
						moves.Insert(0, from[k].Value);
					}
					return moves;
				}
				int gap = Array.IndexOf(cells, -1);
				int gx = gap % size, gy = gap / size;
				foreach (int[] d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
				{
					int x = gx + d[0], y = gy + d[1];
					if (x < 0 || y < 0 || x >= size || y >= size)
					{
						continue;
					}
					int[] next = (int[])cells.Clone();
					next[gap] = cells[y * size + x];
					next[y * size + x] = -1;
					string nk = string.Join(",", next);
					if (!from.ContainsKey(nk))
					{
						from[nk] = new KeyValuePair<string, int>(k, cells[y * size + x]);
						open.Enqueue(next);
					}
				}
			}
			return null;
		}

		private static BsSlidingPuzzleTile Tile(BsSlidingPuzzle puzzle, int home)
		{
			foreach (BsSlidingPuzzleTile tile in puzzle.PuzzlePlane.GetComponentsInChildren<BsSlidingPuzzleTile>())
			{
				if (tile.PuzzlePositionIndex == home)
				{
					return tile;
				}
			}
			return null;
		}

		[Fact]
		public void J20_SlidingPuzzleShufflesSlidesByTapAndDragAndSolvingFiresSuccess()
		{
			using (GameRun run = StartChapter())
			{
				float dt = Host.Program.FrameTime;
				BsPuzzleInteract stand = Find("Gameplay/Interactables/PuzzleStand").GetComponent<BsPuzzleInteract>();
				BsSlidingPuzzle puzzle = Find("Gameplay/Interactables/SlidingPuzzle").GetComponent<BsSlidingPuzzle>();
				GameObject reward = GameObject.Find("Scenery").transform.Find("PuzzleReward").gameObject;
				Assert.Equal(8, puzzle.PuzzlePlane.GetComponentsInChildren<BsSlidingPuzzleTile>().Length);
				int[] board = Board(puzzle);
				Assert.False(Solved(board), "not shuffled");

				// At the stand.
				TapAt(run, stand.transform.position + Vector3.up * 0.5f);
				Assert.True(Engine.RunUntil(() => puzzle.CanInteract, 6f, dt));
				run.Wait(1.5f);

				// A drag slides a tile next to the gap into it.
				int gap = Array.IndexOf(board, -1);
				int size = puzzle.gridSize;
				int neighbour = gap % size > 0 ? gap - 1 : gap + 1;
				BsSlidingPuzzleTile dragged = Tile(puzzle, board[neighbour]);
				Camera cam = BsSceneController.Instance.CurrentCamera;
				Vector3 fromScreen = cam.WorldToScreenPoint(dragged.transform.position);
				Vector3 gapWorld = dragged.transform.position + (puzzle.PuzzlePlane.TransformPoint(new Vector3((gap % size - neighbour % size) * puzzle.tileSize, 0f, 0f)) - puzzle.PuzzlePlane.position);
				Vector3 toScreen = cam.WorldToScreenPoint(gapWorld);
				run.Run("swipe " + fromScreen.x + " " + fromScreen.y + " " + toScreen.x + " " + toScreen.y + " 0.5");
				run.Wait(0.6f);
				Assert.Equal(gap % size, dragged.xPos);
				Assert.Equal(gap / size, dragged.yPos);

				// Taps slide the tiles the rest of the way; the solved puzzle fires its trigger.
				List<int> moves = ShortestSolution(Board(puzzle), size);
				Assert.NotNull(moves);
				foreach (int home in moves)
				{
					Assert.False(reward.active);
					BsSlidingPuzzleTile tile = Tile(puzzle, home);
					int x = tile.xPos, y = tile.yPos;
					TapAt(run, tile.transform.position);
					run.Wait(0.6f);
					Assert.True(tile.xPos != x || tile.yPos != y, "tile " + home + " did not slide");
				}
				Assert.True(Solved(Board(puzzle)));
				Assert.True(reward.active);
				Assert.False(puzzle.CanInteract);
			}
		}

		// The names of what the map's markers track (null for markers placed at a point).
		private static List<string> Tracked(Syberio2DMap map)
		{
			List<string> names = new List<string>();
			System.Collections.IList markers = (System.Collections.IList)typeof(Syberio2DMap).GetField("markers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(map);
			foreach (Syberio2DMap.Marker marker in markers)
			{
				names.Add(marker.ObjectToTrack == null ? null : marker.ObjectToTrack.name);
			}
			return names;
		}

		// The fog's alpha at the map point where a world position lies.
		private static float Fog(Syberio2DMap map, Vector3 world)
		{
			MeshFilter fog = BSUtil.FindChildTransform(map.gameObject, "FogOfWar").GetComponent<MeshFilter>();
			Vector3[] vertices = fog.mesh.vertices;
			Vector3 at = fog.transform.InverseTransformPoint(map.BackgroundSprite.transform.TransformPoint(map.WorldToMapCoord(world)));
			int nearest = 0;
			for (int i = 1; i < vertices.Length; i++)
			{
				if (new Vector2(vertices[i].x - at.x, vertices[i].y - at.y).sqrMagnitude < new Vector2(vertices[nearest].x - at.x, vertices[nearest].y - at.y).sqrMagnitude)
				{
					nearest = i;
				}
			}
			return fog.mesh.colors[nearest].a;
		}

		[Fact]
		public void J21_MapShowsWhatIsLeftRevealsTheFogPansAndZooms()
		{
			using (GameRun run = StartChapter())
			{
				float dt = Host.Program.FrameTime;
				BsMapMenu menu = BsMapMenu.Instance;
				Syberio2DMap map = menu.Map;
				Transform items = Find("Gameplay/Collectables").transform;
				Vector3 start = PlayerController.Instance.transform.position;
				Stand(run, items.Find("Shard1").position);
				Stand(run, start);

				// Opened: the player, the shard still to find and the barrier are marked; the
				// collected shard is not.
				run.Run("press MapButton");
				Assert.True(Engine.RunUntil(() => menu.IsVisible, 2f, dt), "map not shown; current " + BsGUIManager.Instance.CurrentGUI + " nav transitioning " + BsNavHUD.Instance.IsTransitioning() + " ts " + Time.timeScale);
				List<string> tracked = Tracked(map);
				Assert.Contains("William", tracked);
				Assert.Contains("Shard2", tracked);
				Assert.Contains("DemonBarrier", tracked);
				Assert.DoesNotContain("Shard1", tracked);

				// Fog of war: cleared around the player, still over the far end of the yard.
				run.Run("frames 2");
				Assert.True(Fog(map, start) < 0.3f, "fog at the player " + Fog(map, start));
				Assert.Equal(1f, Fog(map, start + new Vector3(0f, 0f, 60f)), 3);

				// Pinch to zoom in, drag to pan.
				string cx = X(0.5f), cy = Y(0.5f);
				run.Run("pinch " + cx + " " + cy + " 100 200 0.5");
				Assert.True(map.transform.localScale.x > 1.3f && map.transform.localScale.x <= map.MaxZoomScale, "zoom " + map.transform.localScale);
				Vector3 before = map.transform.localPosition;
				run.Run("swipe " + cx + " " + cy + " " + X(0.7f) + " " + cy + " 0.5");
				Assert.True(map.transform.localPosition.x - before.x > 0.1f, "pan " + before + " -> " + map.transform.localPosition);
				// Touches on the open map leave the player where he stands.
				Assert.True(Vector3.Distance(start, PlayerController.Instance.transform.position) < 0.01f, "player moved to " + PlayerController.Instance.transform.position);
				run.Run("press MapButton");
				run.Wait(1f);

				// Walking on clears more fog; what was seen stays clear.
				Vector3 ahead = start + new Vector3(0f, 0f, 20f);
				Assert.Equal(1f, Fog(map, ahead), 3);
				Stand(run, ahead);
				run.Run("frames 2");
				Assert.True(Fog(map, ahead) < 0.3f, "fog ahead " + Fog(map, ahead));
				Assert.True(Fog(map, start) < 0.3f);
			}
		}

		// The puzzle's own solver (its Solver coroutine, started by name as Unity starts it) plays a
		// solution that leaves the board solved, as short as a breadth-first search finds.
		[Fact]
		public void J20_TheSolverSolvesTheShuffledBoardInTheFewestMoves()
		{
			using (GameRun run = StartChapter())
			{
				BsSlidingPuzzle puzzle = Find("Gameplay/Interactables/SlidingPuzzle").GetComponent<BsSlidingPuzzle>();
				int[] board = Board(puzzle);
				Assert.False(Solved(board));
				int shortest = ShortestSolution(board, puzzle.gridSize).Count;
				int logged = run.Output.Length;
				puzzle.StartCoroutine("Solver");
				run.Wait(0.2f * shortest + 1f);
				Assert.True(Solved(Board(puzzle)));
				string log = run.Output.Substring(logged);
				string moves = Array.Find(log.Split('\n'), l => l.StartsWith("Up, ") || l.StartsWith("Down, ") || l.StartsWith("Left, ") || l.StartsWith("Right, "));
				Assert.NotNull(moves);
				Assert.Equal(shortest, moves.Trim().TrimEnd(',').Split(new[] { ", " }, StringSplitOptions.None).Length);
			}
		}
	}
}
