/*
 * Specialises the base navy layer for a raider empire. It supplies raider commanders, armies and
 * region data, starts each region's spawn clocks at the current turn, and updates each region's
 * state on every pass. It also creates interception tasks against armies of other major empires,
 * attaching each task to the commander of the ocean region the target stands in.
 * AILayer_NavalProduction reads this layer's NavyRegions and Armies to decide what to build.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System.Collections.Generic;

[PersonalityRegistryPath(RegistryPath)]
public class AILayer_Raiders : AILayer_BaseNavy
{
    public new const string RegistryPath = "AI/NavalEmpire";

    #region Attributes
    private IEndTurnService endTurnService;
    #endregion


    #region Constructors
    public AILayer_Raiders() : base("AILayer_Raiders")
    {
    }
    #endregion Constructors

    #region Methods Protected

    /// <summary>
    /// Scans every army of every major empire except this one; the index test compares the empire's
    /// slot in game.Empires with this empire's Index.
    /// </summary>
    protected override void GenerateArmyBasedTasks()
    {
        for (int iEmpire = 0; iEmpire < this.game.Empires.Length; iEmpire++)
        {
            if (this.game.Empires[iEmpire] is MajorEmpire)
            {
                DepartmentOfDefense agency = this.game.Empires[iEmpire].GetAgency<DepartmentOfDefense>();
                for (int iArmy = 0; iArmy < agency.Armies.Count; iArmy++)
                {
                    if (this.AIEntity.Empire.Index != iEmpire)
                    {
                        this.GenerateInterceptionTaskForEmpire(agency.Armies[iArmy]);
                    }
                }
            }
        }
    }
    protected override BaseNavyCommander InstanciateNavyCommander(BaseNavyRegionData regionData)
    {
        return new RaidersCommander();
    }
    protected override BaseNavyArmy InstanciateNavyArmy(Army army)
    {
        return new RaidersArmy();
    }

    #endregion

    #region Methods Private

    /// <summary>
    /// Adds a RaidersTask_Interception for the army unless one of these holds: it is a privateer;
    /// it stands outside an ocean region, or in one with no commander; the region state is Curious;
    /// it is camouflaged on a tile this empire does not detect and is not pillaging; or a banner
    /// skill or descriptor hides it. A commander holds at most one task per target GUID.
    /// </summary>
    private void GenerateInterceptionTaskForEmpire(Army army)
    {
        // No Privateers detection.
        if (army.IsPrivateers == true)
        {
            return;
        }

        // Valid area detection.
        Region region = this.worldPositionningService.GetRegion(army.WorldPosition);
        if (region == null || region.IsOcean == false)
        {
            return;
        }
        RaidersCommander commander = this.NavyCommanders.Find(match => match.RegionData.WaterRegionIndex == region.Index) as RaidersCommander;
        if (commander == null)
        {
            return;
        }
        RaidersRegionData regionData = commander.RegionData as RaidersRegionData;
        if (regionData.CurrentRegionState != null && regionData.CurrentRegionState.Name == RaiderState_Curious.ReadonlyName)
                {
                    return;
                }

        // No detection of camouflaged units.
        if (army.IsCamouflaged)
        {
            if (this.visibilityService.IsWorldPositionDetectedFor(army.WorldPosition, this.AIEntity.Empire) == false && army.IsPillaging == false)
            {
                    return;
                }
            }

        // No detection of Bannered units.
        if (army.Hero != null && army.Hero.IsSkillUnlocked(WorldPositionning.FriendlyBannerSkill) == true)
                    {
            return;
        }
        for (int i = 0; i < army.StandardUnits.Count; i++)
        {
            if (army.StandardUnits[i].SimulationObject.Tags.Contains(WorldPositionning.FriendlyBannerDescriptor))
            {
                return;
            }
        }

        // Already existing task.
        RaidersTask_Interception armyInterceptionTask = commander.FindTask<RaidersTask_Interception>(match => match.TargetGuid == army.GUID);
        if (armyInterceptionTask != null)
        {
            return;
        }
        armyInterceptionTask = new RaidersTask_Interception();
        armyInterceptionTask.Owner = this.AIEntity.Empire;
        armyInterceptionTask.TargetGuid = army.GUID;
        armyInterceptionTask.ResponsibleCommander = commander;
        commander.NavyTasks.Add(armyInterceptionTask);
    }

    #endregion

    #region IXmlSerializable
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }
    #endregion

    #region AILayer_BaseNavy

    /// <summary>
    /// All three spawn clocks start at the current turn, so ComputeNextSpawnTurn makes the first
    /// spawns wait a full cooldown. Regions that are not RaidersRegionData are skipped.
    /// </summary>
    protected override void CreateNeededRegionData()
    {
        base.CreateNeededRegionData();

        for (int iRegion = 0; iRegion < NavyRegions.Count; iRegion++)
        {
            RaidersRegionData raidersRegion = NavyRegions[iRegion] as RaidersRegionData;
            if(raidersRegion == null)
            {
                continue;
            }
            raidersRegion.ArmyLastSpawnTurn = endTurnService.Turn;
            raidersRegion.FortressLastSpawnTurn = endTurnService.Turn;
            raidersRegion.BuccaneersLastSpawnTurn = endTurnService.Turn;
        }
    }

    protected override BaseNavyRegionData InstanciateRegionData(Region waterRegion)
    {
        return new RaidersRegionData(waterRegion);
    }

    /// <summary>
    /// Advances each raider region's state once per update, skipping regions of other types.
    /// </summary>
    protected override void UpdateRegionData()
    {
        for (int iRegion = 0; iRegion < this.NavyRegions.Count; iRegion++)
        {
            RaidersRegionData regionData = NavyRegions[iRegion] as RaidersRegionData;

            if (regionData == null)
                {
                continue;
                }

            regionData.UpdateRegionState();
        }
    }

    #endregion AILayer_BaseNavy

    #region IAILayer implementation

    /// <summary>
    /// CreateNeededRegionData reads endTurnService.Turn, so the service is fetched before base
    /// initialisation. Personality values are loaded afterwards, using this.AIEntity.
    /// </summary>
    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        // It is mandatory to change the ordering.
        this.endTurnService = Services.GetService<IEndTurnService>();
        yield return base.Initialize(aiEntity);
        InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.AIEntity.Empire, this);
    }

    /// <summary>
    /// Region state machines are released while NavyRegions is still filled, before the base
    /// release runs.
    /// </summary>
    public override   void Release()
    {
        for (int iRegion = 0; iRegion < NavyRegions.Count; iRegion++)
        {
            RaidersRegionData regionData = NavyRegions[iRegion] as RaidersRegionData;

            if (regionData == null)
                {
                continue;
                }

            regionData.ReleaseRegionStateMachine();
        }
        base.Release();
        this.endTurnService = null;
    }
    #endregion
}
