/*
 * Loops a set of objects along scrollTransform's forward axis at scrollSpeed units per second.
 * Each object jumps back to its recorded start position once it is travelDistance away from it.
 * Start records each object's world start position and sets whether it begins active. EndScene
 * loads nextSceneName directly.
 */
using System;
using UnityEngine;

public class BsTrainMenuEvents : MonoBehaviour 
{
    [Serializable]
    public class ScrollingObject
    {
        public GameObject gameObject;
        public bool activeAtStart;
        public float travelDistance;

        private Vector3 startingPosition;
        public Vector3 StartingPosition
        {
            get { return startingPosition; }
            set { startingPosition = value; }
        }
    }

    public BsSceneController sceneController;
    public string nextSceneName;
    public Transform scrollTransform;
    public ScrollingObject[] scrollingObjects;

    public float scrollSpeed = 10f;

	// Use this for initialization
	void Start () 
    {
        if (scrollingObjects != null)
        {
            for (int i = 0; i < scrollingObjects.Length; i++)
            {
                if (scrollingObjects[i] != null)
                {
                    // The start position must be recorded before the first Update, because both
                    // the wrap distance and the snap-back use it.
                    scrollingObjects[i].StartingPosition = scrollingObjects[i].gameObject.transform.position;
                    scrollingObjects[i].gameObject.SetActiveRecursively(scrollingObjects[i].activeAtStart);
                }
            }

        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (scrollingObjects != null)
        {
            for (int i = 0; i < scrollingObjects.Length; i++)
            {
                // Without a scrollTransform nothing moves.
                if (scrollingObjects[i] != null && scrollTransform != null)
                {
                    // Example: at speed 10 with a 0.1 s frame an object moves 1 unit. With
                    // travelDistance 50 it snaps back after about 5 seconds, and any overshoot
                    // past 50 is dropped.
                    scrollingObjects[i].gameObject.transform.localPosition += scrollTransform.forward * scrollSpeed * Time.deltaTime;
                    // The move is applied to localPosition but measured in world position, so the
                    // two only agree when the parent does not rotate or scale the object.
                    float distanceTraveled = Vector3.Distance(scrollingObjects[i].StartingPosition, scrollingObjects[i].gameObject.transform.position);
                    if (distanceTraveled >= scrollingObjects[i].travelDistance)
                    {
                        scrollingObjects[i].gameObject.transform.position = scrollingObjects[i].StartingPosition;
                    }
                }
            }
        }
	}

    public void EndScene()
    {
        Application.LoadLevel(nextSceneName);
    }
}
