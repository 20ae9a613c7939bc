// The start's techniques, game-over and chapter-end screens and tutorials: the values the player
// prefab gives its eleven techniques (spirit use, element, damage and heal figures, card
// materials), the GUI prefabs "GUI/BsGameOverScreen", "GUI/BsRatingsScreen" (with its chapter
// ratings page) and "GUI/BsTutorialFullscreenOverlay", and the train yard's tutorial controllers
// with the triggers that start them (added through Chapter.Extras).
//
// For other areas of the start: Tech.ConfigureTechniques(player) is called by the player builder.
// The tutorial controllers stand under "Gameplay/Controllers/Tutorials/<name>", their start
// triggers ("<name>Trigger") under "Gameplay/Tutorials" at x = PathX + 60 (see AddTutorials); the
// tutorial fights at x = PathX + 80.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Tech
	{
		public const string GameOverPath = "GUI/BsGameOverScreen";
		public const string RatingsPath = "GUI/BsRatingsScreen";
		public const string OverlayPath = "GUI/BsTutorialFullscreenOverlay";

		// The rank cards of the ratings screen, in rank order (BsRatingsPopulateChapter's card
		// names).
		public static readonly string[] RankCards = BsRatingsPopulateChapter.RatingCardNames;

		public static void Register()
		{
			Persistent.AddGUI(GameOverPath, BuildGameOver);
			Persistent.AddGUI(RatingsPath, BuildRatings);
			Persistent.AddGUI(OverlayPath, BuildOverlay);
			Chapter.Extras.Add(AddTutorials);
		}

		// ---------------------------------------------------------------- tutorials

		// Where the yard's tutorials stand: their start triggers in a row at x = TutorialX (z = 0,
		// 4, 8, ...), the two tutorial fights further along.
		public const float TutorialX = Chapter.PathX + 60f;
		public const string SlashTutorialName = "SlashTutorial";
		public const string TechniqueTutorialName = "TechniqueTutorial";
		public const string TechniqueStoreTutorialName = "TechniqueStoreTutorial";
		public const string ItemTutorialName = "ItemTutorial";
		public const string UpgradeTutorialName = "UpgradeTutorial";
		public const string BackpackTutorialName = "BackpackTutorial";
		public const string DodgeOverlayName = "DodgeOverlay";
		public const string BlockOverlayName = "BlockOverlay";
		public const string ControlSelectName = "ControlSelect";

		// The yard's tutorials: the slash/shoot/punch fight, the technique fight, and the store
		// tutorials (technique card, item, upgrade) and the backpack hint, each a state
		// controller under Controllers/Tutorials started by its trigger ("<name>Trigger"); three
		// overlay triggers (the dodge picture, the one- or two-hand choice, the block picture),
		// each firing its "...Dismissed" trigger when the player closes it.
		public static void AddTutorials(GameObject gameplay)
		{
			BsNavigationController nav = Chapter.Navigation(gameplay);
			Transform tutorials = Build.Object("Tutorials", nav.transform.parent).transform;
			Transform triggers = Build.Object("Tutorials", gameplay.transform).transform;
			GameObject signs = Build.Object("TutorialSigns");
			float z = 0f;

			BsSlashTutorialCombatController slash = TutorialFight<BsSlashTutorialCombatController>(SlashTutorialName, tutorials, nav, new Vector3(TutorialX + 20f, 0f, 0f));
			slash.ShootOverlayOneHand = Overlay("OneHand/shootSplash");
			slash.ShootOverlayTwoHand = Overlay("TwoHand/shootSplash");
			slash.SlashOverlayOneHand = Overlay("OneHand/slashSplash");
			slash.SlashOverlayTwoHand = Overlay("TwoHand/slashSplash");
			slash.PunchOverlayOneHand = Overlay("OneHand/punchSplash");
			slash.PunchOverlayTwoHand = Overlay("TwoHand/punchSplash");
			slash.ComboOverlayOneHand = Overlay("OneHand/comboSplash");
			slash.ComboOverlayTwoHand = Overlay("TwoHand/comboSplash");
			slash.AttackOverlayPC = Overlay("PC/attackSplash");
			StartFightTrigger(SlashTutorialName, triggers, ref z, slash);

			BsTechniqueTutorialCombatController technique = TutorialFight<BsTechniqueTutorialCombatController>(TechniqueTutorialName, tutorials, nav, new Vector3(TutorialX + 20f, 0f, 30f));
			StartFightTrigger(TechniqueTutorialName, triggers, ref z, technique);

			StartControllerTrigger(TechniqueStoreTutorialName, triggers, ref z, TutorialNav<BsTechniqueTutorialNavController>(TechniqueStoreTutorialName, tutorials, nav));
			StartControllerTrigger(ItemTutorialName, triggers, ref z, TutorialNav<BsItemTutorialController>(ItemTutorialName, tutorials, nav));
			StartControllerTrigger(UpgradeTutorialName, triggers, ref z, TutorialNav<BsUpgradeTutorialController>(UpgradeTutorialName, tutorials, nav));
			BsBackpackTutorialController backpack = TutorialNav<BsBackpackTutorialController>(BackpackTutorialName, tutorials, nav);
			backpack.popupTimeout = 5f;
			StartControllerTrigger(BackpackTutorialName, triggers, ref z, backpack);

			// The dodge picture: its dismissal shows the dodge sign.
			BsShowOverlayTriggerBehaviour dodge = OverlayTrigger<BsShowOverlayTriggerBehaviour>(DodgeOverlayName, triggers, ref z, signs, BsTutorialManager.TutorialType.Dodge);
			dodge.OneHandSettings = Overlay("OneHand/dodgeSplash");
			dodge.TwoHandButtonSettings = Overlay("TwoHand/dodgeSplash");
			dodge.PCSettings = Overlay("PC/dodgeSplash");
			// The control choice: one-hand or two-hand play, then its sign.
			BsShowControlSelectOvlerlayTriggerBehaviour select = OverlayTrigger<BsShowControlSelectOvlerlayTriggerBehaviour>(ControlSelectName, triggers, ref z, signs, BsTutorialManager.TutorialType.Walk);
			select.OneHandSettings = Overlay("controlSelectSplash");
			select.TwoHandButtonSettings = Overlay("controlSelectSplash");
			select.PCSettings = Overlay("controlSelectSplash");
			// The block picture (the two-finger hold the combat's block reminder shows); once seen,
			// fights give block hints.
			BsShowOverlayTriggerBehaviour block = OverlayTrigger<BsShowOverlayTriggerBehaviour>(BlockOverlayName, triggers, ref z, signs, BsTutorialManager.TutorialType.Block);
			block.OneHandSettings = Overlay("OneHand/holdTwoFingersSplash");
			block.TwoHandButtonSettings = Overlay("TwoHand/holdTwoFingersSplash");
		}

		private static BsShowOverlayTriggerBehaviour.OverlaySettings Overlay(string picture)
		{
			return new BsShowOverlayTriggerBehaviour.OverlaySettings { PathToTexture = picture, Enabled = true };
		}

		// A one-enemy tutorial fight: its spawn point, barriers behind and ahead, navigation again
		// when it is won.
		private static T TutorialFight<T>(string name, Transform parent, BsNavigationController nav, Vector3 position) where T : BsCombatController
		{
			T fight = Build.Child<T>(name, parent);
			Chapter.StateController(fight);
			fight.transform.position = position;
			fight.enemies = new List<BsSceneStateController.StateControllerActor>();
			fight.effects = new BsSceneStateController.StateControllerActor[0];
			fight.qteNodes = new QuickTimeEventController.QTENodeSettings[0];
			fight.difficultySettings = new BsCombatController.DifficultySettings[(int)BsDifficulties.Count];
			for (int i = 0; i < fight.difficultySettings.Length; i++)
			{
				fight.difficultySettings[i] = new BsCombatController.DifficultySettings
				{
					namesOfEnemiesToSpawn = new string[] { "Corrupted" },
					waves = new BsCombatController.Wave[0],
					aiDelay = 0.5f,
				};
			}
			fight.itemDropSettings = new BsCombatController.ItemDropSettings();
			Transform spawn = Build.Object("SpawnPoint", fight.transform).transform;
			spawn.localPosition = new Vector3(0f, 0f, 4f);
			fight.spawnPointsOnActivate = new Transform[] { spawn };
			fight.waveSpawnPoints = new Transform[0];
			fight.qteNode = Build.Object("QTENode", fight.transform);
			BsTrigger won = Chapter.Trigger(name + "Won", parent.parent.parent.Find("Triggers"), new Vector3(TutorialX - 10f, -50f, position.z), Vector3.one);
			won.triggerOnce = true;
			fight.wonState = new BsSceneStateController.ControllerEndState { trigger = won, controller = nav };
			Build.Fill(fight, 0);
			return fight;
		}

		// A tutorial that runs while the player explores (a navigation controller): it uses the
		// yard's camera and hands back to the yard's navigation when it ends.
		private static T TutorialNav<T>(string name, Transform parent, BsNavigationController nav) where T : BsNavigationController
		{
			T tutorial = Build.Child<T>(name, parent);
			Chapter.StateController(tutorial);
			tutorial.defaultCamera = nav.defaultCamera;
			Build.Fill(tutorial, 0);
			return tutorial;
		}

		private static BsTrigger NextTrigger(string name, Transform parent, ref float z)
		{
			BsTrigger trigger = Chapter.Trigger(name + "Trigger", parent, new Vector3(TutorialX, 0f, z), Vector3.one * 2f);
			trigger.triggerOnce = true;
			z += 4f;
			return trigger;
		}

		private static void StartFightTrigger(string name, Transform parent, ref float z, BsCombatController fight)
		{
			BsVisibleAndActiveCombatTrigger start = NextTrigger(name, parent, ref z).gameObject.AddComponent<BsVisibleAndActiveCombatTrigger>();
			start.CombatController = fight;
			start.PlayerLocation = Build.Object("PlayerSpot", start.transform).transform;
			start.PlayerLocation.position = fight.transform.position;
		}

		private static void StartControllerTrigger(string name, Transform parent, ref float z, BsSceneStateController controller)
		{
			BsSetControllerActiveTriggerBehavior start = NextTrigger(name, parent, ref z).gameObject.AddComponent<BsSetControllerActiveTriggerBehavior>();
			start.sceneController = controller;
			start.itemControllers = new BsSetControllerActiveTriggerBehavior.item[0];
		}

		// An overlay trigger for a tutorial; its "...Dismissed" trigger (fired by the overlay)
		// shows the tutorial's sign "<name>Sign".
		private static T OverlayTrigger<T>(string name, Transform parent, ref float z, GameObject signs, BsTutorialManager.TutorialType tutorial) where T : BsShowOverlayTriggerBehaviour
		{
			BsTrigger trigger = NextTrigger(name, parent, ref z);
			GameObject sign = Build.Object(name + "Sign", signs.transform);
			sign.SetActiveRecursively(false);
			BsTrigger dismissed = Chapter.Trigger(name + "Dismissed", parent, new Vector3(TutorialX - 10f, -50f, z), Vector3.one);
			dismissed.gameObject.AddComponent<BsActivateObjectTriggerBehaviour>().Objects = new GameObject[] { sign };
			T show = trigger.gameObject.AddComponent<T>();
			show.Tutorial = tutorial;
			show.OnDismissTrigger = dismissed;
			return show;
		}

		// ---------------------------------------------------------------- game over

		// The game-over screen: continue (from the checkpoint), replay the chapter, quit to the
		// main menu and the store page (items, back) on a second panel. Each button names the
		// screen's method it calls.
		public static GameObject BuildGameOver()
		{
			GameObject root = Build.Object("GameOverScreen");
			root.AddComponent<UIPanel>();
			BsGameOverScreen screen = root.AddComponent<BsGameOverScreen>();
			screen.MainButtonsPanel = Build.Child<UIPanel>("MainButtons", root.transform);
			screen.StoreButtonsPanel = Build.Child<UIPanel>("StoreButtons", root.transform);
			Transform main = screen.MainButtonsPanel.transform;
			screen.txtContinue = MenuButton("ContinueButton", main, new Vector3(0f, 0.3f, 0f), screen, "OnRetry", "#BUTTON_CONTINUE#");
			screen.txtReplay = MenuButton("ReplayButton", main, new Vector3(0f, 0f, 0f), screen, "OnRestartChapter", "#GAMEOVER_REPLAY#");
			screen.txtQuit = MenuButton("QuitButton", main, new Vector3(0f, -0.3f, 0f), screen, "OnQuit", "#GAMEOVER_QUIT#");
			MenuButton("StoreButton", main, new Vector3(0.8f, -0.6f, 0f), screen, "OnStore", "#GAMEOVER_STORE#");
			Transform store = screen.StoreButtonsPanel.transform;
			MenuButton("ItemsButton", store, new Vector3(0f, 0.15f, 0f), screen, "OnItems", "#GAMEOVER_ITEMS#");
			MenuButton("BackButton", store, new Vector3(0f, -0.15f, 0f), screen, "OnBack", "#BACK#");
			return root;
		}

		// A button whose label is the text the screen animates; a tap calls the named method.
		private static SpriteText MenuButton(string name, Transform parent, Vector3 position, MonoBehaviour script, string method, string label)
		{
			UIButton3D button = Hud.Button<UIButton3D>(name, parent, script, method);
			button.transform.localPosition = position;
			button.GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.2f, 0.05f);
			return Hud.Text("Label", button.transform, label);
		}

		// ---------------------------------------------------------------- chapter end

		// The ratings screen shown at a chapter's end: its page (BsRatingsPopulateChapter, on the
		// same object) with the chapter's heading and background art, eight section panels, the
		// combat, style and time points with their rank cards, gold, fragments, time, unlocks, the
		// total with its rank card and the difficulty's suit; a full-screen skip button (a first
		// tap ends the count-up) and the next button that closes it once the page is done.
		public static GameObject BuildRatings()
		{
			GameObject root = Build.Object("RatingsScreen");
			Transform t = root.transform;
			UIPanel background = Build.Child<UIPanel>("BackgroundPanel", t);
			UIPanel scores = Build.Child<UIPanel>("ScoresPanel", t);
			BsRatingsPopulateChapter page = root.AddComponent<BsRatingsPopulateChapter>();
			page.UseCloseButton = true;
			page.ScreenPlacement = scores.gameObject;
			page.ChapterFade = Hud.Sprite<SimpleSprite>("ChapterFade", background.transform);
			Transform s = scores.transform;
			page.ChapterName = Hud.Text("ChapterName", s, "");
			page.ChapterTitle = Hud.Text("ChapterTitle", s, "");
			page.BackgroundPanels = new GameObject[8];
			for (int i = 0; i < page.BackgroundPanels.Length; i++)
			{
				page.BackgroundPanels[i] = Hud.Quad("SectionPanel" + (i + 1), s);
			}
			string[] headings = { "#RATING_COMBAT#", "#RATING_STYLE#", "#RATING_TIME#", "#RATING_GOLD#", "#RATING_FRAGMENTS#", "#RATING_CHAPTER_TIME#", "#RATING_UNLOCKS#", "#RATING_TOTAL#" };
			page.Headings = new SpriteText[headings.Length];
			for (int i = 0; i < headings.Length; i++)
			{
				page.Headings[i] = Hud.Text("Heading" + (i + 1), page.BackgroundPanels[i].transform, headings[i]);
			}
			page.CombatPoints = Hud.Text("CombatPoints", page.BackgroundPanels[0].transform, "");
			page.CombatPointsPts = Hud.Text("CombatPointsPts", page.BackgroundPanels[0].transform, "#PTS#");
			page.StylePoints = Hud.Text("StylePoints", page.BackgroundPanels[1].transform, "");
			page.StylePointsPts = Hud.Text("StylePointsPts", page.BackgroundPanels[1].transform, "#PTS#");
			page.TimeSpentPoints = Hud.Text("TimePoints", page.BackgroundPanels[2].transform, "");
			page.TimeSpentPointsPts = Hud.Text("TimePointsPts", page.BackgroundPanels[2].transform, "#PTS#");
			page.GoldEarned = Hud.Text("GoldEarned", page.BackgroundPanels[3].transform, "");
			page.GoldIcon = Hud.Sprite<PackedSprite>("GoldIcon", page.BackgroundPanels[3].transform);
			page.FragmentsGot = Hud.Text("FragmentsGot", page.BackgroundPanels[4].transform, "");
			page.FragmentsOf = Hud.Text("FragmentsOf", page.BackgroundPanels[4].transform, "#OF#");
			page.FragmentsTotal = Hud.Text("FragmentsTotal", page.BackgroundPanels[4].transform, "");
			page.FragmentIcon = Hud.Sprite<PackedSprite>("FragmentIcon", page.BackgroundPanels[4].transform);
			page.TimeSpentLabel = Hud.Text("TimeSpentLabel", page.BackgroundPanels[5].transform, "");
			page.TimeSpent = Hud.Text("TimeSpent", page.BackgroundPanels[5].transform, "");
			page.TimeIcon = Hud.Sprite<PackedSprite>("TimeIcon", page.BackgroundPanels[5].transform);
			page.Total = Hud.Text("Total", page.BackgroundPanels[7].transform, "");
			page.TotalPts = Hud.Text("TotalPts", page.BackgroundPanels[7].transform, "#PTS#");
			page.subRatingCombat = RankCard("CombatRank", page.BackgroundPanels[0].transform);
			page.subRatingStyle = RankCard("StyleRank", page.BackgroundPanels[1].transform);
			page.subRatingTime = RankCard("TimeRank", page.BackgroundPanels[2].transform);
			page.totalRating = RankCard("TotalRank", page.BackgroundPanels[7].transform);
			page.BsLogoIcon = Hud.Sprite<PackedSprite>("Logo", s);
			page.coinParticles = Build.Child<ParticleSystem>("Coins", s);
			page.UnlockRoot = Build.Object("Unlocks", page.BackgroundPanels[6].transform).transform;
			page.Unlocks = new BsDisplayedUnlock[3];
			for (int i = 0; i < page.Unlocks.Length; i++)
			{
				page.Unlocks[i] = Unlock("Unlock" + (i + 1), page.UnlockRoot, new Vector3(0.45f * (i - 1), 0f, 0f));
			}
			for (int d = 0; d < page.Difficulties.Length; d++)
			{
				PackedSprite suit = Hud.Sprite<PackedSprite>(BsRatingsPopulateChapter.DificultySuitNames[d], page.totalRating.transform);
				page.Difficulties[d].row = new GameObject[] { suit.gameObject };
			}
			page.colorHeading = new Color(1f, 0.85f, 0.5f, 1f);
			page.colorSubHeading = new Color(0.9f, 0.9f, 0.9f, 1f);
			page.colorLabel = new Color(0.8f, 0.8f, 0.8f, 1f);
			page.colorField = Color.white;
			page.colorShard = new Color(0.5f, 0.8f, 1f, 1f);
			page.CategorySlideIn = Sound("CategorySlideIn", t);
			page.ScoreLetterSlideIn = Sound("ScoreLetterSlideIn", t);
			page.GoldAppear = Sound("GoldAppear", t);
			page.FragmentsAppear = Sound("FragmentsAppear", t);
			page.TimeAppear = Sound("TimeAppear", t);
			page.UnlocksAppear = Sound("UnlocksAppear", t);
			page.FinalScoreAppear = Sound("FinalScoreAppear", t);
			page.FinalRatingAppear = Sound("FinalRatingAppear", t);
			page.ScoreCount = Sound("ScoreCount", t);
			page.ScoreCount.loop = true;

			BsRatingsScreen screen = root.AddComponent<BsRatingsScreen>();
			screen.Panels = Hud.DismissAtOnce(background, scores);
			screen.SkipButton = Hud.Button<UIButton3D>("SkipButton", t, null, null);
			screen.SkipButton.GetComponent<BoxCollider>().size = new Vector3(2.8f, 2f, 0.05f);
			screen.SkipButton.transform.localPosition = new Vector3(0f, 0f, 0.5f);
			screen.CloseButton = Hud.Button<UIButton3D>("NextButton", scores.transform, null, null);
			screen.CloseButton.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.2f, 0.05f);
			screen.CloseButton.transform.localPosition = new Vector3(1f, -0.8f, 0f);
			Hud.Text("Label", screen.CloseButton.transform, "#NEXT#");
			page.btnNext = screen.CloseButton;
			screen.StartScreenRoot = Build.Object("StartScreenRoot", t);
			return root;
		}

		// A rank card: one animation for each card, in rank order.
		private static PackedSprite RankCard(string name, Transform parent)
		{
			PackedSprite card = Hud.Sprite<PackedSprite>(name, parent);
			card.animations = Hud.Anims(RankCards);
			return card;
		}

		// An unlock tile: icon, name, lock, challenge progress and its button (a tap opens the
		// store at the unlocked thing).
		private static BsDisplayedUnlock Unlock(string name, Transform parent, Vector3 position)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.localPosition = position;
			BsDisplayedUnlock unlock = go.AddComponent<BsDisplayedUnlock>();
			unlock.ScaleControl = Build.Object("ScaleControl", go.transform);
			unlock.icon = Hud.Sprite<SimpleSprite>("Icon", unlock.ScaleControl.transform);
			Chapter.SetPrivate(unlock, "txtName", Hud.Text("Name", unlock.ScaleControl.transform, ""));
			unlock.Lock = Hud.Sprite<PackedSprite>("Lock", unlock.ScaleControl.transform);
			unlock.ChallengeRoot = Build.Object("Challenge", go.transform);
			unlock.ProgressBar = Hud.Sprite<UIProgressBar>("Progress", unlock.ChallengeRoot.transform);
			unlock.Button = Hud.Button<UIButton3D>("Button", go.transform, null, null);
			unlock.Button.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.05f);
			go.AddComponent<SyberioGreyscaleSprite>().rendererToGreyscale = unlock.icon.renderer;
			Build.Fill(unlock, 0);
			return unlock;
		}

		private static AudioSource Sound(string name, Transform parent)
		{
			AudioSource source = Build.Child<AudioSource>(name, parent);
			source.playOnAwake = false;
			AudioClip clip = (AudioClip)Resources.Load("Audio/GUI/" + name, typeof(AudioClip));
			clip.length = 0.3f;
			source.clip = clip;
			return source;
		}

		// ---------------------------------------------------------------- tutorial overlay

		// The full-screen tutorial picture: its quad, the button covering the screen that
		// dismisses it and the two option buttons a request may add.
		public static GameObject BuildOverlay()
		{
			GameObject root = Build.Object("TutorialOverlay");
			root.AddComponent<UIPanel>();
			BsTutorialFullscreenOverlay overlay = root.AddComponent<BsTutorialFullscreenOverlay>();
			overlay.OverlayImage = Hud.Quad("Picture", root.transform).GetComponent<Renderer>();
			overlay.OverlayImage.transform.localPosition = new Vector3(0f, 0f, 0.6f);
			overlay.DismissButton = OverlayButton("DismissButton", root.transform, new Vector3(2.8f, 2f, 0.05f), new Vector3(0f, 0f, 0.5f));
			overlay.OptionButton1 = OverlayButton("OptionButton1", root.transform, new Vector3(0.6f, 0.2f, 0.05f), new Vector3(-0.5f, -0.7f, 0f));
			overlay.OptionButton2 = OverlayButton("OptionButton2", root.transform, new Vector3(0.6f, 0.2f, 0.05f), new Vector3(0.5f, -0.7f, 0f));
			return root;
		}

		private static UIButton OverlayButton(string name, Transform parent, Vector3 size, Vector3 position)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.localPosition = position;
			go.AddComponent<BoxCollider>().size = size;
			UIButton button = go.AddComponent<UIButton>();
			button.spriteText = Hud.Text("Label", go.transform, "");
			return button;
		}

		// ---------------------------------------------------------------- techniques

		// The player prefab's techniques: how each spends spirit (immediate casts spend a fixed part
		// or all of it, lasting ones drain it per second while they run), what it works through
		// (fist, blade, gun or the player himself), its figures and its card.
		public static void ConfigureTechniques(PlayerController player)
		{
			BsTechniqueHandler h = player.techniqueHandler;
			Presentation.AddBones(player.gameObject);
			Transform pelvis = BSUtil.FindChildTransform(player.gameObject, "Skeleton_Nulls_Root:Pelvis");

			h.ChargedShockwave = Technique(h.ChargedShockwave, BsTechnique.TechniqueSpiritUseType.ImmediateAllAvailable, 1f, BsTechnique.TechniqueTarget.Fist);
			h.ChargedShockwave.DamagePerSpiritHeavy = 15f;
			h.ChargedShockwave.DamagePerSpiritLight = 5f;

			h.BurningBlade = Technique(h.BurningBlade, BsTechnique.TechniqueSpiritUseType.OverTime, 0.15f, BsTechnique.TechniqueTarget.Blade);
			h.BurningBlade.DamageLinearBonus = 2f;
			h.BurningBlade.DamageMultiplicativeBonus = 1.5f;

			h.StaticRounds = Technique(h.StaticRounds, BsTechnique.TechniqueSpiritUseType.OverTime, 0.15f, BsTechnique.TechniqueTarget.Gun);
			h.StaticRounds.DamageLinearBonus = 2f;
			h.StaticRounds.DamageMultiplicativeBonus = 1.5f;

			h.SecondWind = Technique(h.SecondWind, BsTechnique.TechniqueSpiritUseType.ImmediateFixed, 1f, BsTechnique.TechniqueTarget.Self);
			h.SecondWind.HealAmount = 0.5f;

			h.Regeneration = Technique(h.Regeneration, BsTechnique.TechniqueSpiritUseType.OverTime, 0.1f, BsTechnique.TechniqueTarget.Self);
			h.Regeneration.HealPerSecond = 0.25f;

			h.IncendiaryRounds = Technique(h.IncendiaryRounds, BsTechnique.TechniqueSpiritUseType.OverTime, 0.15f, BsTechnique.TechniqueTarget.Gun);
			h.IncendiaryRounds.DamageLinearBonus = 3f;
			h.IncendiaryRounds.DamageMultiplicativeBonus = 1.5f;

			h.HollowPointRounds = Technique(h.HollowPointRounds, BsTechnique.TechniqueSpiritUseType.OverTime, 0.15f, BsTechnique.TechniqueTarget.Gun);
			h.HollowPointRounds.DamageLinearBonus = 5f;
			h.HollowPointRounds.DamageMultiplicativeBonus = 2f;
			h.HollowPointRounds.EffectChance = 0.35f;

			h.Impale = Technique(h.Impale, BsTechnique.TechniqueSpiritUseType.ImmediateAllAvailable, 1f, BsTechnique.TechniqueTarget.Blade);
			h.Impale.DamagePerSpirit = 20f;

			h.UnrelentingAssault = Technique(h.UnrelentingAssault, BsTechnique.TechniqueSpiritUseType.OverTime, 0.15f, BsTechnique.TechniqueTarget.Blade);
			h.UnrelentingAssault.DamageLinearBonus = 2f;
			h.UnrelentingAssault.DamageMultiplicativeBonus = 1.5f;

			h.HandCannon = Technique(h.HandCannon, BsTechnique.TechniqueSpiritUseType.ImmediateAllAvailable, 1f, BsTechnique.TechniqueTarget.Gun);
			h.HandCannon.DamagePerSpirit = 20f;

			h.ChargedBarrier = Technique(h.ChargedBarrier, BsTechnique.TechniqueSpiritUseType.OverTime, 0.1f, BsTechnique.TechniqueTarget.Self);
			h.ChargedBarrier.AttachBone = pelvis;
			h.ChargedBarrier.OnHitEffectBone = pelvis;
			h.ChargedBarrier.StunAttackers = true;
			h.ChargedBarrier.StunAttackersWhenBlocking = true;
		}

		private static T Technique<T>(T technique, BsTechnique.TechniqueSpiritUseType use, float amount, BsTechnique.TechniqueTarget element) where T : BsTechnique, new()
		{
			if (technique == null)
			{
				technique = new T();
			}
			technique.SpiritUseType = use;
			technique.SpiritUseAmount = amount;
			technique.TechniqueElement = element;
			technique.CardMaterial = new Material(Shader.Find("Transparent/Diffuse"));
			technique.CardMaterial.name = "Card" + technique.TechniqueType;
			return technique;
		}
	}
}
