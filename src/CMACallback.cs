/// <summary>
/// Marks the frame at which a move hands control back. It is a blocking action of no length, so a
/// move cannot finish before this frame and, when every other blocking action is done, finishes
/// right here: QTE finishers end exactly at their last frame (the QTE system waits for the move to
/// finish), and a reaction whose animation does not block (the barman's blocked hit) releases the
/// actor at this frame instead of playing out.
/// </summary>
public class CMACallback : CombatMoveAction
{
	public CMACallback()
	{
		// Blocking is what makes the move wait for this frame.
		isBlocking = true;
	}
}
