/*
 * Cross-fades between clips on the object's Animation component by keeping one AnimationBlendState
 * per clip name, one of which is the target. Play switches straight to a clip at full weight.
 * BlendTo adds a target at zero weight and records every other state's weight as its fade start.
 * Each frame UpdateAnimations advances times, sets the target's weight from the curved blend
 * progress, scales the others by the remainder, and drops states whose weight reaches near zero.
 * Public entry points call Initialize lazily before touching the component.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationBlender : MonoBehaviour
{	
	/// <summary>
	/// When the state count exceeds this, NormalizeWeights removes the lightest non-target states.
	/// Zero or below disables the cap.
	/// </summary>
	public int maxActiveAnimations = 4;
	/// <summary>
	/// When true, Initialize calls the virtual PreDuplicateAnimations hook, which does nothing in
	/// this class.
	/// </summary>
	public bool preDuplicateAnimations = true;
		
	protected Animation anims;
	
	protected bool initialized = false;
	protected bool isPaused = false;
	protected bool wasPaused = false;
	protected float elapsedTime = 0.0f;
	protected float blendDuration = 0.0f;
	protected AnimationBlendCurve blendCurve = AnimationBlendCurve.Linear;
	
	protected AnimationBlendState targetState = null;
	protected Dictionary<string, AnimationBlendState> blendStates = new Dictionary<string, AnimationBlendState>();
	
	/// <summary>
	/// Names are collected here during enumeration and removed afterwards, because a Dictionary
	/// cannot be changed while it is being enumerated.
	/// </summary>
	private List<string> disabledStates = new List<string>();
	private List<AnimationBlendState> tempStateList = new List<AnimationBlendState>();
	
	/// <summary>
	/// DuplicateAnimationState adds this prefix to a clip name to name its copy state.
	/// </summary>
	public static string historyPrefix = "!@BlendCopy_";
	
	public virtual void Start()
	{
		Initialize ();
	}
	
	public virtual void Initialize()
	{
		if (initialized)
			return;
			
		initialized = true;
		anims = animation;
		elapsedTime = 0.0f;
		
		// Stops every state on the component so that only clips this blender drives will play.
		anims.Stop();
		
		if (preDuplicateAnimations)
			PreDuplicateAnimations();
	}
	
	public virtual void Update()
	{
		if (!initialized)
			Initialize();
		
		UpdateAnimations(Time.deltaTime);
	}
	
	public virtual float Play(string anim, float speed, float startOffset, float endOffset, bool loopAnim)
	{		
		if (!initialized)
			Initialize ();
		
		if (anims[anim] == null)
			return 0.0f;
		
		float startTime = startOffset;
		// Example: length 2, startOffset 0.3 and endOffset 0.5 give max(0.3, 1.5) = 1.5. An
		// endOffset at or beyond the length is clamped, which leaves 0, so the window ends at
		// startOffset rather than before it.
		float endTime = Mathf.Max(startOffset, anims[anim].length - Mathf.Min(endOffset, anims[anim].length));
		
		// If we're playing a looped animation, and we're already playing it, make sure we stay cycled properly
		if (targetState != null && loopAnim && targetState.anim == anim && targetState.loop)
		{
			// Restarting the current loop only clears the other states and updates speed and
			// window. curTime is kept, so the cycle continues without jumping.
			ClearBlendStates();

			targetState.speed = speed;
			targetState.startTime = startTime;
			targetState.endTime = endTime;
		
			return targetState.TimeRemaining();
		}
		
		targetState = null;
		ClearBlendStates();
				
		targetState = new AnimationBlendState(anim, speed, 1.0f, startTime, startTime, endTime, false, loopAnim);
		
		blendStates[anim] = targetState;
		anims[anim].time = targetState.curTime;
		anims[anim].speed = targetState.speed;
		anims[anim].weight = targetState.weight;
		if (targetState.loop)
			anims[anim].wrapMode = WrapMode.Loop;
		else
			anims[anim].wrapMode = WrapMode.Clamp;
		
		isPaused = false;
		elapsedTime = 0.0f;
		// A zero blendDuration makes GetCurrentAnimTime return 1, so the new target holds full
		// weight at once.
		blendDuration = 0.0f;
		
		// A zero delta pushes the weights to the component without moving any clip forward.
		UpdateAnimations (0.0f);
		
		return targetState.TimeRemaining();
	}
	
	public virtual float BlendTo(string anim, float speed, float startOffset, float endOffset, bool loopAnim, float blendTime, bool stopBlend, bool blendToSelf, AnimationBlendCurve animBlendCurve)
	{
		if (!initialized)
			Initialize ();
		
		if (anims[anim] == null)
			return 0.0f;
		
		// With nothing active, Play first sets up this clip so the blend starts from a populated
		// state set.
		if (blendStates.Count <= 0)
			Play(anim, speed, startOffset, endOffset, loopAnim);
			
		float startTime = startOffset;
		float endTime = Mathf.Max(startOffset, anims[anim].length - Mathf.Min(endOffset, anims[anim].length));
					
		// If we're blending to a looped animation, and we're already blending to it, make sure we stay cycled
		if (targetState != null && loopAnim && targetState.anim == anim && targetState.loop)
		{
			// While already fading to this loop, only speed and window are updated. The blend
			// timer and the fade start points are left as they are, so repeated calls do not
			// restart the cross-fade.
			targetState.speed = speed;
			targetState.startTime = startTime;
			targetState.endTime = endTime;
			
			return targetState.TimeRemaining();
		}
		
		targetState = null;
		
		elapsedTime = 0.0f;
		blendDuration = blendTime;
		blendCurve = animBlendCurve;
		
		// An existing state for this clip is discarded, so re-blending to a clip that is playing
		// restarts it from startTime at weight 0.
		if (blendStates.ContainsKey(anim))
			blendStates.Remove(anim);
		if (blendStates.Count <= 0)
			Play (anim, speed, startOffset, endOffset, loopAnim);
		
		targetState = new AnimationBlendState(anim, speed, 0.0f, startTime, startTime, endTime, false, loopAnim);
		
		blendStates[anim] = targetState;
		
		anims[anim].time = targetState.curTime;
		anims[anim].speed = targetState.speed;
		anims[anim].weight = targetState.weight;
		if (targetState.loop)
			anims[anim].wrapMode = WrapMode.Loop;
		else
			anims[anim].wrapMode = WrapMode.Clamp;
		
		// Normalizing after the zero-weight target is added means the cap counts the target but
		// never removes it. For example, a cap of 4 with five states drops the lightest
		// non-target.
		NormalizeWeights();
		
		foreach (AnimationBlendState blendState in blendStates.Values)
		{	
			// UpdateAnimations scales this recorded weight by (1 - progress) as the state fades
			// out.
			blendState.blendFromWeight = blendState.weight;
			
			// Frozen outgoing states keep their current pose while they fade out.
			if (stopBlend && blendState != targetState)
				blendState.stopped = true;
		}

		isPaused = false;
		// Makes the next UpdateAnimations copy a state's curTime onto the component.
		wasPaused = true;
		
		UpdateAnimations(0.0f);
		
		return targetState.TimeRemaining();
	}
	
	public virtual bool IsPlaying(string anim)
	{
		return (blendStates.ContainsKey(anim));
	}
	
	public virtual AnimationBlendState GetBlendState(string anim)
	{
		if (!IsPlaying(anim))
			return null;
		
		return blendStates[anim];
	}
	
	public virtual Dictionary<string, AnimationBlendState> GetBlendStates()
	{
		// A new dictionary is returned, but it holds the same state objects, so changes to those
		// objects reach the blender.
		return new Dictionary<string, AnimationBlendState>(blendStates);
	}
	
	public virtual Animation GetAnimationComponent()
	{
		if (!initialized)
			Initialize();
		
		return anims;
	}
	
	public virtual void SetPaused(bool paused)
	{
		if (!initialized)
			Initialize();
		
		// Nothing changes when the pause flag and the component's enabled flag already match the
		// request.
		if (paused == isPaused && anims.enabled == !paused)
			return;
		
		anims.enabled = !paused;
		isPaused = paused;
			
		if (!isPaused)
		{
			// Update animations to make sure the weights will be proper before we set the animtion times
			//  to ensure there are no pops
			wasPaused = true;
			UpdateAnimations(0.0f);
			// Set again after the update so that the next frame's UpdateAnimations also copies
			// time onto the component.
			wasPaused = true;
		}
	}
	
	public virtual void PreDuplicateAnimations()
	{			
	}
	
	protected virtual void UpdateAnimations(float deltaTime)
	{
		if (targetState == null)
			return;

		// Remove empty blend states after the loop	
		disabledStates.Clear();
		
		// Calculate the current target animation time
		float targetAnimTime = GetCurrentAnimTime();
		
		// Don't move the animations forward when paused
		float offsetTime = (isPaused ? 0.0f : deltaTime);
		// Blend progress accumulates only while not paused, because offsetTime is zero when
		// paused.
		elapsedTime += offsetTime;
		
		// Go through and update each of the animations based on the deltaTime
		foreach (AnimationBlendState blendState in blendStates.Values)
		{	
			AnimationState anim = anims[blendState.anim];
			
			if (!blendState.stopped && !isPaused)
			{
				if (blendState.loop)
					blendState.curTime = (blendState.curTime + offsetTime*blendState.speed);
				else
					blendState.curTime = Mathf.Min(blendState.endTime, (blendState.curTime + offsetTime*blendState.speed));
			}
			
			// Make sure we fix the time properly when resuming
			if (wasPaused)
			{
				// The flag is cleared on the first state visited, so only that state's time is
				// copied during this pass.
				wasPaused = false;
				anim.time = blendState.curTime;
			}

			// Update current blended weight
			if (blendState == targetState)
			{
				// The target's weight equals the curved progress and rises from 0 to 1 over
				// blendDuration.
				blendState.weight = targetAnimTime;
				anim.enabled = true;
				anim.weight = blendState.weight;
			}
			else
			{
				// Example: blendFromWeight 0.6 at progress 0.25 gives 0.45. The NaN test also
				// catches bad weights, which are treated as empty.
				blendState.weight = (1.0f - targetAnimTime)*blendState.blendFromWeight;

				if (blendState.weight < 0.00001f || float.IsNaN(blendState.weight))
				{
					anim.enabled = false;
					anim.weight = 0.0f;
					anims.Stop(blendState.anim);
					
					disabledStates.Add(blendState.anim);
				}
				else
				{
					anim.enabled = true;
					anim.weight = blendState.weight;
				}
			}
		}
		
		// Remove empty blend states
		for (int counter = disabledStates.Count, i = 0; i < counter; ++i)
		    blendStates.Remove(disabledStates[i]);
	}
	
	protected virtual float GetCurrentAnimTime()
	{
		// A near-zero duration counts as an instant blend, so the progress is already complete.
		if (blendDuration < 0.00001f)
			return 1.0f;
		
		// At t = 0.5, EaseIn gives 0.25, EaseOut 0.75 and SCurve 0.5. Linear and any other value
		// leave t unchanged.
		float normPlayTime = Mathf.Clamp(elapsedTime/blendDuration, 0.0f, 1.0f);
		
		switch (blendCurve)
		{
		case AnimationBlendCurve.EaseIn:
			normPlayTime = Mathf.Pow(normPlayTime, 2);
			break;
		case AnimationBlendCurve.EaseOut:
			normPlayTime = 1-(Mathf.Pow(normPlayTime-1, 2));
			break;
		case AnimationBlendCurve.SCurve:
			normPlayTime = (1-Mathf.Cos(normPlayTime*Mathf.PI))/2.0f;
			break;
		}
		
		return normPlayTime;
	}
	
	protected virtual void ClearBlendStates()
	{
		disabledStates.Clear();
		
		// Remove all the previous animations, except our target animation
		foreach (string animState in blendStates.Keys)
		{
			AnimationBlendState state = blendStates[animState];
			
			// Only the target survives, forced to full weight. All other states are disabled on
			// the component and removed.
			if (state == targetState )
			{
				state.weight = 1.0f;
				anims[state.anim].weight = state.weight;
			}
			else
			{
				anims[state.anim].weight = 0.0f;
				anims[state.anim].enabled = false;
				
				disabledStates.Add(state.anim);
			}
		}
		
		for (int counter = disabledStates.Count, i = 0; i < counter; ++i)
		    blendStates.Remove(disabledStates[i]);
	}
	
	// Normalize the weights of all the animations, disable all animations w/ 0 weight and clamp the max number of
	//  simultaneous animations
	protected virtual void NormalizeWeights()
	{
		tempStateList.Clear();
		
		if (maxActiveAnimations > 0 && blendStates.Count > maxActiveAnimations)
		{
			foreach (string animState in blendStates.Keys)
			{
				AnimationBlendState blendState = blendStates[animState];
				
				// Never remove the current animation
				if (blendState != targetState)
					tempStateList.Add(blendState);
			}
			
			// The smaller the weight, the higher the priority it is to remove
			tempStateList.Sort();
			
			// The i < counter bound stops early when there are fewer non-target states than the
			// excess.
			int numAnimsToRemove = blendStates.Count - maxActiveAnimations;
			for (int counter = tempStateList.Count, i = 0; i < numAnimsToRemove && i < counter; ++i)
			{
				AnimationState animState = anims[tempStateList[i].anim];
				animState.weight = 0.0f;
				animState.enabled = false;
				
				blendStates.Remove(tempStateList[i].anim);
			}
		}
		
		// Normalize the weights
		float totalWeight = 0.0f;
		foreach (AnimationBlendState blendState in blendStates.Values)
		    totalWeight += blendState.weight;
		
		// An all-zero total is left unscaled to avoid dividing by zero, as happens when only a
		// fresh zero-weight target exists.
		if (totalWeight < 0.00001f)
			return;
		
		float normalizer = 1.0f/totalWeight;
		foreach (AnimationBlendState blendState in blendStates.Values)
		    blendState.weight *= normalizer;
	}
	
	protected virtual string DuplicateAnimationState(string anim)
	{			
		AnimationState state = anims[anim];
		string duplicateName = historyPrefix + anim;
		
		// The copy clip is added once and reused on later calls, which only copy time, speed,
		// weight and layer onto it. Any wrap mode other than Loop becomes Clamp.
		if (anims[duplicateName] == null)
			anims.AddClip(state.clip, duplicateName);
		
		anims[duplicateName].time = state.time;
		anims[duplicateName].speed = state.speed;
		anims[duplicateName].weight = state.weight;
		anims[duplicateName].layer = state.layer;
		anims[duplicateName].wrapMode = (state.wrapMode != WrapMode.Loop ? WrapMode.Clamp : WrapMode.Loop);
		
		return duplicateName;
	}
}
