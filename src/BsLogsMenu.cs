/*
 * Runs the logs menu as a scene singleton: Awake registers the instance and OnDestroy clears it.
 * Showing the menu brings in the child panels, selects help, enables the episode button once a
 * chapter is unlocked, switches the HUD and listens for sign-in. The left button list is built
 * once, on the first UpdateMenuState call after Start. Each button calls a method of this class by
 * name, that method calls SetState, and UpdateMenuState then brings in the matching content panel
 * and usually runs the page's OnShow. Any completed sign-in switches to the leaderboard state.
 */
using UnityEngine;
using System.Collections.Generic;

public class BsLogsMenu : BsEZGUI
{
  public UIPanel[] ChildPanels;
  public UIScrollList LeftScrollList;

  public UIPanelManager MainContentPanelManager;
  public UIPanel summaryPanel;
  public UIPanel episode1Panel;
  public UIPanel topScoresPanel;
  public UIPanel creditsPanel;
  public UIPanel helpPanel;

  public UIListItemContainer LargeButtonPrefab;
  public UIListItemContainer SmallButtonPrefab;

  /// <summary>
  /// OnShow resets this to HELP every time the menu appears.
  /// </summary>
  public MenuState CurrentState = MenuState.HELP;
  /// <summary>
  /// Pages read HighlightColor and NormalColor through Instance to colour their own labels.
  /// </summary>
  public Color HighlightColor = new Color(1.0f, 0.75f, 0.16f);
  public Color NormalColor = Color.white;
  public Color DisabledColor = Color.grey;

  private UIListItemContainer summaryButton;
  private UIListItemContainer episode1Button;
  private UIListItemContainer topScoresButton;
  private UIListItemContainer creditsButton;
  private UIListItemContainer helpButton;
  private SpriteText summaryButtonLabel;
  private SpriteText episode1ButtonLabel;
  private SpriteText creditsButtonLabel;
  private SpriteText helpButtonLabel;

  /// <summary>
  /// Only labels of enabled buttons are tracked for highlighting.
  /// </summary>
  private List<SpriteText> leftListButtonLabels;
  private bool leftScrollListPopulated = false;

  private BsLogsRatings episode1Ratings;
  private BsLogsLeaderboards leaderboards;

  public static BsLogsMenu Instance
  {
    get { return SyberioExplicitSingletonComponent<BsLogsMenu>.Instance; }
    set { SyberioExplicitSingletonComponent<BsLogsMenu>.Instance = value; }
  }

  public static bool InstanceExists 
  {
    get { return SyberioExplicitSingletonComponent<BsLogsMenu>.InstanceExists; } 
  }

  public void SetState(MenuState state)
  {
    CurrentState = state;
    UpdateMenuState();
  }

  /// <summary>
  /// Gives the matching label HighlightColor and every other tracked label NormalColor; a null
  /// label leaves all of them normal.
  /// </summary>
  public void HighlightLeftListButtonLabel(SpriteText label)
  {
    if(leftListButtonLabels != null)
    {
      foreach(SpriteText s in leftListButtonLabels)
      {
        s.SetColor(s == label ? HighlightColor : NormalColor);
      }
    }
  }

  public void UpdateMenuState()
  {
    // leftListButtonLabels
    if(!leftScrollListPopulated && null != LeftScrollList && null != LargeButtonPrefab)
    {
      // Needs the list and prefab, and must run after Start, because episode1Ratings is fetched
      // there; the ratings page can only be linked to its button here, since the list is built
      // only once.
      leftListButtonLabels = new List<SpriteText>();

      // Buttons are appended in this order: help at the top, then episode 1, then credits.
      CreateAndAddLeftListButton(null, ref helpButton, ref helpButtonLabel, "#LOGS_BUTTON_HELP#", "OnHelp");
      CreateAndAddLeftListButton(episode1Ratings, ref episode1Button, ref episode1ButtonLabel, "#LOGS_BUTTON_EPISODE1#", "OnEpisode1");

      CreateAndAddLeftListButton(null, ref creditsButton, ref creditsButtonLabel, "#LOGS_BUTTON_CREDITS#", "OnCredits");

      leftScrollListPopulated = true;
    }

    // Without a built list, a state change only stores CurrentState.
    if(!leftScrollListPopulated)
    {
      return;
    }

    switch(CurrentState)
    {
      case MenuState.SUMMARY:
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("Show Summary", "UI", "Show", "Logs Menu", null);
        }

        HighlightLeftListButtonLabel(summaryButtonLabel);
        MainContentPanelManager.BringIn(summaryPanel);
        summaryPanel.GetComponent<BsLogsPage>().OnShow();
        break;

      case MenuState.EPISODE1:
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("Show Episode 1 Ratings", "UI", "Show", "Logs Menu", null);
        }

        HighlightLeftListButtonLabel(episode1ButtonLabel);
        MainContentPanelManager.BringIn(episode1Panel);
        episode1Panel.GetComponent<BsLogsPage>().OnShow();
        break;

      case MenuState.TOPSCORES:
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("Show Leaderboards", "UI", "Show", "Logs Menu", null);
        }

        // The leaderboard state highlights no left label and calls the component cached in Start
        // directly.
        MainContentPanelManager.BringIn(topScoresPanel);
        leaderboards.OnShow();
        break;

      case MenuState.CREDITS:
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("Show Credits", "UI", "Show", "Logs Menu", null);
        }

        HighlightLeftListButtonLabel(creditsButtonLabel);
        MainContentPanelManager.BringIn(creditsPanel);
        creditsPanel.GetComponent<BsLogsPage>().OnShow();
        break;

      case MenuState.HELP:
        if (SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
        {
          BSAnalyticsAgent.Instance.LogEvent("ShowHelp", "UI", "Show", "Logs Menu", null);
        }

        // Help has no page component, so only its panel is brought in.
        HighlightLeftListButtonLabel(helpButtonLabel);
        MainContentPanelManager.BringIn(helpPanel);
        break;
    }
  }

  private void OnSummary()
  {
    SetState(MenuState.SUMMARY);
  }
  
  private void OnEpisode1()
  {
    SetState(MenuState.EPISODE1);
  }

  private void OnTopScores()
  {
    SetState(MenuState.TOPSCORES);
  }
  
  private void OnCredits()
  {
    SetState(MenuState.CREDITS);
  }

  private void OnHelp()
  {
    SetState(MenuState.HELP);
  }

  public void YesLogInDelegate()
  {
    SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.SignIn(string.Empty);
  }
  

  
  public void Awake ()
  {
    Instance = this;
  }

  public void OnDestroy()
  {
    Instance = null;
  }

  /// <summary>
  /// Pauses the game while shown, and points every child sprite and screen placement at the camera
  /// tagged UICamera, if one exists.
  /// </summary>
  public override void Start()
  {
    ShouldPause = true;

    GameObject uiCamObj = GameObject.FindWithTag("UICamera");
    Camera renderCamera = uiCamObj != null ? uiCamObj.GetComponent<Camera>() : null;
    if(renderCamera != null)
    {
      foreach(SpriteBase sprite in GetComponentsInChildren<SpriteBase>())
      {
        sprite.renderCamera = renderCamera;
        sprite.SetCamera(renderCamera);
      }

      foreach(EZScreenPlacement placement in GetComponentsInChildren<EZScreenPlacement>())
      {
        placement.SetCamera(renderCamera);
      }
    }

    // Page components are looked up once here, and UpdateMenuState relies on them.
    if(null != episode1Panel)
    {
      episode1Ratings = episode1Panel.GetComponent<BsLogsRatings>();
    }

    if(null != topScoresPanel)
    {
      leaderboards = topScoresPanel.GetComponent<BsLogsLeaderboards>();
    }
    
    base.Start();
  }
  
  protected override void OnShow()
  {
    base.OnShow();

    foreach(UIPanel panel in ChildPanels)
    {
      panel.BringIn();
    }

    // Every opening starts on help, and the first opening also builds the left list.
    SetState(MenuState.HELP);

    if(null != episode1Button)
    {
      // Episode 1 is enabled only when the highest unlocked chapter's value is above zero.
      episode1Button.enabled = 0 < (int)BSPlayerStats.Instance.HighestUnlockedChapter;
    }
    
    SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.PauseWindow);

    if(GorillaGraphManager.InstanceExists)
    {
      // Subscribed on show and removed on hide, so a sign-in redirects the menu only while it is
      // open.
      GorillaGraphManager.Instance.OnSignInComplete += SignInCompleteDelegate;
    }
  }

  protected override void OnHide()
  {
    foreach(UIPanel panel in ChildPanels)
    {
      panel.Dismiss();
    }
    
    if(GorillaGraphManager.InstanceExists)
    {
      GorillaGraphManager.Instance.OnSignInComplete -= SignInCompleteDelegate;
    }

    base.OnHide();
  }

  /// <summary>
  /// Instantiates a left-list button, sets its text, wires its click and links the optional page
  /// back to this entry. A disabled button gets the disabled colour, no click target and no place
  /// in highlighting.
  /// </summary>
  private void CreateAndAddLeftListButton(BsLogsPage logPage, ref UIListItemContainer buttonContainer, ref SpriteText buttonLabel, string buttonText, string clickCallback, bool disabled = false)
  {
    buttonContainer = Instantiate(LargeButtonPrefab) as UIListItemContainer;
    if(null != buttonContainer)
    {
      buttonContainer.Text = buttonText;
      LeftScrollList.AddItem(buttonContainer);

      buttonLabel = buttonContainer.GetComponentInChildren<SpriteText>();
      if(null != buttonLabel)
      {
        if(disabled)
        {
          buttonLabel.SetColor(DisabledColor);
        }
        else
        {
          leftListButtonLabels.Add(buttonLabel);
        }
      }

      UIButton3D button = buttonContainer.GetComponentInChildren<UIButton3D>();
      if(null != button && !disabled)
      {
        button.scriptWithMethodToInvoke = this;
        // The click is resolved by method name, so this string must match a method of this class,
        // such as OnHelp.
        button.methodToInvoke = clickCallback;
      }

      // The leaderboard page uses these as its insertion point and as its label when no board is
      // selected.
      if(null != logPage)
      {
        logPage.ParentListObject = buttonContainer;
        logPage.ParentLabel = buttonLabel;
      }
    }
  }

  /// <summary>
  /// Switches to the leaderboard state whatever the result, since the result is not checked.
  /// </summary>
  private void SignInCompleteDelegate(GorillaGraphManager.Result result)
  {
    SetState(MenuState.TOPSCORES);
  }

  public enum MenuState
  {
    SUMMARY = 0,
    EPISODE1 = 1,
    TOPSCORES = 2,
    CREDITS = 3,
    HELP = 4,
    COUNT = 5
  }
}
