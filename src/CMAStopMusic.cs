/*
 * Stops the current scene controller's background music when the move starts and, if asked, plays
 * it again when the move ends.
 */
using UnityEngine;

// CMAStopMusic: Stops the background music, optionally playing it again when the move ends

public class CMAStopMusic : CombatMoveAction
{
    private bool resetAfter;

    public CMAStopMusic( bool resetAtMoveEnd)
    {
        resetAfter = resetAtMoveEnd;
    }

    public override float Start( ActorController ctrl )
    {

        // Nothing happens unless the music bank, the scene controller and its current controller
        // all exist.
        if (SyberioExplicitSingletonComponent<MusicBank>.InstanceExists & SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController != null)
        {
            SyberioExplicitSingletonComponent<MusicBank>.Instance.Stop( SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.BackgroundMusic );
        }

        
        return base.Start( ctrl );
	}

    public override void OnMoveEnded( ActorController ctrl, bool naturalEnd )
    {
        base.OnMoveEnded( ctrl, naturalEnd );
        // Restarts the track named by the current controller at the moment the move ends. If the
        // controller changed during the move, this may differ from the track that was stopped.
        if (resetAfter && SyberioExplicitSingletonComponent<MusicBank>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController != null)
        {
            SyberioExplicitSingletonComponent<MusicBank>.Instance.Play( SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController.BackgroundMusic );
        }
    }


}
