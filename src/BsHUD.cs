/*
 * Keeps the combat HUD's state and forwards pause requests. SetState records the previous state
 * and raises StateChanged. Enabling and disabling the component set None and Disabled. Start
 * points the HUD's sprites, screen placement panels and text fields at the camera tagged UICamera,
 * then leaves Init. Pressing Escape while player input is enabled either closes an open inventory
 * or goes through OnPauseBtnClick, which raises PauseBtnClick unless the player is dead.
 */
using System;
using P31RestKit;
using UnityEngine;

[AddComponentMenu("Syberio/GUI/Combat HUD")]
public class BsHUD : SyberioExplicitSingletonComponent<BsHUD>
{
    private PlayerController Player;
    private BSPlayerStats PlayerStats;
    private BsCombatController CombatController;
    private int numStreakFlashes;

    public enum HUDState
    {
        Init,
        None,
        DodgeOnly,
        Nav,
        Cinematic,
        Combat,
        CombatSG,
        PauseWindow,
        PlayerOnly,
        GoldOnly,
        HealthFadeOnly,
        Disabled
    }

    public HUDState currentState;
    public HUDState lastState;

    public BsHUDPlayer playerHUD;
    public BsHUDEnemy enemyHUD;
    public BsHUDPauseBtn pauseBtn;
    public BsHUDTwoHandControls controls;
    public BsHUDOffscreenIcon leftIcon;
    public BsHUDOffscreenIcon rightIcon;
    public HUDHordeScore arenaScore;
    public BsMovementIndicator movementIndicator;
    public UIButton PauseButton;

    float healthBarClipped = 0f;
    float spiritBarClipped = 0f;
    public float targetResetTimer = 5f;
    float deltaTime = 0f;

    public bool ForceLAttacking = false;
    public bool ForceRAttacking = false;
    public bool AllowOffscreenIcons = true;
    public bool AllowOffscreenIconInput = true;
    public bool AllowPausing = true;
    public bool ForcePauseVisible = false;

    private TargetableObject target;
    private TargetableObject previousTarget;
    private Vector3 healthPanelPos;
    private Vector3 spiritPanelPos;

    /// <summary>
    /// Raised with the new state after currentState and lastState have been updated.
    /// </summary>
    public delegate void StateChangedDelegate(HUDState state);
    public event StateChangedDelegate StateChanged;

    /// <summary>
    /// Raised by OnPauseBtnClick, which drops the request when the player exists and is dead.
    /// </summary>
    public delegate void PauseBtnClickDelegate();
    public event PauseBtnClickDelegate PauseBtnClick;

    private float delta = 0;

    /// <summary>
    /// Guards Start, which is public and may be called again, and makes OnEnable skip the first
    /// enable, since Unity runs OnEnable before Start.
    /// </summary>
    private bool started = false;
    
    public void SetState(HUDState state)
    {
        BsGUIManager.Log("Setting HUD state: " + state, null);
        // lastState holds the state from before the latest SetState, even when the same state is
        // set twice.
        lastState = currentState;
        currentState = state;
        if (StateChanged != null)
        {
            BsGUIManager.Log("Dispatching state change event: " + currentState, null);
            StateChanged(currentState);
        }
    }

    public void OnPauseBtnClick()
    {
        if (PlayerController.InstanceExists && !PlayerController.Instance.isAlive)
            return;
        if (PauseBtnClick != null)
            PauseBtnClick();
    }

    public void Start()
    {
        if (started)
            return;
        SetupCamera();
        // Only Init is replaced; a state set before Start is kept.
        if (currentState == HUDState.Init)
            SetState(HUDState.None);
        started = true;
    }

    void OnEnable()
    {
        if (started)
            SetState(HUDState.None);
    }
    void OnDisable()
    {
        // Listeners always get Disabled here; OnEnable sets None again once Start has run.
        SetState(HUDState.Disabled);
    }

    void SetupCamera()
    {
        // FindWithTag gives null when nothing has the tag, and the camera then stays null,
        // so the null check below covers that case.
        GameObject uiCamObj = GameObject.FindWithTag("UICamera");
        Camera CorrectUICam = uiCamObj != null ? uiCamObj.GetComponent<Camera>() : null;
        if(CorrectUICam != null)
        {
            //Update the render cameras on all hud elements
            foreach(SpriteBase sprite in gameObject.GetComponentsInChildren<SpriteBase>())
            {
                sprite.renderCamera = CorrectUICam;
                sprite.SetCamera(CorrectUICam);
            }
            
            //Container panels
            UnityEngine.Object[] panels = Resources.FindObjectsOfTypeAll(typeof(EZScreenPlacement));
            foreach(EZScreenPlacement panel in panels)
            {
                panel.SetCamera(CorrectUICam);
            }
            
            //Text fields
            foreach(SpriteText textObj in gameObject.GetComponentsInChildren<SpriteText>())
            {
                textObj.SetCamera(CorrectUICam);
            }
        }
    }

    public void Init()
    {
        BsGUIManager.Log("BsHUD: Init()", null);
        if (PlayerController.InstanceExists && PlayerController.Instance.Mode == PlayerControllerMode.Combat)
        {
        }
	}

    public void Update()
    {
        if (pauseBtn != null && PlayerController.InstanceExists && PlayerController.Instance.InputEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // An open inventory is closed first, so Escape does not pause while the inventory
                // is visible.
                if (BsInventory.InstanceExists && BsInventory.Instance.IsVisible)
                    BsInventory.Instance.Hide(false);
                else
                    OnPauseBtnClick();
            }
        }
    }
}
