/*
 * Drives the leaderboard page of the logs menu. It builds one selectable button per leaderboard id
 * and inserts those buttons into the left list just below its own menu entry while the page is
 * shown. It then shows ranked score rows for the selected board. Selecting a board first redraws
 * any scores cached for it, then calls UpdateRecords. UpdateRecords raises a cancellable wait
 * dialog and runs a delayed coroutine that passes shuffled sample scores to
 * ScoresReceivedDelegate. The updatingRecords flag, shared by every path, allows only one fetch at
 * a time, and each success, failure or cancel path clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BsLogsLeaderboards : BsLogsPage
{
  private const string MessageboxTitle = "- Please Wait -";
  private const string MessageboxMessage = "Fetching leaderboard data";
  /// <summary>
  /// Exclusive upper bound on the integer value of the ids that get buttons in OnShow; it is also
  /// the initial list capacity.
  /// </summary>
  private const int LeaderboardIdCount = 6;

  public UIScrollList ListLeaderboardButtons;
  public UIListItemContainer LeaderboardButtonPrefab;

  public UIScrollList ListRankButtons;
  public UIListItemContainer RankButtonPrefab;

  public UIButton3D FilterTopButton;
  public UIButton3D FilterNearbyButton;

  public bool FakeFailedUpdate;
  public bool FakeCancelledUpdate;

  /// <summary>
  /// Seconds of real time the sample-data coroutine waits before delivering scores.
  /// </summary>
  public float TestDelay = 1.0f;

  private BsLeaderboard.LeaderboardId currentLeaderboardId;
  private LeaderboardButtonData currentLeaderboardButtonData;
  /// <summary>
  /// Starts as Nearby, the first enum value, until a filter button is pressed.
  /// </summary>
  private Filter currentFilter;
  /// <summary>
  /// True while a fetch is running; UpdateRecords returns early while it is set, so every
  /// completion, error and cancel path must clear it.
  /// </summary>
  private bool updatingRecords = false;
  /// <summary>
  /// Copy of currentLeaderboardId taken when a fetch starts, so a late result can be checked
  /// against the board selected when it arrives.
  /// </summary>
  private BsLeaderboard.LeaderboardId requestedLeaderboardId;
  /// <summary>
  /// Set only after a successful sign-in asks for the board list, so LeaderboardsReceivedDelegate
  /// acts on that one reply.
  /// </summary>
  private bool requestedLeaderboards = false;

  private List<LeaderboardButtonData> leaderboardButtons;
  /// <summary>
  /// Tracks whether the buttons are currently inside ListLeaderboardButtons, so OnShow inserts them
  /// once and OnHide removes them once.
  /// </summary>
  private bool leaderboardButtonsAdded = false;

  private LeaderboardScore[] scores;
  /// <summary>
  /// Pool of rank row containers that PopulateRanks grows on demand and reuses on later redraws.
  /// </summary>
  private List<UIListItemContainer> rankItems;

  /// <summary>
  /// Eighteen sample rows with ids 0 to 17 and values 10 to 180, served after a shuffle.
  /// </summary>
  private LeaderboardScore[] testData = new LeaderboardScore[]
  {
    new LeaderboardScore("0", "Player0", 10),
    new LeaderboardScore("1", "Player1", 20),
    new LeaderboardScore("2", "Player2", 30),
    new LeaderboardScore("3", "Player3", 40),
    new LeaderboardScore("4", "Player4", 50),
    new LeaderboardScore("5", "Player5", 60),
    new LeaderboardScore("6", "Player6", 70),
    new LeaderboardScore("7", "Player7", 80),
    new LeaderboardScore("8", "Player8", 90),
    new LeaderboardScore("9", "Player9", 100),
    new LeaderboardScore("10", "Player10", 110),
    new LeaderboardScore("11", "Player11", 120),
    new LeaderboardScore("12", "Player12", 130),
    new LeaderboardScore("13", "Player13", 140),
    new LeaderboardScore("14", "Player14", 150),
    new LeaderboardScore("15", "Player15", 160),
    new LeaderboardScore("16", "Player16", 170),
    new LeaderboardScore("17", "Player17", 180),
  };

  public void Start()
  {
    if(GorillaGraphManager.InstanceExists)
    {
    }
  }

  public void OnDestroy()
  {
    if(GorillaGraphManager.InstanceExists)
    {
    }
  }

  public override void OnShow()
  {
    // create the leaderboard buttons
    if(leaderboardButtons == null)
    {
      leaderboardButtons = new List<LeaderboardButtonData>(LeaderboardIdCount);
      // Walks ids upward from MaxEP1PlaythroughScore while the cast value stays below
      // LeaderboardIdCount, so button order follows enum order.
      for(BsLeaderboard.LeaderboardId leaderboardId = BsLeaderboard.LeaderboardId.MaxEP1PlaythroughScore; (int)leaderboardId < LeaderboardIdCount; leaderboardId++)
      {
        CreateLeaderboardButton(leaderboardId);
      }
    }

    // parent leaderboard buttons into leaderboard list control
    if(!leaderboardButtonsAdded && leaderboardButtons != null && null != ListLeaderboardButtons)
    {
      // add the leaderboard list after the 'parent' leaderboard menu item (our logs menu page/tab)
      int index = ListLeaderboardButtons.GetItemPositionInList(ParentListObject);
      // Pre-increment puts the first button one slot below the parent entry; with the parent at
      // position 2, the buttons land at 3, 4, 5 and so on.
      foreach(LeaderboardButtonData data in leaderboardButtons)
      {
        ListLeaderboardButtons.InsertItem(data.Container, ++index);
      }
      leaderboardButtonsAdded = true;
    }

    // default to first leaderboard
    if(leaderboardButtons != null && leaderboardButtons.Count > 0)
    {
      // Selecting the first board already starts a fetch inside UpdateLeaderboardButtonStates, so
      // the UpdateRecords call below normally returns early on the busy flag.
      UpdateLeaderboardButtonStates(leaderboardButtons[0].Button);
    }
    else
    {
      // With no board buttons there is nothing to select, so only the rank list is cleared and the
      // parent label is highlighted.
      UpdateLeaderboardButtonStates();
    }

    // hook up events
    if(null != FilterNearbyButton)
    {
      // Added here on each show and removed in OnHide, keeping the registrations paired across
      // repeated visits.
      FilterNearbyButton.AddInputDelegate(FilterNearbyButtonInputDelegate);
    }
    if(null != FilterTopButton)
    {
      FilterTopButton.AddInputDelegate(FilterTopButtonInputDelegate);
    }

    // show empty leaderboard
    UpdateRecords();
    
    base.OnShow();
  }

  public override void OnHide()
  {
    // remove list items/buttons from hierarchy
    if(leaderboardButtonsAdded)
    {
      // Detaches each container from the list; the buttons stay in leaderboardButtons and are
      // reinserted on the next show.
      foreach(LeaderboardButtonData data in leaderboardButtons)
      {
        ListLeaderboardButtons.RemoveItem(data.Container, false);
      }
      leaderboardButtonsAdded = false;
    }

    // remove events
    if(null != FilterNearbyButton)
    {
      FilterNearbyButton.RemoveInputDelegate(FilterNearbyButtonInputDelegate);
    }
    if(null != FilterTopButton)
    {
      FilterTopButton.RemoveInputDelegate(FilterTopButtonInputDelegate);
    }

    base.OnHide();
  }


  /// <summary>
  /// Shuffle comparer: identical user ids compare equal, and any other pair gets -1 or 0 at random,
  /// because Unity's integer Random.Range excludes its upper bound.
  /// </summary>
  public static int TestRandomComparer(LeaderboardScore item1, LeaderboardScore item2)
  {
    return item1.UserId == item2.UserId ? 0 : Random.Range(-1,1);
  }

  private IEnumerator GetTestDataCoroutine()
  {
    // Waits in real time, so the delay still elapses when the time scale is zero.
    yield return GorillaGraphManager.Instance.StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(TestDelay));

    // The list copies references, so the SortValue writes below also change the shared testData
    // entries.
    List<LeaderboardScore> data = new List<LeaderboardScore>(testData);
    data.Sort(TestRandomComparer);

    // Each row's rank becomes its shuffled position, starting at 0.
    int sortId = 0;
    foreach(LeaderboardScore rowData in data)
    {
      rowData.SortValue = sortId++; // passed rank in our sample
    }

    // Delivers the rows the way a real fetch would, which closes the dialog and clears the busy
    // flag.
    ScoresReceivedDelegate(GorillaGraphManager.Result.Success, data.ToArray());
  }

  public void UpdateRecords()
  {
    // Refuses a second fetch while one is running, and does nothing without the graph manager,
    // which hosts the coroutine.
    if(updatingRecords == true || !GorillaGraphManager.InstanceExists)
    {
      return;
    }

    updatingRecords = true;
    requestedLeaderboardId = currentLeaderboardId;

    // pop up dialog that says we're updating scores
    // cancelling before completion calls a callback to MessageBoxButtonDelegate
    if(BsMessageDialog.InstanceExists)
    {
      // Cancel only clears the busy flag; the coroutine keeps running and its result is still
      // applied.
      BsMessageDialog.Instance.Show(MessageboxTitle, MessageboxMessage, BsMessageDialog.ButtonCombination.Cancel, null, MessageBoxButtonDelegate, false);
    }

    GorillaGraphManager.Instance.StartCoroutine(GetTestDataCoroutine());
  }

  
  // We use this to communicate back that the user cancelled our message box that they were waiting
  // to update scores. Otherwise, we can lock out the UI if we don't respond to the cancel and dismiss.
  private void MessageBoxButtonDelegate()
  {
    updatingRecords = false;
  }
  
  private void FilterTopButtonInputDelegate(ref POINTER_INFO ptr)
  {
    // The filter changes on any pointer event, but a fetch starts only on a tap.
    currentFilter = Filter.Top;
    if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
    {
      UpdateRecords();
    }
  }

  private void FilterNearbyButtonInputDelegate(ref POINTER_INFO ptr)
  {
    currentFilter = Filter.Nearby;
    if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
    {
      UpdateRecords();
    }
  }

  private void SignInDelegate(GorillaGraphManager.Result result)
  {
    // Unsubscribes first, so each sign-in attempt is handled once.
    GorillaGraphManager.Instance.OnSignInComplete -= SignInDelegate;

    if(result == GorillaGraphManager.Result.Success)
    {
      requestedLeaderboards = true;
      GorillaGraphManager.Instance.FetchLeaderboards();
    }
    else
    {
      updatingRecords = false;

      if(BsMessageDialog.InstanceExists)
      {
        BsMessageDialog.Instance.Show("- Error -", "Not Signed in to GorillaGraph", BsMessageDialog.ButtonCombination.Ok, MessageBoxButtonDelegate);
      }
    }
  }

  private void LeaderboardsReceivedDelegate(GorillaGraphManager.Result result)
  {
    // ignore if we didn't request (ex: user cancelled sign in)
    if(!requestedLeaderboards)
    {
      return;
    }
    
    // Cleared before branching, so a repeated reply is ignored.
    requestedLeaderboards = false;

    if(result == GorillaGraphManager.Result.Success)
    {
      if(currentFilter == Filter.Top)
      {
        // Board ids are sent as the lower-cased enum name, e.g. MaxEP1PlaythroughScore becomes
        // maxep1playthroughscore.
        GorillaGraphManager.Instance.FetchTopScoresForLeaderboard(currentLeaderboardId.ToString().ToLower());
      }
      else
      {
        GorillaGraphManager.Instance.FetchNearbyScoresForLeaderboard(currentLeaderboardId.ToString().ToLower());
      }
    }
    else
    {
      if(BsMessageDialog.InstanceExists)
      {
        BsMessageDialog.Instance.Show("- Error -", "Failed to get leaderboard data", BsMessageDialog.ButtonCombination.Ok, MessageBoxButtonDelegate);
      }
      updatingRecords = false;
    }
  }

  private void ScoresReceivedDelegate(GorillaGraphManager.Result result, LeaderboardScore[] scores)
  {   
    // The wait dialog is closed on every outcome, including a result that arrives after a cancel.
    if(BsMessageDialog.InstanceExists)
    {
      BsMessageDialog.Instance.Hide();
    }

    if(result == GorillaGraphManager.Result.Success)
    {
      // Rows are applied only if the board selected now is the one that was requested, so
      // switching boards mid-fetch drops the stale rows; the parameter shadows the scores field.
      if(currentLeaderboardButtonData != null && currentLeaderboardButtonData.LeaderboardId == requestedLeaderboardId)
      {
        currentLeaderboardButtonData.Scores = scores;
        PopulateRanks(scores);
      }
    }
    else
    {
      if(BsMessageDialog.InstanceExists)
      {
        BsMessageDialog.Instance.Show("- Error -", "Failed to get leaderboard data", BsMessageDialog.ButtonCombination.Ok, MessageBoxButtonDelegate);
      }
    }
    updatingRecords = false;
  }

  private void LeaderboardButtonInputDelegate(ref POINTER_INFO ptr)
  {
    if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
    {
      // The tapped object is matched by reference against each stored button.
      UpdateLeaderboardButtonStates(ptr.targetObj as UIButton3D);
    }
  }

  private void CreateLeaderboardButton(BsLeaderboard.LeaderboardId leaderboardId)
  {
    var buttonData = new LeaderboardButtonData();
    buttonData.LeaderboardId = leaderboardId;

    buttonData.Container = Instantiate(LeaderboardButtonPrefab) as UIListItemContainer;
    if(null != buttonData.Container)
    {
      // Kept across scene loads because every later show reuses the same buttons.
      DontDestroyOnLoad(buttonData.Container.gameObject);

      buttonData.Label = buttonData.Container.GetComponentInChildren<SpriteText>();
      if(null != buttonData.Label)
      {
        // The visible text comes from GetLeaderboardIdString, not the enum name used for fetches.
        buttonData.Label.Text = BsLeaderboard.GetLeaderboardIdString(leaderboardId);
      }

      buttonData.Button = buttonData.Container.GetComponentInChildren<UIButton3D>();
      if(null != buttonData.Button)
      {
        buttonData.Button.AddInputDelegate(LeaderboardButtonInputDelegate);
      }
    }

    leaderboardButtons.Add(buttonData);
  }

  public void UpdateLeaderboardButtonStates(UIButton3D selectedButton = null)
  {
    if(null != ListRankButtons)
    {
      // Cleared first, so a board without cached scores shows an empty list until its fetch
      // returns.
      ListRankButtons.ClearList(false);
    }

    // Reset so that a selection matching no entry leaves no current board; PopulateRanks and
    // ScoresReceivedDelegate then skip their rows.
    currentLeaderboardButtonData = null;

    BsLogsMenu menu = BsLogsMenu.Instance;

    foreach(LeaderboardButtonData data in leaderboardButtons)
    {
      if(data.Button == selectedButton)
      {
        currentLeaderboardButtonData = data;
        data.Label.SetColor(menu.HighlightColor);

        if(data.Scores != null)
        {
          // Cached rows are shown at once and replaced when the refresh below delivers new ones.
          PopulateRanks(data.Scores);
        }

        currentLeaderboardId = data.LeaderboardId;
        UpdateRecords();

        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("Show Leaderboard "+currentLeaderboardId.ToString(), "UI", "Show", "Logs Menu", null);
        }
      }
      else
      {
        data.Label.SetColor(menu.NormalColor);
      }
    }

    if(null != ParentLabel)
    {
      // The parent menu label is highlighted only when no board is selected.
      ParentLabel.SetColor((null == selectedButton) ? menu.HighlightColor : menu.NormalColor);
    }
  }

  private void PopulateRanks(LeaderboardScore[] scores)
  {
    if(null != ListRankButtons)
    {
      ListRankButtons.ClearList(false);

      if(currentLeaderboardButtonData != null)
      {
        int count = scores.Length;

        // The pool is sized to the first result set and only grows after that.
        if(rankItems == null)
        {
          rankItems = new List<UIListItemContainer>(count);
        }

        int rankItemsCount = rankItems.Count;

        UIListItemContainer rankItem = null;
        // Rows beyond the pool size are created and pooled. For example, with 5 pooled and 8
        // scores, 5 rows are rewritten and 3 created, leaving 8 pooled. A later 3-score result
        // reuses the first 3 and leaves 5 out of the list.
        for(int i = 0; i < count; i++)
        {
          if(i < rankItemsCount)
          {
            // update existing entry
            rankItem = rankItems[i];
            rankItem.GetComponent<BsLeaderboardRow>().ApplyScore(currentLeaderboardButtonData.LeaderboardId, scores[i]);
          }
          else
          {
            // add entry
            rankItem = Instantiate(RankButtonPrefab) as UIListItemContainer;
            if(null != rankItem)
            {
              BsLeaderboardRow row = rankItem.GetComponent<BsLeaderboardRow>();
              row.ApplyScore(currentLeaderboardButtonData.LeaderboardId, scores[i]);
              rankItems.Add(rankItem);
            }
          }
          ListRankButtons.AddItem(rankItem);
        }
      }
    }
  }

  /// <summary>
  /// One leaderboard entry; the value is stored as the text of the integer, and the timestamp is
  /// the local time of construction.
  /// </summary>
  public class LeaderboardScore
  {
    public string UserId { get; private set; }
    public string UserName { get; private set; }
    /// <summary>
    /// The only property that can be set after construction; the sample coroutine writes each row's
    /// rank here.
    /// </summary>
    public int SortValue { get; set; }
    public System.DateTime Timestamp {get; private set;}
    public object Value { get; private set; }

    public LeaderboardScore(string userId, string userName, int val)
    {
      UserId = userId;
      Value = val.ToString();
      UserName = userName;
      Timestamp = System.DateTime.Now;
    }
  }

  /// <summary>
  /// The button parts for one board, plus the last scores received for it, which stay cached across
  /// selections and hides.
  /// </summary>
  private class LeaderboardButtonData
  {
    public BsLeaderboard.LeaderboardId LeaderboardId;
    public UIListItemContainer Container;
    public UIButton3D Button;
    public SpriteText Label;
    public LeaderboardScore[] Scores;
  }

  public enum Filter
  {
    Nearby,
    Top,
    Count,
  }
}
