/*
 * Holds the saved volume settings for music, effects and cutscenes plus a global damp multiplier,
 * and pushes every change to each SyberioAudioSource in the scene. A setter only calls
 * ApplySourceVolumes when the value really changes, and each source then recomputes its own volume
 * by reading these properties back. Awake seeds the saved values from the Starting fields unless
 * DeserializeFromJsonReader has already run. The three per-category damp multipliers are
 * runtime-only: they are not in SerializableData and Awake resets them to 1.
 */
using UnityEngine;
using JsonFx.Json;

[AddComponentMenu("Syberio/Audio/Audio Manager")]
public class SyberioAudioManager : SyberioExplicitSingletonComponent<SyberioAudioManager>
{
    #region Types
    [System.Serializable]
    public class SerializableData
    {
        public float musicVolume;
        public float effectVolume;
        public float cutsceneVolume;
        public float dampMultiplier;
    }

    public enum EAudioCategories
    {
        Effects,
		Music,
		Cutscene,
    }
	#endregion

	/// <summary>
	/// Only these four values go through SerializeToJsonWriter and DeserializeFromJsonReader, and
	/// loading replaces the whole object.
	/// </summary>
	[SerializeField]
	private SerializableData serializableData = new SerializableData();

	#region Properties
	/// <summary>
	/// Each setter below skips the scene-wide FindObjectsOfType pass in ApplySourceVolumes when the
	/// new value equals the old one.
	/// </summary>
	public float MusicVolume
	{
		get { return serializableData.musicVolume; }
		set {
            if (value != serializableData.musicVolume)
			{
                serializableData.musicVolume = value;
	            ApplySourceVolumes();
			}
		}
	}

	public float EffectVolume
	{
		get { return serializableData.effectVolume; }
		set {
            if (value != serializableData.effectVolume)
		    {
                serializableData.effectVolume = value;
	            ApplySourceVolumes();
		    }
		}
	}

	public float CutsceneVolume
	{
		get { return serializableData.cutsceneVolume; }
		set {
            if (value != serializableData.cutsceneVolume)
		    {
                serializableData.cutsceneVolume = value;
	            ApplySourceVolumes();
		    }
		}
	}

	public float DampMultiplier
	{
		get { return serializableData.dampMultiplier; }
		set {
            if (value != serializableData.dampMultiplier)
            {
                serializableData.dampMultiplier = value;
                ApplySourceVolumes();
            }
		}
	}

	public float MusicDampMultiplier {
		get { return musicDampMultiplier; }
		set {
			if (value != musicDampMultiplier)
			{
				musicDampMultiplier = value;
				ApplySourceVolumes();
			}
		}
	}

	public float CutsceneDampMultiplier {
		get { return cutsceneDampMultiplier; }
		set {
			if (value != cutsceneDampMultiplier)
			{
				cutsceneDampMultiplier = value;
				ApplySourceVolumes();
			}
		}
	}

	public float EffectDampMultiplier {
		get { return effectDampMultiplier; }
		set {
			if (value != effectDampMultiplier)
			{
				effectDampMultiplier = value;
				ApplySourceVolumes();
			}
		}
	}
	#endregion

	// Serialized in SerializableData
	public float StartingMusicVolume = 1;
	public float StartingEffectVolume = 1;
	public float StartingCutsceneVolume = 1;
	public float StartingDampMultiplier = 1;

	/// <summary>
	/// Set only by DeserializeFromJsonReader; if loading happens before Awake, Awake keeps the
	/// loaded values instead of the Starting ones.
	/// </summary>
	bool loadedFromStream = false;

	float musicDampMultiplier;
	float cutsceneDampMultiplier;
	float effectDampMultiplier;

	public override void Awake()
	{
		base.Awake();
		if(!loadedFromStream)
		{
			serializableData.musicVolume = StartingMusicVolume;
	        serializableData.effectVolume = StartingEffectVolume;
			serializableData.cutsceneVolume = StartingCutsceneVolume;
	        serializableData.dampMultiplier = StartingDampMultiplier;
		}

		// With these at 1, a source's volume is its own Volume times the category volume times
		// DampMultiplier.
		effectDampMultiplier = 1;
		musicDampMultiplier = 1;
		cutsceneDampMultiplier = 1;
	}

	public void ApplySourceVolumes()
	{
        // Each source computes its own result; for example, MusicVolume 0.8, DampMultiplier 0.5
        // and MusicDampMultiplier 1 on a music source with Volume 1 give 0.4.
        SyberioAudioSource[] sources = (SyberioAudioSource[])FindObjectsOfType(typeof(SyberioAudioSource));
        for (int i = sources.Length - 1; i >= 0; --i)
		{
            sources[i].ApplyVolume();
		}
	}

	public void AddMissingSyberioAudioSources()
	{
        // Adds a SyberioAudioSource to each AudioSource object that has none, so a later
        // ApplySourceVolumes reaches it too; the new component finds its AudioSource with
        // GetComponent in Start.
        AudioSource[] sources = (AudioSource[])FindObjectsOfType(typeof(AudioSource));
        for (int i = 0; i < sources.Length; ++i)
		{
            if (sources[i].gameObject.GetComponent<SyberioAudioSource>() == null)
			{
                sources[i].gameObject.AddComponent<SyberioAudioSource>();
			}
		}
	}

    public void SerializeToJsonWriter(JsonWriter writer)
    {
        writer.Write(serializableData);
    }

    public void DeserializeFromJsonReader(JsonReader reader)
    {
        serializableData = reader.Deserialize<SerializableData>();
        // Setting the flag stops a later Awake from overwriting the loaded values, and the loaded
        // values are pushed to the sources at once.
        loadedFromStream = true;
        ApplySourceVolumes();
    }
}
