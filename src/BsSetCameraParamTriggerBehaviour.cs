/*
 * Blends the main camera's clip planes, the scene fog and the combat follow offsets from their
 * current values to set targets over time after a trigger. Activation records the starting values
 * and stops matching blends on the previously active trigger through the static
 * CurrentCameraTrigger. It then sets the flags that Update reads. Update advances one shared blend
 * factor and applies each enabled category until the factor reaches 1, then Stop clears
 * everything. Start finds the camera and its CameraController, and activation runs it again if it
 * has not finished.
 */
using UnityEngine;

/// <summary>
/// Behavior class allowing controlling the main camera's parameters through the use of a BsTrigger.
/// </summary>
[AddComponentMenu("Syberio/Triggers/Set Camera Parameters Behavior")]
public class BsSetCameraParamTriggerBehaviour : BsTriggerBehavior {
	public bool SetCameraSettings;
	public bool SetFogSettings;
    public bool SetFollowCameraDistance;
	public Camera MainCamera;
    public CameraController CameraController;
    public Vector3 NewFollowOffset;
    public Vector3 NewLookOffset;
	public	float	NearClip = 0.1f;
	public	float	FarClip  = 100f;
	public	bool	FogOn = true;
	public	float	FogStart = 10;
	public	float	FogEnd = 100;
	public	Color	FogColor = Color.black;
	public	float	LerpSpeed = 1;
	
	
	
	private	float originalNearClip;
	private float originalFarClip;
	private	float originalFogStart;
	private	float originalFogEnd;
	private	Color originalFogColor = Color.black;
	
	private	Vector3	originalCamOffset = Vector3.zero;
	private	Vector3	originalLookOffset = Vector3.zero;
	
	/// <summary>
	/// Set on activation and cleared by Stop. While it is true, Update advances the blend every
	/// frame.
	/// </summary>
	private	bool startTriggerLogic;
	private bool	updateClipPlanes;
	private bool	updateFog;
	private	bool	updateFollowDistance;
	/// <summary>
	/// Blend position from 0 to 1. It grows by Time.deltaTime * LerpSpeed per frame, so with
	/// LerpSpeed 1 a blend takes about one second, and with 0.5 about two.
	/// </summary>
	private	float	lerpFactor;
	
	/// <summary>
	/// Static and shared by all instances. It holds the most recently activated trigger, and Stop
	/// clears it only if it still points to that instance.
	/// </summary>
	public static BsSetCameraParamTriggerBehaviour	CurrentCameraTrigger = null;
	private bool hasInitialized = false;
	
	public bool IsUpdatingFog
	{
		get { return updateFog; }
	}


	public void Start ()
	{
      // cheap and miserable, but we might not have our reference defined in Start 
	  // since the camera is created in awake and since we need to query it, 
      // register with it etc we should probably do our own setup after the camera is created
      // and not with the default behavior of components càll order.
	  if( hasInitialized == false)
	  {
	  		if (MainCamera == null)
	  		{
			  GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
			  if(mainCameraObject != null)
			  {
					MainCamera = mainCameraObject.GetComponent<Camera>();
	               this.CameraController = mainCameraObject.GetComponent<CameraController>();
				  // hasInitialized is set only once the search finds the camera. With MainCamera
				  // already assigned, the controller is fetched on every call.
				  hasInitialized = true;
			  }
	  		}
			else
			{
	            this.CameraController = MainCamera.GetComponent<CameraController>();
			}
			
	  }
	}
	
	
	public override void OnTriggerActivated ()
	{	
		if( hasInitialized == false)
	    {
	  		// Activation can come before Unity calls Start, so the camera lookup is run here as
	  		// well.
	  		Start();
		}
		
	    if (CurrentCameraTrigger != null)
	    {
	        // Only categories that both triggers drive are stopped on the previous trigger. For
	        // example, if the old one blends fog and this one only clip planes, the old fog blend
	        // keeps running alongside.
	        if (CurrentCameraTrigger.SetCameraSettings && CurrentCameraTrigger.SetCameraSettings == this.SetCameraSettings)
	        {
	            CurrentCameraTrigger.StopCameraSettings();
	        }
	        if (CurrentCameraTrigger.SetFogSettings && CurrentCameraTrigger.SetFogSettings == this.SetFogSettings)
	        {
	            CurrentCameraTrigger.StopFogSettings();
	        }

	        if (CurrentCameraTrigger.SetFollowCameraDistance && CurrentCameraTrigger.SetFollowCameraDistance == this.SetFollowCameraDistance)
	        {
	            CurrentCameraTrigger.StopFollowDistanceSettings();
	        }
			
	    }

		CurrentCameraTrigger = this;		// either of the two is set
		// The blend restarts at 0 for this trigger. It may be raised to 1 below if the follow
		// offset already matches.
		SetLerpValue(0f);
		
		startTriggerLogic = true;
		updateClipPlanes = SetCameraSettings;
		updateFog = SetFogSettings;
		updateFollowDistance = SetFollowCameraDistance;
		
		if( MainCamera != null)
		{
			if( updateClipPlanes)
			{
				// Starting values come from the camera as it is now, so a blend cut short by
				// another trigger continues from where it stopped.
				originalNearClip = MainCamera.near;
				originalFarClip = MainCamera.far;
			}
		}
		else
		{
			Debug.LogWarning("Camera Parameter Trigger called with NO CAMERA SET!");	
		}
		
		
		// Fog blending is dropped when a StormController is enabled. When an active
		// AtmosphereController exists, fog is handed to it, and it gets only FogColor and FogEnd.
		// In both cases Update leaves RenderSettings fog alone.
		if( updateFog && PlatformQualitySettings.AllowFog)
		{
		  
          if (SyberioExplicitSingletonComponent<StormController>.InstanceExists && SyberioExplicitSingletonComponent<StormController>.Instance.enabled)
		  {
              updateFog = false;
          }
		  else if (SyberioExplicitSingletonComponent< AtmosphereController > .InstanceExists && SyberioExplicitSingletonComponent	< AtmosphereController > .Instance.IsActive() )
		  {
              SyberioExplicitSingletonComponent	< AtmosphereController > .Instance.SetNewActualFog(FogColor, FogEnd);
              updateFog = false;
          }
          else
          {
			// Fog is switched on or off at once. Only the distances and colour are blended.
			RenderSettings.fog = FogOn;
            this.originalFogColor = RenderSettings.fogColor;             
            this.originalFogStart = RenderSettings.fogStartDistance;
            this.originalFogEnd = RenderSettings.fogEndDistance;
          }
		}
		
		

	    
		
        if (updateFollowDistance && MainCamera != null && this.CameraController != null)
        {
            this.originalCamOffset = CameraController.combatCameraFollowTarget.defaultFollowOffset;
            this.originalLookOffset = CameraController.combatCameraFollowTarget.defaultLookOffset;
			
			// When the follow offset already equals the target, the factor jumps to 1. The next
			// Update then writes the final values for every enabled category, not only the
			// offsets, and stops.
			if( originalCamOffset == NewFollowOffset )
			{
			  SetLerpValue(1);
			}
        }


		if( SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists )
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.SetLastCameraTrigger(this);
		}
		
	}
	
	public void SetLerpValue(float newLerpFactor)
	{
		lerpFactor = newLerpFactor;
	}
	
	public void Update()
	{
		if (startTriggerLogic)
		{

			// Clamp01 keeps the factor at or below 1, so Lerp never overshoots the targets.
			lerpFactor += Time.deltaTime * LerpSpeed;
			lerpFactor = Mathf.Clamp01(lerpFactor);		

		
			if( updateClipPlanes && MainCamera != null)
		    {
				MainCamera.near = Mathf.Lerp(originalNearClip,NearClip,lerpFactor);
				MainCamera.far  = Mathf.Lerp(originalFarClip,FarClip,lerpFactor);
			}
				
			
		    if (updateFog && PlatformQualitySettings.AllowFog)
		    {
		        RenderSettings.fogStartDistance= Mathf.Lerp(originalFogStart, FogStart, lerpFactor);
		        RenderSettings.fogEndDistance  = Mathf.Lerp(originalFogEnd, FogEnd, lerpFactor);
		        RenderSettings.fogColor = Color.Lerp (originalFogColor, FogColor, lerpFactor);
		    }

			
	        if (updateFollowDistance && MainCamera != null && this.CameraController != null )
	        {
			    CameraController.combatCameraFollowTarget.defaultFollowOffset = Vector3.Lerp(originalCamOffset, NewFollowOffset, lerpFactor);			
			    CameraController.combatCameraFollowTarget.defaultLookOffset = Vector3.Lerp(originalLookOffset, NewLookOffset, lerpFactor);
			}

	        // The final values are already written this frame, so stopping here loses nothing.
	        if (lerpFactor >= 1)
	        {
	            Stop();
	        }
			
		} // startTriggerLogic - 
	}
	
	
	/// Stops the settings in the behavior
	public void Stop()
	{
	    // All three categories and the active flag are cleared, so a stopped trigger writes
	    // nothing more until it is activated again.
	    startTriggerLogic = false;
	    StopCameraSettings();
	    StopFogSettings();
	    StopFollowDistanceSettings();
	
	    if (CurrentCameraTrigger == this)
	    {
	        CurrentCameraTrigger = null;
	    }
	}
	
	/// Stops the camera adjustments
	public void StopCameraSettings()
	{
	    this.updateClipPlanes = false;
	}
	
	/// Stops the fog adjustments
	public void StopFogSettings()
	{
	    this.updateFog = false;
	}
	
	/// Stops the follow distance adjustment
	public void StopFollowDistanceSettings()
	{
	    this.updateFollowDistance = false;
	}
}
