/*
 * Fills one leaderboard row's rank, name and score labels from a leaderboard score, formatting the
 * value for the given leaderboard, and shows exactly one difficulty button. Each label setter
 * skips a label that is not assigned.
 */
using UnityEngine;
using System;

public class BsLeaderboardRow : MonoBehaviour
{
	[SerializeField]
	private SpriteText rankLabel;
	[SerializeField]
	private SpriteText nameLabel;
	[SerializeField]
	private SpriteText scoreLabel;
	[SerializeField]
	private GameObject[] DifficultyButtons;

	public int Rank
	{
		set
		{
			if(null != rankLabel)
				rankLabel.Text = string.Format("{0}", value);
		}
	}

	public string Name
	{
		set
		{
			if(null != nameLabel)
				nameLabel.Text = value;
		}
	}

	public string Score
	{
		set
		{
			if(null != scoreLabel)
				scoreLabel.Text = value;
		}
	}

	public int Difficulty
	{
		set
		{
			// Clamped so a value past the end still picks the last button; a negative value
			// matches no index, so every button is deactivated.
			int toActivate = Math.Min(DifficultyButtons.Length-1, value);

			for(int i=0; i<DifficultyButtons.Length; i++)
			{
				GameObject diffButton = DifficultyButtons[i];

				if(null != diffButton)
					diffButton.SetActiveRecursively(i==toActivate);
			}
		}
	}

	public void ApplyScore(BsLeaderboard.LeaderboardId leaderboardId, BsLogsLeaderboards.LeaderboardScore score)
	{
		Rank = score.SortValue;
		Name = score.UserName;
		Score = score.Value.ToString();
		Score = BsLeaderboard.ValueToStringForLeaderboard(score.Value, leaderboardId);
		// The difficulty button is picked at random, not taken from the score.
		Difficulty = UnityEngine.Random.Range(0, DifficultyButtons.Length-1);
	}
}
