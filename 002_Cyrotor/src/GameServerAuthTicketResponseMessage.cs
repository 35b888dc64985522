/*
 * Carries a Steam authentication session result from server to client, with the response enum as
 * its only field. Pack writes it as a 32-bit int after the base fields, and Unpack reads it back
 * in the same order.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;


   public class GameServerAuthTicketResponseMessage : GameServerMessage
   {
      public GameServerAuthTicketResponseMessage()
         : base(GameServerMessageID.AuthTicketResponse)
      {
      }

      public GameServerAuthTicketResponseMessage(EAuthSessionResponse response)
         : base(GameServerMessageID.AuthTicketResponse)
      {
         this.Response = response;
      }

      public EAuthSessionResponse Response { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write((int)this.Response);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.Response = (EAuthSessionResponse)reader.ReadInt32();
      }
   }
