/*
 * Serializable record of one spy infiltration: garrison and hero GUIDs, state, starting turn,
 * ground flag and a list of leech garrison GUIDs. WriteXml stores the single values as attributes
 * and the list as a LeechGuids child with a Count attribute followed by that many GarrisonGuid
 * elements. ReadXml reads them back in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class InfiltrationProcessus : IXmlSerializable
{
	/// <summary>
	/// Saved as its integer value in the State attribute (None 0, OnGoing 1, Infiltrated 2), so
	/// reordering members changes how existing saves read.
	/// </summary>
	public enum InfiltrationState
	{
		None,
		OnGoing,
		Infiltrated
	}

    public InfiltrationProcessus()
    {
        // Both constructors create the list, so ReadXml can append to it and WriteXml can take its
        // Count without a null check.
        this.LeechGuids = new List<GameEntityGUID>();
    }

	public InfiltrationProcessus(GameEntityGUID garrisonGuid, GameEntityGUID heroGuid, InfiltrationState state)
	{
		this.GarrisonGuid = garrisonGuid;
		this.HeroGuid = heroGuid;
		this.SpyState = state;
        this.LeechGuids = new List<GameEntityGUID>();
    }

	#region IXmlSerialization

	public void ReadXml(XmlReader reader)
	{
		GarrisonGuid = (GameEntityGUID)reader.GetAttribute<ulong>("GarrisonGuid");
		HeroGuid = (GameEntityGUID)reader.GetAttribute<ulong>("HeroGuid");
		SpyState = (InfiltrationState)reader.GetAttribute<int>("State");
        TurnAtStart = reader.GetAttribute<int>("TurnAtStart");
        this.IsAGroundInfiltration = reader.GetAttribute<bool>("IsAGroundInfiltration");
        // The attributes above must be read before this call, which moves past the element's start
        // tag.
        reader.ReadStartElement();
        // The LeechGuids child is optional on read; without it the list stays empty.
        if (reader.IsStartElement("LeechGuids"))
        {
            // Count is followed exactly: Count 2 reads two GarrisonGuid elements and then expects
            // the closing LeechGuids tag.
            int countLeechGuids = reader.GetAttribute<int>("Count");
            reader.ReadStartElement("LeechGuids");
            for (int i = 0; i < countLeechGuids; i++)
            {
                // Entries are appended, so calling ReadXml on an instance whose list already has
                // items keeps the old ones.
                LeechGuids.Add((GameEntityGUID)reader.ReadElementString<ulong>("GarrisonGuid"));
            }
            reader.ReadEndElement("LeechGuids");
        }
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GarrisonGuid", (ulong)this.GarrisonGuid);
		writer.WriteAttributeString<ulong>("HeroGuid", (ulong)this.HeroGuid);
		writer.WriteAttributeString<int>("State", (int)this.SpyState);
        writer.WriteAttributeString<int>("TurnAtStart", TurnAtStart);
        writer.WriteAttributeString<bool>("IsAGroundInfiltration", this.IsAGroundInfiltration);
        writer.WriteStartElement("LeechGuids");
        writer.WriteAttributeString<int>("Count", this.LeechGuids.Count);
        for (int i = 0; i < LeechGuids.Count; i++)
        {
            writer.WriteElementString<ulong>("GarrisonGuid", (ulong)LeechGuids[i]);
        }
        // Closes only LeechGuids; the outer element belongs to the caller.
        writer.WriteEndElement();
	}

	#endregion

    public bool IsAGroundInfiltration { get; set; }

    public GameEntityGUID HeroGuid { get; set; }

	public GameEntityGUID GarrisonGuid { get; set; }

	public InfiltrationState SpyState { get; set; }

    public int TurnAtStart { get; set; }

    public List<GameEntityGUID> LeechGuids { get; set; }
}
