/*
 * Instantiates WatermarkPrefab once in Awake, parents it under this object with the same local
 * rotation, and deactivates it if this object is inactive.
 */
using UnityEngine;


public class BsWatermark : MonoBehaviour
{
	public GameObject WatermarkPrefab;
	
	private GameObject watermark;
	
	// Use this for initialization
	void Awake ()
	{
		if (watermark == null && WatermarkPrefab != null)
		{
			watermark = (GameObject)Instantiate(WatermarkPrefab);
			if (watermark != null)
			{
				watermark.transform.localRotation = transform.localRotation;
				watermark.transform.parent = transform;
				if (!gameObject.active)
				{
					watermark.SetActiveRecursively(false);
				}
			}
		}
	}
}
