/*
 * Fills a per-chapter score table. For chapter indices 0 through 5 it reads the current and best
 * scores from the player stats singleton and writes each one into the matching CurrentValue and
 * BestValue label.
 */
using UnityEngine;

public class BsRatingsPopulateSummary : MonoBehaviour
{
    public GameObject[] ChapterRow = new GameObject[0];
    public SpriteText[] CurrentValue = new SpriteText[0];
    public SpriteText[] BestValue = new SpriteText[0];

    public void PopulateData()
    {
        BsGUIManager.Log("Populate data summary");
        float currentTotal = 0;
        float bestTotal = 0;
        // Both label arrays are indexed by chapter number, so each needs at least six entries;
        // with the empty default arrays the first assignment throws.
        for (int i = 0; i < 6; i++)
        {
            float current = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetCurrentScore((BsChapters)i);
            CurrentValue[i].Text = current.ToString();
            currentTotal += current;

            float best = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetBestScore((BsChapters)i);
            BestValue[i].Text = best.ToString();
            bestTotal += best;
        }
    }
}
