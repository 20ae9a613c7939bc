/*
 * Drives a weather storm from a single Intensity value. StormController eases Intensity toward a
 * target each frame and feeds it to rain, lightning, wet ground, mood colors, a quality reducer
 * and the AtmosphereController singleton. Outdoors, the per-frame work runs only while Intensity
 * is above zero before or after its step. Indoors, Intensity stays where Start put it, and
 * InsideStormSettings tints exterior objects, scales audio and may replace the atmosphere updates.
 * Stop undoes all of this and disables the component; Enable reruns Start.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds indoor storm state. Start tints the listed exterior objects and deactivates
/// objectsToDisable; Disable reactivates them and tints again with Inverse() of the saved base
/// colors.
/// </summary>
[Serializable]
public class InsideStormSettings
{
    public bool IsInside;
    public bool LightningAffectsAtmosphere = true;
    public float VolumeScale = 0.75f;
    public bool AllowAtmosphere;
    public Color InsideLightingColor = Color.white;
    public GameObject[] exteriorWorldObjects;
    public GameObject[] exteriorSkyObjects;
    public GameObject[] objectsToDisable;

    private Color baseLightingColor;
    private Color baseSkyColor;

    public void Start(Color lightingColor, Color skyColor)
    {
        baseLightingColor = lightingColor;
        baseSkyColor = skyColor;
        
        UpdateObjectColors(exteriorWorldObjects, lightingColor);
        UpdateObjectColors(exteriorSkyObjects, skyColor);

        if (objectsToDisable != null)
        {
            for (int i = 0; i < objectsToDisable.Length; i++)
            {
                if (objectsToDisable[i] != null)
                {
                    objectsToDisable[i].SetActiveRecursively(false);
                }
            }
        }
        if (!AllowAtmosphere)
        {
            // No existence check is made here; StormController.Start only reaches this call when
            // an AtmosphereController instance exists.
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.enabled = false;
        }
    }

    public void Disable()
    {
        Color lightingColor = baseLightingColor.Inverse();
        Color skyColor = baseSkyColor.Inverse();
        UpdateObjectColors(exteriorWorldObjects, lightingColor);
        UpdateObjectColors(exteriorSkyObjects, skyColor);
        if (objectsToDisable != null)
        {
            for (int i = 0; i < objectsToDisable.Length; i++)
            {
                if (objectsToDisable[i] != null)
                {
                    objectsToDisable[i].SetActiveRecursively(true);
                }
            }
        }
        if (SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.enabled = true;
        }
    }

    void UpdateObjectColors(GameObject[] objects, Color color)
    {
        if (objects != null)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                GameObject gob = objects[i];
                if (gob != null)
                {
                    UpdateRendererColors(gob, color, null);
                }
            }
        }
    }

    /// <summary>
    /// Walks the hierarchy depth first, carrying one tinted material instance. The first renderer
    /// whose shared material has _Color gets an Instantiate copy multiplied by color. Because the
    /// returned instance is passed on, that copy then fills every material slot of that renderer
    /// and of each renderer visited later, including later siblings. Example: root with no
    /// renderer, then child A with _Color, then child B; A's copy is made and B also receives it.
    /// </summary>
    Material UpdateRendererColors(GameObject gob, Color color, Material instancedMat)
    {
        if (gob.renderer != null)
        {
            if (instancedMat == null)
            {
                var mat = gob.renderer.sharedMaterial;
                if (mat.HasProperty("_Color"))
                {
                    instancedMat = UnityEngine.Object.Instantiate(mat) as Material;
                    // Color multiply is component-wise: a white base tinted by (0.5, 0.5, 0.5, 1)
                    // becomes mid grey.
                    var newColor = instancedMat.GetColor("_Color") * color;
                    instancedMat.SetColor("_Color", newColor);
                }
            }

            if (instancedMat != null)
            {
                gob.renderer.material = instancedMat;
                var mats = new Material[gob.renderer.materials.Length];
                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i] = instancedMat;
                }
                gob.renderer.materials = mats;
            }
        }

        var children = gob.transform;
        for (int i = 0; i < children.childCount; i++)
        {
            instancedMat = UpdateRendererColors(children.GetChild(i).gameObject, color, instancedMat);
        }
        return instancedMat;
    }
}

/// <summary>
/// Thresholds start at -1, which skips both switches; only a Tegra device sets them, to 0.8 for
/// shader LOD and 0.6 for blob shadows.
/// </summary>
[Serializable]
public class QualityReduction
{
    private CharacterShadowMode originalShadowMode;
    
    private bool lowShaderSet;
    private bool lowShadowSet;

    public bool disableCharacterReflections = true;

    private float lowShaderStormIntensity = -1;
    private float lowShadowStormIntensity = -1;

    private PlatformQualitySettings.ShaderLOD lowShaderLOD = PlatformQualitySettings.ShaderLOD.Low;
    private CharacterShadowMode lowShadowMode = CharacterShadowMode.Blob;
    private int originalShaderLOD = -1;

    public void Start()
    {
        if (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists && SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.IsTegra)
        {
            lowShaderStormIntensity = 0.8f;
            lowShadowStormIntensity = 0.6f;
        }
        // Start must run before Update or Disable, because both restore the LOD and shadow mode
        // saved here.
        originalShaderLOD = Shader.globalMaximumLOD;
        originalShadowMode = PlatformQualitySettings.AllowedCharacterShadowMode;
    }

    public void Disable()
    {
        if (Shader.globalMaximumLOD != originalShaderLOD)
        {
            Shader.globalMaximumLOD = originalShaderLOD;
        }
        if (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.SetShadowMode(originalShadowMode);
        }
        lowShaderSet = false;
        lowShadowSet = false;
    }

    /// <summary>
    /// Each switch flips once per crossing, guarded by its flag. On Tegra, intensity rising to 0.6
    /// sets blob shadows and rising to 0.8 sets low shader LOD. Falling below 0.8 restores the
    /// saved LOD, and falling below 0.6 restores the saved shadow mode.
    /// </summary>
    public void Update(float stormIntensity, bool wetGroundOn)
    {
        if (lowShaderStormIntensity > 0f)
        {
            if (!lowShaderSet)
            {
                if (stormIntensity >= lowShaderStormIntensity)
                {
                    if (Shader.globalMaximumLOD != (int)lowShaderLOD)
                    {
                        Shader.globalMaximumLOD = (int)lowShaderLOD;
                    }
                    lowShaderSet = true;
                }
            }
            else
            {
                if (stormIntensity < lowShaderStormIntensity)
                {
                    if (Shader.globalMaximumLOD != originalShaderLOD)
                    {
                        Shader.globalMaximumLOD = originalShaderLOD;
                    }
                    lowShaderSet = false;
                }
            }
        }

        if (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists)
        {
            if (lowShadowStormIntensity > 0f)
            {
                if (!lowShadowSet)
                {
                    if (stormIntensity >= lowShadowStormIntensity)
                    {
                        SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.SetShadowMode(lowShadowMode);
                        lowShadowSet = true;
                    }
                }
                else
                {
                    if (stormIntensity < lowShadowStormIntensity)
                    {
                        SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.SetShadowMode(originalShadowMode);
                        lowShadowSet = false;
                    }
                }
            }
        }
    }
}


public class StormController : SyberioExplicitSingletonComponent<StormController> 
{
    /// <summary>
    /// The value Intensity eases toward; SetNewTargets changes it at runtime.
    /// </summary>
    [SerializeField]
    float targetIntensity;
    public float Intensity;
    public SoundBank SoundBank;
    public QualityReduction Quality = new QualityReduction();
    public InsideStormSettings InsideSettings = new InsideStormSettings();
    public StormMood MoodValues = new StormMood();
    public StormLightning LightningValues = new StormLightning();
    public StormRain RainValues = new StormRain();
    public WetGroundSwap WetGroundValues = new WetGroundSwap();
    /// <summary>
    /// Rate in intensity units per second for MoveTowards; it is also passed to MoodValues.Update.
    /// </summary>
    private float targetLerpSpeed = 0.5f;

    /// <summary>
    /// True in the editor, or when PlatformQualitySettings exists and reports IsTegra3.
    /// </summary>
    public static bool AllowStormEffects
    {
        get
        {
            return Application.isEditor ||
                (SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists && SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.IsTegra3);
        }
    }

    public override void Awake()
    {
        base.Awake();
        WetGroundValues.Awake();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Stop();
    }

    /// <summary>
    /// Disables the component and the rain in three cases: there is no AtmosphereController, storm
    /// effects are not allowed, or player stats turn storms off. Otherwise Intensity jumps straight
    /// to the target with no easing.
    /// </summary>
    void Start()
    {
        bool disable = !SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists;
        if (!disable)
        {
            if (!AllowStormEffects)
            {
                disable = true;
            }

            if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.UseStormEffects)
            {
                disable = true;
            }
        }

        if (disable)
        {
            RainValues.Disable();
            enabled = false;
            return;
        }
        Intensity = targetIntensity;
        MoodValues.Start();
        Quality.Start();
        if (InsideSettings.IsInside)
        {
            // Indoors, the rain is updated once at zero while particle lifetimes follow Intensity;
            // Update never changes Intensity in this case.
            InsideSettings.Start(MoodValues.LightingColor, MoodValues.SkyColor);
            RainValues.Update(0f);
            RainValues.UpdateParticlesLife(Intensity);
        }
    }

    void Update()
    {
        if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && SyberioGame.Paused)
        {
            return;
        }

        if (InsideSettings.IsInside)
        {
            RainValues.UpdateAmbientAudio(Intensity * InsideSettings.VolumeScale);
            LightningValues.Update(Intensity, InsideSettings.VolumeScale, InsideSettings.LightningAffectsAtmosphere);
            if (!InsideSettings.AllowAtmosphere)
            {
                SyberioExplicitSingletonComponent<AtmosphereController>.Instance.UpdateShaders(InsideSettings.InsideLightingColor, MoodValues.SkyColor, Intensity);
            }
        }
        else
        {
            // The work below runs if Intensity was or is above zero, so once it reaches zero one
            // last frame pushes the zero values out and later frames idle. Example: Intensity
            // 0.02, target 0, speed 0.5, delta 0.1 s. The step of 0.05 clamps to 0, and the
            // initial state was true, so the final update runs.
            bool initialIntensityState = Intensity > 0;
            if (Intensity != targetIntensity)
            {
                // MoveTowards never overshoots: going from 0 to a target of 1 at speed 0.5 takes
                // two seconds of SyberioGame.DeltaTime.
                Intensity = Mathf.MoveTowards(Intensity, targetIntensity, SyberioGame.DeltaTime * targetLerpSpeed);
            }
            bool changedIntensityState = Intensity > 0;

            // Update rain value regardless of intensity
            RainValues.Update(Intensity);

            if (initialIntensityState || changedIntensityState)
            {
                Quality.Update(Intensity, WetGroundValues.On);
                WetGroundValues.Update(Intensity);

                Color lighting, sky, fog;
                float fogEnd;
                MoodValues.Update(out lighting, out sky, out fog, out fogEnd, targetLerpSpeed);

                LightningValues.Update(Intensity, 1f, true);

                SyberioExplicitSingletonComponent<AtmosphereController>.Instance.SetNewBaseValues(lighting, sky, fog, fogEnd, Intensity);
            }
        }
    }

    /// <summary>
    /// Only stores the targets. Intensity then eases toward intensity in Update at lerpSpeed, which
    /// is also handed to MoodValues.Update.
    /// </summary>
    public void SetNewTargets(Color lighting,
        Color sky,
        Color fog,
        float fogEnd,
        float wetDistortion,
        float wetStrength,
        float intensity,
        float lerpSpeed)
    {
        MoodValues.targetLightingColor = lighting;
        MoodValues.targetSkyColor = sky;
        MoodValues.targetFogColor = fog;
        MoodValues.targetFogEnd = fogEnd;
        WetGroundValues.maxDistortionScale = wetDistortion;
        WetGroundValues.maxStrengthScale = wetStrength;
        targetIntensity = intensity;
        targetLerpSpeed = lerpSpeed;
    }

    // Start storm effects after being turned off
    public void Enable()
    {
        enabled = true;
        // Reruns Start directly, so the same checks apply and may turn the component off again.
        Start();
    }

    public void Stop()
    {
        // Returns early when already disabled, so a second Stop, or one after Start turned the
        // component off, does nothing; OnDestroy also calls this.
        if (!enabled)
        {
            return;
        }

        if (SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ClearValues();
        }

        RainValues.Disable();
        Quality.Disable();
        WetGroundValues.Disable();
        LightningValues.Disable();

        // InsideSettings.Disable runs even outdoors and re-enables the AtmosphereController when
        // one exists.
        InsideSettings.Disable();
        enabled = false;
    }
}
