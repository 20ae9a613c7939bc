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

		private static bool registered;

		// Registers everything, seeds Random, points the persistent data at dataFolder (when given)
		// and loads the first scene.
		public static void Start(string scene = BootScene, string dataFolder = null, int seed = 1)
		{
			if (dataFolder != null)
			{
				Directory.CreateDirectory(dataFolder);
				Engine.PersistentDataPath = Path.GetFullPath(dataFolder);
			}
			Register();
			UnityEngine.Random.seed = seed;
			Engine.LoadScene(scene);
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

		// The boot scene: the scene loader, the persistent prefabs and the loader that opens the
		// main menu.
		private static void BuildBootScene()
		{
			Build.Object("SceneLoader").AddComponent<SyberioSceneLoader>();
			GameObject factory = Build.Object("PersistentPrefabFactory");
			factory.AddComponent<SyberioPersistentPrefabFactory>().PrefabPathsToInstantiate = new string[] { PersistentPrefab };
			Build.Object("MainMenuLoader").AddComponent<BsMainMenuLoader>();
		}
	}
}
