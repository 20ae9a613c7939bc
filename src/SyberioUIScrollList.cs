/*
 * Tracks which list item sits nearest the current scroll position. CalcMiddelItem starts from the
 * item whose index matches the scroll fraction, checks the next item, then walks forward or
 * backward while the distance keeps shrinking.
 */
using UnityEngine;

public class SyberioUIScrollList : UIScrollList {

    public IUIListObject MiddelItem { get; set; }
    private float prevScrollPos = 0f;
    private float SnapThreshold = 0.01f;

    public bool IsScrolling() {
        return isScrolling;
    }

    /// <summary>
    /// Recomputes the centred item when none is set yet, or after scrollPos has moved by SnapThreshold
    /// (0.01) since the last recomputation.
    /// </summary>
    public void UpdateMiddelItem() {
        if (MiddelItem == null || Mathf.Abs(scrollPos - prevScrollPos) >= SnapThreshold) {
            prevScrollPos = scrollPos;
            CalcMiddelItem();
        }
    }

    protected void CalcMiddelItem() {
        float closestDist = 100000000f;
        float newDistance;
        IUIListObject item = null;
        IUIListObject peekaheadItem = null;
        int lookaheadIncrease = 1;

        // With no items, MiddelItem keeps its previous value, which may be null.
        if (items.Count < 1) {
            return;
        }

        float scrollPercent = scrollPos;

        // At or past either end, the first or last item is chosen directly, without measuring
        // distances.
        if (scrollPercent >= 1f || scrollPercent <= 0f) {
            if (scrollPercent <= 0f) {
                MiddelItem = GetItem(0);
            } else {
                MiddelItem = GetItem(items.Count - 1);
            }
            return;
        }

        // Starting guess from the scroll fraction. Example: 5 items at scrollPos 0.6 gives 4 × 0.6
        // = 2.4, so index 2.
        int testIdx = (int)Mathf.Clamp((items.Count - 1) * scrollPercent, 0, items.Count - 1);

        if (orientation == ORIENTATION.HORIZONTAL) {
            float mod = ((direction == DIRECTION.TtoB_LtoR) ? (-1f) : (1f));
            item = items[testIdx];
            // Distance is zero when the item's offset, as a fraction of amtOfPlay, cancels the
            // scroll fraction. Example with mod −1: amtOfPlay 400 and scroll 0.5 make an item at x
            // = 200 give |0.5 − 0.5| = 0.
            closestDist = Mathf.Abs(scrollPercent + mod * item.transform.localPosition.x / amtOfPlay);
            // If the next item is closer, the search moves to it and keeps stepping forward.
            // Otherwise, or at the last index, it steps backward instead.
            if ((testIdx + lookaheadIncrease) < items.Count) {
                peekaheadItem = items[testIdx + lookaheadIncrease];
                newDistance = Mathf.Abs(scrollPercent + mod * peekaheadItem.transform.localPosition.x / amtOfPlay);
                if (newDistance < closestDist) {
                    closestDist = newDistance;
                    item = peekaheadItem;
                    testIdx += lookaheadIncrease;
                } else {
                    lookaheadIncrease = -1;
                }
            } else {
                lookaheadIncrease = -1;
            }
            // Stops at the first item that is not closer. This finds the nearest item only if
            // distances fall and then rise along the list.
            for (int x = testIdx + lookaheadIncrease; x > -1 && x < items.Count; x += lookaheadIncrease) {
                newDistance = Mathf.Abs(scrollPercent + mod * items[x].transform.localPosition.x / amtOfPlay);
                if (newDistance < closestDist) {
                    closestDist = newDistance;
                    item = items[x];
                } else {
                    break;
                }
            }
            MiddelItem = item;
        } else if (orientation == ORIENTATION.VERTICAL) {
            // The signs are the reverse of the horizontal case. Otherwise the search is the same,
            // using localPosition.y.
            float mod = ((direction == DIRECTION.TtoB_LtoR) ? (1f) : (-1f));
            item = items[testIdx];
            closestDist = Mathf.Abs(scrollPercent + mod * item.transform.localPosition.y / amtOfPlay);
            if ((testIdx + lookaheadIncrease) < items.Count) {
                peekaheadItem = items[testIdx + lookaheadIncrease];
                newDistance = Mathf.Abs(scrollPercent + mod * peekaheadItem.transform.localPosition.y / amtOfPlay);
                if (newDistance < closestDist) {
                    closestDist = newDistance;
                    item = peekaheadItem;
                    testIdx += lookaheadIncrease;
                } else {
                    lookaheadIncrease = -1;
                }
            } else {
                lookaheadIncrease = -1;
            }
            for (int x = testIdx + lookaheadIncrease; x > -1 && x < items.Count; x += lookaheadIncrease) {
                newDistance = Mathf.Abs(scrollPercent + mod * items[x].transform.localPosition.y / amtOfPlay);
                if (newDistance < closestDist) {
                    closestDist = newDistance;
                    item = items[x];
                } else {
                    break;
                }
            }
            MiddelItem = item;
        }

    }

}
