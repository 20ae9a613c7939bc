/*
 * Drives an evil atmosphere from three independent moods and feeds it to AtmosphereController as
 * an Evil-type override. Each mood ramps its own level up or down at a set rate; the proximity
 * mood instead works from the player's distance to EvilObjects. Update takes the highest of the
 * three, optionally pulses it, and pushes the result together with the evil colours and fog end.
 * StartEvilMood and EndEvilMood drive the ramps.
 */
using UnityEngine;

public class BsEvilMoodController : SyberioExplicitSingletonComponent<BsEvilMoodController> 
{
    private static Color PurpleEvilSky = new Color(0.2235f, 0.1412f, 0.2627f);
    private static Color PurpleEvilLighting = new Color(0.4f, 0.3176f, 0.4392f);
    private static Color PurpleEvilFog = new Color(0.0353f, 0.0226f, 0.0431f);

    public Color EvilSkyColor = PurpleEvilSky;
    public Color EvilLightingColor = PurpleEvilLighting;
    public Color EvilFogColor = PurpleEvilFog;
    public float EvilFogEnd = 50f;

    public Transform[] EvilObjects;

    public float ProximityNear = 4f;
    public float ProximityFar = 10f;
    public float maxPulseFrequency = 0.2f;
    private float evilPulseScale = 1f;

    [SerializeField]
    private float usedEvil = 0f;

    [SerializeField]
    private EvilMood[] Mood;

    private float pulseTimer = 0.0f;
    private AtmosphereSettings atmosphere;

    public override void Awake()
    {
        // Base class enforces singleton behavior.
        base.Awake();

        Mood = new EvilMood[(int)MoodType.NumTypes];

        for (int i = 0; i < Mood.Length; ++i)
        {
            Mood[i] = new EvilMood(this, (MoodType)i);
        }

        atmosphere = new AtmosphereSettings();
        atmosphere.type = AtmosphereEffect.Evil;
    }

    void Update()
    {
		if (BsSceneController.InstanceExists && BsSceneController.Instance.Paused)
		{
			return;
		}
		
        // Remembering the previous frame lets one last push go out with intensity 0, which makes
        // the controller drop the Evil slot.
        bool wasEvil = (usedEvil > 0) ? true : false;
        usedEvil = 0;
        float evil = 0f;

        for (int i = 0; i < Mood.Length; ++i)
        {
            evil = Mood[i].Update();
            if (evil > usedEvil)
                usedEvil = evil;
        }

        if (usedEvil > 0 || wasEvil)
        {
            atmosphere.intensity = usedEvil;

            // pulseTimer counts cycles: usedEvil 1 with a maxPulseFrequency of 0.2 advances it 0.2
            // per second, one full cosine swing every 5 seconds, and weaker evil pulses more
            // slowly.
            if (usedEvil > 0 && maxPulseFrequency > 0f)
            {
                pulseTimer += Time.deltaTime * (usedEvil * maxPulseFrequency);
                evilPulseScale = Mathf.Cos(pulseTimer * Mathf.PI * 2);
                // The pulse floor comes from usedEvil through LerpMinMax with ranges 0..1 and
                // 0.2..0.8; the cosine is then passed with ranges -1..1 and floor..1, and the
                // result scales the pushed intensity.
                float min = SyberioUtils.LerpMinMax(usedEvil, 0f, 1f, 0.2f, 0.8f);
                evilPulseScale = SyberioUtils.LerpMinMax(evilPulseScale, -1f, 1f, min, 1f);
                atmosphere.intensity *= evilPulseScale;
            }

            // The colours are copied on every push, so edits to them take effect while a mood
            // runs.
            if (AtmosphereController.InstanceExists)
            {
                atmosphere.sky = EvilSkyColor;
                atmosphere.lighting = EvilLightingColor;
                atmosphere.fog = EvilFogColor;
                atmosphere.fogEnd = EvilFogEnd;

                AtmosphereController.Instance.UpdateAtmosphereSettings(atmosphere);
            }
        }
    }

    public bool IsEvilActive()
    {
        return (usedEvil == 0) ? false : true;
    }

    public void StartEvilMood(MoodType mood, float decayTime, float startEvil, float targetEvil, UpdateMethod method)
    {
        // decayTime is the number of seconds it takes to move Evil by 1.
        Mood[(int)mood].Start(decayTime, startEvil, targetEvil, method);
    }

    public void EndEvilMood(MoodType mood, float decayTime, UpdateMethod method)
    {
        Mood[(int)mood].End(decayTime, method);
    }

    //Different types
    public enum MoodType
    {
        Local,
        Global,
        Proximity,
        /// <summary>
        /// NumTypes only sizes the Mood array and is not a mood itself.
        /// </summary>
        NumTypes
    }

    public enum UpdateMethod
    {
        Linear,
        Sqrt,
        Pow
    }

    //Individual mood class
    [System.Serializable]
    public class EvilMood
    {
        public bool IsActive;
        public float Evil;

        [SerializeField]
        MoodType type = MoodType.NumTypes;

        private float decayDelta = 2F;
        private float maxEvil = 1F;
        private UpdateMethod curUpdateMethod;
        private BsEvilMoodController parent;

        [SerializeField]
        private bool proximityFading = false;
        private float actualEvil;
        private Transform curProximityObject;

        public EvilMood(BsEvilMoodController p, MoodType t)
        {
            parent = p;
            type = t;
            // The proximity mood is live from creation; the others wait for Start.
            IsActive = (type == MoodType.Proximity) ? true : false;
        }

        public void Start(float decayTime, float startEvil, float targetEvil, UpdateMethod method)
        {
            // This is a rate per second: a decayTime of 2 gives 0.5, so Evil goes from 0 to 1 in
            // two seconds, and zero makes the change effectively instant.
            decayDelta = (decayTime == 0) ? 99999f : (1 / decayTime);
            Evil = startEvil;
            maxEvil = targetEvil;
            curUpdateMethod = method;
            IsActive = true;
        }

        public void End(float decayTime, UpdateMethod method)
        {
            if (type == MoodType.Proximity)
            {
                proximityFading = true;
            }
            // A negative time gives a negative rate while keeping the current Evil and ceiling,
            // e.g. a decayTime of 4 yields -0.25 per second.
            Start(-decayTime, Evil, maxEvil, method);
            if (decayTime == 0)
            {
                // Start would turn 0 into +99999, so the sign is forced here for an instant drop.
                decayDelta = -99999f;
            }
        }

        public float Update()
        {
            if (IsActive)
            {
                // While not fading, the proximity mood sets Evil from distances instead of
                // ramping.
                if (type == MoodType.Proximity && !proximityFading)
                {
                    UpdateProximityMethod();
                }
                else
                {
                    Evil += Time.deltaTime * decayDelta;
                    // Clamped to 0..maxEvil, so a ramp stops at the target passed to Start.
                    Evil = Mathf.Clamp(Evil, 0, maxEvil);

                    if (Evil == 0)
                    {
                        // After a proximity fade reaches 0, the rate flips back to positive and
                        // distance tracking resumes next frame; the other moods simply switch off.
                        if (proximityFading)
                        {
                            proximityFading = false;
                            decayDelta *= -1;
                        }
                        else
                        {
                            IsActive = false;
                        }
                    }
                }

                // For an Evil of 0.25, Linear gives 0.25, Pow 0.0625 and Sqrt 0.5; while inactive
                // the last value is returned, which is 0 because deactivation only happens at Evil
                // 0.
                if (curUpdateMethod == UpdateMethod.Linear)
                {
                    actualEvil = Evil;
                }
                else if (curUpdateMethod == UpdateMethod.Pow)
                {
                    actualEvil = Evil * Evil;
                }
                else if (curUpdateMethod == UpdateMethod.Sqrt)
                {
                    actualEvil = Mathf.Sqrt(Evil);
                }
            }

            return actualEvil;
        }

        private void UpdateProximityMethod()
        {
            Transform localMax = null;
            Transform[] eObj = parent.EvilObjects;
            Transform newTarget = null;

            // Squared distances avoid a square root for each object.
            float min2 = parent.ProximityNear * parent.ProximityNear;
            float max2 = parent.ProximityFar * parent.ProximityFar;

            float prevEvil = Evil;
            Evil = 0;

            if (eObj != null && PlayerController.InstanceExists)
            {
                for (int i = 0; i < eObj.Length; ++i)
                {
                    newTarget = eObj[i];

                    if (null != eObj[i])
                    {
                        if (newTarget.gameObject.active == true)
                        {
                            Vector3 toPlayer = newTarget.position - PlayerController.Instance.transform.position;
                            // Height is ignored, so only horizontal distance counts.
                            toPlayer.y = 0;
                            float d2 = toPlayer.sqrMagnitude;
                            // LerpMinMax is given the squared distance with the near..far range
                            // and 1..0, and Evil keeps the strongest result among active objects.
                            float localEvil = SyberioUtils.LerpMinMax(d2, min2, max2, 1f, 0f);

                            if (localEvil > Evil)
                            {
                                Evil = localEvil;
                                localMax = newTarget;

                                // No value can exceed 1, so the scan stops early.
                                if (Evil == 1.0f)
                                {
                                    break;
                                }
                            }
                        }
                        else if (newTarget == curProximityObject)
                        {
                            // The object driving this mood went inactive, so the previous level is
                            // restored and faded out at the current rate: End(1/decayDelta) makes
                            // the new rate -decayDelta, e.g. 2 becomes -2.
                            Evil = prevEvil;
                            End(1f / decayDelta, curUpdateMethod);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Missing object in EvilObjects array", parent);
                    }
                }
            }

            // Remembers which object gave the maximum, so the next frame can tell if that object
            // has been deactivated.
            curProximityObject = localMax;
        }
    }
}
