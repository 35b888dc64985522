/*
 * Tracks a City-layer buyout request for one city's population. The city GUID is saved as an
 * attribute before the base state. Refresh renews the timeout and interest and records a
 * "Population" buy evaluation from the cost and turn gain, leaving the city unchanged.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_PopulationBuyout : EvaluableMessage
{
    /// <summary>
    /// Fixed once constructed or loaded, because nothing outside the class can set it.
    /// </summary>
    public GameEntityGUID CityGuid { get; private set; }

    public override void ReadXml(XmlReader reader)
    {
        this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
        base.ReadXml(reader);
    }

    public EvaluableMessage_PopulationBuyout() : base(BlackboardLayerID.City)
    {
    }

    public void Refresh(float globalMotivation, float localOpportunity, float cost, int turnGain)
    {
        base.TimeOut = 1;
        base.SetInterest(globalMotivation, localOpportunity);
        // The evaluation carries no element GUID and an opportunity of 0. The city is identified
        // only by CityGuid, not in the evaluation.
        this.UpdateBuyEvaluation("Population", (GameEntityGUID)0UL, cost, turnGain, 0f, 0UL);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | City {1,-10} ", "PopulationBuyout", this.CityGuid);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
        base.WriteXml(writer);
    }

    public EvaluableMessage_PopulationBuyout(GameEntityGUID cityGUID, int timeout, StaticString accountTag) : base(BlackboardLayerID.City, timeout, accountTag)
    {
        this.CityGuid = cityGUID;
    }
}
