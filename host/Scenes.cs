// The start's scene builders: what each scene of the game holds for its jobs.
using System;
using UnityEngine;

namespace Host
{
	public static class Scenes
	{
		public static void Register()
		{
			Persistent.Register();
			Audio.Register();
			Engine.RegisterScene("MainMenu", BuildMainMenu);
			// Each area of the start registers its own scenes, prefabs and GUIs here. The store's
			// pause menu comes before the HUDs: a HUD that shows itself as it starts (the nav HUD in a
			// scene with the player) would else have the pause menu's first hide wait on a fade.
			GuiStore.Register();
			Chapter.Register();
			Enemies.Register();
			Combat.Register();
			Horde.Register();
			Gallery.Register();
			DeathClock.Register();
			Hud.Register();
			Presentation.Register();
			DevTools.Register();
			Settings.Register();
			Tech.Register();

		}

		// The main menu: BsMainMenu with its groups and buttons.
		public static void BuildMainMenu()
		{
			Boot.AddPersistentPrefabFactory();
			GameObject root = Build.Object("MainMenu");
			Camera cam = Build.Child<Camera>("Main Camera", root.transform);
			cam.gameObject.tag = "MainCamera";
			root.AddComponent<UIPanel>();
			BsMainMenu menu = root.AddComponent<BsMainMenu>();
			menu.startGroup = Build.Object("StartGroup", root.transform);
			menu.selectModeGroup = Build.Object("SelectModeGroup", root.transform);
			menu.selectStoryGroup = Build.Object("SelectStoryGroup", root.transform);
			menu.selectDifficultyGroup = Build.Object("SelectDifficultyGroup", root.transform);
			menu.selectChapterGroup = Build.Object("SelectChapterGroup", root.transform);
			menu.selectChapterBtnGroup = Build.Object("SelectChapterBtnGroup", menu.selectChapterGroup.transform);
			Audio.AddMenuMusicBank(root.transform);
			menu.socialGroup = Build.Object("SocialGroup", root.transform);
			// The title shows the play button and the social group (with quit); the start group goes
			// with the first view, which is the content update's while the content client syncs.
			menu.playButton = Button("PlayButton", root.transform, "#BUTTON_START#");
			menu.storyButton = Button("StoryButton", menu.selectModeGroup.transform, "#MAINMENU_STORY#");
			menu.arenaButton = Button("ArenaButton", menu.selectModeGroup.transform, "#MAINMENU_ARENA#");
			menu.quitButton = Button("QuitButton", menu.socialGroup.transform, "#GAMEOVER_QUIT#");
			menu.startWithChaptersButton = Button("NewGameButton", menu.selectStoryGroup.transform, "#MAINMENU_NEW_GAME#");
			menu.continueWithChaptersButton = Button("ContinueButton", menu.selectStoryGroup.transform, "#BUTTON_CONTINUE#");
			menu.chapterSelectButton = Button("ChapterSelectButton", menu.selectStoryGroup.transform, "#CHAPTERSTART_CHAPTERS#");
			menu.backButtons = new UIButton3D[]
			{
				Button("BackButton", menu.selectModeGroup.transform, "#BACK#"),
				Button("BackButton", menu.selectStoryGroup.transform, "#BACK#"),
				Button("BackButton", menu.selectDifficultyGroup.transform, "#BACK#"),
				Button("BackButton", menu.selectChapterGroup.transform, "#BACK#"),
			};
			menu.difficultyButtons = new UIButton3D[(int)BsDifficulties.Count];
			for (int i = 0; i < menu.difficultyButtons.Length; i++)
			{
				menu.difficultyButtons[i] = Button("Difficulty" + i, menu.selectDifficultyGroup.transform, "#DIFFICULTY_" + ((BsDifficulties)i).ToString().ToUpperInvariant() + "#");
			}
			menu.chapterButtons = new UIButton3D[(int)BsChapters.Count];
			menu.lockedOverlays = new GameObject[(int)BsChapters.Count];
			for (int i = 0; i < menu.chapterButtons.Length; i++)
			{
				menu.chapterButtons[i] = Button("Chapter" + (i + 1), menu.selectChapterBtnGroup.transform, "#HEADING_CHAPTER# " + (i + 1));
				menu.lockedOverlays[i] = Build.Object("Locked" + (i + 1), menu.chapterButtons[i].transform);
			}
			Build.Fill(menu, 1);
		}

		// A button with the label given (a #KEY# text shows in the locale).
		public static UIButton3D Button(string name, Transform parent, string label)
		{
			UIButton3D button = Build.Child<UIButton3D>(name, parent);
			button.gameObject.AddComponent<BoxCollider>();
			SpriteText text = Build.Child<SyberioLocalizedSpriteText>("Label", button.transform);
			text.Text = label;
			return button;
		}
	}
}
