/*
 * Announces a state change by sending the target state's assembly-qualified type name as a single
 * string.
 */
using System;
using Cyrotor.Unity.Messaging;


   public class GameServerPostStateChangeMessage : GameServerMessage
   {
      public GameServerPostStateChangeMessage()
         : base(GameServerMessageID.PostStateChange)
      {
      }

      public GameServerPostStateChangeMessage(Type type)
         : base(GameServerMessageID.PostStateChange)
      {
         // Only the type's name is kept and sent; a null type throws here when its name is read.
         this.AssemblyQualifiedName = type.AssemblyQualifiedName;
      }

      public string AssemblyQualifiedName { get; private set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write(this.AssemblyQualifiedName);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.AssemblyQualifiedName = reader.ReadString();
      }
   }
