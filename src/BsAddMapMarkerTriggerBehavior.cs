/*
 * Adds a marker to the scene's 2D map when the trigger fires. The marker is either registered for
 * ObjectToTrack itself or placed at a fixed spot taken from that object's position.
 */
using UnityEngine;

[AddComponentMenu ("Syberio/Triggers/Add Map Marker Behavior")]
public class BsAddMapMarkerTriggerBehavior : BsTriggerBehavior 
{
	public GameObject MarkerPrefab = null;
	public BsMapMenu.MarkerLayers MapLayer = BsMapMenu.MarkerLayers.Items;
	public Transform ObjectToTrack = null;
	public bool Rotate = false;
    public bool Track = true;
	
    public override void OnTriggerActivated()
    {
        // The scene is searched on each activation. With no Syberio2DMap nothing is added.
        var controller = (Syberio2DMap)FindObjectOfType(typeof(Syberio2DMap));

        // The map is searched for on every activation; without one in the scene, nothing is added.
        if (null != controller)
        {
            // With Track set, the object itself is handed to the map, along with the layer as an
            // int and the Rotate flag.
            if ( Track )
            {
                controller.AddMarkerForObject(
                                                MarkerPrefab,
                                                ObjectToTrack,
                                                (int)MapLayer,
                                                Rotate,
                                                true
                                             );
            }
            else
            {
                // Otherwise only the position at the moment of activation is passed, not the
                // object, so later movement of the object is not given to the map.
                controller.AddMarkerAtWorldPos(
                                                MarkerPrefab,
                                                ObjectToTrack.transform.position,
                                                (int)MapLayer
                                               );
            }
        }
    }
}
