/// <summary>
/// Story difficulties, easiest first. The value indexes the per-difficulty save arrays and the
/// difficulty rows of the ratings screens ("EASY", "MEDIUM", "HARD", "INSANE"), and is the bit
/// number of a leaderboard's difficulty flag. Count means "no difficulty" (nothing completed yet,
/// a score posted for no particular difficulty, or "use the player's current one").
/// </summary>
public enum BsDifficulties
{
	Easy = 0,
	Medium,
	Hard,
	Insane,

	Count,
}
