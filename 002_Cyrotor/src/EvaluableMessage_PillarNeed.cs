/*
 * Requests a pillar of a given definition at a world position for a city. The city, position and
 * definition name are saved as attributes. On load, the name is resolved again through the pillar
 * database, and the message is cancelled if it cannot be found. Refresh replaces all three
 * targets, renews interest and the timeout, and records a "Pillar" buy evaluation from the cost.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_PillarNeed : EvaluableMessage
{
    public GameEntityGUID CityGuid { get; set; }

    /// <summary>
    /// Stays null when ReadXml cannot resolve the saved name. Summary handles that case, but
    /// WriteXml does not.
    /// </summary>
    public PillarDefinition PillarDefinition { get; set; }

    public WorldPosition WorldPosition { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
        // The position is rebuilt from separate Row and Column short attributes, written by
        // WriteXml in the order Row then Column.
        this.WorldPosition = new WorldPosition
        {
            Row = reader.GetAttribute<short>("Row"),
            Column = reader.GetAttribute<short>("Column")
        };
        string attribute = reader.GetAttribute<string>("PillarDefinitionName");
        // The base state is read before the database lookup, so the cancel below applies to a
        // fully loaded message.
        base.ReadXml(reader);
        IDatabase<PillarDefinition> database = Databases.GetDatabase<PillarDefinition>(false);
        PillarDefinition pillarDefinition;
        // A missing database, an unknown name or a null entry each lead to cancellation and a
        // warning carrying the looked-up name.
        if (database == null || !database.TryGetValue(attribute, out pillarDefinition) || pillarDefinition == null)
        {
            base.Cancel();
            Diagnostics.LogWarning("Could not find PillarDefinition named {0}", new object[]
            {
                attribute
            });
            return;
        }
        this.PillarDefinition = pillarDefinition;
    }

    /// <summary>
    /// This constructor uses the City layer, while the constructor with arguments uses the Empire
    /// layer.
    /// </summary>
    public EvaluableMessage_PillarNeed() : base(BlackboardLayerID.City)
    {
    }

    public EvaluableMessage_PillarNeed(float globalMotivation, float localOpportunity, PillarDefinition pillarDefinition, GameEntityGUID city, WorldPosition position, float cost, StaticString accountTag) : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        this.Refresh(globalMotivation, localOpportunity, pillarDefinition, city, position, cost);
    }

    /// <summary>
    /// Unlike the buyout messages, this Refresh does not take a turn gain. It always uses the
    /// maximum, along with an opportunity of 0.
    /// </summary>
    public void Refresh(float globalMotivation, float localOpportunity, PillarDefinition pillarDefinition, GameEntityGUID city, WorldPosition position, float cost)
    {
        base.SetInterest(globalMotivation, localOpportunity);
        this.PillarDefinition = pillarDefinition;
        this.CityGuid = city;
        this.WorldPosition = position;
        base.TimeOut = 1;
        this.UpdateBuyEvaluation("Pillar", (GameEntityGUID)0UL, cost, (int)BuyEvaluation.MaxTurnGain, 0f, 0UL);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Type {1,10} | City {2,10} | Position {3,10}", new object[]
        {
            "PillarNeed",
            (this.PillarDefinition != null) ? this.PillarDefinition.Name : StaticString.Empty,
            this.CityGuid,
            this.WorldPosition
        });
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
        // Reads the definition's name directly, so PillarDefinition must be non-null when saving.
        writer.WriteAttributeString<string>("PillarDefinitionName", this.PillarDefinition.Name);
        writer.WriteAttributeString<short>("Row", this.WorldPosition.Row);
        writer.WriteAttributeString<short>("Column", this.WorldPosition.Column);
        base.WriteXml(writer);
    }
}
