/*
 * Names leaderboards, formats their values for display, and posts scores through the graph manager
 * singleton. GetLeaderboardIdString gives the first six ids a display title and falls back to the
 * enum name for the rest, and PostScore sends the lower-cased enum name. A difficulty is sent as a
 * single-bit flag, and GetDifficultyFromLeaderboardFlags turns such flags back into a difficulty.
 */
using System;
using UnityEngine;

public class BsLeaderboard {

    public enum LeaderboardId
    {
        MaxEP1PlaythroughScore,
        MinEP1PlaythroughTime,
        TotalEP1LifetimeScore,
        TotalEP1LifetimeGold,
        MaxEP1LifetimeGold,
        TotalEP1LifetimeKills,
		
        /// <summary>
        /// Boundary value 6: ids 0 to 5 have a title in DisplayableLeaderboardName, whose order
        /// must match.
        /// </summary>
        Displayable, //This is as far as we go for the Displayable strings


        // Difficulty Specific Leaderboards
        MaxEP1PlaythroughScoreEasy = Displayable,
        MaxEP1PlaythroughScoreMedium,
        MaxEP1PlaythroughScoreHard,
               
        MaxEP1_CP1ScoreEasy,
        MaxEP1_CP1ScoreMedium,
        MaxEP1_CP1ScoreHard,

        MaxEP1_CP2ScoreEasy,
        MaxEP1_CP2ScoreMedium,
        MaxEP1_CP2ScoreHard,

        MaxEP1_CP3ScoreEasy,
        MaxEP1_CP3ScoreMedium,
        MaxEP1_CP3ScoreHard,

        MaxEP1_CP4ScoreEasy,
        MaxEP1_CP4ScoreMedium,
        MaxEP1_CP4ScoreHard,

        MaxEP1_CP5ScoreEasy,
        MaxEP1_CP5ScoreMedium,
        MaxEP1_CP5ScoreHard,

        MaxEP1_CP6ScoreEasy,
        MaxEP1_CP6ScoreMedium,
        MaxEP1_CP6ScoreHard,

        MinEP1PlaythroughTimeEasy,
        MinEP1PlaythroughTimMedium,
        MinEP1PlaythroughTimeHard,

        MinEP1_CP1TimeEasy,
        MinEP1_CP1TimeMedium,
        MinEP1_CP1TimeHard,

        MinEP1_CP2TimeEasy,
        MinEP1_CP2TimeMedium,
        MinEP1_CP2TimeHard,

        MinEP1_CP3TimeEasy,
        MinEP1_CP3TimeMedium,
        MinEP1_CP3TimeHard,

        MinEP1_CP4TimeEasy,
        MinEP1_CP4TimeMedium,
        MinEP1_CP4TimeHard,

        MinEP1_CP5TimeEasy,
        MinEP1_CP5TimeMedium,
        MinEP1_CP5TimeHard,

        MinEP1_CP6TimeEasy,
        MinEP1_CP6TimeMedium,
        MinEP1_CP6TimeHard,

        // Arena Leaderboards
        Arena_Score,
        Arena_Kills,
        Arena_WavesCompleted,
        Arena_TimeSurvived,
        Arena_Slashes,
        Arena_Gunshots,
        Arena_DamageTaken,
        Arena_DamageDealt,
        Arena_BestCombo,
        Arena_ChargedAttacksMade,
        Arena_Punches,

        Count
    }

    // Display titles for the leaderboards below Displayable
    public readonly static string[] DisplayableLeaderboardName =
				new string[] { "Playthrough Score",
                               "Playthrough Time",
                               "Lifetime Score",
							   "Lifetime Gold",
							   "Peak Gold",
							   "Total Kills"};
	
	/// <summary>
	/// Ids below 6 are looked up in the title table; every other id, Displayable included, uses its
	/// enum name.
	/// </summary>
	public static string GetLeaderboardIdString(LeaderboardId leaderboardId)
	{
		if (leaderboardId < LeaderboardId.Displayable) 
			return DisplayableLeaderboardName[(int)leaderboardId];
		
		return GetLeaderboardEnumName(leaderboardId);
	}

	/// <summary>
	/// Because MaxEP1PlaythroughScoreEasy and Displayable share a value, ToString could give either
	/// name, so that value is mapped to the Easy name explicitly.
	/// </summary>
	private static string GetLeaderboardEnumName(LeaderboardId leaderboardId)
	{
		if (leaderboardId == LeaderboardId.MaxEP1PlaythroughScoreEasy)
			return "MaxEP1PlaythroughScoreEasy";
		return leaderboardId.ToString();
	}

    /// <summary>
    /// Time leaderboards expect val to be a string of seconds: "125" becomes 00:02:05. The range
    /// check relies on the per-difficulty time ids being declared in one block from
    /// MinEP1PlaythroughTimeEasy to MinEP1_CP6TimeHard. Other values are shown as they are.
    /// </summary>
    public static string ValueToStringForLeaderboard(object val, LeaderboardId leaderboardId)
    {
        if (leaderboardId == LeaderboardId.MinEP1PlaythroughTime ||
            (leaderboardId >= LeaderboardId.MinEP1PlaythroughTimeEasy && leaderboardId <= LeaderboardId.MinEP1_CP6TimeHard))
        {
            return TimeSpan.FromSeconds(Double.Parse((String)val)).ToString();
        }
        
        return val.ToString();
    }	
	
	/// <summary>
	/// Posts under the lower-cased enum name, for example "arena_score", and returns false when no
	/// graph manager exists; leaving difficulty at Count sends flag 0.
	/// </summary>
	public static bool PostScore(LeaderboardId leaderboardId, int sortValue, int score, BsDifficulties difficulty = BsDifficulties.Count )
    {
		return SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists ? 
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.PostScoreToLeaderboard(GetLeaderboardEnumName(leaderboardId).ToLower(), sortValue, score, GetLeaderboardFlagFromDifficulty(difficulty)) 
			: false;
    }

    /// <summary>
    /// Same as the int overload but for a fractional score.
    /// </summary>
    public static bool PostScore(LeaderboardId leaderboardId, int sortValue, float score, BsDifficulties difficulty = BsDifficulties.Count)
    {
		return SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists ? 
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.PostScoreToLeaderboard(GetLeaderboardEnumName(leaderboardId).ToLower(), sortValue, score, GetLeaderboardFlagFromDifficulty(difficulty)) 
			: false;
    }

    /// <summary>
    /// Count means no difficulty and gives 0; any other difficulty sets the bit at its numeric
    /// value, so value 2 gives 4.
    /// </summary>
    public static int GetLeaderboardFlagFromDifficulty(BsDifficulties difficulty)
    {
        if (difficulty == BsDifficulties.Count)
            return 0;

        return 1 << (int)difficulty;
    }

    /// <summary>
    /// Inverse of the flag encoding for the lowest four bits, where the lowest set bit wins: flags
    /// 6 give difficulty 1, and 0 or flags with none of those bits give Easy.
    /// </summary>
    public static BsDifficulties GetDifficultyFromLeaderboardFlags(int flags)
    {
        for (int i = 0; i < 4; i++)
        {
            if ((flags & (1 << i)) != 0)
                return (BsDifficulties)i;
        }

        return BsDifficulties.Easy;
    }
}
