/*
 * Trigger volume that shows a message when any collider enters and clears it when any collider
 * exits. On the first entry only, it adds a set time to a PlaytimeCounter.
 */
using UnityEngine;

	public class PlaytimeTrigger : MonoBehaviour
	{
	
		public GUIText guiText;
		public PlaytimeCounter playtimeCounter;
		
		public string message;
		public int minutesTaken;
		public int secondsTaken=30;
		
		private bool hasTriggered=false;
		// Use this for initialization
		void Start ()
		{
		
		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}
	
		void OnTriggerEnter (Collider other)
		{
		
			// Later entries show the message again but add no time.
			if (hasTriggered == false) {
				playtimeCounter.AddTime (minutesTaken, secondsTaken);
			}	
		
			guiText.text = message;
		
			hasTriggered = true;
		}
	
		void OnTriggerExit (Collider other)
		{
			guiText.text = string.Empty;
		}
	}
