using UnityEngine;

public class HUDHordeScore : MonoBehaviour
{
	public SpriteText ScoreText;
	public SpriteText BonusText;
	
	/// <summary>
	/// A negative timer means no bonus banner is running; zero or above is seconds since it
	/// started.
	/// </summary>
	private float BonusTimer = 0.0f;
	
	public float BonusEnterTime 	= 0.5f;// Time for the bonus text to slide in
	public float BonusHoldTime 		= 1.0f;// Time that the bonus text stays stationary in the middle of the screen
	public float BonusExitTime 		= 0.35f;// Time for the bonus text to exit the screen
	public float BonusOffscreen 	= 4.0f;// Position off-screen
	public float BonusScreenCenter 	= 0.2f;// Position in the middle of the screen
	
	public virtual void Start()
	{
		if( SyberioExplicitSingletonComponent<BsHUD>.InstanceExists )
		{
			// Removing before adding keeps a single subscription if Start runs more than once.
			SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged -= OnStateChanged;
			SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged += OnStateChanged;
		}
		
		Hide();
		gameObject.SetActiveRecursively( false );
	}
	
	public virtual void Update()
	{
		if( BsHordeModeSceneController.InstanceExists && ScoreText != null )
		{
			BsHordeModeSceneController Controller = BsHordeModeSceneController.Instance;
			
			ScoreText.Text = Controller.GetScore().ToString();
		}
		
		// Update the bonus text transition if it is active
		if( BonusText != null && BonusTimer >= 0.0f )
		{
			BonusTimer += SyberioGame.RealtimeDelta;
			
			// Update text's position
			PositionBonusString( BonusTimer );
			
			// Once past the total of enter, hold and exit times the banner is hidden and the timer
			// marked idle.
			if( BonusTimer > BonusHoldTime + BonusEnterTime + BonusExitTime )
			{
				BonusTimer = -1.0f;
				BonusText.gameObject.SetActiveRecursively( false );
			}
		}
	}
	
	protected virtual void OnStateChanged( BsHUD.HUDState newState )
	{
		if( SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.IsInArenaMode )
		{
			switch( newState )
			{
				case BsHUD.HUDState.Nav:
				case BsHUD.HUDState.Combat:
				case BsHUD.HUDState.CombatSG:
					Show();
					break;
				
				default:
					Hide();
					break;
			}
		}
		else
		{
			Hide();
		}
	}
	
	protected virtual void Show()
	{
		gameObject.SetActiveRecursively( true );
		
		// Refreshes the score immediately so the counter does not show a stale value for a frame.
		Update();
		BonusTimer = -1.0f;
		BonusText.gameObject.SetActiveRecursively( false );
	}
	
	protected virtual void Hide()
	{
		if ( this != null && this.gameObject != null ) 
		{
			gameObject.SetActiveRecursively( false );
		}
	}
	
	public virtual void ShowBonusScore( string BonusDescription, int Score )
	{
		// start the display for the bonus text
		if( BonusTimer < 0.0f && BonusText != null )
		{
			string	text = string.Format(SyberioLocalizationManager.SLocalizeString( "#HORDE_BONUS#" ), SyberioLocalizationManager.SLocalizeString( BonusDescription ), Score );
			
			BonusText.gameObject.SetActiveRecursively( true );
			BonusTimer = 0.0f;
			BonusText.Text = text;
			PositionBonusString( BonusTimer );
		}
	}
	
	// Handles the position of the bonus text for the given time since it started transitioning
	private void PositionBonusString( float Timer )
	{
		if( BonusText != null )
		{
			Vector3 Position = BonusText.transform.localPosition;
			float HorizontalPosition = 0.0f;
			
			// If the text is still sliding in
			if( Timer < BonusEnterTime )
			{
				// Slides in from -BonusOffscreen to -BonusScreenCenter with easing; with defaults,
				// from -4 to -0.2 over 0.5 seconds.
				HorizontalPosition = Mathf.SmoothStep( -BonusOffscreen, -BonusScreenCenter, Timer / BonusEnterTime );
			}
			// If the text is holding in the middle of the screen
			else if( Timer < BonusEnterTime + BonusHoldTime )
			{
				// During the hold the text drifts slowly from -0.2 to 0.2 rather than staying
				// still.
				HorizontalPosition = Mathf.Lerp( -BonusScreenCenter, BonusScreenCenter, ( Timer - BonusEnterTime ) / BonusHoldTime );
			}
			// If the text is exiting the screen
			else
			{
				// Exits linearly from 0.2 to 4 over 0.35 seconds; the last frame may overshoot
				// slightly because the fraction is not clamped by the timer check.
				HorizontalPosition = Mathf.Lerp( BonusScreenCenter, BonusOffscreen, ( Timer - BonusEnterTime - BonusHoldTime ) / BonusExitTime );
			}
			
			Position.x = HorizontalPosition;
			
			BonusText.transform.localPosition = Position;
		}
	}
}
