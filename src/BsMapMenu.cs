using UnityEngine;

public class BsMapMenu : BsEZGUI 
{
	[SerializeField]
	private GameObject playerMapIconPrefab;
	

	//
	// Properties
	//
	public static BsMapMenu Instance
	{
		get { return SyberioExplicitSingletonComponent<BsMapMenu>.Instance; }
		set { SyberioExplicitSingletonComponent<BsMapMenu>.Instance = value; }
	}

	public static bool InstanceExists
	{
		get { return SyberioExplicitSingletonComponent<BsMapMenu>.InstanceExists; }
	}

	[System.Flags]
	public enum MarkerLayers
	{
		Player = 1 << 0,
		Items = 1 << 1,

		/// <summary>
		/// All bits set, so every present and future layer is included.
		/// </summary>
		Everything = ~0
	}

	public Syberio2DMap Map;
	public Texture2D MapTexture;
	bool MapDirty;

	private	Syberio2DMap.Marker PlayerMarker;
	private BsItemMapMarker[] staticItemMarkers;

	public UIButton LeftFrame;
	public UIButton RightFrame;
	public UIButton TopFrame;
	public UIButton BottomFrame;

	//
	// Methods
	//
	
	public void Awake()
	{
		Instance = this;
	}

	public override void Start()
	{
		// These flags are set before base.Start so that the base setup sees them.
		ShouldPause = true;
		shouldLogAnalytics = true;
		base.Start ();
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}

	
	public void UpdateFogOfWar() 
	{
		if(Map != null)
		{
			Map.UpdateFogOfWar();
		}
	}
	
	public void UpdateZoomAndPan(bool active) 
	{
		if(Map != null)
		{
			Map.UpdateZoomAndPan(active, false, false);
		}
	}

	public void SetupMaps(Texture2D MapTexture, Vector2 Origin, float Scale, float Rotation)
	{
		BsGUIManager.Log("BsMapMenu: Setup Maps(" + MapTexture + ", " + Origin + ", " + Scale + ", " + Rotation);
		this.MapTexture = MapTexture;
		this.Map.Origin	= Origin;
		this.Map.Scale	= Scale;
		this.Map.Rotation = Rotation;

		// The texture and scroll limits are applied lazily on the next OnShow.
		MapDirty = true;
	}

	void Update ()
	{
		Map.UpdateZoomAndPan(true, false, false);
	}

	void UpdateMap()
	{
		BsGUIManager.Log("BsMapMenu: UpdateMap()");

		// Set the map texture.
		Map.BackgroundSprite.renderer.material.mainTexture = MapTexture;

		Map.UpdateZoomAndPan(true, true, true);

		// Set the scrolling limits.
		EZScreenPlacement cachedPlacement = this.GetComponent<EZScreenPlacement>();
		// The screen placement is reset before measuring, so the scroll limits are computed from a
		// fixed position.
		cachedPlacement.screenPos.x = 0f;
		cachedPlacement.screenPos.y = 0f;
		cachedPlacement.PositionOnScreen();

		Vector2 ImageBounds = Map.BackgroundSprite.PixelSize;
		ImageBounds.x *= Map.BackgroundSprite.transform.lossyScale.x;
		ImageBounds.y *= Map.BackgroundSprite.transform.lossyScale.y;

		// The usable screen area is the full screen minus whichever frame buttons are assigned.
		Vector2 ScreenBounds = new Vector2((float)Screen.width, (float)Screen.height);
		if(null != TopFrame) ScreenBounds.y -= TopFrame.PixelSize.y;
		if(null != BottomFrame) ScreenBounds.y -= BottomFrame.PixelSize.y;
		if(null != LeftFrame) ScreenBounds.x -= LeftFrame.PixelSize.x;
		if(null != RightFrame) ScreenBounds.x -= RightFrame.PixelSize.x;

		Vector2 ScrollLimits = new Vector2(0,0);
		// An axis stays at zero, so no scrolling, when the map fits on screen along that axis.
		if(ScreenBounds.x < ImageBounds.x)
		{
			// Half the overflow, as a fraction of the scaled image, converted back into sprite
			// units. Example: image 2000 px, screen 1000 px, lossyScale 1, width 2000 gives (1000
			// * 0.5 / 2000) * 1 * 2000 = 500.
			ScrollLimits.x = ((ImageBounds.x - ScreenBounds.x) * 0.5f / ImageBounds.x) * Map.BackgroundSprite.transform.lossyScale.x * Map.BackgroundSprite.width;
		}
		if(ScreenBounds.y < ImageBounds.y)
		{
			ScrollLimits.y = ((ImageBounds.y - ScreenBounds.y) * 0.5f / ImageBounds.y) * Map.BackgroundSprite.transform.lossyScale.y * Map.BackgroundSprite.height;
		}
		Map.ScrollLimits = ScrollLimits;
	}

	protected override void OnShow()
	{
		// Set the HUD state.
		SyberioExplicitSingletonComponent<BsHUD>.Instance.SetState(BsHUD.HUDState.PauseWindow);

		base.OnShow();

		// Listen to the pause button click to return to the pause menu when the user clicks it.
		SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick += OnPauseBtnClick;
		
		// This overwrites any previous layer mask, so each show starts with only the player layer
		// visible.
		Map.VisibleMarkerLayers = ((int)MarkerLayers.Player); // Make player markers shown by default.

		// If the player controller is available, use the player controller as eye spot.
		if(PlayerController.InstanceExists && null != this.playerMapIconPrefab)
		{
			PlayerController player = PlayerController.Instance;
			
			// The marker is rebuilt when its control has been destroyed, for example by a scene
			// load.
			if(this.PlayerMarker == null || null == this.PlayerMarker.Control)
			{
				this.PlayerMarker = this.Map.AddMarkerForObject(this.playerMapIconPrefab, player.transform, (int)MarkerLayers.Player, true, true);
			}
			else
			{
				// Player might have been deleted on scene load and re-built.
				this.PlayerMarker.ObjectToTrack = player.transform;
			}
			Map.FowEye = player.transform;
		}

		// Re-load the static item markers. We have to do this every time because some items could have been picked up.
		this.staticItemMarkers = (BsItemMapMarker[])FindObjectsOfType(typeof(BsItemMapMarker));
		foreach(BsItemMapMarker marker in this.staticItemMarkers)
			marker.UpdateMarker(this.Map);

		// The full layout pass runs only after SetupMaps has changed the texture or transform, not
		// on every show.
		if(this.MapDirty)
		{
			this.UpdateMap();

			this.MapDirty = false;
		}

		if(SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && null != this.PlayerMarker)
		{
			BsSceneController sc = SyberioExplicitSingletonComponent<BsSceneController>.Instance;
			// PlayerMarker is only created above when a player and an icon prefab exist; without
			// one this block is skipped.
			if(sc.isInterior && null != sc.sceneMapSettings)
			{
				// Inside an interior the marker is pinned to the scene's configured map coordinate
				// instead of tracking the player.
				this.PlayerMarker.Move = false;
				this.PlayerMarker.Control.transform.localPosition = this.Map.WorldToMapCoord(sc.sceneMapSettings.InteriorWorldCoord);
				BsGUIManager.Log("Player marker position: " + this.PlayerMarker.Control.transform.localPosition);
			}
			else
			{
				this.PlayerMarker.Move = true;
			}
		}

		// Update the static markers.
		for(int i = staticItemMarkers.Length - 1; i >= 0; i--)
		{
			BsGUIManager.Log("Updating static item marker");
			this.staticItemMarkers[i].UpdateMarker(this.Map);
		}
		
		this.Map.UpdateMarkers();

		// Focus on the player.
		if(PlayerController.InstanceExists)
		{
			Map.ScrollToWorldPos(PlayerController.Instance.transform.position);
		}
	}

	protected override void OnHide()
	{
		// Stop listening to the pause button.
		SyberioExplicitSingletonComponent<BsHUD>.Instance.PauseBtnClick -= OnPauseBtnClick;
		
		base.OnHide ();
	}

	private void OnPauseBtnClick()
	{
		// If the pause menu is available, move back to it.
		if(BsPauseMenu.InstanceExists)
		{
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(BsPauseMenu.Instance, true, true);
		}
	}
}
