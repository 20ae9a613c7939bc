using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets an object (and its children) show up in the real-time ground reflection on demand: while
/// reflecting it sits on the "CanReflectDynamic" layer, which the reflection camera draws;
/// otherwise it is back on its own layers.
/// </summary>
public class CanReflect : MonoBehaviour
{
	public const string ReflectLayerName = "CanReflectDynamic";

	private readonly Dictionary<GameObject, int> originalLayers = new Dictionary<GameObject, int>();
	private bool reflecting;

	public void SetReflectStatus(bool canReflect)
	{
		if (canReflect == reflecting)
		{
			return;
		}

		if (canReflect)
		{
			int reflectLayer = LayerMask.NameToLayer(ReflectLayerName);
			if (reflectLayer < 0)
			{
				Debug.LogWarning("CanReflect: no layer named " + ReflectLayerName, this);
				return;
			}
			originalLayers.Clear();
			MoveToLayer(transform, reflectLayer);
		}
		else
		{
			foreach (KeyValuePair<GameObject, int> entry in originalLayers)
			{
				if (entry.Key != null)
				{
					entry.Key.layer = entry.Value;
				}
			}
			originalLayers.Clear();
		}

		reflecting = canReflect;
	}

	private void MoveToLayer(Transform t, int layer)
	{
		originalLayers[t.gameObject] = t.gameObject.layer;
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
		{
			MoveToLayer(t.GetChild(i), layer);
		}
	}
}
