/*
 * Drives a HUD panel that shows the player's gold, spirit stones and stone shards, with a button
 * that opens the gold store or, when gold bundles can't be bought, an unavailable message. Show
 * and Hide move it between the INIT, HIDDEN and VISIBLE states. Show activates the object,
 * subscribes to currency events, refreshes the text and runs TransShow. Hide unsubscribes and then
 * either deactivates at once or runs TransHideFromVisible. Both transitions share the captured
 * start positions and the tween name "BsHUDBuyGold_TransShow", so a hide can stop a show's named
 * tweens and put the layout back before deactivating.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

/*
    BASE BSHUDBUYGOLD CLASS/HANDLES
 */ 
public class BsHUDBuyGold : MonoBehaviour {
    /// <summary>
    /// INIT holds until the first Show or Hide. Hide from INIT deactivates with no transition, Hide
    /// from VISIBLE animates out, and Hide from HIDDEN just deactivates.
    /// </summary>
    public enum State {
        INIT,
        HIDDEN,
        VISIBLE,
    }

    public State currState;

    public UIPanel ContainingPanel;
    public GameObject goButton;
    public GameObject goMainPanel;

    public PackedSpriteParent woodBackground;
    public SpriteTextTally goldText;
    public SpriteTextTally stoneText;
    public SpriteTextTally stoneShardsText;
    public PackedSprite background;
    public PackedSprite goldDecal;
    public SpriteText buttonLabel;
    public UIButton3D button;

    public ButtonPressAnimator pressAnimator;

    public bool updateGoldValues = true;

 
    /// <summary>
    /// Start positions stay Vector3.zero until TransShow captures them, and zero is read as not yet
    /// captured, so a position that really sits at the origin is captured again on each show.
    /// </summary>
    private Vector3 goMainPanelStartPos = Vector3.zero;
    public Vector3 goButtonStartPos = Vector3.zero;
    private Vector3 buttonLabelStartPos = Vector3.zero;

    void Awake() 
	{
	}

    /// <summary>
    /// Detaches the currency handlers so later currency events don't call into a destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (BSPlayerStats.InstanceExists)
        {
            BSPlayerStats.Instance.GoldChanged -= OnCurrencyChanged;
            BSPlayerStats.Instance.SpiritStonesChanged -= OnCurrencyChanged;
        }
    }

	// HIDE / SHOW
    #region Hide 
	public void Hide()
    {
        BsGUIManager.Log("Called HIDE on " + name + "");
        //remove our listeners
        if (BSPlayerStats.InstanceExists)
        {
            BSPlayerStats.Instance.GoldChanged -= OnCurrencyChanged;
            BSPlayerStats.Instance.SpiritStonesChanged -= OnCurrencyChanged;
        }

        //now hide
        if (currState == State.INIT) { OnHideFromInit(); }
        else if (currState == State.VISIBLE) { OnHideFromVisible(); }
        else { gameObject.SetActiveRecursively(false); }
    }

    private void OnHideFromInit() 
    {
        gameObject.SetActiveRecursively(false);
        currState = State.HIDDEN;
    }

    private void OnHideFromVisible() 
    {
        // The state becomes HIDDEN while the coroutine is still animating, so a Show during that
        // time restarts the show transition and stops this coroutine.
        StartCoroutine(TransHideFromVisible());
        currState = State.HIDDEN;
    }

    IEnumerator TransHideFromVisible()
    {
        iTween.StopByName("BsHUDBuyGold_TransShow");
        iTween.ScaleTo(goButton, iTween.Hash("scale", Vector3.one * 0.1f, "time", 0.5f, "ignoretimescale", true));
        iTween.FadeTo(goButton, iTween.Hash("alpha", 0f, "time", 0.5f, "ignoretimescale", true));
        iTween.MoveBy(goMainPanel, iTween.Hash("x", 1.3f, "time", 0.5f, "easetype", TweenArgs.EaseType.easeInCubic, "ignoretimescale", true));
        // Keeps the button from being pressed while it shrinks away; TransShow enables it again.
        button.collider.enabled = false;
        BsGUIManager.Log("Starting transition sequence");

        yield return null;

        // Polls every frame until neither the button nor the main panel has a running tween, then
        // restores both captured positions so the next show starts from the original layout.
        while (goButton.GetComponent<iTween>().HasRunningTweens() || goMainPanel.GetComponent<iTween>().HasRunningTweens()) { yield return null; }
        BsGUIManager.Log("Transition sequence end");
        goButton.transform.localPosition = goButtonStartPos;
        goMainPanel.transform.localPosition = goMainPanelStartPos;
        gameObject.SetActiveRecursively(false);
    }
    #endregion

    #region Show
    public void Show()
    {
        BsGUIManager.Log("Called SHOW on " + name);
        // Activates first because Unity can't start a coroutine on an inactive object.
        gameObject.SetActiveRecursively(true);
        //our signals
        if (BSPlayerStats.InstanceExists)
        {
            // Removing each handler before adding it keeps repeated Show calls from subscribing it
            // twice.
            BSPlayerStats.Instance.GoldChanged -= OnCurrencyChanged;
            BSPlayerStats.Instance.GoldChanged += OnCurrencyChanged;
            BSPlayerStats.Instance.SpiritStonesChanged -= OnCurrencyChanged;
            BSPlayerStats.Instance.SpiritStonesChanged += OnCurrencyChanged;
        }
        UpdateText(); // in case stuff changed in the meantime

        if (currState != State.VISIBLE)
        {
            // Stops a hide coroutine that may still be running, so it can't deactivate the object
            // after this show.
            StopAllCoroutines();
            StartCoroutine(TransShow());
        }

        currState = State.VISIBLE;
    }

    IEnumerator TransShow()
    {
        //get name for our tweens
        string strName = "BsHUDBuyGold_TransShow";
        iTween.StopByName(strName);
        iTween.ScaleTo(goButton, iTween.Hash("scale", Vector3.one, "time", 0.5f, "ignoretimescale", true));
        iTween.FadeTo(goButton, iTween.Hash("alpha", 1f, "time", 0.5f, "ignoretimescale", true));

        //are the values correct, since processes ran from hide might still be active
        if (goMainPanelStartPos == Vector3.zero || goButtonStartPos == Vector3.zero || buttonLabelStartPos == Vector3.zero)
        {
            // The containing panel is brought in before capturing, so the positions are read with
            // the panel in place.
            if (null != ContainingPanel) { ContainingPanel.BringInImmediate(); }
            if (null != goMainPanel) { goMainPanelStartPos = goMainPanel.transform.localPosition; }
            if (null != goButton) { goButtonStartPos = goButton.transform.localPosition; }
            if (null != buttonLabel) { buttonLabelStartPos = buttonLabel.transform.localPosition; }
        }

        //reset transform
        goButton.transform.localPosition = goButtonStartPos;
        // Sets every animated part to its starting pose: decal at zero scale, label transparent
        // and lowered 0.1 along its own axes, background at half scale and transparent, panel
        // shifted 1.2 along x. The tweens below bring each part back in 0.5 seconds.
        if (null != goldDecal) { goldDecal.transform.localScale = new Vector3(0, 0, 0); }
        buttonLabel.SetColor(new Color(1f, 1f, 1f, 0f));
        buttonLabel.transform.Translate(0, -.1f, 0);

        //reset background
        background.transform.localScale = new Vector3(.5f, .5f, .5f);
        background.SetColor(new Color(1, 1, 1, 0));

        //move panel
        goMainPanel.transform.localPosition = goMainPanelStartPos;
        goMainPanel.transform.Translate(1.2f, 0, 0);

        if (null != goldDecal)
        {
            // Named tweens use strName so TransHideFromVisible can stop them with StopByName.
            iTween.ScaleTo(goldDecal.gameObject, iTween.Hash("name", strName, "scale", Vector3.one, "time", 0.5f, "islocal", true, "ignoretimescale", true));
        }
        iTween.FadeTo(buttonLabel.gameObject, iTween.Hash("name", strName, "alpha", 1f, "time", 0.5f, "ignoretimescale", true));
        iTween.MoveTo(buttonLabel.gameObject, iTween.Hash("name", strName, "y", buttonLabelStartPos.y, "time", 0.5f, "islocal", true, "ignoretimescale", true));

        iTween.ScaleTo(goButton, iTween.Hash("scale", Vector3.one, "time", 0.5f, "ignoretimescale", true));
        iTween.FadeTo(goButton, iTween.Hash("alpha", 1f, "time", 0.5f, "ignoretimescale", true));
        button.collider.enabled = true;

        iTween.ScaleTo(background.gameObject, iTween.Hash("name", strName, "scale", Vector3.one, "islocal", true, "time", 0.5f, "ignoretimescale", true));
        iTween.FadeTo(background.gameObject, iTween.Hash("name", strName, "alpha", 1f, "time", 0.5f, "ignoretimescale", true));
        iTween.MoveTo(goMainPanel, iTween.Hash("name", strName, "position", goMainPanelStartPos, "islocal", true, "time", 0.5f, "ignoretimescale", true));

        // Waits 2 and then 0.05 seconds through SyberioUtils.WaitForRealtimeSeconds, plus one
        // frame, before queuing the material restore, well after the 0.5-second tweens end.
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(2)); //else the material restore won't work
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.05f)); //else the material restore won't work
        yield return null;

        if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
        {
            SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(gameObject);
        }
	}

  	public void OnCurrencyChanged()
	{
        // With updateGoldValues false the shown values stay as they are until the next Show, which
        // refreshes them regardless.
        if (updateGoldValues)
        {
            UpdateText();
        }
  	}

    void UpdateText()
    {
        //text
        if (null != goldText)
		{
			goldText.SetValue(BSPlayerStats.Instance.Gold);
			goldText.spriteText.UpdateMesh();
		}

        if (null != stoneText)
        {
            // Spirit stones are capped at 999 for display, so 1500 stones shows as 999.
            stoneText.SetValue(Mathf.Min(999, BSPlayerStats.Instance.SpiritStones));
            stoneText.spriteText.UpdateMesh();
        }

        if (null != stoneShardsText)
        {
            stoneShardsText.SetValueOfShards(BSPlayerStats.Instance.SpiritFragments);
            stoneShardsText.spriteText.UpdateMesh();
        }
    }
    #endregion

    /// <summary>
    /// Plays the press animation. If gold bundles can be bought, it logs a store event and opens
    /// the pause menu's gold bundles page; otherwise it shows an OK dialog with the
    /// unavailable-purchase message key.
    /// </summary>
    private void OnBuyGoldBtnClick() {
        if (null != pressAnimator) { pressAnimator.Animate(); }

        if (BsStoreItemManager.CanBuyGoldBundles)
        {
            if (SyberioAnalyticsManager.InstanceExists)
            {
                BSAnalyticsAgent.Instance.LogEvent("Show Currency Store", "UI", "Store", "Get Button");
            }

            if (BsPauseMenu.InstanceExists)
            {
                //show gold store
                BsPauseMenu.Instance.ShowPageAndItem(BsPauseMenu.PausePage.GoldBundles, null);
            }
        }
        else
        {
            //no gold, show message
            if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && BsMessageDialog.InstanceExists)
            {
                BsMessageDialog.Instance.Show(
                    "#MESSAGE_IAP_UNAVAILABLE#",
                    BsMessageDialog.ButtonCombination.Ok
                    );
            }
        }
	}
}
