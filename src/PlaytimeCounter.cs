/*
 * Shows time since Start, plus any time added through AddTime, as H:MM:SS on the attached GUIText,
 * rebuilt every frame.
 */
using UnityEngine;

[RequireComponent(typeof(GUIText))]
public class PlaytimeCounter : MonoBehaviour {
	
	private GUIText clockText;
	
	private float clocktime=0f;
	
	private int hours;
	private int minutes;
	private int seconds;
	
	// Use this for initialization
	void Start () {
		clockText = GetComponent<GUIText>();
	}
	
	// Update is called once per frame
	void Update () {
	
		clocktime += Time.deltaTime;
		
		// Whole seconds are split into parts. For example, 3725.4 s gives seconds 3725, minutes
		// 62, hours 1, then minutes 2 and seconds 5, shown as 1:02:05.
		seconds = (int)clocktime;
		
		minutes = seconds / 60;
		hours = minutes / 60;
		minutes -= hours * 60;
		seconds -= (hours * 60 + minutes) * 60;
		
		
		clockText.text = hours.ToString("0")+ ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
	
	}
	
	public void AddTime(int minutes, int seconds)
	{
		clocktime+=(minutes*60);
		clocktime+=seconds;
	}
}
