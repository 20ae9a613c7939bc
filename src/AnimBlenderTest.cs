/*
 * Cycles through a list of animation names on a timer while submit is on. Each step hands the next
 * name, with the inspector-set speed, offsets, loop, blend and curve options, to the
 * AnimationBlender on the same object.
 */
using UnityEngine;
public class AnimBlenderTest : MonoBehaviour
{
    AnimationBlender blender;
    public bool submit = false;

    public string[] anims;

    float lastUpdateTime;
    int index = 0;

    public float timeout = 0.2f;
    public float speed = 1.0f;
    public float blendTime = 0.5f;
    public float startOffset = 0.0f;
    public float endOffset = 0.0f;

    public bool loopAnim = false;
    public bool stopBlend = false;
    public bool blendToSelf = true;
    public AnimationBlendCurve curveType = AnimationBlendCurve.EaseIn;

    void Start()
    {
        blender = GetComponent<AnimationBlender>();
    }

    void Update()
    {
        if (submit && Time.time > lastUpdateTime + timeout && anims.Length > 0)
        {
            lastUpdateTime = Time.time;
            // The index is advanced before it is used, so the first blend goes to anims[1]. With
            // three names the order is 1, 2, 0, 1. With one name it stays at 0.
            index = (index + 1) % anims.Length;

            blender.BlendTo(anims[index], speed, startOffset, endOffset, loopAnim, blendTime, stopBlend, blendToSelf, curveType);
        }
    }
}
