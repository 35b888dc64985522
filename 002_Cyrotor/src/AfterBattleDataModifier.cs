/*
 * Holds one AI modifier's base value and its accumulated boost, and derives the current Value from
 * them when RefreshValue runs.
 */
using Cyrotor;
using UnityEngine;

public class AfterBattleDataModifier
{
    public float BaseValue { get; set; }

    public float Boost { get; set; }

    public float BoostModifier { get; set; }

    public StaticString Name { get; set; }

    public float Value { get; set; }

    public void RefreshValue()
    {
        // A negative base passes through unboosted; otherwise Boost is clamped to 0..1, so any
        // negative boost counts as 0.
        if (BaseValue < 0)
        {
            Value = BaseValue;
            return;
        }

        Value = AILayer.Boost(BaseValue, Mathf.Clamp01(Boost) * BoostModifier);
    }
}
