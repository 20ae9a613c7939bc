/*
 * Lists source prefabs, per-quality generation settings, font replacements and excluded materials
 * for producing lower-quality prefab variants.
 */
using UnityEngine;

public class SyberioPrefabLowSettingsContainer : MonoBehaviour {
	[System.Serializable]
	public class LowPrefabData {
		/// <summary>
		/// Quality level a generated variant targets, with Medium as the default.
		/// </summary>
		public SyberioUtils.AssetQualityLevel AssetQualityLevel = SyberioUtils.AssetQualityLevel.Medium;
		/// <summary>
		/// Mip level applied to this variant.
		/// </summary>
		public int mipLevel = 1;
	}

	[System.Serializable]
	public class FontSpecial {
		public TextAsset font;
		public Material fontReplacementMaterial;
		public TextAsset fontReplacementAsset;
	}

	public GameObject[] SourcePrefabs = null;
	public LowPrefabData[] GenerationSettings = null;
	public FontSpecial[] FontSettings = null;
	public Material[] ExcludeMaterials = null;

	public bool RebuildAtlases = false;
	public bool SkipOverwritePrompts = true;
}
