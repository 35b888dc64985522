/*
 * City-layer message pairing a city GUID with a preferred population array. Only the GUID is
 * saved, as a CityGuid attribute.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class PreferedPopulationMessage : BlackboardMessage
{
	public PreferedPopulationMessage()
		: base(BlackboardLayerID.City)
	{
	}

	public PreferedPopulationMessage(GameEntityGUID cityGuid)
		: base(BlackboardLayerID.City)
	{
		this.CityGuid = cityGuid;
	}

	public GameEntityGUID CityGuid { get; set; }

	public float[] PreferedPopulation { get; set; }

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		this.CityGuid = reader.GetAttribute<ulong>("CityGuid");
		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
	}
}
