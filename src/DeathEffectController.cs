/*
 * Runs a unit's death effect. It starts named smoke particles from an effect bank, swaps fresh
 * copies of burn materials onto the renderers, and drives "_BurnFactor" up to maxBurn. Shadow
 * casters are shrunk, or the blob shadow is faded, while the effect is active. DeathMaterialEffect
 * keeps the original materials so OnEnable can put them back. Per-death material copies are
 * destroyed on the next death or on OnDestroy.
 */
using UnityEngine;

public class DeathEffectController : MonoBehaviour {
	[System.Serializable]
	public class DeathMaterialEffect {
		public Material[] deathMaterials;
		public Renderer[] meshes;
		public float burnSpeed = 0.5f;
		public float maxBurn = 1.0f;
		public float lookupOffset = -0.5f;
		
		/// <summary>
		/// One material array per renderer, indexed like meshes.
		/// </summary>
		Material[][] originalMaterials = null;
		
		bool warmedUp = false;
		/// <summary>
		/// Static, so the manager is looked up once and shared by all instances.
		/// </summary>
		static ShaderWarmupManager shaderWarmup = null;
		/// <summary>
		/// If the manager does not exist yet, warmedUp stays false and a later call tries again.
		/// </summary>
		public void Warmup()
		{
			if(!warmedUp)
			{
				if(shaderWarmup == null && SyberioExplicitSingletonComponent<ShaderWarmupManager>.InstanceExists)
				{
					shaderWarmup = SyberioExplicitSingletonComponent<ShaderWarmupManager>.Instance;
				}

				if(shaderWarmup != null)
				{
					for(int m = 0; m < deathMaterials.Length; m++)
					{
						shaderWarmup.WarmupMaterial(deathMaterials[m]);
					}
					warmedUp = true;
				}
			}
		}
		
		public void CacheMeshMaterials()
		{
			if(meshes!=null)
			{
				originalMaterials = new Material[meshes.Length][];
				for(int i = 0; i < meshes.Length; i++)
				{
					if(meshes[i] != null && meshes[i].materials != null)
					{
						originalMaterials[i] = meshes[i].materials;
					}
				}
			}
		}
		
		/// <summary>
		/// Reassigns the cached arrays; does nothing if nothing was cached.
		/// </summary>
		public void RestoreMeshMaterials()
		{
			if(originalMaterials != null)
			{
				for(int i = 0; i < originalMaterials.Length; i++)
				{
					if(meshes[i] != null && meshes[i].materials != (originalMaterials[i]))
					{
						meshes[i].materials = originalMaterials[i];
					}
				}
			}
		}		
	}
	
	public Transform[] emissionPoints;
	public DeathMaterialEffect deathMaterialEffect;

	bool effectActive = false;
	bool disolving = false;
	/// <summary>
	/// Climbs from 0 to maxBurn while dissolving.
	/// </summary>
	float burnFactor = 0;

	/// <summary>
	/// Slot in 0..MaxNumberActiveDeathEffects-1 that selects the particle system names.
	/// </summary>
	int thisDeathId = 0;

	Transform[] shadowCasters;
	SyberioBlobShadowController blobShadow;
	float shadowFadeSpeed = 10;
	float shadowScale = 1.0f;
	Vector3[] originalScale;

	/// <summary>
	/// Clone of the inspector materials used as templates; each death makes copies from it.
	/// </summary>
	Material[] baseDeathMaterials = null;

	bool alternateDeathSmoke = false;

	/// <summary>
	/// True when the blob shadow meshes were turned on only for this effect, so StopDeathEffect
	/// turns them off again.
	/// </summary>
	bool tempBlobShadow = false;
	
	/// <summary>
	/// Shared counter that cycles 0, 1, 2, 0 with the limit of 3.
	/// </summary>
	static int DeathID = 0;
	static int MaxParticleSystems = 1;
	static int MaxNumberActiveDeathEffects = 3;
	static float ParticleFadeOutTime = 1.6f;
	static float BlobShadowSpeedModifier = 0.05f;
	
	void Awake()
	{
		//Load up burn shader here to avoid disk hit at death
		deathMaterialEffect.Warmup();
	}
	
	// Use this for initialization
	void Start () {
		// Caches the originals before any death swaps them.
		deathMaterialEffect.CacheMeshMaterials();

		shadowCasters = null;
		ShadowCasterAdder sca = this.transform.gameObject.GetComponent<ShadowCasterAdder>();
		if (sca != null)
		{
			shadowCasters = sca.Meshes;
			shadowScale = 1.0f;
			// Kept so the casters can be scaled down from their original size.
			originalScale = new Vector3[shadowCasters.Length];
			for (int i=0; i<originalScale.Length; i++)
			{
				if (shadowCasters[i] != null)
				{
					originalScale[i] = shadowCasters[i].localScale;
				}
			}
		}

		blobShadow = this.transform.gameObject.GetComponentInChildren<SyberioBlobShadowController>();
	}

	/// <summary>
	/// On first enable this runs before Start, so nothing is cached and nothing is restored.
	/// </summary>
	void OnEnable() {
		deathMaterialEffect.RestoreMeshMaterials();

		shadowCasters = null;
		ShadowCasterAdder sca = this.transform.gameObject.GetComponent<ShadowCasterAdder>();
		if (sca != null)
		{
			shadowCasters = sca.Meshes;
		}
	}
	
	/// <summary>
	/// Destroys only the per-death copies, never the templates.
	/// </summary>
	void OnDestroy() {
		if (baseDeathMaterials != null)
		{
			for (int i=0; i<baseDeathMaterials.Length; i++)
			{
				if (deathMaterialEffect.deathMaterials[i] != baseDeathMaterials[i])
				{
					Destroy(deathMaterialEffect.deathMaterials[i]);
				}
			}
		}
	}

	/// <summary>
	/// For example, maxBurn 1 and burnSpeed 0.5 give 2 + 1.6 = 3.6 seconds.
	/// </summary>
	public float GetDuration()
	{
		return deathMaterialEffect.maxBurn / deathMaterialEffect.burnSpeed + ParticleFadeOutTime;
	}

	public float GetCurrentDisolveAmount()
	{
		return burnFactor/deathMaterialEffect.maxBurn;
	}

	/// <summary>
	/// For example, thisDeathId 2 and i 0 give "deathSmoke_2".
	/// </summary>
	public string GetParticleName(int i)
	{
		if(alternateDeathSmoke)
		{
			return "deathSmokeGreen";
		}
		return "deathSmoke_" + ((thisDeathId * MaxParticleSystems + i)).ToString();
	}
	
	public void StartDeathEffect(float fadeSpeed, bool useAlternateDeathSmoke = false)
	{
		effectActive = true;
		shadowFadeSpeed = fadeSpeed;

		alternateDeathSmoke = useAlternateDeathSmoke;
		if(!alternateDeathSmoke)
		{
			// Post-increment then wrap: a DeathID of 2 gives this effect 2 and leaves DeathID at 3
			// % 3 = 0.
			thisDeathId = DeathID++;
			DeathID = DeathID % MaxNumberActiveDeathEffects;
		}
		
		var bank = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
		if(bank)
		{
			for(int i = 0; i < emissionPoints.Length; i++)
			{
				// Passes the emission point's transform when one is set, otherwise only the zero
				// position.
				if(emissionPoints[i])
					bank.StartEmitParticles(GetParticleName(i), emissionPoints[i], Vector3.zero, Quaternion.identity);
				else
					bank.StartEmitParticles(GetParticleName(i), Vector3.zero, Quaternion.identity);
			}
		}
		
		if(deathMaterialEffect.deathMaterials != null && deathMaterialEffect.meshes != null)
		{
			if (baseDeathMaterials == null)
			{
				// Cloned once, so later deaths copy the templates rather than burned copies.
				baseDeathMaterials = (Material[])deathMaterialEffect.deathMaterials.Clone();
			}
			for (int i=0; i<deathMaterialEffect.deathMaterials.Length; i++)
			{
				if (baseDeathMaterials[i] != null)
				{
					// An earlier death's copies are destroyed so the burn restarts from template
					// values.
					if (deathMaterialEffect.deathMaterials[i] != baseDeathMaterials[i])
					{
						Destroy(deathMaterialEffect.deathMaterials[i]);
					}
					deathMaterialEffect.deathMaterials[i] = new Material(baseDeathMaterials[i]);
					deathMaterialEffect.deathMaterials[i].name = baseDeathMaterials[i].name + "_" + this.name;
				}
			}
			
			foreach(Renderer r in deathMaterialEffect.meshes)
			{
				if(r != null)
				{
					// Every renderer receives the same death material array, replacing all of its
					// slots.
					r.materials = deathMaterialEffect.deathMaterials;
					
					// When PelvevelCreator exists and is not disabled, a PelvevelRender on the
					// renderer is reinitialised with the new materials.
					if (PelvevelCreator.Instance != null && !PelvevelCreator.Instance.Disabled)
					{
						var rend = r.transform.GetComponent( typeof(PelvevelRender) ) as PelvevelRender;
						if( rend ) {
							rend.InitForRender( r.materials );
						}
					}
				}
			}
		
			disolving = true;
			burnFactor = 0.0f;

			// A hidden blob shadow is shown so it can fade out.
			if ((blobShadow != null) && !blobShadow.MeshesEnabled)
			{
				tempBlobShadow = true;
				blobShadow.EnableMeshes(true);
			}
		}
	}
	
	void StopDeathEffect()
	{
		effectActive = false;
		disolving = false;
		
		var bank = SyberioExplicitSingletonComponent<EffectBank>.InstanceExists ? SyberioExplicitSingletonComponent<EffectBank>.Instance : null;
		if(bank)
		{
			for(int i = 0; i < emissionPoints.Length; i++)
			{
				bank.StopEmitParticles(GetParticleName(i));
			}
		}

		if (tempBlobShadow)
		{
			tempBlobShadow = false;
			blobShadow.EnableMeshes(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// While paused, neither the burn nor the shadow fade advances.
		if(SyberioGame.Paused)
		{
			return;
		}

		if (disolving)
		{
			// For example, at burnSpeed 0.5, after 1 second burnFactor is 0.5 and the shader
			// receives 0.5 + (-0.5) = 0.
			burnFactor += Time.deltaTime * deathMaterialEffect.burnSpeed;
			burnFactor = Mathf.Min(burnFactor, deathMaterialEffect.maxBurn);

			// When maxBurn is reached, that final value is not written; the effect stops instead.
			if (burnFactor < deathMaterialEffect.maxBurn)
			{
				if (deathMaterialEffect.meshes!=null && deathMaterialEffect.deathMaterials != null)
				{
					for(int i = 0; i < deathMaterialEffect.deathMaterials.Length; i++)
					{
						if(deathMaterialEffect.deathMaterials[i] != null)
						{
							for(int j = 0; j < deathMaterialEffect.meshes.Length;j++)
							{
								if(deathMaterialEffect.meshes[j] != null)
								{
									// Index i matches because each renderer was given the
									// deathMaterials array.
									deathMaterialEffect.meshes[j].materials[i].SetFloat("_BurnFactor",(burnFactor + deathMaterialEffect.lookupOffset));
								}
							}
						}
					}
				}
			}
			else
			{
				StopDeathEffect();
			}
		}

		if (effectActive)
		{
			if (shadowCasters != null)
			{
				if (shadowScale > 0.0f)
				{
					// For example, a fadeSpeed of 10 shrinks the casters to zero in 0.1 seconds;
					// on the next frame they are removed.
					shadowScale -= Time.deltaTime * shadowFadeSpeed;
					shadowScale = Mathf.Max(shadowScale, 0.0f);

					for (int i=0; i<shadowCasters.Length; i++)
					{
						if (shadowCasters[i] != null)
						{
							shadowCasters[i].localScale = new Vector3(originalScale[i].x * shadowScale, originalScale[i].y * shadowScale, originalScale[i].z * shadowScale);
						}
					}
				}
				else
				{
					ShadowCasterAdder sca = this.transform.gameObject.GetComponent<ShadowCasterAdder>();
					if (sca != null)
					{
						sca.RemoveShadowCasters();
					}
					shadowCasters = null;
				}
			}
			else if ((blobShadow != null) && blobShadow.MeshesEnabled)
			{
				// For example, a fadeSpeed of 10 fades the blob shadow at 0.5 per second.
				blobShadow.dynamicOpacityScale -= Time.deltaTime * (shadowFadeSpeed * BlobShadowSpeedModifier);
				blobShadow.dynamicOpacityScale = Mathf.Max(blobShadow.dynamicOpacityScale, 0.0f);
			}
		}
	}
}
