/*
 * An end-game screen singleton whose Next button passes the stored end-credits delegate on. If the
 * credits screen exists, it receives the delegate and is shown through the GUI manager; otherwise
 * the delegate runs at once. Showing and hiding toggle the whole object active.
 */
using UnityEngine;

public class BsUIEndGameScreen : BsGUI
{
    public UIButton3D NextButton;
    BsUICreditsListEndGame.EndCreditsDelegate onEndCredits;

    public static BsUIEndGameScreen Instance
    {
        get { return SyberioExplicitSingletonComponent<BsUIEndGameScreen>.Instance; }
        set { SyberioExplicitSingletonComponent<BsUIEndGameScreen>.Instance = value; }
    }

    public static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsUIEndGameScreen>.InstanceExists; }
    }

    public void Awake()
    {
        Instance = this;
    }

    public override void Start()
    {
        if (null != NextButton)
        {
            NextButton.scriptWithMethodToInvoke = this;
            // The method is named by string, so it must match OnProceed exactly.
            NextButton.methodToInvoke = "OnProceed";
        }
        base.Start();
    }

    protected void OnDestroy()
    {
        Instance = null;
    }

    protected override void OnShow()
    {
        base.OnShow();
        gameObject.SetActiveRecursively(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActiveRecursively(false);
        base.OnHide();
    }

    public void SetEndCreditsDelegate(BsUICreditsListEndGame.EndCreditsDelegate del)
    {
        onEndCredits = del;
    }

    void OnProceed()
    {
        // Without a delegate, tapping Next does nothing.
        if (onEndCredits != null)
        {
            Hide();
            if (BsUICreditsListEndGame.InstanceExists)
            {
                BsUICreditsListEndGame creditsScreen = BsUICreditsListEndGame.Instance;
                creditsScreen.SetEndCreditsDelegate(onEndCredits);

                SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(creditsScreen);
            }
            else
            {
                onEndCredits();
            }
            // Cleared whichever path ran, so a second tap does not repeat the handoff.
            onEndCredits = null;
        }
    }
}
