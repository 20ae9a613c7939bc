// Save data and settings, run from the start: J3 player save (and its rules: meta file, encryption,
// old key, backup, save queue, clearing), J4 scene save and checkpoints, J5 data files, J7
// localisation, J8 settings menu (the pause menu's Options page).
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SaveTests
	{
		private static string NewDataDir()
		{
			return Path.Combine(Path.GetTempPath(), "game-tests-save-" + Guid.NewGuid().ToString("N"));
		}

		private static string SaveFile(string dataDir, string name)
		{
			return Path.Combine(dataDir, "SaveData", name);
		}

		// Runs body with a fresh persistent-data folder (deleted afterwards) and the host's save
		// options and device id put back as they were.
		private static void WithDataDir(Action<string> body)
		{
			string dir = NewDataDir();
			bool compress = Settings.CompressSaves;
			bool encrypt = Settings.EncryptSaves;
			string device = SystemInfo.deviceUniqueIdentifier;
			try
			{
				body(dir);
			}
			finally
			{
				Settings.CompressSaves = compress;
				Settings.EncryptSaves = encrypt;
				SystemInfo.deviceUniqueIdentifier = device;
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		// Boots from the start on dataDir, waits for the main menu, runs body, then quits.
		private static void Session(string dataDir, Action<GameRun> body)
		{
			using (GameRun run = new GameRun(dataDir: dataDir))
			{
				run.Wait(1.5f);
				Assert.True(BSPlayerStats.Instance.Initialized);
				body(run);
			}
		}

		// Saves the player stats as the game does when forced, and lets the disk queue write them.
		private static void SaveNow(GameRun run)
		{
			BSPlayerStats.Instance.Save(true);
			BsGame.Instance.AsyncDiskQueue.WaitForTasks();
			run.Wait(0.1f);
		}

		[Fact]
		public void J3_SaveRestoresProgressAndSettingsOnRestart()
		{
			WithDataDir(dir =>
			{
				int gold = 0;
				Session(dir, run =>
				{
					BSPlayerStats stats = BSPlayerStats.Instance;
					stats.AddGold(750, false);
					gold = stats.Gold;
					stats.AddItem(InventoryItem.InventoryItemType.SnakeOil);
					stats.AddItem(InventoryItem.InventoryItemType.SnakeOil);
					// A new game starts at full power until the story turns it off.
					stats.FullPower = false;
					Assert.True(stats.UnlockUpgrade(Upgrade.RevolverQuickDraw, true));
					Assert.True(stats.UpgradeLevel(Upgrade.RevolverQuickDraw, true));
					stats.CurrentChapter = BsChapters.EP1_CP3;
					stats.Difficulty = BsDifficulties.Hard;
					stats.TwoHandControls = true;
					stats.ControlsInverted = true;
					SyberioAudioManager.Instance.MusicVolume = 0.25f;
					SaveNow(run);
				});
				Assert.True(File.Exists(SaveFile(dir, "PlayerStats.json")));
				Assert.True(File.Exists(SaveFile(dir, "PlayerStats.json.meta")));

				Session(dir, run =>
				{
					BSPlayerStats stats = BSPlayerStats.Instance;
					Assert.True(stats.DataWasLoaded);
					Assert.Equal(gold, stats.Gold);
					Assert.Equal(2, stats.ItemInventory[(int)InventoryItem.InventoryItemType.SnakeOil].InventoryCount);
					Assert.Equal(1, stats.GetUpgradeLevel(Upgrade.RevolverQuickDraw));
					Assert.Equal(BsChapters.EP1_CP3, stats.CurrentChapter);
					Assert.Equal(BsDifficulties.Hard, stats.Difficulty);
					Assert.True(stats.TwoHandControls);
					Assert.True(stats.ControlsInverted);
					Assert.Equal(0.25f, SyberioAudioManager.Instance.MusicVolume);
				});
			});
		}

		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(false, true)]
		[InlineData(true, true)]
		public void J3_SaveFormatFollowsTheGameSettingsAndLoadingFollowsTheMetaFile(bool compress, bool encrypt)
		{
			WithDataDir(dir =>
			{
				int gold = 0;
				Settings.CompressSaves = compress;
				Settings.EncryptSaves = encrypt;
				Session(dir, run =>
				{
					BSPlayerStats.Instance.AddGold(321, false);
					gold = BSPlayerStats.Instance.Gold;
					SaveNow(run);
				});

				int flags = 1 | 2 | (compress ? 4 : 0) | (encrypt ? 8 : 0);
				Assert.Equal("{\"Settings\":" + flags + ",\"Version\":\"" + BSPlayerStats.CurrentPlayerStatsVersion + "\"}", File.ReadAllText(SaveFile(dir, "PlayerStats.json.meta")));
				byte[] data = File.ReadAllBytes(SaveFile(dir, "PlayerStats.json"));
				bool plainJson = data[0] == (byte)'{';
				bool gzip = data[0] == 0x1f && data[1] == 0x8b;
				Assert.Equal(!compress && !encrypt, plainJson);
				Assert.Equal(compress && !encrypt, gzip);
				if (encrypt)
				{
					Assert.Equal(0, data.Length % 16);
				}

				// The next start asks for plain files, but reads this one the way its meta file says.
				Settings.CompressSaves = false;
				Settings.EncryptSaves = false;
				Session(dir, run =>
				{
					Assert.True(BSPlayerStats.Instance.DataWasLoaded);
					Assert.Equal(gold, BSPlayerStats.Instance.Gold);
				});
			});
		}

		[Theory]
		[InlineData("content")]
		[InlineData("meta")]
		public void J3_DamagedSaveFallsBackToTheBackup(string damage)
		{
			WithDataDir(dir =>
			{
				int backedUpGold = 0;
				Session(dir, run =>
				{
					BSPlayerStats.Instance.AddGold(100, false);
					backedUpGold = BSPlayerStats.Instance.Gold;
					SaveNow(run);
					BSPlayerStats.Instance.AddGold(900, false);
					SaveNow(run);
				});
				Assert.True(File.Exists(SaveFile(dir, "PlayerStats.json.bak")));
				Assert.True(File.Exists(SaveFile(dir, "PlayerStats.json.bak.meta")));
				if (damage == "content")
				{
					File.WriteAllText(SaveFile(dir, "PlayerStats.json"), "{\"gold\": 5, \"itemInv");
				}
				else
				{
					File.Delete(SaveFile(dir, "PlayerStats.json.meta"));
				}

				Session(dir, run =>
				{
					Assert.True(BSPlayerStats.Instance.DataWasLoaded);
					Assert.Equal(backedUpGold, BSPlayerStats.Instance.Gold);
				});
			});
		}

		// Files written before a version change were encrypted with the key not yet shifted by the
		// device id; the loaders pick the key by the version in the meta file.
		[Theory]
		[InlineData("PlayerStats.json", "1.5", true)]
		[InlineData("PlayerStats.json", "1.6", false)]
		[InlineData("SaveQueue.json", "1.2", true)]
		[InlineData("SaveQueue.json", "1.3", false)]
		public void J3_OldKeyReadsOnlyFilesUpToItsLastVersion(string file, string version, bool loads)
		{
			WithDataDir(dir =>
			{
				SystemInfo.deviceUniqueIdentifier = "save-tests-device";
				int startGold = 0;
				int savedGold = 0;
				Session(dir, run =>
				{
					startGold = BSPlayerStats.Instance.Gold;
					BSPlayerStats.Instance.AddGold(4000, false);
					savedGold = BSPlayerStats.Instance.Gold;
					SaveNow(run);
					if (file == "SaveQueue.json")
					{
						BSPlayerStats.Instance.QueueSaveCurrency(BsIAP.Gold, 500, "purchase-data", "signature");
						BsGame.Instance.AsyncDiskQueue.WaitForTasks();
					}
				});

				byte[] oldKey = SyberioUtils.CombineArrays(Settings.CameraHash, Settings.CountersData);
				Assert.NotEqual(oldKey, SyberioUtils.CircularShiftLeft(oldKey, SyberioUtils.DeviceIdBytes));
				string path = SaveFile(dir, file);
				byte[] plain = File.ReadAllBytes(path);
				Assert.True(SyberioUtils.SaveBufferToFile(plain, path, SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta | SyberioUtils.IOSettings.Encrypt, oldKey, new Version(version)));

				Session(dir, run =>
				{
					int expected = file == "SaveQueue.json" ? savedGold + (loads ? 500 : 0) : (loads ? savedGold : startGold);
					Assert.Equal(expected, BSPlayerStats.Instance.Gold);
				});
			});
		}

		[Fact]
		public void J3_QueuedPurchaseIsCreditedOnTheNextStartAndClearedByTheNextSave()
		{
			WithDataDir(dir =>
			{
				int gold = 0;
				Session(dir, run =>
				{
					SaveNow(run);
					gold = BSPlayerStats.Instance.Gold;
					BSPlayerStats.Instance.QueueSaveCurrency(BsIAP.Gold, 500, "purchase-data", "signature");
					BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				});
				Assert.True(File.Exists(SaveFile(dir, "SaveQueue.json")));
				Assert.True(File.Exists(SaveFile(dir, "SaveQueue.json.meta")));

				Session(dir, run =>
				{
					Assert.Equal(gold + 500, BSPlayerStats.Instance.Gold);
					SaveNow(run);
					Assert.False(File.Exists(SaveFile(dir, "SaveQueue.json")));
				});
			});
		}

		[Fact]
		public void J3_ClearAllDataRemovesTheSave()
		{
			WithDataDir(dir =>
			{
				int startGold = 0;
				Session(dir, run =>
				{
					startGold = BSPlayerStats.Instance.Gold;
					BSPlayerStats.Instance.AddGold(600, false);
					BSPlayerStats.Instance.CurrentChapter = BsChapters.EP1_CP2;
					SaveNow(run);
				});

				// A returning player (the save loaded at start) clears the data.
				Session(dir, run =>
				{
					Assert.True(BSPlayerStats.Instance.DataWasLoaded);
					Assert.Equal(startGold + 600, BSPlayerStats.Instance.Gold);
					BsGame.Instance.ClearAllData();
					run.Wait(0.2f);
					Assert.False(Directory.Exists(Path.Combine(dir, "SaveData")));
					// The stats start over from the gameplay settings.
					Assert.True(BSPlayerStats.Instance.Initialized);
					Assert.Equal(BsGame.Instance.GameplaySettings.EarnedGoldSettings.StartingGold, BSPlayerStats.Instance.Gold);
					Assert.Equal(BsChapters.EP1_CP1, BSPlayerStats.Instance.CurrentChapter);
				});

				Session(dir, run =>
				{
					Assert.False(BSPlayerStats.Instance.DataWasLoaded);
					Assert.Equal(startGold, BSPlayerStats.Instance.Gold);
					Assert.Equal(BsChapters.EP1_CP1, BSPlayerStats.Instance.CurrentChapter);
				});
			});
		}

		// ------------------------------------------------------------ the settings menu (J7, J8)

		// A new game in the first chapter, started as the main menu starts one.
		private static void StartChapter(GameRun run)
		{
			run.Wait(1.5f);
			BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP1);
			run.Wait(3f);
			Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
		}

		private static void Tap(GameRun run, IUIObject control)
		{
			Assert.True(UIManager.HostTap(control), "could not tap " + control.gameObject.name);
			run.Wait(0.5f);
		}

		// The pause menu from the HUD's pause button, then its Options page.
		private static BsSettingsMenu OpenOptions(GameRun run)
		{
			Tap(run, BsHUD.Instance.pauseBtn.button);
			run.Wait(1.5f);
			Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
			Tap(run, BsPauseMenu.Instance.btnOptions.button);
			run.Wait(1f);
			Assert.Equal(BsPauseMenu.PausePage.Options, BsPauseMenu.Instance.CurrentPage);
			Assert.True(BsSettingsMenu.Instance.IsVisible);
			return BsSettingsMenu.Instance;
		}

		private static bool Shown(string text)
		{
			return SpriteText.AllVisibleTexts().Contains(text);
		}

		[Fact]
		public void J8_SettingsMenuChangesAreAppliedAndSaved()
		{
			WithDataDir(dir =>
			{
				bool invert = false;
				bool twoHand = false;
				using (GameRun run = new GameRun(dataDir: dir))
				{
					StartChapter(run);
					BsSettingsMenu menu = OpenOptions(run);
					Assert.True(UIManager.HostSetSlider(menu.sliderMusicVolume, 0.3f));
					Assert.True(UIManager.HostSetSlider(menu.sliderSFXVolume, 0.6f));
					Assert.True(UIManager.HostSetSlider(menu.sliderCutsceneVolume, 0.8f));
					run.Wait(0.2f);
					Assert.Equal(0.3f, SyberioAudioManager.Instance.MusicVolume, 3);
					Assert.Equal(0.6f, SyberioAudioManager.Instance.EffectVolume, 3);
					Assert.Equal(0.8f, SyberioAudioManager.Instance.CutsceneVolume, 3);

					BSPlayerStats stats = BSPlayerStats.Instance;
					invert = stats.ControlsInverted;
					bool nav = stats.WantsNavArrow;
					bool subs = stats.SubtitlesEnabled;
					twoHand = stats.TwoHandControls;
					Tap(run, menu.tglInvert);
					Tap(run, menu.tglNav);
					Tap(run, menu.tglSubs);
					Tap(run, menu.tgl2h);
					Assert.Equal(!invert, stats.ControlsInverted);
					Assert.Equal(!nav, stats.WantsNavArrow);
					Assert.Equal(!subs, stats.SubtitlesEnabled);
					Assert.Equal(!twoHand, stats.TwoHandControls);
					// Changing the controls is confirmed with a message; after OK the pause menu's
					// return goes back to play, not to the dialog.
					Assert.True(BsMessageDialog.Instance.IsVisible);
					Tap(run, DialogButton(BsMessageDialog.Instance.YesButton));
					run.Wait(3f);
					Tap(run, BsPauseMenu.Instance.btnReturn.button);
					run.Wait(2f);
					Assert.IsType<BsNavHUD>(BsGUIManager.Instance.CurrentGUI);
					invert = !invert;
					twoHand = !twoHand;
				}

				// Quitting in play saved the choices; the next start has them, and so does the menu.
				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(1.5f);
					BSPlayerStats stats = BSPlayerStats.Instance;
					Assert.True(stats.DataWasLoaded);
					Assert.Equal(0.3f, SyberioAudioManager.Instance.MusicVolume, 3);
					Assert.Equal(0.6f, SyberioAudioManager.Instance.EffectVolume, 3);
					Assert.Equal(invert, stats.ControlsInverted);
					Assert.Equal(twoHand, stats.TwoHandControls);
					BsGame.Instance.StartGame(false, stats.Difficulty, stats.CurrentChapter);
					run.Wait(3f);
					BsSettingsMenu menu = OpenOptions(run);
					Assert.Equal(invert ? 1 : 0, menu.tglInvert.StateNum);
					Assert.Equal(twoHand ? 1 : 0, menu.tgl2h.StateNum);
					Assert.Equal(0.3f, menu.sliderMusicVolume.Value, 3);
				}
			});
		}

		private static UIButton3D DialogButton(UIButton3DParent button)
		{
			return button.GetComponentInChildren<UIButton3D>();
		}

		// Runs body on a device whose platform settings whitelist depth of field and the storm
		// (a quad-core Tegra 3 tablet), putting the desktop back afterwards.
		private static void OnTegra3(Action body)
		{
			string gpu = SystemInfo.graphicsDeviceName;
			int cores = SystemInfo.processorCount;
			SystemInfo.graphicsDeviceName = "NVIDIA Tegra 3";
			SystemInfo.processorCount = 4;
			try
			{
				body();
			}
			finally
			{
				SystemInfo.graphicsDeviceName = gpu;
				SystemInfo.processorCount = cores;
			}
		}

		// The depth of field and storm rows are offered only on whitelisted devices.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void J8_DepthOfFieldAndStormRowsFollowTheDeviceList(bool tegra3)
		{
			Action body = () =>
			{
				using (GameRun run = new GameRun())
				{
					StartChapter(run);
					BsSettingsMenu menu = OpenOptions(run);
					Assert.Equal(tegra3, menu.tglDof != null);
					Assert.Equal(tegra3, menu.tglStorm != null);
					Assert.True(menu.contLookSensitivity == null);
					Assert.Equal(tegra3 ? 6 : 4, menu.scrollOptions.Count);
				}
			};
			if (tegra3)
			{
				OnTegra3(body);
			}
			else
			{
				body();
			}
		}

		// The storm toggle switches the scene's storm; depth of field is turned on only after the
		// player confirms, and a "no" puts the toggle back. (Answering the dialog brings the pause
		// menu back at its store page.)
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void J8_StormFollowsItsToggleAndDepthOfFieldNeedsConfirming(bool confirm)
		{
			OnTegra3(() =>
			{
				using (GameRun run = new GameRun())
				{
					StartChapter(run);
					BsSettingsMenu menu = OpenOptions(run);
					bool storm = BSPlayerStats.Instance.UseStormEffects;
					Tap(run, menu.tglStorm);
					Assert.Equal(!storm, BSPlayerStats.Instance.UseStormEffects);

					Assert.False(SyberioPostFXManager.Instance.GlobalEffectSettings[0]);
					Tap(run, menu.tglDof);
					Assert.Equal(1, menu.tglDof.StateNum);
					Assert.True(BsMessageDialog.Instance.IsVisible);
					Assert.False(SyberioPostFXManager.Instance.GlobalEffectSettings[0]);
					Tap(run, DialogButton(confirm ? BsMessageDialog.Instance.YesButton : BsMessageDialog.Instance.NoButton));
					run.Wait(2f);
					Assert.Equal(confirm, SyberioPostFXManager.Instance.GlobalEffectSettings[0]);
					Assert.Equal(confirm ? 1 : 0, menu.tglDof.StateNum);
				}
			});
		}

		[Fact]
		public void J8_ClearDataFromTheMenuRemovesTheSaveAndReturnsToTheMainMenu()
		{
			WithDataDir(dir =>
			{
				using (GameRun run = new GameRun(dataDir: dir))
				{
					StartChapter(run);
					BSPlayerStats.Instance.AddGold(700, false);
				}
				Assert.True(File.Exists(SaveFile(dir, "PlayerStats.json")));

				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(1.5f);
					Assert.True(BSPlayerStats.Instance.DataWasLoaded);
					BsGame.Instance.StartGame(false, BSPlayerStats.Instance.Difficulty, BSPlayerStats.Instance.CurrentChapter);
					run.Wait(3f);
					BsSettingsMenu menu = OpenOptions(run);
					Tap(run, menu.btnClearData);
					Assert.True(BsMessageDialog.Instance.IsVisible);
					Tap(run, DialogButton(BsMessageDialog.Instance.YesButton));
					run.Wait(4f);
					Assert.False(Directory.Exists(Path.Combine(dir, "SaveData")));
					Assert.Equal("MainMenu", Application.loadedLevelName);
				}
				// Quitting after the clear wrote nothing back.
				Assert.False(File.Exists(SaveFile(dir, "PlayerStats.json")));
			});
		}

		// The sliders lie clear of the pause menu's page buttons and RETURN: a finger dragging each
		// knob from rest to the middle of its bar sets the volume there, and the page stays open.
		[Fact]
		public void J8_AFingerDragsTheVolumeKnobsFromRest()
		{
			using (GameRun run = new GameRun())
			{
				StartChapter(run);
				BsSettingsMenu menu = OpenOptions(run);
				Camera ui = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
				foreach (UISlider slider in new[] { menu.sliderMusicVolume, menu.sliderSFXVolume })
				{
					Vector3 knob = ui.WorldToScreenPoint(slider.GetKnob().transform.position);
					Vector3 middle = ui.WorldToScreenPoint(slider.transform.position);
					run.Run(FormattableString.Invariant($"swipe {knob.x} {knob.y} {middle.x} {knob.y} 0.5"), "wait 0.5");
				}
				Assert.Equal(BsPauseMenu.PausePage.Options, BsPauseMenu.Instance.CurrentPage);
				Assert.Equal(0.5f, SyberioAudioManager.Instance.MusicVolume, 1);
				Assert.Equal(0.5f, SyberioAudioManager.Instance.EffectVolume, 1);
			}
		}

		[Fact]
		public void J8_QuitFromTheMenuAsksThenReturnsToTheMainMenu()
		{
			using (GameRun run = new GameRun())
			{
				StartChapter(run);
				BsSettingsMenu menu = OpenOptions(run);
				Tap(run, menu.btnQuit);
				Assert.True(BsMessageDialog.Instance.IsVisible);
				Tap(run, DialogButton(BsMessageDialog.Instance.YesButton));
				run.Wait(4f);
				Assert.Equal("MainMenu", Application.loadedLevelName);
			}
		}

		// ------------------------------------------------------------ J7 localisation

		[Fact]
		public void J7_LocaleFollowsTheSystemLanguageThenTheChoiceMadeInTheMenu()
		{
			SystemLanguage language = Application.systemLanguage;
			Application.systemLanguage = SystemLanguage.French;
			try
			{
				WithDataDir(dir =>
				{
					using (GameRun run = new GameRun(dataDir: dir))
					{
						StartChapter(run);
						Assert.Equal("fr", SyberioLocalizationManager.Instance.Locale);
						BsSettingsMenu menu = OpenOptions(run);
						Assert.True(Shown("Sous-titres"));
						// The pause menu's own buttons too.
						Assert.True(Shown("Améliorations"));
						Assert.Equal(1, menu.tglFr.StateNum);
						Tap(run, menu.tglEn);
						Assert.Equal("en", SyberioLocalizationManager.Instance.Locale);
						Assert.True(Shown("Subtitles"));
						Assert.False(Shown("Sous-titres"));
						Assert.Equal(1, menu.tglEn.StateNum);
						Assert.Equal(0, menu.tglFr.StateNum);
					}

					// The choice was saved with the player and wins over the system language.
					using (GameRun run = new GameRun(dataDir: dir))
					{
						run.Wait(1.5f);
						Assert.Equal("en", SyberioLocalizationManager.Instance.Locale);
						Assert.Equal("Yes", SyberioLocalizationManager.SLocalizeString("#BUTTON_YES#"));
					}
				});
			}
			finally
			{
				Application.systemLanguage = language;
			}
		}

		// #KEY# markers: known keys are replaced (also back to back), unknown ones are left as they are.
		[Theory]
		[InlineData("#BUTTON_YES# / #BUTTON_NO#", "Yes / No")]
		[InlineData("#BUTTON_YES##BUTTON_NO#", "YesNo")]
		[InlineData("#NOT_A_KEY# #BUTTON_OK#", "#NOT_A_KEY# OK")]
		[InlineData("50% off", "50% off")]
		public void J7_KeyMarkersAreReplacedFromTheLocaleStrings(string text, string shown)
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(0.5f);
				Assert.Equal("en", SyberioLocalizationManager.Instance.Locale);
				Assert.Equal(shown, SyberioLocalizationManager.SLocalizeString(text));
			}
		}

		// ------------------------------------------------------------ J4 scene save

		// A component of the scene under "Gameplay" by its object's name, active or not.
		private static T InScene<T>(string name) where T : Component
		{
			foreach (T c in BsSceneController.Instance.GetComponentsInChildren<T>(true))
			{
				if (c.gameObject.name == name)
				{
					return c;
				}
			}
			throw new InvalidOperationException("no " + typeof(T).Name + " " + name + " in the scene");
		}

		private static string SceneFile(string dataDir, string folder)
		{
			return SaveFile(dataDir, Path.Combine("Scenes", folder, Chapter.SceneName + ".scn.json"));
		}

		// The app goes to the background and comes back, as a phone does: the game saves then.
		private static void Suspend(GameRun run)
		{
			Engine.SendApplicationPause(true);
			Engine.SendApplicationPause(false);
			run.Wait(0.5f);
			BsGame.Instance.AsyncDiskQueue.WaitForTasks();
			run.Wait(0.2f);
			BsGame.Instance.AsyncDiskQueue.WaitForTasks();
		}

		[Fact]
		public void J4_SceneStateIsSavedWithItsCheckpointAndRestoredOnReload()
		{
			WithDataDir(dir =>
			{
				Vector3 spot = new Vector3(Chapter.PathX + 3f, 0f, 2f);
				string welcomeKey = null;
				string barrierKey = null;
				string doorKey = null;
				using (GameRun run = new GameRun(dataDir: dir))
				{
					StartChapter(run);
					Assert.False(BsSceneController.Instance.LoadedPreviousSettings);
					PlayerController.Instance.transform.position = spot;
					run.Wait(0.3f);
					BsTrigger welcome = InScene<BsTrigger>("Welcome");
					welcome.Trigger(true);
					run.Wait(0.5f);
					Assert.Equal(TriggerState.Disabled, welcome.TriggerState);
					// What play leaves in the barrier and the door when they are used.
					DemonBarrierController barrier = InScene<DemonBarrierController>("DemonBarrier");
					barrier.serializableBarrierSettings.isActive = false;
					Bs3DButtonActivateController door = InScene<Bs3DButtonActivateController>("SaloonDoor");
					door.serializableButtonSettings.hasPlayerInteracted = true;
					welcomeKey = welcome.transform.FullName();
					barrierKey = barrier.transform.FullName();
					doorKey = door.transform.FullName();
					Suspend(run);
				}

				// The scene file holds the settings keyed by transform path; the checkpoint the
				// trigger asked for copied it.
				Assert.True(File.Exists(SceneFile(dir, "Current") + ".meta"));
				Assert.True(File.Exists(SceneFile(dir, "Checkpoint")));
				BsSceneController.SerializableSceneSettings saved = JsonFx.Json.JsonReader.Deserialize<BsSceneController.SerializableSceneSettings>(File.ReadAllText(SceneFile(dir, "Current")));
				Assert.False(saved.ItemControllerStateSettings[welcomeKey].isActive);
				Assert.False(saved.BarrierStateSettings[barrierKey].isActive);
				Assert.True(saved.ButtonStateSettings[doorKey].hasPlayerInteracted);
				Assert.True(saved.checkpointSaved);
				Assert.Contains("Gameplay/Controllers/Navigation", saved.SceneControllerStateSettings.Keys);

				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(1.5f);
					BsGame.Instance.StartGame(false, BSPlayerStats.Instance.Difficulty, BSPlayerStats.Instance.CurrentChapter);
					run.Wait(3f);
					Assert.Equal(Chapter.SceneName, Application.loadedLevelName);
					Assert.True(BsSceneController.Instance.LoadedPreviousSettings);
					BsTrigger welcome = InScene<BsTrigger>("Welcome");
					Assert.Equal(TriggerState.Disabled, welcome.TriggerState);
					Assert.False(welcome.gameObject.activeSelf);
					DemonBarrierController barrier = InScene<DemonBarrierController>("DemonBarrier");
					Assert.Equal(DemonBarrierController.BarrierStates.Disabled, barrier.BarrierState);
					Assert.False(barrier.gameObject.activeSelf);
					Assert.True(InScene<Bs3DButtonActivateController>("SaloonDoor").serializableButtonSettings.hasPlayerInteracted);
					Vector3 at = PlayerController.Instance.transform.position;
					Assert.Equal(spot.x, at.x, 1);
					Assert.Equal(spot.z, at.z, 1);
				}
			});
		}

		// Going on to a chapter backs the save up under that chapter; a new game of that chapter
		// starts from the backup, a new game of a chapter with none starts afresh.
		[Fact]
		public void J4_ChapterBackupIsWhereANewGameOfThatChapterStarts()
		{
			WithDataDir(dir =>
			{
				using (GameRun run = new GameRun(dataDir: dir))
				{
					StartChapter(run);
					InScene<BsTrigger>("Welcome").Trigger(true);
					run.Wait(0.5f);
					BsGame.Instance.LoadChapter(BsChapters.EP1_CP2, Chapter.SceneName, false, false, true, null);
					run.Wait(3f);
					Assert.Equal(BsChapters.EP1_CP2, BSPlayerStats.Instance.CurrentChapter);
					Assert.True(File.Exists(SceneFile(dir, BsChapters.EP1_CP2.ToString())));

					BsGame.Instance.LoadLevel("MainMenu", true);
					run.Wait(3f);
					BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP2, Chapter.SceneName);
					run.Wait(3f);
					Assert.True(BsSceneController.Instance.LoadedPreviousSettings);
					Assert.Equal(TriggerState.Disabled, InScene<BsTrigger>("Welcome").TriggerState);

					BsGame.Instance.LoadLevel("MainMenu", true);
					run.Wait(3f);
					BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP1);
					run.Wait(3f);
					Assert.False(BsSceneController.Instance.LoadedPreviousSettings);
					Assert.Equal(TriggerState.Enabled, InScene<BsTrigger>("Welcome").TriggerState);
				}
			});
		}

		// ------------------------------------------------------------ J5 data files

		// The game's JSON reading (JsonFx over Newtonsoft) with one change: a name in the file that
		// no member of the reading type has is an error instead of being skipped.
		private static object ReadStrictly(string text, Type type)
		{
			Type bridge = typeof(JsonFx.Json.JsonReader).Assembly.GetType("JsonFx.Json.JsonFxBridge", true);
			Newtonsoft.Json.JsonSerializer serializer = (Newtonsoft.Json.JsonSerializer)bridge
				.GetMethod("CreateSerializer", new Type[] { typeof(JsonFx.Json.JsonReaderSettings) })
				.Invoke(null, new object[] { SyberioUtils.DefaultJsonReaderSettings });
			serializer.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Error;
			using (StringReader reader = new StringReader(text))
			{
				return serializer.Deserialize(reader, type);
			}
		}

		private static Type GameType(string name)
		{
			return typeof(BsGame).Assembly.GetType(name, true);
		}

		// Each data file the jobs load, fetched the way its reader fetches it (the content cache,
		// else Resources), is in the format its reader parses: every name in it is a member of
		// the reading type and every value converts.
		[Theory]
		[InlineData("Settings", "gameplaySettings.txt", "Settings/gameplaySettings", "BsGameplaySettings")]
		[InlineData("Settings", "equipmentData.txt", "Settings/equipmentData", "EquipmentData")]
		[InlineData("Settings", "chapterRankSettings.txt", "Settings/chapterRankSettings", "RankSettingsInfo")]
		[InlineData("Settings", "hordeSettings.txt", "Settings/hordeSettings", "BsHordeCombatController+HordeCombatSettings")]
		[InlineData("Settings", "hordeRewardSettings.txt", "Settings/hordeRewardSettings", "HordeModeRewardManager+HordeModeRewardGlobalSettings")]
		[InlineData("Settings", "hordePerkSettings.txt", "Settings/hordePerkSettings", "HordeModePerkManager+HordeModePerkGlobalSettings")]
		[InlineData("Settings", "actorModifiers.txt", "Settings/actorModifiers", "BsActorModifierManager+Modifier[]")]
		[InlineData("Settings", "achievementListeners.txt", "Settings/achievementListeners", "BsCombinedPlayerMetric+MetricListenerAchievement[]")]
		[InlineData("Settings", "eventSettings", "Settings/eventSettings", "SyberioEventPump+SerializableSettings")]
		[InlineData("Store", "storeItems.txt", "Store/storeItems", "StoreItemInfoInv[]")]
		[InlineData("Store", "storeTechniques.txt", "Store/storeTechniques", "StoreItemInfoTech[]")]
		[InlineData("Store", "storeEquipment.txt", "Store/storeEquipment", "StoreItemInfoEquipment[]")]
		[InlineData("Store", "abilityItems.txt", "Store/abilityItems", "StoreItemInfoUpgrade[]")]
		[InlineData("Store", "iapProducts.txt", "Store/iapProducts", "SyberioIAPManager+ProductList")]
		[InlineData("Credits", "credits.txt", "Credits/credits", "BsUICreditsList+CreditsEntry[]")]
		[InlineData("LoadingTips", "loadingtips.txt", "LoadingTips/loadingtips", "BsLoadingScreenTip[]")]
		[InlineData("LoadingTips", "loadinggraphics.txt", "LoadingTips/loadinggraphics", "BsLoadingScreenGraphics[]")]
		[InlineData("Localization", "localeSettings.txt", "Localization/localeSettings", "SyberioLocalizationManager+LocaleSettings{}")]
		[InlineData("Localization", "strings.en.txt", "Localization/strings.en", "SyberioLocalizationManager+StringEntry[]")]
		[InlineData("Localization", "strings.fr.txt", "Localization/strings.fr", "SyberioLocalizationManager+StringEntry[]")]
		[InlineData(null, null, "Gestures/gestures", "GestureLibraryInfo")]
		[InlineData(null, null, "CMS/packageList", "SyberioCMSClient+PackageList")]
		public void J5_DataFileIsInTheFormatItsReaderParses(string package, string file, string resource, string readerType)
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(0.5f);
				string text;
				if (package != null)
				{
					using (Stream stream = SyberioCMSClient.Instance.GetCachedFile(package, file, resource))
					{
						Assert.NotNull(stream);
						text = new StreamReader(stream).ReadToEnd();
					}
				}
				else
				{
					TextAsset asset = (TextAsset)Resources.Load(resource, typeof(TextAsset));
					Assert.NotNull(asset);
					text = asset.text;
				}

				Type type;
				if (readerType.EndsWith("[]"))
				{
					type = GameType(readerType.Substring(0, readerType.Length - 2)).MakeArrayType();
				}
				else if (readerType.EndsWith("{}"))
				{
					type = typeof(SyberioSerializableDictionary<,>).MakeGenericType(typeof(string), GameType(readerType.Substring(0, readerType.Length - 2)));
				}
				else
				{
					type = GameType(readerType);
				}
				object read = ReadStrictly(text, type);
				Assert.NotNull(read);
				System.Collections.ICollection many = read as System.Collections.ICollection;
				if (many != null)
				{
					Assert.NotEmpty(many);
				}
			}
		}

		private static System.Text.Json.JsonElement ResourceJson(string path)
		{
			return System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(Engine.ResourcesRoot, path))).RootElement;
		}

		// From the start, the readers hold what the Resources files say.
		[Fact]
		public void J5_TheGameReadsItsDataFromResources()
		{
			// No content server answers: nothing but Resources is read.
			string address = Boot.CmsServerAddress;
			Boot.CmsServerAddress = "http://127.0.0.1:1/";
			try
			{
				ReadsFromResources();
			}
			finally
			{
				Boot.CmsServerAddress = address;
			}
		}

		private static void ReadsFromResources()
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(1.5f);
				Assert.Equal(SyberioCMSClient.State.Error, SyberioCMSClient.Instance.CurrentState);
				System.Text.Json.JsonElement gameplay = ResourceJson("Settings/gameplaySettings.txt");
				Assert.Equal(gameplay.GetProperty("EarnedGoldSettings").GetProperty("StartingGold").GetInt32(), BsGame.Instance.GameplaySettings.EarnedGoldSettings.StartingGold);
				Assert.Equal(gameplay.GetProperty("MiscSettings").GetProperty("ReasonableGold").GetInt32(), BsGame.Instance.GameplaySettings.MiscSettings.ReasonableGold);

				Assert.Equal(ResourceJson("Store/storeItems.txt").GetArrayLength(), BsStoreItemManager.InventoryItemsDictionary.Count);
				Assert.Equal(ResourceJson("Store/storeTechniques.txt").GetArrayLength(), BsStoreItemManager.TechItemsDictionary.Count);
				Assert.Equal(ResourceJson("Store/abilityItems.txt").GetArrayLength(), BsStoreItemManager.UpgradeItemsDictionary.Count);
				Assert.Equal(ResourceJson("Store/storeEquipment.txt").GetArrayLength(), BsStoreItemManager.EquipmentItemsDictionary.Count);

				// A score no chapter can reach ranks at the top, none at the bottom.
				Assert.Equal(BsChapterRankSettings.NumRanks - 1, BsGame.Instance.ChapterRankSettings.GetChapterRank(BsDifficulties.Easy, BsChapters.EP1_CP1, int.MaxValue / 2));
				Assert.Equal(0, BsGame.Instance.ChapterRankSettings.GetChapterRank(BsDifficulties.Easy, BsChapters.EP1_CP1, 0));

				// The built-in package list is the content client's cache on a first start.
				foreach (System.Text.Json.JsonElement package in ResourceJson("CMS/packageList.txt").GetProperty("Packages").EnumerateArray())
				{
					Assert.True(File.Exists(Path.Combine(SyberioCMSClient.CachePath, package.GetProperty("Name").GetString() + ".json")));
				}

				Assert.Equal("Music", SyberioLocalizationManager.SLocalizeString("#OPTIONS_MUSIC_VOLUME#"));
			}
		}
	}
}
