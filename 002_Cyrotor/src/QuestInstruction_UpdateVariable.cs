/*
 * Writes an integer into a quest's named variable on execution, creating the variable if it is
 * absent. The value is also forwarded to a quest step of the same name. The binary form is the
 * name string followed by the value.
 */
using Cyrotor;
using System.IO;
using System.Linq;

public class QuestInstruction_UpdateVariable : QuestInstruction
{
    public QuestInstruction_UpdateVariable(StaticString varName, int value)
    {
        this.VarName = varName;
        this.Value = value;
    }

    public int Value { get; set; }

    public StaticString VarName { get; set; }

    public override void Deserialize(BinaryReader reader)
    {
        this.VarName = reader.ReadString();
        this.Value = reader.ReadInt32();
    }

    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);
        QuestRegisterVariable variable;
        if (!quest.QuestVariables.TryGetValue(this.VarName, out variable))
        {
            // The new variable starts at 0 but is immediately overwritten with Value.
            variable = new QuestRegisterVariable(0);
            quest.QuestVariables.Add(this.VarName, variable);
        }
        variable.Value = this.Value;

		// For example, VarName "Kills" with Value 3 and a step named "Kills" leads to
		// OnStepProgressionChange(step, 3).
		QuestStep step = quest.QuestDefinition.Steps.FirstOrDefault(match => match.Name == VarName);
		if (step != null)
		{
			quest.OnStepProgressionChange(step, Value);
		}

        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        // The name is written as a plain string so that Deserialize can read it back with
        // ReadString.
        writer.Write((string)VarName);
        writer.Write(this.Value);
    }
}
