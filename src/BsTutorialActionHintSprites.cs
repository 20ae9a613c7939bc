/*
 * Holds a pooled tutorial hint made of a tap icon and a highlight icon that are placed on screen.
 * Awake caches both icons' materials and the starting scale. Reset later restores that scale,
 * white colours, zero offsets and unit icon scales, so a reused hint starts in the same state.
 * SetCamera gives one camera to the placer and to both icons.
 */
using System;
using UnityEngine;

public class BsTutorialActionHintSprites : MonoBehaviour
{
	public UIButton TapIcon;
	public UIButton HighlightIcon;
	public EZScreenPlacement ScreenPlacer;
	public Material TapIconMat;
	public Material HighlightIconMat;
	
	public Vector3 DefaultScale { get; protected set; }
	
	private void Awake()
	{
		// If no placer is assigned in the inspector, it falls back to one on this GameObject.
		if (null == ScreenPlacer)
		{
			ScreenPlacer = GetComponent<EZScreenPlacement>();
		}
		TapIconMat = TapIcon.renderer.material;
		HighlightIconMat = HighlightIcon.renderer.material;
		DefaultScale = transform.localScale;
	}

    //Object is pooled, reset it for use again
    public void Reset()
    {
		gameObject.SetActiveRecursively(true);
        TapIconMat.color = Color.white;
        TapIcon.transform.localPosition = Vector3.zero;
        TapIcon.transform.localScale = Vector3.one;

        HighlightIconMat.color = Color.white;
        HighlightIcon.transform.localPosition = Vector3.zero;
        HighlightIcon.transform.localScale = Vector3.one;

		transform.rotation = Quaternion.identity;
		transform.localScale = DefaultScale;
    }

	public void SetCamera(Camera cam)
	{
		ScreenPlacer.SetCamera(cam);
		TapIcon.SetCamera(cam);
		HighlightIcon.SetCamera(cam);
	}
}
