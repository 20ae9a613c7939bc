/*
 * Test harness that shows the attached loading screen and cycles its tips with the left and right
 * arrow keys, wrapping at both ends of tipList.
 */
using System;
using UnityEngine;


public class LoadingScreenTest: MonoBehaviour
{
	private BsLoadingScreen loadScreen ;
	private int tipIndex;
	
	private void Start ()
	{
		loadScreen = GetComponent<BsLoadingScreen>();
		loadScreen.Show();
	}
	
	void Update() {
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			this.tipIndex--;
			if( tipIndex < 0 )
			{
				tipIndex = loadScreen.tipList.Count -1;
			}
			loadScreen.DisplayTip(loadScreen.tipList[tipIndex]);
		}
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			this.tipIndex++;
			if(tipIndex >= loadScreen.tipList.Count)
			{
				tipIndex = 0;
			}
			loadScreen.DisplayTip(loadScreen.tipList[tipIndex]);
		}
	}
}
