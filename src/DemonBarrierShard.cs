/*
 * Drives one barrier shard: its spin while floating outside, its colour blends, and its flight
 * back into its slot. SetColour starts a one-second blend from the current colour, and the Pulse
 * mode instead loops a blend that keeps brightening and dimming. MoveOutside parks the shard under
 * another transform and starts the spin. AnimateToCenter returns it to the parent and pose
 * recorded in Awake, and fires sparks when it lands.
 */
using System;
using UnityEngine;


public class DemonBarrierShard : MonoBehaviour
{
    public bool Pulse;
    public float RotationVectorChangeSpeed = 45.0f;
    public float RotationSpeed = 0.5235988f;
    Vector3 RotVector;
    bool Spinning;

    Vector3 StartPos;
    Quaternion StartRot;
    Transform StartParent;
    ParticleEmitter Sparks;
    Vector3? SparkLocation;

    Color prevColour;
    Color targetColour;
    Color currentColour;
    Color prevSpec;
    Color targetSpec;
    Color currentSpec;
    /// <summary>
    /// -1 means no blend is running, and AnimatingColour reports on that value. SetColour sets it
    /// to 0.
    /// </summary>
    float colourChangeProgress;

    Renderer[] ChildRenderers;
    public Color CurrentColour
    {
        get { return currentColour; }
        set { currentColour = value; UpdateColour(); }
    }
    public Color CurrentSpec
    {
        get { return currentSpec; }
        set { currentSpec = value; UpdateColour(); }
    }
    public bool AnimatingColour
    {
        get { return colourChangeProgress != -1.0f; }
    }

	// Use this for initialization
	void Awake()
    {
        RotVector = UnityEngine.Random.onUnitSphere;
        StartParent = transform.parent;
        StartPos = transform.localPosition;
        StartRot = transform.localRotation;

        ChildRenderers = GetComponentsInChildren<Renderer>();
        colourChangeProgress = -1.0f;
    }
	
	// Update is called once per frame
	void Update()
    {
	    if (Spinning)
        {
            // The spin axis turns around world up at RotationVectorChangeSpeed degrees per second.
            // The two rotations vary in strength and direction with slow sine and cosine waves of
            // time.
            RotVector = (Quaternion.AngleAxis(Time.deltaTime * RotationVectorChangeSpeed, Vector3.up) * RotVector);
            transform.RotateAroundLocal((RotVector), RotationSpeed * Mathf.Sin(Time.time * 0.1f) * Time.deltaTime);
            transform.RotateAroundLocal(Vector3.Cross(Vector3.up, RotVector), RotationSpeed * Mathf.Cos(Time.time * 0.15f) * Time.deltaTime);
        }
        if (colourChangeProgress >= 0.0f || Pulse)
        {
            if (Pulse)
            {
                colourChangeProgress = (colourChangeProgress + Time.deltaTime) % (2.0f);    
            }
            else
            {
                colourChangeProgress = Mathf.Clamp(colourChangeProgress + Time.deltaTime, 0.0f, 1.0f);
            }
            Color source = (Pulse) ? targetColour : prevColour;
            Color target = targetColour;
            if (Pulse)
            {
               target.a *= 0.6f;    
            }
            float colorlerp = colourChangeProgress;
            if (colorlerp > 1)
            {
                colorlerp = 2 - colorlerp;
            }
            currentColour = Color.Lerp(source, target, colorlerp);
            currentSpec = Color.Lerp(prevSpec, targetSpec, colorlerp);
            UpdateColour();
            if (colourChangeProgress == 1.0f && !Pulse)
            {
                    colourChangeProgress = -1.0f;
            }
        }
}

    public void AnimateToCenter(float zOffset, float TimeDelay, ParticleEmitter SparksEmitter, Vector3? SparksEmitLocation)
    {
        // Restores the parent recorded in Awake. Three tweens follow: a move to the start position
        // plus zOffset on z over 0.75 s after TimeDelay+0.25, a rotation back to the start
        // rotation over 0.6 s after TimeDelay, and a 0.25 s slide into the start position at
        // TimeDelay+1.25 that fires the sparks when done.
        transform.parent = StartParent;
        Spinning = false;
        Vector3 offsetPos = StartPos;
        offsetPos.z += zOffset;

        Sparks = SparksEmitter;
        SparkLocation = SparksEmitLocation;
        float Duration = 0.75f;
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, offsetPos, EZAnimation.easeOutSine, Duration, TimeDelay + 0.25f, null, null);
        AnimateRotation.Do(gameObject, EZAnimation.ANIM_MODE.To, StartRot.eulerAngles, EZAnimation.easeOutSine, 0.6f, TimeDelay, null, null);
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, offsetPos, StartPos, EZAnimation.easeOutSine, 0.25f, TimeDelay + 1.25f, EmitParticles, null);
    }

    public void MoveOutside(Transform newParent, Vector3 newPos, bool Instant)
    {
        // Only this object's own renderer is enabled here, while Hide disables every child
        // renderer.
        renderer.enabled = true;
        transform.parent = newParent;
        if (!Instant)
        {
            AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, newPos, EZAnimation.linear, 1.0f, 0, null, null);
        }
        else
        {
            transform.localPosition = newPos;
        }
        Spinning = true;
    }

    public void SetMaterial(Material mat, bool Pulse = false)
    {
        foreach (Renderer r in ChildRenderers)
        {
            r.material = mat;
        }

        // The current colour is reapplied because the new materials don't carry it.
        UpdateColour();

        this.Pulse = Pulse;
        // Pulse mode sets the start and target of the blend to the current colour, so the pulse
        // dims and restores that colour.
        if (this.Pulse)
        {
            prevColour = currentColour;
            targetColour = currentColour;
            prevSpec = currentSpec;
            targetSpec = currentSpec;
        }
    }

    public void Hide()
    {
        foreach (Renderer r in ChildRenderers)
        {
            r.enabled = false;
        }
    }

    public void SetColour(Color TargetColour, Color TargetSpec)
    {
        // The blend starts from the colour currently shown, so a change made halfway through a
        // blend continues from there without a jump.
        prevColour = currentColour;
        prevSpec = currentSpec;
        targetColour = TargetColour;
        targetSpec = TargetSpec;
        colourChangeProgress = 0.0f;
    }

    void UpdateColour()
    {
        foreach (Renderer r in ChildRenderers)
        {
            r.material.color = currentColour;
            r.material.SetColor("_RimColour", currentSpec);
        }
    }

    void EmitParticles(EZAnimation anim)
    {
        // Shards with no spark location emit nothing. The shared emitter is moved to the location
        // before each burst.
        if (SparkLocation != null)
        {
            Sparks.transform.position = SparkLocation.Value;
            Sparks.Emit();
        }
    }
}
