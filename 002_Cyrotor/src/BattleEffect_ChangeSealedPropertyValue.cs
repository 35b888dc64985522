/*
 * Battle effect that changes a sealed property of the target unit by a formula result. The formula
 * is tokenised when set and evaluated at apply time against the target unit, with the initiator
 * and its target registered when present. ApplyEffect sets the property's base value from its
 * current value and stores the delta, or the replaced value for Affectation, in the context's
 * BattleEffectContextData. RemoveEffect uses that stored value to reverse the change. Subtracting
 * health and one named effect also send event notifications.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Globalization;
using System.Xml.Serialization;

public class BattleEffect_ChangeSealedPropertyValue : BattleEffect
{
    /// <summary>
    /// Raw formula text, kept for the getter and for warning messages.
    /// </summary>
    string initialValue;
    /// <summary>
    /// Tokens produced from the formula once when it is set.
    /// </summary>
    object[] interpreterTokens;

    public BattleEffect_ChangeSealedPropertyValue()
    {
        this.IsCumulable = true;
        // Not permanent by default, so UpdateEffect never removes it and ApplyEffect runs again on
        // each update while in progress, e.g. damage every round.
        this.IsPermanentEffect = false;
        this.Operation = OperationType.Addition;
        this.Silent = false;
    }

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
    public StaticString PropertyName
    {
        get;
        set;
    }

    [XmlAttribute]
    public bool Silent
    {
        get;
        set;
    }

    [XmlAttribute("PropertyName")]
    public string XmlSerializablePropertyName
    {
        get
        {
            return (this.PropertyName != null) ? this.PropertyName.ToString() : string.Empty;
        }

        set
        {
            this.PropertyName = new StaticString(value);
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
        // A numeric string result is parsed with the invariant culture; any other non-float result
        // is rejected below.
        if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out resultAsNumber))
        {
            result = resultAsNumber;
        }

        if (result == null || !(result is float))
        {
            Cyrotor.Diagnostics.LogWarning("The interpreter has return a null value. InitialValue={0}.", this.initialValue);
            return;
        }

        Cyrotor.Diagnostics.Assert(battleEffectContext.Target.Unit.SimulationObject != null);

        SimulationProperty property = battleEffectContext.Target.Unit.SimulationObject.GetProperty(this.PropertyName);
        // A missing property or descriptor logs an error and leaves the unit unchanged.
        if (property == null || property.PropertyDescriptor == null)
        {
            Cyrotor.Diagnostics.LogError("The property {0} does not exist in the simulation object {1}.", this.PropertyName, battleEffectContext.Target.Unit.SimulationObject.Name);
            return;
        }

        // Only sealed properties are changed by this effect.
        if (!property.PropertyDescriptor.IsSealed)
        {
            Cyrotor.Diagnostics.LogError("The property {0} must be a sealed property.", this.PropertyName);
            return;
        }

        //Refresh
        battleEffectContext.Target.Unit.Refresh(false);
        // The new base value is computed from this current value, so Addition of 5 on a current 20
        // sets the base to 25.
        float previousValue = battleEffectContext.Target.Unit.GetCurrentPropertyValue(this.PropertyName);

        switch (Operation)
        {
            case OperationType.Addition:
                // The delta is stored so RemoveEffect can subtract it again; each apply overwrites
                // it.
                battleEffectContext.BattleEffectContextData = result;
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, previousValue + (float)result, this.Silent, instructionContainer.ReportInstructions);
                // Only the effect with this exact name sends the HP-lost event, with the added
                // amount negated, so adding -4 reports 4.
                if (this.Name.Equals("BattleEffect_ImmolationDamages"))
                {
                    IEventService eventService = Services.GetService<IEventService>();
                    eventService.Notify(new EventDustConsumptionHPLost(battleEffectContext.Target.Unit.Unit.Garrison.Empire, (float)result * -1f));
                }
                break;
            case OperationType.Affectation:
                // The value being replaced is stored so RemoveEffect can put it back.
                battleEffectContext.BattleEffectContextData = previousValue;
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)result, this.Silent, instructionContainer.ReportInstructions);
                break;
            case OperationType.Subtraction:
                battleEffectContext.BattleEffectContextData = result;
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, previousValue - (float)result, this.Silent, instructionContainer.ReportInstructions);

                // A damage-done event is sent only when Health is reduced and an initiator with a
                // unit exists.
                if (this.PropertyName == SimulationProperties.Health
                    && battleEffectContext.Initiator != null
                    && battleEffectContext.Initiator.Unit != null)
                {
                    IEventService eventService = Services.GetService<IEventService>();
                    eventService.Notify(new EventBattleDamageDone(battleEffectContext.Initiator.Unit.Garrison.Empire, (float)result, battleEffectContext.Initiator, battleEffectContext.Target.Unit));
                }
                break;
        }
    }

    /// <summary>
    /// Reverses the last apply using BattleEffectContextData. Addition and Subtraction are undone
    /// relative to the current value, Affectation by restoring the stored value.
    /// </summary>
    public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        base.RemoveEffect(battleEffectContext, instructionContainer);

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        // Without a stored float from a prior apply there is nothing to undo, so only an error is
        // logged.
        if (!(battleEffectContext.BattleEffectContextData is float))
        {
            Cyrotor.Diagnostics.LogError("The battle effect context data is not a float value.");
            return;
        }

        float deltaValue = (float)battleEffectContext.BattleEffectContextData;

        battleEffectContext.Target.Unit.Refresh(false);
        float previousValue = battleEffectContext.Target.Unit.GetCurrentPropertyValue(this.PropertyName);

        // Health 50 reduced by 10 gives 40 with 10 stored; if it is at 35 by removal time, removal
        // sets 45. Affectation from 50 to 10 always restores 50.
        switch (Operation)
        {
            case OperationType.Addition:
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, previousValue - deltaValue, this.Silent, instructionContainer.ReportInstructions);
                break;
            case OperationType.Affectation:
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, deltaValue, this.Silent, instructionContainer.ReportInstructions);
                break;
            case OperationType.Subtraction:
                battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, previousValue + deltaValue, this.Silent, instructionContainer.ReportInstructions);
                break;
        }
    }
}
