using UnityEngine;

/// <summary>
/// Hides the quick-time circle and glyph at start and fades the glyph while it is shown.
/// </summary>
public class BsQTEAnimation : MonoBehaviour {

	public GameObject circle;
	public GameObject glyph;
    public GameObject glyphAnim;
    public GameObject successParticles;

	// Use this for initialization
	void Start () {

		circle.animation["enter"].time = 0.1f;
		circle.renderer.enabled = false;
		glyph.renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {

		//Fade the glyph
		if(glyph.renderer.enabled)
		{
			Color c = glyph.renderer.material.color;
			// Alpha falls per frame, not per second, so it fades out in about 67 frames and then
			// goes negative.
			c.a -= 0.015f;
			glyph.renderer.material.color = c;
		}
	}
}
