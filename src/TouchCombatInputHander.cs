/*
 * Tracks up to two screen touches, one per half of the screen, and turns a quick tap on an
 * offscreen-enemy button into a dive and target change. Each frame, OnUpdate calls UpdateTouches,
 * which maps Unity touches onto leftTouch and rightTouch by finger id. DoOffscreenButtonTests then
 * reads the state those two records hold. When a finger lifts, its record has exists false and
 * isNew true until the next UpdateTouches pass, and that is how a release is detected. InputTouch
 * also sums how far the finger travelled and groups its movement into numbered swipes.
 */
using UnityEngine;

public abstract class TouchCombatInputHander : CombatInputHandler
{
	[System.Serializable]
	public class InputTouch
	{
		public int fingerId;
		public int swipeId;
		/// <summary>
		/// Frame of the last Update; after the touch loop, a record whose value is not the current
		/// frame is treated as lifted and reset.
		/// </summary>
		public int lastUpdateFrame;

		public bool exists;
		public bool isNew;

		public float startTime;
		/// <summary>
		/// Only set when an existing touch is reset, so after release Age stays fixed at the hold
		/// duration.
		/// </summary>
		public float endTime;		// for age
		/// <summary>
		/// Total pixel path since the touch began; swipeTravel counts only the current swipe.
		/// </summary>
		public float touchTravel;
		public float swipeTravel;
	
		// swipe input
		public Vector2 startPos;
		public Vector2 curPos, lastPos;
		public Vector2 curDelta, lastDelta;
		/// <summary>
		/// Smoothed direction of motion; each new delta is compared against it to decide whether
		/// the swipe continues.
		/// </summary>
		public Vector2 momentum;

		protected float smoothFactor;
		/// <summary>
		/// Degrees; Vector2.Angle never exceeds 180, so a value of 360 means only zero momentum
		/// starts a new swipe.
		/// </summary>
		protected float angleThreshold;

		public InputTouch(float smoothFactor, float angleThreshold)
		{
			this.smoothFactor = smoothFactor;
			this.angleThreshold = angleThreshold;
			swipeId = 0;
			startTime = 0;	// for safety in case we have a deleted touch...
			endTime = 0;
			touchTravel = 0;
			swipeTravel = 0;
			Reset();
		}

		public float Age
		{
			get{ return Mathf.Max(exists ? Time.realtimeSinceStartup - startTime : endTime - startTime, 0); }
		}

		public virtual void Reset()
		{
			fingerId = -1;
			lastUpdateFrame = -1;
			isNew = true;
			// Guarded by exists, so repeated Resets on a released touch do not stretch its Age.
			if (exists) endTime = Time.realtimeSinceStartup;
			exists = false;
			// Cleared so the next touch's first movement always starts a new swipe id.
			momentum = Vector2.zero;
		}

		/// <summary>
		/// The first call after Reset starts timing and zeroes travel; isNew is true only on that
		/// call.
		/// </summary>
		public virtual void Update(Touch touch)
		{
			lastUpdateFrame = Time.frameCount;
			fingerId = touch.fingerId;
			if (exists) {
				isNew = false;
			} else {
				isNew = true;
				startTime = Time.realtimeSinceStartup;
				touchTravel = 0;
				swipeTravel = 0;
			}
			exists = true;

			lastPos = curPos;
			curPos = touch.position;
			// Snapping lastPos makes the first delta zero instead of a jump from the previous
			// touch's position.
			if (isNew){
				startPos = curPos;
				lastPos = curPos;
			}
			
			lastDelta = curDelta;
			curDelta = curPos-lastPos;
			if (curDelta != Vector2.zero){
				float normalDist = curDelta.magnitude;
				touchTravel +=normalDist;
				// check angle, reduce momentum per angle
				float momentumAngle = Vector2.Angle(curDelta, momentum);
				// Example with smoothFactor 2 and threshold 75: momentum (10,0) and delta (0,10)
				// form a 90-degree angle, which starts a new swipe with swipeTravel 10; delta
				// (10,1) at about 5.7 degrees continues the swipe, and momentum becomes
				// ((20,0)+(10,1))/3 = (10,0.33).
				if (momentum == Vector2.zero || momentumAngle > angleThreshold){
					// Max keeps the id non-negative if the increment wraps past int.MaxValue.
					swipeId = Mathf.Max(swipeId+1,0);
					swipeTravel = normalDist;
					momentum = curDelta;
				}else{
					swipeTravel +=normalDist;
					momentum = (momentum*smoothFactor + curDelta)/(smoothFactor+1);
				}
			}
		}
	}

	public InputTouch leftTouch, rightTouch;
	public float tapSkidInches = 0.25f;		// long touches are OK if we haven't moved this much
	public int lookFingerCount = 2;
	
	
	public override void Start()
	{
		base.Start();

		// A factor of 1 averages old momentum and the new delta equally, and 360 degrees means a
		// turn never splits a swipe.
		leftTouch = new InputTouch(1, 360);
		rightTouch = new InputTouch(1, 360);
	}
	
	
	public override void OnUpdate()
	{
		base.OnUpdate();
		
		UpdateTouches();
		DoOffscreenButtonTests();
	}

	// UPDATE INPUT ****************************************
	protected virtual void UpdateTouches()
	{
		int touchCount = Input.touchCount;
		bool leftReset = false;
		bool rightReset = false;
		for (int i = 0; i < touchCount;  i++){
			Touch touch = Input.GetTouch(i);
			if (touch.fingerId > 20) continue; 
			// Ended and canceled touches are skipped here; the frame check after the loop resets
			// the records that no longer report.
			if (	touch.phase == TouchPhase.Ended ||
					touch.phase == TouchPhase.Canceled){
				continue;
			}
			
			// A new finger that reuses a tracked id clears the old record first, and the reset
			// flags stop the end-of-loop pass from clearing its release isNew.
			if (touch.phase == TouchPhase.Began){
				if (touch.fingerId == leftTouch.fingerId){
					leftTouch.Reset();
					leftReset = true;
				}else if (touch.fingerId == rightTouch.fingerId){
					rightTouch.Reset();
					rightReset = true;
				}
			}

			// keep in same field
			if (touch.fingerId == leftTouch.fingerId && touch.phase != TouchPhase.Began){
				leftTouch.Update(touch);
			}else if (touch.fingerId == rightTouch.fingerId && touch.phase != TouchPhase.Began){
				rightTouch.Update(touch);
			}
			// assign new
			else if (!UIManager.instance.DidAnyPointerHitUI() && touch.fingerId != leftTouch.fingerId && touch.fingerId != rightTouch.fingerId)
			{
				float xMid = Screen.width*0.50f;
				if (touch.position.x < xMid){
                    if (leftTouch.exists == false)
                        leftTouch.Update(touch);
				}else{
                    if (rightTouch.exists == false)
					    rightTouch.Update(touch);
				}
			}
		}

		// reset
		int frameCount = Time.frameCount;
		// After this Reset, isNew stays true for one pass and is then cleared by the else branch
		// on the next pass, unless a Began reset set the flag.
		if (leftTouch.exists && leftTouch.lastUpdateFrame != frameCount)
		{
			leftTouch.Reset();
		}
		else if (!leftTouch.exists && leftTouch.isNew && !leftReset) 
		{
			leftTouch.isNew = false;
		}

		if (rightTouch.exists && rightTouch.lastUpdateFrame != frameCount)
		{
			rightTouch.Reset();
		}
		else if (!rightTouch.exists && rightTouch.isNew && !rightReset) 
		{
			rightTouch.isNew = false;
		}
	}


	protected virtual void DoOffscreenButtonTests()
	{
		// check buttons, touch pos
		if (ctrl.inputHandler != this || ctrl.Mode != PlayerControllerMode.Combat) return;
		if (ctrl.isDiving) {
			if (null != btnLeft) btnLeft.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
			if (null != btnRight) btnRight.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
			return;
		}
		// Travel is divided by DPI to compare in inches; for example, 30 px at 160 dpi is about
		// 0.19 inch, which is under the 0.25 default.
		float screenDPI = Mathf.Max(PlatformQualitySettings.ScreenDPI, 72);		// HACK TEST: hard min for iPad Mini, and safely avoids devide by zero in editor
		// CHECK MOUSE IN/OUT of button, check holds
		if (OffscreenEnemyLeft){
			// It counts as a tap only if short, nearly still, and both the start and current
			// positions lie in the button area. While held, the button shows down; on the release
			// pass the press fires once.
			if (	leftTouch.Age < tapTimeout
				&&	leftTouch.touchTravel/screenDPI < tapSkidInches
				&&	btnAreaEnemyLeft.Contains(leftTouch.startPos)
				&&	btnAreaEnemyLeft.Contains(leftTouch.curPos)
			){
				if (leftTouch.exists){
					if (null != btnLeft) btnLeft.SetControlState(UIButton3D.CONTROL_STATE.DOWN);		// totally inside button
				}else{
					if (null != btnLeft) btnLeft.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
					if (leftTouch.isNew) OnOffscreenButtonPress(EnemyLeft, EnemyLeft.TargetableInstance);
				}
			}else{
				if (null != btnLeft) btnLeft.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
			}
		}

		// CHECK MOUSE IN/OUT of button, check holds
		if (OffscreenEnemyRight){
			if (	rightTouch.Age < tapTimeout
				&&	rightTouch.touchTravel/screenDPI < tapSkidInches
				&&	btnAreaEnemyRight.Contains(rightTouch.startPos)
				&&	btnAreaEnemyRight.Contains(rightTouch.curPos)
			){
				if (rightTouch.exists){
					if (null != btnRight) btnRight.SetControlState(UIButton3D.CONTROL_STATE.DOWN);		// totally inside button
				}else{
					if (null != btnRight) btnRight.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
					if (rightTouch.isNew) OnOffscreenButtonPress(EnemyRight, EnemyRight.TargetableInstance);
				}
			}else{
				if (null != btnRight) btnRight.SetControlState(UIButton3D.CONTROL_STATE.NORMAL);
			}
		}	
					
	}

	/// <summary>
	/// Dives the full player-to-enemy distance, away from the enemy if its damage is imminent and
	/// toward it otherwise. It then sets the target and the offscreen flag.
	/// </summary>
	protected virtual void OnOffscreenButtonPress(EnemyController eCtrl, TargetableObject enemyTarget)
	{
		// special pre-teleport logic for when an enemy is pressed
		if (eCtrl != null){
			Vector3 toEnemy = eCtrl.transform.position - PlayerController.Instance.transform.position;
			if (eCtrl.IsDamageImminent){
				// Dive away
				PlayerController.Instance.DiveTo(PlayerController.Instance.transform.position - toEnemy, false);
			}else{
				// Dive towards
				PlayerController.Instance.DiveTo(PlayerController.Instance.transform.position + toEnemy, false);
			}
		}

		// set the target & flag that we are teleporting to offscreen
		PlayerController.Instance.SetTarget(enemyTarget);
		PlayerController.Instance.targetToOffscreen = true;

		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera){
			CameraController camController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.GetComponent<CameraController>();
			// With a null eCtrl the dive and camera forcing are skipped, but the target and flag
			// are still set.
			if (null != camController && null != camController.combatCamera && null != eCtrl){
				camController.combatCamera.ForceTarget(eCtrl);	// fake LOS, due to offscreen stuff
			}
		}
	}
}
