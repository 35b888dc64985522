/*
 * Drives a patrol AI commander aimed at one world region. The target is saved as its index in a
 * RegionTargetIndex attribute, with -1 meaning none, and on load it is looked up again in the
 * current game's world before the base class reads its own data. A single mission is populated
 * from the patrol category for that region.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using UnityEngine;

public class AICommander_Patrol : AICommanderWithObjective, IXmlSerializable
{
    // for now we assume region targets from outside
    private Region region;
    /// <summary>
    /// Setting a region also copies its index into RegionIndex; assigning null leaves RegionIndex
    /// unchanged.
    /// </summary>
    public Region RegionTarget
    {
        get { return region; }
        set
        {
            region = value;
            if (value != null)
                RegionIndex = value.Index;
        }
    }
    
    public AICommander_Patrol(UInt64 globalObjectiveID, Int32 regionIndex)
        : base(AICommanderMissionDefinition.AICommanderCategory.Patrol, globalObjectiveID, regionIndex)
    {

    }
    public AICommander_Patrol()
        : base(AICommanderMissionDefinition.AICommanderCategory.Patrol, 0, 0)
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        Int32 regionTargetIndex = reader.GetAttribute<Int32>("RegionTargetIndex");

        RegionTarget = null;
        // -1 is the value WriteXml writes when there is no target.
        if (regionTargetIndex != -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Game game = gameService.Game as Game;
            World world = game.World;
            Diagnostics.Assert(world != null);
            // Get target region (it should exist)
            RegionTarget = world.Regions[regionTargetIndex];
            Diagnostics.Assert(RegionTarget != null);
        }

        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<Int32>("RegionTargetIndex", RegionTarget != null ? RegionTarget.Index : -1);

        base.WriteXml(writer);
    }
    public override void PopulateMission()
    {
        // we don't handle more that one mission
        if (Missions.Count > 0)
            return;

        // Later calls return early while Missions is non-empty, so this runs at most once.
        PopulationFirstMissionFromCategory(Category.ToString(), RegionTarget, false);
        
    }

    public override void Release()
    {
        base.Release();

        RegionTarget = null;
    }
}
