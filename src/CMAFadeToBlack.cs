/*
 * Starts a fade to black on the game's fader when the move starts. A missing fader only logs an
 * error, and the duration is still returned.
 */
using UnityEngine;


public class CMAFadeToBlack : CombatMoveAction
{
    private float duration;

	public CMAFadeToBlack( float duration )
    {
        this.duration = duration;
	}
   
    public override float Start( ActorController ctrl )
    {   
        
        base.Start( ctrl );

        BsFadeInOut faderScript = BsGame.Instance.FadeScript;
        if( faderScript == null )
            Debug.LogError( "No BsFadeInOut script is attached to the camera" );
        else
            faderScript.FadeToBlack( duration, false );
        return duration;
    }
}
