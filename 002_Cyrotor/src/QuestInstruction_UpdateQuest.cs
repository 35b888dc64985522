/*
 * Sets a quest's state when executed, and carries that state in binary and XML form. Both
 * constructors add four server state types to the inherited nonPushableGameState collection. Only
 * a Completed state makes the instruction delayed.
 */
using Cyrotor;
using System.IO;
using System.Xml.Serialization;

public class QuestInstruction_UpdateQuest : QuestInstruction, Cyrotor.Xml.Serialization.IXmlSerializable
{
    public QuestInstruction_UpdateQuest()
    {
        // Each new instance adds the assembly-qualified names of the turn-end, turn-ended,
        // autosave and transition server states to the inherited nonPushableGameState collection.
        nonPushableGameState.Add(typeof(GameServerState_Turn_End).AssemblyQualifiedName);
        nonPushableGameState.Add(typeof(GameServerState_Turn_Ended).AssemblyQualifiedName);
        nonPushableGameState.Add(typeof(GameServerState_Autosave).AssemblyQualifiedName);
		nonPushableGameState.Add(typeof(GameServerState_Transition).AssemblyQualifiedName);
    }

    public QuestInstruction_UpdateQuest(QuestState state)
        : this()
    {
        this.State = state;
        // Completed sets MustBeDelayed to true, and any other state sets it to false.
        this.MustBeDelayed = (state == QuestState.Completed);
    }

    [XmlAttribute]
    public QuestState State { get; set; }

    public override void Deserialize(BinaryReader reader)
    {
        // The state is read as a 32-bit integer, the same width Serialize writes.
        this.State = (QuestState)reader.ReadInt32();
    }

    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);
        quest.QuestState = this.State;
        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write((int)this.State);
    }
    #region IXmlSerializable implementation
    public void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // The State attribute is read before the element is entered. The element is expected to be
        // empty, because WriteXml writes only that attribute.
        State = (QuestState)reader.GetAttribute<int>("State");
        reader.ReadStartElement("UpdateQuest");
        reader.ReadEndElement("UpdateQuest");
    }
    public void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteStartElement("UpdateQuest");

        writer.WriteAttributeString("State", (int)State);
        writer.WriteEndElement();
    }
    #endregion
}
