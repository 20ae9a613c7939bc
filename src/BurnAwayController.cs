/*
 * Animates a burn-away effect. While onFire is set, Update advances burnFactor by burnSpeed per
 * second up to maxBurn and writes it, shifted by lookupOffset, into the active material along with
 * an ember fade. Reaching maxBurn calls SetBurnFinished, which clears the flag and swaps every
 * renderer to the finished material. Setting OnFire to true copies the active material onto the
 * renderers cached in Awake. The component disables itself when the global shader LOD is 100.
 */
using UnityEngine;

public class BurnAwayController : MonoBehaviour
{
	public float burnSpeed = 0.1f;
	public float maxBurn = 1.0f;
	public float lookupOffset = -0.5f;
	public bool twoX = true;

	public bool onFire;
	public float emberFadeStart = 0.15f;
	public float emberFadeEnd = 0.2f;

	public Material burnActiveMaterial;
	public Material burnFinishedMaterial;

	float burnFactor;
	Renderer[] renderers;

	public float BurnProgress
	{
		get {return burnFactor;}
	}

	public bool OnFire
	{
		get {return onFire;}
		set
		{
			// Without an active material the setter ignores the value entirely, so OnFire keeps
			// its previous value.
			if(burnActiveMaterial != null)
			{
				onFire = value;

				if(onFire && renderers != null)
				{
					for(int i = 0; i < renderers.Length; i++)
					{
						// Each pass copies the previous copy, so each renderer gets its own
						// instance and the name gains one "_" plus object-name suffix per
						// renderer.
						burnActiveMaterial = new Material(burnActiveMaterial);
						burnActiveMaterial.name = burnActiveMaterial.name + "_" + name;
						renderers[i].material = burnActiveMaterial;
					}
				}
			}
		}
	}

	void Awake()
	{
		renderers = transform.GetComponents<Renderer>();
	}

	void Start()
	{
		if(Shader.globalMaximumLOD == 100)
		{
			enabled = false;
			return;
		}
	}

	void Update()
	{
		if(SyberioGame.Paused)
		{
			return;
		}

		if(onFire)
		{
			burnFactor += Time.deltaTime * burnSpeed;
			burnFactor = Mathf.Min(burnFactor, maxBurn);

			if(burnFactor < maxBurn)
			{
				if(burnActiveMaterial != null)
				{
					burnActiveMaterial.SetFloat("_BurnFactor", burnFactor + lookupOffset);

					// near the end of the burn, fade the embers if need be
					emberFadeStart = Mathf.Min(emberFadeStart, emberFadeEnd - 0.01f);

					// emberFadeStart is kept at least 0.01 below emberFadeEnd so this divisor
					// never reaches zero. Example: start 0.15, end 0.2, offset -0.5, burnFactor
					// 0.675 gives shifted 0.175, so (0.2-0.175)/0.05 = 0.5, doubled to 1 when twoX
					// is set.
					float emberFade = (emberFadeEnd - (burnFactor + lookupOffset)) / (emberFadeEnd - emberFadeStart);
					emberFade = Mathf.Clamp01(emberFade);
					emberFade *= twoX ? 2 : 1;

					burnActiveMaterial.SetFloat("_EmberFactor", emberFade);
				}
			}
			else
			{
				SetBurnFinished();
			}
		}
	}

	public void SetBurnFinished()
	{
		// Does nothing once the component is disabled, including after the LOD check in Start.
		if(enabled == false)
			return;
		
		if(OnFire)
		{
			// This goes through the setter, so the flag only clears when an active material
			// exists.
			OnFire = false;

			burnFactor = maxBurn;

			if(renderers != null)
			{
				for(int i = 0; i < renderers.Length; i++)
				{
					renderers[i].material = burnFinishedMaterial;
				}
			}
		}
	}
}
