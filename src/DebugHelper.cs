/*
 * Gathers the keyboard keys for debug and test actions as KeyCode constants, so input checks can
 * use one shared name per key. No two constants share a key, and a new binding should keep that
 * true. Because these are const, their values are compiled into the code that reads them.
 */
using UnityEngine;

public class DebugHelper   
{
    public const KeyCode Skip = KeyCode.Slash;

	public const KeyCode SkipTutorial = KeyCode.LeftShift;
	public const KeyCode ToggleDebugButton = KeyCode.Backslash;
	public const KeyCode DeleteSaveData = KeyCode.Backspace;
    public const KeyCode ToggleStorm = KeyCode.Period;
	public const KeyCode GesturesDebug = KeyCode.B;
	public const KeyCode StartGesture = KeyCode.C;
	public const KeyCode FlyMode = KeyCode.F;
	public const KeyCode ShowGUI = KeyCode.G;
	public const KeyCode ShowCombatHUD = KeyCode.H;
	public const KeyCode ShowJournalNotification = KeyCode.J;
	public const KeyCode Rallying = KeyCode.L;
	public const KeyCode RerollModifier = KeyCode.M;
	public const KeyCode HideGUI = KeyCode.N;
	public const KeyCode Roar = KeyCode.O;
	public const KeyCode QTEProgress = KeyCode.P;
	public const KeyCode StartQTE = KeyCode.Q;
	public const KeyCode Rage = KeyCode.R;
	public const KeyCode TrailerStuff = KeyCode.T;
	public const KeyCode EnableQTETrigger = KeyCode.W;
	public const KeyCode ChargedShockwave = KeyCode.Y;
	public const KeyCode Run = KeyCode.Z;

	/// <summary>
	/// The number-row keys 1 to 4 are grouped for the damage and heal text entries.
	/// </summary>
	public const KeyCode EnemyNormalDamageText = KeyCode.Alpha1;
	public const KeyCode EnemySpiritDamageText = KeyCode.Alpha2;
	public const KeyCode PlayerDamageText      = KeyCode.Alpha3;
	public const KeyCode PlayerHealText        = KeyCode.Alpha4;

	public const KeyCode Minigun = KeyCode.F1;
}
