/*
 * Styles a scroll-list item by how far it sits from the list's centre. Update measures that offset
 * along the list's axis, normalises it by half the viewable area to 0–1, and eases scale, colour
 * and z-rotation from their centre values toward their edge values. CenterOffset exposes the
 * normalised offset, and CompareTo sorts active items by it so the item nearest the centre comes
 * first. BsUIScrollListItemSizer is a scale-only variant that uses a raw distance capped at one
 * unit.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIListItemContainer))]
public class BsUIScrollListItemController : MonoBehaviour, IComparable<BsUIScrollListItemController>
{
    public bool             DoScale = true;
    public Vector3          minScale = new Vector3(0.75f, 0.75f, 1.0f);
    public Vector3          maxScale = Vector3.one;

    public bool					DoColour = true;
    public Color				minColour = Color.gray;
    public Color				maxColour = Color.white;
    public float				addAlpha = 1.0f;

    public Interpolate.EaseType EasingType;
    public float                maxRotation = 25.0f;

    /// <summary>
    /// Starts at MaxValue so the first measured offset always differs and styling is applied at
    /// least once.
    /// </summary>
    private float               dPos = float.MaxValue;

    public SpriteRoot[]	spritesToColour = null;
    public SpriteText[]	textToColour = null;

    public bool                 DoRotation = false;
    public bool                 RotateInward = false;

	public float				centerRotation = 0.0f;                //the value of the rotation at 0 dpos


    public Transform[]          transformsToRotate;

    public bool                 trackCenterOffset = false;

    private UIListItemContainer  listItemContainer;
    public UIListItemContainer   ListItemContainer
    {
        get { return listItemContainer; }
    }

    public float                CenterOffset
    {
        get { return dPos; }
    }

    void Start()
    {
        listItemContainer = GetComponent<UIListItemContainer>();
    }

	/// <summary>
	/// Lets callers apply styling at once, before Start has run, by fetching the container and
	/// running Update a single time.
	/// </summary>
	public void Initialize()
	{
		if (null == listItemContainer)
			listItemContainer = GetComponent<UIListItemContainer>();

		Update();
	}

    void Update()
    {
        if (null == listItemContainer)
            return;
	
        // trackCenterOffset keeps CenterOffset current even when every visual effect is off.
        if (!DoScale && !DoColour && !DoRotation && !trackCenterOffset)
            return;

        float               old_dPos = dPos;
        UIScrollList        scrollList = listItemContainer.GetScrollList();

        if (scrollList == null)
            return;

        float               dSize = 1.0f;
        bool                isAbove = false;
        if (scrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
        {
            dSize = scrollList.viewableArea.y * 0.5f;

            dPos = transform.position.y - scrollList.transform.position.y;
            // isAbove records the sign before Abs removes it; it chooses the rotation direction.
            isAbove = dPos < 0;
            dPos = Mathf.Min(Mathf.Abs(dPos), dSize);
        }
        else
        {
            dSize = scrollList.viewableArea.x * 0.5f;
            dPos = transform.position.x - scrollList.transform.position.x;
            isAbove = dPos < 0;
            dPos = Mathf.Min(Mathf.Abs(dPos), dSize);
        }

        // Example for a vertical list with viewableArea.y of 4: dSize is 2, an item 1.5 units away
        // gives 0.75, and anything 2 or more away gives 1.
        dPos /= dSize;

        // Skips the easing when the item has barely moved, so items at rest cost little each
        // frame.
        if (Mathf.Abs(old_dPos - dPos) <= 0.00001f)
        {
            return;
        }

        Interpolate.Function    ip = Interpolate.Ease(EasingType);
        if (DoScale)
        {
            // ip takes a start, a change and progress over a duration of 1. With linear easing and
            // the default scales, dPos 0.75 gives x = 1 + (0.75 − 1) × 0.75 = 0.8125.
            Vector3 newScale = new Vector3(ip(maxScale.x, minScale.x - maxScale.x, dPos, 1.0f),
                                             ip(maxScale.y, minScale.y - maxScale.y, dPos, 1.0f),
                                             ip(maxScale.z, minScale.z - maxScale.z, dPos, 1.0f));

            transform.localScale = newScale;
        }

        if (DoColour)
        {
            Color   newColour = new Color(ip(maxColour.r, minColour.r - maxColour.r, dPos, 1.0f),
                                          ip(maxColour.g, minColour.g - maxColour.g, dPos, 1.0f),
                                          ip(maxColour.b, minColour.b - maxColour.b, dPos, 1.0f),
                                          ip(maxColour.a, minColour.a - maxColour.a, dPos, 1.0f) * addAlpha);

            if (spritesToColour != null)
            {
                foreach (SpriteRoot spr in spritesToColour)
                {
                    if (spr != null)
                    {
                        spr.SetColor(newColour);
                    }
                }
            }

            if (textToColour != null)
            {
                foreach (SpriteText txt in textToColour)
                {
                    if (txt != null)
                    {
                        txt.SetColor(newColour);
                    }
                }
            }
        }

        if (DoRotation)
        {
            // Items on opposite sides of the centre tilt in opposite directions, and RotateInward
            // mirrors both.
            float   maxRot = isAbove ? maxRotation : -maxRotation;


            if (RotateInward)
                maxRot = -maxRot;

            float   outputRotation = ip(centerRotation, maxRot, dPos, 1.0f);
            foreach (Transform transform in transformsToRotate)
            {
                Quaternion  rot = transform.localRotation;
                Vector3     outputRot = rot.eulerAngles;
                // Only z is replaced, so each transform keeps its existing x and y rotation.
                outputRot.z = outputRotation;
                rot.eulerAngles = outputRot;

                transform.localRotation = rot;
            }
        }
    }

    public int  CompareTo(BsUIScrollListItemController other)
    {
        // Inactive items sort after active ones and tie with each other; an active item sorts
        // before a null or inactive one.
        if (!gameObject.active)
            return (other != null && !other.gameObject.active) ? 0 : 1;

        if (other == null || !other.gameObject.active)
            return -1;

        // Ascending offset, so the item closest to the centre sorts first.
        return this.CenterOffset.CompareTo(other.CenterOffset);
    }
}

/// <summary>
/// Scales an item from maxScale toward minScale by its distance from the list origin, capped at one
/// world unit, every frame with no change check.
/// </summary>
[RequireComponent(typeof(UIListItemContainer))]
public class BsUIScrollListItemSizer : MonoBehaviour
{
    public Vector3          minScale = new Vector3(0.75f, 0.75f, 1.0f);
    public Vector3          maxScale = Vector3.one;
    private float dPos = 0.0f;

    UIListItemContainer listItemContainer;

    void Start()
    {
        listItemContainer = GetComponent<UIListItemContainer>();
    }


    void Update()
    {

        UIScrollList scrollList = listItemContainer.GetScrollList();

        if (scrollList == null)
            return;

        if (scrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
        {
            dPos = Mathf.Min(Mathf.Abs(transform.position.y - scrollList.transform.position.y), 1.0f);
        }
        else
        {
            dPos = Mathf.Min(Mathf.Abs(transform.position.x - scrollList.transform.position.x), 1.0f);
        }

        transform.localScale = Vector3.Lerp(maxScale, minScale, dPos);
    }
}
