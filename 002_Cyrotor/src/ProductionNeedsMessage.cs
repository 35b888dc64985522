/*
 * City-layer message giving a city's best production cost and turn count for a city GUID. The
 * three values are saved as attributes, written after the base data and read before it.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class ProductionNeedsMessage : BlackboardMessage
{
	public ProductionNeedsMessage()
		: base(BlackboardLayerID.City)
	{
	}

	public float BestProductionCost { get; set; }

	public int BestProductionTurn { get; set; }

	public GameEntityGUID CityGuid { get; set; }

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		this.CityGuid = reader.GetAttribute<ulong>("CityGuid");
		this.BestProductionTurn = reader.GetAttribute<int>("BestProductionTurn");
		this.BestProductionCost = reader.GetAttribute<float>("BestProductionCost");
		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
		writer.WriteAttributeString<int>("BestProductionTurn", this.BestProductionTurn);
		writer.WriteAttributeString<float>("BestProductionCost", this.BestProductionCost);
	}
}
