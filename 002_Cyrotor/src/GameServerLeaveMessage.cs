/*
 * Adds no fields; the LeaveGame identifier alone makes up this message.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerLeaveMessage : GameServerMessage
   {
      public GameServerLeaveMessage()
         : base(GameServerMessageID.LeaveGame)
      {
      }
   }
