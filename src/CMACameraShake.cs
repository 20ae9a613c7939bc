/*
 * Shakes the current scene camera once when the move starts, passing the four values stored by the
 * constructor to the CombatCamera on that camera.
 */
using UnityEngine;


public class CMACameraShake : CombatMoveAction
{

    protected float duration;
    protected float frequency;
    protected Vector2 force;
    protected float falloff;

    public CMACameraShake( float shakeDuration, float shakeFrequency, Vector2 shakeForce, float shakeFalloff )
	{
      duration = shakeDuration;
      frequency = shakeFrequency;
      force = shakeForce;
      falloff = shakeFalloff;
	}

    public override float Start( ActorController ctrl )
    {
        Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;

        // Without a current camera or a CombatCamera component the shake is skipped silently and
        // the move still starts.
        if (mainCam != null)
        {
            CombatCamera combatCam = mainCam.GetComponent< CombatCamera>();
            if (combatCam != null)
                combatCam.Shake(duration, frequency, force, falloff, true);
        }
        return base.Start( ctrl );
    }
   
}
