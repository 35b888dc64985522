using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Town;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy/Network/MilitaryEmpireNeedAgent")]
public class StrategicInputAgent_MilitaryEmpireNeed : StrategicInputAgent
{
    private const string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy/Network/MilitaryEmpireNeedAgent";

    #region AIPersonality
    /// <summary>
    /// Global multiplicative setter for the needed unit count.
    /// </summary>
    [InfluencedByPersonality]
    private float globalUnitCountMultiplier = 1f;
    /// <summary>
    /// The turn at which we take into account the number of city in the empire to compute the desired number of unit in the empire.
    /// </summary>
    [InfluencedByPersonality]
    private float cityUnitNeedStartTurn = 50f;
    /// <summary>
    /// The inverse of the number of turn after which we increment by one the number of unit per city needed by the empire.
    /// </summary>
    [InfluencedByPersonality]
    private float cityUnitNeedTurnRatio = 50f;
    /// <summary>
    /// The minimum number of unit per city.
    /// </summary>
    [InfluencedByPersonality]
    private float minimumNumberOfUnitPerCity;
    /// <summary>
    /// The maximum number of unit per city.
    /// </summary>
    [InfluencedByPersonality]
    private float maximumNumberOfUnitPerCity = 5f;
    /// <summary>
    /// The turn at which we take into account the number of roaming unit in the empire.
    /// </summary>
    [InfluencedByPersonality]
    private float roamingUnitNeedStartTurn;
    /// <summary>
    /// The inverse of the number of turn after which we increment by one the number of roaming unit needed by the empire.
    /// </summary>
    [InfluencedByPersonality]
    private float roamingUnitNeedTurnRatio = 10f;
    /// <summary>
    /// The minimum number of roaming unit.
    /// </summary>
    [InfluencedByPersonality]
    private float minimumNumberOfRoamingUnit = 2f;
    /// <summary>
    /// The maximum number of roaming unit.
    /// </summary>
    [InfluencedByPersonality]
    private float maximumNumberOfRoamingUnit = 8f;
    /// <summary>
    /// An aditive offset to the number of unit we want toward our empire when there is war.
    /// </summary>
    [InfluencedByPersonality]
    private float warUnitNeedOffset = 4f;
    /// <summary>
    /// The turn at which we take into account the number of wars in the empire to compute the desired number of unit in the empire.
    /// </summary>
    [InfluencedByPersonality]
    private float warUnitNeedStartTurn = 100f;
    /// <summary>
    /// The inverse of the number of turn after which we increment by one the number of unit we want toward our empire when there is war.
    /// </summary>
    [InfluencedByPersonality]
    private float warUnitNeedTurnRatio = 10f;
    /// <summary>
    /// The minimum number of unit per war.
    /// </summary>
    [InfluencedByPersonality]
    private float minimumNumberOfWarUnit = 6f;
    /// <summary>
    /// The maximum number of unit per war.
    /// </summary>
    [InfluencedByPersonality]
    private float maximumNumberOfWarUnit = 12f;
    #endregion
    
    private AILayer_War aiLayerWar;
    private DepartmentOfTheInterior deparmentOfTheInterior;
    private Empire empire;
    private AIEmpireData empireData;
    private IAIEmpireDataAIHelper empireDataAIHelper;
    private IEndTurnService endTurnService;

    public StrategicInputAgent_MilitaryEmpireNeed()
    {
    }

    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        // No cities means no need and also avoids working out targets from zero.
        if (this.deparmentOfTheInterior.Cities.Count == 0)
        {
            this.InitialValue = 0f;
        }
        else
        {
            float turn = this.endTurnService.Turn;
            // Turns are scaled by game speed so the schedules use a normal-speed turn count.
            turn /= this.empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
            float totalWantedNumberOfUnit = 0f;
            float wantedNumberOfUnitPerCity = this.minimumNumberOfUnitPerCity;
            if (turn > this.cityUnitNeedStartTurn)
            {
                // Per-city need grows one unit per cityUnitNeedTurnRatio turns after the start; at
                // turn 150 with defaults, (150-50)/50 = 2.
                wantedNumberOfUnitPerCity = Mathf.Clamp((turn - this.cityUnitNeedStartTurn) / this.cityUnitNeedTurnRatio, this.minimumNumberOfUnitPerCity, this.maximumNumberOfUnitPerCity);
            }
            // Rounded up per city: 2.1 becomes 3 units for each city.
            totalWantedNumberOfUnit += (float)this.deparmentOfTheInterior.Cities.Count * Mathf.CeilToInt(wantedNumberOfUnitPerCity);
            float wantedNumberOfRoamingUnit = this.minimumNumberOfRoamingUnit;
            if (turn > this.roamingUnitNeedStartTurn)
            {
                // With defaults, turn 30 gives 30/10 = 3 roaming units, clamped to 2..8.
                wantedNumberOfRoamingUnit = Mathf.Clamp((turn - this.roamingUnitNeedStartTurn) / this.roamingUnitNeedTurnRatio, this.minimumNumberOfRoamingUnit, this.maximumNumberOfRoamingUnit);
            }
            totalWantedNumberOfUnit += wantedNumberOfRoamingUnit;
            float wantedNumberOfWarUnit = 0f;
            // A war planned or under way adds war units, clamped to 6..12; at turn 100 that is 4 +
            // 0 = 4, raised to 6.
            if (this.aiLayerWar.NumberOfWantedWar > 0 || this.aiLayerWar.NumberOfWar > 0)
            {
                wantedNumberOfWarUnit = Mathf.Clamp(this.warUnitNeedOffset + (turn - this.warUnitNeedStartTurn) / this.warUnitNeedTurnRatio, this.minimumNumberOfWarUnit, this.maximumNumberOfWarUnit);
                totalWantedNumberOfUnit += wantedNumberOfWarUnit;
            }
            float shoudBeTheNumberOfMilitaryUnits = this.empireData.MilitaryStandardUnitCount;
            // The multiplier is applied after summing, so it also scales the war and roaming
            // parts.
            totalWantedNumberOfUnit *= this.globalUnitCountMultiplier;
            float unitDeficit = totalWantedNumberOfUnit - shoudBeTheNumberOfMilitaryUnits;
            // Dividing by the multiplied total needs it nonzero; a multiplier of 0 divides by
            // zero.
            float value = unitDeficit / totalWantedNumberOfUnit;
            value = Mathf.Clamp(value, -1f, 1f);
            // Wanted 20 and having 10 gives 0.5, so 0.75; having more than wanted gives less than
            // 0.5.
            this.InitialValue = 0.5f * (1f + value);
        }
    }

    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = this.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
        }
    }

    public override void Load()
    {
        // Dependencies are resolved here, so Load must run before ComputeInitialValue.
        base.Load();
        this.aiLayerWar = this.network.Entity.GetLayer<AILayer_War>();
        if (this.aiLayerWar == null)
        {
            Diagnostics.LogError("Can't retrieve the aiLayerWar.");
            return;
        }
        this.deparmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
        this.endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        this.empireDataAIHelper = AIScheduler.Services.GetService<IAIEmpireDataAIHelper>();
        // If TryGet fails, empireData stays null and ComputeInitialValue will throw.
        this.empireDataAIHelper.TryGet(this.empire.Index, out this.empireData);
    }
}
