using System;
using UnityEngine;

/// <summary>
/// A named row of scene objects (for example the sprites that make up one difficulty's badge); the
/// objects are filled in on the prefab.
/// </summary>
[Serializable]
public class SyberioGameObjectRow : SyberioRow<GameObject>
{
	public SyberioGameObjectRow()
	{
	}

	public SyberioGameObjectRow(string name)
		: base(name)
	{
	}
}
