/*
 * On Awake, moves the object to world height zero and resets its scale.
 */
using UnityEngine;

public class RepositionPostLM : MonoBehaviour {
    void Awake() {
        Vector3 tmpP = transform.position;
        tmpP.y = 0.0f;
        transform.position = tmpP;
        transform.localScale = Vector3.one;
    }
}
