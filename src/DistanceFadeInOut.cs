/*
 * Fades one renderer's materials, or a light when there is no renderer, according to how far the
 * object is from a camera, measured on the horizontal plane only. Awake captures the materials,
 * their shaders and their starting alpha, or the light's starting intensity. Start orders and
 * squares the distance thresholds and staggers the first update. An external caller invokes
 * ProcessFadeObject once per camera pass with a base visibility and a cull layer. That call writes
 * the scaled alpha, swaps in fade shaders below full visibility, and moves a fully invisible
 * object onto the cull layer. OnDestroy puts the original shaders back.
 */
using UnityEngine;
using System;

public class DistanceFadeInOut : MonoBehaviour
{
	public float nearStartFadeOut = 10f;
	public float nearEndFadeOut = 5f;
	public float farStartFadeIn = 50f;
	public float farEndFadeIn = 40f;

	public bool nearFade;

	public bool farFade;
	
	public Shader[] fadeShaders;
	
	public float minAlpha = 0f;

	public int processDelay = 2;
	
	private Renderer rendererObj;
	private Light lightObj;
	
	private float[] baseAlpha;
	private float baseLightIntensity;
	private int originalLayer;
	
	private Shader[] originalShaders;
	private	Material[] originalMaterials;
	
	public float visibility = 1.0f;
	public bool isVisible = true;
	public float distance;
	
	private float lastVis = 1.0f;
	private float nearStartFadeOutSquared;
	private float nearEndFadeOutSquared;
	private float farStartFadeInSquared;
	private float farEndFadeInSquared;
	private int processCountdown = 0;

	public int OriginalLayer
	{
		get { return originalLayer; }
	}

	void Awake()
	{
		// When the platform disallows far fading, the component only stays enabled if near fading
		// is on. Once disabled, ProcessFadeObject takes the enabled-false branch and keeps
		// visibility at 1.
		if(!PlatformQualitySettings.AllowDistanceFadeFarObjects && !nearFade)
		{
			enabled = false;
			return;
		}
		
		rendererObj = transform.renderer;
		lightObj = transform.light;
		
		if( rendererObj == null && lightObj == null )
		{
			enabled = false;
			return;
		}
		
		originalLayer = gameObject.layer;
		
		if( rendererObj != null )
		{
			// Renderer.materials hands back per-renderer material instances, so the alpha and
			// shader changes below affect only this object. Materials that have neither _Color nor
			// _Alpha keep a base alpha of 0 and are never written later.
			originalMaterials = rendererObj.materials;
			originalShaders = new Shader[originalMaterials.Length];
			baseAlpha = new float[originalMaterials.Length];
			
			for (int ii=0; ii < originalMaterials.Length; ++ii)
			{
				Material mat = originalMaterials[ii];
				
				originalShaders[ii] = mat.shader;
				
				if( mat.HasProperty("_Color") )
				{
					Color matColor = mat.GetColor("_Color");
					baseAlpha[ii] = matColor.a;
				}
				else if( mat.HasProperty("_Alpha") )
				{
					baseAlpha[ii] = mat.GetFloat("_Alpha");
				}
			}
		}
		else if( lightObj != null )
		{
			baseLightIntensity = lightObj.intensity;
		}
	}
	
	void Start()
	{
		ClampDistances();

		// Random.Range with int arguments excludes the maximum, so a processDelay of 2 gives a
		// first countdown of 0 or 1. This spreads objects' updates across frames.
		if (processDelay > 0)
		{
			processCountdown = UnityEngine.Random.Range(0, (processDelay));
		}
	}

	void OnDestroy()
	{
		if( originalMaterials != null )
		{
			for (int ii=0; ii < originalMaterials.Length; ++ii)
			{
				originalMaterials[ii].shader = originalShaders[ii];
			}
		}
	}
	
	/// <summary>
	/// Forces the order nearEnd &lt; nearStart &lt;= farEnd &lt; farStart and caches the squares
	/// that ProcessFadeObject compares against. With the defaults 5, 10, 40 and 50 nothing moves,
	/// and the squares are 25, 100, 1600 and 2500. A nearEndFadeOut of -3 becomes 0, and
	/// nearStartFadeOut is then at least 0.01.
	/// </summary>
	void ClampDistances()
	{
		nearEndFadeOut = Mathf.Max(nearEndFadeOut, 0);
		nearStartFadeOut = Mathf.Max(nearStartFadeOut, nearEndFadeOut + 0.01f);
		farEndFadeIn = Mathf.Max(farEndFadeIn, nearStartFadeOut);
		farStartFadeIn = Mathf.Max(farStartFadeIn, farEndFadeIn + 0.01f);

		nearEndFadeOutSquared = nearEndFadeOut*nearEndFadeOut;
		nearStartFadeOutSquared = nearStartFadeOut*nearStartFadeOut;
		farEndFadeInSquared = farEndFadeIn*farEndFadeIn;
		farStartFadeInSquared = farStartFadeIn*farStartFadeIn;
	}
	
	public virtual bool ProcessFadeObject(Camera curCam, float baseViz, int cullLayer)
	{
		if( !nearFade && !farFade )
		{ return true; }
		
		if( enabled ) 
		{
			// With processDelay 2, the countdown runs 2, 1, 0, so the work happens on every third
			// call. The calls in between return the cached isVisible.
			if (processCountdown > 0)
			{
				--processCountdown;
				return isVisible;
			}
			else
			{
				processCountdown = processDelay;
			}
				
			Vector3 distVec = transform.position - curCam.transform.position;
			distVec.y = 0; //only height doesn't matter for fade
			// The squared length is kept so it can be compared with the squared thresholds without
			// a square root.
			distance = distVec.sqrMagnitude;
			
			visibility = 1.0f;
			
			if( farFade )
			{
				// The arguments pair farEndFadeInSquared with output 1 and farStartFadeInSquared
				// with output 0, so visibility drops across the far band.
				visibility = SyberioUtils.LerpMinMax( distance, farEndFadeInSquared, farStartFadeInSquared, 1.0f, 0.0f);
			}
			
			// The near band is only evaluated when the far band left visibility at exactly 1, so
			// the two results are never multiplied together.
			if( nearFade && visibility == 1.0f )
			{
				visibility = SyberioUtils.LerpMinMax( distance, nearEndFadeOutSquared, nearStartFadeOutSquared, minAlpha, 1.0f);
			}
		}
		else
		{
			visibility = 1.0f;
		}
		
		visibility *= baseViz;
		
		// Materials are only touched when the value changes. lastVis starts at 1, so an object
		// that stays fully visible is never written.
		if( visibility != lastVis )
		{
			lastVis = visibility;
			
			if( originalMaterials != null )
			{
				for (int ii = 0; ii < originalMaterials.Length; ++ii)
				{
					Material mat = originalMaterials[ii];
					
					if( mat != null )
					{
						bool setAlpha = false;
						
						if( mat.HasProperty("_Color") )
						{
							Color matColor = mat.GetColor("_Color");
							// The alpha is scaled from the base captured in Awake rather than from
							// the current value, so repeated fades do not compound. For example, a
							// base of 0.8 at visibility 0.5 gives 0.4.
							matColor.a = visibility * baseAlpha[ii];
							mat.SetColor("_Color", matColor);
							setAlpha = true;
						}
						else if( mat.HasProperty("_Alpha") )
						{
							mat.SetFloat("_Alpha", visibility * baseAlpha[ii]);
							setAlpha = true;
						}
						
						if( setAlpha && fadeShaders != null && fadeShaders.Length > 0 )
						{
							// Below full visibility the fade shader with the same index is used
							// when one exists; otherwise the original shader is restored. The
							// render queue follows the chosen shader.
							mat.shader = (( visibility < 1.0f && fadeShaders.Length > ii && fadeShaders[ii] != null ) ? fadeShaders[ii] : originalShaders[ii]);
							mat.renderQueue = mat.shader.renderQueue;
						}
					}
				}
			}
			else if( lightObj )
			{
				lightObj.intensity = baseLightIntensity * visibility;
			}
		}
		
		isVisible = (visibility != 0.0f) ? true : false;
		
		// LayerMask.NameToLayer gives -1 for an unknown name, and -1 here leaves the layer
		// untouched.
		if( cullLayer != -1 )
		{
			if( isVisible )
			{
				if( gameObject.layer == cullLayer )
				{
					gameObject.layer = originalLayer;
				}
				else
				{
					// While the object is visible and off the cull layer, its current layer is
					// re-recorded. Layer changes made elsewhere are then the ones restored after a
					// later cull.
					originalLayer = gameObject.layer;
				}
			}
			else if( gameObject.layer != cullLayer )
			{
				gameObject.layer = cullLayer;
			}
		}
		
		return isVisible;
	}
}
