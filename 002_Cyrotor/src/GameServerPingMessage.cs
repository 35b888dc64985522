/*
 * Carries the server's session time and halved server delta, plus lists of player Steam IDs and
 * latencies. Pack writes the two doubles, then each list as a 32-bit count followed by its items.
 * Unpack reads the same sequence and appends to the lists, creating them first if they are null.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;


   public class GameServerPingMessage : GameServerMessage
   {
      public GameServerPingMessage()
         : base(GameServerMessageID.Ping)
      {
         this.PlayersSteamIDs = new List<SteamID>();
         this.PlayersLatencies = new List<double>();
      }

      public GameServerPingMessage(double sessionTime, double halvedServerDelta)
         : base(GameServerMessageID.Ping)
      {
         this.SessionTime = sessionTime;
         this.HalvedServerDelta = halvedServerDelta;
         this.PlayersSteamIDs = new List<SteamID>();
         this.PlayersLatencies = new List<double>();
      }

      public double SessionTime { get; private set; }

      public double HalvedServerDelta { get; set; }

      public List<SteamID> PlayersSteamIDs { get; set; }

      public List<double> PlayersLatencies { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write(this.SessionTime);
         writer.Write(this.HalvedServerDelta);
         // Each list gets its own count prefix, so both lists must be non-null when packing; a
         // null list throws when Count is read.
         writer.Write(this.PlayersSteamIDs.Count);
         for (int i = 0; i < this.PlayersSteamIDs.Count; i++)
         {
            writer.Write((ulong)this.PlayersSteamIDs[i]);
         }

         writer.Write(this.PlayersLatencies.Count);
         for (int i = 0; i < this.PlayersLatencies.Count; i++)
         {
            writer.Write(this.PlayersLatencies[i]);
         }
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.SessionTime = reader.ReadDouble();
         this.HalvedServerDelta = reader.ReadDouble();
         if (this.PlayersSteamIDs == null)
         {
            this.PlayersSteamIDs = new List<SteamID>();
         }

         int count = reader.ReadInt32();
         for (int i = 0; i < count; i++)
         {
            // Entries are appended without clearing, so a message built by the parameterless
            // constructor ends up with exactly the decoded IDs.
            this.PlayersSteamIDs.Add(new SteamID(reader.ReadUInt64()));
         }

         if (this.PlayersLatencies == null)
         {
            this.PlayersLatencies = new List<double>();
         }

         int latenciesCount = reader.ReadInt32();
         // Both lists are expected to be the same length. The assert checks this on read, and the
         // loop below uses latenciesCount.
         Diagnostics.Assert(count == latenciesCount);
         for (int i = 0; i < latenciesCount; i++)
         {
            this.PlayersLatencies.Add(reader.ReadDouble());
         }
      }
   }
