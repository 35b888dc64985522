/*
 * Signals that order history should be cleared. It has no fields, so Pack and Unpack only pass
 * through to the base message.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerClearOrderHistoryMessage : GameServerMessage
   {
      public GameServerClearOrderHistoryMessage()
         : base(GameServerMessageID.ClearOrderHistory)
      {
      }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
      }
   }
