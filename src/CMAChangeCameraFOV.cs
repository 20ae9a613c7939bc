/*
 * Animates the current camera's field of view over the move, moving between the value it had at
 * Start and a target value.
 */
using UnityEngine;

// CMAChangeCameraFOV - Changes the camera fov 
public class CMAChangeCameraFOV : CombatMoveAction
{
	
    protected float duration;
    protected float newFov;
    protected float oldFov;
    protected Camera cameraToChange;
    protected float elapsedTime;
    
	public CMAChangeCameraFOV( float duration, float newFov)
	{
        this.duration = duration;
        this.newFov = newFov;

	}

    public override float Start( ActorController ctrl )
    {

        Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
               
        if (mainCam != null)
        {
            cameraToChange = mainCam;
            oldFov = cameraToChange.fov;
        }
        
        base.Start( ctrl );
        // Returns the configured duration, not the base result, as this action's length.
        return duration;
    }
   
    public override bool Update(ActorController ctrl, float t)
    {
        bool finished = t >= 1.0f;

        // The blend weight is t shaped by BellCurveInterpolate, and Lerp goes from oldFov at
        // weight 0 to newFov at weight 1. If there was no camera at Start, nothing is changed.
        float inter = t.BellCurveInterpolate();
        if (cameraToChange != null)
            cameraToChange.fov = Mathf.Lerp(oldFov, newFov, inter);

        return finished;
    }
}
