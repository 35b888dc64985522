/*
 * Empire-level strategy layer for the AI. On each AmasUpdate pass it refreshes a small snapshot of
 * the empire's situation (besieged and mature city counts, war flags, focus scores), advances the
 * main strategic plan state machine, and then assigns the current plan's city specializations.
 * Initialize registers the passes, builds the plan, and caches the departments, helpers and the
 * optional strategic network. Load then seeds the commander-mission counters and begins the
 * restored plan state again, so Initialize must run first. Plan states and other layers read the
 * snapshot through the boolean query methods, and read plan-driven scores through GetScore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy")]
public class AILayer_Strategy : AILayer, IXmlSerializable
{
    public const string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy";

    /// <summary>
    /// Per-update snapshot. Only UpdateStrategicInformation writes it, and the public query methods
    /// read it; every value stays at its default until the first AmasUpdate.
    /// </summary>
    private class StrategicInfo
    {
        public float BesiegedCityCount { get; set; }

        public bool IsAtWarWithSomeone { get; set; }

        public bool IsPreparingWarWithSomeone { get; set; }

        public int MatureCityCount { get; set; }

        public int NeutralRegionAround { get; set; }
        public bool DoIWantThisWarToContinue { get; set; }
    }

    /// <summary>
    /// Shared modifier-group key names; no code in this class reads them.
    /// </summary>
    public static StaticString AccountManagerParameterModifier = "AccountManager";

    public static StaticString CityBoostParameterModifier = "CityBoost";

    public static StaticString ColonizationParameterModifier = "Colonization";

    public static StaticString EmpirePlanParameterModifier = "EmpirePlan";

    public static StaticString ResearchParameterModifier = "Research";

    public static StaticString ResourceBoosterParameterModifier = "ResourceBoosters";

    public static StaticString AffinityBoosterParameterModifier = "AffinityBoosters";

    public static StaticString ResourceAgentModifier = "Resource";

    private AIStrategicPlan_Main mainStrategicPlan;

    private IGameStatisticsManagementService gameStatisticsManagement;

    private IAIDataRepositoryAIHelper aiDataRepositoryHelper;

    private AILayer_Colonization colonizationLayer;

    /// <summary>
    /// Created in Initialize and filled in Load with a zero count for each commander category.
    /// </summary>
    private Dictionary<StaticString, int> currentCommanderMissionCountByCategory;
    private DepartmentOfForeignAffairs departmentOfForeignAffairs;

    private DepartmentOfTheInterior departmentOfTheInterior;

    private IEntityInfoAIHelper entityInfoHelper;

    private Game game;

    private StrategicNetwork strategicNetwork;

    private StrategicInfo strategicInfo = new StrategicInfo();

    /// <summary>
    /// Multipliers applied to the focus values registered in UpdateStrategicInformation; the
    /// default of 1 leaves a ratio unscaled.
    /// </summary>
    [InfluencedByPersonality]
    private float researchScoreFactor = 1f;

    [InfluencedByPersonality]
    private float economicScoreFactor = 1f;

    [InfluencedByPersonality]
    private float diplomaticScoreFactor = 1f;

    [InfluencedByPersonality]
    private float prepareWarScoreFactor = 1f;


    /// <summary>
    /// Receives the ScienceFocus, EconomicFocus, DiplomacyFocus and PrepareWar values on every
    /// AmasUpdate; its persistence duration is set in Initialize from game speed.
    /// </summary>
    public AIData FocusAIData { get; set; }

    public AIStrategicPlan_Main MainStrategicPlan
    {
        get
        {
            return this.mainStrategicPlan;
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        // Captured before base.ReadXml moves the reader, because afterwards the emptiness of the
        // layer element can no longer be read.
        bool isNotEmptyElement = !reader.IsEmptyElement();
        base.ReadXml(reader);

        // When the saved plan element is not next, a non-empty element's current node is skipped
        // so reading can continue past it.
        if (reader.IsStartElement("AIStrategicPlan_StateMachine"))
        {
            reader.ReadElementSerializable<AIStrategicPlan_Main>("AIStrategicPlan_StateMachine", ref this.mainStrategicPlan);
        }
        else if (isNotEmptyElement)
        {
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        // Written under the same element name that ReadXml looks for, so the saved plan state
        // round-trips.
        writer.WriteElementSerializable<AIStrategicPlan_Main>("AIStrategicPlan_StateMachine", ref this.mainStrategicPlan);
    }

    /// <summary>
    /// True only if the empire is able to colonize and the intelligence helper lists at least one
    /// region to colonize, with 0 passed as the threshold argument.
    /// </summary>
    public bool CanExpandWithoutWar()
    {
        if (!AILayer_Colonization.IsAbleToColonize(this.AIEntity.Empire))
        {
            return false;
        }
        IIntelligenceAIHelper service = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
        List<Region> list = new List<Region>();
        service.TryGetListOfRegionToColonize(this.AIEntity.Empire, 0f, ref list);
        return list.Count > 0;
    }

    public bool IsAtWar()
    {
        return strategicInfo.IsAtWarWithSomeone;
    }

    /// <summary>
    /// With no cities it returns false before dividing. Otherwise it compares the besieged share
    /// strictly against the limit: 1 besieged city out of 4 gives 0.25, so a limit of 0.25 returns
    /// false and a limit of 0.2 returns true.
    /// </summary>
    public bool IsThreatHigh(float limitToThreat)
    {
        if (departmentOfTheInterior.Cities.Count == 0)
        {
            return false;
        }
        float besiegedCityRatio = this.strategicInfo.BesiegedCityCount / departmentOfTheInterior.Cities.Count;
        if (besiegedCityRatio > limitToThreat)
        {
            return true;
        }
        return false;
    }

    public bool IsWarTooHeavy(float limitToWarRatio)
    {
        return false;
    }

    /// <summary>
    /// Any nonzero WantedNewCity counts as wanting to colonize, negative values included.
    /// </summary>
    public bool StillWantToColonize()
    {
        int wantedNewCity = this.colonizationLayer.WantedNewCity;
        if (wantedNewCity == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An empire with no cities always wants to expand. Otherwise it expands when the mature share
    /// reaches the limit (&gt;=), or when population per city minus the city count exceeds the
    /// population limit. Example: population 20 over 4 cities gives 5 - 4 = 1, so that branch needs
    /// a limit below 1; 3 mature cities out of 4 give 0.75, which meets a limit of 0.75.
    /// </summary>
    public bool WantToExpand(float limitOfMatureCity, float limitPopulationToExpand)
    {
        if (departmentOfTheInterior.Cities.Count == 0)
        {
            return true;
        }
        float population = this.AIEntity.Empire.GetPropertyValue(SimulationProperties.Population);
        float populationPerCityMinusCityCount = population / departmentOfTheInterior.Cities.Count - departmentOfTheInterior.Cities.Count;
        if (this.strategicInfo.MatureCityCount / (float)departmentOfTheInterior.Cities.Count >= limitOfMatureCity || populationPerCityMinusCityCount > limitPopulationToExpand)
        {
            return true;
        }
        return false;
    }

    public bool WantWarWithSomeone()
    {
        return this.strategicInfo.IsPreparingWarWithSomeone;
    }

    /// <summary>
    /// Also true with zero cities, since both counts are then 0. The mature count comes from the
    /// last AmasUpdate while the city count is live, so the two can disagree between updates.
    /// </summary>
    public bool HasOnlyMatureCities()
    {
        return this.strategicInfo.MatureCityCount == departmentOfTheInterior.Cities.Count;
    }

    public bool DoIWantThisWarToContinue()
    {
        return this.strategicInfo.DoIWantThisWarToContinue;
    }

    public bool AtLeastOneCityIsMature()
    {
        return this.strategicInfo.MatureCityCount > 0;
    }

    public StrategicNetwork StrategicNetwork
    {
        get
        {
            return this.strategicNetwork;
        }
    }

    /// <summary>
    /// Delegates to the plan state machine. The callers in this class treat a null result as no
    /// plan.
    /// </summary>
    public AIStrategicPlanDefinition GetCurrentStrategicPlan()
    {
        return this.mainStrategicPlan.GetStateDefinition();
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        // The base initialization runs first, because the pass registration below goes through
        // this.AIEntity.
        yield return base.Initialize(aiEntity);

        this.currentCommanderMissionCountByCategory = new Dictionary<StaticString, int>();

        this.AIEntity.RegisterPass(global::AIEntity.Passes.AmasUpdate.ToString(), "AILayer_Strategy_AmasUpdate", this.AmasUpdate, this, new StaticString[0]);
        this.AIEntity.RegisterPass(global::AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Strategy_CreateLocalNeedsPass", this.CreateLocalNeeds, this, new StaticString[0]);

        // The plan is built here, and Load later begins its restored state, which requires this
        // ordering.
        this.InitializeMainStrategicPlan();

        this.departmentOfForeignAffairs = this.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
        this.colonizationLayer = this.AIEntity.GetLayer<AILayer_Colonization>();

        this.entityInfoHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
        this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();

        var strategicNetworkDatabase = Databases.GetDatabase<StrategicNetworkDefinition>(false);
        StrategicNetworkDefinition networkDefinition;
        // The strategic network exists only when the database has a "Default" definition; every
        // later use of it is null-checked.
        if (strategicNetworkDatabase.TryGetValue("Default", out networkDefinition))
        {
            this.strategicNetwork = new StrategicNetwork();
            this.strategicNetwork.Initialize(this.AIEntity, networkDefinition);
        }

        // Focus values persist for about as many turns as researching one technology, scaled by
        // game speed: 8 turns at multiplier 1.5 gives RoundToInt(12) = 12, and at 1.25 gives 10.
        int idealNumberOfTurnsToResearchTechnology = 8;
        int persistanceDuration = Mathf.RoundToInt(idealNumberOfTurnsToResearchTechnology * this.AIEntity.Empire.SimulationObject.GetPropertyValue(SimulationProperties.GameSpeedMultiplier));
        this.FocusAIData = new AIData(persistanceDuration);

        this.gameStatisticsManagement = Services.GetService<IGameStatisticsManagementService>();
        IGameService gameService = Services.GetService<IGameService>();
        this.game = (gameService.Game as Game);
    }

    /// <summary>
    /// True only while the AI player controls the empire; ChangeCityStates checks this before
    /// touching any city state.
    /// </summary>
    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    /// <summary>
    /// Depends on Initialize having created the counter dictionary. Calling Load twice would throw,
    /// because Dictionary.Add rejects duplicate keys.
    /// </summary>
    public override IEnumerator Load()
    {
        yield return base.Load();

        // Seeds a zero count for the first 20 category values, keyed by each enum value's string
        // name.
        for (int i = 0; i < 20; i++)
        {
            AICommanderMissionDefinition.AICommanderCategory category = (AICommanderMissionDefinition.AICommanderCategory)i;
            this.currentCommanderMissionCountByCategory.Add(category.ToString(), 0);
        }

        // The restored current state is begun again after loading; for AIStrategicPlan_State,
        // Begin reapplies the plan's parameter modifiers.
        if (this.mainStrategicPlan.CurrentState != null)
        {
            this.mainStrategicPlan.CurrentState.Begin();
        }
        if (strategicNetwork != null)
        {
            this.strategicNetwork.Load();
        }
    }

    public override void Release()
    {
        base.Release();
        if (this.currentCommanderMissionCountByCategory != null)
        {
            this.currentCommanderMissionCountByCategory.Clear();
            this.currentCommanderMissionCountByCategory = null;
        }

        // The plan is released before its reference is dropped.
        if (this.mainStrategicPlan != null)
        {
            this.mainStrategicPlan.Release();
            this.mainStrategicPlan = null;
        }

        this.strategicNetwork = null;

        this.departmentOfForeignAffairs = null;
        this.departmentOfTheInterior = null;
        this.colonizationLayer = null;

        this.entityInfoHelper = null;
        this.aiDataRepositoryHelper = null;

        this.game = null;
    }

    /// <summary>
    /// Order matters here. The network is computed and the snapshot refreshed before the plan
    /// updates, because plan transitions query the snapshot (Start checks AtLeastOneCityIsMature).
    /// Specialization runs last so that it uses the plan chosen in this update.
    /// </summary>
    protected void AmasUpdate(StaticString context, StaticString pass)
    {
        if (strategicNetwork != null)
        {
            this.strategicNetwork.Compute();
        }
        this.UpdateStrategicInformation();

        this.UpdateMainStrategicPlan();
        this.ApplyCitySpecialization();
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
    }

    /// <summary>
    /// Returns at once unless the AI controls the empire. Otherwise it recomputes which cities are
    /// Forge: it resets all of them to Balanced, then marks the highest net-production mature
    /// cities that are not besieged, up to the plan's share of the city count.
    /// </summary>
    private void ChangeCityStates()
    {
        if (!this.IsActive())
        {
            return;
        }
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
        {
            AIData_City cityAIData;
            // Every Forge city goes back to Balanced first, so the forge set is rebuilt from
            // scratch on each call.
            if (this.aiDataRepositoryHelper.TryGetAIData<AIData_City>(departmentOfTheInterior.Cities[i].GUID, out cityAIData) && cityAIData.CurrentCityState == AIEntity_City.Forge)
            {
                cityAIData.CurrentCityState = AIEntity_City.Balanced;
            }
        }
        AIStrategicPlanDefinition currentStrategicPlan = this.GetCurrentStrategicPlan();
        if (currentStrategicPlan == null || currentStrategicPlan.CitySpecializations == null || currentStrategicPlan.CitySpecializations.MaximalSpecializationPercentage <= 0f)
        {
            return;
        }
        // Slots are ceil(percentage × city count); 0.3 with 5 cities gives ceil(1.5) = 2 forges.
        int remainingForgeSlots = Mathf.CeilToInt(currentStrategicPlan.CitySpecializations.MaximalSpecializationPercentage * departmentOfTheInterior.Cities.Count);
        if (remainingForgeSlots == 0)
        {
            return;
        }
        List<int> list = new List<int>();
        for (int j = 0; j < departmentOfTheInterior.Cities.Count; j++)
        {
            // Candidates are mature cities that are not under siege; the list holds indexes into
            // Cities, not the cities themselves.
            if (departmentOfTheInterior.Cities[j].BesiegingEmpire == null && this.entityInfoHelper.IsCityMature(departmentOfTheInterior.Cities[j]))
            {
                list.Add(j);
            }
        }
        // Descending NetCityProduction, so the most productive candidates become forges first.
        list.Sort((int left, int right) =>
        {
            float leftNetProduction = departmentOfTheInterior.Cities[left].GetPropertyValue(SimulationProperties.NetCityProduction);
            float rightNetProduction = departmentOfTheInterior.Cities[right].GetPropertyValue(SimulationProperties.NetCityProduction);
            return -1 * leftNetProduction.CompareTo(rightNetProduction);
        });
        for (int k = 0; k < list.Count; k++)
        {
            AIData_City forgeCityAIData;
            // A city without AI data is passed over without using a slot.
            if (this.aiDataRepositoryHelper.TryGetAIData<AIData_City>(departmentOfTheInterior.Cities[list[k]].GUID, out forgeCityAIData))
            {
                forgeCityAIData.CurrentCityState = AIEntity_City.Forge;
                remainingForgeSlots--;
                if (remainingForgeSlots <= 0)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs only when the plan defines a positive specialization percentage and a specialization
    /// list. It clears SpecializedState on every city that has AI data, then hands out each listed
    /// specialization, in order, to Balanced cities only.
    /// </summary>
    private void ApplyCitySpecialization()
    {
        AIStrategicPlanDefinition currentPlanDefinition = this.GetCurrentStrategicPlan();
        if (currentPlanDefinition == null 
            || currentPlanDefinition.CitySpecializations == null 
            || currentPlanDefinition.CitySpecializations.MaximalSpecializationPercentage <= 0f 
            || currentPlanDefinition.CitySpecializations.CitySpecializations == null)
        {
            return;
        }
        // Budget is ceil(percentage × city count); it is capped below at the number of Balanced
        // cities.
        int specializationBudget = Mathf.CeilToInt(currentPlanDefinition.CitySpecializations.MaximalSpecializationPercentage * departmentOfTheInterior.Cities.Count);
        if (specializationBudget == 0)
        {
            return;
        }
        List<int> list = new List<int>();
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
        {
            AIData_City cityAIData;
            if (this.aiDataRepositoryHelper.TryGetAIData<AIData_City>(departmentOfTheInterior.Cities[i].GUID, out cityAIData))
            {
                // Each city's previous specialization is cleared on every pass, so a city keeps
                // one only if it is chosen again.
                cityAIData.SpecializedState = StaticString.Empty;
                if (cityAIData.CurrentCityState == AIEntity_City.Balanced)
                {
                    list.Add(i);
                }
            }
        }
        specializationBudget = Mathf.Min(specializationBudget, list.Count);
        // Each specialization takes ceil(remaining budget × its percentage), clamped to what is
        // left, so earlier entries are served first. Example: with a budget of 4 and percentages
        // 0.5 then 1, the first takes 2 cities and the second takes ceil(2 × 1) = 2.
        for (int j = 0; j < currentPlanDefinition.CitySpecializations.CitySpecializations.Length; j++)
        {
            int specializationCount = Mathf.CeilToInt(specializationBudget * currentPlanDefinition.CitySpecializations.CitySpecializations[j].MaximalSpecializationPercentage);
            specializationCount = Mathf.Clamp(specializationCount, 0, specializationBudget);
            specializationBudget -= specializationCount;
            // Sorted again for each specialization by that entry's own property, descending.
            // Assigned cities are removed from the list, so each city gets at most one
            // specialization.
            list.Sort((int left, int right) =>
            {
                float leftSortingValue = departmentOfTheInterior.Cities[left].GetPropertyValue(currentPlanDefinition.CitySpecializations.CitySpecializations[j].SortingPropertyName);
                float rightSortingValue = departmentOfTheInterior.Cities[right].GetPropertyValue(currentPlanDefinition.CitySpecializations.CitySpecializations[j].SortingPropertyName);
                return -1 * leftSortingValue.CompareTo(rightSortingValue);
            });
            while (specializationCount > 0 && list.Count > 0)
            {
                specializationCount--;
                int cityIndex = list[0];
                list.RemoveAt(0);
                AIData_City cityAIData;
                if (this.aiDataRepositoryHelper.TryGetAIData<AIData_City>(departmentOfTheInterior.Cities[cityIndex].GUID, out cityAIData))
                {
                    cityAIData.SpecializedState = currentPlanDefinition.CitySpecializations.CitySpecializations[j].Name;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the snapshot, then registers focus values, each normalized against the highest
    /// value among the game's empires.
    /// </summary>
    private void UpdateStrategicInformation()
    {
        int besiegedCityCount = 0;
        int matureCityCount = 0;
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
        {
            if (departmentOfTheInterior.Cities[i].BesiegingEmpire != null)
            {
                besiegedCityCount++;
            }
            if (this.entityInfoHelper.IsCityMature(departmentOfTheInterior.Cities[i]))
            {
                matureCityCount++;
            }
        }
        float cityCount = departmentOfTheInterior.Cities.Count;
        if (cityCount == 0f)
        {
            cityCount = 1f;
        }
        this.strategicInfo.BesiegedCityCount = besiegedCityCount;
        this.strategicInfo.MatureCityCount = matureCityCount;
        // Actual war comes from foreign affairs, and the wish to prepare war comes from the war
        // layer; IsAtWar and WantWarWithSomeone return these flags.
        this.strategicInfo.IsAtWarWithSomeone = departmentOfForeignAffairs.IsInWarWithSomeone();
        AILayer_War warLayer = this.AIEntity.GetLayer<AILayer_War>();
        this.strategicInfo.IsPreparingWarWithSomeone = warLayer.WantWarWithSomoeone();
        float scienceScore = this.gameStatisticsManagement.TryReadLastTurnScore(this.AIEntity.Empire, "ScienceScore");
        float moneyAccumulator = this.AIEntity.Empire.GetPropertyValue("EmpireMoneyAccumulator");
        float peacePointStock = this.AIEntity.Empire.GetPropertyValue("EmpirePeacePointStock");
        AILayer_Diplomacy diplomacyLayer = this.AIEntity.GetLayer<AILayer_Diplomacy>();
        float globalWarNeed = diplomacyLayer.GetGlobalWarNeed();
        float warContinuationScore = 0f;
        // Every maximum starts at 1, so a denominator is never below 1, and an empire whose values
        // all stay below 1 is divided by 1.
        float maxScienceScore = 1f;
        float maxPeacePointStock = 1f;
        float maxMoneyAccumulator = 1f;
        for (int j = 0; j < this.game.Empires.Length; j++)
        {
            Empire empire = this.game.Empires[j];
            float empireScienceScore = this.gameStatisticsManagement.TryReadLastTurnScore(empire, "ScienceScore");
            if (maxScienceScore < empireScienceScore)
            {
                maxScienceScore = empireScienceScore;
            }
            float empireMoneyAccumulator = empire.GetPropertyValue("EmpireMoneyAccumulator");
            if (maxMoneyAccumulator < empireMoneyAccumulator)
            {
                maxMoneyAccumulator = empireMoneyAccumulator;
            }
            float empirePeacePointStock = empire.GetPropertyValue("EmpirePeacePointStock");
            if (maxPeacePointStock < empirePeacePointStock)
            {
                maxPeacePointStock = empirePeacePointStock;
            }
            // For each empire at war with us, adds want-war minus want-truce; a total above 0
            // means this empire wants its wars to continue.
            if (this.departmentOfForeignAffairs.IsAtWarWith(empire))
            {
                warContinuationScore += diplomacyLayer.GetWantWarScore(empire) - diplomacyLayer.GetWantTruceScore(empire);
            }
        }
        // Each focus is this empire's value as a share of the highest value, times its factor: a
        // science score of 30 against a top of 60 with factor 1 gives 0.5. PrepareWar is the
        // diplomacy layer's global war need, scaled by its factor but not normalized.
        FocusAIData.RegisterValue("ScienceFocus", scienceScore / maxScienceScore * this.researchScoreFactor);
        FocusAIData.RegisterValue("EconomicFocus", moneyAccumulator / maxMoneyAccumulator * this.economicScoreFactor);
        FocusAIData.RegisterValue("DiplomacyFocus", peacePointStock / maxPeacePointStock * this.diplomaticScoreFactor);
        FocusAIData.RegisterValue("PrepareWar", globalWarNeed * this.prepareWarScoreFactor);
        this.strategicInfo.DoIWantThisWarToContinue = (warContinuationScore > 0f);
    }

    private void InitializeMainStrategicPlan()
    {
        this.mainStrategicPlan = new AIStrategicPlan_Main();
        this.mainStrategicPlan.Initialize(this.AIEntity);
    }

    private void UpdateMainStrategicPlan()
    {
        this.mainStrategicPlan.Update();
    }

    /// <summary>
    /// Returns the value of the first scoring in the named group of the current plan whose name
    /// matches. It returns 0 when the plan, the group or the element is missing, so a missing entry
    /// reads the same as a zero score.
    /// </summary>
    public float GetScore(StaticString scoringGroupName, StaticString elementName)
    {
        AIScoring[] scoringByName = GetScoringByName(scoringGroupName);
        if (scoringByName != null)
        {
            for (int i = 0; i < scoringByName.Length; i++)
            {
                if (scoringByName[i].Name == elementName)
                {
                    return scoringByName[i].Value;
                }
            }
        }
        return 0f;
    }

    /// <summary>
    /// The first group with a matching name wins; the result is null when there is no current plan
    /// or no match.
    /// </summary>
    public AIScoring[] GetScoringByName(StaticString name)
    {
        AIStrategicPlanDefinition currentPlan = this.GetCurrentStrategicPlan();
        if (currentPlan != null)
        {
            for (int i = 0; i < currentPlan.ScoringGroups.Length; ++i)
            {
                if (currentPlan.ScoringGroups[i].Name == name)
                {
                    return currentPlan.ScoringGroups[i].AIScorings;
                }
            }
        }
        return null;
    }
}
