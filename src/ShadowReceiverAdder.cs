/*
 * Finds a CharacterShadowCreator in the scene on Awake and registers this transform with it as a
 * shadow receiver when AutoAdd is set or AddShadowReceivers is called.
 */
using UnityEngine;

[AddComponentMenu("PelveVel (TM)/Shadow Receiver Adder")]
public class ShadowReceiverAdder : MonoBehaviour
{
	public bool AutoAdd = false;
	CharacterShadowCreator shadowCreator;

	public void Awake()
	{
		shadowCreator = FindObjectOfType(typeof(CharacterShadowCreator)) as CharacterShadowCreator;

		if(AutoAdd)
		{
			AddShadowReceivers();
		}
	}
	
	public void AddShadowReceivers()
	{
		if(shadowCreator != null)
		{
			shadowCreator.AddShadowReceiver(transform, true);
		}
	}
}
