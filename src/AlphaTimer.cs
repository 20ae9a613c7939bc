/*
 * Fades the alpha of every renderer under this object, and the intensity of every light under it,
 * up from a start value to a maximum and back down to zero, optionally repeating. Start gathers
 * the child transforms once, then StartAlphaFade resets the current values and arms the fade-in.
 * Each unpaused frame, Update advances a small cycle: delay, fade in, delay, fade out, then an
 * optional restart. Materials exposing _Alpha get that float set; otherwise a _Color property has
 * only its alpha replaced. The allowFadeIn and allowFadeOut flags decide whether each phase writes
 * to the children, while the values advance either way.
 */
using UnityEngine;

public class AlphaTimer : MonoBehaviour
{
    public bool allowFadeIn = true;
    public float startAlpha;
	public float fadeInSeconds = 1f;
    public bool allowFadeOut = true;
    public float maxAlpha = 1f;
    public float fadeOutDelaySeconds = 2f;
    public float fadeOutSeconds = 1f;

    public float startLightIntensity;
    public float maxLightIntensity = 1f;

    public float fadeInDelaySeconds;
    public bool loop = false;
    public float loopDelay = 0f;

    bool doFadeOut = false;
    bool doFadeIn = false;
    float currentAlpha;
    float currentLightIntensity;
    float delayCounter;

    Transform[] allChildren;
	
	private Color mainColor = new Color(1f,1f,1f,1f);

    void Start()
    {
        // Includes this object's own transform, and must be filled before StartAlphaFade runs
        // because that method iterates allChildren.
        allChildren = this.GetComponentsInChildren<Transform>();
        StartAlphaFade();
    }

    void Update()
    {
		if (BsSceneController.InstanceExists && BsSceneController.Instance.Paused)
		{
			return;
		}
		
        // count down at the front if doing any fade
        if (doFadeIn || doFadeOut)
        {
            // One counter serves both phases, holding fadeInDelaySeconds before the fade-in and
            // fadeOutDelaySeconds before the fade-out; fading begins on the first frame it is at
            // or below zero.
            if (delayCounter > 0f)
            {
                delayCounter -= Time.deltaTime;
            }
        }

        if (doFadeIn && delayCounter <= 0f)
        {
            if (fadeInSeconds != 0)
            {
                // The rate is maxAlpha per fadeInSeconds, so with maxAlpha 1 and fadeInSeconds 1
                // at 60 fps each frame adds about 0.0167 and the top is reached after roughly 60
                // frames, counted from startAlpha rather than zero.
                currentAlpha += (maxAlpha / fadeInSeconds) * Time.deltaTime;
                currentLightIntensity += (maxLightIntensity / fadeInSeconds) * Time.deltaTime;
            }
            else
            {
                currentAlpha = maxAlpha;
                currentLightIntensity = maxLightIntensity;
            }

            // The switch to fading out depends on alpha alone; light intensity is only clamped, so
            // a light that starts farther from its maximum is not waited for and may begin fading
            // out below maxLightIntensity.
            if (currentAlpha >= maxAlpha)
            {
                currentAlpha = maxAlpha;
                doFadeIn = false;
                // With a fadeOutDelaySeconds of zero, the fade-out block below runs in this same
                // frame.
                doFadeOut = true;
                // Fade-out waits until this reaches zero.
                delayCounter = fadeOutDelaySeconds;
            }
            if (currentLightIntensity >= maxLightIntensity)
            {
                currentLightIntensity = maxLightIntensity;
            }
                 // When fade-in writing is off, the values still climb and only the children are
                 // left untouched.
                 if (allowFadeIn)
            {   for (int i = 0; i < allChildren.Length; i++) 
                {
		        Transform t = allChildren[i];
               
                    if (t.renderer != null)
                    {   
                        if (t.renderer.material.HasProperty("_Alpha"))
                        {
                            t.renderer.material.SetFloat("_Alpha", currentAlpha);
                        }
                        else if (t.renderer.material.HasProperty("_Color"))
                        {
                            // Each child's own colour is read so only its alpha changes.
                            mainColor = t.renderer.material.GetColor("_Color");
                            mainColor.a = currentAlpha;
                            t.renderer.material.SetColor("_Color", mainColor);
                        }
                    }
                    if (t.light != null)
                    {
                        t.light.intensity = currentLightIntensity;
                    }
                }
            }
        }

        if (doFadeOut && delayCounter <= 0f)
        {
            if (fadeInSeconds != 0)
            {
               // Descends at maxAlpha per fadeOutSeconds, e.g. maxAlpha 1 over 2 seconds removes
               // 0.5 per second.
               currentAlpha -= (maxAlpha / fadeOutSeconds) * Time.deltaTime;
               currentLightIntensity -= (maxLightIntensity / fadeOutSeconds) * Time.deltaTime;
            }
            else
            {
                currentAlpha = 0;
                currentLightIntensity = 0;
            }

            // Reaching zero alpha ends the cycle; without loop the component stays idle until
            // StartAlphaFade is called again.
            if (currentAlpha <= 0f)
            {
                currentAlpha = 0f;
                doFadeOut = false;

                // if looping, start the alpha fade again
                if (loop == true)
                {
                    // Resets alpha to startAlpha and the counter to fadeInDelaySeconds, then
                    // loopDelay lengthens the wait, e.g. 0.5 + 1 gives 1.5 seconds before the next
                    // fade-in.
                    StartAlphaFade();
                    delayCounter += loopDelay;
                }

            }
            if (currentLightIntensity <= 0f)
            {
                currentLightIntensity = 0f;
               
            }
            // Runs after any loop restart, so on that frame the children already receive
            // startAlpha.
            if (allowFadeOut)
            {
				for (int i = 0; i < allChildren.Length; i++)
				{
					Transform t = allChildren[i];
					if (t.renderer != null)
					{	
                        if (t.renderer.material.HasProperty("_Alpha"))
                        {
                            t.renderer.material.SetFloat("_Alpha", currentAlpha);
                        }
                        else if (t.renderer.material.HasProperty("_Color"))
                        {
                            mainColor = t.renderer.material.GetColor("_Color");
                            mainColor.a = currentAlpha;
                            t.renderer.material.SetColor("_Color", mainColor);
                        }
					}
					if (t.light != null)
					{
						t.light.intensity = currentLightIntensity;
					}
				}
			}
        }
    }

    /// <summary>
    /// Public so a fade can be restarted from outside, but it relies on allChildren, which Start
    /// fills. The starting values are pushed to the children at once, only when allowFadeIn is set,
    /// before the fade-in and its delay are armed.
    /// </summary>
    public void StartAlphaFade()
    {
        currentAlpha = startAlpha;
        currentLightIntensity = startLightIntensity;
            
        if (allowFadeIn)
        {		
            for  (int i = 0; i < allChildren.Length; i++)
            {
                
                if  (allChildren[i].renderer != null)
                {   
                    if (allChildren[i].renderer.material.HasProperty("_Alpha"))
                    {
                        allChildren[i].renderer.material.SetFloat("_Alpha", currentAlpha);
                    }
                    else if (allChildren[i].renderer.material.HasProperty("_Color"))
                    {
                        mainColor = allChildren[i].renderer.material.GetColor("_Color");
                        mainColor.a = currentAlpha;
                        allChildren[i].renderer.material.SetColor("_Color", mainColor);
                    }
                }
                if  (allChildren[i].light != null)
               {
                    allChildren[i].light.intensity = currentLightIntensity;
              }
            }
        }
        doFadeIn = true;
        doFadeOut = false;
        delayCounter = fadeInDelaySeconds;

        // Fade in/out durations need to be at least the minimum.
        fadeInSeconds = Mathf.Max(fadeInSeconds, 0.01f);
        fadeOutSeconds = Mathf.Max(fadeOutSeconds, 0.01f);
    }
}
