using UnityEngine;

public class SyberioUIButton3D : UIButton3D {

    public SpriteRoot DefaultStateSprite;
    public SpriteRoot PressedState;
    public bool PressedIsOverlay;
    public SpriteRoot DisabledState;
    public SpriteRoot OverState;

    protected override void Awake() {
        base.Awake();
        if (PressedState != null) {
            PressedState.hideAtStart = true;
        }
        if (DisabledState != null) {
            DisabledState.hideAtStart = true;
        }
        if (OverState != null) {
            OverState.hideAtStart = true;
        }
    }

    /// <summary>
    /// Shows only the sprite for the new state. Pressed can be shown over the default sprite, and
    /// disabled and over fall back to default when they have no sprite.
    /// </summary>
    public override void SetControlState(CONTROL_STATE s, bool suppressTransitions) {

        // nothing more to do if our new state is the old state

        if (s == m_ctrlState) {
            // The base call still runs for the same state, but the sprites are left as they are.
            base.SetControlState(s, suppressTransitions);
            return;
        }

        //
        // at this point, we need to clean our state to show the correct sprites
        //

        base.SetControlState(s, suppressTransitions);

        if (DefaultStateSprite != null) {
            DefaultStateSprite.Hide(true);
        }
        if (PressedState != null) {
            PressedState.Hide(true);
        }
        if (DisabledState != null) {
            DisabledState.Hide(true);
        }
        if (OverState != null) {
            OverState.Hide(true);
        }

        switch (m_ctrlState) {
            case CONTROL_STATE.NORMAL: // up
                // show our base (up) sprites so it's visible
                if (DefaultStateSprite != null) {
                    DefaultStateSprite.Hide(false);
                }
                break;
            case CONTROL_STATE.ACTIVE: // down
                // if our pressed state is an overlay (or missing) -- show
                // the default sprites
                if (PressedIsOverlay || PressedState == null) {
                    if (DefaultStateSprite != null) {
                        DefaultStateSprite.Hide(false);
                    }
                }
                // show our PRESSED sprites
                if (PressedState != null) {
                    PressedState.Hide(false);
                }
                break;
            case CONTROL_STATE.DISABLED: // disabled
                if (DisabledState != null) {
                    DisabledState.Hide(false);
                } else {
                    if (DefaultStateSprite != null) {
                        DefaultStateSprite.Hide(false);
                    }
                }
                break;
            case CONTROL_STATE.OVER: // over
                if (OverState != null) {
                    OverState.Hide(false);
                } else {
                    if (DefaultStateSprite != null) {
                        DefaultStateSprite.Hide(false);
                    }
                }
                break;
        }
    }

}
