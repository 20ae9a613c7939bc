/*
 * Swaps a renderer's material shader to the greyscale shader held by the BsUIGreyscaleManager
 * singleton, and restores the saved original when greyscale is turned off.
 */
using UnityEngine;

public class SyberioGreyscaleSprite : MonoBehaviour
{
    public Renderer rendererToGreyscale;

    private Shader defaultShader;

    private bool isGrey = false;

    public void SetGreyscale(bool Grey)
    {
        if (Grey)
        {
            Material mat = rendererToGreyscale.material;
            Shader shaderToUse = SyberioExplicitSingletonComponent<BsUIGreyscaleManager>.InstanceExists ? SyberioExplicitSingletonComponent<BsUIGreyscaleManager>.Instance.ShaderCopy : null;
            if (shaderToUse != null)
            {
                // Saving only when not already grey keeps a repeated SetGreyscale(true) from
                // overwriting the original with the grey shader.
                if (!isGrey)
                    defaultShader = mat.shader;
                mat.shader = shaderToUse;
			    isGrey = true;
            }
            else
            {
                // The shader stays unchanged and isGrey stays as it was.
                Debug.LogWarning("Couldn't find a greyscale shader for our inventory item");
            }
        }
        else if (isGrey)
        {
            //If the mat was greyed use the saved shader to set it back. Shared materials shenanigans.
			rendererToGreyscale.material.shader = defaultShader;
			// A later SetGreyscale(false) now does nothing until greyscale is applied again.
			isGrey = false;
        }
    }
}
