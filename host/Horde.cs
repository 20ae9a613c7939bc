// The start's horde mode: scene "HordeMode_Arena" (BsGame.StartHorde loads it from the main menu's
// arena button) with the horde scene and combat controllers, the reward, perk and metric managers,
// the blue star and the trigger that opens the horde start screen; and the horde GUIs: the perk /
// reward / summary screen (HordePerkScreen) and the score on the HUD (HUDHordeScore).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Horde
	{
		public const string SceneName = "HordeMode_Arena";
		public const string PerkScreenPath = "GUI/HordePerkScreen";
		public const string AttachedPerkPath = "GUI/HordeAttachedPerk";

		public static void Register()
		{
			Engine.RegisterScene(SceneName, BuildArena);
			Engine.RegisterPrefab(AttachedPerkPath, () => InfoHolder("AttachedPerk", null, 0).gameObject);
			Persistent.AddGUI(PerkScreenPath, BuildPerkScreen);
			Hud.Extras.Add(AddScore);
		}

		// The arena score on the play HUD: the running score and the sliding bonus banner.
		private static void AddScore(BsHUD hud)
		{
			HUDHordeScore score = Build.Child<HUDHordeScore>("ArenaScore", hud.transform);
			score.ScoreText = Build.Child<SpriteText>("ArenaScoreText", score.transform);
			score.BonusText = Build.Child<SpriteText>("ArenaBonusText", score.transform);
			hud.arenaScore = score;
		}

		// ---------------------------------------------------------------- the arena

		public static void BuildArena()
		{
			Boot.AddPersistentPrefabFactory();
			GameObject gameplay = Build.Object("Gameplay");
			BsHordeModeSceneController scene = gameplay.AddComponent<BsHordeModeSceneController>();
			scene.defaultPlayer = new BsSceneStateController.StateControllerActor();
			scene.sceneMapSettings = new BsSceneController.SceneMapSettings();
			scene.sceneMapSettings.MapName = SceneName;
			Chapter.SetPrivate(scene, "serializableSceneSettings", new BsSceneController.SerializableSceneSettings { lastCameraTriggers = new List<string>() });
			Chapter.SetPrivate(scene, "skippedChapterPlayerStartInfo", new BsSceneController.SkippedChapterPlayerStartInfo[0]);
			scene.CurrentPerkSelection = new List<HordeModePerkManager.HordeModePerk>();

			Build.Child<CombatCollision>("CombatCollision", gameplay.transform).collisionLayer = 1 << Chapter.CollisionLayer;
			// The arena's walls round the fight ground (the waves spawn within 8 m of its middle).
			Transform walls = Build.Object("ArenaWalls", gameplay.transform).transform;
			Chapter.Wall("WallNorth", walls, new Vector3(0f, 0f, 15f), new Vector3(30f, 4f, 0.5f));
			Chapter.Wall("WallSouth", walls, new Vector3(0f, 0f, -15f), new Vector3(30f, 4f, 0.5f));
			Chapter.Wall("WallEast", walls, new Vector3(15f, 0f, 0f), new Vector3(0.5f, 4f, 30f));
			Chapter.Wall("WallWest", walls, new Vector3(-15f, 0f, 0f), new Vector3(0.5f, 4f, 30f));
			Build.Object("EnemyPool");
			Build.Child<BsActorModifierManager>("ActorModifierManager", gameplay.transform);
			Combat.AddQTEController(gameplay.transform);

			HordePlayerController player = Chapter.BuildPlayer<HordePlayerController>(null);
			Presentation.AddBones(player.gameObject);
			if (player.PelvisBone == null)
			{
				// The blue star flies to the pelvis of whoever knocked it off.
				player.PelvisBone = BSUtil.FindChildTransform(player.gameObject, "Skeleton_Nulls_Root:Pelvis");
			}
			Presentation.BuildEffectBank(Build.Object("Presentation").transform);
			Camera cam = Chapter.BuildCamera(null);

			scene.PlayerStartPosition = Build.Object("PlayerStart", gameplay.transform).transform;
			scene.CameraPosition = Build.Object("CameraPoint", gameplay.transform).transform;
			scene.CameraPosition.position = new Vector3(0f, 4f, -8f);
			scene.CameraPosition.LookAt(Vector3.zero);

			GameObject controllers = Build.Object("Controllers", gameplay.transform);
			BsNavigationController nav = Build.Child<BsNavigationController>("Navigation", controllers.transform);
			Chapter.StateController(nav);
			nav.defaultCamera = cam;
			nav.activeAtStart = true;
			scene.defaultController = nav;
			ChapterUI.BuildNavHUD();

			BsHordeCombatController combat = Build.Child<BsHordeCombatController>("HordeCombat", controllers.transform);
			Chapter.StateController(combat);
			combat.defaultCamera = cam;
			combat.wonState = new BsSceneStateController.ControllerEndState();
			combat.itemDropSettings = new BsCombatController.ItemDropSettings();
			combat.difficultySettings = new BsCombatController.DifficultySettings[0];
			combat.EnableEvilMood = true;
			// Where a quick-time finisher plays when no node below is for the enemy: the arena's middle.
			combat.qteNode = Build.Object("QTENode", combat.transform);
			// The arena's own finishers, in each of which the boss burns away (the story's first
			// barman finisher ends with him on his feet, attacking, before its end kills him): a node
			// for each on a ring round the middle, the one nearest the player chosen among those for
			// the boss's kind.
			string[] finishers = { QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER, QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER2,
				QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER3, QuickTimeEventController.QTE_SUCCESS_BULLY_ARENA_ENCOUNTER, QuickTimeEventController.QTE_SUCCESS_BULLY_ARENA_ENCOUNTER2 };
			combat.qteNodes = new QuickTimeEventController.QTENodeSettings[finishers.Length];
			for (int i = 0; i < finishers.Length; i++)
			{
				Transform node = Build.Object("QTENode" + i, combat.transform).transform;
				node.position = Quaternion.Euler(0f, i * 72f, 0f) * new Vector3(0f, 0f, 5f);
				combat.qteNodes[i] = new QuickTimeEventController.QTENodeSettings { qteNode = node, prescribedQTE = finishers[i], BossEnemyOnly = true,
					ValidEnemies = i < 3 ? new[] { EnemyController.EnemyType.Barman, EnemyController.EnemyType.EliteBarman } : new[] { EnemyController.EnemyType.Bully, EnemyController.EnemyType.EliteBully } };
			}
			Build.Fill(combat, 0);
			scene.CombatController = combat;

			GameObject managers = Build.Object("Horde", gameplay.transform);
			scene.RewardManager = Build.Child<HordeModeRewardManager>("Rewards", managers.transform);
			scene.PerkManager = Build.Child<HordeModePerkManager>("Perks", managers.transform);
			scene.Metrics = Build.Child<HordeModeMetrics>("Metrics", managers.transform);

			// The blue star: a root the star hangs from, a rigidbody that carries it to the player
			// once knocked off and the trigger that collects it.
			GameObject starRoot = Build.Object("BlueStarRoot", gameplay.transform);
			GameObject star = Build.Object("BlueStar", starRoot.transform);
			star.AddComponent<Rigidbody>().useGravity = false;
			SphereCollider starCollider = star.AddComponent<SphereCollider>();
			starCollider.radius = 0.5f;
			starCollider.isTrigger = true;
			HordeModeTechStar techStar = star.AddComponent<HordeModeTechStar>();
			techStar.RootTransform = starRoot.transform;
			techStar.MaxAttractionForce = 20f;
			scene.TechStar = techStar;

			// The arena's evil mood, fed by the waves (EnableEvilMood), and the atmosphere it drives.
			Build.Child<AtmosphereController>("Atmosphere", gameplay.transform);
			Build.Child<BsEvilMoodController>("EvilMood", gameplay.transform);

			// The player starts inside this trigger: it opens the horde start screen once, half a
			// second in, after the load has ended (he is in it from the first frame, while the
			// loading screen is up; as that goes, the navigation brings its HUD in over the current
			// GUI).
			GameObject start = Build.Object("HordeStart", gameplay.transform);
			BoxCollider box = start.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(4f, 4f, 4f);
			BsTrigger trigger = start.AddComponent<BsTrigger>();
			trigger.triggerOnce = true;
			trigger.delay = 0.5f;
			trigger.resetNextScene = true;
			start.AddComponent<BsHordeTrigger>();
		}

		// ---------------------------------------------------------------- the perk screen

		// The horde screen: a header with the wave, score and kills, three perk (or metric) holders,
		// the attached perks row, the current reward (take it and end the run) on the left, the next
		// reward (continue) on the right, the quit button and the claim effects.
		public static GameObject BuildPerkScreen()
		{
			GameObject go = Build.Object("HordePerkScreen");
			go.AddComponent<UIPanel>();
			HordePerkScreen screen = go.AddComponent<HordePerkScreen>();
			Transform t = go.transform;

			screen.Header = Build.Object("Header", t);
			screen.WaveContainer = Build.Object("Waves", screen.Header.transform);
			screen.WaveNumber = Build.Child<SpriteText>("WaveNumber", screen.WaveContainer.transform);
			screen.KillsContainer = Build.Object("Kills", screen.Header.transform);
			screen.Kills = Build.Child<SpriteText>("KillCount", screen.KillsContainer.transform);
			screen.Score = Build.Child<SpriteText>("Score", screen.Header.transform);
			screen.LeaderboardGoal = Build.Child<SpriteText>("LeaderboardGoal", screen.Header.transform);

			screen.HeaderLeft = Build.Object("HeaderLeft", t);
			screen.LeftHeader = Build.Child<SpriteText>("LeftHeaderText", screen.HeaderLeft.transform);
			screen.HeaderRight = Build.Object("HeaderRight", t);
			screen.RightHeader = Build.Child<SpriteText>("RightHeaderText", screen.HeaderRight.transform);

			screen.InfoHolders = new HordeScreenInfoHolder[3];
			for (int i = 0; i < screen.InfoHolders.Length; i++)
			{
				screen.InfoHolders[i] = InfoHolder("HordePerk" + i, t, i);
			}
			screen.AttachedPerkParent = Build.Object("AttachedPerks", t).transform;
			screen.AttachedPerkPrefab = ((GameObject)Resources.Load(AttachedPerkPath)).GetComponent<HordeScreenInfoHolder>();

			screen.LeftGroupParent = Build.Object("LeftGroup", t);
			screen.CurrentReward = Reward("CurrentReward", screen.LeftGroupParent.transform, "HordeTakeReward", null);
			screen.SurrenderBackground = Build.Object("SurrenderBackground", screen.CurrentReward.transform);
			screen.SurrenderBackground.AddComponent<FlashFade>();
			screen.RightGroupParent = Build.Object("RightGroup", t);
			screen.NextReward = Reward("NextReward", screen.RightGroupParent.transform, "HordeContinue", screen);

			screen.QuitButton = Scenes.Button("HordeQuitButton", t, "#GAMEOVER_QUIT#");
			screen.KeroseneButton = Scenes.Button("HordeLeaderboard", t, "#LOGS_TOP_SCORES#");
			screen.InfoButton = Scenes.Button("HordeHelpButton", t, "#LOGS_BUTTON_HELP#");
			screen.BribeTopDetail = Build.Child<PackedSprite>("BribeTop", t);
			screen.BribeBottomDetail = Build.Child<PackedSprite>("BribeBottom", t);
			screen.BribeAcceptEffect = Build.Object("BribeAccept", t);
			screen.PerkGlow = Build.Object("PerkGlow", t);
			screen.BackgroundMain = Build.Object("Background", t);
			Build.Child<PackedSprite>("Panel", screen.BackgroundMain.transform);
			screen.buyGoldHUD = BuyGold(t);
			screen.SummaryOverlayName = "Arena/summary";
			screen.PerkOverlayName = "Arena/perks";
			Build.Fill(screen, 2);
			return go;
		}

		// The gold and stones counter with its get-gold button.
		private static BsHUDBuyGold BuyGold(Transform parent)
		{
			BsHUDBuyGold hud = Build.Child<BsHUDBuyGold>("BuyGold", parent);
			hud.goMainPanel = Build.Object("MainPanel", hud.transform);
			hud.background = Build.Child<PackedSprite>("Background", hud.goMainPanel.transform);
			hud.goldText = Build.Child<SpriteText>("Gold", hud.goMainPanel.transform).gameObject.AddComponent<SpriteTextTally>();
			hud.stoneText = Build.Child<SpriteText>("Stones", hud.goMainPanel.transform).gameObject.AddComponent<SpriteTextTally>();
			hud.stoneShardsText = Build.Child<SpriteText>("Shards", hud.goMainPanel.transform).gameObject.AddComponent<SpriteTextTally>();
			hud.goButton = Build.Object("GetGold", hud.goMainPanel.transform);
			hud.button = Scenes.Button("HordeGetGold", hud.goButton.transform, "#MESSAGE_BUTTON_GET_GOLD#");
			hud.buttonLabel = hud.button.GetComponentInChildren<SpriteText>();
			hud.goldDecal = Build.Child<PackedSprite>("GoldDecal", hud.goButton.transform);
			return hud;
		}

		// One perk / metric holder: its button selects the perk, its toggle shows the rush price
		// (both unlabelled: the perk's name and cost show on the panel).
		private static HordeScreenInfoHolder InfoHolder(string name, Transform parent, int index)
		{
			HordeScreenInfoHolder holder = Build.Child<HordeScreenInfoHolder>(name, parent);
			Transform t = holder.transform;
			holder.PerkRoot = Build.Object("PerkRoot", t);
			holder.MetricRoot = Build.Object("MetricRoot", t);
			holder.Icon = Build.Child<SimpleSprite>("Icon", holder.PerkRoot.transform);
			holder.LargeIcon = Build.Child<SimpleSprite>("LargeIcon", holder.PerkRoot.transform);
			holder.Name = Build.Child<SyberioLocalizedSpriteText>("Name", holder.PerkRoot.transform);
			holder.Description = Build.Child<SyberioLocalizedSpriteText>("Description", holder.PerkRoot.transform);
			holder.Cost = Build.Child<SpriteText>("Cost", holder.PerkRoot.transform);
			holder.MetricName = Build.Child<SpriteText>("MetricName", holder.MetricRoot.transform);
			holder.MetricValue = Build.Child<SpriteText>("MetricValue", holder.MetricRoot.transform);
			holder.Button = Scenes.Button(name, t, "");
			holder.ShardToggle = Scenes.Button(name + "Rush", holder.PerkRoot.transform, "");
			holder.ShardImage = Build.Child<PackedSprite>("Shard", holder.ShardToggle.transform);
			holder.GoldImage = Build.Child<PackedSprite>("Gold", holder.ShardToggle.transform);
			holder.LevelRingHolder = Build.Child<PackedSprite>("Rings", holder.PerkRoot.transform);
			holder.LevelRings = new PackedSprite[5];
			for (int i = 0; i < holder.LevelRings.Length; i++)
			{
				holder.LevelRings[i] = Build.Child<PackedSprite>("Ring" + i, holder.LevelRingHolder.transform);
			}
			holder.SelectedOverlay = Build.Child<PackedSprite>("Selected", t);
			holder.SelectedOverlaySwirlies = new Renderer[] { Build.Child<MeshRenderer>("Swirl", holder.SelectedOverlay.transform) };
			holder.GoldSelectedRamp = new Texture2D(1, 1);
			holder.StoneSelectedRamp = new Texture2D(1, 1);
			return holder;
		}

		// A reward panel; its button is named buttonName (unlabelled: the header the screen sets over
		// its group names it) and, for the continue panel, calls the screen's OnContinueClick as the
		// button's method to invoke.
		private static HordePerkScreenReward Reward(string name, Transform parent, string buttonName, HordePerkScreen screen)
		{
			HordePerkScreenReward reward = Build.Child<HordePerkScreenReward>(name, parent);
			Transform t = reward.transform;
			reward.Icon = Build.Child<SimpleSprite>("Icon", t);
			reward.Description = Build.Child<SyberioLocalizedSpriteText>("Description", t);
			reward.Gold = Build.Child<SpriteText>("Gold", t);
			reward.Score = Build.Child<SpriteText>("Score", t);
			reward.Fragments = Build.Child<SpriteText>("Fragments", t);
			reward.Button = Scenes.Button(buttonName, t, "");
			if (screen != null)
			{
				reward.Button.scriptWithMethodToInvoke = screen;
				reward.Button.methodToInvoke = "OnContinueClick";
			}
			return reward;
		}
	}
}
