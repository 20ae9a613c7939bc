// The start's GUIs of the first chapter, as GUI prefabs the GUI manager instantiates: cutscene HUD
// (a full-screen button to tap or hold, pause and fast-forward icons), subtitle HUD and map menu
// (2D map with its fog of war); and the navigation HUD each scene with a navigation controller
// holds. The gesture handler the barrier traces through is in the persistent prefab.
using System;
using UnityEngine;

namespace Host
{
	public static class ChapterUI
	{
		// The GUI objects are named as the pause menu knows them ("NavHUD", "CutsceneHUD").
		public const string CutsceneHUDPath = "GUI/CutsceneHUD";
		public const string SubtitleHUDPath = "GUI/BsSubtitleHUD";
		public const string MapMenuPath = "GUI/BsMapMenu";

		public static void Register()
		{
			Persistent.AddGUI(MapMenuPath, BuildMapMenu);
			Persistent.AddGUI(CutsceneHUDPath, BuildCutsceneHUD);
			Persistent.AddGUI(SubtitleHUDPath, BuildSubtitleHUD);
		}

		// The navigation HUD, a part of the scene: a load replaces it with the next scene's, which
		// starts dismissed for the navigation controller to show. A panel it brings in and
		// dismisses, switched off while dismissed (its Update sets the HUD's state), with the map
		// button under the HUD's pause button (an EZGUI button whose tap calls the persistent map's
		// ToggleShown, found at the tap: a scene opened first is built before the persistent game).
		public static GameObject BuildNavHUD()
		{
			GameObject root = Build.Object("NavHUD");
			root.AddComponent<UIPanel>().deactivateAllOnDismiss = true;
			root.AddComponent<BsNavHUD>();
			UIButton3D map = Hud.Button<UIButton3D>("MapButton", root.transform, null, null);
			map.AddValueChangedDelegate(button => BsMapMenu.Instance.ToggleShown());
			Hud.Place(map.gameObject, EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_TOP, -50f, -120f);
			return root;
		}

		// A button over the whole screen, nearest the UI camera (over the HUD); its icons show
		// pause and fast-forward.
		private static GameObject BuildCutsceneHUD()
		{
			GameObject root = Build.Object("CutsceneHUD");
			BsCutsceneHUD hud = root.AddComponent<BsCutsceneHUD>();
			hud.FullScreenButton = FullScreenButton(root.transform, -9f);
			hud.PausedIcon = Build.Child<PackedSprite>("PausedIcon", root.transform);
			hud.FFwdingIcon = Build.Child<PackedSprite>("FastForwardIcon", root.transform);
			return root;
		}

		// A button over the whole screen at the given depth under its parent.
		private static UIButton3D FullScreenButton(Transform parent, float z)
		{
			UIButton3D button = Build.Child<UIButton3D>("FullScreenButton", parent);
			button.transform.localPosition = new Vector3(0f, 0f, z);
			button.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 3f, 0.1f);
			return button;
		}

		// The subtitle line (localised: cutscenes give #KEY# lines) under its parent panel.
		private static GameObject BuildSubtitleHUD()
		{
			GameObject root = Build.Object("BsSubtitleHUD");
			BsSubtitleHUD hud = root.AddComponent<BsSubtitleHUD>();
			hud.SubtitleParent = Build.Object("Subtitles", root.transform);
			hud.Subtitle = Build.Child<SyberioLocalizedSpriteText>("Subtitle", hud.SubtitleParent.transform);
			hud.Subtitle.transform.localPosition = new Vector3(0f, -0.8f, 1f);
			return root;
		}

		// The map: a 2D map whose background covers 200 m of world at scale 0.015, with a fog of
		// war mesh, zoom 1 to 2.5.
		private static GameObject BuildMapMenu()
		{
			GameObject root = Build.Object("BsMapMenu");
			root.AddComponent<UIPanel>();
			// Centred on the screen (the map scrolls the player's spot to its centre).
			Hud.Place(root, EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_CENTER, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_CENTER, 0f, 0f);
			BsMapMenu menu = root.AddComponent<BsMapMenu>();
			Chapter.SetPrivate(menu, "playerMapIconPrefab", Resources.Load(Chapter.PlayerMarkerPrefab) as GameObject);
			menu.Map = Build.Child<Syberio2DMap>("Map", root.transform);
			menu.Map.transform.localPosition = new Vector3(0f, 0f, 2f);
			// Behind the map, a control over the whole screen: a touch on the open map starts on
			// the GUI, which the player's input leaves alone; the map pans and zooms from the touches.
			FullScreenButton(root.transform, 3f);
			SimpleSprite background = Build.Child<SimpleSprite>("Background", menu.Map.transform);
			background.width = 3f;
			background.height = 3f;
			Chapter.SetPrivate(menu.Map, "fowMaterial", Resources.Load("GUI/Map/FogOfWar", typeof(Material)) as Material);
			menu.MapTexture = Resources.Load("GUI/Map/TrainYard", typeof(Texture2D)) as Texture2D;
			return root;
		}
	}
}
