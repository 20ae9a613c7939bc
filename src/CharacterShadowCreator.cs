using UnityEngine;
using System;

public class CharacterShadowCreator : MonoBehaviour 
{
	public const int MaxUniqueCasters = 4;
		
	public float boundsScale = 1.0f;
	public bool preciseBoundsCalculation;
	public Color color = Color.black;
	public int layerForShadowCasters;
	public enum TextureSize
	{
		square32 = 32,
		square64 = 64,
		square128 = 128,
		square256 = 256,
		square512 = 512,
		square1024 = 1024
	}
	public TextureSize rtSize = TextureSize.square256;
	public RenderTextureFormat rtFormat = RenderTextureFormat.ARGB4444;
	public float tighten;
	public float cullDistance = 10.0f;
	public bool cullReceivers;
	
	public Camera shadowCamera;
	public Shader shadowShader;

	public Transform[] casters;
	public Transform dummy;
	public Transform[] receivers;
	public Transform shadowCasterTransform;
	
	private Matrix4x4 textureScaleOffset = Matrix4x4.identity;
	private Bounds[] allBounds = new Bounds[MaxUniqueCasters];
	private Matrix4x4[] allMatrices = new Matrix4x4[MaxUniqueCasters];
	private Color[] allColors = new Color[MaxUniqueCasters];
	private static Vector3 CORNER_A = new Vector3(-1.0f, -1.0f, -1.0f);
	private static Vector3 CORNER_B = new Vector3(-1.0f, -1.0f, 1.0f);
	private static Vector3 CORNER_C = new Vector3(1.0f, -1.0f, -1.0f);
	private static Vector3 CORNER_D = new Vector3(1.0f, -1.0f, 1.0f);
	private static Vector3 CORNER_A2 = new Vector3(-1.0f, 1.0f, -1.0f);
	private static Vector3 CORNER_B2 = new Vector3(-1.0f, 1.0f, 1.0f);
	private static Vector3 CORNER_C2 = new Vector3(1.0f, 1.0f, -1.0f);
	private static Vector3 CORNER_D2 = new Vector3(1.0f, 1.0f, 1.0f);
	private static Color BLACK_COLOR = new Color(0, 0, 0, 0);
	public static bool ShadowsDisbled = false;
	
	public class ReceiverMaterialInfo
	{
		private Renderer r;
		private Matrix4x4 mtx;
		private Material mat;
		private Matrix4x4[] channelMatricesFinal = new Matrix4x4[MaxUniqueCasters];

		public ReceiverMaterialInfo() 
		{ 
			mtx = Matrix4x4.identity; 
			mat = null; 
			r = null; 
		}
		
		public ReceiverMaterialInfo(Matrix4x4 mtx_, Material mat_, Renderer ren_) 
		{ 
			mtx = mtx_; 
			mat = mat_; 
			r = ren_;
		}
		
		public Material Mat { get { return mat; } }
		
		public void SetForShadows(int numShadows, Matrix4x4[] channelMatrices)
		{
			if (r == null || r.isVisible)
			{
				if (numShadows > 0)
				{
					for (int i = 0; i < numShadows; ++i) channelMatricesFinal[i] = channelMatrices[i] * mtx;
				}
				if (numShadows > 0) 
				{
					mat.SetMatrix("_ShadowTexMatrixRed", channelMatricesFinal[0]);
					if (numShadows > 1)
					{
						mat.SetMatrix("_ShadowTexMatrixGreen", channelMatricesFinal[1]);
						if (numShadows > 2)
						{
							mat.SetMatrix("_ShadowTexMatrixBlue", channelMatricesFinal[2]);
							if (numShadows > 3)
							{
								mat.SetMatrix("_ShadowTexMatrixAlpha", channelMatricesFinal[3]);
							}
						}
					}
				}
			}
		}
	}
	private ReceiverMaterialInfo[] receiverInfos = null;
	
	// Array of which casters are visible right now, e.g. for enabling/disabling render components
	public bool[] casterVisible;
    // Number of currently visible casters
    private int visibleCasters = 0;
	
	public class ShadowReceiver
	{
		public Transform obj = null;
		public bool isOverlay = false;
		
		public ShadowReceiver(Transform trans, bool overlay)
		{
			obj = trans;
			isOverlay = overlay;
		}
	}
	[SerializeField]
	private ShadowReceiver[] shadowReceivers = null;

    // Camera frustum planes
    private Plane[] planes;
	
    // Union of all Bounds from all visible Shadow Casters
    private Bounds allVisible;
	
    // Project (x,y,z) axis rotation into starting angle + axis representation
	private float startAngle;
	private Vector3 startAxis = Vector3.zero;	
    // Which layer should culled Shadow casters be assigned to
    private int CulledLayer;
	
	private RenderTargetAtlas.LockedRect rtAtlas = null;
	// The render texture made here when the atlas has no cell for it.
	private RenderTexture ownRT = null;

	private CharacterShadowsBlur shadowCameraBlur = null;
	private bool rtAllocated = false;
	
	void ExpandViewSpaceBounds(ref Bounds expandBy, ref Bounds toExpand)
	{
		Vector3 a = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_A);
		Vector3 b = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_B);
		Vector3 c = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_C);
		Vector3 d = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_D);
	    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(a));
	    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(b));
	    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(c));
	    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(d));
		if (preciseBoundsCalculation)
		{
			a = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_A2);
			b = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_B2);
			c = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_C2);
			d = expandBy.center + boundsScale * Vector3.Scale(expandBy.extents, CORNER_D2);
		    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(a));
		    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(b));
		    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(c));
		    toExpand.Encapsulate(shadowCasterTransform.InverseTransformPoint(d));
		}
	}
	
	private void AllocateRenderTexture()
	{
		if (rtAllocated)
			return;

		RenderTexture rt = null;
		
		// Build defaults
		Vector3 offset = new Vector3(0.5f, 0.5f, 0);
		Vector3 scale = new Vector3(0.5f, 0.5f, 0);
		Vector4 blurOffsetScale = new Vector4(0f, 0f, 1f, 1f);
		Vector4 edgeFade = new Vector4(0f, 0f, 1f, 1f);
		TextureSize texSize = rtSize;
		
		// Allow scaling down for lower quality options
		int scaleSize = (int)((int)rtSize * PlatformQualitySettings.OffscreenRTScale);
		if (Enum.IsDefined(typeof(TextureSize), scaleSize)) texSize = (TextureSize)scaleSize;
		
		// Attempt to grab from block of allocated RTs
		if (RenderTargetAtlas.InstanceExists && RenderTargetAtlas.Instance.enabled)
		{
			rtAtlas = RenderTargetAtlas.Instance.Lock(rtFormat, (int)texSize, (int)texSize, false, true);
			if (rtAtlas != null)
			{
				rt = rtAtlas.rt;
				
				// offset and scale of UVs within atlas to render texture
				offset.x = rtAtlas.uvs.center.x;
				offset.y = rtAtlas.uvs.center.y;
				scale.x = rtAtlas.uvs.width * 0.5f;
				scale.y = rtAtlas.uvs.height * 0.5f;
				
				// offset and scale for blur
				blurOffsetScale = new Vector4(rtAtlas.uvs.x, rtAtlas.uvs.y, rtAtlas.uvs.width, rtAtlas.uvs.height);
				
				// set rect for atlas
				shadowCamera.rect = rtAtlas.uvs;

				// set edge fade for shadows supporting full UV
				float hpTexel = (1.0f / rtAtlas.rt.width);
				float vpTexel = (1.0f / rtAtlas.rt.height);
				edgeFade = new Vector4(shadowCamera.rect.xMin + hpTexel, 
									   shadowCamera.rect.yMin + vpTexel, 
									   shadowCamera.rect.xMax - hpTexel, 
									   shadowCamera.rect.yMax - vpTexel);
				
				// switch blur behaviour to atlas
				if (shadowCameraBlur != null) 
				{
					shadowCameraBlur.enabled = false;
			   		RenderTargetAtlas.Instance.AddComponentForLockRender(rtAtlas, typeof(CharacterShadowsBlur));
					
					// link blur for atlas render
					if (rtAtlas.renderBehaviour != null)
					{
						CharacterShadowsBlur atlasBlur = rtAtlas.renderBehaviour as CharacterShadowsBlur;
						atlasBlur.m_Material = shadowCameraBlur.m_Material;
						atlasBlur.blurSpread = shadowCameraBlur.blurSpread;
						atlasBlur.doBlur = shadowCameraBlur.doBlur;
						atlasBlur.disableBlurForPerf = shadowCameraBlur.disableBlurForPerf;
					}
				}
				
				// disable shadow camera -- we're going to MANUALLY render it
				shadowCamera.gameObject.active = false;
			}
			else
			{
				// if we run out of available atlas pieces, create a new RT..
				// NOTE: THIS WILL CAUSE CLAMPING ARTIFACTS! BE CAREFUL!
				Debug.LogError("Cannot find available compatible piece of RenderTargetAtlas for Characters Shadow; creating own RT instead... THIS WILL CAUSE CLAMPING ARTIFACTS!");
			}
		}
		
		// If we fail grabbing from the atlas (no available spot or atlas turned OFF), launch our own!
		if (rtAtlas == null)
		{
			// Check to be sure our intended platform supports the RT texture format
			if (!SystemInfo.SupportsRenderTextureFormat(rtFormat))
			{
				Debug.LogWarning("Platform does not support desired Character Render Texture Format: " + rtFormat);
				rtFormat = RenderTextureFormat.ARGB32; // most likely able to run this format...
			}
			
			rt = new RenderTexture((int)texSize, (int)texSize, 0, rtFormat);
			rt.hideFlags = HideFlags.DontSave;
			rt.Create();
			ownRT = rt;
		}
		
		// Handle D3D9 stuff...
		if (SystemInfo.graphicsDeviceVersion.Contains("Direct3D 9.0")) scale.y *= -1;
		
		// Push out to shadow use
		Shader.SetGlobalVector("_ShadowBlurOffsetScale", blurOffsetScale);
		Shader.SetGlobalVector("_ShadowUVMinMax", edgeFade);
		shadowCamera.targetTexture = rt;
		
		// Create global Texture Scale Offset
		textureScaleOffset.SetTRS(offset, Quaternion.identity, scale);
		Shader.SetGlobalTexture("_ShadowTex", rt);
		
		// mark we've assigned the rt
		rtAllocated = true;
	}
	
	private bool Supported()
	{
		// is there even a camera?
		if (shadowCamera == null) 
		{ 
			Debug.Log("[LM SHADOWS] No shadowCamera found, disabling shadow component"); 
			return false; 
		}
		// does the platform support it?
		if (!SystemInfo.supportsRenderTextures) 
		{ 
			Debug.Log("[LM SHADOWS] Platform doesn't support Render Textures, disabling shadow component");
			return false;
		}
		// is anything enabled?
		if (PlatformQualitySettings.AllowedCharacterShadowMode != CharacterShadowMode.Realtime && PlatformQualitySettings.AllowedCharacterShadowMode != CharacterShadowMode.RealtimeBlur)
		{
			Debug.Log("[LM SHADOWS] Quality Settings set to not allow Projected Shadows, disabling shadow component");
			return false;
		}

		// fine
		return true;
	}
	
	public void TurnOn()
	{
		if (Supported())
		{
			shadowCamera.gameObject.active = true;
			AllocateRenderTexture();
			enabled = true;
		}
	}

	public void TurnOff()
	{
		if (shadowCamera != null) shadowCamera.gameObject.active = false;

		if (shadowReceivers != null)
		{
			for (int shadowReceiverCounter=0; shadowReceiverCounter < shadowReceivers.Length; ++shadowReceiverCounter)
			{		
				ShadowReceiver receiver = shadowReceivers[shadowReceiverCounter];
				if (receiver.obj != null)
				{
					// disable any overlays
					if (receiver.isOverlay) receiver.obj.gameObject.active = false;
				}
			}
		}
		
		// Turn off for safety
		ShaderSetupHelper.EnableKeyword("SHADOWS_1", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_2", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_4", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_0", true);
		
		if (receiverInfos != null)
		{
			for (int receivers = 0; receivers < receiverInfos.Length; ++receivers)
			{
				ReceiverMaterialInfo rmi = receiverInfos[receivers];
				if (rmi != null)
				{	
					rmi.SetForShadows(0, null);
				}
			}
		}
		
		// No shadow casters now visible
		visibleCasters = 0;

		// disable self
		enabled = false;
	}

    public void Start()
    {
		// Except we need a shadow camera to run
        if (!shadowCamera)
		{
			// See if one exists in scene by default named "CharacterShadowCam"
			GameObject defaultShadowCam = GameObject.Find("CharacterShadowCam");
			if (defaultShadowCam != null) shadowCamera = defaultShadowCam.camera; else return;
		}

        GameObject shadowCasterObject = new GameObject("ShadowCaster");
        shadowCasterTransform = shadowCasterObject.GetComponent(typeof(Transform)) as Transform;

        shadowCasterTransform.position = transform.position;
        shadowCasterTransform.rotation = transform.rotation;
        shadowCasterTransform.eulerAngles = transform.eulerAngles;
        shadowCasterTransform.localScale = transform.localScale;
        shadowCasterTransform.parent = transform;
		
		// See if there's a blur component for this camera
		shadowCameraBlur = shadowCamera.gameObject.GetComponent(typeof(CharacterShadowsBlur)) as CharacterShadowsBlur;

		// Setup shadow color
		Shader.SetGlobalFloat("_ShadowIntensity", 1 - color.grayscale);
		
        allVisible = new Bounds(Vector3.zero, Vector3.zero);
		
		// Setup colors according to channels
		// discrete channel mask
        allColors[0] = new Color(1.0f, 0.0f, 0.0f, 0f);
        allColors[1] = new Color(0.0f, 1.0f, 0.0f, 0f);
        allColors[2] = new Color(0.0f, 0.0f, 1.0f, 0f);
        allColors[3] = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		
        shadowCamera.transform.rotation = shadowCasterTransform.rotation;
        shadowCasterTransform.rotation.ToAngleAxis(out startAngle, out startAxis);
  
		// Set defaults for camera
        shadowCamera.SetReplacementShader(shadowShader, "Character");
        shadowCamera.backgroundColor = BLACK_COLOR;
        shadowCamera.clearFlags = CameraClearFlags.SolidColor;
        shadowCamera.far = cullDistance;

		// If we have receivers explicitly set, cache those
        if (receivers != null)
		{
			for (int receiversCounter = 0; receiversCounter < receivers.Length; receiversCounter++)
			{
				if (receivers[receiversCounter] != null)
				{
					AddShadowReceiver(receivers[receiversCounter], false);
				}
			}
		
			if (shadowReceivers == null) 
			{ 
				Debug.LogWarning("Missing shadowReceivers"); 
			}
			else
			{
				// Setup the receivers (this is the button you should press when you change the receivers!)
				// build renderer/material duo per material - costly to look up materials per frame
				ReceiverMaterialInfo receiver = null;
				int receiverCount = 0;
				receiverInfos = new ReceiverMaterialInfo[0];
				for (int i=0; i < shadowReceivers.Length; ++i)
				{
					if (shadowReceivers[i] != null && shadowReceivers[i].obj != null && shadowReceivers[i].obj.renderer != null)
					{
						Renderer r = shadowReceivers[i].obj.renderer;
						
						/// special case for static batching, which shares materials
						if (r.isPartOfStaticBatch)
						{
							// loop each shared material and see if the material has already been included before
							for (int j=0; j < r.sharedMaterials.Length; ++j)
							{
								int k = 0;
								if (receiverInfos != null)
								{
									for (k = 0; k < receiverInfos.Length; ++k)
									{
										if (receiverInfos[k].Mat.Equals(r.sharedMaterials[j])) break;
									}
								}
								
								if (receiverInfos == null || k == receiverInfos.Length)
								{
									receiver = new ReceiverMaterialInfo(r.localToWorldMatrix, r.sharedMaterials[j], null);
									Array.Resize<ReceiverMaterialInfo>(ref receiverInfos, ++receiverCount);
									receiverInfos[receiverCount-1] = receiver;
								}
							}
						}
						/// cache all materials from buildmodel
						else for (int j=0; j < r.materials.Length; ++j)
						{
							receiver = new ReceiverMaterialInfo(r.localToWorldMatrix, r.materials[j], r);
							Array.Resize<ReceiverMaterialInfo>(ref receiverInfos, ++receiverCount);
							receiverInfos[receiverCount-1] = receiver;
						}
					}
				}
			}
		}
		
		// SHADOW CASTER STUFF
		// If we have casters, setup visibility settings
        if (casters != null)
        {
            casterVisible = new bool[casters.Length];
            for (int i = 0; i < casters.Length; ++i)
            {
                casterVisible[i] = true;
            }
        }
		
		// Make sure we have a defined CulledLayer to set culled shadow casters to
        CulledLayer = LayerMask.NameToLayer("Culled");
		
		// Cache mask of Shadow Caster layers
        float[] fCullDistances = new float[32];
        for (int i = 0; i < 32; ++i)
        {
            fCullDistances[i] = 0.1f;
        }

        // Clean the current mask, as we want to control it ourselves.
        shadowCamera.cullingMask = unchecked((int)0);

        // Check if the supplied layer matches the Shadow Caster layer
        if (layerForShadowCasters != unchecked((int)0))
        {
        	// Add contributions to the Shadow Texture layer mask
            shadowCamera.cullingMask |= 1 << (layerForShadowCasters & 0x1F);
			
			// Since we want all shadow casters in the Shadow Texture, across the entire scene,
			// don't allow individual cull distances on each object, just set it globally instead.
            fCullDistances[layerForShadowCasters] = cullDistance;
        }

        shadowCamera.layerCullDistances = fCullDistances;
        shadowCamera.useOcclusionCulling = false;

		if (Supported())
			TurnOn();
		else
			TurnOff();
    }
	
	void OnDestroy()
	{
		TurnOff();
		// The atlas cell is handed back, and a texture made here goes with its creator.
		if (rtAtlas != null && RenderTargetAtlas.InstanceExists)
		{
			RenderTargetAtlas.Instance.Unlock(rtAtlas);
		}
		if (ownRT != null)
		{
			Destroy(ownRT);
		}
	}

    public void AddShadowReceiver(Transform receiver, bool overlay)
    {
        if (receiver == null) return;

        Renderer renderer = receiver.renderer;
		int id = 0;
        if (renderer != null)
        {
            if (shadowReceivers == null || shadowReceivers.Length == 0)
			{
				id = 0;
				shadowReceivers = new ShadowReceiver[id + 1];
			}
            else
            {
                id = shadowReceivers.Length;
                Array.Resize < ShadowReceiver >(ref shadowReceivers, id + 1);
            }
			
			shadowReceivers[id] = new ShadowReceiver(receiver, overlay);
			receiver.gameObject.active = true;
        }

        // handle all children
        for (int i=0; i < receiver.childCount; ++i)
		{
			AddShadowReceiver(receiver.GetChild(i), overlay);
		}
    }

	private bool IsVisible(Renderer r, Camera cam)
	{
		// straight distance to center
		if ((cam.transform.position - r.bounds.center).sqrMagnitude > (cullDistance*cullDistance)) return false;
		
		// in frustum?
		var inFrustum = GeometryUtility.TestPlanesAABB (planes, r.bounds) && cam.WorldToViewportPoint(r.bounds.center).z > 0;
		
		return inFrustum;
	}

    public void IgnoreCaster(Renderer r, int id)
    {
        if (casterVisible[id])
        {
            r.gameObject.layer = CulledLayer;
            casterVisible[id] = false;
        }
    }
	
	void ResetBounds(ref Bounds b)
	{
		b.center = Vector3.zero;
		b.extents = Vector3.zero;
	}

    void FindCastersAndSetupBounds(Camera cam)
    {
        visibleCasters = 0;
        if (casters == null) return;

        Transform currentLightProbeAnchor = null;

        planes = GeometryUtility.CalculateFrustumPlanes(cam);

        ResetBounds(ref allVisible);
        for (int i = 0; i < casters.Length; ++i)
        {
            // check if casters[i] has been deleted
			if (null == casters[i]) continue;
			
			// also need to be sure that the gameObject still exists (the user could have enabled/disadbled the flag casters[i].enabled)
            Transform caster = casters[i].transform;
			if (null == caster) continue;
            Renderer renderer = caster != null ? caster.renderer : null;         
			
			// Make sure we have valid renderer and that it's enabled and its game object is active
			if (renderer == null || !renderer.enabled || !caster.gameObject.active)
			{
				if (renderer != null) IgnoreCaster(renderer, i);
				continue;
			}
			
			// cache local bounds
            Bounds localBounds = renderer.bounds;

            if (IsVisible(caster.renderer, cam))
            {
				// deal with forcing zero shadows
				if (ShadowsDisbled)
				{
					IgnoreCaster(renderer, i);
					continue;
				}

                bool insideCurrentLightProbeAnchor = false;

                if (visibleCasters > 0)
                {
                    insideCurrentLightProbeAnchor = renderer.lightProbeAnchor != null && renderer.lightProbeAnchor == currentLightProbeAnchor;
                }
                else
                {
                    allVisible.center = shadowCasterTransform.InverseTransformPoint(localBounds.center - shadowCasterTransform.up * localBounds.extents.y);
                }

                if (!insideCurrentLightProbeAnchor)
                {
                    currentLightProbeAnchor = renderer.lightProbeAnchor;
                }

                if (visibleCasters < MaxUniqueCasters || insideCurrentLightProbeAnchor)
                {
                    if (!insideCurrentLightProbeAnchor)
                    {
                        ResetBounds(ref allBounds[visibleCasters]);
                        allBounds[visibleCasters].center = shadowCasterTransform.InverseTransformPoint(localBounds.center - shadowCasterTransform.up * localBounds.extents.y);
                        ExpandViewSpaceBounds(ref localBounds, ref allBounds[visibleCasters]);
                        ExpandViewSpaceBounds(ref localBounds, ref allVisible);

                        CalculateCameraMatrices(ref allBounds[visibleCasters], 1f);
                        allMatrices[visibleCasters] = GL.GetGPUProjectionMatrix(shadowCamera.projectionMatrix, true) * shadowCamera.worldToCameraMatrix;
                    }
                    else
                    {
                        --visibleCasters;
                    }
				
					casterVisible[i] = true;

                    SetShadowId(renderer, allColors[visibleCasters], allMatrices[visibleCasters]);

                    ++visibleCasters;
                }
                else
                {
					IgnoreCaster(renderer, i);
                }             
            }
            else
            {
                // not visible
				IgnoreCaster(renderer, i);
            }
        }

        if (visibleCasters > 0)
        {
            for (int i = 0; i < visibleCasters; ++i)
            {
                allMatrices[i] = textureScaleOffset * allMatrices[i];
            }

            if (cullReceivers)
            {
                CullReceivers();
            }

            CalculateCameraMatrices(ref allVisible, 4f);
        }
    }

    void CullReceivers()
    {
        allVisible.extents *= 0.7f;
    }
	
	private void CalculateCameraMatrices(ref Bounds cameraSpaceBounds, float projSizeScale = 1f)
	{		
		Vector3 c = shadowCasterTransform.TransformPoint(cameraSpaceBounds.center);
		shadowCamera.transform.position = c;
		
		float size = Mathf.Max(cameraSpaceBounds.extents.x, cameraSpaceBounds.extents.y);
		size = Mathf.Max(0.25f, size * projSizeScale);  // ... so we don't have to care about clip space errors at the far plane.
		shadowCamera.transform.position -= shadowCasterTransform.forward * 20.0f;
		shadowCamera.orthographicSize = size;
	}
	
    private void SetShadowId(Renderer r, Color color, Matrix4x4 mtx)
    {
        Material[] mats = r.materials;
        for (int i = 0; i < mats.Length; ++i)
        {
            mats[i].SetColor("_ShadowID", color);
            mats[i].SetMatrix("_TweakedMVP", mtx * r.localToWorldMatrix);
        }

        if (r.gameObject.layer != layerForShadowCasters)
            r.gameObject.layer = layerForShadowCasters;
    }

    private void AssignMaterialProperties()
    {
		if (shadowCamera.targetTexture && receiverInfos != null)
		{
			for (int i = 0; i < receiverInfos.Length; ++i)
			{
				ReceiverMaterialInfo rmi = receiverInfos[i];
				if (rmi != null)
				{	
					rmi.SetForShadows(visibleCasters, allMatrices);
				}
			}
		}
	}
	
	private void SetShadowShaderKeywords()
	{
		// send keywords to shader signifying the values for number of chars allowed to influence receiving shadows
		ShaderSetupHelper.EnableKeyword("SHADOWS_0", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_1", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_2", false);
		ShaderSetupHelper.EnableKeyword("SHADOWS_4", false);
		switch (visibleCasters)
		{
			case 0: ShaderSetupHelper.EnableKeyword("SHADOWS_0", true); break;
			case 1: ShaderSetupHelper.EnableKeyword("SHADOWS_1", true); break;
			case 2: ShaderSetupHelper.EnableKeyword("SHADOWS_2", true); break;
			case 3: // fall through...
			case 4: ShaderSetupHelper.EnableKeyword("SHADOWS_4", true); break;
		}
	}
	
	private void Render()
	{
		// handle nonexistent (or missing atlas lock shadow component) by directly rendering (default shadowCamera)
		CharacterShadowsBlur blur = null;
		if (rtAtlas != null)
		{
			RenderTargetAtlas.Instance.RenderToAtlasRect(rtAtlas, shadowCamera, shadowShader, "Character");
			blur = rtAtlas.renderBehaviour as CharacterShadowsBlur;
		} 
		else 
		{
			shadowCamera.Render();
			blur = shadowCameraBlur;
		}

		// BLUR IF WE NEED
		if (blur != null && blur.ShouldBlur)
			blur.RenderBlurBlit();
	}

	public void LateUpdate()
	{
		// cache main camera (user camera)
		Camera mainCamera = Camera.main;
	
		// Main camera is null or disabled while we're LateUpdating (e.g. switched out player cameras in the code)
		// also no shadow camera
		if (null == mainCamera || !mainCamera.enabled || null == shadowCamera) return;
	
		Vector3 shadowCastAxis = startAxis;
		shadowCastAxis.y += tighten;
		shadowCastAxis.x -= tighten;
		shadowCastAxis.z -= tighten;
		shadowCastAxis.Normalize();
		
		float shadowCastAngle = Mathf.MoveTowardsAngle(startAngle, 270.0f, tighten * Mathf.Rad2Deg);
		shadowCasterTransform.localRotation = Quaternion.identity;
		shadowCasterTransform.rotation = Quaternion.AngleAxis(shadowCastAngle, shadowCastAxis);
		shadowCamera.transform.rotation = shadowCasterTransform.rotation;
			
		// was there a shadow visible last time (resulting in an overlay being enabled?)
		bool isShadowVisible = false;
		bool wasShadowVisible = visibleCasters > 0 ? true : false;
		
		// Check now many shadow casters are visible
		int oldCountCasters = visibleCasters;
		FindCastersAndSetupBounds(mainCamera);

        if (visibleCasters > 0)
        {
			// Render and assign RT textures if we have casters
		    Render();
		    AssignMaterialProperties();				
			
			// indeed a shadow was visible
			isShadowVisible = true;
        }
		
		// Update shader globals based on number of shadow casters visible
		if (oldCountCasters != visibleCasters)
		{
			SetShadowShaderKeywords();
		}
		
		// If we had a shadow, and don't anymore, that means we need to hide any overlays from earlier!
		if (isShadowVisible != wasShadowVisible)
		{
			if (shadowReceivers == null) 
			{ 
				Debug.LogWarning("Missing shadowReceivers"); 
			}
			else
			{
				for (int i=0; i < shadowReceivers.Length; ++i)
				{		
					ShadowReceiver receiver = shadowReceivers[i];
					if (receiver.obj != null)
					{
						// disable any overlays
						if (receiver.isOverlay) receiver.obj.gameObject.active = isShadowVisible;
					}
				}
			}
				
			wasShadowVisible = isShadowVisible;
		}
	}
}
