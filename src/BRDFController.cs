/*
 * Feeds a light position to every material on this object whose shader name contains "BRDF". Awake
 * looks up a light by name when none is assigned. Start caches the matching materials.
 * OnWillRenderObject writes the position into each cached material whenever the object is about to
 * render, falling back to the rendering camera, then the main camera, then the origin.
 */
using UnityEngine;

public class BRDFController : MonoBehaviour
{
	public Transform lightTransform;
	Material[] brdfMaterials;

	void Awake()
	{
		// The search only runs when the inspector field is empty; if the named object is absent
		// the field stays null and the camera fallback applies.
		if(lightTransform == null)
		{
			GameObject lightRef = GameObject.Find("BRDF_Light_Point");
			if(lightRef != null)
			{
				lightTransform = lightRef.transform;
			}
		}
	}

	void Start()
	{
		int count = 0;

		// Two passes over the same renderers: the first counts matching materials to size the
		// array exactly, the second fills it in the same order.
		Component[] renderers = transform.GetComponents(typeof(Renderer));
		for(int i = 0; i < renderers.Length; i++)
		{
			Renderer curRenderer = renderers[i] as Renderer;

			for(int j = 0; j < curRenderer.materials.Length; j++)
			{
				Material curMat = curRenderer.materials[j];
				if(curMat.shader.name.Contains("BRDF"))
				{
					count++;
				}
			}
		}

		brdfMaterials = new Material[count];
		count = 0;

		for(int i = 0; i < renderers.Length; i++)
		{
			Renderer curRenderer = renderers[i] as Renderer;
			
			for(int j = 0; j < curRenderer.materials.Length; j++)
			{
				Material curMat = curRenderer.materials[j];
				if(curMat.shader.name.Contains("BRDF"))
				{
					brdfMaterials[count++] = curMat;
				}
			}
		}
	}

	void OnWillRenderObject()
	{
		Vector3 lightPos;

		if(lightTransform != null)
		{
			lightPos = lightTransform.position;
		}
		else
		{
			// Camera.current is set while a camera is rendering, so without a light the position
			// follows whichever camera is drawing the object.
			lightPos = Camera.current != null ? Camera.current.transform.position : (Camera.main != null ? Camera.main.transform.position : Vector3.zero);
		}

		for(int i = 0; i < brdfMaterials.Length; i++)
		{
			// The w component of 1 marks the vector as a point rather than a direction.
			brdfMaterials[i].SetVector("_FakeLightPosition", new Vector4(lightPos.x, lightPos.y, lightPos.z, 1));
		}
	}
}
