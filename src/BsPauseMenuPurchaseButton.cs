/*
 * Drives a pause-menu purchase button on top of UIButton's input handling. A press or drag starts
 * the pause menu's hold-to-purchase indicator and moves it to the pointer. A release fires the
 * click actions only when that indicator confirms the purchase. The button can also be greyed out:
 * its control is disabled, its own and its sub-renderers' shaders are swapped for the greyscale
 * manager's shader, and its sub-text colours are greyed. The original shaders and colours are
 * saved so ungreying restores them. Two small animations give click and attention feedback.
 */
using UnityEngine;

public class BsPauseMenuPurchaseButton : UIButton
{
	public SpriteText[] SubTexts;

	public Renderer[] SubRenderers;

	public bool StartGrey;

	public GameObject FreeOverlay;

	public GameObject LockedOverlay;

	public float DisabledTextAlpha = 0.4f;

	private Shader defaultShader;

	private Shader[] subMaterialDefaultShaders;

	private Color[] defaultTextColours;

	private bool isGrey;

	public bool Grey
	{
		get
		{
			return this.isGrey;
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (this.deleted)
		{
			return;
		}
		if (this.inputDelegate != null)
		{
			this.inputDelegate(ref ptr);
		}
		// The input delegate has already run at this point, so a disabled or hidden button still
		// reports input before falling back to base handling.
		if (!this.m_controlIsEnabled || base.IsHidden())
		{
			base.OnInput(ref ptr);
			return;
		}
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.MOVE:
			if (this.m_ctrlState != UIButton.CONTROL_STATE.OVER)
			{
				this.SetControlState(UIButton.CONTROL_STATE.OVER);
				if (this.soundOnOver != null)
				{
					this.soundOnOver.PlayOneShot(this.soundOnOver.clip);
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS:
		case POINTER_INFO.INPUT_EVENT.DRAG:
			this.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
			// Each press or drag moves the indicator to the pointer's device coordinates, but
			// StartPress is called only when the indicator is not already playing, so a drag does
			// not restart the hold.
			if (BsPauseMenu.InstanceExists && BsPauseMenu.Instance.holdToPurchase != null)
			{
				if (!BsPauseMenu.Instance.holdToPurchase.IsPlaying)
				{
					BsPauseMenu.Instance.holdToPurchase.StartPress();
				}
				BsPauseMenu.Instance.holdToPurchase.Position((int)ptr.devicePos.x, (int)ptr.devicePos.y);
			}
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.TAP:
			// Only a non-touchpad release over this button's own collider returns it to OVER;
			// every other case returns it to NORMAL.
			if (ptr.type != POINTER_INFO.POINTER_TYPE.TOUCHPAD && ptr.hitInfo.collider == this.collider)
			{
				this.SetControlState(UIButton.CONTROL_STATE.OVER);
			}
			else
			{
				this.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			// With no hold-to-purchase indicator, a release counts as confirmed and the button
			// behaves as a plain click.
			bool purchaseConfirmed = true;
			if (BsPauseMenu.InstanceExists && BsPauseMenu.Instance.holdToPurchase != null)
			{
				purchaseConfirmed = BsPauseMenu.Instance.holdToPurchase.EndPress();
			}
			// Both RELEASE and TAP reach this point, but the actions fire only for the event that
			// matches whenToInvoke.
			if (purchaseConfirmed && ptr.evt == this.whenToInvoke)
			{
				if (this.soundOnClick != null)
				{
					this.soundOnClick.PlayOneShot(this.soundOnClick.clip);
				}
				if (this.scriptWithMethodToInvoke != null)
				{
					this.scriptWithMethodToInvoke.Invoke(this.methodToInvoke, this.delay);
				}
				if (this.changeDelegate != null)
				{
					this.changeDelegate(this);
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			this.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			if (BsPauseMenu.InstanceExists && BsPauseMenu.Instance.holdToPurchase != null)
			{
				// The result of EndPress is ignored here, so moving or releasing off the button
				// ends the hold without invoking any action.
				BsPauseMenu.Instance.holdToPurchase.EndPress();
			}
			break;
		}
	}

	public override void Start()
	{
		if (this.StartGrey)
		{
			this.SetGrey(true);
		}
		base.Start();
	}

	public void SetGrey(bool Grey)
	{
		// Input is disabled even when the greyscale manager or its shader is missing, so isGrey
		// tracks only the visual state.
		this.controlIsEnabled = !Grey;
		if (Grey)
		{
			// The isGrey guard stops a repeated call from overwriting the saved original shaders
			// with the grey shader.
			if (!this.isGrey && SyberioExplicitSingletonComponent<BsUIGreyscaleManager>.InstanceExists)
			{
				Shader shaderCopy = SyberioExplicitSingletonComponent<BsUIGreyscaleManager>.Instance.ShaderCopy;
				if (shaderCopy != null)
				{
					Material material = base.renderer.material;
					this.defaultShader = material.shader;
					material.shader = shaderCopy;
					this.isGrey = true;
					// The arrays are reallocated only on a size mismatch, so they stay
					// index-aligned with SubRenderers and SubTexts.
					if (this.subMaterialDefaultShaders == null || this.SubRenderers.Length != this.subMaterialDefaultShaders.Length)
					{
						this.subMaterialDefaultShaders = new Shader[this.SubRenderers.Length];
					}
					if (this.defaultTextColours == null || this.SubTexts.Length != this.defaultTextColours.Length)
					{
						this.defaultTextColours = new Color[this.SubTexts.Length];
					}
					for (int i = 0; i < this.SubRenderers.Length; i++)
					{
						Material subMaterial = this.SubRenderers[i].material;
						this.subMaterialDefaultShaders[i] = subMaterial.shader;
						subMaterial.shader = shaderCopy;
					}
					for (int j = 0; j < this.SubTexts.Length; j++)
					{
						this.defaultTextColours[j] = this.SubTexts[j].Color;
						this.SubTexts[j].Color = SyberioUtils.CalculateGreyscale(this.defaultTextColours[j]);
					}
				}
			}
		}
		else if (this.isGrey)
		{
			// Restoring relies on the values saved while greying, which are filled whenever isGrey
			// is true.
			base.renderer.material.shader = this.defaultShader;
			for (int k = 0; k < this.SubRenderers.Length; k++)
			{
				this.SubRenderers[k].material.shader = this.subMaterialDefaultShaders[k];
			}
			for (int l = 0; l < this.SubTexts.Length; l++)
			{
				this.SubTexts[l].Color = this.defaultTextColours[l];
			}
			this.isGrey = false;
		}
	}

	public void BounceForClick()
	{
		// The button snaps to 80% scale and springs back to full size over 0.5 seconds, ignoring
		// time scale so it animates while the game is paused.
		base.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		iTween.ScaleTo(base.gameObject, iTween.Hash(new object[]
		{
			"scale",
			Vector3.one,
			"time",
			0.5f,
			"ignoretimescale",
			true,
			"easetype",
			TweenArgs.EaseType.easeOutElastic
		}));
	}

	public void BounceForAttention()
	{
		FlashFade component = base.GetComponent<FlashFade>();
		// Nothing happens if there is no FlashFade component.
		if (null != component)
		{
			component.PlayFade(0.5f);
		}
	}
}
