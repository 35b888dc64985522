/*
 * Base for the server's game states. It holds the GameServer and offers checks that states use to
 * decide whether every client has caught up. The checks walk GameServer.GameClientConnections and
 * judge each connection by its state and flags. Disconnected clients are ignored, failed or
 * unknown states fail the check, and authenticated clients must match an expected order serial or
 * client state name. RespondToDownloadGameRequests sends the current save to clients that asked
 * for it. The generic subclass adds a Run that updates every empire with the concrete state.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

using UnityEngine;


   public class GameServerState : GameState
   {
      /// <summary>
      /// Shared scratch list used by the params overload of VerifyGameClientStateSynchronization;
      /// that overload clears and refills it on each call.
      /// </summary>
      private static readonly List<string> TypeNames = new List<string>();

      public GameServerState(GameServer gameServer)
      {
         Diagnostics.Assert(gameServer != null);
         this.GameServer = gameServer;
      }

      ~GameServerState()
      {
         this.GameServer = null;
      }

      protected GameServer GameServer { get; private set; }

      /// <summary>
      /// Does nothing until the serialization service exists and holds a save descriptor, so
      /// pending requests wait for a later call.
      /// </summary>
      protected void RespondToDownloadGameRequests()
      {
         var gameSerializationService = Services.GetService<IGameSerializationService>();
         if (gameSerializationService == null)
         {
            return;
         }

         if (gameSerializationService.GameSaveDescriptor == null)
         {
            return;
         }

         foreach (var gameClientConnection in this.GameServer.GameClientConnections.Values)
         {
            GameClientConnectionState gameClientConnectionState = gameClientConnection.GameClientConnectionState;
            if (gameClientConnectionState != GameClientConnectionState.AuthenticatedToServer)
            {
               continue;
            }

            // Only requests that were received but not yet answered are served. The Responded flag
            // is set before sending, so each connection gets one response however often this runs.
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestReceived) != 0 && (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestResponded) == 0)
            {
               gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestResponded;

               var downloadGameResponseMessage = new GameServerDownloadGameResponseMessage(gameSerializationService.GameSaveDescriptor, SaveType.InitialGameState, string.Empty) as Message;
               this.GameServer.SendMessage(ref downloadGameResponseMessage, gameClientConnection.SteamIDRemote);
               Diagnostics.Log("[Net] Download Game Request from {0} has been responded to.", gameClientConnection.SteamIDRemote);
            }
         }
      }

      /// <summary>
      /// Compares each ready client's last acknowledged order serial with that of the server user's
      /// own connection, found by its Steam ID, and returns false if that connection is missing.
      /// Example: own serial 12, client A at 12 and client B at 0 gives true with allowZero,
      /// because B is skipped, and false without it.
      /// </summary>
      protected bool VerifyGameClientOrderProcessingSynchronization(bool allowZero = false)
      {
         GameClientConnection self;
         if (!this.GameServer.GameClientConnections.TryGetValue((ulong)this.GameServer.SteamIDUser, out self))
         {
            return false;
         }

         foreach (var gameClientConnection in this.GameServer.GameClientConnections.Values)
         {
            // Connections that are still pending are skipped, so they neither pass nor fail the
            // check.
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != 0)
            {
               continue;
            }

            switch (gameClientConnection.GameClientConnectionState)
            {
               case GameClientConnectionState.AuthenticatedToServer:
               {
                  if (allowZero && gameClientConnection.LastAcknowledgedOrderSerial == 0)
                  {
                     break;
                  }

                  if (gameClientConnection.LastAcknowledgedOrderSerial != self.LastAcknowledgedOrderSerial)
                  {
                     return false;
                  }

                  break;
               }

               case GameClientConnectionState.DisconnectedFromServer:
                  break;
               case GameClientConnectionState.AuthenticationHasFailed:
               default:
               {
                  return false;
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Returns true when every non-pending authenticated client reports exactly T's
      /// assembly-qualified name as its current state.
      /// </summary>
      protected bool VerifyGameClientStateSynchronization<T>() where T : GameClientState
      {
         var typeName = typeof(T).AssemblyQualifiedName;
         foreach (var gameClientConnection in this.GameServer.GameClientConnections.Values)
         {
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != 0)
            {
               continue;
            }

            switch (gameClientConnection.GameClientConnectionState)
            {
               case GameClientConnectionState.AuthenticatedToServer:
               {
                  if (gameClientConnection.GameClientState != typeName)
                  {
                     return false;
                  }

                  break;
               }
               case GameClientConnectionState.DisconnectedFromServer:
                  break;
               case GameClientConnectionState.AuthenticationHasFailed:
               default:
               {
                  return false;
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Passes when each authenticated client is in any one of the given states. Unlike the
      /// generic overload, this one does not skip pending connections, so they too must be
      /// authenticated in a listed state or disconnected.
      /// </summary>
      protected bool VerifyGameClientStateSynchronization(params System.Type[] types)
      {
         GameServerState.TypeNames.Clear();
         for (int i = 0; i < types.Length; i++)
         {
            GameServerState.TypeNames.Add(types[i].AssemblyQualifiedName);
         }

         foreach (var gameClientConnection in this.GameServer.GameClientConnections.Values)
         {
            switch (gameClientConnection.GameClientConnectionState)
            {
               case GameClientConnectionState.AuthenticatedToServer:
               {
                  if (!GameServerState.TypeNames.Contains(gameClientConnection.GameClientState))
                  {
                     return false;
                  }

                  break;
               }
               case GameClientConnectionState.DisconnectedFromServer:
                  break;
               case GameClientConnectionState.AuthenticationHasFailed:
               default:
               {
                  return false;
               }
            }
         }

         return true;
      }
   }

   /// <summary>
   /// T is the concrete state itself, so this as T hands each empire the derived state type.
   /// </summary>
   public class GameServerState<T> : GameServerState where T : GameServerState<T>
   {
      public GameServerState(GameServer gameServer) : base(gameServer)
      {
      }

      public override void Run()
      {
         base.Run();
         // Empires are updated after the base Run, in array order, once per Run call.
         for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
         {
            this.GameServer.Game.Empires[i].Update(this.GameServer, this as T);
         }
      }
   }
