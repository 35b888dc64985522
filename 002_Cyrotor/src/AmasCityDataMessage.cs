/*
 * Carries one city's economic stress and two float arrays as a city-layer blackboard message with
 * XML persistence. Each array is stored as an element with a Count attribute followed by Count
 * Value children. A null array is written with Count 0 and reads back as an empty array.
 * EconomicStress is not written or read by these methods.
 */
using Cyrotor;
using Cyrotor.Xml;

public class AmasCityDataMessage : BlackboardMessage
{
	public AmasCityDataMessage() : base(BlackboardLayerID.City)
	{
	}

	public AmasCityDataMessage(GameEntityGUID cityGuid) : base(BlackboardLayerID.City)
	{
		this.CityGuid = cityGuid;
	}

	public GameEntityGUID CityGuid { get; set; }

	public float EconomicStress { get; set; }

	public float[] PopulationRepartitions { get; set; }

	public float[] ProductionWeights { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		// The CityGuid attribute is read before the base content is consumed.
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		base.ReadXml(reader);
		// Count is taken from the PopulationRepartitions start tag before entering it and sizes
		// the array; e.g. Count 3 reads three Value elements.
		int attribute = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("PopulationRepartitions");
		this.PopulationRepartitions = new float[attribute];
		for (int index = 0; index < this.PopulationRepartitions.Length; index = index + 1)
		{
			this.PopulationRepartitions[index] = reader.ReadElementString<float>("Value");
		}
		reader.ReadEndElement("PopulationRepartitions");
		// The same Count pattern repeats for ProductionWeights, so the two arrays must stay in
		// this order on read and write.
		attribute = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ProductionWeights");
		this.ProductionWeights = new float[attribute];
		for (int index = 0; index < this.ProductionWeights.Length; index = index + 1)
		{
			this.ProductionWeights[index] = reader.ReadElementString<float>("Value");
		}
		reader.ReadEndElement("ProductionWeights");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		writer.WriteStartElement("PopulationRepartitions");
		// A null array becomes Count 0 with no Value children.
		int count = (this.PopulationRepartitions == null) ? 0 : this.PopulationRepartitions.Length;
		writer.WriteAttributeString<int>("Count", count);
		for (int index = 0; index < count; index = index + 1)
		{
			Diagnostics.Assert(this.PopulationRepartitions != null);
			writer.WriteElementString<float>("Value", this.PopulationRepartitions[index]);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("ProductionWeights");
		count = ((this.ProductionWeights == null) ? 0 : this.ProductionWeights.Length);
		writer.WriteAttributeString<int>("Count", count);
		for (int index = 0; index < count; index = index + 1)
		{
			Diagnostics.Assert(this.ProductionWeights != null);
			writer.WriteElementString<float>("Value", this.ProductionWeights[index]);
		}
		writer.WriteEndElement();
	}
}
