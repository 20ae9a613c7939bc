/*
 * Adds a marker for this object to the first Syberio2DMap found, using MarkerPrefab. It tries in
 * Start and then every Update until a map exists.
 */
using UnityEngine;

public class SyberioStaticMapMarkerHelper : MonoBehaviour {

    public GameObject MarkerPrefab;
    public Syberio2DMap.Marker Marker;

    private bool markerAdded;

    void Start() {
        AddMarker();
    }

    void Update() {
        if (!markerAdded) {
            AddMarker();
        }
    }

    private bool AddMarker() {
        var map = FindObjectOfType(typeof(Syberio2DMap)) as Syberio2DMap;
        if (null != map) {
            Marker = map.AddMarkerForObject(MarkerPrefab, transform, -1, true, true);
            markerAdded = true;
        }

        return markerAdded;
    }
}
