/*
 * Condenses agent criticity values from the resource and diplomacy AMAS layers into research
 * weights and two technology weights, then publishes them in one blackboard message on every
 * update. Initialize finds both layers on the player's AMAS entity, sizes the weight array from
 * ResearchAgentNames, adds the message and registers AmasUpdate on the AmasUpdate pass. AmasUpdate
 * averages two city-level agents over the empire's cities and clamps the remaining empire-level
 * agents after adding a population ratio. It then reads the peace and alliance technology agents
 * and writes everything into the message, recreating it if the blackboard no longer holds it.
 * ChangeAIStrategicPlan separately pushes a plan's resource agent modifiers onto the resource
 * AMAS.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework.Decision;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class AILayer_AmasEmpire : AILayer
{
    public static StaticString BribePacificationRelevancyAgentName = "BribePacificationRelevance";

    public static StaticString EconomicGrowthAgentName = "EconomicGrowth";

    public static StaticString EmpireExpansionAgentName = "EmpireExpansion";

    public static StaticString EmpireSafetyAgentName = "EmpireSafety";

    public static StaticString MilitaryEffortAgentName = "MilitaryEffort";

    public static StaticString MilitaryPacificationRelevancyAgentName = "MilitaryPacificationRelevance";

    public static StaticString MinorFactionThreatAgentName = "MinorFactionThreat";

    /// <summary>
    /// Indexed in parallel with ResearchAgentNames: AmasUpdate pairs entry i of both arrays for i
    /// from 2 upward, so it never reads the first two entries here and reordering either array
    /// breaks the pairing.
    /// </summary>
    public static StaticString[] PopulationPropertyNames =
    {
        SimulationProperties.FoodPopulation,
        SimulationProperties.IndustryPopulation,
        SimulationProperties.SciencePopulation,
        SimulationProperties.DustPopulation,
        SimulationProperties.CityPointPopulation
    };

    public static StaticString RegionEconomicGrowthAgentName = "RegionEconomicGrowth";

    public static StaticString RegionEconomicWeightAgentName = "RegionEconomicWeight";

    public static StaticString RegionSafetyAgentName = "RegionSafety";

    /// <summary>
    /// Order matters: AmasUpdate reads entries 0 and 1 per city and averages them, and reads
    /// entries 2 onward from the empire agent group; researchWeight uses the same indices.
    /// </summary>
    public static StaticString[] ResearchAgentNames =
    {
        AILayer_ResourceAmas.AgentNames.PopulationReferenceTurnCount,
        AILayer_ResourceAmas.AgentNames.IndustryReferenceTurnCount,
        AILayer_ResourceAmas.AgentNames.TechnologyReferenceTurnCount,
        AILayer_ResourceAmas.AgentNames.NetEmpireMoney,
        AILayer_ResourceAmas.AgentNames.NetEmpirePrestige
    };
    
    public static StaticString TechnologyParleyRelevanceAgentName = "TechnologyParleyRelevance";

    private AIEntity_Empire aiEmpire;

    private AILayer_DiplomacyAmas aiLayerDiplomacyAmas;

    private AILayer_ResourceAmas aiLayerResourceAmas;

    /// <summary>
    /// One weight per ResearchAgentNames entry. The same array reference is handed to the
    /// blackboard message on every update, so the message sees each later refill.
    /// </summary>
    private float[] researchWeight;

    public ulong AmasEmpireDataMessageID { get; private set; }

    protected Empire Empire
    {
        get
        {
            if (base.AIEntity == null)
            {
                return null;
            }
            return base.AIEntity.Empire;
        }
    }
    
    public void ChangeAIStrategicPlan(AIStrategicPlanDefinition strategicPlanDefinition)
    {
        if (strategicPlanDefinition == null)
        {
            throw new ArgumentNullException("strategicPlan");
        }

        var layerStrategy = this.aiEmpire.GetLayer<AILayer_Strategy>();
        Diagnostics.Assert(layerStrategy != null);

        AgentModifier[] agentModifiers = null;

        if (strategicPlanDefinition.AgentModifierGroups != null)
        {
            // The loop does not stop at a match, so if several groups carry the resource modifier
            // name, the last one wins.
            for (int i = 0; i < strategicPlanDefinition.AgentModifierGroups.Length; i++)
            {
                AgentModifierGroupDefinition agentModifierGroupDefinition = strategicPlanDefinition.AgentModifierGroups[i];
                Diagnostics.Assert(agentModifierGroupDefinition != null);
                if (agentModifierGroupDefinition.Name == AILayer_Strategy.ResourceAgentModifier)
                {
                    agentModifiers = agentModifierGroupDefinition.AgentModifiers;
                }
            }
        }

        Diagnostics.Assert(this.aiLayerResourceAmas != null);
        // Nothing is applied when the plan has no matching group or the resource AMAS has not been
        // built yet.
        if (this.aiLayerResourceAmas.Amas != null && agentModifiers != null)
        {
            this.aiLayerResourceAmas.ApplyAgentModifier(this.aiLayerResourceAmas.Amas, agentModifiers);
        }
    }

    public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
    {
        // The base initialization runs first so that AIEntity is available to the lookups below.
        yield return base.Initialize(aiEntity);

        this.aiEmpire = aiEntity as AIEntity_Empire;
        var personalityAIService = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        Diagnostics.Assert(personalityAIService != null);

        Diagnostics.Assert(this.AIEntity != null);
        AIEntity amasEntity = this.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
        Diagnostics.Assert(amasEntity != null);

        this.aiLayerResourceAmas = amasEntity.GetLayer<AILayer_ResourceAmas>();
        Diagnostics.Assert(this.aiLayerResourceAmas != null);

        this.aiLayerDiplomacyAmas = amasEntity.GetLayer<AILayer_DiplomacyAmas>();
        Diagnostics.Assert(this.aiLayerDiplomacyAmas != null);
        
        // Research
        Diagnostics.Assert(ResearchAgentNames != null);
        // Sized from the name list so that every agent index has a weight slot.
        this.researchWeight = new float[AILayer_AmasEmpire.ResearchAgentNames.Length];
        
        // AmasEmpireDataMessage
        var message = new AmasEmpireDataMessage();

        // The ID is kept so that AmasUpdate can find and refresh this same message on each pass.
        this.AmasEmpireDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(message);
        this.AIEntity.RegisterPass(AIEntity.Passes.AmasUpdate.ToString(), "LayerAmasEmpire_AmasUpdate", this.AmasUpdate, this, new StaticString[0]);
    }

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Dead
               && this.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Deactivated;
    }

    public override void Release()
    {
        base.Release();

        this.researchWeight = null;
        this.aiEmpire = null;
        this.aiLayerResourceAmas = null;
        this.aiLayerDiplomacyAmas = null;
    }
    
    protected void AmasUpdate(StaticString context, StaticString pass)
    {
        // Research weights
        Diagnostics.Assert(ResearchAgentNames != null);
        Diagnostics.Assert(this.aiLayerResourceAmas != null && this.aiLayerDiplomacyAmas != null);
        Diagnostics.Assert(this.researchWeight != null && this.researchWeight.Length > 0);

        var empire = aiLayerResourceAmas.Amas;
        if (empire != null)
        {
            Diagnostics.Assert(this.Empire != null);
            ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
            float research = 0f;
            float industryObjective = 0;

            for (int i = 0; i < cities.Count; i++)
            {
                AgentGroup cityAgent = this.aiLayerResourceAmas.GetCityAgentGroup(cities[i]);
                Agent agent;
                agent = cityAgent.GetAgent(ResearchAgentNames[0]);
                // A NaN intensity adds nothing, but that city still counts in the divisor below.
                if (agent != null && !float.IsNaN(agent.CriticityMax.Intensity))
                {
                    research += agent.CriticityMax.Intensity;
                }

                agent = cityAgent.GetAgent(ResearchAgentNames[1]);
                if (agent != null && !float.IsNaN(agent.CriticityMax.Intensity))
                {
                    industryObjective += agent.CriticityMax.Intensity;
                }
            }

            var cityLength = cities.Count;
            // With no cities both sums are 0 and are divided by 1, giving weights of 0. With three
            // cities reporting 0.2, 0.4 and NaN, research is 0.6 / 3 = 0.2.
            if (cityLength == 0) cityLength = 1;
            this.researchWeight[0] = research / cityLength;
            this.researchWeight[1] = industryObjective / cityLength;

            for (int i = 2; i < ResearchAgentNames.Length; i++)
            {
                StaticString agentName = ResearchAgentNames[i];
                var agent = empire.GetAgent(agentName);
                if (agent == null || float.IsNaN(agent.CriticityMax.Intensity))
                {
                    this.researchWeight[i] = 0f;
                }
                else
                {
                    // The population ratio counts double. For example, an intensity of 0.3 with a
                    // ratio of 0.25 gives 0.3 + 0.5 = 0.8, while a ratio of 0.5 gives 1.3, which
                    // is clamped to 1.
                    this.researchWeight[i] = Mathf.Clamp01(agent.CriticityMax.Intensity + (2 * this.GetPopulationRatio(PopulationPropertyNames[i])));
                }
            }
        }
        else
        {
            // In this case the weights keep their values from the previous update, and the message
            // below still receives them.
            AILayer.LogError("Can't found agent group empire.");
        }

        float peaceTechnologyWeight = 0.0f;
        float allianceTechnologyWeight = 0.0f;

        // The diplomacy agents are read whether or not the resource AMAS exists.
        Agent technologyParleyRelevanceAgent = this.aiLayerDiplomacyAmas.Amas.GetAgent(AILayer_DiplomacyAmas.AgentNames.PeaceTechnologyAgent);
        Diagnostics.Assert(technologyParleyRelevanceAgent != null && technologyParleyRelevanceAgent.CriticityMax != null);
        peaceTechnologyWeight = technologyParleyRelevanceAgent.CriticityMax.Intensity;

        technologyParleyRelevanceAgent = this.aiLayerDiplomacyAmas.Amas.GetAgent(AILayer_DiplomacyAmas.AgentNames.AllianceTechnologyAgent);
        Diagnostics.Assert(technologyParleyRelevanceAgent != null && technologyParleyRelevanceAgent.CriticityMax != null);
        allianceTechnologyWeight = technologyParleyRelevanceAgent.CriticityMax.Intensity;
        
        AmasEmpireDataMessage message = this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AmasEmpireDataMessageID) as AmasEmpireDataMessage;
        // If the blackboard no longer holds the message, a fresh one is added and its ID replaces
        // the old one, so later updates target the new message.
        if (message == null)
        {
            message = new AmasEmpireDataMessage();
            this.AmasEmpireDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(message);
        }

        message.TimeOut = 1;
        message.ResearchWeights = this.researchWeight;
        message.PeaceTechnologyWeight = peaceTechnologyWeight;
        message.AllianceTechnologyWeight = allianceTechnologyWeight;
    }

    private float GetPopulationRatio(StaticString populationPropertyName)
    {
        // Sums the named population property over every city and divides by the empire's total
        // Population. For example, cities with 2 and 3 give 5, and 5 / 10 = 0.5.
        float wantedPopulation = 0f;

        DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
        {
            City city = departmentOfTheInterior.Cities[i];
            wantedPopulation += city.GetPropertyValue(populationPropertyName);
        }

        float currentPopulation = Empire.GetPropertyValue(SimulationProperties.Population);
        // The negated comparison also catches NaN, so zero, negative or NaN population gives a
        // ratio of 0 rather than a division result.
        return !(currentPopulation > 0f) ? 0f : (wantedPopulation / currentPopulation);
    }
}
