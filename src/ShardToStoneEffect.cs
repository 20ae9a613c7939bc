/*
 * Plays a one-shot animation in four stages. A ring of shard sprites pops in one by one, then the
 * ring shrinks and spins to its center. A stone then grows, glows and bursts particles, and
 * finally expands while fading out. Start clones the shards, builds every tween setting and
 * deactivates the object; FireEffect reactivates it, resets the visuals and runs animateEffect,
 * which deactivates it again at the end. ResetValues is the shared reset, also called from
 * OnEnable and OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Animates a set of shards merging into a glowing stone
/// Begins disabled and is activated when FireEffect is called
/// </summary>
public class ShardToStoneEffect : SyberioExplicitSingletonComponent<ShardToStoneEffect>
{
    public GameObject shardsPivot;
    public PackedSprite shard;
    public PackedSprite stone;
    public PackedSprite stoneGlow;
    public AudioSource soundEffect;
    public ParticleSystem burstParticles;
    public ParticleSystem sparkleParticles;
    /// <summary>
    /// Start sets this to 3 before building the shards and tweens, so every size in this class
    /// follows that value.
    /// </summary>
    public int shardCount = 3;
    public float rotateAngles;
    public float rotateTime;

    public List<GameObject> shards = new List<GameObject>();
    public bool Showing { get; private set; }
    private TweenArgsParent shardScalePivot;
    private TweenArgsParent shardRotatePivot;
    private TweenArgsParent stoneScaleTween1;
    private TweenArgsParent stoneScaleTween2;
    private TweenArgsParent stoneFadeTween;
    private TweenArgsParent stoneGlowTween;
    private TweenArgsParent[] shardScaleTween;

    // Use this for initialization
    void Start()
    {
        shardCount = 3;
        if (shard != null)
        {
            shards.Add(shard.gameObject);
            shard.Hide(true);
            shard.transform.localPosition = new Vector3(0, .5f, 0);
            
            for (int i = 1; i < shardCount; i++)
            {
                // Angles step by a third of a turn: i = 1 gives theta = 2π/3, so (sin, cos) * 0.5
                // is about (0.433, -0.25); i = 2 gives about (-0.433, -0.25), with the original
                // shard at (0, 0.5).
                float theta = Mathf.PI * 2 * i / shardCount;
                GameObject s = Instantiate(shard.gameObject) as GameObject;
                s.transform.parent = shard.transform.parent;
                s.transform.localPosition = new Vector3(Mathf.Sin(theta), Mathf.Cos(theta));
                s.transform.localPosition *= .5f;
                shards.Add(s);
            }
        }
        stone.Hide(true);
        stoneGlow.Hide(true);
        burstParticles.Stop();
        sparkleParticles.Stop();

        shardScaleTween = new TweenArgsParent[shardCount];
        for (int i = 0; i < shardCount; i++)
        {
            shardScaleTween[i] = new TweenArgsParent()
            {
                name = "SHARD1_ANIM",
                scale = Vector3.one,
                time = .3f,
                ignoretimescale = true,
                easetype = TweenArgs.EaseType.easeOutBack
            };
        }

        shardScalePivot = new TweenArgsParent()
        {
            name = "SHARD_SCALE",
            scale = Vector3.zero,
            time = .5f,
            ignoretimescale = true,
            easetype = TweenArgs.EaseType.linear
        };

        shardRotatePivot = new TweenArgsParent()
        {
            name = "SHARD_ROTATE",
            z = -.4f,
            time = .5f,
            ignoretimescale = true,
            easetype = TweenArgs.EaseType.linear
        };

        stoneScaleTween1 = new TweenArgsParent()
        {
            name = "STONE_SCALE",
            scale = Vector3.one,
            time = .3f,
            ignoretimescale = true,
            includechildren = true,
            easetype = TweenArgs.EaseType.easeOutBack
        };
        stoneScaleTween2 = new TweenArgsParent()
        {
            name = "STONE_SCALE2",
            scale = Vector3.one * 2.5f,
            time = .3f,
            ignoretimescale = true,
            easetype = TweenArgs.EaseType.easeOutBack
        };
        stoneFadeTween = new TweenArgsParent()
        {
            name = "STONE_FADE",
            alpha = 0,
            time = .3f,
            ignoretimescale = true,
            easetype = TweenArgs.EaseType.easeOutQuad
        };
        stoneGlowTween = new TweenArgsParent()
        {
            name = "STONE_GLOW",
            alpha = 1,
            time = .3f,
            ignoretimescale = true,
            easetype = TweenArgs.EaseType.easeOutQuad
        };

        // Turn off shard animation if the object was turned on in edits
        gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Activation must come first, since Unity cannot start a coroutine on an inactive object; it
    /// also fires OnEnable, so the values are reset twice before the sequence starts.
    /// </summary>
    public void FireEffect()
    {
        gameObject.SetActiveRecursively(true);
        ResetValues();
        StartCoroutine(animateEffect());
    }

    /// <summary>
    /// Waits use real seconds and the tweens ignore time scale, so this runs while Time.timeScale
    /// is zero. With three shards it lasts about 2.24 s plus three frames: 3 × 0.08 s, then 0.1 +
    /// 0.4 + 0.2 + 0.8 + 0.5 s.
    /// </summary>
    IEnumerator animateEffect()
    {
        Showing = true;
        if (soundEffect != null)
        {
            soundEffect.Play();
        }

        // Scale shards out once lined up
        for (int i = 0; i < shardCount; i++)
        {
            // Shards are indexed up to shardCount, so the list must hold at least that many
            // entries; Start fills it only when shard is set.
            GameObject s = shards[i];
            iTween.ScaleTo(s, shardScaleTween[i]);
            yield return null;
            // The shard is shown one frame after its scale tween starts from the zero scale set by
            // ResetValues.
            s.GetComponent<PackedSprite>().Hide(false);

            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.08f));
        }

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.1f));

        // Scale shards pivot, while rotating
        stone.Hide(false);
        // Pivot scale goes to zero over 0.5 s while it rotates, with the stone already visible.
        iTween.ScaleTo(shardsPivot, shardScalePivot);
        iTween.RotateBy(shardsPivot, shardRotatePivot);

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.4f));

        // Scale out stone and play glow and particles
        iTween.ScaleTo(stone.gameObject, stoneScaleTween1);
        // The glow becomes visible at the alpha 0 set by ResetValues, so it only appears once the
        // fade below runs.
        stoneGlow.Hide(false);
        burstParticles.Play();
        sparkleParticles.Play();

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.2f));

        // Fade in stone glow
        iTween.FadeTo(stoneGlow.gameObject, stoneGlowTween);

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.8f));

        // Fade out the stone itself while scaling it out and stopping sparkles
        iTween.ScaleTo(stone.gameObject, stoneScaleTween2);
        iTween.FadeTo(stone.gameObject, stoneFadeTween);
        sparkleParticles.Stop();

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(.5f));

        // Turn off persistent tweens and disable object
        iTween.Stop(shardsPivot, false);

        // Resetting before deactivation leaves the stone, shards and pivot at their start values;
        // OnDisable then resets them once more.
        ResetValues();
        Showing = false;
        gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Returns every visual to its pre-animation state. Null checks let it run from OnEnable or
    /// OnDisable even with references unset.
    /// </summary>
    private void ResetValues()
    {
        for (int i = 0; i < shards.Count; i++)
        {
            GameObject s = shards[i];
            if (s != null)
            {
                s.GetComponent<PackedSprite>().Hide(true);
                s.transform.localScale = Vector3.zero;
            }
        }
        if (burstParticles != null)
        {
            burstParticles.Stop();
        }
        if (sparkleParticles != null)
        {
            sparkleParticles.Stop();
        }
        if (shardsPivot != null)
        {
            shardsPivot.transform.rotation = Quaternion.identity;
            shardsPivot.transform.localScale = Vector3.one;
        }
        if (stone != null)
        {
            // Colors are also written to the material's _Color, so the renderer shows the reset
            // alpha before any fade runs.
            stone.Color = new Color(1, 1, 1, 1);
            stone.renderer.material.SetColor("_Color", stone.Color);
            stone.transform.localScale = Vector3.zero;
        }
        if (stoneGlow != null)
        {
            stoneGlow.Color = new Color(1, 1, 1, 0);
            stoneGlow.renderer.material.SetColor("_Color", stoneGlow.Color);
        }
    }

    // Reset values when the effect is toggled
    private void OnEnable()
    {
        ResetValues();
    }
    private void OnDisable()
    {
        ResetValues();
    }
}
