/*
 * Plays the attached AudioSource each time the inherited trigger activation callback runs, looking
 * the source up once in Start.
 */
using UnityEngine;

[AddComponentMenu("Syberio/Triggers/Audio Trigger Behaviour")]
[RequireComponent(typeof(AudioSource))]
public class BsAudioTrigger : BsTriggerBehavior
{
    private AudioSource source;

    public virtual void Start()
    {
        source = GetComponent<AudioSource>();
    }

    /// <summary>
    /// When this is activated, play a sound.
    /// </summary>
    public override void OnTriggerActivated()
    {
        // Skips playback if activation arrives before Start has stored the source.
        if (source != null)
        {
            source.Play();
        }
    }
}
