/*
 * Shows a single status message on a panel, either until it is hidden or for a duration measured
 * in real time. Each show call brings the panel in, sets the label and spinner, and returns an
 * incrementing id. Update hides timed messages once they expire and appends zero to three dots,
 * stepping every elipsisBlinkRate seconds. Start hides the panel only if no message was shown
 * before it ran.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class BsSystemMessage : SyberioExplicitSingletonComponent<BsSystemMessage>
{
    public UIPanel  panel;
    public SpriteText label;
    public GameObject spinner;
    public bool doElipsis = true;
    public float elipsisBlinkRate = 0.25f;
    public bool testMessage = false;

    protected string messageText = string.Empty;
    protected bool showingMessage = false;
    protected bool timedMessage = false;
    protected float messageStartTime = 0;
    protected float messageDuration = 0;

    protected int lastElipsisStep = 0;
    /// <summary>
    /// Counts show calls, so zero means nothing has been shown yet. HideMessage does not take the
    /// returned id and hides whatever is showing.
    /// </summary>
    int messageId = 0; 

    public UIPanel Panel
    {
        get
        {
            if (null == panel)
            {
                panel = GetComponent<UIPanel>();
            }
            return panel;
        }
    }

    public void Start()
    {
        // The hide is skipped when a message was already shown before Start, so that message is
        // not cleared.
        if (messageId == 0)
        {
            HideMessage();
        }
    }

    public int ShowTimedMessage(string message, float duration = 2.0f, bool showSpinner = true)
    {
        showingMessage = true;
        timedMessage = true;
        messageText = message;
        // Uses realtime, so the duration ignores the time scale.
        messageStartTime = Time.realtimeSinceStartup;
        messageDuration = duration;
        lastElipsisStep = 0;

        if (null != Panel)
        {
            Panel.BringInImmediate();
        }

        if (null != label)
        {
            label.Text = messageText;
        }

        if (null != spinner)
        {
            spinner.SetActiveRecursively(showSpinner);
        }

        return ++messageId;

    }

    public int ShowMessage(string message, bool showSpinner = true)
    {
        showingMessage = true;
        timedMessage = false;
        messageText = message;
        messageStartTime = 0;
        messageDuration = 0;
        lastElipsisStep = 0;

        if (null != Panel)
        {
            panel.BringInImmediate();
        }

        if (null != label)
        {
            label.Text = messageText;
        }

        if (null != spinner)
        {
            spinner.SetActiveRecursively(showSpinner);
        }

        return ++messageId;
    }

    public void HideMessage()
    {
        showingMessage = false;
        timedMessage = false;
        messageText = string.Empty;

        if (null != Panel)
        {
            panel.DismissImmediate();
        }

        if (null != label)
        {
            label.Text = string.Empty;
        }
    }

    public void TestMessage()
    {
        ShowTimedMessage("TEST MESSAGE", 4.0f, true);
        // Clearing the flag makes the inspector toggle fire only once.
        testMessage = false;
    }

    public void Update()
    {
        if (testMessage)
        {
            TestMessage();
        }

        if (!showingMessage)
        {
            // While nothing is showing, the panel is dismissed on each frame that the label is
            // active. The label must be assigned for this check.
            if (label.gameObject.active && null != Panel)
            {
                panel.DismissImmediate();
            }
            return;
        }

        // Clamped at zero. Untimed messages use a start time of 0, so their dot phase follows the
        // time since startup.
        float timeDiff = Mathf.Max(0.0f, Time.realtimeSinceStartup - messageStartTime);

        if (timedMessage && timeDiff > messageDuration)
        {
            HideMessage();
            return;
        }

        if (doElipsis)
        {
            // For example, with a rate of 0.25 and 0.6 seconds elapsed, the step is 2 and two dots
            // are shown; at 1.0 seconds the step wraps to 0. The text is rewritten only when the
            // step changes.
            int blinkStep = (int)(timeDiff / elipsisBlinkRate) % 4;
            if (blinkStep != lastElipsisStep)
            {
                string blinkingMessage = messageText;
                for (int i = 0; i < blinkStep; ++i)
                {
                    blinkingMessage += ".";
                }
                label.Text = blinkingMessage;
                lastElipsisStep = blinkStep;
            }
        }
    }
}
