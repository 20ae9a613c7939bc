/*
 * Plays a timed unlock effect for an upgrade level. FireEffect picks a particle system, fractal
 * colour and ramp texture for levels 1 to 3, shows the backdrop, symbol and fractal, locks UI
 * input and records the start time. Update then runs a two-stage fade on real time: stage 0 fades
 * in over one second and unlocks input. Stage 1 fades out and, at three seconds, hides every part
 * and deactivates this object. Both methods do nothing unless all parts, renderers and shader
 * properties are present.
 */
using UnityEngine;

public class BsUnlockUpgradeFX : MonoBehaviour
{
	public GameObject			BlackBack = null;
	public GameObject			Symbol = null;
	public GameObject			Fractal = null;
	public Color				fractalColour1;
	public Color				fractalColour2;
	public Color				fractalColour3;
	public Texture2D			ramp1;
	public Texture2D			ramp2;
	public Texture2D			ramp3;
	public ParticleSystem		Particles1 = null;
	public ParticleSystem		Particles2 = null;
	public ParticleSystem		Particles3 = null;
	
	// Use this for initialization
	void Awake ()
	{
		// Every part starts hidden with its particles stopped until FireEffect runs.
		if (null != BlackBack)
			BlackBack.active = false;

		if (null != Symbol)
			Symbol.active = false;
		
		if (null != Fractal)
			Fractal.active = false;
		
		if (null != Particles1)
			Particles1.Stop();
		
		if (null != Particles2)
			Particles2.Stop();
		
		if (null != Particles3)
			Particles3.Stop();
	}

	// Update is called once per frame
	void Update ()
	{
		if (isAnimating && null != BlackBack && null != Symbol && null != Fractal && null != Particles1 && null != Particles2 && null != Particles3
		    && null != BlackBack.renderer && null != Symbol.renderer && null != Fractal.renderer
		    && BlackBack.renderer.material.HasProperty("_Color")
		    && Symbol.renderer.material.HasProperty("_Alpha") && Fractal.renderer.material.HasProperty("_Color")
		   )
		{
			// Real time since FireEffect, so the effect still runs when time scale is zero.
			ticker = Time.realtimeSinceStartup - timeStart;

			switch (stage)
			{
				case 0:
				{
					// Fade in: at 0.5 s the backdrop alpha is 0.5 and the symbol's _Alpha is 1.0,
					// twice symbolAlpha.
					symbolAlpha = ticker;
					if (symbolAlpha >= 1.0f)
					{
						symbolAlpha = 1.0f;
						stage = 1;

						// Input is released at the one-second mark, before the fade out begins.
						if (null != UIManager.instance)
							UIManager.instance.UnlockInput();
					}

					BlackBack.renderer.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, symbolAlpha));
					Symbol.renderer.material.SetFloat("_Alpha", symbolAlpha * 2.0f);
					Fractal.renderer.material.SetColor("_Color", activeFractalColour * symbolAlpha);
				}
				break;

				case 1:
				{
					// ticker is still measured from the start, so this is 1 at 1 s and 0.5 at 1.5
					// s, and it stays 0 from 2 s on.
					symbolAlpha = Mathf.Clamp(2.0f - ticker, 0.0f, 2.0f);
					BlackBack.renderer.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, symbolAlpha));
					Symbol.renderer.material.SetFloat("_Alpha", symbolAlpha * 2.0f);
					Fractal.renderer.material.SetColor("_Color", activeFractalColour * symbolAlpha);

					// Everything stays invisible for the last second before cleanup.
					if (ticker >= 3.0f)
					{
						isAnimating = false;
						BlackBack.active = false;
						Symbol.active = false;
						Fractal.active = false;

						activeParticles.gameObject.active = false;

						Particles1.Stop();
						Particles2.Stop();
						Particles3.Stop();
						// Deactivating this object stops Update until FireEffect reactivates it.
						gameObject.active = false;
					}
				}
				break;
			}
		}
	}

	public void	FireEffect(int UpgradeLevel)
	{
		// FireEffect also needs _Ramp on the symbol material; without it no effect plays and input
		// is not locked.
		if (null != BlackBack && null != Symbol && null != Fractal && null != Particles1 && null != Particles2 && null != Particles3
		    && null != BlackBack.renderer && null != Symbol.renderer && null != Fractal.renderer
		    && BlackBack.renderer.material.HasProperty("_Color")
		    && Symbol.renderer.material.HasProperty("_Alpha") && Fractal.renderer.material.HasProperty("_Color")
		    && Symbol.renderer.material.HasProperty("_Ramp")
		   )
		{
			isAnimating = true;

			BlackBack.renderer.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.0f));
			Symbol.renderer.material.SetFloat("_Alpha", 0.0f);
			// The fractal starts black, and Update then scales the chosen colour by symbolAlpha.
			Fractal.renderer.material.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, 1.0f));

			gameObject.active = true;
			BlackBack.active = true;
			Symbol.active = true;
			Fractal.active = true;

			switch (UpgradeLevel)
			{		
				case 3:		activeParticles = Particles3;
							activeFractalColour = fractalColour3;
							Symbol.renderer.material.SetTexture("_Ramp", ramp3);
							break;

				case 2:		activeParticles = Particles2;
							activeFractalColour = fractalColour2;
							Symbol.renderer.material.SetTexture("_Ramp", ramp2);
							break;

				// Any level other than 2 or 3, including 0 or a negative number, uses the level-1
				// set.
				case 1:
				default:	activeParticles = Particles1;
							activeFractalColour = fractalColour1;
							Symbol.renderer.material.SetTexture("_Ramp", ramp1);
							break;
			}

			activeParticles.gameObject.active = true;
			activeParticles.Play();
			activeParticles.enableEmission = true;
			
			// Resetting the clock and stage restarts the fade from zero on each call.
			timeStart = Time.realtimeSinceStartup;
			stage = 0;
			symbolAlpha = 0.0f;
			ticker = 0.0f;

			if (null != UIManager.instance)
				UIManager.instance.LockInput();
		}
	}

	private bool					isAnimating = false;
	private float					timeStart = 0.0f;
	private int						stage = 0;
	private float					symbolAlpha = 0.0f;
	private float					ticker = 0.0f;
	private ParticleSystem			activeParticles = null;
	private Color					activeFractalColour;
}
