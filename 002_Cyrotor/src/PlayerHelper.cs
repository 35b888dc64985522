/*
 * Works out what a player is doing from shared game services. An unfinished encounter involving
 * the player's empire takes priority; human players are then mapped from their client state name,
 * and AI players from the server's AI scheduler.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using System;
using System.Linq;
using UnityEngine;

public abstract class PlayerHelper
{
    protected PlayerHelper()
    {
    }

    public static void ComputePlayerState(ref Player player)
    {
        if (player == null)
        {
            return;
        }
        // Playing is the starting value and stays in place whenever no branch below changes it,
        // for example for an AI that is not yet ready or when the session service is missing.
        player.State = PlayerState.Playing;
        if (PlayerHelper.IsEmpireInvolvedInEncounter(player.Empire.Index))
        {
            player.State = PlayerState.InEncounter;
        }
        else if (player.Type == PlayerType.Human)
        {
            // Turn-begin and main-turn states count as playing, every turn-end state counts as
            // ready, and any other state name leaves the player Unset.
            switch (player.GameClientState)
            {
                case "GameClientState_Turn_Begin":
                case "GameClientState_Turn_Main":
                    player.State = PlayerState.Playing;
                    break;
                case "GameClientState_Turn_End":
                case "GameClientState_Turn_Ended":
                case "GameClientState_Turn_Finished":
                case "GameClientState_Turn_FinishedAndLocked":
                    player.State = PlayerState.Ready;
                    break;
                default:
                    player.State = PlayerState.Unset;
                    break;
            }
        }
        else if (player.Type == PlayerType.AI)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();
            if (sessionService == null)
            {
                Diagnostics.LogWarning("Invalid update of the player state while the session service is null.");
                return;
            }
            Session session = sessionService.Session as Session;
            // Only a session hosting the game server can ask the AI scheduler, so without a server
            // the AI state is Unset.
            if (session.GameServer != null)
            {
                AIScheduler aiScheduler = (session.GameServer as GameServer).AIScheduler;
                if (aiScheduler.IsMajorEmpireReady(player.Empire))
                {
                    player.State = PlayerState.Ready;
                }
            }
            else
            {
                player.State = PlayerState.Unset;
            }
        }
    }

    /// <summary>
    /// True if the empire is a contender in any encounter whose battle has not ended.
    /// </summary>
    private static bool IsEmpireInvolvedInEncounter(int empireIndex)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        IEncounterRepositoryService encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
        Diagnostics.Assert(encounterRepositoryService != null);
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(playerControllerRepositoryService != null);
        foreach (Encounter encounter in encounterRepositoryService)
        {
            if (encounter.EncounterState == EncounterState.BattleHasEnded)
            {
                continue;
            }
            for (int index = 0; index < encounter.Contenders.Count; index++)
            {
                if (encounter.Contenders[index].Empire.Index == empireIndex)
                {
                    // A privateer contender is ignored when the active local player's empire is a
                    // different one, so another empire's privateers alone do not mark that empire
                    // as in an encounter. For the local empire itself they still count.
                    if (playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && playerControllerRepositoryService.ActivePlayerController.Empire.Index != empireIndex && encounter.Contenders[index].IsPrivateers)
                    {
                        continue;
                    }
                    return true;
                }
            }
        }
        return false;
    }
}
