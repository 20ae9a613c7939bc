using UnityEngine;

/// <summary>
/// One button made of several UIButton3D parts under a parent object (for example a frame and a
/// label plate that must all react to a tap). Input delegates and the label text are handed to
/// every part. Left empty, the parts are the UIButton3Ds under this object.
/// </summary>
public class UIButton3DParent : MonoBehaviour
{
	public UIButton3D[] buttons;

	private UIButton3D[] Buttons
	{
		get
		{
			// Filled on first use rather than in Awake: the owning dialog adds its delegates in its
			// own Awake, which may run first.
			if (buttons == null || buttons.Length == 0)
			{
				buttons = GetComponentsInChildren<UIButton3D>(true);
			}
			return buttons;
		}
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		foreach (UIButton3D button in Buttons)
		{
			if (button != null)
			{
				button.AddInputDelegate(del);
			}
		}
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		foreach (UIButton3D button in Buttons)
		{
			if (button != null)
			{
				button.RemoveInputDelegate(del);
			}
		}
	}

	/// <summary>
	/// The label; reading gives the first part's text.
	/// </summary>
	public string Text
	{
		get
		{
			foreach (UIButton3D button in Buttons)
			{
				if (button != null && button.spriteText != null)
				{
					return button.Text;
				}
			}
			return string.Empty;
		}
		set
		{
			foreach (UIButton3D button in Buttons)
			{
				if (button != null && button.spriteText != null)
				{
					button.Text = value;
				}
			}
		}
	}
}
