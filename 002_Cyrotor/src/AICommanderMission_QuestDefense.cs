/*
 * Quest mission bound to a target region. The region is saved in XML as its index and restored
 * from the world's region list, with -1 meaning no region. Start-up follows the quest base class
 * flow, and Running interrupts the mission once the army GUID is zero. A private helper picks the
 * position in the target region farthest from a given start.
 */
using System;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.AI;
using Cyrotor.AI.Decisions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;

public class AICommanderMission_QuestDefense : AICommanderMissionQuest, IXmlSerializable
{
    #region Constructor & Destructor

    public AICommanderMission_QuestDefense()
    {
    }

    #endregion

    #region XML
    public override void ReadXml(XmlReader reader)
    {
        // -1 stands for no region; any other value indexes world.Regions, so the world must
        // already exist when this runs.
        int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
        this.RegionTarget = null;
        if (regionIndex > -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Game game = gameService.Game as Game;
            World world = game.World;

            this.RegionTarget = world.Regions[regionIndex];
            Diagnostics.Assert(this.RegionTarget != null);
        }

        // The attribute is read before base.ReadXml and written before base.WriteXml, so both
        // sides handle it while on this element's start tag.
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Example: a region with Index 12 is written as RegionTargetIndex 12; a missing region is
        // written as -1 and read back as null.
        writer.WriteAttributeString<int>("RegionTargetIndex", this.RegionTarget != null ? this.RegionTarget.Index : -1);
        base.WriteXml(writer);
    }

    #endregion

    #region Accessors
    public Region RegionTarget
    {
        get;
        set;
    }
    #endregion

    #region Methods

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
        this.State = TickableState.NeedTick;
        // Within this class, only ReadXml assigns a region; Initialize and Release both clear it.
        this.RegionTarget = null;
    }

    public override void Release()
    {
        base.Release();
        this.RegionTarget = null;
    }
 
    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        if (parameters.Length != 2)
        {
            Diagnostics.LogError("[AICommanderMission_QuestDefense] Wrong number of parameters {0}", parameters.Length);
        }

        // base.SetParameters has already applied the same [objective, army] contract before this
        // assignment.
        this.objective = parameters[0] as QuestArmyObjective;

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        IWorldPositionningService worldPositionnigService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionnigService != null);

        QuestSetArmy(parameters[1] as Army);
    }

    protected override void Initializing()
    {
        GameEntityGUID armyGuid = this.AIDataArmyGUID;

        // If the army is valid start the mission
        if (armyGuid.IsValid)
        {
            if (TryComputeArmyMissionParameter())
            {
                this.Completion = AICommanderMissionCompletion.Running;
                this.State = TickableState.NeedTick;
                return;
            }
        }
        else
        {
            Diagnostics.Log("AICommanderMission_QuestAttackArmy : No Army chosen");
            this.Completion = AICommanderMissionCompletion.Fail;
        }

        // Else stop the mission 
        this.State = TickableState.Optional;
    }

    protected override void Running()
    {
        // With no army GUID the mission stops as Interrupted and skips the base tick.
        if (AIDataArmyGUID == GameEntityGUID.Zero)
        {
            this.Completion = AICommanderMissionCompletion.Interrupted;
            return;
        }
        base.Running();
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();

        AIData_Army aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiDataArmy == null || aiDataArmy.Army == null)
        {
            return false;
        }

        // If no mission, no quest.
        return false;
    }

    /// <summary>
    /// Returns the position of RegionTarget farthest from initialPosition, as computed by the
    /// evaluation helper; RegionTarget must be non-null. toReach is always assigned, and the result
    /// is false only when the computed position equals WorldPosition.Invalid.
    /// </summary>
    private bool TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        Diagnostics.Assert(pathfindingService != null);
        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldPositionEvaluationAIHelper worldPositionEvaluationAIService = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
        Diagnostics.Assert(worldPositionEvaluationAIService != null);
        IWorldAtlasAIHelper worldAtlasAIHelperService = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        Diagnostics.Assert(worldAtlasAIHelperService != null);
        IIntelligenceAIHelper militaryPowerAIService = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
        Diagnostics.Assert(militaryPowerAIService != null);

        WorldPosition worldPosition = WorldPosition.Invalid;

        worldPositionEvaluationAIService.ComputeFarestPositionInList(this.RegionTarget.WorldPositions, initialPosition, out worldPosition);

        toReach = worldPosition;

        if (toReach != WorldPosition.Invalid)
        {
            return true;
        }

        return false;
    }
    #endregion
}
