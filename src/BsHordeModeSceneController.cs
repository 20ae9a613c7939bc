/*
 * Coordinates a horde-mode session, resetting player, combat and perk state at the start of a
 * session. Each wave ends by scoring it, advancing the combat controller's wave and firing
 * milestone events. It then updates the metrics and either resumes combat or, after a boss wave,
 * opens the perk screen. Player death locks input when it starts; when it ends, input is unlocked,
 * enemies are despawned and the summary screen is shown. Score lives in the Metrics component:
 * AddScore increments it and GetScore reads it back.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * The scene controller for the horde mode scene.
*/
public class BsHordeModeSceneController : BsSceneController
{
    public static BsHordeModeSceneController Instance
    {
        // Reads the shared scene-controller singleton and casts it, so the result is null when the
        // active scene controller is of another kind.
        get { return SyberioExplicitSingletonComponent<BsSceneController>.Instance as BsHordeModeSceneController; }
        set { SyberioExplicitSingletonComponent<BsHordeModeSceneController>.Instance = value; }
    }

    public static bool InstanceExists
    {
        get { 
                // True only when a scene controller exists and is the horde one.
                return SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists 
                && SyberioExplicitSingletonComponent<BsSceneController>.Instance is BsHordeModeSceneController;
            }
    }
    
    public BsHordeCombatController CombatController;
    public HordeModeRewardManager RewardManager;
    public HordeModePerkManager PerkManager;
    public HordeModeMetrics Metrics;
    
    public HordePlayerController hordePlayer;

    public Transform PlayerStartPosition;
    public Transform CameraPosition;
    public HordeModeTechStar TechStar;
    
    BsLogsLeaderboards.LeaderboardScore[] HighScores;
	BsLogsLeaderboards.LeaderboardScore[] FriendScores;
	
	public List<HordeModePerkManager.HordeModePerk> CurrentPerkSelection;
	
    protected override void Initialise()
    {
		base.Initialise();
        
        if( null != TechStar ) {
            // The tech star starts hidden; AttachStarToEnemy places it only while it is inactive.
            TechStar.gameObject.SetActiveRecursively(false);
        }
        
        if( null != Metrics )
        {
            Metrics.Initialize();
        }
    }
    
    public void PrepareForNewHorde()
    {
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
			SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ResetForHordeMode();
		}
		if( PlayerController.InstanceExists ) 
        {
            // The player is moved to the start transform and faces its yaw.
            PlayerController.Instance.transform.position = PlayerStartPosition.position;
            PlayerController.Instance.SetLookAngle(PlayerStartPosition.rotation.eulerAngles.y);
            
            // Cached for the milestone checks in WaveEnd.
            hordePlayer = PlayerController.Instance.GetComponent<HordePlayerController>();
            if( null != hordePlayer ) {
                hordePlayer.ResetHordeStats();
            }
		}
    }
    
    /// <summary>
    /// Player and stats are reset before the combat controller returns to wave 0 and is activated.
    /// </summary>
    public void StartHorde()
    {
        PrepareForNewHorde();
        
        if( null != CombatController )
        {
            CombatController.ResetForNewSession();
        }
        if( null != PerkManager ) {
            PerkManager.ResetForNewSession();
        }
        
        ActivateCombatController();
    }
	
	public void EndGame()
	{
		if( null != Metrics ) {
			Metrics.EndSession();
		}
		
		ShowHordeEndScreen();
	}
	 
    public void ShowHordeStartScreen()
    {
        if( null != RewardManager ) 
        {
            RewardManager.ResetForNewSession();
            // Both screens reset rewards back to wave 0 before showing.
            RewardManager.UpdateForWaveNumber(0);
        }
        
        if( HordePerkScreen.InstanceExists ) 
        {
            HordePerkScreen.Instance.ShowWithMode(HordePerkScreen.Mode.Intro);
        }
    }
    
    public void ShowHordeEndScreen()
    {
        if( null != RewardManager ) 
        {
            RewardManager.ResetForNewSession();
            RewardManager.UpdateForWaveNumber(0);
        }
        
        if( HordePerkScreen.InstanceExists ) 
        {
            HordePerkScreen.Instance.ShowWithMode(HordePerkScreen.Mode.Summary);
        }
    }
    
    public void WaveEnd()
    {
		// Every completed wave adds waveCompleteScoreBonus, boss or not.
		AddScore(CombatController.HordeSettings.waveCompleteScoreBonus, "#HORDE_BONUS_WAVE#");
		SoundBank.Play("waveBonus");
		
		bool isBossWave = false;
		
		int wave = 0;
		if( null != CombatController ) 
		{
			// Read before PrepareForNextWave increments CurrentWave, so wave and isBossWave
			// describe the wave just finished.
			wave = CombatController.CurrentWave;
            isBossWave = CombatController.IsBossWave;
            
			CombatController.PrepareForNextWave();
		}
        
		if( SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists ) {
			// Cases are zero-based wave indices: case 3 is the fourth wave and case 9 the tenth.
			switch( wave ) {
                case 3: {
                    if ( null != hordePlayer ) {
                        if( !hordePlayer.hasTakenDamage ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaNoDmgWave4");
                        }
                        if( !hordePlayer.hasTakenPaidPerks ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaFreePerksWave4");
                        }
                    }
					break;
                }
                case 4: {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaWave5");
					break;
                }
                case 6: {
                    if ( null != hordePlayer ) {
                        if( !hordePlayer.hasTakenDamage ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaNoDmgWave7");
                        }
                        if( !hordePlayer.hasTakenPaidPerks ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaFreePerksWave7");
                        }
                    }
					break;
                }
                case 9: {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaWave10");
                    if ( null != hordePlayer ) {
                        if( !hordePlayer.hasTakenDamage ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaNoDmgWave10");
                        }
                        if( !hordePlayer.hasTakenPaidPerks ) {
                            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaFreePerksWave10");
                        }
                    }
					break;
                }
                case 11: {
                    // Needs at least 6 stars collected by the end of the twelfth wave.
                    if( null != hordePlayer && hordePlayer.starsCollected >= 6 ) {
                        SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaBlueStar6by12");
                    }
                    break;
                }
                case 14: {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaWave15");
                    break;
                }
                case 19: {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaWave20");
                    break;
                }
                case 24: {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaWave25");
                    break;
                }
            }
		}
        
        if( null != Metrics )
        {
            // Stored one-based: finishing wave index 9 records 10 waves completed.
            Metrics.SetMetric(HordeModeMetrics.MetricTypes.WavesCompleted, wave + 1);
            Metrics.EndWave();
        }
        
        if( isBossWave )
        {
            if( null != RewardManager ) 
            {
                // The tier is the boss wave's ordinal: wave index 9 with interval 5 gives (9+1)/5
                // = 2.
                RewardManager.UpdateForWaveNumber((wave+1)/CombatController.HordeSettings.BossWaveIntervals);
            }
            if( null != PerkManager )
            {
                CurrentPerkSelection = PerkManager.UpdateForWave((wave + 1) / CombatController.HordeSettings.BossWaveIntervals);
            }
            
            if( HordePerkScreen.InstanceExists ) 
            {
                // After a boss wave, combat is not restarted here; the perk screen is shown
                // instead.
                HordePerkScreen.Instance.ShowWithMode(HordePerkScreen.Mode.PerkSelection);
            }
        }
        else
        {
            // Normal waves lead straight into the next one.
            ActivateCombatController();
        }
    }
    
    public void ActivateCombatController()
    {
        if( null != CombatController )
        {
            CombatController.SetActive(true);
        }
    }
    
    public override bool Load()
    {
		// At the moment we always want to start anew
        return false;
    }
    
    public override void Save()
    {
    }
    
    public override void OnPlayerStartDeath()
    {
        // Compares the zero-based CurrentWave with 13.
        if ( SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists && CombatController.CurrentWave == 13 ) 
        {
            SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaDieWave13");
        }
        
        if( BsInventory.InstanceExists && BsInventory.Instance.IsVisible ) 
        {
            BsInventory.Instance.Hide();
        }
        
        if( SyberioExplicitSingletonComponent<BsHUD>.InstanceExists ) 
        {
            BsHUD hud = SyberioExplicitSingletonComponent<BsHUD>.Instance;
            
            hud.SetState(BsHUD.HUDState.HealthFadeOnly); 
            if( null != hud.pauseBtn ) 
            {
                hud.pauseBtn.HidePause();
            }
            hud.playerHUD.isVisibile = false;
        }
        
        if( null != UIManager.instance )
        {
            // Input stays locked until OnPlayerEndDeath unlocks it.
            UIManager.instance.LockInput();
        }
    }
    public override void OnPlayerEndDeath()
    {
        if( null != UIManager.instance )
        {
            UIManager.instance.UnlockInput();
        }
        
        // end combat
        if( CombatController != null )
        {
            CombatController.DespawnEnemies();
            // Enemies are despawned and the default controller takes over before the end screen is
            // shown.
            SetActiveController(defaultController);
        }
        if( null != RewardManager ) {
            RewardManager.LastSelectedReward = null;
        }
        EndGame();
    }
    
    protected override void Update()
    {
        base.Update();
    }
    
    public void AttachStarToEnemy(EnemyController enemy, float Lifetime)
    {
        // An already active star is left in place, so only one star exists at a time.
        if( null != enemy && null != TechStar && !TechStar.gameObject.active )
        {
            TechStar.AttachTo(enemy, Lifetime);
        }
    }
    
    /**
     * Increments the score.
     * 
     * @param score  The amount of score degments.
     * @param bonus  Optional: text displayed next to delta score
     */
    public void AddScore(int Score, string BonusDescription = null) {
        // Zero or negative amounts are ignored.
        if( Score > 0 ) {
	        if( null != Metrics )
	        {
	            Metrics.IncrementMetric(HordeModeMetrics.MetricTypes.Score, Score);
	        }
	        
	        if (null != BonusDescription) {
	            if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists && null != SyberioExplicitSingletonComponent<BsHUD>.Instance.arenaScore) {
	                SyberioExplicitSingletonComponent<BsHUD>.Instance.arenaScore.ShowBonusScore(BonusDescription, Score);
	            }
	        }
        }
    }
    
    /**
     * Returns the current score.
     * 
     * @return The scores.
     */
    public int GetScore() {
        if( null != Metrics ) {
			// Adds the stored session total to the current wave's running total; -1 is returned
			// when there are no metrics.
			return (int)(Metrics.GetMetricCurrentValue(HordeModeMetrics.MetricTypes.Score) + Metrics.GetMetricCurrentWaveValue(HordeModeMetrics.MetricTypes.Score));
        }
        
        return -1;
    }
}
