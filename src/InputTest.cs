/*
 * Shows two indicators in the GUI, one for mouse button 0 and one for touches, each swapping
 * textures while pressed. The hasMouse and hasTouch flags detect the start of a press, so
 * realtimeSinceStartup is recorded only once per press even though OnGUI runs several times a
 * frame. The labels keep showing the last start time after release.
 */
using UnityEngine;

/// <summary>Test code for measuring mouse and touch input timing.</summary>
[AddComponentMenu("Test/Input Test")]
public class InputTest : MonoBehaviour
{
    public Texture shownMouseTex;
    public Texture hiddenMouseTex;
    public Texture shownTouchTex;
    public Texture hiddenTouchTex;

    bool hasMouse, hasTouch;
    float mouseStart, touchStart;

    public Texture mousePosTex;
    public Rect mouseRect = new Rect(0f, 0f, 50f, 50f);
    public Rect touchRect = new Rect(60f, 0f, 50f, 50f);

    public Rect mouseTimeRect = new Rect(100f, 60f, 500f, 30f);
    public Rect touchTimeRect = new Rect(100f, 90f, 500f, 30f);

    public virtual void OnGUI()
    {
        if (Input.GetMouseButton(0))
        {
            if (!hasMouse)
            {
                hasMouse = true;
                mouseStart = Time.realtimeSinceStartup;
            }
            GUI.DrawTexture(mouseRect, hiddenMouseTex);
        }
        else
        {
            hasMouse = false;
            GUI.DrawTexture(mouseRect, shownMouseTex);
        }
        GUI.Label(mouseTimeRect, new GUIContent(mouseStart.ToString()));

        if (Input.touchCount > 0)
        {
            if (!hasTouch)
            {
                hasTouch = true;
                touchStart= Time.realtimeSinceStartup;
            }
            GUI.DrawTexture(touchRect, hiddenTouchTex);
        }
        else
        {
            hasTouch = false;
            GUI.DrawTexture(touchRect, shownTouchTex);
        }
        GUI.Label(touchTimeRect, new GUIContent(touchStart.ToString()));
    }
}
