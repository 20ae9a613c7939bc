/*
 * Holds inspector references for an episode rating display, but PopulateData only logs an error
 * and fills in nothing.
 */
using UnityEngine;

public class BsRatingsPopulateEpisode : MonoBehaviour 
{
    public SpriteText Total;
    public UIStateToggleBtn RankEasy;
    public UIStateToggleBtn RankMedium;
    public UIStateToggleBtn RankHard;
    public SpriteText RankText;
    UIStateToggleBtn rank;

    public void PopulateData()
    {
        Debug.LogError("ERROR! Calling PopulateData method on depricated class: BsRatingsPopulateEpisode");
    }
}
