/*
 * Plays a two-second effect on Emit. A countdown from 2 drives the lights and two swipe animations
 * in stages, and at 0 it stops the particle systems and hides the rotating objects. AttachTo
 * remembers the previous parent, so the effect returns to it when the countdown ends or on the
 * next Emit. Cancel and StopImmediately hide the same parts, but neither restores the parent.
 */
using UnityEngine;

public class UnrelentingAssaultActivate : CustomEffect 
{
    public ParticleSystem boom;
    public ParticleSystem streaks;
	public GameObject rotateParent1;
	public GameObject rotateParent2;
	public Animation swipe1;
	public Animation swipe2;
	public Light light1;
	public Light light2;
    public float lightIntensity = 3.0f;

    bool isPlaying = false;
    /// <summary>
    /// Seconds left in the effect. Emit resets it to 2, and Update counts it down by frame time
    /// only while isPlaying is true.
    /// </summary>
    float ticker = 2f;

	Transform defaultParent;

	/// <summary>
	/// Starts with the particles and rotating parents hidden, so nothing shows before the first
	/// Emit.
	/// </summary>
	void Awake()
	{
		if( null != boom )
		{
			boom.gameObject.active = false;
		}
		if( null != streaks )
		{
			streaks.gameObject.active = false;
		}
		if(null != rotateParent1)
			rotateParent1.SetActiveRecursively(false);
		if(null != rotateParent2)
			rotateParent2.SetActiveRecursively(false);

	}
	void Update()
	{
		if( isPlaying )
		{
			ticker -= Time.deltaTime;

			if( ticker <= 0f )
			{
				StopImmediately();
				if( defaultParent != null )
					transform.parent = defaultParent;

			}
			else
			{
				// Stages by time left. From 2 down to 1.9, light1 goes full and swipe1 plays; from
				// 1.9 down to 1.55, swipe2 and light2 follow; below 1.55 both lights fade. For
				// example, ticker 1.0 gives Clamp01(0.5) times 3 = 1.5, reaching 0 at 0.5 seconds
				// left.
				if(ticker < 1.55f)
				{
					if(null != light1)
						light1.intensity = Mathf.Clamp01(ticker-0.5f) * lightIntensity;
					if(null != light2)
						light2.intensity = Mathf.Clamp01(ticker-0.5f) * lightIntensity;
				}
				else if(ticker < 1.9f)
				{
					// The isPlaying check keeps the swipe from restarting on every frame of its
					// window.
					if(null != swipe2 && !swipe2.isPlaying)
						swipe2.Play();
					if(null != light2)
						light2.intensity = lightIntensity;
				}
				else if(ticker <= 2f)
				{
					if(null != light1)
						light1.intensity = lightIntensity;
					if(null != swipe1 && !swipe1.isPlaying)
						swipe1.Play();
				}
			}

		}
	}
	public override void Emit()
	{
		// Returning to the remembered parent first means a re-emit starts from the original
		// parent.
		if( defaultParent != null )
			transform.parent = defaultParent;
		isPlaying = true;
		ticker = 2f;

		if( null != boom )
		{
			boom.gameObject.active = true;
			boom.Play();
		}
		if( null != streaks )
		{
			streaks.gameObject.active = true;
			streaks.Play();
		}
		if(null != rotateParent1)
			rotateParent1.SetActiveRecursively(true);
		if(null != rotateParent2)
			rotateParent2.SetActiveRecursively(true);

		// The lights start dark until the staged Update raises them.
		if(null != light1)
			light1.intensity = 0;
		if(null != light2)
			light2.intensity = 0;

	}

    public override void Cancel()
    {
		isPlaying = false;
        if( null != boom )
        {
            boom.Stop();
        }
        if( null != streaks )
        {
            streaks.Stop();
        }
			    	
        if( null != boom )
        {
            boom.gameObject.active = false;
        }
        if( null != streaks )
        {
            streaks.gameObject.active = false;
        }
		if(null != rotateParent1)
			rotateParent1.SetActiveRecursively(false);
		if(null != rotateParent2)
			rotateParent2.SetActiveRecursively(false);
	}

	public override void StopImmediately()
	{
		isPlaying = false;
		if( null != boom )
		{
			boom.Stop();
		}
		if( null != streaks )
		{
			streaks.Stop();
		}

		if( null != boom )
		{
			boom.gameObject.active = false;
		}
		if( null != streaks )
		{
			streaks.gameObject.active = false;
		}
		if(null != rotateParent1)
			rotateParent1.SetActiveRecursively(false);
		if(null != rotateParent2)
			rotateParent2.SetActiveRecursively(false);


	}


	public override void AttachTo( Transform newParent )
	{
		// Each call stores the current parent, so the parent restored later is the one this most
		// recent call replaced.
		defaultParent = transform.parent;
		transform.parent = newParent;
	}

	/// <summary>
	/// Only the two particle systems get the layer; the rotating parents and lights keep theirs.
	/// </summary>
	public override void SetLayer(int layer)
	{
		if( null != boom )
		{
			boom.gameObject.layer = layer;
		}
		if( null != streaks )
		{
			streaks.gameObject.layer = layer;
		}

	}

}
