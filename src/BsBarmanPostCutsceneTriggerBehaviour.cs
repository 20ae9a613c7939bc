/*
 * When the trigger fires, finds the entry for actor among the cutscene's actors. It shows that
 * actor playing the end of its cutscene clip, loading the clip from Resources first when it was
 * not kept loaded.
 */
using UnityEngine;

public class BsBarmanPostCutsceneTriggerBehaviour : BsTriggerBehavior 
{
	public BsCutsceneController cutscene;
	public GameObject actor;

    public override void OnTriggerActivated()
    {
		if( cutscene == null || actor == null ) return;

		foreach( BsSceneStateController.StateControllerActor a in cutscene.actors )
		{
			if( a.actor == actor )
			{
				ActivateBarman( a );
				// Only the first matching entry is used.
				break;
			}
		}
    }

	private void ActivateBarman( BsSceneStateController.StateControllerActor actorObject )
	{
		// If it's already been activated, we don't want to re-activate it constantly.
		if( actorObject.actor == null ) return;

		Animation anim = actorObject.actor.animation;
		if( anim == null ) return;

		// If this clip was not pre-loaded at the start, load it from resources now.
		if( actorObject.clipUnloaded )
		{
			AnimationClip newClip = Resources.Load( actorObject.resourcePath, typeof( AnimationClip ) ) as AnimationClip;
			// If loading fails, the error is logged and the method returns, so the actor is
			// neither activated nor played.
			if( newClip != null )
			{
				actorObject.clip = newClip;
				Debug.Log( "Loading unloaded resource clip: " + actorObject.resourcePath );
				anim.AddClip( newClip, newClip.name );
			}
			else
			{
				Debug.LogError( "ERROR: [BARMAN TRIGGER] Unloaded cutscene animation could not be loaded from resources: " + actorObject.resourcePath );
				return;
			}
		}

		actorObject.actor.SetActiveRecursively( true );
		anim.Play( actorObject.clip.name );
		anim[actorObject.clip.name].weight = 1.0f;
		anim[actorObject.clip.name].enabled = true;
		// A normalizedTime of 0.9 starts playback 90% of the way through the clip, so only its
		// last tenth plays.
		anim[actorObject.clip.name].normalizedTime = 0.9f;
	}
}
