/*
 * Quest instruction that only writes its message, tagged with the quest definition's name, to the
 * diagnostics log. It sets CanBeBypassOnDelay to false and always returns true.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestInstruction_Debug_Log : QuestInstruction
{
    public QuestInstruction_Debug_Log(StaticString message)
    {
        this.Message = message;
        this.CanBeBypassOnDelay = false;
    }
    #region Properties
    public string Message { get; set; }
    #endregion

    #region Methods
    public override void Deserialize(BinaryReader reader)
    {
        this.Message = reader.ReadString();
    }

    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);
        // An empty message logs nothing but still returns true.
        if (!StaticString.IsNullOrEmpty(this.Message))
        {
            Diagnostics.Log("[Quest,Debug] [{1}] {0}", this.Message.ToString(), quest.QuestDefinition.Name);
        }

        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Message);
    }
    #endregion
}
