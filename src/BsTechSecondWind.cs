/*
 * Second Wind technique: OnStart emits a one-shot particle effect on the player, OnCast heals a
 * HealAmount fraction of the missing health and records recovery metrics, and OnEnd awards style
 * points after the base reset.
 */
using System;
using UnityEngine;

[Serializable]
public class BsTechSecondWind : BsTechnique
{
    public float HealAmount;

    public override BsTechniques TechniqueType
    {
        get
        {
            return BsTechniques.SecondWind;
        }
    }

    public override string OnStart()
    {
        EffectBank effectBank = EffectBank.InstanceExists ? EffectBank.Instance : null;
        Transform Target = player.gameObject.transform;

        if (effectBank != null)
        {
            effectBank.EmitCustom("secondWind", Target, Vector3.zero, Quaternion.identity);
        }

        return base.OnStart();
    }

    public override void OnCast()
    {
        if (BSPlayerStats.Instance.Health < 15.0f)
        {
            BSPlayerStats.Instance.CombinedMetrics.IncrementMetric("RecoverFromLessThan1Health");
        }

        // Missing health is clamped at zero so health above max is never lowered; max 100, current
        // 40 and HealAmount 0.5 heal 30, giving 70.
        float MissingHealth = Mathf.Max(0.0f, player.MaxHealth - player.CurHealth);
        player.CurHealth += MissingHealth * HealAmount;
        if (PlayerController.InstanceExists)
        {
            PlayerController.Instance.CombatMetrics.TimesRecoveredHealth++;
        }

        base.OnCast();
    }

    public override void OnEnd()
    {
        base.OnEnd();

        player.ApplyStylePoints(PlayerController.MoveStyle.TechniqueSecondWind, false);
    }
}
