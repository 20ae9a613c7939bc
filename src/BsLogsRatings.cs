/*
 * Runs the ratings page of the logs menu, switching between an episode-wide view and the ratings
 * of one chapter. On first show it builds six chapter buttons, and on each show it inserts them
 * into the shared chapters list just below this page's own entry and resets to the episode view;
 * on hide it takes them out again. SetState fills the ratings panel and the title.
 * UpdateChapterButtonStates then enables only unlocked chapters and wires each one to its
 * OnChapterN handler by name, so those handler names must keep matching.
 */
using System.Collections.Generic;
using UnityEngine;

public class BsLogsRatings : BsLogsPage
{
    public UIScrollList ChaptersList;
    public Color HighlightColor = new Color(1.0f, 0.75f, 0.16f, 1.0f);
    public Color NormalColor = Color.white;
    public Color DisabledColor = Color.grey;

    [HideInInspector]
    public RatingState CurrentState;

    [HideInInspector]
    public BsChapters CurrentChapter;

    public BsRatingsPopulateChapter RatingsChapter;

    /// <summary>
    /// Tracks whether the buttons are currently inside ChaptersList, so each show inserts them once
    /// and each hide removes them once.
    /// </summary>
    private bool chapterButtonsAdded;

    /// <summary>
    /// Null until the first show, then reused for every later show.
    /// </summary>
    private List<ChapterButtonData> chapterButtons;

    public enum RatingState
    {
        EPISODE = 0,
        CHAPTER,
        COUNT
    }

    private class ChapterButtonData
    {
        public UIListItemContainer Container;
        public SpriteText Label;
        public UIButton3D Button;

    }

    private void Awake()
    {
        TitleText = null;
    }

    private void CreateChapterButton(int chapterId)
    {
        ChapterButtonData button = new ChapterButtonData();

        // If the instantiated prefab is not a UIListItemContainer, the as-cast yields null and
        // that chapter gets no button, so the list can hold fewer than six entries.
        button.Container = Instantiate(BsLogsMenu.Instance.SmallButtonPrefab) as UIListItemContainer;
        if (null != button.Container)
        {
            // The same button objects are reused on every show, so they are kept alive across
            // scene loads.
            DontDestroyOnLoad(button.Container.gameObject);

            button.Label = button.Container.GetComponentInChildren<SpriteText>();
            if (null != button.Label)
            {
                button.Label.Text = "#HEADING_CHAPTER# " + chapterId;
            }

            button.Button = button.Container.GetComponentInChildren<UIButton3D>();

            chapterButtons.Add(button);
        }
    }

    public override void OnShow()
    {
        if (null == chapterButtons)
        {
            chapterButtons = new List<ChapterButtonData>();
            for (int i = 1; i <= 6; i++)
            {
                CreateChapterButton(i);
            }
        }

        // add chapter buttons
        if (!chapterButtonsAdded && null != ChaptersList)
        {
            // The buttons go directly after this page's entry; if that entry sits at position 2,
            // the buttons land at 3 through 8 in order.
            int insertIndex = ChaptersList.GetItemPositionInList(ParentListObject);
            foreach (ChapterButtonData button in chapterButtons)
            {
                ChaptersList.InsertItem(button.Container, ++insertIndex);
            }

            chapterButtonsAdded = true;
        }

        // Every show starts from the episode view, whatever chapter was last selected.
        SetState(RatingState.EPISODE, BsChapters.Count);

        base.OnShow();
    }

    public override void OnHide()
    {
        // remove chapter buttons
        if (chapterButtonsAdded)
        {
            foreach (ChapterButtonData button in chapterButtons)
            {
                ChaptersList.RemoveItem(button.Container, false);
            }

            chapterButtonsAdded = false;
        }

        base.OnHide();
    }

    /// <summary>
    /// chapter is only read in the CHAPTER state, and the episode view passes the default Count.
    /// </summary>
    public void SetState(RatingState state, BsChapters chapter = BsChapters.Count)
    {
        CurrentState = state;

        switch (CurrentState)
        {
            case RatingState.EPISODE:
                RatingsChapter.PopulateEpisodeData();
                TitleSprite.Text = "#LOGS_RATING_EPISODES#";
                UpdateChapterButtonStates(-1);
                break;

            case RatingState.CHAPTER:
                if (SyberioAnalyticsManager.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogEvent("Show " + chapter.ToString() + " Ratings", "UI", "Show", "Logs Menu", null);
                }

                CurrentChapter = chapter;
                RatingsChapter.PopulateData(CurrentChapter, false, true);
                // The title number is the chapter's numeric value plus one, so a value of 0
                // displays as 1.
                TitleSprite.Text = string.Format(SyberioLocalizationManager.SLocalizeString("#LOGS_RATINGS_CHAPTERS#"), (int)CurrentChapter + 1);
                UpdateChapterButtonStates((int)CurrentChapter);
                break;
        }
    }

    /// <summary>
    /// selectedChapter is a zero-based button index. The value -1 means no chapter is selected, and
    /// it highlights this page's parent label instead.
    /// </summary>
    public void UpdateChapterButtonStates(int selectedChapter = -1)
    {
        int index = 0;
        int unlockedChapter = (int)BSPlayerStats.Instance.HighestUnlockedChapter;
        foreach (ChapterButtonData button in chapterButtons)
        {
            // For example, with HighestUnlockedChapter at 3, buttons 0 to 2 are enabled and call
            // OnChapter1 to OnChapter3, while buttons 3 to 5 are greyed out and have no handler.
            if (index < unlockedChapter)
            {
                // enable the button
                button.Button.controlIsEnabled = true;
                button.Button.scriptWithMethodToInvoke = this;
                // Index 0 maps to OnChapter1, and the button invokes the method by this name on
                // this component.
                button.Button.methodToInvoke = "OnChapter" + (index + 1);

                // change the text colour, depending on if the chapter is selected
                if (selectedChapter == index)
                {
                    button.Label.SetColor(HighlightColor);
                }
                else
                {
                    button.Label.SetColor(NormalColor);
                }
            }
            else
            {
                // disable the button
                button.Button.controlIsEnabled = false;
                button.Label.SetColor(DisabledColor);
                button.Button.scriptWithMethodToInvoke = null;
                button.Button.methodToInvoke = null;
            }

            index++;
        }

        BsLogsMenu parentMenu = BsLogsMenu.Instance;
        if (null != ParentLabel)
        {
            ParentLabel.SetColor((selectedChapter < 0) ? parentMenu.HighlightColor : parentMenu.NormalColor);
        }
    }

    private void OnEpisode()
    {
        SetState(RatingState.EPISODE, BsChapters.Count);
    }

    /// <summary>
    /// No direct callers exist here; these handlers are reached through the method names set in
    /// UpdateChapterButtonStates.
    /// </summary>
    private void OnChapter1()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP1);
    }

    private void OnChapter2()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP2);
    }
    private void OnChapter3()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP3);
    }
    private void OnChapter4()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP4);
    }
    private void OnChapter5()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP5);
    }
    private void OnChapter6()
    {
        SetState(RatingState.CHAPTER, BsChapters.EP1_CP6);
    }
}
