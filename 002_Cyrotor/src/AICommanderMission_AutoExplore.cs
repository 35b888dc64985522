/*
 * Drives one army to explore a target region until the empire has explored it to a target ratio.
 * SetParameters takes the region and the ratio from the commander's parameters.
 * TryComputeArmyMissionParameter turns the region's index into an "ExploreAt" army mission for the
 * army named by AIDataArmyGUID. Each Running tick first asks the world atlas helper whether the
 * region counts as explored at TargetExplorationRatio. If it does, the mission frees the army and
 * records success instead of running the base step. The region is saved as its index, with -1
 * meaning none, so the world's regions must already be loaded when a save is read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
 
public class AICommanderMission_AutoExplore : AICommanderMission
{
    public AICommanderMission_AutoExplore()
    {
        this.RegionTarget = null;
    }

    public override void ReadXml(XmlReader reader)
    {
        // An index of -1 leaves RegionTarget null; any other value is looked up in the current
        // game's world, so a game must be running when this is read.
        int regionTargetIndex = reader.GetAttribute<int>("RegionTargetIndex");
        this.RegionTarget = null;
        if (regionTargetIndex > -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Game game = gameService.Game as Game;
            World world = game.World;
            this.RegionTarget = world.Regions[regionTargetIndex];
            Diagnostics.Assert(this.RegionTarget != null);
        }
        this.TargetExplorationRatio = reader.GetAttribute<float>("TargetExplorationRatio");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
        writer.WriteAttributeString<float>("TargetExplorationRatio", this.TargetExplorationRatio);
        base.WriteXml(writer);
    }

    /// <summary>
    /// Reports the empire's current exploration ratio of the target region, or 0 when the mission
    /// has no commander or no target.
    /// </summary>
    public float DEBUG_RatioOfExploration
    {
        get
        {
            Diagnostics.Assert(AIScheduler.Services != null);
            IWorldAtlasAIHelper worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
            Diagnostics.Assert(worldAtlasHelper != null);
            if (this.Commander != null && this.RegionTarget != null)
            {
                return worldAtlasHelper.GetRegionExplorationRatio(this.Commander.Empire, this.RegionTarget);
            }
            return 0f;
        }
    }

    public Region RegionTarget { get; set; }

    public float TargetExplorationRatio { get; set; }

    public override void Release()
    {
        base.Release();
        this.RegionTarget = null;
    }

    /// <summary>
    /// parameters[0] is expected to be the target Region, and any other value gives null, which
    /// later fails the mission. parameters[1] must be a boxed float: a boxed double or int throws
    /// on the unboxing cast.
    /// </summary>
    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);
        this.RegionTarget = (parameters[0] as Region);
        this.TargetExplorationRatio = (float)parameters[1];
    }

    protected bool IsMissionCompleted()
    {
        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldAtlasAIHelper worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        Diagnostics.Assert(worldAtlasHelper != null);
        return worldAtlasHelper.IsRegionExplored(base.Commander.Empire, this.RegionTarget, TargetExplorationRatio);
    }

    protected override void Running()
    {
        // Checked before base.Running so that a region already explored ends the mission without
        // issuing another army order.
        if (this.IsMissionCompleted())
        {
            this.Success();
            return;
        }
        base.Running();
    }

    protected override void Success()
    {
        base.Success();
        this.SetArmyFree();
        this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        // A missing region fails the mission outright, while a missing army GUID or army data only
        // returns false and leaves Completion unchanged.
        if (this.RegionTarget == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return false;
        }
        this.ArmyMissionParameters.Clear();
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            return false;
        }
        
        AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (armyData == null)
        {
            return false;
        }
        Diagnostics.Assert(armyData != null);
        Diagnostics.Assert(armyData.Army != null);

        List<object> missionParameters = new List<object>();
        missionParameters.Add(this.RegionTarget.Index);

        if (base.TryCreateArmyMission("ExploreAt", missionParameters))
        {
            return true;
        }

        return false;
    }
}
