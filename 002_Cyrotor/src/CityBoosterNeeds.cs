/*
 * An empire-layer request for a booster for a city, holding the booster definition name, guid,
 * priority and availability state. New requests start as Pending. All values are written as
 * attributes before the base content, in the same order ReadXml reads them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;

public class CityBoosterNeeds : BlackboardMessage
{
	public CityBoosterNeeds() : base(BlackboardLayerID.Empire)
	{
		this.AvailabilityState = CityBoosterNeeds.CityBoosterState.Pending;
	}

	public CityBoosterNeeds.CityBoosterState AvailabilityState { get; set; }

	public StaticString BoosterDefinitionName { get; set; }

	public GameEntityGUID BoosterGuid { get; set; }

	public float BoosterPriority { get; set; }

	public GameEntityGUID CityGuid { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		this.BoosterGuid = (GameEntityGUID)reader.GetAttribute<ulong>("BoosterGuid");
		this.BoosterPriority = reader.GetAttribute<float>("BoosterPriority");
		this.BoosterDefinitionName = reader.GetAttribute("BoosterDefinitionName");
		// The state is stored as its integer value, so it depends on the enum's member order.
		this.AvailabilityState = (CityBoosterNeeds.CityBoosterState)reader.GetAttribute<int>("AvailabilityState");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		writer.WriteAttributeString<ulong>("BoosterGuid", (ulong)this.BoosterGuid);
		writer.WriteAttributeString<float>("BoosterPriority", this.BoosterPriority);
		writer.WriteAttributeString<StaticString>("BoosterDefinitionName", this.BoosterDefinitionName);
		writer.WriteAttributeString<int>("AvailabilityState", (int)this.AvailabilityState);
		base.WriteXml(writer);
	}

	/// <summary>
	/// The member order fixes the stored integers (Pending 0, Cancelled 1, Available 2, Success 3);
	/// reordering members would change the meaning of saved values.
	/// </summary>
	public enum CityBoosterState
	{
		Pending,
		Cancelled,
		Available,
		Success
	}
}
