/*
 * Makes ground look wet during storms by swapping the shaders of materials under the reflective
 * objects and enabling a realtime reflection controller. Awake does nothing unless offscreen
 * reflection mode is allowed. Otherwise it walks each reflective object's hierarchy, records each
 * distinct shared material once by name and registers renderers with the controller. Update
 * switches reflections on or off around minStormIntensity and, while on, scales each material's
 * distortion and reflection strength. Swapping copies selected properties from templateMaterial,
 * and Restore puts the original shader back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class WetGroundSwap
{
	[Serializable]
	public class ShaderSwap
	{
		public string baseShaderName;
		public string replacementShaderName;
	}

	public class WetMaterialSwap
	{
		public Material material;
		private Shader newShader;
		private Shader originalShader;

		/// <summary>
		/// A value of -1 marks a property the template did not supply, so Update leaves it alone.
		/// The cur values cache the last value written, so repeated SetFloat calls are skipped.
		/// </summary>
		private float baseDistortion = -1;
		private float curDistortion = -1;

		private float baseStrength = -1;
		private float curStrength = -1;

		public WetMaterialSwap(Material mat, ShaderSwap[] shaderSwapTable)
		{
			material = mat;
			originalShader = material.shader;
			if (shaderSwapTable != null)
			{
				for (int i = 0; i < shaderSwapTable.Length; i++)
				{
					// Names compare case-insensitively. A material already using a replacement
					// shader keeps it as its swap target. A material matching no entry keeps
					// newShader null, so Swap and Restore do nothing for it. A later matching
					// entry overwrites an earlier one.
					if (string.Equals(originalShader.name, shaderSwapTable[i].baseShaderName, StringComparison.OrdinalIgnoreCase))
					{
						newShader = Shader.Find(shaderSwapTable[i].replacementShaderName);
						if (newShader == null)
							Debug.LogError("Unable to Find Shader for Storm Wet Ground Swap: " + shaderSwapTable[i].replacementShaderName);
					}
					else if (string.Equals(originalShader.name, shaderSwapTable[i].replacementShaderName, StringComparison.OrdinalIgnoreCase))
					{
						newShader = originalShader;
					}
				}
			}
		}

		public void Swap(Material template)
		{
			if (newShader != null)
			{
				material.shader = newShader;

				// Each property is copied only when both shaders expose it; the normal texture is
				// skipped when the template has none.
				if (template.HasProperty("_Normal") && material.HasProperty("_Normal"))
				{
					var tex = template.GetTexture("_Normal");
					if (tex != null)
						material.SetTexture("_Normal", tex);
				}
				if (template.HasProperty("_DirectionUv") && material.HasProperty("_DirectionUv"))
				{
					Vector4 val = template.GetVector("_DirectionUv");
					material.SetVector("_DirectionUv", val);
				}
				if (template.HasProperty("_TexAtlasTiling") && material.HasProperty("_TexAtlasTiling"))
				{
					Vector4 val = template.GetVector("_TexAtlasTiling");
					material.SetVector("_TexAtlasTiling", val);
				}
				if (template.HasProperty("_NormalDistortion") && material.HasProperty("_NormalDistortion"))
				{
					// The stored base value becomes the reference that Update scales.
					baseDistortion = template.GetFloat("_NormalDistortion");
					material.SetFloat("_NormalDistortion", baseDistortion);
				}
				if (template.HasProperty("_ReflectionStrength") && material.HasProperty("_ReflectionStrength"))
				{
					baseStrength = template.GetFloat("_ReflectionStrength");
					material.SetFloat("_ReflectionStrength", baseStrength);
				}
				
			}
		}

		public void Restore()
		{
			// Only materials with a swap target are restored, and the copied property values stay
			// on the material.
			if (newShader != null && originalShader != null)
			{
				material.shader = originalShader;
			}
		}

		public void Update(float distortionScale, float strengthScale)
		{

			if (baseDistortion != -1)
			{
				// For example, base distortion 0.4 with scale 0.5 writes 0.2, and the same result
				// on the next frame is not written again.
				float curVal = baseDistortion * distortionScale;
				if (curVal != curDistortion)
				{
					material.SetFloat("_NormalDistortion", curVal);
					curDistortion = curVal;
				}
			}
			if (baseStrength != -1)
			{
				float curVal = baseStrength * strengthScale;
				if (curVal != curStrength)
				{
					material.SetFloat("_ReflectionStrength", curVal);
					curStrength = curVal;
				}
			}
			
		}


	}

	public Transform[] reflectiveObjects;
	/// <summary>
	/// The shader swap table, mapping each original shader to a ground-reflection shader,
	/// of which we can lerp the control values for each material.
	/// </summary>
	public ShaderSwap[] shaderSwapTable;
	public Material templateMaterial;
	public RealtimeReflection reflectionController;
	
	public float minDistortionScale;
	public float minStrengthScale;
    /// <summary>
    /// Negative by default, which means Update never switches reflections on, so they stay off
    /// unless this is set to 0 or more.
    /// </summary>
    public float minStormIntensity = -1;

    public float maxDistortionScale = 1;
    public float maxStrengthScale = 1;

	/// <summary>
	/// Materials found under all reflective objects, with one entry per material name.
	/// </summary>
	private List<WetMaterialSwap> groundMaterials = new List<WetMaterialSwap>();


	private bool supported = true;

	private bool on;

	public bool On { get { return on; } }

	public void Awake()
	{
		supported = true;
		// Any reflection mode other than offscreen marks the feature unsupported and skips setup,
		// and Update then returns at once.
		if (PlatformQualitySettings.AllowedReflectionMode != ReflectionMode.Offscreen)
		{
			supported = false;
			return;
		}
		if (reflectionController != null)
		{
			// The controller stays off until the storm reaches minStormIntensity.
			reflectionController.enabled = false;
		}

        // ClearMaterials
        groundMaterials.Clear();

		if (reflectiveObjects != null)
		{
			for (int i = 0; i < reflectiveObjects.Length; i++)
				PrepareReflectiveObject(reflectiveObjects[i]);
		}
	}

	public void Disable()
	{
		Update(0);
	}

	public void Update(float stormIntensity)
	{
        // Do Not Update poorly supported hardware
        if (supported == false)
            return;

		if (minStormIntensity >= 0)
		{
			// While on, intensity 0 or anything below minStormIntensity turns reflections off.
			// While off, they turn on only at a positive intensity at or above the minimum. For
			// example, with a minimum of 0.3, intensity 0.4 switches them on and 0.2 switches them
			// off.
			if (on && stormIntensity == 0)
				ActivateReflections(false);
			else if (!on)
			{
				if (stormIntensity > 0 && stormIntensity >= minStormIntensity)
					ActivateReflections(true);
			}
			else if (stormIntensity < minStormIntensity)
				ActivateReflections(false);
		}
		if (on && groundMaterials != null)
		{
			// Scales come from LerpMinMax, with intensity taken between minStormIntensity and 1
			// and mapped from the min scale to the max scale.
			float distortion = SyberioUtils.LerpMinMax(stormIntensity, minStormIntensity, 1.0f, minDistortionScale, maxDistortionScale);
			float strength = SyberioUtils.LerpMinMax(stormIntensity, minStormIntensity, 1.0f, minStrengthScale, maxStrengthScale);
            
			for (int i = 0; i < groundMaterials.Count; i++)
				groundMaterials[i].Update(distortion, strength);
		}
	}

	private void PrepareReflectiveObject(Transform refl)
	{
		if (refl.renderer != null)
		{
			for (int i = 0; i < refl.renderer.sharedMaterials.Length; i++)
			{
				var m = refl.renderer.sharedMaterials[i];
				bool isNew = true;
				for (int j = 0; j < groundMaterials.Count; j++)
				{
					// Materials are matched by name, case-insensitively, so distinct materials
					// sharing a name get only the first swap entry.
					if (string.Equals(m.name, groundMaterials[j].material.name, StringComparison.OrdinalIgnoreCase))
					{
						isNew = false;
						break;
					}
				}
				if (isNew)
				{
					WetMaterialSwap swap = new WetMaterialSwap(m, shaderSwapTable);
					groundMaterials.Add(swap);
				}
			}
			if (reflectionController != null)
			{
				// Falls back to a clip distance of 500 when there is no main camera.
				float farClip = Camera.main == null ? 500f : Camera.main.farClipPlane;
				reflectionController.AddReflectiveObject(refl, LayerMask.NameToLayer("CanReflectDynamic"), farClip, farClip);
			}

		}
		// Recurses into every child, so a reflective object's whole hierarchy is prepared,
		// including below children that have no renderer.
		for (int i = 0; i < refl.childCount; i++)
			PrepareReflectiveObject(refl.GetChild(i));
	}
	void ActivateReflections(bool activate)
	{
        // Fail Gracefully
        if (supported == false)
            return;

		this.on = activate;
		// Without a template, on still changes, but no material or controller is touched.
		if (templateMaterial != null)
		{
			if (groundMaterials != null)
			{
				for (int i = 0; i < groundMaterials.Count; i++)
				{
					if (activate)
					{
						groundMaterials[i].Swap(templateMaterial);
					}
					else
					{
						groundMaterials[i].Restore();
					}
				}
			}


			if (activate)
			{
				if (reflectionController != null)
				{
					reflectionController.enabled = true;
				}

			}
			else
			{
				if (reflectionController != null)
				{

					reflectionController.enabled = false;
				}
			}
			
		}
		
	}


}
