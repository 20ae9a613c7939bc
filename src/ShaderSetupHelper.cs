/*
 * Pushes scene-wide shader globals. Start sets the light direction and specular colour from
 * DefaultLight plus the substitute lighting colours once. Every Update advances a static timer and
 * then sets wind and specular colour. Before the camera on this object renders, it sets
 * elapsed-time vectors and two distant specular light positions. Static keyword lists record which
 * global keywords were last enabled or disabled so other code can reapply them. It also runs in
 * edit mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ShaderSetupHelper : MonoBehaviour
{
	public Light DefaultLight;

	public Vector3 WindDirection = new Vector3(1, 0, 0);
	public float WindStrength = 0.2f;
	public float WindSpeed = 1.5f;
	private const float SpecularOffsetScale = 5000;
	private const float WaterFlowTimeScale = 0.1f;

	public Color SubstituteSHSun = new Color(0.39f, 0.29f, 0.12f, 1.0f);
	public Color SubstituteSHAmbient = new Color(0.62f, 0.62f, 0.75f, 1.0f);

	Color curLightSpecColor = Color.white;

	/// <summary>
	/// Static, so it is shared by all instances, and each instance's Update adds the frame time to
	/// it.
	/// </summary>
	static float updateTime = 0;

	public static List<string> EnabledShaderKeywords = new List<string>();
	public static List<string> DisabledShaderKeywords = new List<string>();

	void Awake()
	{
		ClearAtmosphere();
	}

	void Start()
	{
		// Start passes false to set the light-dependent values once; Update passes true to only
		// advance time before the shared wind and specular steps.
		Set(false);
	}

	void Update()
	{
		Set(true);
	}

	void OnPreRender()
	{
		// OnPreRender fires only for a camera object, and camera is that object's Camera
		// component.
		if(camera != null)
		{
			CameraPreRender(camera);
		}
	}

	public void Set(bool update)
	{
		if(!update)
		{
			SetGlobalLightData(DefaultLight);
			Shader.SetGlobalColor("_SubstituteSHSun", SubstituteSHSun);
			Shader.SetGlobalColor("_SubstituteSHAmbient", SubstituteSHAmbient);
		}
		else
		{
			UpdateManually();
		}
		SetWind(WindDirection, WindStrength, WindSpeed);

		SetSpecularColor();
	}

	public void CameraPreRender(Camera curCam)
	{
		// shader's elapsed time
		Vector4 elapsedTime = new Vector4(updateTime / 20, updateTime, updateTime * 2, updateTime * 3);
		// Example: updateTime 40 gives (2, 40, 80, 120).
		Shader.SetGlobalVector("_ElapsedTime", elapsedTime);
		Vector4 barnTime = elapsedTime.Modulate(100);
		Shader.SetGlobalVector("_UVScrollTime", barnTime);

		if(curCam != null)
		{
			SetFakeSpecularForCamera(curCam);
		}
	}

	public void SetFakeSpecularForCamera(Camera curCam)
	{
		Transform camTransform = curCam.transform;

		// set up "fake" expensive specular in _SpecLightPos and _SpecLightPosFlipped
		Vector4 specLightPos = camTransform.position +
			camTransform.up * SpecularOffsetScale +
			camTransform.right * SpecularOffsetScale +
			camTransform.forward * -2 * SpecularOffsetScale;
		// Mirrors specLightPos along the view axis: both sit 5000 units up and 5000 right of the
		// camera, specLightPos 10000 behind it and this one 10000 ahead.
		Vector4 specLightPosFlipped = camTransform.position +
			camTransform.up * SpecularOffsetScale +
			camTransform.right * SpecularOffsetScale +
			camTransform.forward * 2 * SpecularOffsetScale;

		Shader.SetGlobalVector("_SpecLightPos", specLightPos);
		Shader.SetGlobalVector("_SpecLightPosFlipped", specLightPosFlipped);
	}

	public void SetWind(Vector3 windDirection, float windStrength, float windSpeed)
	{
		// Strength is limited to 0..2 and speed to 0..5 before use.
		windStrength = Mathf.Clamp(windStrength, 0, 2);
		windSpeed = Mathf.Clamp(windSpeed, 0, 5);

		// Normalizing a zero vector leaves it zero, so a zero direction gives no wind regardless
		// of strength.
		windDirection.Normalize();
		windDirection *= windStrength;

		// Maps the sine into 0..1; for example, updateTime 1 and speed 1.5 give sin(1.5) ≈ 0.997,
		// so about 1.0.
		float windWave = (Mathf.Sin(updateTime * windSpeed) + 1) * 0.5f;

		Shader.SetGlobalVector("_WindDirection", windDirection);
		Shader.SetGlobalFloat("_WindWave", windWave);
	}

	void SetSpecularColor()
	{
		Color managedLightSpecColor = curLightSpecColor;

		if (AtmosphereController.InstanceExists)
		{
			// Tints the light's specular colour by the atmosphere values when that singleton
			// exists; otherwise the plain light colour is sent.
			managedLightSpecColor *= AtmosphereController.Instance.LightingColorBase * AtmosphereController.Instance.ColorScale;
		}

		Shader.SetGlobalColor("_Specular_LightColor", managedLightSpecColor);
	}

	public void SetGlobalLightData(Light light)
	{
		if(light != null)
		{
			// The negated forward vector points from surfaces toward the light.
			Shader.SetGlobalVector("_WorldLightDirection", -light.transform.forward);

			// Example: intensity 0.6 becomes 1.2, and 1.5 becomes 3, capped at 2.
			float lightIntensity = Mathf.Min(light.intensity * 2, 2);
			curLightSpecColor = light.color * lightIntensity;
		}
	}

	void UpdateManually()
	{
		updateTime += Time.deltaTime;
	}

	void ClearAtmosphere()
	{
		Shader.SetGlobalFloat("_AtmosphericLevel", 0);
		Shader.SetGlobalColor("_AtmosphericLightingColor", Color.white);
		Shader.SetGlobalColor("_AtmosphericSkyColor", Color.white);
		Shader.SetGlobalFloat("_AtmosphericShadowScale", 0);
	}

	/// <summary>
	/// Enabling calls Shader.EnableKeyword only the first time a key is recorded, while disabling
	/// always calls Shader.DisableKeyword. Either way the key leaves the opposite list.
	/// </summary>
	public static void EnableKeyword(string key, bool enable)
	{
		if(enable)
		{
			if(!EnabledShaderKeywords.Contains(key))
			{
				EnabledShaderKeywords.Add(key);
				Shader.EnableKeyword(key);
			}
			if(DisabledShaderKeywords.Contains(key))
			{
				DisabledShaderKeywords.Remove(key);
			}
		}
		else
		{
			if(EnabledShaderKeywords.Contains(key))
			{
				EnabledShaderKeywords.Remove(key);
			}
			if(!DisabledShaderKeywords.Contains(key))
			{
				DisabledShaderKeywords.Add(key);
			}
			Shader.DisableKeyword(key);
		}
	}
}
