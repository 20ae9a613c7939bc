using UnityEngine;

[AddComponentMenu("PelveVel (TM)/Shadow Caster Adder")]
// Hopefully in the near future, this should be taken into account at the creation workflow level, so every asset with shadow rendering - PelveVels!
public class ShadowCasterAdder : MonoBehaviour
{
	public bool AutoAdd = false;
	public bool IsMounted = false;

	public Transform[] Meshes = null;
	
	CharacterShadowCreator shadowCreator;
	Vector3[] defaultLocalScales;
	private bool initialized = false;

	public void Awake()
	{
		Initialize();

		if(AutoAdd)
		{
			AddShadowCasters();
		}
	}
	
	protected void Initialize()
	{
		shadowCreator = FindObjectOfType(typeof(CharacterShadowCreator)) as CharacterShadowCreator;
		
		// Since mesh is rendered to script objects larger than it (not compensating for this) we need to take into account base scale of transform on which this script is attached
		defaultLocalScales = new Vector3[Meshes.Length];
		for(int i = 0; i < Meshes.Length; i++)
		{
			if(Meshes[i] != null)
			{
				if(IsMounted)
				{
					defaultLocalScales[i] = new Vector3(Meshes[i].lossyScale.x, 
					                                    Meshes[i].lossyScale.y, 
					                                    Meshes[i].lossyScale.z);
				}
				else
				{
					defaultLocalScales[i] = new Vector3(1f / Meshes[i].lossyScale.x, 
					                                    1f / Meshes[i].lossyScale.y, 
					                                    1f / Meshes[i].lossyScale.z);
				}
				
				// Meshes stay hidden until AddShadowCasters activates them.
				Meshes[i].gameObject.active = false;
			}
		}
		initialized = true;
	}

	public void RefreshShadowCasterMeshLayer()
	{
		if(!initialized)
			Initialize();

		if(shadowCreator != null)
		{
			for(int i = 0; i < Meshes.Length; i++)
			{
				if(Meshes[i] != null)
				{
					Meshes[i].gameObject.layer = shadowCreator.layerForShadowCasters;
				}
			}
		}
	}

	public void AddShadowCasters()
	{
		if(!initialized)
			Initialize();

		if(shadowCreator == null)	// This makes it work if someone forgot to put their bluray generator into the scene or whatever
		{
			Debug.LogWarning("Shadow creator couldn't be found.");
			return;			// Still return
		}
		
		if(shadowCreator != null)
		{
			int x = shadowCreator.casters.Length;
			// making the space for our shadows
			System.Array.Resize(ref shadowCreator.casters, x + Meshes.Length);
			System.Array.Resize(ref shadowCreator.casterVisible, x + Meshes.Length);	
			
			Transform tr = null;
			for(int i = 0; i < Meshes.Length; i++)
			{
				if(Meshes[i] != null)
				{
					//set meshes to proper layer and scale and active
					tr = Meshes[i];
					tr.gameObject.layer = shadowCreator.layerForShadowCasters;
					tr.gameObject.active = true;
					// Applies the scale captured at Initialize time, not the current scale.
					tr.localScale = defaultLocalScales[i];
					
					//add transform
					shadowCreator.casters[x] = tr;
					
					//add visibility
					shadowCreator.casterVisible[x] = true;
					
					x++;
				}
			}
		}
	}

	public void RemoveShadowCasters()
	{
		if(shadowCreator != null)
		{
			int numCasters = shadowCreator.casters.Length;
			for(int i = 0; i < Meshes.Length; i++)
			{
				for(int x = 0; x < numCasters; x++)
				{
					if(shadowCreator.casters[x] == null)
						continue;
					
					// IgnoreCaster is called only for casters matching this object's meshes.
					
					if(Meshes[i] == shadowCreator.casters[x])
					{
						shadowCreator.IgnoreCaster(shadowCreator.casters[x].renderer, x);
						numCasters--;
						// Shifts later casters and their visibility flags down over the removed one.
						for(int q = x; q < numCasters; q++)
						{
							shadowCreator.casters[q] = shadowCreator.casters[q+1];
							shadowCreator.casterVisible[q] = shadowCreator.casterVisible[q+1];
						}
					}
				}
			}
			
			System.Array.Resize(ref shadowCreator.casters, numCasters);
			System.Array.Resize(ref shadowCreator.casterVisible, numCasters);
		}
	}
}
