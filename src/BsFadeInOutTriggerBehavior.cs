using UnityEngine;

[AddComponentMenu("Syberio/Triggers/Fade In or Out Trigger Behavior")]
public class BsFadeInOutTriggerBehavior : BsTriggerBehavior
{
	public bool FadeIn = false;
	public bool NextFrame = false;
	/// <summary>
	/// Only the non-next-frame fade out reads FadeTime. The fade in path and FadeOutNextFrame
	/// ignore it.
	/// </summary>
	public float FadeTime = -1;	// -1 means use default fade time in BsGame
	public bool ShouldScaleTime = false;
	
	public override void OnTriggerActivated ()
	{
		BsGame thisBsGame = BsGame.Instance;
		
		if( FadeIn == true)
		{
			if ( thisBsGame.FadeScript.FadedOut == true)
			{

				if( NextFrame == true)
				{
					thisBsGame.StartCoroutine(thisBsGame.FadeInNextFrame());
				}
				else
				{
				  thisBsGame.FadeIn(ShouldScaleTime);
				}
			}
		}
		else // FadeIn == false
		{				
		  	// The fade out branch runs only when the screen is not already faded
		  	// out.
		  	if ( thisBsGame.FadeScript.FadedOut == false)
		  	{
					if( NextFrame == true)
					{
						thisBsGame.StartCoroutine(thisBsGame.FadeOutNextFrame()); // note - next frame fade out always uses default fade time
					}
					else
					{
	    				thisBsGame.FadeOut(FadeTime);   // default is used if fade time == -1
					}
			}
		}
	}
}
