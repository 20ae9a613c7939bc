/*
 * Camera state run by a CameraController that moves the camera around a shoulder bone of the
 * player. Start finds that bone and seeds the real-time clock. Update measures unscaled frame
 * time, and LateUpdate then moves the camera in one of two modes. In ArcBall mode, the default,
 * the camera first eases to a point at its current distance from the bone, then orbits it while
 * the left mouse button feeds a velocity that decays every frame. In FreeLook mode, mouse drags
 * become a smoothed, capped angular velocity that turns the camera in place. FreeLook needs Update
 * before LateUpdate, because it scales by RealTimeDelta.
 */
using UnityEngine;

[System.Serializable]
public class FreeLookCameraState : ICameraState
{
	public enum FreeLookMode
	{
		FreeLook,
		ArcBall,
	}
	
	/// <summary>
	/// Subclasses can switch this before LateUpdate runs; ArcBall is used unless changed.
	/// </summary>
	protected FreeLookMode mode = FreeLookMode.ArcBall;
	
	public float MaxTwoFingersDistance = 300;
	
	public float SensitivityX = 0.05f;
	public float SensitivityY = 0.05f;
	
	public bool InvertX = true;
	public bool InvertY = true;
	
	public float MaxVerticalAngle = 50;
	public float MaxHorizontalAngle = 70;
	
	public float NeckStrainAngle = 20;
	
	public float MaxVelocity = 300;
	
	public float LookSmoothFactor = 1.25f;
	public float DragFactor = 0.09f;
	
	public float MaxSpeedForReturnOnIdle = 4f;
	
	protected Vector2 velocity = Vector2.zero;
	private float angleX;
	private Vector2 lastPos = Vector2.zero;
	
    public float Radius = 5.0f;
    public Vector3 Offset = new Vector3( 0.0f, 2.0f, 0.0f );
    private float xSpeed = 120f;
    private float ySpeed = 100f;
    private float yUpperLimit = 340f;
    private float yLowerLimit = 50f;

    private bool wasHoldingButton;
	private bool cameraAtTarget;

    private Vector3 direction = Vector3.zero;
	
	protected float PrevRealTime;
	protected float RealTimeDelta;
	
	public virtual bool HoldState
	{
		get{ return false; }
	}
	
	public virtual bool DoBaseUpdate
	{
		get{ return false; }
	}

    protected CameraController camera;
    protected PlayerController host;

    private Transform target;
	
	public virtual void Start(CameraController camera, PlayerController host)
	{
        this.camera = camera;
        this.host = host;

        // The bone is searched under PlayerController.Instance, not the host argument, and
        // LateUpdate reads target.position, so the bone must exist before this state runs.
        target = BSUtil.FindChildTransform(PlayerController.Instance.gameObject, "Skeleton_Nulls_Root:L_Shoulder_bone" );
		
		// Seeding the clock here makes the first Update delta measure from Start rather than from
		// application startup.
		PrevRealTime = Time.realtimeSinceStartup;
		Reset();
	}

    /// <summary>
    /// Clearing both flags makes the next ArcBall LateUpdate take a fresh distance and ease the
    /// camera in again.
    /// </summary>
    public virtual void Reset()
    {
        wasHoldingButton = false;
        cameraAtTarget = false;
    }

    public virtual void EnterState ()
    {
        
    }
    
    public virtual void ExitState ()
    {
        
    }
    
    public virtual void Update ()
    {
        // realtimeSinceStartup ignores Time.timeScale, so look speed stays the same when game time
        // is slowed or paused.
        RealTimeDelta = Time.realtimeSinceStartup - PrevRealTime;
        PrevRealTime = Time.realtimeSinceStartup;
    }

    public virtual void LateUpdate()
    {
        if(mode == FreeLookMode.FreeLook)
        {
            UpdateFreeLook();
        }
        else
        {
            // On the first ArcBall frame after Reset, the current camera-to-bone distance becomes
            // a fixed offset straight back along local z. Rotating it by the camera rotation
            // always puts the camera that far behind the bone.
            if (!wasHoldingButton)
            {
                //set the initial target position
                float dist = Vector3.Distance(camera.transform.position, target.position);
                direction = new Vector3(0f, 0f, -dist);
                wasHoldingButton = true;
            }
            UpdateArcball();
        }
    }
	
	protected virtual void UpdateArcball()
	{
		if (!cameraAtTarget)
		{
			//move camera to specified position
            Vector3 realTarget = (camera.transform.rotation * direction) + target.position;
            Vector3 smoothedPos = camera.transform.position;

            // SmoothStep with t = deltaTime*20 moves a share of the remaining gap each frame. At
            // 60 fps t ≈ 0.33, giving about 26% per frame. At 0.05 s or longer t reaches 1, and
            // the camera jumps straight to the target.
            smoothedPos.x = Mathf.SmoothStep(smoothedPos.x, realTarget.x, Time.deltaTime * 20f);
            smoothedPos.y = Mathf.SmoothStep(smoothedPos.y, realTarget.y, Time.deltaTime * 20f);
            smoothedPos.z = Mathf.SmoothStep(smoothedPos.z, realTarget.z, Time.deltaTime * 20f);

            camera.transform.position = smoothedPos;

            // After the camera comes within 0.01 units, it stays in orbit mode until Reset.
            if (Vector3.Distance(realTarget, smoothedPos) <= 0.01f)
            {
                cameraAtTarget = true;
            }
		}
        else
        {
            // Mouse input only adds to velocity while the button is held. The decay below keeps
            // the orbit coasting after release.
            if (Input.GetMouseButton(0))
            {
                velocity.x += Input.GetAxis("Mouse X")*xSpeed*0.02f;
                velocity.y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
            }
			
			// Euler angles come back in 0..360, so looking up reads as pitch near 360, not
			// negative.
			float finalXAngle = camera.transform.eulerAngles.y;
			float finalYAngle = camera.transform.eulerAngles.x;
			
			finalXAngle += velocity.x;
			finalYAngle += velocity.y;

            // Pitch is held in 0..50 (looking down) or 340..360 (up to 20° up), with 200 as the
            // split. For example, 300 snaps to 340, 60 snaps to 50, and 345 is kept.
            if (finalYAngle > 200 && finalYAngle < yUpperLimit)
            {
                finalYAngle = yUpperLimit;
            }
            if (finalYAngle < 200 && finalYAngle > yLowerLimit)
            {
                finalYAngle = yLowerLimit;
            }
			
			Quaternion rotation = Quaternion.Euler(finalYAngle, finalXAngle, 0);
			Vector3 position = rotation * direction + target.position;

            camera.transform.rotation = rotation;
            camera.transform.position = position;
			
			// Each frame keeps 70% of the velocity, for example 10 → 7 → 4.9, so the decay is per
			// frame and not per second.
			velocity *= 0.7f;
        }
    }
	
    protected virtual void UpdateFreeLook()
    {
        // Record the position of the mouse when dragging starts
        if (Input.GetMouseButtonDown(0))
        {
            lastPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
		
        if (Input.GetMouseButton(0))
        {
			Vector2 newPos = Input.mousePosition;
			
			CalcVelocity(newPos);
        }
		
        // Dragging
        velocity -= velocity * DragFactor;
			
        // Only velocity is zeroed here, not the angle, so one frame's step can carry past a limit.
        // Looking up past 340 stops upward motion (negative y), and looking down past 50 stops
        // downward motion.
        angleX = camera.transform.localEulerAngles.x;
 
        if ((angleX > 300 && angleX < yUpperLimit && velocity.y < 0) )
        {
            velocity.y = 0;
        }
        if ((angleX < 300 && angleX > yLowerLimit && velocity.y > 0) )
        {
            velocity.y = 0;
        }
		
		PerformRotation();
	}
	
	protected virtual void PerformRotation()
	{
        // Velocity is in degrees per second, scaled by unscaled frame time into this frame's
        // angles.
        Vector2 movement = velocity * RealTimeDelta;

        // Yaw turns about world up and pitch about the camera's own right axis, so no roll builds
        // up.
        camera.transform.Rotate( new Vector3( 0.0f, 1.0f, 0.0f ), movement.x, Space.World );
        camera.transform.Rotate( new Vector3( 1.0f, 0.0f, 0.0f ), movement.y, Space.Self );
	}
	
	protected virtual void CalcVelocity(Vector2 newPos)
	{
		// The pixel delta since the last sample, divided by frame time and scaled by sensitivity,
		// gives degrees per second. For example, 10 px in 0.02 s at 0.05 gives 25.
		Vector2 movement = newPos - lastPos;
		
		lastPos = newPos;
		
		movement.x = movement.x * SensitivityX / RealTimeDelta;
		movement.y = movement.y * SensitivityY / RealTimeDelta;
		
		// With both defaults true, x is negated and y is kept.
		if(InvertX)
		{
			movement.x *= -1;
		}
		
		if(!InvertY)
		{
			movement.y *= -1;
		}
		
		//makes it smoother
		velocity = (velocity * LookSmoothFactor + movement) / (LookSmoothFactor + 1);
		
		// The blend above keeps 1.25/2.25 ≈ 56% of the old velocity and 44% of the new sample. Its
		// length is then capped at MaxVelocity with the direction kept, so (400, 300) with a cap
		// of 300 becomes (240, 180).
		if(velocity.SqrMagnitude() > MaxVelocity * MaxVelocity)
		{
			velocity = velocity.normalized * MaxVelocity;
		}
	}
	
	public void UpdateAfterPlayerUpdate()
	{
	}
	
	public virtual void UpdateLookAt()
	{
	}
}
