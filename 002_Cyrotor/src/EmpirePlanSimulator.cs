using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// <para>An IEmpirePlanProvider that simulates the submission of empire plans.</para>
/// </summary>
public class EmpirePlanSimulator : IEmpirePlanProvider
{
    #region Fields
    /// <summary>
    /// Holds at most one plan per plan class; a later submission for the same class replaces the
    /// earlier one.
    /// </summary>
    private readonly Dictionary<StaticString, EmpirePlanDefinition> currentEmpirePlanDefinitionByClass = new Dictionary<StaticString, EmpirePlanDefinition>();
    #endregion

    #region Events
    public event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;
    #endregion

    #region Methods (public)
    /// <summary>
    /// Returns null when no plan of this class has been submitted yet; a null or empty class throws
    /// instead.
    /// </summary>
    public EmpirePlanDefinition GetCurrentEmpirePlanDefinition(StaticString empirePlanClass)
    {
        if (StaticString.IsNullOrEmpty(empirePlanClass))
        {
            throw new ArgumentNullException("empirePlanClass");
        }
        Diagnostics.Assert(this.currentEmpirePlanDefinitionByClass != null);
        if (!currentEmpirePlanDefinitionByClass.ContainsKey(empirePlanClass))
        {
            return null;
        }
        return currentEmpirePlanDefinitionByClass[empirePlanClass];
    }

    public EmpirePlanDefinition GetProjectedEmpirePlanDefinition(StaticString empirePlanClass)
    {
        // Simulate that the projected one is the same as the current one (always).
        return GetCurrentEmpirePlanDefinition(empirePlanClass);
    }

    public EmpirePlanDefinition GetProjectedOrCurrentEmpirePlanDefinition(StaticString empirePlanClass)
    {
        // Simulate that the projected one is the same as the current one (always).
        return GetCurrentEmpirePlanDefinition(empirePlanClass);
    }

    /// <summary>
    /// Stores the plan under its own class, then raises the queue event once per call, even when
    /// the same plan is submitted again.
    /// </summary>
    public void SubmitPlan(EmpirePlanDefinition empirePlanDefinition)
    {
        if (empirePlanDefinition == null)
        {
            throw new ArgumentNullException();
        }
        if (!currentEmpirePlanDefinitionByClass.ContainsKey(empirePlanDefinition.EmpirePlanClass))
        {
            currentEmpirePlanDefinitionByClass.Add(empirePlanDefinition.EmpirePlanClass, null);
        }
        currentEmpirePlanDefinitionByClass[empirePlanDefinition.EmpirePlanClass] = empirePlanDefinition;

        // Raise an event simulating we have queued a plan.
        if (this.EmpirePlanQueueChanged != null)
        {
            // The event always reports Started with no construction data, since nothing is
            // actually queued here.
            EmpirePlanQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Started, null, null));
        }
    }

    /// <summary>
    /// The same, raising the queue event only when asked (seeding the simulator with the plans
    /// already chosen raises none).
    /// </summary>
    public void SubmitPlan(EmpirePlanDefinition empirePlanDefinition, bool raiseEvent)
    {
        if (raiseEvent)
        {
            this.SubmitPlan(empirePlanDefinition);
            return;
        }
        if (empirePlanDefinition == null)
        {
            throw new ArgumentNullException();
        }
        currentEmpirePlanDefinitionByClass[empirePlanDefinition.EmpirePlanClass] = empirePlanDefinition;
    }
    #endregion
}
