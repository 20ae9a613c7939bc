/*
 * Shows one hint bubble at a screen position, optionally with one of six pointing hands and a
 * bouncing motion, and hides it again. While a hand is in use, the Background is reparented under
 * it and the hand is moved to the placement point. AfterHide undoes both changes, and ShowMessage
 * hides any current message instantly before reusing the parts. Delayed shows wait in real time
 * and are dropped if HideMessage runs in the meantime.
 */
using UnityEngine;
using System.Collections;

public class BsPopupMessage : BsGUI
{
	public enum ArrowDirection
	{
		None,
		UpLeft,
		UpRight,
		Left,		
		Right,
		DownLeft, 	
		DownRight,
	}
	
	public EZScreenPlacement ScreenPlacer;
	public GameObject Background;
	public FlashFade[] Faders;
	public SpriteText Label;
	public GameObject HandDownLeft;
	public GameObject HandDownRight;
	public GameObject HandLeft;
	public GameObject HandRight;
	public GameObject HandUpLeft;
	public GameObject HandUpRight;
	public Shader WhiteFlashReplaceShader;
	
	public float Width;
	public float Height;
	
	public float HandOffset;
	
    public float DefaultHintY
    {
        get 
        {
			// Screen-space y of a point 15% up from the bottom, centred, in the UI camera's
			// viewport. Returns 0 when the game singleton or the camera is missing.
			if (SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.UICamera != null)
			{
				var MyCamera		= BsGame.Instance.UICamera;
				var ViewportPoint	= MyCamera.ViewportToScreenPoint( new Vector3( 0.5f, 0.15f, 0f ) );
				return ViewportPoint.y;
			}
			return 0f;
        }
    }

	
	public static BsPopupMessage Instance				{ get { return SyberioExplicitSingletonComponent<BsPopupMessage>.Instance; } set { SyberioExplicitSingletonComponent<BsPopupMessage>.Instance = value; } }
	public static bool InstanceExists					{ get { return SyberioExplicitSingletonComponent<BsPopupMessage>.InstanceExists; } }
	
	
	public bool Visible 			{ get; private set; }
	public bool Hiding 				{ get; private set; }
	public string VisibleMessage 	{ get; private set; }
	
	public bool DelayedShowing		{ get; private set; }
	
	private Vector3 defaultHandPos;
	
	private ArrowDirection currentHand;
	
	
    private void Awake()
    {
        Instance = this;           
    }
	
	
    public override void Start()
    {
		// Visible is forced to true so that HideMessage gets past its !Visible guard and fully
		// deactivates the popup at start.
		Visible = true;
        HideMessage( true );
		
		if (WhiteFlashReplaceShader != null && Faders != null)
		{
			for (int i = 0; i < Faders.Length; i++)
			{
				FlashFade theFader	= Faders[i];
				
				if (theFader != null && theFader.renderer != null && theFader.renderer.sharedMaterial != null)
				{
					// Reading renderer.material gives each fader its own material instance, so the
					// shader swap leaves the shared material unchanged.
					theFader.renderer.material.shader	= WhiteFlashReplaceShader;
				}
			}
		}
    }
	
	
    private void OnDestroy()
    {
        Instance		 	= null;
    }
    
    
	public void ShowMessage( string Message, Vector2 ScreenPos, ArrowDirection Arrow = ArrowDirection.None, bool Bounce = false )
	{
		// Stops tweens on this object and its children, which ends any bounce from a previous
		// message.
		iTween.Stop(gameObject, true);
		
		if ( 	HandDownLeft == null 	|| HandDownRight == null 	||
				HandUpLeft == null 		|| HandUpRight == null 		||
				HandRight == null 		|| HandLeft == null 		||
				Background == null 
		)
		{
			return;
        }
        
        // Hides a message that is already up instantly, returning the Background and the previous
        // hand to rest before they are reused.
        if (Visible)
            HideMessage	(true);
        
        Visible					= true;
		VisibleMessage			= Message;
        
        if( Label != null ) Label.Text	= Message;
        
		Background.SetActiveRecursively(true);
        ScreenPlacer.PositionOnScreen	(new Vector3(ScreenPos.x, ScreenPos.y, 0.1f));

		// All hands are turned off first; at most the one chosen below is turned back on.
		HandDownRight.SetActiveRecursively(false);
		HandDownLeft.SetActiveRecursively(false);
		HandLeft.SetActiveRecursively(false);
		HandRight.SetActiveRecursively(false);
		HandUpRight.SetActiveRecursively(false);
		HandUpLeft.SetActiveRecursively(false);
        
        enabled							= true;         
        gameObject.active					= true;

		currentHand						= Arrow;
		GameObject hand			 		= null;
		switch ( Arrow )
		{
			case ArrowDirection.Left:
				hand						= HandLeft;
				break;
			case ArrowDirection.Right:
				hand						= HandRight;
				break;
			case ArrowDirection.UpLeft:
				hand						= HandUpLeft;
				break;
			case ArrowDirection.UpRight:
				hand						= HandUpRight;
				break;
			case ArrowDirection.DownLeft:
				hand						= HandDownLeft;
				break;
			case ArrowDirection.DownRight:
				hand						= HandDownRight;
				break;
			default:
				defaultHandPos				= Vector3.zero;
				hand						= null;
				break;
		}
		
		if (hand != null)
		{
			hand.SetActiveRecursively(true);
        
			// Saves the hand's rest offset for AfterHide. The Background then moves with the hand,
			// and the hand itself is placed at the placement point.
			defaultHandPos				= hand.transform.localPosition;
			Background.transform.parent = hand.transform;
			hand.transform.localPosition = Vector3.zero;
		}
		
		if (Faders != null)
		{
			for (int i = 0; i < Faders.Length; i++)
			{
				FlashFade theFader	= Faders[i];
				
				if (theFader != null && theFader.enabled && theFader.gameObject.active)
				{
					Faders[i].PlayFade(.5f);
				}
			}
		}
		
		if (Bounce)
		{		
			StartCoroutine(BounceAnim());
		}
	}
	
	public void ShowWithDelay(float Delay, string Message, Vector2 ScreenPos, ArrowDirection Arrow = ArrowDirection.None, bool Bounce = false)
	{
		// Runs on the game object so the delay survives this object being deactivated. A
		// HideMessage during the delay clears DelayedShowing, so the show is skipped.
		BsGame.Instance.StartCoroutine(ShowAfterDelay(Delay, Message, ScreenPos, Arrow, Bounce));
	}
	
	public void HideMessage( bool Instant = false )
	{
		// Cleared before the visibility guard so that every hide call cancels a pending delayed
		// show, even when nothing is visible.
		DelayedShowing = false;
		
		if( !Visible || Hiding )
			return;
		
		// Coroutines cannot start on an inactive object, so that case hides at once.
		if( Instant || !gameObject.active )
		{
			AfterHide();
		} else {
			StartCoroutine( HideAnim() );
		}
	}
	
	private void AfterHide()
	{
		iTween.Stop(gameObject, true);
		
		Hiding									= false;
		Visible									= false;
		// Deactivating the hierarchy also stops coroutines started on this object, including
		// BounceAnim.
		gameObject.SetActiveRecursively			( false );
		Background.transform.parent				= transform;
		Background.transform.localPosition			= (Vector2)Vector2.zero;
		
		// ArrowDirection.None has no case here, so no hand position is restored for it.
		switch ( currentHand )
		{
			case ArrowDirection.Left:
				HandLeft.transform.localPosition	= defaultHandPos;
				break;
			case ArrowDirection.Right:
				HandRight.transform.localPosition	= defaultHandPos;
				break;
			case ArrowDirection.UpLeft:
				HandUpLeft.transform.localPosition	= defaultHandPos;
				break;
			case ArrowDirection.UpRight:
				HandUpRight.transform.localPosition	= defaultHandPos;
				break;
			case ArrowDirection.DownLeft:
				HandDownLeft.transform.localPosition	= defaultHandPos;
				break;
			case ArrowDirection.DownRight:
				HandDownRight.transform.localPosition	= defaultHandPos;
				break;
		}
	}
	       
	IEnumerator HideAnim()
	{
		// AfterHide runs before the first yield, so Hiding is set and cleared on the frame the
		// coroutine starts.
		Hiding = true;
		AfterHide();
		yield return null;
	}
	
	
	IEnumerator BounceAnim()
	{
		Vector3 oldPos 		= transform.position;
		// Hands pointing up start 0.05 world units higher, and all others start 0.05 lower. After
		// half a second of real time, a ping-pong tween ignoring time scale moves between that
		// offset and the original position until iTween.Stop ends it.
		if (currentHand == ArrowDirection.UpLeft || currentHand == ArrowDirection.UpRight)
		{
			transform.position 	= new Vector3(oldPos.x, oldPos.y + 0.05f, oldPos.z);
		}
		else
		{
			transform.position 	= new Vector3(oldPos.x, oldPos.y - 0.05f, oldPos.z);
		}
		
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
		
		iTween.MoveTo(gameObject, iTween.Hash(	"name", "PopupMessageBounce", 
												"position", oldPos, 
												"looptype", TweenArgs.LoopType.PingPong,
												"easetype", TweenArgs.EaseType.linear,
												"time", .5f,
												"islocal", false,
												"ignoretimescale", true));
	}
	
	private IEnumerator ShowAfterDelay(float Delay, string Message, Vector2 ScreenPos, ArrowDirection Arrow, bool Bounce )
	{
		DelayedShowing = true;
		
		yield return BsGame.Instance.StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( Delay ) );
					
		// Shows the message only if no HideMessage call ran during the wait.
		if( DelayedShowing )
			ShowMessage( Message, ScreenPos, Arrow, Bounce );
	}
}
