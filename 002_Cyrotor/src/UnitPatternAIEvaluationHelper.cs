/*
 * Scores how well a unit, encounter unit or unit design fits each AI unit pattern, and keeps a
 * per-design record of its best-fitting pattern. Initialize builds everything in order: it binds
 * the design-data repository, loads the shared AI parameters, builds one decision maker whose
 * outputs are those parameters, then loads the valid pattern definitions and registers the helper
 * as a service. Each scoring call first writes the unit's combat attributes into the decision
 * maker's single shared context and then evaluates definitions against it. So a fill must always
 * come right before its evaluation. Design records are filled lazily through a dummy unit, with
 * one shared result list guarded by a lock.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Path;
using Cyrotor.Test;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Tag("AI"), Tag("UnitTests")]
public class UnitPatternAIEvaluationHelper : AIHelper, IUnitPatternAIHelper, IService, ISimulationAIEvaluationHelper<AIUnitAffinityDefinition>, IAIEvaluationHelper<AIUnitAffinityDefinition, InterpreterContext>
{
    /// <summary>
    /// Looked up by parameter name in GetAIParameterConverters; stays null until Initialize runs.
    /// </summary>
    private IDatabase<AIParameterConverter> aiParameterConverterDatabase;
    private IAIUnitDesignDataRepository unitDesignDataRepository;
    /// <summary>
    /// Only definitions that passed CheckProportions during InitializeUnitPatternDefinitions; every
    /// scoring pass evaluates this list.
    /// </summary>
    private List<AIUnitAffinityDefinition> unitPatternAffinityDefinitions;
    /// <summary>
    /// Distinct categories of the kept definitions, in first-seen order;
    /// GetUnitDesignAffinityToUnitPatternCategory uses it to reject unknown categories.
    /// </summary>
    private List<StaticString> unitPatternCategories;
    /// <summary>
    /// Single decision maker whose Context is overwritten by every Fill call, so evaluations cannot
    /// interleave on one instance.
    /// </summary>
    private SimulationDecisionMaker<AIUnitAffinityDefinition> unitPatternDecisionMaker;
    /// <summary>
    /// One parameter set shared by every pattern; GetAIParameters returns it whatever definition is
    /// asked for.
    /// </summary>
    private IAIParameter<InterpreterContext>[] unitPatternsAiParameters;
    /// <summary>
    /// Scratch list reused by ComputeBestUnitPatternAffinityForUnit and the private
    /// EnsureUnitDesignAffinities, and also their lock object. Stored design data gets a ToArray
    /// copy, so reusing this list does not alter it.
    /// </summary>
    private List<DecisionResult> decisionResults = new List<DecisionResult>();
    /// <summary>
    /// Prefix for the registry keys that InitializeDecisionMaker reads the attribute maximums from.
    /// </summary>
    private static string registryPath = "AI/UnitAttributesBoundaries/";

    [Cyrotor.Test.UnitTestMethod("AI", Cyrotor.Test.UnitTestMethodAttribute.Scope.Game)]
    public static void UnitTest_AIUnitPatternEvaluation(UnitTestResult unitTestResult)
    {
        unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Running;
        unitTestResult.TestMessage = "This test needs the game to be launched to run";
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;
            return;
        }
        Game game = gameService.Game as Game;
        if (game == null)
        {
            unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;
            return;
        }
        // Taken from the AI scheduler's service container, where Initialize registers this helper.
        IUnitPatternAIHelper unitPatternAIHelper = AIScheduler.Services.GetService<IUnitPatternAIHelper>();
        if (unitPatternAIHelper == null)
        {
            unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;
            return;
        }
        List<AIUnitAffinityDefinition> unitPatternDefinitions = unitPatternAIHelper.GetUnitPatternDefinitions();
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
            for (int j = 0; j < departmentOfDefense.Armies.Count; j++)
            {
                Army army = departmentOfDefense.Armies[j];
                foreach (Unit unit in army.Units)
                {
                    AIUnitPatternDefinition definition;
                    foreach (AIUnitAffinityDefinition affinityDefinition in unitPatternDefinitions)
                    {
                        // Hard cast: an affinity definition that is not an AIUnitPatternDefinition
                        // throws InvalidCastException here.
                        definition = (AIUnitPatternDefinition) affinityDefinition;
                        float unitAffinity = unitPatternAIHelper.ComputeUnitAffinity(unit, definition);
                        Diagnostics.Log("[AIUnitPatternEvaluation] {0} Affinity to {1} : {2}", new object[] { unit.Name, definition.Name, unitAffinity });
                    }
                }
            }
            DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
            // Empires without an interior agency only have their army units logged.
            if (interior != null)
            {
                for (int k = 0; k < interior.Cities.Count; k++)
                {
                    City city = interior.Cities[k];
                    foreach (Unit cityUnit in city.Units)
                    {
                        foreach (AIUnitAffinityDefinition cityAffinityDefinition in unitPatternDefinitions)
                        {
                            AIUnitPatternDefinition cityPatternDefinition = (AIUnitPatternDefinition) cityAffinityDefinition;
                            float unitAffinity = unitPatternAIHelper.ComputeUnitAffinity(cityUnit, cityPatternDefinition);
                            Diagnostics.Log("[AIUnitPatternEvaluation] {0} Affinity to {1} : {2}", new object[] { cityUnit.Name, cityPatternDefinition.Name, unitAffinity });
                        }
                    }
                }
            }
        }
        unitTestResult.TestMessage = "Success";
        unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Success;
    }

    public static float ComputeUnitPatternCategoryAffinity(DecisionResult[] affinities, StaticString unitPatternCategory)
    {
        Diagnostics.Assert(affinities != null);
        float bestScore = float.MinValue;
        for (int i = 0; i < affinities.Length; i++)
        {
            DecisionResult result = affinities[i];
            AIUnitPatternDefinition element = result.Element as AIUnitPatternDefinition;
            if ((element.Category == unitPatternCategory) && (result.Score > bestScore))
            {
                bestScore = result.Score;
            }
        }
        return bestScore;
    }

    public void ComputeAllEncounterUnitPatternAffinities(EncounterUnit unit, ref List<DecisionResult> decisionResults)
    {
        this.FillInterpreterContextWithEncounterUnitAttributes(unit);
        decisionResults.Clear();
        this.unitPatternDecisionMaker.EvaluateDecisions(this.unitPatternAffinityDefinitions, ref decisionResults);
        // Only warns; the list is left as evaluated. The first entry is the one checked as the
        // best, and a score outside 0..1 is reported but not corrected.
        if ((decisionResults == null) || (decisionResults.Count == 0))
        {
            AILayer.LogWarning("[SCORING] No unit pattern for unit { " + unit.Unit.UnitDesign.Name + " }");
        }
        else if ((decisionResults[0].Score < 0f) || (decisionResults[0].Score > 1f))
        {
            AILayer.LogWarning(string.Concat(new object[] { "[SCORING] Best unit pattern { ", (decisionResults[0].Element as AIUnitPatternDefinition).Name, " } score { ", decisionResults[0].Score, " } is invalid for encounter unit { ", unit.Unit.UnitDesign.Name, " }" }));
        }
    }

    public void ComputeAllUnitPatternAffinities(Unit unit, ref List<DecisionResult> decisionResults)
    {
        this.FillInterpreterContextWithUnitAttributes(unit);
        this.unitPatternDecisionMaker.EvaluateDecisions(this.unitPatternAffinityDefinitions, ref decisionResults);
        if ((decisionResults == null) || (decisionResults.Count == 0))
        {
            AILayer.LogWarning("[SCORING] No unit pattern for unit { " + unit.UnitDesign.Name + " }");
        }
        else if ((decisionResults[0].Score < 0f) || (decisionResults[0].Score > 1f))
        {
            AILayer.LogWarning(string.Concat(new object[] { "[SCORING] Best unit pattern { ", (decisionResults[0].Element as AIUnitPatternDefinition).Name, " } score { ", decisionResults[0].Score, " } is invalid for unit { ", unit.UnitDesign.Name, " }" }));
        }
    }

    public DecisionResult ComputeBestUnitPatternAffinityForUnit(Unit unit)
    {
        lock (this.decisionResults)
        {
            this.decisionResults.Clear();
            this.ComputeAllUnitPatternAffinities(unit, ref this.decisionResults);
            return this.decisionResults[0];
        }
    }

    public float ComputeEncounterUnitAffinity(EncounterUnit encounterUnit, AIUnitAffinityDefinition unitAffinityDefinition)
    {
        this.FillInterpreterContextWithEncounterUnitAttributes(encounterUnit);
        DecisionResult result = this.unitPatternDecisionMaker.EvaluateDecision(unitAffinityDefinition);
        if (result.Score == float.MinValue)
        {
            return 0f;
        }
        if ((result.Score < 0f) || (result.Score > 1f))
        {
            AILayer.LogWarning("[SCORING] ComputeUnitAffinityToUnitPattern - Not normalized score of {0} for unit {1} and unitpattern {2}", new object[] { result.Score, encounterUnit.Unit.Name, unitAffinityDefinition.Name });
            return Mathf.Max(0f, Mathf.Min(result.Score, 1f));
        }
        return result.Score;
    }

    public float ComputeUnitAffinity(Unit unit, AIUnitAffinityDefinition unitAffinityDefinition)
    {
        this.FillInterpreterContextWithUnitAttributes(unit);
        DecisionResult result = this.unitPatternDecisionMaker.EvaluateDecision(unitAffinityDefinition);
        if (result.Score == float.MinValue)
        {
            return 0f;
        }
        if ((result.Score < 0f) || (result.Score > 1f))
        {
            AILayer.LogWarning("[SCORING] ComputeUnitAffinityToUnitPattern - Not normalized score of {0} for unit {1} and unitpattern {2}", new object[] { result.Score, unit.Name, unitAffinityDefinition.Name });
            return Mathf.Max(0f, Mathf.Min(result.Score, 1f));
        }
        return result.Score;
    }

    public void EnsureUnitDesignAffinities(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign)
    {
        AIUnitDesignData unitDesignData = null;
        if (this.unitDesignDataRepository.TryGetUnitDesignData(departmentOfDefense.Empire.Index, unitDesign.Model, out unitDesignData))
        {
            this.EnsureUnitDesignAffinities(departmentOfDefense, unitDesign, unitDesignData);
        }
    }

    public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
    {
        Diagnostics.Assert(this.aiParameterConverterDatabase != null);
        AIParameterConverter aiParameterConverter;
        if (!this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter))
        {
            yield break;
        }
        Diagnostics.Assert(aiParameterConverter != null);
        if (aiParameterConverter.ToAIParameters == null)
        {
            yield break;
        }
        for (int index = 0; index < aiParameterConverter.ToAIParameters.Length; index++)
        {
            yield return aiParameterConverter.ToAIParameters[index];
        }
    }

    public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(AIUnitAffinityDefinition unitPatternDefinition)
    {
        if (unitPatternDefinition == null)
        {
            throw new ArgumentNullException("unitPatternDefinition");
        }
        Diagnostics.Assert(this.unitPatternsAiParameters != null);
        for (int index = 0; index < this.unitPatternsAiParameters.Length; index++)
        {
            yield return this.unitPatternsAiParameters[index];
        }
    }

    public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(AIUnitAffinityDefinition unitPatternDefinition)
    {
        if (unitPatternDefinition == null)
        {
            throw new ArgumentNullException("unitPatternDefinition");
        }
        if (unitPatternDefinition.Prerequisites != null)
        {
            for (int index = 0; index < unitPatternDefinition.Prerequisites.Length; index++)
            {
                yield return unitPatternDefinition.Prerequisites[index];
            }
        }
    }

    public float GetUnitDesignAffinityToUnitPatternCategory(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign, StaticString unitPatternCategory, PathTokens tokens)
    {
        // For a category no kept definition uses, designs with the ReadonlyColonize ability get
        // float.MinValue and all others get a small fixed positive value.
        if (!this.unitPatternCategories.Contains(unitPatternCategory))
        {
            if (unitDesign.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
            {
                return float.MinValue;
            }
            return 0.0010203f;
        }
        // A null tokens argument skips the tag filter.
        if (tokens != null && !unitDesign.CheckAgainstTag(tokens))
        {
            return float.MinValue;
        }
        AIUnitDesignData unitDesignData = null;
        if (!this.unitDesignDataRepository.TryGetUnitDesignData(departmentOfDefense.Empire.Index, unitDesign.Model, out unitDesignData))
        {
            return 0.00102031f;
        }
        // Makes sure UnitPatternAffinities is filled before the product below. If the category has
        // no entry there, the factor is float.MinValue.
        this.EnsureUnitDesignAffinities(departmentOfDefense, unitDesign, unitDesignData);
        return (unitDesignData.ScoreModifier * ComputeUnitPatternCategoryAffinity(unitDesignData.UnitPatternAffinities, unitPatternCategory));
    }

    public List<StaticString> GetUnitPatternCategories()
    {
        return this.unitPatternCategories;
    }

    public List<AIUnitAffinityDefinition> GetUnitPatternDefinitions()
    {
        return this.unitPatternAffinityDefinitions;
    }

    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        yield return base.BindService<IAIUnitDesignDataRepository>(serviceContainer, delegate (IAIUnitDesignDataRepository service) {
            this.unitDesignDataRepository = service;
        });
        this.aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
        this.InitializeAIParameters();
        this.InitializeDecisionMaker();
        this.InitializeUnitPatternDefinitions();
        serviceContainer.AddService<IUnitPatternAIHelper>(this);
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
    }

    public override void Release()
    {
        base.Release();
        this.ReleaseDecisionMaker();
        this.ReleaseAIParameters();
        this.ReleaseUnitPatternDefinitions();
    }

    public bool TryImproveUnitDesignCurrentUnitPattern(int ownerEmpireIndex, UnitDesign unitDesign, List<DecisionResult> newAffinities, bool keepSameUnitPattern)
    {
        AIUnitDesignData unitDesignData = null;
        if (!this.unitDesignDataRepository.TryGetUnitDesignData(ownerEmpireIndex, unitDesign.Model, out unitDesignData))
        {
            return false;
        }
        return this.TryImproveUnitDesignCurrentUnitPattern(unitDesign, newAffinities, keepSameUnitPattern, unitDesignData);
    }

    private void ComputeAllUnitDesignAffinities_Slow(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign, ref List<DecisionResult> decisionResults)
    {
        Unit createdUnit = departmentOfDefense.CreateDummyUnitInTemporaryGarrison();
        DepartmentOfDefense.ApplyUnitDesignToUnit(createdUnit, unitDesign);
        this.ComputeAllUnitPatternAffinities(createdUnit, ref decisionResults);
        departmentOfDefense.DisposeDummyUnit(createdUnit);
    }

    private float DecisionParameterContextModifierDelegate(AIUnitAffinityDefinition aiEvaluableElement, StaticString aiParameterName)
    {
        for (int i = 0; i < aiEvaluableElement.ParameterProportions.Length; i++)
        {
            AIParameter.AIModifier modifier = aiEvaluableElement.ParameterProportions[i];
            if (modifier.Name == aiParameterName)
            {
                return modifier.Value;
            }
        }
        return 0f;
    }

    private void EnsureUnitDesignAffinities(DepartmentOfDefense departmentOfDefense, UnitDesign unitDesign, AIUnitDesignData unitDesignData)
    {
        lock (this.decisionResults)
        {
            if ((unitDesignData.CurrentUnitPattern == null) || (unitDesignData.CurrentUnitPattern == StaticString.Empty))
            {
                this.decisionResults.Clear();
                this.ComputeAllUnitDesignAffinities_Slow(departmentOfDefense, unitDesign, ref this.decisionResults);
                this.TryImproveUnitDesignCurrentUnitPattern(unitDesign, this.decisionResults, false, unitDesignData);
            }
        }
    }

    private void FillInterpreterContextWithEncounterUnitAttributes(EncounterUnit unit)
    {
        this.unitPatternDecisionMaker.Context.SimulationObject = unit.Unit;
        float attack = unit.GetPropertyValue(SimulationProperties.Attack);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeAttack", attack);
        float damage = unit.GetPropertyValue(SimulationProperties.Damage);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDamage", damage);
        float defense = unit.GetPropertyValue(SimulationProperties.Defense);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDefense", defense);
        float maxHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMaxHealth", maxHealth);
        float initiative = unit.GetPropertyValue(SimulationProperties.BattleInitiative);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeInitiative", initiative);
        float movement = unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMovement", movement);
        float range = unit.GetPropertyValue(SimulationProperties.BattleRange);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeRange", range);
        float health = unit.GetPropertyValue(SimulationProperties.Health);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeHealth", health);
    }

    private void FillInterpreterContextWithUnitAttributes(Unit unit)
    {
        // Refreshes the unit before reading, so the registered values come from its current state
        // and not from a stale simulation.
        unit.Refresh(false);
        this.unitPatternDecisionMaker.Context.SimulationObject = unit;
        float attack = unit.GetPropertyValue(SimulationProperties.Attack);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeAttack", attack);
        float damage = unit.GetPropertyValue(SimulationProperties.Damage);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDamage", damage);
        float defense = unit.GetPropertyValue(SimulationProperties.Defense);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDefense", defense);
        float maxHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        // A zero or negative maximum health is logged and replaced with 1, so the context never
        // holds a non-positive maximum.
        if (maxHealth <= 0f)
        {
            AILayer.LogWarning("Invalid maximum health. MaxHealth = {0}", new object[] { maxHealth });
            maxHealth = 1f;
        }
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMaxHealth", maxHealth);
        float initiative = unit.GetPropertyValue(SimulationProperties.BattleInitiative);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeInitiative", initiative);
        float movement = unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMovement", movement);
        float range = unit.GetPropertyValue(SimulationProperties.BattleRange);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeRange", range);
        float health = unit.GetPropertyValue(SimulationProperties.Health);
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeHealth", health);
    }

    private void InitializeAIParameters()
    {
        Diagnostics.Assert(this.unitPatternsAiParameters == null);
        IDatabase<AIParameterDatatableElement> database = Databases.GetDatabase<AIParameterDatatableElement>(false);
        Diagnostics.Assert(database != null);
        AIParameterDatatableElement element;
        if (database.TryGetValue("UnitRatios", out element))
        {
            if (element.AIParameters != null)
            {
                this.unitPatternsAiParameters = new IAIParameter<InterpreterContext>[element.AIParameters.Length];
                for (int i = 0; i < element.AIParameters.Length; i++)
                {
                    AIParameterDatatableElement.AIParameter parameter = element.AIParameters[i];
                    Diagnostics.Assert(parameter != null);
                    this.unitPatternsAiParameters[i] = parameter.Instantiate();
                }
            }
            else
            {
                AILayer.LogWarning("[SCORING] UnitPatternAttributes has no AI Parameters.");
            }
        }
        else
        {
            AILayer.LogWarning("[SCORING] UnitPatternAttributes has no AI Parameters.");
        }
    }

    private void InitializeDecisionMaker()
    {
        this.unitPatternDecisionMaker = new SimulationDecisionMaker<AIUnitAffinityDefinition>(this, null);
        this.unitPatternDecisionMaker.ParameterContextModifierDelegate = new Func<AIUnitAffinityDefinition, StaticString, float>(this.DecisionParameterContextModifierDelegate);
        Diagnostics.Assert(this.unitPatternsAiParameters != null);
        for (int i = 0; i < this.unitPatternsAiParameters.Length; i++)
        {
            this.unitPatternDecisionMaker.RegisterOutput(this.unitPatternsAiParameters[i].Name);
        }
        float attackMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeAttack_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeAttack_MaxValue", attackMaxValue);
        float damageMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeDamage_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDamage_MaxValue", damageMaxValue);
        float defenseMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeDefense_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeDefense_MaxValue", defenseMaxValue);
        float maxHealthMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeMaxHealth_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMaxHealth_MaxValue", maxHealthMaxValue);
        float initiativeMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeInitiative_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeInitiative_MaxValue", initiativeMaxValue);
        float movementMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeMovement_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeMovement_MaxValue", movementMaxValue);
        float rangeMaxValue = Runtime.Registry.GetValue<float>(registryPath + "AIUnitAttributeRange_MaxValue");
        this.unitPatternDecisionMaker.Context.Register("AIUnitAttributeRange_MaxValue", rangeMaxValue);
    }

    private void InitializeUnitPatternDefinitions()
    {
        IDatabase<AIUnitPatternDefinition> database = Databases.GetDatabase<AIUnitPatternDefinition>(false);
        Diagnostics.Assert(database != null);
        Diagnostics.Assert(this.unitPatternAffinityDefinitions == null);
        this.unitPatternAffinityDefinitions = new List<AIUnitAffinityDefinition>();
        Diagnostics.Assert(this.unitPatternCategories == null);
        this.unitPatternCategories = new List<StaticString>();
        foreach (AIUnitPatternDefinition patDef in database)
        {
            if (patDef.CheckProportions())
            {
                this.unitPatternAffinityDefinitions.Add(patDef);
                if (!this.unitPatternCategories.Contains(patDef.Category))
                {
                    this.unitPatternCategories.Add(patDef.Category);
                }
            }
            else
            {
                AILayer.LogWarning("[SCORING] Unit Pattern Definition {0} has been ignored because the sum of its proportions is not 100", new object[] { patDef.Name});
            }
        }
    }

    private void ReleaseAIParameters()
    {
        this.unitPatternsAiParameters = null;
    }

    private void ReleaseDecisionMaker()
    {
        this.unitPatternDecisionMaker = null;
    }

    private void ReleaseUnitPatternDefinitions()
    {
        this.unitPatternAffinityDefinitions = null;
        this.unitPatternCategories = null;
    }

    private bool TryImproveUnitDesignCurrentUnitPattern(UnitDesign unitDesign, List<DecisionResult> newAffinities, bool keepSameUnitPattern, AIUnitDesignData unitDesignData)
    {
        if (unitDesignData.UnitPatternAffinities == null)
        {
            DecisionResult result = newAffinities[0];
            AIUnitPatternDefinition element = result.Element as AIUnitPatternDefinition;
            unitDesignData.UnitPatternAffinities = newAffinities.ToArray();
            unitDesignData.CurrentUnitPattern = element.Name;
            unitDesignData.CurrentUnitPatternAffinity = result.Score;
            return true;
        }
        if (keepSameUnitPattern)
        {
            for (int i = 0; i < newAffinities.Count; i++)
            {
                DecisionResult affinity = newAffinities[i];
                AIUnitPatternDefinition patternDefinition = affinity.Element as AIUnitPatternDefinition;
                if ((patternDefinition.Name == unitDesignData.CurrentUnitPattern) && (unitDesignData.CurrentUnitPatternAffinity < affinity.Score))
                {
                    unitDesignData.UnitPatternAffinities = newAffinities.ToArray();
                    unitDesignData.CurrentUnitPatternAffinity = affinity.Score;
                    return true;
                }
            }
        }
        else
        {
            // Sums the positive scores among the first Count / 5 results (integer division).
            // Example: 10 results scored 0.8, 0.5, ... sum 0.8 + 0.5 = 1.3; if the current
            // affinity is 0.9, the record becomes Mixed at 1.3. With fewer than 5 results the sum
            // stays 0.
            float mixedScore = 0f;
            for (int j = 0; j < (newAffinities.Count / 5); j++)
            {
                DecisionResult candidate = newAffinities[j];
                if (candidate.Score > 0f)
                {
                    mixedScore += newAffinities[j].Score;
                }
            }
            if (unitDesignData.CurrentUnitPatternAffinity < mixedScore)
            {
                unitDesignData.UnitPatternAffinities = newAffinities.ToArray();
                unitDesignData.CurrentUnitPattern = "Mixed";
                unitDesignData.CurrentUnitPatternAffinity = mixedScore;
                return true;
            }
        }
        return false;
    }
}
