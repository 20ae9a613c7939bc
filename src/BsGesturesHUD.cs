/*
 * Drives a gesture HUD that is parented to the UI camera and fades in when shown and out when
 * hidden. The base class keeps its fade state in FadeProgress and FadeDirection. OnShow and OnHide
 * set that state, and Update advances it each frame in real time, scaling the alpha of the
 * occlusion shape, the timer and the fade materials. Fail starts a red tint on the occlusion
 * shape. BsQTEHUD adds a singleton that, when shown, displays one gesture symbol and starts that
 * gesture on BSGestureHandler. When the handler reports the result, it hides the symbol and passes
 * the result to the stored callback.
 */
using System;
using P31RestKit;
using UnityEngine;

public abstract class BsGesturesHUDBase : BsGUI
{
    public GameObject HUDRoot;
    public Transform[] Symbols;
    public Transform[] Cogs;
    public Renderer Timer;
    public Renderer OcclusionShape;
    public float OcclusionAlpha = 0.4f;
    public Material[] FadeMaterials;
    /// <summary>
    /// Original colours of FadeMaterials, captured in Start; Update scales alpha from these each
    /// frame, so repeated fades never compound.
    /// </summary>
    private Color[] FadeMaterialsDefaultColour;

    public float CogRotationSpeed = 30;
    public float ScaleValue = 1.6f;

    [NonSerialized]
    private float FadeProgress = -1;
    [NonSerialized]
    private float FadeDirection;
    [NonSerialized]
    private float RedGlow = -1;
    [NonSerialized]
    private float lastUpdate;

    protected override void OnShow()
    {
        base.OnShow();
        // make the HUD visible
        HUDRoot.SetActiveRecursively(true);
        // The occlusion shape is used only when there is no post FX manager or its depth of field
        // is off.
        if (!SyberioPostFXManager.InstanceExists || !SyberioPostFXManager.Instance.DOFEnabled)
            OcclusionShape.enabled = true;
        else
            OcclusionShape.enabled = false;
        // hide the symbols
        foreach (Transform symbol in Symbols)
            symbol.gameObject.SetActiveRecursively(false);
        RedGlow = -1;

        // Fades in from fully transparent at 4 per second, reaching full alpha after 0.25 s;
        // calling Update at once sets the materials before the first frame is drawn.
        FadeDirection = -4;
        FadeProgress = 1;
        Update();
    }

    protected override void OnHide()
    {
        // Only Start sets -2, so a hide before any show just marks the HUD idle and starts no
        // fade.
        if (FadeProgress == -2)
        {
            // not visible already
            FadeProgress = -1;
        }
        else if (visible)
        {
            // Fades out at 6 per second, so alpha reaches 0 after about 0.17 s and Update then
            // deactivates HUDRoot.
            FadeProgress = 0;
            FadeDirection = 6;
        }
        base.OnHide();
    }

    public override void Start()
    {
        // Parents HUDRoot to the first UI camera, 0.75 units in front of it, so the HUD moves with
        // that camera.
        var camera = UIManager.instance.uiCameras[0].camera;
        HUDRoot.transform.parent = camera.transform;
        HUDRoot.transform.localPosition = Vector3.forward * 0.75f;
        HUDRoot.SetActiveRecursively(false);
        foreach (Transform symbol in Symbols)
            symbol.gameObject.SetActiveRecursively(false);
        FadeProgress = -2;

        // Must run before Update, which reads these defaults for every fade material.
        FadeMaterialsDefaultColour = new Color[FadeMaterials.Length];
        for (int i = 0; i < FadeMaterials.Length; i++)
            FadeMaterialsDefaultColour[i] = FadeMaterials[i].color;
        base.Start();
    }

    public virtual void OnEnable()
    {
        // Resets the time base so time spent disabled is not counted as one large delta.
        lastUpdate = Time.realtimeSinceStartup;
    }

    protected virtual void Update()
    {
        // Real time keeps fades and the red glow running even when Time.timeScale is 0.
        var currentUpdate = Time.realtimeSinceStartup;
        var delta = (currentUpdate - lastUpdate);
        Color OcclusionColour;
        if (RedGlow >= 0)
        {
            RedGlow += delta * 4;
            // Color.Lerp clamps its factor, so the tint is fully red 0.25 s after Fail; for
            // example, after 0.1 s RedGlow is 0.4 and the colour is 40% of the way to red.
            OcclusionColour = Color.Lerp(Color.black, Color.red, RedGlow);
        }
        else
            OcclusionColour = Color.black;
        OcclusionColour.a = OcclusionAlpha;
        bool MakeInvisible = false;
        float MaterialAlpha = 1;
        if (FadeDirection != 0)
        {
            FadeProgress = Mathf.Clamp01(FadeProgress + delta * FadeDirection);
            MaterialAlpha = 1 - FadeProgress;
            // A fade ends when FadeProgress reaches the end it was moving towards; only a finished
            // fade out (progress 1) hides the HUD and clears the red glow.
            if ((FadeDirection > 0 && FadeProgress == 1) || (FadeDirection < 0 && FadeProgress == 0))
            {
                if (FadeProgress == 1)
                {
                    MakeInvisible = true;
                    if (OcclusionShape != null)
                        OcclusionShape.enabled = false;
                    RedGlow = -1;
                }
                // Back to idle; with FadeDirection 0, MaterialAlpha stays 1 on later frames, while
                // HUDRoot is already inactive after a fade out.
                FadeProgress = -1;
                FadeDirection = 0;
            }
        }
        if (OcclusionShape != null)
        {
            OcclusionColour.a *= MaterialAlpha;
            OcclusionShape.material.color = OcclusionColour;
        }
        if (Timer != null && BSGestureHandler.InstanceExists)
        {
            Timer.material.SetFloat("_FillAmount", BSGestureHandler.Instance.PercentageTimeLeft);
            Color it = Timer.material.color;
            it.a = MaterialAlpha;
            Timer.material.color = it;
        }

        for (int i = 0; i < FadeMaterials.Length; i++)
        {
            var FadeColour = FadeMaterialsDefaultColour[i];
            FadeColour.a *= MaterialAlpha;
            FadeMaterials[i].color = FadeColour;
        }

        lastUpdate = currentUpdate;

        // Deactivated only after this frame has set every faded material to zero alpha.
        if (MakeInvisible)
            HUDRoot.SetActiveRecursively(false);

        // Only the first two cogs turn, in opposite directions, using scaled Time.deltaTime, so
        // they stop when the time scale is 0.
        for (int i = 0; i < 2 && i < Cogs.Length; i++)
        {
            var Cog = Cogs[i];
            var angle = CogRotationSpeed * (i == 0 ? 1 : -1) * Time.deltaTime;
            Cog.RotateAroundLocal(Vector3.forward, angle);
        }
    }

    public void Fail()
    {
        // Restarts the red tint from black on the next Update.
        RedGlow = 0;
    }
}

public class BsQTEHUD : BsGesturesHUDBase
{
    /// <summary>
    /// NotShowing while hidden, WaitingToShow while visible with no gesture running, and
    /// ShowingSymbol while BSGestureHandler runs a gesture.
    /// </summary>
    public enum HudState
    {
        NotShowing,
        ReadyText,
        WaitingToShow,
        ShowingSymbol,
    }

    public HudState State
    {
        get;
        private set;
    }
    public float Duration
    {
        get;
        set;
    }
    public GestureShape NextShape
    {
        get;
        set;
    }
    BSGestureHandler.GestureDelegate OnGesture;

    /// <summary>
    /// Backed by SyberioExplicitSingletonComponent; Awake registers this instance and OnDestroy
    /// clears it.
    /// </summary>
    public static BsQTEHUD Instance
    {
        get { return SyberioExplicitSingletonComponent<BsQTEHUD>.Instance; }
        set { SyberioExplicitSingletonComponent<BsQTEHUD>.Instance = value; }
    }
    public static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsQTEHUD>.InstanceExists; }
    }

    public void Awake()
    {
        Instance = this;
    }
    public void OnDestroy()
    {
        Instance = null;
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Set before showing, because ShowSymbol does nothing in any other state.
        State = HudState.WaitingToShow;
        // RandomShape picks a symbol at random; any other shape is shown with Duration as its time
        // limit, and both paths pass the callback stored by SetGestureCallback.
        if (NextShape == GestureShape.RandomShape)
            ShowRandomSymbol(OnGesture);
        else
            ShowSymbol(NextShape, OnGesture, Duration);
    }

    protected override void OnHide()
    {
        // Only a running gesture is cancelled; NotShowing then makes ShowSymbol ignore calls until
        // the next show.
        if (State == HudState.ShowingSymbol)
            BSGestureHandler.Instance.Cancel(false);
        State = HudState.NotShowing;
        base.OnHide();
    }

    public void SetGestureCallback(BSGestureHandler.GestureDelegate onGesture)
    {
        OnGesture = onGesture;
    }

    public void ShowRandomSymbol(BSGestureHandler.GestureDelegate OnGesture)
    {
        // Picks an index in [0, Symbols.Length) and casts it to GestureShape, so the order of
        // Symbols must match the enum values.
        int SymbolIndex = UnityEngine.Random.Range(0, Symbols.Length);
        NextShape = (GestureShape)SymbolIndex;
        ShowSymbol(NextShape, OnGesture, Duration);
    }

    public void ShowSymbol(GestureShape symbol, BSGestureHandler.GestureDelegate OnGesture, float TimeLimit = 1)
    {
        // Ignored unless the HUD is visible and idle, so a call made while a gesture runs starts
        // nothing.
        if (State == HudState.WaitingToShow)
        {
            var gestHandler = BSGestureHandler.Instance;
            var targetSymbol = Symbols[(int)symbol];
            targetSymbol.gameObject.SetActiveRecursively(true);
            // Replaces the stored callback, which GestureComplete invokes later.
            this.OnGesture = OnGesture;
            gestHandler.DoGesture(symbol, TimeLimit, GestureComplete, null);
            State = HudState.ShowingSymbol;
        }
    }

    void GestureComplete(GestureSuccessType Success, GestureShape Shape)
    {
        int index = (int)Shape;
        Symbols[index].gameObject.SetActiveRecursively(false);
        // State is reset before the callback runs, so the callback can call ShowSymbol to start
        // the next gesture.
        State = HudState.WaitingToShow;
        if (OnGesture != null)
            OnGesture(Success, Shape);
    }

    public override void Start()
    {
        base.Start();
        State = HudState.NotShowing;
    }

    protected override void Update()
    {
        base.Update();
    }
}
