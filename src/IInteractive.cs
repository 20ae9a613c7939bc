using UnityEngine;

/// <summary>
/// Something the player walks up to and uses.
/// </summary>
public interface IInteractive
{
	/// <summary>
	/// Uses the object; returns the name of the animation the player plays for it.
	/// </summary>
	string Interact();

	void CancelInteraction();

	/// <summary>
	/// Where the player stands to use it.
	/// </summary>
	Vector3 GetInteractionPosition();

	/// <summary>
	/// Where the player looks while using it.
	/// </summary>
	Vector3 GetInteractionLookPosition();
}
