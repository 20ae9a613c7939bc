/*
 * Keeps per-wave, per-session and all-time best values for a fixed set of horde-mode statistics,
 * one Metric per MetricTypes entry, stored at the index equal to that entry's numeric value.
 * Initialize must run first: it builds the array and seeds each all-time best from the player
 * stats singleton's saved float array, when that singleton exists. During play, callers route
 * IncrementMetric and SetMetric by metric type. EndWave folds each wave value into the session
 * total and posts that total to a leaderboard. EndSession folds the last wave in, updates the
 * bests, writes them back to the saved array and may fire an event.
 */
using System;
using UnityEngine;
using System.Linq;

public class HordeModeMetrics : MonoBehaviour
{
	/// <summary>
	/// Null until Initialize runs; every public method below reads Metrics.Length, so calling one
	/// earlier throws a NullReferenceException.
	/// </summary>
	private Metric[] Metrics;
	
	public HordeModeMetrics () {}

	/// <summary>
	/// One statistic's running state. The wave value feeds the session total at each EndWave, and
	/// the session total feeds the all-time best at EndSession.
	/// </summary>
	public class Metric{
		/// <summary>
		/// Higher and Lower make totals a sum of waves, while Max and Min keep the single best
		/// wave. Higher and Max treat larger values as better, and Lower and Min treat smaller
		/// values as better.
		/// </summary>
		public enum BestComparer : int
		{
			Higher,
			Lower,
			Max,
			Min
		};

		public BestComparer ComparerToUse;
		
		public BsLeaderboard.LeaderboardId Leaderboard;
		
		public string Name;
		private string FormatString;
		
		/// <summary>
		/// BestScore only seeds BestValue. Every other value starts at zero, so a new session
		/// begins empty even when a saved best exists.
		/// </summary>
		public Metric(MetricTypes MetricType
		              , BestComparer comparison
		              , float BestScore
		              , BsLeaderboard.LeaderboardId Leaderboard
		              , string Name){
			BestValue = BestScore;
			ComparerToUse = comparison;
			this.Leaderboard = Leaderboard;
			this.Name = Name;
			this.MetricType = MetricType;
		}
		
		private float _value;
		public float WaveValue{
			get { return _value; }
			private set{ _value = value;}
		}
		public float LastWaveValue {get; private set;}
		public float BestWaveValue {get; private set;}
		
		public float TotalValue {get; private set;}
		public float LastTotalValue {get; private set;}
		public float BestValue {get; private set;}
		public float PrevBest {get; private set;}
		
		public MetricTypes MetricType {get; private set;}
		
		/// <summary>
		/// Adds unconditionally, so a negative amount lowers the wave value.
		/// </summary>
		public float IncrementMetric(float Amount = 1){
			WaveValue += Amount;
			
			return WaveValue;
		}
		/// <summary>
		/// Replaces the wave value only when Amount is strictly better under the comparer. For
		/// example, with Max and a wave value of 3, SetMetric(5) gives 5, and a later SetMetric(2)
		/// leaves it at 5.
		/// </summary>
		public float SetMetric(float Amount){
			if(IsBetter(Amount, WaveValue)){
				WaveValue = Amount;
			}
			return WaveValue;
		}
		
		/// <summary>
		/// Returns the best wave value from before this wave, so callers can compare it with the
		/// value just recorded in LastWaveValue.
		/// </summary>
		public float EndWave(){
			float prevWaveBest = BestWaveValue;
			
			// With Higher, waves of 10 and 15 give a total of 25. With Max, waves of 3, 7 and 5
			// give a total of 7.
			switch(ComparerToUse){
			case BestComparer.Higher:
			case BestComparer.Lower:
				TotalValue += WaveValue;
				break;
			case BestComparer.Max:
			case BestComparer.Min:
				if(IsBetter(WaveValue, TotalValue)){
					TotalValue = WaveValue;
				}
				break;
			}
			
			if(IsBetter(WaveValue, BestWaveValue)){
				BestWaveValue = WaveValue;
			}
			LastWaveValue = WaveValue;
			// The wave value is cleared after being copied, so later reads of this wave must use
			// LastWaveValue.
			WaveValue = 0;
			// The integer score truncates the float total, for example 12.9 posts as 12, while the
			// float itself is passed alongside it.
			BsLeaderboard.PostScore(Leaderboard,
			                        (int) TotalValue,
			                        TotalValue,
			                        BsDifficulties.Count);
			return prevWaveBest;
		}
		/// <summary>
		/// PrevBest is captured before anything changes, which lets the outer EndSession detect a
		/// new record by comparing it with BestValue.
		/// </summary>
		public float EndSession(){
			PrevBest = BestValue;
			// Folds the still-open wave into the total before the total is judged. This also posts
			// to the leaderboard once more.
			EndWave();
			if(IsBetter(TotalValue, BestValue)){
				BestValue = TotalValue;
			}
			// The finished total stays readable as LastTotalValue after TotalValue is reset for
			// the next session.
			LastTotalValue = TotalValue;
			TotalValue = 0;
			return PrevBest;
		}
		
		/// <summary>
		/// Time is treated as seconds, so 125 gives "2:05" and 3725 gives "01:02:05". Other metrics
		/// are rounded to a whole number, so 12.6 gives "13".
		/// </summary>
		public virtual string FormatValue(float value){
			switch(MetricType){
			case MetricTypes.TimeSurvived:
				TimeSpan time = TimeSpan.FromSeconds(value);
				if (time.Hours > 0){
					return string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
				}
				else{
					return string.Format("{0:0}:{1:00}", time.Minutes, time.Seconds);
				}
			default:
				return string.Format("{0:0}", value);
			}
		}
		/// <summary>
		/// The comparison is strict, so a value equal to testValue never counts as better and ties
		/// never replace a stored value.
		/// </summary>
		private bool IsBetter(float value, float testValue){
			switch(ComparerToUse){
			case BestComparer.Higher:
			case BestComparer.Max:
				return value >  testValue;
			case BestComparer.Lower:
			case BestComparer.Min:
				return value <  testValue;
			default:
				return value < testValue;
			}
		}
	}

	/// <summary>
	/// Each value doubles as the index into Metrics and into the saved best-value array. Count
	/// gives the array length.
	/// </summary>
	public enum MetricTypes :int
	{
		Score = 0,
		Kills = 1,
		WavesCompleted = 2,
		TimeSurvived = 3,
		Slashes  = 4,
		Shots = 5,
		DamageTaken = 6,
		DamageDealt = 7,
		BestCombo = 8,
		ChargedAttacksMade = 9,
		Punches = 10,
		Count
	}
	
	public Metric[] AllMetrics { get { return Metrics; } }
	
	/// <summary>
	/// Rebuilding the array discards any wave or session values that were in progress.
	/// </summary>
	public void Initialize()
	{
		float[] savedValues = null;
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
			savedValues = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ArenaMetricData;
		}
		const int count = (int)MetricTypes.Count;
		Metrics = new Metric[count];
		{
			int t = 0;
			// Each slot t reads saved entry t. A missing or too-short saved array leaves that
			// metric's best at 0.
			Metrics[t] = new Metric(MetricTypes.Score,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_Score,
			                        "#HORDE_METRIC_SCORE#");
		}
		{
			int t = 1;
			Metrics[t] = new Metric(MetricTypes.Kills,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_Kills,
			                        "#HORDE_METRIC_KILLS#");
		}
		{
			int t = 2;
			Metrics[t] = new Metric(MetricTypes.WavesCompleted,
			                        Metric.BestComparer.Max,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_WavesCompleted,
			                        "#HORDE_METRIC_WAVES#");
		}
		{
			int t = 3;
			Metrics[t] = new Metric(MetricTypes.TimeSurvived,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_TimeSurvived,
			                        "#HORDE_METRIC_TIME#");
		}
		{
			int t = 4;
			Metrics[t] = new Metric(MetricTypes.Slashes,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_Slashes,
			                        "#HORDE_METRIC_SLASHES#");
		}
		{
			int t = 5;
			Metrics[t] = new Metric(MetricTypes.Shots,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_Gunshots,
			                        "#HORDE_METRIC_SHOTS#");
		}
		{
			int t = 6;
			Metrics[t] = new Metric(MetricTypes.DamageTaken,
			                        Metric.BestComparer.Lower,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_DamageTaken,
			                        "#HORDE_METRIC_DAMAGETAKEN#");
		}
		{
			int t = 7;
			Metrics[t] = new Metric(MetricTypes.DamageDealt,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_DamageDealt,
			                        "#HORDE_METRIC_DAMAGEDEALT#");
		}
		{
			int t = 8;
			Metrics[t] = new Metric(MetricTypes.BestCombo,
			                        Metric.BestComparer.Max,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_BestCombo,
			                        "#HORDE_METRIC_COMBO#");
		}
		{
			int t = 9;
			Metrics[t] = new Metric(MetricTypes.ChargedAttacksMade,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_ChargedAttacksMade,
			                        "#HORDE_METRIC_CHARGED#");
		}
		{
			int t = 10;
			Metrics[t] = new Metric(MetricTypes.Punches,
			                        Metric.BestComparer.Higher,
			                        savedValues != null && savedValues.Length > t ? savedValues[t] : 0,
			                        BsLeaderboard.LeaderboardId.Arena_Punches,
			                        "#HORDE_METRIC_PUNCHES#");
		}
	}
	
	/// <summary>
	/// Each getter returns 0 when the type's index is past the end of the array or the slot is
	/// empty.
	/// </summary>
	public float GetMetricPreviousValue(MetricTypes metricType)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				return metric.LastTotalValue;
			}
		}
		return 0;
	}
	public float GetMetricCurrentValue(MetricTypes metricType)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				return metric.TotalValue;
			}
		}
		return 0;
	}
	public float GetMetricCurrentWaveValue(MetricTypes metricType)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				return metric.WaveValue;
			}
		}
		return 0;
	}
	public float GetMetricLastWaveValue(MetricTypes metricType)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				return metric.LastWaveValue;
			}
		}
		return 0;
	}
	
	public float GetMetricBestValue(MetricTypes metricType)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				return metric.BestValue;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Goes through Metric.SetMetric, so the value is kept only when it beats the current wave
	/// value.
	/// </summary>
	public void SetMetric(MetricTypes metricType, float Amount)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				metric.SetMetric(Amount);
			}
		}
	}
	
	public void IncrementMetric(MetricTypes metricType, float Amount = 1)
	{
		int t = (int) metricType;
		if(Metrics.Length > t){
			Metric metric = Metrics[t];
			if(metric != null){
				metric.IncrementMetric(Amount);
			}
		}
	}
	
	/// <summary>
	/// Closes the current wave for all metrics at once, and each one posts its running total to its
	/// leaderboard.
	/// </summary>
	public void EndWave() {
		for (int i = 0; i < Metrics.Length; ++i) {
			Metric metric = Metrics[i];
			if(metric != null){
				metric.EndWave();			
			}
		}
	}
	public void EndSession() {
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
			// Ensure that our saved metric array is big enough
			if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ArenaMetricData == null ||
			    SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ArenaMetricData.Length < Metrics.Length)
			{
				// A missing or too-short saved array is replaced by a new zeroed one, so any
				// shorter previous contents are not carried over.
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ArenaMetricData = new float[Metrics.Length];
			}
		}
		
		// Fixed at 0, so only the Score metric can trigger the new-best event.
		int indexKill = 0;
		for (int i = 0; i < Metrics.Length; ++i) {
			Metric metric = Metrics[i];
			if(metric != null){
				metric.EndSession();
				if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists) {
					// Stores the all-time best at the metric's own index, which Initialize reads
					// back on the next run.
					SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.ArenaMetricData[i] = metric.BestValue;
				}
				// Post an event if we got a new best.
				if (SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists && 
				    indexKill == i && metric.BestValue > metric.PrevBest) {
					SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaBeatOwnBestScore");
				}
			}
		}
	}
}
