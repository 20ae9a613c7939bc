using UnityEngine;

// Used for the floor markings in the shooting gallery.
public class ShootingGalleryFloorMarker : MonoBehaviour 
{
    public bool             ShowWarning = false;
    public Material         WarningMat;
    public Transform        Warning;

    void Update()
    {
    }
}
