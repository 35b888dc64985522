/*
 * Quest instruction that logs its message and shows it in a QuickWarningPanel, but only where the
 * active player's empire takes part in the quest. It always returns true, and an empty message
 * skips both steps.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestInstruction_ShowMessagePanel : QuestInstruction
{
    public QuestInstruction_ShowMessagePanel(StaticString message)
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
        if (!StaticString.IsNullOrEmpty(this.Message))
        {
            Diagnostics.Log("[Quest,Alert] [{1}] {0}", this.Message.ToString(), quest.QuestDefinition.Name);

            // Visual alert to player
            var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Diagnostics.Assert(gameService.Game != null);
            var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

            // Each link in the chain is null-checked before the participation test, so a missing
            // service, controller or empire just skips the panel. For example, EmpireBits 0b0011
            // shows it for empire bits 0b0010 but not for 0b0100.
            if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && (quest.EmpireBits & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) != 0)
            {
                QuickWarningPanel.Show(this.Message);
            }
        }

        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Message);
    }
    #endregion
}
