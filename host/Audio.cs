// The start's audio: the music tracks of the persistent music bank (each a prefab holding an audio
// source with a placeholder clip), the sound sets of the persistent sound bank (every name the
// game plays by name, each with placeholder clips), and the chapter's listener and ambient player.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Audio
	{
		public static readonly string[] MusicTracks =
		{
			"menumusic", "townmusic", "saloonmusic", "interiormusic", "canyonmusic", "cavernmusic", "jailhousemusic",
			"combatmusic", "bosscombatmusic", "finalbosscombatmusic", "gallerycombatmusic", "arenamusic",
			"chapter5music", "endChapterMusic",
		};

		public const float MusicLength = 120f;

		// The chapter-end piece plays once (the ratings screen plays it and hands it to the next
		// load, and nothing stops it after); every other track loops.
		public const string EndChapterTrack = "endChapterMusic";
		public const float EndChapterLength = 30f;

		// The sound sets: every name the game's code plays through SoundBank (its own calls, the
		// combat moves' CMAPlaySound and damage sounds, the defaults of its sound fields), and those
		// the start's scenes give to sound fields (storm, ambience, collectables, barriers).
		public static readonly string[] SoundSets =
		{
			// menus, store, notices, horde
			"arenaUIAppear", "arenaUIHide", "bossBonus", "comboBonus", "waveBonus", "starSpawn", "getItem", "getSpecial",
			"itemBuy", "techBuy", "upgradeBuy", "toastAppear", "pickupCollect", "qteSlowDown", "qteSpeedUp",
			// items and techniques
			"itemDice", "itemMolasses", "itemPotion", "itemRabbitsFoot", "itemSnakeOil", "itemSpirit",
			"burningBladeCast", "burningBladeLoop", "burningbladehit", "chargedbarriercast", "chargedbarrierhit", "chargedbarrierloop",
			"hollowpointcast", "hollowpointshit", "incendiaryroundscast", "incendiaryroundshit", "regenerationcast", "regenerationloop",
			"staticdischargecharge", "staticdischargehit", "staticrevolvercast", "staticFistHaymakerHit", "staticFistHaymakerNonChargedHit",
			"staticGunfire", "unrelentingcast", "generictechcaststart", "generictechcastend", "rendasundercharge", "killshotcharge",
			"ironfistblocked", "ironfisthit", "evaporate",
			// the player
			"divewilliam", "drawweapon", "holsterweapon", "gunreload", "haymaker", "revolvershot", "swingblade", "stablunge",
			"chargedshotcharge2", "chargedshotcharge3", "chargedshotloop1", "chargedshotloop2", "stepspurs",
			"vocalhitwilliam", "vocaldiewilliam",
			// hits and blocks
			"hit", "blocked", "blockedblade", "blockedbullet", "blockedmetalonmetal", "bodyimpact", "hitbladehard", "hitbladesoft",
			"hitbullet", "hitmeleehard", "hitmeleemedium", "hitmeleesoft", "hitmeleeveryhard", "hitmelestab", "hitscythe",
			"swingmeleehard", "swingmeleemedium", "swingmeleesoft",
			// enemies
			"corruptedspawn", "stepcorrupted", "throwrock", "throwmolotov", "molotovbreak", "molotovshot", "vocalattackcorrupted", "vocalhitcorrupted",
			"vocaldiecorrupted", "vocalgrowlcorrupted",
			"reapercombo1", "reapercombo2", "reaperfast", "reapergrowl", "reaperhitmedium", "reaperhitmediumfrenzy", "reapermedium1",
			"reapermedium2", "reaperspecial1", "reaperspecial2", "reaperstrong", "vocalattackbully", "vocalhitbully", "vocaldiebully",
			"vocalgrowbully", "vocalgrowlbully",
			"barmanblockhit", "barmanhulkcombo", "barmanhulksmash", "barmanleft", "barmanright", "barmanrlcombo", "barmanshoveleapcombo",
			"barmantaunt", "stepbarman", "vocalattackbarman", "vocalhitbarman", "vocaldiebarman",
			"rageannouncesheriff", "sheriffl1", "sheriffl2", "sheriffleap1", "sheriffleap2", "sheriffleapcombo1", "sheriffleapcombo2",
			"sherifflightcombo1", "sheriffragecombo1", "sheriffragecombo2", "sherifftaunt", "vocalhitsheriff", "vocaldiesheriff",
			"gattlingfire", "gattlingricochet", "gattlingspindown", "gattlingspinup",
			// demon barrier
			"demonbarrierassembling", "demonbarrierdissipating", "demonbarriertracefailed", "demonbarrierwrongshard", "demonbarriermissingshard",
			// storm and ambience (given by the start's scenes)
			"rain", "thunder", "ambientwind", "ambientcrow", "ambientcreak",
		};

		// Clips per set (the game picks one by weight) and their length.
		public const int ClipsPerSet = 2;
		public const float SoundLength = 0.5f;

		// The ambient player's sets in the chapter.
		public static readonly string[] AmbientSets = { "ambientwind", "ambientcrow", "ambientcreak" };

		public static void Register()
		{
			foreach (string name in MusicTracks)
			{
				string track = name;
				Engine.RegisterPrefab("Audio/Music/" + track, () => BuildTrack(track));
			}
			Chapter.Extras.Add(AddChapterAudio);
		}

		public static GameObject BuildTrack(string name)
		{
			GameObject go = Build.Object(name);
			AudioSource source = go.AddComponent<AudioSource>();
			AudioClip clip = (AudioClip)Resources.Load("Audio/Music/" + name + "Clip", typeof(AudioClip));
			clip.length = name == EndChapterTrack ? EndChapterLength : MusicLength;
			source.clip = clip;
			source.loop = name != EndChapterTrack;
			source.playOnAwake = false;
			SyberioAudioSource syberio = go.AddComponent<SyberioAudioSource>();
			syberio.Category = SyberioAudioManager.EAudioCategories.Music;
			syberio.AudioSource = source;
			return go;
		}

		// The main menu's track: the menu scene's own bank holds it.
		public const string MenuTrack = "menumusic";

		// Fills the persistent prefab's bank with every track but the menu's.
		public static void FillMusicBank(MusicBank bank)
		{
			bank.persistentTracks = true;
			bank.musicTracks = Array.ConvertAll(Array.FindAll(MusicTracks, name => name != MenuTrack), Track);
		}

		// The main menu's bank: it adds its track to the persistent bank (MusicBank.Awake); its
		// tracks persist (a bank that does not drops them as its own scene loads) until the scene
		// loader releases them, held through the load of a game the menu starts.
		public static void AddMenuMusicBank(Transform parent)
		{
			MusicBank bank = Build.Child<MusicBank>("MusicBank", parent);
			bank.persistentTracks = true;
			bank.musicTracks = new MusicTrack[] { Track(MenuTrack) };
		}

		private static MusicTrack Track(string name)
		{
			return new MusicTrack { trackName = name, fadeInTime = 1f, fadeOutTime = 1f, audioObject = (GameObject)Resources.Load("Audio/Music/" + name) };
		}

		// Fills the sound bank with every sound set, each with its placeholder clips of equal weight.
		public static void FillSoundBank(SoundBank bank)
		{
			List<SoundBank.SoundSet> sets = new List<SoundBank.SoundSet>();
			foreach (string name in SoundSets)
			{
				SoundBank.SoundSet set = new SoundBank.SoundSet();
				set.soundSetName = name;
				set.pitchVariance = 0.05f;
				set.volumeVariance = 0.05f;
				set.entries = new SoundBank.SoundSet.SoundSetEntry[ClipsPerSet];
				for (int i = 0; i < ClipsPerSet; i++)
				{
					AudioClip clip = (AudioClip)Resources.Load("Audio/SFX/" + name + (i + 1), typeof(AudioClip));
					clip.length = SoundLength;
					set.entries[i] = new SoundBank.SoundSet.SoundSetEntry { Clip = clip, Weight = 100 };
				}
				sets.Add(set);
			}
			bank.soundSets = sets.ToArray();
		}

		// The chapter: the follow camera hears (AudioListener), and an ambient player plays its
		// sets around the listener now and then.
		public static void AddChapterAudio(GameObject gameplay)
		{
			foreach (Camera cam in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
			{
				if (cam.gameObject.tag == "MainCamera" && cam.GetComponent<AudioListener>() == null)
				{
					cam.gameObject.AddComponent<AudioListener>();
				}
			}
			SyberioAmbientAudioPlayer ambient = Build.Child<SyberioAmbientAudioPlayer>("AmbientAudio", gameplay.transform);
			ambient.SoundSetNames = AmbientSets;
			ambient.PlaySoundChancePerUpdate = 0.02f;
			ambient.MinSecondsBetweenSounds = 4f;
		}
	}
}
