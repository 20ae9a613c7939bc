/*
 * Debug on-screen panel of buttons 50 pixels apart down the left edge, each sending one kind of
 * notification to the NotificationBar singleton, plus one that clears pending ones. Random ranges
 * exclude their upper bound, so item types run 0 to 14 and techniques 0 to 10.
 */
using UnityEngine;

public class NotificationBarTest : MonoBehaviour 
{
	void OnGUI()
	{
		// Test buttons to display messages.
		if (GUI.Button(new Rect(1, 1, 200, 40), "Simple Message"))
		{
			NotificationBar.Instance.DisplayMessage("Test message", string.Empty);
		}

		if (GUI.Button(new Rect(1, 50, 200, 40), "Long Message"))
		{
			NotificationBar.Instance.DisplayMessage("Tap the screen to attack the enemy and really put on the hurt", string.Empty);
		}
		
		if (GUI.Button(new Rect(1, 100, 200, 40), "10,000 Gold"))
		{
			NotificationBar.Instance.DisplayGold(10000);
		}
		
		if (GUI.Button(new Rect(1, 150, 200, 40), "Random Gold"))
		{
			NotificationBar.Instance.DisplayGold(UnityEngine.Random.Range(10, 999999));
		}
		
		if (GUI.Button(new Rect(1, 200, 200, 40), "Random Inventory Item"))
		{
			// A value missing from the store data is logged and queues nothing.
			NotificationBar.Instance.DisplayItem((InventoryItem.InventoryItemType)UnityEngine.Random.Range(0, 15));
		}
		
		if (GUI.Button(new Rect(1, 250, 200, 40), "Barrier Shard"))
		{
			NotificationBar.Instance.DisplayShard();
		}
		
		if (GUI.Button(new Rect(1, 300, 200, 40), "Random Technique"))
		{
			NotificationBar.Instance.DisplayTechnique((BsTechniques)UnityEngine.Random.Range(0, 11));
		}

		if (GUI.Button(new Rect(1, 350, 200, 40), "Cancel notifications"))
		{
			NotificationBar.Instance.CancelMessages();
		}
	}
}
