// The start's evil mood and death clock: in the first chapter scene (through Chapter.Extras) the
// evil mood controller and the trigger that brings the chapter-five mood in according to the death
// clock (the clock's start and stop triggers are the chapter's own, Triggers/DeathClockStart and
// Triggers/DeathClockStop); on the play HUD (through Hud.Extras) the death clock with its orb timer.
using System;
using UnityEngine;

namespace Host
{
	public static class DeathClock
	{
		public const string MoodTriggerName = "EvilMood";
		public const string OrbPrefab = "GUI/DeathClockOrb";
		public const string OrbClip = "DeathClockOrb";

		// Where the mood trigger stands in the train yard, beside the chapter's row of triggers.
		public static readonly Vector3 MoodTriggerPosition = new Vector3(Chapter.PathX + 40f, 0f, 0f);

		public static void Register()
		{
			Chapter.Extras.Add(AddToChapter);
			Hud.Extras.Add(AddToHUD);
			Engine.RegisterPrefab(OrbPrefab, BuildOrb);
		}

		public static void AddToChapter(GameObject gameplay)
		{
			BsEvilMoodController mood = Build.Child<BsEvilMoodController>("EvilMoodController", gameplay.transform);
			mood.EvilObjects = new Transform[0];
			BsTrigger trigger = Chapter.Trigger(MoodTriggerName, gameplay.transform.Find("Triggers") ?? gameplay.transform, MoodTriggerPosition, Vector3.one * 2f);
			trigger.gameObject.AddComponent<BsCh5EvilMoodTriggerBehaviour>();
		}

		// The clock on the HUD: the time left and the orb whose animation shows how much has run.
		private static void AddToHUD(BsHUD hud)
		{
			BsHUDDeathClock clock = Build.Child<BsHUDDeathClock>("DeathClock", hud.transform);
			clock.TimeText = Build.Child<SpriteText>("DeathClockTime", clock.transform);
			clock.TotalClockTime = 1800f;
			clock.OrbTimerOffset = Build.Object("OrbOffset", clock.transform).transform;
			clock.OrbTimerPrefab = (GameObject)Resources.Load(OrbPrefab);
		}

		private static GameObject BuildOrb()
		{
			GameObject go = Build.Object("DeathClockOrb");
			Animation anim = Build.Child<Animation>("Orb", go.transform);
			AnimationClip clip = new AnimationClip { name = OrbClip };
			clip.length = 10f;
			anim.AddClip(clip, OrbClip);
			anim.clip = clip;
			return go;
		}
	}
}
