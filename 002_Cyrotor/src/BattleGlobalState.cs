/*
 * Small value types carrying battle state: event arguments pairing the previous and new hero unit,
 * and snapshots of an active battle action or effect, built from their update instructions.
 */
using System;
using Cyrotor;

/// <summary>
/// Both units are set once in the constructor and are read-only afterwards.
/// </summary>
public class HeroChangeEventArgs : EventArgs
{
    public HeroChangeEventArgs(Unit lastHero, Unit newHero)
    {
        LastHero = lastHero;
        NewHero = newHero;
    }

    public Unit LastHero { get; private set; }

    public Unit NewHero { get; private set; }
}

/// <summary>
/// Snapshot of a battle action's state and round counters, copied field for field from an update
/// instruction.
/// </summary>
public struct ActiveBattleAction
{
    public ActiveBattleAction(BattleActionUpdateInstruction instruction)
    {
        this.IsBeginning = instruction.IsBeginning;
        this.BattleActionName = instruction.BattleActionName;
        this.BattleActionState = instruction.BattleActionState;
        this.StateRemainingRound = instruction.StateRemainingRound;
        this.StateRoundDuration = instruction.StateRoundDuration;
    }

    public bool IsBeginning { get; set; }

    public StaticString BattleActionName { get; set; }

    public BattleAction.State BattleActionState { get; set; }

    public int StateRemainingRound { get; set; }

    public int StateRoundDuration { get; set; }
}

/// <summary>
/// Effect snapshot with public mutable fields; being a struct, each copy is independent.
/// </summary>
public struct ActiveBattleEffect
{
    public StaticString BattleEffectName;
    public BattleEffect.State BattleEffectState;
    public bool IsBeginning;
    public int RemainingRound;
    public GameEntityGUID TargetGUID;
    public WorldPosition TargetWorldPosition;

    /// <summary>
    /// Builds the snapshot from explicit values, without an update instruction.
    /// </summary>
    public ActiveBattleEffect(StaticString battleEffectName, BattleEffect.State battleEffectState, bool isBeginning, int remainingRound, GameEntityGUID targetGUID, WorldPosition targetWorldPosition)
    {
        this.BattleEffectName = battleEffectName;
        this.BattleEffectState = battleEffectState;
        this.IsBeginning = isBeginning;
        this.RemainingRound = remainingRound;
        this.TargetGUID = targetGUID;
        this.TargetWorldPosition = targetWorldPosition;
    }

    /// <summary>
    /// Copies each field straight from the instruction with no validation.
    /// </summary>
    public ActiveBattleEffect(BattleEffectUpdateInstruction instruction)
    {
        this.BattleEffectName = instruction.BattleEffectName;
        this.BattleEffectState = instruction.BattleEffectState;
        this.IsBeginning = instruction.IsBeginning;
        this.RemainingRound = instruction.RemainingRound;
        this.TargetGUID = instruction.TargetGUID;
        this.TargetWorldPosition = instruction.TargetWorldPosition;
    }
}
