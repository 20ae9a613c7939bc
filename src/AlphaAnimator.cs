using UnityEngine;

public class AlphaAnimator : MonoBehaviour {
	
	public float startAlpha = 1.0f;
	public float endAlpha;
	
	public float alphaFadePerSecond = 0.5f;
	
	public bool emit = true;
	
	Color fadeAlpha;
	
		// Use this for initialization
	void Start () {
		if(renderer.material.HasProperty("_Color"))
		{
			fadeAlpha = renderer.material.GetColor("_Color");
		}
	}
	// Update is called once per frame
	void Update () {
		
		if(emit)
		{
			// Linear fade: at 0.5 per second, alpha goes from 1 to 0 in 2 seconds.
			fadeAlpha.a -= alphaFadePerSecond * Time.deltaTime;
			renderer.material.color = fadeAlpha;
			renderer.material.SetColor("_Color", fadeAlpha);
			// Once the fade ends, the renderer hides and alpha resets, so the next Emit starts
			// from startAlpha.
			if(renderer.material.color.a <= endAlpha)
			{
				renderer.enabled = false;
				fadeAlpha.a = startAlpha;
			}
		}
	
	}
	
	public void Emit()
	{
		// Emit resets alpha and turns the renderer back on.
		fadeAlpha.a = startAlpha;
		renderer.material.color = fadeAlpha;
		renderer.enabled = true;
		emit = true;
	}
}
