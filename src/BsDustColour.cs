/*
 * Recolours particle effects to the scene's dust colour as they emit. Every emit and start-emit
 * hook recolours the effect's particle animators, keeping the alpha of each colour key.
 */
using UnityEngine;

public class BsDustColour : EffectResponder 
{
    private void Colour(EffectSet Effect)
    {
		if (!BsSceneController.InstanceExists)
        {
            // Quit.
            return;
        }

        Color colour = BsSceneController.Instance.SceneDustColour;

        // Effect types other than EffectSetParticles pass through unchanged.
        EffectSetParticles particles = Effect as EffectSetParticles;
        if (particles != null)
        {
            int x, y;
            for (x = 0; x < particles.Emitters.Length; x++)
            {
                ParticleEmitter emitter = particles.Emitters[x];
                if (emitter != null)
                {
                    ParticleAnimator animator = emitter.GetComponent<ParticleAnimator>();
                    // Animators that do not animate colour are left alone.
                    if (animator != null && animator.doesAnimateColor == true)
                    {
                        Color[] colors = animator.colorAnimation;
                        for (y = 0; y < colors.Length; y++)
                        {
                            //change color
                            Color rgb = colors[y];
                            float a = rgb.a;
                            // e.g. a key of (0.5, 0.5, 0.5, 0.3) with a dust colour of (0.8, 0.7,
                            // 0.6) becomes (0.8, 0.7, 0.6, 0.3).
                            rgb = colour;
                            rgb.a = a;
                            colors[y] = rgb;
                        }
                        // Written back through the property so the animator picks up the edited
                        // keys.
                        animator.colorAnimation = colors;
                    }
                }
            }
        }
    }

    public override void OnEmit(EffectSet Effect, Transform Parent)
    {
        Colour(Effect);
    }

    public override void OnStartEmit(EffectSet Effect, Transform Parent)
    {
        Colour(Effect);
    }

    public override void OnEmit(EffectSet Effect, Vector3 Location)
    {
        Colour(Effect);
    }

    public override void OnStartEmit(EffectSet Effect, Vector3 Location)
    {
        Colour(Effect);
    }

    public override void OnStopEmit(EffectSet Effect)
    {
    }
}
