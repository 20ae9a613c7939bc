/*
 * Abstract singleton base for the game object that owns global timing and diagnostics: a
 * game-level pause flag, pause-aware delta times, the real-time delta between frames and a set of
 * frame-rate counters. Awake builds the counters and stores the starting real time, and Update
 * advances both each frame, so subclasses overriding them must call the base versions. The UI
 * camera and its fade script are found lazily and cached. Subclasses supply the current camera.
 */
using UnityEngine;

public abstract class SyberioGame : SyberioExplicitSingletonComponent<SyberioGame>  {

	
	public SyberioUtils.AssetQualityLevel TestAssetQualityLevel = SyberioUtils.AssetQualityLevel.High;


	public const int NumPerfCounters = 6;
	
	public static bool Paused
	{
		get
		{
			// Reports false when no instance exists.
			return SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && SyberioExplicitSingletonComponent<SyberioGame>.Instance.paused;
		}

	}

	public static float RealtimeDelta
	{
		// Measured with real time between Update calls, so it keeps advancing when Time.timeScale
		// is zero; zero without an instance.
		get { return SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists ? SyberioExplicitSingletonComponent<SyberioGame>.Instance.realtimeDelta : 0f; }
	}

	public static float DeltaTime
	{
		// Zero while the game's own pause flag is set, independent of Time.timeScale.
		get { return SyberioGame.Paused ? 0 : Time.deltaTime; }
	}

	public static float FixedDeltaTime
	{
		get { return SyberioGame.Paused ? 0 : Time.fixedDeltaTime; }
	}
	
	[HideInInspector]
	public byte[] CountersData;
	
	public Camera UICamera
	{
		get
		{
			// Searches by the UICamera tag while the cache is null, so each access repeats the
			// search until a tagged camera exists.
			if (this.uiCamera == null)
			{
				GameObject uiCameraGameObject = GameObject.FindWithTag("UICamera");
				if (uiCameraGameObject != null)
				{
					this.uiCamera = uiCameraGameObject.GetComponent<Camera>(); 
				}
			}
			
			return this.uiCamera;
		}
	}
	
	public PerformanceCounters[] PerfCounter
	{
		get { return this.intervalCounters; }
	}
	//WorkAround
	public BsFadeInOut FadeScript
	{
		get
		{
			// Depends on UICamera; stays null and is retried on later access if no camera or no
			// BsFadeInOut on it is found.
			if (this.fadeScript == null)
			{
				Camera cam = this.UICamera;
				if (cam != null)
					this.fadeScript = cam.GetComponent<BsFadeInOut>();
			}
			
			return this.fadeScript;
		}
	}
	
	[HideInInspector]
	public byte[] CameraHash;

    public static float LastApplicationPauseTime
    {
        get;
        private set;
    }

    public static float LastApplicationUnpauseTime
    {
        get;
        private set;
    }

    public static float LastApplicationLostFocusTime
    {
        get;
        private set;
    }

    public static float LastApplicationGainedFocusTime
    {
        get;
        private set;
    }

	public string GameVersion;

    public bool SuppressSave;

    public abstract Camera CurrentCamera { get;}

	public override void Awake()
	{
        prevRealtime = Time.realtimeSinceStartup;

		this.intervalCounters = new PerformanceCounters[NumPerfCounters];
		// Fills slots 1 to 5 with counters whose sampling interval in seconds equals the slot
		// index; Update steps the same range.
		for(int i=1; i < NumPerfCounters;i++)
		{
			this.intervalCounters[i] = new PerformanceCounters(i);
		}
		base.Awake();
	}
	
	public virtual void Update()
	{
        this.realtimeDelta = Time.realtimeSinceStartup - prevRealtime;
        prevRealtime = Time.realtimeSinceStartup;

		for (int i = 1; i < NumPerfCounters; i++)
		{
			this.intervalCounters[i].Update();
		}
	}

	public virtual void SetPaused(bool isPaused)
	{

		this.paused = isPaused;

	}

    public virtual void OnApplicationPause(bool paused)
    {
        Debug.Log("Application paused: " + paused);

        // Unity passes true when the application is paused and false when it resumes; both times
        // use real time since startup.
        if (paused)
            LastApplicationPauseTime = Time.realtimeSinceStartup;
        else
            LastApplicationUnpauseTime = Time.realtimeSinceStartup;
    }

	public class PerformanceCounters
	{
		public PerformanceCounters(float interval)
		{
			this.updateInterval = interval;
			this.timeleft = this.updateInterval;
            this.lastSample = Time.realtimeSinceStartup;
		}
		
		private float accum = 0;
		private int frames = 0;
		private float timeleft = 1.0f;
		
		//getters
		public float AvgFPS
		{
			get { return this.fps; }	
		}
		private float fps = 15f;
		
		public float SpikeFPS
		{
			get { return this.spikeFps; }
		}
		
		public float AvgMS
		{
			get { return this.mpf; }	
		}
		private float mpf = 0;
		
		public float SpikeMS
		{
			get { return this.spikeMpf; }
		}
		private float spikeFps = 0;
		private float spikeMpf = 0;
		
		private float lastSample = 0f;
		private float maxSample = 0f;
		
		private int gotIntervals = 0;
		
		private float updateInterval = 1f;
		
		public void Update()
		{
			this.frames++;
			//is this a spike
			float time = Time.realtimeSinceStartup;
			float deltaTime = time - this.lastSample;
			this.lastSample = time;
			
			if( deltaTime > this.maxSample) this.maxSample = deltaTime;
			
			this.timeleft -= deltaTime;
			// The average is the mean of per-frame rates, not frames over elapsed time: frames of
			// 0.02 s and 0.04 s add 50 and 25, giving 37.5 fps and about 26.7 ms.
			this.accum += ( 1.0f / deltaTime);
			
			// Once the interval's real time has elapsed, the averages and the worst frame of the
			// interval are published and the accumulators reset.
			if(this.timeleft <= 0.0f)
			{
				this.fps = this.accum / this.frames;
				this.mpf = (1.0f / this.fps) * 1000;
				
				
				this.timeleft = this.updateInterval;
				this.accum = 0f;
				this.frames = 0;
				this.gotIntervals++;
				
				
				// The spike is the longest single frame of the interval, so a 0.1 s frame gives 10
				// fps and 100 ms.
				this.spikeFps = 1f / this.maxSample;
				this.spikeMpf = this.maxSample * 1000;
				this.maxSample = 0;
			}
			
			
		}
	}
	
	private float realtimeDelta;

    private float prevRealtime;
	
	private PerformanceCounters[] intervalCounters;
	
	private bool paused;
	
	private Camera uiCamera;
	
	//WorkAround
	private BsFadeInOut fadeScript;
}
