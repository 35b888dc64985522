/*
 * Quest instruction that rewrites the start and end of one step's progression range in the quest's
 * definition. Execute validates the range first and returns false instead of applying a bad one.
 * Its three integers form both the binary state and the attributes of an empty
 * UpdateProgressionRange XML element.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class QuestInstruction_UpdateProgressionRange : QuestInstruction, IXmlSerializable
{
    public QuestInstruction_UpdateProgressionRange()
    {
        // Records the assembly-qualified names of four server game states in nonPushableGameState,
        // and marks the instruction as one that must be delayed. The second constructor chains
        // here, so both constructors get these settings.
        this.nonPushableGameState.Add(typeof(GameServerState_Turn_End).AssemblyQualifiedName);
        this.nonPushableGameState.Add(typeof(GameServerState_Turn_Ended).AssemblyQualifiedName);
        this.nonPushableGameState.Add(typeof(GameServerState_Autosave).AssemblyQualifiedName);
        this.nonPushableGameState.Add(typeof(GameServerState_Transition).AssemblyQualifiedName);
        this.MustBeDelayed = true;
    }

    public QuestInstruction_UpdateProgressionRange(int stepNumber, QuestStepProgressionRange progressionRange)
        : this()
    {
        this.StepNumber = stepNumber;
        this.StartValue = progressionRange.StartValue;
        this.EndValue = progressionRange.EndValue;
    }

    #region Properties
    public int StepNumber { get; set; }

    public int StartValue { get; set; }

    public int EndValue { get; set; }
    #endregion

    #region Methods
    #region IQuestInstruction Members
    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);
        // Applies only if StepNumber is within quest.StepStates, both values are non-negative,
        // StartValue is strictly below EndValue and the step has a range. So 0 to 5 passes, while
        // 5 to 5 and -1 to 3 both fail.
        if (this.StepNumber >= 0 && this.StepNumber < quest.StepStates.Length && this.StartValue >= 0 && this.EndValue >= 0 && this.StartValue < this.EndValue && quest.QuestDefinition.Steps[this.StepNumber].ProgressionRange != null)
        {
            // The values go into the step object of QuestDefinition, not into the quest's own step
            // state.
            quest.QuestDefinition.Steps[this.StepNumber].ProgressionRange.StartValue = this.StartValue;
            quest.QuestDefinition.Steps[this.StepNumber].ProgressionRange.EndValue = this.EndValue;
            return true;
        }

        return false;
    }
    #endregion

    #region IDeserializable Members
    public override void Deserialize(System.IO.BinaryReader reader)
    {
        // Read in the order Serialize writes them: step, start, end.
        this.StepNumber = reader.ReadInt32();
        this.StartValue = reader.ReadInt32();
        this.EndValue = reader.ReadInt32();
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.StepNumber);
        writer.Write(this.StartValue);
        writer.Write(this.EndValue);
    }
    #endregion

    #region IXmlSerializable Members
    public void ReadXml(XmlReader reader)
    {
        // Attributes are read while the reader still sits on the start element. ReadStartElement
        // then moves past that element and its attributes.
        this.StepNumber = reader.GetAttribute<int>("StepNumber");
        this.StartValue = reader.GetAttribute<int>("StartValue");
        this.EndValue = reader.GetAttribute<int>("EndValue");
        reader.ReadStartElement("UpdateProgressionRange");
        reader.ReadEndElement("UpdateProgressionRange");
    }

    public void WriteXml(XmlWriter writer)
    {
        // Unlike DroppableReference.WriteXml, this writes its own wrapping element, which ReadXml
        // then expects by that name.
        writer.WriteStartElement("UpdateProgressionRange");
        writer.WriteAttributeString<int>("StepNumber", this.StepNumber);
        writer.WriteAttributeString<int>("StartValue", this.StartValue);
        writer.WriteAttributeString<int>("EndValue", this.EndValue);
        writer.WriteEndElement();
    }
    #endregion
    #endregion
}
