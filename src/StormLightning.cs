/*
 * Runs a per-frame lightning cycle for a storm: while intensity is above zero, Update steps a
 * state machine from waiting through flash-in, hold and flash-out and back to waiting, and starts
 * a sound from the lightning set at the end of each wait. The flash brightness lowers
 * AtmosphereController's ShadowMuting and raises its ColorScale relative to base values captured
 * on the first active update. Disable puts those base values back, stops the last sound and resets
 * the state, so the next active Update captures the base values again.
 */
using System;

[Serializable]
public class StormLightning
{
    public enum FlashState
    {
        Uninitialized = 0,
        Waiting,
        FlashIn,
        FlashHold,
        FlashOut,
        
    }

    public string LightningSoundSet;
    public float LightingMinVolume = 0.5f;
    /// <summary>
    /// Starting at -1 makes the first Update push its volume to SoundBank unless the computed
    /// volume is itself -1.
    /// </summary>
    private float lightningVolume = -1f;

    public float MinDuration;
    public float MaxDuration = 0.5f;
    public float Brightness = 1f;
    
    private FlashState state;
    private float flashBrightness;
    private float baseMuting;
    private float baseColorScale;

    public float MinFrequencyLight = 5f;
    public float MaxFrequencyLight = 15f;
    public float MinFrequencyHeavy = 3f;
    public float MaxFrequencyHeavy = 7f;
    /// <summary>
    /// Serves as the wait countdown in Waiting and the hold countdown in FlashHold; -1 means no
    /// countdown has been set.
    /// </summary>
    private float flashTimer = -1f;
    /// <summary>
    /// Filled by SoundBank.Play through its out parameter, so Disable can fade out the latest flash
    /// sound.
    /// </summary>
    private SyberioAudioSource lastLightningSource;

    public float FlashInSpeed = 10f;
    public float FlashOutSpeed = 3f;

    /// <summary>
    /// Restores the atmosphere only when base values were captured, that is, when the state is past
    /// Uninitialized, and only if the controller still exists.
    /// </summary>
    public void Disable()
    {
        if (state != FlashState.Uninitialized && SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ShadowMuting = baseMuting;
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ColorScale = baseColorScale;
        }
        if (lastLightningSource != null)
        {
            lastLightningSource.FadeOutAndStop(0f);
            lastLightningSource = null;
        }
        state = FlashState.Uninitialized;
    }

    public void Update(float stormIntensity, float volumeSale, bool affectAtmosphere)
    {
        // Intensity 0 to 1 maps to volume LightingMinVolume to 1, then is scaled; e.g. intensity
        // 0.5 with min 0.5 and scale 0.75 gives 0.5625.
        float volume = SyberioUtils.LerpMinMax(stormIntensity, 0f, 1f, LightingMinVolume, 1f) * volumeSale;
        // SoundBank is only called when the volume changes, not on every frame.
        if (lightningVolume != volume)
        {
            lightningVolume = volume;
            SoundBank.SetBaseVolume(LightningSoundSet, lightningVolume);
        }

        // At zero intensity no state advances or timers run, but the atmosphere block below still
        // applies.
        if (stormIntensity > 0)
        {
            switch (state)
            {
                // The base muting and colour scale are captured on the first update with
                // intensity, and Disable restores them.
                case FlashState.Uninitialized:
                    baseMuting = SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ShadowMuting;
                    baseColorScale = SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ColorScale;
                    flashBrightness = 0;
                    state = FlashState.Waiting;
                    flashTimer = -1;
                    break;
                case FlashState.Waiting:
                    // A flashTimer of -1 means no wait is scheduled yet; the next branch then
                    // picks a wait time, which gets shorter as intensity rises.
                    if (flashTimer > 0)
                    {
                        flashTimer -= SyberioGame.DeltaTime;
                        if (flashTimer <= 0)
                        {
                            state = FlashState.FlashIn;
                            if (!string.IsNullOrEmpty(LightningSoundSet))
                            {
                                SoundBank.Play(LightningSoundSet, UnityEngine.Vector3.zero, out lastLightningSource);
                            }
                        }
                    }
                    else if (flashTimer == -1)
                    {
                        var minF = SyberioUtils.LerpMinMax(stormIntensity, 0f, 1f, MinFrequencyLight, MinFrequencyHeavy);
                        var maxF = SyberioUtils.LerpMinMax(stormIntensity, 0f, 1f, MaxFrequencyLight, MaxFrequencyHeavy);
                        // For example, intensity 0.5 gives minF 4 and maxF 11, so the wait is
                        // drawn between 4 and 11 DeltaTime units.
                        flashTimer = UnityEngine.Random.Range(minF, maxF);
                    }
                    break;
                case FlashState.FlashIn:
                    // At FlashInSpeed 10, brightness goes from 0 to 1 in 0.1 DeltaTime units.
                    flashBrightness = UnityEngine.Mathf.MoveTowards(flashBrightness, 1f, SyberioGame.DeltaTime * FlashInSpeed);
                    // MoveTowards lands exactly on 1, so the exact equality check does finish the
                    // flash-in.
                    if (flashBrightness == 1f)
                    {
                        // With the defaults, the hold lasts between 0 and 0.5 DeltaTime units.
                        flashTimer = UnityEngine.Random.Range(MinDuration, MaxDuration);
                        state = FlashState.FlashHold;
                    }
                    break;
                case FlashState.FlashHold:
                    flashTimer -= SyberioGame.DeltaTime;
                    if (flashTimer <= 0)
                    {
                        state = FlashState.FlashOut;
                    }
                    break;
                case FlashState.FlashOut:
                    // At FlashOutSpeed 3, fading from 1 to 0 takes about 0.33 DeltaTime units.
                    flashBrightness = UnityEngine.Mathf.MoveTowards(flashBrightness, 0f, SyberioGame.DeltaTime * FlashOutSpeed);
                    if (flashBrightness == 0f)
                    {
                        flashTimer = -1f;
                        state = FlashState.Waiting;
                    }
                    break;
            }
        }

        // When affectAtmosphere is false, the flash cycle and sound still run but the controller
        // is left as it is.
        if (affectAtmosphere && state != FlashState.Uninitialized)
        {
            // The flash is scaled by intensity, so at intensity 0 the base muting and colour scale
            // come back.
            float scaledBrightness = flashBrightness * stormIntensity * Brightness;
            // Mathf.Lerp clamps its factor to the range 0 to 1, but the ColorScale sum below is
            // not clamped; for example, base muting 0.6 and scaledBrightness 0.5 give muting 0.3
            // and ColorScale base + 0.5.
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ShadowMuting = UnityEngine.Mathf.Lerp(baseMuting, 0f, scaledBrightness);
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ColorScale = baseColorScale + scaledBrightness;
        }
    }
}
