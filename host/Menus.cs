// The start's menu GUIs that the main menu's paths show: how to play and the chapter start screen.
using UnityEngine;

namespace Host
{
	public static class Menus
	{
		public static void Register()
		{
			Persistent.AddGUI(typeof(BsHowToPlay));
			Persistent.AddGUI("GUI/BsChapterStartScreen", BuildChapterStartScreen);
		}

		private static SpriteText Text(string name, Transform parent, string text)
		{
			SpriteText t = Build.Child<SyberioLocalizedSpriteText>(name, parent);
			t.Text = text;
			return t;
		}

		// Panels for the screen's layers; the continue button at the bottom, the chapter-select and
		// store buttons held at the sides.
		public static GameObject BuildChapterStartScreen()
		{
			GameObject root = Build.Object("BsChapterStartScreen");
			BsChapterStartScreen screen = root.AddComponent<BsChapterStartScreen>();
			screen.StartChapRoot = Build.Object("StartChapRoot", root.transform);
			screen.TopPanel = Build.Object("TopPanel", screen.StartChapRoot.transform);
			screen.ButtonsPanel = Build.Object("ButtonsPanel", screen.StartChapRoot.transform);
			UIPanel top = screen.TopPanel.AddComponent<UIPanel>();
			UIPanel buttons = screen.ButtonsPanel.AddComponent<UIPanel>();
			// Both panels get an instant first dismiss, because the one-panel rule in BsEZGUI.Init
			// does not cover this two-panel screen.
			screen.Panels = Hud.DismissAtOnce(top, buttons);
			screen.ChapterFade = Build.Child<SimpleSprite>("ChapterFade", screen.TopPanel.transform);
			screen.TextPanel = Build.Object("TextPanel", screen.TopPanel.transform);
			screen.ChapterName = Text("ChapterName", screen.TextPanel.transform, "");
			screen.ChapterTitle = Text("ChapterTitle", screen.TextPanel.transform, "");
			screen.ChapterDescription = Text("ChapterDescription", screen.TextPanel.transform, "");
			screen.BottomPanel = Build.Object("BottomPanel", screen.ButtonsPanel.transform);
			screen.ContinueButton = Build.Child<UIButton>("ContinueButton", screen.BottomPanel.transform);
			// The continue button gets a collider, at default size, so it can take taps.
			screen.ContinueButton.gameObject.AddComponent<BoxCollider>();
			Text("Label", screen.ContinueButton.transform, "#BUTTON_CONTINUE#");
			screen.HoldingLeft = Build.Child<PackedSprite>("HoldingLeft", screen.ButtonsPanel.transform);
			screen.ChapterSelectButton = Scenes.Button("ChapterSelectButton", screen.HoldingLeft.transform, "#CHAPTERSTART_CHAPTERS#");
			screen.HoldingRight = Build.Child<PackedSprite>("HoldingRight", screen.ButtonsPanel.transform);
			screen.StoreButton = Scenes.Button("StoreButton", screen.HoldingRight.transform, "#CHAPTERSTART_STORE#");
			screen.RatingsScreenRoot = Build.Object("RatingsScreenRoot", root.transform);
			// Difficulties must already hold its rows here. Each row gets one label in the top
			// panel, named and worded after the row. An empty list gives no labels.
			foreach (SyberioGameObjectRow row in screen.Difficulties)
			{
				row.row = new GameObject[] { Text(row.name, screen.TopPanel.transform, row.name).gameObject };
			}
			Build.Fill(screen, 1);
			return root;
		}
	}
}
