/*
 * Holds one animation's blend bookkeeping: name, speed, current weight, the weight its fade
 * started from, playback time and window, and stop and loop flags. Instances are ordered by weight
 * so the lightest can be found first.
 */
using UnityEngine;

public class AnimationBlendState : System.IComparable<AnimationBlendState>
{
	public AnimationBlendState(string animName, float animSpeed, float curAnimWeight, float curAnimTime, float animStartTime, float animEndTime, bool isStopped, bool loopAnim)
	{
		anim = animName;
		speed = animSpeed;
		weight = curAnimWeight;
		// The fade start weight begins equal to the initial weight until a blend records a new
		// one.
		blendFromWeight = weight;
		curTime = curAnimTime;
		startTime = animStartTime;
		endTime = animEndTime;
		stopped = isStopped;
		loop = loopAnim;
	}
	
	public float TimeRemaining()
	{
		// Returns the seconds left until endTime at the current speed. For example, endTime 2,
		// curTime 0.5 and speed 1.5 give 1.0. A near-zero or negative speed returns 0 instead of
		// dividing.
		return (speed > 0.00001f ? (endTime - curTime)/speed : 0.0f);
	}
	
	public int CompareTo(AnimationBlendState other)
	{
		// Sorting ascending puts the lightest state first.
		return weight.CompareTo(other.weight);
	}
	
	public string anim = "";
	public float speed = 0.0f;
	public float weight = 0.0f;
	public float blendFromWeight = 0.0f;
	public float curTime = 0.0f;
	public float startTime = 0.0f;
	public float endTime = 0.0f;
	public bool stopped = false;
	public bool loop = false;
}
