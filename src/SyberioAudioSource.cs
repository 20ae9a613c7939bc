/*
 * Wraps a Unity AudioSource and sets its final volume from its own Volume, the manager's category
 * volume, the global damp multiplier and the category damp multiplier, clamped to 0..1. It can
 * also scale pitch with Time.timeScale. The manager calls ApplyVolume on every source when
 * settings change, and OnEnable re-applies it. Update handles a one-time delayed start, and
 * FadeOutAndStop runs a linear fade in a coroutine.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Syberio/Audio/Audio Source")]
public class SyberioAudioSource : MonoBehaviour
{
	public SyberioAudioManager.EAudioCategories Category;
	public AudioSource AudioSource;
	public bool PitchWithTimeScale;

	/// <summary>
	/// When above 0, Start copies this into playTimer, and Update calls Play once the timer reaches
	/// zero.
	/// </summary>
	public float delayedPlayTime = 0;

	private float playTimer;

	private float innerVolume = 1;
	public float Volume
	{
		get { return innerVolume; }
		set {
			innerVolume = value;
			ApplyVolume();
		}
	}

	private float innerPitch = 1;
	public float Pitch
	{
		get { return innerPitch; }
		set {
			innerPitch = value;
			ApplyPitch();
		}
	}

	/// <summary>
	/// The timeScale last used for pitch; Update compares it with the current one so pitch is only
	/// reapplied when timeScale changes.
	/// </summary>
	private float appliedTime = 1;

    public void Start()
	{
		if (AudioSource == null)
		{
			AudioSource = GetComponent<AudioSource>();
		}
		if (delayedPlayTime > 0)
		{
			playTimer = delayedPlayTime;
		}
	}

	public void ApplyPitch()
	{
		if(null != AudioSource)
		{
			// For example, Pitch 1.2 with timeScale 0.5 gives 0.6.
			AudioSource.pitch = PitchWithTimeScale ? innerPitch * Time.timeScale : innerPitch;
			appliedTime = Time.timeScale;
		}
	}

	public void ApplyVolume()
	{
		if(null != AudioSource)
		{
			float modifiedVolume = 0;
			switch(Category)
			{
			case SyberioAudioManager.EAudioCategories.Music :
				modifiedVolume = innerVolume * SyberioAudioManager.Instance.MusicVolume * SyberioAudioManager.Instance.DampMultiplier * SyberioAudioManager.Instance.MusicDampMultiplier;
				break;
			case SyberioAudioManager.EAudioCategories.Cutscene:
				modifiedVolume = innerVolume * SyberioAudioManager.Instance.CutsceneVolume * SyberioAudioManager.Instance.DampMultiplier * SyberioAudioManager.Instance.CutsceneDampMultiplier;
				break;
			case SyberioAudioManager.EAudioCategories.Effects :
			// Effects and any other category value use the effect volume and effect damp.
			default:
				modifiedVolume = innerVolume * SyberioAudioManager.Instance.EffectVolume * SyberioAudioManager.Instance.DampMultiplier * SyberioAudioManager.Instance.EffectDampMultiplier;
				break;
			}

			// For example, Volume 2 with MusicVolume 0.8 and both damps at 1 gives 1.6, which is
			// clamped to 1.
			AudioSource.volume = Mathf.Clamp(modifiedVolume, 0f, 1f);
		}
	}

	/// <summary>
	/// Volume level slider options, only regards its specified category,
	/// not dampmultipliers!
	/// </summary>
	public void ApplyVolumeNoDampening(float NewVolume)
	{
		if(null != AudioSource)
		{
			float modifiedVolume = 0;
			if (Category == SyberioAudioManager.EAudioCategories.Music)
			{
				modifiedVolume = innerVolume * SyberioAudioManager.Instance.MusicVolume;
			}
			else
			{
				modifiedVolume = innerVolume * SyberioAudioManager.Instance.EffectVolume;
			}
			
			AudioSource.volume = Mathf.Clamp(modifiedVolume, 0f, 1f);
		}
	}

	void Update()
	{
		if(PitchWithTimeScale && !SyberioUtils.Approximately(appliedTime, Time.timeScale, 0.00001f))
		{
			ApplyPitch();
		}

		if (playTimer > 0)
		{
			// This runs on scaled deltaTime, so while timeScale is 0 a delayed play waits.
			playTimer -= Time.deltaTime;
			if (playTimer <= 0)
			{
				AudioSource.Play();
			}
		}
	}

	void OnEnable()
	{
		// ApplyVolume reads SyberioAudioManager.Instance, so it is skipped until a manager exists.
		if(SyberioAudioManager.InstanceExists)
		{
			ApplyVolume();
		}
	}

    public void FadeOutAndStop(float seconds) {
        StartCoroutine(FadeOutSound(seconds));
    }

    IEnumerator FadeOutSound(float seconds) {
        float timeRemaining = seconds;
        // Volume lost per second for a linear fade; for example, volume 0.6 over 2 seconds drops
        // by 0.3 each second.
        float volumeFactor = this.AudioSource.volume / seconds;
        float prevVolume = this.AudioSource.volume;

        while (timeRemaining > 0) {
            float td = Time.deltaTime;
            // When timeScale is 0, deltaTime is 0, so the game's real-time delta keeps the fade
            // moving.
            if(td == 0 && SyberioGame.InstanceExists) {
                td = SyberioGame.RealtimeDelta;
            }

            this.AudioSource.volume -= td * volumeFactor;
            timeRemaining -= td;
            yield return true;
        }

        this.AudioSource.Stop();
        // Restoring the volume from before the fade means the next Play starts at that level.
        this.AudioSource.volume = prevVolume;
    }
}
