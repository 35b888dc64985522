/*
 * First setup state. It waits until every non-AI player has acknowledged joining each contender,
 * then checks that each group taking part has units. Begin fetches the player repository from the
 * game services. Run returns without a change while acknowledgements are missing, moves to
 * Terminate when a group has no units, and otherwise moves to Deployment. Automatic battles, or a
 * missing repository, go straight to Deployment.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

[Diagnostics.Tag("Battle")]
public class BattleEncounterState_Setup_WaitForContendersAcknowledge : BattleEncounterState
{
    public BattleEncounterState_Setup_WaitForContendersAcknowledge(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    private IPlayerRepositoryService PlayerRepositoryService { get; set; }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Diagnostics.Assert(gameService.Game != null);
        this.PlayerRepositoryService = gameService.Game.Services.GetService<IPlayerRepositoryService>();
    }

    public override void Run()
    {
        base.Run();
        if (!this.BattleEncounter.OrderCreateEncounter.IsAutomaticBattle && this.PlayerRepositoryService != null)
        {
            Diagnostics.Assert(this.BattleEncounter != null);
            Diagnostics.Assert(this.BattleEncounter.BattleContenders != null);
            // Sums units per group byte, counting only contenders that take part in the battle.
            Dictionary<byte, int> unitsCountPerGroups = new Dictionary<byte, int>();
            for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
            {
                BattleContender battleContender = this.BattleEncounter.BattleContenders[index];
                Diagnostics.Assert(battleContender.ContenderJoinAcknowledges != null);
                foreach (Player player in PlayerRepositoryService)
                {
                    if (player.Type == PlayerType.AI)
                    {
                        continue;
                    }
                    // A single missing acknowledgement returns without posting any state change.
                    if (!battleContender.ContenderJoinAcknowledges.Contains(player.SteamID))
                    {
                        return;
                    }
                }
                if (this.BattleEncounter.BattleContenders[index].IsTakingPartInBattle)
                {
                    if (!unitsCountPerGroups.ContainsKey(this.BattleEncounter.BattleContenders[index].Group))
                    {
                        unitsCountPerGroups.Add(this.BattleEncounter.BattleContenders[index].Group, 0);
                    }
                    unitsCountPerGroups[this.BattleEncounter.BattleContenders[index].Group] += this.BattleEncounter.BattleContenders[index].Garrison.UnitsCount;
                }
            }
            foreach (KeyValuePair<byte, int> groupUnitCount in unitsCountPerGroups)
            {
                // A group with participants but zero units in total ends the encounter. Groups
                // with no participating contender are not in the dictionary and are never checked.
                if (groupUnitCount.Value == 0)
                {
                    this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate), new object[0]);
                    return;
                }
            }
        }
        this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Deployment), new object[0]);
    }
}
