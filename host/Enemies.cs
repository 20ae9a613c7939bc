// The start's enemy and projectile prefabs, at the Resources paths EnemyPool loads them from
// (Prefabs/Enemies/<name>, Prefabs/Projectiles/<name>): each enemy holds its controller, its AI, a
// targetable capsule, an Animation with a placeholder clip for every clip its moves play, and the
// bones its moves attach effects to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Enemies
	{
		public const string EnemyPath = "Prefabs/Enemies/";
		public const string ProjectilePath = "Prefabs/Projectiles/";
		public const string FirePath = "Prefabs/Effects/MolotovFire";

		// The thrower's projectile.
		public const string Molotov = "Molotov";

		// Bones the AIs look up by name (particles, trails, death flashes, thrown projectiles),
		// where they sit on a man-sized body.
		private static readonly KeyValuePair<string, Vector3>[] Bones =
		{
			Bone("B_Pelvis", 0f, 1f, 0f), Bone("B_Spine01", 0f, 1.15f, 0f), Bone("B_Spine03", 0f, 1.4f, 0f),
			Bone("B_Spine_01", 0f, 1.15f, 0f), Bone("B_Spine_02", 0f, 1.3f, 0f), Bone("B_Head", 0f, 1.7f, 0f),
			Bone("B_LowerLeg_L", -0.15f, 0.4f, 0f), Bone("B_Wrist_L", -0.35f, 1.3f, 0.2f), Bone("B_Finger_C_03_R", 0.4f, 1.25f, 0.25f),
			Bone("BladeBase", 0.4f, 1.2f, 0.3f), Bone("Scythe", 0.5f, 1.3f, 0.4f), Bone("SwordBaseL", -0.4f, 1.2f, 0.3f),
			Bone("SwordBaseR", 0.4f, 1.2f, 0.3f), Bone("Sheriff_ Spine", 0f, 1.3f, 0f), Bone("Sheriff_ Head", 0f, 1.75f, 0f),
		};

		private static KeyValuePair<string, Vector3> Bone(string name, float x, float y, float z)
		{
			return new KeyValuePair<string, Vector3>(name, new Vector3(x, y, z));
		}

		// Clips every enemy plays outside its own moves: the stunned idle (ASDazed) and the arena
		// boss intro that the AIs register only in arena mode.
		private static readonly string[] CommonClips = { "stun", "HMIntro" };

		private class Kind
		{
			public string Name;
			public Type AI;
			public Type Controller = typeof(EnemyController);
			public float Health;
			public string ActorName;
			public bool Elite;
			public int Priority;
		}

		private static readonly Dictionary<string, List<string>> clipCache = new Dictionary<string, List<string>>();

		public static void Register()
		{
			Add(new Kind { Name = "Corrupted", AI = typeof(CorruptedAI), Health = 60f, ActorName = "Corrupted" });
			Add(new Kind { Name = "CorruptedElite", AI = typeof(CorruptedAI), Health = 90f, ActorName = "Corrupted Brute", Elite = true, Priority = 1 });
			Add(new Kind { Name = "CorruptedRanged", AI = typeof(RangedAI), Health = 40f, ActorName = "Corrupted Thrower" });
			Add(new Kind { Name = "Reaper", AI = typeof(BullyAI), Health = 150f, ActorName = "Reaper", Priority = 2 });
			Add(new Kind { Name = "Thrasher", AI = typeof(BullyAI), Health = 220f, ActorName = "Thrasher", Elite = true, Priority = 2 });
			Add(new Kind { Name = "Barman", AI = typeof(BarmanAI), Health = 300f, ActorName = "Barman", Priority = 3 });
			Add(new Kind { Name = "BurnedBarman", AI = typeof(BarmanAI), Health = 400f, ActorName = "Burned Barman", Elite = true, Priority = 3 });
			Add(new Kind { Name = "Sheriff", AI = typeof(SheriffAI), Controller = typeof(SheriffController), Health = 500f, ActorName = "Sheriff", Priority = 4 });
			Engine.RegisterPrefab(ProjectilePath + Molotov, BuildMolotov);
			Engine.RegisterPrefab(FirePath, BuildFire);
		}

		private static void Add(Kind kind)
		{
			Engine.RegisterPrefab(EnemyPath + kind.Name, () => BuildEnemy(kind));
		}

		// One enemy: the clips are those its AI registers, found by letting the AI build its moves
		// on a throwaway copy of the body (prefabs get no Awake of their own).
		private static GameObject BuildEnemy(Kind kind)
		{
			List<string> clips;
			if (!clipCache.TryGetValue(kind.Name, out clips))
			{
				GameObject probe = BuildBody(kind, null);
				EnemyAI probeAI = probe.GetComponent<EnemyAI>();
				probeAI.Awake();
				clips = ClipNames(probeAI.ctrl);
				UnityEngine.Object.DestroyImmediate(probe);
				clipCache[kind.Name] = clips;
			}
			return BuildBody(kind, clips);
		}

		private static GameObject BuildBody(Kind kind, List<string> clips)
		{
			GameObject go = Build.Object(kind.Name);
			CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
			capsule.radius = 0.5f;
			capsule.height = 1.8f;
			capsule.center = new Vector3(0f, 0.9f, 0f);
			go.AddComponent<TargetableObject>();
			Animation anim = go.AddComponent<Animation>();
			if (clips != null)
			{
				foreach (string clip in clips)
				{
					anim.AddClip(new AnimationClip { name = clip }, clip);
				}
			}
			go.AddComponent<AnimationBlender>();
			EnemyController ctrl = (EnemyController)go.AddComponent(kind.Controller);
			ctrl.alignment = ActorController.ActorAlignment.ENEMY;
			ctrl.isElite = kind.Elite;
			ctrl.AIPriority = kind.Priority;
			ctrl.headNode = "B_Head";
			ctrl.qteParameters = new ActorController.QTEParameters();
			ctrl.damageMoves = new List<string>();
			SetPrivate(ctrl, typeof(ActorController), "maxHealth", kind.Health);
			SetPrivate(ctrl, typeof(ActorController), "curHealth", kind.Health);
			SetPrivate(ctrl, typeof(ActorController), "actorName", kind.ActorName);
			Transform skeleton = Build.Object("Skeleton", go.transform).transform;
			foreach (KeyValuePair<string, Vector3> bone in Bones)
			{
				Build.Object(bone.Key, skeleton).transform.localPosition = bone.Value;
			}
			ctrl.PelvisBone = BSUtil.FindChildTransform(go, "B_Pelvis");
			GameObject body = Build.Object("Body", go.transform);
			SkinnedMeshRenderer mesh = body.AddComponent<SkinnedMeshRenderer>();
			// Its own material: the dissolve's slot 0, which a pooled enemy gets back when reused.
			mesh.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = kind.Name };
			// The dissolve the death moves start: the body burns away while smoke rises from the
			// pelvis.
			DeathEffectController death = go.AddComponent<DeathEffectController>();
			death.deathMaterialEffect = new DeathEffectController.DeathMaterialEffect
			{
				deathMaterials = new Material[] { new Material(Shader.Find("Syberio/DeathDissolve")) { name = kind.Name + "Dissolve" } },
				meshes = new Renderer[] { mesh },
				burnSpeed = 0.5f,
			};
			death.emissionPoints = new Transform[] { BSUtil.FindChildTransform(go, "B_Pelvis") };
			EnemyAI ai = (EnemyAI)go.AddComponent(kind.AI);
			ai.neutralTauntMoves = new string[0];
			RangedAI ranged = ai as RangedAI;
			if (ranged != null)
			{
				// A thrower holds its fire position instead of closing in to melee.
				ranged.projectilePrefabName = Molotov;
				ranged.lurkWhenAggressive = false;
				ranged.wanderWhenNeutral = false;
				// It keeps the player as its target from a firing spot across the gallery or arena.
				ranged.loseTargetRange = 20f;
			}
			SheriffAI sheriff = ai as SheriffAI;
			if (sheriff != null && clips != null)
			{
				// The allies the sheriff summons, one entry for every difficulty.
				EnemyController ally = ((GameObject)Resources.Load(EnemyPath + "Corrupted")).GetComponent<EnemyController>();
				sheriff.difficultySettings = new SheriffAI.DifficultySettings[(int)BsDifficulties.Count];
				for (int i = 0; i < sheriff.difficultySettings.Length; i++)
				{
					sheriff.difficultySettings[i] = new SheriffAI.DifficultySettings { Corrupted1Prefab = ally, Corrupted2Prefab = ally };
				}
			}
			return go;
		}

		// Every clip name the actor's registered moves play, plus its idle clip.
		public static List<string> ClipNames(ActorController ctrl)
		{
			List<string> names = new List<string>(CommonClips);
			if (!string.IsNullOrEmpty(ctrl.idleAnim) && !names.Contains(ctrl.idleAnim))
			{
				names.Add(ctrl.idleAnim);
			}
			FieldInfo timesField = typeof(CombatMove).GetField("actionTimes", BindingFlags.Instance | BindingFlags.NonPublic);
			FieldInfo animField = typeof(CMAAnim).GetField("anim", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (CombatMove move in ctrl.actions.moves.Values)
			{
				foreach (object time in (IEnumerable)timesField.GetValue(move))
				{
					CMAAnim cma = time.GetType().GetField("action").GetValue(time) as CMAAnim;
					if (cma != null)
					{
						string name = (string)animField.GetValue(cma);
						if (!string.IsNullOrEmpty(name) && !names.Contains(name))
						{
							names.Add(name);
						}
					}
				}
			}
			return names;
		}

		// The thrower's bottle: a pooled projectile that bursts into a fire on landing.
		private static GameObject BuildMolotov()
		{
			GameObject go = Build.Object(Molotov);
			// The projectile adds its own gravity each physics step.
			go.AddComponent<Rigidbody>().useGravity = false;
			SphereCollider sphere = go.AddComponent<SphereCollider>();
			sphere.radius = 0.15f;
			sphere.isTrigger = true;
			go.AddComponent<TargetableObject>();
			MolotovProjectile molotov = go.AddComponent<MolotovProjectile>();
			// Light enough a fall that the thrower's throws (speed: half the distance plus its
			// force) reach the player.
			molotov.MinGrav = 5f;
			molotov.MaxGrav = 5.5f;
			molotov.directHitDamage = 6f;
			molotov.damageLevel = 1;
			molotov.damageType = DamageType.LightRanged;
			molotov.hitEffect = "molotovExplode";
			molotov.hitSound = "molotovbreak";
			molotov.ShootOutOfAirSound = "molotovshot";
			molotov.FirePrefab = ((GameObject)Resources.Load(FirePath)).GetComponent<MolotovFire>();
			return go;
		}

		// The fire a molotov leaves: burns whoever stands in it for a few seconds.
		private static GameObject BuildFire()
		{
			GameObject go = Build.Object("MolotovFire");
			SphereCollider sphere = go.AddComponent<SphereCollider>();
			sphere.radius = 1f;
			sphere.isTrigger = true;
			MolotovFire fire = go.AddComponent<MolotovFire>();
			fire.DamagePerSecond = 4f;
			fire.MinLifeTime = 3f;
			fire.MaxLifeTime = 4f;
			fire.FallSpeed = 2f;
			fire.AttachedLight = Build.Child<Light>("Light", go.transform);
			fire.AttachedLight.intensity = 1f;
			return go;
		}

		private static void SetPrivate(object target, Type declaring, string field, object value)
		{
			declaring.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}
	}
}
