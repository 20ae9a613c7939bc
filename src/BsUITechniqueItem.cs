/*
 * List item tagged with a BsTechniques value, Count until set.
 */
using UnityEngine;

public class BsUITechniqueItem : UIListItem
{
    public BsTechniques Type = BsTechniques.Count;
}
