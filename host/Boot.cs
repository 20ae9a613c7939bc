// The start's registrations: scene and prefab builders for what the game's scenes and prefabs hold.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	public static class Boot
	{
		public const string BootScene = "Boot";
		public const string PersistentPrefab = "Prefabs/PersistentGame";
		public const string UICameraPrefab = "GUI/UICamera";

		// Where the content client looks for its server; the CMS stand-in listens there.
		public static string CmsServerAddress = "http://127.0.0.1:8765/";

		// Scenes the boot scene's loader opens in place of the main menu: the intro video (a full
		// build's first scene, which goes on to the main menu) and the loading screen test (it holds
		// its own content client and loading screen, which the persistent game would double).
		private static readonly string[] InPlaceOfMainMenu = { "MainMenu", Presentation.IntroScene, DevTools.LoadingScreenScene };

		private static bool registered;
		// The scene the boot scene opens in place of the main menu (the start's --scene).
		private static string firstScene;

		// Registers everything, seeds Random, points the persistent data at dataFolder (when given)
		// and loads the boot scene. A scene in place of the main menu is started as the boot scene
		// starts the main menu: its scene loader loads it, and the scene's own factory makes the
		// persistent prefab. Any other scene is opened as the game opens one: the main menu makes
		// the persistent game and, once the player's stats are made from the data files (after the
		// content sync), the game loads the scene.
		public static void Start(string scene = BootScene, string dataFolder = null, int seed = 1)
		{
			if (dataFolder != null)
			{
				Directory.CreateDirectory(dataFolder);
				Engine.PersistentDataPath = Path.GetFullPath(dataFolder);
			}
			Register();
			UnityEngine.Random.seed = seed;
			firstScene = Array.IndexOf(InPlaceOfMainMenu, scene) >= 0 ? scene : null;
			Engine.LoadScene(BootScene);
			if (scene != BootScene && firstScene == null)
			{
				Engine.RunUntil(() => BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Initialized, 30f, Program.FrameTime);
				BsGame.Instance.LoadLevel(scene, true);
			}
		}

		// The factory that each of the game's scenes holds; it makes the persistent prefab once.
		public static void AddPersistentPrefabFactory()
		{
			GameObject factory = Build.Object("PersistentPrefabFactory");
			factory.AddComponent<SyberioPersistentPrefabFactory>().PrefabPathsToInstantiate = new string[] { PersistentPrefab };
		}

		public static void Register()
		{
			if (registered)
			{
				return;
			}
			registered = true;
			LayerMask.HostSetLayerName(8, "Culled");
			LayerMask.HostSetLayerName(9, "ShadowPlane");
			LayerMask.HostSetLayerName(10, "CanReflectDynamic");
			Engine.RegisterScene(BootScene, BuildBootScene);
			Engine.RegisterPrefab(PersistentPrefab, Persistent.BuildPrefab);
			Engine.RegisterPrefab(UICameraPrefab, Persistent.BuildUICamera);
			Scenes.Register();
		}

		// The boot scene: the scene loader and the loader that opens the main menu (whose scene
		// makes the persistent prefab).
		private static void BuildBootScene()
		{
			Build.Object("SceneLoader").AddComponent<SyberioSceneLoader>();
			BsMainMenuLoader loader = Build.Object("MainMenuLoader").AddComponent<BsMainMenuLoader>();
			if (firstScene != null)
			{
				loader.MainMenuScene = firstScene;
			}
		}
	}
}
