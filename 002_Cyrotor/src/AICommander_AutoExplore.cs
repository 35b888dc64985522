/*
 * Auto-explore commander that holds the region and exploration ratio chosen for its army and hands
 * them to a single mission. PopulateMission creates that mission from the "AutoExplore" category
 * only when none exists yet. It passes TargetRegion and then ExplorationTargetRatio as the
 * mission's parameters and binds the mission to ArmyGuid. The region is saved as its index, with
 * -1 standing for none.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;

public class AICommander_AutoExplore : AICommander_AutoAction
{
    public AICommander_AutoExplore()
    {

    }

    public float ExplorationTargetRatio { get; set; }

    public Region TargetRegion { get; set; }

    public override void PopulateMission()
    {
        if (Missions.Count > 0)
        {
            return;
        }

        AICommanderMission mission = PopulationFirstMissionFromCategory((StaticString)"AutoExplore", TargetRegion, ExplorationTargetRatio);
        mission.AIDataArmyGUID = ArmyGuid;
        return;
    }

    public override void ReadXml(XmlReader reader)
    {
        int regionIndex = reader.GetAttribute<int>("RegionIndex");
        // A negative index leaves TargetRegion as it was, which is null on a freshly constructed
        // commander.
        if (regionIndex >= 0)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Cyrotor.Diagnostics.Assert(gameService != null);
            var game = gameService.Game as Game;
            World world = game.World;
            Cyrotor.Diagnostics.Assert(world != null);
            TargetRegion = world.Regions[regionIndex];
            Cyrotor.Diagnostics.Assert(TargetRegion != null);
        }
        ExplorationTargetRatio = reader.GetAttribute<float>("ExplorationTargetRatio");

        base.ReadXml(reader);

        return;
    }

    public override void WriteXml(XmlWriter writer)
    {
        int regionIndex = TargetRegion != null ? TargetRegion.Index : -1;
        writer.WriteAttributeString<int>("RegionIndex", regionIndex);
        writer.WriteAttributeString<float>("ExplorationTargetRatio", ExplorationTargetRatio);
        base.WriteXml(writer);

        return;
    }
}
