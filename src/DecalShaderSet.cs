using UnityEngine;


public class DecalShaderSet : MonoBehaviour
{
	public bool useSharedMaterial = false;
	private Shader decalShader;
	public string shaderString = "SYBERIO/Decal/Transparent/Unlit-LM";
	
	/// <summary>
	/// Runs in Awake so the shader is swapped before any Start or first render.
	/// </summary>
	private void Awake()
	{
		decalShader = Shader.Find(shaderString);

		// Changing the shared material affects every renderer using it; renderer.material makes a
		// per-object copy instead.
		if (useSharedMaterial)
		{
			renderer.sharedMaterial.shader = decalShader;
		}
		else
		{
			renderer.material.shader = decalShader;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
