/*
 * Feeds a material's _SparklePhase vector each frame with three sine waves offset in time.
 */
using UnityEngine;

// Swaps _SparklePhase values on the attached gameObject
public class Sparkler : MonoBehaviour
{
    public float TimeMultiplier = 1.0f;
	
	void Update()
    {
        if (null != renderer && null != renderer.material && renderer.material.HasProperty("_SparklePhase"))
        {
            // Offsets are added before the multiplier is applied, so TimeMultiplier also scales
            // the phase gaps.
            renderer.material.SetVector("_SparklePhase", new Vector4(Mathf.Sin(Time.time * TimeMultiplier), Mathf.Sin((Time.time + Mathf.PI * 0.66f) * TimeMultiplier), Mathf.Sin((Time.time + Mathf.PI * 1.33f) * TimeMultiplier), 0.0f));    
        }
	}
}
