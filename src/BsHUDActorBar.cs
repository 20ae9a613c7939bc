/*
 * Holds references to two progress bars, immediate and trailing; its Start and Update are empty.
 */
using P31RestKit;
using UnityEngine;

public class BsHUDActorBar : MonoBehaviour
{
    public UIProgressBar immediate;
    public UIProgressBar trailing;

    void Start()
    {
    }

    void Update()
    {
    }
}
