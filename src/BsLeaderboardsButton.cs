/*
 * Links a list item and its 3D button to one leaderboard id.
 */
using UnityEngine;

public class BsLeaderboardsButton : MonoBehaviour
{
	public UIListItemContainer listItemContainer;
	public UIButton3D button;
	public BsLeaderboard.LeaderboardId id;
}
