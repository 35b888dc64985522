/*
 * An AI commander for the Colossus category that holds one current Colossus mission, saves it to
 * XML as a ColossusMission element and reads it back, and rebuilds its missions when that mission
 * changes. ChangeColossusMission cancels the existing missions, stores the new one, then calls
 * PopulateMission, which picks a first mission by category and objective tags, and then
 * PromoteMission. Initialize must run before IsMissionFinished, which uses the data repository set
 * there.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Colossus : AICommander, IXmlSerializable
{
    public AICommander_Colossus()
        : base(AICommanderMissionDefinition.AICommanderCategory.Colossus)
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The element is optional, so when it is absent CurrentColossusMission is left as it was.
        if (reader.IsStartElement("ColossusMission"))
        {
            ColossusMission mission = new ColossusMission();
            mission.Objective = (ColossusMission.MissionObjective)reader.GetAttribute<int>("Objective");
            mission.TargetGuid = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGuid");
            mission.ColossusMissionFitness = reader.GetAttribute<float>("ColossusMissionFitness");
            mission.EntityFitness = reader.GetAttribute<float>("EntityFitness");
            mission.ColossusGuid = (GameEntityGUID)reader.GetAttribute<ulong>("ColossusGuid");
            this.CurrentColossusMission = mission;
            // Moves the reader past the element so the caller resumes after it.
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        // Writes no element without a mission, which matches the optional read above.
        if (this.CurrentColossusMission != null)
        {
            writer.WriteStartElement("ColossusMission");
            writer.WriteAttributeString<int>("Objective", (int)this.CurrentColossusMission.Objective);
            writer.WriteAttributeString<ulong>("TargetGuid", (ulong)this.CurrentColossusMission.TargetGuid);
            writer.WriteAttributeString<float>("ColossusMissionFitness", this.CurrentColossusMission.ColossusMissionFitness);
            writer.WriteAttributeString<float>("EntityFitness", this.CurrentColossusMission.EntityFitness);
            writer.WriteAttributeString<ulong>("ColossusGuid", (ulong)this.CurrentColossusMission.ColossusGuid);
            writer.WriteEndElement();
        }
    }

    public ColossusMission CurrentColossusMission { get; private set; }

    public void ChangeColossusMission(ColossusMission colossusMission)
    {
        // Only objective and target are compared, so a mission with a different fitness or
        // colossus GUID is ignored and the running missions are kept.
        if (CurrentColossusMission != null &&
            CurrentColossusMission.Objective == colossusMission.Objective &&
            CurrentColossusMission.TargetGuid == colossusMission.TargetGuid)
        {
            return;
        }
        // Walks from the end so indices stay valid if cancelling removes the entry from Missions.
        for (int i = Missions.Count - 1; i >= 0; i--)
        {
            CancelMission(Missions[i]);
        }
        CurrentColossusMission = colossusMission;
        PopulateMission();
        PromoteMission();
    }

    public override float GetPriority(AICommanderMission mission)
    {
        return 2f;
    }

    public override void Initialize()
    {
        base.Initialize();
        aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
    }

    public override bool IsMissionFinished(bool forceStop)
    {
        // The commander counts as finished once ForceArmyGUID no longer names a valid entity.
        if (!aiDataRepository.IsGUIDValid(ForceArmyGUID))
        {
            return true;
        }
        return false;
    }

    public override void PopulateMission()
    {
        // Does nothing while any mission exists.
        if (Missions.Count == 0)
        {
            Cyrotor.Tags filter = new Cyrotor.Tags();
            filter.AddTag(Category.ToString());
            if (CurrentColossusMission != null)
            {
                // With no current mission, only the category tag filters the choice.
                filter.AddTag(CurrentColossusMission.Objective.ToString());
            }
            PopulationFirstMissionFromCategory(filter, new object[0]);
        }
    }

    private IAIDataRepositoryAIHelper aiDataRepository;
}
