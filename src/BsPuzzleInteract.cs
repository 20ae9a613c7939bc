/*
 * Interactive object that starts a puzzle: its first Interact checks that the player location,
 * camera location and puzzle are set, calls TakeCamera, and passes itself to the puzzle as the
 * activator, which later calls ReleaseCamera on deactivation.
 */
using UnityEngine;

public class BsPuzzleInteract : InteractiveObject 
{
	#region Public Properties

    public Transform TargetPlayerLocation;

	public Transform TargetCameraLocation;
	private float movSpeedMax;
	private float rotSpeedMax;
	
	private float movSlowDist;
	private float rotSlowDist;
	
	private float rotSpeedExp;
	private float movSpeedExp;
	
	public float activeDistance;
		
	public BsPuzzle Puzzle;

	#endregion
		
		#region Private Properties
		
		private Transform runPosition;
		private bool hasCamera;

		#endregion

        #region Event

		protected override void Start() 
		{
			base.Start();
        }

        public override string Interact()
        {
            // Only the first call activates; hasCamera is never cleared in this class, so every
            // later call returns an empty string.
            if (!hasCamera)
            {
			    hasCamera = true;
                Debug.Log("Puzzle Activated");
			
			    if(TargetPlayerLocation == null)
				    throw new UnityException("Puzzle target player location not set.");
			
			    if(TargetCameraLocation == null)
				    throw new UnityException("Puzzle target camera location not set.");
			
			    if(Puzzle == null)
				    throw new UnityException("Puzzle not set.");

                TakeCamera();
                Puzzle.Activate(this);

			    return base.Interact();
            }
            
			return string.Empty;
        }

		protected override void Update() 
		{
            base.Update();        
		}

		#endregion

	#region Public Methods
		public override Vector3 GetInteractionPosition()
		{
			// The player is placed at the configured target transform rather than at this object.
			return TargetPlayerLocation.position;
		}
	
		/// <summary>
		/// Empty hooks for subclasses: TakeCamera runs during Interact just before Puzzle.Activate,
		/// and ReleaseCamera runs from BsPuzzle.Deactivate.
		/// </summary>
		public virtual void TakeCamera()
		{
			
		}
		
		public virtual void ReleaseCamera()
		{
			
		}

		#endregion
}
