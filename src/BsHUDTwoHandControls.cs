/*
 * Shows or hides four two-hand control button sprites to match the HUD state and keeps their
 * on-screen rectangles for other code to read. Start subscribes OnStateChanged to the BsHUD
 * StateChanged event. That handler turns each HUD state, or a missing player, missing stats or an
 * active quick-time event, into a button state and passes it to SetCurrentState. SetCurrentState
 * stores the request, forces HideAll while two-hand controls are off, switches only the buttons
 * whose active flag differs, and then recomputes the rects. Refresh replays the stored request.
 */
using UnityEngine;

public class BsHUDTwoHandControls : MonoBehaviour
{
    public enum ButtonState
    {
        HideAll,
        ShowAll,
        ShowDodge,
        ShowDodgeAndShoot
    }
    public PackedSprite btnDodge;
    public PackedSprite btnShoot;
    public PackedSprite btnPunch;
    public PackedSprite btnBlock;
    /// <summary>
    /// The last state asked for, kept even when SetCurrentState overrides it with HideAll, so
    /// Refresh can reapply it later.
    /// </summary>
    ButtonState cachedState = ButtonState.HideAll;

    // Public Properties
    /// <summary>
    /// The screen rect for the dodge button
    /// </summary>
    public Rect DodgeRect
    {
        get;
        private set;
    }

    /// <summary>
    /// The screen rect for the shoot button
    /// </summary>
    public Rect ShootRect
    {
        get;
        private set;
    }

    /// <summary>
    /// The screen rect for the punch button
    /// </summary>
    public Rect PunchRect
    {
        get;
        private set;
    }

    /// <summary>
    /// The screen rect for the block button
    /// </summary>
    public Rect BlockRect
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the CurrentState of the TwoHand Controls panel
    /// </summary>
    public ButtonState CurrentState
    {
        get;
        private set;
    }

	// Use this for initialization
	public void Start ()
	{
		UpdateRects();
        // CurrentState starts as HideAll, its enum default, so SetCurrentState(HideAll) would
        // return early and do nothing. Setting ShowAll first makes the call below run the HideAll
        // case, which deactivates any of the four buttons that are active.
        CurrentState = ButtonState.ShowAll;
        SetCurrentState(ButtonState.HideAll); //force us to EXIT ShowAll state
		SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged += OnStateChanged;
	}

    /// <summary>
    /// Updates the onscreen rect positions of each button (if visible)
    /// </summary>
	public void UpdateRects()
    {
        // While hidden, or when no dodge button is assigned, the rects keep their last values;
        // before any update these are all-zero Rects.
        if (CurrentState == ButtonState.HideAll || null == btnDodge)
        {
            return;
        }
        DodgeRect = UpdateRect(btnDodge);
        ShootRect = UpdateRect(btnShoot);
        PunchRect = UpdateRect(btnPunch);
        BlockRect = UpdateRect(btnBlock);
    }

    Rect UpdateRect(PackedSprite button)
    {
        // A missing sprite or render camera gives a zero-size rect at the origin.
        if (null == button || null == button.renderCamera)
        {
            return new Rect(0, 0, 0, 0);
        }
        Vector3 btnPos = button.gameObject.transform.position;
        // WorldToScreenPoint gives pixels measured from the bottom-left of the screen; assigning
        // to a Vector2 drops the depth value.
        Vector2 onScreenPos = button.renderCamera.WorldToScreenPoint(btnPos);
        button.CalcSize();
        Vector2 buttonSize = button.PixelSize;

        // The screen point is taken as the rect's lower-left corner. For a BOTTOM_RIGHT anchor the
        // point is the right edge, so the width is subtracted: at x 900 with width 120 the rect
        // starts at x 780. Every other anchor is used unchanged.
        switch (button.anchor)
        {
            case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
                break;
            case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
                onScreenPos.x -= buttonSize.x;
                break;
            default:
                break;
        }

        var rect = new Rect(onScreenPos.x, onScreenPos.y, buttonSize.x, buttonSize.y);
        return rect;
    }

	public virtual void Refresh( )
    {
        // Re-running the cached request lets the buttons appear once BSPlayerStats reports
        // two-hand controls as on, or disappear once they are turned off.
        SetCurrentState(cachedState);
        UpdateRects();
    }

    public virtual void SetCurrentState( ButtonState state )
    {
        // The requested state is kept, so Refresh can bring it back once two-hand controls are
        // turned on.
        cachedState = state;
        // Without a BSPlayerStats instance the buttons are hidden as well.
        if (!BSPlayerStats.InstanceExists || !BSPlayerStats.Instance.TwoHandControls)
        {
            state = ButtonState.HideAll;
        }
        // An unchanged state returns before the switch and before UpdateRects.
        if (CurrentState == state)
        {
            return;
        }
        CurrentState = state;

        // Each case changes a button only when its active flag differs from the target.
        // SetActiveRecursively also switches the button's children.
        switch(CurrentState)
        {
            case ButtonState.HideAll:
                if (btnDodge.gameObject.active)
                {
                    btnDodge.gameObject.SetActiveRecursively(false);
                }
                if (btnShoot.gameObject.active)
                {
                    btnShoot.gameObject.SetActiveRecursively(false);
                }
                if (btnPunch.gameObject.active)
                {
                    btnPunch.gameObject.SetActiveRecursively(false);
                }
                if (btnBlock.gameObject.active)
                {
                    btnBlock.gameObject.SetActiveRecursively(false);
                }
                break;
            case ButtonState.ShowAll:
                if (!btnDodge.gameObject.active)
                {
                    btnDodge.gameObject.SetActiveRecursively(true);
                }
                if (!btnShoot.gameObject.active)
                {
                    btnShoot.gameObject.SetActiveRecursively(true);
                }
                if (!btnPunch.gameObject.active)
                {
                    btnPunch.gameObject.SetActiveRecursively(true);
                }
                if (!btnBlock.gameObject.active)
                {
                    btnBlock.gameObject.SetActiveRecursively(true);
                }
                break;
            case ButtonState.ShowDodge:
                if (!btnDodge.gameObject.active)
                {
                    btnDodge.gameObject.SetActiveRecursively(true);
                }
                if (btnShoot.gameObject.active)
                {
                    btnShoot.gameObject.SetActiveRecursively(false);
                }
                if (btnPunch.gameObject.active)
                {
                    btnPunch.gameObject.SetActiveRecursively(false);
                }
                if (btnBlock.gameObject.active)
                {
                    btnBlock.gameObject.SetActiveRecursively(false);
                }
                break;
            case ButtonState.ShowDodgeAndShoot:
                if (!btnDodge.gameObject.active)
                {
                    btnDodge.gameObject.SetActiveRecursively(true);
                }
                if (!btnShoot.gameObject.active)
                {
                    btnShoot.gameObject.SetActiveRecursively(true);
                }
                if (btnPunch.gameObject.active)
                {
                    btnPunch.gameObject.SetActiveRecursively(false);
                }
                if (btnBlock.gameObject.active)
                {
                    btnBlock.gameObject.SetActiveRecursively(false);
                }
                break;
        }
        // The rects are recomputed after the visibility change. For HideAll, UpdateRects returns
        // at once.
        UpdateRects();
    }
    public void OnStateChanged(BsHUD.HUDState newState)
    {
        // With two-hand controls off the state below is still requested: SetCurrentState keeps it
        // and hides the buttons.
        if (!BSPlayerStats.InstanceExists)
        {
            SetCurrentState(ButtonState.HideAll);
            return;
        }
        if (!PlayerController.InstanceExists)
        {
           SetCurrentState(ButtonState.HideAll);
            return;
        }
		// An active quick-time event hides every button, whatever the HUD state is.
		if (SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists &&
		    SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.isQTEActive)
        {
            SetCurrentState(ButtonState.HideAll);
            return;
        }

        // DodgeOnly, Nav and PlayerOnly show only dodge. Combat shows all four buttons, CombatSG
        // shows dodge and shoot, and any other HUD state hides them all.
        switch (newState)
        {
            case BsHUD.HUDState.DodgeOnly:
            case BsHUD.HUDState.Nav:
            case BsHUD.HUDState.PlayerOnly:
               SetCurrentState(ButtonState.ShowDodge);
                break;
            case BsHUD.HUDState.Combat:
                SetCurrentState(ButtonState.ShowAll);
                break;
            case BsHUD.HUDState.CombatSG:
                SetCurrentState(ButtonState.ShowDodgeAndShoot);
                break;
            default:
                SetCurrentState(ButtonState.HideAll);
                break;
        }
    }
}
