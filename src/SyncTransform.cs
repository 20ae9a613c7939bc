/*
 * Each frame, copies target's world position and rotation onto this object, if target is set.
 */
using UnityEngine;

public class SyncTransform : MonoBehaviour 
{
    public Transform target;

    public void Update()
    {
        if (null != target)
        {
            transform.position = target.position;
            transform.rotation = target.rotation;
        }
    }
}
