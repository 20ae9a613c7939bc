using UnityEngine;
using System;
using System.Collections.Generic;
/*! \brief 
	Base Syberio code supporting Fog of War as well as zoom, pan and markers.
Depends on the following Syberio Files:
[SyberioUnityExtensions.cs](#SyberioUnityExtensions_cs)
[SyberioUtils.cs](#SyberioUtils_cs)
[AutoSprite.cs] (#AutoSprite_2) (not really needed, but the Sprites wont autosize)
[SpriteRoot.cs](#SpriteRoot_2) same, mostly for autosizing to the exact size of the background.
*/
[AddComponentMenu("Syberio/GUI/2D Map")]
public class Syberio2DMap : MonoBehaviour
{
	#region Serialization structure	
	[Serializable]
	/*!\brief
		Serializable class that has all the variables you need to persist for a map. 
		If you derive the code I suggest you use it as the base for your Serializable class.  
	*/
	public class SerializableData
	{
		public float[] fowData; /*! Array that holds the data for each fog of war tile on the map. */
	}
	#endregion

	#region Variables
	#region Marker variables
	[Serializable]
	/*!\brief
		Nested class that allows you to track a Marker by Layer and let you know if it 
		should track position and rotation
	*/
	public class Marker
	{
		public UIButton Control; /*! The button class that will hold the Widget. */
		public Transform ObjectToTrack; /*! The object that we are tracking. */
		public bool Rotate; /*! Bool flag if we want to rotate the marker. */
		public bool Move; /*! Bool flag if we want to move the marker to track the object. */
		public int Layer; /*! The int that specifies the layer of this marker. */
	}

	/*! Get or sets the visible marker layer. */
	private int visibleMarkerLayers = 0;
	public bool MarkersAutoUpdate = false; /* Bool flag that determines if the map marker will automatically recalculate. */
	public float MarkersLocalZ = -0.01f; /*! The local z position of the map markers. */
	/*! The abstracted background sprite node. We abstract the sprite so we can easily change it later. */
	protected SpriteRoot backgroundSprite = null;
	public Transform FowEye; /*! The Transform object that represents the eye that will reveal our fog of war. */
	public bool fowAutoUpdate = false; /*! Flag that determines if we want to auto update the fog of war based on eye position. */
	[SerializeField]private Material fowMaterial = null; /*! The material that we are using to hold our shader for the fog of war. */
	private bool dragging = false; /*! Flag to see of we are actively moving the map via zoom/pan */
	[SerializeField]
	private float FlickTime = 5f; /*! Float that determines how long it takes for the map to stop moving in seconds. */
	public float MaxZoomScale = 2.5f; /*! Float that determines maximum scaling possible via zoom. */
	public float MinZoomScale = 1.0f; /*! Float that determines minimum scaling possible via zoom. */
	public float PanSensitivity = 0.0025f; /*! Float that determines how sensitive the zoom/pan functionality is. */
	public Vector3 DefaultPosition = Vector3.zero;/*! Vector that determines what our default position is. */
	GameObject markersParent = null; //assigned by property
	GameObject fowObject = null; /*! \brief reference to the fog of war object. */

	MeshFilter fowMeshFilter = null; /*! \brief Mesh that holds the fog of war "mask" of the map. */
	Vector3 fowLastUpdatePos; /*! \brief The last position we were at when UpdateFogOfWar() was called. */
	float fowTileWidth; /*! \brief Tilewidth of the mask. */
	float fowTileHeight; /*! \brief Tileheight of the mask. */
	bool loadedDataUnapplied = false; /*! \brief If true, the loaded fog of war data is applied on the next UpdateFogOfWar(). */
	[SerializeField] bool forceFowUpdate = false; /*! \brief Bool flag if we want to force the Fog of War to update. */
	#endregion
	#endregion

	[SerializeField]
	private List<Marker> markers = new List<Marker>(); /*! List object that holds our map markers. */

	private SerializableData serializableData = new SerializableData(); /*! The data that is persisted for this map. */

	[SerializeField]
	private float scale = 0.015f; /*! \brief How much is currently being scaled on the map. */
	[SerializeField]
	private Vector2 origin = new Vector2(); /*! \brief Where the object 's origin is within the map image
												     If the map image is not centered, this lets you offset it. */

	public float Rotation
	{
		get { return rotation; }
		set
		{
			if (rotation != value)
			{
				rotation = value;
			}
		}
	}
	[SerializeField]
	private float rotation = 0f; /*! \brief How much we are currently rotating the map. */

	public SpriteRoot BackgroundSprite
	{
		get
		{
			if (null == backgroundSprite)
			{
				backgroundSprite =
				GetComponentInChildren<SpriteRoot>();
			}
			return backgroundSprite;
		}
	}

	protected GameObject MarkersParent
	{
		get
		{
			//instantiate if null
			if (null == markersParent)
			{
				markersParent = new GameObject("Markers");
				markersParent.transform.parent = backgroundSprite ?
					backgroundSprite.transform : transform;
				markersParent.transform.localPosition =
					new Vector3(0, 0, MarkersLocalZ);
				markersParent.transform.localScale = Vector3.one;
				markersParent.layer = markersParent.transform.parent.gameObject.layer;
			}
			return markersParent;
		}
	}

	public float Scale
	{
		get
		{
			return scale;
		}

		set
		{
			if (scale != value)
			{
				scale = value;
			}
		}
	}

	public Vector2 Origin
	{
		get
		{
			return origin;
		}
		set
		{
			if (origin != value)
			{
				origin = value;
			}
		}
	}


	protected Matrix4x4 WorldToMapMatrix
	{
		get
		{
			// Steps apply right to left: subtract Origin, rotate by the map rotation about world
			// Y, then tip the XZ ground plane onto map XY. The zero Y scale drops world height.
			// With Scale 0.015, world (100, 7, 0) and no origin or rotation maps to x 1.5 and y 0.
			transformation =
				Matrix4x4.TRS(Vector3.zero,
								Quaternion.AngleAxis(90, Vector3.left),
						  new Vector3(Scale, 0, Scale))
			   * Matrix4x4.TRS(Vector3.zero,
							   Quaternion.AngleAxis(rotation, Vector3.up),
							   Vector3.one)
			   * Matrix4x4.TRS(-(SyberioUnityExtensions.To3D(Origin)),
							   Quaternion.identity,
							   Vector3.one);
			return transformation;
		}
	}

	protected Matrix4x4 MapToWorldMatrix
	{
		get
		{
			// Same steps as WorldToMapMatrix, but world height is kept so the matrix can be inverted.
			return (Matrix4x4.TRS(Vector3.zero,
								Quaternion.AngleAxis(90, Vector3.left),
						  new Vector3(Scale, 1, Scale))
			   * Matrix4x4.TRS(Vector3.zero,
							   Quaternion.AngleAxis(rotation, Vector3.up),
							   Vector3.one)
			   * Matrix4x4.TRS(-(SyberioUnityExtensions.To3D(Origin)),
							   Quaternion.identity,
							   Vector3.one)).inverse;
		}
	}

	[SerializeField]
	/*! \brief We have to serialize the transformation so that we can paint
	           any object after the inverse matrix has been computed. */
	private Matrix4x4 transformation;

	[SerializeField]
	private int fowWidthSegments = 25; /*! How many tiles to split the width of the background sprite 
										   for its fog of war representation. */
	[SerializeField]
	protected int fowHeightSegments = 25; /*! How many tiles to split the height of the background sprite 
											  for its fog of war representation. */
	[SerializeField]
	public float FowLocalZ = -0.03f; /*! The local z position of the fog of war. */

	public float FowMinMoveBeforeUpdate = 5f; /*! The minimum amount of movement before the fog of war will update. Optimization. */

	public float FowMapTileRevealedThreshold = 0.25f; /*! The minimum amount of revealing before a map tile is switched from undermask to overmask. Optimization. */
	
	public float FowViewRadius = 10f; /*! The radius of the eye for the fog of war. */

	public bool DoFogOfWar = true; /*! Bool flag if we are using fog of war or not. */
	
	public Vector2 ScrollLimits = new Vector2(-1, -1);
	/* ScrollLimits let you prevent people from scrolling beyond a point.
	 * A negative value means the limit is calculated from the current zoom and the background size.
	 * */

	public virtual void Start ()
	{
		BuildFogOfWar ();
	}

	private void BuildFogOfWar ()
	{
		// The BackgroundSprite getter also fills the backgroundSprite field, which the lines below
		// read directly.
		if (DoFogOfWar && null != fowMaterial && null != BackgroundSprite)
		{
			fowObject = new GameObject ("FogOfWar");
			fowObject.transform.parent = 
				backgroundSprite ? backgroundSprite.transform : transform;
			fowObject.transform.localPosition =
				new Vector3 (0, 0, FowLocalZ);
			fowObject.transform.localScale = Vector3.one;
			fowObject.layer = fowObject.transform.parent.gameObject.layer;

			fowMeshFilter = fowObject.AddComponent<MeshFilter> ();
			MeshRenderer renderer = fowObject.AddComponent<MeshRenderer>();
			renderer.material = fowMaterial;
			fowOffset = new Vector3 (-backgroundSprite.width * 0.5f,
				 -backgroundSprite.height * 0.5f, 0);
			SyberioUtils.BuildQuadMesh (fowMeshFilter, fowWidthSegments, fowHeightSegments,
				backgroundSprite.width, backgroundSprite.height, fowOffset);
			// fowOffset is reused here with the opposite sign. The mesh was built centred on the
			// sprite, but the fog tile lookup needs coordinates from 0 to width. With a width of
			// 500, map x -250 becomes 0.
			fowOffset = new Vector3 (backgroundSprite.width * 0.5f,
				 backgroundSprite.height * 0.5f, 0);
			fowTileWidth = backgroundSprite.width / fowWidthSegments;
			fowTileHeight = backgroundSprite.height / fowHeightSegments;
			// A fresh mesh needs a reveal on the first update even if the eye has not moved.
			forceFowUpdate = true;
		}
	}

	public virtual void Update ()
	{
		if (MarkersAutoUpdate)
		{
			UpdateMarkers ();
		}
		if (fowAutoUpdate)
		{
			UpdateFogOfWar ();
		}
	}

	public void UpdateMarkers ()
	{
		foreach (Marker marker in markers)
		{
			// Layer and VisibleMarkerLayers are bit masks. A marker updates when it shares any bit
			// with the mask.
			if (0 != (marker.Layer & VisibleMarkerLayers) &&
				null != marker.ObjectToTrack)
			{
				if (marker.Move)
				{
					marker.Control.transform.localPosition = WorldToMapCoord (marker.ObjectToTrack.transform.position);
				}

				if (marker.Rotate)
				{
					Vector3 euler = marker.Control.transform.localEulerAngles;
					// Negated because a turn about world Y appears as the opposite turn about the
					// map's Z. The map rotation is added so markers turn with the map.
					euler.z = -(marker.ObjectToTrack.localEulerAngles.y + Rotation);
					marker.Control.transform.localEulerAngles = euler;
				}
			}
		}
	}

	Vector3 fowOffset = Vector3.zero;
	public void UpdateFogOfWar ()
	{
		if (null != FowEye && null != fowMeshFilter)
		{
			if (loadedDataUnapplied)
			{
				// Only the shorter of the saved data and the current mesh is copied. This
				// tolerates a saved map built with a different segment count. The forced update
				// then re-reveals around the eye.
				Color[] colors = fowMeshFilter.mesh.colors;
				Color color;
				for (int i = Math.Min (
					serializableData.fowData.Length, colors.Length) - 1;
					 i >= 0; --i)
				{
					color = colors[i];
					color.a = serializableData.fowData[i];
					colors[i] = color;
				}
				loadedDataUnapplied = false;
				fowMeshFilter.mesh.colors = colors;
				forceFowUpdate = true;
			}

			if (
				forceFowUpdate ||
				Vector3.SqrMagnitude (FowEye.transform.position - fowLastUpdatePos) > FowMinMoveBeforeUpdate)
			{
				forceFowUpdate = false;
				fowLastUpdatePos = FowEye.transform.position;

				// The radius is converted to map units so it matches the tile sizes. 10 * 0.015 =
				// 0.15, which is rounded up to whole tiles on each side.
				float fowRadius = FowViewRadius * Scale;
				int fowColTiles = Mathf.CeilToInt (fowRadius / fowTileWidth);
				int fowRowTiles = Mathf.CeilToInt (fowRadius / fowTileHeight);
				// Each direction has one more vertex than segments. vertexNumRows is the vertex
				// count along the width and is the stride of the flat colour index.
				int vertexNumRows = fowWidthSegments + 1;
				int vertexNumColumns = fowHeightSegments + 1;
				Vector3 worldPos = WorldToMapCoord (FowEye.transform.position) + fowOffset;
				int col = (int)(worldPos.x / fowTileWidth);
				int row = (int)(worldPos.y / fowTileHeight);

				// The window is clamped to the vertex grid so flatCol stays inside the colours
				// array even when the eye is near or beyond the map edge.
				int iStart = Math.Max (0, col - fowColTiles);
				int iEnd = Math.Min (vertexNumRows - 1, col + fowColTiles);
				int jStart = Math.Max (0, row - fowRowTiles);
				int jEnd = Math.Min (vertexNumColumns - 1, row + fowRowTiles);

				Color[] colors = fowMeshFilter.mesh.colors;

				int flatRow = vertexNumRows * jStart;
				Vector3 start = worldPos;
				start.y = fowTileHeight * jStart;
				for (int j = jStart; j <= jEnd; ++j)
				{
					start.x = fowTileWidth * iStart;
					for (int i = iStart; i <= iEnd; ++i)
					{
						int flatCol = flatRow + i;
						Color color = colors[flatCol];
						float radius = (start - worldPos).magnitude;
						// The alpha is 0 at the eye and 1 at the view radius. Squaring it widens
						// the clear centre, so half the radius gives 0.25.
						float alpha = Mathf.InverseLerp (0, fowRadius, radius);
						alpha *= alpha;
						// Alpha only ever goes down, so an explored area stays revealed when the
						// eye leaves.
						if (alpha < color.a)
						{
							color.a = alpha;
							colors[flatCol] = color;
						}
						start.x += fowTileWidth;
					}
					start.y += fowTileHeight;
					flatRow += vertexNumRows;
				}
				fowMeshFilter.mesh.colors = colors;
			}
		}
	}

	public void SetTopLayer (bool fogOfWar)
	{
		if (fogOfWar)
		{
			fowObject.transform.localPosition =
				new Vector3 (0, 0, FowLocalZ);
			MarkersParent.transform.localPosition =
				new Vector3 (0, 0, MarkersLocalZ);
		}
		else
		{
			fowObject.transform.localPosition =
				new Vector3 (0, 0, MarkersLocalZ);
			MarkersParent.transform.localPosition =
				new Vector3 (0, 0, FowLocalZ);
		}
	}


	public Syberio2DMap.Marker AddMarkerAtWorldPos (GameObject markerPrefab, Vector3 pos, int layer)
	{
		// Static markers are given no tracked object, so UpdateMarkers never moves them.
		Syberio2DMap.Marker marker = AddMarkerForObject (markerPrefab, null, layer, false, false);
		marker.Control.transform.localPosition = WorldToMapCoord (pos);
		return marker;
	}

	public Syberio2DMap.Marker AddMarkerForObject (GameObject markerPrefab, Transform objectToTrack, int layer, bool rotate = true, bool move = true)
	{
		GameObject newMarkerGob = (GameObject)Instantiate (markerPrefab);
		UIButton markerUIButton = newMarkerGob.GetComponentInChildren<UIButton> ();
		if (null == markerUIButton)
		{
			Debug.Log ("No UIButton exists on prefab specified for map marker", markerPrefab);
			return null;
		}

		// A marker starts hidden unless its layer shares a bit with the visible mask.
		markerUIButton.Hide (0 == (layer & visibleMarkerLayers)); //If it shouldnt be visible by default
		newMarkerGob.SetParentAndResetTransform (MarkersParent);
		Marker marker = new Marker ();
		marker.Control = markerUIButton;
		marker.ObjectToTrack = objectToTrack;
		marker.Layer = layer;
		marker.Rotate = rotate;
		marker.Move = move;
		markers.Add (marker);
		return marker;
	}

	public void RemoveMarker (Marker marker)
	{
		if (marker != null)
		{
			markers.Remove (marker);
			if (null != marker.Control)
			{
				// Destroy takes effect at the end of the frame. Detaching first takes the marker
				// out of the hierarchy now.
				marker.Control.transform.parent = null;
				Destroy (marker.Control.gameObject);
			}
		}
	}

	public int VisibleMarkerLayers 
	{ 
		get { return visibleMarkerLayers; } 
		set 
		{
			visibleMarkerLayers = value;
			foreach (Syberio2DMap.Marker marker in markers)
			{
				if (null != marker.Control)
				{
					marker.Control.Hide (0 == (visibleMarkerLayers & marker.Layer));
				}
			}
		} 
	}

	public virtual void SerializeToStream (System.IO.Stream stream)
	{
		if (null == fowMeshFilter)
		{
			// With no fog mesh, an empty array is saved. Loading it later copies nothing.
			serializableData.fowData = new float[0];
		} else
		{
			Color[] colors = fowMeshFilter.mesh.colors;
			if (serializableData.fowData == null ||
			   serializableData.fowData.Length != colors.Length)
			{
				// The array is reallocated only when its size no longer matches the vertex count,
				// so repeated saves reuse it.
				serializableData.fowData = new float[colors.Length];
			}
			for (
				int i = serializableData.fowData.Length - 1; i >= 0; --i)
			{
				serializableData.fowData[i] = colors[i].a;
			}
		}

		SyberioUtils.SerializeObjectToStream<SerializableData> (serializableData, stream, SyberioUtils.IOSettings.Json, null);
	}

	public virtual void DeserializeFromStream (System.IO.Stream stream)
	{
		serializableData = SyberioUtils.
			DeserializeObjectFromStream<SerializableData> (stream, SyberioUtils.IOSettings.Json, null,
				System.Security.Cryptography.PaddingMode.PKCS7);
		// The data is only stored here. It reaches the mesh on the next UpdateFogOfWar call that
		// has an eye and a mesh.
		loadedDataUnapplied = true;
	}

	public Vector3 MapToWorldCoord (Vector3 mapCoord)
	{
		Vector3 worldCoord = new Vector3 ();
		MapToWorldCoord (mapCoord, ref worldCoord);
		return worldCoord;
	}

	public void MapToWorldCoord (Vector3 mapCoord, ref Vector3 worldCoord)
	{
		worldCoord = MapToWorldMatrix.MultiplyPoint (mapCoord);
	}

	public Vector3 WorldToMapCoord (Vector3 worldCoord)
	{
		Vector3 mapCoord = new Vector3 ();
		WorldToMapCoord (worldCoord, ref mapCoord);
		return mapCoord;
	}

	public void WorldToMapCoord (Vector3 worldCoord, ref Vector3 mapCoord)
	{
		mapCoord = WorldToMapMatrix.MultiplyPoint (worldCoord);
		// A fixed z keeps every marker placed through this call at the same depth.
		mapCoord.z = -0.01f; //markers need to be in front at all times
	}

	public void ScrollToWorldPos (Vector3 worldPos)
	{
		Vector3 mapCoord = WorldToMapCoord (worldPos);
		// Negating the map position moves the map so that the world point sits at the centre. The
		// current zoom is included.
		ScrollTo (new Vector2 (
			-mapCoord.x * transform.localScale.x,
			-mapCoord.y * transform.localScale.y));
	}

	public void ScrollTo (Vector2 scrollAmount)
	{
		float x = scrollAmount.x;
		float limit;
		if (ScrollLimits.x >= 0)
		{
			limit = ScrollLimits.x;
		} else
		{
			// A negative limit allows scrolling only as far as the zoomed sprite overhangs. At
			// scale 2 and width 500 the limit is 250, and at scale 1 it is 0.
			limit = (transform.localScale.x - 1) * BackgroundSprite.width * 0.5f;
		}
		x = Mathf.Clamp (x, -limit, limit);
		float y = scrollAmount.y;

		if (ScrollLimits.y >= 0)
		{
			limit = ScrollLimits.y;
		} else
		{
			limit = (transform.localScale.y - 1) * BackgroundSprite.height * 0.5f;
		}
		y = Mathf.Clamp (y, -limit, limit);

		transform.localPosition = new Vector3 (
			x,
			y,
			transform.localPosition.z);
	}

	private float basePinchDistance = -1.0f;
	private float startPinchScale = -1.0f;

	private Vector3 currentMousePos = Vector3.zero;
	private Vector3 prevMousePos = Vector3.zero;
	private Vector3 flickVelocity = Vector3.zero;
	private Vector3 flickAcceleration = Vector3.zero;
	public void UpdateZoomAndPan (bool active, bool forceUpdatePosition = false, bool forceUpdateScale = false)
	{
		if (null == BackgroundSprite)
		{
			return;
		}
		if (active)
		{
			bool doUpdatePosition = forceUpdatePosition;
			bool doUpdateScale = forceUpdateScale;

			float basePinchScale = 0.0f; //How much to scale, zooming in/out
			float minScale = MinZoomScale;
			float baseMinScale = MinZoomScale;
			if (Input.touchCount == 2)
			{
				Touch touchA = Input.GetTouch (0);
				Touch touchB = Input.GetTouch (1);
				float currentPinchDistance =
					(touchA.position - touchB.position).magnitude;
				// A negative basePinchDistance means no pinch is in progress. The first two-finger
				// frame records the distance and scale, and it is reset when neither pinch nor
				// wheel is active.
				if (basePinchDistance < -0.0001f)
				{
					basePinchDistance = currentPinchDistance;
					startPinchScale = transform.localScale.x;
				}
				// New scale = start + 1 - base/current. Starting at 1 and spreading the fingers
				// from 100 to 200 pixels gives 1.5, and pinching to 50 gives 0, which the clamp
				// raises to MinZoomScale.
				basePinchScale = basePinchDistance / currentPinchDistance;
				basePinchScale = 1 - basePinchScale;
				basePinchScale += startPinchScale;
				minScale = baseMinScale = basePinchScale;
				doUpdatePosition = true;
				doUpdateScale = true;
			}else if (Input.GetAxis ("Mouse ScrollWheel") != 0)
			{
				// Each unit of wheel input changes the zoom by 0.1 on both axes.
				basePinchScale = 0.1f * Input.GetAxis ("Mouse ScrollWheel");

				minScale = transform.localScale.x + basePinchScale;
				baseMinScale = transform.localScale.y + basePinchScale;
				doUpdatePosition = true;
				doUpdateScale = true;
			} else
			{
				basePinchDistance = -1.0f;
			}
			if (doUpdateScale)
			{
				minScale = Mathf.Clamp (minScale, MinZoomScale, MaxZoomScale);
				baseMinScale = Mathf.Clamp (baseMinScale, MinZoomScale, MaxZoomScale);
				transform.localScale = new Vector3 (minScale, baseMinScale, 1);
			}

			if (Input.GetMouseButton(0))
			{
				if (!dragging)
				{
					prevMousePos = Input.mousePosition;
					currentMousePos = prevMousePos;
					dragging = true;
					flickAcceleration = Vector3.zero;
				} else
				{
					currentMousePos = Input.mousePosition;
					// The velocity is in screen pixels per second. It is also copied into
					// flickAcceleration, which serves as SmoothDamp's running velocity after
					// release.
					flickVelocity = (currentMousePos - prevMousePos) / Time.deltaTime;
					doUpdatePosition = true;
					flickAcceleration = flickVelocity;
				}
			} else
			{
				if (Input.touchCount == 1)
				{
					if (!dragging)
					{
						prevMousePos = Input.touches[0].position;
						currentMousePos = prevMousePos;
						dragging = true;
						flickAcceleration = Vector3.zero;
					} else
					{
						currentMousePos = Input.touches[0].position;
						flickVelocity = (currentMousePos - prevMousePos) / Time.deltaTime;
						doUpdatePosition = true;
						flickAcceleration = flickVelocity;
					}
				} else
				{
					dragging = false;
					if (FlickTime > 0)
					{
						// After release the flick speed eases toward zero over roughly FlickTime
						// seconds. Zero or a negative FlickTime stops the map at once.
						flickVelocity = Vector3.SmoothDamp (
						flickVelocity, Vector3.zero, ref flickAcceleration, FlickTime);
					} else
					{
						flickVelocity = Vector3.zero;
					}
					// Below this squared speed the flick is over, and the positions are cleared so
					// the next delta starts from zero.
					if (flickVelocity.sqrMagnitude > 0.00001f)
					{
						currentMousePos += flickVelocity * Time.deltaTime;
						doUpdatePosition = true;
					} else
					{
						prevMousePos = Vector3.zero;
						currentMousePos = Vector3.zero;
						flickAcceleration = Vector3.zero;
					}
				}
			}

			if (doUpdatePosition)
			{
				Vector3 deltaPos = currentMousePos - prevMousePos;
				prevMousePos = currentMousePos;
				//How sensitive our map is to touch interactions.
				deltaPos *= PanSensitivity;

				Vector3 localPos = transform.localPosition;
				ScrollTo (new Vector2 (
					localPos.x + deltaPos.x,
					transform.localPosition.y + deltaPos.y));
			}
		} else
		{
			// When inactive, zoom and position snap back to their defaults every call.
			transform.localScale = new Vector3 (MinZoomScale, MinZoomScale, 1);
			transform.localPosition = DefaultPosition;
		}

		backgroundSprite.UpdateCamera ();
	}
}
