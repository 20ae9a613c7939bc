/*
 * Holds folder, size, padding, trimming and scanning options for building EZGUI texture atlases.
 */
using UnityEngine;

public class SyberioEZGUIAtlasBuildSettingsContainer : MonoBehaviour {
	public string AtlasFolder;
	public int MaxAtlasSize;
	public int Padding;
	public bool TrimImages;
	public bool ForceSquare = false;
	public bool ScanProjectFolder = false;
}
