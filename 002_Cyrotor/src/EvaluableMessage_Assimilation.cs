/*
 * Tracks interest in a minor faction, saving its name as one attribute ahead of the base message
 * data.
 */
#region Using Directives

using Cyrotor;

#endregion EvaluableMessage

public class EvaluableMessage_Assimilation : EvaluableMessage
{
	// Constructors
	public EvaluableMessage_Assimilation(StaticString accountTag)
		: base(BlackboardLayerID.Empire, 1, accountTag)
	{
		MinorFactionName = (StaticString)string.Empty;
	}

	public EvaluableMessage_Assimilation()
		: base(BlackboardLayerID.Empire)
	{
	}

	// Properties
	public StaticString MinorFactionName { get; protected set; }

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// Read before base.ReadXml to match WriteXml, which writes it first.
		MinorFactionName = reader.GetAttribute<string>("MinorFactionName");

		base.ReadXml(reader);
	}

	// Methods
	public void Refresh(float globalMotivation, float localOpportunity, StaticString minorFactionName)
	{
		// Each call replaces both the faction name and the interest.
		MinorFactionName = minorFactionName;
		SetInterest(globalMotivation, localOpportunity);
	}

	public override string Summary(Empire empire, Blackboard blackboard)
	{
		return string.Format("{0,20} | Faction {1,-10} ", "Assimilation", this.MinorFactionName);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<string>("MinorFactionName", MinorFactionName);

		base.WriteXml(writer);
	}
}
