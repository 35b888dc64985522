/*
 * Tracks the state of a war with one enemy empire, with many military-power counters. Only the
 * start turn, MP lost, MP killed and status go through XML, as attributes; all other properties
 * keep their defaults after reading. New instances start with start turn -1 and type War.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml.Serialization.Parsers;

public class WarInfo : IXmlSerializable
{
    public float EnnemyBesiegingMP { get; set; }
	public int EnnemyEmpireIndex { get; set; }
	public float EnnemyInterceptionMP { get; set; }
	public float EnnemyMP { get; set; }
	public float MPKilledInWar { get; set; }
	public float MPLostInWar { get; set; }
	public float MyAttackMP { get; set; }
	public float MyDefenseMP { get; set; }
	public float MyInterceptionMP { get; set; }
	public float MySiegeBreakerMP { get; set; }
	public int NumberOfAttack { get; set; }
	public int NumberOfAttackRunning { get; set; }
	public int NumberOfCurrentInterception { get; set; }
	public int NumberOfCurrentSiegeBreaker { get; set; }
	public WarInfo.WarType War { get; set; }
	public int WarBeginingTurn { get; set; }
	public AILayer_War.WarStatusType WarStatus { get; set; }

	public WarInfo()
	{
		this.WarBeginingTurn = -1;
		this.War = WarInfo.WarType.War;
	}

	public void ReadXml(XmlReader reader)
	{
		this.WarBeginingTurn = reader.GetAttribute<int>("WarBeginingTurn");
		this.MPLostInWar = reader.GetAttribute<float>("MPLostInWar");
		this.MPKilledInWar = reader.GetAttribute<float>("MPKilledInWar");
		this.WarStatus = (AILayer_War.WarStatusType)reader.GetAttribute<int>("WarStatus");
		// Moves past the start tag once the attributes have been read, so the reader ends inside
		// the element.
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("WarBeginingTurn", this.WarBeginingTurn);
		writer.WriteAttributeString<float>("MPLostInWar", this.MPLostInWar);
		writer.WriteAttributeString<float>("MPKilledInWar", this.MPKilledInWar);
		writer.WriteAttributeString<int>("WarStatus", (int)this.WarStatus);
	}

	/// <summary>
	/// Stored nowhere in the XML; War always reads back as its constructor default.
	/// </summary>
	public enum WarType
	{
		Defense,
		War,
		FullAttack
	}
}
