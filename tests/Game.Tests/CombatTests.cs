// Combat in the first chapter scene (jobs J22-J26), from the start as the host joins it: the
// train yard's encounter (host/Combat.cs), its enemies from the pool (host/Enemies.cs), the
// player's input handlers, the gesture handler and the quick-time events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CombatTests
	{
		private const float Frame = 1f / 30f;

		// Boots, starts a new game at chapter one (as the main menu does) and waits for the yard.
		private static GameRun StartChapter(BsDifficulties difficulty = BsDifficulties.Medium)
		{
			GameRun run = new GameRun();
			run.Wait(2f);
			BsGame.Instance.StartGame(true, difficulty, BsChapters.EP1_CP1);
			run.Wait(3f);
			// The yard's start drains the new player; the fights here are tested at full power.
			BSPlayerStats.Instance.FullPower = true;
			PlayerController.Instance.ResetMoves();
			return run;
		}

		private static BsCombatController Encounter()
		{
			return BsSceneController.Instance.GetComponentsInChildren<BsCombatController>(true)[0];
		}

		// The player walks into the encounter's trigger.
		private static BsCombatController StartFight(GameRun run)
		{
			PlayerController.Instance.transform.position = GameObject.Find(Combat.StartTriggerName).transform.position;
			// Put past the barrier, as a relocation does (BsRelocatePlayerTriggerBehavior).
			PlayerController.Instance.collisionInfo.Reset();
			run.Wait(0.5f);
			return Encounter();
		}

		private static List<EnemyController> Alive(BsCombatController combat)
		{
			return combat.enemies.Select(a => (EnemyController)a.ActorController).Where(e => e.isAlive && e.gameObject.active).ToList();
		}

		// The player's blow that ends each enemy, once its spawn move is over.
		private static void Kill(GameRun run, IEnumerable<EnemyController> enemies)
		{
			List<EnemyController> list = enemies.ToList();
			Assert.True(run.WaitUntil(() => list.All(e => e.curStateName != "spawn"), 5f));
			foreach (EnemyController e in list)
			{
				e.TakeDamage(PlayerController.Instance.gameObject, e.CurHealth * 10f + 10f, 3, 0f, "", "", 0f, DamageType.HeavyMelee, false);
			}
		}

		[Fact]
		public void J22_EncounterSpawnsWavesUnderBarriersAndWinningPaysDropsAndHandsBack()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				int gold = stats.Gold;
				// Just outside the fenced ground's east fence, level with the trigger: no fight.
				PlayerController.Instance.transform.position = new Vector3(Chapter.PathX + 8.9f, 0f, 34.7f);
				run.Wait(0.5f);
				Assert.NotEqual(PlayerControllerMode.Combat, PlayerController.Instance.Mode);
				BsCombatController combat = StartFight(run);

				Assert.Same(combat, BsSceneController.Instance.CurrentController);
				Assert.Equal(PlayerControllerMode.Combat, PlayerController.Instance.Mode);
				List<EnemyController> first = Alive(combat);
				Assert.Equal(new[] { "Corrupted", "Corrupted" }, first.Select(e => e.name));
				Assert.All(first, e => Assert.Equal("EnemyPool", e.transform.parent.name));
				CombatBarrier[] barriers = combat.GetComponentsInChildren<CombatBarrier>();
				Assert.Equal(2, barriers.Length);
				Assert.All(barriers, b => Assert.True(b.collider.enabled));
				Assert.IsType<BsCombatHUD>(BsGUIManager.Instance.CurrentGUI);
				Assert.True(MusicBank.Instance["combatmusic"].Source.AudioSource.isPlaying);

				// Both down: the wave comes from the pool at the wave spawn points.
				Kill(run, first);
				Assert.True(run.WaitUntil(() => Alive(combat).Count == 0, 2f));
				Assert.True(run.WaitUntil(() => Alive(combat).Count == 2, 6f));
				List<EnemyController> wave = Alive(combat);
				Assert.Equal(new[] { "Corrupted", "Reaper" }, wave.Select(e => e.name));
				Assert.True(combat.HasMoreWaves == false);

				// The last one down wins: gold for the fight, the barrier shard, back to navigation.
				List<string> notices = new List<string>();
				Kill(run, wave);
				Assert.True(run.WaitUntil(() =>
				{
					SpriteText label = NotificationBar.Instance.label;
					if (label != null && !string.IsNullOrEmpty(label.Text) && !notices.Contains(label.Text))
					{
						notices.Add(label.Text);
					}
					return BsSceneController.Instance.CurrentController is BsNavigationController && notices.Contains(Combat.WonNotice);
				}, 10f));
				BsEarnedGoldSettings earned = BsGame.Instance.GameplaySettings.EarnedGoldSettings;
				Assert.True(stats.Gold - gold >= earned.CombatGoldBase + (int)(330f * earned.CombatGoldEnemyHealthScale));
				Assert.True(stats.IsShardCollected(2, 0));
				Assert.All(barriers, b => Assert.False(b.collider.enabled));
				Assert.False(combat.gameObject.active);

				// The switch back to navigation saved the scene as a checkpoint.
				BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				Assert.True(File.Exists(Path.Combine(BsSceneController.CheckpointSaveFolder, Chapter.SceneName + ".scn.json")));
			}
		}
			// ---------------------------------------------------------------- gestures

		public enum Stroke { Forward, Reversed, OtherShape, FirstHalf, None }

		private static void Draw(Stroke stroke, GestureShape shape)
		{
			switch (stroke)
			{
			case Stroke.Forward: ScriptRunner.Trace(GameRun.ShapePath(shape)); break;
			case Stroke.Reversed: ScriptRunner.Trace(GameRun.ShapePath(shape).Reverse().ToArray()); break;
			case Stroke.OtherShape: ScriptRunner.Trace(GameRun.ShapePath(shape == GestureShape.Symbol1 ? GestureShape.Symbol2 : GestureShape.Symbol1)); break;
			case Stroke.FirstHalf: ScriptRunner.Trace(GameRun.ShapePath(shape, 2)); break;
			}
		}

		// J24: the gesture handler matches a traced stroke against the shape from
		// Resources/Gestures/gestures: the shape drawn from either end succeeds, another shape or
		// an unfinished one fails, and no stroke in the time limit times out.
		[Theory]
		[InlineData(GestureShape.Symbol13, Stroke.Forward, GestureSuccessType.Success)]
		[InlineData(GestureShape.Symbol13, Stroke.Reversed, GestureSuccessType.Success)]
		[InlineData(GestureShape.Symbol13, Stroke.OtherShape, GestureSuccessType.Fail)]
		[InlineData(GestureShape.Symbol13, Stroke.FirstHalf, GestureSuccessType.Fail)]
		[InlineData(GestureShape.Symbol13, Stroke.None, GestureSuccessType.TimeOut)]
		[InlineData(GestureShape.DemonBarrier2, Stroke.Forward, GestureSuccessType.Success)]
		public void J24_TracedStrokeIsMatchedAgainstTheGestureFile(GestureShape shape, Stroke stroke, GestureSuccessType expected)
		{
			using (GameRun run = new GameRun())
			{
				run.Wait(2f);
				List<GestureSuccessType> results = new List<GestureSuccessType>();
				GestureShape reported = GestureShape.RandomShape;
				BSGestureHandler.Instance.DoGesture(shape, 2f, (result, s) => { results.Add(result); reported = s; }, null);
				Assert.True(BSGestureHandler.Instance.Showing);
				run.Wait(0.1f);
				Draw(stroke, shape);
				Assert.True(run.WaitUntil(() => results.Count > 0, 3f));
				Assert.Equal(new[] { expected }, results);
				Assert.Equal(shape, reported);
				Assert.False(BSGestureHandler.Instance.Showing);
			}
		}
			// ---------------------------------------------------------------- quick-time events


		// The screen rect the one-hand input handler gives an enemy.
		private static Rect ScreenRect(EnemyController e)
		{
			OneHandCombatInputHandler handler = (OneHandCombatInputHandler)PlayerController.Instance.inputHandler;
			OneHandCombatInputHandler.Projection projection = handler.projections[e.TargetableInstance.GetInstanceID()];
			Assert.True(projection.isVisible);
			return projection.rect;
		}

		// Stands the player in front of the first enemy and beats it below the QTE threshold.
		private static EnemyController DazeOne(GameRun run, BsCombatController combat)
		{
			PlayerController p = PlayerController.Instance;
			EnemyController e = Alive(combat)[0];
			Assert.True(run.WaitUntil(() => e.curStateName != "spawn", 3f));
			p.transform.position = e.transform.position + (p.transform.position - e.transform.position).normalized * 1.5f;
			p.RotateTo(e.transform.position);
			run.Wait(0.2f);
			float threshold = QuickTimeEventController.Instance.defaultHealthThresholdPercentage / 100f;
			e.TakeDamage(p.gameObject, e.CurHealth - 0.5f * threshold * e.MaxHealth, 1, 0f, "", "", 0f, DamageType.LightMelee, false);
			run.Wait(0.2f);
			Assert.Equal("dazed", e.curStateName);
			return e;
		}

		// A haymaker (double swipe) on the dazed enemy walks the player in and starts the finisher,
		// which asks for a symbol.
		internal static void HaymakerIntoQTE(GameRun run, EnemyController e)
		{
			GameRun.DoubleSwipe(ScreenRect(e));
			Assert.True(run.WaitUntil(() => QuickTimeEventController.Instance.isQTEActive, 2f));
			Assert.Equal("qte", PlayerController.Instance.curStateName);
			Assert.Equal("qte", e.curStateName);
			// The gesture is asked for in slow motion, on the QTE HUD.
			Assert.True(run.WaitUntil(() => BsQTEHUD.Instance.State == BsQTEHUD.HudState.ShowingSymbol, 3f));
			Assert.True(run.WaitUntil(() => BsGUIManager.Instance.CurrentGUI == BsQTEHUD.Instance && Time.timeScale < 0.5f, 0.5f));
		}

		[Fact]
		public void J25_DazedEnemyHaymakeredIntoQTEAndTheTracedSymbolFinishesIt()
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats stats = BSPlayerStats.Instance;
				// A new game starts at full power, which counts no metrics; the chapter's stat
				// trigger (BsDarkAndPowerfulTrigger) takes it away, as here.
				stats.FullPower = false;
				// The challenge report arms the tracked metrics, as the journal does.
				Assert.True(stats.CombinedMetrics.MetricListeners.ContainsKey("QTESuccess"));
				int qteMetric = stats.CombinedMetrics.GetMetricValue("QTESuccess");
				int succeeded = stats.TutorialState.QuicktimeEventsSucceeded;
				int fragments = stats.SpiritFragments;
				BsCombatController combat = StartFight(run);
				EnemyController e = Alive(combat)[0];
				// This enemy carries the combat's green fragment challenge.
				e.fragmentChallengeToDo = BsCombatController.FragmentChallenge.GreenQTE;
				DazeOne(run, combat);
				Assert.True(e.awardFragmentOnQTESuccess);
				HaymakerIntoQTE(run, e);
				// The symbol to trace shows on the HUD, with its timer.
				Assert.True(BsQTEHUD.Instance.Symbols[(int)BsQTEHUD.Instance.NextShape].gameObject.activeInHierarchy);
				Assert.True(BsQTEHUD.Instance.Timer.gameObject.activeInHierarchy);

				Draw(Stroke.Forward, BsQTEHUD.Instance.NextShape);
				Assert.True(run.WaitUntil(() => !QuickTimeEventController.Instance.isQTEActive, 15f));
				// The fragment notice waits in the queue: notices are held while a fight runs.
				Assert.True(NotificationBar.Instance.HasQueue);
				Assert.False(e.isAlive);
				Assert.Equal(PlayerController.Instance.streakMeterMax, PlayerController.Instance.StreakMeter);
				Assert.Equal(qteMetric + 1, stats.CombinedMetrics.GetMetricValue("QTESuccess"));
				Assert.Equal(succeeded + 1, stats.TutorialState.QuicktimeEventsSucceeded);
				Assert.Equal(fragments + 1, stats.SpiritFragments);
				Assert.IsType<BsCombatHUD>(BsGUIManager.Instance.CurrentGUI);
				Assert.Equal(1f, Time.timeScale);
			}
		}

		[Fact]
		public void J25_AWrongSymbolPlaysTheFailureMovesAndTheEnemyGetsAway()
		{
			using (GameRun run = StartChapter())
			{
				BsCombatController combat = StartFight(run);
				EnemyController e = DazeOne(run, combat);
				HaymakerIntoQTE(run, e);
				Draw(Stroke.OtherShape, BsQTEHUD.Instance.NextShape);
				Assert.True(run.WaitUntil(() => PlayerController.Instance.GetCurrentMoveName() == QuickTimeEventController.QTE_FAILURE_PLAYER_GENERIC, 1f));
				Assert.StartsWith(QuickTimeEventController.QTE_FAILURE, e.GetCurrentMoveName());
				Assert.True(run.WaitUntil(() => !QuickTimeEventController.Instance.isQTEActive, 5f));
				Assert.True(e.isAlive);
				Assert.True(e.CurrentAI.enabled);
				Assert.IsType<BsCombatHUD>(BsGUIManager.Instance.CurrentGUI);
			}
		}
			// ---------------------------------------------------------------- player combat

		public enum Gesture { Swipe, Tap, HoldAndRelease, DoubleSwipe, TwoFingerHold, TwoFingerTap }

		// The player two metres in front of the first enemy, facing it, the fight on.
		private static EnemyController FaceAnEnemy(GameRun run, float distance = 2f)
		{
			BsCombatController combat = StartFight(run);
			PlayerController p = PlayerController.Instance;
			EnemyController e = Alive(combat)[0];
			Assert.True(run.WaitUntil(() => e.curStateName != "spawn" && !e.CurrentAI.TimedDeactivation, 4f));
			p.transform.position = e.transform.position + (p.transform.position - e.transform.position).normalized * distance;
			p.RotateTo(e.transform.position);
			run.Wait(0.1f);
			return e;
		}

		private static void Fingers(int frames, Action onFrame, params Touch[] touches)
		{
			for (int i = 0; i < frames; i++)
			{
				Input.HostSetTouches(touches);
				Engine.Frame(Frame);
				onFrame();
				for (int t = 0; t < touches.Length; t++)
				{
					touches[t].phase = TouchPhase.Stationary;
				}
			}
			for (int t = 0; t < touches.Length; t++)
			{
				touches[t].phase = TouchPhase.Ended;
			}
			Input.HostSetTouches(touches);
			Engine.Frame(Frame);
			Input.HostSetTouches();
			Engine.Frame(Frame);
		}

		private static void Perform(GameRun run, Gesture gesture, Rect rect, Action onFrame)
		{
			Vector2 c = rect.center;
			switch (gesture)
			{
			case Gesture.Swipe: run.Script.Stroke(new Vector2(rect.xMin - 20f, c.y), new Vector2(rect.xMax + 20f, c.y), 0.15f); break;
			case Gesture.Tap: run.Script.Stroke(c, c, 0.1f); break;
			case Gesture.HoldAndRelease: run.Script.Stroke(c, c, 1.2f); break;
			case Gesture.DoubleSwipe: GameRun.DoubleSwipe(rect); break;
			case Gesture.TwoFingerHold: Fingers(15, onFrame, new Touch(0, new Vector2(100f, 300f), TouchPhase.Began), new Touch(1, new Vector2(650f, 300f), TouchPhase.Began)); break;
			case Gesture.TwoFingerTap: Fingers(1, onFrame, new Touch(0, new Vector2(200f, 150f), TouchPhase.Began), new Touch(1, new Vector2(210f, 150f), TouchPhase.Began)); break;
			}
		}

		// Notes the player's state and move when they change.
		private static void Note(List<string> seen)
		{
			PlayerController p = PlayerController.Instance;
			string now = p.curStateName + ":" + p.GetCurrentMoveName();
			if (seen.Count == 0 || seen[seen.Count - 1] != now)
			{
				seen.Add(now);
			}
		}

		private static List<string> Watch(GameRun run, float seconds, List<string> seen)
		{
			for (float t = 0f; t < seconds; t += Frame)
			{
				Note(seen);
				run.Wait(Frame);
			}
			return seen;
		}

		// J23: through the one-hand input handler a swipe across an enemy slashes it, a tap shoots
		// it, a held press charges and its release fires the charged shot, a two-finger swipe
		// throws the haymaker (uncharged when drained), two fingers held block and a quick
		// two-finger tap dodges; each hit's effects are in the effect bank.
		[Theory]
		[InlineData(Gesture.Swipe, "attack:R", true)]
		[InlineData(Gesture.Tap, "attack:T", true)]
		[InlineData(Gesture.HoldAndRelease, "attack:CSS1", true)]
		[InlineData(Gesture.DoubleSwipe, "attack:HC", true)]
		[InlineData(Gesture.DoubleSwipe, "attack:HNC", true, false)]
		[InlineData(Gesture.TwoFingerHold, "block:block", false)]
		[InlineData(Gesture.TwoFingerTap, "dive:dive", false)]
		public void J23_OneHandGesturePlaysItsMove(Gesture gesture, string expected, bool hits, bool fullPower = true)
		{
			using (GameRun run = StartChapter())
			{
				BSPlayerStats.Instance.FullPower = fullPower;
				PlayerController.Instance.ResetMoves();
				EnemyController e = FaceAnEnemy(run);
				float health = e.CurHealth;
				List<string> seen = new List<string>();
				Perform(run, gesture, ScreenRect(e), () => Note(seen));
				Watch(run, 1.5f, seen);
				Assert.Contains(expected, seen);
				Assert.Equal(hits, e.CurHealth < health);
				Assert.DoesNotContain("EffectBank: request to play missing", run.Output);
			}
		}
			// Slashes back and forth across the enemy, as fast as the moves' combo windows allow.
		[Fact]
		public void J23_AlternatingSlashesChainIntoACombo()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = FaceAnEnemy(run);
				// The enemy stands still (its AI off, so it does not block), so every slash lands.
				e.CurrentAI.enabled = false;
				BSPlayerMetric style = BSPlayerStats.Instance.GetMetric(BSPlayerMetric.MetricType.StyleRating);
				float health = e.CurHealth;
				List<string> moves = new List<string>();
				int combo = 0;
				for (int i = 0; i < 4; i++)
				{
					Rect r = ScreenRect(e);
					float from = i % 2 == 0 ? r.xMin - 20f : r.xMax + 20f;
					float to = i % 2 == 0 ? r.xMax + 20f : r.xMin - 20f;
					run.Script.Stroke(new Vector2(from, r.center.y), new Vector2(to, r.center.y), 0.15f);
					moves.Add(p.GetCurrentMoveName());
					for (int f = 0; f < 14; f++)
					{
						run.Wait(Frame);
						combo = Math.Max(combo, p.ComboMeter);
					}
				}
				Assert.Equal(new[] { "R", "L", "R2", "LF6" }, moves);
				Assert.True(combo >= 2);
				Assert.True(e.CurHealth < health);
				Assert.True(style.BattleValue > 0f);
				Assert.True(p.CurSpirit > 0f);
			}
		}

		// A tap on another enemy makes it the player's target (and shoots it).
		[Fact]
		public void J23_TappingAnotherEnemySelectsItAsTheTarget()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController first = FaceAnEnemy(run);
				EnemyController other = Alive(Encounter()).First(e => e != first);
				other.transform.position = first.transform.position + p.transform.right * 1.5f;
				run.Wait(0.2f);
				Assert.Same(first.TargetableInstance, p.curTarget);
				Rect r = ScreenRect(other);
				run.Script.Stroke(r.center, r.center, 0.1f);
				run.Wait(0.2f);
				Assert.Same(other.TargetableInstance, p.curTarget);
				Assert.Equal("T", p.GetCurrentMoveName());
			}
		}

		// An enemy standing straight ahead far beyond reach is not the player's target; once the
		// player stands within reach of it, it is.
		[Fact]
		public void J23_AnEnemyAheadIsTargetedOnlyWithinReach()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = FaceAnEnemy(run, 9f);
				Alive(Encounter()).ForEach(a => a.CurrentAI.enabled = false);
				run.Wait(0.3f);
				Assert.Null(p.curTarget);
				p.transform.position = e.transform.position + (p.transform.position - e.transform.position).normalized * 2f;
				run.Wait(0.2f);
				Assert.Same(e.TargetableInstance, p.curTarget);
			}
		}

		// Enemy blows cost health and streak; under 60 health the camera's sound is muffled.
		[Fact]
		public void J23_EnemyHitsCostHealthAndStreakAndLowHealthMufflesTheSound()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = FaceAnEnemy(run, 1.5f);
				p.StreakMeter = 20;
				p.CurHealth = 62f;
				float health = p.CurHealth;
				AudioLowPassFilter filter = BsSceneController.Instance.CurrentCamera.GetComponent<AudioLowPassFilter>();
				Assert.False(filter.enabled);
				Assert.True(run.WaitUntil(() => p.CurHealth < health, 8f));
				Assert.True(p.lastDamageSource.GetComponent<EnemyController>() != null);
				Assert.Equal(20 - p.streakDecrementOnDamage, p.StreakMeter);
				Assert.Equal(1, p.hitsSustainedWithoutResponse);
				Assert.True(filter.enabled);
				Assert.Equal(Mathf.SmoothStep(2500f, 8000f, (Mathf.Max(30f, p.CurHealth) - 30f) / 30f), filter.cutoffFrequency, 2);
			}
		}

		// A blade that bleeds (a gunblade attribute) leaves the slashed enemy losing health.
		[Fact]
		public void J23_ABleedingBladeLeavesTheSlashedEnemyBleeding()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				p.Weapon.GetComponent<Gunblade>().bladeAttributes.bladeBleedEffect = true;
				EnemyController e = FaceAnEnemy(run);
				Perform(run, Gesture.Swipe, ScreenRect(e), () => { });
				Assert.True(run.WaitUntil(() => e.attachedEffects.OfType<BleedingStatus>().Any(), 1.5f));
				run.Wait(0.3f);
				float health = e.CurHealth;
				run.Wait(0.5f);
				Assert.True(e.CurHealth < health);
			}
		}

		// Two-hand controls: the right thumb's swipe slashes the enemy in front, the punch button
		// throws the haymaker.
		[Fact]
		public void J23_TwoHandControlsSlashWithTheRightThumbAndPunchWithTheButton()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				BSPlayerStats.Instance.TwoHandControls = true;
				Assert.IsType<TwoHandCombatInputHandler>(p.inputHandler);
				EnemyController e = FaceAnEnemy(run);
				float health = e.CurHealth;
				List<string> seen = new List<string>();
				run.Script.Stroke(new Vector2(Screen.width * 0.7f, Screen.height * 0.45f), new Vector2(Screen.width * 0.95f, Screen.height * 0.45f), 0.15f);
				Watch(run, 1f, seen);
				Assert.Contains("attack:R", seen);
				Assert.True(e.CurHealth < health);
				Vector2 punch = BsHUD.Instance.controls.PunchRect.center;
				seen.Clear();
				run.Script.Stroke(punch, punch, 0.1f);
				Watch(run, 1f, seen);
				Assert.Contains("attack:HC", seen);
			}
		}
			// ---------------------------------------------------------------- enemies

		// The fight on, its own two enemies held back (their AI paused, as the combat's AI delay
		// does), and one enemy of the given kind spawned from the pool in front of the player.
		private static EnemyController SpawnAlone(GameRun run, string name, float distance = 4f, bool middle = false)
		{
			BsCombatController combat = StartFight(run);
			foreach (EnemyController other in Alive(combat))
			{
				other.CurrentAI.TimedDisable(1000f);
			}
			PlayerController p = PlayerController.Instance;
			if (middle)
			{
				// Away from the fight's barriers, with room on every side.
				p.transform.position = combat.transform.position;
				p.collisionInfo.Reset();
			}
			EnemyController e = combat.SpawnEnemy(name, p.transform.position + p.transform.forward * distance, false, true);
			Assert.NotNull(e);
			return e;
		}

		private static void ArmMetrics()
		{
			// A new game runs at full power, which counts no metrics (the chapter's stat trigger
			// ends it); the challenge report arms the tracked ones.
			BSPlayerStats.Instance.FullPower = false;
			Assert.NotEmpty(BSPlayerStats.Instance.CombinedMetrics.MetricListeners);
		}

		// Runs until the enemy has hit the player, noting its AI states and moves.
		private static bool FightUntilHit(GameRun run, EnemyController e, float seconds, List<string> states, List<string> moves)
		{
			PlayerController p = PlayerController.Instance;
			float last = p.lastDamageTime;
			return run.WaitUntil(() =>
			{
				string state = e.CurrentAI.curStateName;
				if (!string.IsNullOrEmpty(state) && !states.Contains(state))
				{
					states.Add(state);
				}
				string move = e.GetCurrentMoveName();
				if (move != null && !moves.Contains(move))
				{
					moves.Add(move);
				}
				return p.lastDamageTime != last && p.lastDamageSource == e.gameObject;
			}, seconds);
		}

		// J26: every kind of enemy closes in through its AI states, hits the player with its own
		// moves, takes the player's damage, and dies back into the pool with the kill metric.
		[Theory]
		[InlineData("Corrupted", typeof(CorruptedAI), EnemyController.EnemyType.Corrupted)]
		[InlineData("Reaper", typeof(BullyAI), EnemyController.EnemyType.Bully)]
		[InlineData("Barman", typeof(BarmanAI), EnemyController.EnemyType.Barman)]
		[InlineData("Sheriff", typeof(SheriffAI), EnemyController.EnemyType.Sheriff)]
		public void J26_EnemyFightsThroughItsAIAndDiesBackIntoThePool(string name, Type ai, EnemyController.EnemyType kind)
		{
			using (GameRun run = StartChapter())
			{
				ArmMetrics();
				BSPlayerStats stats = BSPlayerStats.Instance;
				PlayerController p = PlayerController.Instance;
				int kills = stats.CombinedMetrics.GetMetricValue("KillAnyEnemy");
				EnemyController e = SpawnAlone(run, name);
				Assert.IsType(ai, e.CurrentAI);
				Assert.Equal(kind, e.EnemyClass);

				List<string> states = new List<string>();
				List<string> moves = new List<string>();
				float health = p.CurHealth;
				Assert.True(FightUntilHit(run, e, 12f, states, moves), string.Join(",", states) + " | " + string.Join(",", moves));
				Assert.Contains("aggressive", states);
				Assert.True(p.CurHealth < health);

				health = e.CurHealth;
				e.TakeDamage(p.gameObject, 10f, 1, 0f, "", "", 0f, DamageType.LightMelee, false);
				Assert.Equal(health - 10f * p.CurrentDifficultySettings.OutgoingDamageScale, e.CurHealth, 3);

				BsCombatController combat = e.currentCombatController;
				Kill(run, new[] { e });
				Assert.True(run.WaitUntil(() => !e.gameObject.active, 15f));
				Assert.False(combat.enemies.Any(a => a.ActorController == e));
				Assert.False(e.isValidTarget);
				Assert.Equal("EnemyPool", e.transform.parent.name);
				Assert.Equal(kills + 1, stats.CombinedMetrics.GetMetricValue("KillAnyEnemy"));
			}
		}
			// The thrower holds its fire position (the spot a gallery slot gives it) and lobs molotovs
		// from the pool at the player; they burst into fire where they land.
		[Fact]
		public void J26_TheThrowerLobsMolotovsFromThePool()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = SpawnAlone(run, "CorruptedRanged", 6f);
				RangedAI thrower = (RangedAI)e.CurrentAI;
				thrower.FirePosition = e.transform.position;
				thrower.RetreatPosition = e.transform.position + p.transform.forward * 3f;
				EnemyPool pool = BsSceneController.Instance.EnemyPool;
				List<string> moves = new List<string>();
				bool thrown = false;
				Assert.True(run.WaitUntil(() =>
				{
					string move = e.GetCurrentMoveName();
					if (move != null && !moves.Contains(move)) moves.Add(move);
					thrown |= pool.GetProjectilesActive(Enemies.Molotov) > 0;
					return UnityEngine.Object.FindObjectOfType(typeof(MolotovFire)) != null;
				}, 25f), string.Join(",", moves));
				Assert.Contains("throwLow", moves);
				Assert.True(thrown);
				// The fire burns the player standing in it.
				float health = p.CurHealth;
				Assert.True(run.WaitUntil(() => p.CurHealth < health && p.lastDamageSource.GetComponent<MolotovFire>() != null, 3f));
			}
		}

		// The sheriff takes the fight's corrupted as his allies: each ally's death sends him
		// raging, with both gone he rallies and summons two more, blows while they live make him
		// lash out, and in the cabal fight he mans the minigun.
		[Fact]
		public void J26_TheSheriffRagesSummonsLashesAndMansTheMinigun()
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = SpawnAlone(run, "Sheriff", middle: true);
				SheriffAI sheriff = (SheriffAI)e.CurrentAI;
				BsCombatController combat = e.currentCombatController;
				List<string> states = new List<string>();
				Func<string, float, bool> reaches = (state, seconds) => run.WaitUntil(() =>
				{
					string now = sheriff.curStateName;
					if (!string.IsNullOrEmpty(now) && (states.Count == 0 || states[states.Count - 1] != now)) states.Add(now);
					return now == state;
				}, seconds);

				Assert.True(run.WaitUntil(() => sheriff.Corrupted1 != null && sheriff.Corrupted2 != null, 3f));
				List<EnemyController> allies = new List<EnemyController> { sheriff.Corrupted1, sheriff.Corrupted2 };
				Kill(run, new[] { allies[0] });
				Assert.True(reaches("raging", 5f), string.Join(",", states));
				Kill(run, new[] { allies[1] });
				Assert.True(reaches("rallying", 20f), string.Join(",", states));
				// The summoned pair come from the pool (the dead allies' own bodies, reused).
				Assert.True(run.WaitUntil(() => !sheriff.Corrupted1Death && !sheriff.Corrupted2Death && sheriff.Corrupted1.isAlive && sheriff.Corrupted2.isAlive, 10f), string.Join(",", states));
				Assert.Equal(2, Alive(combat).Count(a => a.CurrentAI is CorruptedAI && a.curStateName != "dead"));

				// With his allies up again, the player's blows build rage until he lashes out.
				Assert.True(run.WaitUntil(() =>
				{
					if (sheriff.curStateName != "lashing" && e.curStateName != "spawn")
					{
						e.TakeDamage(p.gameObject, 5f, 1, 0f, "", "", 0f, DamageType.LightMelee, false);
					}
					return reaches("lashing", Frame);
				}, 15f), string.Join(",", states));

				((SheriffController)e).inCabalCombat = true;
				Assert.True(reaches("minigunning", 2f), string.Join(",", states));
				Assert.True(run.WaitUntil(() => e.curStateName == "minigunning" && !e.isValidTarget, 2f));
			}
		}
			// Elite modifiers from Settings/actorModifiers: those whose filter takes the enemy's type
		// (or every type) are offered; applying one changes its fields and name, and the pool's
		// reset puts them back. The values read are the same whatever the device's language (German
		// writes decimals with a comma).
		[Theory]
		[InlineData("en-US")]
		[InlineData("de-DE")]
		public void J26_EliteModifiersFromTheSettingsChangeTheEnemysValues(string language)
		{
			CultureInfo device = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(language);
			try
			{
				using (GameRun run = StartChapter())
				{
					PlayerController p = PlayerController.Instance;
					EnemyController e = Alive(StartFight(run))[0];
					if (e.ActiveActorModifier != null)
					{
						e.ActiveActorModifier.Restore();
					}
					int weights = 0;
					List<BsActorModifierManager.ActorModifier> offered = BsActorModifierManager.Instance.GetModifiersForEnemy(e, ref weights);
					Assert.Equal(new[] { "Hulking", "Swift", null, "Relentless" }, offered.Select(m => m.Modifier.NamePrefix));
					Assert.Equal(30, weights);
					EnemyAI ai = e.CurrentAI;
					int retaliate = ai.aggressiveRetaliateAttackThreshold;
					float run0 = e.runSpeed;

					e.SetActorModifier(offered[0]);
					Assert.Equal(120f, e.MaxHealth);
					Assert.Equal(120f, e.CurHealth);
					Assert.Equal(12.5f, e.ApplyDamageDealtModifiers(10f, p.gameObject, DamageType.LightMelee));
					Assert.Contains("Hulking", e.ActorName);

					// Another replaces it (no stacking): a faster walker with the AI's own fields changed.
					e.SetActorModifier(offered[1]);
					Assert.Equal(60f, e.MaxHealth);
					Assert.Equal(run0 + 1.5f, e.runSpeed);
					e.SetActorModifier(offered[3]);
					Assert.Equal(run0, e.runSpeed);
					Assert.Equal(retaliate - 3, ai.aggressiveRetaliateAttackThreshold);

					Kill(run, new[] { e });
					Assert.True(run.WaitUntil(() => !e.gameObject.active, 10f));
					Assert.Null(e.ActiveActorModifier);
					Assert.Equal(retaliate, ai.aggressiveRetaliateAttackThreshold);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = device;
			}
		}

		// ---------------------------------------------------------------- damage rules

		// The difficulty scales what the player takes and what enemies take from him.
		[Theory]
		[InlineData(BsDifficulties.Easy, 7.5f, 12.5f)]
		[InlineData(BsDifficulties.Medium, 10f, 10f)]
		[InlineData(BsDifficulties.Hard, 12.5f, 9f)]
		[InlineData(BsDifficulties.Insane, 15f, 8f)]
		public void DamageIsScaledByTheDifficulty(BsDifficulties difficulty, float taken, float dealt)
		{
			using (GameRun run = StartChapter(difficulty))
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = Alive(StartFight(run))[0];
				float health = p.CurHealth;
				Assert.Equal(taken, p.TakeDamage(e.gameObject, 10f, 1, 0f, "", "", 0f, DamageType.LightMelee, true), 3);
				Assert.Equal(health - taken, p.CurHealth, 3);
				health = e.CurHealth;
				Assert.Equal(dealt, e.TakeDamage(p.gameObject, 10f, 1, 0f, "", "", 0f, DamageType.LightMelee, true), 3);
				Assert.Equal(health - dealt, e.CurHealth, 3);
			}
		}

		// While the player blocks (two fingers held), a blockable hit lands at his blocked-damage
		// share, can't take him below 1 health and costs no streak; an unblockable one lands in
		// full.
		[Theory]
		[InlineData(true, 40f, 25f, 20)]
		[InlineData(false, 40f, 10f, 12)]
		[InlineData(true, 5f, 1f, 20)]
		[InlineData(false, 5f, 0f, 12)]
		public void BlockingStopsBlockableHitsButNotOthers(bool blockable, float health, float after, int streak)
		{
			using (GameRun run = StartChapter())
			{
				PlayerController p = PlayerController.Instance;
				EnemyController e = FaceAnEnemy(run);
				e.CurrentAI.TimedDisable(100f);
				p.blockedDamageModifier = 0.5f;
				p.CurHealth = health;
				p.StreakMeter = 20;
				bool hit = false;
				float left = -1f;
				Fingers(12, () =>
				{
					if (!hit && p.IsBlocking)
					{
						hit = true;
						p.TakeDamage(e.gameObject, 30f, 1, 0f, "", "", 0f, DamageType.LightMelee, blockable);
						left = p.CurHealth;
					}
				}, new Touch(0, new Vector2(100f, 300f), TouchPhase.Began), new Touch(1, new Vector2(650f, 300f), TouchPhase.Began));
				Assert.True(hit);
				Assert.Equal(after, left, 3);
				Assert.Equal(streak, p.StreakMeter);
			}
		}
			public enum QTESetup { Default, Disabled, OwnThreshold50, Forced }

		// A hit that leaves an enemy at or under its QTE health threshold (the controller's 25%,
		// or its own) dazes it instead of just hurting it; an enemy with QTE disabled never dazes;
		// a forced QTE can't be killed past the threshold.
		[Theory]
		[InlineData(QTESetup.Default, 42f, false, 18f)]
		[InlineData(QTESetup.Default, 48f, true, 12f)]
		[InlineData(QTESetup.Disabled, 48f, false, 12f)]
		[InlineData(QTESetup.OwnThreshold50, 36f, true, 24f)]
		[InlineData(QTESetup.Forced, 100f, true, 15f)]
		public void HitsUnderTheQTEThresholdDazeTheEnemy(QTESetup setup, float damage, bool dazed, float health)
		{
			using (GameRun run = StartChapter())
			{
				EnemyController e = FaceAnEnemy(run);
				e.CurrentAI.TimedDisable(100f);
				if (e.ActiveActorModifier != null)
				{
					e.ActiveActorModifier.Restore();
					e.CurHealth = e.MaxHealth;
				}
				Assert.Equal(60f, e.CurHealth);
				e.qteParameters.disabled = setup == QTESetup.Disabled;
				e.qteParameters.overrideMainQTEHealthThreshold = setup == QTESetup.OwnThreshold50;
				e.qteParameters.qteHealthThresholdPercentage = 50f;
				e.qteParameters.forceQTE = setup == QTESetup.Forced;
				e.TakeDamage(PlayerController.Instance.gameObject, damage, 1, 0f, "", "", 0f, DamageType.LightMelee, false);
				Assert.Equal(health, e.CurHealth, 3);
				run.Wait(0.2f);
				Assert.Equal(dazed, e.curStateName == "dazed");
				Assert.True(e.isAlive);
			}
		}
	}
}
