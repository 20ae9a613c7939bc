/*
 * Plays a rune symbol's appear-and-fade effect across a ray mesh, a glow and a HUD symbol. Show
 * resets all three to clear, enables them and starts a one-second fade on the HUD symbol material.
 * FadeOut then starts the animation that Update plays. It first brightens the glow and then fades
 * everything, in the fail colour if requested, before disabling the renderers.
 */
using P31RestKit;
using UnityEngine;

public class TechHeroRuneSymbol : MonoBehaviour
{
    public Renderer RayMesh;
    public Renderer SymbolGlow;
    public QTEHUDSymbol HUDSymbol;
    public Color NormalColour = new Color(1, 1, 1, 1);
    public Color FailColour = new Color(1, 0, 0, 1);
    public float AnimSpeed = 2.0f;
    public int GlowSteps = 16;
    public bool FailState = false;
    /// <summary>
    /// -1 when idle; 0..2 while animating, with the first half bringing in the glow and the second
    /// half fading everything.
    /// </summary>
    private float AnimProgress = -1;
    
    private Renderer HUDSymbolRenderer;

    public bool Hidden
    {
        // HUDSymbolRenderer is assigned only in Show, so Show must run before this or the fade in
        // Update is used.
        get { return AnimProgress == -1 && !RayMesh.enabled && !SymbolGlow.enabled && !HUDSymbolRenderer.enabled; }
    }

    void Update()
    {
        if (AnimProgress >= 0)
        {
            // With AnimSpeed 2 the whole animation takes one second; at AnimProgress 1.5, every
            // alpha is 0.5 and _AlphaScale is 0.8.
            AnimProgress = Mathf.Clamp(AnimProgress + Time.deltaTime * AnimSpeed , 0, 2);
            var colour = FailState ? FailColour : NormalColour;
            if (AnimProgress < 1)
            {
                RayMesh.material.SetFloat("_AlphaScale", Mathf.Lerp(0.6f, 1, AnimProgress));
                RayMesh.material.SetFloat("_AlphaOffset", Mathf.SmoothStep(-0.6f, 0, AnimProgress));
                HUDSymbolRenderer.material.color = colour;
                RayMesh.material.color = colour;
                // Alpha changes only after the ray and the HUD symbol take the full colour, so
                // only the glow fades in.
                colour.a = AnimProgress;
                SymbolGlow.material.color = colour;
            }
            else if (AnimProgress < 2)
            {
                colour.a = 2 - AnimProgress;
                RayMesh.material.SetFloat("_AlphaScale", Mathf.Lerp(0.6f, 1, 2 - AnimProgress));
                RayMesh.material.SetFloat("_AlphaOffset", Mathf.SmoothStep(-0.6f, 0, 2 - AnimProgress));
                RayMesh.material.color = colour;
                HUDSymbolRenderer.material.color = colour;
                SymbolGlow.material.color = colour;
            }
            else
            {
                // Reached on the frame after the clamp holds progress at 2; the renderers are
                // disabled and Hidden becomes true.
                AnimProgress = -1;
                RayMesh.enabled = false;
                SymbolGlow.enabled = false;
                HUDSymbolRenderer.enabled = false;
            }
        }
    }

    public void Show()
    {
        var colour = Color.clear;
        RayMesh.material.SetFloat("_AnimationProgress", 0);
        RayMesh.material.SetFloat("_Alpha", 0);
        RayMesh.material.color = colour;
        RayMesh.enabled = true;
        SymbolGlow.enabled = true;
        SymbolGlow.material.color = colour;
        HUDSymbolRenderer = HUDSymbol.renderer;
        HUDSymbolRenderer.enabled = true;
        HUDSymbolRenderer.material.color = colour;
        FadeMaterial.Do(HUDSymbolRenderer.material, EZAnimation.ANIM_MODE.By, colour,
                        Color.white, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 1, 0, null, null);
        HUDSymbol.ResetPosition();
        FailState = false;
        // Leaves the animation idle until FadeOut sets it to 0.
        AnimProgress = -1;
    }

    public void FadeOut(bool Fail)
    {
        FailState = Fail;
        AnimProgress = 0;
    }
}
