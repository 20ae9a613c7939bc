/*
 * Draws finger-gesture trails as textured triangle strips in screen pixels and fades them out.
 * StartGestureLine adds a new GestureLine to LineRenderers and makes it current. UpdatePosition
 * feeds touch positions to that line's SubmitNode, which either adds a point or drags the front
 * one, then rebuilds the edge vertices. Update fades each line and removes those that report they
 * have fully faded. OnPostRender draws the lines with GL calls, and FadeOutGestureLines kills
 * every line and detaches the current one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GestureLineController : MonoBehaviour
{
	public class GestureLinePoint
	{
		public Vector3 pos;
		public float uvX;
		public Color col;
		public Material mat;
		public GestureLineVert vert1, vert2;
		public Vector3 normal;

		/// <summary>
		/// Emits both edge vertices, so consecutive points form a quad in a triangle strip; a
		/// negative override means use uvX, so 0 is a valid override.
		/// </summary>
		public void Draw(float overrideUVX = -1)
		{
			if(overrideUVX < 0)
			{
				overrideUVX = uvX;
			}
			
			GL.Color(col);
			GL.TexCoord2(overrideUVX, vert1.uv.y);
			GL.Vertex(vert1.pos);
			GL.TexCoord2(overrideUVX, vert2.uv.y);
			GL.Vertex(vert2.pos);
		}
	}
	
	/// <summary>
	/// Points stay in this order: a cap point behind the start, the start point, the inner points
	/// in drawing order, then an end-material point that stays last because new points are inserted
	/// before it.
	/// </summary>
	public class GestureLine
	{
		private Material startingMaterial, endingMaterial;
		private bool alive;
		private Vector3 startPosition;
		private float thickness;
		private bool fadedOut;
		private float oneOverLife;
		private float angleThreshold;
		private float distanceThreshold;
		private float lastUVX;
		/// <summary>
		/// The point before the front point; SubmitNode measures its angle and distance tests from
		/// here.
		/// </summary>
		private LinkedListNode<GestureLinePoint> lastFixedNode;
		private LinkedListNode<GestureLinePoint> frontNode;

		private LinkedList<GestureLinePoint> nodes = new LinkedList<GestureLinePoint>();

		public void StartNewLine(float _thickness, Vector3 startPos, Material startMat, Material endMat, float life, float _angleThreshold, float _distanceThreshold)
		{
			alive = true;
			fadedOut = false;
			float pixelScale = 1f;
			
			const float widthAdjust = 0.5f;

			if(SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists)
			{
				pixelScale = SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.ScreenSizeScale;
			}
			
			float dpiAdjusted = Mathf.Max(PlatformQualitySettings.ScreenDPI, 96f) * pixelScale;
			float screenHeight = Screen.height / dpiAdjusted;
			//	make the thickness smaller on small (phone) screens
			if ((screenHeight) < 3f)        // 3" is the minimum physical height for a tablet
			{
				_thickness *= widthAdjust;
			}
			
			// Converts to pixels: with DPI 326, scale 1 and a 1136-pixel-high screen, the height
			// is about 3.5 inches so no halving occurs, and a thickness of 0.1 becomes 32.6
			// pixels.
			thickness = _thickness * dpiAdjusted;
			
			nodes.Clear();
			
			startingMaterial = startMat;
			endingMaterial = endMat;

			distanceThreshold = _distanceThreshold;
			angleThreshold = _angleThreshold;
			
			// Alpha lost per second while the line is alive; with life 5, a point at alpha 1
			// reaches 0 after 5 seconds.
			oneOverLife = 1f / life;
			
			startPosition = startPos;
			
			lastUVX = 1f;
		}
		
		private LinkedListNode<GestureLinePoint> InsertNode(Vector3 _pos, Color _col, Material _mat, LinkedListNode<GestureLinePoint> _lineBefore = null)
		{
			LinkedListNode<GestureLinePoint> node = null;
			
			// The first insertion builds the cap point one thickness behind the start, on the side
			// away from _pos, then the start point and the end-material point that SubmitNode
			// repositions.
			if(nodes.First == null)
			{
				Vector3 diff = _pos - startPosition;
				Vector3 firstPtPos = startPosition - (diff.normalized * thickness);
				
				GestureLinePoint firstPt = new GestureLinePoint() {
					col = _col,
					mat = startingMaterial,
					pos = firstPtPos,
					vert1 = new GestureLineVert(){node = null},
					vert2 = new GestureLineVert(){node = null}
				};
				
				firstPt.vert1.node = firstPt;
				firstPt.vert1.uv = new Vector2(firstPt.uvX, 0f);
				firstPt.vert2.node = firstPt;
				firstPt.vert1.uv = new Vector2(firstPt.uvX, 1);
				
				nodes.AddLast(firstPt);

				GestureLinePoint startPt = new GestureLinePoint() {
					col = _col,
					mat = startingMaterial,
					uvX = 1f,
					pos = startPosition,
					vert1 = new GestureLineVert(){node = null},
					vert2 = new GestureLineVert(){node = null}
				};
				
				startPt.vert1.node = startPt;
				startPt.vert1.uv = new Vector2(startPt.uvX, 0f);
				startPt.vert2.node = startPt;
				startPt.vert1.uv = new Vector2(startPt.uvX, 1);

				nodes.AddLast(startPt);

				GestureLinePoint firstWingPt = new GestureLinePoint() {
					col = _col,
					mat = endingMaterial,
					uvX = 1f,
					pos = firstPtPos,
					vert1 = new GestureLineVert(){node = null},
					vert2 = new GestureLineVert(){node = null}
				};
				
				firstWingPt.vert1.node = firstWingPt;
				firstWingPt.vert1.uv = new Vector2(firstWingPt.uvX, 0f);
				firstWingPt.vert2.node = firstWingPt;
				firstWingPt.vert1.uv = new Vector2(firstWingPt.uvX, 1);

				nodes.AddLast(firstWingPt);

				lastUVX = 1f;
			}
			
			// uvX alternates 0, 1, 0 across inserted points, so the texture mirrors on each
			// successive segment.
			GestureLinePoint newPt = new GestureLinePoint() {
				col = _col,
				mat = _mat,
				uvX = 1f - lastUVX,
				pos = _pos,
				vert1 = new GestureLineVert(){node = null},
				vert2 = new GestureLineVert(){node = null}
			};

			newPt.vert1.node = newPt;
			newPt.vert1.uv = new Vector2(newPt.uvX, 0f);
			newPt.vert2.node = newPt;
			newPt.vert1.uv = new Vector2(newPt.uvX, 1);
			
			lastUVX = 1f - lastUVX;
			
			// By default the new point goes just before the end-material point, which keeps that
			// point last.
			if(_lineBefore == null)
			{
				_lineBefore = nodes.Last;
			}
			
			node = nodes.AddBefore(_lineBefore, newPt);
			
			return node;
		}
		
		public LinkedListNode<GestureLinePoint> SubmitNode(Vector3 _pos, Color _col, Material _mat, bool AlwaysAdd = false)
		{
			bool makeNewNode = false;
			
			LinkedListNode<GestureLinePoint> node = null;
			
			if(AlwaysAdd == false)
			{
				if(nodes.First != null && nodes.First != nodes.Last.Previous && lastFixedNode != null)
				{
					Vector3 lastLine = frontNode.Value.pos - lastFixedNode.Value.pos;
					Vector3 lastPos = _pos - lastFixedNode.Value.pos;
					Vector3 newLine = (_pos - lastFixedNode.Value.pos);
					
					float lastAngle = Mathf.Atan2(lastLine.y,lastLine.x);
					float newAngle = Mathf.Atan2(newLine.y,newLine.x);	
					
					float angle = Mathf.DeltaAngle(lastAngle * Mathf.Rad2Deg, newAngle * Mathf.Rad2Deg);

					float distSqrd = lastPos.sqrMagnitude;
					
					// && binds before ||, so a point is added when the direction turns by more
					// than angleThreshold degrees beyond half of distanceThreshold, or at any
					// angle beyond distanceThreshold; with 30, that means past 15 pixels on a turn
					// or past 30 pixels in any direction.
					if(Mathf.Abs(angle) > angleThreshold && distSqrd > distanceThreshold * (0.5f) * (distanceThreshold * 0.5f) || distSqrd > distanceThreshold * distanceThreshold)
					{
						makeNewNode = true;
					}
					else if(lastFixedNode.Value.mat == startingMaterial && newLine.sqrMagnitude > thickness * (0.5f) * (thickness * 0.5f))
					{
						makeNewNode = true;
					}
					else
					{
						makeNewNode = false;
					}
				}
				else
				{
					Vector3 startDiff = _pos - startPosition;
					// With a 32.6-pixel thickness the touch must move more than 16.3 pixels from
					// the start; until then null is returned.
					if(startDiff.sqrMagnitude > thickness * (0.5f) * (thickness * 0.5f))
					{
						makeNewNode = true;
					}
					else
					{
						makeNewNode = false;
					}
				}
			}
			
			if(makeNewNode == true || AlwaysAdd == true)
			{
				node = InsertNode(_pos, _col, _mat);
				frontNode = node;
				lastFixedNode = node.Previous;
			}
			else if(frontNode != null)
			{
				// Within the thresholds the front point follows the touch, so the tip tracks the
				// finger without adding points.
				node = frontNode;
				node.Value.pos = _pos;
			}
			
			if(node != null)
			{
				// Recomputes this point and every earlier one, since moving the front point
				// changes its neighbour's corner.
				UpdateVertices(node);
				
				LinkedListNode<GestureLinePoint> ceNodeLast = node;
				Vector3 linePtDir = ceNodeLast.Value.pos - ceNodeLast.Previous.Value.pos;
				// The end-material point sits half a thickness past the touch along the last
				// segment and copies the front point's colour.
				Vector3 ptPos = _pos + (linePtDir.normalized * thickness * 0.5f);

				GestureLinePoint ptLast = nodes.Last.Value;
				ptLast.pos = ptPos;
				ptLast.col = node.Value.col;
				
				UpdateVertices(nodes.Last, false);
			}
			
			return node;
		}
		
		private void UpdateVertices(LinkedListNode<GestureLinePoint> node, bool Recurse = true)
		{
			if(Recurse && node.Previous != null)
			{
				UpdateVertices(node.Previous);
			}
			
			GestureLinePoint pt = node.Value;
			
			Vector3 normal = Vector3.zero;
			
			if(node.Previous == null && node.Next != null)
			{
				normal = pt.pos - node.Next.Value.pos;
			}
			else if(node.Previous != null && node.Next != null && node.Next != node.List.Last)
			{
				Vector3 fromPrev = node.Previous.Value.pos - pt.pos;
				float dist = fromPrev.magnitude;
				// A neighbour closer than a quarter thickness gives an unstable direction, so the
				// point beyond it is used when one exists.
				if(dist < thickness * 0.25f && node.Previous.Previous != null)
				{
					fromPrev = node.Previous.Previous.Value.pos - pt.pos;
					dist = fromPrev.magnitude;
				}
				
				fromPrev /= dist;
				
				Vector3 fromNext = node.Next.Value.pos - pt.pos;
				dist = fromNext.magnitude;
				if(dist < thickness * 0.25f && node.Next.Next != null)
				{
					fromNext = node.Next.Next.Value.pos - pt.pos;
					dist = fromNext.magnitude;
				}
				
				fromNext /= dist;

				float angleDir = Mathf.Atan2(fromPrev.y, fromPrev.x);
				float angleUp = Mathf.Atan2(fromNext.y, fromNext.x);
				float angle = Mathf.DeltaAngle(angleDir * Mathf.Rad2Deg, angleUp * Mathf.Rad2Deg);
				while (angle < 0) {
					angle += 360;
				}

				// Rotating by angle/2 - 90 here and by a quarter turn below leaves the corner's
				// bisector, so the edges are mitred; a straight run gives an angle of 180 and a
				// perpendicular offset.
				normal = Quaternion.AngleAxis(angle / 2f - 90f, Vector3.forward) * fromPrev;
			}
			else if(node.Previous != null && (node.Next == null || node.Next.Next == null))
			{
				// The point before the end-material point, and the end point itself, use only the
				// direction back to the previous point.
				normal = node.Previous.Value.pos - pt.pos;
			}
			else
			{
				Debug.LogError("Something's wrong here. Our gesture line controller couldn't calculate vertices for a node.");
				return;
			}
			
			if(normal != Vector3.zero)
			{
				normal.Normalize();
				normal = new Vector3(-normal.y, normal.x, 0f);
			}
			else if(node.Previous != null)
			{
				// Coincident points give a zero direction, so a neighbour's normal is reused.
				normal = node.Previous.Value.normal;
			}
			else
			{
				normal = node.Next.Value.normal;
			}
			
			pt.normal = normal;

			GestureLineVert v1 = pt.vert1;
			// Edges sit one thickness on each side, so the strip is twice the thickness wide.
			v1.pos = pt.pos + normal * thickness;
			GestureLineVert v2 = pt.vert2;
			v2.pos = pt.pos - normal * thickness;
			
			// GestureLineVert is a struct, so the edited copies must be stored back.
			pt.vert1 = v1;
			pt.vert2 = v2;
		}
		
		public bool Update()
		{
			if(alive == true)
			{
				for(LinkedListNode<GestureLinePoint> node = nodes.First; node != null; node = node.Next)
				{
					var nodeVal = node.Value;
					Color col = nodeVal.col;
					// Each point fades from its own alpha, so earlier points are more transparent
					// and the tail fades first.
					col.a = Mathf.Clamp01(nodeVal.col.a - oneOverLife * Time.deltaTime);
					nodeVal.col = col;
				}
			}
			else
			{
				fadedOut = true;
				for(LinkedListNode<GestureLinePoint> node = nodes.First; node != null; node = node.Next)
				{
					var nodeVal = node.Value;
					Color col = nodeVal.col;
					// After Kill the fade runs twice as fast, and the line reports fadedOut only
					// once every point reaches 0.
					col.a = Mathf.Clamp01(nodeVal.col.a - oneOverLife * Time.deltaTime * 2f);
					nodeVal.col = col;
					
					if(col.a > 0f)
					{
						fadedOut = false;
					}
				}
			}
			
			return fadedOut;
		}
		
		public void Kill(Material endMaterial, Color targetColor)
		{
			alive = false;
		}

		public void Draw()
		{		
			GL.PushMatrix();
			GL.LoadPixelMatrix();
			
			Material curMaterial = null;
			for(LinkedListNode<GestureLinePoint> node = nodes.First; node != null; node = node.Next)
			{
				// A material change starts a new strip and repeats the previous point with the
				// opposite u, so the two strips join without a gap.
				if(curMaterial != node.Value.mat)
				{
					bool endPrev = (curMaterial != null);
					if(endPrev == true)
					{
						GL.End();
					}
					
					curMaterial = node.Value.mat;
					curMaterial.SetPass(0);
					GL.Begin(GL.TRIANGLE_STRIP);

					if(endPrev == true && node.Previous != null)
					{
						node.Previous.Value.Draw(1f - node.Value.uvX);
					}
				}
				
				node.Value.Draw();
			}
			
			GL.End();
			GL.PopMatrix();
			GL.Color(Color.white);
		}
	}

	public struct GestureLineVert
	{
		public Vector3 pos;
		public Vector2 uv;
		public GestureLinePoint node;
	}
	
	public Material startMaterial, innerMaterial, endMaterial;
	
	private GestureLine CurrentLine = null;
	
	public float defaultLineThickness = 0.1f;
	
	public Color lineColor = new Color(0f, 128f, 255f, 255f);
	public Color fadeColor = new Color(255f, 255f, 255f, 0f);
	
	public float vertexLife = 5.0f;
	
	public float angleThreshold = 1f;
	public float distanceThreshold = 30f;
	
	private List<GestureLine> LineRenderers = new List<GestureLine>();

	private void Awake () {

	}
	
	private void Update ()
	{
		bool shouldClearNodes = false;

		GestureLine lineRend = null;
		int count = LineRenderers.Count;

		if(count > 0)
		{
			for(int i = 0; i < count; i++)
			{
				lineRend = LineRenderers[i];
				// Removing at i+1 after decrementing drops the current line, while the line
				// shifted into its slot is still visited.
				shouldClearNodes = lineRend.Update();
				
				if(shouldClearNodes == true)
				{
					i--;
					count--;
					
					LineRenderers.RemoveAt(i + 1);
				}
			}
		}
	}

	/// <summary>
	/// Drawing after the camera renders puts the trails over the scene.
	/// </summary>
	private void OnPostRender()
	{
		int count = LineRenderers.Count;
		
		if(count > 0)
		{
			for(int i = 0; i < count; i++)
			{
				LineRenderers[i].Draw();
			}
		}
	}
	
	public void StartGestureLine(float thickness, bool firstLine, Vector3 startPosition)
	{
		if(thickness <= 0)
		{
			thickness = defaultLineThickness;
		}
		
		if(firstLine == true)
		{
			LineRenderers.Clear();
		}

		CurrentLine = new GestureLine();
		CurrentLine.StartNewLine(thickness, startPosition, startMaterial, endMaterial, vertexLife, angleThreshold, distanceThreshold);
		
		LineRenderers.Add(CurrentLine);
	}
	
	public void UpdatePosition(Vector3 touchScreenPos, Camera targetCamera)
	{        
        if(CurrentLine == null)
        {
        	return;
		}
		
		// Touch coordinates go in unchanged, which matches the pixel matrix that Draw uses.
		Vector3 screenPt = touchScreenPos;
		CurrentLine.SubmitNode(screenPt, lineColor, innerMaterial, false);
	}

	public void FadeOutGestureLines()
	{
		for(int i = 0; i < LineRenderers.Count; i++)
		{
			LineRenderers[i].Kill(endMaterial, fadeColor);
		}
		
		// Later UpdatePosition calls return early until StartGestureLine sets a new line.
		CurrentLine = null;
	}
	
}
