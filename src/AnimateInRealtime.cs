/*
 * Scales every weighted animation state's speed by 1/Time.timeScale so clips play in real time.
 */
using UnityEngine;

public class AnimateInRealtime : MonoBehaviour {
    public 	void Update () {
        foreach (AnimationState anim in animation)
        {
		
            if (anim.weight > 0.00001f && Time.timeScale > 0.00001f)
            {
                anim.speed = 1f / Time.timeScale;
            }
        }
	}
}
