using UnityEngine;

/*
 * Animates the glow color of an object based in a sin wave. Animation values modify the alpha channel.
 */

public class BsGlowSine : MonoBehaviour
{
    public float SineOffset = 0;
    public float SineFrequency = 1;
    public float SineMinimum = 0;
    public float SineMaximum = 1;

    private Color glowColor;
    
    void Start()
    {
        glowColor = renderer.material.color;
    }

    void Update()
    {
        // Maps sine from -1..1 onto SineMinimum..SineMaximum, e.g. sine 0 with range 0.2..1 gives
        // 0.6.
        glowColor.a = (Mathf.Sin(SineOffset + SineFrequency * Time.time) + 1) * 0.5f * (SineMaximum - SineMinimum) + SineMinimum;

        renderer.material.color = glowColor;
    }
}
