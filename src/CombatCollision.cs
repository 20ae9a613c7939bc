/*
 * Resolves sideways collisions between registered actors and level geometry once per tick, working
 * in a 2D plane where a 2D y component maps to world z. Controllers register through ReportActive,
 * and the first OnUpdateFinished after that runs ProcessCollision. ProcessCollision rebuilds each
 * actor's BSActorCollisionInfo, sorts the actors by priority, pushes each one out of geometry
 * found by sphere casts, pairs overlapping actors and separates them, then writes the results back
 * to the transforms. ClampActorMoveVector is a one-off query that clamps a proposed move against
 * geometry and against the actors from the latest pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CombatCollision : SyberioExplicitSingletonComponent<CombatCollision>
{
	/// <summary>
	/// Slack on contact distances: pairs within their combined radii plus this count as touching,
	/// and geometry hits up to radius plus this still count. It also sets the offset used when two
	/// actors sit on the same spot.
	/// </summary>
	private const float collisionErrorTolerance = 0.01f;
	/// <summary>
	/// Controllers that reported this tick; ProcessCollision empties the list, so each controller
	/// must report again before every pass.
	/// </summary>
	List<ActorController> activeControllers = new List<ActorController>();
	
	/// <summary>
	/// Infos taken into the latest pass, sorted by priority; the list is kept after the pass for
	/// gizmo drawing and for the actor checks in ClampActorMoveVector.
	/// </summary>
	List<BSActorCollisionInfo> actorContacts = new List<BSActorCollisionInfo>();
	
	public LayerMask collisionLayer;
	public LayerMask cameraCollisionLayer;
	public bool debugDraw = false;
	/// <summary>
	/// Each report sets this false and a finished pass sets it true, so repeated OnUpdateFinished
	/// calls in one tick run only one pass.
	/// </summary>
	private bool collidedThisTick = false;
	
	/// <summary>
	/// The sphere cast starts this far behind the actor and gets twice this added to its length, so
	/// it does not begin inside geometry.
	/// </summary>
	private float unityCastDerpDistance = 0.5f;

	public override void Awake()
	{
		base.Awake();
	}

	#region BSCollisionInfo
	/// <summary>
	/// A contact in the 2D plane: the touching point, the surface normal, and how far the actor's
	/// radius reaches past that point.
	/// </summary>
	public class BSCollisionConstraint
	{
		public Vector2 position;
		public Vector2 normal;
		public float penetration;

		public BSCollisionConstraint(Vector2 constraintPosition, Vector2 constraintNormal, float constraintPenetration)
		{
			position = constraintPosition;
			normal = constraintNormal;
			penetration = constraintPenetration;
		}
	}

	/// <summary>
	/// Collision state for one actor in one pass. oldPos is the transform position read at Reset,
	/// newPos is the position being resolved, and lastTickPos is the previous pass's resolved
	/// position, so newPos minus lastTickPos is the move the casts sweep.
	/// </summary>
	public class BSActorCollisionInfo : System.IComparable<BSActorCollisionInfo>
	{
		public ActorController ctrl;
		public Vector2 oldPos;
		public Vector2 newPos;
		public Vector2 lastTickPos;
		public float radius;
		public float height;
		
		public int priority;
		
		public bool collisionEnabled;
		public bool isCamera = false;
		
		public List<BSCollisionConstraint> staticConstraints = new List<BSCollisionConstraint>();
		public List<BSCollisionConstraint> actorConstraints = new List<BSCollisionConstraint>();
		public List<BSActorCollisionInfo> actorContacts = new List<BSActorCollisionInfo>();

		public BSActorCollisionInfo(ActorController controller)
		{
			ctrl = controller;
			oldPos = ctrl.GetTransform().position.To2D();
			newPos = oldPos;
			lastTickPos = newPos;
			radius = ctrl.GetCollisionRadius();
			priority = ctrl.GetCollisionPriority();
			collisionEnabled = true;

			isCamera = controller.IsCamera();
		}
		
		/// <summary>
		/// Copies position, size and priority for a throwaway query; its constraint and contact
		/// lists start empty.
		/// </summary>
		public BSActorCollisionInfo(BSActorCollisionInfo actor)
		{
			ctrl = actor.ctrl;
			oldPos = actor.oldPos;
			newPos = actor.newPos;
			lastTickPos = actor.lastTickPos;
			radius = actor.radius;
			priority = actor.priority;
			
			isCamera = actor.isCamera;
		}
		
		public bool staticCollisionEnabled
		{ get { return true; } }
		
		// Check for collision with all living ActorControllers.
		public bool ActorCollisionEnabled
		{ get { return ctrl.isAlive; } }
		
		public void Reset()
		{
			// lastTickPos must take newPos before newPos is overwritten, or the last resolved
			// position would be lost; size and priority are read from the controller again on each
			// pass.
			lastTickPos = newPos;
			oldPos = ctrl.GetTransform().position.To2D();
			newPos = oldPos;
			radius = ctrl.GetCollisionRadius();
			height = ctrl.GetCollisionHeight();
			priority = ctrl.GetCollisionPriority();
			staticConstraints.Clear();
			actorConstraints.Clear();
			actorContacts.Clear();
		}
		
		public int CompareTo(BSActorCollisionInfo other)
		{
			// Sorting with this puts lower priority values first, and every stage of
			// ProcessCollision then runs in that order.
			return priority - other.priority;
		}
		
		public Vector3 ClampVector3ToConstraints(Vector3 vector, bool checkActors = true)
		{
			Vector2 v = ClampVector2ToConstraints(vector.To2D(), checkActors);
			vector.x = v.x;
			vector.z = v.y;
			return vector;
		}
		
		public Vector2 ClampVector2ToConstraints(Vector2 vector, bool checkActors = true)
		{
			// Static normals are applied before actor normals; ResolveActorContacts runs each push
			// through this so the shift respects constraints already recorded for the actor.
			foreach(BSCollisionConstraint constraint in staticConstraints)
			{
				vector = BSUtil.ClampVectorToNormal(vector, constraint.normal);
			}
			
			if(checkActors)
			{
				foreach(BSCollisionConstraint constraint in actorConstraints)
				{
					vector = BSUtil.ClampVectorToNormal(vector, constraint.normal);
				}
			}
			
			return vector;
		}
		
		public Vector3 GetAverageNormal3D(float y = 0)
		{
			return GetAverageNormal2D().To3D(y);
		}
		
		public Vector2 GetAverageNormal2D()
		{
			// Only static constraints count. With none, or with opposite normals that cancel, the
			// sum is zero and normalized returns Vector2.zero.
			Vector2 avgNorm = Vector2.zero;
			
			foreach(BSCollisionConstraint constraint in staticConstraints)
			{
				avgNorm += constraint.normal;
			}
			
			return avgNorm.normalized;
		}
		
		public bool HasConstraints()
		{
			return staticConstraints.Count > 0 || actorConstraints.Count > 0;
		}

		public bool IsConstraint(Vector2 normal)
		{
			// Treats a normal as already known when it points within a tiny angle of a recorded
			// static normal; FindStaticConstraints uses this so a later cast does not add the same
			// wall twice.
			foreach(BSCollisionConstraint constraint in staticConstraints)
			{
				if(Vector2.Dot(normal, constraint.normal) > 0.99999f)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public virtual void DebugDrawGizmos()
		{
			
			// Draws the actor as a capsule outline: spheres at the base and at base plus height,
			// joined by four vertical lines at plus and minus radius on x and z. Static contacts
			// follow in red at half height and actor contacts in green at three quarters height,
			// each with a line along its normal.
			float y = ctrl.GetTransform().position.y;
			Gizmos.color = Color.cyan;
			Vector3 posRaised = new Vector3(newPos.x, y, newPos.y);
			Gizmos.DrawWireSphere(posRaised, radius);
			
			Vector3 heightPos = posRaised;
			heightPos.y += height;
			Gizmos.DrawWireSphere(heightPos, radius);
			
			posRaised.x += radius;
			heightPos.x += radius;
			Gizmos.DrawLine(posRaised, heightPos);
			
			posRaised.x -= (radius * 2);
			heightPos.x -= (radius * 2);
			Gizmos.DrawLine(posRaised, heightPos);
			
			posRaised.x += radius;
			heightPos.x += radius;
			
			posRaised.z += radius;
			heightPos.z += radius;
			Gizmos.DrawLine(posRaised, heightPos);
			
			posRaised.z -= (radius * 2);
			heightPos.z -= (radius * 2);
			Gizmos.DrawLine(posRaised, heightPos);
			
			Gizmos.color = Color.red;
			
			y += height * 0.5f;

			foreach(BSCollisionConstraint constraint in staticConstraints)
			{
				Vector3 v1 = new Vector3(constraint.position.x, y, constraint.position.y);
				Vector3 v2 = new Vector3(constraint.normal.x, 0, constraint.normal.y);
				Gizmos.DrawSphere(v1, 0.1f);
				Gizmos.DrawLine(v1, v1 + v2);
			}
			
			Gizmos.color = Color.green;
			
			y += height * 0.25f;
			
			foreach(BSCollisionConstraint constraint in actorConstraints)
			{
				Vector3 v1 = new Vector3(constraint.position.x, y, constraint.position.y);
				Vector3 v2 = new Vector3(constraint.normal.x, 0, constraint.normal.y);
				Gizmos.DrawSphere(v1, 0.1f);
				Gizmos.DrawLine(v1, v1 + v2);
			}
		}
	}
	#endregion
	
	//////////////////
	// FUNCTIONS
	public virtual void OnDrawGizmos()
	{
		if(!this.debugDraw) { return; }
		
		foreach(BSActorCollisionInfo actorInfo in actorContacts)
		{
			actorInfo.DebugDrawGizmos();
		}
	}

	//////////////////
	public void ReportActive(ActorController ctrl)
	{
		// A new report starts a new tick and re-arms OnUpdateFinished.
		collidedThisTick = false;
		if(!activeControllers.Contains(ctrl))
		{
			activeControllers.Add(ctrl);
		}
	}
	
	public void OnUpdateFinished()
	{
		// A disabled component skips the pass and leaves the flag untouched.
		if(!enabled) { return; }
		if(!collidedThisTick)
		{
			ProcessCollision();
		}
		
		collidedThisTick = true;
	}
	
	//////////////////
	// COLLISION PROCESSING
	/*	1) Check terrain
		2) Check actors
		3) Resolve actor collisions
	*/
	
	public void ProcessCollision()
	{
		// The list is rebuilt on every pass; actors with collisionEnabled false are still reset
		// but are left out.
		actorContacts.Clear();
		
		int count = activeControllers.Count;
		for(int i = 0; i < count; i++)
		{
			ActorController ctrl = activeControllers[i];
			BSActorCollisionInfo info = ctrl.GetCollisionInfo();
			
			if(info != null)
			{
				info.Reset();
				
				if(info.collisionEnabled)
				{
					actorContacts.Add(info);
				}
			}
			else
			{
				Debug.LogError("ERROR: Actor has no collision info.");
			}
		}
		
		// This order decides which actor of a pair with differing priorities gets moved; see
		// ResolveActorContacts.
		actorContacts.Sort();
		count = actorContacts.Count;
		
		for(int i = 0; i < count; i++)
		{
			// All actors are pushed out of geometry before any pairs are tested, so contact tests
			// use positions already clear of walls.
			ResolveStaticCollisions(actorContacts[i]);
		}
		
		for(int i = 0; i < count; i++)
		{
			FindActorContacts(actorContacts[i]);
		}
		
		for(int i = 0; i < count; i++)
		{
			ResolveActorContacts(actorContacts[i]);
		}
		
		for(int i = 0; i < count; i++)
		{
			BSActorCollisionInfo actor = actorContacts[i];
			// Only x and z come from the resolved position; the transform keeps its own y.
			actor.ctrl.GetTransform().position = new Vector3(actor.newPos.x, actor.ctrl.GetTransform().position.y, actor.newPos.y);
		}
		
		count = activeControllers.Count;
		for(int i = 0; i < count; i++)
		{
			// Look-at updates run for every reporting controller, including those left out of the
			// pass, and only after all positions are written.
			activeControllers[i].UpdateLookAt();
		}
		
		activeControllers.Clear();
	}
	
	// Main collision function.
	public Vector3 ClampActorMoveVector(ActorController ctrl, Vector3 curPos, Vector3 newPos, bool checkActors = true, bool snapToFirstContact = false, bool checkStatic = true)
	{
		// Returns newPos unchanged when the actor has no info or has collision off; otherwise the
		// result takes its height from curPos, not from newPos.
		Vector2 newPos2D = newPos.To2D();
		
		Vector2 clampedNewPos2D = newPos2D;
		
		BSActorCollisionInfo actorInfo = ctrl.GetCollisionInfo();
		
		if(actorInfo == null)
		{
			Debug.LogWarning("CombatCollision::ClampActorMoveVector - Checking collision for actor with no collision info!");
			return newPos;
		}
		
		if(!actorInfo.collisionEnabled)
		{
			return newPos;
		}
		
		// Clamp to static geometry
		if(checkStatic)
		{
			// A copy is resolved so the live info used by the tick pass keeps its constraints.
			// lastTickPos is then set to curPos so a single cast sweeps from curPos to newPos.
			BSActorCollisionInfo testInfo = new BSActorCollisionInfo(actorInfo);
			testInfo.Reset();
			testInfo.lastTickPos = curPos.To2D();
			testInfo.newPos = newPos2D;
			testInfo.oldPos = newPos2D;
			if(ResolveStaticCollisions(testInfo, true, snapToFirstContact))
			{
				// Clamp move vector with constraints from testinfo
				if(snapToFirstContact && testInfo.staticConstraints.Count > 0)
				{
					// Snapping puts the centre one radius off the first contact along its normal,
					// just touching it.
					clampedNewPos2D = testInfo.staticConstraints[0].position + testInfo.staticConstraints[0].normal * testInfo.radius;
				}
				else
				{
					clampedNewPos2D = testInfo.newPos;
				}
			}
		}
		
		// Clamp to other actors
		if(checkActors)
		{
			// Do a cheap forward plane check, which will eliminate actor checks behind us.
			// The actor also has to be within our new move segment, no sense in checking something far in the background that we're not going to collide with anyway.
			Vector2 clampedPathVector = clampedNewPos2D - curPos.To2D();
			
			// Resolve for actorInfo
			foreach(BSActorCollisionInfo otherActor in actorContacts)
			{
				// Uses the actors from the latest ProcessCollision. With a zero-length path every
				// dot product is zero, so all actors are skipped.
				if(otherActor == actorInfo)	{ continue; }
				
				Vector2 relativeOtherActorPos = otherActor.newPos - curPos.To2D();
				if(Vector2.Dot(relativeOtherActorPos, clampedPathVector) <= 0)
				{
					// If this actor is behind us, don't even bother with a sphere intersection test...
					continue;
				}
				
				// The point on the move segment nearest the other actor's centre.
				Vector2 intersectPoint = BSUtil.ClosestPointToVec(curPos.To2D(), clampedNewPos2D, otherActor.newPos);
				Vector2 dist = intersectPoint - otherActor.newPos;
				
				// If the closest point to the other actor is < (rad + rad), we have an intersection...
				float combinedRadii = actorInfo.radius + otherActor.radius;
				if(dist.magnitude < combinedRadii)
				{
					// Solve for the intersecting circle's position using the pythagorean theorem...
					float spherePosFromIntersection = Mathf.Sqrt(Mathf.Pow(combinedRadii, 2) - Mathf.Pow(dist.magnitude, 2));
					
					// Backing off from the closest point by sqrt(R² − d²) leaves the centres
					// exactly R apart. Example: radii summing to 1 and d of 0.6 give 0.8. If that
					// is longer than the path, the blocker is too close to move toward, so the
					// actor stays at curPos.
					if(spherePosFromIntersection > clampedPathVector.magnitude)
					{
						clampedNewPos2D = curPos.To2D();
						break;
					}
					
					//The closest point to an intersecting point is always along the same line as normal(actorPos - hitPoint), but opposite sign...
					Vector2 shiftedPos = intersectPoint + (-clampedPathVector.normalized * spherePosFromIntersection);
					Vector2 newPathVector = shiftedPos - curPos.To2D();
					
					// Only a shorter path is accepted, so after the loop the nearest blocker along
					// the path wins.
					if(newPathVector.magnitude < clampedPathVector.magnitude)
					{
						clampedNewPos2D = shiftedPos;
						clampedPathVector = newPathVector;
					}
				}
			}
		}
		
		return clampedNewPos2D.To3D(curPos.y);
	}
	
	private void UpdateStaticConstraints(BSActorCollisionInfo actor)
	{
		// After newPos moves, each static contact is measured again. A segment from newPos, two
		// radii long against the normal, is tested against the constraint's line, and penetration
		// becomes radius minus the distance to the new point.
		Vector2 ipoint;
		
		foreach(BSCollisionConstraint constraint in actor.staticConstraints)
		{
			BSUtil.VectorToLineTest(actor.newPos, actor.newPos - (constraint.normal * actor.radius * 2), constraint.position, constraint.normal, out ipoint);
			constraint.position = ipoint;
			constraint.penetration = actor.radius - (constraint.position - actor.newPos).magnitude;
		}
	}
	
	private bool ResolveStaticCollisions(BSActorCollisionInfo actor, bool castOnce = false, bool snapToFirstContact = false)
	{
		// Returns true when at least one static constraint was recorded. It casts at most twice
		// (once with castOnce) and keeps only the first constraint from each cast. One wall snaps
		// the actor back to touching it; two walls place it where it touches both.
		actor.staticConstraints.Clear();
		
		if(!actor.staticCollisionEnabled)
		{
			return false;
		}
		
		List<BSCollisionConstraint> constraints;
		// The move since the last pass. Each accepted wall reshapes it, and newPos is rebuilt from
		// lastTickPos, so the second cast sweeps the already clamped path.
		Vector2 lastTickVec = actor.newPos - actor.lastTickPos;
		int iterations = castOnce ? 1 : 2;
		while(iterations-- > 0)
		{
			constraints = FindStaticConstraints(actor);
			
			if(constraints.Count <= 0) { break; }

			foreach(BSCollisionConstraint constraint in constraints)
			{
				lastTickVec = BSUtil.ClampVectorToNormal(lastTickVec, constraint.normal);
				
				actor.newPos = actor.lastTickPos + lastTickVec;
				
				// Only the first entry is used, which is the last hit FindStaticConstraints
				// accepted; the second cast skips this normal through IsConstraint.
				actor.staticConstraints.Add(constraint);
				break;
			}
		}
		
		if(actor.staticConstraints.Count == 1)
		{
			// snapVec runs from newPos to the point one radius off the wall. Unless snapping to
			// first contact, it first goes through both tangent directions of the wall, and the
			// contact is measured again afterwards.
			Vector2 snapVec = actor.staticConstraints[0].position + (actor.staticConstraints[0].normal * actor.radius) - actor.newPos;
			if(!snapToFirstContact)
			{
				// Snap back for "realism".
				snapVec = BSUtil.ClampVectorToNormal(snapVec, new Vector2(-actor.staticConstraints[0].normal.y, actor.staticConstraints[0].normal.x));
				snapVec = BSUtil.ClampVectorToNormal(snapVec, new Vector2(actor.staticConstraints[0].normal.y, -actor.staticConstraints[0].normal.x));
			}
			actor.newPos += snapVec;
			
			if(!snapToFirstContact)
			{
				UpdateStaticConstraints(actor);
			}
		}
		else if(actor.staticConstraints.Count == 2)
		{
			// p1–p2 and p3–p4 are lines running along each wall, one radius out; their
			// intersection is where the centre touches both walls.
			Vector2 p1 = actor.staticConstraints[0].position + (actor.staticConstraints[0].normal * actor.radius);
			Vector2 p2;
			
			Vector2 p3 = actor.staticConstraints[1].position + (actor.staticConstraints[1].normal * actor.radius);
			Vector2 p4;
			
			p2 = p1 + SyberioUnityExtensions.Perp(actor.staticConstraints[0].normal);
			p4 = p3 + SyberioUnityExtensions.Perp(actor.staticConstraints[1].normal);
			
			Vector2 ipoint;
			if(BSUtil.LineToLineTest(p1, p2, p3, p4, out ipoint, false))
			{
				// Feels right...
				if(Vector2.Dot(actor.staticConstraints[0].normal, actor.staticConstraints[1].normal) > 0)
				{
					Vector2 curToLastVec = actor.oldPos - actor.lastTickPos;
					Vector2 moveVec = ipoint - actor.newPos;
					
					// The slide keeps the direction of this pass's intended move, oldPos minus
					// lastTickPos, and takes its length from the correction between newPos and the
					// intersection.
					Vector2 wallieVector = curToLastVec.normalized * moveVec.magnitude;
					
					Vector2 pt1, pt2;

					BSUtil.VectorToLineTest(ipoint, ipoint - (actor.staticConstraints[0].normal * actor.radius * 2), actor.staticConstraints[0].position, actor.staticConstraints[0].normal, out pt1);
					BSUtil.VectorToLineTest(ipoint, ipoint - (actor.staticConstraints[1].normal * actor.radius * 2), actor.staticConstraints[1].position, actor.staticConstraints[1].normal, out pt2);

					Vector2 clampToCVector1 = BSUtil.ClampVectorToNormal(wallieVector, actor.staticConstraints[0].normal);
					Vector2 clampToCVector2 = BSUtil.ClampVectorToNormal(wallieVector, actor.staticConstraints[1].normal);
					
					Vector2 v1 = ipoint - pt1;
					Vector2 v2 = ipoint - pt2;
					
					// A slide along wall one is kept if it does not point against v2, which runs
					// from wall two's contact to the intersection; wall two is checked the same
					// way. If neither passes, the actor stops at the intersection.
					if(Vector2.Dot(clampToCVector1, v2) >= 0)
					{
						wallieVector = clampToCVector1;
					}
					else if(Vector2.Dot(clampToCVector2, v1) >= 0)
					{
						wallieVector = clampToCVector2;
					}
					else
					{
						wallieVector = Vector2.zero;
					}
					
					actor.newPos = ipoint + wallieVector;
				}
				else
				{
					actor.newPos = ipoint;
				}
			}
			else
			{
				// When the test finds no intersection, newPos is left as it was.
				Debug.LogError("NO INTERCEPT - mathematical impossibility");
			}
			
			UpdateStaticConstraints(actor);
		}
		else if(actor.staticConstraints.Count > 2)
		{
			Debug.Log("More than two constraints...!");
		}
		
		return actor.staticConstraints.Count > 0;
	}
	
	private List<BSCollisionConstraint> FindStaticConstraints(BSActorCollisionInfo actor)
	{
		// Sweeps a sphere of the actor's radius along the move since the last pass and turns the
		// hits into constraints. A move shorter than 0.00001 has no direction to cast, so it
		// returns an empty list.
		Vector3 moveVector = (actor.newPos - actor.lastTickPos).To3D();
		float moveVectorMag = moveVector.magnitude;
		
		if(moveVectorMag < 0.00001f)
		{
			return new List<BSCollisionConstraint>(); // Derp...
		}
		
		moveVector.y = 0;
		moveVector.Normalize();
		
		// Example: radius 0.5 and a 0.2 move give max 0.5 plus 1.0, a 1.5 cast starting 0.5 behind
		// lastTickPos; hits off the path are filtered out below.
		float castDistance = Mathf.Max(actor.radius, moveVectorMag) + (unityCastDerpDistance * 2);
		
		Vector3 startPoint = actor.lastTickPos.To3D(0);
		// Being inside the AABB of some geometry causes upredictable results, so we shift the start point backwards by some constant value
		startPoint -= moveVector * unityCastDerpDistance;
		
		RaycastHit[] results = Physics.SphereCastAll(startPoint, actor.radius, moveVector, castDistance, collisionLayer);
		
		var constraints = new List<BSCollisionConstraint>();
		
		foreach(RaycastHit result in results)
		{
			Vector2 normal = result.normal.To2D().normalized;
			
			// Walls already recorded for this actor are ignored.
			if(actor.IsConstraint(normal))
			{
				continue;
			}
			
			Vector2 hitPointVec = result.point.To2D();
			
			// Offset of the hit point from the closest point on the move path.
			Vector2 vecFromHitPt = hitPointVec - BSUtil.ClosestPointToVec(actor.lastTickPos, actor.newPos, hitPointVec);
			// A hit counts only if it lies within radius plus tolerance of the swept segment,
			// which drops hits picked up by the moved-back start or the padded length.
			float distFromHitPt = vecFromHitPt.magnitude;
			
			// DANG ROUNDING ERRORS WHY U NO FIGHT SMART?!?!?!??!
			if(distFromHitPt > actor.radius + collisionErrorTolerance) { continue; }
			
			// Falling through level 'geo' because the raycast returned some value from a collider that isn't visible?
			if (actor.isCamera && result.collider.GetComponent<CombatBarrier>()) {
                // Camera actors pass through CombatBarrier colliders; every other actor treats
                // them as walls.
                Debug.Log("Combat barrier!");
            } else {
			
                float penetration = actor.radius - distFromHitPt;

                // Must insert geo constraints at top so they are checked first, since they are static
                BSCollisionConstraint constraint = new BSCollisionConstraint(hitPointVec, normal, penetration);
                constraints.Insert(0, constraint);
			}
		}
		
		return constraints;
	}
	
	private bool FindActorContacts(BSActorCollisionInfo actor)
	{
		// Records each overlapping pair once, in both actors' lists, skipping self, pairs already
		// recorded and dead actors. Comparing squared distances avoids a square root.
		if(!actor.ActorCollisionEnabled)
		{
			return false;
		}
		
		bool hit = false;
		
		int count = actorContacts.Count;
		for(int i = 0; i < count; i++)
		{
			BSActorCollisionInfo otherActor = actorContacts[i];
			
			if(otherActor == actor || actor.actorContacts.Contains(otherActor) || !otherActor.ActorCollisionEnabled)
			{
				continue;
			}
			
			Vector2 posVec = actor.newPos - otherActor.newPos;
			float posVecMag2 = posVec.sqrMagnitude;
			
			float combinedRadiiPlusError = actor.radius + otherActor.radius + collisionErrorTolerance;
			if(posVecMag2 < (combinedRadiiPlusError * combinedRadiiPlusError))
			{
				actor.actorContacts.Add(otherActor);
				otherActor.actorContacts.Add(actor);
			}
		}
		
		return hit;
	}
	
	private void ResolveActorContacts(BSActorCollisionInfo actor)
	{
		// Separates this actor from each contact, then takes itself off the other's list, so each
		// pair is resolved once, by whichever actor sorts first. Example: radii 0.5 and 0.5 with
		// centres 0.6 apart give penetration 0.4. With equal priority it halves to 0.2, the
		// contact point moves from 0.1 to 0.3, the actor goes to 0.8 and the other to −0.2. With
		// differing priority this actor alone moves to 1.0.
		float posVecMag, penetration, combinedRadius;
		Vector2 actorPosition, penetrationVector, posVec;
		bool samePriority;
		
		foreach(BSActorCollisionInfo otherActor in actor.actorContacts)
		{
			samePriority = otherActor.priority == actor.priority;
			
			combinedRadius = actor.radius + otherActor.radius;
			
			posVec = actor.newPos - otherActor.newPos;
			
			// Centres on the same spot give no direction, so a small fixed diagonal offset is
			// used.
			if(posVec.sqrMagnitude < 0.0001f)
			{
				posVec = Vector2.one * collisionErrorTolerance;
			}
			
			posVecMag = posVec.magnitude;
			
			penetration = combinedRadius - posVecMag;
			
			if(penetration > 0.00001f)
			{
				Vector2 normal = posVec.normalized;
				
				// The point on this actor's edge facing the other; both actors are rebuilt around
				// it so they end exactly touching.
				actorPosition = actor.newPos - normal * actor.radius;
				
				// Forcing symmetric resolution fixes death spiraling, craziness.
				if(samePriority)
				{
					penetration *= 0.5f;
				}
				
				penetrationVector = normal * penetration;
				
				// Clamp the actor's shift by its contraints
				penetrationVector = actor.ClampVector2ToConstraints(penetrationVector, true);
				
				// With equal priority, the shift must also satisfy the other actor's constraints.
				if(samePriority)
				{
					// Negating, clamping with the other's constraints and negating back checks the
					// push in the direction the other actor will move.
					penetrationVector = -otherActor.ClampVector2ToConstraints(-penetrationVector, true);
				}
				
				// Shift the contact point to its new position...
				actorPosition += penetrationVector;
				
				actor.newPos = actorPosition + (normal * actor.radius);
				
				// Force a check to see if we've collided with the geometry
				if(ResolveStaticCollisions(actor))
				{
					// Regenerate new position from resolved geo collisions
					actorPosition = actor.newPos - (normal * actor.radius);
				}
				
				// The other actor is placed against the final contact point, so it takes whatever
				// part of the separation the walls denied this actor.
				otherActor.newPos = actorPosition + (-normal * otherActor.radius);
				
				// If two same-priority actors hit each other, test for normals against geometry.
				if(samePriority)
				{
					// Force a check to see if the other actor has collided with any geometry
					if(ResolveStaticCollisions(otherActor))
					{
						// Regenerate new position from resolved geo collisions
						actorPosition = otherActor.newPos - (-normal * otherActor.radius);
						
						// Clamp the first actor's move by this new position. Not sure if this is the most robust solution.
						actor.newPos = actorPosition + (normal * actor.radius);
					}
				}
				
				Vector2 collisionNormal = normal * actor.radius;
				Vector2 correctedNormal = collisionNormal.normalized;
				// Scaling by the radius and then normalizing gives normal itself for a positive
				// radius. These opposite-facing constraints at the shared point feed
				// ClampVector2ToConstraints if either actor is pushed again this pass.
				actor.actorConstraints.Add(new BSCollisionConstraint(actorPosition, correctedNormal, 0));
				otherActor.actorConstraints.Add(new BSCollisionConstraint(actorPosition, -correctedNormal, 0));
			}
			
			otherActor.actorContacts.Remove(actor);
		}
		
		actor.actorContacts.Clear();
	}
}
