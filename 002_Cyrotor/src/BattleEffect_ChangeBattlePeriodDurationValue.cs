/*
 * Battle effect that changes how many rounds remain on the target's active periods of one period
 * type. A formula is tokenised when it is set and evaluated at apply time with the target unit's
 * simulation object as the main object, plus the initiator and the initiator's target when
 * present. The result is floored to a whole number of rounds and added to, subtracted from or
 * assigned to every matching period. There is no RemoveEffect override, so the change is not
 * undone.
 */
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;

public class BattleEffect_ChangeBattlePeriodDurationValue : BattleEffect
{
    /// <summary>
    /// Raw formula text, kept for the getter and for warning messages.
    /// </summary>
    string initialValue;
    /// <summary>
    /// Tokens produced from the formula once when it is set, reused on every apply.
    /// </summary>
    object[] interpreterTokens;

    public BattleEffect_ChangeBattlePeriodDurationValue()
    {
        // Cumulable, so each Execute through the controller starts its own context instead of
        // merging with a running one.
        this.IsCumulable = true;
        this.Operation = OperationType.Addition;
    }

    [XmlType("BattlePeriodDurationOperationType")]
    public enum OperationType
    {
        Addition,
        Subtraction,
        Affectation
    }

    [XmlAttribute]
    public string InterpreterFormula
    {
        get
        {
            return this.initialValue;
        }
        set
        {
            this.initialValue = value;
            this.interpreterTokens = Interpreter.InfixTransform(value);
        }
    }


    [XmlAttribute]
    public OperationType Operation
    {
        get;
        set;
    }

    [XmlIgnore]
    public StaticString PeriodType
    {
        get;
        set;
    }

    [XmlAttribute("PeriodType")]
    public string XmlSerializablePeriodType
    {
        get
        {
            // A null PeriodType serializes as an empty attribute.
            return (this.PeriodType != null) ? this.PeriodType.ToString() : string.Empty;
        }

        set
        {
            this.PeriodType = new StaticString(value);
        }
    }

    public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        if (this.interpreterTokens == null)
        {
            Cyrotor.Diagnostics.LogWarning("The battle effect has no token. InterpreterFormula={0}.", this.initialValue);
            return;
        }

        // Formula names resolve against the target unit; Initiator and InitiatorTarget are
        // registered only when they exist.
        InterpreterContext interpreterContext = new InterpreterContext(battleEffectContext.Target.Unit.SimulationObject);

        if (battleEffectContext.Initiator != null)
        {
            interpreterContext.Register("Initiator", battleEffectContext.Initiator.SimulationObject);
            BattleSimulationTarget initiatorTarget = battleEffectContext.Initiator.GetUnitTarget();

            if (initiatorTarget != null && initiatorTarget.Unit != null)
            {
                interpreterContext.Register("InitiatorTarget", initiatorTarget.Unit.SimulationObject);
            }
        }

        object result = Interpreter.Execute(this.interpreterTokens, interpreterContext);

        float resultAsNumber;
        // A numeric string result is parsed with the invariant culture, so "2.5" reads as 2.5
        // whatever the machine's locale.
        if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out resultAsNumber))
        {
            result = resultAsNumber;
        }

        // Only a float is accepted; a result of any other type is rejected with the same warning
        // as null.
        if (result == null || !(result is float))
        {
            Cyrotor.Diagnostics.LogWarning("The interpreter has return a null value. InitialValue={0}.", this.initialValue);
            return;
        }

        Cyrotor.Diagnostics.Assert(battleEffectContext.Simulation != null);

        // Floored, so 2.7 gives 2 rounds and -1.5 gives -2.
        int delta = Mathf.FloorToInt((float) result);
        ActivePeriod[] activePeriods = battleEffectContext.Simulation.GetTargetActivePeriods(battleEffectContext.Target);

        Cyrotor.Diagnostics.Assert(activePeriods != null);

        for (int index = 0; index < activePeriods.Length; index++)
        {
            ActivePeriod activePeriode = activePeriods[index];
            Cyrotor.Diagnostics.Assert(activePeriode != null && activePeriode.Period != null);

            // Only periods whose Type equals PeriodType are changed.
            if (activePeriode.Period.Type != this.PeriodType)
            {
                continue;
            }

            // With delta 2 and 3 rounds left: Addition leaves 5, Subtraction 1, Affectation 2; a
            // negative delta reverses Addition and Subtraction.
            switch (Operation)
            {
                case OperationType.Addition:
                    activePeriode.RemainingRound += delta;
                    break;
                case OperationType.Affectation:
                    activePeriode.RemainingRound = delta;
                    break;
                case OperationType.Subtraction:
                    activePeriode.RemainingRound -= delta;
                    break;
            }
        }
    }
}
