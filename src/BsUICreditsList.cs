/*
 * Builds a scrolling credits list and rolls it with an iTween value tween. On the first
 * StartCredits it loads entries from the cached CMS object, skips entries limited to a platform
 * that does not match, and adds a title item and a names item for each entry. The tween moves the
 * scroll position from 0 to 1 over 60 unscaled seconds through OnUpdateScrollPos. A tap stops the
 * tween, and Update resumes it from the current position once ResumeRollingAfterSeconds pass with
 * no further tap.
 */
using System.Collections.Generic;
using UnityEngine;

public class BsUICreditsList : MonoBehaviour
{
    public class CreditsEntry
    {
        public string Title;
        public string[] Names;
        /// <summary>
        /// Only "Tegra" and "iOS" restrict an entry. Any other value, including null, shows the
        /// entry on every platform, because the switch has no default case.
        /// </summary>
        public string LimitedTo;
    }

    public UIScrollList scrollList;
    public UIListItemContainer prefabTitle;
    public UIListItemContainer prefabTitleNoNames;
    public UIListItemContainer prefabNames;
    public CreditsEntry[] creditsData;
    public float ResumeRollingAfterSeconds = 10.0f;
    public bool RollOnStart = false;

    /// <summary>
    /// A shared tween name lets StopByName cancel either the first roll or a resumed one.
    /// </summary>
    public const string ANIM_SCROLL = "BsUICreditsList_AnimScroll";
    
    List<UIListItemContainer> titleList;
    List<UIListItemContainer> namesList;
    /// <summary>
    /// Makes sure the list items are built only once, however many times StartCredits is called.
    /// </summary>
    bool initialized = false;
    bool resumeRolling = false;
    float resumeRollingTimer = 0;

    void Start()
    {
        if (RollOnStart)
        {
            StartCredits();
        }
    }

    public void Update()
    {
        if (resumeRolling)
        {
            resumeRollingTimer -= Time.deltaTime;

            if (resumeRollingTimer <= 0.0f)
            {
                // The resumed tween still takes 60 seconds for whatever distance is left. Resuming
                // from 0.5 therefore scrolls at half the original speed.
                iTween.ValueTo(gameObject,
                    iTween.Hash("name", ANIM_SCROLL,
                    "from", scrollList.ScrollPosition,
                    "to", 1.0f,
                    "time", 60.0f,
                    "ignoretimescale", true,
                    "onupdatetarget", gameObject,
                    "onupdate", "OnUpdateScrollPos",
                    "easetype", TweenArgs.EaseType.linear
                    ));
                resumeRolling = false;
                Debug.Log("restarting scroll");
            }
        }
    }

    void OnDisable()
    {
        // The input delegate is removed on both disable and destroy; StartCredits adds it again.
        scrollList.RemoveInputDelegate(OnScrollListInput);
    }

    protected virtual void OnDestroy() {
        scrollList.RemoveInputDelegate(OnScrollListInput);
    }

    void Initialize()
    {
        // Replaces any inspector-assigned creditsData with the cached CMS object.
        creditsData = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<CreditsEntry[]>("Credits", "credits.txt", "Credits/credits", SyberioUtils.IOSettings.Json);

        if (titleList == null)
        {
            titleList = new List<UIListItemContainer>();
        }

        if (namesList == null)
        {
            namesList = new List<UIListItemContainer>();
        }

        // Quality is null when no settings singleton exists, and then every platform-limited entry
        // is skipped.
        PlatformQualitySettings quality = SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists ? SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance : null;
        foreach (CreditsEntry entry in creditsData)
        {
            switch (entry.LimitedTo)
            {
                case "Tegra":
                    if (null == quality || !quality.IsTegra)
                    {
                        // Inside the switch, continue moves on to the next entry of the foreach
                        // loop.
                        continue;
                    }
                    break;
                case "iOS":
                    if (null == quality || quality.OperatingSystem != PlatformQualitySettings.OS.iOS)
                    {
                        continue;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(entry.Title))
            {
                UIListItemContainer titleContainer;
                // A title with names uses the title prefab; a title without names uses the
                // no-names prefab.
                if (entry.Names != null && entry.Names.Length > 0)
                {
                    titleContainer = (UIListItemContainer)Instantiate(prefabTitle);
                }
                else
                {
                    titleContainer = (UIListItemContainer)Instantiate(prefabTitleNoNames);
                }
                titleContainer.GetComponentInChildren<SpriteText>().Text = entry.Title;
                titleList.Add(titleContainer);
                scrollList.AddItem(titleContainer);
            }
            if (entry.Names != null && entry.Names.Length > 0)
            {
                UIListItemContainer namesContainer = (UIListItemContainer)Instantiate(prefabNames);
                string names = string.Empty;
                foreach (string name in entry.Names)
                {
                    // Every name gets a trailing newline, so {"A","B"} becomes "A\nB\n".
                    names += name + '\n';
                }
                namesContainer.GetComponentInChildren<SpriteText>().Text = names;
                namesList.Add(namesContainer);
                scrollList.AddItem(namesContainer);
            }
        }
        initialized = true;
    }

    public void StartCredits()
    {
        if (!initialized)
        {
            Initialize();
        }

        // Stops any running roll and returns to the top before starting a fresh one.
        iTween.StopByName(ANIM_SCROLL);
        scrollList.ScrollPosition = 0;
        resumeRolling = false;
        iTween.ValueTo(gameObject,
            iTween.Hash("name", ANIM_SCROLL,
                "from", 0.0f,
                "to", 1.0f,
                "time", 60.0f,
                "ignoretimescale", true,
                "onupdatetarget", gameObject,
                "onupdate", "OnUpdateScrollPos",
                "easetype", TweenArgs.EaseType.linear
            ));
        scrollList.SetInputDelegate(OnScrollListInput);
    }

    public void OnUpdateScrollPos(float val)
    {
        scrollList.ScrollPosition = val;
    }

    public void OnScrollListInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            if (!resumeRolling)
            {
                iTween.StopByName(ANIM_SCROLL);
                resumeRolling = true;
            }
            // Each tap resets the timer, so rolling resumes only after a full quiet period with no
            // taps.
            resumeRollingTimer = ResumeRollingAfterSeconds;
        }
    }
}
