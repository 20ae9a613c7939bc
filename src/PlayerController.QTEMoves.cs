using UnityEngine;

public partial class PlayerController
{
	// The QTE camera rig: a child of QuickTimeEventController.CameraAnimations that CMAQTETransition
	// places on the QTE node. Under it sits an AnimatableObject whose animators hold one clip per
	// finisher, named like the finisher's own clip, and the animated child the camera follows.
	private const string QTECameraRoot = "QTECamera";
	private const string QTECameraChild = "CameraTarget";

	// The animated root bone that carries the player through a finisher; CMAQTETransition puts the
	// player where it ends.
	private const string QTEPlayerRoot = "Skeleton_Nulls_Root:Root";

	// Every finisher asks for its gesture on this frame, before its first blow (the earliest lands
	// on frame 11). The gesture gets QTEGestureDuration real seconds in slow motion.
	private const int QTEGestureFrame = 8;
	private const float QTEGestureDuration = 3f;
	private const float QTEGestureTimeScale = 0.1f;

	/// <summary>
	/// The player's side of the quick-time events: the walk-in, one finisher for each enemy success
	/// move of the same name (QuickTimeEventController starts both together), and the generic
	/// failure. Each finisher lasts at least as long as the enemy's side, so the enemy is declared
	/// dead (CMAQTETransition's natural end) only after its own finisher has played.
	/// </summary>
	public void AddQTEMoves()
	{
		// An attack with this style (the debug key sends one) becomes the QTE transition in
		// SubmitAttack; the reach is that of the haymaker's QTE trigger test.
		this.inputMoves.Add(new PlayerController.ComboEntry(QuickTimeEventController.MOVE_TO_TARGET, QuickTimeEventController.MOVE_TO_TARGET, Vector2.zero, 180f, 0f, 3.25f, false, string.Empty));

		// Walk-in: turn to the enemy and close to arm's length; the enemy's side of this move is
		// empty.
		CombatMove combatMove = new CombatMove(QuickTimeEventController.MOVE_TO_TARGET, 0.04f);
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 4, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAAnim("walk_forward", 1f, 0, 0, 0, true, false, 3));
		combatMove.AddAction(0, new CMAMove(new Vector2(0f, -1.5f), 10, CMAMove.MoveReference.TARGET_RELATIVE, false, 0));
		this.actions.AddMove(combatMove);

		// Finishers: move name, clip, last frame (at or after the end of the enemy's side, the 90
		// frames of its burn-away included where it burns) and the enemy's counter when the
		// gesture fails.
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BARMAN_ENCOUNTER, "QTEBarmanDeath", 275, QuickTimeEventController.QTE_FAILURE_BARMAN_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BARMAN_ENCOUNTER2, "QTEBarmanOnePunch", 145, QuickTimeEventController.QTE_FAILURE_BARMAN_ENCOUNTER2);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER, "QTEHM_02", 235, QuickTimeEventController.QTE_FAILURE_BARMAN_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER2, "QTEHM_01", 185, QuickTimeEventController.QTE_FAILURE_BARMAN_ENCOUNTER2);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BARMAN_ARENA_ENCOUNTER3, "QTEHM_04", 270, QuickTimeEventController.QTE_FAILURE_BARMAN_ENCOUNTER3);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BULLY_ENCOUNTER, "QTEReaperDeath", 200, QuickTimeEventController.QTE_FAILURE_BULLY_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BULLY_ENCOUNTER2, "QTEReaperStomp", 215, QuickTimeEventController.QTE_FAILURE_BULLY_ENCOUNTER2);
		// The reaper's failure moves serve its elite form too (they add the elite trail themselves).
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_ELITE_BULLY_ENCOUNTER, "QTEEliteStab", 275, QuickTimeEventController.QTE_FAILURE_BULLY_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BULLY_ARENA_ENCOUNTER, "QTEHMElite_01", 185, QuickTimeEventController.QTE_FAILURE_BULLY_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_BULLY_ARENA_ENCOUNTER2, "QTEHMElite_02", 130, QuickTimeEventController.QTE_FAILURE_BULLY_ENCOUNTER2);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_CORRUPTED_ENCOUNTER, "QTECorruptedDeath", 145, QuickTimeEventController.QTE_FAILURE_CORRUPTED_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_CORRUPTED_ENCOUNTER2, "QTECorruptedUpperImpale", 190, QuickTimeEventController.QTE_FAILURE_CORRUPTED_ENCOUNTER2);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_CORRUPTED_ENCOUNTER3, "QTECorruptedOnePunch", 125, QuickTimeEventController.QTE_FAILURE_CORRUPTED_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_CORRUPTED_ENCOUNTER4, "QTECorruptedJumpStab", 220, QuickTimeEventController.QTE_FAILURE_CORRUPTED_ENCOUNTER2);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_CORRUPTED_ENCOUNTER5, "QTECorruptedStabKick", 185, QuickTimeEventController.QTE_FAILURE_CORRUPTED_ENCOUNTER1);
		this.AddQTESuccessMove(QuickTimeEventController.QTE_SUCCESS_SHERIFF_ENCOUNTER, "QTESheriffDeath", 410, QuickTimeEventController.QTE_FAILURE_SHERIFF_ENCOUNTER);

		// Failure: the finisher was cut short (CMAQTETransition released the enemy in front of the
		// player), so face the enemy while its counter lands (within its first 14 frames), then
		// end, which closes the event.
		combatMove = new CombatMove(QuickTimeEventController.QTE_FAILURE_PLAYER_GENERIC, 0.04f);
		combatMove.AddAction(0, new CMAResetQTEScale());
		combatMove.AddAction(0, new CMAAnim("idle", 1f, 0, 0, 0, true, false, 4));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(20, new CombatMoveAction());
		this.actions.AddMove(combatMove);
	}

	/// <summary>
	/// One finisher: stages player, enemy and camera on the QTE node, plays the clip on the player
	/// and the camera rig, asks for the gesture with the given enemy counter as its failure, and
	/// holds the move to lastFrame whatever the clip lengths are.
	/// </summary>
	private void AddQTESuccessMove(string moveName, string anim, int lastFrame, string enemyFailMove)
	{
		CombatMove combatMove = new CombatMove(moveName, 0.04f);
		combatMove.AddAction(0, new CMAQTETransition(QTECameraRoot, QTEPlayerRoot));
		combatMove.AddAction(0, new CMAQTEScale());
		combatMove.AddAction(0, new CMAToggleAnimationCulling(false, true));
		combatMove.AddAction(0, new CMAAnim(anim, 1f, 0, 0, 0, false, false));
		combatMove.AddAction(0, new CMAQTECameraAnim(QTECameraRoot, QTECameraChild, anim, 1f, 0, lastFrame, false, true));
		combatMove.AddAction(QTEGestureFrame, new CMAQTEGestureTime(QTEGestureDuration, QTEGestureTimeScale, QuickTimeEventController.QTE_FAILURE_PLAYER_GENERIC, enemyFailMove));
		combatMove.AddAction(lastFrame, new CMAResetQTEScale());
		combatMove.AddAction(lastFrame, new CombatMoveAction());
		this.actions.AddMove(combatMove);
	}
}
