/*
 * Adds or removes an object's icon on a Syberio2DMap according to chapter, technique unlock or
 * barrier and shard progress read from BSPlayerStats. UpdateMarker evaluates ShouldDisplayMarker,
 * which caches a hidden result until the chapter changes.
 */
using UnityEngine;

[AddComponentMenu("Syberio/Helpers/Item Map Marker")]
public class BsItemMapMarker : MonoBehaviour {
	public BsMapMenu.MarkerLayers MapLayer = BsMapMenu.MarkerLayers.Items;
	public GameObject MapIconPrefab;
	/// <summary>
	/// Count means no technique, and the same holds for OnlyInChapter; -1 means no barrier, and a
	/// shard id is used only together with a barrier id.
	/// </summary>
	public BsTechniques Technique = BsTechniques.Count;
	public int BarrierId = -1, BarrierShardId = -1;
	public BsChapters OnlyInChapter = BsChapters.Count;
	
	public Texture2D DebugGizmoIcon;
	
	private bool shouldDisplayMarker = true;
	private BsChapters lastCheckChapter = BsChapters.Count;
	private Syberio2DMap.Marker marker;
	
	private bool ShouldDisplayMarker {
		get {
			// Re-evaluates while the marker is still shown or after a chapter change; once hidden
			// in a chapter, it stays hidden without querying the stats again.
			if (shouldDisplayMarker || lastCheckChapter != SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter) {
				lastCheckChapter = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter;
				// check a chapter restriction
				if (OnlyInChapter != BsChapters.Count && lastCheckChapter != OnlyInChapter) {
					shouldDisplayMarker = false;
				}
				// technique check
				else if (Technique != BsTechniques.Count) {
					shouldDisplayMarker = !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.isTechniqueUnlocked(Technique);
				}
				// barrier and shard
				else if (BarrierId > -1) {
					if (BarrierShardId > -1) {	// shard check
						shouldDisplayMarker = !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsShardCollected(BarrierId, BarrierShardId);
					} else {					// barrier check
						shouldDisplayMarker = !SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.IsBarrierCompleted(BarrierId);
					}
				}
				else {
					shouldDisplayMarker = true;
				}
			}
			return shouldDisplayMarker;
		}
	}
	
	void Start() {
		// When both are set, the getter's technique check takes precedence.
		if (Technique != BsTechniques.Count && BarrierId > -1) {
			Debug.LogError("BsItemMapMarker has technique AND barrier/shard specified.", this);
		}
	}
	
	public void UpdateMarker(Syberio2DMap map) {
		if (null != map) {
			if (ShouldDisplayMarker) {
				// The marker is added only once and is reused while the field is non-null.
				if (marker == null)
					marker = map.AddMarkerForObject(MapIconPrefab, transform, (int)MapLayer, true, true);
			} else if (marker != null) {
				map.RemoveMarker(marker);
			}
		}
	}
}
