/*
 * Exposes a simulation modifier descriptor as a named AI parameter. The parameter takes its name
 * from the descriptor's target property, and GetValue evaluates the descriptor against the
 * simulation object of the given interpreter context.
 */
#region Usings

using System;

using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

#endregion

/// <summary>
/// This class wraps a SimulationModifierDescriptor to be used as an AI parameter.
/// </summary>
public class AIParameterSimulation : IAIParameter<InterpreterContext>
{
    #region Constructors

    public AIParameterSimulation(SimulationModifierDescriptor modifierDescriptor)
    {
        // Rejecting null here keeps modifierDescriptor non-null for every later GetValue call.
        if (modifierDescriptor == null)
        {
            throw new ArgumentNullException("modifierDescriptor");
        }

        this.Name = modifierDescriptor.TargetPropertyName;
        this.modifierDescriptor = modifierDescriptor;
    }

    #endregion

    #region IAIParameter<InterpreterContext> Members

    public Cyrotor.StaticString Name { get; protected set; }

    public float GetValue(InterpreterContext interpreterContext)
    {
        if (interpreterContext == null)
        {
            throw new ArgumentNullException("interpreterContext");
        }

        Diagnostics.Assert(this.modifierDescriptor != null);
        // This class stores no result, so each call asks the descriptor to compute the value
        // again.
        return this.modifierDescriptor.ComputeValue(interpreterContext.SimulationObject, null, SimulationPropertyRefreshContext.GetContext(-1));
    }

    #endregion

    #region Fields

    private readonly SimulationModifierDescriptor modifierDescriptor;

    #endregion
}
