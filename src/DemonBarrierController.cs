/*
 * Runs one demon barrier: shards are placed into a symbol, the player traces that symbol, and on
 * success the barrier explodes and dissipates. Placed shards live in the bit mask
 * serializableBarrierSettings.PlacedShards, with one bit per shard index. Awake seeds the mask,
 * Start builds the shard objects for the chosen symbol variant, and Interact merges the player's
 * collected shards into the mask and flies them into place. Once every shard is covered, Interact
 * takes the camera and starts the trace after a delay. OnTrace either retries after a fail-colour
 * flash or calls Dissipate, which hands off to Update's explode phase and then its dissipate
 * phase; that ends by hiding the barrier and firing EndTrigger. Update also recolours every shard
 * each frame from the placed mask and the collected mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemonBarrierController : InteractiveObject
{
	public enum BarrierStates
    {
        Active,
        Disabled,
    }
	
    public enum ShardState
    {
        Placed,
        Missing,
    }

    [System.Serializable]
    public class SerializableBarrierSettings
    {
        public bool isActive;
        public int PlacedShards;
    }


    [SerializeField]
    public SerializableBarrierSettings serializableBarrierSettings;

    public bool debug;
    public float AnimSpeed = 0.1f;
    public float DissipateSpeed = 0.6f;
    public float ExplodeSpeed = 1.0f;
    public GestureShape SymbolToTrace = GestureShape.DemonBarrier1;
    public GameObject Barrier;
    public Transform CameraPos;
    const float InteractionPositionOffsetFactor = -4.0f;
    public GameObject[] BarrierTypeObjects;
    public GameObject GlowSymbol
    {
        get
        {
            if (Phase2Glow != null)
                return Phase2Glow.gameObject;
            else
                return null;
        }
    }
    public List<GameObject> FadeObjects;
    public int GlowSteps = 16;
    public DemonBarrierGlyph[] Glyphs;
    public Transform[] FloatPositions;
    public GameObject ParticleSystem;
    public Collider HitArea;
    public Collider Blocker;
    public ParticleEmitter SparksEmitter;
    public int BarrierIdentifier;

    public float ShowBarrierTime = 3.0f;
    public string MissingShardVoice = "barariermissingpiece";
    public string WrongShardVoice = "barrierwrongshardpiece";
    public float InteractVoiceTimeout = 5.0f;

    public string AssembleSound = "demonbarrierassembling";
    public string DissipateSound = "demonbarrierdissipating";
    public string TraceFailSound = "demonbarriertracefailed";
    public string BarrierTutorialImage = string.Empty;

    public ShardState[] StartingShardStates;
    /// <summary>
    /// Set in Awake from StartingShardStates.Length, and used as the length of every per-shard
    /// array.
    /// </summary>
    int numShards;

    public BsTrigger EndTrigger;

    public BsTrigger InteractTrigger;
    public bool StopOnInteractTrigger;

    public Color UncollectedShard;
    public Color CollectedShard;
    public Color InPlaceShard;
    public Color TraceColour;
    public Color FailColour;

    public Color UncollectedSpec;
    public Color CollectedSpec;
    public Color InPlaceSpec;
    public Color TraceSpec;
    public Color FailSpec;

    /// <summary>
    /// The colour placed shards are driven towards by Update. Start sets it to InPlaceShard,
    /// WaitForAssemble and WaitForRedFlash set it to the trace colour, OnTrace sets it to the fail
    /// colour on a failed trace, and Dissipate sets it to white.
    /// </summary>
    Color CorrectInPlaceColour;
    Color CorrectInPlaceSpec;

    public Material MissingShardMaterial;
    protected float lastInteractVoiceTime;
    public AudioSource AmbientSound;

    GameObject Phase1Objects;
    Renderer Phase2Glow;
    int GlyphsAnimmed;
    /// <summary>
    /// DissipateProgress and ExplodeProgress are the two phase timers that Update advances. A
    /// direction of zero means that phase is idle.
    /// </summary>
    float DissipateProgress;
    float ExplodeProgress;
    float DissipateDirection;
    float ExplodeDirection;
    /// <summary>
    /// Counts down after a partial-progress Interact and releases the camera when it reaches zero.
    /// </summary>
    float ReleaseCameraTimer;

    DemonBarrierShard[] BarrierShards;
    ParticleEmitter[] Emitters;
    /// <summary>
    /// One copy for each shard not placed at build time, left in the shard's slot with the missing
    /// material while the real shard is hidden. A slot stays null for shards that were already
    /// placed.
    /// </summary>
    DemonBarrierShard[] ShardCopies;
    /// <summary>
    /// Entry i is the spark point for shard i+1. Shard 0 has no entry.
    /// </summary>
    Vector3?[] SparkLocations;
    bool ShowingHUD;

    [SerializeField]
    public BarrierStates BarrierState;


    /// <summary>
    /// Returns early without setting numShards if StartingShardStates is empty, which leaves
    /// numShards at zero, so the per-shard loops elsewhere do nothing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (StartingShardStates == null ||
            StartingShardStates.Length == 0)
        {
            Debug.LogError("Demon Barrier missing StartingShardStates", this);
            return;
        }

        numShards = StartingShardStates.Length;

        // A zero mask is treated as having no saved placement, so it is seeded from the starting
        // states. For example, [Placed, Missing, Placed] sets bits 0 and 2. A saved non-zero mask
        // is kept as it is.
        if (serializableBarrierSettings.PlacedShards == 0)
        {
            for (int i = 0; i < numShards; ++i)
            {
                if (StartingShardStates[i] == ShardState.Placed)
                {
                    SyberioBitSet.Set(ref serializableBarrierSettings.PlacedShards, i);
                }
            }
        }
    }

	// Use this for initialization
	protected override void Start () 
	{
        base.Start();
        // The in-place colours are copied after the components are built. Update reads them every
        // frame from then on.
        ActivateBarrierComponents();
        CorrectInPlaceColour = InPlaceShard;
        CorrectInPlaceSpec = InPlaceSpec;
    }

    void ActivateBarrierComponents()
    {
        Debug.Log("Activating barrier components", this);
        // The variant index is counted from DemonBarrier1. Variant i enables
        // BarrierTypeObjects[i], and child names use i+1 as two digits, so index 2 looks for
        // GlowBack03 and DSym03 names.
        int TargetSymbol = (int)SymbolToTrace - (int)GestureShape.DemonBarrier1;
        // Walks a fixed eight entries, so BarrierTypeObjects must hold at least eight objects.
        // Every variant except the target is deactivated.
        for (int i = 0; i < 8; ++i)
        {
            bool active = (i == TargetSymbol);
            BarrierTypeObjects[i].SetActiveRecursively(active);
            if (active)
            {
                Phase1Objects = BarrierTypeObjects[i];
                // The glow is looked for under the active variant first, then anywhere under the
                // barrier.
                Transform GlowT = BSUtil.FindChildTransform(Phase1Objects,  "GlowBack" + (i + 1).ToString("00"));
                if (GlowT == null)
                {
                    GlowT = BSUtil.FindChildTransform(this.gameObject, "GlowBack" + (i + 1).ToString("00"));
                }
                if (GlowT != null)
                {
                    Phase2Glow = GlowT.renderer;
                }
                if (Phase2Glow != null)
                {
                    // The glow is reparented to the barrier so it stays usable after Phase1Objects
                    // is deactivated at the end of the explode phase, when the dissipate phase
                    // still fades it.
                    Phase2Glow.transform.parent = transform;
                    Phase2Glow.gameObject.SetActiveRecursively(false);
                }
            }
        }

        // Reactivate runs this method again, so copies from an earlier build are destroyed before
        // new ones are made.
        if (ShardCopies != null)
        {
            foreach (DemonBarrierShard copy in ShardCopies)
            {
                if (copy != null)
                {
                    Destroy(copy.gameObject);
                }
            }
        }
        BarrierShards = new DemonBarrierShard[numShards];
        ShardCopies = new DemonBarrierShard[numShards];
        GameObject ActivePhase1Object = BarrierTypeObjects[TargetSymbol];
        for (int i = 0; i < numShards; ++i)
        {
            // Shard i of variant 0 is named DSym01Frag01 for i=0 and DSym01Frag02 for i=1, and so
            // on. A missing child leaves that slot null, and later loops skip null slots.
            string ShardName = "DSym" + (TargetSymbol + 1).ToString("00") + "Frag" + (i + 1).ToString("00");
            Transform ShardTransform = BSUtil.FindChildTransform(ActivePhase1Object, ShardName);
            if (ShardTransform != null)
            {
                // The shard script is added here, not in the prefab; a second Reactivate call
                // reuses the component already there.
                BarrierShards[i] = ShardTransform.gameObject.GetComponent<DemonBarrierShard>();
                if (BarrierShards[i] == null)
                {
                    BarrierShards[i] = ShardTransform.gameObject.AddComponent<DemonBarrierShard>();
                }
            }
            else
            {
                Debug.LogError("Barrier Shards not set up correctly: " + ShardName);
            }
        }

        for (int i = 0; i < numShards; ++i)
        {
            if (BarrierShards[i] != null)
            {
                // For each unplaced shard, a copy pulses in the slot with the missing material and
                // the uncollected colour. The real shard is pre-coloured as collected and hidden
                // until Interact flies it in.
                if (!SyberioBitSet.IsSet(serializableBarrierSettings.PlacedShards, i))
                {
                    ShardCopies[i] = UnityEngine.Object.Instantiate(BarrierShards[i]) as DemonBarrierShard;
                    ShardCopies[i].transform.parent = BarrierShards[i].transform.parent;
                    ShardCopies[i].transform.localPosition = BarrierShards[i].transform.localPosition;
                    ShardCopies[i].transform.localRotation = BarrierShards[i].transform.localRotation;
                    ShardCopies[i].transform.localScale = BarrierShards[i].transform.localScale;
                    ShardCopies[i].CurrentColour = UncollectedShard;
                    ShardCopies[i].CurrentSpec = UncollectedSpec;
                    ShardCopies[i].SetMaterial(MissingShardMaterial, true);

                    BarrierShards[i].CurrentColour = CollectedShard;
                    BarrierShards[i].CurrentSpec = CollectedSpec;
                    BarrierShards[i].gameObject.SetActiveRecursively(false);
                }
            }
        }

        // For numShards shards this holds numShards-1 spark points, taken from SparkNull02
        // upwards. A missing child leaves its entry null, and that shard then emits no sparks.
        SparkLocations = new Vector3?[numShards - 1];
        for (int i = 0; i < numShards - 1; ++i)
        {
            string SparkObjectName = "DSym" + (TargetSymbol + 1).ToString("00") + "SparkNull" + (i + 2).ToString("00");
            Transform SparkObject = BSUtil.FindChildTransform(ActivePhase1Object, SparkObjectName);
            if (SparkObject != null)
            {
                SparkLocations[i] = SparkObject.position;
            }
        }

        // Resets the materials to an undissolved, fully opaque state so a Reactivate after a
        // dissipate shows the barrier again.
        Barrier.renderer.material.SetFloat("_DissipateAmount", 0.0f);
        Barrier.renderer.material.SetFloat("_AnimOffset", 0.0f);
        foreach(GameObject g in FadeObjects)
        {
            g.renderer.material.SetFloat("_Alpha", 1.0f);
        }

        if (null != ParticleSystem)
        {
            // The particle system is enabled only long enough to collect its emitters, because
            // GetComponentsInChildren skips inactive objects by default. It is switched back on
            // when the explosion ends.
            ParticleSystem.SetActiveRecursively(true);
            Emitters = ParticleSystem.GetComponentsInChildren<ParticleEmitter>();
            ParticleSystem.SetActiveRecursively(false);
        }
    }
	
	// Update is called once per frame
	protected override void Update () 
    {
        base.Update();
        // Explode phase, started by Dissipate. ExplodeProgress rises from 0 to 1.75 at
        // ExplodeSpeed per second (1.75 s at the default of 1.0). Ambient volume drops by 1 per
        // second until it stops.
        if (ExplodeDirection != 0.0f)
        {
            if (AmbientSound != null && AmbientSound.isPlaying)
            {
                AmbientSound.volume -= Time.deltaTime;
                if (AmbientSound.volume < 0f)
                {
                    AmbientSound.volume = 0f;
                    AmbientSound.Stop();
                }
            }

            ExplodeProgress = Mathf.Clamp(ExplodeProgress + ExplodeDirection * Time.deltaTime * ExplodeSpeed, 0.0f, 1.75f);
            Color c = Color.white;
            c.a = Mathf.Clamp01(ExplodeProgress * 0.5f);

            // The glow's alpha and _Progress follow ExplodeProgress up to 1 and are then held at 1
            // for the remaining 0.75.
            if (ExplodeProgress < 1.0f)
            {
                c.a = ExplodeProgress;
                Phase2Glow.renderer.material.color = c;
                Phase2Glow.renderer.material.SetFloat("_Progress", ExplodeProgress);
            }
            else
            {
                c.a = 1.0f;
                Phase2Glow.renderer.material.color = c;
                Phase2Glow.renderer.material.SetFloat("_Progress", 1.0f);
            }

            // An exact comparison works because Clamp returns the bound itself. This hands over to
            // the dissipate phase, fires every emitter once, and hides the shard variant.
            if (ExplodeProgress == 1.75f)
            {
                DissipateProgress = 0.0f;
                DissipateDirection = 1.0f;
                GlyphsAnimmed = 0;
                ExplodeDirection = 0.0f;
                if (ParticleSystem != null)
                {
                    ParticleSystem.SetActiveRecursively(true);
                }

                if (Emitters != null)
                {
                    foreach(ParticleEmitter em in Emitters)
                    {
                        em.Emit();
                    }
                }
                Phase1Objects.SetActiveRecursively(false);
            }
        }

        if (DissipateDirection != 0.0f)
        {
            // At the default DissipateSpeed of 0.6, going from 0 to 1 takes about 1.67 s. A
            // direction of -1 would run the phase back to 0 and simply stop.
            DissipateProgress = Mathf.Clamp(DissipateProgress + DissipateDirection * Time.deltaTime * DissipateSpeed, 0.0f, 1.0f);
            if (DissipateProgress == 1.0f || DissipateProgress == 0.0f)
            {
                DissipateDirection = 0.0f;
                if (DissipateProgress == 1.0f)
                {
                    // At full dissipation, HideGestureHUD releases the camera, then the whole
                    // barrier, including this component, is deactivated. That stops further
                    // Updates, so the copies are destroyed and EndTrigger fired in this same
                    // frame.
                    HideGestureHUD();
                    
                    Phase2Glow.gameObject.SetActiveRecursively(false);
                    Phase1Objects.SetActiveRecursively(false);
                    Blocker.enabled = false;
                    gameObject.SetActiveRecursively(false);

                    for (int i = 0; i < ShardCopies.Length; ++i)
                    {
                        if (ShardCopies[i] != null)
                        {
                            Destroy(ShardCopies[i].gameObject);
                        }
                    }

                    // Fire off trigger object
                    if (EndTrigger != null)
                    {
                        EndTrigger.Trigger();
                    }
                }
            }
            Barrier.renderer.material.SetFloat("_DissipateAmount", DissipateProgress);
            Color c = Color.white;
            // Alpha is (0.5 - p) * 2, clamped to the range 0 to 1. At p=0 it is 1, at p=0.25 it is
            // 0.5, and from p=0.5 on it is 0, so the fade objects and glow vanish by the halfway
            // point.
            c.a = Mathf.Clamp01((0.5f - DissipateProgress) * 2.0f);
            foreach (GameObject g in FadeObjects)
            {
                g.renderer.material.color = c;
            }
            Phase2Glow.renderer.material.color = c;

            // Glyphs fade in order over the first 0.4 of progress. With four glyphs the thresholds
            // are 0, 0.1, 0.2 and 0.3. The loop can fade several glyphs in one frame if progress
            // jumps.
            while (0.4f / Glyphs.Length * GlyphsAnimmed < DissipateProgress && GlyphsAnimmed < Glyphs.Length)
            {
                Glyphs[GlyphsAnimmed].FadeOut();
                ++GlyphsAnimmed;
            }
        }

        if (ReleaseCameraTimer > 0.0f)
        {
            ReleaseCameraTimer -= Time.deltaTime;
            if (ReleaseCameraTimer <= 0.0f)
            {
                ReleaseCameraTimer = 0.0f;
                ReleaseCamera();
                // Clearing InteractCalled here re-enables interaction after the partial-progress
                // camera view.
                InteractCalled = false;
            }
        }

        // Each shard's target colour is chosen by priority: placed, then collected, then
        // uncollected. A new colour animation starts only when none is running and the colour
        // differs, so a running fade is not restarted every frame.
        int ShardsCollected = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetShardsCollected(BarrierIdentifier);
        for (int i = 0; i < numShards; ++i)
        {
            DemonBarrierShard b = BarrierShards[i];
            if (null != b)
            {
                if (SyberioBitSet.IsSet(serializableBarrierSettings.PlacedShards, i))
                {
                    if (!b.AnimatingColour && b.CurrentColour != CorrectInPlaceColour)
                    {
                        b.SetColour(CorrectInPlaceColour, CorrectInPlaceSpec);
                    }
                }
                else if (SyberioBitSet.IsSet(ShardsCollected, i))
                {
                    if (!b.AnimatingColour && b.CurrentColour != CollectedShard)
                    {
                        b.SetColour(CollectedShard, CollectedSpec);
                    }
                }
                else
                {
                    if (!b.AnimatingColour && b.CurrentColour != UncollectedShard)
                    {
                        b.SetColour(UncollectedShard, UncollectedSpec);
                    }
                }
            }
        }
	}

    public override string Interact()
    {
        // While the trace is up, a further interact only runs the base behaviour.
        if (ShowingHUD)
        {
            return base.Interact();
        }

        PlayerController.Instance.RotateTo(transform.position);

        BSPlayerStats playerStats = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
        int ShardsCollected = playerStats.GetShardsCollected(BarrierIdentifier);
        // ShardsUsed counts collected bits, which can include shards that are already placed.
        int ShardsUsed = SyberioBitSet.CountSetBits(ShardsCollected);
        int PlacedShardsCount = SyberioBitSet.CountSetBits(serializableBarrierSettings.PlacedShards);

        if (debug)
        {
            // Debug mode forces the assembly branch whatever the player holds.
            ShardsUsed = numShards;
        }

        // The barrier assembles only when collected plus placed covers every shard. Overlapping
        // bits count once.
        if (ShardsUsed >= numShards || SyberioBitSet.CountSetBits(ShardsCollected | serializableBarrierSettings.PlacedShards) >= numShards)
        {
            if (InteractTrigger != null)
            {
                bool TriggerSucceeded = InteractTrigger.Trigger();
                if (TriggerSucceeded && StopOnInteractTrigger)
                {
                    string r = base.Interact();
                    InteractCalled = false;
                    return r;
                }
            }
            float delay = 0.0f;
            // The delay waits for shards still flying in. For 4 shards with 1 placed and 3
            // collected, it is 0.5 + min(2, 4) * 0.1 = 0.7 s. With every shard already placed, the
            // trace starts with no delay.
            if (PlacedShardsCount < numShards)
            {
                delay += 0.5f;
                delay += Mathf.Min(ShardsUsed - PlacedShardsCount, numShards) * 0.1f;
            }
            SoundBank.Play(AssembleSound, transform.position);
            TakeCamera();
            ShowingHUD = true;
            // ShowingHUD is set before the coroutine so repeated interacts take the early return
            // until HideGestureHUD clears it.
            StartCoroutine(WaitForAssemble(delay));

            SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentDemonBarrier = this;
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SetBarrierCompleted(BarrierIdentifier);
        }
        else
        {
            // Partial progress. New shards get a camera view for ShowBarrierTime seconds while
            // they fly in. Otherwise a voice line plays, at most once every InteractVoiceTimeout
            // seconds. The wrong-shard line is used when the player holds unused shards but none
            // for this barrier.
            if (ShardsUsed > PlacedShardsCount)
            {
                ReleaseCameraTimer = ShowBarrierTime;
                TakeCamera();
            }
            else if (Time.time > lastInteractVoiceTime + InteractVoiceTimeout)
            {
                lastInteractVoiceTime = Time.time;
                if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUnusedShardsCount() > 0 && ShardsUsed == 0)
                {
                    SoundBank.Play(WrongShardVoice, transform.position);
                }
                else
                {
                    SoundBank.Play(MissingShardVoice, transform.position);
                }
            }
        }

        // Shard i arrives with a z offset of 0.25*(i+1) and a start delay of i*0.1. For example,
        // shard 2 gets 0.75 and 0.2, so the shards land one after another.
        float AnimationDelay = 0.25f;
        for (int i = 0; i < numShards; ++i)
        {
            if (!SyberioBitSet.IsSet(serializableBarrierSettings.PlacedShards, i) && SyberioBitSet.IsSet(ShardsCollected, i))
            {
                // The pulsing copy fades to a fully transparent uncollected colour while the real
                // shard is shown, starts outside at its float position, and animates in.
                Color targetColour = UncollectedShard;
                targetColour.a = 0.0f;
                ShardCopies[i].CurrentColour = UncollectedShard;
                ShardCopies[i].SetColour(targetColour, UncollectedSpec);
                BarrierShards[i].gameObject.SetActiveRecursively(true);

                Vector3? SparkLoc = (i == 0) ? (Vector3?)null : SparkLocations[i - 1];
                BarrierShards[i].MoveOutside(FloatPositions[i], Vector3.zero, true);
                BarrierShards[i].AnimateToCenter(AnimationDelay * (i + 1), i * 0.1f, SparksEmitter, SparkLoc);
                BarrierShards[i].SetColour(InPlaceShard, InPlaceSpec);
            }
        }
        // The merge must come after the loop, because the loop picks out shards by their
        // still-unplaced bits.
        serializableBarrierSettings.PlacedShards |= ShardsCollected; 

        return base.Interact();
    }

    public override Vector3 GetInteractionPosition()
    {
        // In local space, the point is ForwardDistance along up and 4 units to the left along
        // right.
        return transform.TransformPoint(Vector3.up * ForwardDistance + Vector3.right * InteractionPositionOffsetFactor);
    }

    public void Dissipate()
    {
        SoundBank.Play(DissipateSound, transform.position);
        Phase2Glow.gameObject.SetActiveRecursively(true);
        CorrectInPlaceColour = Color.white;
        CorrectInPlaceSpec = Color.white;

        // Starting the explode phase here drives the rest of the sequence from Update. HitArea is
        // disabled so the barrier can't be interacted with again.
        ExplodeDirection = 1.0f;
        ExplodeProgress = 0.0f;
        Color c = Color.white;
        c.a = 0.0f;
        HitArea.enabled = false;
    }

    public void Reactivate()
    {
        // Rebuilds the shards from the current PlacedShards mask, which is not reset, so shards
        // placed before stay placed.
        ActivateBarrierComponents();
        BarrierState = BarrierStates.Active;
        serializableBarrierSettings.isActive = true;
    }

    void TakeCamera()
    { 
        Camera cam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
        if (cam != null)
        {
            cam.GetComponent<CameraController>().SetInteractCameraState(CameraPos);
        }

        PlayerController pc = PlayerController.Instance;
        pc.InputEnabled = false;

        Vector3 hitPos;
        Vector3 plPos = pc.transform.position;
        // A vertical line is dropped from just behind the interaction point (0.05 against the
        // barrier's forward) and cut against the plane through the player's position with the
        // player's up. The player then runs to the point where they meet, keeping their current
        // height.
        Ray r = new Ray(GetInteractionPosition() - transform.forward * 0.05f, Vector3.down);
        if (BSUtil.VectorToPlaneTest(r.origin, r.origin + r.direction * 500f, plPos, pc.transform.up, out hitPos))
        {
            pc.RunTo(hitPos, false, false);
        }
    }

    void ReleaseCamera()
    {
        PlayerController.Instance.InputEnabled = true;
        Camera cam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
        if (cam != null)
        {
            cam.GetComponent<CameraController>().CurrentCameraState = CameraController.CameraStateLabel.FollowTarget;
        }
    }

    void ShowGestureHUD()
    {
        // With no gesture handler present, the trace counts as passed at once.
        if (SyberioExplicitSingletonComponent<BSGestureHandler>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BSGestureHandler>.Instance.DoGesture(SymbolToTrace, -1.0f, OnTrace);
        }
        else
        {
            OnTrace(GestureSuccessType.Success, SymbolToTrace);
        }
    }

    void OnTrace(GestureSuccessType Success, GestureShape Shape)
    {
        // Clears the reference Interact set, on success and on failure alike. The retry in
        // WaitForRedFlash does not set it again.
        SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentDemonBarrier = null;
        if (Success == GestureSuccessType.Success)
        {
            Dissipate();
            BarrierState = BarrierStates.Disabled;
            serializableBarrierSettings.isActive = false;	
            // On success, the broken-barrier count is raised, a checkpoint is queued and the game
            // is saved, after the state has been marked Disabled.
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BarriersBroken++;
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.QueueCheckpoint();
            BsGame.Instance.Save();
        }
        else
        {
            SoundBank.Play(TraceFailSound, transform.position);
            // A fail flashes placed shards in the fail colour through Update. WaitForRedFlash
            // restores the trace colour after 0.5 s and asks for the gesture again.
            CorrectInPlaceColour = FailColour;
            CorrectInPlaceSpec = FailSpec;
            StartCoroutine(WaitForRedFlash());
        }
    }

    void HideGestureHUD()
    { 
        ReleaseCamera();
        ShowingHUD = false;
    }

    IEnumerator WaitForAssemble(float delay)
    {
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(delay));

        CorrectInPlaceColour = TraceColour;
        CorrectInPlaceSpec = TraceSpec;
        ShowGestureHUD();
    }

    IEnumerator WaitForRedFlash()
    {
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

        CorrectInPlaceColour = TraceColour;
        CorrectInPlaceSpec = TraceSpec;
        SyberioExplicitSingletonComponent<BSGestureHandler>.Instance.DoGesture(SymbolToTrace, -1.0f, OnTrace);
    }
}
