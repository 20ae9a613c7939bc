/*
 * Fades the screen by changing the alpha of a child renderer's material, and tells BsGUIManager
 * whether notification UI may show while a fade is active. Awake finds the renderer and its
 * EZScreenPlacement and hides the plane. StartFade, or its wrappers, sets the colour, direction
 * and timing and enables the component, after which Update steps the alpha each frame. A fade that
 * starts at alpha 0.1 or lower climbs to 1 and holds there. Any other fade falls to 0, then hides
 * the plane and disables the component.
 */
using UnityEngine;


// Simple fade in/out
public class BsFadeInOut : MonoBehaviour, BsGUIManager.UIStateModifier
{
	private EZScreenPlacement screenPlacer;
	
	private Renderer fadePlane;
	public Color startColor = Color.black;
	
	public float fadeTime = 1;
	
	/// <summary>
	/// When false, the fade advances by SyberioGame.RealtimeDelta instead of Time.deltaTime, which
	/// timeScale affects.
	/// </summary>
	private bool scaledTime = true;
	
	private float alphaValue;
	
	/// <summary>
	/// draw is true while a fade runs or holds; fadeIn true means alpha is rising toward 1, which
	/// is why FadingOut reports it.
	/// </summary>
	private bool draw;
	private bool fadeIn;
	
	private Material material;
	
	/// <summary>
	/// Set from StartFade's delayFade, so the next Update applies a zero step and shows the start
	/// colour for one frame.
	/// </summary>
	private bool skipUpdate = false;
	
	
	public bool FadingOut
	{
		get{return draw && fadeIn;}
	}
	
	public bool FadingIn
	{
		get{return draw && !fadeIn;}
	}
	
	public bool FadedOut
	{
		// True once a rising fade has reached full opacity and is holding.
		get {return FadingOut && alphaValue >= 1f;}
	}
	
	public float Depth
	{
		get
		{
			return screenPlacer != null ? screenPlacer.screenPos.z : 0f;
		}
		
		set
		{
			if (screenPlacer != null)
			{
				screenPlacer.screenPos.z = value;
				screenPlacer.PositionOnScreen();
			}
		}
	}
	
	public float CurrentAlpha
	{
		get
		{
			return alphaValue;
		}
	}
	
	public bool Visible
	{
		get {return draw;}
	}
	
	public bool FadeInRealtime
	{
		get
		{
			return !scaledTime;
		}
		set
		{
			scaledTime = !value;
		}
	}

	public float DefaultDepth
	{
		get;
		private set;
	}
	
	void Awake()
	{
		if(fadePlane == null)
		{
			fadePlane = GetComponentInChildren<Renderer>();
			if (fadePlane != null)
			{
				screenPlacer = fadePlane.GetComponent<EZScreenPlacement>();
			}
		}

		// Captured in Awake before any caller changes Depth; it is 0 when there is no screen
		// placer.
		DefaultDepth = Depth;
		
		if (fadePlane != null)
		{
			material = fadePlane.material;
			fadePlane.enabled = false;
		}
	}
	
	#region UIStateModifier

	public bool CanShowNotificationBar
	{
		get
		{
			// The component stays enabled for the whole fade and any hold, so notifications are
			// blocked until a falling fade finishes or Reset runs.
			return !enabled;
		}
	}
	
    public bool CanShowNotificationDialogs
	{
		get
		{
			return !enabled;
		}
	}
	
	public bool IsAddedToGuiManager
	{
		get;
		set;
	}
    #endregion
    
	void OnDestroy()
	{
		if (BsGUIManager.InstanceExists)
		{
			BsGUIManager.Instance.RemoveStateModifier(this);
		}
	}

	void Update()
	{
		if (draw && material != null)
		{
			float step = 0;
			if (skipUpdate)
			{
				skipUpdate = false;
			}
			else
			{
				step = scaledTime ? Time.deltaTime : SyberioGame.RealtimeDelta;
			}
			
			Color lerpedColor = startColor;
			// Example: fadeTime 2 and a 0.02 s frame give a speed of 0.01, so alpha goes from 0 to
			// 1 in 100 frames.
			float speed = step / fadeTime;

			if (fadeIn)
			{
				alphaValue += speed;
				
				// A rising fade clamps here and stays enabled, so the plane keeps covering the
				// screen until another fade or Reset.
				if (alphaValue >= 1)
				{
					alphaValue = 1;
				}
			}
			else
			{
				alphaValue -= speed;
				
				if (alphaValue <= 0)
				{
					alphaValue = 0;
					draw = false;
					enabled = false;
					fadePlane.enabled = false;
				}
			}
	
			lerpedColor.a = alphaValue;
			material.color = lerpedColor;
		}
		else
		{
			// Reached when idle or without a material; disabling stops further Update calls.
			enabled = false;

			if (fadePlane != null)
			{
				fadePlane.enabled = false;
			}
		}
	}

	public void Reset ()
	{
		draw = false;
		alphaValue = 0;
		enabled = false;
		if (fadePlane != null)
		{
			fadePlane.enabled = false;
		}
	}
	
	public void InstantBlack()
	{
		enabled = true;
		if(fadePlane != null)
		{
			fadePlane.enabled = true;
		}
		startColor = Color.black;
		fadeTime = 1;
		alphaValue = 1;
		fadeIn = true;
		draw = true;
		
		// Holds opaque black at once, with real-time stepping for a later fade; unlike StartFade
		// it does not call AddStateModifier.
		scaledTime = false;
		
		if (material != null)
		{
			material.color = startColor;
		}
	}
	
	public void FadeToBlack(float time, bool scaleTime = true)
	{
		Color tempToBlack = Color.black;
		tempToBlack.a = 0.0f;
		StartFade(time, tempToBlack, scaleTime);
	}
	
	public void FadeFromBlack(float time, bool scaleTime = true)
	{
		Color temp = Color.black;
		StartFade(time, temp, scaleTime, true);
	}
	
	public void StartFade(float time, Color col, bool scaleTime = true, bool delayFade = false)
	{
		if (BsGUIManager.InstanceExists)
		{
			BsGUIManager.Instance.AddStateModifier(this);
		}
		
		enabled = true;
		if(fadePlane != null)
		{
			fadePlane.enabled = true;
		}
		
		// A zero or negative time keeps the previous fadeTime.
		if (time > 0)
		{
			fadeTime = time;
		}
		
		
		startColor = col;
		
		alphaValue = startColor.a;
		
		// Example: FadeToBlack passes alpha 0, so the fade rises; FadeFromBlack passes opaque
		// black, so it falls from full cover.
		fadeIn = (alphaValue <= 0.1f)? true : false;
		
		draw = true;
		
		scaledTime = scaleTime;
		
		skipUpdate = delayFade;
		
		if (material != null)
		{
			material.color = startColor;
		}
	}
}
