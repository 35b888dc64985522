/*
 * Declares a service for scoring units, encounter units and unit designs against
 * AIUnitAffinityDefinition entries, and for listing those definitions and their categories. It
 * also implements both evaluation-helper contracts typed on AIUnitAffinityDefinition, and
 * InterpreterContext is the context type of the second.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using System.Collections.Generic;

public interface IUnitPatternAIHelper : IService, ISimulationAIEvaluationHelper<AIUnitAffinityDefinition>, IAIEvaluationHelper<AIUnitAffinityDefinition, InterpreterContext>
{
	/// <summary>
	/// The list is passed by ref, so an implementation may fill the caller's list or put a
	/// different one in its place. Read the variable back after the call rather than holding an
	/// earlier reference.
	/// </summary>
	void ComputeAllEncounterUnitPatternAffinities(EncounterUnit unit, ref List<DecisionResult> affinities);

	void ComputeAllUnitPatternAffinities(Unit unit, ref List<DecisionResult> affinities);

	DecisionResult ComputeBestUnitPatternAffinityForUnit(Unit unit);

	float ComputeEncounterUnitAffinity(EncounterUnit encounterUnit, AIUnitAffinityDefinition unitAffinityDefinition);

	float ComputeUnitAffinity(Unit unit, AIUnitAffinityDefinition unitAffinityDefinition);

	void EnsureUnitDesignAffinities(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign);

	float GetUnitDesignAffinityToUnitPatternCategory(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign, StaticString unitPatternCategory, Cyrotor.Path.PathTokens tokens);

	List<StaticString> GetUnitPatternCategories();

	List<AIUnitAffinityDefinition> GetUnitPatternDefinitions();

	bool TryImproveUnitDesignCurrentUnitPattern(int ownerEmpireIndex, UnitDesign unitDesign, List<DecisionResult> newAffinities, bool keepSameUnitPattern);
}
