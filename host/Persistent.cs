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
		// GUI prefabs: resource name and the GUI component on its root.
		public static readonly KeyValuePair<string, Type>[] GUIs = new KeyValuePair<string, Type>[]
		{
			new KeyValuePair<string, Type>("GUI/BsMessageDialog", typeof(BsMessageDialog)),
			new KeyValuePair<string, Type>("GUI/BsHowToPlay", typeof(BsHowToPlay)),
			new KeyValuePair<string, Type>("GUI/BsChapterStartScreen", typeof(BsChapterStartScreen)),
		};

		public static void Register()
		{
			foreach (KeyValuePair<string, Type> gui in GUIs)
			{
				Type type = gui.Value;
				Engine.RegisterPrefab(gui.Key, () => BuildGUI(type));
			}
		}

		public static GameObject BuildPrefab()
		{
			GameObject root = Host.Build.Object("PersistentGame");
			// Order matters as it does in the prefab: the scene loader and the content client
			// exist before the game's Awake looks for them.
			Add<PlatformQualitySettings>(root);
			Add<SyberioSceneLoader>(root);
			SyberioCMSClient cms = Add<SyberioCMSClient>(root);
			cms.ServerAddress = Boot.CmsServerAddress;
			Add<SyberioLocalizationManager>(root);
			Add<SyberioAudioManager>(root);
			Add<BSPlayerStats>(root);
			Add<BsGame>(root);
			BsGUIManager gui = Add<BsGUIManager>(root);
			gui.CreateMenus = true;
			gui.UICameraPrefabPath = Boot.UICameraPrefab;
			gui.GUIResourcesToInstantiate = Array.ConvertAll(GUIs, g => g.Key);
			Add<SoundBank>(root);
			Add<MusicBank>(root);
			Add<NotificationBar>(root);
			Add<BsLoadingScreen>(root);
			Add<BsSystemMessage>(root);
			return root;
		}

		private static T Add<T>(GameObject root) where T : Component
		{
			T c = Host.Build.Child<T>(typeof(T).Name, root.transform);
			Host.Build.Fill(c, 2);
			return c;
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
