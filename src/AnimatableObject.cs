/*
 * Stores Animation references and a string, empty by default, for other scripts.
 */
using UnityEngine;



public class AnimatableObject : MonoBehaviour 
{
    public Animation[] animators;

    public string lastMoveAnim = string.Empty;
}
