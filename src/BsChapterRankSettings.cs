/*
 * Turns a chapter's combat points, style points and completion time into per-category ranks,
 * interpolated time bonus points, an overall rank and a fractional rank. BsChapterRankSettings
 * reads a JSON RankSettingsInfo, validates each ChapterRankLimitInfo and stores it by difficulty
 * and chapter. Each stored info sorts its limit arrays once, so later lookups can scan them in a
 * simple loop. GetChapterScoreRankInfo looks up the limits and lets ChapterRankLimitInfo fill the
 * three category ranks. It then derives time points, the total and the overall ranks here, and
 * finally asks the gameplay settings for bonus gold. Until DeserializeFromStream has added limits,
 * every lookup finds none.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Result record for one chapter run: raw points and time come in through the constructor, and the
/// rank, total and gold fields stay zero unless limits exist for the chapter.
/// </summary>
[Serializable]
public class ChapterScoreRankInfo
{
	public int CombatPoints;
	public int StylePoints;
	public int TimePoints;

	public int TotalPoints;

	public int CombatRank;
	public int StyleRank;
	public int TimeRank;
	public int OverallRank;

	public float FractionalRank;
	public int GoldEarned;

	/// <summary>
	/// Infinity marks a run with no valid time; PopulateScoreRankInfo then leaves TimePoints at
	/// zero.
	/// </summary>
	public float ChapterTime = float.PositiveInfinity;

	public ChapterScoreRankInfo(int combatPoints, int stylePoints, float chapterTime)
	{
		CombatPoints = combatPoints;
		StylePoints = stylePoints;
		ChapterTime = chapterTime;
	}
}

/// <summary>
/// Per-chapter thresholds as read from JSON; each array must hold NumRanks - 1 entries to pass
/// validation.
/// </summary>
[Serializable]
public class ChapterRankLimitInfo
{
	public int ChapterID;
	public int[] CombatLimits;
	public int[] StyleLimits;
	public int[] TimeLimits;

	/// <summary>
	/// Guards SortData, so repeated Initialize or PopulateRankInfo calls sort only once.
	/// </summary>
	bool isSorted = false;

	public ChapterRankLimitInfo()
	{
	}

	public void Initialize()
	{
		SortData();
	}

	void SortData()
	{
		if ( isSorted )
			return;

		// Sort from low to high
		SortArray( ref CombatLimits );
		SortArray( ref StyleLimits );

		// Sort time from high to low
		SortArray( ref TimeLimits, sortDescending: true );

		isSorted = true;
	}

	/// <summary>
	/// Replaces the referenced array with a sorted copy; the descending branch swaps the comparer
	/// arguments.
	/// </summary>
	void SortArray( ref int[] array, bool sortDescending = false )
	{
		if ( array == null )
			return;

		var list = new List<int>( array );
		if ( sortDescending )
		{
			var comparer = Comparer<int>.Default;

			list.Sort( (int x, int y) => comparer.Compare( y, x ) );
		}
		else
		{
			list.Sort();
		}

		array = list.ToArray();
	}

	public void PopulateRankInfo( ref ChapterScoreRankInfo rankInfo )
	{
		SortData();

		rankInfo.CombatRank = GetScoreRank( CombatLimits, rankInfo.CombatPoints );
		rankInfo.StyleRank = GetScoreRank( StyleLimits, rankInfo.StylePoints );
		rankInfo.TimeRank = GetTimeRank( TimeLimits, rankInfo.ChapterTime );
	}

	/// <summary>
	/// Counts how many ascending limits the score meets or exceeds: limits [100, 200, 300] and
	/// score 250 give rank 2, and 300 or more gives 3.
	/// </summary>
	int GetScoreRank( int[] array, int score )
	{
		var rank = 0;

		if ( array == null )
			return rank;

		for ( ; rank < array.Length; ++rank )
		{
			if ( score < array[ rank ] )
				break;
		}

		return rank;
	}

	/// <summary>
	/// Time limits are sorted high to low, so the rank is the count of limits the time does not
	/// exceed: with [300, 200, 100], a time of 150 breaks at 100 and gets rank 2, 400 gets 0 and 50
	/// gets 3.
	/// </summary>
	int GetTimeRank( int[] array, float time )
	{
		var rank = 0;

		if ( array == null )
			return rank;

		for (; rank < array.Length; ++rank)
		{
			if (time > array[rank])
				break;
		}

		return rank;
	}
}

[Serializable]
public class DifficultyRankLimitInfo
{
	public int DifficultyID;
	public ChapterRankLimitInfo[] Chapters;

	public DifficultyRankLimitInfo()
	{
	}
}

[Serializable]
public class RankSettingsInfo
{
	public int[] TimeBonusPoints;
	public DifficultyRankLimitInfo[] RankLimits;

	public RankSettingsInfo()
	{
	}
}

public class BsChapterRankSettings
{
	public static int NumRanks = 4;

	private int[] timeBonusPoints = null;

	/// <summary>
	/// Keyed by difficulty, then chapter; filled only through AddChapterInfo.
	/// </summary>
	private Dictionary<BsDifficulties, Dictionary<BsChapters, ChapterRankLimitInfo>> rankLimits = new Dictionary<BsDifficulties, Dictionary<BsChapters, ChapterRankLimitInfo>>();

	public BsChapterRankSettings()
	{
	}

	public void DeserializeFromStream( System.IO.Stream stream )
	{
		var rankSettingsInfo = SyberioUtils.DeserializeObjectFromStream<RankSettingsInfo>( stream, SyberioUtils.IOSettings.Json );

		timeBonusPoints = rankSettingsInfo.TimeBonusPoints;

		// A wrong count stops the load before any chapter limits are added, so every later lookup
		// reports no limits.
		if ( timeBonusPoints == null || timeBonusPoints.Length != NumRanks )
		{
			Debug.LogError( "Rank info time bonus points invalid." );
			return;
		}

		foreach ( var difficultyRankLimitInfo in rankSettingsInfo.RankLimits )
		{
			foreach (var chapterRankLimitInfo in difficultyRankLimitInfo.Chapters)
			{
				// A later entry for the same difficulty and chapter replaces an earlier one.
				AddChapterInfo( difficultyRankLimitInfo.DifficultyID, chapterRankLimitInfo.ChapterID, chapterRankLimitInfo );
			}
		}
	}

	private void AddChapterInfo( int difficulty, int chapter, ChapterRankLimitInfo info )
	{
		// Accepts difficulties 0 to 3 and chapters 0 to 5 before casting to the enums.
		if ( difficulty < 0 || difficulty >= 4 )
		{
			Debug.LogError( "Attepmtping to add chapter settings for non-existent difficulty." );
			return;
		}

		if ( chapter < 0 || chapter >= 6 )
		{
			Debug.LogError( "Attepmtping to add chapter settings for non-existent chapter." );
			return;
		}

		AddChapterInfo( (BsDifficulties)difficulty, (BsChapters)chapter, info );
	}

	private void AddChapterInfo( BsDifficulties difficulty, BsChapters chapter, ChapterRankLimitInfo info )
	{
		if ( ! ValidateChapterRankLimitInfo( info ) )
			return;

		if ( !rankLimits.ContainsKey( difficulty ) )
		{
			rankLimits.Add( difficulty, new Dictionary<BsChapters, ChapterRankLimitInfo>() );
		}
		
		if ( rankLimits[ difficulty ].ContainsKey( chapter ) )
		{
			rankLimits[ difficulty ].Remove( chapter );
		}
		
		// Sorts the limit arrays on insertion, so rank lookups can rely on their order.
		info.Initialize();
		
		rankLimits[ difficulty ].Add( chapter, info );
	}

	public int GetChapterRank( BsDifficulties difficulty, BsChapters chapter, int totalScore )
	{
		// Without limits for this pair the rank is 0.
		if ( !rankLimits.ContainsKey( difficulty ) || ! rankLimits[ difficulty ].ContainsKey( chapter ) )
			return 0;
		
		return GetTotalScoreRank( rankLimits[ difficulty ][ chapter ], totalScore);
	}

	public ChapterScoreRankInfo GetChapterScoreRankInfo( BsDifficulties difficulty, BsChapters chapter, int combatPoints, int stylePoints, float chapterTime )
	{
		var scoreRankInfo = new ChapterScoreRankInfo( combatPoints, stylePoints, chapterTime );

		// Without limits, only the raw points and time are set on the result.
		if (!rankLimits.ContainsKey(difficulty) || !rankLimits[difficulty].ContainsKey(chapter))
			return scoreRankInfo;

		PopulateScoreRankInfo(rankLimits[difficulty][chapter], ref scoreRankInfo);

		return scoreRankInfo;
	}

	private void PopulateScoreRankInfo( ChapterRankLimitInfo limitInfo, ref ChapterScoreRankInfo rankInfo )
	{
		limitInfo.PopulateRankInfo( ref rankInfo );

		if ( timeBonusPoints == null || rankInfo.TimeRank >= timeBonusPoints.Length )
			return;

		if ( rankInfo.ChapterTime < float.PositiveInfinity )
		{
			// We've got valid time, determine time bonus points

			// TimeRank points to the index of TimeLimits that was just exceeded.
			// This is the upper bounds of a time rank. Say for example index of TimeLimits was 1. There are two possible time bonus ranks.
			// Since we have lower bounds, the exceeded time limit index is at the upper bounds.
			// So this would correspond to timeBonusPoints[ 2 ].

			var bonusCeil = (float)timeBonusPoints[ rankInfo.TimeRank ];
			// Despite its name, bonusFloor holds the width of the bonus band: the gap to the next
			// rank's bonus, or for the top rank the gap from the rank below. With bonus points [0,
			// 100, 200, 300] and TimeRank 2, bonusCeil is 200 and the width is 100.
			var bonusFloor = 0f;

			if ( rankInfo.TimeRank < timeBonusPoints.Length - 1 )
			{
				bonusFloor = timeBonusPoints[ rankInfo.TimeRank + 1 ] - bonusCeil;
			}
			else
			{
				// If it's at -1, just use what we used before it.
				bonusFloor = bonusCeil - timeBonusPoints[ rankInfo.TimeRank - 1 ];
			}

			// Now we get the time limit of the previous rank, this is the upperbounds
			// and the upper bounds is our current rank limit.

			var floorTime = 0f;
			var ceilingTime = 0f;

			// Rank 0 and the top rank have only one neighbouring limit, so their time band is
			// extended by the width of the adjacent band; the top band is clamped at zero seconds,
			// e.g. limits [300, 200, 100] give a rank 0 band of 400 to 300 and a top band of 100
			// to 0.
			if (rankInfo.TimeRank == 0)
			{
				ceilingTime = (float) limitInfo.TimeLimits[0];
				floorTime = ceilingTime + (limitInfo.TimeLimits[0] - limitInfo.TimeLimits[1]);
			}
			else if (rankInfo.TimeRank >= limitInfo.TimeLimits.Length)
			{
				floorTime = (float) limitInfo.TimeLimits[limitInfo.TimeLimits.Length - 1];
				ceilingTime = Mathf.Max( 0f, floorTime - ( limitInfo.TimeLimits[ limitInfo.TimeLimits.Length - 2 ] - floorTime ) );
			}
			else
			{
				floorTime = (float)limitInfo.TimeLimits[rankInfo.TimeRank - 1];
				ceilingTime = (float)limitInfo.TimeLimits[rankInfo.TimeRank];
			}

			// Clamping keeps the time inside the band, so a time slower than the extended rank 0
			// band gets a fraction of 0. With limits [300, 200, 100] and time 150, the floor is
			// 200, the ceiling 100 and the fraction 0.5, giving TimePoints 200 + 100 * 0.5 = 250.
			floorTime = Mathf.Max( floorTime, rankInfo.ChapterTime );
			ceilingTime = Mathf.Min(ceilingTime, rankInfo.ChapterTime);

			var fractionalBonusPart = 0f;

			// Skips the division when the band has no width, leaving the fraction at 0.
			if (floorTime - ceilingTime > 1e-05f)
			{
				fractionalBonusPart = ((float)floorTime - rankInfo.ChapterTime) / (floorTime - ceilingTime);
			}

			rankInfo.TimePoints = (int)(bonusCeil + (bonusFloor) * fractionalBonusPart);
		}

		// TimePoints is still 0 here when the time was infinite.
		rankInfo.TotalPoints = rankInfo.CombatPoints + rankInfo.StylePoints + rankInfo.TimePoints;
		rankInfo.OverallRank = GetTotalScoreRank(limitInfo, rankInfo.TotalPoints);
		rankInfo.FractionalRank = GetFractionalTotalScoreRank(limitInfo, rankInfo.TotalPoints);
		rankInfo.GoldEarned = BsGame.Instance.GameplaySettings.EarnedGoldSettings.GetChapterCompletionBonusGold( rankInfo );
	}

	/// <summary>
	/// Rank r is reached when the total meets combat limit r plus style limit r plus the time bonus
	/// of rank r + 1. With combat [100, 200, 300], style [50, 100, 150] and bonus [0, 100, 200,
	/// 300], the thresholds are 250, 500 and 750, so 600 gives rank 2.
	/// </summary>
	private int GetTotalScoreRank( ChapterRankLimitInfo limitInfo, int totalScore )
	{
		var rank = 0;

		if ( timeBonusPoints.Length < NumRanks )
			return rank;

		var scoreUpperbound = 0;
		for (; rank < NumRanks - 1; ++rank)
		{
			scoreUpperbound = limitInfo.CombatLimits[ rank ] + limitInfo.StyleLimits[ rank ] + timeBonusPoints[ rank + 1 ];

			if ( totalScore < scoreUpperbound )
				break;
		}
		
		return rank;
	}

	/// <summary>
	/// Uses the same thresholds as GetTotalScoreRank, plus how far the total sits into its band:
	/// 600 lies between 500 and 750, giving 2 + 100 / 250 = 2.4. Past the last threshold the excess
	/// is divided by the last band width, so 900 gives 3 + 150 / 250 = 3.6.
	/// </summary>
	private float GetFractionalTotalScoreRank(ChapterRankLimitInfo limitInfo, int totalScore)
	{
		var rank = 0;

		if ( timeBonusPoints.Length < NumRanks )
			return rank;

		var ceilingScore = 0;
		var floorScore = 0;

		for (; rank < NumRanks - 1; ++rank)
		{
			floorScore = ceilingScore;
			ceilingScore = limitInfo.CombatLimits[rank] + limitInfo.StyleLimits[rank] + timeBonusPoints[rank + 1];

			if (totalScore < ceilingScore)
				break;
		}

		var scoreDelta = ceilingScore - floorScore;

		int fractionalDelta = 0;

		// True only once the loop has passed every threshold; otherwise the total is measured from
		// the band's lower threshold.
		if (totalScore > ceilingScore)
		{
			fractionalDelta = totalScore - ceilingScore;
		}
		else
		{
			fractionalDelta = totalScore - floorScore;
		}

		return rank + (float) fractionalDelta / (float) scoreDelta;
	}

	/// <summary>
	/// All three arrays must hold exactly NumRanks - 1 limits, since the total rank loops index
	/// them up to NumRanks - 2 without bounds checks.
	/// </summary>
	private bool ValidateChapterRankLimitInfo( ChapterRankLimitInfo info )
	{
		if ( info.CombatLimits.Length != NumRanks - 1)
		{
			Debug.LogError( "Adding chapter settings for chapter " + info.ChapterID + ": incorrect number of combat rank limits. Expecting " + ( NumRanks - 1 ) + "." );
			return false;
		}
		
		if ( info.StyleLimits.Length != NumRanks - 1 )
		{
			Debug.LogError( "Adding chapter settings for chapter " + info.ChapterID + ": incorrect number of style rank limits. Expecting " + ( NumRanks - 1 ) + "." );
			return false;
		}
		
		if ( info.TimeLimits.Length != NumRanks - 1 )
		{
			Debug.LogError( "Adding chapter settings for chapter " + info.ChapterID + ": incorrect number of time rank limits. Expecting " + ( NumRanks - 1 ) + "." );
			return false;
		}
		
		return true;
	}
}
