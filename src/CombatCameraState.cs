/*
 * Picks where the combat camera sits and looks each frame by building candidate camera positions,
 * scoring each one and easing from the old winner to the new one. Update runs first: it filters
 * live enemies, chooses the primary and secondary focus, and tunes how often candidates are
 * re-scored based on the average frame time. UpdateAfterPlayerUpdate reads that focus and counts
 * the focal points. It then drops stale candidates, refills the list from fixed pools, ranks each
 * candidate with RankPosition and blends toward the best one once the hold time allows. Candidates
 * keep their camera and look points relative to the host, so they move with the host until they
 * are reset. With no focus and no pending waves, or under keyboard input, control passes to the
 * follow camera until a focus returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class CombatCameraState : ICameraState
{
	/// <summary>
	/// Scoring knobs read by RankPosition. Positive values add to a candidate's score and negative
	/// ones subtract from it. Each Do...Discard flag turns its failing check into an immediate -1,
	/// which drops the candidate. A zero CollisionFreeWeight, OutOfFramePenalty,
	/// BetweenHostAndCameraPenalty, EvenCompositionWeight, FacingWeight, NearDistanceWeight,
	/// NearAngleWeight or IdealTargetFramePenalty skips that check entirely.
	/// </summary>
	[Serializable]
	public class FuzzyWeights
	{
		/// <summary>
		/// Added when the candidate is the current position. PCPStart subtracts it again, and
		/// PCPZoom adds it when its base is the current position.
		/// </summary>
		public float StickyWeight = 1.5f;
		//If this is true and we have a far camera, will not check this potential position
		public bool DoNearCameraPenaltyDiscard = true;
		/// <summary>
		/// Applied to an in-frame enemy that is more than 0.2 closer to the camera than the host.
		/// It is scaled by 1.5 for the primary focus and 1.2 for the secondary focus.
		/// </summary>
		public float BetweenHostAndCameraPenalty = -5.00f; 
		//If this is true and anyone will is outside our frame, we will not consider this position
		public bool DoWillOutOfFramePenaltyDiscard = false;
		//Similar to above for anyone else but our target
		public bool DoTargetOutOfFramePenaltyDiscard = false;
		/// <summary>
		/// Full value at or inside the inner edge of the near band; RankPosition scales it by how
		/// far into the band the actor is.
		/// </summary>
		public float NearCameraPenalty = -2.0f;
		/// <summary>
		/// Grows by this much for each full band width beyond the far threshold, but can go no
		/// lower than half of OutOfFramePenalty before the per-actor multiplier is applied.
		/// </summary>
		public float FarCameraPenalty = -0.6f;
		/// <summary>
		/// Framed means a non-host actor in front of the camera whose focal point falls inside the
		/// central viewport rectangle.
		/// </summary>
		public bool DoNoTargetFramedDiscard = true;
		/// <summary>
		/// Multiplied by 5 for the host, 2 for the primary focus, 1.5 for the secondary focus and 1
		/// for anyone else.
		/// </summary>
		public float OutOfFramePenalty = -1.5f;
		/// <summary>
		/// Multiplied by a facing term that runs from 0 to 1.
		/// </summary>
		public float FacingWeight = 1.5f;
		public bool DoCollisionDiscard = true;
		/// <summary>
		/// Can be added twice per candidate, once for each collision raycast, and each time it is
		/// scaled by its collision factor.
		/// </summary>
		public float CollisionFreeWeight = 5f;
		/// <summary>
		/// The full weight applies when the candidate camera is within 2 units of the current
		/// target move position. It falls linearly to zero at 4 units.
		/// </summary>
		public float NearDistanceWeight = 0.5f;
		/// <summary>
		/// The full weight applies when the view direction is within about 26 degrees of the
		/// current view (cosine 0.9 or more). It reaches zero at 90 degrees.
		/// </summary>
		public float NearAngleWeight = 1.0f;
		public float EvenCompositionWeight = 1.0f;
		/// <summary>
		/// Each candidate holds the focus that was current when it was reset, so these match
		/// bonuses fade once the focus changes.
		/// </summary>
		public float PrimaryTargetMatchWeight = 2f;
		public float SecondaryTargetMatchWeight = 0.75f;
		public float IdealTargetFramePenalty = -2.00f;
	}

	/// <summary>
	/// Returned by every candidate's Weights property unless a subclass overrides it.
	/// </summary>
	public FuzzyWeights Weights;
	/// <summary>
	/// Set each UpdateAfterPlayerUpdate from the host's current target. focalDistance is the
	/// target's depth along the camera's forward axis, clamped to 0..200; a target 10 units away at
	/// 60 degrees gives 5.
	/// </summary>
	public bool hasFocalDistance;
	public float focalDistance;
	/// <summary>
	/// Starting value of currentFuzzyTime, and the value it jumps back to when frame time spikes.
	/// </summary>
	public float RecalculateFuzzinessTime = 0.4f;
	/// <summary>
	/// currentFuzzyTime only shrinks while it is still above this value.
	/// </summary>
	public float MinFuzzinessTime = 0.2f;
	/// <summary>
	/// A persisting candidate loses Persist once its Age exceeds this many seconds.
	/// </summary>
	public float PosDieTime = 1.5f;
	public float MinSqrDistCollisionCheck = 3f;
	/// <summary>
	/// Rate per second at which switchAmount moves from 0 to 1 during a blend. The host-state
	/// modifiers below are added to it; for example, blocking gives 2 - 0.9 = 1.1, so a blend takes
	/// about 0.9 seconds.
	/// </summary>
	public float PosSwitchSpeed = 2f;
	public float PosSwitchWalkModifier = 0.2f;
	public float PosSwitchDodgekModifier = 0.4f;
	public float PosSwitchAttackModifier = -0.2f;
	public float PosSwitchBlockModifier = -0.9f;
	/// <summary>
	/// Distance PCPZoom moves the camera along its base's view line.
	/// </summary>
	public float CamZoomAmount = 0.5f;
	public float CamRotateAmountMinor = 30f;
	/// <summary>
	/// Every candidate's look point is placed exactly this far from its camera point.
	/// </summary>
	public float LookDistance = 6.5f;
	public float TapTargetHoldTime = 2f;
	/// <summary>
	/// Host-local camera offset for PCPOverShoulder, whose x is mirrored for the left side. The
	/// look-at candidates use |z| as the distance back, y as the height and x as the sideways
	/// shift.
	/// </summary>
	public Vector3 OverShoulderCamOffset = new Vector3(1f, 2f, -3f);
	/// <summary>
	/// PCPSideOn puts the camera z units sideways from its look point and y above the host's feet.
	/// </summary>
	public Vector3 SideCamOffset = new Vector3(0f, 0.75f, -5f);
	/// <summary>
	/// Offset that the centered and spawn-focus candidates rotate toward the look point; its y is
	/// also the final camera height above the host.
	/// </summary>
	public Vector3 Centered2TargetOffset = new Vector3(0f, 2f, -3f);
	/// <summary>
	/// Host-local look point PCPOverShoulder uses when nothing is in focus.
	/// </summary>
	public Vector3 NoTargetOverShoulderLook = new Vector3(1f, 0.0f, 1f);
	/// <summary>
	/// Passed to GetFocalPoint for every actor's focal point.
	/// </summary>
	public float HeightPercent = 0.85f;
	/// <summary>
	/// Multiplied by deltaTime*60, so at 60 fps the FOV closes 20% of the gap each frame, and at 30
	/// fps it closes 40%.
	/// </summary>
	public float fovSmoothFactor = 0.2f;
	/// <summary>
	/// Minimum seconds since the last blend step before another switch is considered, unless the
	/// current rank is negative.
	/// </summary>
	public float CamHoldTime = 0.75f;
	public float DynamicPerformanceCheckInterval = 2.0f;
	/// <summary>
	/// With the 0.5 jitter zone, fuzzy time shrinks while the average game frame is below 28 ms and
	/// grows above 29 ms. Above 34 ms it resets to RecalculateFuzzinessTime at once.
	/// </summary>
	private const float fuzzyIncreaseMSThreshold = 28.5f;
	private const float fuzzyIncreaseJitterZone = 0.5f;
	private const float fuzzyDecreasePanicMS = 34f;
	
	private bool _fallingThroughToNavCam = false;
	/// <summary>
	/// Always set through this property rather than the field, so swipe attacks on the combat
	/// controller are disabled while the follow camera drives.
	/// </summary>
	private bool FallingThroughToNavCam
	{
		get { return _fallingThroughToNavCam; }
		set
		{
			_fallingThroughToNavCam = value;

			var bsCombat = currentController as BsCombatController;
			if (bsCombat != null)
				bsCombat.SwipeAttackingAllowed = !_fallingThroughToNavCam;
		}
	}

	/// <summary>
	/// Virtual hooks for subclasses; this class always reports no hold and asks for the base
	/// update.
	/// </summary>
	public virtual bool HoldState
	{
		get { return false; }
	}

	public virtual bool DoBaseUpdate
	{
		get { return true; }
	}

	protected PlayerController host;
	protected CameraController cameraController;
	/// <summary>
	/// Rebuilt every Update with the enemies that are alive, active and above zero health.
	/// RankPosition walks it and adds the host as one extra entry.
	/// </summary>
	protected List<ActorController> enemiesInCombat;
	
	/// <summary>
	/// A candidate camera pose. CamPos and LookPos are stored relative to the host position and
	/// turned into world points by Update. Rank holds the last RankPosition score, LastEvaluateTime
	/// throttles re-ranking and LastUpdateTime throttles UpdateState.
	/// </summary>
	[Serializable]
	private abstract class PotentialCameraPosition
	{
		public float Rank;
		public float LastEvaluateTime;
		public float LastUpdateTime;
		/// <summary>
		/// Reset seeds this in the range -0.1 to 0.1, so candidates reset together do not all pass
		/// PosDieTime on the same frame.
		/// </summary>
		public float Age;

		protected CombatCameraState combatCameraState;
		/// <summary>
		/// Set by Update. PCPOverShoulder checks it so its no-target look point is placed only
		/// before the candidate's first Update.
		/// </summary>
		protected bool HasUpdated;

		protected PotentialCameraPosition(CombatCameraState CombatCameraState)
		{
			combatCameraState = CombatCameraState;
			// The field of view is captured once, when the candidate is constructed in Start.
			FoV = combatCameraState.cameraController.camera.fieldOfView;
		}

		/// <summary>
		/// Added at the very end of RankPosition.
		/// </summary>
		public virtual float InherentWeight
		{
			get { return 0f; }
		}

		protected Vector3 CamPos { get; set; }

		public Vector3 WorldCamPos { get; protected set; }

		protected Vector3 LookPos { get; set; }

		public Vector3 WorldLookPos { get; protected set; }

		public Vector3 ToLookPos { get; protected set; }

		public float FoV { get; protected set; }

		/// <summary>
		/// Zero or less means RankPosition skips the ideal-target framing penalty.
		/// </summary>
		public virtual int IdealTargets
		{
			get { return -1; } //Ignore
		}
		
		public virtual FuzzyWeights Weights
		{
			get { return combatCameraState.Weights; }
		}

		/// <summary>
		/// In UpdateAfterPlayerUpdate, a candidate that no longer persists, has a rank of 0 or
		/// less, or is invalid is returned to its pool. The exceptions are the current position and
		/// any ancestor of a derived current position.
		/// </summary>
		public virtual bool Persist { get; protected set; }
		public virtual bool Valid { get; protected set; }

		public ActorController PrimaryFocus { get; protected set; }

		public ActorController SecondaryFocus { get; protected set; }

		public int FocalPoints { get; protected set; }

		/// <summary>
		/// Runs UpdateState at most every half currentFuzzyTime unless AlwaysUpdate is set; with
		/// 0.4 that is once per 0.2 s. Every call still rebuilds the world points from the host's
		/// current position, ages the candidate, and clears Persist once it is invalid, unranked or
		/// too old.
		/// </summary>
		public void Update(bool AlwaysUpdate)
		{
			if (AlwaysUpdate || Time.time >= LastUpdateTime + combatCameraState.currentFuzzyTime*0.5f)
			{
				UpdateState();
				LastUpdateTime = Time.time;
			}

			//Update positions as needed
			Transform hostTransform = combatCameraState.host.transform;
			WorldCamPos = CamPos + hostTransform.position;
			Vector3 WorldLookPosProposed = LookPos + hostTransform.position;
			WorldLookPosProposed.y = Mathf.Clamp(WorldLookPos.y, WorldCamPos.y - 0.3f, WorldCamPos.y);
			WorldLookPos = WorldLookPosProposed;

			// The look point is pushed along the camera-to-look direction to exactly LookDistance.
			// A look point 3 units away ends up 6.5 away in the same direction.
			ToLookPos = WorldLookPos - WorldCamPos;
			ToLookPos = ToLookPos.normalized*combatCameraState.LookDistance;
			WorldLookPos = WorldCamPos + ToLookPos;

			//Update aging
			HasUpdated = true;
			// Age advances on every call, whether or not UpdateState ran.
			Age += Time.deltaTime;
			if (Persist)
			{
				//Expire if it's time or if it's no longer valid
				if (!Valid || Rank <= 0 || Age > combatCameraState.PosDieTime)
				{
					Persist = false;
				}
			}
		}

		protected virtual void UpdateState()
		{
			
		}
		
		/// <summary>
		/// hit.distance is measured from WorldLookPos, the origin of RankPosition's first raycast.
		/// The camera is pulled in to 0.2 short of the hit, and only the world point changes, so
		/// the next Update rebuilds it from CamPos.
		/// </summary>
		public void AdjustForCollision(RaycastHit hit)
		{
			WorldCamPos = WorldLookPos - ToLookPos.normalized*(hit.distance - 0.2f);
		}

		/// <summary>
		/// Takes the owning state's current focus as this candidate's focus and restores full rank
		/// and validity. Subclasses call this first and then place their points.
		/// </summary>
		public virtual void Reset()
		{
			PrimaryFocus = combatCameraState.primaryFocus;
			SecondaryFocus = combatCameraState.secondaryFocus;
			FocalPoints = combatCameraState.focalPoints;
			LastEvaluateTime = 0f;
			LastUpdateTime = 0f;
			Rank = 1f;
			Valid = true;
			Persist = false;
			Age = UnityEngine.Random.value*0.2f - 0.1f;
		}

		/// <summary>
		/// Returns Vector3.zero when there is no primary focus, and callers blend that value in as
		/// it is.
		/// </summary>
		protected virtual Vector3 GetPrimaryFocus()
		{
			CameraController camera = combatCameraState.cameraController;
			if (PrimaryFocus != null)
				return camera.GetFocalPoint(PrimaryFocus.gameObject, combatCameraState.HeightPercent);
			
			return Vector3.zero;
		}
		
		protected virtual Vector3 GetSecondaryFocus()
		{
			CameraController camera = combatCameraState.cameraController;
			if (SecondaryFocus != null)
				return camera.GetFocalPoint(SecondaryFocus.gameObject, combatCameraState.HeightPercent);

			return Vector3.zero;
		}

		protected virtual Vector3 GetHostFocus()
		{
			CameraController camera = combatCameraState.cameraController;
			if (combatCameraState.host != null)
				return camera.GetFocalPoint(combatCameraState.host.gameObject, combatCameraState.HeightPercent);

			Debug.LogError("Camera has no host?");

			return Vector3.zero;
		}
	}

	/// <summary>
	/// Holds the pose the camera already had, or the pose of the last quick-time-event camera. Its
	/// negative inherent weight cancels the stickiness bonus it gets as current, so it keeps the
	/// view only until another candidate outranks it.
	/// </summary>
	private class PCPStart : PotentialCameraPosition
	{
		private readonly float DefaultFoV;

		public PCPStart(CombatCameraState CombatCameraState): base(CombatCameraState) { DefaultFoV = FoV; }

		public override float InherentWeight
		{
			get { return -Weights.StickyWeight; }
		}

		public override void Reset ()
		{
			base.Reset ();

			Transform hostTransform = combatCameraState.host.transform;
			
			//Do this relative to host
			QuickTimeEventController qte = SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists ? SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance : null;
			// The stored quick-time-event pose is consumed by nulling it, so later resets go back
			// to the live camera. Its look point is 3 units along the pose's local -forward, and
			// the FOV is set to 35.
			if (qte != null && qte.lastQTECameraPos != null)
			{

				Transform lqcp = qte.lastQTECameraPos;

				CamPos = lqcp.position;
				LookPos = lqcp.TransformPoint(-Vector3.forward*3);

				CamPos -= hostTransform.position;
				LookPos -= hostTransform.position;

				qte.lastQTECameraPos = null;

				FoV = 35f;
			}
			else
			{
				// Keeps the camera controller's current target move point and its look direction,
				// placing the look point 3 units out; Update later stretches it to LookDistance.
				Vector3 CamOrig = combatCameraState.cameraController.GetTargetMovePosition();
				Vector3 LookOrig = combatCameraState.cameraController.GetTargetLookPosition();

				CamPos = CamOrig - hostTransform.position;
				Vector3 Delta = LookOrig - CamOrig;
				Vector3 LookTransform = CamOrig + Delta.normalized*3f;

				LookPos = LookTransform - hostTransform.position;

				FoV = DefaultFoV;
			}
		}

		protected override void UpdateState ()
		{
			//Until otherwise stated
			Valid = true;
		}
	}

	/// <summary>
	/// Camera at the host-local shoulder offset fixed at Reset. It persists only while the host's
	/// facing stays within 30 degrees of its facing at reset.
	/// </summary>
	private class PCPOverShoulder : PotentialCameraPosition
	{
		public bool RightSide;
		private Vector3 StartFacing;

		public PCPOverShoulder(CombatCameraState CombatCameraState) : base(CombatCameraState) {}

		public override int IdealTargets
		{
			get { return 1; }
		}

		public override float InherentWeight
		{
			get
			{
				float InherentWeight = base.InherentWeight;
				// && binds tighter than ||, so +0.5 applies when the current combo style is "tap"
				// or when there are no focal points.
				if (combatCameraState.host.currentCombo != null && combatCameraState.host.currentCombo.style == "tap"
					|| FocalPoints == 0)
					InherentWeight += 0.5f;
				return InherentWeight;
			}
		}

		public override void Reset ()
		{
			base.Reset ();

			UpdateLookPos();

			//We are in host space here, values are relative to host
			var virtualCamPos = combatCameraState.OverShoulderCamOffset;
			// Mirrors the offset to the left shoulder.
			if (!RightSide)
				virtualCamPos.x = -virtualCamPos.x;

			Transform hostTransform = combatCameraState.host.transform;
			Vector3 camPos = hostTransform.TransformPoint(virtualCamPos);
			CamPos = camPos - hostTransform.position;

			StartFacing = hostTransform.forward;

			Persist = true;
		}

		protected override void UpdateState ()
		{
			Persist = Vector3.Angle(StartFacing, combatCameraState.host.transform.forward) < 30f;
			UpdateLookPos();
		}

		private void UpdateLookPos()
		{
			Transform hostTransform = combatCameraState.host.transform;
			// With no focus, the look point stays at the host-local default. Otherwise it blends
			// 75% primary focus and 25% host focus; with the host at (0,1.7,0) and the primary at
			// (4,1.7,0) it looks at (3,1.7,0).
			var showWilliam = FocalPoints == 0;
			if (showWilliam)
			{
				if (!HasUpdated)
				{
					LookPos = hostTransform.TransformPoint(combatCameraState.NoTargetOverShoulderLook) - hostTransform.position;
				}
			}
			else
			{
				var primaryFocus = GetPrimaryFocus()*0.75f + GetHostFocus()*0.25f;
				LookPos = primaryFocus - hostTransform.position;
			}
		}
	}

	/// <summary>
	/// Tracks the primary focus with its look point, while the camera stays where Reset put it
	/// relative to the host. It is invalid whenever there is no focal point.
	/// </summary>
	private class PCPLookAtPrimary : PotentialCameraPosition
	{
		public bool RightSide;

		public PCPLookAtPrimary(CombatCameraState CombatCameraState) : base(CombatCameraState) {	}

		public override int IdealTargets
		{
			get { return 1; }
		}

		public override void Reset()
		{
			base.Reset();
			
			UpdateLookPos();
			UpdateCamPos();

			Persist = true;
		}

		protected override void UpdateState()
		{
			Valid = FocalPoints > 0;
			
			if (Valid)
			{
				UpdateLookPos();
			}
		}

		private void UpdateLookPos()
		{
			LookPos = GetPrimaryFocus() - combatCameraState.host.transform.position;
		}
		
		private void UpdateCamPos()
		{
			// The camera is placed |z| units opposite the look direction, at height y, then
			// shifted sideways by x along the horizontal perpendicular (z,0,-x). With LookPos
			// (0,0,5) and the default offset, the base is (0,2,-3) and the side vector is
			// (-1,0,0), so RightSide gives (-1,2,-3).
			Vector3 camPos = (-LookPos).normalized*Math.Abs(combatCameraState.OverShoulderCamOffset.z);
			camPos.y = combatCameraState.OverShoulderCamOffset.y;
			Vector3 CamPosSide = new Vector3(camPos.z, 0f, -camPos.x).normalized*combatCameraState.OverShoulderCamOffset.x;
			CamPos = camPos + (RightSide ? CamPosSide : -CamPosSide);
		}
	}

	/// <summary>
	/// Builds the same camera pose as PCPLookAtPrimary, then turns both points 180 degrees about
	/// the vertical axis through the midpoint of the host and primary focal points. The camera ends
	/// up on the primary's far side, looking back.
	/// </summary>
	private class PCPLookAtWilliam : PotentialCameraPosition
	{
		public bool RightSide;

		public PCPLookAtWilliam(CombatCameraState CombatCameraState) : base(CombatCameraState) {	}

		public override int IdealTargets
		{
			get { return 1; }
		}

		public override void Reset()
		{
			base.Reset();
			
			UpdateCam();

			Persist = true;
		}

		protected override void UpdateState()
		{
			Valid = FocalPoints > 0;
			
			if (Valid)
			{
				UpdateCam();
			}
		}

		private void UpdateCam()
		{
			Transform hostTransform = combatCameraState.host.transform;

			LookPos = GetPrimaryFocus() - hostTransform.position;
			
			Vector3 camPos = (-LookPos).normalized*Math.Abs(combatCameraState.OverShoulderCamOffset.z);
			camPos.y = combatCameraState.OverShoulderCamOffset.y;
			Vector3 CamPosSide = new Vector3(camPos.z, 0f, -camPos.x).normalized*combatCameraState.OverShoulderCamOffset.x;
			CamPos = camPos + (RightSide ? CamPosSide : -CamPosSide);
			
			//The two targets should be on the bottom, with the center towards the top, but mirrored
			Vector3 TargetCenter = (GetHostFocus() + GetPrimaryFocus())*0.5f;
			Quaternion Rot = Quaternion.AngleAxis(180f, Vector3.up);
			// Rotating about Vector3.up keeps heights and negates horizontal offsets from the
			// midpoint, so a camera 3 units behind the midpoint ends up 3 units in front of it.
			CamPos = Rot*(CamPos + hostTransform.position - TargetCenter);
			// The look point is mirrored the same way from its own offset.
			LookPos = Rot*(LookPos + hostTransform.position - TargetCenter);
			CamPos = CamPos + TargetCenter - hostTransform.position;	//Note that both of these are no longer world space but relative to the host
			LookPos = LookPos + TargetCenter - hostTransform.position;
		}
	}

	/// <summary>
	/// Camera placed sideways from a blend of the host and enemy focus. It has no UpdateState of
	/// its own, so after Reset it stays fixed relative to the host until it expires or is dropped.
	/// </summary>
	private class PCPSideOn : PotentialCameraPosition
	{
		public bool RightSide;
		
		public PCPSideOn(CombatCameraState CombatCameraState) : base(CombatCameraState) {	}

		public override float InherentWeight
		{
			get { return -0.5f; }
		}

		public override void Reset()
		{
			base.Reset();

			Vector3 LookAtPos;
			// A living secondary focus shares the blend as 50% host, 40% primary and 10%
			// secondary; otherwise it is an even half and half.
			if (SecondaryFocus != null && SecondaryFocus.isAlive)
				LookAtPos = GetHostFocus()*0.5f + GetPrimaryFocus()*0.4f + GetSecondaryFocus()*0.1f;
			else
				LookAtPos = GetHostFocus()*0.5f + GetPrimaryFocus()*0.5f;

			Vector3 CamOffset = combatCameraState.SideCamOffset;
			Vector3 ToPrimary = (LookAtPos - GetHostFocus()).normalized;
			// The sideways direction is the horizontal perpendicular of the host-to-look
			// direction, keeping its y. The camera goes SideCamOffset.z along it, and its height
			// is then set to SideCamOffset.y above the host.
			Vector3 SidewaysDir = RightSide ? new Vector3(ToPrimary.z, ToPrimary.y, -ToPrimary.x) : new Vector3(-ToPrimary.z, ToPrimary.y, ToPrimary.x);
			Vector3 DesiredCamPos = LookAtPos + SidewaysDir*CamOffset.z;
			DesiredCamPos.y = combatCameraState.host.transform.position.y + CamOffset.y;


			Transform hostTransform = combatCameraState.host.transform;
			LookPos = LookAtPos - hostTransform.position;
			CamPos = DesiredCamPos - hostTransform.position;

			Persist = true;
		}
	}

	/// <summary>
	/// Keeps the camera controller's current camera point relative to the host, while the look
	/// point follows a 20/60/20 blend of host, primary and secondary focus. It is valid only while
	/// both foci are alive.
	/// </summary>
	private class PCPWeighted2Target : PotentialCameraPosition
	{
		public PCPWeighted2Target(CombatCameraState CombatCameraState) : base(CombatCameraState) {	}

		public override int IdealTargets
		{
			get { return 2; }
		}

		public override void Reset()
		{
			base.Reset();

			Valid = PrimaryFocus != null && PrimaryFocus.isAlive && SecondaryFocus != null && SecondaryFocus.isAlive;
			
			if (Valid)
			{
				CameraController camera = combatCameraState.cameraController;
				UpdateLookPos();
				
				CamPos = camera.GetTargetMovePosition() - combatCameraState.host.transform.position;
			}

			Persist = true;
		}
		
		protected override void UpdateState()
		{
			Valid = PrimaryFocus != null && PrimaryFocus.isAlive && SecondaryFocus != null && SecondaryFocus.isAlive;
			
			if (Valid)
			{
				UpdateLookPos();
			}
		}

		public void UpdateLookPos()
		{
			Vector3 AveragedTarget = GetHostFocus() * 0.2f + GetPrimaryFocus() * 0.6f + GetSecondaryFocus() * 0.2f;
			LookPos = AveragedTarget - combatCameraState.host.transform.position;
		}
	}

	/// <summary>
	/// Looks at a 70/30 blend of the primary and secondary focus, with Centered2TargetOffset
	/// rotated to face that point. It is valid only while both foci are alive, and when invalid,
	/// Persist stays false after base.Reset.
	/// </summary>
	private class PCPCentered2Target : PotentialCameraPosition
	{
		public bool ReversedSide;
		
		public PCPCentered2Target(CombatCameraState CombatCameraState) : base(CombatCameraState) {	}

		public override float InherentWeight
		{
			get { return 0.5f; }
		}

		public override int IdealTargets
		{
			get { return 2; }
		}

		public override void Reset()
		{
			base.Reset();

			Valid = PrimaryFocus != null && PrimaryFocus.isAlive && SecondaryFocus != null && SecondaryFocus.isAlive;
			
			if (Valid)
			{
				Vector3 LookAtPos = GetPrimaryFocus()*0.7f + GetSecondaryFocus()*0.3f;
				
				//Figure out the rotation from forward to the target
				//Apply that to the offset
				Transform hostTransform = combatCameraState.host.transform;
				ToLookPos = LookAtPos - hostTransform.position;
				
				Vector3 DesiredCamPos;
				if (ReversedSide)
				{
					// The offset is rotated so its back side points past the look point, then
					// lengthened by the host-to-look distance, which puts the camera beyond the
					// enemies, looking back. With the default offset (length about 3.61) and a
					// look point 5 away, the camera sits about 8.61 from the look point.
					Quaternion rot = Quaternion.FromToRotation(Vector3.forward, -ToLookPos);
					Vector3 PretendOffset = rot*combatCameraState.Centered2TargetOffset;
					float pretendMagnitude = PretendOffset.magnitude + (LookAtPos - hostTransform.position).magnitude;
					DesiredCamPos = LookAtPos + PretendOffset.normalized*pretendMagnitude;
				}
				else
				{
					Quaternion rot = Quaternion.FromToRotation(Vector3.forward, ToLookPos);
					DesiredCamPos = hostTransform.TransformPoint(rot*combatCameraState.Centered2TargetOffset);
				}
				// The height is forced to a fixed amount above the host on both sides, whatever
				// the rotation did to y.
				DesiredCamPos.y = hostTransform.position.y + combatCameraState.Centered2TargetOffset.y;

				//We are in player space, subtract player translation to normalize
				LookPos = LookAtPos - hostTransform.position;
				CamPos = DesiredCamPos - hostTransform.position;

				Persist = true;
			}
		}
	}

	/// <summary>
	/// Camera follows the supplied transform on each UpdateState, looking at a host and focus
	/// blend: 20/60/20 with a living secondary focus, or 35/65 without one.
	/// </summary>
	private class PCPSuggested : PotentialCameraPosition
	{
		private Transform SuggestedPos;
		private FuzzyWeights OurWeights;

		public PCPSuggested(CombatCameraState CombatCameraState, Transform SuggestedPos) : base(CombatCameraState)
		{
			Persist = true;
			this.SuggestedPos = SuggestedPos;
			OurWeights = combatCameraState.Weights;
			OurWeights.BetweenHostAndCameraPenalty *= 0.25f;
			OurWeights.DoNearCameraPenaltyDiscard = false;
		}

		public override FuzzyWeights Weights
		{
			get { return OurWeights; }
		}

		public override float InherentWeight
		{
			get { return 1f; }
		}

		protected override void UpdateState ()
		{
			Transform hostTransform = combatCameraState.host.transform;
			CamPos = SuggestedPos.position - hostTransform.position;
			Vector3 targetCenter;
			if (SecondaryFocus != null && SecondaryFocus.isAlive)
				targetCenter = GetHostFocus() * 0.2f + GetPrimaryFocus() * 0.6f + GetSecondaryFocus() * 0.2f;
			else
				targetCenter = GetHostFocus() * 0.35f + GetPrimaryFocus() * 0.65f;
			LookPos = targetCenter - hostTransform.position;
		}

		public override void Reset ()
		{
			base.Reset ();

			Persist = true;
		}
	}

	/// <summary>
	/// Used when there are no focal points. It frames the first two wave spawn points, each raised
	/// one unit, with the same geometry as PCPCentered2Target. The spawn point list needs at least
	/// two entries, and the candidate is invalid unless the scene controller is a combat
	/// controller.
	/// </summary>
	private class PCPSpawnFocus : PotentialCameraPosition
	{
		private bool ReversedSide;

		public PCPSpawnFocus(CombatCameraState CombatCameraState, bool Reversed) : base(CombatCameraState)
		{
			ReversedSide = Reversed;
		}

		public override float InherentWeight
		{
			get { return combatCameraState.focalPoints == 0 ? 1f : 0f; }
		}

		public override void Reset()
		{
			base.Reset();

			BsCombatController combatController = combatCameraState.currentController as BsCombatController;
			if (combatController != null)
			{
				Vector3 LookAtPos = GetPrimaryFocus()*0.7f + GetSecondaryFocus()*0.3f;
				
				//Figure out the rotation from forward to the target
				//Apply that to the offset
				Transform hostTransform = combatCameraState.host.transform;
				ToLookPos = LookAtPos - hostTransform.position;
				
				Vector3 DesiredCamPos;
				if (ReversedSide)
				{
					Quaternion rot = Quaternion.FromToRotation(Vector3.forward, -ToLookPos);
					Vector3 PretendOffset = rot*combatCameraState.Centered2TargetOffset;
					float pretendMagnitude = PretendOffset.magnitude + (LookAtPos - hostTransform.position).magnitude;
					DesiredCamPos = LookAtPos + PretendOffset.normalized*pretendMagnitude;
				}
				else
				{
					Quaternion rot = Quaternion.FromToRotation(Vector3.forward, ToLookPos);
					DesiredCamPos = hostTransform.TransformPoint(rot*combatCameraState.Centered2TargetOffset);
				}
				DesiredCamPos.y = hostTransform.position.y + combatCameraState.Centered2TargetOffset.y;

				//We are in player space, subtract player translation to normalize
				LookPos = LookAtPos - hostTransform.position;
				CamPos = DesiredCamPos - hostTransform.position;

				Persist = true;
			} else
			{
				Valid = false;
			}
		}

		protected override void UpdateState ()
		{
			// Valid only while no focal points exist, so it drops out once an enemy is in focus.
			Valid = combatCameraState.focalPoints == 0;
		}

		protected override Vector3 GetPrimaryFocus ()
		{
			BsCombatController combatController = combatCameraState.currentController as BsCombatController;
			if (combatController != null)
			{
				return combatController.waveSpawnPoints[0].position + Vector3.up;
			}
			else
			{
				return base.GetPrimaryFocus();
			}
		}

		protected override Vector3 GetSecondaryFocus ()
		{
			BsCombatController combatController = combatCameraState.currentController as BsCombatController;
			if (combatController != null)
			{
				return combatController.waveSpawnPoints[1].position + Vector3.up;
			}
			else
			{
				return base.GetSecondaryFocus();
			}
		}
	}

	/// <summary>
	/// A candidate built on top of another one. Associate must run before any other use, since
	/// IdealTargets, Persist and Valid all read basePosition; the derived candidate persists and is
	/// valid only while both it and its base are.
	/// </summary>
	private abstract class PCPDerived : PotentialCameraPosition
	{
		public PCPDerived(CombatCameraState CombatCameraState) : base(CombatCameraState) {}

		public PotentialCameraPosition basePosition { get; protected set; }

		public override int IdealTargets
		{
			get { return basePosition.IdealTargets; }
		}

		public override bool Persist
		{
			get { return basePosition.Persist && base.Persist; }
			protected set { base.Persist = value; }
		}

		public override bool Valid
		{
			get { return basePosition.Valid && base.Valid; }
			protected set { base.Valid = value; }
		}

		public void Associate(PotentialCameraPosition basePosition)
		{
			this.basePosition = basePosition;
			PrimaryFocus = basePosition.PrimaryFocus;
			SecondaryFocus = basePosition.SecondaryFocus;
			FocalPoints = basePosition.FocalPoints;

			Reset();
		}

		public override void Reset()
		{
			base.Reset ();

			// Adds up to half of PosDieTime of extra age on top of base.Reset, so derived
			// candidates expire sooner and at scattered times.
			Age += UnityEngine.Random.value * combatCameraState.PosDieTime * 0.5f;
		}

		/// <summary>
		/// Walks the basePosition chain recursively, so a base several levels down still counts.
		/// </summary>
		public bool HasAncestor(PotentialCameraPosition Ancestor)
		{
			if (basePosition == Ancestor)
				return true;

			PCPDerived pcpDerived = basePosition as PCPDerived;
			if (pcpDerived != null)
				return pcpDerived.HasAncestor(Ancestor);

			return false;
		}
	}

	/// <summary>
	/// Moves the camera along the base candidate's view line, farther out when ZoomOut is set and
	/// closer otherwise. With a base distance of 6.5 the camera ends 7.0 or 6.0 from the base's
	/// look point, and Update then re-places the look point 6.5 ahead of the new camera.
	/// </summary>
	private class PCPZoom : PCPDerived
	{
		public bool ZoomOut;

		public PCPZoom(CombatCameraState CombatCameraState, bool Reversed) : base(CombatCameraState)
		{
			ZoomOut = Reversed;
		}

		public override float InherentWeight
		{
			get
			{
				float InherentWeight = base.InherentWeight;
				InherentWeight += basePosition.InherentWeight;
				// Inherits the stickiness bonus when its base is the current position and is not
				// itself a zoom, so a zoom of the current view can compete with it.
				if (basePosition == combatCameraState.currentPosition && !(basePosition is PCPZoom))
					InherentWeight += basePosition.Weights.StickyWeight;
				return InherentWeight;
			}
		}

		protected override void UpdateState ()
		{
			Vector3 LookAt = basePosition.WorldLookPos;
			Vector3 CamPosE = LookAt - (basePosition.ToLookPos.magnitude + (ZoomOut ? combatCameraState.CamZoomAmount : -combatCameraState.CamZoomAmount)) * basePosition.ToLookPos.normalized;

			Transform hostTransform = combatCameraState.host.transform;
			LookPos = LookAt - hostTransform.position;
			CamPos = CamPosE - hostTransform.position;
		}

		public override string ToString ()
		{
			return base.ToString () + " of " + basePosition.ToString();
		}
	}

	/// <summary>
	/// Swings the camera around the base candidate's look point by Angle degrees about the vertical
	/// axis, in the opposite direction when Reversed is set, keeping the base's distance.
	/// </summary>
	private class PCPRotate : PCPDerived
	{
		public bool Reversed;
		private float Angle;

		public PCPRotate(CombatCameraState CombatCameraState, float Degrees, bool Reversed) : base(CombatCameraState)
		{
			this.Reversed = Reversed;
			Angle = Degrees;
		}

		public override float InherentWeight
		{
			get
			{
				float InherentWeight = base.InherentWeight;
				InherentWeight += basePosition.InherentWeight;
				return InherentWeight;
			}
		}
		
		protected override void UpdateState ()
		{
			Vector3 LookAt = basePosition.WorldLookPos;
			Vector3 CamPosE = LookAt + Quaternion.AngleAxis(Reversed ? -Angle : Angle, Vector3.up)*-basePosition.ToLookPos;

			Transform hostTransform = combatCameraState.host.transform;
			LookPos = LookAt - hostTransform.position;
			CamPos = CamPosE - hostTransform.position;
		}

		public override string ToString ()
		{
			return base.ToString () + " of " + basePosition.ToString();
		}
	}

	private ActorController primaryFocus;
	private ActorController secondaryFocus;
	/// <summary>
	/// Compared each Update with the scene's current controller; any change triggers a full exit
	/// and re-entry.
	/// </summary>
	private BsSceneStateController currentController;

	/// <summary>
	/// 0 right after a switch, climbing to 1 as the blend ends; 1 means no blend is in progress.
	/// </summary>
	private float switchAmount;
	/// <summary>
	/// 0, 1 or 2, set in UpdateAfterPlayerUpdate from which foci exist.
	/// </summary>
	private int focalPoints;
	private PotentialCameraPosition currentPosition;
	/// <summary>
	/// Non-null only during a blend. It leaves potentialPositions when the switch starts and goes
	/// back to its pool when switchAmount reaches 1.
	/// </summary>
	private PotentialCameraPosition previousPosition;
	private List<PotentialCameraPosition> potentialPositions;

	private float yAdjust;
	private float lastYAdjust;

	/// <summary>
	/// Refreshed on every blend frame, so CamHoldTime counts from the end of a blend.
	/// </summary>
	private float LastPosSwitchTime;
	/// <summary>
	/// Set by SnapToPosition and consumed by the next UpdateAfterPlayerUpdate, which jumps the
	/// camera instead of easing it and skips switching that frame.
	/// </summary>
	private bool SnapToPos;
	
	private float smoothFov;

	/// <summary>
	/// Each pool is filled with a fixed number of candidates in Start, and candidates are reset and
	/// reused rather than allocated each frame.
	/// </summary>
	private Pool<PCPCentered2Target> Centered2TargetPool;
	private Pool<PCPLookAtPrimary> LookAtPrimaryPool;
	private Pool<PCPLookAtWilliam> LookAtWillPool;
	private Pool<PCPOverShoulder> OverShoulderPool;
	private Pool<PCPRotate> RotatePool;
	private Pool<PCPSideOn> SideOnPool;
	private Pool<PCPSpawnFocus> SpawnFocusPool;
	private Pool<PCPStart> StartPool;
	private Pool<PCPWeighted2Target> Weighted2TargetPool;
	private Pool<PCPZoom> ZoomPool;

	private float lastDynamicPerformanceCheckTime;
	[SerializeField]
	private float currentFuzzyTime;
	/// <summary>
	/// host.lastAttackIndex at the last retarget, so a single attack triggers at most one retarget.
	/// </summary>
	private int lastPlayerAttackIndexResponse;

	/// <summary>
	/// Must run before EnterState, which draws from these pools. Side-specific candidates get one
	/// instance per side, and side-on candidates get four.
	/// </summary>
	public virtual void Start(CameraController camera, PlayerController host)
    {
        this.host = host;
        cameraController = camera;
        
        //Construct pools
        potentialPositions = new List<PotentialCameraPosition>();

        Centered2TargetPool = new Pool<PCPCentered2Target>(null, 0);
        Centered2TargetPool.Add (new PCPCentered2Target (this));
	    Centered2TargetPool.Add (new PCPCentered2Target (this));

        LookAtPrimaryPool = new Pool<PCPLookAtPrimary>(null, 0);
        LookAtPrimaryPool.Add(new PCPLookAtPrimary(this));
        LookAtPrimaryPool.Add(new PCPLookAtPrimary(this));

        LookAtWillPool = new Pool<PCPLookAtWilliam>(null, 0);
        LookAtWillPool.Add(new PCPLookAtWilliam(this));
        LookAtWillPool.Add(new PCPLookAtWilliam(this));

        OverShoulderPool = new Pool<PCPOverShoulder>(null, 0);
        OverShoulderPool.Add(new PCPOverShoulder(this)); //Left
        OverShoulderPool.Add(new PCPOverShoulder(this)); //Right

        SideOnPool = new Pool<PCPSideOn>(null, 0);
        SideOnPool.Add(new PCPSideOn(this));
        SideOnPool.Add(new PCPSideOn(this));
        SideOnPool.Add(new PCPSideOn(this));
        SideOnPool.Add(new PCPSideOn(this));

        SpawnFocusPool = new Pool<PCPSpawnFocus>(null, 0);
        SpawnFocusPool.Add(new PCPSpawnFocus(this, true));
        SpawnFocusPool.Add(new PCPSpawnFocus(this, false));

        StartPool = new Pool<PCPStart>(null, 0);
        StartPool.Add(new PCPStart(this));
        StartPool.Add(new PCPStart(this));

        Weighted2TargetPool = new Pool<PCPWeighted2Target>(null, 0);
        Weighted2TargetPool.Add(new PCPWeighted2Target(this));
        Weighted2TargetPool.Add(new PCPWeighted2Target(this));

        currentFuzzyTime = RecalculateFuzzinessTime;
    }

    /// <summary>
    /// Starts with a lone Start candidate that is already updated and needs no blend. Setting
    /// FallingThroughToNavCam through the property re-enables swipe attacks.
    /// </summary>
    public virtual void EnterState()
	{
		//No start or previous
		currentPosition = StartPool.Get();
		currentPosition.Reset();
		potentialPositions.Clear();
		potentialPositions.Add(currentPosition);
		currentPosition.Update(true);
		previousPosition = null;
		switchAmount = 1f;
		LastPosSwitchTime = 0f;

		currentController = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController;
		
		enemiesInCombat = new List<ActorController>();
		smoothFov = cameraController.camera.fieldOfView;
		primaryFocus = null;
		secondaryFocus = null;
		FallingThroughToNavCam = false;

		lastDynamicPerformanceCheckTime = Time.time;
	}

	/// <summary>
	/// Does not clear potentialPositions; EnterState does that.
	/// </summary>
	public virtual void ExitState()
	{
		Centered2TargetPool.ReturnAllToPool();
		OverShoulderPool.ReturnAllToPool();
		SideOnPool.ReturnAllToPool();
		LookAtPrimaryPool.ReturnAllToPool();
		LookAtWillPool.ReturnAllToPool();
		SpawnFocusPool.ReturnAllToPool();
		StartPool.ReturnAllToPool();
		Weighted2TargetPool.ReturnAllToPool();
	}
	
	/// <summary>
	/// Both hooks forward to the follow camera only while it is driving.
	/// </summary>
	public virtual void UpdateLookAt()
	{
		if (FallingThroughToNavCam)
			cameraController.combatCameraFollowTarget.UpdateLookAt();
	}

	public virtual void LateUpdate ()
	{
		if (FallingThroughToNavCam)
			cameraController.combatCameraFollowTarget.LateUpdate();
	}

	public virtual void Update()
	{
		//Fix for when we warp continents
		if (currentController != SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController)
		{
			// Rebuilds everything, which resets the camera to a fresh Start candidate.
			ExitState();
			EnterState();
		}
		
		//First, evaluate all of the enemies
		ActorController lastPrimaryFocus = primaryFocus;
		enemiesInCombat.Clear();
		int enemiesCombatted = 0;
		var combatController = currentController as BsCombatController;
		if (combatController != null)
		{
			for (int i = 0, count = combatController.enemies.Count; i < count; i++)
			{
				BsSceneStateController.StateControllerActor actorController = combatController.enemies[i];
				ActorController actor = actorController.ActorController;
				if (actor.isAlive && actor.isActive && actor.CurHealth > 0f)
				{
					enemiesInCombat.Add(actor);
					enemiesCombatted++;
				}
			}
		}

		ActorController close = null;
		ActorController far = null;
		ActorController attacking = null;
		ActorController target = null;

		float closeValue = float.MaxValue;
		float attackingValue = float.MaxValue;

		if (enemiesCombatted > 0)
		{
			Vector3 hostForward = host.transform.forward;

			// Scores each enemy as its squared distance plus (7.5 times (1 minus the dot of its
			// offset with host forward)) squared. One unit ahead scores 1, while one unit behind
			// scores 1 + 15² = 226. far keeps the lowest-scoring enemy that is not attacking, and
			// attacking keeps the lowest-scoring enemy that is.
			for (int i = 0; i < enemiesCombatted; i++)
			{
				close = enemiesInCombat[i];
				Vector3 diff = close.transform.position - host.transform.position;
				float val = diff.sqrMagnitude;
				//Favor close anyway, add 25% distance per supreme facing
				float dot = 1f - Vector3.Dot(diff, hostForward);
				val += dot*7.5f*(dot*7.5f);
				if (val < closeValue && !close.isAttacking)
				{
					closeValue = val;
					far = close;
				}
				if (val < attackingValue && close.isAttacking)
				{
					attackingValue = val;
					attacking = close;
				}

				// The enemy the host is currently targeting, if it is alive and active.
				if (host.hasTarget && host.curTarget == close.TargetableInstance)
					target = close;
			}
		}
		else
		{
			primaryFocus = null;
		}

		//If a new creature has attacked us, switch to them instead (also if our target has died)
		if ((primaryFocus != target &&
		     target != null &&
		     host.isAttacking &&
		     host.lastAttackIndex != lastPlayerAttackIndexResponse) || //Our target changed or we are attacking a new crit so we should focus on them
		    (primaryFocus == null || !primaryFocus.isAlive))
		{
			// Reached when the host hits a different targeted enemy with a new attack, or when the
			// primary focus is missing or dead. The preference order is that target, then the
			// best-scoring attacker, then far.
			primaryFocus = null;
			//Give preference to our target
			if (target != null)
			{
				primaryFocus = target;
				lastPlayerAttackIndexResponse = host.lastAttackIndex;
			}

			if (primaryFocus == null)
			{
				primaryFocus = attacking != null ? attacking : far;
			}
		}
	
		secondaryFocus = null;
		// With two or more enemies, the secondary focus is, in order: an attacker other than the
		// primary, the previous primary if it changed and is alive, far if it differs, or else the
		// nearest enemy by plain distance other than the primary.
		if (enemiesCombatted > 1)
		{
			if (attacking != null && primaryFocus != attacking)
			{
				secondaryFocus = attacking;
			} else if (lastPrimaryFocus != null && primaryFocus != lastPrimaryFocus && lastPrimaryFocus.isAlive)
			{
				secondaryFocus = lastPrimaryFocus;
			} else if (primaryFocus != far)
			{
				secondaryFocus = far;
			}
			else
			{
				far = null;
				float distance = float.MaxValue;

				//Neither of the two were valid, retry
				for (int i = 0; i < enemiesCombatted; i++)
				{
					close = enemiesInCombat[i];
					float value = (host.transform.position - close.transform.position).sqrMagnitude;
					if (value < distance && close != primaryFocus)
					{
						distance = value;
						far = close;
					}
				}

				secondaryFocus = far;
			}
		}

		//Dynamically monitor performance to try to maintain 30fps at all times.
		if (lastDynamicPerformanceCheckTime + DynamicPerformanceCheckInterval < Time.time)
		{
			// Every DynamicPerformanceCheckInterval seconds, fuzzy time steps by 0.025 toward 0.2
			// when frames are fast. It goes back to 0.4 on a spike, so dropping from 0.4 to 0.2
			// takes roughly eight checks, about 16 seconds with the defaults.
			lastDynamicPerformanceCheckTime = Time.time;

			float targetMS = fuzzyIncreaseMSThreshold;

			float currentFrameMS = BsGame.Instance.PerfCounter[(int)BsGame.PerfCounterType.ePerf_Game_Time].AvgMS;

			//If our perf jitters around threshold, we can reevaluate every frame with no problem at all
			if (currentFuzzyTime > MinFuzzinessTime && currentFrameMS  <  targetMS - fuzzyIncreaseJitterZone)
			{
				currentFuzzyTime -= 0.025f;
			}
			else if (currentFuzzyTime  < RecalculateFuzzinessTime && currentFrameMS > fuzzyDecreasePanicMS)
			{
				currentFuzzyTime = RecalculateFuzzinessTime;
			}
			else if (currentFuzzyTime  < RecalculateFuzzinessTime && currentFrameMS > targetMS + fuzzyIncreaseJitterZone)
			{
				currentFuzzyTime += 0.025f;
			}
		}
		
		// Keeps the follow camera running while it owns the view.
		if (FallingThroughToNavCam)
			cameraController.combatCameraFollowTarget.Update ();
	}

	/// <summary>
	/// Replaces the current candidate with a fresh Start candidate (a current Start candidate is
	/// just reset), drops any blend source and makes the next UpdateAfterPlayerUpdate jump the
	/// camera.
	/// </summary>
	public void SnapToPosition()
	{
		//Only persist if it's a start
		if (!(currentPosition is PCPStart))
		{
			if (currentPosition != null)
			{
				ReturnPotentialToPool(currentPosition);
				if (potentialPositions.Contains(currentPosition))
					potentialPositions.Remove(currentPosition);
			}

			currentPosition = StartPool.Get();
			potentialPositions.Add(currentPosition);
		}
		currentPosition.Reset();
		currentPosition.Update(true);
		if (previousPosition != null)
		{
			ReturnPotentialToPool(previousPosition);
			if (potentialPositions.Contains(previousPosition))
				potentialPositions.Remove(previousPosition);
		}
		previousPosition = null;
		switchAmount = 1f;
		LastPosSwitchTime = 0f;
		SnapToPos = true;
	}

	/// <summary>
	/// A null target is ignored. Recording the attack index keeps the host's current attack from
	/// retargeting straight away.
	/// </summary>
	public void ForceTarget(ActorController newTarget)
	{
		if (newTarget != null)
		{
			primaryFocus = newTarget;
			lastPlayerAttackIndexResponse = host.lastAttackIndex;
		}
	}

	public virtual void UpdateAfterPlayerUpdate()
	{
		//Don't look at enemies not in combat
		bool keyboardControl = host != null && host.inputHandler is KeyboardCombatInputHandler;
		// Keyboard input is treated like having no focus. Outside a combat controller, the code
		// falls through with zero focal points and keeps using candidates.
		if (primaryFocus == null || keyboardControl)
		{
			focalPoints = 0;
			hasFocalDistance = false;
			var combatController = currentController as BsCombatController;
			if (combatController != null)
			{
				// Hands control to the follow camera when no waves remain, none have spawned, or
				// the keyboard is in use. It enters that camera only on the transition, then
				// returns early every frame.
				if (!combatController.HasMoreWaves || combatController.EnemiesSpawned == 0 || keyboardControl)
				{
					if (!FallingThroughToNavCam)
					{
						FallingThroughToNavCam = true;
						cameraController.combatCameraFollowTarget.EnterState();
						cameraController.combatCameraFollowTarget.ResetSmoothing(true);
					}
					cameraController.combatCameraFollowTarget.UpdateAfterPlayerUpdate();
					return;
				}
			}
		}
		else if (secondaryFocus == null)
		{
			focalPoints = 1;
		}
		else
		{
			focalPoints = 2;
		}

		// Coming back from the follow camera restarts this state, so candidates start from the
		// camera's current pose.
		if (FallingThroughToNavCam)
		{
			FallingThroughToNavCam = false;
			cameraController.combatCameraFollowTarget.ExitState();
			ExitState();
			EnterState();
		}

		PCPDerived asDerived = currentPosition as PCPDerived;
		
		//Evaluate existing potentials, reuse as needed
		for (int i = potentialPositions.Count-1; i >= 0; i--)
		{
			// Walks backward so RemoveAt does not skip entries. The ancestors of a derived current
			// candidate are kept because it reads their world points.
			PotentialCameraPosition pos = potentialPositions[i];
			if (!pos.Persist || pos.Rank <= 0 || !pos.Valid)
			{
				//If our asdedrived...hasAncestor of pos, don't discard
				if (pos != currentPosition)
				{
					if (asDerived == null || !asDerived.HasAncestor(pos))
					{
						ReturnPotentialToPool(pos);
						potentialPositions.RemoveAt(i);
					}
				}
			}
		}

		//First, fill up the list with potentials
		//So, logic is left/right over-shoulder, look at primary, look at secondary/weighted2, look at william, dutch
		PotentialCameraPosition derived;

		// A null from Get skips that candidate this frame. Candidates kept from earlier frames
		// still hold their pool instances.
		derived = OverShoulderPool.Get();
		if (derived != null)
		{
			((PCPOverShoulder)derived).RightSide = false;
			derived.Reset();
			potentialPositions.Add (derived);
		}

		derived = OverShoulderPool.Get();
		if (derived != null)
		{
			((PCPOverShoulder)derived).RightSide = true;
			derived.Reset();
			potentialPositions.Add (derived);
		}
		
		// With any focus, this adds side-on, two-target (only with two foci), look-at-primary and
		// PCPLookAtWilliam candidates; with none, it adds the two spawn-focus candidates.
		// Left/right and reversed variants are added in pairs.
		if (focalPoints >= 1)
		{
			derived = SideOnPool.Get();
			if (derived != null)
			{
				((PCPSideOn)derived).RightSide = false;
				derived.Reset();
				potentialPositions.Add (derived);
			}

			derived = SideOnPool.Get();
			if (derived != null)
			{
				((PCPSideOn)derived).RightSide = true;
				derived.Reset();
				potentialPositions.Add (derived);
			}

			if (focalPoints >= 2)
			{
				derived = Weighted2TargetPool.Get();
				if (derived != null)
				{
					derived.Reset();
					potentialPositions.Add(derived);
				}
			}

			derived = LookAtPrimaryPool.Get();
			if (derived != null)
			{
				((PCPLookAtPrimary)derived).RightSide = false;
				derived.Reset();
				potentialPositions.Add (derived);
			}

			derived = LookAtPrimaryPool.Get();
			if (derived != null)
			{
				((PCPLookAtPrimary)derived).RightSide = true;
				derived.Reset();
				potentialPositions.Add (derived);
			}

			derived = LookAtWillPool.Get();
			if (derived != null)
			{
				((PCPLookAtWilliam)derived).RightSide = false;
				derived.Reset();
				potentialPositions.Add (derived);
			}

			derived = LookAtWillPool.Get();
			if (derived != null)
			{
				((PCPLookAtWilliam)derived).RightSide = true;
				derived.Reset();
				potentialPositions.Add (derived);
			}
		}
		else
		{
			derived = SpawnFocusPool.Get();
			if (derived != null)
			{
				derived.Reset();
				potentialPositions.Add(derived);
			}
			
			derived = SpawnFocusPool.Get();
			if (derived != null)
			{
				derived.Reset();
				potentialPositions.Add(derived);
			}
		}

		// Used as is unless a blend in progress overrides them below.
		Vector3 WorldCamPos = currentPosition.WorldCamPos;
		Vector3 WorldLookPos = currentPosition.WorldLookPos;
		
		//Save camera data
		Transform camMount = cameraController.camera.transform;
		// RankPosition moves the real camera onto each candidate to project actors, so its pose is
		// saved here and restored after ranking.
		Vector3 savedForward = camMount.forward;
		Vector3 savedPosition = camMount.position;

		// focalDistance is the projection onto the camera's forward axis: cosine of the angle
		// times the distance.
		hasFocalDistance = host.hasTarget && host.curTarget != null;
		if (hasFocalDistance)
		{
			Vector3 DirToTarget = host.curTarget.transform.position - savedPosition;
			float HackAngle = Vector3.Angle(DirToTarget, savedForward);
			focalDistance = Mathf.Clamp(Mathf.Cos(Mathf.Deg2Rad*HackAngle)*DirToTarget.magnitude, 0f, 200f);
		}
	
		if (potentialPositions.Count > 0)
		{
			// Hack the current one
			currentPosition.Update(true);
			// The current candidate is always updated and fully re-ranked. If its rank goes
			// negative, every other candidate is forced to update and re-rank this frame instead
			// of reusing a throttled score.
			float rank = RankPosition(currentPosition, true);
			currentPosition.Rank = rank;
			//If negative, must discard
			bool mustDiscard = currentPosition.Rank < 0f;

			// On low-CPU platforms, ranking stops at the first candidate that beats the current
			// one. The loop runs from the end, so the candidates added this frame are ranked
			// first.
			bool lowCPU = SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists ? SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.CPU <= PlatformQualitySettings.CPUPower.Low : false;
			
			//Hack all the new potentials
			for (int i = potentialPositions.Count-1; i >= 0; i--)
			{
				PotentialCameraPosition pos = potentialPositions[i];
				if (pos != currentPosition)
				{
					pos.Update(mustDiscard);
					if (pos.Valid)
					{
						rank = RankPosition(pos, mustDiscard);
						pos.Rank = rank;

						//If this one's rank exceeds current's, and we are on low CPU, we choose this position instead of evaluating
						//the rest because we are low on CPU
						if (rank > currentPosition.Rank && lowCPU)
							break;
					}
				}
			}

			//Hack them all, forget them if it's time or a better one comes along
			if (!SnapToPos && switchAmount >= 1f)
			{
				//Get the best one
				if (LastPosSwitchTime + CamHoldTime <= Time.time || currentPosition.Rank < 0)
				{
					// Sorts by rank, highest first. A switch needs a different candidate with
					// positive rank above the current one; the old current leaves the list at once
					// and returns to its pool when the blend ends.
					potentialPositions.Sort (delegate (PotentialCameraPosition x, PotentialCameraPosition y) 
					{	//Sort from highest rank to lowest rank
						return y.Rank.CompareTo(x.Rank); 
					});
					PotentialCameraPosition HighRanked = potentialPositions[0];
					if (HighRanked != currentPosition && HighRanked.Rank > 0 && HighRanked.Rank > currentPosition.Rank)
					{
						if (previousPosition != null)
							Debug.LogError ("We still have a previous position when switching");

						//Move from potential to current
						previousPosition = currentPosition;
						currentPosition = HighRanked;
						switchAmount = SnapToPos ? 0.999f : 0f;
						potentialPositions.Remove (previousPosition);
					}
					else if (currentPosition.Rank <= 0f)
					{
						//Wek right now we don't clear out potentials...the dynamic
						//one dies, the rest require CamHoldTime each
					}
				}
			}

			//Move towards the current position if needed, otherwise just set it to current
			if (previousPosition != null && switchAmount < 1f)
			{
				//Bsed on state, move switchAmount
				float currentPosSwitchSpeed = PosSwitchSpeed;
				if(host.isAttacking)
					currentPosSwitchSpeed += PosSwitchAttackModifier;
				if(host.IsBlocking)
					currentPosSwitchSpeed += PosSwitchBlockModifier;
				if(host.isMoving)
					currentPosSwitchSpeed += PosSwitchWalkModifier;
				if(host.isDiving)
					currentPosSwitchSpeed += PosSwitchDodgekModifier;

				// With PosSwitchSpeed 2, an attacking and moving host gets 2 - 0.2 + 0.2 = 2, so
				// the blend takes 0.5 seconds.
				switchAmount = Mathf.Clamp01(switchAmount + Time.deltaTime * currentPosSwitchSpeed);
				LastPosSwitchTime = Time.time;

				//If we're done switching, remove previous
				if (switchAmount == 1f)
				{
					// Only the blend source is released here; the current candidate stays in use.
					ReturnPotentialToPool(previousPosition);
					previousPosition = null;
					WorldCamPos = currentPosition.WorldCamPos;
					WorldLookPos = currentPosition.WorldLookPos;
				}
				else
				{
					//Slerp look
					Vector3 From = -previousPosition.ToLookPos;
					// The look point is slerped between the two look points. The camera orbits it
					// at an interpolated horizontal heading, distance and height. LerpAngle takes
					// the short way round, so going from 170 to -170 degrees passes through 180 at
					// the midpoint.
					Vector3 To = -currentPosition.ToLookPos;
					//Get rid of Y
					float toAngle = Mathf.Atan2(To.z, To.x)*Mathf.Rad2Deg;
					float fromAngle = Mathf.Atan2(From.z, From.x)*Mathf.Rad2Deg;
					
					float toAmount = To.magnitude;
					float fromAmount = From.magnitude;
					
					WorldLookPos = Vector3.Slerp(previousPosition.WorldLookPos, currentPosition.WorldLookPos, switchAmount);
					
					float desiredAngle = Mathf.LerpAngle(fromAngle, toAngle, switchAmount)*Mathf.Deg2Rad;
					float desiredMagnitude = Mathf.Lerp(fromAmount, toAmount, switchAmount);
					WorldCamPos = WorldLookPos + new Vector3(Mathf.Cos(desiredAngle)*desiredMagnitude,
					                                         Mathf.Lerp(From.y, To.y, switchAmount),
					                                         Mathf.Sin(desiredAngle)*desiredMagnitude);
				}
			}
		}
		
		//Restore camera data
		camMount.forward = savedForward;
		camMount.position = savedPosition;

		//Finally, detect collisions against our camera and correct against it
		UnityEngine.RaycastHit hit;
		// A final raycast from the look point to the camera pulls the camera to 0.2 short of any
		// hit; it is skipped when no collision settings instance exists.
		Vector3 hitTest = WorldCamPos - WorldLookPos;

		if (SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists && Physics.Raycast(WorldLookPos, hitTest, out hit, hitTest.magnitude, (int)SyberioExplicitSingletonComponent<CombatCollision>.Instance.cameraCollisionLayer))
		{
			WorldCamPos = WorldLookPos + hitTest.normalized*(hit.distance - 0.2f);
		}

		if (SnapToPos)
		{
			// The snap is consumed here, and the FOV jumps straight to the candidate's value.
			SnapToPos = false;
			//Do this instead
			cameraController.SnapToLookAtDirection(WorldLookPos - WorldCamPos);
			cameraController.SnapToPosition(WorldCamPos);
			smoothFov = currentPosition.FoV;
		}
		else
		{
			//Apply changes to camera
			cameraController.SetTargetMovePosition(WorldCamPos);
			cameraController.SetTargetLookPosition(WorldLookPos);
		}
		// Mathf.Lerp clamps t at 1, so below 12 fps the FOV jumps straight to its target.
		smoothFov = Mathf.Lerp(smoothFov, currentPosition.FoV, fovSmoothFactor * Time.deltaTime * 60f);
		cameraController.camera.fieldOfView = smoothFov;
	}

    /// <summary>
    /// Return an instance of a potential position back into the pool, using its runtime type
    /// </summary>
    /// <param name="pos"></param>
    private void ReturnPotentialToPool(PotentialCameraPosition pos)
	{
		// Matches on runtime type. Any type not listed here, such as zoom, rotate or suggested
		// candidates, is logged rather than returned to a pool.
		if (pos is PCPCentered2Target)
		{
			Centered2TargetPool.ReturnToPool((PCPCentered2Target)pos);
		}
		else if (pos is PCPLookAtPrimary)
		{
			LookAtPrimaryPool.ReturnToPool((PCPLookAtPrimary)pos);
		}
		else if (pos is PCPLookAtWilliam)
		{
			LookAtWillPool.ReturnToPool((PCPLookAtWilliam)pos);
		}
		else if (pos is PCPOverShoulder)
		{
			OverShoulderPool.ReturnToPool((PCPOverShoulder)pos);
		}
		else if (pos is PCPSideOn)
		{
			SideOnPool.ReturnToPool((PCPSideOn)pos);
		}
		else if (pos is PCPSpawnFocus)
		{
			SpawnFocusPool.ReturnToPool((PCPSpawnFocus)pos);
		}
		else if (pos is PCPStart)
		{
			StartPool.ReturnToPool((PCPStart)pos);
		}
		else if (pos is PCPWeighted2Target)
		{
			Weighted2TargetPool.ReturnToPool((PCPWeighted2Target)pos);
		}
		else
		{
			Debug.LogError("Couldn't return " + pos + " to a pool");
		}
	}

	//Calculates score for a single position, negative scores discard their position
	private float RankPosition(PotentialCameraPosition position, bool AlwaysEval)
	{
		// Scores a candidate starting from a baseline of 8; -1 means discard it. Within
		// currentFuzzyTime of its last evaluation it returns the cached rank unless AlwaysEval is
		// set. It moves the real camera transform, so callers must restore it.
		FuzzyWeights Weights = position.Weights;

		if (!AlwaysEval && position.LastEvaluateTime + currentFuzzyTime > Time.time)
		{
			return position.Rank;
		}
		position.LastEvaluateTime = Time.time;

		if (!position.Valid)
			return -1f;
			
		float Score = 8f;

		// Offset from the current target camera point to the candidate camera, used for the second
		// raycast and the near-distance term.
		Vector3 CamPosition = position.WorldCamPos - cameraController.GetTargetMovePosition();

		if (Weights.CollisionFreeWeight != 0f && SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists)
		{
			CombatCollision combatCollision = SyberioExplicitSingletonComponent<CombatCollision>.Instance;

			Vector3 ToLook = position.ToLookPos;

			//First, check against the characters
			RaycastHit hit;
			float colFactor = 1f;
			// Casts from the look point back toward the camera. A hit at 1.75 or less gives factor
			// 0 (a discard when enabled), 2.5 or more gives 1, and 2.125 gives 0.5. A hit also
			// pulls the candidate camera in front of it.
			if (Physics.Raycast(position.WorldLookPos, -ToLook, out hit, ToLook.magnitude, (int)combatCollision.cameraCollisionLayer))
			{
				colFactor = (Mathf.Clamp(hit.distance, 1.75f, 2.5f) - 1.75f)/0.75f;

				if (colFactor <= 0f && position.Weights.DoCollisionDiscard)
					return -1f;

				//Adjust the camera so that we don't clip into character
				position.AdjustForCollision(hit);
			}
			Score += colFactor*Weights.CollisionFreeWeight;
				
			//Then check from our current player position against the camera, just to give a little bit of preference
			colFactor = 1f;
			// Only for other candidates: a cast from the current target camera point toward the
			// candidate camera. A hit at 70% of the view length gives a factor of (0.7 - 0.4) /
			// 0.6 = 0.5.
			if (position != currentPosition && Physics.Raycast(cameraController.GetTargetMovePosition(), CamPosition, out hit, CamPosition.magnitude, (int)combatCollision.cameraCollisionLayer))
			{
				colFactor = (Mathf.Clamp(hit.distance/ToLook.magnitude, 0.4f, 1f) - 0.4f)/0.6f;

				if (colFactor <= 0f && position.Weights.DoCollisionDiscard)
					return -1f;
			}
			Score += colFactor*Weights.CollisionFreeWeight;
		}

		//Evaluate based on world positions, mostly for native branchpoint
		Camera temp = cameraController.camera;
		// With the camera on the candidate pose, depth and viewport tests measure this view. A
		// host depth below zero, meaning the host is behind the camera, discards the candidate.
		temp.transform.position = position.WorldCamPos;
		temp.transform.LookAt(position.WorldLookPos);
		
		//Favor same focal points
		if (position.PrimaryFocus == primaryFocus)
		{
			Score += position.Weights.PrimaryTargetMatchWeight;
		}
		else if (position.PrimaryFocus == secondaryFocus)
		{
			Score += position.Weights.SecondaryTargetMatchWeight;
		}

		if (position.SecondaryFocus == secondaryFocus)
		{
			Score += position.Weights.SecondaryTargetMatchWeight;
		}
		else if (position.SecondaryFocus == primaryFocus)
		{
			Score += position.Weights.SecondaryTargetMatchWeight;
		}
		

		//Using temp, check world positions against conditions
		float hostZValue = temp.transform.InverseTransformPoint(host.transform.position).z;
		//If hostZValue < 0, we are behind the cam
		//Can't see us...which would be bad
		if (hostZValue < 0)
			return -1f;

		//Checks if we're too close or far and if anyone looks out of frame
		float playerOnSideFactor = 0f;
		int framedEnemies = 0;
		// One extra pass handles the host, flagged isPlayer.
		for (int i = 0; i < enemiesInCombat.Count+1; i++)
		{
			ActorController enemy;
			bool isPlayer;
			if (i == enemiesInCombat.Count)
			{
				isPlayer = true;
				enemy = host;
			}
			else
			{
				isPlayer = false;
				enemy = enemiesInCombat[i];
			}

			float targetZValue = temp.transform.InverseTransformPoint (enemy.transform.position).z;
			Vector3 enemyFocus = temp.WorldToViewportPoint (cameraController.GetFocalPoint (enemy.gameObject, HeightPercent));
			float MinNear = isPlayer ? 1.4f : 2f;
			float MaxNear = isPlayer ? 1f : 1.2f;
			// Near band: 1.4 to 1.0 for the host and 2.0 to 1.2 for enemies, reaching full penalty
			// at the inner edge. A primary focus at depth 1.6 gives (0.4 / 0.8) × -2 × 2 = -2.
			if (targetZValue < MinNear)
			{
				//Buffer should be 1 or greater, or else cam will slingshot from behind host
				float pen = ((MinNear - Mathf.Clamp (targetZValue, MaxNear, MinNear)) / (MinNear - MaxNear)) * Weights.NearCameraPenalty;
				//If this is the host, we need to heavily penalize this, otherwise we can get slingshot off to the side
				if (isPlayer)
					pen *= 1.4f;
				else if (enemy == primaryFocus)
					pen *= 2f;
				else if (enemy == secondaryFocus)
					pen *= 1.5f;
				Score += pen;
			}

			// Far band: 4.5 to 7.5 for the host and 7 to 10 for enemies. The host at depth 6 gives
			// (1.5 / 3) × -0.6 = -0.3, which is above the -0.75 floor, then ×5 = -1.5.
			MaxNear = isPlayer ? 4.5f : 7f;
			MinNear = isPlayer ? 7.5f : 10f;
			if (targetZValue > MaxNear)
			{
				float pen = ((targetZValue - MaxNear) / (MinNear - MaxNear))*Weights.FarCameraPenalty;
				pen = Mathf.Max (pen, Weights.OutOfFramePenalty*0.5f); //Out of frame penalty is max far penalty
				if (enemy == host)
					pen *= 5f;
				else if (enemy == primaryFocus)
					pen *= 3f;
				else if (enemy == secondaryFocus)
					pen *= 1.25f;
				Score += pen;
			}

			//If they are out of frame
			bool isOutOfFrame = targetZValue <= 0f;
			// Out of frame means behind the camera or with the focal point outside the central
			// 0.15..0.85 viewport rectangle.
			if (!isOutOfFrame)
				isOutOfFrame = !Rect.MinMaxRect(
					0.15f,
					0.15f,
					0.85f,
					0.85f).Contains (enemyFocus);

			if(!isPlayer && !isOutOfFrame)
				framedEnemies++;
			
			if (Weights.OutOfFramePenalty != 0f && isOutOfFrame)
			{
				if (enemy == host)
				{
					if (position.Weights.DoWillOutOfFramePenaltyDiscard)
						return -1f;
					Score += Weights.OutOfFramePenalty*5f;
				}
				else if (enemy == primaryFocus)
				{
					if (position.Weights.DoTargetOutOfFramePenaltyDiscard)
						return -1f;
					Score += Weights.OutOfFramePenalty*2f;
				}
				else if (enemy == secondaryFocus)
				{
					Score += Weights.OutOfFramePenalty*1.5f;
				}
				else
				{
					Score += Weights.OutOfFramePenalty;
				}
			}

			//Favor the player going to the side, if he's not in frame don't calculate this
			if (!isOutOfFrame)
			{
				// Each in-frame actor adds its signed, squared horizontal offset from screen
				// center; an actor at viewport x 0.75 adds +0.25.
				float playerSide = (enemyFocus.x - 0.5f)*2f;
				playerOnSideFactor += Mathf.Sign(playerSide)*playerSide*playerSide;
			}

			//If this "enemy" is in front of the host and they're not us
			if (enemy != host && !isOutOfFrame && Weights.BetweenHostAndCameraPenalty != 0f && targetZValue > 0f)
			{
				//Punish this one because it's between us and the camera
				if (hostZValue > targetZValue && Mathf.Abs(hostZValue - targetZValue) > 0.2f)
				{
					// Penalizes an in-frame enemy in front of the camera that is more than 0.2
					// closer than the host.
					if (enemy == primaryFocus)
					{
						if (position.Weights.DoNearCameraPenaltyDiscard)
							return -1f;
						Score += Weights.BetweenHostAndCameraPenalty*1.5f;
					}
					else if (enemy == secondaryFocus)
					{
						Score += Weights.BetweenHostAndCameraPenalty*1.2f;
					}
					else
					{
						Score += Weights.BetweenHostAndCameraPenalty;
					}
				}
			}
		}

		//Favor even composition, penalize odd composition
		//But only favor the player being on one side if we are not focusing on anyone
		if (Weights.EvenCompositionWeight != 0f)
		{
			// With a focus, a summed side factor of 0.1 or less earns the full weight, falling to
			// zero at 0.6; 0.35 earns half. With no focus, the full weight is always added.
			float adjustment = (focalPoints > 0) ? ((1f - (Mathf.Clamp(Mathf.Abs(playerOnSideFactor), 0.1f, 0.6f) - 0.1f) * 2f)*Weights.EvenCompositionWeight) : Weights.EvenCompositionWeight;

			Score += adjustment;
		}
		
		//Next, favor facing the same direction as the character
		if (Weights.FacingWeight != 0f)
		{
			// The dot product is clamped to -0.2..0.8 and raised by 0.2, so the term runs from 0,
			// for facing across or against the host, to 1, for looking along the host's forward.
			Vector3 playerForward = host.transform.forward.normalized;
			Vector3 camToLook = (position.WorldLookPos - position.WorldCamPos).normalized;

			float facing = Vector3.Dot(playerForward, camToLook); //0.7-ish at worst, 1 at best...that is normally
			facing = Mathf.Clamp(facing, -0.2f, 0.8f) + 0.2f; //0ish at the bottom, 0.8 at most

			//should still be less replicable...checks against bad angles and out of frame
			Score += facing*Weights.FacingWeight;
		}
		
		//Next, ensure that it's close to the original position
		float pPosDist = CamPosition.magnitude;
		// 1 at 2 units or less, 0 at 4 or more; 3 units gives 0.5.
		if (Weights.NearDistanceWeight != 0f)
		{
			Score += (1f - (Mathf.Clamp(pPosDist, 2f, 4f) - 2f)*0.5f)*Weights.NearDistanceWeight;
		}
		
		if (Weights.NearAngleWeight != 0f)
		{
			// Compares view directions with the current candidate; a cosine of 0.45 earns half the
			// weight.
			float pCos = Vector3.Dot((currentPosition.WorldLookPos - currentPosition.WorldCamPos).normalized, (position.WorldLookPos - position.WorldCamPos).normalized);

			float Nice = Mathf.Clamp(pCos, 0f, 0.9f)/0.9f*Weights.NearAngleWeight;
			
			Score += Nice;
		}

		//Add an extra weight if ideal targets or no target framed are met
		if (Weights.IdealTargetFramePenalty != 0f && position.IdealTargets > 0 && framedEnemies < position.IdealTargets)
		{
			// Applies when fewer enemies are framed than the candidate is built for.
			Score += Weights.IdealTargetFramePenalty;
		}

		// With no live enemies, framedEnemies stays 0, so with this flag set every candidate ranks
		// -1.
		if (Weights.DoNoTargetFramedDiscard && framedEnemies == 0)
			return -1f;

		//Stickiness
		if (position == currentPosition)
			Score += Weights.StickyWeight;

		//Inherent weights (ie side)
		Score += position.InherentWeight;
		
		return Score;
	}
	
	/// <summary>
	/// Calls are compiled in only when CAMERA_DEBUG is defined. Lines shade from red at rank 5 to
	/// green at rank 30, so rank 17.5 is halfway.
	/// </summary>
	[System.Diagnostics.Conditional("CAMERA_DEBUG")]
	public void DrawGizmos()
	{
		if (potentialPositions != null &&
			potentialPositions.Count > 0)
		{
			foreach (PotentialCameraPosition pos in potentialPositions)
			{
				Gizmos.color = Color.Lerp(Color.red, Color.green, Mathf.Clamp01((pos.Rank - 5f)/25f));
				Gizmos.DrawLine (pos.WorldCamPos, pos.WorldLookPos);
				Gizmos.DrawCube(pos.WorldCamPos, Vector3.one*0.1f);
			}
		}
	}
}
