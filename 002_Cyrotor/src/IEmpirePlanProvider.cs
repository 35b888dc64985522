/*
 * Returns the current, projected, or projected-else-current EmpirePlanDefinition for a plan class.
 * It accepts plan submissions and raises an event when the plan queue changes.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IEmpirePlanProvider
{
	// Events
	event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;

	// Methods
	EmpirePlanDefinition GetCurrentEmpirePlanDefinition(StaticString empirePlanClass);

	EmpirePlanDefinition GetProjectedEmpirePlanDefinition(StaticString empirePlanClass);

	EmpirePlanDefinition GetProjectedOrCurrentEmpirePlanDefinition(StaticString empirePlanClass);

	void SubmitPlan(EmpirePlanDefinition empirePlanDefinition);

}
