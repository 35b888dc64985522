/*
 * Keeps AI bookkeeping for a camp: a smoothed maturity verdict, its founding turn, the direction
 * it favours for growth, the regions its districts touch, and which empires have seen it.
 * Initialize sets the founding turn and builds the maturity history. Load refreshes orientation
 * and maturity. Each RunAIThread pass re-scores maturity and rebuilds the neighbour list and
 * exploration bits from the camp's districts. Maturity is scored from seven checks on the camp's
 * city and its empire; each pass records a 1 or 0 sample, and IsMature follows the average of
 * those samples. ReadXml and WriteXml here persist only the founding turn and LastTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Game;
using UnityEngine;

[PersonalityRegistryPath("{0}/", new object[] { "AI/AIHelpers/AIDataRepository" })]
public class AIData_Camp : AIData_GameEntity, ICommanderMissionProvider
{
	// FundationTurn starts at -1 so Initialize can tell a brand-new camp from a loaded one.
	// ReadXml sets -2 when the attribute is missing, and a value of 0 or more is a real turn to
	// keep.
	public AIData_Camp()
	{
		this.CurrentCityState = StaticString.Empty;
		this.FundationTurn = -1;
		this.MaturityDebugger = new System.Collections.Generic.List<string>();
		this.NeighbourgRegions = new System.Collections.Generic.List<int>();
	}
    // Holds the per-pass "Maturity" samples, each 1 or 0. Initialize creates it, so
    // UpdateCampMaturity must not run before Initialize.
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

    // The entity cast to Camp, or null if it is some other kind of entity. Every method below
    // dereferences it without a check.
    public Camp Camp
    {
        get
        {
            return this.GameEntity as Camp;
        }
    }

    // This is the smoothed verdict computed in UpdateCampMaturity, not the raw count of checks
    // passed this pass.
    public bool IsMature
    {
        get
        {
            return this.consideredMature;
        }
    }

    // Of the building-cost figures, only HigherOfBuildingCost is read in this class, as the cost
    // in the industry check.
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

    // -1 means new, -2 means read from a save that lacked the attribute, and 0 or more is the turn
    // number used.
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

    // The raw number of checks passed in the latest update, from 0 to 7.
    public int NumberOfMaturity
    {
        get;
        set;
    }

    // Rebuilt on every maturity update, with one text line per check explaining its result.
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

    // Indices of regions whose border contains at least one of the camp's districts. No index
    // appears twice.
    public System.Collections.Generic.List<int> NeighbourgRegions
    {
        get;
        set;
    }

    // Each maturity threshold below is a default that the personality attribute can replace.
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

    // How many of the seven checks must pass in one update for that update to record a 1.
    [InfluencedByPersonality]
    private int limitOfMaturityCount = 3;

    // The visibility bits of all district positions, OR-ed together across passes and never
    // cleared, so once a bit is seen it stays set.
    private short explorationBits;

    private IVisibilityService visibilityService;

    // Only read from and written back to XML. This class never changes it.
    private int lastTurn;

    private System.Collections.Generic.List<District> exploitationString = new System.Collections.Generic.List<District>();

    private System.Collections.Generic.List<District> temp = new System.Collections.Generic.List<District>();

    private bool consideredMature;

    public override void Initialize(IGameEntity gameEntity)
    {
        base.Initialize(gameEntity);

        // The history size scales with game speed. For example, 8 turns at speed 1.5 gives
        // CeilToInt(12) = 12.
        this.MaturityAIData = new Cyrotor.Unity.AI.AIData(Mathf.CeilToInt(this.limitOfTurnForMaturity * this.Camp.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier)));

        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        // The visibility service is fetched on every path, and RunAIThread relies on it.
        this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
        // A turn already known from the save is kept as it is.
        if (this.FundationTurn >= 0)
        {
            return;
        }
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        // Without a saved turn, the founding turn is estimated as 5 turns per population point
        // back from now, and never below 0. For example, turn 40 with population 6 gives 10, while
        // population 9.5 gives -7.5, rounded up to -7 and clamped to 0.
        if (this.FundationTurn == -2)
        {
            this.FundationTurn = endTurnService.Turn;
            float population = this.Camp.City.GetPropertyValue(SimulationProperties.Population);
            this.FundationTurn = Mathf.Max(0, Mathf.CeilToInt(endTurnService.Turn - 5f * population));
        }
        else
        {
            // A new camp is founded this turn, with no orientation and no neighbours yet.
            this.FundationTurn = endTurnService.Turn;
            this.CurrentExtensionOrientation = WorldOrientation.Undefined;
            this.NeighbourgRegions = new List<int>();
        }
    }

    // Orientation is recomputed only here, not on every pass.
    public override void Load()
    {
        base.Load();
        this.ComputeExtensionOrientation();
        this.UpdateCampMaturity();
    }

    // True only if every bit set in the empire's Bits was seen at some district position. An
    // empire with no bits always returns true.
    public bool IsCityExploredFor(Empire empire)
    {
        return (this.explorationBits & empire.Bits) == empire.Bits;
    }

    // -2 is the default when the attribute is missing, and Initialize treats it as a founding turn
    // that must be estimated.
    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.FundationTurn = reader.GetAttribute<int>("FundationTurn", -2);
        this.lastTurn = reader.GetAttribute<int>("LastTurn", -2);
        base.ReadXml(reader);
    }

    // The neighbour list is cleared and rebuilt from the districts that exist now, so a border
    // left behind by a lost district disappears. The exploration bits, by contrast, only grow.
    public override void RunAIThread()
    {
        base.RunAIThread();
        this.UpdateCampMaturity();
        NeighbourgRegions.Clear();
        for (int i = 0; i < this.Camp.Districts.Count; i++)
        {
            this.explorationBits |= this.visibilityService.GetWorldPositionVisibilityBits(this.Camp.Districts[i].WorldPosition);

            // neighbourg computation
            this.ComputeNeighbourgRegion(this.Camp.Districts[i].WorldPosition);
        }
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<int>("FundationTurn", this.FundationTurn);
        writer.WriteAttributeString<int>("LastTurn", this.lastTurn);
        base.WriteXml(writer);
    }

    // Each check that passes raises maturityCount and adds one text line to MaturityDebugger. The
    // three resource checks write their own lines in IsMatureForResource.
    private void UpdateCampMaturity()
    {
        this.MaturityDebugger.Clear();

        int maturityCount = 0;
        // compute maturity
        DepartmentOfTheTreasury departmentOfTheTreasury = this.Camp.City.Empire.GetAgency<DepartmentOfTheTreasury>();
        float netProduction = 0f;
        // 100 turns is the fallback when net production can't be read or is 1 or less. That value
        // fails the industry check unless the limit times game speed is above 100.
        float turnsToBuild = 100f;
        if (departmentOfTheTreasury.TryGetNetResourceValue(this.Camp.City, DepartmentOfTheTreasury.Resources.Production, out netProduction, true) && (netProduction > 1f))
        {
            turnsToBuild = this.HigherOfBuildingCost / netProduction;
        }
        bool res = false;
        float gameSpeed = this.Camp.City.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
        // Example: the most costly building is 120, production is 20, so it takes 6 turns, which
        // is less than 8 × 1.0 and passes.
        if (turnsToBuild < this.productionTurnLimitForIndustrialMaturity * gameSpeed)
        {
            maturityCount++;
            res = true;
        }
        this.MaturityDebugger.Add(string.Format("Industry: {0}, NbOfTurn({1}) < limit({2}) * gameSpeed({3}), Production = {4}, HigherBuilding = {5}\n", new object[] { res, turnsToBuild, this.productionTurnLimitForIndustrialMaturity, gameSpeed, netProduction, this.HigherOfBuildingCost }));

        DepartmentOfTheInterior departmentOfTheInterior = this.Camp.City.Empire.GetAgency<DepartmentOfTheInterior>();
        // The population bar rises with the empire's city count. For example, 3 + 4 cities gives a
        // limit of 7.
        float populationLimit = this.populationFlatForPopulationMaturity + (float)departmentOfTheInterior.Cities.Count;
        float population = this.Camp.City.GetPropertyValue(SimulationProperties.Population);
        res = population >= populationLimit;
        if (res)
        {
            maturityCount++;
        }
        this.MaturityDebugger.Add(string.Format("Population: {0}, cityPop({1}) < limit({2}) + cityCount({3})\n", new object[] { res, population, this.populationFlatForPopulationMaturity, departmentOfTheInterior.Cities.Count }));

        float approval = this.Camp.City.GetPropertyValue(SimulationProperties.NetCityApproval);
        // Approval must be strictly above the limit, so exactly 50 fails.
        res = approval > approvalLimitForApprovalMaturity;
        if (res)
        {
            maturityCount++;
        }
        this.MaturityDebugger.Add(string.Format("Approval: {0}, cityApproval({1}) > limit({2})\n", res, approval, this.approvalLimitForApprovalMaturity));

        Region region = this.Camp.City.Region;
        res = false;
        // If the region has no minor empire, this check fails and adds nothing.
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
        // Dust, science and prestige use the same rule, each with its own minimum city count.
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

        // With the default limit, any 3 of the 7 checks make this pass record a 1.
        if (maturityCount >= this.limitOfMaturityCount)
        {
            this.MaturityAIData.RegisterValue("Maturity", 1f);
        }
        else
        {
            this.MaturityAIData.RegisterValue("Maturity", 0f);
        }

        // Because every sample is 0 or 1, an average of at least 0.99 means that nearly every
        // sample in the history is 1. A single recent 0 can therefore hold IsMature false.
        this.consideredMature = this.MaturityAIData.GetAverageValue("Maturity") >= 0.99f;
        this.NumberOfMaturity = maturityCount;
    }

    // Fails early if the empire has fewer cities than the limit, or if the empire or city value is
    // below 1. Otherwise the city must produce more than the empire's average per city.
    private bool IsMatureForResource(int cityCount, int cityCountLimit, StaticString empireResourceProperty, StaticString cityResourceProperty)
    {
        if (cityCount < cityCountLimit)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, cityCount({1}) < limit({2})\n", empireResourceProperty, cityCount, cityCountLimit));
            return false;
        }

        float empireNetCityDust = this.Camp.City.Empire.GetPropertyValue(empireResourceProperty);
        if (empireNetCityDust < 1f)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, empireResource({1}) < 1\n", empireResourceProperty, empireNetCityDust));
            return false;
        }

        float cityResource = this.Camp.City.GetPropertyValue(cityResourceProperty);
        if (cityResource < 1f)
        {
            this.MaturityDebugger.Add(string.Format("{0}: false, cityResource({1}) < 1\n", cityResourceProperty, cityResource));
            return false;
        }

        // Example: the empire makes 90 across 3 cities, an average of 30, so a city making 35
        // passes and one making 30 fails.
        bool result = cityResource > empireNetCityDust / cityCount;
        this.MaturityDebugger.Add(string.Format("{0}: {1}, cityResourceNet({2}) > empireResourceNet({3}) / cityCount({4})\n", new object[] { empireResourceProperty, result, cityResource, empireNetCityDust, cityCount }));
        
        return result;
    }

    // Takes the orientation with the highest of the six counts the helper returns.
    private void ComputeExtensionOrientation()
    {
        IWorldPositionEvaluationAIHelper worldPositionEvaluationHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
        int[] countByOrientation = new int[6];
        worldPositionEvaluationHelper.ComputeCountByOrientation(this.Camp.WorldPosition, ref countByOrientation);

        int highestCount = 0;
        // The comparison is strict, so on a tie the lowest index wins. For counts {2,5,5,1,0,3}
        // the result is 1. If every count is 0, the orientation stays as it was.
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
        for (int i = 0; i < this.Camp.City.Region.Borders.Length; i++)
        {
            // Skips borders whose neighbour is already listed, which keeps the list free of
            // duplicates while several districts are scanned.
            if (NeighbourgRegions.Contains(this.Camp.City.Region.Borders[i].NeighbourRegionIndex))
            {
                continue;
            }
            // A border counts only if this exact district position is one of its world positions.
            if (Array.Exists(this.Camp.City.Region.Borders[i].WorldPositions, match => match == districtPosition))
            {
                NeighbourgRegions.Add(this.Camp.City.Region.Borders[i].NeighbourRegionIndex);
            }
        }
    }

    private void ComputeExploitationString()
    {
        this.temp.Clear();
        this.exploitationString.Clear();

        for (int i = 0; i < this.Camp.Districts.Count; i++)
        {
            if (this.Camp.Districts[i].Type == DistrictType.Exploitation)
            {
            }
        }
    }

    private void AddInRing(District district)
    {

    }


}
