using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		private static bool Visible(string name)
		{
			return Controls.Find(name) != null;
		}

		// Of the chapter start screen's difficulty rows, only the chosen one's shows.
		private static void ShowsDifficulty(string chosen)
		{
			foreach (string difficulty in new[] { "EASY", "MEDIUM", "HARD", "INSANE" })
			{
				bool shown = SpriteText.AllVisibleTexts().Contains(difficulty);
				Assert.True(shown == (difficulty == chosen), difficulty + (shown ? " shown" : " not shown"));
			}
		}

		[Fact]
		public void J1_BootLoadsTheMainMenuWithThePersistentGame()
		{
			using (GameRun run = new GameRun())
			{
				Assert.Equal(Boot.BootScene, Application.loadedLevelName);
				// The GUIs hidden as they start (the ratings screen's among them) show nothing over the title.
				for (int frame = 0; frame < 60; frame++)
				{
					run.Run("frames 1");
					Assert.DoesNotContain("Chapter time", SpriteText.AllVisibleTexts());
				}
				Assert.Equal("MainMenu", Application.loadedLevelName);
				Assert.True(BSPlayerStats.InstanceExists);
				Assert.True(BsGUIManager.Instance.Ready);
				Assert.NotNull(BsGame.Instance.UICamera);
				Assert.True(BsMainMenu.InstanceExists);
				Assert.NotEmpty(BsLoadingScreen.Instance.tipList);
				Assert.False(BsLoadingScreen.Instance.IsVisible);
				// The loading screen came up for the boot's load, with the logo the boot asked for.
				Assert.Contains("Bringing in loading panel", run.Output);
				Assert.EndsWith("Logo", BsLoadingScreen.Instance.tipSprite.renderer.material.mainTexture.name);
				Assert.NotNull(BsGame.Instance.GameplaySettings);
				// A new player's purse as Resources/Settings/gameplaySettings.txt gives it.
				Assert.Equal(1000, BSPlayerStats.Instance.Gold);
				Assert.Equal(2, BSPlayerStats.Instance.SpiritStones);
				Assert.True(Visible("PlayButton"));
			}
		}

		[Fact]
		public void J2_NewGameOnAFirstRunShowsHowToPlayThenLoadsTheFirstChapter()
		{
			using (GameRun run = new GameRun())
			{
				run.Run("wait 2", "press PlayButton", "wait 0.5");
				Assert.True(Visible("StoryButton"));
				// The buttons show their labels in the locale, not their names.
				Assert.Contains("Story", SpriteText.AllVisibleTexts());
				run.Run("press StoryButton", "wait 0.5");
				Assert.True(Visible("Difficulty0"));
				run.Run("press BackButton", "wait 0.5");
				Assert.True(Visible("StoryButton"));
				// A first run has only the first difficulty open.
				run.Run("press StoryButton", "wait 1", "press Difficulty1", "wait 0.5");
				Assert.False(BsHowToPlay.Instance.IsVisible);
				AudioSource menuMusic = MusicBank.Instance[Audio.MenuTrack].Source.AudioSource;
				Assert.True(menuMusic.isPlaying);
				int before = run.Output.Length;
				run.Run("press Difficulty0", "wait 0.5");
				Assert.True(BsHowToPlay.Instance.IsVisible);
				Assert.Equal(BsDifficulties.Easy, BsHowToPlay.Instance.difficulty);
				// The loading screen came up while the chapter loaded; the load ends once the
				// chapter's objects have started.
				Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Chapter1_TrainYard" && !SyberioSceneLoader.Instance.Loading, 8f, Program.FrameTime));
				Assert.Contains("Bringing in loading panel", run.Output.Substring(before));
				Assert.Equal(BsDifficulties.Easy, BSPlayerStats.Instance.Difficulty);
				// The menu music played through the load and stopped once it was done.
				Assert.False(menuMusic.isPlaying);
				Assert.False(MusicBank.Instance.HasMusicTrack(Audio.MenuTrack));
			}
		}

		[Fact]
		public void J2_WithASaveStoryOffersContinueAndNewGameAsksBeforeOverwriting()
		{
			string data = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
			try
			{
				using (GameRun run = new GameRun(dataDir: data))
				{
					run.Run("wait 2", "press PlayButton", "wait 0.5", "press StoryButton", "wait 1", "press Difficulty0", "wait 8");
					Assert.Equal("Chapter1_TrainYard", Application.loadedLevelName);
				}
				using (GameRun run = new GameRun(dataDir: data))
				{
					run.Run("wait 2", "press PlayButton", "wait 0.5", "press StoryButton", "wait 0.5");
					Assert.True(Visible("ContinueButton"));
					Assert.False(Visible("NewGameButton"));
					// Choosing chapters over a game in progress asks first; no goes back.
					run.Run("press ChapterSelectButton", "wait 0.5");
					Assert.True(BsMessageDialog.Instance.IsVisible);
					run.Run("press NoButton/Button", "wait 1");
					Assert.False(BsMessageDialog.Instance.IsVisible);
					Assert.True(Visible("StoryButton"));
					run.Run("press StoryButton", "wait 0.5", "press ContinueButton", "wait 0.5");
					Assert.True(BsChapterStartScreen.Instance.IsVisible);
					// A tap skips its animation; the difficulty shows all the same.
					run.Run("tap " + Screen.width / 2 + " " + Screen.height / 2, "wait 0.5");
					ShowsDifficulty("EASY");
					run.Run("wait 5", "press BsChapterStartScreen/ContinueButton", "wait 4");
					Assert.Equal("Chapter1_TrainYard", Application.loadedLevelName);
				}
				using (GameRun run = new GameRun(dataDir: data))
				{
					// Yes goes on to the difficulty, then to the chapters open at it, and back.
					run.Run("wait 2", "press PlayButton", "wait 0.5", "press StoryButton", "wait 0.5", "press ChapterSelectButton", "wait 0.5", "press YesButton/Button", "wait 2");
					Assert.True(Visible("Difficulty0"));
					run.Run("press Difficulty0", "wait 1");
					Assert.True(Visible("Chapter1"));
					Assert.False(Visible("Chapter2"));
					run.Run("press BackButton", "wait 1");
					Assert.True(Visible("Difficulty0"));
					// A new game there: the chapter start screen ends showing the chosen difficulty.
					run.Run("press Difficulty0", "wait 1", "press Chapter1", "wait 6");
					Assert.True(BsChapterStartScreen.Instance.IsVisible);
					ShowsDifficulty("EASY");
				}
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public void J2_ArenaStaysLockedUntilUnlockedThenStartsHordeAndQuitEndsTheRun()
		{
			using (GameRun run = new GameRun())
			{
				run.Run("wait 2", "press PlayButton", "wait 0.5", "press ArenaButton", "wait 1");
				Assert.Equal("MainMenu", Application.loadedLevelName);
				BSPlayerStats.Instance.ArenaUnlocked = true;
				run.Run("press BackButton", "wait 0.5", "press PlayButton", "wait 0.5", "press ArenaButton", "wait 6");
				Assert.Equal("HordeMode_Arena", Application.loadedLevelName);
			}
			using (GameRun run = new GameRun())
			{
				run.Run("wait 2", "press QuitButton", "wait 0.2");
				Assert.True(Engine.QuitRequested);
			}
		}
	}
}
