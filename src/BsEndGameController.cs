/*
 * Ends the game once when this state becomes active. SetActive clears changedScene and, on
 * activation, disables the scene camera while activating its GameObject. Update then calls EndGame
 * on the first active frame.
 */
using UnityEngine;

[AddComponentMenu("Syberio/Scene Controllers/End Game Controller")]
public class BsEndGameController : BsSceneStateController
{
	bool changedScene;
	// Update is called once per frame
	void Update()
	{
		if (!serializableStateSettings.isActive)
			return;
		
		if (!changedScene)
		{
			changedScene = true;
			BsGame.Instance.EndGame();
		}
	}
	
	public override void SetActive(bool active, bool forceSet)
	{
		changedScene = false;
		
		base.SetActive(active, forceSet);
		
		if (active)
		{
			var cam = BsSceneController.Instance.CurrentCamera;
			//make scene camera visible if active
			cam.enabled = false;
			cam.gameObject.active = true;
		}
		
	}
}
