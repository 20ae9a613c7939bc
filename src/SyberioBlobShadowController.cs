/*
 * Spawns one blob shadow copy of each caster's mesh under this object at Start. Each LateUpdate,
 * it places each copy on the ground below its origin, found by a downward raycast or taken from
 * noRaycastY, and turns it to this object's yaw. It then sets the copy's alpha from caster
 * opacity, atmosphere shadow scale and dynamicOpacityScale. The shadows array runs parallel to
 * casters, with null entries where no mesh was given. While meshesEnabled is false, the copies are
 * hidden every frame and not placed.
 */
using UnityEngine;

public class SyberioBlobShadowController : MonoBehaviour
{

    public bool MeshesEnabled
    {
        get { return meshesEnabled; }
        set { meshesEnabled = value; }
    }

    protected bool meshesEnabled = false;
    
    public bool forceAlignUp = true;

	public bool doRaycast = true;
	public float dynamicOpacityScale = 1.0f;
    
    [System.Serializable]
    public class BlobShadowCaster
    {
        public Transform origin;

        public GameObject mesh;

        public float offset;

		public Vector3 scale = Vector3.one;

        public float castDistance = 5.0f;

        public LayerMask allowedLayers = 2;

		public float opacity = 1.0f;
    }

    public BlobShadowCaster[] casters;

    private GameObject[] shadows;

    public float noRaycastY;

    // Use this for initialization
    protected virtual void Start()
    {
        // With no casters, shadows stays null and meshesEnabled stays false, so LateUpdate places
        // nothing.
        if (casters != null && casters.Length > 0)
        {
            shadows = new GameObject[casters.Length];

            for (int i = 0; i < shadows.Length; i++)
            {
                if (casters[i].mesh != null)
                {
                    shadows[i] = Instantiate(casters[i].mesh) as GameObject;
                    shadows[i].transform.parent = transform;
					// Scale is set relative to this object, but position is set in world space
					// each frame.
					shadows[i].transform.localScale = casters[i].scale;
                }
            }
            meshesEnabled = true;
        }
    }

	/// <summary>
	/// Each enable restarts opacity at full strength.
	/// </summary>
	protected virtual void OnEnable()
	{
		dynamicOpacityScale = 1.0f;
	}
    
    // Called after all Update() functions have been called
    protected virtual void LateUpdate()
    {
        // Gets rid of a flicker issue on entering large scene/selection screen.
        if (!meshesEnabled)
        {
            EnableMeshes(false);
        }
        
        if (shadows != null && meshesEnabled)
        {
            // Indexes shadows by caster, which relies on casters keeping the length it had at
            // Start.
            for (int i = 0; i < casters.Length; i++)
            {
                GameObject currentShadow = shadows[i];
                if (null == currentShadow)
                {
                    continue;
                }

                BlobShadowCaster currentCaster = casters[i];

                Transform origin = currentCaster.origin;
                // A caster without an origin casts from this object.
                if (origin == null)
                {
                    origin = transform;
                }

                float yPosition = 0.0f;
                bool isValid = false;
                RaycastHit hit;
                // When the raycast misses within castDistance, isValid stays false and the shadow
                // is deactivated below.
                if (!doRaycast)
                {
					yPosition = noRaycastY;
                    isValid = true;
                }
				else if (Physics.Raycast(origin.position, Vector3.down, out hit, currentCaster.castDistance, (int)currentCaster.allowedLayers))
				{
                    yPosition = hit.point.y;
                    isValid = true;
				}
                
                if (isValid)
                {
                    Transform shadowXform = currentShadow.transform;
                    // renderer.material gives this object its own material instance, so the colour
                    // change touches only this shadow.
                    Material shadowMat = currentShadow.renderer.material;
                    
                    currentShadow.active = true;
                    // X and z follow the origin, and y is the ground height plus the caster's
                    // offset.
                    Vector3 shadowTranslation = new Vector3(origin.position.x, yPosition + currentCaster.offset, origin.position.z);
                    shadowXform.position = shadowTranslation;
                    if (forceAlignUp)
                    {
                        // Points the blob's local z axis up before its yaw is copied from this
                        // object.
                        shadowXform.forward = Vector3.up;
                    }
                    Vector3 theseEulers = shadowXform.eulerAngles;
                    theseEulers.y = transform.eulerAngles.y;
                    shadowXform.eulerAngles = theseEulers;
                    Color blobColor = shadowMat.GetColor("_Color");

                    float shadowOpacity = currentCaster.opacity;
                    // For example, opacity 1 with ShadowScale 0.3 gives 0.7 after the clamp to
                    // 0..1, and with dynamicOpacityScale 0.5 the alpha becomes 0.35.
                    if (SyberioExplicitSingletonComponent<AtmosphereController>.InstanceExists)
                    {
                        shadowOpacity -= SyberioExplicitSingletonComponent<AtmosphereController>.Instance.ShadowScale;
                        shadowOpacity = Mathf.Clamp01(shadowOpacity);
                    }
                    blobColor.a = shadowOpacity * dynamicOpacityScale;
                    
                    shadowMat.SetColor("_Color", blobColor);
                }
                else
                {
                    currentShadow.active = false;
                }
            }

        }
    }

    public void EnableMeshes(bool on)
    {
        meshesEnabled = on;

        // While meshesEnabled is false, EnableMeshes() is called every LateUpdate(),
        // so shadows are only switched when their state actually differs.
        if (shadows != null)
        {
            for (int i = 0; i < shadows.Length; i++)
            {
                if (shadows[i] != null && shadows[i].active != on)
                {
                    shadows[i].SetActiveRecursively(on);
                }
            }
        }
		
		// Turning shadows back on also restores full opacity.
		if(on == true)
		{
			dynamicOpacityScale = 1.0f;
		}
    }    
}
