/*
 * Wraps the credits list as an end-game GUI singleton. Showing it brings in every panel and starts
 * the credits, and hiding dismisses every panel. The Next button invokes OnEndCredits by name,
 * which hides the screen and runs the stored delegate once.
 */
using UnityEngine;

public class BsUICreditsListEndGame : BsGUI
{
    public delegate void EndCreditsDelegate();

    public BsUICreditsList CreditsList;
    public UIButton3D NextButton;
    public UIPanel[] Panels;

    EndCreditsDelegate onEndCredits;

    public static BsUICreditsListEndGame Instance
    {
        get { return SyberioExplicitSingletonComponent<BsUICreditsListEndGame>.Instance; }
        set { SyberioExplicitSingletonComponent<BsUICreditsListEndGame>.Instance = value; }
    }

    public static bool InstanceExists
    {
        get { return SyberioExplicitSingletonComponent<BsUICreditsListEndGame>.InstanceExists; }
    }

    public void Awake()
    {
        Instance = this;
    }

    public override void Start()
    {
        if (null == CreditsList)
        {
            // Falls back to a credits list on the same object when none is assigned.
            CreditsList = GetComponent<BsUICreditsList>();
        }

        if (null != NextButton)
        {
            NextButton.scriptWithMethodToInvoke = this;
            // The method is named by string, so it must match OnEndCredits exactly.
            NextButton.methodToInvoke = "OnEndCredits";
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
        foreach (UIPanel panel in Panels)
        {
            panel.BringInImmediate();
        }
        if (null != CreditsList)
        {
            CreditsList.StartCredits();
        }
    }

    protected override void OnHide()
    {
        foreach (UIPanel panel in Panels)
        {
            panel.DismissImmediate();
        }
        base.OnHide();
    }

    public void SetEndCreditsDelegate(EndCreditsDelegate del)
    {
        onEndCredits = del;
    }

    void OnEndCredits()
    {
        // Without a delegate, the Next button does nothing.
        if (onEndCredits != null)
        {
            Hide();
            onEndCredits();
            // Cleared after the call, so later taps neither hide the screen nor repeat the
            // delegate.
            onEndCredits = null;
        }
    }
}
