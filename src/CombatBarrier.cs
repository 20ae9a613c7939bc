/*
 * Fades a barrier in and out. ShowBarrier and HideBarrier set a direction, and Update moves
 * Progress between 0 and 1, driving a dissolve shader parameter and the brightness of child
 * lights. The collider follows each request at once, while the renderer stays on until a hide
 * finishes.
 */
using UnityEngine;

public class CombatBarrier : MonoBehaviour
{	
	public float	AnimationSpeed = 0.0f;
	private	float	Progress	= 0.0f;
	private float	Direction	= 0.0f;
	private Material mat		= null;
	private Collider col		= null;
	private	bool	hasStarted	= false;
	private BarrierLight[] childLights;

    private class BarrierLight
    {
        private Light dynamicLight;
        private float maxIntensity;

        public BarrierLight(Light light)
        {
            dynamicLight = light;
            maxIntensity = dynamicLight.intensity;
            SetIntensityPercent(0f);
        }

        public void SetIntensityPercent(float percent)
        {
            dynamicLight.intensity = percent * maxIntensity;
            // At zero the light's whole GameObject is deactivated, and it is reactivated once
            // percent rises above zero.
            dynamicLight.gameObject.SetActiveRecursively((percent > 0.0f) ? true : false);
        }
    }

	// Use this for initialization
	protected virtual void  Start ()
	{		
		// Start can also run from Update, ShowBarrier or HideBarrier if they come first; the flag
		// limits setup to one pass.
		if (hasStarted)
		{
			return;
		}
		
		Direction = 0;
		Progress = 0;
		
		col = collider;
		col.enabled = false;
		mat = null;
             
		if (renderer != null) 
		{
			mat = renderer.material;
			renderer.enabled = false;
		}
		
		hasStarted	= true;

        // Each light's current intensity is taken as its maximum before it is dimmed to 0.
        Component[] childOrbLights = GetComponentsInChildren(typeof(Light));
        if (childOrbLights != null && childOrbLights.Length > 0)
        {
            childLights = new BarrierLight[childOrbLights.Length];

            for (int i = 0; i < childOrbLights.Length; ++i)
            {
                childLights[i] = new BarrierLight(childOrbLights[i] as Light);
            }
        }
    }
    // Update is called once per frame
	protected void Update () 
	{
		if (BsSceneController.InstanceExists && BsSceneController.Instance.Paused)
		{
			return;
		}
		
		if (!hasStarted)
		{
			Start();
		}

		// Handle the animation fade when Direction is non zero
		if (Direction != 0)
		{			
			// e.g. an AnimationSpeed of 2 at 60 fps adds about 0.033 per frame and fully shows the
			// barrier in half a second; with the default speed of 0, Progress never moves.
			Progress = Mathf.Clamp01(Progress + Direction * AnimationSpeed * Time.deltaTime);
			
			if (Progress == 0.0f || Progress == 1.0f)
			{
				Direction = 0;
				
				// we are finishing hiding so turn off renderer
				if (Progress == 0.0f  &&  renderer != null) 
				{
					renderer.enabled = false;
				}
			}	
			
			// Update the transparent shader param
			if (mat != null)
			{
				// A value of 1 is fully dissolved and 0 is solid.
				mat.SetFloat("_DissipateAmount", 1.0f - Progress);	
			}
            UpdateChildLightIntesity(Progress);
        }
	}
	
	public void ShowBarrier()
	{
		if (!hasStarted)
		{
			Start();
		}
		
		Direction = 1;
		col.enabled = true;
				
		if (renderer != null)
		{
			renderer.enabled = true;
		}

        // Lights restart from 0 and then rise with Progress.
        UpdateChildLightIntesity(0.0f);
	}
	
	public void HideBarrier()
	{
		if (!hasStarted)
		{
			Start();
		}
		
		Direction = -1;	
		// Blocking stops at once even though the barrier keeps fading visibly.
		col.enabled = false;				
		
        UpdateChildLightIntesity(0.0f);
	}

    private void UpdateChildLightIntesity(float percent)
    {
        if (childLights != null)
        {
            for (int i = 0; i < childLights.Length; ++i)
            {
                childLights[i].SetIntensityPercent(percent);
            }
        }
    }
}
