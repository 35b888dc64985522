/*
 * Models an empire-level request charged to the diplomacy account and tied to one village, with a
 * cost. The request round-trips through XML attributes and can report whether it should carry over
 * into a new turn.
 */
using Cyrotor;
using Cyrotor.Xml;

public class DissentRequest : EvaluableMessage
{
	public GameEntityGUID VillageGuid { get; set; }

	public float Cost { get; protected set; }

	public DissentRequest()
		: base(BlackboardLayerID.Empire, 1, AILayer_AccountManager.DiplomacyAccountName)
	{
	}

	/// <summary>
	/// Returns true only while the message is still in progress and its evaluation is neither
	/// cancelled, obtained nor being obtained.
	/// </summary>
	public bool IsValidForNewTurn()
	{
		if (base.State != StateValue.Message_InProgress || State != 0)
		{
			return false;
		}
		if (base.EvaluationState == EvaluableMessageState.Cancel || base.EvaluationState == EvaluableMessageState.Obtained || base.EvaluationState == EvaluableMessageState.Obtaining)
		{
			return false;
		}
		return true;
	}

	public override void ReadXml(XmlReader reader)
	{
		VillageGuid = (GameEntityGUID)reader.GetAttribute<ulong>("VillageGuid");
		Cost = reader.GetAttribute<float>("Cost");
		base.ReadXml(reader);
	}

	public override string Summary(Empire empire, Blackboard blackboard)
	{
		return $"{"DissentRequest",20} | VillageGuid {VillageGuid,-10} | Cost {Cost,-10}";
	}

	/// <summary>
	/// Writes version 2, then the two fields, then the base message's attributes.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(2);
		writer.WriteAttributeString<ulong>("VillageGuid", (ulong)VillageGuid);
		writer.WriteAttributeString<float>("Cost", Cost);
		base.WriteXml(writer);
	}
}
