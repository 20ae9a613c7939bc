/*
 * Key binding constants for debug input; M shows the debug menu.
 */
using UnityEngine;
public class SyberioDebugKeys {
	public const KeyCode ShowDebugMenu					= KeyCode.M;
}
