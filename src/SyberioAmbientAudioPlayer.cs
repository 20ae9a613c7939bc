using UnityEngine;

/// <summary>
/// Now and then plays a random sound from SoundSetNames at a random position around the active listener,
/// with at least MinSecondsBetweenSounds seconds between sounds.
/// </summary>

[AddComponentMenu("Syberio/Audio/Ambient Audio Player")]
public class SyberioAmbientAudioPlayer : MonoBehaviour
{
	public string[] SoundSetNames;
	public bool AllowRepeat;
	public float PlaySoundChancePerUpdate = 0.001f;
	public float MinSecondsBetweenSounds = 15;
	
	// How far away you can Hear sound from. This controls sound falloff and is independent of volume.
	// This volume is RELATIVE to the distance from the current listener, not an absolute position.
	// So if the listener is far from the spawn point, the sound will be further away from the listener.
	public float MinSoundDistance = 5f;
	public float MaxSoundDistance = 20f;

	AudioListener Listener;

	void Start()
	{
		if(null == Listener)
		{
			AudioListener[] listeners = this.FindObjectsOfType<AudioListener>();
			// Walks from the last listener to the first and stops at the first enabled one. If
			// none is enabled, the first in the array is kept, and Play then refuses to play.
			for(int i = listeners.Length - 1; i >= 0; --i)
			{
				Listener = listeners[i];
				if(Listener.enabled)
				{
					break;
				}
			}
		}
	}

	float timeToSoundAllowed = 0;
	string previousSound = null;
	void Update()
	{
		// The cooldown counts down before the pause check, so time spent paused still uses it up.
		if((timeToSoundAllowed -= Time.deltaTime) > 0)
		{
			return;
		}

		if(SyberioGame.Paused)
		{
			return;
		}
		
		// Roll against the likelihood of playing a random sound to give variations in the frequency of random sounds
		if(PlaySoundChancePerUpdate > Random.value)
		{
			Play();
			// The cooldown starts only after a roll succeeds.
			timeToSoundAllowed = MinSecondsBetweenSounds;
		}
	}

	/// <summary>
	/// Selects a random sound name, picks a random location near to the currently attached 'Listener'
	/// and plays the sound there.
	/// </summary>
	public void Play()
	{
		if (null != Listener &&
		    Listener.enabled &&
		    null != SoundSetNames &&
		    SoundSetNames.Length > 0)
		{
			// The offset is in the listener's local space, so it follows the listener's position
			// and turning. With 5 and 20 it lands 5 to 20 units away.
			Vector3 modifiedPosition = Random.onUnitSphere * Random.Range(MinSoundDistance, MaxSoundDistance);
			modifiedPosition = Listener.transform.TransformPoint(modifiedPosition);

			string soundName = previousSound;
			do {
				int index = Random.Range(0, SoundSetNames.Length);
				soundName = SoundSetNames[index];
			} while (!AllowRepeat && soundName == previousSound && SoundSetNames.Length > 1);
			previousSound = soundName;

			SoundBank.Play(soundName, modifiedPosition);
		}
	}
}
