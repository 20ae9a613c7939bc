/*
 * Drives a quick-time-event camera. On Start it finds an animated child under a named root of the
 * QTE camera-animation object, then plays or cross-fades a clip on every animator of that object.
 * On each Update it pins the combat camera to that child. Blending comes from the clip recorded in
 * the shared lastMoveAnim, and that clip's time is advanced by hand per animator in blendTiming.
 * Start must run before Update, because Update reads the objects and timing that Start sets up.
 */
using UnityEngine;
using System.Collections.Generic;


// CMAQTECameraAnim: Plays an animation for a child of a  "roots" child under the CameraAnimations transform
// and then blends from whatever the player's animation was
// to whatever we should be now, we must define a start and end time to help with the blending (this is
// NOT the normal framework for most moves, which end after an animation has completed).
//

public class CMAQTECameraAnim : CombatMoveAction
{
    protected AnimatableObject animatableObject;
    protected Transform animatedChild; // the target 
    protected CombatCamera combatCamera;


   
    protected string anim; // clip anim
    protected string rootName;
    protected string childName;
    protected float animSpeed;
    protected int startFrame;
    /// <summary>
    /// Filled from the endOffset argument. It is the frame where playback is taken to stop when the
    /// duration is computed, not a count of blend frames.
    /// </summary>
    protected int idleBlendFrames;
    protected bool isIdleBlending;
    protected float startTime;
    protected float endTime;
    protected bool doBlend;

    /// <summary>
    /// When set, the blend source clip is held at the time it had at Start instead of advancing.
    /// </summary>
    protected bool blendFrozen;
    protected int blendFrames;
    protected float blendTime;
    protected float maxDur;
    protected bool isBlending;
    protected string blendSourceAnim;
    /// <summary>
    /// Holds one entry per animator, in animator order: the time to pose the blend source clip at,
    /// or 0 for animators with no blend.
    /// </summary>
    protected List<float> blendTiming = new List<float>();
    private bool loop;

	public CMAQTECameraAnim( string rootName, string childName, string animationName, float speedScale = 1.0f,
                             int startOffset = 0, int endOffset = 0, bool blendAnim = true, bool finishAnim = true, int blendFramesOverride = 3, bool freezeBlend = false, bool loop = false)
	{

        this.rootName = rootName;
        this.childName = childName;
        anim = animationName;
        animSpeed = speedScale;
        startFrame = startOffset;
        idleBlendFrames = endOffset;
        doBlend = blendAnim;
        isBlocking = finishAnim;
        blendFrames = blendFramesOverride;
        blendFrozen = freezeBlend;

        this.loop = loop;


    }

    public override float Start( ActorController ctrl2 )
    {   
         Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
   
        if (mainCam == null)
        {
            Debug.LogError( "Camera.main == null ");
            return base.Start( ctrl2 );
        }

        combatCamera = mainCam.GetComponent<CombatCamera>();
        

        if (QuickTimeEventController.CameraAnimations != null)
        {
            Transform root = QuickTimeEventController.CameraAnimations.transform.FindChild(rootName);
            animatableObject = root.GetComponentInChildren<AnimatableObject>();
            animatedChild = animatableObject.transform.FindChild(childName); 

            if( SyberioExplicitSingletonComponent<QuickTimeEventController>.InstanceExists )
                SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.lastQTECameraPos = animatedChild;

        }
        else
			Debug.LogError( "Child not found");

        

        maxDur = 0.0f;
        blendTiming.Clear();
        isBlending = false;
        isIdleBlending = false;

 
        // Each time is a frame count times frameTime times speed. For example, startOffset 6,
        // endOffset 36, frameTime 1/30 and speed 2 give startTime 0.4 and endTime 2.4 seconds of
        // clip time.
        startTime = startFrame * move.frameTime * animSpeed;
        endTime = idleBlendFrames * move.frameTime * animSpeed;
        blendTime = blendFrames * move.frameTime * animSpeed;

        for( int i = 0; i < animatableObject.animators.Length; ++i )
        {
            
            bool foundBlendAnim = false;
            
            if (animatableObject.animators[i].animation[anim]!= null)  
            {
                // An animator already looping this clip is left running untouched. Any other
                // animator has the clip rewound to startTime and restarted.
                if( !animatableObject.animators[i].IsPlaying( anim ) || animatableObject.animators[i].animation[anim].wrapMode != WrapMode.Loop)
                { 
                    animatableObject.animators[i].animation[anim].time = startTime;
                    animatableObject.animators[i].animation[anim].speed = animSpeed;

                    if( loop)
                        animatableObject.animators[i].animation[anim].wrapMode = WrapMode.Loop;


                    // Dividing clip time by speed gives real seconds: (2.4 - 0.4) / 2 = 1.0 s in
                    // the example above. With both offsets at their default of 0 this is 0, so the
                    // clip is simply played and Start returns 0.
                    float playDur = animSpeed == 0.0f ? 0.0f : ( endTime - startTime ) / animSpeed;
                    if( playDur > maxDur )
                        maxDur = playDur;

                    // The cross-fade never lasts longer than the playback itself. For example, 3
                    // blend frames at 1/30 s and speed 1 give 0.1 s.
                    float blendToTime = System.Math.Min( playDur, blendTime );

                   
                    // Playback of 0.04 s or less skips blending and uses a plain Play instead.
                    if (doBlend && playDur > 0.04f ) // in case anything super brief comes up 
                    {
                        if (anim != animatableObject.lastMoveAnim && animatableObject.animators[i].animation[animatableObject.lastMoveAnim] != null )
                        {
                            blendSourceAnim = animatableObject.lastMoveAnim;

                            // A source clip that is not playing is enabled at its end pose with
                            // full weight, so the cross-fade has a pose to fade out from.
                            if( !animatableObject.animators[i].IsPlaying( blendSourceAnim ) )
                            {
                                // sub into the last anim at the last normalized time 
                                animatableObject.animators[i].animation[blendSourceAnim].normalizedTime = 1.0f;
                                animatableObject.animators[i].animation[blendSourceAnim].enabled = true;
                                animatableObject.animators[i].animation[blendSourceAnim].weight = 1.0f;
                                animatableObject.animators[i].animation[blendSourceAnim].blendMode = AnimationBlendMode.Blend;
                            }                            

                            isBlending = true;
                            foundBlendAnim = true;
                            // Records the source clip's current time. Update then advances this
                            // value itself each frame.
                            blendTiming.Add( animatableObject.animators[i].animation[blendSourceAnim].time );
                        }

                        // PlayMode.StopAll fades out every other clip on the animator, including
                        // the blend source, over blendToTime.
                        animatableObject.animators[i].animation.CrossFade(anim, blendToTime, PlayMode.StopAll);
                    }
                    else
                    {
                        animatableObject.animators[i].animation.Play(anim);
                    }                     
                   
                }
			}
            // Keeps blendTiming aligned with animator indices: every animator gets exactly one
            // entry, and it is 0 when there is no blend source.
            if( !foundBlendAnim )
                blendTiming.Add( 0.0f );
        }

        // Stored on the shared animatable object, so the next camera animation on it blends from
        // this clip.
        animatableObject.lastMoveAnim = anim;

        base.Start( ctrl2 );
        // Returns the longest play duration across the animators as the action's length.
        return maxDur;
    }




    public override bool Update(ActorController ctrl2, float t)
    {
        bool finished = true;

        // update the blending interpolation (if we're doing it)
        for( int i = 0; i < animatableObject.animators.Length; ++i )
        {
            
            // The source clip's time is set by hand each frame. With blendFrozen it stays put;
            // otherwise it advances by the frame time and is clamped at the clip length.
            if( isBlending && i < blendTiming.Count && animatableObject.animators[i].animation[ blendSourceAnim] != null )
            {
                if( !blendFrozen )
                {
                    blendTiming[ i ] += Time.deltaTime;
                    if( blendTiming[ i ] > animatableObject.animators[i].animation[ blendSourceAnim ].length )
                        blendTiming[ i ] = animatableObject.animators[i].animation[ blendSourceAnim ].length;
                }

                animatableObject.animators[i].animation[ blendSourceAnim ].time = blendTiming[ i ];
                                
                // Once any one animator's source clip has faded to near zero weight, blending
                // stops for all animators, because isBlending is a single shared flag.
                if( animatableObject.animators[  i ].animation[ blendSourceAnim ].weight <= 0.00001f )
                    isBlending = false;

            }

            // check to see if the animations are playing 
            if (animatableObject.animators[ i] .IsPlaying(anim) &&
                    animatableObject.animators[i].animation[ anim ].normalizedTime <= 1.0f  )
            {
                // The loop breaks at the first animator still playing the clip, so later
                // animators' blend timing is not advanced on that frame.
                finished = false;
                break;
            }

        }



        // The camera takes the child's position and the child's rotation turned 180 degrees about
        // the child's own up axis, so it faces the opposite way from the child.
        Quaternion childRotation = animatedChild.rotation;
        Quaternion rotateForBackHead = Quaternion.AngleAxis(180.0f, Vector3.up);
        Quaternion newRotation = childRotation * rotateForBackHead;

        combatCamera.transform.position = animatedChild.position;
        combatCamera.transform.rotation = newRotation;

       
        // Done when every animator has stopped or passed the end of the clip, or when the move's t
        // has reached its end.
        return (finished) || t >= 0.99999f;

    }
}
