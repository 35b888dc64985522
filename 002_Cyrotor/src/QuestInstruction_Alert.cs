/*
 * Quest instruction that logs its message and raises an EventAlert for chosen major empires. With
 * ToSelf set, those are the empires taking part in the quest; otherwise they are the empires not
 * taking part. Message and ToSelf make up its whole binary state. Execute always reports success,
 * and an empty message does nothing.
 */
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestInstruction_Alert : QuestInstruction
{
    public QuestInstruction_Alert(StaticString message, bool toSelf = true)
    {
        this.Message = message;
        this.ToSelf = toSelf;
    }

    #region Properties
    public string Message { get; set; }

    public bool ToSelf { get; set; }
    #endregion

    #region Methods
    public override void Deserialize(BinaryReader reader)
    {
        this.Message = reader.ReadString();
        this.ToSelf = reader.ReadBoolean();
    }

    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);
        if (!StaticString.IsNullOrEmpty(this.Message))
        {
            Diagnostics.Log("[Quest,Alert] [{1}] {0}", this.Message.ToString(), quest.QuestDefinition.Name);

            // Visual alert to player
            var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Diagnostics.Assert(gameService.Game != null);
            var eventService = Services.GetService<IEventService>();
            Diagnostics.Assert(eventService != null);

            // Send the alert event to empires
            var empires = ((gameService.Game as Game).Empires.Where((empire) => empire is MajorEmpire)).ToArray();
            foreach (var empire in empires)
            {
                // Participation is a bitwise test of quest.EmpireBits against the empire's bits.
                // EmpireBits 0b0101 with empire bits 0b0100 gives 0b0100, which is nonzero, so
                // that empire takes part. Empire bits 0b0010 give zero, so that empire does not.
                if (this.ToSelf && (quest.EmpireBits & empire.Bits) != 0 || !this.ToSelf && (quest.EmpireBits & empire.Bits) == 0)
                {
                    var eventAlert = new EventAlert(empire, this.Message);
                    eventService.Notify(eventAlert);

                    // With ToSelf set, every participating empire gets the alert, while all
                    // non-participants get it otherwise.
                    if (this.ToSelf)
                    {
                        continue;
                    }
                }
            }
        }

        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Message);
        writer.Write(this.ToSelf);
    }
    #endregion
}
