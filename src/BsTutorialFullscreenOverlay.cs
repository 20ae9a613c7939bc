using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Full-screen tutorial picture ("splash") shown over the game, which it pauses while the player
/// reads it. A tap dismisses it; with option buttons (for example one-hand or two-hand controls)
/// the player must pick one, and the button's action runs. On dismissal the previous GUI comes back
/// and the overlay's dismiss trigger fires, so a scripted sequence can continue. Requests made while
/// an overlay is up are shown one after another.
/// </summary>
public class BsTutorialFullscreenOverlay : BsEZGUI
{
	public delegate void ButtonDelegate();

	public static BsTutorialFullscreenOverlay Instance
	{
		get { return SyberioExplicitSingletonComponent<BsTutorialFullscreenOverlay>.Instance; }
		set { SyberioExplicitSingletonComponent<BsTutorialFullscreenOverlay>.Instance = value; }
	}

	public static bool InstanceExists
	{
		get { return SyberioExplicitSingletonComponent<BsTutorialFullscreenOverlay>.InstanceExists; }
	}

	/// <summary>Resources folder of the overlay pictures; a picture's name may hold a subfolder ("OneHand/...").</summary>
	public string TextureFolder = "TutorialOverlays/";

	/// <summary>Full-screen quad that shows the picture.</summary>
	public Renderer OverlayImage;

	/// <summary>Button covering the screen; a tap on it dismisses an overlay without options.</summary>
	public UIButton DismissButton;

	/// <summary>Option buttons, shown only when the request gives them a text.</summary>
	public UIButton OptionButton1;
	public UIButton OptionButton2;

	/// <summary>Real seconds an overlay stays before a tap can dismiss it, so a tap in progress does not skip it.</summary>
	public float MinDisplayTime = 0.5f;

	private class OverlayRequest
	{
		public string textureName;
		public BsTrigger onDismissTrigger;
		public string button1Text;
		public string button2Text;
		public ButtonDelegate button1Action;
		public ButtonDelegate button2Action;
		public bool pauseGame;

		public bool HasOptions
		{
			get { return !string.IsNullOrEmpty(button1Text) || !string.IsNullOrEmpty(button2Text); }
		}
	}

	private readonly Queue<OverlayRequest> pending = new Queue<OverlayRequest>();
	private OverlayRequest current;
	private float shownTime;

	public void Awake()
	{
		Instance = this;
	}

	public void OnDestroy()
	{
		if (InstanceExists && Instance == this)
		{
			Instance = null;
		}
	}

	public override void Start()
	{
		shouldLogAnalytics = true;
		base.Start();

		if (DismissButton != null)
		{
			DismissButton.AddInputDelegate(OnDismissButton);
		}
		if (OptionButton1 != null)
		{
			OptionButton1.AddInputDelegate(OnOptionButton1);
		}
		if (OptionButton2 != null)
		{
			OptionButton2.AddInputDelegate(OnOptionButton2);
		}
		SetUpOptionButton(OptionButton1, null);
		SetUpOptionButton(OptionButton2, null);
	}

	/// <summary>
	/// Shows the named picture (queued behind the one showing, if any). The dismiss trigger fires
	/// when the player closes it; button texts (localization keys) add option buttons that run their
	/// action and close it; pauseGame pauses play while it is up.
	/// </summary>
	public void ShowOverlay(string textureName, BsTrigger onDismissTrigger = null, string button1Text = null, string button2Text = null,
	                        ButtonDelegate button1Action = null, ButtonDelegate button2Action = null, bool pauseGame = true)
	{
		OverlayRequest request = new OverlayRequest();
		request.textureName = textureName;
		request.onDismissTrigger = onDismissTrigger;
		request.button1Text = button1Text;
		request.button2Text = button2Text;
		request.button1Action = button1Action;
		request.button2Action = button2Action;
		request.pauseGame = pauseGame;

		if (current != null)
		{
			pending.Enqueue(request);
			return;
		}

		Display(request);
	}

	private void Display(OverlayRequest request)
	{
		current = request;

		Texture picture = null;
		if (!string.IsNullOrEmpty(request.textureName))
		{
			picture = Resources.Load(TextureFolder + request.textureName, typeof(Texture2D)) as Texture;
		}
		if (picture == null)
		{
			Debug.LogWarning("Tutorial overlay picture not found: " + TextureFolder + request.textureName, this);
		}
		if (OverlayImage != null)
		{
			OverlayImage.material.mainTexture = picture;
		}

		SetUpOptionButton(OptionButton1, request.button1Text);
		SetUpOptionButton(OptionButton2, request.button2Text);

		ShouldPause = request.pauseGame;
		shownTime = Time.realtimeSinceStartup;

		BsGUIManager.Log("Showing tutorial overlay " + request.textureName);
		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(this, false, false);
		}
		else
		{
			Show();
		}
	}

	private void SetUpOptionButton(UIButton button, string text)
	{
		if (button == null)
		{
			return;
		}
		bool show = !string.IsNullOrEmpty(text);
		button.gameObject.SetActiveRecursively(show);
		if (show)
		{
			button.Text = SyberioLocalizationManager.SLocalizeString(text);
		}
	}

	private void Dismiss(ButtonDelegate action)
	{
		if (current == null || Time.realtimeSinceStartup - shownTime < MinDisplayTime)
		{
			return;
		}

		OverlayRequest done = current;
		current = null;

		if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists && SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI == this)
		{
			// Brings back the GUI that was up before (the HUD), and unpauses with it.
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this, true);
		}
		else
		{
			Hide();
		}

		if (OverlayImage != null)
		{
			OverlayImage.material.mainTexture = null;
		}
		SetUpOptionButton(OptionButton1, null);
		SetUpOptionButton(OptionButton2, null);

		if (action != null)
		{
			action();
		}
		if (done.onDismissTrigger != null)
		{
			// Input may still be locked by the overlay's pause at this point.
			done.onDismissTrigger.Trigger(true);
		}

		if (pending.Count > 0)
		{
			Display(pending.Dequeue());
		}
	}

	private void OnDismissButton(ref POINTER_INFO ptr)
	{
		// With options up the player has to pick one.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && current != null && !current.HasOptions)
		{
			Dismiss(null);
		}
	}

	private void OnOptionButton1(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && current != null)
		{
			Dismiss(current.button1Action);
		}
	}

	private void OnOptionButton2(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && current != null)
		{
			Dismiss(current.button2Action);
		}
	}
}
