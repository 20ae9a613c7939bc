/*
 * Animates the number in a sibling SpriteText from its old value to a new one over tallyTime
 * seconds. It uses an iTween value tween that calls OnUpdate or OnUpdateShards at each step. Each
 * tween is named after the GameObject's instance id, so a new call stops the running tween before
 * starting its own. The shard variant shows the value out of a fixed total of three.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class SpriteTextTally : MonoBehaviour
{
    private const int NumberOfShardsInEpisode = 3;

    public bool tallyFromZero;
    public int currentVal;
    /// <summary>
    /// When true, the one-argument setters skip any call whose value equals currentVal.
    /// </summary>
    public bool ignoreSameValues;
    private string currId;
    public float tallyTime = 0.5f;
    public string suffix = string.Empty;
    public string prefix = string.Empty;
    private SpriteText _spriteText;
    public SpriteText spriteText
    {
        get
        {
            if (_spriteText == null)
            {
                _spriteText = GetComponent<SpriteText>();
            }
            return _spriteText;
        }
    }

    public void SetValue(int val, bool overIgnoreSameValues)
    {
        if (val == currentVal && overIgnoreSameValues)
            return;

        if (GetComponent<iTween>() != null)
            iTween.StopByName(this.gameObject.GetInstanceID().ToString());

        float fromVal = 0f;
        if (!tallyFromZero) fromVal = currentVal;

        // currentVal jumps to the target at once, so a call made mid-tween starts from the old
        // target and not from the number on screen. For example, 100 to 250 and then 300 tweens
        // from 250 to 300.
        currentVal = val;

        // ignoretimescale keeps the tally moving even while Time.timeScale is 0.
        iTween.ValueTo(gameObject,
                        iTween.Hash("name", this.gameObject.GetInstanceID().ToString(),
                            "from", fromVal, "to", currentVal, "time", tallyTime, "onupdatetarget", gameObject,
                            "onupdate", "OnUpdate",
                            "easetype", iTween.EaseType.easeInOutSine,
                                    "ignoretimescale", true)
                    );
    }

    public void SetValueOfShards(int val, bool overIgnoreSameValues)
    {
        if (val == currentVal && overIgnoreSameValues)
            return;

        if (GetComponent<iTween>() != null)
            iTween.StopByName(this.gameObject.GetInstanceID().ToString());

        float fromVal = 0f;
        if (!tallyFromZero) fromVal = currentVal;

        currentVal = val;

        iTween.ValueTo(gameObject,
                        iTween.Hash("name", this.gameObject.GetInstanceID().ToString(),
                            "from", fromVal, "to", currentVal, "time", tallyTime, "onupdatetarget", gameObject,
                            "onupdate", "OnUpdateShards",
                            "easetype", iTween.EaseType.easeInOutSine,
                                    "ignoretimescale", true)
                    );
    }


    public void SetValueOfShards(int val)
    {
        SetValueOfShards(val, ignoreSameValues);
    }

    public void SetValue(int val)
    {
        SetValue(val, ignoreSameValues);
    }

    private void OnUpdate(float inVal)
    {
        // The tweened float is rounded, and "n0" adds group separators with no decimals, so
        // 12345.6 shows as 12,346 under an English culture.
        int val = Mathf.RoundToInt(inVal);
        if (spriteText != null)
        {
            spriteText.Text = prefix + val.ToString("n0") + suffix;
        }
    }

    private void OnUpdateShards(float inVal)
    {
        int val = Mathf.RoundToInt(inVal);
        if (spriteText != null)
        {
            // With a value of 2 this shows "2/3", and prefix and suffix are not used.
            spriteText.Text = val.ToString("n0") + "/" + NumberOfShardsInEpisode.ToString("n0");
        }
    }
}
