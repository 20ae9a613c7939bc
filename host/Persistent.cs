// The start's persistent prefab: the game object that survives every scene (game, stats, GUI
// manager, scene loader, audio banks, notices, loading screen, localisation, content client), the
// UI camera and the GUI prefabs that the GUI manager instantiates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Persistent
	{
		// GUI prefabs the GUI manager instantiates, in order: resource path and builder. Each
		// area of the start adds its own with AddGUI.
		public static readonly List<string> GUIPaths = new List<string>();

		public static void AddGUI(string path, Func<GameObject> build)
		{
			// A later registration of the same path replaces its builder and keeps its place.
			if (!GUIPaths.Contains(path))
			{
				GUIPaths.Add(path);
			}
			Engine.RegisterPrefab(path, build);
		}

		// A GUI whose root holds a panel and the GUI component, its unset fields filled.
		public static void AddGUI(Type type)
		{
			AddGUI("GUI/" + type.Name, () => BuildGUI(type));
		}

		public static void Register()
		{
			Menus.Register();
		}

		public static GameObject BuildPrefab()
		{
			GameObject root = Host.Build.Object("PersistentGame");
			// Order matters as it does in the prefab: the content client exists before the game's
			// Awake looks for it (the scene loader is in the boot scene).
			Add<PlatformQualitySettings>(root);
			SyberioCMSClient cms = Add<SyberioCMSClient>(root);
			Cms.Configure(cms);
			Add<SyberioLocalizationManager>(root);
			Add<SyberioAudioManager>(root);
			Presentation.SetPrefabDefaults(Add<BSPlayerStats>(root));
			Settings.ConfigureGame(Add<BsGame>(root));
			Combat.ConfigureGame(root.GetComponentInChildren<BsGame>());
			BsGUIManager gui = Add<BsGUIManager>(root);
			gui.CreateMenus = true;
			gui.UICameraPrefabPath = Boot.UICameraPrefab;
			gui.GUIResourcesToInstantiate = GUIPaths.ToArray();
			Audio.FillSoundBank(Add<SoundBank>(root));
			Audio.FillMusicBank(Add<MusicBank>(root));
			Add<NotificationBar>(root);
			// The tip is under the tip panel and the chapter art and texts under the chapter panel:
			// a dismissed panel hides what it holds.
			BsLoadingScreen loading = Add<BsLoadingScreen>(root);
			Under(loading.tipPanel, loading.tipText, loading.tipSprite);
			Under(loading.chapterFadePanel, loading.ChapterFade, loading.chapTitleText, loading.chapSubtitleText, loading.descriptionText);
			Add<BsSystemMessage>(root);
			Add<PlayerStartPositionManager>(root);
			Add<BSGestureHandler>(root).DistanceFromCamera = 1f;
			Add<SyberioEventPump>(root);
			GuiStore.AddManagers(root);
			Settings.AddToPersistent(root);
			return root;
		}

		private static T Add<T>(GameObject root) where T : Component
		{
			T c = Host.Build.Child<T>(typeof(T).Name, root.transform);
			Host.Build.Fill(c, 2);
			return c;
		}

		private static void Under(Component parent, params Component[] parts)
		{
			foreach (Component part in parts)
			{
				part.transform.parent = parent.transform;
			}
		}

		public static GameObject BuildUICamera()
		{
			GameObject go = Host.Build.Object("UICamera");
			go.tag = "UICamera";
			Camera cam = go.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 1f;
			cam.nearClipPlane = -10f;
			cam.farClipPlane = 10f;
			go.AddComponent<BsFadeInOut>();
			GuiStore.AddFadePlane(go);
			return go;
		}

		public static GameObject BuildGUI(Type type)
		{
			GameObject go = Host.Build.Object(type.Name);
			go.AddComponent<UIPanel>();
			Component gui = go.AddComponent(type);
			Host.Build.Fill(gui, 2);
			return go;
		}
	}
}
