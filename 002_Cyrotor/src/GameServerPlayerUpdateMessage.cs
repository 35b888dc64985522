/*
 * Reports a change for one player, identified by Steam ID, along with an action, a type name, an
 * empire index and a display name. Pack writes them in that order, with the action as one byte,
 * and Unpack reads them back in the same order.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;


   public class GameServerPlayerUpdateMessage : GameServerMessage
   {
      public GameServerPlayerUpdateMessage()
         : base(GameServerMessageID.PlayerUpdate)
      {
      }

      public GameServerPlayerUpdateMessage(SteamID steamIDUser, string assemblyQualifiedName, PlayerAction action = PlayerAction.StateUpdate)
         : base(GameServerMessageID.PlayerUpdate)
      {
         this.SteamIDUser = steamIDUser;
         this.Action = action;
         this.AssemblyQualifiedName = assemblyQualifiedName;
         this.Name = string.Empty;
      }

      /// <summary>
      /// This form is for actions that carry no type, so the name is set to empty rather than null
      /// and can still be written as a string.
      /// </summary>
      public GameServerPlayerUpdateMessage(SteamID steamIDUser, PlayerAction action)
         : base(GameServerMessageID.PlayerUpdate)
      {
         this.SteamIDUser = steamIDUser;
         this.Action = action;
         this.AssemblyQualifiedName = string.Empty;
         this.Name = string.Empty;
      }

      public SteamID SteamIDUser { get; private set; }

      public PlayerAction Action { get; private set; }

      public string AssemblyQualifiedName { get; private set; }

      /// <summary>
      /// No constructor sets EmpireIndex, so it stays 0 unless it is assigned before Pack.
      /// </summary>
      public int EmpireIndex { get; set; }

      public string Name { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write((ulong)this.SteamIDUser);
         writer.Write((byte)this.Action);
         writer.Write(this.AssemblyQualifiedName);
         writer.Write(this.EmpireIndex);
         writer.Write(this.Name);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.SteamIDUser = new SteamID(reader.ReadUInt64());
         this.Action = (PlayerAction)reader.ReadByte();
         this.AssemblyQualifiedName = reader.ReadString();
         this.EmpireIndex = reader.ReadInt32();
         this.Name = reader.ReadString();
      }

      /// <summary>
      /// Backed by byte to match the single byte that Pack writes and Unpack casts back.
      /// </summary>
      public enum PlayerAction : byte
      {
         None, 

         StateUpdate, 

         Joined, 

         Left, 

         Transition
      }
   }
