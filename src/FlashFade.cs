/*
 * Animates the material float "_FadeOpacity" linearly from 1 to 0 with PlayFade, or from 0 to 1
 * with ReverseFade, over dur seconds. It uses Time.realtimeSinceStartup, which is unscaled, so the
 * fade runs even while time scale is 0. Each Update writes the current value and then steps it. On
 * reaching the end it writes the exact endpoint and clears doFade through Init.
 */
using UnityEngine;

//Use with Transparent/Self-illum/Cutoff (All frn Alpha and sharp Edges)
public class FlashFade : MonoBehaviour
{
	public bool doFade = false;
	/// <summary>
	/// With a shared material the change shows on every renderer using it, while renderer.material
	/// gives this renderer its own instance.
	/// </summary>
	public bool useSharedMaterial = true;
	public bool fadeDown = true;
	private float currentFade = 1f;
	private float previousTime = 0f;
	private float dur = 0.5f;

	public void PlayFade(float duration = 0.5f)
	{
		doFade = true;
		fadeDown = true;
		currentFade = 1f;
		dur = duration;
		previousTime = Time.realtimeSinceStartup;
	}

    // reverse direction
    public void ReverseFade(float duration = 0.5f)
    {
        doFade = true;
        fadeDown = false;
        currentFade = 0f;
        dur = duration;
        previousTime = Time.realtimeSinceStartup;
    }
    
    void Awake()
	{
		Init();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The value is written before it is stepped, so a frame shows the previous step. The
		// overshoot below 0 is replaced by an exact 0.
		if(doFade && null != renderer && renderer.sharedMaterial != null && fadeDown)
		{
			if(useSharedMaterial)
			{
				renderer.sharedMaterial.SetFloat("_FadeOpacity",currentFade);
			}
			else
			{
				renderer.material.SetFloat("_FadeOpacity",currentFade);
			}
			
			// Example: with dur 0.5, a 0.1 s real-time gap lowers the fade by 0.2.
			float delta = Time.realtimeSinceStartup - previousTime;
			previousTime = Time.realtimeSinceStartup;
			
			currentFade -= delta/(dur);
			
			if(currentFade <= 0f)
			{
				if(useSharedMaterial)
				{
					renderer.sharedMaterial.SetFloat("_FadeOpacity",0f);
				}
				else
				{
					renderer.material.SetFloat("_FadeOpacity",0f);
				}
				Init();
			}
		}
		
		if(doFade && null != renderer && renderer.sharedMaterial != null && !fadeDown)
		{
			if(useSharedMaterial)
			{
				renderer.sharedMaterial.SetFloat("_FadeOpacity",currentFade);
			}
			else
			{
				renderer.material.SetFloat("_FadeOpacity",currentFade);
			}
			
			float delta = Time.realtimeSinceStartup - previousTime;
			previousTime = Time.realtimeSinceStartup;
			
			currentFade += delta/(dur);
			
			if(currentFade >= 1f)
			{
				if(useSharedMaterial)
				{
					renderer.sharedMaterial.SetFloat("_FadeOpacity",1f);
				}
				else
				{
					renderer.material.SetFloat("_FadeOpacity",1f);
				}
				Init();
			}
		}
	}
	
	private void Init()
	{
		doFade = false;
	}
	
}
