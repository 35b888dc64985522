/*
 * Quest instruction that gives experience to the hero of one army, found by GUID in the game's
 * entity repository. GainedXp and ArmyGUID are its whole binary state, written as a float and then
 * the GUID. The GUID is read back as a 64-bit unsigned integer.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestInstruction_GainXp : QuestInstruction
{
    public QuestInstruction_GainXp()
    {
        this.GainedXp = 0f;
        this.ArmyGUID = GameEntityGUID.Zero;
        this.CanBeBypassOnDelay = false;
    }

    #region Properties
    public float GainedXp { get; set; }
    public GameEntityGUID ArmyGUID { get; set; }
    #endregion

    #region Methods
    #region IDeserializable Members
    public override void Deserialize(BinaryReader reader)
    {
        this.GainedXp = reader.ReadSingle();
        this.ArmyGUID = reader.ReadUInt64();
    }
    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.GainedXp);
        writer.Write(this.ArmyGUID);
    }
    #endregion

    #region IQuestInstruction Members
    public override bool Execute(Quest quest)
    {
        var gameService = Services.GetService<IGameService>();

        // Without a game service this returns false silently. A game that is not a Game, or a
        // missing entity repository or quest management service, logs an error and returns false.
        if (gameService != null)
        {
            var game = gameService.Game as Game;

            if (game == null)
            {
                Diagnostics.LogError("Game is invalid.");
                return false;
            }

            var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
                Diagnostics.LogError("Unable to retrieve the game entity repository service.");
                return false;
            }

            IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
            if (questManagementService == null)
            {
                Diagnostics.LogError("Unable to retrieve the quest management service.");
                return false;
            }

            IGameEntity gameEntity;
            // An unknown GUID, an entity that is not an Army, or an army without a hero still
            // returns true, with no experience given.
            if (gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity))
            {
                var army = gameEntity as Army;
                if (army != null && army.Hero != null)
                {
                    army.Hero.GainXp(this.GainedXp, false, true);
                }
            }

            return true;
        }
        return false;
    }
    #endregion
    #endregion
}
