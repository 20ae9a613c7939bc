/*
 * Moves a symbol and its parent onto a centre object with tweens, and puts both back afterwards.
 * Awake stores the parent's own parent, the parent's local position and rotation, and the symbol's
 * rotation and scale. AnimateToCenter reparents and tweens the parent, and ResetPosition restores
 * every stored value.
 */
using P31RestKit;
using UnityEngine;

public class QTEHUDSymbol : MonoBehaviour
{
    public float ScaleValue
    {
        get;
        set;
    }
    private Transform defaultParentParent;
    private Vector3 defaultParentPosition;
    private Quaternion defaultParentRotation;
    private Vector3 defaultScale;
    private Quaternion defaultRotation;
    private GameObject parent;
    private Vector3 parentTargetRot;
    
    void Awake()
    {
        // The symbol must have a parent when it wakes, since that parent is what gets moved and
        // restored.
        parent = transform.parent.gameObject;
        defaultParentPosition = parent.transform.localPosition;
        defaultParentRotation = parent.transform.localRotation;
        defaultRotation = transform.localRotation;
        defaultParentParent = parent.transform.parent;
        defaultScale = transform.localScale;
        parentTargetRot = new Vector3(-90, 0, 0);
    }

    public void AnimateToCenter(GameObject centerObject)
    {
        // Reparenting first makes the 0.5 s tween to local zero end on the centre object.
        parent.transform.parent = centerObject.transform;
        AnimatePosition.Do(parent, EZAnimation.ANIM_MODE.To,
            Vector3.zero, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Regular), 0.5f, 0, null, null);
        AnimateRotation.Do(gameObject, EZAnimation.ANIM_MODE.To,
            Vector3.zero, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Bezier), 0.5f, 0, null, null);
        AnimateRotation.Do(parent, EZAnimation.ANIM_MODE.To,
            parentTargetRot, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Bezier), 0.5f, 0, null, null);
        // If ScaleValue was never set it is 0, and the symbol shrinks to nothing.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To,
            Vector3.one * ScaleValue, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Bezier), 0.5f, 0, null, null);
    }

    public void ResetPosition()
    {
        parent.transform.parent = defaultParentParent;
        parent.transform.localPosition = defaultParentPosition;
        parent.transform.localRotation = defaultParentRotation;
        transform.localRotation = defaultRotation;
        transform.localScale = defaultScale;
    }

    public void Hide()
    {
        // Only the renderer is turned off; the object stays active.
        renderer.enabled = false;
    }
}
