/*
 * Reacts to colliders entering or leaving this trigger by playing or stopping listed animations
 * and by firing, starting or stopping listed particle emitters. It can be limited to objects that
 * carry a PlayerController. Enter and exit each keep their own counter that limits how many times
 * they run.
 */
using UnityEngine;

[System.Serializable]
public class AnimationTrigger
{
	public GameObject trigGameObject;
	public string trigAnimationName;
	/// <summary>
	/// True plays trigAnimationName on trigGameObject's Animation component, and false stops that
	/// animation.
	/// </summary>
	public bool trigPlayAnimation;
}


[System.Serializable]
public class ParticleTrigger
{
	public GameObject particleTrigger;
	/// <summary>
	/// oneShot takes precedence over turnOn: it gives a single Emit burst and leaves the emit flag
	/// untouched. Otherwise turnOn sets emit to true or false.
	/// </summary>
	public bool oneShot;
	public bool turnOn;
}

public class AnimTrigger : MonoBehaviour
{
	/// <summary>
	/// The execute limits work alike for enter and exit. Zero blocks the handler, and a positive
	/// value drops by one on each run, so 2 allows exactly two runs. A negative value is never
	/// decremented, so the handler runs without limit.
	/// </summary>
	public int onEnterExecuteLimit;
    public int onExitExecuteLimit;
    public AnimationTrigger[] enterAnims;
    public AnimationTrigger[] exitAnims;
    public ParticleTrigger[] enterParticles;
    public ParticleTrigger[] exitParticles;
	public bool onlyCollideWithPlayerController = true;
	
    void OnTriggerEnter(Collider other)
    {
		// The collider filter runs before the limit check, so colliders that are filtered out do
		// not use up any runs.
		if (onlyCollideWithPlayerController && other.gameObject.GetComponent<PlayerController>() == null)
		    return;

        if (onEnterExecuteLimit == 0)
            return;
        else if (onEnterExecuteLimit > 0)
            --onEnterExecuteLimit;

        for (int animCounter = 0; animCounter < enterAnims.Length; ++animCounter)
        {
            if (enterAnims[animCounter].trigPlayAnimation)
            {
                enterAnims[animCounter].trigGameObject.animation.Play(enterAnims[animCounter].trigAnimationName);
            }
            else
            {
                enterAnims[animCounter].trigGameObject.animation.Stop(enterAnims[animCounter].trigAnimationName);
            }
        }
        // Animations are handled before particles, and each array is processed in inspector order.
        for (int particleCounter = 0; particleCounter < enterParticles.Length; ++particleCounter)
        {
            if (enterParticles[particleCounter].oneShot)
            {
                enterParticles[particleCounter].particleTrigger.particleEmitter.Emit();
            }
            else if (enterParticles[particleCounter].turnOn)
            {
                enterParticles[particleCounter].particleTrigger.particleEmitter.emit = true;
            }
            else
            {
                enterParticles[particleCounter].particleTrigger.particleEmitter.emit = false;
            }
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter, but uses the exit arrays and onExitExecuteLimit.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
		if (onlyCollideWithPlayerController && other.gameObject.GetComponent<PlayerController>() == null)
		    return;

        if (onExitExecuteLimit == 0)
            return;
        else if (onExitExecuteLimit > 0)
            --onExitExecuteLimit;

        for (int animCounter = 0; animCounter < exitAnims.Length; ++animCounter)
        {
            if (exitAnims[animCounter].trigPlayAnimation)
            {
                exitAnims[animCounter].trigGameObject.animation.Play(exitAnims[animCounter].trigAnimationName);
            }
            else
            {
                exitAnims[animCounter].trigGameObject.animation.Stop(exitAnims[animCounter].trigAnimationName);
            }
        }
        for (int particleCounter = 0; particleCounter < exitParticles.Length; ++particleCounter)
        {
            if (exitParticles[particleCounter].oneShot)
            {
                exitParticles[particleCounter].particleTrigger.particleEmitter.Emit();
            }
            else if (exitParticles[particleCounter].turnOn)
            {
                exitParticles[particleCounter].particleTrigger.particleEmitter.emit = true;
            }
            else
            {
                exitParticles[particleCounter].particleTrigger.particleEmitter.emit = false;
            }
        }
    }
}
