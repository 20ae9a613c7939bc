using UnityEngine;

/// <summary>
/// Distance fading for a particle system: the base class fades the particle material by distance
/// to the camera, and the particle renderer is switched off whenever the particles are fully faded,
/// the way LightHaloFade switches its light.
/// </summary>
public class ParticleFade : DistanceFadeInOut
{
	private void Update()
	{
		if (renderer != null)
		{
			renderer.enabled = (visibility > 0);
		}
	}
}
