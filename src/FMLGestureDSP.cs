using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/***
 The gesture DSP is useful for measuring user gestures indenpendent of speed or distance.
 
 Initialize the gesture DSP with optional parameters to tune your sampling.
 Smooth Factor is a moving average between samples to remove noise. The larger this is, the slower the gesture DSP updates.
 Set angle and distance thresholds to adjust what counts as a sample. A smaller threshold results in more samples.
 
 Call BeginGesture at the begining of a touch to clear all samples.
 Call AddSample when the touch has moved. This checks against the threshold and records the sample if it passes.
 Retrieve the results with GetFullGesture.
***/
public class FMLGestureDSP {
	
	// Position twoards samples with a moving average
	// Doesn't have to be complex as we're just smoothing touch sample noise
	private float smoothFactor;
	
	//Angle beyond which a sample should not be recorded.
	//Basically how curvy/angular does a gesture have to be at any one point to care about it
	//Measured in degrees
	private float angleThreshold;
	
	//Distance required per sample, expressed as a percentage of the total screen height.
	//NOTE: be careful on slower hardware, going too low with this value may cause an unacceptable amount of 
	//memory usage
	private float distanceThreshold;
	
	private List<Vector2> samples;
	private Vector2 lastPos;
	private Vector2 smoothPos;
	
	public FMLGestureDSP(float smoothFactor = 1.0f, float angleThreshold = 1.0f, float distanceThreshold = 0.1f){
		samples = new List<Vector2>();
		this.smoothFactor = smoothFactor;
		this.angleThreshold = angleThreshold;
		this.distanceThreshold = distanceThreshold;
	}
	
	/// <summary>
	/// Begins the gesture, setting the initial position for creating gesture samples.
	/// Samples don't start until sufficient movement has been added
	/// </summary>
	/// <param name='initialPos'>
	/// Initial touch position.
	/// </param>
	public void BeginGesture (Vector2 initialPos)
	{
		samples.Clear();
		lastPos = initialPos;
		smoothPos = initialPos;
	}
	
	/// <summary>
	/// Adds a move event to the gesture DSP.
	/// Returns whether or not a sample has been added.
	/// </summary>
	/// <param name='samplePos'>
	/// Current sample position.
	/// </param>
	public bool AddSample(Vector2 samplePos){
		Vector2 sample;
		return AddSample(samplePos, out sample);
	}
	
	/// <summary>
	/// Adds a move event to the gesture DSP.
	/// Returns whether or not a sample has been added.
	/// Will output the sample if it has been added.
	/// NOTE: this function should be private, but the tests need to test it's internal functionality
	/// </summary>
	/// <param name='samplePos'>
	/// Current sample position.
	/// </param>
	/// <param name='sample'>
	/// Output sample.
	/// </param>
	public bool AddSample(Vector2 samplePos, out Vector2 sample){
		sample = Vector2.zero;
		// A weighted average: with smoothFactor 1, the new position lies halfway between the
		// previous smoothed position and the touch.
		smoothPos = (smoothPos*smoothFactor + samplePos) / (smoothFactor + 1.0f);
		
		Vector2 curSample = smoothPos - lastPos;
		// Ignores movement too small to give a stable direction.
		if (curSample.magnitude > 0.00001f){
			// Records a sample on the first move, on a turn beyond angleThreshold degrees, or on a
			// jump longer than distanceThreshold times the screen height. With a height of 1000
			// and 0.1, that jump is over 100 units.
			if (samples.Count == 0 || Vector2.Angle(samples[samples.Count - 1], curSample) > angleThreshold || curSample.magnitude > Screen.height * distanceThreshold){
				// Only the direction is kept, which makes the samples independent of stroke speed
				// and size.
				sample = curSample.normalized;
				samples.Add(sample);
				// lastPos moves only when a sample is recorded, so small steps add up until one of
				// the thresholds is passed.
				lastPos = smoothPos;
				return true;
			}
		}
		
		return false;
	}
	
	public Vector2[] GetFullGesture(){
		return samples.ToArray();
	}
	
	public static string GetGestureDefinition (Vector2[] samples)
	{
		return JsonWriter.Serialize(GestureInfo.ToGestureSampleInfo(samples));
	}
	
		
	public static Vector2[] GetFullGestureFromPoints(Vector2[] points){
		// An empty input gives null, not an empty array.
		if (points.Length < 1) return null;
		
		// Uses a smaller smoothing factor than the other sampler, so each new point carries more
		// weight.
		FMLGestureDSP gesture = new FMLGestureDSP(0.25f, 1.0f, 0.1f);
		
		gesture.BeginGesture(points[0]);
		
		for (int i=1; i<points.Length;i++){
			gesture.AddSample(points[i]);
		}
		
		return gesture.GetFullGesture();
	}
	
}
