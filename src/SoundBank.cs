/*
 * Keeps a static registry of named sound sets and a shared pool of audio sources, which all code
 * plays through static methods. In Awake each SoundBank adds its sets with a reference count, and
 * in OnDestroy it releases them, so a name stays loaded while any bank holding it is alive. Play
 * looks up the set and takes a pool source that is neither playing nor paused. The set picks a
 * weighted random clip and sets up the source, which goes straight back to the pool. Pause, resume
 * and stop act on every pooled source.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Syberio/Audio/Sound Bank")]
public class SoundBank : MonoBehaviour
{
	public bool LogMissingSounds;
	
	public SoundSet[] soundSets;
	
	/// <summary>
	/// Created by the first bank's Awake; the static Play methods rely on that having happened.
	/// </summary>
	private static Pool<SyberioAudioSource> audioSourcePool;
	
	private static List<SyberioAudioSource> pausedSounds;
	
	private static int startingPoolSize = 20;
	
	//every sound set currently loaded by any bank, by name
	protected static Dictionary<string, SoundSet> soundSetHash = new Dictionary<string, SoundSet>();
	
	private static bool sharedLogMissingSounds = false;
	
	//persistent parent of all pooled audio sources
	private static GameObject soundHolder = null;
	
	public void Awake()
	{
		if (audioSourcePool == null)
		{
			audioSourcePool = new Pool<SyberioAudioSource>(Factory, startingPoolSize);
		}
		
		if (soundSets != null)
		{
			foreach (SoundSet set in soundSets)
			{
				if (soundSetHash.ContainsKey(set.soundSetName))
				{
					SoundSet existing = soundSetHash[set.soundSetName];
					
					//keep the loaded set unless it is empty and this one is not
					if (existing.entries.Length > 0 || set.entries.Length == 0)
					{
						existing.refcount++;
					}
					else
					{
						// Example: an empty loaded set with refcount 2 meets a non-empty set of
						// the same name; the new set takes refcount 3 and replaces it, and the old
						// count is zeroed.
						set.refcount = existing.refcount + 1;
						existing.refcount = 0;
						soundSetHash[set.soundSetName] = set;
						set.SumWeights();
					}
				}
				else
				{
					set.refcount = 1;
					soundSetHash.Add(set.soundSetName, set);
					set.SumWeights();
				}
			}
		}
		
		// Recreated by every bank's Awake, which discards any list filled by an earlier
		// PauseAllSounds.
		pausedSounds = new List<SyberioAudioSource>();
		
		// Once any bank turns on logging, it stays on for all banks.
		sharedLogMissingSounds |= LogMissingSounds;
		
		System.GC.Collect();
	}
	
	public void OnDestroy()
	{
		if (soundSets != null)
		{
			foreach (SoundSet set in soundSets)
			{
				if (soundSetHash.ContainsKey(set.soundSetName))
				{
					SoundSet existing = soundSetHash[set.soundSetName];
					
					//unload the set once no bank references it anymore
					if (0 >= (existing.refcount -= 1))
					{
						soundSetHash.Remove(set.soundSetName);
					}
				}
			}
		}
	}
	
	private static SyberioAudioSource Factory()
	{
		if (soundHolder == null)
		{
			soundHolder = new GameObject("Sounds");
			// The holder survives scene loads, so pooled sources outlive the banks that created
			// them.
			DontDestroyOnLoad(soundHolder);
		}
		
		GameObject sourceObject = new GameObject("AudioSource");
		sourceObject.transform.parent = soundHolder.transform;
		
		SyberioAudioSource source = sourceObject.AddComponent<SyberioAudioSource>();
		source.AudioSource = sourceObject.AddComponent<AudioSource>();
		
		return source;
	}
	
	//a pooled source is free when it is neither playing nor paused
	private static bool GetCheck(SyberioAudioSource source)
	{
		// Paused sources report isPlaying false, so the paused list is checked as well to keep
		// them from being handed out.
		return source.AudioSource != null && !source.AudioSource.isPlaying && !pausedSounds.Contains(source);
	}
	
	public static bool HasSound(string sound)
	{
		return soundSetHash.ContainsKey(sound);
	}
	
	public static bool Play(string sound)
	{
		if (!soundSetHash.ContainsKey(sound))
		{
			if (sharedLogMissingSounds)
			{
				Debug.LogError("SoundBank: request to play missing sound: " + sound);
			}
			
			return false;
		}
		
		bool played = false;
		
		SyberioAudioSource source = audioSourcePool.Get(GetCheck, true);
		if (source != null)
		{
			played = soundSetHash[sound].Play(source);
			// Returned while still playing; GetCheck keeps it from reuse until playback ends.
			audioSourcePool.ReturnToPool(source);
		}
		
		return played;
	}
	
	public static bool SetBaseVolume(string sound, float volume)
	{
		if (!soundSetHash.ContainsKey(sound))
		{
			if (sharedLogMissingSounds)
			{
				Debug.LogError("SoundBank: request to set base volume missing sound: " + sound);
			}
			
			return false;
		}
		
		soundSetHash[sound].baseVolume = volume;
		
		return true;
	}
	
	public static void StopAllSounds()
	{
		if (audioSourcePool != null)
		{
			foreach (SyberioAudioSource source in audioSourcePool.ReturnAll())
			{
				if (source != null)
				{
					source.AudioSource.Stop();
				}
			}
		}
	}
	
	public static void PauseAllSounds()
	{
		if (audioSourcePool != null)
		{
			pausedSounds.Clear();
			
			foreach (SyberioAudioSource source in audioSourcePool.ReturnAll())
			{
				// Only sources playing at this moment are recorded, and ResumeAllSounds acts on
				// just those.
				if (source != null && source.AudioSource.isPlaying)
				{
					pausedSounds.Add(source);
					source.AudioSource.Pause();
				}
			}
		}
	}
	
	public static void ResumeAllSounds()
	{
		if (pausedSounds != null)
		{
			foreach (SyberioAudioSource source in pausedSounds)
			{
				if (source != null)
				{
					source.AudioSource.Play();
				}
			}
			
			pausedSounds.Clear();
		}
	}
	
	public static bool Play(string sound, Vector3 point)
	{
		SyberioAudioSource source = null;
		return Play(sound, point, out source);
	}
	
	/// <summary>
	/// The out source lets a caller hold the pooled source, but the pool can hand it out again once
	/// its clip stops.
	/// </summary>
	public static bool Play(string sound, Vector3 point, out SyberioAudioSource source)
	{
		source = null;
		
		if (!soundSetHash.ContainsKey(sound))
		{
			if (sharedLogMissingSounds)
			{
				Debug.LogError("SoundBank: request to play missing sound: " + sound);
			}
			
			return false;
		}
		
		bool played = false;
		
		source = audioSourcePool.Get(GetCheck, true);
		if (source != null)
		{
			played = soundSetHash[sound].Play(source, point);
			audioSourcePool.ReturnToPool(source);
		}
		
		return played;
	}
	
	[System.Serializable]
	public class SoundSet
	{
		public float pitchVariance;
		public float volumeVariance;
		
		//chance of playing nothing at all
		public float dontPlayChance;
		
		public bool allowRepeat;
		public bool playNow;
		
		public SoundSetEntry[] entries;
		
		public int refcount;
		
		/// <summary>
		/// Sum of all entry weights; valid only after SumWeights, which Awake calls when a set is
		/// registered.
		/// </summary>
		protected int totalProbability;
		
		public string soundSetName = string.Empty;
		
		public float basePitch = 1f;
		public float baseVolume = 1f;
		
		public bool allowTimePitch = true;
		
		/// <summary>
		/// -1 means no entry has been picked yet.
		/// </summary>
		protected int lastEntryUsed = -1;
		
		public void PlayInEditor()
		{
			AudioClip clip = GetNextEntry();
			if (clip != null)
			{
				GameObject playback = new GameObject("AudioPlayback");
				playback.transform.position = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
				
				AudioSource source = playback.AddComponent<AudioSource>();
				source.clip = clip;
				source.volume = BSUtil.ValueWithVariance(baseVolume, volumeVariance);
				source.pitch = BSUtil.ValueWithVariance(basePitch, pitchVariance);
				source.loop = false;
				source.Play();
				
				//clean up once the clip has finished
				Object.Destroy(playback, (clip.length + 0.5f) / source.pitch);
			}
		}
		
		public bool Play(SyberioAudioSource source)
		{
			AudioClip clip = GetNextEntry();
			if (clip != null)
			{
				source.AudioSource.clip = clip;
				source.Volume = BSUtil.ValueWithVariance(baseVolume, volumeVariance);
				source.PitchWithTimeScale = allowTimePitch;
				source.Pitch = BSUtil.ValueWithVariance(basePitch, pitchVariance);
				source.AudioSource.loop = false;
				source.AudioSource.Play();
				
				return true;
			}
			
			return false;
		}
		
		public bool Play(SyberioAudioSource source, Vector3 point)
		{
			AudioClip clip = GetNextEntry();
			if (clip != null)
			{
				float volume = BSUtil.ValueWithVariance(baseVolume, volumeVariance);
				float pitch = BSUtil.ValueWithVariance(basePitch, pitchVariance);
				
				source.transform.position = point;
				source.AudioSource.clip = clip;
				source.Volume = volume;
				source.PitchWithTimeScale = allowTimePitch;
				source.Pitch = pitch;
				source.AudioSource.loop = false;
				source.AudioSource.Play();
				
				return true;
			}
			
			return false;
		}
		
		public void SumWeights()
		{
			totalProbability = 0;
			
			foreach (SoundSetEntry entry in entries)
			{
				totalProbability += entry.Weight;
			}
		}
		
		//weighted random pick, optionally skipping the last entry played
		protected AudioClip GetNextEntry()
		{
			if (entries.Length < 1)
			{
				Debug.LogError("SoundBank: empty sound set with name: " + soundSetName);
				return null;
			}
			
			// Example: dontPlayChance 0.25 makes about a quarter of requests return null, so Play
			// reports false.
			if (dontPlayChance > 0f && Random.Range(0f, 1f) < dontPlayChance)
			{
				return null;
			}
			
			bool skipLast = lastEntryUsed > 0 && lastEntryUsed < entries.Length && !allowRepeat && entries.Length > 0;
			
			int total = totalProbability;
			
			if (skipLast)
			{
				// The skipped entry's weight comes off the total, and its index is stepped over in
				// the walk below.
				total -= entries[lastEntryUsed].Weight;
			}
			
			// roll falls in [0, total), and the walk below subtracts weights until it lands inside
			// one entry's share.
			int roll = Random.Range(0, total);
			
			int index = 0;
			if (skipLast && index == lastEntryUsed)
			{
				index++;
			}
			
			// Example: weights 100, 50, 50, last entry 1, no repeats: total 150, roll 120 → entry
			// 0 leaves 20, entry 1 is stepped over, 20 < 50 picks entry 2.
			while (index < entries.Length && ((skipLast && index == lastEntryUsed) || roll >= entries[index].Weight))
			{
				if (skipLast && index == lastEntryUsed)
				{
					index++;
				}
				else
				{
					roll -= entries[index].Weight;
					index++;
				}
			}
			
			if (index >= entries.Length)
			{
				Debug.LogError("Weighted selection exceeded indexable range. Uh-oh.");
				index = 0;
			}
			
			lastEntryUsed = index;
			
			return entries[index].Clip;
		}
		
		[System.Serializable]
		public class SoundSetEntry
		{
			public AudioClip Clip;
			
			/// <summary>
			/// Weights are relative; with the default of 100 on every entry, each has equal odds.
			/// </summary>
			public int Weight = 100;
		}
	}
}
