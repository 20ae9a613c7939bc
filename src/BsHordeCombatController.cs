/*
 * Runs horde-mode combat by turning settings loaded through the CMS client into a per-wave list of
 * allowed wave layouts. Each time difficulty is set it picks one layout by weight, rebuilds the
 * spawn points, and tunes delays, boss flags and mood for that wave. CurrentWave is the zero-based
 * counter shared with the scene controller, which calls PrepareForNextWave after each wave to
 * advance it and to roll whether a blue star will appear. During combat DoCombatProgression
 * reports survival time and, after a random delay, attaches the star to a living enemy. Enemy
 * deaths add kill metrics and boss bonuses through the scene controller.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * The combat controller for horde mode.
*/
public class BsHordeCombatController : BsCombatController
{
    [System.Serializable]
    public class HordeWave : Wave
    {
    }
    
	[System.Serializable]
	public class HordeWaveSettings
	{
		/// <summary>
		/// Spawn positions on the ground plane; x becomes world x and y becomes world z, with
		/// height 0.
		/// </summary>
		public SyberioUtils.SerializableVector2[] SpawnLocations;
		public string[] bossNames;
		/// <summary>
		/// MinWave and MaxWave are inclusive bounds on the wave index counted within its kind: boss
		/// waves count only boss waves, normal waves only normal waves.
		/// </summary>
		public int MinWave = 0;
		public int MaxWave;
		public HordeWave[] WaveSettings;
		
		/// <summary>
		/// Relative weight for the random pick among the settings valid for one wave; an entry with
		/// weight 0 is never picked.
		/// </summary>
		public int SelectionWeight = 10;
	}
	
    [System.Serializable]
    public class HordeCombatSettings
    {
		public HordeWaveSettings[] Waves;
		public HordeWaveSettings[] BossWaves;
        /// <summary>
        /// Every Nth one-based wave is a boss wave; with 5, waves 5, 10 and 15 are boss waves.
        /// </summary>
        public int BossWaveIntervals = 5;
        public float CorruptWaveDamageLinearModifier = 0.1f;
		public float CorruptWaveDamageMulModifier = 0.1f;
		public int ActorModWeightWaveModifier = 1;
        public float FirstWaveDelay = 4.0f;
        public float NormalWaveDelay = 2.0f;
        public float BossWaveDelay = 2.0f;
		public float NormalWavePostDelay = 1f;
		public float BossWavePostDelay = 2f;
		
		public float EnemyDamageTakenMul = 3f;
		public float EnemyDamageTakenBase = 4f;
		public float EnemyDamageTakenCoeff = .6f;

        public int minComboToScore = 4;
        public int comboScoreScale = 3;
        public int maxComboToScore = 15;
        public int blueStarScoreBonus = 100;
        public int waveCompleteScoreBonus = 250;
        public int bossScoreBonus = 200;
        public int damageScoreScale = 10;
        public float scoreGoldScale = 0.015f;
        
        // blue star lifetime
        public float BlueStarLifetime = 10;
        /// <summary>
        /// Added once per wave to BlueStarLifetime, so negative values shorten star lifetime in
        /// later waves, floored at BlueStarMinLifetime.
        /// </summary>
        public float BlueStarLifetimePerWave = -1.0f;
        public float BlueStarMinLifetime = 3.0f;

        // blue star spawning
        public float BlueStarChance = 0.5f;
        /// <summary>
        /// Upper bound of the random delay before a wave's blue star appears.
        /// </summary>
        public float BlueStarAppearTime = 10.0f;
    }

    private int _currentWave = 0;
    /// <summary>
    /// CurrentWave is zero-based, hence the +1: with BossWaveIntervals 5, CurrentWave 4 gives 5 % 5
    /// == 0, a boss wave.
    /// </summary>
    public bool IsBossWave { get { return (CurrentWave + 1) % HordeSettings.BossWaveIntervals == 0; } }
    public int CurrentWave
    { 
        get { return _currentWave; }
        protected set
        {
            if( _currentWave != value )
            {
                _currentWave = value;
            }
        }
    }
    
    // The increase in wave as corrupt zones
    public int CorruptWaveNumber
    {
        get { 
            // Waves past the end of the precomputed list count as corrupt; with 20 listed waves,
            // CurrentWave 23 gives 3, and any wave up to 20 gives 0.
            int regularWaveCount = AllowableWaves.Count; 
            return (CurrentWave > regularWaveCount ? CurrentWave - regularWaveCount : 0);
        }
    }
    
	protected static string BlueStarOverlayName = "ArenaBlueStars";
    public bool EnableEvilMood = false;

    private HordeCombatSettings hordeSettings = null;
    private float NextWaveEndTime = 0;
    private float LastSpawnTime = 0;
    private int CurrentWaveWeightSum = 0;
    private List<string> BossNames = null;
	private float evilMoodAmount = 0;
    /// <summary>
    /// One entry per one-based wave, index 0 holding wave 1, each listing the layouts valid for
    /// that wave; SetDifficulty builds it once.
    /// </summary>
    private List<List<HordeWaveSettings>> AllowableWaves = null;
	
    /// <summary>
    /// Seconds until this wave's blue star appears; 0 means no star this wave.
    /// </summary>
    private float TimeToBlueStar = 0.0f;
    /// <summary>
    /// Survival time not yet reported to the metrics.
    /// </summary>
    private float SurvivalCounter = 0.0f;

    public override bool CanShowNotificationBar { get { return true; } }
	
	public float EnemyDamageTakenMultiplier { 
		get {
			if( HordeSettings != null )
			{
				// A logistic falloff that starts near 1 + EnemyDamageTakenMul and decays toward 1
				// as waves rise. With the defaults at CurrentWave 4 the exponent is 5*0.6-3 = 0,
				// 4^0 = 1, so the result is 1 + 3*0.5 = 2.5; at CurrentWave 0 it is about 3.9.
				return 1.0f + HordeSettings.EnemyDamageTakenMul * (1.0f / (1.0f + Mathf.Pow(HordeSettings.EnemyDamageTakenBase, (CurrentWave+1)*HordeSettings.EnemyDamageTakenCoeff-3.0f)));
			}
			return 1.0f;
		}
	}
	
    // Call to change on blue star generation
    public float BlueStarDropChanceModifier { get; set; }
    public bool HasForcePerk { get; set; }

    public HordeCombatSettings HordeSettings {
        get
        {
			// Loaded lazily from the CMS cache on first access and then kept; stays null while the
			// CMS can't be used, so callers must cope with null.
			if( hordeSettings == null && BsGame.CanUseCMS )
	        {
	            hordeSettings = SyberioExplicitSingletonComponent<SyberioCMSClient>.Instance.GetCachedObject<HordeCombatSettings>("Settings", "hordeSettings.txt", "Settings/hordeSettings", SyberioUtils.IOSettings.Json);
	        }
            return hordeSettings;
        }
    }
    
    public override void SetActive( bool shouldBeActive, bool forceSet = false)
    {
        // The camera snap is skipped only for the first wave.
        doCameraSnap = CurrentWave > 0;
        
        base.SetActive(shouldBeActive, forceSet);
        
    }

    protected override void SpawnNextWave()
    {
        base.SpawnNextWave();
    }
    
    public override EnemyController SpawnEnemy(string prefabName, Vector3 spawnTransform, bool doSpawnMove, bool forceYZero)
    {
        EnemyController enemy = base.SpawnEnemy(prefabName, spawnTransform,doSpawnMove, forceYZero);
       
	    enemy.AttachNewEffect(new HordeModeEnemyEffect());
      
        // QTE is forced on only for named bosses of a boss wave and disabled for every other
        // enemy.
        if(IsBossWave && IsActorBoss(enemy))
        {
            enemy.qteParameters.disabled = false;
            enemy.qteParameters.forceQTE = true;
        }
        else
        {
            enemy.qteParameters.forceQTE = false;
            enemy.qteParameters.disabled = true;
        }
        
        return enemy;
    }
    
    /// <summary>
    /// Called at horde start to clear per-session counters, perks and mood back to wave 0.
    /// </summary>
    public virtual void ResetForNewSession() {
        SurvivalCounter = 0.0f;
        HasForcePerk = false;
        BlueStarDropChanceModifier = 0.0f;
        
        CurrentWave = 0;
        
        if( SyberioExplicitSingletonComponent<BsEvilMoodController>.InstanceExists && EnableEvilMood )
        {
            // Fades the global evil mood out over 0.1 seconds; evilMoodAmount is reset below so
            // the next StartEvilMood ramps up from 0.
            SyberioExplicitSingletonComponent<BsEvilMoodController>.Instance.EndEvilMood(BsEvilMoodController.MoodType.Global, 0.1f, BsEvilMoodController.UpdateMethod.Linear);
        }
        
        evilMoodAmount = 0f;
    }
    
    /// <summary>
    /// Gives each distinct enemy name from the normal and boss wave settings a pool of 2; repeated
    /// names are ignored.
    /// </summary>
    public override Dictionary<string,int> GetEnemyPoolCounts() {
        Dictionary<string,int> pools = new Dictionary<string, int>();
        
        foreach (HordeWaveSettings hordeWaveSetting in HordeSettings.Waves) {
        	foreach (Wave waveData in hordeWaveSetting.WaveSettings) {
                foreach (string enemyName in waveData.enemyNames) {
                    if (!pools.ContainsKey(enemyName)) {
                        pools.Add(enemyName,2);
                    }
                }
            }
        }

        foreach (HordeWaveSettings hordeWaveSetting in HordeSettings.BossWaves) {
        	foreach (Wave waveData in hordeWaveSetting.WaveSettings) {
                foreach (string enemyName in waveData.enemyNames) {
                    if (!pools.ContainsKey(enemyName)) {
                        pools.Add(enemyName,2);
                    }
                }
            }
        }
        
        return pools;
    }
    
    public override void SetDifficulty()
    {
		// The wave table is built only once; later calls reuse it.
		if(HordeSettings != null && AllowableWaves == null) {
			AllowableWaves = new List<List<HordeWaveSettings>>();
		
			// curWave is one-based, while CurrentWave is zero-based.
			int curWave = 1;
			while (true) {
				List<HordeWaveSettings> validWaves = new List<HordeWaveSettings>();
				// Intervals for boss waves
				if( curWave % HordeSettings.BossWaveIntervals == 0 ) {
					// Boss waves are numbered among themselves: with interval 5, wave 10 is boss
					// wave 2.
					int relativeWaveIndex = curWave/HordeSettings.BossWaveIntervals;
					for( int i = 0; i < HordeSettings.BossWaves.Length; i++ ) {
						HordeWaveSettings hordeSettings = HordeSettings.BossWaves[i];
						if( relativeWaveIndex >= hordeSettings.MinWave && relativeWaveIndex <= hordeSettings.MaxWave ) {
							validWaves.Add( hordeSettings );
						}
					}
				} else {
					// Normal waves are numbered without the boss waves before them: with interval
					// 5, wave 7 is normal wave 6.
					int relativeWaveIndex = curWave - curWave/hordeSettings.BossWaveIntervals;
					for( int i = 0; i < HordeSettings.Waves.Length; i++ ) {
						HordeWaveSettings hordeSettings = HordeSettings.Waves[i];
						if( relativeWaveIndex >= hordeSettings.MinWave && relativeWaveIndex <= hordeSettings.MaxWave ) {
							validWaves.Add( hordeSettings );
						}
					}
				}
			
				// The table ends at the first wave with no matching settings; the warning flags a
				// table that does not end on a boss wave.
				if( validWaves != null && validWaves.Count > 0 ) {
					AllowableWaves.Add( validWaves );
				} else {
					Debug.Log( string.Format("Found {0} waves",curWave-1) );
					if( (curWave-1)%HordeSettings.BossWaveIntervals != 0 ) {
						Debug.LogWarning( "Wave count incorrect. The last wave should be a boss wave" );
					}
					break;
				}
			
				curWave++;
			}
		}
	
        // Clears the previous pick so that a failed selection leaves no wave configured.
        nextWaveIndex = 0;
        inUseSettings = null;
        nextWave = null;
	
	
		List<HordeWaveSettings> settings = null;
	
		if( AllowableWaves == null ) {
			return;
		}
	
		if( CurrentWave < AllowableWaves.Count ) {
			settings = AllowableWaves[CurrentWave];
		} else {
			// Past the table's end, the last BossWaveIntervals entries repeat: with 20 entries and
			// interval 5, baseIndex is 15 and CurrentWave 23 maps to (23-15)%5+15 = 18.
			int baseIndex = AllowableWaves.Count - HordeSettings.BossWaveIntervals;
			int waveIndex = (CurrentWave-baseIndex)%HordeSettings.BossWaveIntervals + baseIndex;
			settings = AllowableWaves[waveIndex];
		}
	
		
		if( settings.Count > 0 ) {
            int weightSum = 0;
            for( int i = 0; i < settings.Count; i++ )
            {
                weightSum += settings[i].SelectionWeight;
            }
            // The integer overload excludes the upper bound, giving 0 to weightSum-1.
            int pickedWeight = UnityEngine.Random.Range( 0, weightSum );
            
            int pickedIndex = 0;
            HordeWaveSettings pickedSettings = settings[pickedIndex];
            // Subtracts weights until the remainder falls inside one entry. With weights 10 and 5
            // and pickedWeight 12, the first entry is passed (12 >= 10), leaving 2, which is below
            // 5, so the second is picked.
            while( pickedSettings != null && pickedWeight >= pickedSettings.SelectionWeight )
            {
                pickedIndex++;
                pickedWeight -= pickedSettings.SelectionWeight;
                if( pickedIndex < settings.Count )
                {
                    pickedSettings = settings[pickedIndex];
                }
                else
                {
                    pickedSettings = null;
		            Debug.LogWarning( "Something up with our weighted selection. It somehow chose nothing" );
                }
            }
		
            if( null != pickedSettings )
            {
                inUseSettings = new DifficultySettings
                {
                    namesOfEnemiesToSpawn = new string[0],
                    waves = pickedSettings.WaveSettings
                };

                nextWaveIndex = 0;
                nextWave = inUseSettings.waves[nextWaveIndex];
            
                // Kill off current spawns
                for( int i = 0; i < waveSpawnPoints.Length; i++ )
                {
                    // Drops the previous wave's spawn point objects before new ones are built from
                    // this layout, since layouts can differ in count and position.
                    Destroy(waveSpawnPoints[i].gameObject);
                }
                waveSpawnPoints = new Transform[pickedSettings.SpawnLocations.Length];
	
	            // Spawn new ones
	            for( int i = 0; i < waveSpawnPoints.Length; i++ )
	            {
	                waveSpawnPoints[i] = new GameObject("SpawnPoint").transform;
	                Vector3 vec = new Vector3(pickedSettings.SpawnLocations[i].x,0,pickedSettings.SpawnLocations[i].y);
	                waveSpawnPoints[i].position = vec;
	            }
            
            
            
                // Make sure if it's a boss wave, there's at least one boss
                if( null == BossNames )
                {
                    // BossNames is reused across waves and filled only from the picked layout, so
                    // a layout without bossNames yields no bosses.
                    BossNames = new List<string>();
                }
                else
                {
                    BossNames.Clear();
                }
                if( null != pickedSettings.bossNames && pickedSettings.bossNames.Length > 0 )
                {
                    BossNames.AddRange(pickedSettings.bossNames);
                }
            }
		}
	
		// Only the first sub-wave's delay changes: boss waves use BossWaveDelay, the very first
		// wave FirstWaveDelay and others NormalWaveDelay, while wonState.time takes the matching
		// post-wave delay.
		if ( HordeSettings != null && inUseSettings != null && inUseSettings.waves.Length > 0) {
	        if( IsBossWave )
	        {
	            inUseSettings.waves[0].delay = HordeSettings.BossWaveDelay;
				wonState.time = HordeSettings.BossWavePostDelay;
	        }
	        else
	        {
				wonState.time = HordeSettings.NormalWavePostDelay;
				if ( CurrentWave > 0 ) {
		            inUseSettings.waves[0].delay = HordeSettings.NormalWaveDelay;
				} else {
		            inUseSettings.waves[0].delay = HordeSettings.FirstWaveDelay;
				}
	        }
        }
        
        // bossFight gates IsActorBoss for the whole wave.
        bossFight = IsBossWave;
        
        if( SyberioExplicitSingletonComponent<BsEvilMoodController>.InstanceExists && EnableEvilMood )
        {
            // Mood grows 0.02 per wave up to 0.5, and boss waves add 0.5: CurrentWave 9 with
            // interval 5 gives 0.18 + 0.5 = 0.68, ramped from the previous amount over 3 seconds.
            float amountToChangeTo = Mathf.Clamp((float)CurrentWave/50.0f,0,0.5f);
            if( IsBossWave )
            {
                amountToChangeTo += 0.5f;
            }
            SyberioExplicitSingletonComponent<BsEvilMoodController>.Instance.StartEvilMood(BsEvilMoodController.MoodType.Global, 3.0f, evilMoodAmount, amountToChangeTo, BsEvilMoodController.UpdateMethod.Linear);
            evilMoodAmount = amountToChangeTo;
        }
    }

    protected override void DoCombatProgression()
    {
        base.DoCombatProgression();
        
        if( null != player )
        {
            if( player.ActorController.isAlive )
            {
                SurvivalCounter += SyberioGame.DeltaTime;
            }
            
            // Time is reported in chunks of at most one second; after death the leftover is
            // flushed, up to one second per frame.
            if( !player.ActorController.isAlive || SurvivalCounter >= 1 )
            {
                float time = Mathf.Min(1,SurvivalCounter);
                SurvivalCounter -= time;
                
                if (BsHordeModeSceneController.InstanceExists && BsHordeModeSceneController.Instance.Metrics != null) {
                    BsHordeModeSceneController.Instance.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.TimeSurvived, time);
                }
            }
        }
        
		// The countdown runs only while enemies are alive and stops once it reaches 0, so at most
		// one star is placed per wave.
		if( TimeToBlueStar > 0 && BsHordeModeSceneController.InstanceExists )
		{
			int aliveCount = GetNumberOfEnemiesStillAlive();
			if( aliveCount > 0 )
			{
				TimeToBlueStar -= SyberioGame.DeltaTime;
 				if( TimeToBlueStar <= 0 )
				{
					// Picks the nth enemy that is alive and active, skipping the others while
					// counting randomEnemy down.
					int randomEnemy = Random.Range(0,aliveCount);
					// Find the position
					for( int i = 0; i < enemies.Count; i++ )
					{
						BsSceneStateController.StateControllerActor enemy = enemies[i];
						if( null != enemy.actor && enemy.ActorController.isAlive && enemy.ActorController.gameObject.active )
						{
							if( randomEnemy > 0 )
							{
								randomEnemy--;
							}
							else
							{
								// With the defaults the lifetime is 10 - 1*4 = 6 seconds at
								// CurrentWave 4, and max(3, 1) = 3 at CurrentWave 9.
								float lifetime = Mathf.Max(HordeSettings.BlueStarMinLifetime, HordeSettings.BlueStarLifetime + HordeSettings.BlueStarLifetimePerWave*CurrentWave);
								BsHordeModeSceneController.Instance.AttachStarToEnemy(enemy.ActorController as EnemyController, lifetime);
								
								Debug.Log("Spawning blue star on enemy");
								
								break;
							}
                        }
					}
				}
				else if( TimeToBlueStar <= 1.0f && !BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.ArenaStars) && BsTutorialFullscreenOverlay.InstanceExists )
				{
					// In the last second before the star appears, the star tutorial overlay is
					// shown and marked completed so it does not show again.
					BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.ArenaStars);
			        BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.ArenaStars);
					
					BsTutorialFullscreenOverlay.Instance.ShowOverlay(BlueStarOverlayName, null);
				}
			}
		}
    }

    /**
     * Called during combat progression Update()
     */
    protected override bool isFightOver()
    {
        // The wave is not over while the player is still attacking, even when no enemies are left.
        if( GetNumberOfEnemiesStillAlive() <= 0 && !player.ActorController.isAttacking ) 
        {
            return true;
        }
        return false;
    }
    
    /**
     * Spawns the initial enemies to kick off combat
     */
    protected override void SpawnInitialEnemies() {
        // Do nothing.
    }

    protected override void EndCombat(BsSceneStateController wonController, BsTrigger wonTrigger)
    {
        // The wave number shown is one-based; boss waves get no notification here.
        if (!IsBossWave && SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists) {
    		SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayMessage(
    				string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_WAVE_COMPLETED#"), CurrentWave+1));
    	}
 
    	SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.EndHordeWave();

        // Default back to the main combat controller.
        // (1) set the won controller to active.
        if (null != wonTrigger)
        {
			// The trigger fires first; then the won controller is activated or, if this is still
			// the parent's current controller, the parent's default one.
			wonTrigger.Trigger(false);
		}
        if (null != wonController)
        {
			wonController.SetActive(true);
        }
        else if (null != ParentController && this == ParentController.CurrentController)
        {
            if (null != ParentController.defaultController)
            {
                ParentController.defaultController.SetActive(true);
            }
        }

        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.lastAttackTarget = null;
        }

        if (BsHordeModeSceneController.InstanceExists) {
        	// Hands off to the scene controller, which scores the wave and advances CurrentWave
        	// through PrepareForNextWave.
        	BsHordeModeSceneController.Instance.WaveEnd();
        }
    }
    
    public override bool IsActorBoss(ActorController ctrl)
    {
        if( bossFight && null != BossNames ) 
        {
            for( int i = 0; i < BossNames.Count; i++ )
            {
                
                // Compares the spawned object's name with the picked layout's bossNames.
                if( BossNames[i] == ctrl.name )
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    public override void SetVisible(bool visible)
    {
    	base.SetVisible(visible);
    	
    	// Fragment challenges are switched off on every visibility change.
    	fragmentChallenge = FragmentChallenge.None;
    }
    
    protected override void setEnemyChallengeInfo(EnemyController enemy)
    {
        // Do nothing to avoid achievements
    }
    
    public override void OnEnemyDiedInstant(EnemyController enemy)
    {
        if (BsHordeModeSceneController.InstanceExists) {
        	BsHordeModeSceneController controller = BsHordeModeSceneController.Instance;
        	
            if (null != controller.Metrics) {
            	controller.Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.Kills, 1);
            }

            // The boss check runs before the base death handler.
            if (IsActorBoss(enemy)) {
                controller.AddScore(HordeSettings.bossScoreBonus, "#HORDE_BONUS_BOSS#");

                SoundBank.Play("bossBonus");
            }
        }

		base.OnEnemyDiedInstant(enemy);
    }
    
    public void PrepareForNextWave() {
        // Advances the wave ahead of the next SetDifficulty.
        CurrentWave++;
        
		// The chance is the base plus any modifier: 0.5 + 0.2 gives 70%, with the star due after a
		// uniform 0 to BlueStarAppearTime seconds.
		float BlueStarChance = HordeSettings.BlueStarChance + BlueStarDropChanceModifier;
		if( Random.value < BlueStarChance ) {
			TimeToBlueStar = HordeSettings.BlueStarAppearTime * Random.value;
			
			Debug.Log("Spawning blue star in " + TimeToBlueStar + " seconds...");
		}
		else
		{
			TimeToBlueStar = 0;
		}
		
		// Spawned-enemy count restarts for each wave.
		EnemiesSpawned = 0;
    }
}
