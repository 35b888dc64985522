/*
 * Holds the AI's evaluation of one production option for a city: layer tag, city, economic stress,
 * cost, duration, final score and a state. The constructor sets the values through Refresh, which
 * also returns the state to Evaluate, so later refreshes follow the same path. ReadXml and
 * WriteXml use a version-1 attribute layout, and version 0 data reads as nothing.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

[Cyrotor.Diagnostics.Tag("AI")]
public class ProductionEvaluation : IXmlSerializable
{
    public ProductionEvaluation(StaticString layerTag, GameEntityGUID cityGuid, float cityEconomicalStress, float productionScore, float productionCost, int durationInTurn)
    {
        this.LayerTag = layerTag;
        this.CityGuid = cityGuid;
        // Refresh also sets the state, so a new evaluation starts in Evaluate.
        this.Refresh(cityEconomicalStress, productionScore, productionCost, durationInTurn);
    }

    public float CityEconomicalStress { get; protected set; }

    public GameEntityGUID CityGuid { get; protected set; }

    public StaticString LayerTag { get; protected set; }

    public float ProductionCost { get; protected set; }

    public int ProductionDurationInTurn { get; protected set; }

    public float ProductionFinalScore { get; protected set; }

    public ProductionEvaluation.EvaluationState State { get; set; }

    public virtual void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        // Version 0 data has no attributes, so every field keeps its default.
        if (version >= 1)
        {
            this.LayerTag = reader.GetAttribute<string>("LayerTag");
            this.ProductionDurationInTurn = reader.GetAttribute<int>("ProductionDurationInTurn");
            this.State = reader.GetAttribute<EvaluationState>("State");
            this.CityGuid = reader.GetAttribute<ulong>("CityGuid");
            this.ProductionCost = reader.GetAttribute<float>("ProductionCost");
            this.CityEconomicalStress = reader.GetAttribute<float>("CityEconomicalStress");
            this.ProductionFinalScore = reader.GetAttribute<float>("ProductionFinalScore");
            // The reader moves past this element's start tag only after its attributes are read.
            reader.ReadStartElement();
        }
    }

    public void Refresh(float cityEconomicalStress, float productionScore, float productionCost, int durationInTurn)
    {
        // Any refresh returns the state to Evaluate, even from Validated or Cancelled.
        this.State = ProductionEvaluation.EvaluationState.Evaluate;
        this.ProductionFinalScore = productionScore;
        this.ProductionCost = productionCost;
        this.ProductionDurationInTurn = durationInTurn;
        this.CityEconomicalStress = cityEconomicalStress;
    }

    public override string ToString()
    {
        // Argument 4, the stress, appears before argument 3, the score. Both use three decimals,
        // so 0.12345 shows as 0.123.
        return string.Format("State: {0}, Cost: {1}, Production duration: {2}, City eco stress: {4}, Final score: {3}", new object[]
    {
        this.State,
        this.ProductionCost,
        this.ProductionDurationInTurn,
        this.ProductionFinalScore.ToString("0.000"),
        this.CityEconomicalStress.ToString("0.000")
    });
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // The returned version gates every attribute, mirroring the version >= 1 check in ReadXml.
        int empireVersion = writer.WriteVersionAttribute(1);
        if (empireVersion >= 1)
        {
            writer.WriteAttributeString<StaticString>("LayerTag", this.LayerTag);
            writer.WriteAttributeString<int>("ProductionDurationInTurn", this.ProductionDurationInTurn);
            writer.WriteAttributeString<ProductionEvaluation.EvaluationState>("State", this.State);
            writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
            writer.WriteAttributeString<float>("ProductionCost", this.ProductionCost);
            writer.WriteAttributeString<float>("CityEconomicalStress", this.CityEconomicalStress);
            writer.WriteAttributeString<float>("ProductionFinalScore", this.ProductionFinalScore);
        }
    }


    /// <summary>
    /// The state is saved and read back through the generic attribute writer and reader.
    /// </summary>
    public enum EvaluationState
    {
        None,
        Evaluate,
        Validated,
        Cancelled
    }
}
