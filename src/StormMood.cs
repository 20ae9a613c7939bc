using UnityEngine;
using System;

/// <summary>
/// Holds current and target sky, lighting and fog values and eases the current ones toward the
/// targets each frame.
/// </summary>
[Serializable]
public class StormMood
{
	public void Start()
	{
		if (RenderSettings.fog)
		{
			FogColor = RenderSettings.fogColor;
			FogEnd = RenderSettings.fogEndDistance;
		}

		// Current values are snapped to the targets, so the fog read from RenderSettings above is
		// overwritten and there is no fade on the first frame.
		LightingColor = targetLightingColor;
		SkyColor = targetSkyColor;
		FogColor = targetFogColor;
		FogEnd = targetFogEnd;
	}

	/// <summary>
	/// Each value moves by a fixed step per frame rather than a fraction, so it reaches the target
	/// exactly and the inequality checks then skip further work.
	/// </summary>
	public void Update(out Color newLightingColor, out Color newSkyColor, out Color newFogColor, out float newFogEnd, float lerpSpeed)
	{
		if (!LightingColor.Equals(targetLightingColor))
		{
			LightingColor = LightingColor.MoveTowardsNoAlpha(targetLightingColor, SyberioGame.DeltaTime * lerpSpeed);
		}

		if (!SkyColor.Equals(targetSkyColor))
		{
			SkyColor = SkyColor.MoveTowardsNoAlpha(targetSkyColor, SyberioGame.DeltaTime * lerpSpeed);
		}

		if (!FogColor.Equals(targetFogColor))
		{
			FogColor = FogColor.MoveTowardsNoAlpha(targetFogColor, SyberioGame.DeltaTime * lerpSpeed);
		}

		if (FogEnd != targetFogEnd)
		{
			// Fog distance is in world units, so its step is scaled by 100; with lerpSpeed 1 at 60
			// fps that is about 1.67 units per frame.
			FogEnd = Mathf.MoveTowards(FogEnd, targetFogEnd, SyberioGame.DeltaTime * lerpSpeed * 100);
		}

		newLightingColor = LightingColor;
		newSkyColor = SkyColor;
		newFogColor = FogColor;
		newFogEnd = FogEnd;
	}
	
    /// <summary>
    /// The maximum value for fog radius
    /// </summary>
    public float FogEnd;

	/// <summary>
	/// The destination fog radius value
	/// </summary>
	public float targetFogEnd;

    /// <summary>
    /// The current lighting color
    /// </summary>
	public Color LightingColor = Color.white;

    /// <summary>
    /// The current sky color
    /// </summary>
	public Color SkyColor = Color.white;

    /// <summary>
    /// The current fog color
    /// </summary>
	public Color FogColor = Color.black;

    /// <summary>
    /// The lighting color to achieve
    /// </summary>
    public Color targetLightingColor = Color.white;

    /// <summary>
    /// The sky color to achieve
    /// </summary>
    public Color targetSkyColor = Color.white;

    /// <summary>
    /// The fog color to achieve
    /// </summary>
    public Color targetFogColor = Color.black;
}
