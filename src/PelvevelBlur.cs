using UnityEngine;

[ExecuteInEditMode]
public class PelvevelBlur : MonoBehaviour
{


    public Material m_Material;


    public bool smoothCorners = false;




    /// Blur iterations - larger number means more blur.
    public int iterations = 2;
    /// Blur spread for each iteration. Lower values
    /// give better looking blur, but require more iterations to
    /// get large blurs. Value is usually between 0.5 and 1.0.
    public float blurSpread = 0.75f;

	// --------------------------------------------------------
	// Unoptimized version
	// Uses simple Blit's each iteration

    // Start is called just before any of the
    // Update methods is called the first time.
    protected void Start()
    {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }


    public void Blur(RenderTexture source, RenderTexture dest, int passNr = 0)
    {

        Graphics.Blit(source, dest, m_Material, passNr);

    }

	// --------------------------------------------------------
    // Called by the camera when it has finished rendering
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (m_Material == null)
        {
            // A material created here is marked DontSave so it is not stored with the scene.
            m_Material = new Material(Shader.Find("Hidden/PelveVelBlurShadowBlur"));
            m_Material.hideFlags = HideFlags.DontSave;

        }
        // The temporary buffer matches the source size with no depth, and is released after the
        // loop so no pooled texture leaks.
        RenderTexture buffer = RenderTexture.GetTemporary(source.width, source.height,0, RenderTextureFormat.Default);

        
        // Each iteration blurs horizontally into the buffer, then vertically back into source;
        // only the last vertical pass writes to destination. With zero iterations destination is
        // never written.
        for (int i = 0; i < iterations; i++)
        {
            // The offset grows with each iteration: with blurSpread 0.75, iterations use 0.75,
            // 1.125, 1.5.
            m_Material.SetVector("_Offsets", new Vector4(blurSpread * (i * 0.5f + 1.0f), 0.0f, 0.0f, 0.0f));
            Blur(source, buffer);
            m_Material.SetVector("_Offsets", new Vector4(0.0f, blurSpread * (i * 0.5f + 1.0f), 0.0f, 0.0f));
            Blur(buffer, i == iterations - 1 ? destination : source);
  
        }



        RenderTexture.ReleaseTemporary(buffer);

        
    }
}
