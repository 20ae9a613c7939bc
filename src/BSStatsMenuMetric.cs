using UnityEngine;

/// <summary>
/// Items to be displayed on the Stats Menu, Tome, and GameOverScreen. 
/// NOTEWORTHY: These stats are recorded in the PlayerStats as BsStat objects.
/// </summary>
public class BSStatsMenuMetric : MonoBehaviour
{	
	[SerializeField]
	private SpriteText NameLabel;
	
	[SerializeField]
	private SpriteText ValueLabel;

	[SerializeField]
	private SpriteText RankLabel;

	[SerializeField] 
	private bool showValue = false;
			
	/// <summary>
	/// Rank index 0 to 4 maps to D to A+.
	/// </summary>
	private static string [] RankStrings = {"D", "C", "B", "A", "A+"};
	
	public string Name
	{
		set
		{
			if ( null != NameLabel )
			{
				NameLabel.Text = value;
			}
		}
	}	
	
	public string Value
	{
		set
		{
			// The value is ignored while showValue is false, so set ShowValue first.
			if( null != ValueLabel && showValue )
			{
				ValueLabel.gameObject.active = true;
				ValueLabel.Text = value;
			}
		}
	}	
	
	public int Rank
	{
		set
		{
			if ( null != RankLabel )
			{
				// Out-of-range ranks are clamped. For example, -1 shows D and 7 shows A+.
				RankLabel.Text = RankStrings[ Mathf.Clamp( value, 0, RankStrings.Length-1 ) ];
			}
		}
	}

	public bool ShowValue {
		get { return showValue; }
		set {
			// Unlike the other setters, this has no null check on ValueLabel.
			ValueLabel.gameObject.active = value ;
			showValue = value ;
		}
	}

	public void Start()
	{
		if ( !ShowValue && null != ValueLabel )
			ValueLabel.gameObject.active = false ;
	}
}
