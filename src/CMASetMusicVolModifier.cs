/*
 * Sets the audio manager's music and effect damp multipliers when the move starts. If asked, both
 * are put back to 1 when the move ends.
 */
using UnityEngine;

// CMASetMusicVolModifier: Change music volume modifier to damp the music 

public class CMASetMusicVolModifier : CombatMoveAction
{
    private bool resetAfter;
    private float musicVolumeDamp;
    private float effectVolumeDamp;

	/// <summary>
	/// Note the argument order: the effect damp comes first, then the music damp.
	/// </summary>
	public CMASetMusicVolModifier(float effectVolDamp, float musicVolDamp, bool resetAtMoveEnd)
	{
        resetAfter = resetAtMoveEnd;
        musicVolumeDamp = musicVolDamp;
        effectVolumeDamp = effectVolDamp;

	}

    public override float Start( ActorController ctrl )
    {

        // If no audio manager exists, nothing is changed and the move still starts.
        if (SyberioExplicitSingletonComponent<SyberioAudioManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<SyberioAudioManager>.Instance.MusicDampMultiplier = musicVolumeDamp;
            SyberioExplicitSingletonComponent<SyberioAudioManager>.Instance.EffectDampMultiplier = effectVolumeDamp;
        }
        return base.Start( ctrl );
	}

    public override void OnMoveEnded( ActorController ctrl, bool naturalEnd )
    {
        base.OnMoveEnded( ctrl, naturalEnd );
        // Both the music and the effect multipliers are reset.
        if (resetAfter && SyberioExplicitSingletonComponent<SyberioAudioManager>.InstanceExists)
        {
            // The values in place before Start are not remembered, so the reset is always to 1,
            // not to whatever was set before.
            SyberioExplicitSingletonComponent<SyberioAudioManager>.Instance.MusicDampMultiplier = 1.0f;
            SyberioExplicitSingletonComponent<SyberioAudioManager>.Instance.EffectDampMultiplier = 1.0f;
        }
    }


}
