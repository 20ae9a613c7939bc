using UnityEngine;



// Choose a bunch of game objects and the material that should be swapped for the old one (like temporary debug material or whatever)
public class MaterialSwapper : MonoBehaviour
{
	
	void Awake()
	{
		// If their isn't a new material, return because this wont work
		if(newMaterial == null)
			return;
		
		if(gameObjects != null)
		{
			for(int i = 0; i < gameObjects.Length; i++)
			{
				if(gameObjects[i] != null)
				{
					ProcessTransform(gameObjects[i].transform);
					AddMaterialSwap(gameObjects[i]);
				}
			}
		}
	}
	
	// We need to loop through all children to get all the renderers correct
	void ProcessTransform(Transform parentTrans)
	{
		// Only children are processed here; the listed objects themselves are added in Awake.
		for(int i = 0; i < parentTrans.childCount; i++)
		{
			Transform trans = parentTrans.GetChild(i);
			if(trans.childCount > 0)
			{
				ProcessTransform(trans);
			}

			AddMaterialSwap(trans.gameObject);
		}
	}
	
	void AddMaterialSwap(GameObject gob)
	{
		if(gob.renderer != null)
		{		
			MaterialSwapInfo swap;
			swap = new MaterialSwapInfo();
			swap.renderer = gob.renderer;
			// The old material is read through renderer.material, which is the renderer's own
			// instance, so Reset restores that instance.
			swap.oldMaterial = gob.renderer.material;
			swap.newMaterial = newMaterial;
			
			swapInfo.Add(swap);
		}
	}
	
	
	public void Swap()
	{
		for(int i = 0; i < swapInfo.Count; i++)
		{
			swapInfo[i].renderer.material = swapInfo[i].newMaterial;
		}
	}
	
	public void Reset()
	{
		for(int i = 0; i < swapInfo.Count; i++)
		{
			swapInfo[i].renderer.material = swapInfo[i].oldMaterial;
		}
	}
	
	public GameObject[] gameObjects;
	public Material newMaterial;
	
	private struct MaterialSwapInfo
	{
		public Renderer renderer;
		public Material oldMaterial;
		public Material newMaterial;
	}
	
	private System.Collections.Generic.List<MaterialSwapInfo> swapInfo = new System.Collections.Generic.List<MaterialSwapInfo>();
}
