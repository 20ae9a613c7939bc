/*
 * Drives the hold-to-buy indicator. StartPress shows it and plays "holdPurchase" once at speed
 * 1/PurchaseTime, so the clip spans PurchaseTime seconds. Update counts real time and, past
 * PurchaseTime, switches to the looping fill with the release label. EndPress reports whether the
 * hold was long enough and plays a completion or fade clip. Update hides the object once it is not
 * playing and no clip runs.
 */
using UnityEngine;

public class HoldToPurchase : MonoBehaviour
{
    public float PurchaseTime = 1.0f;
    public Vector3 PhoneScale = new Vector3(1.5f, 1.5f, 1.5f);
    public SpriteText Label;

    EZScreenPlacement screenPlacer;

    bool Playing = false;
    bool FadingOut = false;
    float AnimationTime = 0.0f;

    public bool IsPlaying
    {
        get { return Playing; }
    }

    public void Awake ()
    {
        screenPlacer = GetComponent<EZScreenPlacement>();
    }

    public void Update ()
    {        
        if (!FadingOut)
        {
            // Time stops accumulating after EndPress sets FadingOut, so it keeps the value it had
            // at release.
            AnimationTime += SyberioGame.RealtimeDelta;

			if(AnimationTime > PurchaseTime && !animation.IsPlaying("holdPurchaseFillLoop"))
			{
				animation.Play("holdPurchaseFillLoop", AnimationPlayMode.Stop);
				animation["holdPurchaseFillLoop"].wrapMode = WrapMode.Loop;
				// Example: PurchaseTime 2 gives speed 0.5, so one loop lasts 2 seconds.
				animation["holdPurchaseFillLoop"].speed = 1.0f / PurchaseTime;
				if (Label != null) Label.Text = "#RELEASE_TO_BUY#";
			}
        }

        // After EndPress clears Playing, the object deactivates itself as soon as its closing
        // animation finishes.
        if (!Playing && !animation.isPlaying)
        {            
            gameObject.SetActiveRecursively(false);
            FadingOut = false;
        }
    }

    public void Position(int x, int y)
    {
        if (screenPlacer != null)
        {
            // Only x and y change, and the placer's current depth is kept.
            screenPlacer.PositionOnScreen(x, y, screenPlacer.screenPos.z);
        }
    }

    public void StartPress(){
        Debug.Log("Start press");
        if(!gameObject.active)gameObject.SetActiveRecursively(true);
        AnimationTime = 0.0f;
        Playing = true;
        FadingOut = false;
        animation.Stop();
        animation.Play("holdPurchase");
        animation["holdPurchase"].wrapMode = WrapMode.Once;
        animation["holdPurchase"].speed = 1.0f/PurchaseTime;

        if (Label != null) Label.Text = "#HOLD_TO_BUY#";

        // PhoneScale is applied only on non-tablet devices, and the scale is not reset otherwise.
        if (PlatformQualitySettings.InstanceExists && !PlatformQualitySettings.Instance.IsTabletHint)
        {
            transform.localScale = PhoneScale;
        }
    }

    public bool EndPress()
    {
        Playing = false;
        FadingOut = true;
        Debug.Log("End press");
        // This returns true only if the accumulated hold time has reached PurchaseTime.
        if (AnimationTime >= PurchaseTime)
        {
			if(!animation.IsPlaying("holdPurchase"))
			{
            	animation["holdPurchase"].wrapMode = WrapMode.Once;
          		animation.Play("holdPurchase", AnimationPlayMode.Stop);
				// The success clip restarts from 1.0 s into "holdPurchase" instead of from its
				// start.
				animation["holdPurchase"].time = 1.0f;
				animation["holdPurchase"].speed = 1.0f / PurchaseTime;
			}
            return true;
        }
        else
        {
			if(!animation.IsPlaying("holdPurchaseFade"))
			{
	            animation["holdPurchase"].wrapMode = WrapMode.Once;
	           animation.Play("holdPurchaseFade", AnimationPlayMode.Stop);
				animation["holdPurchaseFade"].speed = 1.0f / PurchaseTime;
			}
            return false;
        }
    }
}
