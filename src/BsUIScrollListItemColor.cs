/*
 * Each frame fades the item's sprite and text from maxColor toward minColor, by its distance from
 * the scroll list's origin along the list's axis, capped at one world unit.
 */
using UnityEngine;

[RequireComponent(typeof(UIListItemContainer))]
public class BsUIScrollListItemColor : MonoBehaviour
{

    public Color            minColor = Color.gray;
    public Color            maxColor = Color.white;
    public float             exp = 1.0f;
    public SpriteRoot         sprite;
    public SpriteText       spriteText;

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

        if (spriteText == null && sprite == null)
            return;

        float dPos;
        if (scrollList.orientation == UIScrollList.ORIENTATION.HORIZONTAL)
        {
            // For example, an item 0.25 units off gets a colour a quarter of the way to minColor,
            // and an item 1 unit or more off gets minColor.
            dPos = Mathf.Min(Mathf.Abs(transform.position.x - scrollList.transform.position.x), 1.0f);
        }
        else
        {
            dPos = Mathf.Min(Mathf.Abs(transform.position.y - scrollList.transform.position.y), 1.0f);
        }

        if (sprite != null)
        {
            sprite.SetColor(Color.Lerp(maxColor, minColor, dPos));
        }

        if (spriteText != null)
        {
            spriteText.SetColor(Color.Lerp(maxColor, minColor, dPos));
        }


    }
}
