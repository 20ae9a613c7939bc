using System;
using System.Collections.Generic;
using JsonFx.Json;
using P31RestKit;
using UnityEngine;

public class GestureInfo
{
    public int GestureID = 0;
    public GestureSampleInfo[] Samples = null;
    public int Leniency = 0;

    public float AngleThreshold = 0;
	
	

	/// <summary>
	/// Converts the JSON sample records into direction vectors that the tests compare against.
	/// </summary>
	public Vector2[] ToVector2Samples(){
		Vector2[] output = new Vector2[this.Samples.Length];
		for( int i = 0; i < this.Samples.Length; ++i ){
			output[i] = (Vector2)this.Samples[i];
		}
		
		return output;
	}
	
	public static GestureSampleInfo[] ToGestureSampleInfo(Vector2[] samples){
		GestureSampleInfo[] output = new GestureSampleInfo[samples.Length];
		
		for (int i=0; i<samples.Length; i++){
			output[i] = (GestureSampleInfo)samples[i];
		}
		
		return output;
	}
	
	
	
}

public class GestureSampleInfo
{
    public float X = 0;
    public float Y = 0;
	
	public static implicit operator GestureSampleInfo(Vector2 vec2){
		return new GestureSampleInfo(){X = vec2.x, Y = vec2.y};
	}
	
	public static explicit operator Vector2(GestureSampleInfo sample){
		return new Vector2(sample.X,sample.Y);
	}
}

public class GestureLibraryInfo
{
    public GestureInfo[] Gestures = null;
}

/// <summary>
/// OneDollar-like implementation of gesture recognition.
/// It keeps reference to a set of gestures that are represented as vectors.
/// Gestures can be defined in json to be loaded, or recorded and added at run time.
/// 
/// Usage instructions:
/// Call BeginTouch with the first initial touch position (like touchBegan).
/// Call AddTouchSample as more as your touch moves (like in a touchMoved function).
/// Check after each AddTouchSample call to see if any gestures have been completed.
/// Do not add touch samples after there's one gesture that fully completed.
/// </summary>
public class FMLGestureLibary{
	
	private Dictionary<int, FMLGestureTestDSP> gestureTests = new Dictionary<int, FMLGestureTestDSP>();
	private List<int> activeTests = new List<int>();
	private List<int> strikesRemaining = new List<int>();
	
	/// <summary>
	/// Angle and distance thresholds are both small, so almost any turn or stretch produces a new
	/// sample.
	/// </summary>
	private FMLGestureDSP gesture = new FMLGestureDSP(1.0f, 1.0f, 0.1f);
	
	public FMLGestureTestDSP this[int index] {
		get{
			if (!gestureTests.ContainsKey(index)) return null;
			return gestureTests[index];
	
		}
	}
	
	/// <summary>
	/// Deserializes a library of gestures from the raw string.
	/// </summary>
	/// <param name='RawData'>
	/// The processed raw data from a json formatted file.
	/// </param>
	public void DeserializeFromString(string RawData){

        GestureLibraryInfo gestureLibrary = JsonReader.Deserialize<GestureLibraryInfo>(RawData);

        foreach (GestureInfo gesture in gestureLibrary.Gestures)
        {
            // Leniency from the file becomes the strike count of the test.
            this.AddGestureTest(gesture.GestureID, gesture.ToVector2Samples(), gesture.AngleThreshold, gesture.Leniency);
        }
	}
	
	public void AddGestureTest(int gestureId, Vector2[] gesture, float angleThreshold = 90.0f, int numStrikes = 10){
		// Reusing an id replaces the earlier test.
		gestureTests[gestureId] = new FMLGestureTestDSP(gesture, gestureId, angleThreshold, numStrikes);
	}
	
	public static Vector2[] ReverseGesture(Vector2[] gesture){
		Vector2[] output = new Vector2[gesture.Length];
		
		for (int i=0; i<gesture.Length; i++){
			// Reverses the order and negates each direction, so the path is traced from its end
			// back to its start.
			output[i] = -gesture[gesture.Length - i - 1];
		}
		
		return output;
	}
	
	public bool HasTestGesture(int gestureId){
		return gestureTests.ContainsKey(gestureId);
	}
	
	public Vector2[] GetTestGesture(int gestureId){
		if (!gestureTests.ContainsKey(gestureId)) return null;
		return gestureTests[gestureId].GetGesture();
	}
	
	/// <summary>
	/// Begins the touch, using all of the gestures in the library as potential matches.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public void BeginTouch (Vector2 pos)
	{
		BeginTouch(pos, new List<int>(gestureTests.Keys).ToArray());
	}
	
	/// <summary>
	/// Begins the touch, using only the specified gestures as potential matches.
	/// </summary>
	/// <param name='pos'>
	/// Initial Position.
	/// </param>
	/// <param name='testGestures'>
	/// Test gestures.
	/// </param>
	public void BeginTouch (Vector2 pos, int[] testGestures)
	{
		gesture.BeginGesture(pos);
		
		activeTests.Clear();
		strikesRemaining.Clear();
		foreach(int gestureID in testGestures){
			// Duplicate and unknown ids are skipped, which keeps activeTests and strikesRemaining
			// aligned index for index.
			if (gestureTests.ContainsKey(gestureID) && !activeTests.Contains(gestureID)){
				activeTests.Add(gestureID);
				gestureTests[gestureID].Reset();
				strikesRemaining.Add(gestureTests[gestureID].MaxStrikes);
			}
		}
		
	}
		
	public void Reset(){
		activeTests.Clear();
		strikesRemaining.Clear();
	}
	
	/// <summary>
	/// Adds a touch sample and process the results of each active gesture.
	/// Upon returning false for an active gesture, that gesture will be removed as a possible match.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public bool AddTouchSample (Vector2 pos)
	{
		Vector2 sample;
		if (gesture.AddSample(pos, out sample)){
			// Iterates backward so RemoveAt does not shift entries that have not been visited yet.
			for (int i = activeTests.Count - 1; i >= 0; i--){
				int curId = activeTests[i];
				if (!gestureTests[curId].ProcessSample(sample)){
					// Each miss costs one strike and a test with none left is dropped; each hit
					// gives back one, capped at MaxStrikes. With MaxStrikes 0, the first miss
					// drops the test.
					if (--strikesRemaining[i] <= 0){
						activeTests.RemoveAt(i);
						strikesRemaining.RemoveAt(i);
					}
				} else {
					if (strikesRemaining[i] < gestureTests[curId].MaxStrikes) strikesRemaining[i]++;
				}
			}
		}
		
		return activeTests.Count > 0;
	}
	
	//Returns all gestures that haven't been rejected as potential matches
	public int[] GetPossibleMatches(){
		return activeTests.ToArray();
	}
	
	//Returns true if there are any complete gestures available
	//If so, they'll set the id of the first match
	//If there are multiple matches, the id will be the first one found
	public bool GetFirstCompleteMatch(out int gestureId){
		gestureId = -1;
		foreach(int gestureTestId in activeTests){
			if (gestureTests[gestureTestId].IsFinished()){
				gestureId = gestureTestId;
				return true;
			}
		}
		
		return false;
	}
}
