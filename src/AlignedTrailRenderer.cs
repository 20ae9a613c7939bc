/*
 * Draws a ribbon trail behind this transform as a mesh on a separate, unparented "Trail" object.
 * While emitting, Update samples points as the object moves and widens each one along its parent's
 * right vector. To save work, the mesh is rebuilt only when the trail's end points shift enough on
 * screen or maxRebuildTime has passed. On each rebuild, points older than lifeTime are dropped and
 * colour and width are interpolated over each point's age. Particles can also be emitted along the
 * segments. Emit(duration) and CancelTrail switch emission on and off, and Update ends a timed
 * emission once its duration has passed.
 */
using System.Collections;
using UnityEngine;

public class AlignedTrailRenderer : MonoBehaviour
{
	/// <summary>
	/// While true, Update adds or drags points; when it turns false, the newest point is marked as
	/// a line break.
	/// </summary>
	public bool emit = true;
	public float emitTime = 0;
	/// <summary>
	/// Seconds a point lives, and also the divisor that turns a point's age into the 0..1 position
	/// used for the colour and size lookups.
	/// </summary>
	public float lifeTime = 1.0f;
	public Material material=null;
	public Color[] colors = null;
	public float[] sizes = null;
	/// <summary>
	/// U coordinate equals the accumulated trail length times this value; for example, 250 units of
	/// trail at 0.01 gives U = 2.5.
	/// </summary>
	public float uvLengthScale = 0.01f;
	public bool autoDestruct = false;	
	/// <summary>
	/// When false, squared segment lengths are added instead, so U grows nonlinearly: a segment of
	/// length 2 adds 4.
	/// </summary>
	public bool higherQualityUVs = true;
	/// <summary>
	/// Threshold on the summed screen-pixel movement of the first and last points since the last
	/// rebuild.
	/// </summary>
	public int movePixelsForRebuild = 6;
	public float maxRebuildTime = 0.1f;
	/// <summary>
	/// Movement since the last new point below which the newest point is only dragged, not
	/// duplicated.
	/// </summary>
	public float minVertexDistance = 0.1f;
	/// <summary>
	/// Movement beyond which a new point is forced even on a straight path.
	/// </summary>
	public float maxVertexDistance = 10.0f;
	/// <summary>
	/// Angle in degrees between the last two segments beyond which a new point is added.
	/// </summary>
	public float maxAngle = 3.0f;
	/// <summary>
	/// Counts down only on rebuild frames that have at least two points; when it reaches zero,
	/// particles are emitted for that rebuild and it reloads from emitterInterval.
	/// </summary>
	float emitterTimer = 0.1f;
	public float emitterInterval = 0.1f;
	public ParticleEmitter emitter = null;
	/// <summary>
	/// Spacing in world units between particles emitted along a segment.
	/// </summary>
	public float emitterDist = 0.3f;

	/// <summary>
	/// Trail object sits at the origin with identity rotation and unit scale, so world positions
	/// can be used directly as vertices.
	/// </summary>
	GameObject o;
	/// <summary>
	/// Position where the last new point was created; movement is measured from here, so drag
	/// frames accumulate.
	/// </summary>
	Vector3 lastPosition;
	/// <summary>
	/// Screen positions of the first and last points at the last rebuild.
	/// </summary>
	Vector3 lastCameraPosition1;
	Vector3 lastCameraPosition2;

	float lastRebuildTime = 0;

	protected float emitStartTime = 0;
	protected float emitDuration = 0;
	protected bool doingTimedEmission = false;

	/// <summary>
	/// A sampled trail point; lineBreak means no segment is drawn from it to the next point, and
	/// perpendicular is the direction its width extends along.
	/// </summary>
	public class Point
	{
		public float timeCreated;
		public Vector3 position;
		public bool lineBreak;
		public Vector3 perpendicular;
	}
	
	/// <summary>
	/// Points ordered oldest first.
	/// </summary>
	ArrayList points = new ArrayList();
	
	void Start ()
	{
		// Skips setup when OnEnable has already created the trail object.
		if(o != null) return;
		lastPosition = transform.position;
		
		o = new GameObject("Trail");
		o.transform.parent = null;
		o.transform.position = Vector3.zero;
		o.transform.rotation = Quaternion.identity;
		o.transform.localScale = Vector3.one;
		
		o.AddComponent(typeof(MeshFilter));
		o.AddComponent(typeof(MeshRenderer));
		
		o.renderer.material = material;
		
		mesh = (o.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
	}

	/// <summary>
	/// Runs before Start on first enable, so Start does not create a second trail object;
	/// OnDisable destroys the one created here.
	/// </summary>
	void OnEnable()
	{
		lastPosition = transform.position;
		
		o = new GameObject("Trail");
		o.transform.parent = null;
		o.transform.position = Vector3.zero;
		o.transform.rotation = Quaternion.identity;
		o.transform.localScale = Vector3.one;
		
		o.AddComponent(typeof(MeshFilter));
		o.AddComponent(typeof(MeshRenderer));
		
		o.renderer.material = material;
		
		mesh = (o.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
	}
	void OnDisable()
	{
		// Only the trail object is destroyed; the points list is left as is.
		Destroy(o);
	}

	/// <summary>
	/// Compared with emit to detect the frame emission stops.
	/// </summary>
	bool lastFrameEmit = true;
	Vector3 perpendicular = new Vector3();
	Mesh mesh;
	/// <summary>
	/// Order per frame: end timed emission, auto-destruct, camera check, point sampling, line-break
	/// marking, rebuild decision, ageing, mesh build.
	/// </summary>
	void Update ()
	{
		// For example, Emit(2) called at t = 10 is cancelled on the first frame after t = 12.
		if(emit && Time.time - emitStartTime > emitDuration && doingTimedEmission)
		{
			CancelTrail();
		}

		// Runs only after emission stopped and every point has aged out. Points age out only on
		// rebuild frames.
		if( !emit && points.Count == 0 && autoDestruct)
		{
			Destroy(o);
			Destroy(this.gameObject);
		}
		
		// Without a main camera nothing below runs, but timed cancellation and auto-destruct above
		// still do.
		if(!Camera.main) {
			return;
		}
		
		bool wasRebuilt = false;
		float lastMovement = (lastPosition - transform.position).magnitude;
		if(emit){		
			if(lastMovement > minVertexDistance)
			{
				bool makeNewPoint = false;
				
				// The angle test needs two segments, so the first three points are always added.
				if(points.Count < 3)
				{
					makeNewPoint = true;
				}else {
					Vector3 l1 = ((Point)points[points.Count-2]).position - ((Point)points[points.Count-3]).position;
					Vector3 l2 = ((Point)points[points.Count-1]).position - ((Point)points[points.Count-2]).position;
					if(Vector3.Angle(l1,l2) > maxAngle || lastMovement > maxVertexDistance)
					{
						makeNewPoint = true;
					}
				}
				// If no new point is needed, the newest point is dragged to the current position
				// and its time refreshed, keeping it young.
				if(makeNewPoint)
				{
					Point p = new Point();
					p.position = transform.position;
					p.timeCreated = Time.time;
					// Assume that the gameObject has a parent (i.e. the projectile) and get the right vector from that, aligned with the x/z plane.
					p.perpendicular = transform.parent.right;
					points.Add(p);
					lastPosition = transform.position;
				}else{
					((Point)points[points.Count-1]).position = transform.position;
					((Point)points[points.Count-1]).timeCreated = Time.time;
				}
			}else if(points.Count > 0) {
				((Point)points[points.Count-1]).position = transform.position;
				((Point)points[points.Count-1]).timeCreated = Time.time;
			}
		}
		// Marks the break on the falling edge so resumed emission does not join the old trail.
		if(!emit && lastFrameEmit && points.Count > 0)
			((Point)points[points.Count-1]).lineBreak = true;
		lastFrameEmit = emit;
		
		if(points.Count > 1)
		{
			Vector3 c1 = Camera.main.WorldToScreenPoint(((Point)points[0]).position);
			lastCameraPosition1.z = 0;
			Vector3 c2 = Camera.main.WorldToScreenPoint(((Point)points[points.Count-1]).position);
			lastCameraPosition2.z = 0;
			
			// For example, 4 pixels plus 3 pixels gives 7, which exceeds the default 6 and
			// triggers a rebuild.
			float cameraMovement = (lastCameraPosition1-c1).magnitude + (lastCameraPosition2-c2).magnitude;
			
			if(cameraMovement > movePixelsForRebuild || Time.time - lastRebuildTime > maxRebuildTime)
			{
				wasRebuilt = true;
				lastCameraPosition1 = c1;
				lastCameraPosition2 = c2;
			}			
		}else {
			// With zero or one point, every frame rebuilds, which clears the mesh.
			wasRebuilt = true;
		}
		
		if(wasRebuilt)
		{
			lastRebuildTime = Time.time;
		
			ArrayList removedPoints = new ArrayList();
			int idx = 0;
			foreach(Point p in points)
			{
				if(Time.time - p.timeCreated > lifeTime)
				{
					removedPoints.Add(p);
				}
				idx++;
			}
			// Expired points are collected first and removed afterwards, because changing an
			// ArrayList while foreach enumerates it throws.
			foreach(Point p in removedPoints)
			{
				points.Remove(p);
			}
			removedPoints.Clear();
			
			if(points.Count > 1)
			{
				// Two vertices per point and six indices per segment; 4 points give 8 vertices and
				// 18 indices. Slots skipped at a line break stay 0, forming degenerate triangles
				// that draw nothing.
				Vector3[] v = new Vector3[points.Count * 2];
				Vector2[] uv = new Vector2[points.Count * 2];
				int[] tris = new int[(points.Count - 1) * 6];
				Color[] meshColors = new Color[points.Count * 2];
					
				int i = 0;
				float total = 0;
		
				bool addParticle = false;

				//emitters
				if(emitter != null)
				{
					if(emitterTimer > 0.0f)
					{
						emitterTimer -= Time.deltaTime;
						if(emitterTimer <= 0.0f)
						{
							addParticle = true;
							emitterTimer = emitterInterval;
						}
					}
				}

				// Leftover distance carried into the next segment so particle spacing stays even
				// across segments.
				float extraTotal = 0;
				foreach(Point p in points)
				{
					float percInLifeTime = (Time.time - p.timeCreated)/lifeTime;
					Color c = Color.Lerp(Color.white,Color.clear,percInLifeTime);
					
					if(colors != null && colors.Length > 0)
					{
						// For example, with 3 colours and an age fraction of 0.75: f = 1.5, min =
						// 1, max = 2, lerp = 0.5, giving the midpoint of colors[1] and colors[2].
						// The checks below keep both indices inside the array.
						float f = percInLifeTime * (colors.Length-1);
						float min = Mathf.Floor(f);
						float max = Mathf.Clamp(Mathf.Ceil(f),1,colors.Length-1);
						float lerp = Mathf.InverseLerp(min,max,f);
						//fix for crash
						if(min >= colors.Length){min = colors.Length-1;}
						if(min < 0){min = 0;}
						if(max >= colors.Length){max = colors.Length-1;}
						if(max < 0){max = 0;}

						c = Color.Lerp(colors[(int)min],colors[(int)max],lerp);
					}
					
					float size = 1.0f;
					if(sizes != null && sizes.Length > 0)
					{
						// Same interpolation scheme as the colours, applied to width.
						float f = percInLifeTime * (sizes.Length-1);
						float min = Mathf.Floor(f);
						float max = Mathf.Clamp(Mathf.Ceil(f),1,sizes.Length-1);
						float lerp = Mathf.InverseLerp(min,max,f);
						//fix for crash
						if(min >= sizes.Length){min = sizes.Length-1;}
						if(min < 0){min = 0;}
						if(max >= sizes.Length){max = sizes.Length-1;}
						if(max < 0){max = 0;}
						
						size = Mathf.Lerp(sizes[(int)min],sizes[(int)max],lerp);
					}
					
					perpendicular = p.perpendicular;
					
					// The two edge vertices sit half the size to either side of the point.
					v[i*2] = p.position + perpendicular*(size*0.5f);
					v[i*2 + 1] = p.position + -perpendicular*(size*0.5f);
					meshColors[i*2] = meshColors[i*2+1] = c;
					
					// U comes from the length accumulated before this point; V is 0 on one edge
					// and 1 on the other.
					uv[i*2] = new Vector2(total * uvLengthScale,0);
					uv[i*2 + 1] = new Vector2(total * uvLengthScale,1);
					
					// No segment and no length are added across a line break.
					if(i > 0 && !((Point)points[i-1]).lineBreak)
					{
						float localTotal = 0.0f;
						if(higherQualityUVs)
						{
							localTotal = (p.position - ((Point)points[i-1]).position).magnitude;
						}
						else
						{
							localTotal = (p.position - ((Point)points[i-1]).position).sqrMagnitude;
						}

						
						total += localTotal;
						
						// For example, i = 1 gives triangles (0, 1, 2) and (3, 2, 1).
						tris[(i-1) * 6 + 0] = i * 2 - 2;
						tris[(i-1) * 6 + 1] = i * 2 - 1;
						tris[(i-1) * 6 + 2] = i * 2;
						
						tris[(i-1) * 6 + 3] = i * 2 + 1;
						tris[(i-1) * 6 + 4] = i * 2;
						tris[(i-1) * 6 + 5] = i * 2 - 1;

						//emitters
						if(emitter != null && addParticle)
						{
							// Particles are placed from this point back toward the previous one.
							// For example, a segment of 1.0 plus a carry of 0.1 at emitterDist 0.3
							// emits 3 and carries 0.2 forward.
							Vector3 dirDiff = (p.position - ((Point)points[i-1]).position);
							dirDiff.Normalize();
							dirDiff *= emitterDist;

							localTotal += extraTotal;

							Vector3 ep = new Vector3(p.position.x, p.position.y, p.position.z);
							for(int b = 0; b < (int)(localTotal/emitterDist); b++)
							{
								emitter.transform.position = ep;
								emitter.Emit();
								ep -= dirDiff;
							}
							extraTotal = localTotal % emitterDist;
						}
					}

					i++;
				}
				
				// Cleared first so the old triangle list never refers past a shorter new vertex
				// array.
				mesh.Clear();
				mesh.vertices = v;
				mesh.colors = meshColors;
				mesh.uv = uv;
				mesh.triangles = tris;

			}else {
				mesh.Clear();
			}
		}
	}

	/// <summary>
	/// Starts emission for duration seconds; Update calls CancelTrail once that time has passed.
	/// </summary>
	public void Emit(float duration)
	{
		emitStartTime = Time.time;
		emitDuration = duration;
		emit = true;
		doingTimedEmission = true;
	}
	
	/// <summary>
	/// Stops emission; the existing points age out over lifeTime.
	/// </summary>
	public void CancelTrail()
	{
		emit = false;
		doingTimedEmission = false;
	}
}
