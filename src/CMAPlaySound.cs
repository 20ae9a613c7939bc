/*
 * Plays a named sound at the actor's position when a move action starts. If asked, it keeps the
 * sound looping until the whole move ends and then fades it out over half a second. The audio
 * source from the play call is kept from Start to OnMoveEnded, and it is cleared when playback is
 * skipped during cutscenes.
 */
using UnityEngine;

public class CMAPlaySound : CombatMoveAction {
	protected string sound;
	protected SyberioAudioSource source;
	protected bool stopSoundAfterMove;
	protected bool dontPlayInCutscenes;
	
	public CMAPlaySound(string soundName, bool stopSoundAfterMove = false, bool dontPlayInCutscenes = true) {  
		this.sound = soundName;     
		this.stopSoundAfterMove = stopSoundAfterMove;
		this.dontPlayInCutscenes = dontPlayInCutscenes;
	}

	public override float Start (ActorController ctrl) {
		
		if (dontPlayInCutscenes && BsSceneController.InstanceExists && BsSceneController.Instance.CurrentController is BsCutsceneController) {
			source = null;
			return base.Start(ctrl);
		}
		
		// Looping is set only for sounds meant to stop with the move, and OnMoveEnded later turns
		// it off before fading.
		if (SoundBank.Play(sound, ctrl.transform.position, out source) && stopSoundAfterMove && source != null && source.AudioSource != null) {
			source.AudioSource.loop = true;
		}

		return base.Start (ctrl);
	}
	
	public override bool Update(ActorController ctrl, float t) {
		return base.Update(ctrl, t);
	}
	
	public override void OnMoveEnded (ActorController ctrl, bool naturalEnd) {
		// Runs when the whole move ends, not when this action ends, and acts only on a source that
		// is still playing.
		if (stopSoundAfterMove && source != null && source.AudioSource != null && source.AudioSource.isPlaying) {
			source.AudioSource.loop = false;
			source.FadeOutAndStop(0.5f);
		}
		
		base.OnMoveEnded(ctrl, naturalEnd);
	}
}
