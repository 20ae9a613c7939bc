using UnityEngine;

/// <summary>
/// One timed step inside a CombatMove; the move calls Start, then Update with normalized progress,
/// then End, plus move-wide start and end hooks.
/// </summary>
public class CombatMoveAction
{
	public CombatMove move;

	public bool isStarted;
	public bool isFinished;

	/// <summary>
	/// Blocking actions are expected to finish before the move continues.
	/// </summary>
	public bool isBlocking = true;

	public CombatMoveAction()
	{
	}

	public virtual void Reset()
	{
		isStarted = false;
		isFinished = false;
	}

	public virtual void OnAdd(CombatMove parentMove)
	{
		move = parentMove;
	}

	/// <summary>
	/// Call this to start this move event. Returns amount of time until the move event should be called again
	/// </summary>
	/// <param name="ctrl"></param>
	/// <returns></returns>
	public virtual float Start(ActorController ctrl)
	{
		isStarted = true;
		return 0.0f;
	}

	public virtual bool Update(ActorController ctrl, float t)
	{
		return true;
	}

	public virtual void End(ActorController ctrl, bool naturalEnd)
	{
		isFinished = true;
	}

	public virtual void OnMoveStarted(ActorController ctrl)
	{
	}

	public virtual void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
	}
}
