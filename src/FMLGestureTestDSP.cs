using UnityEngine;

/// <summary>
/// Compares incoming gesture samples against a single stored gesture.
/// Samples advance greedily through the stored gesture while their direction stays within the angle threshold.
/// </summary>
public class FMLGestureTestDSP {
	
	private Vector2[] gesture;
	private int gestureId;
	private int greedyIndex;
	private float angleThreshold;
	private int numStrikes;
	
	public FMLGestureTestDSP(Vector2[] gesture, int gestureId, float angleThreshold = 90.0f, int numStrikes = 10){
		this.gesture = gesture;
		this.gestureId = gestureId;
		this.angleThreshold = angleThreshold;
		greedyIndex = 0;
		this.numStrikes = numStrikes;
	}
	
	public int MaxStrikes {
		get{ return numStrikes; }
	}
	
	public float AngleThreshold {
		get{ return angleThreshold; }
	}
	
	public Vector2[] GetGesture(){
		return gesture;
	}
	
	public int GetId(){
		return gestureId;
	}
	
	public void Reset(){
		greedyIndex = 0;
	}
	
	/// <summary>
	/// Checks the sample against the stored gesture and advances through it.
	/// Returns whether the sample matched any nearby part of the gesture.
	/// </summary>
	/// <param name='sample'>
	/// Normalized sample direction.
	/// </param>
	public bool ProcessSample(Vector2 sample){
		if (gesture == null) return false;
		
		int hits = 0;
		
		//still following one of the last two matched directions
		if ((greedyIndex > 0 && Vector2.Angle(sample, gesture[greedyIndex - 1]) < angleThreshold) ||
			(greedyIndex > 1 && Vector2.Angle(sample, gesture[greedyIndex - 2]) < angleThreshold)){
			hits++;
		}
		
		//move ahead while the sample fits the current or the next direction
		while ((greedyIndex < gesture.Length && Vector2.Angle(sample, gesture[greedyIndex]) < angleThreshold) ||
			(greedyIndex < gesture.Length - 1 && Vector2.Angle(sample, gesture[greedyIndex + 1]) < angleThreshold)){
			greedyIndex++;
			hits++;
		}
		
		return hits > 0;
	}
	
	public bool IsFinished(){
		// Finished only once every stored direction has been passed; an empty stored gesture is
		// finished at once.
		return greedyIndex == gesture.Length;
	}
}
