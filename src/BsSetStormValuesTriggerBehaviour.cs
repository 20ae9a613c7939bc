/*
 * Passes a set of storm targets to the StormController and records itself as the scene's last
 * storm trigger. The blend speed sent is LerpSpeed, unless ImmediateSet was set beforehand; then
 * 10 is sent once and the flag is cleared.
 */
using UnityEngine;

/// <summary>
/// Set the storm values through a trigger
/// </summary>
[AddComponentMenu("Syberio/Triggers/Set Storm Values Behavior")]
public class BsSetStormValuesTriggerBehaviour : BsTriggerBehavior
{
  public	 Color	LightingColor = Color.white;
  public	 Color	SkyColor = Color.white;
  public	 Color	FogColor = Color.black;

  public	 float	WetGroundDistortion = 1;
  public	 float	WetGroundStrength = 1;
  public	 float	Intensity = 0;

  public	 float	LerpSpeed = 0.1f;
  public	 float	FogEnd = 0;
  
  private bool   setImmediately = false;
  public  bool   ImmediateSet
  {
    set { setImmediately = value; }
  }
	
  public override void OnTriggerActivated()
  {
    if (SyberioExplicitSingletonComponent<StormController>.InstanceExists)
    {
        SyberioExplicitSingletonComponent<StormController>.Instance.SetNewTargets(LightingColor, SkyColor, FogColor, FogEnd, WetGroundDistortion, WetGroundStrength, Intensity, setImmediately ? 10.0f : LerpSpeed);
        // The flag is cleared only when a StormController exists, so without one the immediate
        // request carries over to the next activation.
        setImmediately = false;
    }
    if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
    {
        SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetLastStormTrigger(this);
    }
  }
}
