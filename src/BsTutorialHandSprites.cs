using System;
using UnityEngine;

/// <summary>
/// Pooled tutorial hand with a tap or hold icon, switched between sprite states.
/// </summary>
public class BsTutorialHandSprites : MonoBehaviour
{
	// Must be kept in alignment with sprites on the tutorial hands and tap sprites!
	public enum HandType
	{
		OneFinger,
		TwoFinger
	}
	public enum TapType
	{
		Tap,
		Hold,
		Disabled
	}
	
	public UIStateToggleBtn Hand;
	public UIStateToggleBtn TapIcon;
	public Vector3 HandOffset;
	
	public EZScreenPlacement ScreenPlacer;
	public Material TapIconMat;
	public Material HandIconMat;
	
	public Vector3 DefaultScale { get; protected set; }
	
	private bool DoneOffset = false;
	
	public HandType CurrentHandType { get; protected set; }
	public TapType CurrentTapType { get; protected set; }
	
	private void Awake()
	{
		if (null == ScreenPlacer)
		{
			ScreenPlacer = GetComponent<EZScreenPlacement>();
		}
		// Per-instance material copies, so colour changes stay local.
		TapIconMat = TapIcon.renderer.material;
		HandIconMat = Hand.renderer.material;
		DefaultScale = transform.localScale;
	}
	
	public void Update()
	{
		// Runs once after each camera change, because WorldUnitsPerScreenPixel is only valid once
		// the camera is set. For example, with 0.01 units per pixel, an offset of (20,10) at unit
		// scale gives (0.2,0.1).
		if(DoneOffset == false)
		{
			Vector3 tmp = Hand.WorldUnitsPerScreenPixel * Vector3.Scale(HandOffset, Hand.transform.localScale);

			tmp.z = -0.05f; // bring it in all the way
			Hand.transform.localPosition  = tmp;

			DoneOffset = true; // yes this is awkward, but it won't get updated until after Awake is called :(
		}
	}

    //Object is pooled, reset it for use again
    public void Reset()
    {
		gameObject.SetActiveRecursively(true);
        TapIconMat.color = Color.white;
        HandIconMat.color = Color.white;
		transform.localScale = DefaultScale;
		// The first SetType calls after Reset only change state when the stored type differs.
		SetType (HandType.OneFinger, TapType.Tap);
    }

	public void SetCamera(Camera cam)
	{
		ScreenPlacer.SetCamera(cam);
		TapIcon.SetCamera(cam);
		Hand.SetCamera(cam);
		// A new camera changes the pixel-to-world size, so the hand offset is recomputed next
		// Update.
		DoneOffset = false;
	}
	
	public void SetType(HandType HandType, TapType TapType)
	{
		// Skips SetState when the type is unchanged.
		if (CurrentHandType != HandType)
		{
			CurrentHandType = HandType;
			Hand.SetState((int)HandType);
		}
		if (CurrentTapType != TapType)
		{
			CurrentTapType = TapType;
			TapIcon.SetState((int)TapType);
			// Disabled hides the icon entirely. Any other type shows it.
			if (TapType == TapType.Disabled)
			{
				TapIcon.gameObject.active = false;
			}
			else 
			{
				TapIcon.gameObject.active = true;
			}
		}
	}
}
