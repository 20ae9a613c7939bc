using UnityEngine;

//! Handles 
//! Hitstops or Slow motion manipulation for certain events.
//! Smooth transitions handled via duration, entry, and exit entities.
//! Rate of change of motion managed by duration and entry/exit rates of change in second.
public class SlowMotionHandler
{
    public bool DisableSlowMotion; //!< Disables SlowMo

    /// <summary>
    /// The setter ignores values below 1, so fast-forward can never slow time; assigning 1 returns
    /// it to normal speed.
    /// </summary>
    public float FFWD {	//!< Rate of Fast Forward (Writing directly will bypass limits), but can be used to reset fastforward rate to 1.
        get { return fastForwardScale; }
        set
        {
            if (value >= 1.0f)
                fastForwardScale = value;
        }
    }

    public void Update() {
        //  Deltatime
        float deltaTime = Time.deltaTime;

        // A timestep set through Set(float) is held as is: no duration countdown, no ramping and
        // no fast-forward multiply until the other Set or Reset runs.
        if (staticTimestep) {
            return;
        }

        // While paused, duration and ramp are frozen, and Time.timeScale is left as the pause
        // logic set it.
        if (SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused) {
            return;
        }

        //  Duration
        float timeScaleAdjustment = FFWD;

        //! Checking if remaining duration is present
        if (remainingDuration > 0.0) {
            // Uses the scaled deltaTime, so remaining duration drains more slowly while slowed
            // down.
            remainingDuration -= deltaTime;
            if (remainingDuration <= 0.0f) {
                // When the duration expires, ramps back to normal speed using the exit rate given
                // to the earlier Set call.
                Set(1.0f, 0.0f, exitRate, exitRate);
            }
        }

        //! Managing decelerations/accelerations 
        if (desiredTimestep > 0.0 && Mathf.Abs(currentSlowMoTimeScale - desiredTimestep) > 0.00001f) {
            //! Decelerating/accelerating
            if (rateOfChange > 0.00001f) {
                // The step is divided by the current scale, so ramping gets faster as time slows;
                // at scale 0.5, rate 2 and deltaTime 0.01, the step is 0.04.
                if (desiredTimestep < currentSlowMoTimeScale) {
                    //! Adjusting thing
                    currentSlowMoTimeScale -= deltaTime / currentSlowMoTimeScale * rateOfChange;
                    //! Checking against boundaries
                    if (currentSlowMoTimeScale <= desiredTimestep) { //<! Desired time scale reached
                        currentSlowMoTimeScale = desiredTimestep;
                    }
                }
                //! Decelerating / accelerating
                if (desiredTimestep > currentSlowMoTimeScale) {
                    //! Adjusting 
                    currentSlowMoTimeScale += deltaTime / currentSlowMoTimeScale * rateOfChange;
                    if (currentSlowMoTimeScale >= desiredTimestep) {
                        currentSlowMoTimeScale = desiredTimestep;
                    }
                }
            }
            else //! Cheap instantaneous deceleration/acceleration
            {
                // A rate of 0 or less from Set means an instant jump to the target.
                currentSlowMoTimeScale = desiredTimestep;
            }

            //! No change.
            if (currentSlowMoTimeScale == 1.0f) {
                // Once back at 1 the target is cleared, so the ramp block stops running until the
                // next Set.
                desiredTimestep = -1.0f;
            }
        }

        // Apply scalar
        timeScaleAdjustment *= currentSlowMoTimeScale;

        // Apply to the world
        if (timeScaleAdjustment != Time.timeScale) {
            // Only written when it changes, so the LOD bias update below also runs only on change.
            Time.timeScale = timeScaleAdjustment;
            // using scaled Time to adjust quality setting
            var lodBias = timeScaleAdjustment < 1.0f
                ? PlatformQualitySettings.LODBias + 0.5f
                : PlatformQualitySettings.LODBias;
            if (QualitySettings.lodBias != lodBias)
                QualitySettings.lodBias = lodBias;
        }
    }

    /// <summary>
    /// rateIn is seconds for the transition and is stored inverted; rateIn 0.5 gives rateOfChange
    /// 2. Duration 0 means the scale stays until changed.
    /// </summary>
    public void Set(float timestep, float duration, float rateIn, float rateOut) {
        desiredTimestep = timestep;
        remainingDuration = duration;
        rateOfChange = rateIn > 0.00001f ? 1.0f / rateIn : 0.0f;
        exitRate = rateOut;
        staticTimestep = false;
    }

    /// <summary>
    /// Applies the scale at once and locks it; Update will not touch Time.timeScale until
    /// Set(timestep, ...) or Reset is called.
    /// </summary>
    public void Set(float timestep) {
        staticTimestep = true;
        desiredTimestep = timestep;
        Time.timeScale = desiredTimestep;
    }

    /// <summary>
    /// Clears the lock and fast-forward, then snaps instantly back to normal speed with no
    /// duration.
    /// </summary>
    public void Reset() {
        staticTimestep = false;
        fastForwardScale = 1.0f;
        Set(1.0f, 0.0f, 0.0f, 0.0f);
    }

    //! Set when determined to be static. (Cannot be accelerated or decelerated).
    private bool staticTimestep;   //Deeper encapsulation.
    private float remainingDuration;

    /// <summary>
    /// A value of -1 means no target; Update skips ramping while this is not positive.
    /// </summary>
    private float desiredTimestep = -1.0f;
    private float currentSlowMoTimeScale = 1.0f;
    private float fastForwardScale = 1.0f;

    private float rateOfChange;

    private float exitRate;
}
