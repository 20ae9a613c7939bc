// The start's first chapter: scene "Chapter1_TrainYard" (BsGame.StartGame loads it for chapter
// EP1_CP1) and the interior "Chapter1_Saloon" its saloon door leads to, with the player prefab
// they hold.
//
// For other areas of the start:
// - Chapter.Extras: actions run at the end of the train-yard builder with the scene's "Gameplay"
//   root (the BsSceneController's object; state controllers, triggers, collectables and barriers
//   belong under it so the scene controller finds and saves them). Add to it from your Register().
// - The player: Chapter.BuildPlayer(parent) builds the player object (PlayerController "William"
//   with its input handlers, collider, animation and weapon); Chapter.BuildPlayer<T>(parent) the
//   same with a PlayerController subclass. It is also a registered prefab at Chapter.PlayerPrefab
//   for Resources.Load. Chapter.PlayerClips lists the clips its Animation gets (add yours).
// - Chapter.BuildCamera(parent) builds the scene's follow camera ("3rdPersonCamera",
//   CameraController); Chapter.Navigation(root) finds the scene's navigation controller;
//   Chapter.StateController(c) gives a state controller the serialized parts a scene gives it.
//
// The train yard (player starts at (PathX, 0, 0) facing +z; objects by path under "Gameplay"):
//   Controllers/Navigation (default, active at start), Controllers/GateCutscene (cutscene the yard
//   switch starts), Controllers/ToSaloon (change-scene controller the saloon door starts).
//   Triggers/Drain round the player's start: the player drained (full power off).
//   Triggers/Welcome on the path ahead (z = 6): tech flag, bridge shown, notification, map
//   marker, checkpoint. The single-behaviour and rule triggers stand apart at x = PathX + 30, the
//   ones other objects fire at x = PathX - 40 (see BuildTriggers).
//   Interactables/YardSwitch (PathX - 3, z 8), Interactables/SaloonDoor (PathX + 7, z 12),
//   Interactables/PuzzleStand (PathX - 7, z 18) with Interactables/SlidingPuzzle behind it,
//   Collectables/Shard1, Shard2 (z 18), SpiritFragment, Remedy, TechniqueCard (PathX + 12..16),
//   DemonBarrier (id 1) across the path at z 25, the one way into the fenced ground beyond it
//   (x PathX - 8..PathX + 8, z 25..60; Scenery/Fence, on Chapter.CollisionLayer, as Chapter.Wall
//   builds walls). Combat and other areas' parts come through Extras.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Chapter
	{
		public const string SceneName = "Chapter1_TrainYard";
		public const string InteriorSceneName = "Chapter1_Saloon";
		public const string PlayerPrefab = "Prefabs/William";
		public const string RemedyPrefab = "Prefabs/Pickups/SmallRemedy";
		public const string TilesPrefab = "Prefabs/Puzzles/SlidingTiles";
		public const string ItemMarkerPrefab = "GUI/MapMarkers/Item";
		public const string PlayerMarkerPrefab = "GUI/MapMarkers/Player";
		public const string WeaponPrefab = "Prefabs/Weapons/";

		// The gunblades of the equipment data (Settings/equipmentData).
		public static readonly BsEquipmentItems[] Weapons = { BsEquipmentItems.Sixblade, BsEquipmentItems.Soulshank, BsEquipmentItems.Clipper, BsEquipmentItems.Bucksaw, BsEquipmentItems.Caliber };

		// The x of the yard's path (and of the player's start in both scenes): the scene keeps clear
		// of the world origin, where the UI camera casts its touch rays.
		public const float PathX = 10f;

		// The barrier of the yard and the id its shards carry.
		public const int BarrierId = 1;

		// The layer of the levels' static collision (walls, barriers): the scenes' combat collision
		// keeps the actors out of what stands on it.
		public const int CollisionLayer = 12;

		// Run at the end of the train-yard builder with the "Gameplay" root.
		public static readonly List<Action<GameObject>> Extras = new List<Action<GameObject>>();

		// Clips the player's Animation holds (its moves play them by name), with their lengths.
		public static readonly Dictionary<string, float> PlayerClips = new Dictionary<string, float>
		{
			{ "Idle_No_Gun", 2f }, { "idle", 2f }, { "Idle_ShootingGallery", 2f }, { "Jog_Forward_No_Gun", 0.8f },
			{ "walk_forward_slow_no_gun", 1.3f }, { "walk_forward", 0.8f }, { "walk_backward", 0.8f },
			{ "Strafe_Left", 0.8f }, { "Strafe_Right", 0.8f }, { "Draw_Weapon", 0.6f }, { "Holster_Weapon", 0.8f },
			{ "Dodge", 1.2f }, { "Block", 1f }, { "Block_Hit", 0.5f }, { "flinch", 0.5f }, { "take_damage", 1.5f },
			{ "R1", 0.7f }, { "R2", 0.7f }, { "L1", 0.7f }, { "L2", 0.7f }, { "Combo_Finisher_3", 1f },
			{ "Combo_Finisher_3_L", 1f }, { "Combo_Finisher_4", 1f }, { "Combo_Finisher_5", 1f },
			{ "Combo_Finisher_6", 1f }, { "Haymaker", 1f }, { "Static_Discharge", 1f }, { "Charged_Shot1", 0.6f },
			{ "Charged_Shot2", 0.6f }, { "Charged_Shot3", 0.8f }, { "Reload", 0.8f }, { "Weapon_Charges", 1f },
			{ "Rend_Assunder", 1.5f }, { "T1_long", 1.5f }, { "Generic_Technique_Cast", 1.4f },
			{ "SecondWind_Technique_Cast", 1.4f },
		};

		public static void Register()
		{
			Engine.RegisterScene(SceneName, BuildTrainYard);
			Engine.RegisterScene(InteriorSceneName, BuildInterior);
			Engine.RegisterPrefab(PlayerPrefab, () => BuildPlayer(null).gameObject);
			Engine.RegisterPrefab(RemedyPrefab, () => Collectable<BsCollectableItem>("SmallRemedy", null, Vector3.zero).gameObject);
			Engine.RegisterPrefab(TilesPrefab, BuildTiles);
			Engine.RegisterPrefab(ItemMarkerPrefab, () => BuildMarker("ItemMarker"));
			Engine.RegisterPrefab(PlayerMarkerPrefab, () => BuildMarker("PlayerMarker"));
			foreach (BsEquipmentItems weapon in Weapons)
			{
				BsEquipmentItems w = weapon;
				Engine.RegisterPrefab(WeaponPrefab + w, () => BuildWeapon(w, null));
			}
			ChapterUI.Register();
		}

		// ---------------------------------------------------------------- the train yard

		public static void BuildTrainYard()
		{
			GameObject gameplay = BuildSceneBase(SceneName, false);
			BsSceneController scene = gameplay.GetComponent<BsSceneController>();
			scene.sceneMapSettings.Origin = Vector2.zero;
			BsNavigationController nav = Navigation(gameplay);
			nav.activeAtStart = true;
			Transform controllers = nav.transform.parent;

			GameObject scenery = Build.Object("Scenery");
			GameObject bridge = Build.Object("Bridge", scenery.transform);
			bridge.transform.position = new Vector3(PathX, 0f, 14f);
			bridge.SetActiveRecursively(false);

			// The saloon door's change of scene.
			BsChangeSceneController toSaloon = Build.Child<BsChangeSceneController>("ToSaloon", controllers);
			StateController(toSaloon);
			toSaloon.nextSceneName = InteriorSceneName;
			toSaloon.isInterior = true;

			Build.Object("Triggers", gameplay.transform);
			BsCutsceneController cutscene = BuildCutscene(controllers, scenery, nav);

			BuildTriggers(gameplay, scenery, bridge);
			BuildInteractables(gameplay, scenery, cutscene, toSaloon);
			BuildCollectables(gameplay);
			BuildBarrier(gameplay, scenery);

			foreach (Action<GameObject> extra in Extras)
			{
				extra(gameplay);
			}
		}

		// Triggers/Drain round the start, Welcome on the path; the others apart at x = PathX + 30,
		// 4 m from each other.
		private static void BuildTriggers(GameObject gameplay, GameObject scenery, GameObject bridge)
		{
			Transform triggers = gameplay.transform.Find("Triggers");

			// The player's start stands inside Drain, so every path from it drains the player.
			BsTrigger drain = Trigger("Drain", triggers, new Vector3(PathX, 0f, 0f), new Vector3(4f, 3f, 4f));
			drain.triggerOnce = true;
			drain.gameObject.AddComponent<BsDarkAndPowerfulTrigger>().FullPower = SyberioUtils.BoolFlagChangeMode.False;

			BsTrigger welcome = Trigger("Welcome", triggers, new Vector3(PathX, 0f, 6f), new Vector3(8f, 3f, 1f));
			welcome.triggerOnce = true;
			welcome.isCheckpoint = true;
			welcome.gameObject.AddComponent<BsTechEnableTriggerBehaviour>().EnableTechniques = SyberioUtils.BoolFlagChangeMode.True;
			welcome.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { bridge };
			BsShowNotificationTriggerBehaviour notice = welcome.gameObject.AddComponent<BsShowNotificationTriggerBehaviour>();
			notice.Notification = "#NOTICE_TRAINYARD#";
			notice.Image = string.Empty;
			BsAddMapMarkerTriggerBehavior marker = welcome.gameObject.AddComponent<BsAddMapMarkerTriggerBehavior>();
			marker.MarkerPrefab = Resources.Load(ItemMarkerPrefab) as GameObject;
			marker.ObjectToTrack = bridge.transform;
			marker.Track = false;

			// Each of these stands alone at x = PathX + 30, z = 0, 4, 8, ...
			float z = 0f;
			BsTrigger spawn = Trigger("SpawnRemedy", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			BsSpawnItemTriggerBehaviour spawnItem = spawn.gameObject.AddComponent<BsSpawnItemTriggerBehaviour>();
			spawnItem.spawnPosition = Build.Object("SpawnPoint", spawn.transform).transform;
			spawnItem.spawnPosition.position = new Vector3(PathX + 33f, 0.5f, z);
			spawnItem.itemToSpawn = (Resources.Load(RemedyPrefab) as GameObject).GetComponent<BsCollectableItemBase>();
			spawn.triggerOnce = true;

			z += 4f;
			BsTrigger camera = Trigger("CameraParams", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			BsSetCameraParamTriggerBehaviour cam = camera.gameObject.AddComponent<BsSetCameraParamTriggerBehaviour>();
			cam.SetCameraSettings = true;
			cam.NearClip = 0.5f;
			cam.FarClip = 60f;
			cam.SetFogSettings = true;
			cam.FogStart = 5f;
			cam.FogEnd = 40f;
			cam.FogColor = new Color(0.4f, 0.3f, 0.2f, 1f);
			cam.SetFollowCameraDistance = true;
			cam.NewFollowOffset = new Vector3(0f, 4f, -7f);
			cam.NewLookOffset = new Vector3(0f, 1f, 4f);
			cam.LerpSpeed = 2f;

			z += 4f;
			BsTrigger fade = Trigger("FadeIn", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			fade.gameObject.AddComponent<BsFadeInOutTriggerBehavior>().FadeIn = true;
			z += 4f;
			BsFadeInOutTriggerBehavior nextFrame = Trigger("FadeInNextFrame", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f).gameObject.AddComponent<BsFadeInOutTriggerBehavior>();
			nextFrame.FadeIn = true;
			nextFrame.NextFrame = true;

			z += 4f;
			BsTrigger relocate = Trigger("Relocate", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			BsRelocatePlayerTriggerBehavior move = relocate.gameObject.AddComponent<BsRelocatePlayerTriggerBehavior>();
			move.RelocateTo = Build.Object("RelocatePoint", scenery.transform).transform;
			move.RelocateTo.position = new Vector3(PathX - 20f, 0f, -20f);
			move.RelocateTo.rotation = Quaternion.Euler(0f, 90f, 0f);

			z += 4f;
			BsTrigger unlock = Trigger("Unlocks", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			unlock.triggerOnce = true;
			BsUnlockStoreItemTrigger store = unlock.gameObject.AddComponent<BsUnlockStoreItemTrigger>();
			store.UnlockTechnique = true;
			store.TechniqueToUnlock = BsTechniques.BurningBlade;
			store.UnlockItem = true;
			store.ItemToUnlock = InventoryItem.InventoryItemType.BigRemedy;
			store.awardSingleFree = true;
			unlock.gameObject.AddComponent<BsUnlockHordeTrigger>();

			z += 4f;
			Trigger("DeathClockStart", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f).gameObject.AddComponent<BsStartDeathClockTriggerBehaviour>();
			z += 4f;
			Trigger("DeathClockStop", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f).gameObject.AddComponent<BsStopDeathClockTriggerBehaviour>();

			z += 4f;
			BsTrigger suppress = Trigger("SuppressSaving", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			suppress.gameObject.AddComponent<BsSuppressSavingTriggerBehaviour>().Suppress = SyberioUtils.BoolFlagChangeMode.True;

			z += 4f;
			BsTrigger chapter = Trigger("NextChapter", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			chapter.triggerOnce = true;
			chapter.gameObject.AddComponent<BsChangeChapterTriggerBehavior>().newChapter = BsChapters.EP1_CP2;

			// Rule triggers: each drops a remedy 4 m to its side when it fires, so how often it
			// fired shows; the chapter ones are meant for chapter one or two.
			z += 4f;
			RuleTrigger("Once", triggers, z).triggerOnce = true;
			z += 4f;
			RuleTrigger("EveryTime", triggers, z);
			z += 4f;
			BsTrigger delayed = RuleTrigger("Delayed", triggers, z);
			delayed.delay = 1.5f;
			delayed.triggerOnce = true;
			z += 4f;
			RuleTrigger("OnlyInChapter2", triggers, z).onlyInChapter = BsChapters.EP1_CP2;
			z += 4f;
			RuleTrigger("NotInChapter1", triggers, z).notInChapter = BsChapters.EP1_CP1;
			z += 4f;
			RuleTrigger("OnlyInChapter1", triggers, z).onlyInChapter = BsChapters.EP1_CP1;
			z += 4f;
			Trigger("FadeOutNextFrame", triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f).gameObject.AddComponent<BsFadeInOutTriggerBehavior>().NextFrame = true;
		}

		private static BsTrigger RuleTrigger(string name, Transform triggers, float z)
		{
			BsTrigger trigger = Trigger(name, triggers, new Vector3(PathX + 30f, 0f, z), Vector3.one * 2f);
			BsSpawnItemTriggerBehaviour spawn = trigger.gameObject.AddComponent<BsSpawnItemTriggerBehaviour>();
			spawn.spawnPosition = Build.Object("SpawnPoint", trigger.transform).transform;
			spawn.spawnPosition.position = new Vector3(PathX + 34f, 0.5f, z);
			spawn.itemToSpawn = (Resources.Load(RemedyPrefab) as GameObject).GetComponent<BsCollectableItemBase>();
			return trigger;
		}

		// The yard switch (opens the gate, then plays the gate cutscene), the saloon door and the
		// puzzle stand with its sliding puzzle.
		private static void BuildInteractables(GameObject gameplay, GameObject scenery, BsCutsceneController cutscene, BsChangeSceneController toSaloon)
		{
			Transform parent = Build.Object("Interactables", gameplay.transform).transform;
			Transform triggers = gameplay.transform.Find("Triggers");

			GameObject gate = Build.Object("GateOpen", scenery.transform);
			gate.SetActiveRecursively(false);
			BsTrigger opens = Trigger("SwitchUsed", triggers, new Vector3(PathX - 40f, 0f, 0f), Vector3.one);
			opens.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { gate };
			Bs3DButtonActivateController yardSwitch = Button3D("YardSwitch", parent, new Vector3(PathX - 3f, 0f, 8f), new Vector3(PathX - 2f, 0f, 7f), new Vector3(PathX - 1.5f, 0f, 6.5f));
			yardSwitch.TriggerOnInteract = opens;
			yardSwitch.controllerToActivate = cutscene;
			yardSwitch.ActivateDelay = 0.5f;

			Bs3DButtonActivateController door = Button3D("SaloonDoor", parent, new Vector3(PathX + 7f, 0f, 12f), new Vector3(PathX + 7f, 0f, 10.5f), new Vector3(PathX + 7f, 0f, 9f));
			door.controllerToActivate = toSaloon;
			door.useExitPositionRotation = true;
			door.exitPosition.rotation = Quaternion.Euler(0f, 180f, 0f);

			// The sliding puzzle on its stand; solving it fires PuzzleSolved.
			GameObject reward = Build.Object("PuzzleReward", scenery.transform);
			reward.SetActiveRecursively(false);
			BsTrigger solved = Trigger("PuzzleSolved", triggers, new Vector3(PathX - 40f, 0f, 4f), Vector3.one);
			solved.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { reward };
			BsSlidingPuzzle puzzle = Build.Child<BsSlidingPuzzle>("SlidingPuzzle", parent);
			puzzle.transform.position = new Vector3(PathX - 7f, 1.5f, 20f);
			puzzle.PuzzlePlane = Build.Object("PuzzlePlane", puzzle.transform).transform;
			puzzle.PuzzlePlane.localRotation = Quaternion.Euler(-90f, 0f, 0f);
			puzzle.Prefab = Resources.Load(TilesPrefab) as GameObject;
			puzzle.PuzzleMaterial = Resources.Load("Puzzles/SlidingPuzzleMaterial", typeof(Material)) as Material;
			puzzle.GridSize = 3;
			puzzle.tileSize = 0.4f;
			puzzle.Difficulty = 30;
			puzzle.SuccessTrigger = solved;

			BsPuzzleInteract stand = Interactive<BsPuzzleInteract>("PuzzleStand", parent, new Vector3(PathX - 7f, 0f, 18f));
			// A low stand, so the board behind it shows above it.
			stand.GetComponent<BoxCollider>().size = Vector3.one;
			stand.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			stand.TargetPlayerLocation = Build.Object("PlayerSpot", stand.transform).transform;
			stand.TargetPlayerLocation.position = new Vector3(PathX - 7f, 0f, 16.5f);
			stand.TargetCameraLocation = Build.Object("CameraSpot", stand.transform).transform;
			stand.TargetCameraLocation.position = new Vector3(PathX - 7f, 1.8f, 17.5f);
			stand.Puzzle = puzzle;
		}

		// Shards of the yard's barrier, a spirit fragment, a remedy (with its own map marker) and a
		// technique.
		private static void BuildCollectables(GameObject gameplay)
		{
			Transform parent = Build.Object("Collectables", gameplay.transform).transform;
			for (int i = 0; i < 2; i++)
			{
				BsCollectableShard shard = Collectable<BsCollectableShard>("Shard" + (i + 1), parent, new Vector3(PathX + (i == 0 ? 4f : -4f), 0.5f, 18f));
				shard.BarrierShardType = BarrierId;
				shard.ShardIndex = i;
				BsItemMapMarker marker = shard.gameObject.AddComponent<BsItemMapMarker>();
				marker.MapIconPrefab = Resources.Load(ItemMarkerPrefab) as GameObject;
				marker.BarrierId = BarrierId;
				marker.BarrierShardId = i;
			}
			Collectable<BsCollectableFragment>("SpiritFragment", parent, new Vector3(PathX + 12f, 0.5f, 0f));
			BsCollectableItem remedy = Collectable<BsCollectableItem>("Remedy", parent, new Vector3(PathX + 14f, 0.5f, 3f));
			remedy.ItemType = InventoryItem.InventoryItemType.SmallRemedy;
			remedy.MapMarkerEnabled = true;
			remedy.MapIconPrefab = Resources.Load(ItemMarkerPrefab) as GameObject;
			BsCollectableTechnique technique = Collectable<BsCollectableTechnique>("TechniqueCard", parent, new Vector3(PathX + 16f, 0.5f, 6f));
			technique.Technique = BsTechniques.Regeneration;
			technique.NumUses = 1;
		}

		// The demon barrier across the path at z = 25: three shard slots (the third already placed),
		// symbol DemonBarrier1; broken, it fires BarrierBroken.
		private static void BuildBarrier(GameObject gameplay, GameObject scenery)
		{
			DemonBarrierController barrier = Interactive<DemonBarrierController>("DemonBarrier", gameplay.transform, new Vector3(PathX, 0f, 25f));
			barrier.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			barrier.GetComponent<BoxCollider>().size = new Vector3(6f, 4f, 0.5f);
			barrier.serializableBarrierSettings = new DemonBarrierController.SerializableBarrierSettings { isActive = true };
			barrier.BarrierIdentifier = BarrierId;
			barrier.SymbolToTrace = GestureShape.DemonBarrier1;
			barrier.StartingShardStates = new DemonBarrierController.ShardState[] { DemonBarrierController.ShardState.Missing, DemonBarrierController.ShardState.Missing, DemonBarrierController.ShardState.Placed };
			barrier.ForwardDistance = 0f;
			barrier.UncollectedShard = new Color(0.2f, 0.2f, 0.2f, 1f);
			barrier.CollectedShard = new Color(0.6f, 0.1f, 0.1f, 1f);
			barrier.InPlaceShard = new Color(1f, 0.2f, 0.1f, 1f);
			barrier.TraceColour = new Color(1f, 0.8f, 0.2f, 1f);
			barrier.FailColour = Color.red;
			barrier.UncollectedSpec = barrier.CollectedSpec = barrier.InPlaceSpec = barrier.TraceSpec = barrier.FailSpec = Color.white;
			barrier.MissingShardMaterial = Resources.Load("DemonBarrier/MissingShard", typeof(Material)) as Material;
			barrier.CameraPos = Build.Object("CameraPos", barrier.transform).transform;
			barrier.CameraPos.localPosition = new Vector3(0f, 2f, 5f);

			// One symbol variant for each barrier gesture; only the one to trace stays active.
			barrier.BarrierTypeObjects = new GameObject[8];
			for (int s = 0; s < 8; s++)
			{
				GameObject variant = Build.Object("DSym" + (s + 1).ToString("00"), barrier.transform);
				barrier.BarrierTypeObjects[s] = variant;
				Renderer(Build.Object("GlowBack" + (s + 1).ToString("00"), variant.transform));
				for (int i = 0; i < barrier.StartingShardStates.Length; i++)
				{
					GameObject slot = Renderer(Build.Object("DSym" + (s + 1).ToString("00") + "Frag" + (i + 1).ToString("00"), variant.transform));
					slot.transform.localPosition = new Vector3(i - 1f, 2f, 0f);
					if (i > 0)
					{
						Build.Object("DSym" + (s + 1).ToString("00") + "SparkNull" + (i + 1).ToString("00"), variant.transform).transform.localPosition = new Vector3(i - 1.5f, 2f, 0f);
					}
				}
			}
			barrier.Barrier = Renderer(Build.Object("BarrierWall", barrier.transform));
			barrier.FadeObjects = new List<GameObject> { Renderer(Build.Object("Runes", barrier.transform)) };
			barrier.Glyphs = new DemonBarrierGlyph[2];
			for (int g = 0; g < barrier.Glyphs.Length; g++)
			{
				DemonBarrierGlyph glyph = Build.Child<DemonBarrierGlyph>("Glyph" + (g + 1), barrier.transform);
				glyph.GlyphObject = Renderer(Build.Object("Glyph", glyph.transform));
				glyph.GlyphHighlight = Renderer(Build.Object("Highlight", glyph.transform));
				barrier.Glyphs[g] = glyph;
			}
			barrier.FloatPositions = new Transform[barrier.StartingShardStates.Length];
			for (int i = 0; i < barrier.FloatPositions.Length; i++)
			{
				barrier.FloatPositions[i] = Build.Object("Float" + (i + 1), barrier.transform).transform;
				barrier.FloatPositions[i].localPosition = new Vector3(i - 1f, 1f, 2f);
			}
			barrier.ParticleSystem = Build.Object("Burst", barrier.transform);
			Build.Child<ParticleEmitter>("Sparks", barrier.ParticleSystem.transform);
			barrier.SparksEmitter = Build.Child<ParticleEmitter>("SlotSparks", barrier.transform);
			BoxCollider hit = Build.Child<BoxCollider>("HitArea", barrier.transform);
			hit.isTrigger = true;
			barrier.HitArea = hit;
			BoxCollider blocker = Build.Child<BoxCollider>("Blocker", barrier.transform);
			blocker.size = new Vector3(6f, 4f, 0.5f);
			barrier.Blocker = blocker;
			blocker.gameObject.layer = CollisionLayer;
			// The fenced ground beyond the barrier (where the yard's fight is): walls either side of
			// the barrier, along the ground's sides and across its far end; the barrier is the way in.
			Transform fence = Build.Object("Fence", scenery.transform).transform;
			Wall("FenceWest", fence, new Vector3(PathX - 5.5f, 0f, 25f), new Vector3(5f, 4f, 0.5f));
			Wall("FenceEast", fence, new Vector3(PathX + 5.5f, 0f, 25f), new Vector3(5f, 4f, 0.5f));
			Wall("FenceLeft", fence, new Vector3(PathX - 8f, 0f, 42.5f), new Vector3(0.5f, 4f, 35f));
			Wall("FenceRight", fence, new Vector3(PathX + 8f, 0f, 42.5f), new Vector3(0.5f, 4f, 35f));
			Wall("FenceFar", fence, new Vector3(PathX, 0f, 60f), new Vector3(16f, 4f, 0.5f));

			GameObject broken = Build.Object("PathOpen", scenery.transform);
			broken.SetActiveRecursively(false);
			BsTrigger end = Trigger("BarrierBroken", gameplay.transform.Find("Triggers"), new Vector3(PathX - 40f, 0f, 8f), Vector3.one);
			end.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { broken };
			barrier.EndTrigger = end;

			BsItemMapMarker marker = barrier.gameObject.AddComponent<BsItemMapMarker>();
			marker.MapIconPrefab = Resources.Load(ItemMarkerPrefab) as GameObject;
			marker.BarrierId = BarrierId;
		}

		// The gate cutscene: a stranger walks off under its own camera with two subtitle lines; at
		// its end CutsceneEnded fires and navigation takes over again.
		private static BsCutsceneController BuildCutscene(Transform controllers, GameObject scenery, BsNavigationController nav)
		{
			BsCutsceneController cutscene = Build.Child<BsCutsceneController>("GateCutscene", controllers);
			StateController(cutscene);
			cutscene.isCheckpoint = true;

			GameObject stranger = Build.Object("Stranger", scenery.transform);
			Animation anim = stranger.AddComponent<Animation>();
			AnimationClip walk = new AnimationClip();
			walk.name = "Stranger_WalkOff";
			walk.length = 6f;
			anim.AddClip(walk, walk.name);
			stranger.SetActiveRecursively(false);
			BsSceneStateController.StateControllerActor actor = new BsSceneStateController.StateControllerActor();
			actor.actor = stranger;
			actor.clip = walk;
			actor.persist = false;
			actor.timeActive = 0f;
			cutscene.actors = new BsSceneStateController.StateControllerActor[] { actor };
			cutscene.props = new BsSceneStateController.StateControllerActor[0];
			cutscene.effects = new BsSceneStateController.StateControllerActor[0];
			cutscene.lights = new BsCutsceneController.CutsceneLight[0];
			cutscene.focals = new BsCutsceneController.CutsceneFocal[0];
			cutscene.commands = new BsCutsceneController.CutsceneCommand[0];

			Camera cam = Build.Child<Camera>("CutsceneCam", scenery.transform);
			cam.transform.position = new Vector3(PathX - 4f, 2f, 8f);
			cam.gameObject.SetActiveRecursively(false);
			cutscene.cameras = new BsCutsceneController.CutsceneCamera[] { new BsCutsceneController.CutsceneCamera { camera = cam, time = 0f } };

			cutscene.subtitles = new BsCutsceneController.CutsceneSubtitle[]
			{
				new BsCutsceneController.CutsceneSubtitle { subtitle = "#CUT_GATE_01#", time = 0.5f, duration = 2f },
				new BsCutsceneController.CutsceneSubtitle { subtitle = "#CUT_GATE_02#", time = 3f, duration = 2f },
			};

			GameObject gone = Build.Object("StrangerGone", scenery.transform);
			gone.SetActiveRecursively(false);
			BsTrigger ended = Trigger("CutsceneEnded", controllers.parent.Find("Triggers"), new Vector3(PathX - 40f, 0f, 12f), Vector3.one);
			ended.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { gone };
			cutscene.endState = new BsSceneStateController.ControllerEndState { controller = nav, trigger = ended, time = 6f };
			return cutscene;
		}

		// ---------------------------------------------------------------- the interior

		// The saloon: navigation and a door back out to the yard.
		public static void BuildInterior()
		{
			GameObject gameplay = BuildSceneBase(InteriorSceneName, true);
			BsNavigationController nav = Navigation(gameplay);
			nav.activeAtStart = true;
			gameplay.GetComponent<BsSceneController>().sceneMapSettings.InteriorWorldCoord = new Vector3(PathX + 7f, 0f, 12f);

			BsChangeSceneController toYard = Build.Child<BsChangeSceneController>("ToTrainYard", nav.transform.parent);
			StateController(toYard);
			toYard.nextSceneName = SceneName;

			Transform parent = Build.Object("Interactables", gameplay.transform).transform;
			Bs3DButtonActivateController door = Button3D("SaloonExit", parent, new Vector3(PathX - 5f, 0f, 8f), new Vector3(PathX - 4f, 0f, 6.5f), new Vector3(PathX - 4f, 0f, 6f));
			door.controllerToActivate = toYard;
		}

		// ---------------------------------------------------------------- shared parts

		// A scene's common objects: the "Gameplay" root with the scene controller, the collision
		// manager, the player, the follow camera, the navigation controller (the default one) and
		// its HUD.
		private static GameObject BuildSceneBase(string name, bool interior)
		{
			Boot.AddPersistentPrefabFactory();
			GameObject gameplay = Build.Object("Gameplay");
			BsSceneController scene = gameplay.AddComponent<BsSceneController>();
			scene.isInterior = interior;
			scene.defaultPlayer = new BsSceneStateController.StateControllerActor();
			scene.sceneMapSettings = new BsSceneController.SceneMapSettings();
			scene.sceneMapSettings.MapName = name;
			SetPrivate(scene, "serializableSceneSettings", new BsSceneController.SerializableSceneSettings { lastCameraTriggers = new List<string>() });
			SetPrivate(scene, "skippedChapterPlayerStartInfo", new BsSceneController.SkippedChapterPlayerStartInfo[0]);

			Build.Child<CombatCollision>("CombatCollision", gameplay.transform).collisionLayer = 1 << CollisionLayer;
			Build.Object("EnemyPool");

			BuildPlayer(null).transform.position = new Vector3(PathX, 0f, 0f);
			Camera cam = BuildCamera(null);

			GameObject controllers = Build.Object("Controllers", gameplay.transform);
			BsNavigationController nav = Build.Child<BsNavigationController>("Navigation", controllers.transform);
			StateController(nav);
			nav.defaultCamera = cam;
			scene.defaultController = nav;
			ChapterUI.BuildNavHUD();
			return gameplay;
		}

		public static BsNavigationController Navigation(GameObject gameplay)
		{
			return gameplay.GetComponentInChildren<BsNavigationController>();
		}

		// The serialized parts every state controller has in a scene.
		public static void StateController(BsSceneStateController controller)
		{
			controller.player = new BsSceneStateController.StateControllerActor();
			controller.serializableStateSettings = new BsSceneStateController.SerializableStateSettings();
		}

		// The player: William with his collider, input handlers, animation and holstered weapon.
		public static PlayerController BuildPlayer(Transform parent)
		{
			return BuildPlayer<PlayerController>(parent);
		}

		// The same player with a PlayerController subclass (e.g. HordePlayerController).
		public static T BuildPlayer<T>(Transform parent = null) where T : PlayerController
		{
			GameObject go = Build.Object("William", parent);
			go.tag = "Player";
			CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
			capsule.radius = 0.4f;
			capsule.height = 1.8f;
			capsule.center = new Vector3(0f, 0.9f, 0f);
			go.AddComponent<TargetableObject>();
			Animation anim = go.AddComponent<Animation>();
			foreach (KeyValuePair<string, float> clip in PlayerClips)
			{
				AnimationClip c = new AnimationClip();
				c.name = clip.Key;
				c.length = clip.Value;
				anim.AddClip(c, clip.Key);
			}
			go.AddComponent<AnimationBlender>();
			OneHandCombatInputHandler oneHand = go.AddComponent<OneHandCombatInputHandler>();
			Build.Fill(oneHand, 0);
			TwoHandCombatInputHandler twoHand = go.AddComponent<TwoHandCombatInputHandler>();
			Build.Fill(twoHand, 0);
			T player = go.AddComponent<T>();
			Build.Fill(player, 0);
			player.runSpeed = 4f;
			player.walkSpeed = 2f;
			// The skeleton's named bones (effects and techniques emit from them), the pelvis the
			// stagger and blue star use, and the weapon slots.
			Presentation.AddBones(go);
			player.PelvisBone = BSUtil.FindChildTransform(go, "Skeleton_Nulls_Root:Pelvis");
			player.WeaponHolstedPos = Build.Object("WeaponHolster", go.transform).transform;
			player.WeaponUnholstedPos = Build.Object("WeaponHand", go.transform).transform;
			// The gunblade he starts with; the arsenal holds every weapon he may equip (prefabs it
			// instantiates when one is equipped).
			player.Weapon = BuildWeapon(BsEquipmentItems.Sixblade, go.transform);
			// Blade trail ramps by brute-force level (0 to 3), and the unrelenting assault one.
			player.BladeRampTextures = new Texture[4];
			for (int i = 0; i < player.BladeRampTextures.Length; i++)
			{
				player.BladeRampTextures[i] = Resources.Load("Weapons/BladeRamp" + i, typeof(Texture2D)) as Texture;
			}
			player.UnrelentingAssaultTexture = Resources.Load("Weapons/BladeRampUnrelenting", typeof(Texture2D)) as Texture;
			player.equipmentArsenal = Build.Child<EquipmentArsenal>("Arsenal", go.transform);
			player.equipmentArsenal.equipmentItems = new EquipmentItem[Weapons.Length];
			for (int i = 0; i < Weapons.Length; i++)
			{
				player.equipmentArsenal.equipmentItems[i] = (Resources.Load(WeaponPrefab + Weapons[i]) as GameObject).GetComponent<EquipmentItem>();
			}
			player.techniqueHandler = Build.Child<BsTechniqueHandler>("Techniques", go.transform);
			Build.Fill(player.techniqueHandler, 1);
			Tech.ConfigureTechniques(player);
			return player;
		}

		// The follow camera the navigation controller makes current: behind and above the player.
		public static Camera BuildCamera(Transform parent)
		{
			GameObject go = Build.Object("3rdPersonCamera", parent);
			go.tag = "MainCamera";
			Camera cam = go.AddComponent<Camera>();
			cam.fieldOfView = 45f;
			cam.nearClipPlane = 0.3f;
			cam.farClipPlane = 200f;
			go.AddComponent<AudioLowPassFilter>();
			CameraController controller = go.AddComponent<CameraController>();
			Build.Fill(controller, 0);
			// Fast enough to keep up with the player's run.
			controller.moveSpeedMax = 6f;
			controller.combatCameraFollowTarget.defaultFollowOffset = new Vector3(0f, 3f, -5f);
			controller.combatCameraFollowTarget.defaultLookOffset = new Vector3(0f, 1f, 5f);
			return cam;
		}

		// A trigger volume under parent at a world position (Gameplay's triggers are saved).
		public static BsTrigger Trigger(string name, Transform parent, Vector3 position, Vector3 size)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			box.center = new Vector3(0f, size.y * 0.5f, 0f);
			BsTrigger trigger = go.AddComponent<BsTrigger>();
			trigger.serializableItemSettings = new BsItemStateController.SerializableItemSettings { isActive = true };
			trigger.relatedItems = new GameObject[0];
			return trigger;
		}

		// A wall of static collision.
		public static GameObject Wall(string name, Transform parent, Vector3 position, Vector3 size)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			go.layer = CollisionLayer;
			go.AddComponent<BoxCollider>().size = size;
			return go;
		}

		// An object the player taps (its UIButton3D and collider) to walk up to it.
		private static T Interactive<T>(string name, Transform parent, Vector3 position) where T : InteractiveObject
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(1f, 2f, 1f);
			box.center = new Vector3(0f, 1f, 0f);
			T interactive = go.AddComponent<T>();
			interactive.buttonStates = new InteractiveObject.State[0];
			interactive.useMessage = "#PRESS_TO_USE#";
			return interactive;
		}

		// A switch or door: where the player runs to use it and where he comes out again.
		private static Bs3DButtonActivateController Button3D(string name, Transform parent, Vector3 position, Vector3 run, Vector3 exit)
		{
			Bs3DButtonActivateController button = Interactive<Bs3DButtonActivateController>(name, parent, position);
			button.serializableButtonSettings = new Bs3DButtonActivateController.SerializableButtonSettings();
			button.runPosition = Build.Object("RunPosition", button.transform).transform;
			button.runPosition.position = run;
			button.exitPosition = Build.Object("ExitPosition", button.transform).transform;
			button.exitPosition.position = exit;
			button.transformRoot = Renderer(Build.Object("Lever", button.transform)).transform;
			button.activeDistance = 2f;
			return button;
		}

		// A pickup: its state controller, rigidbody and a touch volume the player walks into.
		private static T Collectable<T>(string name, Transform parent, Vector3 position) where T : BsCollectableItemBase
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			go.AddComponent<BsItemStateController>().serializableItemSettings = new BsItemStateController.SerializableItemSettings { isActive = true };
			go.GetComponent<BsItemStateController>().relatedItems = new GameObject[0];
			Rigidbody body = go.AddComponent<Rigidbody>();
			body.isKinematic = true;
			SphereCollider touch = go.AddComponent<SphereCollider>();
			touch.isTrigger = true;
			touch.radius = 0.75f;
			Renderer(go);
			T item = go.AddComponent<T>();
			item.buttonStates = new InteractiveObject.State[0];
			item.useMessage = "#PRESS_TO_USE#";
			return item;
		}

		// A gunblade: blade trail, muzzle and its combat attributes.
		private static GameObject BuildWeapon(BsEquipmentItems type, Transform parent)
		{
			GameObject go = Renderer(Build.Object(type.ToString(), parent));
			// The trail emits only while a slash switches it on (CMABladeTrail).
			Build.Child<MeleeWeaponTrail>("BladeTrail", go.transform).Emit = false;
			Gunblade blade = go.AddComponent<Gunblade>();
			blade.EquipmentType = type;
			blade.bladeAttributes = new Gunblade.CombatAttributes();
			blade.MuzzlePoints = new Transform[] { Build.Object("Muzzle", go.transform).transform };
			return go;
		}

		// The sliding puzzle's tiles: Button_01..Button_08, each a tappable square.
		private static GameObject BuildTiles()
		{
			GameObject root = Build.Object("SlidingTiles");
			for (int i = 1; i <= 8; i++)
			{
				GameObject tile = Renderer(Build.Object(string.Format("Button_{0:00}", i), root.transform));
				BoxCollider box = tile.AddComponent<BoxCollider>();
				box.size = new Vector3(0.38f, 0.38f, 0.05f);
				tile.AddComponent<UIButton3D>();
			}
			return root;
		}

		// A map marker: a small button the map places and hides by layer.
		private static GameObject BuildMarker(string name)
		{
			GameObject go = Build.Object(name);
			go.AddComponent<UIButton>();
			return go;
		}

		public static GameObject Renderer(GameObject go)
		{
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		internal static void SetPrivate(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
