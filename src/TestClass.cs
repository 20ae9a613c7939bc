/*
 * Records a mouse trace over TraceSymbol's mesh as points normalised to its bounds and logs them
 * as JSON. While the left button is held, each frame casts a ray from the mouse onto the plane
 * through three corners of the mesh bounds and stores the hit as a 0 to 1 position on x and y. On
 * release the collected points are serialised, logged once and cleared.
 */
using JsonFx.Json;
using UnityEngine;
using System;
using System.Collections.Generic;



public class TestClass : MonoBehaviour {
    public GameObject TraceSymbol;
    List<Vector2> TraceProgress;

    #region Nested type: SerializableClass

    [Serializable]
    public class SerializableClass
    {
        public List<GestureSampleInfo> Samples;

        public static GestureSampleInfo[] FromList(List<Vector2> samples)
        {
            GestureSampleInfo[] ret = new GestureSampleInfo[samples.Count];
            for (int i = 0; i < samples.Count;++i)
            {
                // Relies on a conversion from Vector2 to GestureSampleInfo.
                ret[i] = samples[i];
            }
            return ret;
        }
    }

    #endregion

	// Use this for initialization
	void Start () {
        TraceProgress = new List<Vector2>();
	}
	
	// Update is called once per frame
	void Update () {
	    if (TraceSymbol != null)
	    {
	        if (Input.GetMouseButton(0))
	        {
	            // The bounds are in mesh-local space. The three corners are moved to world space
	            // to build the plane the ray is tested against.
	            Bounds b = TraceSymbol.GetComponent<MeshFilter>().sharedMesh.bounds;

	            Vector3 p1 = TraceSymbol.transform.TransformPoint(b.min);
	            Vector3 p2 = TraceSymbol.transform.TransformPoint(b.max);
	            Vector3 p3 = TraceSymbol.transform.TransformPoint(new Vector3(b.max.x, b.min.y, b.max.z));

	            var tracePlane = new Plane(p1, p2, p3);
	            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

	            float dist = 0.0f;
	            if (tracePlane.Raycast(ray, out dist))
	            {
	                Vector3 rayPoint = ray.GetPoint(dist);
	                Vector3 localHit = TraceSymbol.transform.InverseTransformPoint(rayPoint);
	                // For example, bounds from -1 to 1 on x and a hit at x=0.5 give 0.75. Points
	                // outside the bounds fall outside the 0 to 1 range.
	                var normalizedPoint = new Vector2(
	                    (localHit.x - b.min.x)/(b.max.x - b.min.x), 
	                    (localHit.y - b.min.y)/(b.max.y - b.min.y));
	                TraceProgress.Add(normalizedPoint);
	                Debug.Log("Points counted " + TraceProgress.Count);
	            }
	        }
	        else
	        {
	            // Only the first frame after release logs, because the list is cleared right
	            // after.
	            if (TraceProgress.Count > 0)
	            {
	                Debug.Log(JsonWriter.Serialize(SerializableClass.FromList(TraceProgress)));
	                TraceProgress.Clear();
	            }
	        }
	    }
	}
}
