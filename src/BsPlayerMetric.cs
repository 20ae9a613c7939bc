/*
 * Tracks one gameplay metric across battles. Setting BattleValue stores the current value and
 * widens a running min/max range. EndBattle adds the battle value to an accumulated total and
 * clears the per-battle fields, and Reset clears the total as well. All state lives in one
 * SerializableData object, which SetProgress replaces by reference and which is written and read
 * whole through JsonFx.
 */
using System;
using UnityEngine;
using JsonFx.Json;

public class BSPlayerMetric {

    public enum MetricType { CombatRating, StyleRating, GoldEarned, SpiritStonesCollected, SpiritFragmentsCollected };

    [SerializeField]
    private SerializableData progress;

    public BSPlayerMetric() { }
    public BSPlayerMetric(MetricType metric)
    {
        progress = new SerializableData(metric);
    }

    public float BattleValue 
    {
        get { return progress.battleValue; }
        set 
        {
            // Setting the same value is ignored. Otherwise the value, and the min/max it
            // stretches, is stored only when no SyberioGame instance exists or BsGame is not in
            // arena mode.
            if (value != progress.battleValue) 
            {
                if(!SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists ||
                    !BsGame.Instance.IsInArenaMode) 
                {
                    // Min and max start at float.MinValue and float.MaxValue, so the first stored
                    // value becomes both bounds. For example, setting 5 and then 2 gives max 5 and
                    // min 2, and the initial 0 is never counted.
                    progress.maxBattleValue = Math.Max(progress.maxBattleValue, value);
                    progress.minBattleValue = Math.Min(progress.minBattleValue, value);
                    progress.battleValue = value;
                }
            }
        }
    }
    public float MaxBattleValue { get { return progress.maxBattleValue; } }
    public float MinBattleValue { get { return progress.minBattleValue; } }

    public MetricType Metric { get { return progress.metric; } }

    public float AccumulatedBattleValue { get { return progress.accumulatedBattleValue; } }

    public void SetProgress(SerializableData progress)
    {
        this.progress = progress;
    }

    public void SerializeToJsonWriter(JsonWriter writer)
    {
        writer.Write(progress);
    }

    public void DeserializeFromJsonReader(JsonReader reader)
    {
        progress = reader.Deserialize<SerializableData>();
    }

    public void EndBattle()
    {
        // Folds this battle's last value into the total before clearing it. For example,
        // accumulated 10 with battle value 4 becomes 14, and the battle value becomes 0.
        progress.accumulatedBattleValue += progress.battleValue;

        progress.battleValue = 0;
        // These sentinels restore the empty range, so the next BattleValue set defines both
        // bounds.
        progress.maxBattleValue = float.MinValue;
        progress.minBattleValue = float.MaxValue;
    }

    public void EndChapter()
    {
        // A chapter end does the same as a battle end. The accumulated total survives both, and
        // only Reset clears it.
        EndBattle();
    }

    public void Reset()
    {
        progress.battleValue = 0;
        progress.accumulatedBattleValue = 0;
        progress.maxBattleValue = float.MinValue;
        progress.minBattleValue = float.MaxValue;
    }

    [Serializable]
    public class SerializableData
    {
       
        public MetricType metric;
        public float battleValue = 0;
        public float accumulatedBattleValue = 0;
        public float minBattleValue = float.MaxValue;
        public float maxBattleValue = float.MinValue;

        public SerializableData(MetricType metric)
        {
            this.metric = metric;
        }

        public SerializableData() { }
    }
}
