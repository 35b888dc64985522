using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Asks, on an empire's blackboard, for units matching an army pattern (for a commander's mission,
/// a city's garrison...). Priority is the score the request was posted with; FinalPosition is
/// where the units gather; ForceSourceRegion, when not -1, is the only region the units may be
/// taken from. A request that nobody refreshes times out like every blackboard message.
/// </summary>
public class RequestUnitListMessage : BlackboardMessage
{
	public RequestUnitListMessage()
		: base(BlackboardLayerID.Empire)
	{
		this.ArmyPattern = new ArmyPattern();
		this.CommanderCategory = AICommanderMissionDefinition.AICommanderCategory.Undefined;
		this.EmpireTarget = -1;
		this.FinalPosition = WorldPosition.Invalid;
		this.ForceSourceRegion = -1;
	}

	public RequestUnitListMessage(int empireTarget, ArmyPattern pattern, float score, AICommanderMissionDefinition.AICommanderCategory commanderCategory)
		: this()
	{
		this.EmpireTarget = empireTarget;
		this.ArmyPattern = pattern ?? new ArmyPattern();
		this.Priority = score;
		this.CommanderCategory = commanderCategory;
		base.State = BlackboardMessage.StateValue.Message_InProgress;
	}

	public ArmyPattern ArmyPattern { get; set; }

	public AICommanderMissionDefinition.AICommanderCategory CommanderCategory { get; set; }

	/// <summary>
	/// The index of the empire the units are for.
	/// </summary>
	public int EmpireTarget { get; set; }

	public WorldPosition FinalPosition { get; set; }

	public int ForceSourceRegion { get; set; }

	public float Priority { get; set; }

	/// <summary>
	/// The request is withdrawn: it is left to time out.
	/// </summary>
	public virtual void Canceled()
	{
		base.State = BlackboardMessage.StateValue.Message_Canceled;
		base.TimeOut = 1;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.EmpireTarget = reader.GetAttribute<int>("EmpireTarget");
		this.Priority = reader.GetAttribute<float>("Priority");
		this.CommanderCategory = (AICommanderMissionDefinition.AICommanderCategory)reader.GetAttribute<int>("CommanderCategory");
		this.ForceSourceRegion = reader.GetAttribute<int>("ForceSourceRegion", -1);
		base.ReadXml(reader);
		ArmyPattern armyPattern = new ArmyPattern();
		reader.ReadElementSerializable<ArmyPattern>("ArmyPattern", ref armyPattern);
		this.ArmyPattern = armyPattern ?? new ArmyPattern();
		WorldPosition finalPosition = WorldPosition.Invalid;
		reader.ReadElementSerializable<WorldPosition>("FinalPosition", ref finalPosition);
		this.FinalPosition = finalPosition;
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("EmpireTarget", this.EmpireTarget);
		writer.WriteAttributeString<float>("Priority", this.Priority);
		writer.WriteAttributeString<int>("CommanderCategory", (int)this.CommanderCategory);
		writer.WriteAttributeString<int>("ForceSourceRegion", this.ForceSourceRegion);
		base.WriteXml(writer);
		IXmlSerializable armyPattern = this.ArmyPattern;
		writer.WriteElementSerializable<IXmlSerializable>("ArmyPattern", ref armyPattern);
		IXmlSerializable finalPosition = this.FinalPosition;
		writer.WriteElementSerializable<IXmlSerializable>("FinalPosition", ref finalPosition);
	}
}
