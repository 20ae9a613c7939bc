using UnityEngine;

/// <summary>
/// Base class for the input schemes. It finds the player lazily and picks targets for attacks from
/// the run or facing direction.
/// </summary>
public abstract class CombatInputHandler : MonoBehaviour
{
	public bool debugDraw;
	public bool debugLog;
	
	protected GameObject playerObject;
	protected PlayerController ctrl;
	
	public bool sendMoveInput = false;
	public bool sendDodgeInput = false;
	public bool restrictAttackRange = true;
	
	public bool sendSlashInput = true;
	public bool sendHaymakerInput = true;
	public bool sendShootInput = true;
	
	public bool sendBlockInput = true;
	
	protected TargetableObject holdTarget;
	
	public float autoTargetDist = 2.5f;
	public float loseTargetDist = 5f;
	public float analogFudgeAngleThreshold = 115f;
	
	/// <summary>If the analog stick is pressed in this direction,
	/// apply a rotational sine effect (exponentiated by:)...?</summary>
	public float analogFudgeExponent = 1.2f;
	protected Vector2 lastRunDirection = Vector2.zero;

	public float nearTargetDistance = 2.5f;
	
	public EnemyController EnemyLeft;
	public bool OffscreenEnemyLeft;
	public bool OffscreenEnemyLeftAttacking;
	
	public EnemyController EnemyRight;
	public bool OffscreenEnemyRight;
	public bool OffscreenEnemyRightAttacking;
	
	public float tapTimeout = 0.22f;
	
	public Texture offscreenTex;
	
	public Rect btnAreaEnemyLeft;
	public Rect btnAreaEnemyRight;
	
	public SyberioUIButton3D btnLeft;
	public SyberioUIButton3D btnRight;
	
	public TargetableObject bestGuessTarget;
	public TargetableObject nearBestGuessTarget;
	
	public Texture btnTexEnemyIndicator;

	public virtual void OnUpdate()
	{
		if (playerObject == null) {
			// Retried each update because the player may be created after this handler.
			ctrl = PlayerController.InstanceExists ? PlayerController.Instance : null;
			if (null != ctrl) {
				playerObject = ctrl.gameObject;
			}
		}
	}
	
	public virtual void Start()
	{
		ctrl = PlayerController.Instance;
		if (null != ctrl) {
			playerObject = ctrl.gameObject;
		}
	}
	
	public virtual void ResetInput(CombatInputHandler other = null)
	{
		if (null != other) {
			sendMoveInput = other.sendMoveInput;
			sendDodgeInput = other.sendDodgeInput;
			sendSlashInput = other.sendSlashInput;
			sendHaymakerInput = other.sendHaymakerInput;
			sendShootInput = other.sendShootInput;
			sendBlockInput = other.sendBlockInput;
		}
	}

	public virtual VPadControl GetVpad()
	{
		return null;
	}

	public virtual void HandleMovementVector(Camera cam, Vector2 input, float moveClampDistance)
	{
		float sqrMagnitude = input.sqrMagnitude;
		// Near-zero input counts as no input and stops the player, unless the player is
		// interacting.
		if (sqrMagnitude > 0.00001f)
		{
			// Fudge the control stick direction so that pressing it forward at anything
			// from forward to 115 degrees off-center actually counts as forward.
			float angle = Vector2.Angle(Vector2.up, input);
			if(angle < analogFudgeAngleThreshold) {
				// Pulls the stick direction toward forward. With threshold 115 and exponent 1.2,
				// 57.5 degrees becomes about 25. At 115 degrees and beyond the input is unchanged.
				float fudgeExponent = Mathf.Pow(angle / analogFudgeAngleThreshold, analogFudgeExponent);
				angle *= fudgeExponent;
				if(input.x < 0f) {
					// Angles are measured clockwise from up, so left-side input is mirrored to 360
					// - angle.
					angle = 360f - angle;
				}
				angle *= Mathf.Deg2Rad;
				input = input.magnitude * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
			}
			
			// Do these calculations in 2D because the query and isometric cameras may
			// as well be identical, now that we move on the navmesh.
			Vector2 forward = ((Vector3) cam.transform.forward).To2D().normalized;
			Vector2 right = ((Vector3) cam.transform.right).To2D().normalized;
			Vector2 inputFinal2D = forward * input.y + right * input.x;
			// The run target is always moveClampDistance away, whatever the stick magnitude.
			inputFinal2D = inputFinal2D.normalized * moveClampDistance;
			Vector3 target = ctrl.transform.position + inputFinal2D.To3D(0f);
			ctrl.RunTo(target,false,false);
			ctrl.navWalk = false;
			lastRunDirection = forward * input.y + right * input.x;
			// Remembered, scaled to length 2, as the direction used for picking targets.
			lastRunDirection = lastRunDirection.normalized*2f;
		}
		else if (!ctrl.Interacting)
		{
			ctrl.StopMoving();
		}		
	}
	
	public virtual void SetOffScreenEnemy(TargetableObject obj)
	{
		EnemyController temp = obj.GetComponent<EnemyController>();
		Camera cam = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists ? SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera : null;
		if (temp == null || cam == null)
		{
			return;
		}
		
		Vector3 screenPosition = cam.transform.InverseTransformPoint(temp.transform.position);
		
		bool isImminent = temp.IsDamageImminent;
		// Enemies on the camera's left go on the left slot, everything else on the right. A slot
		// is replaced only when it is empty, or when it holds a non-attacking enemy and the new
		// one is about to deal damage.
		if (screenPosition.x <= 0.0f && (!OffscreenEnemyLeft || (!OffscreenEnemyLeftAttacking && isImminent)))
		{
			OffscreenEnemyLeft = true;
			OffscreenEnemyLeftAttacking = isImminent;
			EnemyLeft = temp;
		}
		else if (screenPosition.x > 0.0f)
		{
			if (!OffscreenEnemyRight || (!OffscreenEnemyRightAttacking && isImminent))
			{
				OffscreenEnemyRight = true;
				OffscreenEnemyRightAttacking = isImminent;
				EnemyRight = temp;
			}
		}
	}
	
	protected virtual void DoDirectionalTargetSelection()
	{
		//reset offscreen enemies
		this.OffscreenEnemyLeft = false;
		this.OffscreenEnemyRight = false;
		
		//setup helper references and variables
		bool usingAutoDirection = lastRunDirection.sqrMagnitude > 0.00001f;
		Vector2 dir = usingAutoDirection ? lastRunDirection : ((Vector3) ctrl.transform.forward).To2D();
		float bestSquaredMag = float.MaxValue;
		float bestAngle = float.MaxValue;
		float bestFacingAngle = float.MaxValue;
		Vector2 playerPos = ctrl.transform.position.To2D();
		float sqrNearTargetDistance = nearTargetDistance * nearTargetDistance;
		Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists ? SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera : null;
		// Only used when a scene camera exists; the null check below skips the off-screen test otherwise.
		Vector3 mainCamForward = null != mainCam ? mainCam.transform.forward : Vector3.forward;
		
		if (bestGuessTarget != null && !bestGuessTarget.IsValidTarget) {
			bestGuessTarget = null;
		}
		if (nearBestGuessTarget != null && !nearBestGuessTarget.IsValidTarget) {
			nearBestGuessTarget = null;
		}
		
		//if the vpad movement to control our facing direction is not being used and there
		//is a current target or last attack target, use that as our near guess target
		bool continueSearching = true;
		// Without stick direction, a valid living current target, or a valid living last attack
		// target while still attacking, keeps its lock and skips the search.
		if (!usingAutoDirection) {
			EnemyController curEnemy = ctrl.curTarget == null ? null : ctrl.curTarget.DamageableObject as EnemyController;
			EnemyController lastEnemy = ctrl.lastAttackTarget == null ? null : ctrl.lastAttackTarget.DamageableObject as EnemyController;
			if (ctrl.hasTarget && null != ctrl.curTarget && ctrl.curTarget.IsValidTarget
					&& (null == curEnemy || curEnemy.isAlive)) {
				continueSearching = false;
				bestGuessTarget = ctrl.curTarget; // vpad found no other best guess, so the close guess is the only guess.
				nearBestGuessTarget = ctrl.curTarget;
			} else if (null != ctrl.lastAttackTarget && ctrl.isAttacking && ctrl.lastAttackTarget.IsValidTarget
					&& (null == lastEnemy || lastEnemy.isAlive)) {
				continueSearching = false;
				bestGuessTarget = ctrl.lastAttackTarget; // again, elevated to possibly-best guess, because no vpad found one.
				nearBestGuessTarget = ctrl.lastAttackTarget;
			}
		}
		
		
		//loop through all the target objects
		foreach(TargetableObject go in BSUtil.targets)
		{
			if (go.gameObject == playerObject || go.Alignment == ctrl.Alignment)
				continue;
			
			if (!go.IsValidTarget)
				continue;
			
			bool didSetOffscreen = false;
			if (null != mainCam)
			{
				//see if it's on screen, if it's not note it
				Bounds objectBounds = go.gameObject.collider.bounds;
				didSetOffscreen = Vector3.Angle(objectBounds.center - mainCam.transform.position, mainCamForward)
					> (mainCam.fieldOfView);
				
				if (didSetOffscreen)
				{
					SetOffScreenEnemy(go);
				}
				else
				{
					const float padding = 10.0f;
					
					Vector2 screenPos = ((Vector2) mainCam.SceneWorldToScreenPoint(objectBounds.center)).ClampToScreen();
					// Objects within 10 pixels of a screen edge are also counted as off-screen.
					if (screenPos.x < padding || screenPos.y < padding || screenPos.x > Screen.width - padding || screenPos.y > Screen.height - padding)
					{
						SetOffScreenEnemy(go);
					}
				}
			}
			
			if (continueSearching)
			{
				//get some info about this target
				Vector2 toItem = go.transform.position.To2D() - playerPos;
				float angle = Vector2.Angle(dir,toItem);
				float squaredMag = toItem.sqrMagnitude;
				
				//check how close this thing is to our required angle and if it's the best so far, save it
				if (angle < bestFacingAngle)
				{
					bestFacingAngle = angle;
					bestGuessTarget = go;
				}
				
				//check if this thing is within this guesstimated area.
				if (squaredMag < sqrNearTargetDistance) {
					//is this thing closest to the angle or towards our last direction/facing stuff
					if (null == nearBestGuessTarget ||
						(!usingAutoDirection && squaredMag < bestSquaredMag)
						|| (usingAutoDirection && angle < bestAngle)) {
						bestSquaredMag = squaredMag;
						bestAngle = angle;
						nearBestGuessTarget = go;
					}
				}
			}	
		}
    }

	public virtual void OnStartInteract()
	{
	}
}
