/*
 * Test helper: pressing E moves this object's SpecialEffect to the player's position and emits it.
 */
using UnityEngine;

public class EffectTester : MonoBehaviour
{
	private SpecialEffect effect;
	
	void Start ()
	{
		effect = GetComponent<SpecialEffect>();
	}
	void Update ()
	{
		if(effect != null)
		{
			if(Input.GetKeyDown(KeyCode.E))
			{
				effect.transform.position = PlayerController.Instance.transform.position;
				effect.Emit();
			}
		}
	}
}
