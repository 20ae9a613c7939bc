using UnityEngine;

/// <summary>
/// Samples an animation clip at a given time through a trigger
/// </summary>
[AddComponentMenu("Syberio/Triggers/Sample Animation Triggers Behaviour")]
public class BsSampleAnimationTriggerBehaviour : BsTriggerBehavior
{
	public Animation Animation;
	public	AnimationClip Clip;
	public	float	 Time;
	
    public override void OnTriggerActivated()
    {
		if( Animation != null && Clip != null)
		{
			// The clip is looked up by name, so it must already be added to this Animation
			// component.
			Animation[ Clip.name ].time = Time;
			Animation[ Clip.name ].weight = 1;
            Animation[ Clip.name ].enabled = true;
            
            Animation.Sample(); // resets to the given frame

          	// The state is disabled again, so the sample only poses the object and does not keep
          	// playing the clip.
          	Animation[ Clip.name ].enabled = false;
		}
	}
}
