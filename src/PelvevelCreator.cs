using UnityEngine;

[AddComponentMenu("PelveVel (TM)/PelveVel bake (from light)") ]

public class PelvevelCreator : MonoBehaviour
{
	// place where your shadow camera will be placed, for instance Bone_0, the divine transform
	// for good convenience, turn off mesh renderers
    public int layerForShadowCasters; //this is the layer for background color overlap
	public Transform lmShadowCasters;
	// texture onto which the character will be rendered
	public Texture2D texture;
	// shadow color
	public Color color = Color.black;
	// background color for shadow - need to be white if you want nice anti-aliasing
	public Color bgColor = Color.white;
	// shader for lightmap rendering
	public Shader shadowShader;
	// size of aforementioned texture - must be a square
	public TextureSize rtSize = TextureSize.square256;

	// internals
    public bool Disabled = false;              // camera for shadow is disabled on init. Could be taken from some settings manager
	
    public Texture2D LMTexture
    {
        get { return (Disabled ? null : texture); } 
    }

    public string characterLm = "PelveVel_Name";    
   

    public Matrix4x4 WorldCamProj;              // used for world projection of texture - camProj * worldCamMatrix
    

    // access to static instance
    static private PelvevelCreator instance = null;

    public static PelvevelCreator Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        if (instance == null)
        {
            // The first instance to wake keeps the static slot; later instances still build their
            // own matrices but are not reachable through Instance.
            instance = this;
        }
        BuildMatrices();


		if(lmShadowCasters != null)
		{
			// Shadow caster objects start hidden so they are not drawn in the normal scene.
			lmShadowCasters.gameObject.SetActiveRecursively(false);
		}
    }

    // use it if everything is changed, on the fly, in insane situations
    private void BuildMatrices()
    {
        var pos = new Vector4(projectionMatrixCol0.x, projectionMatrixCol0.y, projectionMatrixCol0.z, 0);
        // Rebuilds both matrices from the serialized columns; the bottom row is fixed to 0,0,0,1,
        // so only affine transforms can be stored.
        ProjectionMatrix.SetColumn(0, pos);
        ProjectionMatrix.SetColumn(1, new Vector4(projectionMatrixCol1.x, projectionMatrixCol1.y, projectionMatrixCol1.z, 0));
        ProjectionMatrix.SetColumn(2, new Vector4(projectionMatrixCol2.x, projectionMatrixCol2.y, projectionMatrixCol2.z, 0));
        ProjectionMatrix.SetColumn(3, new Vector4(projectionMatrixCol3.x, projectionMatrixCol3.y, projectionMatrixCol3.z, 1));
        CameraMatrix.SetColumn(0, new Vector4(cameraMatrixCol0.x, cameraMatrixCol0.y, cameraMatrixCol0.z, 0));
        CameraMatrix.SetColumn(1, new Vector4(cameraMatrixCol1.x, cameraMatrixCol1.y, cameraMatrixCol1.z, 0));
        CameraMatrix.SetColumn(2, new Vector4(cameraMatrixCol2.x, cameraMatrixCol2.y, cameraMatrixCol2.z, 0));
        CameraMatrix.SetColumn(3, new Vector4(cameraMatrixCol3.x, cameraMatrixCol3.y, cameraMatrixCol3.z, 1));
        // Projection is applied after the camera matrix, so points go from world to camera space
        // first.
        WorldCamProj = ProjectionMatrix * CameraMatrix;
    }


    // matrices for camera and projection, that are aligned (typically) and were "baked" in editor
    [SerializeField]
    private Vector3 projectionMatrixCol0 = Vector3.right;
    [SerializeField]
    private Vector3 projectionMatrixCol1 = Vector3.up;
    [SerializeField]
    private Vector3 projectionMatrixCol2 = Vector3.forward;
    [SerializeField]
    private Vector3 projectionMatrixCol3 = Vector3.zero;

    [SerializeField]
    private Vector3 cameraMatrixCol0 = Vector3.right;
    [SerializeField]
    private Vector3 cameraMatrixCol1 = Vector3.up;
    [SerializeField]
    private Vector3 cameraMatrixCol2 = Vector3.forward;
    [SerializeField]
    private Vector3 cameraMatrixCol3 = Vector3.zero;


    Matrix4x4 ProjectionMatrix = Matrix4x4.identity;
    Matrix4x4 CameraMatrix = Matrix4x4.identity;


    // Use this for initialization
    void Start()
    {
        // square4 is treated as a switch that turns pelvevels off, the same as the platform
        // setting.
        if (!PlatformQualitySettings.AllowPelvevels || rtSize == TextureSize.square4) // sqaure 4 is a code for the chinese device that generally switches off pelvevels, even on durango where all childern should be switched off
        {
            Disabled = true;
        }
        else
        {
            Disabled = false;
            // Disabled is set to false first, so LMTexture returns the texture rather than null
            // here.
            Shader.SetGlobalTexture("_SM", LMTexture);
        }

        // Whole shader permutation resolution will be based on an eventual split of keywords here:
        ShaderSetupHelper.EnableKeyword("PELVEVELS_OFF", Disabled);
        ShaderSetupHelper.EnableKeyword("PELVEVELS_ON", !Disabled);
    }

    void OnDestroy()
    {
        // On destroy the keywords go back to the off state so shaders stop sampling the shadow
        // texture.
        ShaderSetupHelper.EnableKeyword("PELVEVELS_ON", false);
        ShaderSetupHelper.EnableKeyword("PELVEVELS_OFF", true);
    }

    // easy way do enumerate it
    public enum TextureSize
    {
        square256 = 256,
        square512 = 512,
        square1024 = 1024,
        square2048 = 2048,
        square4 = 4,
    }




}
