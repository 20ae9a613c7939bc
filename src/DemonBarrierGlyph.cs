/*
 * Runs a single glyph's highlight fade. FadeOut shows the highlight and drives FadeProgress from 0
 * towards 3 at FadeSpeed per second. Alpha changes only over the last unit, going from 1 down to
 * 0, and at 3 the highlight is hidden. FadeIn runs the progress back down to 0.
 */
using UnityEngine;

public class DemonBarrierGlyph : MonoBehaviour {

    public GameObject GlyphObject;
    public GameObject GlyphHighlight;
    Material GlyphHighlightMat;

    float FadeDirection;
    float FadeProgress;
    public float FadeSpeed = 3.0f;
    public int NumGlyphFrames = 16;

	// Use this for initialization
	void Start () 
    {
        GlyphHighlightMat = GlyphHighlight.renderer.material;
        FadeDirection = 0;
        FadeProgress = 0.0f;
        GlyphHighlight.gameObject.active = false;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (FadeDirection != 0.0f)
        {
            FadeProgress = Mathf.Clamp(FadeProgress + FadeDirection * Time.deltaTime, 0.0f, 3.0f);

            if (FadeProgress == 0.0f)
            {
                FadeDirection = 0.0f;
            }
            else if (FadeProgress == 3.0f)
            {
                GlyphHighlight.gameObject.active = false;
                FadeDirection = 0.0f;
            }

            // Only progress above 2 writes a colour. For example, progress 2.5 gives alpha 0.5. At
            // FadeSpeed 3, a full fade-out takes 1 s and the visible drop lasts its last third.
            if (FadeProgress > 2.0f)
            {
                Color c = Color.white;
                c.a = 3.0f - FadeProgress;
                GlyphHighlightMat.color = c;
            }
        }
	}

    public void FadeOut()
    {
        FadeDirection = FadeSpeed;
        GlyphHighlight.gameObject.active = true;
    }

    public void FadeIn()
    {
        GlyphHighlight.gameObject.active = true;
        FadeDirection = -FadeSpeed;
    }
}
