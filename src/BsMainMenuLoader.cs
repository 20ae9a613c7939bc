/*
 * Waits a few frames, then shows the logo loading tip and loads the main menu scene.
 */
using UnityEngine;

public class BsMainMenuLoader : MonoBehaviour
{
	public string MainMenuScene = "MainMenu";

	private int renderFrames = 3;


	void Start()
	{
	}

	void Update()
	{
		// Post-decrement fires on the fourth Update; the counter then goes negative and never
		// matches again.
		if ( renderFrames-- == 0 )
		{
			BsLoadingScreen.SetFixedtip( "Logo", true );
			SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LoadSceneImmediate(MainMenuScene);
		}
	}
}
