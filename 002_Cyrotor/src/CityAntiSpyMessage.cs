/*
 * A city-layer message recording, for one city, whether another empire has seen it and an
 * estimated spy-presence probability. All three values are attributes handled before the base
 * content, in the same order on read and write. CityGuid has a private setter, so only the
 * constructor and ReadXml set it.
 */
using Cyrotor.Xml;

public class CityAntiSpyMessage : BlackboardMessage
{
	public CityAntiSpyMessage(GameEntityGUID guid) : base(BlackboardLayerID.City)
	{
		this.CityGuid = guid;
	}

	public CityAntiSpyMessage() : base(BlackboardLayerID.City)
	{
	}

	public GameEntityGUID CityGuid { get; private set; }

	public bool HasCityBeenSeenByAnotherEmpire { get; set; }

	public float SpyPresenceProbability { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		this.HasCityBeenSeenByAnotherEmpire = reader.GetAttribute<bool>("HasCityBeenSeenByAnotherEmpire");
		this.SpyPresenceProbability = reader.GetAttribute<float>("SpyPresenceProbability");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		writer.WriteAttributeString<bool>("HasCityBeenSeenByAnotherEmpire", this.HasCityBeenSeenByAnotherEmpire);
		writer.WriteAttributeString<float>("SpyPresenceProbability", this.SpyPresenceProbability);
		base.WriteXml(writer);
	}
}
