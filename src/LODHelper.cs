/*
 * Each frame sets the LODGroup's reference point to the override transform's world-space offset
 * from this object, so LOD selection follows that transform.
 */
using UnityEngine;

public class LODHelper : MonoBehaviour
{
	public Transform overrideTransform;
	private LODGroup lodGroup;
	
	
	void Start()
	{
		lodGroup = GetComponent(typeof(LODGroup)) as LODGroup;
	}
	
	// Update is called once per frame
	void Update () 
	{
			
		if(lodGroup != null)
		{
			if(overrideTransform != null)
			{
				lodGroup.localReferencePoint = overrideTransform.position - transform.position;	
			}
		}
	}
}
