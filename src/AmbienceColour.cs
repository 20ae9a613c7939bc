/*
 * Overrides the scene ambient light at start when ForceAmbientColour is set.
 */
using UnityEngine;

public class AmbienceColour : MonoBehaviour
{
	public bool ForceAmbientColour = false;
	public Color AmbientColour;
	
	void Start()
	{
		if (ForceAmbientColour)
		{
			RenderSettings.ambientLight = AmbientColour;	
		}
	}
}
