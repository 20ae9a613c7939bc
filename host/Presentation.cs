// The start's presentation parts of the first chapter (added through Chapter.Extras): the effect
// bank with its particle, trail and custom sets; the atmosphere and the storm (rain, lightning, wet
// ground) with a trigger that brings the storm in; shader warm-up, lightmap sets and the scene's
// event object (fog, burn groups, lightmap swaps); character shadows (realtime creator and blob
// shadows); distance fades; a BRDF-lit object; burn-away signs. And the intro video scene.
//
// For other areas of the start: Presentation.BuildEffectBank(parent) builds an effect bank with
// every set the game names (for other scenes that hold one).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Presentation
	{
		// Particle sets the game emits by name (its own calls, the combat moves, damage effects).
		public static readonly string[] ParticleSets =
		{
			"blockedHit", "bloodSprayShotLow", "bloodSpraySlashLow", "bloodSprayWilliam", "bulletDust", "bladeGlint",
			"corruptTrailSmoke", "diveIndicator", "walkIndicator", "staggerDust", "pickupSpawn", "pickupIdle", "pickupCollect",
			"impactCharged1", "jumpSmoke", "landSmoke", "spinSmoke", "muzzleFlash", "muzzleFlashStatic", "muzzleFlashCharged1",
			"muzzleFlashCharged2", "muzzleFlashCharged3", "flameCharge0", "flameCharge1", "flameCharge2", "flameCharge3",
			"flameChargeLevelPop1", "flameChargeLevelPop2", "flameChargeLevelPop3", "flamingPulse", "hollowPointCast", "runningDust",
			"hollowPointActive", "regeneration", "Rend", "Health", "staticFistIdle", "staticFistCharge", "staticFistBlock",
			"staticFistBlockHit", "staticFistHaymakerHit", "staticFistHaymakerNonChargedHit", "fireBladeHit", "hollowPointHit",
			"incendiaryHit", "ForcefieldHit", "feathersExplode", "molotovExplode", "deathSmoke_0", "deathSmoke_1",
			"deathSmoke_2", "deathSmokeGreen",
		};

		// The particle sets that run until stopped (the game starts and stops them); the others are
		// one-shot bursts.
		public static readonly string[] LoopingParticleSets =
		{
			"corruptTrailSmoke", "walkIndicator", "staggerDust", "pickupIdle", "flameCharge0", "flameCharge1", "flameCharge2",
			"flameCharge3", "hollowPointActive", "regeneration", "Rend", "Health", "staticFistCharge", "staticFistBlock",
			"deathSmoke_0", "deathSmoke_1", "deathSmoke_2", "deathSmokeGreen",
		};

		// Custom effects (SpecialEffect: a mesh that fades, a light and a particle system).
		public static readonly string[] CustomSets =
		{
			"itemPotion", "itemPotionHigh", "itemSpirit", "itemSpiritHigh", "itemMolasses", "itemMolassesHigh", "itemRabbitsFoot",
			"itemRabbitsFootHigh", "itemSnakeOil", "itemSnakeOilHigh", "itemDice", "itemDiceHigh", "Spirit", "secondWind",
			"flamingBlade", "chargedBarrier", "incendiaryRoundsActive", "staticRounds", "unrelentingAssaultActive",
			"UnrelentingAssaultActivate", "staticGroundPound1", "staticGroundPound2", "shockFlashLarge", "shockFlashSmall",
			"shockFlashTiny", "fireFlashLarge", "fireFlashSmall", "deathFlash", "reaperScytheTauntSparks", "stunStars", "stunStarsGreen",
			"chargedBarrierLightning",
		};

		// The effect the developers' effect tester plays.
		public const string TestedEffect = "shockFlashLarge";

		// Trail sets (aligned trail renderers).
		public static readonly string[] TrailSets = { "bladeTrail", "dashTrail" };

		public const string StormTriggerName = "StormRises";
		public const string IntroScene = "IntroVideo";
		public const string IntroVideoFile = "intro.m4v";

		public static void Register()
		{
			Chapter.Extras.Add(AddToChapter);
			Engine.RegisterScene(IntroScene, BuildIntroScene);
		}

		// The persistent prefab's player stats as the editor saved them: the storm-effects option
		// defaults to StormController.AllowStormEffects, which is true in the editor (the device
		// still decides whether the storm runs: StormController.Start checks it again).
		public static void SetPrefabDefaults(BSPlayerStats stats)
		{
			BSPlayerStats.SerializableData data = new BSPlayerStats.SerializableData();
			data.useStormEffects = true;
			Chapter.SetPrivate(stats, "serializableStats", data);
		}

		// ---------------------------------------------------------------- the chapter

		// The player's bones the effects and cameras attach to.
		public static readonly string[] PlayerBones =
		{
			"Skeleton_Nulls_Root:Root", "Skeleton_Nulls_Root:Pelvis", "Skeleton_Nulls_Root:L_Hand_Rotate", "Skeleton_Nulls_Root:R_Hand_Rotate",
			"Skeleton_Nulls_Root:R_Foot_bone", "Skeleton_Nulls_Root:L_Shoulder_bone",
		};

		public static void AddToChapter(GameObject gameplay)
		{
			PlayerController player = UnityEngine.Object.FindObjectOfType(typeof(PlayerController)) as PlayerController;
			if (player != null)
			{
				AddBones(player.gameObject);
			}
			GameObject root = Build.Object("Presentation");
			BuildEffectBank(root.transform);
			BuildShaderWarmup(root.transform);
			AtmosphereController atmosphere = Build.Child<AtmosphereController>("Atmosphere", root.transform);
			atmosphere.ShadowMuting = 0.25f;
			BuildStorm(root.transform);
			BuildStormTrigger(gameplay.transform);
			BuildSceneEvents(root.transform);
			BuildShadows(root.transform);
			BuildDistanceFades(root.transform);
			BuildBRDF(root.transform);
			// A developer's notification bar test left in the level (its buttons are pressed only
			// through GUI.HostButtonPresses).
			Build.Object("NotificationBarTest", root.transform).AddComponent<NotificationBarTest>();
		}

		// Gives the player the bones its prefab has (where they are missing), at their heights.
		public static void AddBones(GameObject player)
		{
			Transform skeleton = BSUtil.FindChildTransform(player, "Skeleton_Nulls_Root");
			if (skeleton == null)
			{
				skeleton = Build.Object("Skeleton_Nulls_Root", player.transform).transform;
			}
			Vector3[] places = { Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(-0.3f, 1.1f, 0.2f), new Vector3(0.3f, 1.1f, 0.2f), new Vector3(0.15f, 0.05f, 0f), new Vector3(-0.2f, 1.5f, 0f) };
			for (int i = 0; i < PlayerBones.Length; i++)
			{
				if (BSUtil.FindChildTransform(player, PlayerBones[i]) == null)
				{
					Build.Object(PlayerBones[i], skeleton).transform.localPosition = places[i];
				}
			}
		}

		public static EffectBank BuildEffectBank(Transform parent)
		{
			EffectBank bank = Build.Child<EffectBank>("EffectBank", parent);
			Transform t = bank.transform;
			List<EffectSetParticles> particles = new List<EffectSetParticles>();
			foreach (string name in ParticleSets)
			{
				GameObject holder = Build.Object(name, t);
				ParticleSystem system = Build.Child<ParticleSystem>("System", holder.transform);
				system.duration = 0.5f;
				system.loop = Array.IndexOf(LoopingParticleSets, name) >= 0;
				system.startLifetime = 0.4f;
				ParticleEmitter emitter = Build.Child<ParticleEmitter>("Emitter", holder.transform);
				emitter.minEmission = 5f;
				emitter.maxEmission = 10f;
				particles.Add(new EffectSetParticles
				{
					EffectSetName = name,
					Emitters = new ParticleEmitter[] { emitter },
					Systems = new ParticleSystem[] { system },
					Warmup = true,
				});
			}
			bank.ParticleSets = particles.ToArray();

			List<EffectSetTrail> trails = new List<EffectSetTrail>();
			foreach (string name in TrailSets)
			{
				AlignedTrailRenderer trail = Build.Child<AlignedTrailRenderer>(name, t);
				trail.emit = false;
				trail.material = EffectMaterial(name, "Particles/Additive");
				trail.colors = new Color[] { Color.white, new Color(1f, 1f, 1f, 0f) };
				trail.sizes = new float[] { 0.2f, 0.05f };
				trails.Add(new EffectSetTrail { EffectSetName = name, TrailRenderers = new AlignedTrailRenderer[] { trail } });
			}
			bank.TrailSets = trails.ToArray();

			List<EffectSetCustom> customs = new List<EffectSetCustom>();
			foreach (string name in CustomSets)
			{
				customs.Add(new EffectSetCustom { EffectSetName = name, CustomEffects = new CustomEffect[] { BuildSpecialEffect(name, t) }, Warmup = true });
			}
			// A developer's effect tester left on one effect (E plays it on the player).
			t.Find(TestedEffect).gameObject.AddComponent<EffectTester>();
			bank.CustomSets = customs.ToArray();
			return bank;
		}

		// A special effect: a mesh that fades in and out, a light that follows its alpha and a
		// particle burst.
		public static SpecialEffect BuildSpecialEffect(string name, Transform parent)
		{
			GameObject go = Build.Object(name, parent);
			GameObject mesh = Build.Object("Flash", go.transform);
			mesh.AddComponent<MeshFilter>();
			Material mat = EffectMaterial(name, "Syberio/Effects/AlphaScroll");
			mat.SetFloat("_Alpha", 0f);
			mat.SetVector("_Scroll", Vector4.zero);
			mesh.AddComponent<MeshRenderer>().sharedMaterial = mat;
			Light light = Build.Child<Light>("Glow", go.transform);
			light.intensity = 0f;
			ParticleSystem sparks = Build.Child<ParticleSystem>("Sparks", go.transform);
			sparks.duration = 0.5f;
			sparks.loop = false;
			sparks.startLifetime = 0.4f;
			SpecialEffect effect = go.AddComponent<SpecialEffect>();
			effect.Effects = new SpecialEffect.EffectMesh[]
			{
				new SpecialEffect.EffectMesh { objectTransform = mesh.transform, FadeInSpeed = 8f, FadeOutSpeed = 4f, EndDelay = 0.2f, UVScroll = new Vector2(0.5f, 0f) },
			};
			effect.Lights = new SpecialEffect.EffectLight[]
			{
				new SpecialEffect.EffectLight { objectTransform = light.transform, FadeInSpeed = 8f, FadeOutSpeed = 4f, EndDelay = 0.2f, MaxAlpha = 2f },
			};
			effect.ParticleSystems = new ParticleSystem[] { sparks };
			effect.AnimationsToPlay = new SpecialEffect.EffectAnimation[0];
			effect.AutoEndParticles = true;
			return effect;
		}

		private static Material EffectMaterial(string name, string shader)
		{
			Material m = new Material(Shader.Find(shader));
			m.name = name;
			return m;
		}

		// Shader warm-up: the global group (every effect shader) and the scene's group (the storm
		// ground and the BRDF shader), with keyword permutations.
		private static ShaderWarmupManager BuildShaderWarmup(Transform parent)
		{
			ShaderWarmupManager warmup = Build.Child<ShaderWarmupManager>("ShaderWarmup", parent);
			warmup.debugLogging = true;
			warmup.globalWarmupGroups = new ShaderWarmupManager.ShaderWarmupGroup[]
			{
				new ShaderWarmupManager.ShaderWarmupGroup
				{
					shaderList = new Shader[] { Shader.Find("Particles/Additive"), Shader.Find("Syberio/Effects/AlphaScroll") },
					multiCompileList = new ShaderWarmupManager.MultiCompileList[0],
				},
			};
			warmup.localWarmupGroups = new ShaderWarmupManager.ShaderWarmupGroup[]
			{
				new ShaderWarmupManager.ShaderWarmupGroup
				{
					shaderList = new Shader[] { Shader.Find("Syberio/Ground"), Shader.Find("Syberio/BRDF") },
					multiCompileList = new ShaderWarmupManager.MultiCompileList[]
					{
						new ShaderWarmupManager.MultiCompileList { keywordsOn = new string[] { "FULL_FILLRATE" }, keywordsOff = new string[] { "SAVE_FILLRATE" }, keywordsCycled = new string[] { "SHADOWS_0", "SHADOWS_1", "SHADOWS_2" } },
					},
				},
			};
			return warmup;
		}

		// ---------------------------------------------------------------- storm

		public static StormController BuildStorm(Transform parent)
		{
			StormController storm = Build.Child<StormController>("Storm", parent);
			Transform t = storm.transform;
			GameObject rain = Build.Object("Rain", t);
			storm.RainValues.particles = rain.transform;
			storm.RainValues.cameraFollow.rainHeight = 12f;
			storm.RainValues.drops.emitters = new ParticleEmitter[] { RainEmitter("Drops", rain.transform, 200f) };
			storm.RainValues.splashes.emitters = new ParticleEmitter[] { RainEmitter("Splashes", rain.transform, 80f) };
			storm.RainValues.splashes.minIntensity = 0.3f;
			storm.RainValues.mist.emitters = new ParticleEmitter[] { RainEmitter("Mist", rain.transform, 20f) };
			storm.RainValues.mist.minIntensity = 0.6f;
			storm.RainValues.rainAmbient.soundSet = "rain";
			storm.RainValues.rainAmbient.minStormIntensity = 0.1f;
			storm.RainValues.windAmbient.soundSet = "ambientwind";
			storm.RainValues.windAmbient.minStormIntensity = 0.5f;
			storm.LightningValues.LightningSoundSet = "thunder";
			storm.LightningValues.MinDuration = 0.1f;
			storm.LightningValues.MaxDuration = 0.3f;
			storm.LightningValues.MinFrequencyHeavy = 0.5f;
			storm.LightningValues.MaxFrequencyHeavy = 1f;
			storm.LightningValues.MinFrequencyLight = 2f;
			storm.LightningValues.MaxFrequencyLight = 4f;

			// The wet ground: the yard floor swaps to its wet shader as the storm grows.
			GameObject ground = Build.Object("YardGround", t);
			ground.AddComponent<MeshFilter>();
			Material groundMat = new Material(Shader.Find("Syberio/Ground"));
			groundMat.name = "YardGround";
			ground.AddComponent<MeshRenderer>().sharedMaterial = groundMat;
			storm.WetGroundValues.reflectiveObjects = new Transform[] { ground.transform };
			storm.WetGroundValues.shaderSwapTable = new WetGroundSwap.ShaderSwap[]
			{
				new WetGroundSwap.ShaderSwap { baseShaderName = "Syberio/Ground", replacementShaderName = "Syberio/GroundWet" },
			};
			Shader wet = Shader.Find("Syberio/GroundWet");
			Material template = new Material(wet);
			template.name = "WetTemplate";
			template.SetFloat("_NormalDistortion", 0.4f);
			template.SetFloat("_ReflectionStrength", 0.8f);
			template.SetVector("_DirectionUv", new Vector4(1f, 0f, 0f, 0f));
			template.SetTexture("_Normal", new Texture2D(64, 64) { name = "WetNormal" });
			storm.WetGroundValues.templateMaterial = template;
			// The wet shader has the properties the swap copies (a swapped material keeps its own).
			groundMat.SetFloat("_NormalDistortion", 0f);
			groundMat.SetFloat("_ReflectionStrength", 0f);
			storm.WetGroundValues.minStormIntensity = 0.3f;
			storm.WetGroundValues.minDistortionScale = 0.2f;
			storm.WetGroundValues.minStrengthScale = 0.2f;
			return storm;
		}

		private static ParticleEmitter RainEmitter(string name, Transform parent, float emission)
		{
			ParticleEmitter e = Build.Child<ParticleEmitter>(name, parent);
			e.minEmission = emission;
			e.maxEmission = emission;
			e.emit = false;
			return e;
		}

		// Walking into it brings the storm in (full intensity, darker light, wet ground).
		private static BsTrigger BuildStormTrigger(Transform gameplay)
		{
			Transform triggers = gameplay.Find("Triggers") ?? gameplay;
			BsTrigger trigger = Chapter.Trigger(StormTriggerName, triggers, new Vector3(-30f, 0f, 0f), new Vector3(4f, 3f, 4f));
			BsSetStormValuesTriggerBehaviour storm = trigger.gameObject.AddComponent<BsSetStormValuesTriggerBehaviour>();
			storm.Intensity = 1f;
			storm.LerpSpeed = 0.5f;
			storm.LightingColor = new Color(0.5f, 0.55f, 0.7f, 1f);
			storm.SkyColor = new Color(0.3f, 0.3f, 0.4f, 1f);
			storm.FogColor = new Color(0.2f, 0.2f, 0.25f, 1f);
			storm.FogEnd = 60f;
			storm.WetGroundDistortion = 1f;
			storm.WetGroundStrength = 1f;
			return trigger;
		}

		// ---------------------------------------------------------------- scene events, lightmaps, burn-away

		private static void BuildSceneEvents(Transform parent)
		{
			// The scene's own lightmaps (a scene file carries them), and two sets to swap in.
			LightmapSettings.lightmaps = new LightmapData[]
			{
				new LightmapData { lightmapFar = Lightmap("Lightmap-Yard-0") },
				new LightmapData { lightmapFar = Lightmap("Lightmap-Yard-1") },
			};
			LightmapDataController lightmaps = Build.Child<LightmapDataController>("Lightmaps", parent);
			lightmaps.lightmapSet = new LightmapDataArray[]
			{
				new LightmapDataArray { texture = new Texture2D[] { Lightmap("Lightmap-Dusk-0"), Lightmap("Lightmap-Dusk-1") }, lightProbeFile = "" },
				new LightmapDataArray { texture = new Texture2D[] { Lightmap("Lightmap-Fire-0") }, lightProbeFile = "" },
			};

			// The burning wanted posters: a group of objects that burn away together.
			GameObject posters = Build.Object("WantedPosters", parent);
			posters.transform.position = new Vector3(-30f, 0f, 10f);
			GameObject[] burn = new GameObject[2];
			for (int i = 0; i < burn.Length; i++)
			{
				burn[i] = Build.Object("Poster" + i, posters.transform);
				burn[i].AddComponent<MeshFilter>();
				Material m = new Material(Shader.Find("Diffuse"));
				m.name = "Poster";
				burn[i].AddComponent<MeshRenderer>().sharedMaterial = m;
			}
			BurnAwayGroupController group = posters.AddComponent<BurnAwayGroupController>();
			group.burnAwayGroups = new BurnAwayGroup[]
			{
				new BurnAwayGroup
				{
					burnObjects = burn,
					burnActiveMaterial = EffectMaterial("PosterBurning", "Syberio/BurnAway"),
					burnFinishedMaterial = EffectMaterial("PosterBurnt", "Syberio/BurnAwayDone"),
					burnSpeed = 0.5f,
				},
			};

			BsCustomSceneEvents events = Build.Child<BsCustomSceneEvents>("SceneEvents", parent);
			events.lightmapController = lightmaps;
			events.burnGroups = new BsCustomSceneEvents.BurnGroup[] { new BsCustomSceneEvents.BurnGroup { gameObjects = burn } };
			events.fogSettings = new BsCustomSceneEvents.CustomFogSetting[]
			{
				new BsCustomSceneEvents.CustomFogSetting { color = new Color(0.6f, 0.3f, 0.1f, 1f), near = 2f, far = 30f },
			};
			events.slowMoConfigs = new Vector4[0];
			events.dynamicReflectiveObjects = new GameObject[0];
			events.gunblades = new Transform[0];
			events.holsters = new Transform[0];
			events.hands = new Transform[0];
		}

		private static Texture2D Lightmap(string name)
		{
			Texture2D t = new Texture2D(128, 128);
			t.name = name;
			return t;
		}

		// ---------------------------------------------------------------- shadows, fades, BRDF

		private static void BuildShadows(Transform parent)
		{
			PlayerController player = UnityEngine.Object.FindObjectOfType(typeof(PlayerController)) as PlayerController;

			// Realtime character shadows: a creator with its shadow camera, the ground as receiver.
			GameObject shadowCam = Build.Object("CharacterShadowCam", parent);
			Camera cam = shadowCam.AddComponent<Camera>();
			cam.orthographic = true;
			cam.enabled = true;
			CharacterShadowsBlur blur = shadowCam.AddComponent<CharacterShadowsBlur>();
			blur.m_Material = EffectMaterial("ShadowBlur", "Hidden/ShadowBlur");
			GameObject creatorObject = Build.Object("CharacterShadows", parent);
			GameObject receiver = Build.Object("ShadowReceiver", creatorObject.transform);
			receiver.AddComponent<MeshFilter>();
			receiver.AddComponent<MeshRenderer>().sharedMaterial = EffectMaterial("YardFloor", "Syberio/ShadowReceiver");
			CharacterShadowCreator creator = creatorObject.AddComponent<CharacterShadowCreator>();
			creator.shadowCamera = cam;
			creator.shadowShader = Shader.Find("Hidden/CharacterShadow");
			creator.casters = new Transform[0];
			creator.receivers = new Transform[] { receiver.transform };
			creator.layerForShadowCasters = 11;

			if (player != null)
			{
				// The player's shadow meshes are handed to the creator; the blob shadow covers
				// devices without realtime shadows.
				GameObject shadowMesh = Build.Object("ShadowMesh", player.transform);
				shadowMesh.AddComponent<MeshFilter>();
				shadowMesh.AddComponent<MeshRenderer>();
				ShadowCasterAdder adder = player.gameObject.AddComponent<ShadowCasterAdder>();
				adder.Meshes = new Transform[] { shadowMesh.transform };
				adder.AutoAdd = true;

				GameObject blobMesh = Build.Object("BlobShadow", parent);
				blobMesh.AddComponent<MeshFilter>();
				blobMesh.AddComponent<MeshRenderer>().sharedMaterial = EffectMaterial("BlobShadow", "Transparent/Diffuse");
				blobMesh.SetActive(false);
				GameObject blobHolder = Build.Object("BlobShadows", player.transform);
				BsBlobShadowController blob = blobHolder.AddComponent<BsBlobShadowController>();
				blob.doRaycast = false;
				blob.casters = new SyberioBlobShadowController.BlobShadowCaster[]
				{
					new SyberioBlobShadowController.BlobShadowCaster { origin = player.transform, mesh = blobMesh, opacity = 0.8f, offset = 0.02f },
				};
			}
		}

		private static void BuildDistanceFades(Transform parent)
		{
			Camera main = null;
			foreach (Camera c in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
			{
				if (c.gameObject.tag == "MainCamera")
				{
					main = c;
				}
			}
			if (main != null && main.GetComponent<DistanceFadeManager>() == null)
			{
				main.gameObject.AddComponent<DistanceFadeManager>();
			}

			// The water tower far down the line fades in as the camera comes near it.
			GameObject tower = Build.Object("WaterTower", parent);
			tower.transform.position = new Vector3(0f, 0f, 45f);
			tower.AddComponent<MeshFilter>();
			Material towerMat = new Material(Shader.Find("Diffuse"));
			towerMat.name = "WaterTower";
			tower.AddComponent<MeshRenderer>().sharedMaterial = towerMat;
			DistanceFadeInOut fade = tower.AddComponent<DistanceFadeInOut>();
			fade.farFade = true;
			fade.farStartFadeIn = 50f;
			fade.farEndFadeIn = 40f;
			fade.processDelay = 0;
			fade.fadeShaders = new Shader[] { Shader.Find("Transparent/Diffuse") };

			// The station lamps: the adder gives far fades to their lights and sparks.
			GameObject lamps = Build.Object("StationLamps", parent);
			lamps.transform.position = new Vector3(5f, 0f, 60f);
			Light lamp = Build.Child<Light>("Lamp", lamps.transform);
			lamp.intensity = 1.5f;
			Build.Child<ParticleEmitter>("Moths", lamps.transform);
			DistanceFadeAdder adder = lamps.AddComponent<DistanceFadeAdder>();
			adder.farStartFadeIn = 50f;
			adder.farEndFadeIn = 40f;
		}

		private static void BuildBRDF(Transform parent)
		{
			GameObject light = Build.Object("BRDF_Light_Point", parent);
			light.transform.position = new Vector3(2f, 4f, 3f);
			GameObject statue = Build.Object("BellStatue", parent);
			statue.transform.position = new Vector3(3f, 0f, 4f);
			statue.AddComponent<MeshFilter>();
			Material m = new Material(Shader.Find("Syberio/BRDF Bumped"));
			m.name = "BellBronze";
			statue.AddComponent<MeshRenderer>().sharedMaterial = m;
			statue.AddComponent<BRDFController>();
		}

		// ---------------------------------------------------------------- the intro video

		// The first scene of a full build (`--scene IntroVideo`, opened by the boot's scene loader):
		// the persistent prefab (quality settings are set before any graphical scene) and the intro
		// video, which goes on to the main menu.
		public static void BuildIntroScene()
		{
			Boot.AddPersistentPrefabFactory();
			BsIntroVideo intro = Build.Child<BsIntroVideo>("IntroVideo", null);
			BsIntroVideo.VideoInfo video = new BsIntroVideo.VideoInfo { filename = IntroVideoFile, skipable = true };
			intro.androidVideos = new BsIntroVideo.VideoInfo[] { video };
			intro.tegraVideos = new BsIntroVideo.VideoInfo[] { video };
			intro.desktopVideos = new BsIntroVideo.VideoInfo[] { video };
			intro.iOSVideos = new BsIntroVideo.VideoInfo[] { video };
			intro.nextScene = "MainMenu";
			Camera cam = Build.Child<Camera>("VideoCamera", null);
			cam.gameObject.tag = "MainCamera";
			intro.desktopVideoPlane = Hud.Quad("VideoPlane", cam.transform).GetComponent<Renderer>();
		}
	}
}
