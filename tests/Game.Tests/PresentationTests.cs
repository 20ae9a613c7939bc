// Presentation (jobs J35-J42): cameras, effects, atmosphere, audio, quality, HUD, intro video and
// developer tools, run from the start as the host joins them; checked through the values the game's
// code leaves on the engine stand-in.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The device the machine reports, changed for one run (the quality settings read it at boot).
	internal sealed class Device : IDisposable
	{
		private readonly string gpu = SystemInfo.graphicsDeviceName;
		private readonly int cores = SystemInfo.processorCount;
		private readonly string model = SystemInfo.deviceModel;
		private readonly int width = Screen.width;
		private readonly int height = Screen.height;

		public Device(string gpuName, int processorCount, string deviceModel = null, int screenWidth = 1280, int screenHeight = 800)
		{
			Screen.width = screenWidth;
			Screen.height = screenHeight;
			SystemInfo.graphicsDeviceName = gpuName;
			SystemInfo.processorCount = processorCount;
			if (deviceModel != null)
			{
				SystemInfo.deviceModel = deviceModel;
			}
		}

		// The start's --device Tegra3.
		public static Device Tegra3()
		{
			Device device = new Device(SystemInfo.graphicsDeviceName, SystemInfo.processorCount);
			Devices.Use("Tegra3");
			return device;
		}

		public void Dispose()
		{
			SystemInfo.graphicsDeviceName = gpu;
			SystemInfo.processorCount = cores;
			SystemInfo.deviceModel = model;
			Screen.width = width;
			Screen.height = height;
		}
	}

	public class PresentationTests
	{
		private static GameRun StartChapter()
		{
			GameRun run = new GameRun();
			run.Wait(2f);
			BsGame.Instance.StartGame(true, BsDifficulties.Easy, BsChapters.EP1_CP1);
			run.Wait(3f);
			return run;
		}

		[Fact]
		public void J40_HudFollowsThePlayersHealthSpiritShardsAndMovement()
		{
			using (GameRun run = StartChapter())
			{
				BsHUD hud = BsHUD.Instance;
				BsHUDPlayer player = hud.playerHUD;
				Assert.Equal(BsHUD.HUDState.Nav, hud.currentState);
				Assert.True(player.isVisibile);
				Assert.True(hud.pauseBtn.isPauseVisible);
				Assert.True(player.playerHealth.gameObject.activeInHierarchy);

				// Walking hides the HUD but the dodge control; standing still brings it back.
				run.Run("hold 512 600 2");
				Assert.Equal(BsHUD.HUDState.DodgeOnly, hud.currentState);
				Assert.False(hud.pauseBtn.isPauseVisible);
				Assert.False(player.cardButton.gameObject.activeSelf);
				run.Wait(2f);
				Assert.Equal(BsHUD.HUDState.Nav, hud.currentState);
				Assert.True(player.cardButton.gameObject.activeSelf);
				Assert.True(hud.pauseBtn.isPauseVisible);

				// Damage to the stats: the bar's front drops at once, the trailing bar follows later;
				// under 60 the low-health pulse beats.
				BSPlayerStats.Instance.Health = 45f;
				run.Wait(0.1f);
				float max = PlayerController.Instance.MaxHealth;
				Assert.InRange(PlayerController.Instance.CurHealth, 45f, 50f);
				Assert.Equal(PlayerController.Instance.CurHealth / max, player.playerHealth.healthSlider.sliderFront.Value, 3);
				Assert.True(player.playerHealth.healthSlider.sliderRear.Value > 0.9f);
				run.Wait(3f);
				Assert.Equal(player.playerHealth.healthSlider.sliderFront.Value, player.playerHealth.healthSlider.sliderRear.Value, 2);
				Assert.True(player.playerHealth.lowHealthPulse.activeSelf);

				BSPlayerStats.Instance.Spirit = PlayerController.Instance.MaxSpirit * 0.5f;
				run.Wait(0.1f);
				Assert.Equal(0.5f, player.playerSpirit.spiritSlider.sliderFront.Value, 3);

				// A shard shows the shard counter.
				Assert.False(player.shards.gameObject.activeSelf);
				BSPlayerStats.Instance.SetShardCollected(0, 0);
				run.Wait(0.1f);
				Assert.True(player.shards.gameObject.activeSelf);
				Assert.Equal("1", player.shards.CountText.Text);


				// Walking with low health keeps the player's bars up.
				run.Run("hold 512 600 2");
				Assert.Equal(BsHUD.HUDState.PlayerOnly, hud.currentState);
				Assert.True(player.playerHealth.gameObject.activeSelf);
				Assert.False(hud.pauseBtn.isPauseVisible);
			}
		}

		[Fact]
		public void J40_HudButtonsOpenTheTraysAndThePauseMenu()
		{
			using (GameRun run = StartChapter())
			{
				BsHUD hud = BsHUD.Instance;
				// The item button opens the item tray and closes it again.
				Assert.True(UIManager.HostTap(hud.playerHUD.itemButton.itemButton));
				run.Wait(0.5f);
				Assert.True(BsInventory.Instance.IsVisible);
				Assert.Equal(BsInventory.State.Items, BsInventory.Instance.CurrentState);
				Assert.True(UIManager.HostTap(hud.playerHUD.itemButton.itemButton));
				run.Wait(0.5f);
				Assert.False(BsInventory.Instance.IsVisible);

				// Out of combat the technique card is off: a tap does nothing.
				Assert.False(hud.playerHUD.cardButton.cardButton.controlIsEnabled);
				UIManager.HostTap(hud.playerHUD.cardButton.cardButton);
				run.Wait(0.5f);
				Assert.False(BsInventory.Instance.IsVisible);

				// The pause button opens the pause menu, and the HUD goes to its pause state.
				Assert.True(UIManager.HostTap(hud.pauseBtn.button));
				run.Wait(1f);
				Assert.IsType<BsPauseMenu>(BsGUIManager.Instance.CurrentGUI);
				Assert.Equal(BsHUD.HUDState.PauseWindow, hud.currentState);
				Assert.False(hud.playerHUD.isVisibile);
			}
		}

		// The pooled sources of the sound bank that are playing now.
		private static System.Collections.Generic.List<SyberioAudioSource> PlayingSounds()
		{
			var list = new System.Collections.Generic.List<SyberioAudioSource>();
			GameObject holder = GameObject.Find("Sounds");
			foreach (SyberioAudioSource s in holder.GetComponentsInChildren<SyberioAudioSource>())
			{
				if (s.AudioSource.isPlaying)
				{
					list.Add(s);
				}
			}
			return list;
		}

		[Fact]
		public void J38_SoundsAndMusicPlayByNameAtTheCategoryVolumes()
		{
			using (GameRun run = StartChapter())
			{
				SyberioAudioManager audio = SyberioAudioManager.Instance;
				Assert.False(SoundBank.Play("noSuchSound"));
				Vector3 at = new Vector3(3f, 0f, 4f);
				Assert.True(SoundBank.Play("getItem", at));
				SyberioAudioSource sound = PlayingSounds().Find(s => s.AudioSource.clip.name.StartsWith("getItem"));
				Assert.NotNull(sound);
				Assert.Equal(at, sound.transform.position);
				Assert.InRange(sound.AudioSource.volume, 0.94f, 1f);

				// The effects volume scales the playing sound; the music volume does not.
				audio.EffectVolume = 0.5f;
				Assert.InRange(sound.AudioSource.volume, 0.47f, 0.5f);
				audio.MusicVolume = 0.4f;
				Assert.InRange(sound.AudioSource.volume, 0.47f, 0.5f);
				run.Wait(1f);
				Assert.False(sound.AudioSource.isPlaying);

				// Music fades in to its volume (0.4 of the music category), pauses, resumes and fades out.
				MusicBank music = MusicBank.Instance;
				music.StopAll(0.01f);
				run.Wait(0.2f);
				AudioSource track = music["townmusic"].Source.AudioSource;
				Assert.True(music.Play("townmusic"));
				run.Wait(0.5f);
				Assert.True(track.isPlaying);
				Assert.InRange(track.volume, 0.1f, 0.3f);
				run.Wait(1f);
				Assert.Equal(0.4f, track.volume, 3);
				// The damping (as under a dialog) scales every category.
				audio.DampMultiplier = 0.5f;
				Assert.Equal(0.2f, track.volume, 3);
				audio.DampMultiplier = 1f;
				Assert.True(music.Pause("townmusic"));
				Assert.False(track.isPlaying);
				Assert.True(music.Resume("townmusic"));
				Assert.True(track.isPlaying);
				Assert.True(music.Stop("townmusic"));
				run.Wait(0.5f);
				Assert.True(track.isPlaying);
				Assert.InRange(track.volume, 0.1f, 0.3f);
				run.Wait(1f);
				Assert.False(track.isPlaying);
				// Played again, it comes back to the same level.
				Assert.True(music.Play("townmusic"));
				run.Wait(1.5f);
				Assert.Equal(0.4f, track.volume, 3);
				Assert.False(music.Play("noSuchTrack"));
			}
		}

		[Fact]
		public void J38_TheAmbientPlayerPlaysItsSetsAroundTheListener()
		{
			using (GameRun run = StartChapter())
			{
				SyberioAmbientAudioPlayer ambient = UnityEngine.Object.FindObjectOfType(typeof(SyberioAmbientAudioPlayer)) as SyberioAmbientAudioPlayer;
				AudioListener listener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
				SyberioAudioSource played = null;
				for (int i = 0; i < 40 && played == null; i++)
				{
					run.Wait(0.5f);
					played = PlayingSounds().Find(s => s.AudioSource.clip.name.StartsWith("ambient"));
				}
				Assert.NotNull(played);
				float distance = Vector3.Distance(played.transform.position, listener.transform.position);
				Assert.InRange(distance, ambient.MinSoundDistance - 0.01f, ambient.MaxSoundDistance + 0.01f);
			}
		}

		[Fact]
		public void J37_TheStormRisesWithRainLightningAndWetGround()
		{
			using (Device.Tegra3())
			using (GameRun run = StartChapter())
			{
				StormController storm = StormController.Instance;
				AtmosphereController atmosphere = AtmosphereController.Instance;
				ParticleEmitter drops = storm.RainValues.drops.emitters[0];
				Renderer ground = GameObject.Find("YardGround").GetComponent<Renderer>();
				Assert.True(storm.enabled);
				Assert.Equal(0f, storm.Intensity);
				Assert.False(storm.RainValues.particles.gameObject.activeSelf);
				Assert.Equal("Syberio/Ground", ground.sharedMaterial.shader.name);
				// Before the storm this device draws realtime character shadows.
				CharacterShadowCreator shadows = UnityEngine.Object.FindObjectOfType(typeof(CharacterShadowCreator)) as CharacterShadowCreator;
				Transform blob = GameObject.Find("BlobShadows").transform;
				Assert.Equal(CharacterShadowMode.Realtime, PlatformQualitySettings.AllowedCharacterShadowMode);
				Assert.True(shadows.enabled);
				Assert.NotNull(shadows.shadowCamera.targetTexture);
				Assert.Same(shadows.shadowCamera.targetTexture, Shader.GlobalTexture("_ShadowTex"));
				RenderTexture shadowTexture = shadows.shadowCamera.targetTexture;
				Assert.False(blob.GetChild(0).gameObject.activeSelf);
				Assert.Equal((int)PlatformQualitySettings.ShaderLOD.High, Shader.globalMaximumLOD);
				Assert.DoesNotContain(PlayingSounds(), s => s.AudioSource.clip.name.StartsWith("rain"));

				// The storm trigger sets the targets; the intensity climbs at the trigger's rate.
				PlayerController.Instance.transform.position = GameObject.Find(Presentation.StormTriggerName).transform.position;
				run.Wait(1f);
				Assert.InRange(storm.Intensity, 0.3f, 0.7f);
				Assert.True(storm.RainValues.particles.gameObject.activeSelf);
				Assert.True(drops.emit);
				Assert.Equal(drops.minEmission * storm.Intensity, drops.maxEmission, 2);
				Assert.Equal("Syberio/GroundWet", ground.sharedMaterial.shader.name);

				float brightest = 0f;
				for (int i = 0; i < 60; i++)
				{
					run.Wait(0.1f);
					brightest = Mathf.Max(brightest, atmosphere.ColorScale);
				}
				Assert.Equal(1f, storm.Intensity);
				Assert.Equal(drops.minEmission, drops.maxEmission, 2);
				Assert.Equal(0.4f, ground.sharedMaterial.GetFloat("_NormalDistortion"), 3);
				Assert.Equal(1f, Shader.GlobalFloat("_AtmosphericLevel"), 3);
				// Lightning flashes brighten the scene and thunder is heard; rain and wind play on.
				Assert.True(brightest > 1.5f);
				var sounds = PlayingSounds();
				Assert.Contains(sounds, s => s.AudioSource.clip.name.StartsWith("rain") && s.AudioSource.loop);
				Assert.Contains(sounds, s => s.AudioSource.clip.name.StartsWith("ambientwind"));
				Assert.True(SoundBank.HasSound(storm.LightningValues.LightningSoundSet));
				// A heavy storm on this device falls back to blob shadows and low shaders.
				Assert.Equal(CharacterShadowMode.Blob, PlatformQualitySettings.AllowedCharacterShadowMode);
				Assert.False(shadows.enabled);
				Assert.False(shadows.shadowCamera.gameObject.activeSelf);
				Assert.True(blob.GetChild(0).gameObject.activeSelf);
				Assert.Equal((int)PlatformQualitySettings.ShaderLOD.Low, Shader.globalMaximumLOD);

				// Leaving the chapter frees the shadows' render texture.
				BsGame.Instance.LoadLevel("MainMenu", true);
				run.Wait(3f);
				Assert.True(shadowTexture == null, "shadow texture not released");
			}
		}

		[Fact]
		public void J37_OnThisMachineTheStormStaysOffShadowsAreBlobsAndFarThingsFade()
		{
			using (GameRun run = StartChapter())
			{
				StormController storm = StormController.Instance;
				Assert.False(storm.enabled);
				PlayerController.Instance.transform.position = GameObject.Find(Presentation.StormTriggerName).transform.position;
				run.Wait(2f);
				Assert.False(storm.RainValues.particles.gameObject.activeSelf);
				Assert.Equal(0f, Shader.GlobalFloat("_AtmosphericLevel"));
				// Blob shadows: the blob sits under the player at the caster's opacity.
				Assert.Equal(CharacterShadowMode.Blob, PlatformQualitySettings.AllowedCharacterShadowMode);
				CharacterShadowCreator shadows = UnityEngine.Object.FindObjectOfType(typeof(CharacterShadowCreator)) as CharacterShadowCreator;
				Assert.False(shadows.enabled);
				GameObject blob = GameObject.Find("BlobShadows").transform.GetChild(0).gameObject;
				Assert.True(blob.activeSelf);
				Vector3 feet = PlayerController.Instance.transform.position;
				Assert.Equal(feet.x, blob.transform.position.x, 3);
				Assert.Equal(feet.z, blob.transform.position.z, 3);
				Assert.Equal(0.8f, blob.GetComponent<Renderer>().material.GetColor("_Color").a, 3);

				// The BRDF material is lit from the BRDF light.
				Material bronze = GameObject.Find("BellStatue").GetComponent<Renderer>().material;
				Assert.Equal(new Vector4(2f, 4f, 3f, 1f), bronze.GetVector("_FakeLightPosition"));

				// The far water tower is faded out near its far distance and fully shown up close;
				// the lamps far off are dimmed out.
				DistanceFadeInOut tower = GameObject.Find("WaterTower").GetComponent<DistanceFadeInOut>();
				Assert.InRange(tower.visibility, 0.01f, 0.5f);
				Assert.Equal(tower.visibility, tower.GetComponent<Renderer>().material.GetColor("_Color").a, 3);
				Assert.Equal(0f, GameObject.Find("Lamp").GetComponent<Light>().intensity);
				PlayerController.Instance.transform.position = new Vector3(-5f, 0f, 20f);
				run.Wait(2f);
				Assert.Equal(1f, tower.visibility);
				Assert.Equal(1f, tower.GetComponent<Renderer>().material.GetColor("_Color").a, 3);
			}
		}

		// The quality settings for the device the machine reports (the stand-in's "Null Device"
		// with this machine's cores), and for a Tegra 3 tablet.
		[Theory]
		[InlineData(null, 0, "Unknown", CharacterShadowMode.Blob, 100, 564, false)]
		[InlineData("NVIDIA Tegra 3", 4, "Tegra3", CharacterShadowMode.Realtime, 300, 640, true)]
		public void J39_QualitySettingsFollowTheDevice(string gpu, int cores, string gpuType, CharacterShadowMode shadows, int shaderLod, int height, bool tegra)
		{
			using (new Device(gpu ?? SystemInfo.graphicsDeviceName, gpu == null ? SystemInfo.processorCount : cores))
			using (GameRun run = new GameRun())
			{
				run.Wait(0.5f);
				PlatformQualitySettings quality = PlatformQualitySettings.Instance;
				Assert.Equal(gpuType, quality.GPU.ToString());
				Assert.Equal(tegra, quality.IsTegra);
				Assert.Equal(shadows, PlatformQualitySettings.AllowedCharacterShadowMode);
				Assert.Equal(shaderLod, Shader.globalMaximumLOD);
				Assert.Equal(height, Screen.height);
				Assert.Equal(1280 * height / 800, Screen.width);
				Assert.Equal(tegra, PlatformQualitySettings.AllowDOF);
				Assert.False(PlatformQualitySettings.AllowScreenFX);
				Assert.Equal(!tegra, Graphics.enableDynamicBatching);
				Assert.True(Shader.IsGlobalKeywordEnabled("SAVE_FILLRATE"));
				Assert.False(Shader.IsGlobalKeywordEnabled("FULL_FILLRATE"));
				Assert.Equal(tegra ? 0 : 1, QualitySettings.maximumLODLevel);
				Assert.Equal(AnisotropicFiltering.Disable, QualitySettings.anisotropicFiltering);
			}
		}

		[Fact]
		public void J39_TheChapterWarmsItsShadersAndSwapsLightmapSets()
		{
			using (GameRun run = StartChapter())
			{
				Assert.Contains("ShaderWarmupManager: 2 Global Shaders with 2 permutations warmed up", run.Output);
				Assert.Contains("ShaderWarmupManager: 2 Local Shaders with 6 permutations warmed up", run.Output);

				// An animation event swaps the fire lightmaps in; the scene's own come back after a
				// timed swap runs out.
				Assert.Equal("Lightmap-Yard-0", LightmapSettings.lightmaps[0].lightmapFar.name);
				GameObject events = GameObject.Find("SceneEvents");
				events.SendMessage("SetLightmapSet", 1);
				Assert.Single(LightmapSettings.lightmaps);
				Assert.Equal("Lightmap-Fire-0", LightmapSettings.lightmaps[0].lightmapFar.name);
				events.SendMessage("SetLightmapSet", -1);
				Assert.Equal(2, LightmapSettings.lightmaps.Length);
				LightmapDataController lightmaps = GameObject.Find("Lightmaps").GetComponent<LightmapDataController>();
				lightmaps.SetLightmapSet(0, 1f);
				Assert.Equal("Lightmap-Dusk-1", LightmapSettings.lightmaps[1].lightmapFar.name);
				run.Wait(1.2f);
				Assert.Equal("Lightmap-Yard-1", LightmapSettings.lightmaps[1].lightmapFar.name);
			}
		}

		[Fact]
		public void J41_TheIntroVideoIsCopiedPlayedAndFollowedByTheGame()
		{
			int before = Handheld.MovieRequests.Count;
			using (GameRun run = new GameRun(Presentation.IntroScene))
			{
				Assert.True(Engine.RunUntil(() => Application.loadedLevelName == Presentation.IntroScene, 1f, Program.FrameTime));
				run.Wait(0.1f);
				string copy = Path.Combine(run.DataDir, Presentation.IntroVideoFile);
				Assert.True(File.Exists(copy));
				Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "Video", Presentation.IntroVideoFile)), File.ReadAllBytes(copy));
				Assert.Equal(before + 1, Handheld.MovieRequests.Count);
				MovieRequest movie = Handheld.LastMovieRequest;
				Assert.Equal("file:///" + copy, movie.Path);
				Assert.Equal(FullScreenMovieControlMode.CancelOnInput, movie.ControlMode);
				Assert.Equal(FullScreenMovieScalingMode.AspectFit, movie.ScalingMode);
				// Once the movie is over the game goes on to the main menu.
				run.Wait(2f);
				Assert.Equal("MainMenu", Application.loadedLevelName);
				Assert.Equal(before + 1, Handheld.MovieRequests.Count);
				Assert.True(BsMainMenu.InstanceExists);
			}
		}

		[Fact]
		public void J36_TheEffectBankPlaysCustomParticleAndTrailSetsByName()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				EffectBank bank = EffectBank.Instance;

				// A remedy used on the hurt player plays its custom effect on him: the flash mesh and
				// the light fade in to full, scroll, hold and fade out; the sparks burst once.
				BSPlayerStats.Instance.Health = 50f;
				SpecialEffect potion = (SpecialEffect)bank.GetCustomEffect("itemPotion").CustomEffects[0];
				GameObject flash = potion.Effects[0].objectTransform.gameObject;
				Material flashMat = flash.GetComponent<Renderer>().sharedMaterial;
				Light glow = potion.Lights[0].objectTransform.GetComponent<Light>();
				Assert.False(flash.activeSelf);
				Assert.True(InventoryItem.UseItem(InventoryItem.InventoryItemType.SmallRemedy, player));
				Assert.Same(player.transform, potion.transform.parent);
				float brightest = 0f, opaque = 0f;
				for (int i = 0; i < 5; i++)
				{
					run.Wait(0.05f);
					brightest = Mathf.Max(brightest, glow.intensity);
					opaque = Mathf.Max(opaque, flashMat.GetFloat("_Alpha"));
				}
				Assert.Equal(2f, brightest);
				Assert.Equal(1f, opaque);
				Assert.True(flash.activeSelf);
				Assert.True(flashMat.GetVector("_Scroll").x > 0f);
				Assert.True(potion.ParticleSystems[0].isPlaying);
				run.Wait(1f);
				Assert.Equal(0f, glow.intensity);
				Assert.Equal(0f, flashMat.GetFloat("_Alpha"));
				Assert.False(flash.activeSelf);
				Assert.False(potion.ParticleSystems[0].isPlaying);

				// Picking up a collectable bursts its particle set where it lay.
				GameObject remedy = GameObject.Find("Remedy");
				Vector3 at = remedy.transform.position;
				ParticleSystem burst = bank.GetParticleEffect("pickupCollect").Systems[0];
				player.transform.position = at;
				run.Wait(0.1f);
				Assert.True(burst.gameObject.activeSelf);
				Assert.True(burst.isPlaying);
				Assert.Equal(at, burst.transform.position);
				run.Wait(1f);
				Assert.False(burst.isPlaying);

				// A trail follows what it is attached to for its time.
				AlignedTrailRenderer trail = bank.GetTrailEffect("bladeTrail").TrailRenderers[0];
				Assert.True(bank.EmitTrails("bladeTrail", player.transform, Vector3.up, 0.5f));
				Assert.True(bank.TrailIsEmitting("bladeTrail"));
				Assert.Same(player.transform, trail.transform.parent);
				Assert.Equal(player.transform.position + Vector3.up, trail.transform.position);
				run.Wait(0.7f);
				Assert.False(bank.TrailIsEmitting("bladeTrail"));

				// Unknown names play nothing.
				Assert.False(bank.EmitParticles("noSuchEffect", Vector3.zero, Quaternion.identity));
				Assert.False(bank.EmitCustom("noSuchEffect", Vector3.zero, Quaternion.identity));
				Assert.Contains("EffectBank: request to play missing particle effect: noSuchEffect", run.Output);
			}
		}

		[Fact]
		public void J36_ButtonsFlashAndShardsTurnToStone()
		{
			using (GameRun run = StartChapter())
			{
				// A HUD button press flashes its highlight, which fades out over the press time.
				Material highlight = BsHUD.Instance.playerHUD.itemButton.itemButton.GetComponent<Renderer>().sharedMaterial;
				Assert.Equal(0f, highlight.GetFloat("_FadeOpacity"));
				Assert.True(UIManager.HostTap(BsHUD.Instance.playerHUD.itemButton.itemButton));
				run.Wait(0.05f);
				Assert.Equal(1f, highlight.GetFloat("_FadeOpacity"));
				run.Wait(0.1f);
				Assert.InRange(highlight.GetFloat("_FadeOpacity"), 0.1f, 0.9f);
				run.Wait(0.3f);
				Assert.Equal(0f, highlight.GetFloat("_FadeOpacity"));

				// Shards assembling into a spirit stone: three shards, the stone, then all gone.
				ShardToStoneEffect stone = ShardToStoneEffect.Instance;
				Assert.False(stone.gameObject.activeSelf);
				NotificationBar.Instance.DisplayAssembly();
				run.Wait(0.5f);
				Assert.True(stone.Showing);
				Assert.Equal(3, stone.shards.Count);
				Assert.All(stone.shards, s => Assert.False(s.GetComponent<PackedSprite>().IsHidden()));
				Assert.False(stone.stone.IsHidden());
				run.Wait(0.5f);
				Assert.True(stone.burstParticles.isPlaying);
				Assert.True(stone.sparkleParticles.isPlaying);
				run.Wait(2.5f);
				Assert.False(stone.Showing);
				Assert.False(stone.gameObject.activeSelf);
			}
		}

		[Fact]
		public void J36_PostersBurnAwayOnACapableDeviceAndTheStoreCopiesEffects()
		{
			using (Device.Tegra3())
			using (GameRun run = StartChapter())
			{
				// An animation event of the scene starts the burn group.
				Renderer poster = GameObject.Find("Poster0").GetComponent<Renderer>();
				BurnAwayController burn = poster.GetComponent<BurnAwayController>();
				Assert.True(burn.enabled);
				GameObject.Find("SceneEvents").SendMessage("StartBurnGroup", 0);
				run.Wait(1f);
				Assert.StartsWith("PosterBurning", poster.sharedMaterial.name);
				Assert.InRange(burn.BurnProgress, 0.4f, 0.6f);
				Assert.Equal(burn.BurnProgress - 0.5f, poster.sharedMaterial.GetFloat("_BurnFactor"), 3);
				run.Wait(1.5f);
				Assert.Equal("PosterBurnt", poster.sharedMaterial.name);
				Assert.Equal(1f, burn.BurnProgress);

				// The store's own bank copies an effect from the scene's bank on first use, onto the
				// store's layer.
				Assert.True(UIManager.HostTap(BsHUD.Instance.pauseBtn.button));
				run.Wait(1f);
				StoreWilliam will = (StoreWilliam)Array.Find(Resources.FindObjectsOfTypeAll(typeof(StoreWilliam)), o => true);
				StoreEffectBank store = will.storeBank;
				Assert.False(store.HasCustomEffect("Spirit"));
				will.AttachCustomEffect("Spirit", will.transform, Vector3.zero, Quaternion.identity);
				Assert.True(store.HasCustomEffect("Spirit"));
				SpecialEffect copy = (SpecialEffect)store.GetCustomEffect("Spirit").CustomEffects[0];
				SpecialEffect original = (SpecialEffect)EffectBank.Instance.GetCustomEffect("Spirit").CustomEffects[0];
				Assert.NotSame(original, copy);
				Assert.Equal(store.StoreEffectLayer, copy.Lights[0].objectTransform.gameObject.layer);
				run.Wait(0.2f);
				Assert.True(copy.Lights[0].objectTransform.GetComponent<Light>().intensity > 0f);
				Assert.Equal(0f, original.Lights[0].objectTransform.GetComponent<Light>().intensity);
			}
		}

		// Two fingers dragged together from a to b over the given frames.
		private static void TwoFingerDrag(Vector2 a, Vector2 b, int frames)
		{
			Vector2 gap = new Vector2(120f, 0f);
			Input.HostSetTouches(new Touch(0, a, TouchPhase.Began), new Touch(1, a + gap, TouchPhase.Began));
			Engine.Frame(Program.FrameTime);
			Vector2 last = a;
			for (int i = 1; i <= frames; i++)
			{
				Vector2 p = Vector2.Lerp(a, b, (float)i / frames);
				Input.HostSetTouches(new Touch(0, p, TouchPhase.Moved) { deltaPosition = p - last }, new Touch(1, p + gap, TouchPhase.Moved) { deltaPosition = p - last });
				last = p;
				Engine.Frame(Program.FrameTime);
			}
			Input.HostSetTouches(new Touch(0, b, TouchPhase.Ended), new Touch(1, b + gap, TouchPhase.Ended));
			Engine.Frame(Program.FrameTime);
			Input.HostSetTouches();
		}

		[Fact]
		public void J35_TheFollowCameraLooksAroundWithTwoFingersAndSettlesBack()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				Camera cam = BsSceneController.Instance.CurrentCamera;
				CameraController follow = cam.GetComponent<CameraController>();
				Assert.Equal(CameraController.CameraStateLabel.FollowTarget, follow.CurrentCameraState);
				Vector3 start = cam.transform.eulerAngles;
				Vector3 feet = player.transform.position;

				// Two fingers dragged up the screen: the player looks around, the camera pitches; he stays.
				// (On the left of the screen, clear of the HUD and of the yard's interactive objects.)
				Vector2 gap = new Vector2(Screen.width * -0.1f, 0f);
				Vector2 a = new Vector2(Screen.width * 0.42f, Screen.height * 0.3f), b = new Vector2(Screen.width * 0.12f, Screen.height * 0.38f);
				Input.HostSetTouches(new Touch(0, a, TouchPhase.Began), new Touch(1, a + gap, TouchPhase.Began));
				Engine.Frame(Program.FrameTime);
				bool looked = false;
				Vector2 last = a;
				for (int i = 1; i <= 15; i++)
				{
					Vector2 p = Vector2.Lerp(a, b, i / 15f);
					Input.HostSetTouches(new Touch(0, p, TouchPhase.Moved) { deltaPosition = p - last }, new Touch(1, p + gap, TouchPhase.Moved) { deltaPosition = p - last });
					last = p;
					Engine.Frame(Program.FrameTime);
					looked |= player.lookingAround;
				}
				Input.HostSetTouches(new Touch(0, b, TouchPhase.Ended), new Touch(1, b + gap, TouchPhase.Ended));
				Engine.Frame(Program.FrameTime);
				Input.HostSetTouches();
				Vector3 turned = cam.transform.eulerAngles;
				Assert.True(looked);
				Assert.True(Mathf.Abs(Mathf.DeltaAngle(start.x, turned.x)) > 20f);
				Assert.Equal(feet, player.transform.position);

				// Let go, it eases back towards the follow view.
				run.Wait(3f);
				Assert.False(player.lookingAround);
				Vector3 settled = cam.transform.eulerAngles;
				Assert.True(Mathf.Abs(Mathf.DeltaAngle(start.x, settled.x)) < Mathf.Abs(Mathf.DeltaAngle(start.x, turned.x)) / 2f);
			}
		}

		[Fact]
		public void J35_TheCameraTakesTheInteractAndSteadyAimViews()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				Camera cam = BsSceneController.Instance.CurrentCamera;
				CameraController camera = cam.GetComponent<CameraController>();

				// The barrier, its missing shards brought, takes the camera to its view (held while
				// the symbol is traced).
				DemonBarrierController barrier = UnityEngine.Object.FindObjectOfType(typeof(DemonBarrierController)) as DemonBarrierController;
				BSPlayerStats.Instance.SetShardCollected(barrier.BarrierIdentifier, 0);
				BSPlayerStats.Instance.SetShardCollected(barrier.BarrierIdentifier, 1);
				barrier.Interact();
				Assert.Equal(CameraController.CameraStateLabel.Interaction, camera.CurrentCameraState);
				Assert.False(player.InputEnabled);
				Assert.True(Vector3.Distance(cam.transform.position, barrier.CameraPos.position) > 10f);
				Assert.True(Engine.RunUntil(() => Vector3.Distance(cam.transform.position, barrier.CameraPos.position) < 0.5f, 6f, Program.FrameTime));
				Assert.Equal(CameraController.CameraStateLabel.Interaction, camera.CurrentCameraState);
				Assert.True(Vector3.Angle(cam.transform.forward, barrier.CameraPos.forward) < 15f);

				// Steady aim takes over and moves the camera to its own spot.
				Transform spot = new GameObject("AimSpot").transform;
				spot.position = player.transform.position + new Vector3(1f, 2f, -2f);
				camera.SetSteadyAimCameraState(spot);
				run.Wait(1f);
				Assert.Equal(CameraController.CameraStateLabel.SteadyAim, camera.CurrentCameraState);
				Assert.True(Engine.RunUntil(() => Vector3.Distance(cam.transform.position, spot.position) < 0.5f, 6f, Program.FrameTime));
				Assert.Equal(CameraController.CameraStateLabel.SteadyAim, camera.CurrentCameraState);
			}
		}

		[Fact]
		public void J35_AFightSwitchesToTheCombatCamera()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController player = PlayerController.Instance;
				Camera cam = BsSceneController.Instance.CurrentCamera;
				CameraController camera = cam.GetComponent<CameraController>();
				player.transform.position = GameObject.Find(Combat.StartTriggerName).transform.position;
				// Put past the barrier, as a relocation does (BsRelocatePlayerTriggerBehavior).
				PlayerController.Instance.collisionInfo.Reset();
				run.Wait(1f);
				Assert.Equal(PlayerControllerMode.Combat, player.Mode);
				Assert.Equal(CameraController.CameraStateLabel.CombatCamera, camera.CurrentCameraState);
			}
		}

		[Fact]
		public void J35_TheShootingGalleryHasItsOwnCamera()
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(2f);
				BsGame.Instance.LoadLevel(Gallery.SceneName, true);
				run.Wait(5f);
				CameraController camera = BsSceneController.Instance.CurrentCamera.GetComponent<CameraController>();
				Assert.Equal(CameraController.CameraStateLabel.Gallery, camera.CurrentCameraState);
				Assert.NotNull(camera.shootingGalleryCamera.ShootingGalleryStandPosition);
				// The HUD is in its gallery combat state.
				Assert.Equal(BsHUD.HUDState.CombatSG, BsHUD.Instance.currentState);
			}
		}

		[Fact]
		public void J42_TheDeveloperSceneRunsItsTools()
		{
			string data = Application.dataPath;
			string shots = Path.Combine(Path.GetTempPath(), "pres-shots-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (GameRun run = new GameRun(DevTools.SceneName))
				{
					run.Wait(1f);
					Camera cam = Camera.main;
					Assert.NotNull(cam.GetComponent<FlyCam>());

					// Fly cam: one finger turns it, two fingers move it.
					Vector3 angles = cam.transform.eulerAngles;
					run.Run("swipe 500 300 600 350 0.3");
					Assert.True(Mathf.Abs(Mathf.DeltaAngle(angles.y, cam.transform.eulerAngles.y)) > 1f);
					Assert.True(Mathf.Abs(Mathf.DeltaAngle(angles.x, cam.transform.eulerAngles.x)) > 0.5f);
					Vector3 place = cam.transform.position;
					TwoFingerDrag(new Vector2(400f, 300f), new Vector2(400f, 500f), 10);
					Assert.True(Vector3.Distance(place, cam.transform.position) > 0.1f);

					// Input test: its labels show when the mouse and the touch went down.
					run.Wait(0.1f);
					float pressed = Time.realtimeSinceStartup;
					run.Run("hold 512 384 0.2");
					Assert.Equal(2, GUI.HostLabels.Count);
					Assert.True(float.Parse(GUI.HostLabels[0], System.Globalization.CultureInfo.InvariantCulture) > 0f);
					Assert.InRange(float.Parse(GUI.HostLabels[1], System.Globalization.CultureInfo.InvariantCulture), pressed - 0.01f, pressed + 0.1f);

					// Trace recorder: points on the symbol while the mouse is held, the samples as JSON
					// when it is let go.
					Vector3 centre = cam.WorldToScreenPoint(Vector3.zero);
					run.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "swipe {0} {1} {2} {3} 0.3", centre.x - 20f, centre.y, centre.x + 20f, centre.y + 10f));
					Assert.Contains("Points counted 1", run.Output);
					Assert.Contains("[{\"", run.Output);

					// Animation blender test: it blends from clip to clip.
					Animation anim = GameObject.Find("AnimBlenderTest").GetComponent<Animation>();
					run.Wait(0.6f);
					string playing = Array.Find(DevTools.BlendAnims, n => anim[n].enabled && anim[n].weight > 0.5f);
					run.Wait(0.6f);
					string next = Array.Find(DevTools.BlendAnims, n => anim[n].enabled && anim[n].weight > 0.5f);
					Assert.NotNull(playing);
					Assert.NotNull(next);
					Assert.NotEqual(playing, next);

					// Gesture test: C asks the gesture handler for its gesture.
					run.Run("key C");
					Assert.True(BSGestureHandler.Instance.Showing);
					Assert.Equal(DevTools.TestGesture, BSGestureHandler.Instance.CurrentShape);
					BSGestureHandler.Instance.Cancel();
					run.Wait(0.1f);
					Assert.Contains("Fail", run.Output);

					// Hi-res screenshot: S writes a PNG of the set size next to the data folder.
					Application.dataPath = Path.Combine(shots, "Data");
					run.Run("key S");
					string[] files = Directory.GetFiles(Path.Combine(shots, "screenshots"), "screen_64x48_*.png");
					Assert.Single(files);
					byte[] png = File.ReadAllBytes(files[0]);
					Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { png[0], png[1], png[2], png[3] });
					Assert.Null(cam.targetTexture);
				}
			}
			finally
			{
				Application.dataPath = data;
				if (Directory.Exists(shots))
				{
					Directory.Delete(shots, true);
				}
			}
		}

		[Fact]
		public void J42_TheLoadingScreenTestPagesThroughTheTips()
		{
			using (GameRun run = new GameRun(DevTools.LoadingScreenScene))
			{
				run.Wait(0.5f);
				BsLoadingScreen screen = BsLoadingScreen.Instance;
				Assert.True(screen.IsVisible);
				Assert.True(screen.tipList.Count > 2);
				string first = screen.tipText.Text;
				run.Run("key RightArrow");
				string second = screen.tipText.Text;
				run.Run("key RightArrow");
				string third = screen.tipText.Text;
				run.Run("key LeftArrow");
				// The tips show in the locale, not as their keys.
				Assert.Equal(SyberioLocalizationManager.SLocalizeString(screen.tipList[1].Text), second);
				Assert.NotEqual(screen.tipList[1].Text, second);
				Assert.Equal(SyberioLocalizationManager.SLocalizeString(screen.tipList[2].Text), third);
				Assert.Equal(second, screen.tipText.Text);
			}
		}

		[Fact]
		public void J42_TheChaptersEffectAndNotificationTestersWork()
		{
			using (GameRun run = StartChapter())
			{
				// E plays the tested effect at the player.
				SpecialEffect effect = GameObject.Find(Presentation.TestedEffect).GetComponent<SpecialEffect>();
				Light glow = effect.Lights[0].objectTransform.GetComponent<Light>();
				run.Run("key E");
				run.Wait(0.1f);
				Assert.Equal(PlayerController.Instance.transform.position, effect.transform.position);
				Assert.True(glow.intensity > 0f);

				// The notification bar test's buttons queue their notices.
				GUI.HostButtonPresses.Add("10,000 Gold");
				run.Wait(0.5f);
				Assert.True(NotificationBar.Instance.IsShowing);
				Assert.Contains(SpriteText.AllVisibleTexts(), t => t.Contains("10,000") || t.Contains("10000"));
			}
		}

		// Walks into the chapter's encounter and returns its first enemy out of its spawn move.
		private static EnemyController StartFight(GameRun run, out BsCombatController combat)
		{
			PlayerController.Instance.transform.position = GameObject.Find(Combat.StartTriggerName).transform.position;
			// Put past the barrier, as a relocation does (BsRelocatePlayerTriggerBehavior).
			PlayerController.Instance.collisionInfo.Reset();
			run.Wait(0.5f);
			combat = (BsCombatController)BsSceneController.Instance.CurrentController;
			EnemyController first = null;
			for (int i = 0; i < 100 && (first == null || first.curStateName == "spawn"); i++)
			{
				run.Wait(0.05f);
				foreach (var a in combat.enemies)
				{
					EnemyController e = (EnemyController)a.ActorController;
					if (e.isAlive && e.gameObject.active)
					{
						first = e;
						break;
					}
				}
			}
			return first;
		}

		[Fact]
		public void J40_InAFightTheHudShowsTheTargetAndTheCombo()
		{
			using (GameRun run = StartChapter())
			{
				BsHUD hud = BsHUD.Instance;
				PlayerController player = PlayerController.Instance;
				Assert.False(hud.enemyHUD.gameObject.activeSelf);
				BsCombatController combat;
				EnemyController enemy = StartFight(run, out combat);
				Assert.Equal(BsHUD.HUDState.Combat, hud.currentState);
				Assert.IsType<BsCombatHUD>(BsGUIManager.Instance.CurrentGUI);

				// The enemy panel shows the target: portrait, name and full health.
				player.transform.position = enemy.transform.position + (player.transform.position - enemy.transform.position).normalized * 2f;
				player.RotateTo(enemy.transform.position);
				run.Wait(0.3f);
				Assert.Same(enemy.gameObject, player.curTarget.gameObject);
				Assert.True(hud.enemyHUD.gameObject.activeSelf);
				Assert.EndsWith(enemy.ActorName, hud.enemyHUD.enemyName.Text);
				Assert.False(hud.enemyHUD.portrait.IsHidden());
				Assert.Equal(1f, hud.enemyHUD.enemyHealth.Value);

				// A slash: the panel's bar drops to the enemy's health, the combo counts the hit.
				run.Script.Stroke(new Vector2(Screen.width * 0.3f, Screen.height * 0.45f), new Vector2(Screen.width * 0.6f, Screen.height * 0.45f), 0.15f);
				run.Wait(0.4f);
				Assert.True(enemy.CurHealth < enemy.MaxHealth);
				Assert.Equal(enemy.CurHealth / enemy.MaxHealth, hud.enemyHUD.enemyHealth.Value, 3);
				Assert.Equal(player.ComboMeter.ToString(), GameObject.Find("HUD/Combo/Hits/Count").GetComponent<SpriteText>().Text);
				Assert.True(player.ComboMeter >= 1);
				Assert.True(hud.playerHUD.isVisibile);

				// Moving about the fight leaves the HUD in its fight state.
				run.Run("hold 376 40 1.5");
				Assert.Equal(BsHUD.HUDState.Combat, hud.currentState);

				// The pause menu's RETURN goes back to the fight through the world's fade.
				run.Run("press PauseBtn/Button", "wait 2", "press ReturnButton/Button", "frames 1");
				Assert.True(BsGame.Instance.FadeScript.FadingOut);
				run.Wait(2f);
				Assert.IsType<BsCombatHUD>(BsGUIManager.Instance.CurrentGUI);
				Assert.Equal(BsHUD.HUDState.Combat, hud.currentState);
			}
		}

		[Fact]
		public void J36_BarriersGlowForTheFightAndBeatenEnemiesDissolve()
		{
			using (GameRun run = StartChapter())
			{
				CombatBarrier[] barriers = BsSceneController.Instance.GetComponentsInChildren<CombatBarrier>(true);
				Assert.NotEmpty(barriers);
				Assert.All(barriers, b => Assert.False(b.GetComponent<Renderer>().isVisible));
				BsCombatController combat;
				EnemyController first = StartFight(run, out combat);
				foreach (CombatBarrier b in barriers)
				{
					Assert.True(b.GetComponent<Renderer>().isVisible);
					Assert.Equal(0f, b.GetComponent<Renderer>().material.GetFloat("_DissipateAmount"));
					Assert.Equal(2f, b.GetComponentInChildren<Light>(true).intensity);
				}

				// A beaten enemy dissolves: its body takes the death material, which burns away while
				// death smoke rises from its pelvis.
				Renderer body = first.transform.Find("Body").GetComponent<Renderer>();
				first.TakeDamage(PlayerController.Instance.gameObject, first.CurHealth * 10f + 10f, 3, 0f, "", "", 0f, DamageType.HeavyMelee, false);
				DeathEffectController death = first.GetComponent<DeathEffectController>();
				Assert.True(Engine.RunUntil(() => body.sharedMaterial != null && body.sharedMaterial.shader.name == "Syberio/DeathDissolve", 4f, Program.FrameTime));
				float burnt = body.sharedMaterial.GetFloat("_BurnFactor");
				Transform pelvis = BSUtil.FindChildTransform(first.gameObject, "B_Pelvis");
				bool smoking = false;
				foreach (string smoke in new string[] { "deathSmoke_0", "deathSmoke_1", "deathSmoke_2" })
				{
					ParticleSystem s0 = EffectBank.Instance.GetParticleEffect(smoke).Systems[0];
					smoking |= s0.isPlaying && s0.transform.parent == pelvis;
				}
				Assert.True(smoking);
				run.Wait(0.5f);
				Assert.True(body.sharedMaterial.GetFloat("_BurnFactor") > burnt);
				Assert.InRange(death.GetCurrentDisolveAmount(), 0.1f, 0.9f);
				// Pooled while still burning (a horde wave's end holds the burn, not the death move) and
				// spawned again, it burns on in its own material without fault.
				BsSceneController.Instance.EnemyPool.ReturnToPool(first);
				Assert.Same(first, BsSceneController.Instance.EnemyPool.GetEnemyInstance(first.name));
				run.Wait(0.5f);
				Assert.DoesNotContain("IndexOutOfRangeException", run.Output);

				// Every enemy beaten, the fight ends and the barriers go.
				for (int round = 0; round < 20 && BsSceneController.Instance.CurrentController == combat; round++)
				{
					foreach (var a in combat.enemies.ToArray())
					{
						EnemyController e = (EnemyController)a.ActorController;
						if (e.isAlive && e.gameObject.active && e.curStateName != "spawn")
						{
							e.TakeDamage(PlayerController.Instance.gameObject, e.CurHealth * 10f + 10f, 3, 0f, "", "", 0f, DamageType.HeavyMelee, false);
						}
					}
					run.Wait(0.5f);
				}
				Assert.NotSame(combat, BsSceneController.Instance.CurrentController);
				run.Wait(1f);
				foreach (CombatBarrier b in barriers)
				{
					Assert.False(b.GetComponent<Collider>().enabled);
					Assert.False(b.GetComponent<Renderer>().isVisible);
					Assert.False(b.GetComponentInChildren<Light>(true).gameObject.activeInHierarchy);
				}
			}
		}
	}
}
