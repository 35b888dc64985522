/*
 * Wraps a ChatMessageDescriptor so that a chat line can travel as a game server message. Pack and
 * Unpack must keep the same field order: a type byte, a time double, the sender ID, the recipient
 * ID, then the text.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;


   public class GameServerChatMessage : GameServerMessage
   {
      public GameServerChatMessage()
         : base(GameServerMessageID.Chat)
      {
         this.Message = new ChatMessageDescriptor();
      }

      public GameServerChatMessage(ChatMessageType type, double time, SteamID from, SteamID to, string text)
         : base(GameServerMessageID.Chat)
      {
         this.Message = new ChatMessageDescriptor(type, time, from, to, text);
      }

      public ChatMessageDescriptor Message { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write((byte)this.Message.Type);
         writer.Write(this.Message.Time);
         writer.Write((ulong)this.Message.From);
         // A null recipient is written as 0, and Unpack always rebuilds To as a SteamID, so a null
         // recipient comes back as an ID of 0 rather than as null.
         writer.Write(this.Message.To != null ? (ulong)this.Message.To : 0UL);
         writer.Write(this.Message.Text);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.Message = new ChatMessageDescriptor();
         this.Message.Type = (ChatMessageType)reader.ReadByte();
         this.Message.Time = reader.ReadDouble();
         this.Message.From = new SteamID(reader.ReadUInt64());
         this.Message.To = new SteamID(reader.ReadUInt64());
         this.Message.Text = reader.ReadString();
      }
   }
