/*
 * Describes an Empire-layer request tied to a city and a booster definition, along with a
 * production score. The constructor with arguments sets the city and both names. The parameterless
 * constructor leaves them unset until ReadXml fills them. Refresh keeps the names and score but
 * renews interest, resets the timeout to 1 and can move the request to another city. ReadXml and
 * WriteXml use the same four attribute names and handle them before passing the reader or writer
 * to the base class.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_CityBooster : EvaluableMessage
{
    public StaticString BoosterDefinitionGeneratorName { get; private set; }

    public StaticString BoosterDefinitionName { get; private set; }

    /// <summary>
    /// Has no storage of its own: the booster identity is whatever the base class holds in
    /// ElementGuid.
    /// </summary>
    public GameEntityGUID BoosterGuid
    {
        get
        {
            return base.ElementGuid;
        }
    }

    public GameEntityGUID CityGuid { get; private set; }

    /// <summary>
    /// The only property with a public setter, and no constructor assigns it. It is also never
    /// touched by Refresh.
    /// </summary>
    public float ProductionScore { get; set; }

    public EvaluableMessage_CityBooster(GameEntityGUID cityGUID, StaticString boosterDefinitionName, StaticString boosterDefinitionGeneratorName, int timeout, StaticString accountTag) : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.CityGuid = cityGUID;
        this.BoosterDefinitionName = boosterDefinitionName;
        this.BoosterDefinitionGeneratorName = boosterDefinitionGeneratorName;
    }

    public EvaluableMessage_CityBooster() : base(BlackboardLayerID.Empire)
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        // The attribute order matches WriteXml, and the base class reads its own state only after
        // these subclass attributes.
        this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
        this.ProductionScore = reader.GetAttribute<float>("ProductionScore");
        this.BoosterDefinitionName = (StaticString)reader.GetAttribute("BoosterDefinitionName");
        this.BoosterDefinitionGeneratorName = (StaticString)reader.GetAttribute("BoosterDefinitionGeneratorName");
        base.ReadXml(reader);
    }

    public void Refresh(float globalMotivation, float localOpportunity, GameEntityGUID cityGUID)
    {
        // Setting the timeout back to 1 on each Refresh is how the request stays alive from turn
        // to turn.
        base.TimeOut = 1;
        base.SetInterest(globalMotivation, localOpportunity);
        this.CityGuid = cityGUID;
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        // The type label is right-aligned in 20 characters and the other fields are left-aligned
        // in 10 (the city in 7). The city is shown with a literal "C" prefix.
        return string.Format("{0,20} | BoosterGUID {1,-10} | Name {2,-10} | GeneratorName {3,-10} | City C{4,-7} | ProductionScore {5,-10}", new object[]
        {
            "CityBooster",
            this.BoosterGuid,
            this.BoosterDefinitionName,
            this.BoosterDefinitionGeneratorName,
            this.CityGuid,
            this.ProductionScore
        });
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
        writer.WriteAttributeString<float>("ProductionScore", this.ProductionScore);
        writer.WriteAttributeString<StaticString>("BoosterDefinitionName", this.BoosterDefinitionName);
        writer.WriteAttributeString<StaticString>("BoosterDefinitionGeneratorName", this.BoosterDefinitionGeneratorName);
        base.WriteXml(writer);
    }
}
