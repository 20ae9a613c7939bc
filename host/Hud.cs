// The start's play HUD: the persistent GUI prefab "GUI/HUD" holding BsHUD (a singleton the game
// finds through SyberioExplicitSingletonComponent<BsHUD>) with its parts (player health and
// spirit bars, card and item buttons, shards, power-up badges, enemy panel, combo meter, pause
// button, two-hand buttons, offscreen enemy icons, movement arrow). It is made once at boot under
// the GUI node and survives scene loads, as the game's BsMainMenu and BsSceneController expect.
// The GUIs that set its state (nav HUD, combat HUD) are built by their own areas.
//
// For other areas of the start: Hud.Extras are run at the end of the HUD builder with the BsHUD
// (e.g. to add an arena score or a death clock under it).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Builds the HUD prefab from code. Order matters in places: parts whose Awake reads their
	/// fields get those fields before the component is added, and extras run last.
	/// </summary>
	public static class Hud
	{
		public const string HUDPath = "GUI/HUD";

		// Enemy portraits BsHUDEnemy.GetPortraitName asks for.
		public static readonly string[] Portraits = { "BossBarman", "Reaper", "BossEliteCorrupted", "Corrupted", "EliteCorrupted", "BossSheriff" };

		// Combo meter levels (hits reached, label, count size).
		public static readonly BsHUDCombo.ComboMeterLevelData[] ComboLevels =
		{
			new BsHUDCombo.ComboMeterLevelData { hits = 1, label = "", color = Color.white, fontSize = 0.16f },
			new BsHUDCombo.ComboMeterLevelData { hits = 5, label = "Good", color = new Color(0.9f, 0.9f, 0.6f), fontSize = 0.18f },
			new BsHUDCombo.ComboMeterLevelData { hits = 10, label = "Great", color = new Color(1f, 0.8f, 0.3f), fontSize = 0.2f },
			new BsHUDCombo.ComboMeterLevelData { hits = 20, label = "Wicked", color = new Color(1f, 0.5f, 0.2f), fontSize = 0.22f },
			new BsHUDCombo.ComboMeterLevelData { hits = 40, label = "Unholy", color = new Color(1f, 0.2f, 0.1f), fontSize = 0.24f },
		};

		/// <summary>
		/// Each name becomes an empty 0.3-second clip on the combo's Animation, added under that
		/// same name, so a clip played by one of these names is found.
		/// </summary>
		public static readonly string[] ComboClips = { "HUDCombo_HitsShow", "HUDCombo_HitsPunch", "HUDCombo_Disable", "HUDCombo_LevelUp", "HUDCombo_LevelUpDesc" };

		// Run at the end of the HUD builder.
		public static readonly List<Action<BsHUD>> Extras = new List<Action<BsHUD>>();

		public static void Register()
		{
			Persistent.AddGUI(HUDPath, BuildHUD);
		}

		// ---------------------------------------------------------------- BsHUD

		public static GameObject BuildHUD()
		{
			GameObject root = Build.Object("HUD");
			BsHUD hud = root.AddComponent<BsHUD>();
			// The shard counter comes first: it starts (and hides itself) before the player HUD
			// starts and shows or hides it by state.
			BsHUDShards shards = BuildShards(root.transform);
			// Offsets are pixels, signed toward the inside of the screen: parts on the right edge
			// take negative x and parts on the top edge take negative y. Here the counter sits 60
			// px in from the left and 120 px down from the top.
			Place(shards.gameObject, L, T, 60f, -120f);
			// The player HUD gets the counter built above rather than building its own, so there
			// is only one shard counter.
			hud.playerHUD = BuildPlayerHUD(root.transform, shards);
			hud.enemyHUD = BuildEnemyHUD(root.transform);
			hud.pauseBtn = BuildPauseButton(root.transform);
			hud.controls = BuildTwoHandControls(root.transform);
			hud.leftIcon = BuildOffscreenIcon("LeftIcon", root.transform);
			hud.rightIcon = BuildOffscreenIcon("RightIcon", root.transform);
			// For example, the enemy panel sits 220 px in from the right edge and 60 px down from
			// the top.
			Place(hud.enemyHUD.gameObject, R, T, -220f, -60f);
			Place(hud.pauseBtn.gameObject, R, T, -50f, -50f);
			Place(hud.leftIcon.gameObject, L, C, 40f, 40f);
			Place(hud.rightIcon.gameObject, R, C, -40f, 40f);
			Place(BuildCombo(root.transform).gameObject, R, C, -140f, 120f);
			// The arrow places itself where the finger is (its own screen placement).
			GameObject arrow = Build.Object("MovementIndicator", root.transform);
			Place(arrow, L, B, 0f, 0f);
			arrow.AddComponent<MeshRenderer>().sharedMaterial = HudMaterial("MovementIndicator");
			hud.movementIndicator = arrow.AddComponent<BsMovementIndicator>();
			// Like the combo meter, this effect is held by no BsHUD field. It exists only as a
			// child of the root.
			BuildShardToStone(root.transform);
			// Extras run in list order, after every part is built and assigned, so an extra can
			// read hud.playerHUD and the rest. An extra that throws stops the later ones and
			// BuildHUD itself.
			foreach (Action<BsHUD> extra in Extras)
			{
				extra(hud);
			}
			return root;
		}

		private static BsHUDPlayer BuildPlayerHUD(Transform parent, BsHUDShards shards)
		{
			BsHUDPlayer player = Build.Child<BsHUDPlayer>("PlayerHUD", parent);
			Transform t = player.transform;
			player.inHUD = true;
			player.cardButton = BuildCardButton(t);
			Place(player.cardButton.gameObject, R, B, -80f, 80f);
			player.itemButton = BuildItemButton(t);
			Place(player.itemButton.gameObject, R, B, -190f, 60f);
			player.playerHealth = BuildHealth(t);
			Place(player.playerHealth.gameObject, L, T, 160f, -40f);
			player.playerSpirit = BuildSpirit(t);
			Place(player.playerSpirit.gameObject, L, T, 160f, -75f);
			player.cardFullFxSparkle = Build.Child<ParticleSystem>("CardFullFxSparkle", t).gameObject;
			player.cardFullFxGlow = Quad("CardFullFxGlow", t);
			player.spiritBarFullFxGlow = Quad("SpiritBarFullFxGlow", t);
			player.spiritBarScroll = Quad("SpiritBarScroll", t);
			player.playerHealthFx = Build.Object("PlayerHealthFx", t);
			Build.Child<ParticleSystem>("Drain", player.playerHealthFx.transform);
			player.playerHealthFxFade = Quad("PlayerHealthFxFade", t);
			player.playerHealthFxHighlight = Quad("PlayerHealthFxHighlight", t);
			player.woodBackground = Sprite<SimpleSprite>("WoodBackground", t).gameObject;
			// No script is given, so this button has no invoke target of its own.
			player.lowHealthButton = Button<UIButton3D>("LowHealthButton", t, null, null);
			Place(player.lowHealthButton.gameObject, L, T, 50f, -45f);
			player.shards = shards;
			player.upgradeHealthParticles = Build.Child<ParticleSystem>("UpgradeHealthParticles", t);
			player.upgradeSpiritParticles = Build.Child<ParticleSystem>("UpgradeSpiritParticles", t);
			// Three power-up slots, 50 px apart starting 320 px in. Slot 2 sits 420 px from the
			// left and 40 px down.
			player.Powerups = new BsBuffIndicator[3];
			for (int i = 0; i < player.Powerups.Length; i++)
			{
				BsBuffIndicator buff = Build.Child<BsBuffIndicator>("Powerup" + i, t);
				Place(buff.gameObject, L, T, 320f + 50f * i, -40f);
				buff.TimeRemaining = Sprite<UIProgressBar>("TimeRemaining", buff.transform);
				buff.Image = Sprite<PackedSprite>("Image", buff.transform);
				// One animation per InventoryItemType name, so every item type the badge can show
				// has an animation of that name.
				buff.Image.animations = Anims(Enum.GetNames(typeof(InventoryItem.InventoryItemType)));
				player.Powerups[i] = buff;
			}
			return player;
		}

		private static BsHUDPlayerCardBtn BuildCardButton(Transform parent)
		{
			BsHUDPlayerCardBtn card = Build.Child<BsHUDPlayerCardBtn>("CardButton", parent);
			Transform t = card.transform;
			card.clampsParent = Build.Object("Clamps", t);
			card.background = Sprite<PackedSprite>("Background", t);
			card.foreground = Sprite<PackedSprite>("Foreground", t);
			card.cardGraphic = Sprite<PackedSprite>("CardGraphic", t);
			card.cardGraphic.animations = Anims("Active", "Inactive");
			card.cardGraphic.gameObject.AddComponent<FlashFade>();
			// The click handler is named by string. Renaming OnCardBtnClick on BsHUDPlayerCardBtn
			// breaks the click with no compile error.
			card.cardButton = Button<UIButton3D>("CardBtn", t, card, "OnCardBtnClick");
			card.buttonPressAnimator = card.cardButton.gameObject.AddComponent<ButtonPressAnimator>();
			Highlight(card.cardButton.gameObject);
			return card;
		}

		private static BsHUDPlayerItemButton BuildItemButton(Transform parent)
		{
			BsHUDPlayerItemButton item = Build.Child<BsHUDPlayerItemButton>("ItemButton", parent);
			Transform t = item.transform;
			item.transform.localPosition = new Vector3(0.3f, 0f, 0f);
			item.clampsParent = Build.Object("Clamps", t);
			item.background = Sprite<PackedSprite>("Background", t);
			item.foreground = Sprite<PackedSprite>("Foreground", t);
			item.itemGraphic = Sprite<PackedSprite>("ItemGraphic", t);
			item.itemGraphic.animations = Anims("Active", "Inactive");
			item.itemGraphic.gameObject.AddComponent<FlashFade>();
			// As with the card button, OnItemBtnClick is bound by name only.
			item.itemButton = Button<UIButton3D>("ItemBtn", t, item, "OnItemBtnClick");
			item.buttonPressAnimator = item.itemButton.gameObject.AddComponent<ButtonPressAnimator>();
			Highlight(item.itemButton.gameObject);
			return item;
		}

		private static BsHUDPlayerHealth BuildHealth(Transform parent)
		{
			BsHUDPlayerHealth health = Build.Child<BsHUDPlayerHealth>("Health", parent);
			Transform t = health.transform;
			health.leftGraphic = Sprite<PackedSprite>("Left", t);
			health.rightGraphic = Sprite<PackedSprite>("Right", t);
			health.healthSlider = Slider("HealthSlider", t);
			health.middleBars = Sprite<SimpleSprite>("MiddleBars", t);
			health.spring = Sprite<SimpleSprite>("Spring", t);
			health.lowHealthPulse = Quad("LowHealthPulse", t);
			health.lowHealthPulseBG = Quad("LowHealthPulseBG", t);
			health.lowHealthFade = Quad("LowHealthFade", t);
			health.lowHealthFade2 = Quad("LowHealthFade2", t);
			health.HeartBeatUp = Source("HeartBeatUp", t, "Audio/SFX/HeartBeatUp");
			health.HeartBeatDown = Source("HeartBeatDown", t, "Audio/SFX/HeartBeatDown");
			return health;
		}

		private static BsHUDPlayerSpirit BuildSpirit(Transform parent)
		{
			BsHUDPlayerSpirit spirit = Build.Child<BsHUDPlayerSpirit>("Spirit", parent);
			Transform t = spirit.transform;
			spirit.transform.localPosition = new Vector3(0f, -0.05f, 0f);
			spirit.spiritSlider = Slider("SpiritSlider", t);
			spirit.foreLeft = Sprite<PackedSprite>("ForeLeft", t);
			spirit.foreRight = Sprite<PackedSprite>("ForeRight", t);
			spirit.foreRight.gameObject.AddComponent<ClippingRectSetter>();
			return spirit;
		}

		private static BsHUDShards BuildShards(Transform parent)
		{
			BsHUDShards shards = Build.Child<BsHUDShards>("Shards", parent);
			shards.Icon = Sprite<PackedSprite>("Icon", shards.transform);
			shards.CountText = Text("Count", shards.transform, "0");
			return shards;
		}

		private static BsHUDEnemy BuildEnemyHUD(Transform parent)
		{
			BsHUDEnemy enemy = Build.Child<BsHUDEnemy>("EnemyHUD", parent);
			Transform t = enemy.transform;
			enemy.enemyHealthParent = Build.Object("HealthParent", t).transform;
			enemy.enemyHealth = Slider("EnemyHealth", enemy.enemyHealthParent);
			enemy.portraitBackground = Sprite<PackedSprite>("PortraitBackground", t);
			enemy.portraitClamps = Build.Object("PortraitClamps", t).transform;
			enemy.portraitForeground = Sprite<PackedSprite>("PortraitForeground", t);
			enemy.portrait = Sprite<PackedSprite>("Portrait", t);
			// Each portrait name becomes a one-frame animation. A name asked for but not listed in
			// Portraits has no animation here.
			enemy.portrait.animations = Anims(Portraits);
			enemy.enemyName = Text("EnemyName", t, "");
			enemy.bones = new PackedSprite[3];
			for (int i = 0; i < enemy.bones.Length; i++)
			{
				enemy.bones[i] = Sprite<PackedSprite>("Bone" + i, t);
			}
			return enemy;
		}

		private static BsHUDPauseBtn BuildPauseButton(Transform parent)
		{
			// The button fields are set before the component is added: its Awake uses them.
			GameObject go = Build.Object("PauseBtn", parent);
			Transform t = go.transform;
			PackedSprite background = Sprite<PackedSprite>("Background", t);
			PackedSprite stateIcon = Sprite<PackedSprite>("StateIcon", t);
			stateIcon.animations = Anims("Pause", "Back", "Resume", "FastForward");
			// The capsules' colliders sit behind their buttons, so a tap reaches the button.
			PackedSprite capsule = Sprite<PackedSprite>("Capsule", t);
			capsule.transform.localPosition = new Vector3(0f, 0f, 0.05f);
			capsule.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.15f, 0.05f);
			// No click target is set here; the pause component is handed the button below.
			UIButton3D button = Button<UIButton3D>("Button", t, null, null);
			ButtonPressAnimator animator = button.gameObject.AddComponent<ButtonPressAnimator>();
			PackedSprite clampLeft = Sprite<PackedSprite>("ClampLeft", t);
			PackedSprite clampRight = Sprite<PackedSprite>("ClampRight", t);
			PackedSprite clampBottom = Sprite<PackedSprite>("ClampBottom", t);
			// The fast-forward parts share one parent of their own, given to the component as
			// ffParent.
			GameObject ff = Build.Object("FastForward", t);
			GameObject ffSmall = Build.Object("SmallClamps", ff.transform);
			// This sprite and CapsuleSprite are kept in no field, so they are reached only as
			// children.
			Sprite<PackedSprite>("SmallClamp", ffSmall.transform);
			GameObject ffCapsule = Build.Object("Capsule", ff.transform);
			ffCapsule.transform.localPosition = new Vector3(0f, 0f, 0.05f);
			ffCapsule.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.15f, 0.05f);
			Sprite<PackedSprite>("CapsuleSprite", ffCapsule.transform);
			UIButton3D ffButton = Button<UIButton3D>("FFButton", ff.transform, null, null);
			PackedSprite ffWide = Sprite<PackedSprite>("WideClamp", ff.transform);
			PackedSprite ffHighlight = Sprite<PackedSprite>("Highlight", ff.transform);

			BsHUDPauseBtn pause = go.AddComponent<BsHUDPauseBtn>();
			pause.background = background;
			pause.stateIcon = stateIcon;
			pause.capsule = capsule;
			pause.button = button;
			pause.buttonAnimator = animator;
			pause.clampLeft = clampLeft;
			pause.clampRight = clampRight;
			pause.clampBottom = clampBottom;
			pause.ffParent = ff;
			pause.ffSmallClampParent = ffSmall;
			pause.ffCapsuleParent = ffCapsule;
			pause.ffButton = ffButton;
			pause.ffWideClamp = ffWide;
			pause.ffHighlight = ffHighlight;
			return pause;
		}

		private static BsHUDTwoHandControls BuildTwoHandControls(Transform parent)
		{
			BsHUDTwoHandControls controls = Build.Child<BsHUDTwoHandControls>("TwoHandControls", parent);
			Transform t = controls.transform;
			controls.btnDodge = Sprite<PackedSprite>("Dodge", t);
			Place(controls.btnDodge.gameObject, R, C, -320f, -130f);
			controls.btnShoot = Sprite<PackedSprite>("Shoot", t);
			Place(controls.btnShoot.gameObject, R, C, -80f, -30f);
			controls.btnPunch = Sprite<PackedSprite>("Punch", t);
			Place(controls.btnPunch.gameObject, R, C, -200f, -80f);
			controls.btnBlock = Sprite<PackedSprite>("Block", t);
			// Block sits under the left thumb, the others under the right.
			Place(controls.btnBlock.gameObject, L, B, 90f, 150f);
			// Anchor and size are set for all four after placing, so each is a 0.25-unit square
			// centred on its placed point.
			foreach (PackedSprite button in new PackedSprite[] { controls.btnDodge, controls.btnShoot, controls.btnPunch, controls.btnBlock })
			{
				button.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
				button.SetSize(0.25f, 0.25f);
			}
			return controls;
		}

		private static BsHUDOffscreenIcon BuildOffscreenIcon(string name, Transform parent)
		{
			BsHUDOffscreenIcon icon = Build.Child<BsHUDOffscreenIcon>(name, parent);
			Transform t = icon.transform;
			icon.arrow = Sprite<PackedSprite>("Arrow", t);
			icon.mark = Sprite<PackedSprite>("Mark", t);
			// One mark animation per EnemyShown name, so each value has a mark animation of its
			// own name.
			icon.mark.animations = Anims(Enum.GetNames(typeof(BsHUDOffscreenIcon.EnemyShown)));
			icon.buttonNormal = Button<SyberioUIButton3D>("ButtonNormal", t, null, null);
			icon.buttonAttacking = Button<SyberioUIButton3D>("ButtonAttacking", t, null, null);
			// The timer quad is a child of the attacking button, so it moves with that button.
			// Only its renderer is kept.
			icon.buttonAttackingTimer = Quad("Timer", icon.buttonAttacking.transform).GetComponent<Renderer>();
			return icon;
		}

		private static BsHUDCombo BuildCombo(Transform parent)
		{
			// Its Awake sets the layers of its clips: the animation and clips come first.
			GameObject go = Build.Object("Combo", parent);
			Animation anim = go.AddComponent<Animation>();
			foreach (string clip in ComboClips)
			{
				AnimationClip c = new AnimationClip();
				c.name = clip;
				// The clips hold no curves; the length alone gives each one a 0.3-second run.
				c.length = 0.3f;
				anim.AddClip(c, clip);
			}
			GameObject hits = Build.Object("Hits", go.transform);
			SpriteText count = Text("Count", hits.transform, "0");
			SpriteText hitsText = Text("HitsLabel", hits.transform, "HITS");
			SpriteText desc = Text("Desc", go.transform, "");
			PackedSprite decal = Sprite<PackedSprite>("Decal", go.transform);
			BsHUDCombo combo = go.AddComponent<BsHUDCombo>();
			// These fields are named by string, so renaming one in BsHUDCombo is not caught when
			// compiling.
			Chapter.SetPrivate(combo, "hitsParent", hits);
			Chapter.SetPrivate(combo, "txtCount", count);
			Chapter.SetPrivate(combo, "txtHits", hitsText);
			Chapter.SetPrivate(combo, "txtDesc", desc);
			Chapter.SetPrivate(combo, "decal", decal);
			// Levels are in rising hits order. At 12 hits the 10-hit "Great" level has been
			// reached but the 20-hit one has not. The first level, at 1 hit, has no label.
			combo.ComboMeterLevels = ComboLevels;
			return combo;
		}

		// The effect the notification bar plays when shards assemble into a spirit stone.
		private static ShardToStoneEffect BuildShardToStone(Transform parent)
		{
			ShardToStoneEffect effect = Build.Child<ShardToStoneEffect>("ShardToStone", parent);
			Transform t = effect.transform;
			effect.shardsPivot = Build.Object("ShardsPivot", t);
			effect.shard = Sprite<PackedSprite>("Shard", effect.shardsPivot.transform);
			effect.stone = Sprite<PackedSprite>("Stone", t);
			effect.stoneGlow = Sprite<PackedSprite>("StoneGlow", t);
			effect.soundEffect = Source("StoneSound", t, "Audio/SFX/stoneAssemble");
			effect.burstParticles = Build.Child<ParticleSystem>("Burst", t);
			effect.sparkleParticles = Build.Child<ParticleSystem>("Sparkle", t);
			effect.rotateAngles = 90f;
			effect.rotateTime = 0.5f;
			return effect;
		}

		// ---------------------------------------------------------------- parts

		private const EZScreenPlacement.HORIZONTAL_ALIGN L = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT;
		private const EZScreenPlacement.HORIZONTAL_ALIGN R = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
		private const EZScreenPlacement.VERTICAL_ALIGN T = EZScreenPlacement.VERTICAL_ALIGN.SCREEN_TOP;
		private const EZScreenPlacement.VERTICAL_ALIGN B = EZScreenPlacement.VERTICAL_ALIGN.SCREEN_BOTTOM;
		private const EZScreenPlacement.VERTICAL_ALIGN C = EZScreenPlacement.VERTICAL_ALIGN.SCREEN_CENTER;

		// Places a HUD part on the screen (pixels from the given edges), as its prefab's screen
		// placement does once the HUD hands it the UI camera.
		public static EZScreenPlacement Place(GameObject go, EZScreenPlacement.HORIZONTAL_ALIGN h, EZScreenPlacement.VERTICAL_ALIGN v, float x, float y)
		{
			// A placement already on the object is reused, so placing a part twice leaves one
			// component holding the last values.
			EZScreenPlacement placement = go.GetComponent<EZScreenPlacement>() ?? go.AddComponent<EZScreenPlacement>();
			placement.relativeTo = new EZScreenPlacement.RelativeTo { horizontal = h, vertical = v };
			// z is 1 for every part; only x and y vary.
			placement.screenPos = new Vector3(x, y, 1f);
			return placement;
		}

		// A sprite with a material over a blank texture, as the atlas material would be.
		public static T Sprite<T>(string name, Transform parent) where T : Component
		{
			GameObject go = Build.Object(name, parent);
			MeshRenderer r = go.AddComponent<MeshRenderer>();
			r.sharedMaterial = HudMaterial(name);
			return go.AddComponent<T>();
		}

		// A plain renderer quad (glows, fades, pulses).
		public static GameObject Quad(string name, Transform parent)
		{
			GameObject go = Build.Object(name, parent);
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().sharedMaterial = HudMaterial(name);
			return go;
		}

		/// <summary>
		/// Every call makes a new material and a new 64x64 texture, both named for the part. No two
		/// parts share them, so changing one part's material touches no other.
		/// </summary>
		private static Material HudMaterial(string name)
		{
			Material m = new Material(Shader.Find("Transparent/Diffuse"));
			m.name = name;
			Texture2D tex = new Texture2D(64, 64);
			tex.name = name;
			m.mainTexture = tex;
			return m;
		}

		// A button's press highlight: its own quad that flashes and fades (FlashFade).
		private static void Highlight(GameObject button)
		{
			// Button adds no renderer, so these are the button's only MeshFilter and MeshRenderer.
			// The highlight draws on the button's own object.
			button.AddComponent<MeshFilter>();
			Material m = HudMaterial(button.name + "Highlight");
			// The highlight starts with _FadeOpacity at 0.
			m.SetFloat("_FadeOpacity", 0f);
			button.AddComponent<MeshRenderer>().sharedMaterial = m;
			button.AddComponent<FlashFade>();
		}

		public static UVAnimation[] Anims(params string[] names)
		{
			UVAnimation[] anims = new UVAnimation[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				// One frame covering the whole texture (UV 0,0 to 1,1), since each part has its
				// own texture. No names give an empty array, and a repeated name gives two
				// animations of that name.
				anims[i] = new UVAnimation { name = names[i], frames = new Rect[] { new Rect(0f, 0f, 1f, 1f) } };
			}
			return anims;
		}

		public static T Button<T>(string name, Transform parent, MonoBehaviour script, string method) where T : UIButton3D
		{
			GameObject go = Build.Object(name, parent);
			BoxCollider box = go.AddComponent<BoxCollider>();
			// Every button made here gets the same 0.18 x 0.18 x 0.05 collider, whatever it draws.
			box.size = new Vector3(0.18f, 0.18f, 0.05f);
			T button = go.AddComponent<T>();
			// With no script, the method argument is ignored and no invoke target is set.
			if (script != null)
			{
				button.scriptWithMethodToInvoke = script;
				button.methodToInvoke = method;
			}
			return button;
		}

		public static SliderTrailer Slider(string name, Transform parent)
		{
			SliderTrailer slider = Build.Child<SliderTrailer>(name, parent);
			slider.sliderFront = Sprite<UIProgressBar>("Front", slider.transform);
			slider.sliderRear = Sprite<UIProgressBar>("Rear", slider.transform);
			return slider;
		}

		// The panels of a GUI that has several, their dismiss of no length: such a GUI hides them as
		// it starts (BsGUI.Init), and BsEZGUI.Init makes that first dismiss instant only for one panel.
		public static UIPanel[] DismissAtOnce(params UIPanel[] panels)
		{
			foreach (UIPanel panel in panels)
			{
				// Only the "Dismiss Forward" transition changes. Each of its steps gets zero
				// duration, and the panel's other transitions keep theirs.
				foreach (AnimParams step in panel.GetTransition("Dismiss Forward").animParams)
				{
					step.duration = 0f;
				}
			}
			// The same array is returned, so a caller can store it directly as the GUI's panel
			// list.
			return panels;
		}

		// A label of the kind the game's prefabs hold: it shows a #KEY# text in the locale.
		public static SpriteText Text(string name, Transform parent, string text)
		{
			GameObject go = Build.Object(name, parent);
			go.AddComponent<MeshRenderer>();
			SpriteText label = go.AddComponent<SyberioLocalizedSpriteText>();
			label.Text = text;
			return label;
		}

		private static AudioSource Source(string name, Transform parent, string clipPath)
		{
			AudioSource source = Build.Child<AudioSource>(name, parent);
			// Not played on awake, so building the HUD plays no sound.
			source.playOnAwake = false;
			// If the load finds no clip it gives null, and the next line then throws, stopping the
			// build.
			AudioClip clip = (AudioClip)Resources.Load(clipPath, typeof(AudioClip));
			clip.length = 0.3f;
			source.clip = clip;
			return source;
		}
	}
}
