using Cyrotor;
using System.IO;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Changes the state of one step of the quest (by its index in the definition). A step that
/// completes must be delayed, and no step change is pushed during turn end, autosave or
/// transition states.
/// </summary>
public class QuestInstruction_UpdateStep : QuestInstruction, IXmlSerializable
{
	public QuestInstruction_UpdateStep()
	{
		this.nonPushableGameState.Add(typeof(GameServerState_Turn_End).AssemblyQualifiedName);
		this.nonPushableGameState.Add(typeof(GameServerState_Turn_Ended).AssemblyQualifiedName);
		this.nonPushableGameState.Add(typeof(GameServerState_Autosave).AssemblyQualifiedName);
		this.nonPushableGameState.Add(typeof(GameServerState_Transition).AssemblyQualifiedName);
	}

	public QuestInstruction_UpdateStep(int stepNumber, QuestState state, bool hideRewards = false) : this()
	{
		this.StepNumber = stepNumber;
		this.State = state;
		this.HideRewards = hideRewards;
		this.MustBeDelayed = (state == QuestState.Completed);
	}

	public int StepNumber { get; set; }

	public QuestState State { get; set; }

	/// <summary>
	/// When set, the rewards of the step are hidden (shown as hidden rewards until the step is
	/// completed).
	/// </summary>
	public bool HideRewards { get; set; }

	/// <summary>
	/// An index outside the quest's steps changes nothing and stops the quest engine.
	/// </summary>
	public override bool Execute(Quest quest)
	{
		Diagnostics.Assert(quest != null);
		if (this.StepNumber < 0 || this.StepNumber >= quest.StepStates.Length)
		{
			Diagnostics.LogError("Invalid step number {0} (quest: '{1}').", new object[]
			{
				this.StepNumber,
				quest.Name
			});
			return false;
		}
		quest.StepStates[this.StepNumber] = this.State;
		if (this.HideRewards && quest.QuestRewards != null)
		{
			for (int i = 0; i < quest.QuestRewards.Length; i++)
			{
				if (quest.QuestRewards[i] != null && quest.QuestRewards[i].StepNumber == this.StepNumber)
				{
					quest.QuestRewards[i].Hidden = true;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Layout: step number, state, hide-rewards flag, matching Serialize.
	/// </summary>
	public override void Deserialize(BinaryReader reader)
	{
		this.StepNumber = reader.ReadInt32();
		this.State = (QuestState)reader.ReadInt32();
		this.HideRewards = reader.ReadBoolean();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.StepNumber);
		writer.Write((int)this.State);
		writer.Write(this.HideRewards);
	}

	public void ReadXml(XmlReader reader)
	{
		this.StepNumber = reader.GetAttribute<int>("StepNumber");
		this.State = (QuestState)reader.GetAttribute<int>("State");
		this.HideRewards = reader.GetAttribute<bool>("HideRewards");
		this.MustBeDelayed = (this.State == QuestState.Completed);
		reader.ReadStartElement("UpdateStep");
		reader.ReadEndElement("UpdateStep");
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement("UpdateStep");
		writer.WriteAttributeString<int>("StepNumber", this.StepNumber);
		writer.WriteAttributeString<int>("State", (int)this.State);
		writer.WriteAttributeString<bool>("HideRewards", this.HideRewards);
		writer.WriteEndElement();
	}
}
