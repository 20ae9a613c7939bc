/*
 * Base behaviour for interactive puzzles: an activator enables the puzzle through Activate, and
 * Success deactivates it, which hands the camera back through that activator, then fires the
 * optional SuccessTrigger. Exit, Reset and BuyOut only log here.
 */
using UnityEngine;

public class BsPuzzle : MonoBehaviour
{
	#region Public Properties
	
	public BsTrigger SuccessTrigger;
	
	public bool CanInteract;
	
	#endregion
	
	#region Protected Properties
	
	protected BsPuzzleInteract puzzleActivator;
	
	#endregion
	
	#region Public Functions
	
	public virtual void Activate(BsPuzzleInteract activator)
	{
		if(!CanInteract)
		{
			CanInteract = true;
			this.puzzleActivator = activator;
		}
	}
	
	public virtual void Deactivate()
	{
		// Without a recorded activator, CanInteract is left unchanged and no camera is released.
		if(puzzleActivator == null) return;
		CanInteract = false;
		puzzleActivator.ReleaseCamera();
	}
	
	public virtual void Success()
	{
		Deactivate();
		if(SuccessTrigger != null)
			SuccessTrigger.Trigger();
	}
	
	public virtual void Exit()
	{
		Debug.Log("Exit");
	}
	
	public virtual void Reset()
	{
		Debug.Log("Reset");
	}
	
	public virtual void BuyOut()
	{
		Debug.Log("BuyOut");
	}
	
	#endregion
	}
