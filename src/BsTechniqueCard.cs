/*
 * Drives one card of a fanned hand in front of the UI camera. FanOut computes and stores the
 * card's resting pose (DefaultPos, DefaultRot) and its hiding spot (HidePos), then animates the
 * card in; ReturnToHand and Hide later read those stored values, so FanOut must run before either.
 * AnimateToCenter enlarges the card toward a given object. Burn hands the card to the burn
 * controller, and Update then moves the particles down the card until the fire ends.
 */
using UnityEngine;

public class BsTechniqueCard : MonoBehaviour
{
    const float	bigScale = 0.6f;
    /// <summary>
    /// defaultScale is also passed as the position-animation duration in ReturnToHand and Hide, so
    /// changing it changes those timings (0.4 s now).
    /// </summary>
    const float defaultScale = 0.4f;
    
    public BurnAwayController	BurnController;
    public GameObject			Card;
    public GameObject			BurnNull;
    public ParticleEmitter		BurnParticles;
    public UIButton3D			Button;
    private bool				Burning = false;
    private Vector3				DefaultPos;
    private Vector3				HidePos;
    private Quaternion			DefaultRot;
    private Quaternion			NormalRot;
    private Camera				UICamera;
    public GestureShape			Shape { get; private set; }
    public Collider				CardCollider { get; private set; }
    public bool					FacingForward { get; private set; }
    private Vector3				BurnParticlesStart;
    private Vector3				BurnParticlesEnd;
    private Transform			DefaultParticleParent;
    /// <summary>
    /// Used only as a multiplier on bigScale in AnimateToCenter; left at its default of 0, the card
    /// animates to zero size.
    /// </summary>
    public float				ScaleValue { get; set; }
    

    private void Awake()
    {
        // An object tagged UICamera must exist when Awake runs.
        UICamera = GameObject.FindGameObjectWithTag("UICamera").camera;
        NormalRot = transform.localRotation;
        transform.localScale = new Vector3(defaultScale, defaultScale, defaultScale);
        CardCollider = Card.collider;
        // The card starts inactive; Hide returns it to this state once its scale animation ends.
        gameObject.SetActiveRecursively(false);
        // These are world-direction offsets taken at Awake but later used as local positions under
        // the card. With an unrotated card, start is (0, 0.75, 0.05) and end is (0, -0.75, 0.05).
        BurnParticlesStart = transform.TransformDirection (Vector3.forward) * 0.05f + transform.TransformDirection (Vector3.up) * 0.75f;
        BurnParticlesEnd = transform.TransformDirection (Vector3.forward) * 0.05f + transform.TransformDirection (Vector3.down) * 0.75f;
    }
    
#region Update functions
    
    /// <summary>
    /// While burning and on fire, the particles slide from top to bottom with BurnProgress (0.5
    /// puts them at y = 0). Once the fire is out, emission stops and the particles go back to the
    /// parent saved in Burn.
    /// </summary>
    private void Update()
    {
        if (BurnController != null && BurnParticles != null)
        {
            if (Burning == true)
            {
                if (BurnController.OnFire == true)
                {
                    BurnParticles.transform.localPosition = Vector3.Lerp(BurnParticlesStart, BurnParticlesEnd, BurnController.BurnProgress);
                }
                else if (BurnParticles.emit == true)
                {
                    BurnParticles.emit = false;
                    Burning = false;
                    BurnParticles.transform.parent = DefaultParticleParent;
                }
            }
        }
    }
#endregion Update functions

#region Transition functions
    
    /// <summary>
    /// HandPosition runs from 0 to HandSize - 1; the angle formulas divide by HandSize - 1.
    /// </summary>
    public void FanOut(int HandPosition, int HandSize, bool FacingForward)
    {
        this.FacingForward = FacingForward;

        //calculate position and rotation
        float zOffset = 0.5f;           
        // Each later card sits 0.01 further from the camera.
        zOffset += (float)HandPosition * 0.01f; //make sure everything is ordered correctly by depth  
        Vector3 bottomMostPoint		= UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2.0f, -300f, zOffset));
        Vector3 centerPoint			= UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2.0f, 100f, zOffset));
        Vector3 radiusEnd			= UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2.0f, 115f, zOffset));
        float radius				= Vector3.Distance(bottomMostPoint, centerPoint); // this has the exact length of the arc
        float maxYOffsetAmount		= Vector3.Distance(radiusEnd, centerPoint); //this is the extreme Y offset for position
        // With HandSize 6, position 0 gives maxAngle 115 and rotation 110; position 5 gives 65 and
        // 70.
        float maxAngle				= 115 - 50.0f / (HandSize - 1) * HandPosition; // this is the starting angle for each gesture 
        float maxRotationAngle      = 110 - 40.0f / (HandSize - 1) * HandPosition;  // this is the maximum rotation
        // Doubling x makes the fan an ellipse twice as wide as it is tall.
        Vector3 normal				= new Vector3(Mathf.Cos(maxAngle * Mathf.Deg2Rad) * 2.0f, Mathf.Sin(maxAngle * Mathf.Deg2Rad), 0.0f);
        DefaultPos					= bottomMostPoint + normal * radius;
        // Rises from 0 at the ends to 1 in the middle. With HandSize 5 (half = 2), positions 0, 2
        // and 4 give 0, 1 and 0.
        float maxAmtOffsetAngle     = 1.0f - Mathf.Abs(1.0f - ((float)HandPosition / ((float)((HandSize - 1) / 2.0f))));
        DefaultPos.y				+= maxAmtOffsetAngle * maxYOffsetAmount; 
        DefaultRot					= Quaternion.AngleAxis(maxRotationAngle - 90.0f, Vector3.forward);
        if (FacingForward == true)
        {
            DefaultRot *= Quaternion.AngleAxis(180.0f, Vector3.up);
        }
        HidePos						= DefaultPos;
        // The hide spot lies 1.5 radii below the resting spot.
        HidePos.y					-= radius * 1.5f;

        //switch from position based on the camera to position relative to our parent
        this.transform.position							= DefaultPos;
        // Setting the world rotation and then reading localRotation stores DefaultRot relative to
        // the parent. DefaultPos stays in world space and is converted at each use.
        this.transform.rotation		    				= DefaultRot;
        DefaultRot										= this.transform.localRotation;
        Quaternion CornerRotation						= Quaternion.AngleAxis(-90.0f, Vector3.forward);
        if (FacingForward == true)
        {
            CornerRotation *= Quaternion.AngleAxis(180.0f, Vector3.up);
        }
        this.transform.rotation		    				= CornerRotation;
        // The same conversion turns the start rotation into a local rotation.
        CornerRotation									= this.transform.localRotation;
        this.transform.localScale						= new Vector3(defaultScale, defaultScale, defaultScale);
        
        Vector3 rightWorldPoint							= bottomMostPoint + Vector3.right * radius;
        
        // Duration is 1.0 - 0.1 * HandPosition: 1.0 s for position 0, 0.5 s for position 5.
        AnimatePosition.Do(				gameObject, EZAnimation.ANIM_MODE.FromTo, transform.parent.InverseTransformPoint(rightWorldPoint), transform.parent.InverseTransformPoint(DefaultPos), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BackOut), 1.0f - (0.1f * HandPosition), 0.0f);
        AnimateRotation.Do(				gameObject, EZAnimation.ANIM_MODE.FromTo, CornerRotation.eulerAngles, DefaultRot.eulerAngles, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BackOut), 1.0f - (0.1f * HandPosition), 0.0f);
        CardCollider.enabled			= true;
    }
    
    public void AnimateToCenter(GameObject centerObject)
    {
        Vector3 convertedPosition			= transform.parent.InverseTransformPoint(centerObject.transform.position);
        // Keeps the card's own depth so the hand ordering from FanOut is kept.
        convertedPosition.z					= transform.localPosition.z;
        AnimatePosition.Do(					gameObject, EZAnimation.ANIM_MODE.To, convertedPosition, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 0.5f, 0);
        AnimateRotation.Do(					gameObject, EZAnimation.ANIM_MODE.To, NormalRot.eulerAngles, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticInOut), 0.5f, 0);
        AnimateScale.Do(					gameObject, EZAnimation.ANIM_MODE.To, new Vector3(bigScale * this.ScaleValue, bigScale * this.ScaleValue, bigScale * this.ScaleValue), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticInOut), 0.5f, 0);
    }
    
    public void ReturnToHand()
    {
        // Reactivates the Card hierarchy and its collider before animating back. Rotation starts
        // after a 0.2 s delay.
        Card.SetActiveRecursively(true);
        CardCollider.enabled				= true;        
        AnimatePosition.Do(					gameObject, EZAnimation.ANIM_MODE.To, transform.parent.InverseTransformPoint(DefaultPos), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExpoOut), defaultScale, 0);
        AnimateRotation.Do(					gameObject, EZAnimation.ANIM_MODE.To, DefaultRot.eulerAngles, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExpoOut), 0.2f, 0.2f);
        AnimateScale.Do(					gameObject, EZAnimation.ANIM_MODE.To, new Vector3(defaultScale, defaultScale, defaultScale), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticInOut), 0.5f, 0);
    }
    
    public void Hide()
    {
        // The collider is disabled at once, but the object is deactivated only when the scale
        // animation's completion callback runs.
        AnimatePosition.Do(					gameObject, EZAnimation.ANIM_MODE.To, transform.parent.InverseTransformPoint(HidePos), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExpoIn), defaultScale, 0);
        AnimateScale.Do(					gameObject, EZAnimation.ANIM_MODE.To, new Vector3(defaultScale, defaultScale, defaultScale), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticInOut), 0.5f, 0, null, (anim) =>
           {
                gameObject.SetActiveRecursively(false);
            });
        CardCollider.enabled				= false; 
    }
    
    public void Burn()
    {
        // Without a burn controller, the card simply hides.
        if (BurnController == null)
        {
            Hide();
        }
        else
        {
            BurnController.OnFire			= true;
            // Saves the particle parent so Update can restore it when the fire ends.
            DefaultParticleParent			= BurnParticles.transform.parent;
            BurnParticles.transform.parent	= transform;
            BurnParticles.transform.localPosition	= BurnParticlesStart;
            BurnParticles.transform.up	= transform.forward;
            BurnParticles.emit				= true;
            // Advances the system by 0.1 s so particles show on the first frame.
            BurnParticles.Simulate(0.1f);           
            Burning							= true;
            CardCollider.enabled			= false;
        }
    }
#endregion Transition functions
    
    public void SetCard(Material cardMaterial)
    {
        // A null material is logged and both materials are left unchanged.
        if (cardMaterial == null)
        {
            Debug.LogError("Trying to create a card null material.");
            return;
        }
        Card.renderer.material			= cardMaterial;
        if (BurnController != null)
        {
            BurnController.burnActiveMaterial			= cardMaterial;
        }
    }
}
