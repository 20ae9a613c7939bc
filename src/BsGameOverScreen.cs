/*
 * Game-over screen offering continue, replay or quit; it serves as the BsGameOverScreen singleton
 * while it exists. Showing it hides the HUD pause control, tears down the scene, resets the three
 * option labels and brings in the main button panel. Each option handler records the choice and
 * runs AnimateOut, which blocks EZ GUI input while the labels tween. OnAnimateOutComplete then
 * unblocks input and hides this screen without returning to the previous one. Finally it quits to
 * the main menu, restarts the current chapter and scene, or prepares the scene again and counts a
 * tutorial retry.
 */
using System.Collections;
using UnityEngine;

public class BsGameOverScreen : BsEZGUI
{
    public enum Option
    {
        CONTINUE,
        REPLAY,
        QUIT,
    };
    
    //Properties
    public static BsGameOverScreen Instance
    {
        // Forwards to the shared singleton storage for this type, which Awake sets and OnDestroy
        // clears.
        get
        {
            return SyberioExplicitSingletonComponent<BsGameOverScreen>.Instance;
        }
        set
        {
            SyberioExplicitSingletonComponent<BsGameOverScreen>.Instance = value;
        }
    }
    
    public static bool InstanceExists
    {
        get
        {
            return SyberioExplicitSingletonComponent<BsGameOverScreen>.InstanceExists;
        }
    }
    
    //Inspector
    public UIPanel MainButtonsPanel;
    public UIPanel StoreButtonsPanel;
    
    public SpriteText txtContinue;
    public SpriteText txtReplay;
    public SpriteText txtQuit;
    
    //Ivars
	public Option selectedOption = Option.CONTINUE;
    
    //Methods
    public void Awake()
    {
        Instance = this;
    }
    
    public void OnDestroy()
    {
        Instance = null;
    }
    
    protected override void OnShow()
    {
        base.OnShow ();
        
        if(BsHUD.InstanceExists)
        {
            BsHUD.Instance.SetState(BsHUD.HUDState.None);
            
            if(null != BsHUD.Instance.pauseBtn)
                BsHUD.Instance.pauseBtn.HidePause();
        }
        
        BsGame.Instance.TearDownScene();
        
        // AnimateOut leaves labels scaled and faded, so each show restores full scale and white
        // before the labels are used again.
        if(txtContinue != null)
        {
            txtContinue.gameObject.transform.localScale = Vector3.one;
            txtContinue.SetColor(Color.white);
        }
        
        if(txtReplay != null)
        {
            txtReplay.gameObject.transform.localScale = Vector3.one;
            txtReplay.SetColor(Color.white);
        }
        
        if(txtQuit != null)
        {
            txtQuit.gameObject.transform.localScale = Vector3.one;
            txtQuit.SetColor(Color.white);
        }
        
        // The store panel starts off; OnStore and OnBack swap it with the main panel.
        if(null != StoreButtonsPanel)
            StoreButtonsPanel.gameObject.SetActiveRecursively(false); 
            
        MainButtonsPanel.BringIn();
    }
    
    protected override void OnHide()
    {
        base.OnHide ();
    }
    
    private void OnRetry()
    {
        // Retry maps to CONTINUE; the chosen label goes first, so it gets the grow-and-fade
        // animation.
        selectedOption = Option.CONTINUE;
        StartCoroutine(AnimateOut(txtContinue, txtReplay, txtQuit));
    }
    
    private void OnStore()
    {
        if(BsPauseMenu.InstanceExists)
        {
        }
        
        MainButtonsPanel.Dismiss();

        
        if(null != StoreButtonsPanel)
            StoreButtonsPanel.BringIn();
    }
    
    private void OnItems()
    {
        if(BsInventory.InstanceExists)
        {
            BSAnalyticsAgent.Instance.LogEvent("Show Item Inventory", "UI", "Show", "Game Over", null);
            // Opening the inventory through the manager makes this screen PreviousGUI, so closing
            // the inventory comes back here.
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsInventory.Instance, true, true);
        }
    }
    
    private void OnUpgrades()
    {    
    }
    
    private void OnTechniques()
    {
    }
    
    private void OnQuit()
    {
        selectedOption = Option.QUIT;
        StartCoroutine(AnimateOut(txtQuit, txtContinue, txtReplay));
    }
    
    private void OnRestartChapter()
    {
        selectedOption = Option.REPLAY;
        StartCoroutine(AnimateOut(txtReplay, txtContinue, txtQuit));
    }
    
    private void OnBack()
    {
        MainButtonsPanel.BringIn();
        
        if(null != StoreButtonsPanel)
            StoreButtonsPanel.Dismiss();
    }
    
    public override void Start()
    {
        base.Start();
        // Tells BsGUIManager to pause the scene whenever this screen is shown.
        ShouldPause = true;
    }
    
    /// <summary>
    /// The selected label grows to 1.5 and fades over 0.5 s. fadeA shrinks to 0.5 and fades over
    /// 0.25 s, and fadeB does the same 0.1 s later, ending at 0.35 s. Tweens ignore time scale and
    /// the delay uses real time, so they run while the game is paused. The wait follows only the
    /// selected label, whose tweens end last.
    /// </summary>
    public IEnumerator AnimateOut(SpriteText selected, SpriteText fadeA, SpriteText fadeB)
    {
        UIManager.instance.blockInput = true;
        iTween.ScaleTo(selected.gameObject, iTween.Hash("scale", new Vector3(1.5f,1.5f,1.5f), "time", 0.5f, "easetype", TweenArgs.EaseType.easeOutCubic, "ignoretimescale", true));
        iTween.FadeTo(selected.gameObject, iTween.Hash("alpha", 0f, "time", 0.5f, "easetype", TweenArgs.EaseType.easeOutCubic, "ignoretimescale", true));
        iTween.ScaleTo(fadeA.gameObject, iTween.Hash("scale", new Vector3(0.5f,0.5f,0.5f), "time", 0.25f, "easetype", TweenArgs.EaseType.easeInCubic, "ignoretimescale", true));
        iTween.FadeTo(fadeA.gameObject, iTween.Hash("alpha", 0f, "time", 0.25f, "easetype", TweenArgs.EaseType.easeInCubic, "ignoretimescale", true));
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));
        iTween.ScaleTo(fadeB.gameObject, iTween.Hash("scale", new Vector3(0.5f,0.5f,0.5f), "time", 0.25f, "easetype", TweenArgs.EaseType.easeInCubic, "ignoretimescale", true));
        iTween.FadeTo(fadeB.gameObject, iTween.Hash("alpha", 0f, "time", 0.25f, "easetype", TweenArgs.EaseType.easeInCubic, "ignoretimescale", true));
        
        yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(selected.gameObject));
        
        OnAnimateOutComplete();
    }
    
    private void OnAnimateOutComplete()
    {
        if(SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            UIManager.instance.blockInput = false;
            
            // Each choice first hides this screen with showPrevious false, so nothing from before
            // the game over reopens.
            if(selectedOption == Option.QUIT)
            {
                SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this, false);
                BSAnalyticsAgent.Instance.LogPlayerQuit();
                BsGame.Instance.LoadLevel("MainMenu", true, false, true, true);
            }
            else if(selectedOption == Option.REPLAY)
            {
                SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this, false);
                // Replays with the difficulty, chapter and scene stored in player stats.
                BsGame.Instance.StartGame(true, 
                    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.Difficulty, 
                    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter,
                    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentScene);
            }
            else if(selectedOption == Option.CONTINUE)
            {
                SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this, false);
                
                if(SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
                {
                    BSAnalyticsAgent.Instance.LogPlayerContinue();
                }
                
                // Rebuilds the scene that OnShow tore down and counts one more tutorial retry.
                BsGame.Instance.PrepareScene();
                SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.Retries++;
            }
        }
    }
}
