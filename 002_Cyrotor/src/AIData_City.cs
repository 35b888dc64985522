/*
 * Keeps AI bookkeeping for a city: a smoothed maturity verdict, its founding turn, the direction
 * it favours for growth, how many of its districts are city tiles, the regions its districts
 * touch, and which empires have seen it. Initialize sets the founding turn and builds the maturity
 * history. Load refreshes orientation and maturity. Each RunAIThread pass re-scores maturity, then
 * recounts city tiles and rebuilds the neighbour list and exploration bits from the districts.
 * Maturity comes from seven checks on the city and its empire, and each pass adds a 1 or 0 sample
 * that IsMature averages. ReadXml and WriteXml here persist only the founding turn and LastTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Game;
using UnityEngine;

[PersonalityRegistryPath("{0}/", new object[] { "AI/AIHelpers/AIDataRepository" })]
public class AIData_City : AIData_GameEntity, ICommanderMissionProvider
{




    // -1 marks a new city for Initialize. Unlike the neighbour list, which Initialize creates, the
    // debug list is created here.
    public AIData_City()
	{
		this.CurrentCityState = StaticString.Empty;
		this.FundationTurn = -1;
		this.MaturityDebugger = new System.Collections.Generic.List<string>();
	}
    // The "Maturity" sample history, created in Initialize. UpdateCityMaturity depends on it, so
    // Initialize must run first.
    public Cyrotor.Unity.AI.AIData MaturityAIData
	{
		get;
		set;
	}


    public AICommanderMission CommanderMission
    {
        get;
        set;
    }

    // Null when the entity is not a City, and the code below uses it without a check.
    public City City
    {
        get
        {
            return this.GameEntity as City;
        }
    }

    // A smoothed verdict over past passes. NumberOfMaturity gives the latest raw count.
    public bool IsMature
    {
        get
        {
            return this.consideredMature;
        }
    }

    public float CostRatioOfBuiltCityImprovement
    {
        get;
        set;
    }

    public float CountRatioOfBuiltCityImprovement
    {
        get;
        set;
    }

    public float AverageOfBuildingCost
    {
        get;
        set;
    }

    // This is the only cost figure this class reads, as the numerator of the turns-to-build
    // estimate.
    public float HigherOfBuildingCost
    {
        get;
        set;
    }

    public StaticString CurrentCityState
    {
        get;
        set;
    }

    public StaticString SpecializedState
    {
        get;
        set;
    }

    public float DefenseScore
    {
        get;
        set;
    }

    // -1 means new, -2 means loaded without the attribute, and 0 or more is the turn used.
    public int FundationTurn
	{
		get;
		set;
	}

    public bool IsAtWarBorder
    {
        get;
        set;
    }

    // The number of the seven checks passed in the latest update, from 0 to 7.
    public int NumberOfMaturity
    {
        get;
        set;
    }

    public System.Collections.Generic.List<string> MaturityDebugger
    {
        get;
        set;
    }

    public WorldOrientation CurrentExtensionOrientation
    {
        get;
        set;
    }

    // Recounted from zero on every RunAIThread pass, so it always reflects the current districts.
    public int CityTileCount
    {
        get;
        set;
    }

    // Regions bordering the city's districts, each listed once and rebuilt on every pass.
    public System.Collections.Generic.List<int> NeighbourgRegions
    {
        get;
        set;
    }


    // Default maturity thresholds that personality data can replace.
    [InfluencedByPersonality]
    private int limitOfTurnForMaturity = 8;

    [InfluencedByPersonality]
    private int productionTurnLimitForIndustrialMaturity = 8;

    [InfluencedByPersonality]
    private int populationFlatForPopulationMaturity = 3;

    [InfluencedByPersonality]
    private float approvalLimitForApprovalMaturity = 50f;

    [InfluencedByPersonality]
    private int numberOfCitiesForDustMaturity = 3;

    [InfluencedByPersonality]
    private int numberOfCitiesForScienceMaturity = 3;

    [InfluencedByPersonality]
    private int numberOfCitiesForPrestigeMaturity = 3;

    // The number of checks that must pass in one update to record a 1.
    [InfluencedByPersonality]
    private int limitOfMaturityCount = 3;

    // The accumulated OR of visibility bits over all district positions. It is never cleared, so
    // exploration is never forgotten.
    private short explorationBits;

    private IVisibilityService visibilityService;

    // Carried through XML unchanged. Nothing in this class assigns it otherwise.
    private int lastTurn;

    private System.Collections.Generic.List<District> exploitationString = new System.Collections.Generic.List<District>();

    private System.Collections.Generic.List<District> temp = new System.Collections.Generic.List<District>();

    private bool consideredMature;

    public override void Initialize(IGameEntity gameEntity)
    {
        base.Initialize(gameEntity);

        // The history length is ceil(8 × game speed). For example, a speed of 0.75 gives 6.
        this.MaturityAIData = new Cyrotor.Unity.AI.AIData(Mathf.CeilToInt(this.limitOfTurnForMaturity * this.City.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier)));

        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        // RunAIThread relies on the visibility service and the neighbour list.
        this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
        this.NeighbourgRegions = new List<int>();
        // A loaded turn of 0 or more is trusted and left as it is.
        if (this.FundationTurn >= 0)
        {
            return;
        }
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        // A save with no founding turn gets an estimate of 5 turns per population point before
        // now, floored at 0. For example, turn 30 with population 4.2 gives 30 - 21 = 9.
        if (this.FundationTurn == -2)
        {
            this.FundationTurn = endTurnService.Turn;
            float population = this.City.GetPropertyValue(SimulationProperties.Population);
            this.FundationTurn = Mathf.Max(0, Mathf.CeilToInt(endTurnService.Turn - 5f * population));
        }
        else
        {
            // A brand-new city is stamped with the current turn and has no orientation yet.
            this.FundationTurn = endTurnService.Turn;
            this.CurrentExtensionOrientation = WorldOrientation.Undefined;
            this.NeighbourgRegions = new List<int>();
        }
    }

    // Orientation is computed only on load, so it does not follow later growth.
    public override void Load()
    {
        base.Load();
        this.ComputeExtensionOrientation();
        this.UpdateCityMaturity();
    }

    // Requires every bit of empire.Bits to be present in the accumulated visibility bits.
    public bool IsCityExploredFor(Empire empire)
    {
        return (this.explorationBits & empire.Bits) == empire.Bits;
    }

    // A missing attribute yields -2, which makes Initialize estimate the founding turn from
    // population.
    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.FundationTurn = reader.GetAttribute<int>("FundationTurn", -2);
        this.lastTurn = reader.GetAttribute<int>("LastTurn", -2);
        base.ReadXml(reader);
    }

    // Maturity is updated first. The tile count and neighbour list are then reset and refilled
    // from the current districts.
    public override void RunAIThread()
    {
        base.RunAIThread();
        this.UpdateCityMaturity();

        this.CityTileCount = 0;
        NeighbourgRegions.Clear();
        for (int i = 0; i < this.City.Districts.Count; i++)
        {
            if (District.IsACityTile(this.City.Districts[i]))
            {
                CityTileCount++;
            }
            // Bits are OR-ed in and never removed.
            this.explorationBits |= this.visibilityService.GetWorldPositionVisibilityBits(this.City.Districts[i].WorldPosition);

            // neighbourg computation
            this.ComputeNeighbourgRegion(this.City.Districts[i].WorldPosition);
        }
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<int>("FundationTurn", this.FundationTurn);
        writer.WriteAttributeString<int>("LastTurn", this.lastTurn);
        base.WriteXml(writer);
    }

    // Scores the seven checks in order: industry, population, approval, pacification, then dust,
    // science and prestige. Each passing check raises maturityCount, and every check leaves a line
    // in MaturityDebugger.
    private void UpdateCityMaturity()
    {
        this.MaturityDebugger.Clear();

        int maturityCount = 0;
        // compute maturity
        DepartmentOfTheTreasury departmentOfTheTreasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
        float production = 0f;
        // Unreadable or tiny production, 1 or less, leaves 100 turns, which fails at default speed
        // because 100 is not below 8.
        float turnsToBuild = 100f;
        if (departmentOfTheTreasury.TryGetNetResourceValue(this.City, DepartmentOfTheTreasury.Resources.Production, out production, true) && (production > 1f))
        {
            turnsToBuild = this.HigherOfBuildingCost / production;
        }
        bool res = false;
        float gameSpeed = this.City.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
        // Example: a cost of 200 at 25 production takes 8 turns, which is not below 8 at speed
        // 1.0, so the check fails.
        if (turnsToBuild < this.productionTurnLimitForIndustrialMaturity * gameSpeed)
        {
            maturityCount++;
            res = true;
        }
        this.MaturityDebugger.Add(string.Format("Industry: {0}, NbOfTurn({1}) < limit({2}) * gameSpeed({3}), Production = {4}, HigherBuilding = {5}\n", new object[] { res, turnsToBuild, this.productionTurnLimitForIndustrialMaturity, gameSpeed, production, this.HigherOfBuildingCost }));

        DepartmentOfTheInterior departmentOfTheInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
        // The limit is 3 plus the number of cities the empire owns. With 5 cities, the city needs
        // a population of at least 8.
        float populationLimit = this.populationFlatForPopulationMaturity + (float)departmentOfTheInterior.Cities.Count;
        float population = this.City.GetPropertyValue(SimulationProperties.Population);
        res = population >= populationLimit;
        if (res)
        {
            maturityCount++;
        }
        this.MaturityDebugger.Add(string.Format("Population: {0}, cityPop({1}) < limit({2}) + cityCount({3})\n", new object[] { res, population, this.populationFlatForPopulationMaturity, departmentOfTheInterior.Cities.Count }));

        float approval = this.City.GetPropertyValue(SimulationProperties.NetCityApproval);
        // The approval check passes only when approval is strictly greater than the limit.
        res = approval > approvalLimitForApprovalMaturity;
        if (res)
        {
            maturityCount++;
        }
        this.MaturityDebugger.Add(string.Format("Approval: {0}, cityApproval({1}) > limit({2})\n", res, approval, this.approvalLimitForApprovalMaturity));

        Region region = this.City.Region;
        res = false;
        // Regions without a minor empire can never pass the pacification check.
        if (region.MinorEmpire != null)
        {
            BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
            res = barbarianCouncil.HasAllVillagesBeenPacified;

            if (res)
            {
                maturityCount++;
            }
        }
        this.MaturityDebugger.Add(string.Format("Pacification: {0}, All village has been pacified({1})\n", res, res));
        res = this.IsMatureForResource(departmentOfTheInterior.Cities.Count, this.numberOfCitiesForDustMaturity, SimulationProperties.NetEmpireMoney, SimulationProperties.NetCityMoney);
        if (res)
        {
            maturityCount++;
        }

        if (this.IsMatureForResource(departmentOfTheInterior.Cities.Count, this.numberOfCitiesForScienceMaturity, SimulationProperties.NetEmpireResearch, SimulationProperties.NetCityResearch))
        {
            maturityCount++;
        }

        if (this.IsMatureForResource(departmentOfTheInterior.Cities.Count, this.numberOfCitiesForPrestigeMaturity, SimulationProperties.NetEmpirePoint, SimulationProperties.NetCityEmpirePoint))
        {
            maturityCount++;
        }

        // With the defaults, passing 3 or more of the 7 checks records a 1 for this pass.
        if (maturityCount >= this.limitOfMaturityCount)
        {
            this.MaturityAIData.RegisterValue("Maturity", 1f);
        }
        else
        {
            this.MaturityAIData.RegisterValue("Maturity", 0f);
        }

        // The samples are 0 or 1, so reaching 0.99 needs nearly every recorded sample to be 1.
        this.consideredMature = this.MaturityAIData.GetAverageValue("Maturity") >= 0.99f;
        this.NumberOfMaturity = maturityCount;
    }

    // Checks the city count against the limit first, then requires both the empire and city values
    // to be at least 1, and finally requires the city to beat the empire's per-city average.
    private bool IsMatureForResource(int cityCount, int cityCountLimit, StaticString empireResourceProperty, StaticString cityResourceProperty)
    {
        if (cityCount < cityCountLimit)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, cityCount({1}) < limit({2})\n", empireResourceProperty, cityCount, cityCountLimit));
            return false;
        }

        float empireNetCityDust = this.City.Empire.GetPropertyValue(empireResourceProperty);
        if (empireNetCityDust < 1f)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, empireResource({1}) < 1\n", empireResourceProperty, empireNetCityDust));
            return false;
        }

        float cityResource = this.City.GetPropertyValue(cityResourceProperty);
        if (cityResource < 1f)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, cityResource({1}) < 1\n", cityResourceProperty, cityResource));
            return false;
        }

        // Example: an empire making 120 research over 4 cities averages 30, so a city making 31
        // passes.
        bool result = cityResource > empireNetCityDust / cityCount;
        this.MaturityDebugger.Add(string.Format("{0}: {1}, cityResourceNet({2}) > empireResourceNet({3}) / cityCount({4})\n", new object[] { empireResourceProperty, result, cityResource, empireNetCityDust, cityCount }));
        
        return result;
    }

    // Picks the orientation with the highest of the six counts around the city's position.
    private void ComputeExtensionOrientation()
    {
        IWorldPositionEvaluationAIHelper worldPositionEvaluationAIHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
        int[] countByOrientation = new int[6];
        worldPositionEvaluationAIHelper.ComputeCountByOrientation(this.City.WorldPosition, ref countByOrientation);

        int highestCount = 0;
        // Strict greater-than means ties keep the earlier index, and all zeros leave the previous
        // orientation in place.
        for (int i = 0; i < countByOrientation.Length; i++)
        {
            if (highestCount < countByOrientation[i])
            {
                highestCount = countByOrientation[i];
                this.CurrentExtensionOrientation = (WorldOrientation)i;
            }
        }
    }

    private void ComputeNeighbourgRegion(WorldPosition districtPosition)
    {
        for (int i = 0; i < this.City.Region.Borders.Length; i++)
        {
            // Already-listed neighbours are skipped, so each region index is added at most once
            // across all districts.
            if (NeighbourgRegions.Contains(this.City.Region.Borders[i].NeighbourRegionIndex))
            {
                continue;
            }
            // Matches only when the district sits exactly on one of that border's positions.
            if (Array.Exists(this.City.Region.Borders[i].WorldPositions, match => match == districtPosition))
            {
                NeighbourgRegions.Add(this.City.Region.Borders[i].NeighbourRegionIndex);
            }
        }
    }

    private void ComputeExploitationString()
    {
        this.temp.Clear();
        this.exploitationString.Clear();

        for (int i = 0; i < this.City.Districts.Count; i++)
        {
            if (this.City.Districts[i].Type == DistrictType.Exploitation)
            {
            }
        }
    }

    private void AddInRing(District district)
    {

    }


}
