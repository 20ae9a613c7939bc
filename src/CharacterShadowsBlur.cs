using UnityEngine;

public class CharacterShadowsBlur : MonoBehaviour 
{
	/// <summary>
	/// Frame-time limit in milliseconds above which blur is skipped when disableBlurForPerf is set.
	/// </summary>
	public const float MaxMSForBlur = 28f;
	public Material m_Material;
	private bool shouldBlur = false;
	
	public bool ShouldBlur 
	{
		get { return shouldBlur; }
	}
	
	public float blurSpread = 0.75f;
	public bool doBlur = true;
	public bool disableBlurForPerf = true;
	
	protected void Start()
	{
		if (!SystemInfo.supportsImageEffects)
			enabled = false;;

		if (null == m_Material)
		{
			Debug.LogWarning("[LM SHADOWS] Material is missing from character shadow blur component. Please assign or soft shadows will be disabled!");
			enabled = false;
		}
		
		// NOT DURING TESTING, JUST SET MANUALLY!
		doBlur = false;
	}

	void OnPostRender()
	{
		// assume performance is good
		bool isSlow = false;
		
		// check performance
		if (doBlur && disableBlurForPerf && SyberioGame.InstanceExists) 
		{
			// The counter is consulted only when blur is requested and the performance cut-off is
			// enabled.
			isSlow = SyberioGame.Instance.PerfCounter[2].AvgMS > MaxMSForBlur;
		}		
		
		// What we want to achieve is a shadowed version of the screen.
		// Where the caster is we need to blur the image, for those areas where the caster is NOT, we need to make the areas transparent.
		if (!doBlur || blurSpread == 0.0f || isSlow)
		{
			RenderEdgeFadePass();
			shouldBlur = false;
		}
		else 
		{
			shouldBlur = true;
		}
	}
	
	public void RenderBlurBlit()
	{
	}
	
	// Just fade to transparency outside of caster area using UV extents of camera texture
	private void RenderEdgeFadePass()
	{
		// Draws a pixel-space quad over the camera's pixel rect with UVs from its viewport rect,
		// using material pass 1. m_Material must be set.
		Rect r = camera.pixelRect;
		
		GL.PushMatrix();
		GL.LoadPixelMatrix();
		
    	// Draw potentially over borders of shadow texture
		GL.Color(Color.white);
		m_Material.SetPass(1);
		GL.Begin(GL.QUADS);
		GL.TexCoord2(camera.rect.xMin, camera.rect.yMin);
		GL.Vertex3(r.xMin, r.yMin, 0.0f);
		GL.TexCoord2(camera.rect.xMin, camera.rect.yMax);
		GL.Vertex3(r.xMin, r.yMax, 0.0f);
		GL.TexCoord2(camera.rect.xMax, camera.rect.yMax);
		GL.Vertex3(r.xMax, r.yMax, 0.0f);
		GL.TexCoord2(camera.rect.xMax, camera.rect.yMin);
		GL.Vertex3(r.xMax, r.yMin, 0.0f);
		GL.End();
		GL.PopMatrix();
	}
}
