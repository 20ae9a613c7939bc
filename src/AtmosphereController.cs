/*
 * Blends scene lighting, sky colour, fog and lens flares between base values and override
 * settings, then pushes the results into global shader parameters. Other components register an
 * AtmosphereSettings per effect type through UpdateAtmosphereSettings. Each unpaused frame, Update
 * picks the registered settings with the highest type, eases a mood intensity toward its target,
 * lerps the base colours toward the override, rewrites fog and flare brightness when anything
 * changed, and calls UpdateShaders. The first unpaused Update also captures the scene's original
 * fog and flare brightness, and fog changes from SetNewActualFog only take effect after that
 * capture. DisableEffect can suspend the shader writes and later restore them.
 */
using UnityEngine;

// This class can set the atmosphere to specific values, overriding them until it is turned off
public class AtmosphereSettings
{
    /// <summary>
    /// Also the index of these settings in the controller's Settings array; when several are
    /// registered, the higher value wins.
    /// </summary>
    public AtmosphereEffect type = AtmosphereEffect.Regular;
	public Color sky = Color.white;
    public Color lighting = Color.white;
    public Color fog = Color.black;
    public float fogEnd = 0f;
    public float intensity = 0f;
}

public enum AtmosphereEffect
{
    Regular,
    Evil
}

// This class controls the scene atmosphere (by modifying shader vars). It should be on an object in the scene
public class AtmosphereController : SyberioExplicitSingletonComponent<AtmosphereController>
{    
    /// <summary>
    /// The last shadow scale sent to the shaders, equal to ShadowMuting times the mood level.
    /// </summary>
    public float ShadowScale
    {
        get { return shaderShadowScale; }
    }

    //VARIABLES
    public Color SkyColorBase = Color.white;
    public Color LightingColorBase = Color.white;
    public Color FogColorBase = Color.black;
    public float FogEndBase = 0;
    public float IntensityBase = 0;

    public float ShadowMuting = .25f;

    /// <summary>
    /// Multiplies the lighting and sky colours before they reach the shaders; their alpha is then
    /// forced to 1.
    /// </summary>
    public float ColorScale = 1f;

    public AtmosphereSettings[] Settings;
    bool systemStarted = false;

    /// <summary>
    /// Chosen afresh in each Update; null means no override is registered.
    /// </summary>
    AtmosphereSettings activeSettings = null;
    /// <summary>
    /// Starts at -1 so the first Update always counts as a change.
    /// </summary>
    float lastLerpIntensity = -1;
    float lastMoodIntensity = -1;

    float lerpIntensity = 0f;
    float moodIntensity = 0f;

    /// <summary>
    /// Forces the block that writes fog and flares to run.
    /// </summary>
    bool basesDirty = false;

    LensFlare[] lensFlares;
    float[] originalFlareBrightness;

    Color FogColorActual = Color.black;
    float FogEndActual = 0f;
    /// <summary>
    /// Set when the actual fog target differs from the base; Update then snaps or eases the base
    /// toward it.
    /// </summary>
    bool fogDirty = false;
    bool fogBackedUp = false;

    bool effectDisabled = false;
    Color backupSLC;
    Color backupSSC;
    float backupSL;
    float backupSSS;
    float backupSCS;

    //SHADER PARAMETERS
    //These have to be serialized so they can be passed through a code reload
    [SerializeField]
    private float shaderLevel;
    [SerializeField]
    private float shaderShadowScale;
    [SerializeField]
    private Color shaderLightingColor;
    [SerializeField]
    private Color shaderSkyColor;
    
    public override void Awake()
    {
        // Base class enforces singleton behavior.
        base.Awake();

        // One slot per effect type, since settings are stored by their type.
        Settings = new AtmosphereSettings[System.Enum.GetValues(typeof(AtmosphereEffect)).Length];
        for (int i = 0; i < Settings.Length; ++i)
            Settings[i] = null;
    }

    // Set atmosphere back to neutral values
    public override void OnDestroy()
    {
        UpdateShaders(Color.white, Color.white, 0f);

        // Base class handles auto unregistering singletons.
        base.OnDestroy();
    }

    public void Update()
    {
        // Uses SyberioGame's pause flag and skips everything, including the one-time capture
        // below.
        if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists == true && SyberioGame.Paused == true)
        {
            return;
        }

        if (systemStarted == false)
        {
            // Captured once here, so flares created after this point are not scaled by this
            // controller.
            lensFlares = FindObjectsOfType(typeof(LensFlare)) as LensFlare[];
            if (lensFlares != null)
            {
                originalFlareBrightness = new float[lensFlares.Length];
                for (int i = 0; i < lensFlares.Length; ++i)
                {
                    originalFlareBrightness[i] = lensFlares[i].brightness;
                }
            }

            // Fog is only captured, and later only written, when the scene has fog on at this
            // moment; otherwise fogBackedUp stays false.
            if (RenderSettings.fog == true)
            {
                FogColorActual = RenderSettings.fogColor;
                FogEndActual = RenderSettings.fogEndDistance;
                FogColorBase = FogColorActual;
                FogEndBase = FogEndActual;
                fogDirty = false;
                fogBackedUp = true;
            }

            systemStarted = true;
        }

        int numSettings = Settings.Length;
        activeSettings = null;
        for (int i = 0; i < numSettings; ++i)
        {
            if (Settings[i] != null)
            {
                // Relies on enum order, so an Evil override beats a Regular one.
                if (activeSettings == null || Settings[i].type > activeSettings.type)
                    activeSettings = Settings[i];
            }
        }

        if (fogDirty == true)
        {
            // With no override showing, the base snaps straight to the new fog; with one showing,
            // it eases so the change is masked by the blend.
            if (activeSettings == null || activeSettings.intensity == 0f)
            {
                FogColorBase = FogColorActual;
                FogEndBase = FogEndActual;
                fogDirty = false;
            }
            else
            {
                // The colour steps 0.5 per second through MoveTowardsNoAlpha and the fog end 50
                // units per second, e.g. an end moving from 30 to 80 takes one second.
                FogColorBase = FogColorBase.MoveTowardsNoAlpha(FogColorActual, 0.5f * SyberioGame.DeltaTime);
                FogEndBase = Mathf.MoveTowards(FogEndBase, FogEndActual, 50f * SyberioGame.DeltaTime);

                // Mathf.MoveTowards returns exactly the target once it is within reach, so the
                // exact fog-end comparison can succeed.
                if (FogColorBase.Equals(FogColorActual) == true && FogEndBase == FogEndActual)
                {
                    fogDirty = false;
                }
            }
        }

        if (activeSettings != null)
        {
            if (moodIntensity != activeSettings.intensity)
            {
                // Mood eases at 0.5 per second, e.g. 0 to 1 takes two seconds, while lerpIntensity
                // below jumps straight to the target.
                moodIntensity = Mathf.MoveTowards(moodIntensity, activeSettings.intensity, 0.5f * SyberioGame.DeltaTime);
            }

            lerpIntensity = activeSettings.intensity;
        }
        else
        {
            if (moodIntensity != IntensityBase)
            {
                moodIntensity = Mathf.MoveTowards(moodIntensity, IntensityBase, 0.5f * SyberioGame.DeltaTime);
            }

            // Without an override the colours keep their base values, but mood still eases toward
            // IntensityBase.
            lerpIntensity = 0f;
        }

        Color modifiedLightingColorBase = LightingColorBase;
        Color modifiedSkyColorBase = SkyColorBase;

        // lerpIntensity is only positive when it came from activeSettings, so activeSettings is
        // non-null inside this branch.
        if (lerpIntensity > 0f)
        {
            modifiedLightingColorBase = Color.Lerp(modifiedLightingColorBase, activeSettings.lighting, lerpIntensity);
            modifiedSkyColorBase = Color.Lerp(modifiedSkyColorBase, activeSettings.sky, lerpIntensity);
        }

        // Fog and flares are written only when something changed; shader globals are written every
        // frame while the effect is not disabled.
        if (lastLerpIntensity != lerpIntensity || lastMoodIntensity != moodIntensity || fogDirty == true || basesDirty == true)
        {
            lastLerpIntensity = lerpIntensity;
            lastMoodIntensity = moodIntensity;

            if (fogBackedUp == true)
            {
                Color renderFogColor = FogColorBase;
                float renderFogEnd = FogEndBase;
                if (lerpIntensity > 0f)
                {
                    // Fog colour blends faster than the rest: a lerpIntensity of 0.4 gives a
                    // colour factor of 0.6, and about 0.67 or more reaches the full override
                    // colour, while fog end uses 0.4 as it is.
                    float fogLerpIntensity = Mathf.Clamp01(lerpIntensity * 1.5f);
                    renderFogColor = Color.Lerp(renderFogColor, activeSettings.fog, fogLerpIntensity);
                    renderFogEnd = Mathf.Lerp(renderFogEnd, activeSettings.fogEnd, lerpIntensity);
                }
                RenderSettings.fogColor = renderFogColor;
                RenderSettings.fogEndDistance = renderFogEnd;
            }

            if (lensFlares != null)
            {
                for (int i = 0; i < lensFlares.Length; ++i)
                {
                    // Scaled from the captured originals, so repeated frames do not compound: mood
                    // 0.25 gives 75% of the original brightness, and mood 1 turns flares off.
                    lensFlares[i].brightness = originalFlareBrightness[i] * (1f - moodIntensity);
                }
            }
        }

        if (effectDisabled == false)
        {
            // lastMoodIntensity equals moodIntensity here, either because they already matched or
            // because the block above has just copied it.
            UpdateShaders(modifiedLightingColorBase, modifiedSkyColorBase, lastMoodIntensity);
        }
    }

    public bool IsActive()
    {
        return activeSettings != null ? true : false;
    }

    /// <summary>
    /// An intensity of zero or less clears the slot, which is how an effect unregisters; the object
    /// is stored by reference, so its fields are read again on each Update.
    /// </summary>
    public void UpdateAtmosphereSettings(AtmosphereSettings settings)
    {
        Settings[(int)settings.type] = settings.intensity > 0f ? settings : null;
    }

    public void SetNewBaseValues(Color lighting, Color sky, Color fog, float fogEnd, float intensity)
    {
        LightingColorBase = lighting;
        SkyColorBase = sky;
        FogColorBase = fog;
        FogEndBase = fogEnd;
        IntensityBase = intensity;
        basesDirty = true;
    }

    /// <summary>
    /// Ignored until the first Update has captured the scene fog.
    /// </summary>
    public void SetNewActualFog(Color color, float end)
    {
        if (fogBackedUp == true)
        {
            FogColorActual = color;
            FogEndActual = end;
            fogDirty = true;
        }
    }

    /// <summary>
    /// Setting fogDirty makes the next Update re-sync the fog base to the actual fog.
    /// </summary>
    public void ClearValues()
    {
        LightingColorBase = Color.white;
        SkyColorBase = Color.white;
        IntensityBase = 0f;
        moodIntensity = 0f;
        lerpIntensity = 0f;
        fogDirty = true;
    }

    public void UpdateShaders(Color lighting, Color sky, float level)
    {
        // e.g. a ColorScale of 1.2 turns (0.5, 0.5, 0.5) into (0.6, 0.6, 0.6).
        shaderLightingColor = lighting * ColorScale;
        shaderLightingColor.a = 1;
        shaderSkyColor = sky * ColorScale;
        shaderSkyColor.a = 1;
        shaderLevel = level;
        // e.g. a ShadowMuting of 0.25 and a level of 0.8 give 0.2.
        shaderShadowScale = ShadowMuting * level;

        SetShaderValues();
    }

    private void SetShaderValues()
    {
        Shader.SetGlobalFloat("_AtmosphericLevel", shaderLevel);
        Shader.SetGlobalColor("_AtmosphericLightingColor", shaderLightingColor);
        Shader.SetGlobalColor("_AtmosphericSkyColor", shaderSkyColor);
        Shader.SetGlobalFloat("_AtmosphericShadowScale", shaderShadowScale);
    }

    /// <summary>
    /// Repeated calls with the same value do nothing, so the backup is not overwritten by the
    /// neutral values.
    /// </summary>
    public void DisableEffect(bool disable)
    {
        if (disable != effectDisabled)
        {
            if (disable == true)
            {
                // Saves what the shaders last received, plus ColorScale, which is reset to 1 so
                // the neutral white is sent unscaled.
                backupSLC = shaderLightingColor;
                backupSSC = shaderSkyColor;
                backupSL = shaderLevel;
                backupSSS = shaderShadowScale;
                backupSCS = ColorScale;
                ColorScale = 1f;
                UpdateShaders(Color.white, Color.white, 0f);
            }
            else
            {
                // Restores the saved values directly without recomputing them; Update resumes its
                // normal writes from the next frame.
                shaderLightingColor = backupSLC;
                shaderSkyColor = backupSSC;
                shaderLevel = backupSL;
                shaderShadowScale = backupSSS;
                ColorScale = backupSCS;
                SetShaderValues();
            }

            effectDisabled = disable;
        }
    }
}
