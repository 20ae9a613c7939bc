// The start's shooting galleries: scene "ShootingGallery" (a gallery of throwers that hold firing
// slots on a ledge, with buzzards perched over them) and scene "BossShootingGallery" (the sheriff
// behind his gatling gun, won after the gun has jammed the set number of times). In both the player
// walks into the gallery's trigger at the start and is held on the gallery line through its stand
// position; a won gallery hands back to navigation with a notice.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Gallery
	{
		public const string SceneName = "ShootingGallery";
		public const string BossSceneName = "BossShootingGallery";
		public const string ControllerName = "Gallery";
		public const string WonNotice = "The gallery is clear";

		// The gallery line runs along x through the stand position; the throwers' slots face it.
		public static readonly float[] SlotX = { -6f, -2f, 2f, 6f };
		public const float FireZ = 10f;
		public const float RetreatZ = 15f;

		public static void Register()
		{
			Engine.RegisterScene(SceneName, () => BuildScene(SceneName, false));
			Engine.RegisterScene(BossSceneName, () => BuildScene(BossSceneName, true));
		}

		private static void BuildScene(string name, bool boss)
		{
			Boot.AddPersistentPrefabFactory();
			GameObject gameplay = Build.Object("Gameplay");
			BsSceneController scene = gameplay.AddComponent<BsSceneController>();
			scene.defaultPlayer = new BsSceneStateController.StateControllerActor();
			scene.sceneMapSettings = new BsSceneController.SceneMapSettings();
			scene.sceneMapSettings.MapName = name;
			Chapter.SetPrivate(scene, "serializableSceneSettings", new BsSceneController.SerializableSceneSettings { lastCameraTriggers = new List<string>() });
			Chapter.SetPrivate(scene, "skippedChapterPlayerStartInfo", new BsSceneController.SkippedChapterPlayerStartInfo[0]);

			Build.Child<CombatCollision>("CombatCollision", gameplay.transform);
			Build.Object("EnemyPool");
			Build.Child<BsActorModifierManager>("ActorModifierManager", gameplay.transform);
			Combat.AddQTEController(gameplay.transform);
			Presentation.BuildEffectBank(Build.Object("Presentation").transform);

			PlayerController player = Chapter.BuildPlayer(null);
			Presentation.AddBones(player.gameObject);
			Camera cam = Chapter.BuildCamera(null);
			// The gallery camera stands behind and above the stand position, looking over the ledge.
			ShootingGalleryCamera galleryCamera = cam.GetComponent<CameraController>().shootingGalleryCamera;
			galleryCamera.defaultFollowOffset = new Vector3(0f, 3f, -5f);
			galleryCamera.defaultLookOffset = new Vector3(0f, 1f, 5f);

			GameObject controllers = Build.Object("Controllers", gameplay.transform);
			BsNavigationController nav = Build.Child<BsNavigationController>("Navigation", controllers.transform);
			Chapter.StateController(nav);
			nav.defaultCamera = cam;
			nav.activeAtStart = true;
			scene.defaultController = nav;
			ChapterUI.BuildNavHUD();

			BsShootingGalleryController gallery = boss
				? Build.Child<BsBossShootingGalleryController>(ControllerName, controllers.transform)
				: Build.Child<BsShootingGalleryController>(ControllerName, controllers.transform);
			Chapter.StateController(gallery);
			gallery.defaultCamera = cam;
			gallery.enemies = new List<BsSceneStateController.StateControllerActor>();
			gallery.effects = new BsSceneStateController.StateControllerActor[0];
			gallery.qteNodes = new QuickTimeEventController.QTENodeSettings[0];
			gallery.itemDropSettings = new BsCombatController.ItemDropSettings();
			gallery.StartPos = Point("StandPosition", gallery.transform, Vector3.zero);
			gallery.spawnPointsOnActivate = new Transform[SlotX.Length];
			gallery.GalleryPositions = new Transform[SlotX.Length];
			for (int i = 0; i < SlotX.Length; i++)
			{
				gallery.spawnPointsOnActivate[i] = Point("Retreat" + i, gallery.transform, new Vector3(SlotX[i], 0f, RetreatZ));
				gallery.GalleryPositions[i] = Point("Fire" + i, gallery.transform, new Vector3(SlotX[i], 0f, FireZ));
			}
			gallery.waveSpawnPoints = new Transform[0];
			gallery.difficultySettings = new BsCombatController.DifficultySettings[(int)BsDifficulties.Count];
			for (int i = 0; i < gallery.difficultySettings.Length; i++)
			{
				gallery.difficultySettings[i] = new BsCombatController.DifficultySettings
				{
					namesOfEnemiesToSpawn = new string[] { "CorruptedRanged", "CorruptedRanged" },
					waves = boss ? new BsCombatController.Wave[0] : new BsCombatController.Wave[]
					{
						new BsCombatController.Wave { numberOfEnemiesLeftToStart = 0, enemyNames = new string[] { "CorruptedRanged", "CorruptedRanged" }, delay = 1f },
					},
					aiDelay = 0.5f,
				};
			}

			// A rail only the gallery stands up: it keeps the player off the ledge while it runs.
			GameObject rail = Build.Object("GalleryRail", gallery.transform.parent);
			rail.transform.position = new Vector3(0f, 0f, 3f);
			rail.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 0.5f);
			gallery.GalleryOnlyColliders = new Collider[] { rail.GetComponent<Collider>() };

			if (boss)
			{
				BsBossShootingGalleryController bossGallery = (BsBossShootingGalleryController)gallery;
				bossGallery.Gun = BuildGun(gameplay.transform, new Vector3(0f, 0f, 12f));
				bossGallery.SheriffPosition = Point("SheriffPosition", gallery.transform, new Vector3(0f, 0f, 13.5f));
				bossGallery.SheriffPrefab = ((GameObject)Resources.Load(Enemies.EnemyPath + "Sheriff")).GetComponent<EnemyController>();
				bossGallery.NumberOfGunJamsToWin = 3;
				gallery.Buzzards = new Buzzard[0];
			}
			else
			{
				gallery.Buzzards = new Buzzard[]
				{
					BuildBuzzard("Buzzard1", gameplay.transform, new Vector3(-4f, 3f, 12f)),
					BuildBuzzard("Buzzard2", gameplay.transform, new Vector3(4f, 3f, 12f)),
				};
			}

			// Walking in starts the gallery; winning it shows the notice and hands back to navigation.
			BsTrigger start = Chapter.Trigger("GalleryTrigger", gameplay.transform, Vector3.zero, new Vector3(4f, 4f, 4f));
			start.triggerOnce = true;
			start.gameObject.AddComponent<BsVisibleAndActiveCombatTrigger>().CombatController = gallery;
			BsTrigger won = Chapter.Trigger("GalleryWonTrigger", gameplay.transform, new Vector3(0f, -50f, 0f), Vector3.one);
			won.triggerOnce = true;
			won.gameObject.AddComponent<BsShowNotificationTriggerBehaviour>().Notification = WonNotice;
			gallery.wonState = new BsSceneStateController.ControllerEndState { controller = nav, trigger = won };
			Build.Fill(gallery, 0);
		}

		// A buzzard perched over the ledge: the player can target it and shoot it down.
		private static Buzzard BuildBuzzard(string name, Transform parent, Vector3 position)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			go.AddComponent<SphereCollider>().radius = 0.4f;
			go.AddComponent<TargetableObject>();
			return go.AddComponent<Buzzard>();
		}

		// The sheriff's gatling: a base that turns, a cradle that tilts, spinning barrels, the muzzle
		// the bullets leave from and the shell casings it throws.
		private static GunController BuildGun(Transform parent, Vector3 position)
		{
			GameObject go = Build.Object("Gatling", parent);
			go.transform.position = position;
			go.transform.rotation = Quaternion.LookRotation(Vector3.back);
			GunController gun = go.AddComponent<GunController>();
			gun.horizontalRotator = Build.Object("Turn", go.transform).transform;
			gun.verticalRotator = Build.Object("Tilt", gun.horizontalRotator).transform;
			gun.verticalRotator.localPosition = new Vector3(0f, 1.2f, 0f);
			gun.barrelRotator = Build.Object("Barrels", gun.verticalRotator).transform;
			gun.emitPoint = Build.Object("Muzzle", gun.barrelRotator).transform;
			gun.emitPoint.localPosition = new Vector3(0f, 0f, 0.8f);
			gun.shellCasings = Build.Child<ParticleSystem>("ShellCasings", gun.verticalRotator);
			gun.fireHeight = 1.4f;
			gun.minSplashOffset = 0.2f;
			gun.maxSplashOffset = 0.6f;
			gun.maxTurnSpeed = 6f;
			gun.turnAccelerate = 12f;
			gun.muzzleFlash = "muzzleFlash";
			gun.tracer = "bulletDust";
			gun.dustEffect = "bulletDust";
			return gun;
		}

		private static Transform Point(string name, Transform parent, Vector3 local)
		{
			Transform t = Build.Object(name, parent).transform;
			t.localPosition = local;
			return t;
		}
	}
}
