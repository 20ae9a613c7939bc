/*
 * Once in Awake, walks every descendant of this object and gives each particle emitter a
 * ParticleFade, or each light a LightHaloFade, configured to fade in over the far distances below.
 * The component then disables itself.
 */
using UnityEngine;

public class DistanceFadeAdder : MonoBehaviour {
	/// <summary>
	/// Passed unchanged to each added fade component.
	/// </summary>
	public float farStartFadeIn = 50;
	public float farEndFadeIn = 40;
	
	void Awake()
	{
		// When the quality settings disallow far fading, the component just disables itself.
		if (!PlatformQualitySettings.AllowDistanceFadeFarObjects)
		{
			enabled = false;
			return;
		}

		// Bling objects return without processing and the component stays enabled.
		if (PlatformQualitySettings.IsGameObjectBling(this.gameObject))
		{
			return;
		}

		ProcessTransform(this.transform);
		enabled = false;
	}
	
	/// <summary>
	/// Depth-first: a child's subtree is processed before the child itself, and the root object is
	/// never given a fade.
	/// </summary>
	void ProcessTransform(Transform parentTrans)
	{
		for (int i = 0; i < parentTrans.childCount; i++)
		{
			Transform child = parentTrans.GetChild(i);
			if (child.childCount>0)
			{
				ProcessTransform(child);
			}
			AddFade(child.gameObject);
		}
	}
	
	/// <summary>
	/// A particle emitter takes precedence over a light. Objects that already have the fade
	/// component are left untouched.
	/// </summary>
	void AddFade(GameObject gob)
	{
		if (gob.transform.particleEmitter != null)
		{
			ParticleFade pf = gob.GetComponent(typeof(ParticleFade)) as ParticleFade;
			if (pf == null)
			{
				pf = gob.AddComponent(typeof(ParticleFade)) as ParticleFade;
				if (pf != null)
				{
					pf.farFade = true;
					pf.farStartFadeIn = farStartFadeIn;
					pf.farEndFadeIn = farEndFadeIn;
				}
			}
		}
		else if (gob.transform.light != null)
		{
			LightHaloFade lhf = gob.GetComponent(typeof(LightHaloFade)) as LightHaloFade;
			if (lhf == null)
			{
				lhf = gob.AddComponent(typeof(LightHaloFade)) as LightHaloFade;
				if (lhf != null)
				{
					lhf.farFade = true;
					lhf.farStartFadeIn = farStartFadeIn;
					lhf.farEndFadeIn = farEndFadeIn;
				}
			}
		}
	}
}
