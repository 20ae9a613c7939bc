/*
 * Component holding a public combat message, plus a trigger flag and GUI style.
 */
using UnityEngine;

public class CombatIndicator : MonoBehaviour {
	
	public string combatMessage;
	
	private bool triggerActive = false;
	
	private GUIStyle noticableStyle;
	
	public CombatIndicator()
	{
		
	}
}
