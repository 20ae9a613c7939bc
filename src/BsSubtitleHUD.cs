/*
 * Shows timed subtitles through one registered instance, but only while the player stats allow
 * subtitles. ShowSubtitle sets the text and duration and enables the component, and Update then
 * counts the time down in real time and hides the text. EndShowSubtitles also turns off the parent
 * object.
 */
using UnityEngine;

public class BsSubtitleHUD : BsGUI
{
	public static BsSubtitleHUD Instance
	{
		get { return SyberioExplicitSingletonComponent<BsSubtitleHUD>.Instance; }
		set { SyberioExplicitSingletonComponent<BsSubtitleHUD>.Instance = value; }
	}
	
	public static bool InstanceExists { get { return SyberioExplicitSingletonComponent<BsSubtitleHUD>.InstanceExists; } }

	public GameObject SubtitleParent;
	public SpriteText Subtitle;
	
	public float TimeRemaining { get; private set; }
	public bool Showing { get; private set; }
	
	public void Awake()
	{
		Instance = this;
	}
	
	public override void Start()
	{
		base.Start();
		
		EndShowSubtitles();
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}
	
	public virtual void Update()
	{
		// A duration of zero or less, such as the default -1, skips both branches, so the subtitle
		// stays until it is hidden explicitly.
		if( Showing && TimeRemaining > 0.0f )
		{
			TimeRemaining -= SyberioGame.RealtimeDelta;
			if( TimeRemaining < 0.0f )
			{
				HideSubtitle();
			}
		}
		else if( !Showing )
		{
			// HideSubtitle disables the component, so Update stops running until ShowSubtitle
			// enables it again.
			HideSubtitle();
		}
	}
	
	public void StartShowSubtitiles()
	{
		if( SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SubtitlesEnabled )
		{
			SubtitleParent.SetActiveRecursively( true );
			Subtitle.gameObject.SetActiveRecursively( false );
		}
		else
		{
			SubtitleParent.SetActiveRecursively( false );
		}
	}
	
	public void ShowSubtitle( string text, float duration=-1 )
	{
		Debug.Log( "Showing subtitle" );
		// make sure that the subtitles should even be showing
		if( SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists && SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SubtitlesEnabled )
		{
			this.enabled = true;
			Showing = true;
			TimeRemaining = duration;
			// This recursive activation also reactivates the Subtitle object that HideSubtitle
			// turned off.
			SubtitleParent.SetActiveRecursively( true );
			Subtitle.Text = text;
		}
	}
	
	public void HideSubtitle()
	{
		Debug.Log( "Hiding subtitle" );
		Showing = false;
		Subtitle.gameObject.SetActiveRecursively( false );
		this.enabled = false;
	}
	
	public void EndShowSubtitles()
	{
		HideSubtitle();
		SubtitleParent.SetActiveRecursively( false );
	}
}
