/*
 * Each frame, decides from player and scene state whether the movement arrow should appear, then
 * places it above the movement touch, turns it toward the virtual pad's input direction, and fades
 * its alpha. The visibility flag switches the renderer on and off and restarts the timer that dims
 * the arrow after KnockBackTime seconds.
 */
using UnityEngine;

public class BsMovementIndicator : SimpleSprite
{
	private float CurrentAlpha = 0.0f;
	private float startTime;

	public float KnockBackTime = 5.0f;
	public float KnockBackAlpha = 0.25f;
	public bool ScreenClamp = true;

	public bool Visible { get; private set; }

	protected override void Awake()
	{
		base.Awake();
	}

	private void Update()
	{
		if( !Application.isPlaying )
		{
			return;
		}

		bool Active = false;
		if( PlayerController.InstanceExists )
		{
			PlayerController pc = PlayerController.Instance;
			VPadControl vpad = pc.inputHandler.GetVpad();

			if( vpad != null )
			{
				// Every condition must hold, and the arrow stays hidden while the scene controller
				// is a shooting gallery.
				Active = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.WantsNavArrow &&
					pc.isMoving &&
					!pc.movingToRange &&
					pc.InputEnabled &&
					!SyberioGame.Paused &&
					!pc.Interacting &&
					pc.hasMovementTouch &&
					(!SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists || !(SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController is BsShootingGalleryController));

				if( Active )
				{
					// move to the movement indicator's position
					float Angle = Mathf.Atan2( vpad.CurrentInputVector.y, vpad.CurrentInputVector.x ) * Mathf.Rad2Deg;
					Vector2 NewPos = pc.movementTouchPos;
					// Lifts the arrow above the finger by 0.4 × ScreenDPI pixels, e.g. 160 gives
					// 64.
					NewPos.y += PlatformQualitySettings.ScreenDPI * 0.4f;

					// make sure it never goes off screen
					if( ScreenClamp )
					{
						// Half the sprite size keeps it fully on screen, e.g. a width of 64 limits
						// x to between 32 and Screen.width - 32.
						Vector2 HalfSize =  PixelSize * 0.5f;
						if( NewPos.x < HalfSize.x )
						{
							NewPos.x = HalfSize.x;
						}
						else if( NewPos.x > Screen.width - HalfSize.x )
						{
							NewPos.x = Screen.width - HalfSize.x;
						}

						if( NewPos.y < HalfSize.y )
						{
							NewPos.y = HalfSize.y;
						}
						else if( NewPos.y > Screen.height - HalfSize.y )
						{
							NewPos.y = Screen.height - HalfSize.y;
						}
					}

					// Only the z euler angle is replaced, so any x and y rotation is kept.
					Quaternion NewRotation = this.transform.localRotation;
					Vector3 Rotation = NewRotation.eulerAngles;
					Rotation.z = Angle;
					NewRotation.eulerAngles = Rotation;
					this.transform.localRotation = NewRotation;

					screenPlacer.PositionOnScreen( (int)NewPos.x, (int)NewPos.y, screenPlacer.screenPos.z );
				}
			}
		}

		// fade in or out
		if( Active )
		{
			// the arrow fades back to the knock back alpha once it has been visible longer than the knock back time
			if( Time.realtimeSinceStartup > (startTime + KnockBackTime) )
			{
				// Alpha moves toward KnockBackAlpha at 1 per second from either side, and the
				// clamps make it settle exactly there.
				if( CurrentAlpha < KnockBackAlpha )
				{
					CurrentAlpha = Mathf.Clamp( CurrentAlpha + SyberioGame.RealtimeDelta, 0.0f, KnockBackAlpha );
				}
				else
				{
					CurrentAlpha = Mathf.Clamp( CurrentAlpha - SyberioGame.RealtimeDelta, KnockBackAlpha, 1.0f );
				}
			}
			else
			{
				// At 4 per second, a fade-in from zero takes 0.25 s, while the fade-out below
				// takes 0.125 s.
				CurrentAlpha = Mathf.Clamp01( CurrentAlpha + SyberioGame.RealtimeDelta * 4.0f );
			}
		}
		else
		{
			CurrentAlpha = Mathf.Clamp01( CurrentAlpha - SyberioGame.RealtimeDelta * 8.0f );
		}

		// set visiblity
		if( CurrentAlpha <= 0.0f && Visible )
		{
			this.renderer.enabled = false;
			Visible = false;
		}
		else if( CurrentAlpha > 0.0f && !Visible )
		{
			// The knock-back timer restarts only when alpha rises from zero, so a fade-out that
			// never reaches zero keeps the old start time.
			startTime = Time.realtimeSinceStartup;
			this.renderer.enabled = true;
			Visible = true;
		}

		this.renderer.material.SetFloat( "_Alpha", CurrentAlpha );
	}
}
