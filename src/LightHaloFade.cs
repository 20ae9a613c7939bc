/*
 * Enables the attached light only while the inherited visibility is positive.
 */
using UnityEngine;

public class LightHaloFade : DistanceFadeInOut {

	private void Update () 
	{
		if(transform.light != null)
		{
			transform.light.enabled = (visibility > 0);
		}
	}
}
