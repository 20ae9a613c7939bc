// The start's combat encounter in the first chapter scene (added through Chapter.Extras): a
// BsCombatController with its spawn points, waves, barriers, QTE node and triggers, the quick-time
// event controller with its camera rig, and the actor modifier manager the enemies draw elite
// modifiers from.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Combat
	{
		public const string EncounterName = "Combat01";
		public const string StartTriggerName = "Combat01Trigger";
		public const string WonTriggerName = "CombatWonTrigger";
		public const string WonNotice = "The yard is clear";

		// Where the encounter stands on the train yard's path, beyond the demon barrier.
		public static readonly Vector3 EncounterPosition = new Vector3(Chapter.PathX, 0f, 40f);

		// Clips of the QTE camera rig, one per finisher (CMAQTECameraAnim plays the finisher's
		// clip name on it).
		private static readonly string[] FinisherClips =
		{
			"QTEBarmanDeath", "QTEBarmanOnePunch", "QTEHM_01", "QTEHM_02", "QTEHM_04", "QTEReaperDeath", "QTEReaperStomp",
			"QTEEliteStab", "QTEHMElite_01", "QTEHMElite_02", "QTECorruptedDeath", "QTECorruptedUpperImpale",
			"QTECorruptedOnePunch", "QTECorruptedJumpStab", "QTECorruptedStabKick", "QTESheriffDeath",
		};

		public static void Register()
		{
			Chapter.Extras.Add(AddToScene);
			CombatUI.Register();
		}

		// BsGame's shared drop settings: the barrier and shard each unique combat drop stands for
		// (the five chapter-five shards of barrier 0, then one shard of each later barrier).
		public static void ConfigureGame(BsGame game)
		{
			SyberioIntRow[] rows = new SyberioIntRow[(int)InventoryItem.UniqueItemDrops.Count];
			for (int i = 0; i < rows.Length; i++)
			{
				int first = (int)InventoryItem.UniqueItemDrops.BarrierShard1;
				rows[i] = new SyberioIntRow();
				rows[i].row = i < first ? new int[] { 0, i } : new int[] { i - first + 1, 0 };
			}
			game.ItemDropSettings.ShardsBarrierAndId = rows;
		}

		// The chapter's combat parts: shared managers, then the encounter.
		public static void AddToScene(GameObject gameplay)
		{
			Build.Child<BsActorModifierManager>("ActorModifierManager", gameplay.transform);
			AddQTEController(gameplay.transform);
			AddEncounter(gameplay);
		}

		// The quick-time event controller and its camera rig: CameraAnimations/QTECamera holds the
		// animated object whose "CameraTarget" child the camera follows through a finisher.
		public static QuickTimeEventController AddQTEController(Transform parent)
		{
			QuickTimeEventController qte = Build.Child<QuickTimeEventController>("QuickTimeEventController", parent);
			qte.defaultHealthThresholdPercentage = 25f;
			qte.cameraAnimations = Build.Object("CameraAnimations", qte.transform);
			GameObject rig = Build.Object("QTECamera", qte.cameraAnimations.transform);
			AnimatableObject animated = Build.Child<AnimatableObject>("CameraRig", rig.transform);
			Animation anim = animated.gameObject.AddComponent<Animation>();
			foreach (string clip in FinisherClips)
			{
				anim.AddClip(new AnimationClip { name = clip }, clip);
			}
			animated.animators = new Animation[] { anim };
			Build.Object("CameraTarget", animated.transform);
			return qte;
		}

		// The encounter: two corrupted on activation, then a wave of a corrupted and a reaper once
		// both are down; barriers close the area while it runs; winning gives gold, a shard of the
		// next barrier (the yard holds its own barrier's), a checkpoint, the won notice and hands
		// back to navigation.
		public static BsCombatController AddEncounter(GameObject gameplay)
		{
			Transform controllers = gameplay.transform.Find("Controllers") ?? gameplay.transform;
			BsCombatController combat = Build.Child<BsCombatController>(EncounterName, controllers);
			Chapter.StateController(combat);
			combat.transform.position = EncounterPosition;
			combat.enemies = new List<BsSceneStateController.StateControllerActor>();
			combat.effects = new BsSceneStateController.StateControllerActor[0];
			combat.qteNodes = new QuickTimeEventController.QTENodeSettings[0];
			combat.checkpointAfterSuccess = true;
			combat.difficultySettings = new BsCombatController.DifficultySettings[(int)BsDifficulties.Count];
			for (int i = 0; i < combat.difficultySettings.Length; i++)
			{
				combat.difficultySettings[i] = new BsCombatController.DifficultySettings
				{
					namesOfEnemiesToSpawn = new string[] { "Corrupted", "Corrupted" },
					waves = new BsCombatController.Wave[]
					{
						new BsCombatController.Wave { numberOfEnemiesLeftToStart = 0, enemyNames = new string[] { "Corrupted", "Reaper" }, delay = 0.5f },
					},
					aiDelay = 0.5f,
				};
			}
			combat.itemDropSettings = new BsCombatController.ItemDropSettings { UniquePrefabToDrop = InventoryItem.UniqueItemDrops.BarrierShard2 };

			combat.spawnPointsOnActivate = new Transform[]
			{
				Point("SpawnPoint1", combat.transform, new Vector3(-2f, 0f, 4f)),
				Point("SpawnPoint2", combat.transform, new Vector3(2f, 0f, 4f)),
			};
			combat.waveSpawnPoints = new Transform[]
			{
				Point("WaveSpawnPoint1", combat.transform, new Vector3(-4f, 0f, 6f)),
				Point("WaveSpawnPoint2", combat.transform, new Vector3(4f, 0f, 6f)),
			};
			combat.qteNode = Point("QTENode", combat.transform, Vector3.zero).gameObject;

			Barrier("BarrierSouth", combat.transform, new Vector3(0f, 0f, -8f));
			Barrier("BarrierNorth", combat.transform, new Vector3(0f, 0f, 10f));

			// Stepping into the yard shows the enemies and starts the fight. The trigger stands beside
			// the controller, not under it: an inactive controller's children are inactive too. It spans
			// the fenced ground between its side fences (x PathX - 7.75..PathX + 7.75), no further.
			BsTrigger start = Trigger(StartTriggerName, gameplay.transform, EncounterPosition + new Vector3(0f, 0f, -3f), new Vector3(15.5f, 4f, 4f));
			start.triggerOnce = true;
			start.gameObject.AddComponent<BsVisibleAndActiveCombatTrigger>().CombatController = combat;

			BsTrigger won = Trigger(WonTriggerName, gameplay.transform, new Vector3(0f, -50f, 0f), Vector3.one);
			won.triggerOnce = true;
			won.gameObject.AddComponent<BsShowNotificationTriggerBehaviour>().Notification = WonNotice;
			combat.wonState = new BsSceneStateController.ControllerEndState { trigger = won, controller = Chapter.Navigation(gameplay) };
			Build.Fill(combat, 0);
			return combat;
		}

		private static Transform Point(string name, Transform parent, Vector3 local)
		{
			Transform t = Build.Object(name, parent).transform;
			t.localPosition = local;
			return t;
		}

		// A wall that rises while the fight runs: collider, glowing mesh and a light.
		private static CombatBarrier Barrier(string name, Transform parent, Vector3 local)
		{
			GameObject go = Chapter.Wall(name, parent, parent.TransformPoint(local), new Vector3(20f, 4f, 0.5f));
			go.AddComponent<MeshRenderer>();
			Build.Child<Light>("Glow", go.transform).intensity = 2f;
			CombatBarrier barrier = go.AddComponent<CombatBarrier>();
			barrier.AnimationSpeed = 2f;
			return barrier;
		}

		private static BsTrigger Trigger(string name, Transform parent, Vector3 position, Vector3 size)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.position = position;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			BsTrigger trigger = go.AddComponent<BsTrigger>();
			trigger.serializableItemSettings = new BsItemStateController.SerializableItemSettings { isActive = true };
			Build.Fill(trigger, 0);
			return trigger;
		}
	}
}
